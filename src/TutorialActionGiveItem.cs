using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Простое действие для добавления, или удаления нескольких предметов
/// </summary>
public class TutorialActionGiveItem : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Player/Items";
    /// <summary>
    /// Если истина - предметы добавятся игроку. Ложь - отнимутся
    /// </summary>
    [Tooltip("Если истина - предметы добавятся игроку. Ложь - отнимутся")]
    public bool AddMode = true;
    /// <summary>
    /// Предметы. Игнорируются любые ограничения или нехватка
    /// </summary>
    [Tooltip("Предметы. Игнорируются любые ограничения или нехватка")]
    public Item[] Items = new Item[1];
    /// <summary>
    /// Тип отображения при получении
    /// </summary>
    public DisplayType Display;

    protected override void Begin()
    {
        // The item popup is anchored to the first entity with a view, otherwise to the first UI
        // object; it may stay null.
        GameObject go = null;
        foreach (var target in Owner.Targets)
        {
            if(target!=null && target.ViewObject != null)
            {
                go = target.ViewGameObject;
                break;
            }
        }
        if (go == null)
        {
            foreach (var target in Owner.UITargets)
            {
                if(target!=null) {
                    go = target;
                    break;
                }
            }
        }

        if (AddMode) Player.Current.Items.AddItems(Items, go, StatisticTag.TUTORIAL, ProcessMethod.NoCheck, Display);
        else
        {
            // The removal amounts are capped at what the player holds. For example, asking for 10
            // while holding 3 removes 3.
            var items = new Item[Items.Length];
            // The input array is not modified; a new capped array is built for removal.
            for (int i = items.Length - 1; i >= 0; i--)
            {
                items[i] = new Item(Items[i].id, Mathf.Min(Items[i].Count, Player.Current.Items.ItemCount(Items[i].id)));
            }
            Player.Current.Items.RemoveItems(items, go, StatisticTag.TUTORIAL);
        }
        Complete();
    }
}
