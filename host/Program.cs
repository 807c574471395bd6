// The start: plays the engine's part. It boots the game through GameStart, runs frames, and reads
// typed lines as the engine's input:
//   tap NAME        the camera's tap on a map object
//   click PATH      a pointer click on a UI object (a name, or a path of names with '/')
//   drag FROM TO    a pointer drag from one object onto another
//   wait SECONDS    lets game time pass
//   screen          prints the open windows and the texts they show (the stand-in for drawing)
//   quit            OnApplicationQuit, which saves; the end of the input does the same
using System;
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

	public static int Main(string[] args)
	{
		Boot(args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_DATA_PATH"));
		Console.WriteLine("ready");
		string line;
		while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
		{
			try { Command(line); }
			catch (Exception e) { Console.WriteLine("error: " + e.Message); }
		}
		EngineHost.Quit();
		server.Stop();
		return 0;
	}

	/// <summary>Starts the server stand-in (once), then the game on the data folder, and lets it settle.</summary>
	public static void Boot(string dataPath)
	{
		if (server == null)
		{
			server = GameServer.LocalServer.Start(ServerPort(), System.IO.Path.Combine(dataPath ?? System.IO.Path.GetTempPath(), "server"));
			Environment.SetEnvironmentVariable("GAME_SERVER_URL", server.Url);
		}
		EngineHost.Reset(dataPath);
		EngineHost.Startup();
		GameStart.Boot();
		EngineHost.Wait(1f);
	}

	static int ServerPort()
	{
		var url = Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		return string.IsNullOrEmpty(url) ? 0 : new Uri(url).Port;
	}

	/// <summary>One typed line, then two frames.</summary>
	public static void Command(string line)
	{
		var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return;
		switch (words[0])
		{
			case "tap": GameCamera.instance.TapObject(Find(words[1])); break;
			case "click":
				var target = Find(words[1]);
				var click = Pointer(target);
				ExecuteEvents.ExecuteHierarchy(target, click, ExecuteEvents.pointerDownHandler);
				ExecuteEvents.ExecuteHierarchy(target, click, ExecuteEvents.pointerUpHandler);
				ExecuteEvents.ExecuteHierarchy(target, click, ExecuteEvents.pointerClickHandler);
				break;
			case "drag": Drag(Find(words[1]), Find(words[2])); break;
			case "wait": EngineHost.Wait(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture)); break;
			case "screen": Console.Write(Screen()); break;
			default: Console.WriteLine("unknown command: " + words[0]); break;
		}
		EngineHost.Run(2);
	}

	/// <summary>An active object by name, or by a path of names ending in that name.</summary>
	public static GameObject Find(string path)
	{
		var go = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
			.FirstOrDefault(g => Path(g) == path || Path(g).EndsWith("/" + path));
		if (go == null) throw new ArgumentException("no active object " + path);
		return go;
	}

	static string Path(GameObject go) => go.transform.parent == null ? go.name : Path(go.transform.parent.gameObject) + "/" + go.name;

	static Vector3 ScreenPoint(GameObject go) =>
		go.GetComponent<RectTransform>() != null ? go.transform.position : Camera.main.WorldToScreenPoint(go.transform.position);

	static PointerEventData Pointer(GameObject target)
	{
		var data = new PointerEventData(EventSystem.current) { position = ScreenPoint(target), pointerPress = target };
		data.pressPosition = data.position;
		return data;
	}

	static void Drag(GameObject from, GameObject to)
	{
		var data = Pointer(from);
		data.pointerDrag = ExecuteEvents.GetEventHandler<IBeginDragHandler>(from) ?? from;
		data.dragging = true;
		var under = EventSystem.current.objectsUnderPointer;
		ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
		EngineHost.Step();
		Vector2 start = data.position, end = ScreenPoint(to);
		for (int i = 1; i <= 5; i++)
		{
			var next = start + (end - start) * (i / 5f);
			data.delta = next - data.position;
			data.position = next;
			ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
			EngineHost.Step();
		}
		if (to.GetComponent<RectTransform>() != null) under.Add(to);
		data.dragging = false;
		ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
		under.Remove(to);
	}

	/// <summary>The open windows and the main interface, with the texts they show.</summary>
	public static string Screen()
	{
		var text = new StringBuilder();
		var main = Object.FindObjectOfType<UIMainInterface>();
		if (main != null) text.Append(Texts("main interface", main.gameObject));
		foreach (var window in GUIManager.GetOpened())
			text.Append(Texts("window " + window.GetType().Name, window.gameObject));
		return text.ToString();
	}

	static string Texts(string title, GameObject root)
	{
		var shown = root.GetComponentsInChildren<Text>().Where(t => t.isActiveAndEnabled && !string.IsNullOrEmpty(t.text))
			.Select(t => t.gameObject.name + ": " + t.text);
		return title + "\n" + string.Concat(shown.Select(s => "  " + s + "\n"));
	}
}
