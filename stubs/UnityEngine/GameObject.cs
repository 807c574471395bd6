// Stand-in for UnityEngine.GameObject (Unity engine scene object): components, activation with
// Awake/OnEnable/OnDisable, lookups, tags, layers, SendMessage/BroadcastMessage by method name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal Transform m_Transform;
		internal bool m_ActiveSelf = true;
		internal bool m_IsAsset;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool asset, params Type[] components)
		{
			this.name = name;
			m_IsAsset = asset;
			bool rect = components != null && components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
			m_Transform = rect ? new RectTransform() : new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			(asset ? Engine.AssetRoots : Engine.Roots).Add(m_Transform);
			if (components != null)
				foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
		}

		public Transform transform => m_Transform;
		public GameObject gameObject => this;
		/// <summary>
		/// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for any
		/// other value.
		/// </summary>
		public int layer { get; set; }
		public string tag { get => m_Tag; set => m_Tag = value ?? "Untagged"; }
		public bool CompareTag(string tag) => m_Tag == tag;
		/// <summary>
		/// This stub always gives the active scene, even for a prefab asset, while in Unity it is
		/// the scene the object actually belongs to.
		/// </summary>
		public SceneManagement.Scene scene => SceneManagement.SceneManager.GetActiveScene();

		// ---- activation ----
		public bool activeSelf => m_ActiveSelf;
		public bool activeInHierarchy => ActiveChain;

		internal bool ActiveChain
		{
			get
			{
				for (var t = m_Transform; t is not null; t = t.m_Parent)
					if (!t.m_GameObject.m_ActiveSelf) return false;
				return !m_Destroyed;
			}
		}
		// Active in the running scene (prefab assets never are).
		internal bool LiveInScene => ActiveChain && !m_Transform.rootRaw.m_GameObject.m_IsAsset;

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value || m_Destroyed) return;
			m_ActiveSelf = value;
			Engine.RefreshTree(this);
		}

		// ---- components ----
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		// Components named by [RequireComponent] are added first, as the engine does.
		public Component AddComponent(Type componentType)
		{
			if (componentType is null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
			{
				Debug.LogError("AddComponent: '" + componentType + "' is not a component type that can be added");
				return null;
			}
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
				var rt = (Transform)Activator.CreateInstance(componentType, true);
				m_Transform.ReplaceWith(rt);
				return rt;
			}
			var c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
					if (rt is not null && GetComponent(rt) is null) AddComponent(rt);
			if (c is Behaviour b) Engine.Refresh(b);
			return c;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		public Component GetComponent(Type type)
		{
			foreach (var c in m_Components) if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		internal Component GetComponent(string type)
		{
			foreach (var c in m_Components) if (c.GetType().Name == type || c.GetType().FullName == type) return c;
			return null;
		}
		public T[] GetComponents<T>() => m_Components.Where(c => c is T).Cast<T>().ToArray();
		internal Component[] GetComponents(Type type) => m_Components.Where(type.IsInstanceOfType).ToArray();

		internal IEnumerable<GameObject> SelfAndDescendants(bool includeInactive)
		{
			if (!includeInactive && !ActiveChain) yield break;
			yield return this;
			foreach (var child in m_Transform.m_Children.ToArray())
				foreach (var g in child.m_GameObject.SelfAndDescendants(includeInactive)) yield return g;
		}
		IEnumerable<GameObject> SelfAndAncestors(bool includeInactive)
		{
			for (var t = m_Transform; t is not null; t = t.m_Parent)
				if (includeInactive || t.m_GameObject.ActiveChain) yield return t.m_GameObject;
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			foreach (var g in SelfAndDescendants(includeInactive)) { var c = g.GetComponent(typeof(T)); if (c is not null) return (T)(object)c; }
			return default;
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) => SelfAndDescendants(includeInactive).SelectMany(g => g.GetComponents(type)).ToArray();

		public T GetComponentInParent<T>() => (T)(object)GetComponentInParent(typeof(T), false);
		public Component GetComponentInParent(Type type, bool includeInactive)
		{
			foreach (var g in SelfAndAncestors(includeInactive)) { var c = g.GetComponent(type); if (c is not null) return c; }
			return null;
		}
		public T[] GetComponentsInParent<T>(bool includeInactive) => SelfAndAncestors(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();

		// ---- messages: every script on the object (or its active subtree) with a method of that name ----
		public void SendMessage(string methodName, SendMessageOptions options) => Deliver(new[] { this }, methodName, null, options);
		public void SendMessage(string methodName, object value, SendMessageOptions options) => Deliver(new[] { this }, methodName, value, options);
		public void BroadcastMessage(string methodName, SendMessageOptions options) => Deliver(SelfAndDescendants(false).ToArray(), methodName, null, options);
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) => Deliver(SelfAndDescendants(false).ToArray(), methodName, parameter, options);

		static void Deliver(GameObject[] targets, string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			foreach (var g in targets)
			{
				if (!g.ActiveChain) continue;
				foreach (var c in g.m_Components.ToArray())
					if (c is MonoBehaviour mb && !mb.m_Destroyed && Engine.SendMessageTo(mb, methodName, value)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver && targets.Length > 0)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		// ---- cloning (used by Object.Instantiate) ----
		internal static GameObject CloneHierarchy(GameObject src, Dictionary<Object, Object> map)
		{
			var st = src.m_Transform;
			var go = new GameObject(src.name, false, st is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.m_Tag = src.m_Tag;
			go.layer = src.layer;
			go.hideFlags = src.hideFlags;
			map[src] = go;
			map[st] = go.m_Transform;
			go.m_Transform.CopyLocal(st);
			foreach (var c in src.m_Components)
			{
				if (c is Transform) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.m_GameObject = go;
				go.m_Components.Add(nc);
				map[c] = nc;
			}
			foreach (var child in st.m_Children.ToArray())
			{
				var cg = CloneHierarchy(child.m_GameObject, map);
				cg.m_Transform.SetParentRaw(go.m_Transform, false);
			}
			return go;
		}
	}
}
