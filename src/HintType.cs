/// <summary>
/// What an item's hint tells: how it is used as well, or only what it is.
/// </summary>
public enum HintType
{
	InfoUse,
	OnlyInfo,
}
