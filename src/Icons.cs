/// <summary>
/// The standard bubble icons; each value is the index of its sprite in Bubbles.Icons.
/// </summary>
public enum Icons : byte {
	noone,
	tick,
	hand,
	handPoint,
	basket,
}
