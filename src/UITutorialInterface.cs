/*
 * Runs the tutorial speech bubble as a single window reached through static methods. Show sets the
 * text, runs the callback of the step it replaces, stores the new one and sets up the next button
 * and optional close-on-click hooks. It then cancels any pending close, opens the window, and
 * either points a tail at an entity's world view or shows a GUI preview of a character. Closing is
 * deferred: TryClose starts TimeoutClose, which closes two frames later unless a new Show cancels
 * it. TimeoutClose, NextStep and OnHide clear OnNext before running it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Candlelight;
using Mimenia.SDK.Data;
using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Tools;
using JetBrains.Annotations;
using UI.ScrollSlot;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Mimenia.SDK;

public class UITutorialInterface : WindowBase, IPointerClickHandler
{
	/// <summary>
	/// Set in Awake, so the static properties work only after the window has woken.
	/// </summary>
	private static UITutorialInterface instance;
	public static BubbleDialog DialogBubblePrefab { get { return instance.dialogBubblePrefab; } }

	public static Button NextButton { get { return instance.nextButton; } }

    [SerializeField] private Button nextButton;
		/// <summary>
		/// Continuation of the current step. Show runs the old value before storing the new one, so
		/// a replaced step's continuation still runs.
		/// </summary>
		private event Action OnNext;
	[SerializeField] private Text text;
	[SerializeField] private GameObject defaultMob;
	[SerializeField] private GameObject place;
	[SerializeField] private GameObject dialogBubble;
	[SerializeField] private BubbleDialog dialogBubblePrefab;
	[SerializeField] private RectTransform tail;
	[SerializeField] private GameObject mobPanel;
	[SerializeField] private GameObject floorObject;

	/// <summary>
	/// True from Show until the next frame through JustShownRoutine; Hide(true) is ignored while it
	/// is set.
	/// </summary>
	bool justShown;
		Coroutine CloseRoutine;
    private EntityBase speakerMob;
    private EntityState prevState;
    private Vector3 dialogPosition;
    private RectTransform dialogRect;
    private RectTransform parentRect;
    private Vector3 offset;
    private Vector2 startTailSize;
	public static Action<WindowBase> onTutorialOpen;
	public static Action<WindowBase> onTutorialClose;

    /// <summary>
    /// SetPosition treats Top and Bottom as left-anchored, and OverHead as neither top nor left, so
    /// it anchors bottom-right.
    /// </summary>
    public enum TutorialPosition
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        OverHead,
        Top,
        Bottom
    }

    [SerializeField] private RectTransform mainPanel;
		[SerializeField, PropertyBackingField("Position")] private TutorialPosition position;

		/// <summary>
		/// Set by AttachTail: true when the bubble has no world target. SetPosition uses it for the
		/// vertical flip and the vertical offset of bottom positions.
		/// </summary>
		[SerializeField] private bool IsTargetingUI = true;
    Coroutine tailRoutine;
    #region POINTER
    #endregion POINTER

			[SerializeField] private float animDelay = 8f;
			public GameObject mobParent;
			Coroutine animationRoutine;

		/// <summary>
		/// The two-frame wait lets a Show in between call CloseCancel, so going straight to the
		/// next step keeps the window open. OnNext is cleared before Close, so OnHide finds nothing
		/// to run, and it runs after the close.
		/// </summary>
		IEnumerator TimeoutClose ()
		{
			yield return null;
			yield return null;
			Action next = OnNext;
			OnNext = null;
			Close(true);
			next.Execute();
			CloseRoutine = null;
				
		}

		IEnumerator JustShownRoutine ()
		{
			justShown = true;
			yield return null;
			justShown = false;
		}

		/// <summary>
		/// Returns false in every case. A close request only starts TimeoutClose, once per pending
		/// close, and only while the window is open and active.
		/// </summary>
		protected override bool TryClose ()
		{
			if (IsOpened && gameObject.activeSelf)
			{
				if (CloseRoutine == null)
					CloseRoutine = StartCoroutine(TimeoutClose());
			}
			return false;
		}

		void CloseCancel ()
		{
			if (CloseRoutine != null)
			{
				StopCoroutine(CloseRoutine);
				CloseRoutine = null;
			}
		}

		void NextStep ()
		{
			Close();
			// OnNext is cleared just before it runs, so each callback runs at most once even
			// though OnHide also calls it.
			Action next = OnNext;
			OnNext = null;
			next.Execute();
		}

		/// <summary>
		/// Caches the bubble's starting position and the tail's starting size for OnShow and
		/// AttachTail to restore. dialogBubble and its parent must be RectTransforms, or the casts
		/// throw.
		/// </summary>
		protected override void Awake ()
		{
			instance = this;
			Settings = WindowSettingPopup;
	        dialogPosition = dialogBubble.transform.localPosition;
	        dialogRect = (RectTransform)dialogBubble.transform;
	        parentRect = (RectTransform)dialogRect.parent;
	        startTailSize = tail.sizeDelta;
	
			nextButton.onClick.AddListener(NextStep);
		}

		public override void OnShow ()
		{
			CloseCancel();
			onTutorialOpen.Execute(this);
			// Because speakerMob is cleared just before the test, the condition holds. The preview
			// is shown, the bubble returns to its cached position, and the method returns.
			speakerMob = null;
			if (speakerMob == null || speakerMob.ViewGameObject == null)
			{				
			    mobParent.SetActive(true);
				place.SetActive(true);
			    dialogBubble.transform.localPosition = dialogPosition;
			    return;
			}
		    mobParent.SetActive(false);
			place.SetActive(false);
			prevState = speakerMob.CurrentEntityState;
		    speakerMob.StateChange(EntityState.Dialog);

		    Animator animator = speakerMob.ViewGameObject.GetComponentInChildren<Animator>();
		    if (animator != null)
		    {
		        animator.Play("Hello");
		    }
		    GameCamera.instance.Follow(speakerMob.ViewObjectTransform);
		    GameCamera.instance.Zoom(0f);
		}
		
		/// <summary>
		/// Its world position plus offset goes to screen space through the main camera, then into
		/// parentRect coordinates through the HUD camera.
		/// </summary>
		void LateUpdate ()
		{
		    if (speakerMob == null)
		    {
		        return;
		    }
		
		    Vector2 result = RectTransformUtility.WorldToScreenPoint(Camera.main, speakerMob.ViewObjectWorldPosition + offset);
		    RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, result, HUD.camera, out result);
		    dialogRect.localPosition = result;
		}

		/// <summary>
		/// The speaker's earlier state is restored only from player level 3 up. The pending
		/// callback and onTutorialClose fire on every hide.
		/// </summary>
		public override void OnHide ()
		{
		    if (speakerMob != null)
		    {
		        GameCamera.instance.Zoom(GameCamera.ZoomLevel.AlternateClamp);
                if (Player.Current.level >= 3)
  			        speakerMob.StateChange(prevState);
            }
			GameCamera.OnClick -= OnClick;
			Action next = OnNext;
			OnNext = null;
			next.Execute();
			onTutorialClose.Execute(this);
		}

		/// <summary>
		/// Show subscribes both overloads only when _closeOnAnyClick is set; the UI overload
		/// ignores events that are not eligible for a click.
		/// </summary>
		void OnClick (Transform _transform)
		{
			Close();
		}
		void OnClick (List<RaycastResult> _raycastResults, PointerEventData _pointerEventData)
        {
			if (_pointerEventData.eligibleForClick)
				Close();
        }

		/// <summary>
		/// A click on the window closes it only while a callback is pending.
		/// </summary>
		public void OnPointerClick (PointerEventData eventData)
		{
			if (eventData.eligibleForClick && OnNext != null)
				Close();
		}

	public static void Show (string _text, [CanBeNull] Action _onNext, TutorialPosition _position = TutorialPosition.TopLeft, TriLogic _forceButton = TriLogic.Any, UnityEngine.Object mob = null, bool _closeOnAnyClick = false)
		{
			UITutorialInterface tutorialInterface = GUIManager.Instance.GetWindow<UITutorialInterface>();
			tutorialInterface.text.text = _text;
			tutorialInterface.OnNext.Execute();
			tutorialInterface.OnNext = _onNext;
			// Any shows the next button only when there is a callback; Yes and No force it on or
			// off.
			switch (_forceButton)
			{
				case TriLogic.Any:
					tutorialInterface.nextButton.gameObject.SetActive(_onNext != null);
					break;
				case TriLogic.Yes:
				case TriLogic.No:
					tutorialInterface.nextButton.gameObject.SetActive(_forceButton == TriLogic.Yes);
					break;
			}
			// Removing the handlers before adding them stops repeated Show calls from stacking
			// them.
			GameCamera.OnClickUI -= tutorialInterface.OnClick;
			GameCamera.OnClick -= tutorialInterface.OnClick;
			if (_closeOnAnyClick)
			{
				GameCamera.OnClick += tutorialInterface.OnClick;
				GameCamera.OnClickUI += tutorialInterface.OnClick;
			}
			tutorialInterface.CloseCancel();
			if (!tutorialInterface.IsOpened)
				tutorialInterface.Open();
			Transform _target = null;
            EntityBase entityBase = mob as EntityBase;
		    if (entityBase != null)
		    {
		        entityBase.ViewObjectCreate();
				// The entity's view becomes the tail target only if no opened window lacks both
				// bits 4 and 16 of its Settings. Otherwise the entity's prefab is previewed.
				if (entityBase.ViewObject != null && !GUIElement<WindowBase>.Opened.Contains((t) => !((((int)t.Settings & 4) > 0) || (((int)t.Settings & 16) > 0))))
				{
					_target = entityBase.ViewObjectTransform;
				}
				else
				{
					mob = entityBase.EntityData.prefab;
				}
			}
            // Without a world target the tail sits under the preview. A mob of any other Object
            // type becomes a null GameObject, so ShowMob falls back to defaultMob.
            if (mob == null || mob is GameObject || _target == null)
            {
                tutorialInterface.AttachTail(null);
	           	tutorialInterface.mobPanel.SetActive(true);
				tutorialInterface.ShowMob(mob as GameObject);
			}
            else
            {
				tutorialInterface.mobPanel.SetActive(false);
                tutorialInterface.HideMobsPrefabs();
                tutorialInterface.AttachTail(_target);
            }
			tutorialInterface.SetPosition(_position);
			// StartCoroutine needs an active GameObject, so justShown stays false when the window
			// is inactive.
			if (tutorialInterface.gameObject.activeSelf)
			{
				tutorialInterface.StartCoroutine(tutorialInterface.JustShownRoutine());
			}
		}

		public TutorialPosition Position
		{
			get
			{
				return position;
			}
			set
			{
				SetPosition(value);
			}
		}
		/// <summary>
		/// Asking for the current position returns at once. Example: TopRight gives anchor (1,1)
		/// and scale (-1,1,1); with pivot.y 0.5 and height 200 the panel sits at y -100.
		/// BottomRight with a world target counts as over-head: scale (-1,-1,1) and y = (1 - 0.5) *
		/// 200 = 100.
		/// </summary>
		void SetPosition (TutorialPosition _position)
		{
			if (position == _position)
				return;
			bool top = (_position == TutorialPosition.TopLeft || _position == TutorialPosition.TopRight || _position == TutorialPosition.Top);
			bool left = (_position == TutorialPosition.TopLeft || _position == TutorialPosition.BottomLeft || _position == TutorialPosition.Top || _position == TutorialPosition.Bottom);
			bool overHead = !top && !IsTargetingUI;
			mainPanel.anchorMin = new Vector2(left ? 0f : 1f, top ? 1f : 0f);
			mainPanel.anchorMax = mainPanel.anchorMin;
			text.rectTransform.localScale = left ? new Vector3(1f, overHead ? -1f : 1f, 1f) : new Vector3(-1f, overHead ? -1f : 1f, 1f);
			mainPanel.localScale = text.rectTransform.localScale;
			nextButton.transform.localScale = mainPanel.localScale;
			mainPanel.anchoredPosition = new Vector2(0f, (top ? mainPanel.pivot.y - 1f : (IsTargetingUI ? mainPanel.pivot.y : 1f - mainPanel.pivot.y)) * mainPanel.rect.height);
			position = _position;
		}

		/// <summary>
		/// Without a target the tail is moved horizontally under place and given its starting size.
		/// </summary>
		void AttachTail (Transform _target)
		{
			Extensions.StopCoroutine(this, ref tailRoutine);
			tail.gameObject.SetActive(true);
			IsTargetingUI = (_target == null);
			if (_target == null)
			{
				RectTransform tailParent = (RectTransform)tail.parent;
				Vector3 placeWorldPos = tailParent.InverseTransformPoint(place.transform.position);
				tail.localPosition = new Vector3(placeWorldPos.x, tail.localPosition.y, 0f);
				tail.sizeDelta = startTailSize;
				return;
			}
			tailRoutine = StartCoroutine(AttachTailRoutine(_target));
		}


		IEnumerator AttachTailRoutine (Transform _target)
		{
			RectTransform tailParent = (RectTransform)tail.parent;
			float tailW = tailParent.rect.width;
			float tailHW = tailW * 0.5f;
			float tailHH = Screen.height * 0.5f;
			RectTransform panelParent = (RectTransform)mainPanel.parent;
            // Starts large so the first frame's Lerp factors clamp to 1 and snap onto the target.
            // Later frames use deltaTime: 0.02 gives factors 0.2 and 0.5.
            float delta = 1000;
			while (_target != null)
			{
				Vector3 screenPos = GameCamera.instance.camera.WorldToScreenPoint(_target.position);
				Vector3 targetUIPos = HUD.camera.ScreenToWorldPoint(screenPos);
				// Top and Bottom panels also slide sideways toward the target, clamped so they
				// stay inside their parent.
				if (position == TutorialPosition.Top || position == TutorialPosition.Bottom)
				{
					Vector3 targetUiLocalPos = tailParent.InverseTransformPoint(targetUIPos);
					mainPanel.anchoredPosition = Vector3.Lerp(mainPanel.anchoredPosition, new Vector3(Mathf.Clamp(targetUiLocalPos.x, 0f, panelParent.rect.width - mainPanel.rect.width), mainPanel.anchoredPosition.y, 0f), 10 * delta);
				}

				Vector3 targetUiLocalPosOriginal = tailParent.InverseTransformPoint(targetUIPos);
				// The tail shrinks near the edges. x = tailHW gives xPercent 1.5, and x = 0 or
				// tailW gives 0.5. Mid-screen y gives yPercent 2 and the top or bottom edge gives
				// 1. Products under 0.5 drop to 0, e.g. 0.6 * 0.8 = 0.48 collapses the tail.
				float xPercent = 1.5f  - Mathf.Abs(targetUiLocalPosOriginal.x / tailHW - 1);
				float yPercent = 2f - Mathf.Abs((screenPos.y / tailHH - 1));
				float percent = Mathf.Clamp(xPercent * yPercent, 0f, 1f);

				if (percent < 0.5f)
					percent = 0f;

				tail.localPosition = Vector3.Lerp(tail.localPosition, new Vector3(Mathf.Clamp(targetUiLocalPosOriginal.x, 0f, tailW), tail.localPosition.y, 0f), 25 * delta);
				tail.sizeDelta = Vector3.Lerp(tail.sizeDelta, startTailSize * percent, 10 * delta);
				yield return null;
                delta = Time.deltaTime;
			}
			// When the target is destroyed, the tail is hidden after one more frame. A later
			// AttachTail shows it again.
			yield return null;
			tail.gameObject.SetActive(false);
		}

		/// <summary>
		/// Закрывает тутор если задано weak - закроет только если окно открылось давно. Используется для кнопок которые и так закроют тутор, но уже после обработки своего клика.
		/// </summary>
		public static void Hide (bool _weak = false)
		{
			// Weak mode depends on justShown, which stays true only until the frame after Show.
			UITutorialInterface tutorialInterface = GUIManager.Instance.GetWindow<UITutorialInterface>();
			if (tutorialInterface.IsOpened && (!_weak || !tutorialInterface.justShown))
			{
				tutorialInterface.Close();
			}
		}

		public static bool IsOpen ()
		{
			UITutorialInterface tutorialInterface = GUIManager.Instance.GetWindow<UITutorialInterface>();
			return tutorialInterface.gameObject.activeSelf && !tutorialInterface.isClosing;
		}

    public void ShowMob(GameObject entityCustomer)
    {
        if (entityCustomer == null)
            entityCustomer = defaultMob;

        ShowMobsPrefab(entityCustomer);
    }

    /// <summary>
    /// Maps the prefab to its GUI version and floor setting through CharacterPrefabs. It then
    /// reuses a cached instance with the same name or builds a new one, so different prefabs that
    /// share a name share one instance.
    /// </summary>
    private void ShowMobsPrefab(GameObject prefab)
	{
	    HideMobsPrefabs();

        CharacterPrefabs.Character data = CharacterPrefabs.Instance.GetData(prefab);
	    if (data != null)
	    {
            prefab = data.GUIPrefab;
            floorObject.gameObject.SetActive(data.UseFloor);
	    }
	    else
	    {
	        floorObject.gameObject.SetActive(true);
	    }

        if (prefab == null)
            return;

		foreach (GameObject mob in allMobs)
		{
			if (prefab.name == mob.name)
			{
				mob.gameObject.SetActive(true);
				UnitAppearance.StartAnimationLoop(mob.GetComponent<UnitAppearance>(), this, ref animationRoutine);
				return;
			}
		}
		SetMobsPrefab(prefab);
	}

    List<GameObject> allMobs = new List<GameObject>();

    /// <summary>
    /// Builds a display-only copy. Gameplay components are disabled, every child goes to layer 5
    /// (Unity's UI layer) and sprites to the Overlay sorting layer, and the copy sits at
    /// mobParent's origin, mirrored on x.
    /// </summary>
    private void SetMobsPrefab(GameObject prefab)
    {
        GameObject oldMan = Instantiate(prefab);
        oldMan.name = prefab.name;
        allMobs.Add(oldMan);

        var unitAppearance = oldMan.GetComponent<UnitAppearance>();
        if (unitAppearance != null)
        {
            unitAppearance.enabled = false;
        }

        var bb = oldMan.GetComponent<Billboard>();
        if (bb != null)
        {
            bb.enabled = false;
        }

        var yu = oldMan.GetComponent<YardUnit>();
        if (yu != null)
        {
            yu.enabled = false;
        }

        var bc = oldMan.GetComponent<BoxCollider>();
        if (bc != null)
        {
            bc.enabled = false;
        }

        var co = oldMan.GetComponent<ClickerObject>();
        if (co != null)
        {
            co.enabled = false;
        }

        oldMan.gameObject.layer = 5;

        oldMan.transform.SetParent(mobParent.transform);

        int tutorialLayer = SortingLayer.NameToID("Overlay");

        var transformObjects = oldMan.GetComponentsInChildren<Transform>(true);
        oldMan.layer = 5;
        foreach (var objectTransform in transformObjects)
        {
            objectTransform.gameObject.layer = 5;

            var spriteRenderer = objectTransform.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.sortingLayerID = tutorialLayer;
            }
        }

        oldMan.SetActive(false);
        oldMan.transform.SetParent(mobParent.transform);
        oldMan.transform.localPosition = Vector3.zero;
        oldMan.transform.localScale = new Vector3(-1f, 1f, 1f);
        oldMan.transform.rotation = new Quaternion(0, 0, 0, 0);
        oldMan.SetActive(true);
        allMobs.Add(oldMan);        

        UnitAppearance.StartAnimationLoop(oldMan.GetComponent<UnitAppearance>(), this, ref animationRoutine);
    }

    private void HideMobsPrefabs()
    {
        foreach (GameObject mob in allMobs)
        {
            mob.SetActive(false);
        }
    }

		/// <summary>
		/// The offset is one unit up by default, or the minimum corner of the first child
		/// collider's world bounds; LateUpdate adds it to the speaker's position.
		/// </summary>
		void SetMob (GameObject mob)
		{
			defaultMob = mob;
			offset = Vector3.up;
			Collider collider2D = mob.GetComponentInChildren<Collider>();
			if (collider2D == null)
				return;
			offset = collider2D.bounds.min;
		}
	}
