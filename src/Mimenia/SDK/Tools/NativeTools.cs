using System;
using UnityEngine;

namespace Mimenia.SDK.Tools
{
	/// <summary>
	/// What the game asks of the device.
	/// </summary>
	public static class NativeTools
	{
		private const string ImeiKey = "IMEI";

		/// <summary>
		/// The device id: made once, then kept in PlayerPrefs.
		/// </summary>
		public static string IMEI
		{
			get
			{
				string imei = PlayerPrefs.GetString( ImeiKey, string.Empty );
				if( string.IsNullOrEmpty( imei ) )
				{
					imei = Guid.NewGuid().ToString( "N" );
					PlayerPrefs.SetString( ImeiKey, imei );
					PlayerPrefs.Save();
				}
				return imei;
			}
		}

		/// <summary>
		/// True only for a copy installed from a store.
		/// </summary>
		public static bool isLegal
		{
			get { return Application.installMode == ApplicationInstallMode.Store; }
		}

		public static void OpenURL( string _url )
		{
			Application.OpenURL( _url );
		}

		public static void QuitApplication()
		{
			Application.Quit();
		}
	}
}
