/// <summary>
/// Integer constants used as defaults.
/// </summary>
public static class _int
{
	public const int minus1 = -1;
}
