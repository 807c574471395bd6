/*
 * A window for the boat quest. Open chooses one outcome: a level-gate message, a "boat comes"
 * notice, collecting the bonus of a boat that is present, offering a skip, or showing the window
 * itself with the upcoming bonus orders and a running timer. SpeedUp turns the time left until the
 * boat returns into a price, pays it in bank currency and summons the boat on success. Button
 * listeners are added in OnShow and removed in OnHide, so repeated opens do not stack handlers.
 */
using UnityEngine;
using UnityEngine.UI;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;

public class UISpeedUpPortInterface : WindowBase
{
    [SerializeField]
    protected Button closeButton;
    [SerializeField]
    protected Button extendButton;
    [SerializeField]
    protected GroupLayoutPool nextOrders;  

    [SerializeField]
    protected UIQuestTimer timer;  

    private QuestManagerBoat _questManager;
    private string localeKey = "boat_comes";
    protected override void Awake()
    {
        base.Awake();
        // The quest manager is cached once here and used by Open, SpeedUp's callback and
        // SetNextOrder.
        _questManager = Player.Current.BoatQuests;
    }



    private void CloseWindow()
    {
        Close();
    }

    private void SpeedUp()
    {
        // This is the time remaining until ReturnTime on the shared clock, which GamePricing
        // converts to a price.
        long time = Player.Current.BoatQuests.ReturnTime - Mimenia.SDK.Tools.Clocks.time;
        int speedUpPrice = GamePricing.SpeedUpPrice(time);
        // At a price of zero no payment is made and the window just closes.
        if (speedUpPrice > 0) {
            Payment.Pay(new Item(ItemDatabase.instance.bankCurrencyId, speedUpPrice), Mimenia.SDK.Plugins.StatisticTag.BOAT_SKIP, () => {
                _questManager.SummonBoat(true);
            }, null, Player.Current.BoatQuests.gameObject);
        }
		// The window closes right after Pay is called; the summon happens only in the payment's
		// success callback.
		Close();
    }

    public override void OnShow()
    {
        closeButton.onClick.AddListener(CloseWindow);
        extendButton.onClick.AddListener(SpeedUp);
    }

    public override void OnHide()
    {
        closeButton.onClick.RemoveAllListeners();
        extendButton.onClick.RemoveAllListeners();
    }

    private void SetNextOrder()
    {
        nextOrders.Clear();
        var orders = _questManager.BonusList;
        int j = 0;
        // Each bonus item gets the pooled element at the same index, initialised by its id.
        foreach (Item i in orders) {
            ItemPrefab item = nextOrders.getElement(j).GetComponent<ItemPrefab>();
            item.Init(i.id);
            j++;
        }
    }

    public override void Open()
    {
        var level = _questManager.appearLevel;
        // Below the unlock level, only a floating text with the required level is shown.
        if (Player.Current.level < level)
        {
            SoaringText.instance.Init(level, 1f);
            return;
        }
        // A negative ReturnTime with no boat available shows the localized notice instead of the
        // window.
        if (_questManager.ReturnTime < 0 && !Boat.instance.available)
        {
            SoaringText.instance.Init(Language.Get(localeKey));
            return;
        }
        if (Boat.instance.available)
        {
            // With the boat present, the bonus is handed out. If that fails and skipping is
            // allowed, the skip window opens; either way this window stays closed.
            if (!_questManager.GiveBonus())
            { 
                if (_questManager.CanSkip)
                    UISkipBoat.Show();
            }
            return;
        }

        base.Open();

        SetNextOrder();
        timer.Active = true;
    }

    public static void Show()
    {
        Mimenia.SDK.GUI.GUIManager.Instanse.GetWindow<UISpeedUpPortInterface>().Open();
    }
}
