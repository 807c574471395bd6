/*
 * Pulls key-value tuning parameters and applies them to game data reached through DataManager.
 * When the player has no saves, it fetches from Firebase Remote Config, copies every value, saves
 * and applies them, and applies them again after the player loads. With existing saves, it only
 * restores the saved copy and applies it. The saved JSON is checked against an MD5 digest stored
 * beside it, and that digest is also the group id reported to the banner router. Each key is split
 * on underscores and routed by its first part to one handler.
 */
using UnityEngine;
using System.Collections;

using SimpleJson = Prime31.SimpleJson;
using JsonObject = Prime31.JsonObject;
using Mimenia.SDK.BannerRouter;
using System.Collections.Generic;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;

namespace Mimenia.SDK
{
	
	public class RemoteConfig : MonoBehaviour {
		
		private Dictionary<string,string> _params = new Dictionary<string, string>(); 
		public static string groupID;
		static WWW www = null;

		void Awake()
		{
			// When this check fails, nothing is fetched, loaded or applied.
			if (!NativeTools.isLegal)
				return;

			if (!Player.HaveSaves) {
                var fetchTask = Firebase.RemoteConfig.FirebaseRemoteConfig.FetchAsync();
                StartCoroutine(RunWhenDone(fetchTask,
                    Task =>
                    {
                        if (Task.IsFaulted)
                        {
                            Debug.Log("params fetching fault ");
                        }
                        else if (Task.IsCompleted)
                        {
                            Debug.Log("params fetching completed ");
                        }
                        else if (Task.IsCanceled)
                        {
                            Debug.Log("params fetching cancelled ");
                        }

                        // Activation and copying run whatever the fetch outcome; the branches
                        // above only log.
                        Firebase.RemoteConfig.FirebaseRemoteConfig.ActivateFetched();

                        foreach (var key in Firebase.RemoteConfig.FirebaseRemoteConfig.Keys)
                        {
                            _params[key] = Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue(key).StringValue;
                        }

                        Save();
                        ApplyParams();
                        // The subscription is made after the first apply, and its handler
                        // unsubscribes itself, so the second pass runs once.
                        Player.OnAfterLoaded += OnAfterLoad;
                    }));
			} else {
				Load ();
				ApplyParams ();
			}
		}

		void OnAfterLoad (Player arg1, bool arg2) {
			Player.OnAfterLoaded -= OnAfterLoad;
			// The second pass sets addItems, so level 0 keys can now adjust the loaded player's
			// inventory.
			ApplyParams (true);
		}

		private IEnumerator RunWhenDone(System.Threading.Tasks.Task task, System.Action<System.Threading.Tasks.Task> action)
		{
			// This polls once per frame. IsCompleted is also true for faulted and cancelled tasks,
			// so the action runs once whenever the task ends.
			while (!task.IsCompleted)
				yield return null;
			action (task);
		}

		void Load()
		{
			
			_params.Clear ();
			// Both keys are required; otherwise the parameters stay empty.
			if (!PlayerPrefs.HasKey ("remote_data") || !PlayerPrefs.HasKey ("remote_group"))
				return;
			
			var json = PlayerPrefs.GetString ("remote_data");
			groupID = PlayerPrefs.GetString ("remote_group");
			// The digest is recomputed over the stored JSON. On a mismatch, the data is discarded
			// and groupID is cleared, so no parameters apply.
			if (!groupID.Equals (StringUtils.Md5Sum (json, "remoteConfig"))) {
				groupID = string.Empty;
				json = string.Empty;
				return;
			}

			Debug.Log ("remote config group: " + groupID);

			if (string.IsNullOrEmpty (json))
				return;
			
			var data = (JsonObject) SimpleJson.decode<JsonObject>(json);
			foreach (var d in data) {
				// Values are kept as their ToString text and are parsed later by each handler.
				_params[d.Key] = d.Value.ToString();
			}
		}
		
		void Save()
		{
			// With no parameters, nothing is written, so earlier saved data stays in place.
			if (_params.Count < 1)
				return;
			
			var json = new Prime31.JsonObject();
			foreach (var p in _params) {
				json.Add (p.Key, p.Value);
			}
			string str = json.ToString ();
			groupID = StringUtils.Md5Sum (str, "remoteConfig");
			Debug.Log ("remote config group: " + groupID);
			PlayerPrefs.SetString ("remote_data", str);
			PlayerPrefs.SetString ("remote_group", groupID);
			// The upload starts before PlayerPrefs.Save. The coroutine waits one frame, then for
			// the request, and only logs an error.
			StartCoroutine (WWWSaver (BannerRouter.BannerRouter.SendRemoteConfigSettings (groupID, str)));
			PlayerPrefs.Save ();
		}
		
		IEnumerator WWWSaver(WWW www)
		{
			yield return null;
			yield return www;
			
			if (!string.IsNullOrEmpty (www.error)) {
				Debug.LogError ("error sending config " + www.error);
			}

		}

        void ApplyParams (bool addItems = false) {
			foreach (var p in _params)
			{
				// Example: "entity_farm_2_price" splits into entity, farm, 2 and price, and a key
				// without underscores such as "dailyinit" stays whole.
				var s = p.Key.Split('_');
				if (s.Length > 0) {
					switch (s[0])
					{
					case "level" :
						ApplyLevel(p.Key, s, p.Value, addItems);
						break;
					case "entity":
						ApplyEntity (p.Key, s, p.Value, addItems);
						break;
					case "recipe":
						ApplyRecipe (p.Key, s, p.Value, addItems);
						break;
					case "item":
						ApplyItem (p.Key, s, p.Value, addItems);
						break;
					case "multiply":
						ApplyMulti(p.Key, s, p.Value, addItems);
						break;
					case "dailyinit":
						ApplyDaily (p.Key, s, p.Value, addItems);
						break;
					default:
						Debug.LogError("Skip unsupported Key : " + p.Key + " = " + p.Value);
						break;
					}
				}
			}
		}
		/// <summary>
		/// Expects entity_&lt;name&gt;_&lt;pack&gt;_&lt;time|price&gt; with a 1-based pack number.
		/// For example, "entity_farm_2_price" = 150 sets shopPacks[1].price to 150.
		/// </summary>
		void ApplyEntity (string _key, string[] _path, string _val, bool addItems)
		{
			if (_path.Length == 4)
			{
				string _name = _path[1];
				int _num = -1;
				if (!int.TryParse(_path[2], out _num))
				{
					Debug.LogError ("wrong pack num in " + _key);
					return;
				}
				_num--;
				string _type = _path[3];
				int _value = 0;
				if (!int.TryParse(_val, out _value))
				{
					Debug.LogError ("wrong value(" + _val + ") num in " + _key);
					return;
				}
				EntityData e = DataManager.entities.GetByName(_name) as EntityData;

				if (e == null) {
					Debug.LogError ("Entity not found with key " + _key);
					return;
				}
                // Pack numbers above the array length are logged and skipped.
                if (e.shopPacks.Length > _num) {
                    EntityBuildData b = e.shopPacks[_num];
					if (_type.Equals ("time")) {
						b.time = _value;
					} else if (_type.Equals ("price")) {
						b.price = _value;
					} else {
						Debug.LogError ("wrong key " + _key);
					}
				} else {
					Debug.LogError ("wrong pack num in " + _key);
					return;
				}
			} else {
				Debug.LogErrorFormat("Error Apply entity " + _key);
			}
		}
		/// <summary>
		/// Expects recipe_&lt;entity&gt;_&lt;item&gt;_&lt;type&gt;. The recipe is found by matching
		/// the item id in the entity's job queue settings.
		/// </summary>
		void ApplyRecipe (string _key, string[] _path, string _val, bool addItems)
		{
			if (_path.Length == 4)
			{
				string _name =_path[1];
				string _recName = _path[2];
				int _recItem = DataManager.items.GetIDByName(_recName);
				if (_recItem < 0) {
					Debug.LogError ("wrong item in " + _key);
					return;
				}
				string _type = _path[3];
				int _value = 0;
				if (!int.TryParse(_val, out _value))
				{
					Debug.LogError ("wrong value(" + _val + ") num in " + _key);
					return;
				}
				EntityData e = DataManager.entities.GetByName(_name) as EntityData;

				if (e == null) {
					Debug.LogError ("Entity not found with key " + _key);
					return;
				}
				var rec = e.GetSettings<Mimenia.SDK.Entities.ComponentJobQueueSettings>().RecipeList;
				foreach (var r in rec) {
					if (r.Item != null) {
						if (r.Item.id.Equals (_recItem)) {

							// Only time is written, and once the matching recipe is found the
							// method returns whatever the type.
							if (_type.Equals ("time")) {
								r.Time = _value;
							}
							return;
						}
					}
				}
				Debug.LogError ("Recipe not found with key " + _key);
			} else {
				Debug.LogError("Error Apply entity " + _key);
			}
		}
		/// <summary>
		/// Expects item_&lt;name&gt;_&lt;price|exp&gt;. The value is parsed as a float, so a price
		/// of "12.7" is stored as 12.
		/// </summary>
		void ApplyItem (string _key, string[] _path, string _val, bool addItems)
		{
			if (_path.Length == 3) {
				string _type = _path[2];
				ItemData i = DataManager.items.GetItemDataByName(_path[1]) as ItemData;
				if (i == null) {
					Debug.LogError ("Item not found with key " + _key);
					return;
				}
				float _value =0;
				if (!float.TryParse(_val, out _value)) {
					Debug.LogError ("Item value error with key " + _key);
					return;
				}
				if (_type.Equals ("price")) {
					i.basicPrice = (int)_value;
				} else if (_type.Equals ("exp")) {
					i.expOnUse = _value;
				} else {
					Debug.LogError ("Error Apply item. Wrong type (" + _type + ") in " + _key);
				}
			} else {
				Debug.LogError("Error Apply item " +_key);
			}
		}
		/// <summary>
		/// Expects multiply_&lt;category&gt;_&lt;currency&gt;. The value is stored as formula text
		/// without being parsed, and only the first matching reward is changed.
		/// </summary>
		void ApplyMulti (string _key, string[] _path, string _val, bool addItems)
		{
			if (_path.Length == 3) {
				foreach (var _set in DataManager.tasks.Settings) {
					if (_set.Category.ToString().Equals (_path[1])) {
						foreach (var reward in _set.CurrencyRewards) {
							if (reward.Type.name.Equals (_path[2])) {
								reward.PriceFormula.Formula = _val;
								return;
							}
						}
					}
				}
			} 
			Debug.LogError ("Error Apply multiply " + _key);
		}

		void ApplyDaily (string _key, string[] _path, string _val, bool addItems)
		{

			
			if (_path.Length == 1) {
				int _hours = 0;
				if (int.TryParse (_val, out _hours)) {
					// The key must be exactly "dailyinit"; the value is in hours, so 24 becomes
					// 1440.
					EntityDaily.Length = _hours * 60;
					return;
				} else {
					Debug.LogError ("Error Apply Daily " + _key + ". Wrong value " +_val);
				}
			}
			Debug.LogError ("Error Apply Daily " + _key);
		}
		/// <summary>
		/// Expects level_&lt;n&gt;_&lt;item|exp&gt; with a 1-based level. Level 0 targets the
		/// player's inventory, and higher levels edit that level's data.
		/// </summary>
		void ApplyLevel(string _key, string[] _path, string _val, bool addItems)
		{
			int _lvl = -1;
			string _itemName = string.Empty;
			int _itemVal = 0;
			int _itemID = 0;
			if (_path.Length == 3) {
				if (!int.TryParse (_path [1], out _lvl)) {
					Debug.LogError ("error parce level in " + _key);
					return;
				}
				_lvl--;
				_itemName = _path [2];
				if (!int.TryParse (_val, out _itemVal)) {
					Debug.LogErrorFormat ("error parce value {0} in {1}", _val, _key);
					return;
				}
				if (_itemName.Equals ("exp")) {
					_itemID = DataManager.items.expId;
				} else {
					_itemID = DataManager.items.GetIDByName (_itemName);
				}
				// Negative values and unknown item names are rejected here.
				if (_itemVal >= 0 && _itemID >= 0) {

					Debug.LogFormat ("Apply level {0} : {1}({2})={3} ", _lvl+1, _itemName, _itemID, _itemVal);
					// Level 0 sets the player's count to the value by adding the difference.
					// Holding 30 with a value of 50 adds 20, and holding 70 adds -20. This happens
					// only on the addItems pass.
					if (_lvl < 0) {
						if (addItems) {
							if (Player.Current == null)
								return;
							int count = Player.Current.Items.ItemCount (_itemID);
							if (count != _itemVal) { 
								Player.Current.Items.AddItem (_itemID, _itemVal - count, gameObject, StatisticTag.RemonteConfig, ProcessMethod.Auto, DisplayType.Normal);
							}
						}
					}
					else if (_lvl < DataManager.levelData.levels.Length) {
						// Levels beyond the array are ignored without a log.
						var s = DataManager.levelData.levels [_lvl];
						if (_itemID == DataManager.items.expId) {
							s.experience= _itemVal;
						}
						else {
							foreach (var r in s.reward) {
								if (r.id.Equals (_itemID)) {
									r.Count = _itemVal;
									// Setting the id to -1 marks the reward as found, so no new
									// entry is appended below.
									_itemID = -1;
									break;
								}
							}
							if (_itemID >= 0) {
								var n = new Item (_itemID, _itemVal);
								s.reward.Add (n);
								_itemID = -1;
							}
						}
					}
				} else {
					Debug.LogErrorFormat ("Error Apply level {0} : {1}({2}) ={3} ", _lvl +1, _itemName, _itemID, _itemVal);
				}
			}
		}
	}
}
