using System;
using System.Collections.Generic;
using System.Linq;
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
}
