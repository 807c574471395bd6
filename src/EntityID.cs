/*
 * Packs an entity ID and a default flag into one ushort, and unpacks, compares and prints such
 * values through two packed layout positions.
 */
using Prime31;

public struct EntityID
{
    public const ushort Max = ushort.MaxValue;
    public ushort ID;
    public bool IsDefault;

    public EntityID(ushort _id, bool _isDefault)
    {
        ID = _id;
        IsDefault = _isDefault;
    }

    public EntityID(ushort _value)
    {
        // Unpacks a stored value into its ID part and default flag.
        ID = _ID.Get(_value);
        IsDefault = _IsDefault.Get(_value) > 0;
    }

    static private readonly PackedLayoutPosition_USHORT _IsDefault = new PackedLayoutPosition_USHORT(1, 0);
    static private readonly PackedLayoutPosition_USHORT _ID = new PackedLayoutPosition_USHORT(15, 1);

    public static ushort SetID (ushort _value, ushort _type) { return _ID.Set(_value, _type); }
    public static ushort SetDefault (ushort _value, bool _isDefault) { return _IsDefault.Set(_value, _isDefault); }

    public static ushort GetID (ushort _value) { return _ID.Get(_value); }
    public static bool GetDefault(ushort _value) { return _IsDefault.Get(_value) > 0; }
    public ushort GetValue() { return GetValue(ID, IsDefault); }

    /// <summary>
    /// Starts from 0 and writes both fields, so bits outside the two layouts stay clear.
    /// </summary>
    public static ushort GetValue(ushort _id, bool _isDefault)
    {
        ushort v = 0;
        v = _ID.Set(v, _id);
        v = _IsDefault.Set(v, _isDefault);
        return v;
    }

    /// <summary>
    /// Compares only the ID part, ignoring the default flag.
    /// </summary>
    public static bool IsSameID(ushort _value1, ushort _value2)
    {
        return _ID.Compare(_value1, _value2);
    }

    public static bool IsSameDefault(ushort _value1, ushort _value2)
    {
        return _IsDefault.Compare(_value1, _value2);
    }

    public override string ToString() { return AsText(GetValue()); }

    /// <summary>
    /// Prepends the lowest bit on each pass, so the most significant bit comes first: 5 gives
    /// "101", and 0 gives "0", because do-while runs at least once.
    /// </summary>
    public static string AsBinary(ushort _value)
    {
        string buf = string.Empty;

        do
        {
            buf = (char)('0' + (_value & 1)) + buf;
            _value >>= 1;
        } while (_value > 0);
        return buf;
    }

    public static string AsText(ushort _value)
    {
        return "Packed ID: " + _value + ". " +
            "ID: " + GetID(_value) + ". " +
            "IsDefault: " + (GetDefault(_value) ? "true" : "false");
    }
}
