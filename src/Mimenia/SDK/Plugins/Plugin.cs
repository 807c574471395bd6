using UnityEngine;
using Prime31;
using Mimenia.SDK.Config;
using Mimenia.SDK.Connection;

#if UNITY_5_3_OR_NEWER
using UnityEngine.Networking;
#else
using UnityEngine.Networking;
using UnityEngine.Experimental.Networking;
#endif

namespace Mimenia.SDK.Plugins
{
	public class Plugin : MonoBehaviour
	{
		[SerializeField]
		[EnumFlagsNon2]
		PlatformType platforms;

		void Awake()
		{
			int platform = (int)platforms;
			int thisPlatform =  (int)Config.CurrentBundle.platform;
			bool result = (platform & (1 << thisPlatform)) > 0;
			if (!result)
			{
				gameObject.SetActive(false);
				Destroy(gameObject);
			}
		}
	}
}
