/*
 * Quadtree node covering a square of the tree's XZ area, either a leaf or split into four
 * children. InsertTile descends from the root, splitting nodes until it reaches tile size, and
 * sets the tile's block state. On the way back up, MergeTest collapses four children that agree
 * into one leaf. Each leaf registers in the tree's LeafGrid, caches its neighbor list, and joins
 * neighboring open zones through AssignZone, merging zones that meet. Wall planes serve the
 * line-of-sight raycasts, and inset LineSegments serve circle overlap tests for obstacle pushing.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class QuadNode
{
    public enum WallDir : sbyte
    {
        Top = 0,
        Right,
        Bottom,
        Left,
        Invalid = -1
    }

    public enum Quadrant : byte
    {
        Root = 0,
        UR,
        UL,
        LL,
        LR
    }

    public enum BlockState : byte
    {
        Open = 0,
        Partial,
        Fully
    }

    public QuadNavTree                Tree;

    public QuadNode                   Parent;
    public QuadNode                   UpRt;
    public QuadNode                   UpLf;
    public QuadNode                   LoLf;
    public QuadNode                   LoRt;

    public QuadBounds                 Bounds;
    public int                        Depth;
    public Quadrant                   Location;
    /// <summary>
    /// Returns the object hash code.
    /// </summary>
    public int Index { get { return GetHashCode(); } }

    public QuadZone Zone;
    public BlockState Blocked;
    public bool IsLeaf { get; private set; }
    /// <summary>
    /// True when the node is about one quad wide; the 1.1 factor absorbs float error.
    /// </summary>
    public bool IsTile;

    public readonly Plane[]           Wall;
    public readonly LineSegment[]     Segment;
    public Vector3 Position { get { return Bounds.center; } }
    /// <summary>
    /// Cached result of GetNeighbors; null means it must be recomputed.
    /// </summary>
    public QuadNode[] Neighbors;

    /// <summary>
    /// The two points are opposite corners in any order; their absolute difference is used as the
    /// full size, not half. Depth is a_depth + 1, so Create passing -1 gives the root depth 0. The
    /// grid is claimed before Blocked is set, and a tile whose center is not over solid ground
    /// starts Fully blocked whatever a_blocked says.
    /// </summary>
    public QuadNode(Quadrant a_quadrant, QuadNavTree a_tree, QuadNode a_parent, QuadPoint a_point1, QuadPoint a_point2, int a_depth, BlockState a_blocked)
    {
        Location = a_quadrant;
        Tree = a_tree;
        Parent = a_parent;

        QuadPoint halfExtent = a_point2 - a_point1;
        Bounds a_bounds = new Bounds((Vector3)(a_point1 + a_point2) * .5f, new Vector3(System.Math.Abs(halfExtent.x), 0f, System.Math.Abs(halfExtent.z)));
        Bounds = a_bounds;

        Wall = new Plane[4];
        // With Unity's three-point Plane, this point order makes each normal face out of the node,
        // so the interior lies on every wall's negative side.
        Wall[(int)WallDir.Top]      = MakeWall(Bounds.min.x, Bounds.max.z, Bounds.max.x, Bounds.max.z);
        Wall[(int)WallDir.Right]    = MakeWall(Bounds.max.x, Bounds.max.z, Bounds.max.x, Bounds.min.z);
        Wall[(int)WallDir.Bottom]   = MakeWall(Bounds.max.x, Bounds.min.z, Bounds.min.x, Bounds.min.z);
        Wall[(int)WallDir.Left]     = MakeWall(Bounds.min.x, Bounds.min.z, Bounds.min.x, Bounds.max.z);

        Segment = new LineSegment[4];
        // Collision segments are inset 0.05 inward from each edge.
        Segment[(int)WallDir.Top]    = MakeWallSegment(Bounds.min.x, Bounds.max.z-.05f, Bounds.max.x, Bounds.max.z-.05f);
        Segment[(int)WallDir.Right]  = MakeWallSegment(Bounds.max.x-.05f, Bounds.max.z, Bounds.max.x-.05f, Bounds.min.z);
        Segment[(int)WallDir.Bottom] = MakeWallSegment(Bounds.max.x, Bounds.min.z+.05f, Bounds.min.x, Bounds.min.z+.05f);
        Segment[(int)WallDir.Left]   = MakeWallSegment(Bounds.min.x+.05f, Bounds.min.z, Bounds.min.x+.05f, Bounds.max.z);

        IsTile = a_bounds.size.x <= Tree.QuadSize * 1.1f;
        IsLeaf = true;

        SetGridNodes();

        Depth = a_depth + 1;

        if(Depth > Tree.MaxDepth)
        {
            Tree.MaxDepth = Depth;
        }

        Blocked = IsTile && !GameTileMapTemplate.IsPointOverSolidGround(a_bounds.center) ? BlockState.Fully : a_blocked;
    }

    public static Plane MakeWall(float a_pt1X, float a_pt1Z, float a_pt2X, float a_pt2Z)
    {
        return new Plane(
            new Vector3(a_pt1X, 1f, a_pt1Z),
            new Vector3(a_pt1X, 0f, a_pt1Z),
            new Vector3(a_pt2X, 0f, a_pt2Z));
    }

    public static LineSegment MakeWallSegment(float a_pt1X, float a_pt1Z, float a_pt2X, float a_pt2Z)
    {
        return new LineSegment(a_pt1X, a_pt1Z, a_pt2X, a_pt2Z);
    }

    /// <summary>
    /// A point on a center line goes left on x ties and upper on z ties.
    /// </summary>
    public QuadNode GetNode(Vector3 a_point)
    {
        Vector3 point = a_point;
        QuadPoint center = Bounds.center;
        return !IsLeaf ? (point.x > center.x ? point.z < center.z ? LoRt : UpRt : point.z < center.z ? LoLf : UpLf) : this;
    }

    /// <summary>
    /// Finds the nearest wall that the ray leaves through, considering only walls with the origin
    /// on their inner side and hits at t &gt;= 0. It returns false with WallDir.Invalid when none
    /// qualifies.
    /// </summary>
    public bool GetWallHit(Ray a_ray, out WallDir a_wallDir, out float a_when)
    {
        a_wallDir = WallDir.Invalid;
        a_when = float.MaxValue;

        for(int facingIt = 0; facingIt < 4; ++facingIt)
        {
            float t;
            Plane wall = Wall[facingIt];
            if(!wall.GetSide(a_ray.origin) && wall.Raycast(a_ray, out t) && t >= 0f)
            {
                if(t < a_when)
                {
                    a_wallDir = (WallDir) facingIt;
                    a_when = t;
                }
            }
        }
        return a_wallDir != WallDir.Invalid;
    }

    /// <summary>
    /// A Partial node defers to the child under the point.
    /// </summary>
    public bool CanStep(Vector3 a_point)
    {
        return IsLeaf || Blocked != BlockState.Partial ? Blocked == BlockState.Open : GetNode(a_point).CanStep(a_point);
    }

    /// <summary>
    /// All four children must exist.
    /// </summary>
    public bool AreAllChildren(BlockState a_state)
    {
        return UpRt.Blocked == a_state && UpLf.Blocked == a_state && LoLf.Blocked == a_state && LoRt.Blocked == a_state;
    }

    public static QuadNode Create(QuadNavTree a_tree, QuadNode a_parent, QuadBounds a_bounds, Quadrant a_location, BlockState a_blocked)
    {
        QuadNode newNode = new QuadNode(
            a_location,
            a_tree,
            a_parent,
            a_bounds.min,
            a_bounds.max,
            -1,
            a_blocked
        );
        return newNode;
    }

    /// <summary>
    /// A node already in the requested state returns false without splitting, so uniform regions
    /// need no children. On splitting, the children inherit Blocked, and tiles not over solid
    /// ground are forced to Fully. Example: an open tile on a Fully root splits each level down to
    /// tile size, opens that tile, and each MergeTest on the way up marks its level Partial.
    /// </summary>
    internal bool InsertTile(Vector3 a_center, bool a_blocker)
    {
        BlockState blockState = !a_blocker ? BlockState.Open : BlockState.Fully;
        if(blockState == Blocked)
        {
            return false;
        }
        if(IsTile)
        {
            Blocked = blockState;

            // A tile that becomes fully blocked leaves its zone. A tile that opens only gets a
            // zone once the tree is Finalized.
            if(Blocked == BlockState.Fully)
            {
                ClearNeighborCache();//We have to nuke our neighbors caches, because we have bulged.
                Zone = null;
            }
            else if(Zone == null)
            {
                AssignZone();
            }
        }
        else
        {
            if(UpRt == null || UpLf == null || LoLf == null || LoRt == null)
            {
                UpRt = new QuadNode(Quadrant.UR, Tree, this, Bounds.center, new QuadPoint(Bounds.max.x, Bounds.max.z), Depth, Blocked);
                UpLf = new QuadNode(Quadrant.UL, Tree, this, Bounds.center, new QuadPoint(Bounds.min.x, Bounds.max.z), Depth, Blocked);
                LoLf = new QuadNode(Quadrant.LL, Tree, this, Bounds.center, new QuadPoint(Bounds.min.x, Bounds.min.z), Depth, Blocked);
                LoRt = new QuadNode(Quadrant.LR, Tree, this, Bounds.center, new QuadPoint(Bounds.max.x, Bounds.min.z), Depth, Blocked);
                
                // Runs before IsLeaf is cleared, while the grid already holds the new children, so
                // the leaves around the whole square drop their cached lists.
                InvalidateNeighborLists(Tree.NeighborListWorkspace);

                IsLeaf = false;
            }
            ClearNeighborCache();

            QuadNode subNode = GetNode(a_center);
            subNode.InsertTile(a_center, a_blocker);
            
            MergeTest();
        }
        return true;
    }

    /// <summary>
    /// A Partial child counts as a mismatch. When all four children agree, they are discarded and
    /// this node becomes a leaf again, reclaiming their grid cells.
    /// </summary>
    private void MergeTest()
    {
        bool open = AreAllChildren(BlockState.Open), fully = AreAllChildren(BlockState.Fully);
        if(!open && !fully)
        {
            Blocked = BlockState.Partial;
        }
        else
        {
            UpRt = null;
            UpLf = null;
            LoLf = null;
            LoRt = null;

            IsLeaf = true;
            SetGridNodes();
            Blocked = !open ? BlockState.Fully : BlockState.Open;
            ClearNeighborCache();//We have to nuke our neighbors caches, because we have bulged.

            InvalidateNeighborLists(Tree.NeighborListWorkspace);

            if(Blocked == BlockState.Open)
            {
                AssignZone();
            }
            else
            {
                Zone = null;
            }
        }
    }

    /// <summary>
    /// Visits the center of every quad cell inside the bounds.
    /// </summary>
    private void SetGridNodes()
    {
        for(float posX = Bounds.min.x + Tree.HalfQuadSize;posX < Bounds.max.x;posX += Tree.QuadSize)
        {
            for(float posZ = Bounds.min.z + Tree.HalfQuadSize;posZ < Bounds.max.z;posZ += Tree.QuadSize)
            {
                Tree.SetLeafNode(posX, posZ, this);
            }
        }
    }

    public void ClearZone()
    {
        Zone = null;
        if(!IsLeaf)
        {
            UpRt.ClearZone();
            UpLf.ClearZone();
            LoLf.ClearZone();
            LoRt.ClearZone();
        }
    }

    /// <summary>
    /// Recurses to leaves. An open leaf adopts the zone of its first open, zoned neighbor and
    /// merges any other neighbor zone into it. It creates a new QuadZone when neighbors exist but
    /// none is zoned, and stays null when it has no neighbors.
    /// </summary>
    public void AssignZone()
    {
        if(!Tree.Finalized)
        {
            // a tree hasn't finished initialization and we are being built in situ.
            return;
        }
        if(!IsLeaf)
        {
            UpRt.AssignZone();
            UpLf.AssignZone();
            LoLf.AssignZone();
            LoRt.AssignZone();
            return;
        }
        if(Blocked == BlockState.Fully)
        {
            ClearNeighborCache();
            Zone = null;
        }
        else
        {
            QuadZone zone = null;
            bool anyLeavs = false;
            foreach(QuadNode neighbor in GetNeighbors(Tree.NeighborListWorkspace))
            {
                anyLeavs = true;
                if(neighbor.Blocked == BlockState.Open && neighbor.Zone != null)
                {
                    if(zone == null)
                    {
                        zone = neighbor.Zone;
                    }
                    else if(zone.Id != neighbor.Zone.Id)
                    {
                        Tree.ReassignZones(zone, neighbor.Zone.Id);
                    }
                }
            }
            Zone = zone ?? (!anyLeavs ? null : new QuadZone(Tree));
        }
    }

    /// <summary>
    /// The workspace list is overwritten, and the array copy is what gets cached and returned.
    /// </summary>
    public QuadNode[] GetNeighbors(List<QuadNode> a_list)
    {
        if(Neighbors == null)
        {
            Tree.GetNeighbors(a_list, this);
            Neighbors = a_list.ToArray();
        }
        return Neighbors;
    }

    /// <summary>
    /// True when this node or any cached neighbor shares a_asNode's zone id; a null node or zone
    /// gives false.
    /// </summary>
    public bool HasSameZoneNeighbor(QuadNode a_asNode)
    {
        if(a_asNode == null || a_asNode.Zone == null)
        {
            return false;
        }
        if(Zone != null && Zone.Id == a_asNode.Zone.Id)
        {
            return true;
        }
        foreach(QuadNode neighbor in GetNeighbors(Tree.NeighborListWorkspace))
        {
            if(neighbor.Zone != null && neighbor.Zone.Id == a_asNode.Zone.Id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Clears the caches of the neighbors, not this node's own, and leaves a_list holding those
    /// neighbors.
    /// </summary>
    public void InvalidateNeighborLists(List<QuadNode> a_list)
    {
        Tree.GetNeighbors(a_list, this);
        for(int i = 0; i < a_list.Count; ++i)
        {
            a_list[i].ClearNeighborCache();
        }
    }

    void ClearNeighborCache()
    {
        Neighbors = null;
    }

    /// <summary>
    /// Direction is precomputed by dividing by the length, so a zero-length segment is rejected
    /// later by ClosestPointOnSeg throwing.
    /// </summary>
    public struct LineSegment
    {
        private readonly Vector2 m_start;
        private readonly Vector2 m_end;
        private readonly Vector2 m_dist;
        private readonly float m_magnitude;
        private readonly Vector2 m_dir;

        public LineSegment(Vector2 a_start, Vector2 a_end)
        {
            m_start = a_start;
            m_end = a_end;
            m_dist = a_end - a_start;
            m_magnitude = m_dist.magnitude;
            m_dir = m_dist / m_magnitude;
        }

        public LineSegment(float a_startX, float a_startY, float a_endX, float a_endY)
            : this(new Vector2(a_startX, a_startY), new Vector2(a_endX, a_endY))
        {
        }

        public Vector2 Start { get { return m_start; } }
        public Vector2 End { get { return m_end; } }
        public Vector2 Distance { get { return m_dist; } }
        public float Magnitude { get { return m_magnitude; } }
        public Vector2 Direction { get { return m_dir; } }

        /// <summary>
        /// Projects the center onto the line and clamps to the endpoints. It returns true whenever
        /// it does not throw.
        /// </summary>
        public bool ClosestPointOnSeg(Vector2 a_circleCenter, out Vector2 a_point)
        {
            if(Magnitude <= 0)
            {
                throw new System.Exception("Invalid segment length");
            }
            float lineProject = Vector2.Dot(a_circleCenter - Start, Direction);
            if (lineProject < 0)
            {
                a_point = Start;
                return true;
            }
            if (lineProject > Magnitude)
            {
                a_point = End;
                return true;
            }
            a_point = Start + (Direction * lineProject);
            return true;
        }

        /// <summary>
        /// Returns the overlap vector pointing from the segment toward the circle center, with
        /// length radius minus distance. Example: radius 0.5 with the center 0.2 away gives length
        /// 0.3. A circle just touching, or one centered on the segment, yields a zero vector.
        /// </summary>
        public bool SegmentCircle(Vector2 a_circleCenter, float a_circleRadius, out Vector2 a_closest)
        {
            if(!ClosestPointOnSeg(a_circleCenter, out a_closest))
            {
                return false;
            }

            Vector2 difference = a_circleCenter - a_closest;
            float distance = difference.magnitude;

            if(distance > a_circleRadius)
            {
                return false;
            }

            if(distance <= 0f)
            {
                a_closest = QuadPoint.v2zero;
                return true;
            }

            a_closest = (difference / distance) * (a_circleRadius - distance);
            return true;
        }

        [System.Diagnostics.Conditional("LINE_SEGMENT_DEBUG")]
        public void LogDebug(string format, params object[] args)
        {
        }

        public override string ToString()
        {
            // Formats as start, [difference], then end.
            return string.Format("{0} [{1}] --> {2}", m_start, m_dist, m_end);
        }
    }
}
