/*
 * Keeps the player's footpath layer on the navigation grid, one tile per cell, beside the highway
 * in TheRoad when one exists. Clicks on the map select a tile and show a delete bubble. Clicks
 * while the edit window is open route a new stretch with the A* seeker: AutomaticBuild starts the
 * search and OnAfterPathFind lays the tiles a frame later. New tiles stay unconfirmed until
 * ConfirmChanges charges for them or CancelChanges takes them back. Tiles tag their grid nodes 3,
 * and overlaps with highway tiles become crossings that both layers track. Confirmed tiles are
 * saved and loaded through player data under "pathPoints".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Prime31;
using Pathfinding;
using UnityEngine;
using Mimenia.SDK.GUI;
using Object = UnityEngine.Object;

namespace Mimenia.SDK.Road
{
[ExecuteInEditMode]
public class Path : RoadBase
{
    /// <summary>
    /// Set in Awake and overwritten by each Path that wakes; PathFlag and PathFragment reach the
    /// path through it.
    /// </summary>
    public static Path Instance;

    /// <summary>
    /// Drag handles shown only in edit mode; RefreshFlags indexes the first one, so the array needs
    /// at least one element.
    /// </summary>
    public RoadFlagBase[] Flags;

    /// <summary>
    /// Bubble shown over a selected tile; its first bubble carries the delete handler and is the
    /// one PreClick tests the click ray against.
    /// </summary>
    public BubbleGroup DeleteButton;
    /// <summary>
    /// Straight highway tiles that CheckCross turned into crossings during the current edit, kept
    /// so CancelChanges can turn them back and ConfirmChanges can keep them.
    /// </summary>
    private List<RoadPoint> RoadCrossPoints = new List<RoadPoint>();

    private void Awake()
	{
		Instance = this;
	}

	void Start()
	{
	    GameCamera.instance.preClick += PreClick;
	    GameCamera.OnClick += MapClick;
	    // Registers Serialize and Deserialize as the save and load handlers for the "pathPoints"
	    // entry of player data.
	    PlayerData.SerializationSubscribe<JsonObject>("pathPoints", Serialize, Deserialize);
	}

    /// <summary>
    /// Adds a side to the base shape bits for crossings: an IsCross tile lying over a highway tile
    /// gets CrossRight, CrossLeft, CrossTop or CrossBottom from where its first node falls in that
    /// highway tile, or else is handed to TheRoad.PathInside and dropped from this path.
    /// </summary>
    protected override void ReCalPointTypes()
	{
        if (TheRoad.Instance != null)
        {
            for (int i = 0; i < Points.Values.Count; i++)
            {
                RoadPoint point = Points.Values.ToArray()[i];
                point.Type = RoadPointType.None;
                // Neighbour bits as in the base: right 1, left 2, down 4, up 8, so a tile with
                // neighbours to its right and above gets 1 + 8 = 9.
                if (HavePoint(point.Point + new Vector2(CellWidth, 0)))
                {
                    point.Type++;
                }
                if (HavePoint(point.Point + new Vector2(CellWidth * (-1), 0)))
                {
                    point.Type += 2;
                }
                if (HavePoint(point.Point + new Vector2(0, CellHeight * (-1))))
                {
                    point.Type += 4;
                }
                if (HavePoint(point.Point + new Vector2(0, CellHeight)))
                {
                    point.Type += 8;
                }

                if (point.IsCross)
                {
                    foreach (var roadPoint in TheRoad.Instance.Points.Values)
                    {
                        if (roadPoint.NodesContainPoint(point))
                        {
                            // Only the path tile's first node is compared; the highway tile's node
                            // list is indexed up to 8, so it must hold at least nine nodes, and
                            // the groups 0-1-2, 6-7-8, 0-3-6 and 2-5-8 are tested in turn.
                            GraphNode nodeFromPoint = point.GetPointNodes().First();
                            int pointIndex = nodeFromPoint.NodeIndex;

                            List<GraphNode> nodes = roadPoint.GetPointNodes();

                            // A CrossLR highway tile skips both left and right tests and a CrossTB
                            // one skips both top and bottom tests; the first test that passes sets
                            // the side and ends the search.
                            if (roadPoint.Type != RoadPointType.CrossLR)
                            {
                                if ((pointIndex == nodes[0].NodeIndex) || (pointIndex == nodes[1].NodeIndex) || (pointIndex == nodes[2].NodeIndex))
                                {
                                    // Nodes 0 to 2 give CrossRight only when the highway has no
                                    // tile to the left of this highway tile.
                                    if (!TheRoad.Instance.HavePoint(roadPoint.Point + new Vector2(-TheRoad.Instance.CellWidth, 0)))
                                    {
                                        point.Type = RoadPointType.CrossRight;
                                        break;
                                    }
                                }
                            }

                            if (roadPoint.Type != RoadPointType.CrossLR)
                            {
                                if ((pointIndex == nodes[6].NodeIndex) || (pointIndex == nodes[7].NodeIndex) || (pointIndex == nodes[8].NodeIndex))
                                {
                                    if (!TheRoad.Instance.HavePoint(roadPoint.Point + new Vector2(TheRoad.Instance.CellWidth, 0)))
                                    {
                                        point.Type = RoadPointType.CrossLeft;
                                        break;
                                    }
                                }
                            }

                            if (roadPoint.Type != RoadPointType.CrossTB)
                            {
                                if ((pointIndex == nodes[0].NodeIndex) || (pointIndex == nodes[3].NodeIndex) || (pointIndex == nodes[6].NodeIndex))
                                {
                                    if (!TheRoad.Instance.HavePoint(roadPoint.Point + new Vector2(0, -TheRoad.Instance.CellHeight)))
                                    {
                                        point.Type = RoadPointType.CrossTop;
                                        break;
                                    }
                                }
                            }

                            if (roadPoint.Type != RoadPointType.CrossTB)
                            {
                                if ((pointIndex == nodes[2].NodeIndex) || (pointIndex == nodes[5].NodeIndex) || (pointIndex == nodes[8].NodeIndex))
                                {
                                    if (!TheRoad.Instance.HavePoint(roadPoint.Point + new Vector2(0, TheRoad.Instance.CellHeight)))
                                    {
                                        point.Type = RoadPointType.CrossBottom;
                                        break;
                                    }
                                }
                            }

                            // No side matched: the tile goes to TheRoad's PathInside, and Delete
                            // removes it from Points and redraws before its tags are cleared.
                            TheRoad.Instance.PathInside.Add(point);
                            Delete(new[] {point});
                            DeleteTags(point);
                            break;
                        }
                    }
                }
            }
        }
        else
        {
            // Without a highway the plain neighbour bits of the base are used.
            base.ReCalPointTypes();
        }
	}

    /// <summary>
    /// Handles background clicks while editing: the click is snapped to a tile, and a free,
    /// available tile becomes CurrentPoint and the start of a routed stretch.
    /// </summary>
    public void MapClickEdit(Vector2 worldPoint)
	{
		RoadPoint newPoint = new RoadPoint(GameCamera.instance.ScreenPointToNavCoord(worldPoint), this);
		if (newPoint.IsAvailible() && !HavePoint(newPoint.Point))
		{
		    CurrentPoint = newPoint;
            StartCoroutine(AutomaticBuild());
        }
	}

    /// <summary>
    /// Runs before a click is handled and hides the delete bubble unless the ray, up to 500 units
    /// on the clickable layer, hits the bubble's first element.
    /// </summary>
    private void PreClick()
    {
        Ray ray = GameCamera.instance.camera.MouseRay();
        RaycastHit hit;
        if ((!Physics.Raycast(ray, out hit, 500f, (int) LayersManager.clickable) ||
             (hit.transform != DeleteButton.bubbles[0].transform)))
            DeleteButton.gameObject.SetActive(false);
    }

	/// <summary>
	/// Acts only for the active player and only when the click hit no clickable object; it selects
	/// the tile under the pointer and, for a deletable one, shows this path's bubble in place of
	/// the highway's, two units above the tile.
	/// </summary>
	private void MapClick(Transform obj)
	{
	    if (!Player.Active.IsCurrent()) return;
	    Ray ray = GameCamera.instance.camera.MouseRay();
	    RaycastHit hit;
	    if (obj == null && !Physics.Raycast(ray, out hit, 500f, (int)LayersManager.clickable))
	    {
	        SelectRoadPart();
            if (CurrentPoint != null && !CurrentPoint.NotDeleted)
            {
                if (TheRoad.Instance != null)
                {
                    TheRoad.Instance.DeleteButton.gameObject.SetActive(false);
                }
                DeleteButton.gameObject.SetActive(true);
                DeleteButton.transform.position = new Vector3(CurrentPoint.PointToWorld.x, 2f, CurrentPoint.PointToWorld.y);
                // The same handler is re-registered on every selection, so the bubble's onClick
                // holds it only once.
                DeleteButton.bubbles[0].GetComponent<BubbleButton>().onClick -= OnDeleteBubbleClick;
                DeleteButton.bubbles[0].GetComponent<BubbleButton>().onClick += OnDeleteBubbleClick;
            }
        }
	}

    /// <summary>
    /// Asks with the DeleteRoadTag question; confirming deletes the straight run holding
    /// CurrentPoint, and either answer hides the bubble.
    /// </summary>
    private void OnDeleteBubbleClick()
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
    /// The nearest candidate from GetSortedByDistancePoints is the target; a null nearest candidate
    /// lays CurrentPoint alone without routing.
    /// </summary>
    protected override IEnumerator AutomaticBuild(List<GraphNode> disabledNodes = null)
    {
        yield return null;

        var nearestPoint = GetSortedByDistancePoints(CurrentPoint).First();
        if (nearestPoint == null)
        {
            AddPoint(CurrentPoint, false);
            yield break;
        }
        // disabledNodes are blocked only for this search: they are made walkable again inside the
        // seeker callback, before OnAfterPathFind lays the result one frame later.
        if (disabledNodes != null)
        {
            foreach (var node in disabledNodes)
            {
                node.Walkable = false;
            }
        }
        // Reuses the object's Seeker, or adds one the first time.
        Seeker seeker = gameObject.GetComponent<Seeker>() ?? gameObject.AddComponent<Seeker>();

        seeker.StartPath(CurrentPoint.PointToWorld3D, nearestPoint.PointToWorld3D, p =>
        {
            if (disabledNodes != null)
            {
                foreach (var node in disabledNodes)
                {
                    node.Walkable = true;
                }
            }
            StartCoroutine(OnAfterPathFind(p));
        });
    }

    /// <summary>
    /// Lays a tile at each grid cell along the found route that is free and available; an empty
    /// route in edit mode still lays CurrentPoint.
    /// </summary>
    private IEnumerator OnAfterPathFind(Pathfinding.Path p)
    {
        yield return null;

        if ((p.vectorPath.Count == 0) && EditMode)
            p.vectorPath.Add(CurrentPoint.PointToWorld3D);

        foreach (Vector3 v in p.vectorPath)
        {
            RoadPoint point = new RoadPoint(v, this);
            if (!HavePoint(point.Point) && point.IsAvailible())
            {
                // The tag is read before base.AddPoint, which calls SetTags and would set it to 3;
                // a nonzero tag here means the nodes were already tagged, so the tile starts as a
                // crossing.
                var tempNode = point.GetPointNodes().First();
                if (tempNode.Tag != 0) point.IsCross = true;
                base.AddPoint(point);

                if (EditMode)
                {
                    CheckCross(point);
                    UnconfirmedPoints.Add(point);
                }
            }
        }

        // Outside edit mode the route is confirmed at once; in edit mode the shown price and the
        // flag follow the new tiles.
        if (!EditMode) base.ConfirmChanges();
        else
        {
            UIRoadEditInterface.Instance.UpdateText(GetPrice());
            RefreshFlags();
        }

        base.ReBuild();
    }

    /// <summary>
    /// Counts unconfirmed tiles that overlap no highway tile and multiplies by the pack price: five
    /// new tiles, two of them over the highway, cost 3 × price. Without a highway every unconfirmed
    /// tile counts.
    /// </summary>
    protected override int GetPrice()
    {
        int i = 0;
        if (TheRoad.Instance != null)
        {
            foreach (var point in UnconfirmedPoints)
            {
                bool contain = false;

                foreach (var roadPoint in TheRoad.Instance.Points.Values)
                {
                    if (roadPoint.NodesContainPoint(point))
                    {
                        contain = true;
                            break;
                    }
                }
                if (!contain)
                    i++;
            }
        }
        else
        {
            i = UnconfirmedPoints.Count;
        }
        return i * RoadBuilder.Pack.price;
    }

    public void AddPoint(Vector3 worldPoint)
    {
        AddPoint(new RoadPoint(worldPoint, this));
    }

    /// <summary>
    /// With _automaticBuild a route to the nearest tile is searched; without it only newPoint is
    /// laid, as PathFlag does while dragging.
    /// </summary>
    public void AddPoint(RoadPoint newPoint, bool _automaticBuild = true)
    {
        if (newPoint.IsAvailible() && !HavePoint(newPoint.Point))
        {
            CurrentPoint = newPoint;
            if (_automaticBuild)
            {
                StartCoroutine(AutomaticBuild());
            }
            else
            {
                List<GraphNode> nodes = newPoint.GetPointNodes();
                // A cell with no grid nodes is dropped here, before edit mode is turned on.
                if (nodes.Count == 0)
                    return;

                // Read before base.AddPoint tags the nodes 3, as in OnAfterPathFind.
                var tempNode = nodes.First();
                if (tempNode.Tag != 0) newPoint.IsCross = true;

                base.AddPoint(newPoint);

                if (EditMode)
                {
                    CheckCross(newPoint);
                    UnconfirmedPoints.Add(newPoint);
                }
                ReBuild();
                RefreshFlags();
                UIRoadEditInterface.Instance.UpdateText(GetPrice());
            }
            // EditModeOn runs before AutomaticBuild's first frame has passed, so whether routed
            // tiles are confirmed at once depends on whether the window is open when
            // OnAfterPathFind runs.
            if (!EditMode)
                EditModeOn();
        }
    }

    /// <summary>
    /// Removes the given tiles without touching their node tags and redraws once at the end.
    /// </summary>
    public void Delete(IEnumerable<RoadPoint> points)
    {
        foreach (var roadPoint in points)
        {
            base.RemovePoint(roadPoint);
        }
        ReBuild();
    }

    /// <summary>
    /// Deletes the straight run around CurrentPoint that GetLine finds, stopping at corners and
    /// junctions; with no CurrentPoint the line is empty and only a redraw happens.
    /// </summary>
    public override IEnumerator Delete()
    {
        yield return null;

        List<RoadPoint> toDelete = new List<RoadPoint>(GetLine(CurrentPoint));
        foreach (RoadPoint roadPoint in toDelete)
        {
            base.RemovePoint(roadPoint);
            // Every highway tile is tagged again after each removal, so nodes this path cleared
            // get the highway's tags back.
            DeleteTags(roadPoint);

            if (TheRoad.Instance != null)
            {
                foreach (RoadPoint point in TheRoad.Instance.Points.Values)
                {
                    TheRoad.Instance.SetTags(point);
                }
            }
        }

        if (TheRoad.Instance != null)
        {
            TheRoad.Instance.RefreshCrosses();
        }

        ReBuild();
    }

    /// <summary>
    /// Drops every tile but the scene's InitPoints: tags are cleared while Points still holds the
    /// tiles, then Init resets Points, the unconfirmed list and CurrentPoint.
    /// </summary>
    public void DeleteAll()
    {
        CurrentPoint = null;
        foreach (var point in Points.Values)
        {
            DeleteTags(point);
        }

        if (TheRoad.Instance != null)
        {
            TheRoad.Instance.RefreshCrosses();
        }

        Init(InitPoints);

        ReBuild();
    }

    /// <summary>
    /// Does nothing without a CurrentPoint; otherwise background clicks extend the path through
    /// MapClickEdit, the edit window opens with confirm and cancel, and the flags show.
    /// </summary>
    protected override void EditModeOn()
    {
        if (CurrentPoint != null)
        {
            WindowBackground.Instance.MapClick += MapClickEdit;
            UIRoadEditInterface.Instance.Open();
            UIRoadEditInterface.Instance.Init(delegate
            {
                ConfirmChanges();
            }, CancelChanges);

            foreach (var flag in Flags)
            {
                flag.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Undoes EditModeOn: closes the window, unhooks MapClickEdit and hides the flags.
    /// </summary>
    protected override void EditModeOff()
    {
        UIRoadEditInterface.Instance.Close();
        WindowBackground.Instance.MapClick -= MapClickEdit;

        foreach (var flag in Flags)
        {
            flag.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// A straight highway tile (LineLR or LineUD) whose nodes overlap the new tile becomes a
    /// crossing at once and is remembered in RoadCrossPoints so a cancel can undo it; corners and
    /// junctions are left as they are.
    /// </summary>
    protected override void CheckCross(RoadPoint targetPoint)
    {
        if (TheRoad.Instance != null)
        {
            foreach (var roadPoint in TheRoad.Instance.Points.Values)
            {
                if (roadPoint.NodesContainPoint(targetPoint))
                {
                    bool _containRoad = false;
                    foreach (var point in TheRoad.Instance.Points.Values)
                    {
                        if (roadPoint.NodesContainPoint(point))
                        {
                            _containRoad = true;
                            break;
                        }
                    }
                    if (_containRoad)
                    {
                        if (!roadPoint.IsCross)
                        {
                            if ((roadPoint.Type == RoadPointType.LineLR) || (roadPoint.Type == RoadPointType.LineUD))
                            {
                                roadPoint.IsCross = true;
                                RoadCrossPoints.Add(roadPoint);
                                TheRoad.Instance.ReBuild();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only the first flag is placed; PathFlag puts it over CurrentPoint.
    /// </summary>
    protected override void RefreshFlags()
    {
        Flags[0].MoveToDefault();
    }

    /// <summary>
    /// Here price counts tiles: each unconfirmed tile overlapping a highway tile is free and has
    /// its nodes tagged 3 at once, so six new tiles with two over the highway give 4.
    /// </summary>
    public override void ConfirmChanges(bool forced = false)
    {
        ReBuild();
        int price = UnconfirmedPoints.Count;

        if (TheRoad.Instance != null)
        {
            foreach (var point in UnconfirmedPoints)
            {
                foreach (var roadPoint in TheRoad.Instance.Points.Values)
                {
                    if (roadPoint.NodesContainPoint(point))
                    {
                        price--;
                        foreach (var node in point.GetPointNodes())
                        {
                            node.Tag = 3;
                        }
                        break;
                    }
                }
            }
        }

        // Payment is skipped when forced, and the callback given to TakeMoney calls back with
        // forced set; on success the crossings are kept, the highway refreshes its crossings and
        // edit mode closes.
        if (forced || RoadBuilder.TakeMoney(price, () =>
        {
            ConfirmChanges(true);
        },
        CancelChanges))
        {
            foreach (var roadPoint in RoadCrossPoints)
            {
                roadPoint.IsCross = true;
            }
            RoadCrossPoints.Clear();

            if (TheRoad.Instance != null)
            {
                TheRoad.Instance.RefreshCrosses();
            }

            EditModeOff();
        }

        // base.ConfirmChanges empties UnconfirmedPoints whether or not the branch above ran.
        base.ConfirmChanges(false);
    }

    /// <summary>
    /// Crossings marked during this edit are turned back before the base removes the unconfirmed
    /// tiles and their tags; edit mode then closes and the path is redrawn.
    /// </summary>
    public override void CancelChanges()
    {
        foreach (var roadPoint in RoadCrossPoints)
        {
            roadPoint.IsCross = false;
        }
        RoadCrossPoints.Clear();
        if (TheRoad.Instance != null)
        {
            TheRoad.Instance.ReBuild();
        }

        base.CancelChanges();
        EditModeOff();
        ReBuild();
    }

    /// <summary>
    /// Candidates are this path's tiles plus, for each highway tile, the nine cells of the block
    /// centred on it, snapped to this path's grid: one path tile and two highway tiles give 1 + 2 ×
    /// 9 = 19. A bubble sort puts them nearest first, and the same cell can appear more than once.
    /// </summary>
    protected override RoadPoint[] GetSortedByDistancePoints(RoadPoint currentPoint)
    {
        List<RoadPoint> sortedPoints = new List<RoadPoint>();
        sortedPoints.AddRange(Points.Values);
        if (TheRoad.Instance != null)
        {
            foreach (var point in TheRoad.Instance.Points.Values)
            {
                for (float x = -CellWidth; x <= CellWidth; x += CellWidth)
                {
                    for (float y = -CellHeight; y <= CellHeight; y += CellHeight)
                    {
                        Vector3 worldPoint = new Vector3(point.PointToWorld.x + x, 0, point.PointToWorld.y + y);
                        sortedPoints.Add(new RoadPoint(worldPoint, this));
                    }
                }
            }
        }

        for (int i = 0; i < sortedPoints.Count - 1; i++)
        {
            for (int j = 0; j < sortedPoints.Count - i - 1; j++)
            {
                if (Vector2.Distance(sortedPoints[j].Point, currentPoint.Point) > Vector2.Distance(sortedPoints[j + 1].Point, currentPoint.Point))
                {
                    RoadPoint tmp = sortedPoints[j];
                    sortedPoints[j] = sortedPoints[j+1];
                    sortedPoints[j + 1] = tmp;
                }                
            }
        }
        return sortedPoints.ToArray();
    }

    /// <summary>
    /// Every node under the tile gets tag 3, the tag that DeleteTags later clears.
    /// </summary>
    public override void SetTags(RoadPoint pPoint)
    {
        List<GraphNode> nodes = pPoint.GetPointNodes();
        foreach (var node in nodes)
        {
            node.Tag = 3;
        }
    }

    /// <summary>
    /// Unlike the base, only nodes tagged 3 are reset, so nodes tagged with another value keep it.
    /// </summary>
    protected override void DeleteTags(RoadPoint roadPoint)
    {
        List<GraphNode> nodes = roadPoint.GetPointNodes();
        foreach (var node in nodes)
        {
            if (node.Tag == 3)
            {
                node.Tag = 0;
            }
        }
    }


    #region Serialization

    /// <summary>
    /// Unconfirmed tiles are left out, and the base also skips the scene's InitPoints, so only
    /// confirmed player tiles are saved.
    /// </summary>
    public JsonObject Serialize(Player player)
    {
        List<RoadPoint> points = Points.Values.ToList();

        foreach (RoadPoint point in UnconfirmedPoints)
        {
            points.Remove(point);
        }

        return Serialize(points.ToArray(), "pathPoints");
    }

    /// <summary>
    /// Rebuilds from InitPoints plus the saved tiles, tags every tile's nodes 3 and hides the
    /// delete bubble before redrawing.
    /// </summary>
    public void Deserialize(Player player, JsonObject _data)
    {
        base.Deserialize(_data, "pathPoints");
        foreach (RoadPoint roadPoint in Points.Values)
        {
            SetTags(roadPoint);
        }

        DeleteButton.gameObject.SetActive(false);

        base.ReBuild();
    }

    #endregion

}
}
