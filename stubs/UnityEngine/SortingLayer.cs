// Stand-in for UnityEngine.SortingLayer (Unity engine sorting layer table). The project's own layer
// names are not here: "Default" is 0, and any other name gets the next id the first time it is asked
// for, so every name keeps one id for the whole run.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct SortingLayer
	{
		static readonly List<string> s_Names = new List<string> { "Default" };

		public static int NameToID(string name)
		{
			if (string.IsNullOrEmpty(name)) return 0;
			int i = s_Names.IndexOf(name);
			if (i < 0) { s_Names.Add(name); i = s_Names.Count - 1; }
			return i;
		}
	}
}
