namespace Mimenia.SDK.Entities
{
// A part of an entity's view that is set up from the entity when the view is created.
public interface IEntityView
{
    void Init( EntityBase _base, EntityData _data );
}
}
