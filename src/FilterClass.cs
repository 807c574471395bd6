/*
 * Defines a filter whose local data stores a serialized type, and a generic base filter whose name
 * and description quote the type argument T.
 */
using Mimenia.SDK;

public class FilterClassLocalData : FilterLocalData
{
    public TypeSerialized Type;
}

public abstract class FilterClass<T> : Filter<FilterGlobalData, FilterClassLocalData> where T : class
{
    protected FilterClass()
    {
    }
    
    public override string GetFilterName()
    {
        return "By Type: " + typeof(T).Name;
    }

    public override string GetFilterDescription()
    {
        return "Lets you choose any class, inherited from type " + typeof(T).Name;
    }
}
