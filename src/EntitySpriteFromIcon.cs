using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// <see cref="Mimenia.SDK.Entities.Entity"/> спрайт, устанавливающий иконку из <see cref="EntityData"/>  
/// </summary>
public class EntitySpriteFromIcon : MonoBehaviour, IEntityView
{
    /// <summary>
    /// Спрайт
    /// </summary>
    [SerializeField] private SpriteRenderer TargetImage;

    /// <summary>
    /// Присваивает иконку в спрайте
    /// </summary>
    /// <param name="_sprite"></param>
    public void SetImage(Sprite _sprite)
    {
        if (TargetImage != null)
        {
            TargetImage.sprite = _sprite;
        }
    }

    /// <summary>
    /// Зеркально отражает спрайт
    /// </summary>
    /// <param name="_isFlipped"></param>
    public void SetFlip(bool _isFlipped)
    {
        if (TargetImage)
        {
            // Flipping sets the whole scale to minus one or one, so any other scale on the
            // renderer is overwritten.
            TargetImage.transform.localScale = _isFlipped ? new Vector3(-1, 1, 1) : Vector3.one;
        }
    }
    
    public void Init(EntityBase _base, EntityData _data)
    {
        // Builders show the icon of the entity they build, not their own.
        if (_base is EntityBuilder) SetImage(((EntityBuilder)_base).Entity.icon);
        else SetImage(_data.icon);
    }
}
