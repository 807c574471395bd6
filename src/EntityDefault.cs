/*
 * Plain EntityBase subclass with no added behaviour.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class EntityDefault : EntityBase
{
}
