/*
 * Shows a clickable panel for a pending quest, with the quest giver's model or image and looping
 * idle animations. The pending quest is kept in Quest, and the panel is shown only while CanShow
 * holds. Window opens, tutorial starts and player loads hide the panel, and a window close brings
 * it back if a quest is still waiting. Display objects are built once per prefab or sprite, cached
 * in a static pool and then toggled on and off. Clicking the panel hides it and, if a quest was
 * pending, tells the current player's quest list to begin it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIQuestNotification : MonoBehaviour, IPointerClickHandler
{
	public Transform Panel;

    public GameObject ShineEffect;

	/// <summary>
	/// Static, so built display objects outlive this component and are shared by every instance.
	/// Keys are either source prefabs or sprites.
	/// </summary>
	static readonly Dictionary<object, GameObject> Pool = new Dictionary<object, GameObject>();

	Animator currentAnimator;
	public static UIQuestNotification Instance;
	GameObject currentPrefab;
	[NonSerialized]
	public QuestData Quest = null;

    public GameObject DefaultMob;

    public static bool IsEnabled
	{
		get { return Instance.gameObject.activeSelf; }
		set { Instance.gameObject.SetActive(value); }
	}

	public static bool IsVisible
	{
        get { return Instance.Panel.gameObject.activeInHierarchy; }
	}

	private void Awake()
	{
		Instance = this;
		HideAll();
		CBQuestManager.OnQuestPending += OnQuestPending;
		Mimenia.SDK.Player.OnBeforeLoad += HideAll;

        Mimenia.SDK.Tutorial.TutorialBase.OnGlobalStartEvent += TutorialBaseOnOnGlobalStartEvent;
		Mimenia.SDK.GUI.GUIManager.OnWindowOpened += GUIManager_OnWindowOpened;
		Mimenia.SDK.GUI.GUIManager.OnWindowClosed += GUIManager_OnWindowClosed;
	}


    /// <summary>
    /// Waits one frame, then runs the window-closed check, so a quest pended before startup can
    /// appear.
    /// </summary>
    private IEnumerator Start()
	{
		yield return null;
		GUIManager_OnWindowClosed();
	}

	public void HideAll()
	{
		HideMobPrefabs();
        Quest = null;
        currentPrefab = null;
        Panel.gameObject.SetActive(false);
	}

	bool CanShow
	{
		// True only when the active player is current, the clicker camera-control restriction bit
		// is clear, no window is open and the tutorial interface is closed.
		get { return Mimenia.SDK.Player.Active.IsCurrent() && (GameCamera.GetRestrictions() & GameCamera.Restrictions.ClickerCameraControl) <= 0 && !Mimenia.SDK.GUI.GUIManager.Instance.AnyWindowsOpened() && !UITutorialInterface.IsOpen(); }
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Read before HideAll, because HideAll clears Quest.
		bool hasQuest = (Quest != null);
        HideAll();
        if (!hasQuest)
			return;
        Quest = null;
		Mimenia.SDK.Player.Current.Quests.QuestPendingBegin();
    }

	void OnQuestPending(QuestData obj)
	{
		PendQuest(obj);
	}

	void HideAll(Mimenia.SDK.Player _player, bool _b)
	{
		HideAll();
	}

    private void TutorialBaseOnOnGlobalStartEvent(Mimenia.SDK.Tutorial.TutorialBase tutorialBase)
    {
        GUIManager_OnWindowOpened();
    }

    void GUIManager_OnWindowOpened(Mimenia.SDK.GUI.WindowBase obj = null)
	{
		// Evaluates as (obj is set and not flagged no-close-all) or not CanShow. With obj null, as
		// from the tutorial start, only CanShow decides.
		if (obj != null && !Mimenia.SDK.GUI._WindowssHelper.IsNoCloseallOnOpen(obj.Settings) || !CanShow)
		{
            Panel.gameObject.SetActive(false);
		}
	}

	void PlayAppearance()
	{
		if (currentPrefab != null)
		{
			// Scales the giver display over 0.4 s through three keys and the shine effect over 3 s
			// through five keys. The base scale of 100 matches the scale set in GetMobPrefab.
			TweenScaleMulti.Begin(currentPrefab, 0.4f, Vector3.one * 100, new []{Vector3.one *0.1f, Vector3.one*1.1f, Vector3.one});
            TweenScaleMulti.Begin(ShineEffect, 3, Vector3.one, new []{Vector3.one *0.1f, Vector3.one*3, Vector3.one*3, Vector3.one*3, Vector3.one*1.2f});
        }
	}

	void GUIManager_OnWindowClosed(Mimenia.SDK.GUI.WindowBase obj = null)
	{
		// Re-shows the panel only while a quest is still pending and the panel is hidden, so
		// repeated closes do not replay the appearance.
		if (CanShow && Quest != null && !Panel.gameObject.activeSelf)
		{
            Panel.gameObject.SetActive(true);
			PlayAppearance();
		}
	}

    /// <summary>
    /// Pends the quest after a one-second delay.
    /// </summary>
    private IEnumerator WaitPend(QuestData questData)
    {
        yield return new WaitForSeconds(1.0f);
        PendQuest(questData);
    }

    private void PendQuest(QuestData obj)
    {
        if (obj == null)
            return;
        Quest = obj;
        // The quest is stored even when the panel cannot show yet; a later window close then
        // reveals it.
        Panel.gameObject.SetActive(CanShow);
        HideMobPrefabs();
        // Falls back to DefaultMob when the quest has no giver image or the character data has no
        // GUI prefab.
        var giver = Quest.GiverImage != null ? CharacterPrefabs.Instance.GetData(Quest.GiverImage) : null;
        var prefab = giver != null ? giver.GUIPrefab : null;
        ShowPrefab(prefab ?? DefaultMob);
    }

	void HideMobPrefabs()
	{
		// Stops the idle animation loop before hiding, so it does not keep driving a hidden model.
		this.StopCoroutine(ref animRoutine);
		foreach (var mobPrefab in Pool.Values)
			mobPrefab.SetActive(false);
    }
    
	void ShowPrefab(GameObject _prefab)
	{
		currentPrefab = GetMobPrefab(_prefab);
		currentPrefab.SetActive(true);
		StartClickerAnim(currentPrefab);
	}
    
	void ShowPrefab(Sprite _image)
	{
		currentPrefab = GetMobPrefab(_image);
		currentPrefab.SetActive(true);
    }

	void DeactivateBehaviour<T>(GameObject _object) where T : MonoBehaviour
	{
		var bhv = _object.GetComponent<T>();
		if (bhv != null)
			bhv.enabled = false;
    }

	GameObject GetMobPrefab(GameObject _prefab)
	{
		GameObject prefab;
		if (Pool.TryGetValue(_prefab, out prefab))
			return prefab;
		// On first use of a prefab, a copy is made and stripped of its gameplay behaviours and
		// root colliders, so it only displays inside the panel.
		prefab = Instantiate(_prefab);
		prefab.SetActive(false);
		prefab.name = _prefab.name;
		Pool.Add(_prefab, prefab);
        DeactivateBehaviour<UnitAppearance>(prefab);
        DeactivateBehaviour<Billboard>(prefab);
        DeactivateBehaviour<Unit>(prefab);
        DeactivateBehaviour<ClickerObject>(prefab);

        foreach (var coll in prefab.GetComponents<Collider>())
			Destroy(coll);

		prefab.gameObject.layer = 5;
		prefab.transform.SetParent(Panel);
		var parts = prefab.GetComponentsInChildren<Transform>(true);
		prefab.layer = 5;
		foreach (var part in parts)
			part.gameObject.layer = 5;

        prefab.transform.localPosition = Vector3.zero;
		// Scale 100 is the base that the appearance tween also ends at.
		prefab.transform.localScale = Vector3.one * 100;
		prefab.transform.rotation = new Quaternion(0, 0, 0, 0);

        return prefab;
    }

	GameObject GetMobPrefab(Sprite _image)
	{
		GameObject prefab;
		if (Pool.TryGetValue(_image, out prefab))
			return prefab;
        // For a sprite, an empty root holds a child Image at native size. The child is first
        // placed under Panel with local values, then moved under the root while keeping its world
        // position.
        prefab = new GameObject(_image.name);
        prefab.SetActive(false);
        Pool.Add(_image, prefab);
        prefab.gameObject.layer = 5;
        prefab.transform.SetParent(Panel, false);
        prefab.transform.localPosition = Vector3.zero;
        prefab.transform.localScale = Vector3.one * 100;

	    var image = new GameObject("img");
	    image.transform.SetParent(Panel.transform, false);

	    var img = image.AddComponent<Image>();
	    img.sprite = _image;
	    img.SetNativeSize();

	    var rt = (RectTransform)image.transform;
	    rt.localPosition = Vector3.zero;
	    rt.anchoredPosition = new Vector2(rt.anchoredPosition.x, 0f);
	    rt.localScale = Vector3.one;
	    rt.rotation = new Quaternion(0, 0, 0, 0);
        image.transform.SetParent(prefab.transform, true);

        return prefab;
	}

	Coroutine animRoutine;

	void StartClickerAnim(GameObject _clicker)
	{

		var unitApperance = _clicker.GetComponent<UnitAppearance>();
		PlayAppearance();

        // Without a UnitAppearance the list is empty, and any running idle loop is stopped.
        var idleAnimationStates = unitApperance != null ? unitApperance.IdleAnimationStates : new List<string>();
        
        if (idleAnimationStates.Count == 0)
		{
			this.StopCoroutine(ref animRoutine);
			return;
		}


		// A model with an Animator gets the state loop; otherwise a SkeletonAnimation, if present,
		// gets the timed loop. With neither, nothing animates.
		var mobAnimator = _clicker.GetComponentInChildren<Animator>();

		if (mobAnimator != null)
		{
			this.StartCoroutine(UpdateAnimation(mobAnimator, idleAnimationStates), ref animRoutine);
		}
		else
		{
            var spine = _clicker.GetComponent<SkeletonAnimation>();
            if (spine != null)
                this.StartCoroutine(UpdateClickerAnimation(spine, idleAnimationStates), ref animRoutine);
		}
	}

    IEnumerator UpdateAnimation(Animator mobAnimator, List<string> _animations)
    {
		while (true)
		{
			mobAnimator.Play(_animations.GetRandom());
            // Waits one frame so the state info reflects the newly played state, then waits out
            // the rest of it. For example, a length of 2 s at normalized time 0.25 waits 1.5 s.
            yield return null;
			var state = mobAnimator.GetCurrentAnimatorStateInfo(0);
			yield return new WaitForSeconds(state.length*(1-state.normalizedTime));
        }
    }
    
	IEnumerator UpdateClickerAnimation(SkeletonAnimation spine, List<string> idleAnimationStates)
	{
		while (true)
		{
            // Random.Range with int bounds excludes the upper bound, so any idle name can be
            // picked. Each pick plays for 1.5 s, then stay_wait plays for 8 s.
            spine.AnimationName = idleAnimationStates[UnityEngine.Random.Range(0, idleAnimationStates.Count)];
			yield return new WaitForSeconds(1.5f);
			spine.AnimationName = "stay_wait";
			yield return new WaitForSeconds(8);
        }
	}
}
