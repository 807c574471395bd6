using System;
using System.Security.Cryptography;
using System.Text;

namespace Mimenia.SDK.Tools
{
	public static class StringUtils
	{
		/// <summary>
		/// MD5 of the text followed by the salt, as lowercase hex.
		/// </summary>
		public static string Md5Sum( string _text, string _salt )
		{
			byte[] hash = MD5.HashData( Encoding.UTF8.GetBytes( _text + _salt ) );
			var sb = new StringBuilder( hash.Length * 2 );
			foreach( byte b in hash )
				sb.Append( b.ToString( "x2" ) );
			return sb.ToString();
		}

		/// <summary>
		/// Escapes the text for a URL, with spaces as %20 (mail links need that).
		/// </summary>
		public static string EscapeURL( string _text )
		{
			return Uri.EscapeDataString( _text ?? string.Empty );
		}
	}
}
