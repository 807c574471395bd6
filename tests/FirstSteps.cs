/// <summary>
/// A new profile starts in the first tutorial, which allows only the taps it asks for and vetoes
/// saving until it ends: tests of other jobs play it through first, as a player types it.
/// </summary>
public static class FirstSteps
{
	public static readonly string[] Lines = { "click nextButton", "tap Field", "tap shell" };

	public static void Play()
	{
		foreach (string line in Lines)
			Program.Command(line);
		Boot.Wait(1);
	}
}
