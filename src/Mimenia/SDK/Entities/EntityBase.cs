using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using JetBrains.Annotations;
using Prime31;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
	public abstract class EntityBase : ScriptableObject, ISerializable<JsonObject>
	{
		public event Action<EntityBase, EntityState> OnStateChangedEvent;

		private ushort _ID;

		protected EntityType entityType;
		private EntityData _mEntityData;

		private Vector3 viewObjectPosition;

		private EntityState m_currentEntityState;
		/// <summary> Event called when entity is successfully created, with it's GameObject in the Map </summary>
		public static event Action<EntityBase> OnEntityCreate;

		/// <summary> Event called when entity is successfully destroyed, from Map. Should use to clear Views, getting them from entity </summary>
		public static event Action<EntityBase, bool> OnEntityDestroy;
		public event Action<bool> OnThisEntityDestroy;

		/// <summary> Event called when initialized or destroyed entity's view object </summary>
		public static event Action<EntityView, bool> OnEntityVisibility;
		public event Action<EntityView, bool> OnThisEntityVisibility;
		
		public string name { get { return EntityData.name; } set { base.name = value; } }

		public override string ToString()
		{
			return EntityData.name + " - " + ID;
		}

		private List<ScriptableObject> components;
		private List<iComponentData> componentData;

		/// <summary>
		/// User-set ID. This int goes into a Dictionary. Not serialized
		/// </summary>
		public ushort ID
		{
			get { return _ID; }
			set { _ID = value; }
		}

		public bool IsDefault
		{
			get { return EntityID.GetDefault(ID); }
		}

		public ushort IDLocal
		{
			get { return EntityID.GetID(ID); }
		}

		public bool IsTemporary { get; protected set; }

		/// <summary>
		/// Derived from EntityView class, is the actual object in the map
		/// </summary>
		[CanBeNull]
		public EntityView ViewObject { get; protected set; }
		[CanBeNull]
		public GameObject ViewGameObject
		{
			get { return ViewObject != null ? ViewObject.gameObject : null; }
		}
		/// <summary>
		/// Should refer to the object's local position - user-set by Unity method SetupPosition
		/// </summary>
		public Vector3 ViewObjectPosition
		{
			get {
				if (ViewObject != null) return ViewObject.Transform.localPosition;
				return viewObjectPosition;
			}
			set
			{
				viewObjectPosition = value;
				if (ViewObject != null) ViewObject.Transform.localPosition = value;
			}
		}

		/// <summary>
		/// Should refer to the object's world position - user-set by Unity method SetupPosition
		/// </summary>
		public Vector3 ViewObjectWorldPosition
		{
			get
			{
				if (ViewObject != null) return ViewObject.Transform.position;
				return viewObjectPosition;
			}
			set
			{
				if (ViewObject != null)
				{
					ViewObject.Transform.position = value;
					viewObjectPosition = ViewObject.Transform.localPosition;
				}
			}
		}

		public Transform ViewObjectTransform
		{
			get { return ViewObject != null ? ViewObject.Transform : null; }
		}

		/// <summary>
		/// Derived from EntityView class object's BubbleNode
		/// </summary>
		public Transform BubbleNode
		{
			get { return ViewObject != null ? ViewObject.BubbleNode : null; }
		}

		public Player Player
		{
			get { return Controller.Player; }
		}

		/// <summary>
		/// The main controller of the map object. Parent is entity this one stands on
		/// </summary>
		[NonSerialized]
		public EntitiesController Controller;

		private EntityBase parent = null;

		public EntityBase Parent
		{
			get { return parent; }
			set
			{
				parent = value;
				ViewObjectUpdateParent();
			}
		}
		

		/// <summary>
		/// Serializable entity in JSON
		/// </summary>
		public JsonObject JSONData { get; set; }

		public EntitiesController.EntityDefault Defaults { get; set; }

		public virtual EntityData EntityData
		{
			get { return _mEntityData; }
		}

		public EntityData EntityDataActual
		{
			get { return _mEntityData; }
		}

		public EntityState CurrentEntityState {
			get
			{
				return m_currentEntityState;
			}
			set
			{
				StateChange(value);
			}
		}

		public void StateChange(EntityState _newState)
		{
			_newState = OnStateChanged(_newState);

			foreach (var comp in componentData)
			{
				comp.OnStateChanged((byte) _newState);
			}

			m_currentEntityState = _newState;
			OnAfterStateChanged(_newState);
			OnStateChangedEvent.Execute(this, m_currentEntityState);
		}

		public void StateChange(iComponentData _sender, EntityState _newState)
		{
			CurrentEntityState = _newState;
		}

		public void StateReset(iComponentData _sender)
		{
			StateChange(_sender, 0);
		}

		protected virtual EntityState OnStateChanged(EntityState _newState)
		{
			return _newState;
		}

		protected virtual void OnAfterStateChanged(EntityState _newState)
		{

		}



		protected virtual void OnLevelChanged(EntityLevelData _levelData)
		{
			
		}

		protected virtual void Init()
		{
			
		}

		public virtual void Start()
		{
			
		}

		/// <summary> Called when the next" could be called </summary>
		public virtual void OnBuilt()
		{

		}

		/// <summary>
		/// Creates entity, which contains the data of the building with set position
		/// </summary>
		/// <param name="_data"></param>
		/// <param name="_position"></param>
		/// <returns></returns>
		public static EntityBase Create(EntityData _data, Vector3 _position, ushort? _id = null, EntitiesController _controller = null)
		{
			if (_data == null)
			{
#if UNITY_EDITOR
				Debug.LogError("Tried creating invalid entity. EntityData is null");
#endif
				return null;
			}
			// Creating entity from data
			EntityBase entity = (EntityBase) CreateInstance(_data.GetBehaviour());
			entity._mEntityData = _data;
			entity.ID = _id.HasValue ? _id.Value : (ushort) 0;

			if (_controller == null) _controller = Player.Active.Entities;

			var temp = _controller.Transform.InverseTransformPoint(_position);
			entity.ViewObjectPosition = temp;

			var l = _data.ComponentList();
			entity.components = l;
			entity.componentData = new List<iComponentData>(l.Count);
			foreach (iComponent component in l)
			{
				entity.componentData.Add(component.MakeData(entity));
			}

			entity.Controller = _controller;
			_controller.AddEntity(entity);


			entity.Init();
			_controller.RegisterStart(entity);

			if (OnEntityCreate!= null) OnEntityCreate(entity);
			
			return entity;
		}

		/// <summary>
		/// Creates an entity in SuperEntitiesController from JsonObject
		/// </summary>
		/// <param name="_data">JsonObject from JSON file</param>
		/// <param name="_controller">Source controller of entity, it being in Absolute Coordinates instead of parent's</param>
		/// <returns></returns>
		public static EntityBase Create(JsonObject _data, [NotNull] EntitiesController _controller)
		{
			// Finds EntityData from ID
			// Creates entity from data
			// fills it in with data
			// returns it
			ushort eId = JSONHelper.Get(_data, "eId", (ushort)0);
			EntityBase entity = _controller.GetEntityByID(eId);

			var pos = entity == null ? Vector3.zero : entity.ViewObjectPosition;
			var vec = new Vector3(
				JSONHelper.Get(_data, "x", pos.x),
				pos.y,
				JSONHelper.Get(_data, "z",pos.z));

			if (entity == null)
			{
				int sId = JSONHelper.Get(_data, "sId", -1);
				EntityData entityChange = EntityDatabase.instance[sId];

				if (entityChange == null)
				{
					return null;
				}

				entity = Create(entityChange, vec, eId, _controller);
			}
			else
			{
				entity.ViewObjectPosition = vec;
			}

			entity.JSONData = _data;
			entity.Deserialize(_data);

			return entity;
		}

		public virtual void Destroy(bool _isClearing = false, bool _removeViewObject = true)
		{
			if (this == null)
			{
				Debug.LogError("Trying to destroy already destroyed object");
				return;
			}

			Controller.RemoveEntity(this, _isClearing);

			OnThisEntityDestroy.Execute(_isClearing);
			OnEntityDestroy.Execute(this, _isClearing);
			
			if (_removeViewObject)
			{
				ViewObjectDestroy();
			}
			else if (ViewObject != null) {
				foreach (var comp in componentData)
				{
					comp.OnViewDisable();
				}
				ViewObject.Entity = null;
			}

			foreach (var comp in componentData)
			{
				comp.Destroy();
			}
			DestroyObject(this);
		}


		/// <summary>
		/// Called before Unity serializes object
		/// </summary>
		public virtual void BeforeSerialize(){}

		/// <summary>
		/// When you save state, generates object with all the fields saved in it.
		/// </summary>
		/// <returns></returns>
		public virtual JsonObject Serialize()
		{
			
			Vector3 vec = ViewObjectPosition;

			var json = new JsonObject {
				{"eId", ID}
			};

			// Check for defaults
			if (!IsDefault)
			{
				json["sId"] = EntityData.id;
			}

			if (Defaults == null || vec != Defaults.Position)
			{
				json["x"] = vec.x;
				json["z"] = vec.z;
			}
			if ((byte) CurrentEntityState != 0) json["st"] = (byte) CurrentEntityState;

			JsonObject jsonComponents = null;
            
			foreach (var component in componentData)
			{
				var jsonComponentData = component.Serialize();

				if (jsonComponentData != null)
				{
					if (jsonComponents == null) jsonComponents = new JsonObject();
					jsonComponents[component.NameShort()] = jsonComponentData;
				}
			}
			if (jsonComponents != null) json["cm"] = jsonComponents;

			JSONData = json;
			return json;
		}

		public virtual void Deserialize(JsonObject _data)
		{
			var comps = JSONHelper.Get(_data, "cm", (JsonObject)null);

			if (comps != null)
			{
				foreach (var pair in comps)
				{
					var comp = componentData.Find(t => t.NameShort() == pair.Key);
					if (comp != null) comp.Deserialize((JsonObject)pair.Value);
				}
			}

			CurrentEntityState = (EntityState)JSONHelper.Get(_data, "st", (byte)0);
		}

		public virtual void AfterDeserialize(JsonObject _data)
		{
			
		}



		/// <summary>
		/// Creates a ViewObject using current serialized position,
		/// by instantiating EntityData prefab
		/// and using ViewObjectsController
		/// </summary>
		public EntityView ViewObjectCreate(Vector3 _position)
		{
			ViewObjectPosition = _position;
			return ViewObjectCreate();
		}
		public EntityView ViewObjectCreate()
		{
			return ViewObjectCreate(EntityData);
		}

		protected bool IsInitializing { get; private set; }

		/// <summary>
		/// Creates a game object using current serialized position,
		/// by instantiating EntityDataBase prefab
		/// and using entity's Controller
		/// by default it's ownership
		/// </summary>
		public EntityView ViewObjectCreate(EntityData _entity)
		{
			if (ViewObject != null) return ViewObject;

			var view = ViewObjectCreateBase(_entity);

			return ViewObjectCreate(_entity, view);
		}

		private EntityView ViewObjectCreateBase(EntityData _entity)
		{
			if (ViewObject != null) return ViewObject;
			if (_entity == null)
			{
				Debug.LogError("EntityData is null! Cannot create object");
				return null;
			}


			IsInitializing = true;

			GameObject go = ViewObjectInstantiate(_entity);

			if (go == null)
			{
				return null;
			}

			go.name = _entity.name;

			var view = go.GetComponent<EntityView>() ?? go.AddComponent<EntityView>();
			view.transform.localPosition = ViewObjectPosition;

			view.Entity = this;
			ViewObject = view;

			go.SetActive(true);


			ViewObjectUpdateParent();

			IsInitializing = false;

			return view;
		}

		private EntityView ViewObjectCreate(EntityData _entity, EntityView _view)
		{
			var view = _view;

			if (view == null)
			{
				IsInitializing = false;
				return null;
			}

			IsInitializing = true;

			foreach (var comp in componentData)
			{
				comp.OnViewEnable(ViewObject);
			}
			foreach (var vi in view.ViewInterfaces)
			{
				vi.Init(this, _entity);
			}


			OnViewEnable();
			CurrentEntityState = CurrentEntityState;

			if (ViewObject == null)
			{
				Debug.LogError("View Object " + name + " got deleted during initialization event.");
				return null;
			}

			OnThisEntityVisibility.Execute(ViewObject, true);
			OnEntityVisibility.Execute(ViewObject, true);


			IsInitializing = false;

			return ViewObject;
		}

		private void ViewObjectUpdateParent()
		{
			if (ViewObject == null) return;

			if (parent != null)
			{
				if (parent.ViewObject != null)
				{
					ViewObject.Transform.SetParent(parent.ViewObject.ChildNode, false);
				}
				else
				{
					var parentView = parent.ViewObjectCreateBase(parent.EntityData);
					ViewObject.Transform.SetParent(parentView.ChildNode, false);
					parent.ViewObjectCreate(parent.EntityData, parentView);
				}
			}
			else {
				ViewObject.Transform.SetParent(Controller.Transform, false);
			}
		}

		/// <summary>
		/// Instantiates Data's ViewObject
		/// </summary>
		protected virtual GameObject ViewObjectInstantiate(EntityData _entity)
		{
			_entity.prefab.SetActive(false);
			var gm = Instantiate(_entity.prefab);
			_entity.prefab.SetActive(true);
			return gm;
		}

		protected virtual void OnViewEnable()
		{
			
		}


		/// <summary>
		/// Destroys game object, should be used, when changed position, but not destroying the entity
		/// 
		/// IT DOES SAVE POSITION!!!
		/// Careless usage could lead to changing position of ViewObject!
		/// </summary>
		public void ViewObjectDestroy()
		{
			if (ViewObject == null) return;

			ViewObjectPosition = ViewObject.Transform.localPosition;
			OnThisEntityVisibility.Execute(ViewObject, false);
			OnEntityVisibility.Execute(ViewObject, false);
			try
			{
				foreach (var comp in componentData)
				{
					comp.OnViewDisable();
				}

				OnViewDisable();
			} catch (Exception e)
			{
				Debug.LogError(e + "\n" + e.StackTrace);
			}

			if (ViewObject != null)
			{
				ViewObjectDestructor();
				ViewObject = null;
			}
		}

		protected virtual void ViewObjectDestructor()
		{
			UnityEngine.Object.Destroy(ViewObject.gameObject);
		}

		protected virtual void OnViewDisable()
		{
			
		}

		public T GetViewComponent<T>() where T : Component
		{
			if (ViewObject == null) return null;
			return ViewObject.GetComponent<T>();
		}

		public T GetViewComponentInChildren<T>() where T : Component
		{
			if (ViewObject == null) return null;
			return ViewObject.GetComponentInChildren<T>(true);
		}

		public List<iComponentData> GetData()
		{
			return componentData;
		}

		protected TComp GetComponent<TComp>() where TComp : ScriptableObject, iComponent
		{
			for (int i = 0; i < components.Count; i++)
			{
				var component = components[i];

				if (component is TComp) return component as TComp;
			}

			return null;
		}

		public TData GetData<TData>() where TData : class, iComponentData
		{
			for (int i = 0; i < componentData.Count; i++)
			{
				var data = componentData[i];

				if (data is TData) return data as TData;
			}

			return null;
		}

		public iComponentData GetData(Type _type)
		{
			return componentData.Find(_type.IsInstanceOfType);
		}

		public TSettings GetSettings<TSettings>() where TSettings : class, iComponentSettings
		{
			var data = componentData.Find(t => t.GetSettings is TSettings);
			return (TSettings) (data != null ? data.GetSettings : null);
		}

		/// <summary>
		/// Warning! Heavy method!
		/// Using it a lot will cause horrible amounts of GC
		/// 
		/// Only use for debugging and editor purposes!
		/// </summary>
		public void EditorDeserialize(string _json)
		{
			JsonUtility.FromJsonOverwrite(_json, this);
		}
	}
}
