/*
 * Keeps a list of partner-app bundles and a pending award item for the roulette-style bonus, and
 * saves both in the player's save data under "polo". When save data is loaded, OnDeserialize
 * rebuilds the list and the award and calls GetBonus. GetBonus starts a coroutine that asks the
 * server for events and folds them into the bundle phase bits. It also merges a
 * semicolon-separated local value into the same bundles. BonusCount reads bundles whose phase is
 * exactly clicked plus uploaded, SetBonus spends one of them to store an award, and AddItems
 * grants that award and clears it. GetBonus uses the static instance, so Awake must run before
 * save data is loaded.
 */
using UnityEngine;
using System.Collections;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tools;

namespace Mimenia.SDK.Plugins
{
	public partial class Polo : MonoBehaviour
	{
		/// <summary>
		/// The singleton starts BonusReader coroutines and is the source object when the award is
		/// granted.
		/// </summary>
		static Polo instance;
		static System.Collections.Generic.List<PoloAppInfo> bundles = new System.Collections.Generic.List<PoloAppInfo>();
		/// <summary>
		/// Set on the first deserialize; until then, resuming the app does not check for bonuses.
		/// </summary>
		static bool loaded = false;

		public static Item awardItem;

		/// <summary>
		/// Scales item counts in GetMuxCount.
		/// </summary>
		public static int multiplier = 1;

		static readonly string poloTag = "PoloBundles";

		static AndroidJavaClass _reciever;
		void Awake()
		{
			// Only the first Polo subscribes to save data, so OnSerialize and OnDeserialize are
			// registered once; any later copy destroys its own GameObject.
			if (instance == null)
			{
				instance = this;
				PlayerData.SerializationSubscribe<Prime31.JsonObject>("polo",OnSerialize, OnDeserialize);
			}
			else
			{
				Destroy(gameObject);
			}
		}

		IEnumerator Start()
		{yield return null;
		}

		void OnApplicationPause(bool isPaused)
		{
			// On resume, checks the server and local values again, but only after save data has
			// been applied.
			if(!isPaused && loaded) GetBonus();
		}

		static void OnDeserialize(Player _player, Prime31.JsonObject _data)
		{
			loaded = true;
			if (_player.IsCurrent())
			{
				// The list is rebuilt from the saved array for the current player only; other
				// players' data leaves it untouched.
				bundles.Clear();

				
				if (_data != null)
				{
					if(_data.ContainsKey("polo"))
					{
						foreach (Prime31.JsonObject jsonObject in _data["polo"] as Prime31.JsonArray)
						{
							bundles.Add(new PoloAppInfo(jsonObject));
						}
					}
					if(_data.ContainsKey("itm"))
					{
						// A missing "itm" key clears the award, so an award from earlier data is
						// not kept. When _data is null, the award is left unchanged.
						awardItem = new Item((Prime31.JsonObject)_data["itm"]);
					}
					else
					{
						awardItem = null;
					}
				}
				GetBonus();
			}
		}

		static Prime31.JsonObject OnSerialize(Player _player)
		{
			if (_player.IsCurrent())
				{
					Prime31.JsonArray jsonArray = new Prime31.JsonArray();
					foreach(var epo in bundles)
					{
						// Bundles whose serializable flag is false are not written, so they are
						// gone after the next load.
						if(epo.serializable) jsonArray.Add(epo.Serialize());
					}

					Prime31.JsonObject result = new Prime31.JsonObject();
					result["polo"] = jsonArray;
					if(awardItem!=null)
					{
						result["itm"] = awardItem.Serialize();
					}
	
					return result;
				}
			return null;
		}

		static void GetBonus()
		{
			instance.StartCoroutine(BonusReader());
			UpdateValues();
		}

		static IEnumerator BonusReader()
		{
			yield return null;
			// Sends the bundle identifier and the device id, each URL-escaped, as query
			// parameters.
			WWW www = new WWW("https://api.game.example/polo/check.php?fid="+WWW.EscapeURL(Config.CurrentBundle.identifier)+"&UUID="+WWW.EscapeURL(NativeTools.IMEI));
			yield return www;
			if(!string.IsNullOrEmpty(www.error))
			{
			}
			else
			{
				// Polo DATA READER PROTOCOL
				if(string.IsNullOrEmpty(www.text)||www.text.Length<10||www.text.IndexOf("]")<5)
					yield break;
				// Keeps text only up to the first "]", so "[{...}]extra" decodes as "[{...}]".
				// Earlier checks drop responses shorter than 10 characters and those whose first
				// "]" comes before index 5.
				string json = www.text.Substring(0,www.text.IndexOf("]")+1);
				Prime31.JsonArray jArray;
				jArray = (Prime31.JsonArray)Prime31.Json.decode(json);
				foreach(Prime31.JsonObject jObj in jArray)
				{
					if(jObj!=null)
					{
						Debug.Log(jObj);
						// An event of "click" makes act true. In AddBundle, a server entry with
						// act true sets only uploaded, and any other event sets both uploaded and
						// clicked.
						bool act = jObj["event"].ToString().Equals("click");
						int amount = 0;
						int.TryParse(jObj["amount"].ToString(), out amount);
						AddBundle(jObj["parthner"].ToString(), act, true);
					}
				}
			}
		}

		public static PoloState state
		{
			get
			{
				// A pending award takes priority over available rolls.
				if(awardItem!=null) return PoloState.getprize;
				if(BonusCount>0) return PoloState.roll;
				return PoloState.none;
			}
		}

		public static void ShowBanner()
		{
			SoaringText.instance.Init(Language.Get("polo_have_no_banner"));
		}

		public static int BonusCount
		{
			get
			{
				int result = 0;
				for (int i = bundles.Count - 1; i >= 0; i--)
				{
					// Counts only an exact match of clicked plus uploaded, so a bundle with any
					// other bit also set is not counted.
					if(bundles[i].awardedPhase==(byte)(PoloAppInfo.PoloPhase.clicked|PoloAppInfo.PoloPhase.uploaded))
					{
						result++;
					}
				}
				return result;
			}
			set
			{
				// Only -1 is accepted. It replaces the phase of the last matching bundle (highest
				// index) with completed, one bundle per assignment.
				if(value==-1)
				{
					for (int i = bundles.Count - 1; i >= 0; i--)
					{
						if((bundles[i].awardedPhase&(byte)PoloAppInfo.PoloPhase.uploaded)==(byte)PoloAppInfo.PoloPhase.uploaded &&
							(bundles[i].awardedPhase&(byte)PoloAppInfo.PoloPhase.clicked)==(byte)PoloAppInfo.PoloPhase.clicked)
						{
							bundles[i].awardedPhase = (byte)PoloAppInfo.PoloPhase.completed;
							return;
						}
					}
				}
				else Debug.LogError("Only -1 to decrease!");
			}
		}

		public static int GetMuxCount(Item pItem)
		{
			int result = multiplier*(int)pItem.Count;
			// Example: multiplier 2 and Count 3 give 6; a Count of 0 still gives 1.
			return result<1?1:result;
		}
		
		public static void AddItems()
		{
			if(awardItem!=null)
			{
				Player.Current.Items.AddItem(awardItem, instance.gameObject, StatisticTag.OFFER_TAP, ProcessMethod.added, DisplayType.Popup);
				// Cleared after granting so the same award cannot be added twice.
				awardItem = null;
			}
		}

		public static void SetBonus(Item pItem)
		{
			awardItem = pItem;
			// Storing an award uses up one available bonus through the BonusCount setter.
			BonusCount = -1;
		}

		/// <summary>
		/// Returns the bundle with this name, or creates one stamped with the current unix time and
		/// appends it, so every lookup leaves an entry in the list.
		/// </summary>
		static PoloAppInfo GetBundle(string pName)
		{
			foreach (PoloAppInfo bundle in bundles)
			{
				if (bundle.bundle.Equals(pName))
				{
					return bundle;
				}
			}
			
			PoloAppInfo b = new PoloAppInfo();
			b.bundle = pName;
			b.unixTime = Clocks.UnixTime;
			bundles.Add(b);
			
			return b;
		}

		static void AddBundle(string pName, bool isClick, bool fromServer = false)
		{
			if (string.IsNullOrEmpty(pName))
			{
				return;
			}

			PoloAppInfo bundle = GetBundle(pName);

			// A completed bundle ignores all further events.
			if ((bundle.awardedPhase & (byte)PoloAppInfo.PoloPhase.completed) == (byte)PoloAppInfo.PoloPhase.completed)
			{
				return;
			}
			if(fromServer)
			{
				bundle.awardedPhase |= (byte)PoloAppInfo.PoloPhase.uploaded;
				if(!isClick)bundle.awardedPhase |= (byte)PoloAppInfo.PoloPhase.clicked;
				bundle.unixTime = Clocks.UnixTime;
			}
			else
			{
				// A local event sets clicked only when isClick is false; a local click changes
				// nothing.
				if(!isClick)
				{
					bundle.awardedPhase |= (byte)PoloAppInfo.PoloPhase.clicked;
					bundle.unixTime = Clocks.UnixTime;
				}
			}
			

		}

		static void UpdateValues()
		{
			string poloValues = GetVal();
			
			if (!string.IsNullOrEmpty(poloValues))
			{
				// Cleared before parsing so each stored value is applied once.
				ClearVal();
				// Entries may be "prefix:name", and only the text after the first colon is used.
				// Example: "a:com.x; com.y" yields "com.x" and "com.y". Empty entries are dropped
				// by AddBundle.
				string[] strs = poloValues.Split(new[] { ';' });
				foreach (string s in strs)
				{
					int index = s.IndexOf(":");
					if (index > 0)
					{
						AddBundle(s.Substring(index + 1,s.Length - index - 1).Trim(), false);
					}
					else
					{
						AddBundle(s.Trim(), false);	
					}
				}
			}
		}

		static AndroidJavaClass reciever
		{
			get
			{
            return _reciever;
			}
		}
		
		static void SetVal(string pVal)
		{
		}

        static void ClearVal()
        {
        }

        static string GetVal()
		{
			string result = string.Empty;

			return result;
		}
	}
}
