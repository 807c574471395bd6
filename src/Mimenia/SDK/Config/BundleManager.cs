/*
 * Picks from the inspector list the bundle entry whose identifier and platform match
 * CurrentBundle, caches it statically and exposes its store key, app id, forum link and email.
 * These accessors return empty strings when no entry matches. The BundleManager itself is found
 * lazily with FindObjectOfType, or claimed on deserialization or Awake. AppLink builds the store
 * link for the running platform.
 */
using System.Collections.Generic;
using Bridge;
using Mimenia.SDK.Services.Localization;
using Mimenia.SDK.Services.Remote;
using Mimenia.SDK.Tools;
using UnityEngine;

namespace Mimenia.SDK.Config {

	public class BundleManager : MonoBehaviour, ISerializationCallbackReceiver {
		private static BundleManager _instance = null;


		public List<BundleDataSpecs> bundleList = new List<BundleDataSpecs>();

		[System.Serializable]
		public class BundleDataSpecs {
			public string bundle;
			public PlatformType platform;
			[Header("Store")]
			public string publicMarketKey;
			public string MarketAppID;
			[Tooltip("Ссылка на группу в FB")]
			public string ForumLink;
			public string Email;
		}

		static BundleDataSpecs _currentBundle;
		

		public static BundleDataSpecs currentBundle{
			get{ 
				// A successful lookup is cached for the session; a failed one leaves the cache
				// null, so each access searches and logs the error again.
				if(_currentBundle == null) {
					_currentBundle = instance.bundleList.Find(
						b => b.bundle.Equals(CurrentBundle.identifier) &&
						b.platform.Equals(CurrentBundle.platform)
					);

					if(_currentBundle == null) {
						Debug.LogError("Bundle setup error!");
					}
				}
				
				return _currentBundle;
			}
		}


		public static string publicMarketKey {
			get {
				var bundle = currentBundle;
				return bundle == null ? string.Empty : bundle.publicMarketKey;
			}
		}

		public static string forumLink {
			get { return currentBundle == null ? string.Empty : currentBundle.ForumLink; }
		}

		public static string eMail {
			get { return currentBundle == null ? string.Empty : currentBundle.Email; }
		}

		public static string MarketAppID {
			get { return currentBundle == null ? string.Empty : currentBundle.MarketAppID; }
		}
			

		public static BundleManager instance{
			get{
				if(_instance == null){ _instance = (BundleManager)FindObjectOfType(typeof(BundleManager)); }
				return _instance;
			}
			private set{ _instance = value; }
		}


		public static bool isValidID(string bundleID){
			// True only when a BundleManager exists and an entry matches the current identifier
			// and platform.
			return instance != null && currentBundle != null;
		}


		public void OnAfterDeserialize(){
			// Claims the static instance as soon as the object is deserialized, before Awake, but
			// keeps one already set.
			if(_instance == null){_instance = this;}
		}

		public void OnBeforeSerialize(){}

		void Awake(){
			if(_instance == null){_instance = this;}
		}

		void Start() {
			if(!NativeTools.isLegal)
				Debug.Log(CurrentBundle.fullInfo);
		}


		public static string AppLink() {
			// Store platforms get their own URL scheme with the app identifier; iOS uses
			// MarketAppID instead, the web build returns the forum link, and any other platform
			// falls back to the market scheme.
			switch(CurrentBundle.platform) {
			case PlatformType.BAZAAR: return "bazaar://details?id=" + CurrentBundle.identifier;
			case PlatformType.AMAZON:  return "amzn://apps/android?p=" + CurrentBundle.identifier;
			case PlatformType.WEB:     return forumLink;
			case PlatformType.IOS:     return "itms-apps://itunes.apple.com/app/id" + MarketAppID;
			default:                   return "market://details?id=" + CurrentBundle.identifier;
			}
		}
	}
}
