/*
 * A serializable localized string that stores only a tag and looks up the text through
 * Language.Get each time Text is read. Implicit conversions let plain strings act as tags and let
 * StringLocale values be used as their localized text.
 */
using System;
using UnityEngine;

/// <summary>
/// A marker attribute with no members, placed on tag fields such as UILocale's.
/// </summary>
public class LocaleTagAttribute : PropertyAttribute { }

[Serializable]
public class StringLocale
{
    [SerializeField]
    private string tag;

    public StringLocale(string _tag)
    {
        tag = _tag;
    }

    public string Tag
    {
        get { return tag; }
        set { tag = value; }
    }

    public string Text
    {
        get { return tag != null ? Language.Get(tag) : null; }
        // Assigning Text replaces the tag, not the displayed text.
        set { tag = value; }
    }

    public static implicit operator string(StringLocale _text)
    {
        return _text != null ? _text.Text : null;
    }

    /// <summary>
    /// The string becomes the tag, so reading back gives Language.Get of it.
    /// </summary>
    public static implicit operator StringLocale(string _text)
    {
        return new StringLocale(_text);
    }

    public override string ToString()
    {
        return Text;
    }
}

public static class _StringLocale
{
    public static bool IsAssigned(this StringLocale _str)
    {
        // True only for a non-null wrapper whose tag is non-empty.
        return _str != null && !string.IsNullOrEmpty(_str.Tag);
    }
}
