/// <summary>
/// Growth stage of the daily money tree; the names are also the animator state names.
/// </summary>
public enum MoneyTreeState
{
	small = 0,
	middle,
	big,
	big_def,
}
