/// <summary>
/// Yes, no, or either.
/// </summary>
public enum TriLogic
{
	Any,
	Yes,
	No,
}
