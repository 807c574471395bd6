/*
 * Completes once the current player holds at least Count of ItemData, judged by whether
 * CanRemoveItem would allow removing that many. It checks at Begin and again after each global
 * item update.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialConditionsOnItemCollected : TutorialCondition
{
    public const string Name = "Conditions/ItemCollected";
    public ItemData ItemData;

    [Tooltip("Необходимое минимальное количество айтмов данного вида для продолжения")]
    public int Count = 1;

    protected override void Begin()
    {
        // Subscribes before the check; End unsubscribes even if the check completed the stage at
        // once.
        PlayerItems.ItemUpdatedEventEndGlobal += this.PlayerItems_ItemUpdatedEventEndGlobal;
        if (Player.Current.Items.CanRemoveItem(new Item(this.ItemData, this.Count)))
        {
            this.Complete();
        }
    }

    private void PlayerItems_ItemUpdatedEventEndGlobal(Player _player, int pId, int pCount, GameObject _object,
        DisplayType _type, bool _isFirstTime)
    {
        // Updates are ignored unless the active player is the current one.
        if (Player.Active.IsCurrent() && Player.Current.Items.CanRemoveItem(new Item(this.ItemData, this.Count)))
        {
            this.Complete();
        }
    }

    protected override void End()
    {
        PlayerItems.ItemUpdatedEventEndGlobal -= this.PlayerItems_ItemUpdatedEventEndGlobal;
    }
}
