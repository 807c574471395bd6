namespace Mimenia.SDK.Entities
{
// Kind of crafting a job queue does (ComponentJobQueueSettings.CraftType).
public enum EntityJobCategory : byte
{
}
}
