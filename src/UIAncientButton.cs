/*
 * Shows a button for the current ancient and activates it only when the player's level meets the
 * ancient's required level. It initializes once after the player loads, then refreshes on every
 * level-up and whenever a new ancient is announced. Clicking asks AncientManager to show the
 * current ancient.
 */
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class UIAncientButton : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] Image currentImage;

    bool Active
    {
        set { gameObject.SetActive(value); }
    }

    /// <summary>
    /// Hides the button for a null ancient. Because Active toggles the whole GameObject, OnEnable
    /// runs again each time the button is shown.
    /// </summary>
    public void Init(EntityAncient ancient)
    {
        if (ancient == null)
        {
            Active = false;
            return;
        }

        Active = ancient.NeedLevel <= Player.Current.level;

        currentImage.sprite = ancient.EntityData.icon;
    }

    void OnEnable()
    {
        // Removing before adding keeps a single subscription however often the object is
        // re-enabled.
        EntityAncient.NewAncient -= EntityAncient_OnEntityResearched;
        EntityAncient.NewAncient += EntityAncient_OnEntityResearched;
    }

    void Awake()
    {
        Player.OnAfterLoaded += Player_OnAfterLoaded;
    }

    void Player_OnAfterLoaded(Player arg1, bool arg2)
    {
        // The load handler unsubscribes itself, so it runs once, and the same remove-then-add
        // pattern keeps one level-up subscription.
        Player.OnAfterLoaded -= Player_OnAfterLoaded;
        Player.OnLevelUp -= PlayerOnOnLevelUp;
        Player.OnLevelUp += PlayerOnOnLevelUp;
        Init(AncientManager.Instance.CurrentEntityAncient());
    }

    void PlayerOnOnLevelUp(Player player)
    {
        Init(AncientManager.Instance.CurrentEntityAncient());
    }

    void EntityAncient_OnEntityResearched(Mimenia.SDK.Entities.EntityBase obj)
    {
        Init(AncientManager.Instance.CurrentEntityAncient());
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        AncientManager.Instance.ShowCurrentAncient();
    }
}
