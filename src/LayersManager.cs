/// <summary>
/// Physics layers of tappable objects: map objects and clickers.
/// </summary>
public static class LayersManager
{
	public const int clickableLayer = 8;
	public const int clickerLayer = 9;

	/// <summary>
	/// Raycast mask holding both layers.
	/// </summary>
	public const int clickable = (1 << clickableLayer) | (1 << clickerLayer);
}
