/*
 * Extension methods that read a typed value from a Prime31 JsonObject by key, with a fallback when
 * the object is null or lacks the key.
 */
using Prime31;
using UnityEngine;

namespace Mimenia.SDK
{
    public static class JSONHelper
    {
        public static TResult Get<TResult>(this JsonObject _obj, string _key, TResult _default = default(TResult))
        {
            if (_obj == null || _obj.ContainsKey(_key) == false)
                return _default;
            
            return _obj[_key].Cast<TResult>(_default);
        }
        
        /// <summary>
        /// Falls back to a new TResult instead of a default value.
        /// </summary>
        public static TResult GetForced<TResult>(this JsonObject _obj, string _key) where TResult : new()
        {
            if (_obj == null || _obj.ContainsKey(_key) == false)
                return new TResult();
            
            return _obj[_key].CastNew<TResult>();
        }
    }
}
