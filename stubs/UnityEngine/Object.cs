// Stand-in for UnityEngine.Object (Unity engine base object): name, destroy at end of frame,
// "destroyed compares equal to null", Instantiate (deep clone), FindObjectOfType(s).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
		DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
	}

	public class Object
	{
		static int s_NextId;
		internal int m_InstanceID;
		internal bool m_Destroyed, m_Destroying;
		string m_Name = "";

		public Object()
		{
			m_InstanceID = ++s_NextId;
			Engine.Register(this);
		}

		public string name
		{
			get { return this is Component c && c.m_GameObject is not null ? c.m_GameObject.name : m_Name; }
			set { if (this is Component c && c.m_GameObject is not null) c.m_GameObject.name = value; else m_Name = value ?? ""; }
		}

		public HideFlags hideFlags { get; set; }

		public override string ToString() => name + " (" + GetType().FullName + ")";
		public override bool Equals(object other) => other is Object o ? this == o : (other is null && !IsAlive(this));
		public override int GetHashCode() => m_InstanceID;

		internal static bool IsAlive(Object o) => o is not null && !o.m_Destroyed;

		public static bool operator ==(Object x, Object y)
		{
			if (x is null) return !IsAlive(y);
			if (y is null) return !IsAlive(x);
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object exists) => IsAlive(exists);

		// ---- destruction ----
		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj)) return;
			Engine.ScheduleDestroy(obj, t);
		}
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
		/// <summary>
		/// allowDestroyingAssets is ignored here, unlike Unity, which refuses to destroy an asset
		/// unless it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) => Engine.DestroyNow(obj);
		[Obsolete("use Object.Destroy instead.")]
		public static void DestroyObject(Object obj) => Destroy(obj, 0f);
		/// <summary>
		/// The empty body leaves the target as it is, whereas Unity keeps the target's root object
		/// alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		// ---- finding ----
		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type) => Engine.FindObjects(type, false).FirstOrDefault();
		public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindObjects(typeof(T), false).Cast<T>().ToArray();

		// ---- cloning ----
		public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
			=> (T)Clone(original, null, position, rotation);

		static Object Clone(Object original, Transform parent, Vector3? position = null, Quaternion? rotation = null)
		{
			if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.m_GameObject;
			if (srcGo is null)
			{
				Object copy;
				if (original is ScriptableObject so)
				{
					copy = ScriptableObject.CreateRaw(original.GetType());
					SerializedData.CopyFields(original, copy, null);
				}
				else
				{
					// MemberwiseClone copies field values only, so any reference field still
					// points at the original's object; Unity's Instantiate gives the copy its own
					// duplicate of the object's data.
					copy = (Object)original.MemberwiseClone();
					copy.m_InstanceID = ++s_NextId;
					copy.m_Destroying = false;
					Engine.Register(copy);
				}
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject cs) cs.Wake();
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject go = GameObject.CloneHierarchy(srcGo, map);
			go.name = srcGo.name + "(Clone)";
			Transform t = go.transform;
			if (parent is not null) t.SetParentRaw(parent, false);
			if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
			foreach (var pair in map)
				if (pair.Key is Component c) SerializedData.CopyFields(c, pair.Value, map);
			Engine.RefreshTree(go);
			return original is Component ? map[original] : go;
		}
	}
}
