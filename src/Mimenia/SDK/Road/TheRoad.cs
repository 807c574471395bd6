using System.Collections;
using System.Collections.Generic;
using Prime31;
using Pathfinding;
using UnityEngine;
using Mimenia.SDK.GUI;

namespace Mimenia.SDK.Road
{
/// <summary>
/// The highway: the singleton road layer that paths attach to. Its tiles mark their navigation
/// nodes with RoadTag. A straight road tile that a path runs into becomes a crossing;
/// RefreshCrosses works that out again after paths change. Laid tiles wait in the road edit window
/// until they are paid for (pack price per tile) or cancelled. Saved under "roadPoints".
/// </summary>
public class TheRoad : RoadBase
{
    public const uint RoadTag = 1;

    public static TheRoad Instance;

    public BubbleGroup DeleteButton;

    /// <summary>
    /// Path tiles that lie inside road tiles; they were handed over from the path layer.
    /// </summary>
    [System.NonSerialized]
    public readonly List<RoadPoint> PathInside = new List<RoadPoint>();

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        // Tiles already loaded are kept; otherwise the road starts with the scene's tiles.
        if (Points.Count == 0)
        {
            Init(InitPoints);
            foreach (RoadPoint point in Points.Values)
            {
                SetTags(point);
            }
            ReBuild();
        }

        GameCamera.instance.preClick += PreClick;
        GameCamera.OnClick += MapClick;
        PlayerData.SerializationSubscribe<JsonObject>("roadPoints", Serialize, Deserialize);
    }

    void OnDestroy()
    {
        if (GameCamera.instance != null)
        {
            GameCamera.instance.preClick -= PreClick;
        }
        GameCamera.OnClick -= MapClick;
        if (Instance == this)
        {
            Instance = null;
            PlayerData.SerializationUnsubscribe("roadPoints");
        }
    }

    public void AddPoint(Vector3 worldPoint)
    {
        var newPoint = new RoadPoint(worldPoint, this);
        if (newPoint.IsAvailible() && !HavePoint(newPoint.Point))
        {
            CurrentPoint = newPoint;
            StartCoroutine(AutomaticBuild());
            if (!EditMode)
                EditModeOn();
        }
    }

    /// <summary>
    /// Click handler while editing: a free cell extends the road to it.
    /// </summary>
    public void MapClickEdit(Vector2 screenPoint)
    {
        var newPoint = new RoadPoint(GameCamera.instance.ScreenPointToNavCoord(screenPoint), this);
        if (newPoint.IsAvailible() && !HavePoint(newPoint.Point))
        {
            CurrentPoint = newPoint;
            StartCoroutine(AutomaticBuild());
        }
    }

    protected override IEnumerator AutomaticBuild(List<GraphNode> disabledNodes = null)
    {
        IEnumerator build = base.AutomaticBuild(disabledNodes);
        while (build.MoveNext())
        {
            yield return build.Current;
        }
        if (EditMode)
        {
            UIRoadEditInterface.Instance.UpdateText(GetPrice());
        }
    }

    /// <summary>
    /// A road tile is a crossing while a path tile lies on its nodes; path tiles handed over for
    /// tiles that are no longer crossed are dropped.
    /// </summary>
    public void RefreshCrosses()
    {
        foreach (RoadPoint roadPoint in Points.Values)
        {
            roadPoint.IsCross = IsCrossed(roadPoint);
            if (!roadPoint.IsCross)
            {
                PathInside.RemoveAll(roadPoint.NodesContainPoint);
            }
        }
        ReBuild();
    }

    private static bool IsCrossed(RoadPoint _roadPoint)
    {
        if (Path.Instance == null)
        {
            return false;
        }
        foreach (RoadPoint pathPoint in Path.Instance.Points.Values)
        {
            if (_roadPoint.NodesContainPoint(pathPoint))
            {
                return true;
            }
        }
        return false;
    }

    private void PreClick()
    {
        if (DeleteButton == null) return;
        // Hides the delete bubble on any click that does not land on the bubble itself.
        Ray ray = GameCamera.instance.camera.MouseRay();
        RaycastHit hit;
        if (!Physics.Raycast(ray, out hit, 500f, LayersManager.clickable) ||
            hit.transform != DeleteButton.bubbles[0].transform)
            DeleteButton.gameObject.SetActive(false);
    }

    private void MapClick(Transform obj)
    {
        if (!Player.Active.IsCurrent() || EditMode || DeleteButton == null) return;
        Ray ray = GameCamera.instance.camera.MouseRay();
        RaycastHit hit;
        if (obj != null || Physics.Raycast(ray, out hit, 500f, LayersManager.clickable)) return;

        SelectRoadPart();
        if (CurrentPoint == null || CurrentPoint.NotDeleted) return;

        if (Path.Instance != null && Path.Instance.DeleteButton != null)
        {
            Path.Instance.DeleteButton.gameObject.SetActive(false);
        }
        DeleteButton.gameObject.SetActive(true);
        DeleteButton.transform.position = new Vector3(CurrentPoint.PointToWorld.x, 2f, CurrentPoint.PointToWorld.y);
        BubbleButton button = DeleteButton.bubbles[0].GetComponent<BubbleButton>();
        button.onClick -= AskDelete;
        button.onClick += AskDelete;
    }

    private void AskDelete()
    {
        UIConfirmAction.Instance.Open();
        UIConfirmAction.Instance.Init(() =>
        {
            StartCoroutine(Delete());
            DeleteButton.gameObject.SetActive(false);
        }, () =>
        {
            DeleteButton.gameObject.SetActive(false);
        }, DeleteRoadTag);
    }

    /// <summary>
    /// Deletes the line holding CurrentPoint; tiles laid in the scene stay.
    /// </summary>
    public override IEnumerator Delete()
    {
        yield return null;

        foreach (RoadPoint roadPoint in GetLine(CurrentPoint))
        {
            if (roadPoint.NotDeleted) continue;
            DeleteTags(roadPoint);
            RemovePoint(roadPoint);
        }
        ReBuild();
    }

    /// <summary>
    /// Unconfirmed tiles on this road cost the pack price each.
    /// </summary>
    protected override int GetPrice()
    {
        // The builder is destroyed once it has laid its first tile; its pack still prices the tiles.
        return !ReferenceEquals(RoadBuilder, null) && RoadBuilder.Pack != null ? UnconfirmedPoints.Count * RoadBuilder.Pack.price : 0;
    }

    protected override void EditModeOn()
    {
        if (CurrentPoint == null) return;
        WindowBackground.Instance.MapClick += MapClickEdit;
        UIRoadEditInterface.Instance.Open();
        UIRoadEditInterface.Instance.Init(delegate
        {
            ConfirmChanges();
        }, CancelChanges);
        UIRoadEditInterface.Instance.UpdateText(GetPrice());
    }

    protected override void EditModeOff()
    {
        UIRoadEditInterface.Instance.Close();
        WindowBackground.Instance.MapClick -= MapClickEdit;
    }

    /// <summary>
    /// A new road tile laid over a path is a crossing.
    /// </summary>
    protected override void CheckCross(RoadPoint _point)
    {
        _point.IsCross = IsCrossed(_point);
    }

    /// <summary>
    /// The road has no edit flags.
    /// </summary>
    protected override void RefreshFlags()
    {
    }

    /// <summary>
    /// Pays for the unconfirmed tiles (the payment callback comes back forced); paid or free,
    /// they become road and editing ends.
    /// </summary>
    public override void ConfirmChanges(bool forced = false)
    {
        int tiles = UnconfirmedPoints.Count;
        if (!forced && tiles > 0 && !ReferenceEquals(RoadBuilder, null) &&
            !RoadBuilder.TakeMoney(tiles, () => ConfirmChanges(true), CancelChanges))
        {
            return;
        }
        base.ConfirmChanges(forced);
        RefreshCrosses();
        if (EditMode)
            EditModeOff();
    }

    public override void CancelChanges()
    {
        base.CancelChanges();
        if (EditMode)
            EditModeOff();
    }

    public override void SetTags(RoadPoint _point)
    {
        foreach (var node in _point.GetPointNodes())
        {
            node.Tag = RoadTag;
        }
    }

    #region Serialization

    public JsonObject Serialize(Player player)
    {
        var points = new List<RoadPoint>(Points.Values);
        foreach (RoadPoint point in UnconfirmedPoints)
        {
            points.Remove(point);
        }
        return Serialize(points.ToArray(), "roadPoints");
    }

    public void Deserialize(Player player, JsonObject _data)
    {
        Deserialize(_data, "roadPoints");
        foreach (RoadPoint roadPoint in Points.Values)
        {
            SetTags(roadPoint);
        }
        if (DeleteButton != null)
        {
            DeleteButton.gameObject.SetActive(false);
        }
        ReBuild();
    }

    #endregion
}
}
