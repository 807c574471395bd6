/*
 * Base class for one quest task run as a tutorial stage inside a QuestActions. On enable it
 * subscribes to its root's stop and to quest manager begin and complete events, and calls
 * OnQuestBegin when its quest is already playing. On begin it initializes objectives, then either
 * abandons the quest or starts the subclass logic. The ShowObject overloads resolve entities or
 * objects to a nearest target and hand it to the owning stage's camera call. Progress changes are
 * relayed to a global event, and save data records only the skipped flag.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using JetBrains.Annotations;
using Prime31;
using UnityEngine;

public abstract class QuestLogic : TutorialPrefab, Mimenia.SDK.ISerializable<JsonObject>
{
	#region Base

	protected QuestLogic()
	{
		this.IsLoaded = false;
		this.IsSkipped = false;
		// Every progress update is also forwarded to the global event with this task as argument.
		this.onProgressUpdate += () => OnGlobalProgressUpdate.Execute(this);
	}

	protected abstract void OnStart();

	public abstract QuestActions.Objective GetObjectivesInfo();

	protected Action onProgressUpdate;

	public event Action OnProgressUpdate
	{
		add { this.onProgressUpdate += value; }
		// Removal is skipped when there are no handlers.
		remove { if (this.onProgressUpdate != null) this.onProgressUpdate -= value; }
	}

	public static event Action<QuestLogic> OnGlobalProgressUpdate;

	protected QuestActions OwnerActions
	{
		get { return this.Root as QuestActions; }
	}

	public abstract void Show();

	protected virtual void OnOwnerEnd()
	{
	}

	protected virtual void OnQuestEnd()
	{
	}

	protected virtual void OnQuestBegin()
	{
		this.InitObjectives();
	}

	/// <summary>
	/// Objectives are initialized before ShouldAbandon so subclasses can judge from fresh state.
	/// </summary>
	protected override void OnBegin()
	{
		base.OnBegin();
		this.InitObjectives();
		
		if (this.ShouldAbandon())
		{
			this.Abandon();
		}
		else
		{
			this.OnStart();
		}
	}

	public virtual void CopyObjectiveTo(QuestLogic _dest)
	{
		
	}
	#endregion

	/// <summary>
	/// Only a skipped task writes data; otherwise an empty object is saved.
	/// </summary>
	public virtual JsonObject Serialize()
	{
		if (IsSkipped)
		{
			var data = new JsonObject();
			data.Add("skp", IsSkipped);
			return data;
		}
		return new JsonObject();
	}

	protected bool IsLoaded{ get; private set; }

	public virtual void Deserialize(JsonObject _data)
	{
		// IsLoaded records whether any save data was given.
		this.IsLoaded = _data != null;
		this.IsSkipped = _data.Get("skp", false);
	}

	public bool IsSkipped { get; protected set; }

	/// <summary>
	/// Repeated calls have no effect; the first marks the task skipped and completes it.
	/// </summary>
	public void Skip()
	{
		if (this.IsSkipped) return;
		this.IsSkipped = true;
		this.Complete();
	}

	public virtual void InitObjectives( bool _forced = false )
	{
		
	}

	public virtual bool ShouldAbandon()
	{
		return false;
	}

	/// <summary>
	/// Прерывает выполнение квеста. (Используется для случаев, когда при
	/// загрузке сохранения мы понимаем, что выполнение квеста невозможно из-за
	/// изменившихся обстоятельств или нагенереных квестодателей.)
	/// </summary>
	public void Abandon()
	{
		// Marks the whole order complete before stopping it, then stops the owning stage and
		// completes this task.
		if (this.OwnerActions != null)
		{
			if (OwnerActions.Orders != null)
			{
				OwnerActions.Orders.IsComplete = true;
				OwnerActions.Orders.Stop();
			}

			OwnerActions.Stop();
		}

		Complete();
	}

	#region Hints

	/// <summary>
	/// Возвращает строку с поясняющим текстом по случайным причинам, из-за
	/// которых выполнение квеста может пойти не так (например, если
	/// генерировался список целей квеста, нужный объект отсутствует).
	/// </summary>
	[CanBeNull]
	public virtual string GetObjectivesCorrect()
	{
		return null;
	}

	[CanBeNull]
	public virtual Item[] GetBonusReward()
	{
		return null;
	}

	/// <summary>
	/// Returns "made by" plus the producer's name when some entity produces the item, else the
	/// item's own info text.
	/// </summary>
	protected string GetItemHint( [NotNull] ItemData _item )
	{
		if (_item == null)
			return null;

		var producer = EntityDatabase.instance.GetProducer(_item.id);
		return producer == null ? Language.Get(_item.name + "_info") : Language.Get("made_by") + " " + producer.name.CapitalLocalize();
	}
	#endregion

	#region Show

	/// <summary>
	/// Gathers the player's entities of every kind; if there are none, opens the shop for the first
	/// kind when allowed.
	/// </summary>
	protected void ShowObject(IList<EntityData> _kinds, bool _showShop = true)
	{
		if(_kinds == null || _kinds.Count == 0)
			return;

		var entitiesList = new List<EntityBase>();
		foreach (var kind in _kinds)
		{
			entitiesList.AddRange( Mimenia.SDK.Player.Current.Entities.GetEntities( kind ) );
		}

		if (entitiesList.Count == 0)
		{
			if (_showShop)
			{
				ShopWindow.Show(_kinds[0]);
			}
			return;
		}
		this.ShowObject(entitiesList, false);
	}

	protected void ShowObject([NotNull] EntityData _kind, bool _showShop = true)
	{
		if (_kind == null)
			return;

		var lst = Mimenia.SDK.Player.Current.Entities.GetEntities( _kind );
		if (lst.Count == 0)
		{
			if (_showShop)
			{
				ShopWindow.Show(_kind);
			}
			return;
		}
		this.ShowObject(lst, false);
	}

	/// <summary>
	/// Keeps only the vertical world size: a WorldSize of (2, 3, 4) gives (0, 3, 0). Without map
	/// settings it is one unit up.
	/// </summary>
	private static Vector3 ScaledSize( EntityBase _ent )
	{
		var setting = _ent.GetSettings<ComponentMapObjectSettings>();

		if ( setting == null )
			return Vector3.up;

		return Vector3.Scale( Vector3.up, setting.WorldSize );
	}

	/// <summary>
	/// Requires a non-null list. Without a floating arrow for the owning stage, the entity nearest
	/// the camera gets one; otherwise the first entity is used.
	/// </summary>
	protected void ShowObject(IList<EntityBase> _entity, bool _showShop = false)
	{
		if (_entity.Count == 0)
		{
			if (_showShop)
			{
				ShopWindow.Show();
			}
			return;
		}

		EntityBase entity;
		if (!FloatingGUI.DoesExists(this.OwnerActions))
		{
			entity = GameCamera.instance.FindNearest<EntityBase>(_entity);
			FloatingGUI.ArrowShow(this.OwnerActions, entity.ViewObjectTransform, ScaledSize(entity));
		}
		else
		{
			entity = _entity[0];
		}
		this.OwnerActions.ShowObject(entity.ViewObjectTransform);
	}

	protected void ShowObject(EntityBase _entity, bool _showShop = false)
	{
		if (_entity == null)
		{
			if (_showShop)
			{
				ShopWindow.Show();
			}
			return;
		}

		this.OwnerActions.ShowObject(_entity.ViewObjectTransform);
	}

	protected void ShowObject(IList<GameObject> _objects)
	{
		if (_objects == null)
			return;

		this.ShowObject(GameCamera.instance.FindNearest(_objects));
	}

	protected void ShowObject(GameObject _object)
	{
		this.OwnerActions.ShowObject( _object != null ? _object.transform : null );
	}

	#endregion

	#region Execution Managing

	/// <summary>
	/// Tasks outside a QuestActions have no quest to wait for and begin their quest logic at once.
	/// </summary>
	protected override void OnEnable()
	{
		base.OnEnable();
		if (Root != null)
		{
			this.Root.OnStopEvent += OnStop;
		}
		if (this.OwnerActions != null)
		{
			CBQuestManager.OnQuestBegin += CheckQuestBegin;
			CBQuestManager.OnQuestComplete += CheckQuestComplete;
			if (Mimenia.SDK.Player.Current.Quests.IsPlaying(this.OwnerActions.OwnerQuest))
			{
				OnQuestBegin();
			}
		}
		else OnQuestBegin();
	}

	/// <summary>
	/// Mirrors OnEnable: standalone tasks end their quest logic here, others unsubscribe from the
	/// quest manager.
	/// </summary>
	protected virtual void OnDisable()
	{
		if (Root != null)
		{
			this.Root.OnStopEvent -= OnStop;
		}
		if (this.OwnerActions != null)
		{
			CBQuestManager.OnQuestBegin -= CheckQuestBegin;
			CBQuestManager.OnQuestComplete -= CheckQuestComplete;
		}
		else OnQuestEnd();
	}

	/// <summary>
	/// Only reacts to events for the order that runs this task's stage.
	/// </summary>
	private void CheckQuestComplete(QuestActionsOrder _questActionsOrder)
	{
		if (_questActionsOrder == this.OwnerActions.Orders)
		{
			this.OnQuestEnd();
		}
	}

	private void CheckQuestBegin(QuestActionsOrder _questActionsOrder)
	{
		if ( _questActionsOrder == this.OwnerActions.Orders )
		{
			this.OnQuestBegin();
		}
	}

	private void OnStop(ITutorialStageController _tutorialStageController)
	{
		OnOwnerEnd();
	}

	protected override bool ContinueOnEmpty()
	{
		return false;
	}

	public virtual void Refresh()
	{

	}

	#endregion

}
