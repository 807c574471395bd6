/*
 * Declares a filter class over entities, and the runtime data type that binds ComponentFilter to
 * its settings.
 */
using UnityEngine;

public class FilterByBehaviour : FilterClass<Mimenia.SDK.Entities.EntityBase> {}

public class ComponentFilterData :  Mimenia.SDK.Entities.ComponentDataBase<ComponentFilter, ComponentFilterSettings> { }
