/// <summary>
/// Returns true for Any; otherwise the value must equal (logic == Yes).
/// </summary>
public static class _TriLogicHelper
{
    public static bool Check(this TriLogic _logic, bool _value)
    {
        return _logic == TriLogic.Any || _value == (_logic == TriLogic.Yes);
    }
}
