/*
 * Shows a quest window with a title, a description, the rewards and one line per objective, beside
 * an animated customer model or a parrot. Show opens the shared window and calls LoadData, which
 * fills the lists, picks the model and enables the reward button only when every objective is
 * complete. QuestLine draws one objective and offers a button that jumps to that objective's
 * owner. Refresh reloads from the order and customer stored by the last LoadData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using UnityEngine;
using UnityEngine.UI;

public class QuestLine : GUIItem
{
    [SerializeField] private Image itemImage = null;

    [SerializeField] private Text itemProgress = null;

    [SerializeField] private Text itemDescription = null;

    [SerializeField] private Button showButton = null;

    [SerializeField] private Image okImage = null;

    /// <summary>
    /// Uses failsafeIcon when the objective has no icon and makes the image transparent if it is
    /// still empty. Listeners are cleared first because list elements are reused across loads.
    /// </summary>
    internal void Init(QuestActions.Objective obj, Sprite failsafeIcon = null)
    {
        itemImage.sprite = obj.Icon;
        if (itemImage.sprite == null && failsafeIcon != null)
        {
            itemImage.sprite = failsafeIcon;
        }
        itemImage.color = itemImage.sprite == null ? new Color(0F, 0F, 0F, 0F) : Color.white;
        itemDescription.text = obj.Text;

        showButton.onClick.RemoveAllListeners();

        if (obj.IsComplete)
        {
            itemProgress.text = obj.MaxProgress + "/" + obj.MaxProgress;
            okImage.enabled = true;
            showButton.gameObject.SetActive(false);
        }
        else
        {
            itemProgress.text = (obj.Progress) + "/" + obj.MaxProgress;
            okImage.enabled = false;
            showButton.gameObject.SetActive(true);
            showButton.onClick.AddListener(() =>
            {
                // Closes every window before showing the objective's owner, then raises
                // OnShowClicked.
                GUIManager.Instanse.CloseAllWindows(false);
                obj.Owner.Show();
                OnShowClicked.Execute();
            });
        }
    }

    public static event Action OnShowClicked;
}

public class UIQuestInterface : WindowBase
{
    [SerializeField] private Text titleText = null;
    [SerializeField] private Text descriptionText = null;
    [SerializeField] private GUIList rewardsItem = null;
    [SerializeField] private GUIList questItem = null;
    [SerializeField] private Button takeRewardButton = null;
    [SerializeField] private Button closeButton = null;

    [SerializeField] private GameObject mobParent = null;
    [SerializeField] private GameObject parrotParent = null;
    [SerializeField] private Animator parrotAnimator;
    [SerializeField] private float animDelay = 8.0f;


    /// <summary>
    /// Animator GameObjects of the customer models instantiated so far; each is reused when a later
    /// prefab's name contains its name.
    /// </summary>
    private List<GameObject> allMobs = new List<GameObject>();

    private static UIQuestInterface _wnd;
    private QuestActionsOrder _questActionsOrder;
    private EntityCustomer _entity;

    private void HideMobsPrefabs()
    {
        foreach (GameObject prefab in allMobs)
        {
            prefab.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hides every cached model, reactivates the first whose name is part of the prefab name, or
    /// otherwise instantiates a new one.
    /// </summary>
    private void ShowMobsPrefab(GameObject prefab)
    {
        HideMobsPrefabs();
        foreach (GameObject mob in allMobs)
        {
            if (prefab.name.Contains(mob.name))
            {
                mob.transform.parent.gameObject.SetActive(true);
                StartAnim(mob.GetComponent<Animator>());
                return;
            }
        }
        SetMobsPrefab(prefab);
    }

    /// <summary>
    /// Sprites move to layer 5, Unity's UI layer. The root is scaled by the inverse of the animator
    /// child's x scale so the child shows at unit size; a child scale of 2 gives a root scale of
    /// 0.5.
    /// </summary>
    private void SetMobsPrefab(GameObject prefab)
    {
        GameObject mob = Instantiate(prefab);
        mob.GetComponent<Billboard>().enabled = false;
        mob.GetComponent<UnitAppearance>().enabled = false;
        SpriteRenderer[] allRenderers = mob.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer sr in allRenderers)
        {
            sr.gameObject.layer = 5;
        }

        GameObject realMob = mob.GetComponentInChildren<Animator>().gameObject;
        allMobs.Add(realMob);

        mob.transform.SetParent(mobParent.transform);
        mob.transform.localPosition = Vector3.zero;

        mob.transform.localScale = Vector3.one * (1.0f / realMob.transform.localScale.x);

        mob.transform.rotation = new Quaternion(0, 0, 0, 0);
        StartAnim(realMob.GetComponent<Animator>());
    }

    /// <summary>
    /// StopAllCoroutines also ends the parrot loop, so at most one animation loop runs.
    /// </summary>
    private void StartAnim(Animator anim)
    {
        anim.CrossFade("Hello", 0.0f);
        StopAllCoroutines();
        StartCoroutine(UpdateAnimation(anim));
    }

    /// <summary>
    /// Every animDelay seconds, cross-fades to Hello or Wait with equal chance, until stopped.
    /// </summary>
    private IEnumerator UpdateAnimation(Animator myAnimator)
    {
        while (true)
        {
            yield return new WaitForSeconds(animDelay);

            string nextState = UnityEngine.Random.Range(0, 2) == 0 ? "Hello" : "Wait";
            myAnimator.CrossFade(nextState, 0);
        }
    }


    private void StartParrotRandomAnimation()
    {
        // Integer Random.Range excludes the upper bound, so the state name is "1" to "4".
        int nextStateNumber = UnityEngine.Random.Range(1, 5);
        parrotAnimator.CrossFade(nextStateNumber.ToString(), 0.0f);
    }

    private IEnumerator UpdateParrotAnimation()
    {
        while (true)
        {
            StartParrotRandomAnimation();
            yield return new WaitForSeconds(animDelay);
        }
    }


    public void ShowMob(EntityCustomer entityCustomer)
    {
        StopAllCoroutines();
        parrotParent.SetActive(false);
        mobParent.SetActive(true);
        ShowMobsPrefab(entityCustomer.EntityData.prefab);
    }

    public void ShowParrot()
    {
        StopAllCoroutines();
        parrotParent.SetActive(true);
        mobParent.SetActive(false);
        StartCoroutine(UpdateParrotAnimation());
    }

    public void HideAll()
    {
        parrotParent.SetActive(false);
        mobParent.SetActive(false);
    }

    /// <summary>
    /// OnHide removes this listener again, keeping a single one per showing.
    /// </summary>
    public override void OnShow()
    {
        closeButton.onClick.AddListener(Close);
    }

    public override void OnHide()
    {
        closeButton.onClick.RemoveAllListeners();
        takeRewardButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// Stores the window in _wnd, which Refresh reads, so Show must have run before Refresh.
    /// </summary>
    internal static void Show(QuestActionsOrder _questActionsOrder, EntityCustomer entity = null)
    {
        _wnd = GUIManager.Instanse.GetWindow<UIQuestInterface>();
        _wnd.Open();
        if (_wnd.IsOpened)
        {
            _wnd.LoadData(_questActionsOrder, entity);
        }
    }

    /// <summary>
    /// Both lists are cleared, then rewards and objectives fill GUIList elements by a running
    /// index.
    /// </summary>
    private void LoadData(QuestActionsOrder questActionsOrder, EntityCustomer entity)
    {
        _questActionsOrder = questActionsOrder;
        _entity = entity;
        QuestData data = _questActionsOrder.OwnerQuest;
        titleText.text = data.Title;
        descriptionText.text = data.Description;
        if (Language.ReverseWrap)
        {
            descriptionText.ReWrap();
        }

        rewardsItem.Clear();
        questItem.Clear();

        Item[] rewards = data.Reward;
        int index = 0;
        foreach (Item reward in rewards)
        {
            ((ItemPrefab) rewardsItem.getElement(index++)).Init(reward.id, reward.Count.ToString());
        }

        // Stays true when there are no objectives, so an order without objectives can be claimed.
        bool allComplete = true;
        index = 0;
        List<QuestActions> actions = _questActionsOrder.Acts;
        foreach (QuestActions act in actions)
        {
            List<QuestActions.Objective> objectives = act.GetObjectives();
            foreach (QuestActions.Objective obj in objectives)
            {
                ((QuestLine) questItem.getElement(index++)).Init(obj, data.icon);
                if (!obj.IsComplete)
                {
                    allComplete = false;
                }
            }
        }

        if (entity != null)
        {
            ShowMob(entity);
        }
        else
        {
            ShowParrot();
        }

        // An incomplete quest greys out the button and blocks both clicks and raycasts on it.
        takeRewardButton.image.material = allComplete ? null : Materials.Get(MaterialType.Grayscale);
        takeRewardButton.interactable = allComplete;
        takeRewardButton.image.raycastTarget = allComplete;
        takeRewardButton.onClick.RemoveAllListeners();
        if (allComplete)
        {
            takeRewardButton.onClick.AddListener(() =>
            {
                Mimenia.SDK.Player.Current.Quests.GetReward(_questActionsOrder);
                Close();
            });
        }
    }

    internal static void Refresh()
    {
        _wnd.LoadData(_wnd._questActionsOrder, _wnd._entity);
    }
}
