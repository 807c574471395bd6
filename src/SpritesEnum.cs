/// <summary>
/// Extra price sprites of the shop.
/// </summary>
public enum SpritesEnum
{
	Timer,
	MaxPeople,
}
