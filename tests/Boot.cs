using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one process-wide loop: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Boots the game as the host does, on a fresh or a given data folder.</summary>
public static class Boot
{
	public static string NewFolder()
	{
		var folder = Path.Combine(Path.GetTempPath(), "resort-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		return folder;
	}

	public static string Game(string folder = null)
	{
		if (folder == null) folder = NewFolder();
		Program.Boot(folder);
		return folder;
	}

	/// <summary>Lets game time pass, as the host's "wait" command does.</summary>
	public static void Wait(float seconds) => Program.Command("wait " + seconds.ToString(System.Globalization.CultureInfo.InvariantCulture));

	/// <summary>Runs frames until the condition holds (the server stand-in answers in real time), for a bounded time.</summary>
	public static void WaitFor(Func<bool> done)
	{
		for (int i = 0; i < 200 && !done(); i++)
		{
			Wait(0.1f);
			System.Threading.Thread.Sleep(10);
		}
	}

	/// <summary>What the game printed (Application.OpenURL prints the address it would open).</summary>
	public static string Output(Action action)
	{
		var console = Console.Out;
		var output = new StringWriter();
		Console.SetOut(output);
		try { action(); }
		finally { Console.SetOut(console); }
		return output.ToString();
	}

	/// <summary>Quits (which saves) and boots again on the same data folder.</summary>
	public static void Restart(string folder)
	{
		EngineHost.Quit();
		Program.Boot(folder);
	}
}
