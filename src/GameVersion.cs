/*
 * Major.minor version pair with string parsing, ordering, and comparison against a float. Current
 * is parsed lazily from the current bundle's version string and then cached. A result of 0.0
 * counts as undefined, so in that case it is parsed again on every access.
 */
using UnityEngine;

[System.Serializable]
public struct GameVersion
{
    public GameVersion(int _major, int _minor)
    {
        Major = _major;
        Minor = _minor;
    }

    public GameVersion(string _line)
    {
        // Splits on dots or commas, with "1" and "0" passed as fallbacks for a missing major or
        // minor part. For example, "2.3" gives 2 and 3. int.Parse throws on a non-numeric part.
        string[] split = _line.Split('.', ',');
        Major = int.Parse(split.Get(0, "1"));
        Minor = int.Parse(split.Get(1, "0"));
    }

    public int Major;
    public int Minor;

    private static GameVersion _current;

    public static GameVersion Current
    {
        get
        {
            if (!_current.IsDefined())
                _current = new GameVersion(Mimenia.SDK.Config.CurrentBundle.version);

            return _current;
        }
    }

    public bool IsDefined()
    {
        return Major + Minor > 0;
    }

    public override string ToString()
    {
        return Major + "." + Minor;
    }

    public static bool operator ==(GameVersion _ver, float _number)
    {
        // Minor becomes a fraction by dividing it by the next power of ten above it. Minor 5 gives
        // 0.5 and minor 12 gives 12/100 = 0.12, so version 1.12 equals 1.12f within 0.001. Minor
        // 10 gives 0.1, so 1.10 also equals 1.1f.
        float fraction = _ver.Minor > 0 ? _ver.Minor / Mathf.Pow(10, Mathf.Floor(Mathf.Log10(_ver.Minor) + 1)) : 0;
        return Mathf.Abs(_ver.Major + fraction - _number) < 0.001;
    }

    public static bool operator !=(GameVersion _ver, float _number)
    {
        return !(_ver == _number);
    }

    public override bool Equals(object obj)
    {
        if (obj is GameVersion)
            return this == (GameVersion)obj;
        return base.Equals(obj);
    }

    public override int GetHashCode()
    {
        return base.GetHashCode();
    }

    public static bool operator ==(GameVersion _lhs, GameVersion _rhs)
    {
        return _lhs.Major == _rhs.Major && _lhs.Minor == _rhs.Minor;
    }

    public static bool operator !=(GameVersion _lhs, GameVersion _rhs)
    {
        return !(_lhs == _rhs);
    }

    public static bool operator >=(GameVersion _lhs, GameVersion _rhs)
    {
        return _lhs > _rhs || _lhs == _rhs;
    }

    public static bool operator <=(GameVersion _lhs, GameVersion _rhs)
    {
        return _lhs < _rhs || _lhs == _rhs;
    }

    public static bool operator >(GameVersion _lhs, GameVersion _rhs)
    {
        // Majors decide first, and minor is compared only when the majors are equal. For example,
        // 2.0 > 1.9 and 1.3 > 1.2.
        return (_rhs.Major == _lhs.Major && _lhs.Minor > _rhs.Minor) || _lhs.Major > _rhs.Major;
    }

    public static bool operator <(GameVersion _lhs, GameVersion _rhs)
    {
        return _rhs > _lhs;
    }
}
