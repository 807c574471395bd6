/// <summary>
/// How an addition treats the storage capacity: Reject refuses what does not fit, Truncate adds
/// what fits, NoCheck ignores the capacity. The other names describe where an addition comes from;
/// the storage lets them through.
/// </summary>
public enum ProcessMethod : byte {
	Reject = 0,
	Truncate,
	NoCheck,
	Auto,
	Collect,
	Create,
	DirectAdd,
	Force,
	ForceAdd = Force,
	ItemSpent,
	NoCollect,
	Overprice,
	Payed,
	Reward,
	Unknown,
	added,
	earned
}
