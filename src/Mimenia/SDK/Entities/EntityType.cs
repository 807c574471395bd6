namespace Mimenia.SDK.Entities
{
// Kind of an entity, as held by EntityBase.
public enum EntityType : byte
{
}
}
