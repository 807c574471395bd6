/// <summary>
/// Shared materials handed out by Materials.Get.
/// </summary>
public enum MaterialType
{
	Sprite,
	SpriteDefault = Sprite,
	Grayscale,
}
