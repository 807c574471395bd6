/*
 * Holds the editor-set configuration of a job queue: slot counts, a slot price expression, the
 * recipe list and collector art, plus recipe lookups by item id.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using System.Collections.Generic;
using Mimenia.SDK.Items;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    public class ComponentJobQueueSettings : ComponentSettingsBase
    {
        [SerializeField]
        bool useBubble;

        #region properties

        public bool UseBubble { get { return useBubble; } }

        /// <summary>
        /// Картинка на лентр для добычи
        /// </summary>
        public Sprite CollectorImage { get { return CustomCollector != null ? CustomCollector : Icons.basket.GetSprite(); } }

        #endregion

        #region Editor panel settings

        [SettingCategoryGlobal]
        public EntityJobCategory CraftType;

        /// <summary>
        /// The default price is i * 10, where i is the slot's index above the basic count.
        /// </summary>
        [SettingCategoryGlobal, ExpressionArgument("i", 1, "Номер открываемого слота. 1ый открываемый - 1, 2ой - 2, и т.д.")]
        public Expression SlotPrice = new Expression("i * 10");
        /// <summary>
        /// When this is null, CollectorImage falls back to the basket icon.
        /// </summary>
        public Sprite CustomCollector = null;

        public List<ItemCraftData>    RecipeList = new List<ItemCraftData>();

        public byte    queueSlotsBasic, queueSlotsMax;

        #endregion

        static bool receipe_open = true;

        /// <summary>
        /// List.Find returns the first recipe that produces the item, or null when none does; the
        /// ItemData overloads read _item.id directly.
        /// </summary>
        public ItemCraftData GetRecipe(int _itemId) { return RecipeList.Find(t => t.Item.id == _itemId); }

        public ItemCraftData GetRecipe(ItemData _item) { return GetRecipe(_item.id); }

        public bool GotRecipe(int _itemId) { return RecipeList.Find(t => t.Item.id == _itemId) != null; }

        public bool GotRecipe(ItemData _item) { return GotRecipe(_item.id); }
    }
}
