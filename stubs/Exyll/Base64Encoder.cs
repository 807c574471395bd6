// Stands in for Exyll's Base64Encoder, the lenient base64 decoder the game falls back on when
// Convert.FromBase64String refuses a string: it drops characters that are not base64 (spaces,
// line breaks, stray symbols), reads the URL-safe alphabet ('-', '_') as '+' and '/', restores
// missing '=' padding, then hands on to Convert.
using System;
using System.Text;

namespace Exyll
{
	public static class Base64Encoder
	{
		public static byte[] FromBase64String(string s)
		{
			if (s == null)
				throw new ArgumentNullException("s");

			var sb = new StringBuilder(s.Length + 3);
			foreach (char c in s)
			{
				if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '+' || c == '/')
					sb.Append(c);
				else if (c == '-')
					sb.Append('+');
				else if (c == '_')
					sb.Append('/');
				else if (c == '=')
					break; // padding ends the data
			}

			// A single leftover character carries less than one byte: drop it.
			if (sb.Length % 4 == 1)
				sb.Length--;
			while (sb.Length % 4 != 0)
				sb.Append('=');

			return Convert.FromBase64String(sb.ToString());
		}
	}
}
