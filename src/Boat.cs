/*
 * Moves a boat vehicle whose route is settled when a player loads, not on Start, and shows a
 * reward box based on the boat quest state. On load, an unlocked boat whose return time has run
 * out is placed at the path's last node and finished at once. A locked boat waits unavailable at
 * node 0. PathBegin and PathDone toggle tilt, the wake particles and IsMoving, and a return to the
 * last node refreshes the reward box.
 */
using UnityEngine.UI;
using Mimenia.SDK;
using UnityEngine;

public class Boat : Vehicle
{
    public static Boat instance;

    public BezierPath traningPath;

    ParticleSystem _particleSystem;

    bool _isMoving;
    public bool IsMoving
    {
        get
        {
            return _isMoving;
        }
    }

    public GameObject RewardBox;

    public override bool unlocked
    {
        get
        {
            // Unlocks one level before the boat quests' appear level; with appearLevel 5 the boat
            // counts as unlocked at level 4.
            return Player.Current.level >= Player.Current.BoatQuests.appearLevel - 1;
        }
    }

    protected override void Awake()
    {
        base.Awake();
        instance = this;

        _particleSystem = GetComponentInChildren<ParticleSystem>();
    }

    protected override void Start()
    {
        Player.OnLoaded += OnLoad;
    }

    void OnDestroy()
    {
        Player.OnLoaded -= OnLoad;
    }

    protected void OnLoad(Player player, bool first)
    {
        // Subscribed on each load, so the box is checked again whenever this player's boat quests
        // grant a reward.
        player.BoatQuests.OnGotReward += InitBoxes;

        if (unlocked)
        {
            if (Player.Current.BoatQuests.ReturnTime <= 0)
            {
                transform.position = path[path.nodes.Length - 1];
                transform.rotation = Quaternion.LookRotation(path[path.nodes.Length - 1] - path[path.nodes.Length - 2]);
                PathDone();
            }
        }
        else
        {
            transform.position = path[0];
            transform.rotation = Quaternion.LookRotation(path[0] - path[1]);
            available = false;
        }
    }

    public void SetTraningPath()
    {
        iTween.Stop(gameObject);

        transform.position = traningPath[0];
        // Faces from node 0 toward node 1, the direction in which Set then travels the training
        // path.
        transform.rotation = Quaternion.LookRotation(traningPath[1] - traningPath[0]);

        Set(traningPath.nodes);
    }

    void OnEnable()
    {
        ToggleWiggle(true);
    }

    protected override void PathBegin()
    {
        base.PathBegin();

        _isMoving = true;

        ToggleTilt(true);
        _particleSystem.Play();
        InitBoxes();
    }

    protected override void PathDone()
    {
        _isMoving = false;

        ToggleTilt(false);
        _particleSystem.Stop();
        
        // Available only within 0.5 units of the main path's last node. Unlike Vehicle.PathDone, a
        // miss leaves the boat where it stopped instead of restarting the route.
        available = (path.nodes[path.nodes.Length - 1].transform.position - transform.position).magnitude < 0.5f;

        if (available)
        {
            OnReturn();

            MyCollider.enabled = true;
        }
    }

    public override void OnReturn()
    {
        base.OnReturn();

        InitBoxes();
    }

    void InitBoxes()
    {
        var myQuests = Player.Current.BoatQuests;
        // Shown only when the boat is back (ReturnTime at most 0), no quest is complete, and at
        // least one bonus exists.
        RewardBox.SetActive(myQuests.ReturnTime <= 0 && !myQuests.HaveCompleteQuest && myQuests.BonusList.Count > 0);
    }

    void OnTap()
    {
        // Ignores taps while a player other than the active one is shown.
        if (Player.Current != Player.Active)
            return;

        UISpeedUpPortInterface.Show();
    }
}
