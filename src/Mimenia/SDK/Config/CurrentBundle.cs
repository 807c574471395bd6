/*
 * Reports the running build's identity and assembles a diagnostic text about the device, build,
 * store and player. Version, identifier and name read directly from Application. fullInfo gathers
 * system info, the social id, the language and purchase totals into one CRLF-separated string.
 * platform is resolved lazily from the Unity IAP store module and cached, and its setter can
 * override it.
 */
namespace Mimenia.SDK.Config
{
	using System;
	using Mimenia.SDK.Tools;
	using UnityEngine;
	using UnityEngine.Purchasing;

	public static class CurrentBundle {
		public static string version {
			get {
				return Application.version;
			}
		}
		public static string identifier {
			get {
				return Application.identifier;
			}
		}
		public static string name {
			get {
				return Application.productName;
			}
		}
		public static int revision = 0;
		public static string fullInfo {
			get {
				string tags = String.Empty;
				// Tags are joined with a trailing separator, so tags a and b give "a;b;".
				foreach (var tag in Application.GetBuildTags()) {
					tags += tag + ";";
				}
				// The placeholders appear out of order in the text, so a new argument must be
				// placed by its index in the argument list, not by its position in the text.
				return string.Format (
					"device: {0} {1} {2} proc: {11} lang: device:{12} game:{18}\r\nmemory: base {3} video {4}\r\nos: {5}\r\nproc: {6} MHz\r\nbuild guid: {7} \r\nbundle: {8} v.{14}({22}) for {21}\r\ninst: {9} - {10}  \r\nunity: {13}\r\nIMEI: {16}  FBID: {17}\r\nIAP: amo: {19} pcs:{20}\r\n",
					SystemInfo.deviceModel,
					SystemInfo.deviceName,
					SystemInfo.deviceType.ToString (),
					SystemInfo.systemMemorySize,
					SystemInfo.graphicsMemorySize,
					SystemInfo.operatingSystem,
					SystemInfo.processorFrequency,
					Application.buildGUID,
					Application.identifier,
					Application.installerName,
					Application.installMode.ToString (),
					SystemInfo.processorType.ToString (),
					Application.systemLanguage.ToString (),
					Application.unityVersion,
					Application.version,
					tags,
					NativeTools.IMEI,
					String.IsNullOrEmpty (SocialPlatforms.SocialManager.id) ? "n/c" : SocialPlatforms.SocialManager.id,
					Language.CurrentLanguage.ToString (),
					IAP.BankBundles.BuySum,
					IAP.BankBundles.BuyCount,
					platform.ToString(),
					revision);
			}
		}
		private static PlatformType _platform;
		public static PlatformType platform {
			get {
				// A store missing from the switch leaves the value at None, so the module is
				// queried again on every read.
				if (_platform == PlatformType.None) {
					StandardPurchasingModule module = StandardPurchasingModule.Instance ();
					switch (module.appStore) {
					case AppStore.GooglePlay: _platform = PlatformType.ANDROID; break;
					case AppStore.AmazonAppStore: _platform = PlatformType.AMAZON; break;
					// Both Apple stores map to the same platform value.
					case AppStore.AppleAppStore: case AppStore.MacAppStore: _platform = PlatformType.IOS; break;
					case AppStore.XiaomiMiPay: _platform = PlatformType.XIAOMI; break;
					case AppStore.FacebookStore: _platform = PlatformType.WEB; break;
					}
				}
				return _platform;
			}
			set {
				_platform = value;
			}
		}
	}
}
