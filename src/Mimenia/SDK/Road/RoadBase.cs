using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Pathfinding;
using Prime31;
using UnityEngine;

namespace Mimenia.SDK.Road
{
    [Serializable]
    public class RoadPointSettings
    {
        [SerializeField]
        private string Name;
        public RoadPointType Type;
        public Sprite sprite;
        public bool rotateRight;
        public bool rotateLeft;
        public bool flipX;
        public bool flipY;
    }
    [Serializable]
    public class RoadPoint
    {
        #region Properties

        public Vector2 Point;
        public bool IsCross = false;
        public bool NotDeleted = false;

        public RoadPointType Type;

        #endregion

        #region Constructors

        public RoadPoint(Vector3 worldPoint, RoadBase road)
        {
            Road = road;

            Vector2 roadPosition = Road.transform.localPosition.xz();
            float cellSize = Road.CellWidth;

            Vector2 worldPoint2 = worldPoint.xz();

            // Snaps to the nearest cell centre relative to the road origin; with cell 2 and origin
            // 0, x = 3.4 becomes 4.
            if ((worldPoint2.x - roadPosition.x) % cellSize != 0)
            {
                int multiplier = 0;
                while (Math.Abs(worldPoint2.x - (roadPosition.x + multiplier * cellSize)) > Road.CellWidth / 2f)
                {
                    if (roadPosition.x < worldPoint2.x)
                        multiplier++;
                    else
                        multiplier--;
                }
                worldPoint2.x = roadPosition.x + multiplier * cellSize;
            }

            cellSize = Road.CellHeight;

            if ((worldPoint2.y - roadPosition.y) % cellSize != 0)
            {
                int multiplier = 0;
                while (Math.Abs(worldPoint2.y - (roadPosition.y + multiplier * cellSize)) > Road.CellHeight / 2f)
                {
                    if (roadPosition.y < worldPoint2.y)
                        multiplier++;
                    else
                        multiplier--;
                }
                worldPoint2.y = roadPosition.y + multiplier * cellSize;
            }

            // Rounding to one decimal keeps snapped keys comparable despite float error.
            Point = new Vector2((float)Math.Round(worldPoint2.x - roadPosition.x, 1), (float)Math.Round(worldPoint2.y - roadPosition.y, 1));
        }

        public RoadPoint(Vector2 point, RoadBase road)
        {
            Road = road;
            Point = point;
        }

        #endregion

        public RoadBase Road { get; set; }

        #region Methods

        public Vector2 PointToWorld
        {
            get
            {
                return new Vector2(Road.transform.localPosition.x + Point.x, Road.transform.localPosition.z + Point.y);
            }
        }

        public Vector3 PointToWorld3D
        {
            get
            {
                return new Vector3(Road.transform.localPosition.x + Point.x, 0, Road.transform.localPosition.z + Point.y);
            }
        }

        public bool IsAvailible()
        {
            List<Pathfinding.GraphNode> nodes = GetPointNodes();
            bool availible = true;
            if (nodes == null)
            {
                return false;
            }
            foreach (var node in nodes)
            {
                // A node blocks placement if it is unwalkable, or untagged and either outside any
                // area or holding an object whose name lacks "path" or "road".
                if (((node.Tag == 0) && (((node.mapObject != null) && !node.mapObject.name.ToLower().Contains("path") && !node.mapObject.name.ToLower().Contains("road")) || (node.area == -1))) || !node.Walkable)
                {
                    availible = false;
                    break;
                }
            }

            return availible;
        }

        public Rect GetPointRect()
        {
            return new Rect(Point.x - Road.CellWidth / 2, Point.y - Road.CellHeight / 2, Road.CellWidth, Road.CellHeight);
        }

        public Rect GetPointWorldRect()
        {
            return new Rect(PointToWorld.x - Road.CellWidth / 2, PointToWorld.y - Road.CellHeight / 2, Road.CellWidth, Road.CellHeight);
        }

        public List<Pathfinding.GraphNode> GetPointNodes()
        {
            try
            {
                Pathfinding.GridGraph gridGraph = AstarPath.active.astarData.gridGraph;
                // Picks every grid node inside the tile's cell-sized box; with no active graph the
                // NullReferenceException yields an empty list.
                List<Pathfinding.GraphNode> nodes = gridGraph.GetNodesInArea(new Bounds(new
                    Vector3(PointToWorld.x, 0, PointToWorld.y), new Vector3(Road.CellWidth, 1, Road.CellHeight)));
                return nodes;
            }
            catch (NullReferenceException)
            {
                return new List<Pathfinding.GraphNode>();
            }
        }

        public bool NodesContainPoint(RoadPoint roadPoint)
        {
            if (roadPoint.GetPointNodes().Count == 0) return false;

            foreach (var node in roadPoint.GetPointNodes())
            {
                if (GetPointNodes().Contains(node))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike the overload above, this needs all of the other point's nodes to be contained,
        /// and is true for an empty node list.
        /// </summary>
        public bool NodesContainPoint(Vector2 point, RoadBase road)
        {
            RoadPoint roadPoint = new RoadPoint(point, road);
            foreach (var node in roadPoint.GetPointNodes())
            {
                if (!GetPointNodes().Contains(node))
                    return false;
            }
            return true;
        }
        #endregion
    }

    /// <summary>
    /// A layer of road tiles on the grid (the highway, the paths, a lone path fragment). Points are
    /// keyed by their position relative to the road's origin, one tile each, CellWidth by
    /// CellHeight. New tiles are routed by the A* seeker; while the road edit window is open
    /// (EditMode) they stay unconfirmed until ConfirmChanges or CancelChanges. ReBuild works out each
    /// tile's shape and draws the tiles as one mesh with the sprites of Settings.
    /// </summary>
    public abstract class RoadBase : MonoBehaviour
    {
        public float CellWidth = 1f;
        public float CellHeight = 1f;

        /// <summary>The sprite of each tile shape.</summary>
        public List<RoadPointSettings> Settings = new List<RoadPointSettings>();

        /// <summary>Tiles laid in the scene; they cannot be deleted.</summary>
        public Vector2[] InitPoints = new Vector2[0];

        /// <summary>Language tag of the question asked before a line is deleted.</summary>
        public string DeleteRoadTag = "DeleteRoad";

        [NonSerialized]
        public EntityRoadBuilder RoadBuilder;

        [NonSerialized]
        public RoadPoint CurrentPoint;

        [NonSerialized]
        public readonly Dictionary<Vector2, RoadPoint> Points = new Dictionary<Vector2, RoadPoint>();
        [NonSerialized]
        public readonly List<RoadPoint> UnconfirmedPoints = new List<RoadPoint>();

        /// <summary>
        /// Road editing runs while the road edit window is open.
        /// </summary>
        public bool EditMode
        {
            get { return UIRoadEditInterface.Instance != null && UIRoadEditInterface.Instance.isActiveAndEnabled; }
        }

        #region Points

        /// <summary>
        /// Starts over with just the given tiles, marked as not deletable.
        /// </summary>
        public void Init(IEnumerable<Vector2> _points)
        {
            Points.Clear();
            UnconfirmedPoints.Clear();
            CurrentPoint = null;
            if (_points == null) return;
            foreach (Vector2 point in _points)
            {
                Points[point] = new RoadPoint(point, this) { NotDeleted = true };
            }
        }

        public bool HavePoint(Vector2 _point)
        {
            return Points.ContainsKey(_point);
        }

        public virtual void AddPoint(RoadPoint _point)
        {
            _point.Road = this;
            Points[_point.Point] = _point;
            SetTags(_point);
        }

        public virtual void RemovePoint(RoadPoint _point)
        {
            Points.Remove(_point.Point);
            UnconfirmedPoints.Remove(_point);
            if (CurrentPoint == _point) CurrentPoint = null;
        }

        /// <summary>
        /// The straight run of tiles holding _point: from it both ways along its direction, through
        /// straight pieces and line ends; a corner or a junction stops the run and is left out.
        /// </summary>
        public List<RoadPoint> GetLine(RoadPoint _point)
        {
            var line = new List<RoadPoint>();
            if (_point == null) return line;
            line.Add(_point);

            int bits = (int)_point.Type;
            bool horizontal = bits < 16 ? (bits & 3) != 0 : _point.Type == RoadPointType.CrossLR;
            bool vertical = bits < 16 ? (bits & 12) != 0 : _point.Type == RoadPointType.CrossTB;
            if (horizontal && !vertical)
            {
                Walk(_point, new Vector2(CellWidth, 0), RoadPointType.LineLR, line);
                Walk(_point, new Vector2(-CellWidth, 0), RoadPointType.LineLR, line);
            }
            else if (vertical && !horizontal)
            {
                Walk(_point, new Vector2(0, CellHeight), RoadPointType.LineUD, line);
                Walk(_point, new Vector2(0, -CellHeight), RoadPointType.LineUD, line);
            }
            return line;
        }

        private void Walk(RoadPoint _from, Vector2 _step, RoadPointType _straight, List<RoadPoint> _line)
        {
            RoadPoint next;
            Vector2 pos = _from.Point + _step;
            while (Points.TryGetValue(pos, out next) && !_line.Contains(next))
            {
                int bits = (int)next.Type;
                bool end = bits == 1 || bits == 2 || bits == 4 || bits == 8;
                if (next.Type != _straight && !end) break;
                _line.Add(next);
                if (end) break;
                pos += _step;
            }
        }

        /// <summary>
        /// Makes the tile under the pointer the current one; null when there is none.
        /// </summary>
        public void SelectRoadPart()
        {
            if (GameCamera.instance == null) return;
            var under = new RoadPoint(GameCamera.instance.ScreenPointToNavCoord(), this);
            RoadPoint found;
            CurrentPoint = Points.TryGetValue(under.Point, out found) ? found : null;
        }

        #endregion

        #region Building

        /// <summary>
        /// Routes CurrentPoint to the nearest tile of this road with the A* seeker and lays the
        /// route; disabledNodes are blocked for this one search.
        /// </summary>
        protected virtual IEnumerator AutomaticBuild(List<GraphNode> disabledNodes = null)
        {
            yield return null;

            RoadPoint start = CurrentPoint;
            RoadPoint[] sorted = GetSortedByDistancePoints(start);
            if (sorted.Length == 0)
            {
                LayRoute(new List<Vector3> { start.PointToWorld3D });
                yield break;
            }

            if (disabledNodes != null)
                foreach (var node in disabledNodes) node.Walkable = false;

            Seeker seeker = gameObject.GetComponent<Seeker>() ?? gameObject.AddComponent<Seeker>();
            Pathfinding.Path found = null;
            seeker.StartPath(start.PointToWorld3D, sorted[0].PointToWorld3D, p => found = p);
            while (found == null) yield return null;

            if (disabledNodes != null)
                foreach (var node in disabledNodes) node.Walkable = true;

            if (found.vectorPath.Count == 0) found.vectorPath.Add(start.PointToWorld3D);
            LayRoute(found.vectorPath);
        }

        /// <summary>
        /// Adds a tile at each free place of the route; in EditMode they wait for confirmation,
        /// otherwise they are confirmed at once.
        /// </summary>
        private void LayRoute(List<Vector3> _route)
        {
            foreach (Vector3 v in _route)
            {
                var point = new RoadPoint(v, this);
                if (HavePoint(point.Point) || !point.IsAvailible()) continue;
                AddPoint(point);
                if (EditMode)
                {
                    CheckCross(point);
                    UnconfirmedPoints.Add(point);
                }
            }
            if (!EditMode) ConfirmChanges();
            else RefreshFlags();
            ReBuild();
        }

        protected virtual RoadPoint[] GetSortedByDistancePoints(RoadPoint _currentPoint)
        {
            var sorted = new List<RoadPoint>(Points.Values);
            sorted.Sort((a, b) => Vector2.Distance(a.Point, _currentPoint.Point).CompareTo(Vector2.Distance(b.Point, _currentPoint.Point)));
            return sorted.ToArray();
        }

        /// <summary>
        /// The unconfirmed tiles become part of the road.
        /// </summary>
        public virtual void ConfirmChanges(bool forced = false)
        {
            UnconfirmedPoints.Clear();
        }

        /// <summary>
        /// The unconfirmed tiles are taken away again.
        /// </summary>
        public virtual void CancelChanges()
        {
            foreach (RoadPoint point in UnconfirmedPoints.ToArray())
            {
                DeleteTags(point);
                RemovePoint(point);
            }
            UnconfirmedPoints.Clear();
            ReBuild();
        }

        protected abstract int GetPrice();
        public abstract IEnumerator Delete();
        protected abstract void EditModeOn();
        protected abstract void EditModeOff();
        protected abstract void CheckCross(RoadPoint _point);
        protected abstract void RefreshFlags();

        /// <summary>
        /// Marks the tile's navigation nodes as this road's.
        /// </summary>
        public abstract void SetTags(RoadPoint _point);

        protected virtual void DeleteTags(RoadPoint _point)
        {
            foreach (var node in _point.GetPointNodes())
            {
                node.Tag = 0;
            }
        }

        #endregion

        #region Shape and mesh

        /// <summary>
        /// Works out the tile shapes (unless _recalculate is false) and redraws the road; the sprites
        /// come from _settings, or from Settings when none are given.
        /// </summary>
        public void ReBuild(bool _recalculate = true, List<RoadPointSettings> _settings = null)
        {
            if (_recalculate) ReCalPointTypes();
            BuildMesh(_settings ?? Settings);
        }

        /// <summary>
        /// A tile's shape is the sum of its neighbour bits (right 1, left 2, down 4, up 8); a straight
        /// tile that a crossing runs through becomes CrossLR or CrossTB.
        /// </summary>
        protected virtual void ReCalPointTypes()
        {
            foreach (RoadPoint point in Points.Values)
            {
                int bits = 0;
                if (HavePoint(point.Point + new Vector2(CellWidth, 0))) bits += 1;
                if (HavePoint(point.Point + new Vector2(-CellWidth, 0))) bits += 2;
                if (HavePoint(point.Point + new Vector2(0, -CellHeight))) bits += 4;
                if (HavePoint(point.Point + new Vector2(0, CellHeight))) bits += 8;
                point.Type = (RoadPointType)bits;

                if (point.IsCross)
                {
                    if (point.Type == RoadPointType.LineLR) point.Type = RoadPointType.CrossLR;
                    else if (point.Type == RoadPointType.LineUD) point.Type = RoadPointType.CrossTB;
                }
            }
        }

        /// <summary>
        /// One quad per tile, in the road's own space, textured with its shape's sprite (turned and
        /// flipped as its settings say). Tiles whose shape has no sprite are left out.
        /// </summary>
        private void BuildMesh(List<RoadPointSettings> _settings)
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter == null) return;

            var vertices = new List<Vector3>();
            var uvs = new List<Vector2>();
            var triangles = new List<int>();
            float w = CellWidth * 0.5f, h = CellHeight * 0.5f;

            foreach (RoadPoint point in Points.Values)
            {
                RoadPointSettings setting = _settings != null ? _settings.Find(s => s.Type == point.Type) : null;
                if (setting == null || setting.sprite == null) continue;

                int first = vertices.Count;
                Vector3 c = new Vector3(point.Point.x, 0f, point.Point.y);
                vertices.Add(c + new Vector3(-w, 0f, -h));
                vertices.Add(c + new Vector3(-w, 0f, h));
                vertices.Add(c + new Vector3(w, 0f, h));
                vertices.Add(c + new Vector3(w, 0f, -h));

                Rect r = setting.sprite.UVs();
                float x0 = setting.flipX ? r.xMax : r.xMin, x1 = setting.flipX ? r.xMin : r.xMax;
                float y0 = setting.flipY ? r.yMax : r.yMin, y1 = setting.flipY ? r.yMin : r.yMax;
                var corners = new[] { new Vector2(x0, y0), new Vector2(x0, y1), new Vector2(x1, y1), new Vector2(x1, y0) };
                int turn = setting.rotateRight ? 1 : setting.rotateLeft ? 3 : 0;
                for (int i = 0; i < 4; i++) uvs.Add(corners[(i + turn) % 4]);

                triangles.Add(first); triangles.Add(first + 1); triangles.Add(first + 2);
                triangles.Add(first); triangles.Add(first + 2); triangles.Add(first + 3);
            }

            var mesh = new Mesh();
            mesh.name = name;
            mesh.vertices = vertices.ToArray();
            mesh.uv = uvs.ToArray();
            mesh.triangles = triangles.ToArray();
            mesh.RecalculateBounds();
            filter.sharedMesh = mesh;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// The tiles under _key, each as [x, y, crossing].
        /// </summary>
        public JsonObject Serialize(RoadPoint[] _points, string _key)
        {
            var list = new JsonArray();
            foreach (RoadPoint point in _points)
            {
                if (point.NotDeleted) continue;
                list.Add(new JsonArray { point.Point.x, point.Point.y, point.IsCross });
            }
            return new JsonObject { { _key, list } };
        }

        /// <summary>
        /// Starts from InitPoints and adds the tiles saved under _key.
        /// </summary>
        public void Deserialize(JsonObject _data, string _key)
        {
            Init(InitPoints);
            object raw;
            var list = _data != null && _data.TryGetValue(_key, out raw) ? raw as List<object> : null;
            if (list == null) return;
            foreach (object entry in list)
            {
                var values = entry as List<object>;
                if (values == null || values.Count < 2) continue;
                var point = new Vector2(Convert.ToSingle(values[0]), Convert.ToSingle(values[1]));
                Points[point] = new RoadPoint(point, this) { IsCross = values.Count > 2 && Convert.ToBoolean(values[2]) };
            }
        }

        #endregion
    }
}
