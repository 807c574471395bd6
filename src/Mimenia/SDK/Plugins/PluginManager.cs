using UnityEngine;
using Prime31;
using Mimenia.SDK.Config;
using Mimenia.SDK.Tools;

#if UNITY_5_3_OR_NEWER
using UnityEngine.Networking;
#else
using UnityEngine.Networking;
using UnityEngine.Experimental.Networking;
#endif

namespace Mimenia.SDK.Plugins
{
	public class PluginManager: MonoBehaviour
	{

		void Awake() {
      for (int i = this.transform.childCount - 1; i >= 0; i--)
        this.transform.GetChild(i).gameObject.SetActive(false); 

	    Player.OnAfterLoaded += this.OnAfterLoaded;
		}

    private void OnAfterLoaded(Player pPlayer, bool isFirst) {
	    Player.OnAfterLoaded -= this.OnAfterLoaded;

      for (int i = this.transform.childCount - 1; i >= 0; i--)
        this.transform.GetChild(i).gameObject.SetActive(true) ; 

    }

   	}

    public class PoloAppInfo
    {
        [System.Flags]
        public enum PoloPhase : byte
        {
            clicked = 1,
            uploaded = 2,
            completed = 4,
        }

        public string bundle;
        public byte awardedPhase;
        public long unixTime;

        public PoloAppInfo(JsonObject data)
        {
            this.bundle = data["b"].ToString();
            byte.TryParse(data["p"].ToString(), out this.awardedPhase);
            long.TryParse(data["t"].ToString(), out this.unixTime);
        }

        public PoloAppInfo()
        {
        }

        public JsonObject Serialize()
        {
            JsonObject result = new JsonObject();
            result.Add("b", this.bundle);
            result.Add("p", this.awardedPhase.ToString());
            result.Add("t", this.unixTime.ToString());
            return result;
        }

        public bool serializable
        {
            get { 
                if (this.awardedPhase == 4)
                    return true;
                return (Clocks.UnixTime - this.unixTime < 259200);
            }
        }
    }
}
