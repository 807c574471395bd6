/*
 * Serializable shop layout data: each category holds its entity categories, its position in the
 * shop and subcategories, and each subcategory lists EntityDatabase ids with a group index and
 * level.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

[System.Serializable]
public class ShopSubCategory {
    public string name;
    public Sprite icon;
    [Id(typeof(EntityDatabase))]
    public int[] entetys;
    public int GroupIndex;
    public int GroupLevel;
}

[System.Serializable]
public class ShopCategory {
    [HideInInspector]
    public string name;
    public Sprite icon;
    public EntityCategory[] Category;
    [Tooltip("Номер расположения в магазине")]
    public int CategoryNumber;
    public ShopSubCategory[] SubCategories;
}
