/// <summary>
/// Whether a position is in the world or on the screen (a UI rect).
/// </summary>
public enum UISpace
{
	WorldSpace,
	ScreenSpace,
}
