// Stand-in for UnityEngine.SystemInfo and DeviceType (Unity engine device facts): read from this
// machine; no graphics device here.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	

	public enum DeviceType { Unknown = 0, Desktop = 3 }

	public static class SystemInfo
	{
		static string ReadLine(string path)
		{
			try { return File.Exists(path) ? File.ReadAllText(path).Trim() : null; }
			catch (Exception) { return null; }
		}

		public static string deviceModel
		{
			get
			{
				string s = ReadLine("/sys/class/dmi/id/product_name");
				return string.IsNullOrEmpty(s) ? "PC" : s;
			}
		}
		public static string deviceName => Environment.MachineName;
		public static DeviceType deviceType => DeviceType.Desktop;
		public static string operatingSystem => RuntimeInformation.OSDescription;
		public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
		/// <summary>
		/// Always 0 in this stub, unlike Unity, which reports the graphics device's memory in
		/// megabytes.
		/// </summary>
		public static int graphicsMemorySize => 0;
		/// <summary>
		/// Gives the process architecture name here, where Unity gives the processor's model name.
		/// </summary>
		public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();

		// MHz, from the kernel's CPU list when it gives one
		public static int processorFrequency
		{
			get
			{
				try
				{
					if (File.Exists("/proc/cpuinfo"))
						foreach (string line in File.ReadLines("/proc/cpuinfo"))
							if (line.StartsWith("cpu MHz"))
								return (int)double.Parse(line.Substring(line.IndexOf(':') + 1).Trim(), System.Globalization.CultureInfo.InvariantCulture);
				}
				catch (Exception) { }
				return 0;
			}
		}
	}
}
