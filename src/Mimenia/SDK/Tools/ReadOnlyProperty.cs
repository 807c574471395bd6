/*
 * Inspector property attributes that carry a display name. The abstract base stores the name, and
 * three subclasses for object, Int32 and Vector3 fields add nothing but their type, so each can be
 * told apart by type alone.
 */
using UnityEngine;

namespace Mimenia.SDK.Tools
{
    public abstract class ReadOnlyPropertyAttribute : PropertyAttribute
    {
        public  ReadOnlyPropertyAttribute(string displayName)
        {
            Displayname = displayName;
        }

        public string Displayname { get; private set; }
    }

    public class ReadOnlyObjectAttribute : ReadOnlyPropertyAttribute
    {
        public  ReadOnlyObjectAttribute(string displayName) : base (displayName)
        {

        }
    }

    public class ReadOnlyInt32Attribute : ReadOnlyPropertyAttribute
    {
        public  ReadOnlyInt32Attribute(string displayName) : base (displayName)
        {

        }
    }

    public class ReadOnlyVector3Attribute : ReadOnlyPropertyAttribute
    {
        public  ReadOnlyVector3Attribute(string displayName) : base (displayName)
        {

        }
    }
}
