using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

/// <summary>
/// Действие, открывающее окно магазина на соответствующую вкладку
/// </summary>
public class TutorialActionOpenShop : TutorialAction
{
    /// <summary>
    /// Идентификатор
    /// </summary>
    public const string Name = "Windows/OpenShop";
    /// <summary>
    /// Параметры обычного открытия магазина
    /// </summary>
    public enum Type
    {
        /// <summary>
        /// Normal opens the shop with no preselection.
        /// </summary>
        Normal,
        /// <summary>
        /// Entity uses targetIndex as an index into the entity database.
        /// </summary>
        Entity,
        /// <summary>
        /// Category casts targetIndex directly to EntityCategory.
        /// </summary>
        Category
    }
    /// <summary>
    /// Тип цели (что надо открыть)
    /// </summary>
    [SerializeField]
    private Type targetType = Type.Normal;
    /// <summary>
    /// Индекс цели в списке 
    /// </summary>
    [SerializeField]
    private int targetIndex = 0;
    protected override void Begin() {
        switch (targetType) {
            case Type.Normal:
                ShopWindow.Show();
                break;
            case Type.Category:
                ShopWindow.Show((EntityCategory)targetIndex);
                break;
            case Type.Entity:
                ShopWindow.Show(EntityDatabase.instance[targetIndex]);
                break;
        }
        Complete();
    }
}
