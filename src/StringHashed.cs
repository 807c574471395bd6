/*
 * Pairs a string with its Animator.StringToHash value, recomputing the hash each time Value is
 * set. It converts implicitly to string or int, and from string. Equality compares hashes only,
 * and null equals only null.
 */
using UnityEngine;
using Candlelight;

[System.Serializable]
public class StringHashed
{
    [SerializeField, PropertyBackingField("Value")]
    private string value;

    [SerializeField]
    private int hash;

    /// <summary>
    /// Leaves value null and hash 0 until Value is set.
    /// </summary>
    public StringHashed()
    {

    }

    public StringHashed(string _value)
    {
        Value = _value;
    }

    public string Value
    {
        get { return value; }
        set
        {
            this.value = value;
            hash = Animator.StringToHash(value);
        }
    }

    public int Hash
    {
        get { return hash; }
    }

    public static implicit operator string(StringHashed _value)
    {
        return _value.Value;
    }

    public static implicit operator int(StringHashed _value)
    {
        return _value.Hash;
    }

    public static implicit operator StringHashed(string _value)
    {
        return new StringHashed( _value);
    }

    public static bool operator ==(StringHashed _l, StringHashed _r)
    {
        if (ReferenceEquals(_l, null) || ReferenceEquals(_r, null))
            return ReferenceEquals(_l, _r);
        
        // Two instances with equal hashes count as equal even if their strings differ.
        return _l.Hash == _r.Hash;
    }

    public static bool operator !=(StringHashed _l, StringHashed _r)
    {
        return !(_l == _r);
    }
}
