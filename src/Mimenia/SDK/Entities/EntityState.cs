namespace Mimenia.SDK.Entities
{
// State of an entity; the byte value is what components and saves receive.
public enum EntityState : byte
{
    NONE = 0,
    IDLE,
    PRODUCE,
    HaveTask = PRODUCE,
    MOVE,
    ATTACK,
    STATIC,
    CLOSE,
    Dialog,
}
}
