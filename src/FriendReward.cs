/*
 * Places a reward pickup on the map when the active player is not the current one, and records by
 * player ID that the reward was taken. The (Player, bool) OnLoad handler runs after a player
 * loads; it removes any old pickup and re-arms IsReady. The parameterless OnLoad runs when the map
 * colliders are active and then spawns at most one pickup per load. Collecting the pickup grants
 * items from Generator, stores the active player's ID and posts a Facebook feed story. The ID list
 * is saved through Serialize and Deserialize and is dropped when the date changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Mimenia.SDK;
using Mimenia.SDK.Config;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using Prime31;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Награда за приглашение друзей
/// </summary>
public class FriendReward : PlayerStored
{
    public const string NameShort = "frew";
    public const string NameFull = "Friend Reward";
    
    private class RewardInfo : ISerializable<JsonObject>
    {
        /// <summary>
        /// An empty ID makes Serialize return null instead of an object.
        /// </summary>
        public string PlayerID = string.Empty;

        public RewardInfo() { }

        public RewardInfo(JsonObject _data)
        {
            Deserialize(_data);
        }

        public JsonObject Serialize()
        {
            if (string.IsNullOrEmpty(PlayerID))
                return null;
            
            JsonObject _obj = new JsonObject
            {
                ["id"] = PlayerID,
            };
            
            return _obj;
        }

        public void Deserialize(JsonObject _data)
        {
            PlayerID = _data.Get<string>("id");
        }
    }
    
    [HideInInspector]
    public ClickerObject Prefab;

    public TaskData Generator;
    public string[] PictureLinks;
    
    private bool IsReady = true;
    private ClickerObject existing;
    private List<RewardInfo> collectInfo = new List<RewardInfo>();

    public override bool CanSave()
    {
        return true;
    }

    private void Awake()
    {
        MapObject.OnAllCollidersActivated += OnLoad;
        Player.OnAfterLoaded += OnLoad;
    }

    private void OnDestroy()
    {
        MapObject.OnAllCollidersActivated -= OnLoad;
        Player.OnAfterLoaded -= OnLoad;
    }

    /// <summary>
    /// True only for a non-empty ID that has no entry yet in collectInfo.
    /// </summary>
    public bool CanCollectReward(string _id)
    {
        if (string.IsNullOrEmpty(_id))
            return false;
        
        return collectInfo.Find(t => t.PlayerID == _id) == null;
    }

    private void OnLoad()
    {
        // When the player is not the current one, the handler removes itself from the map event
        // and does nothing more.
        if (Player.IsCurrent()== false)
        {
            MapObject.OnAllCollidersActivated -= OnLoad;
            return;
        }
        
        // Only the (Player, bool) handler sets IsReady back to true, so repeated collider events
        // spawn one pickup per load.
        if (IsReady == false) return;

        IsReady = false;

        if (existing != null)
        {
            Destroy(existing.gameObject);
            existing = null;
        }

        // No pickup when the active player is the current one, or when this active player's reward
        // was already collected.
        if (Player.Active.IsCurrent()) return;

        RewardInfo _current = collectInfo.Find(t => t.PlayerID == Player.Active.UserId);
        if (_current != null) return;

        existing = Instantiate(Prefab.gameObject).GetComponent<ClickerObject>();
        existing.ClickableForOtherPlayer = true;

        AreaManager.AreaData _areaData = AreaManager.instance.AreasUnlocked.GetRandom();

        // A free node has no map object, no safety zones and tag 0. When there is none, a random
        // point on the area's zone border is used.
        var _emptyNodes =
            _areaData.area.nodes.FindAll(n => n.mapObject == null && (n.SafetyZones == null || n.SafetyZones.Count == 0) && n.Tag == 0);
        if (_emptyNodes.Count > 0)
        {
            existing.transform.position = (Vector3) _emptyNodes.GetRandom().position;
        }
        else
        {
            existing.transform.position = _areaData.area.ZoneBorder.GetRandomPoint();
        }

        existing.OnCollectThis += () =>
        {
            // Rewards come from a newly generated quest. Only their items are used, and they go to
            // the current player.
            QuestInfo _reward = Generator.Generate();
            List<Item> _items = new List<Item>(_reward.rewards.Count);
            foreach (QuestReward _eReward in _reward.rewards)
            {
                _items.Add(_eReward.Item);
            }

            Player.Current.Items.AddItems(_items, null, StatisticTag.FRIEND_REWARD, ProcessMethod.NoCheck, DisplayType.Drop);

            // Recording the active player's ID makes CanCollectReward and later OnLoad calls skip
            // this player.
            collectInfo.Add(new RewardInfo() {PlayerID = Player.Active.UserId});

            StartCoroutine(PostMessage());
        };
    }

    private IEnumerator PostMessage()
    {
        // Posts after two seconds, with the forum link and a random entry of PictureLinks; the
        // result is only logged.
        yield return new WaitForSeconds(2f);
        FB.FeedShare(Player.Active.UserId, new Uri(BundleManager.forumLink), Language.Get("friendRewardName"),
            Language.Get("friendRewardCaption"), Language.Get("friendRewardDescription"), new Uri(PictureLinks.GetRandom()), null, _result =>
            {
                Debug.Log(_result.RawResult);
            });
    }

    private void PostResult(IGraphResult _result)
    {
        Debug.Log(_result.RawResult);
    }

    private void OnLoad(Player _player, bool _b)
    {
        if (Player.IsCurrent() == false)
        {
            Player.OnAfterLoaded -= OnLoad;
            return;
        }
        
        if (existing != null)
        {
            Destroy(existing.gameObject);
            existing = null;
        }

        IsReady = true;
    }

    public override JsonObject Serialize()
    {
        // A date change or an empty list saves nothing and clears the list, so collected IDs last
        // only until the date changes.
        if (Player.IsDateChangedNow || collectInfo.Count == 0)
        {
            collectInfo.Clear();
            return null;
        }
        
        JsonObject _obj = new JsonObject();
        JsonArray _array = new JsonArray();
        foreach (RewardInfo _info in collectInfo)
        {
            _array.Add(_info.Serialize());
        }

        _obj["l"] = _array;

        return _obj;
    }

    public override void Deserialize(JsonObject _data)
    {
        collectInfo.Clear();

        // After a date change the saved IDs are ignored and the list stays empty.
        if (Player.IsDateChanged) return;
        
        JsonArray _array = _data.Get<JsonArray>("l");
        if (_array != null)
        {
            foreach (JsonObject _obj in _array)
            {
                collectInfo.Add(new RewardInfo(_obj));
            }
        }
    }
}
