/// <summary>
/// How a gain or loss of items is shown to the player. Default takes the item category's own
/// DropEffect.
/// </summary>
public enum DisplayType : byte {
	Normal = 0,
	Default,
	Hidden,
	DoNotShow,
	Drop,
	Popup
}
