// The start: plays the engine's part. It boots the game through GameStart, runs frames, and reads
// typed lines as the engine's input (the README's table says each):
//   tap NAME | tap @X,Z            a finger pressed and lifted at a map object's screen point, or at
//                                  map point (X,Z) (on the windows' backdrop while it shows)
//   hold NAME | hold @X,Z          a long press there
//   click PATH | click PATH@X,Z    a pointer click on a UI object (with the pointer over that map point)
//   drag FROM TO | drag FROM @X,Z  a pointer drag from one object onto another, or onto a map point
//   wait SECONDS                   lets game time pass
//   pause | resume                 the game goes to the background and comes back
//   screen                         prints the main interface, the open windows (texts, buttons) and the map
//   quit                           OnApplicationQuit, which saves; the end of the input does the same,
//                                  and so does the game's own quit (Application.Quit), printing
//                                  "application quit"
// A name may end in #n: the n-th active match, in the order "screen" lists them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Mimenia.SDK.GUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
	static GameServer.LocalServer server;

	/// <summary>Frames a drag takes to move from its start to its end.</summary>
	const int DragSteps = 8;

	public static int Main(string[] args)
	{
		Boot(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_DATA_PATH"));
		Console.WriteLine("ready");
		string line;
		while (!EngineHost.QuitRequested && (line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			try { Command(line); }
			catch (Exception e) { Console.WriteLine("error: " + e.Message); }
		}
		if (EngineHost.QuitRequested) Console.WriteLine("application quit");
		EngineHost.Quit();
		server?.Stop();
		return 0;
	}

	/// <summary>Starts the server stand-in (once, unless one already answers at GAME_SERVER_URL), then
	/// the game on the data folder, and lets it settle.</summary>
	public static void Boot(string dataPath)
	{
		var url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		if (server == null && !Answers(url))
		{
			server = GameServer.LocalServer.Start(string.IsNullOrEmpty(url) ? 0 : new Uri(url).Port, System.IO.Path.Combine(dataPath ?? System.IO.Path.GetTempPath(), "server"));
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
		}
		EngineHost.Reset(dataPath);
		EngineHost.Startup();
		GameStart.Boot();
		EngineHost.Wait(1f);
	}

	/// <summary>Whether a server takes connections at the URL (another player's host started it).</summary>
	static bool Answers(string url)
	{
		if (string.IsNullOrEmpty(url)) return false;
		var uri = new Uri(url);
		try { using (new System.Net.Sockets.TcpClient(uri.Host, uri.Port)) return true; }
		catch (System.Net.Sockets.SocketException) { return false; }
	}

	/// <summary>One typed line, then two frames.</summary>
	public static void Command(string line)
	{
		var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return;
		switch (words[0])
		{
			case "tap": Tap(words[1]); break;
			case "click": Click(words[1]); break;
			case "hold": Hold(words[1]); break;
			case "drag": Drag(words[1], words[2]); break;
			case "wait": EngineHost.Wait(float.Parse(words[1], CultureInfo.InvariantCulture)); break;
			case "pause": EngineHost.Pause(true); break;
			case "resume": EngineHost.Pause(false); break;
			case "screen": Console.Write(Screen()); break;
			default: Console.WriteLine("unknown command: " + words[0]); break;
		}
		EngineHost.Run(2);
	}

	#region Input

	/// <summary>The finger pressed and lifted at the map object's screen point or at the map point; while
	/// the windows' backdrop shows, the tap lands on it there.</summary>
	static void Tap(string target)
	{
		var point = PointOf(target);
		if (Backdrop() != null)
		{
			Click(Backdrop(), point);
			return;
		}
		Input.SetMouse(point, true);
		EngineHost.Step();
		Input.SetMouse(point, false);
		EngineHost.Step();
	}

	/// <summary>A long press: the finger held on the map object or map point for the camera's long-press
	/// time, then lifted.</summary>
	static void Hold(string target)
	{
		var point = PointOf(target);
		Under(Backdrop());
		try
		{
			Input.SetMouse(point, true);
			EngineHost.Wait(GameCamera.instance.LongPressTime + 0.1f);
			Input.SetMouse(point, false);
			EngineHost.Step();
		}
		finally { Under(null); }
	}

	/// <summary>The UI object under the pointer, tapped through the camera (which hands UI taps to the UI).</summary>
	static void Click(string target)
	{
		int at = target.IndexOf('@');
		var go = Find(at < 0 ? target : target.Substring(0, at));
		Click(go, at < 0 ? ScreenPoint(go) : MapPoint(target.Substring(at)));
	}

	static void Click(GameObject go, Vector3 point)
	{
		Input.SetMouse(point, false);
		Under(go);
		try { EngineHost.Step(() => GameCamera.instance.Tap(point)); }
		finally { Under(null); }
	}

	/// <summary>Pressed over FROM (a UI object there stays under the pointer from the press on, so the
	/// camera does not pan), moved in steps with the mouse following, released over TO.</summary>
	static void Drag(string from, string to)
	{
		var source = Find(from);
		var target = to.StartsWith("@") ? null : Find(to);
		Vector2 start = ScreenPoint(source), end = target != null ? ScreenPoint(target) : MapPoint(to);
		bool ui = source.transform is RectTransform;
		var data = new PointerEventData(EventSystem.current) { position = start, pressPosition = start };
		data.pointerPressRaycast = data.pointerCurrentRaycast = new RaycastResult { gameObject = source, screenPosition = start };
		Under(ui ? source : Backdrop());
		try
		{
			Input.SetMouse(start, true);
			EngineHost.Step(() => data.pointerPress = ExecuteEvents.ExecuteHierarchy(source, data, ExecuteEvents.pointerDownHandler));
			data.pointerDrag = ui ? ExecuteEvents.GetEventHandler<IBeginDragHandler>(source) : null;
			for (int i = 1; i <= DragSteps; i++)
			{
				var next = start + (end - start) * ((float)i / DragSteps);
				Input.SetMouse(next, true);
				EngineHost.Step(() =>
				{
					data.delta = next - data.position;
					data.position = next;
					if (data.pointerDrag == null) return;
					if (!data.dragging)
					{
						data.dragging = true;
						ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
					}
					ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
				});
			}
			Input.SetMouse(end, false);
			if (target != null && target.transform is RectTransform)
			{
				Under(target);
				data.pointerCurrentRaycast = new RaycastResult { gameObject = target, screenPosition = end };
			}
			EngineHost.Step(() =>
			{
				ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
				if (!data.dragging) return;
				data.dragging = false;
				ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
			});
		}
		finally { Under(null); }
	}

	/// <summary>The windows' backdrop while it shows: the UI under the pointer wherever no other UI is.</summary>
	static GameObject Backdrop()
	{
		var backdrop = WindowBackground.Instance;
		return backdrop != null && backdrop.isActiveAndEnabled && backdrop.GetComponent<Image>().enabled ? backdrop.gameObject : null;
	}

	/// <summary>Makes that UI object (or none) the one under the pointer.</summary>
	static void Under(GameObject ui)
	{
		var under = EventSystem.current.objectsUnderPointer;
		under.Clear();
		if (ui != null) under.Add(ui);
	}

	/// <summary>Where a finger touches the object: a UI object at its position, a map object at its screen
	/// point or, where another object hides that point, at a point of its collider in sight. With own, an
	/// object with a collider of its own is touched where that collider, not a child's, is hit.</summary>
	static Vector3 ScreenPoint(GameObject go, bool own = false)
	{
		if (go.transform is RectTransform) return go.transform.position;
		var camera = GameCamera.instance.CameraActive;
		var point = camera.WorldToScreenPoint(go.transform.position);
		var only = own ? go.GetComponent<Collider>() : null;
		var collider = only != null ? only : go.GetComponentInChildren<Collider>();
		if (collider == null || InSight(point, go, only)) return point;
		var bounds = collider.bounds;
		for (int i = 0; i < 125; i++)
		{
			var seen = camera.WorldToScreenPoint(bounds.min + Vector3.Scale(bounds.size, new Vector3(i % 5 + 0.5f, i / 5 % 5 + 0.5f, i / 25 + 0.5f) / 5f));
			if (InSight(seen, go, only)) return seen;
		}
		return point;
	}

	static bool InSight(Vector3 point, GameObject go, Collider only)
	{
		RaycastHit hit;
		return Physics.Raycast(GameCamera.instance.CameraActive.ScreenPointToRay(point), out hit) && hit.transform.IsChildOf(go.transform) && (only == null || hit.collider == only);
	}

	/// <summary>The screen point a finger touches for "@X,Z" (a map point) or a named object.</summary>
	static Vector3 PointOf(string target) => target.StartsWith("@") ? MapPoint(target) : ScreenPoint(Find(target), true);

	/// <summary>"@X,Z": the screen point the map point (X, 0, Z) is seen at.</summary>
	static Vector3 MapPoint(string text)
	{
		var xz = text.TrimStart('@').Split(',');
		var world = new Vector3(float.Parse(xz[0], CultureInfo.InvariantCulture), 0f, float.Parse(xz[1], CultureInfo.InvariantCulture));
		return GameCamera.instance.CameraActive.WorldToScreenPoint(world);
	}

	#endregion

	#region Names

	/// <summary>An active object by name, or by a path of names ending in that name; "NAME#n" is the
	/// n-th match (from 1) in the order the screen lists them.</summary>
	public static GameObject Find(string name)
	{
		int n = 1, hash = name.LastIndexOf('#');
		if (hash > 0 && int.TryParse(name.Substring(hash + 1), out n)) name = name.Substring(0, hash);
		else n = 1;
		var go = Matches(Listed().Select(e => e.go), name).Skip(n - 1).FirstOrDefault();
		if (go == null) throw new ArgumentException("no active object " + name + (n > 1 ? "#" + n : ""));
		return go;
	}

	static IEnumerable<GameObject> Matches(IEnumerable<GameObject> objects, string path) =>
		objects.Where(g => g.name == path || path.EndsWith("/" + g.name) && ("/" + Path(g)).EndsWith("/" + path));

	static string Path(GameObject go) => go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;

	/// <summary>Active objects in the order the screen shows them: the main interface (the canvas but its
	/// windows), each open window, the map objects a tap reaches, then everything else; each with the
	/// part of the screen it is in (null for the last).</summary>
	static List<(string part, GameObject go)> Listed()
	{
		var parts = new List<(string, IEnumerable<GameObject>)>();
		var manager = Object.FindObjectOfType<GUIManager>();
		var main = Object.FindObjectOfType<UIMainInterface>();
		if (main != null)
		{
			var canvas = main.transform.parent;
			parts.Add(("main interface", Children(canvas).Where(c => manager == null || c != manager.transform).SelectMany(c => Tree(c.gameObject))));
		}
		foreach (var window in GUIManager.GetOpened())
			parts.Add(("window " + window.GetType().Name, Tree(window.gameObject)));
		if (Backdrop() != null) parts.Add(("backdrop (under the windows, over the map)", new[] { Backdrop() }));
		var all = Object.FindObjectsOfType<Transform>().Where(t => t.parent == null).SelectMany(t => Tree(t.gameObject)).ToList();
		parts.Add(("map", all.Where(g => !(g.transform is RectTransform) && (Physics.DefaultRaycastLayers & 1 << g.layer) != 0 && g.GetComponents<Collider>().Any(c => c.enabled))));
		parts.Add((null, all));
		var seen = new HashSet<GameObject>();
		return parts.SelectMany(p => p.Item2.Where(seen.Add).Select(g => (p.Item1, g))).ToList();
	}

	static IEnumerable<Transform> Children(Transform t) => Enumerable.Range(0, t.childCount).Select(t.GetChild);

	/// <summary>The object and its active descendants, depth first.</summary>
	static IEnumerable<GameObject> Tree(GameObject go) =>
		go.activeInHierarchy ? new[] { go }.Concat(Children(go.transform).SelectMany(c => Tree(c.gameObject))) : Enumerable.Empty<GameObject>();

	#endregion

	/// <summary>The stand-in for seeing the screen: the main interface and the open windows with the
	/// texts they show and the buttons and drag sources on them, then the map objects a tap reaches;
	/// each object by the name tap, click and drag take.</summary>
	public static string Screen()
	{
		var listed = Listed();
		var text = new StringBuilder();
		foreach (var part in listed.Where(e => e.part != null).GroupBy(e => e.part))
		{
			var objects = part.Select(e => e.go).ToList();
			text.Append(part.Key).Append('\n');
			if (part.Key == "map")
			{
				text.Append("  ").Append(string.Join(", ", objects.Select(g => Label(g, listed)))).Append('\n');
				continue;
			}
			foreach (var t in objects.SelectMany(g => g.GetComponents<Text>()).Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text)))
				text.Append("  ").Append(t.gameObject.name).Append(": ").Append(t.text).Append('\n');
			Names(text, "buttons", objects.Where(Handles<IPointerClickHandler>), listed);
			Names(text, "drags", objects.Where(Handles<IBeginDragHandler>).Where(g => g.GetComponent<ScrollRect>() == null), listed);
		}
		return text.ToString();
	}

	static bool Handles<T>(GameObject go) where T : IEventSystemHandler =>
		go.GetComponents<Component>().Any(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled));

	static void Names(StringBuilder text, string title, IEnumerable<GameObject> objects, List<(string part, GameObject go)> listed)
	{
		var names = objects.Select(g => Label(g, listed)).ToList();
		if (names.Count > 0) text.Append("  ").Append(title).Append(": ").Append(string.Join(", ", names)).Append('\n');
	}

	/// <summary>The object's name, with #n where other active objects answer to it.</summary>
	static string Label(GameObject go, List<(string part, GameObject go)> listed)
	{
		var same = listed.Select(e => e.go).Where(g => g.name == go.name).ToList();
		return same.Count == 1 ? go.name : go.name + "#" + (same.IndexOf(go) + 1);
	}
}
