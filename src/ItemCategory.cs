/// <summary>
/// Kind of an item. The byte value is a bit index in storage category masks (1 &lt;&lt; category), so
/// there may be at most 31 members.
/// </summary>
public enum ItemCategory : byte {
	None = 0,
	Basic,
	Currency,
	Resource,
	Seed,
	Tool,
	Jewel,
	Cards,
	Clicker,
	SingleCell
}
