/*
 * Keeps a square quadtree over the XZ plane and mirrors its leaves in a flat grid (LeafGrid), so
 * any point maps to its leaf in constant time through GetLeafNode. Initialize sizes the square and
 * creates a fully blocked root; QuadNode writes itself into the grid whenever it is created or
 * merged. Open leaves are grouped into connected zones whose ids come from a counter, and
 * LateUpdate rebuilds them when ZonesAreDirty is set. PostInitialize must run after the tree is
 * built, because AssignZone returns early until Finalized is true. Neighbor lists, zone
 * navigability, leaf-by-leaf line of sight and obstacle push vectors all start from GetLeafNode.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

[AddComponentMenu("Game/Behaviors/QuadNavTree")]
public class QuadNavTree : MonoBehaviour
{
    public QuadBounds Bounds;
    public float QuadSize;
    public float InvQuadSize;
    public float HalfQuadSize;
    public int Width;
    public int Height;
    /// <summary>
    /// When non-null and non-empty, GetNewZoneId hands out these ids before advancing the counter;
    /// RebuildZones empties it.
    /// </summary>
    private Queue<int> m_recycledZoneIds;
    public int LastZoneIdAssigned { get; private set; }
    public QuadNode Root;
    public int MaxDepth { get; set; }
    public bool Finalized { get; private set; }
    public bool AllowDiagonalPathing;

    public bool ShowResolvedPaths;
    public bool ShowTreeLines;
    public bool ShowBlockedIndicators;
    public bool ShowZoneIndicators;
    public bool ShowNeighborListIndicators;

    public List<QuadZone> Zones = new List<QuadZone>(12);
    public bool ZonesAreDirty;
    public List<QuadNode> NeighborListWorkspace = new List<QuadNode>();
    /// <summary>
    /// Indexed [x, z], one cell per QuadSize square measured from Bounds.min. Each cell references
    /// the leaf covering it, so a large leaf fills many cells.
    /// </summary>
    public QuadNode[,] LeafGrid;

    /// <summary>
    /// Example: width 5 and height 3 become 8 and 4 after NextPowerOf2, then both become 8 so the
    /// tree stays square. The center is shifted by half a quad on each axis whose requested count
    /// is odd, and the bounds have zero height. Because the root starts Fully blocked, open tiles
    /// must be inserted to carve out walkable space.
    /// </summary>
    public void Initialize(Bounds a_bounds, bool a_allowDiagonalPathing, float a_quadSize, int a_width, int a_height)
    {
        Finalized = false;
        AllowDiagonalPathing = a_allowDiagonalPathing;

        QuadSize        = a_quadSize;
        InvQuadSize     = 1f / QuadSize;
        HalfQuadSize    = QuadSize * .5f;
        Width           = NextPowerOf2(a_width);
        Height          = NextPowerOf2(a_height);
        if(Width > Height)
        {
            Height = Width;
        }
        else
        {
            Width = Height;
        }

        LeafGrid = new QuadNode[Width, Height];
        Bounds = new Bounds(new Vector3(a_bounds.center.x + (a_width%2 <= 0 ? 0 : HalfQuadSize), 0f, a_bounds.center.z + (a_height%2 <= 0 ? 0 : HalfQuadSize)), new Vector3(Width * QuadSize, 0f, Height * QuadSize));
        Root = QuadNode.Create(this, null, Bounds, QuadNode.Quadrant.Root, QuadNode.BlockState.Fully);
    }

    /// <summary>
    /// Smears the highest set bit of v-1 into every lower bit, then adds one. Example: 5 gives 4
    /// (100), then 111 (7), then 8. An exact power such as 8 stays 8, and 0 wraps to -1 and back to
    /// 0.
    /// </summary>
    private static int NextPowerOf2(int v)
    {
        v--;
        v |= v >> 1;
        v |= v >> 2;
        v |= v >> 4;
        v |= v >> 8;
        v |= v >> 16;
        v++;
        return v;
    }

    /// <summary>
    /// Zone ids restart at 1. Every node's zone is cleared before reassignment so that no stale
    /// zone is adopted by a neighbor.
    /// </summary>
    public void RebuildZones()
    {
        if(m_recycledZoneIds != null)
        {
            m_recycledZoneIds.Clear();
        }
        LastZoneIdAssigned = 0;
        Root.ClearZone();
        Root.AssignZone();
        ZonesAreDirty = false;
    }

    public int GetNewZoneId()
    {
        if(m_recycledZoneIds != null && m_recycledZoneIds.Count > 0)
        {
            return m_recycledZoneIds.Dequeue();
        }
        return (LastZoneIdAssigned += 1);
    }

    /// <summary>
    /// Merges two zones by telling every QuadZone in Zones whose Id matches a_zoneIdToChange to
    /// ReassignTo the target.
    /// </summary>
    public void ReassignZones(QuadZone a_changeToZone, int a_zoneIdToChange)
    {
        for(int i = 0; i < Zones.Count; ++i)
        {
            QuadZone zone = Zones[i];
            if(zone.Id == a_zoneIdToChange)
            {
                zone.ReassignTo(a_changeToZone);
            }
        }
    }

    internal void PostInitialize()
    {
        Finalized = true;
        Root.AssignZone();
    }

    /// <summary>
    /// Samples points half a quad outside each side, going round clockwise: top left to right,
    /// right top to bottom, bottom right to left, then left bottom to top. With diagonals allowed,
    /// each side starts half a quad beyond the corner so the diagonal leaf is included; otherwise
    /// it starts half a quad inside. Example: a node spanning x 0..4 with QuadSize 1 starts the top
    /// walk at x -0.5 with diagonals and at 0.5 without.
    /// </summary>
    internal void GetNeighbors(IList<QuadNode> a_list, QuadNode a_node)
    {
        a_list.Clear();
        float pvt = !AllowDiagonalPathing ? -HalfQuadSize : HalfQuadSize;

        for (float x = a_node.Bounds.min.x - pvt; x < a_node.Bounds.max.x; x += QuadSize)
        {
            GetNeighbor(a_list, new Vector3(x, 0f, a_node.Bounds.max.z + HalfQuadSize), ref x, true, true);
        }

        for (float z = a_node.Bounds.max.z + pvt; z > a_node.Bounds.min.z; z -= QuadSize)
        {
            GetNeighbor(a_list, new Vector3(a_node.Bounds.max.x + HalfQuadSize, 0f, z), ref z, false, false);
        }

        for (float x = a_node.Bounds.max.x + pvt; x > a_node.Bounds.min.x; x -= QuadSize)
        {
            GetNeighbor(a_list, new Vector3(x, 0f, a_node.Bounds.min.z - HalfQuadSize), ref x, true, false);
        }

        for (float z = a_node.Bounds.min.z - pvt; z < a_node.Bounds.max.z; z += QuadSize)
        {
            GetNeighbor(a_list, new Vector3(a_node.Bounds.min.x - HalfQuadSize, 0f, z), ref z, false, true);
        }
    }

    /// <summary>
    /// After a hit, the loop variable is moved to half a quad short of the found leaf's far edge.
    /// The loop's step then lands in the first cell beyond that leaf, so a large neighbor is
    /// sampled once. Only the first and last entries are checked for duplicates, because repeated
    /// samples of one leaf across a corner are consecutive, and the walk ends next to where it
    /// started.
    /// </summary>
    private void GetNeighbor(IList<QuadNode> a_list, Vector3 a_point, ref float a_axisValue, bool a_isxAxis, bool a_ascend)
    {
        QuadNode node = GetLeafNode(a_point);
        if(node == null)
        {
            return;
        }
        if(a_list.Count == 0 || (a_list[0] != node && a_list[a_list.Count - 1] != node))
        {
            a_list.Add(node);
        }
        if(a_ascend)
        {
            a_axisValue = a_isxAxis ? node.Bounds.max.x - HalfQuadSize : node.Bounds.max.z - HalfQuadSize;
        }
        else
        {
            a_axisValue = a_isxAxis ? node.Bounds.min.x + HalfQuadSize : node.Bounds.min.z + HalfQuadSize;
        }
    }

    /// <summary>
    /// Blocked leaves carry a null Zone, so a point in a blocked leaf is never navigable.
    /// </summary>
    public bool CanNavigateBetween(Vector3 a_position1, Vector3 a_position2)
    {
        QuadNode node1 = GetLeafNode(a_position1), node2 = GetLeafNode(a_position2);
        return (node1 != null && node1.Zone != null && node2 != null && node2.Zone != null) && node1.Zone.Id == node2.Zone.Id;
    }

    public bool IsLineOfSight(Vector3 a_position1, Vector3 a_position2, QueueList<NodeStep> a_workingList = null)
    {
        Vector3 ignore;
        return IsLineOfSight(a_position1, a_position2, out ignore, a_workingList);
    }

    /// <summary>
    /// A root that is Fully blocked is solid everywhere, and an Open root has no obstacles, so
    /// neither needs a walk. Otherwise the first step that is blocked or at the end decides the
    /// result. a_blockedAt is placed one unit back along the step direction; it stays a_position2
    /// when the list is empty.
    /// </summary>
    public bool IsLineOfSight(Vector3 a_position1, Vector3 a_position2, out Vector3 a_blockedAt, QueueList<NodeStep> a_workingList = null)
    {
        a_blockedAt = a_position2;
        if(Root.Blocked == QuadNode.BlockState.Fully)
        {
            return false;
        }
        if(Root.Blocked == QuadNode.BlockState.Open)
        {
            return true;
        }

        QueueList<NodeStep> lastList = GetLineOfNodes(a_workingList, a_position1, a_position2);
        for(int nodeIt = 0;nodeIt < lastList.Count; ++nodeIt)
        {
            NodeStep item = lastList[nodeIt];
            a_blockedAt = item.Point - item.Direction.normalized;
            if(item.Blocked || item.AtEnd)
            {
                return item.AtEnd;
            }
        }
        return false;
    }

    /// <summary>
    /// Walks from the leaf of a_position1 toward a_position2. On each pass it raycasts against the
    /// current leaf's walls and steps one unit past the exit point to find the next leaf. A single
    /// NodeStep is updated on every pass and pushed once, so the list holds at most one entry
    /// describing where the walk stopped. A null a_list uses the static shared list, which the next
    /// such call overwrites.
    /// </summary>
    public QueueList<NodeStep> GetLineOfNodes(QueueList<NodeStep> a_list, Vector3 a_position1, Vector3 a_position2)
    {
        if(a_list == null)
        {
            a_list = sm_shareList;
        }
        a_list.Clear();
        Vector3 workPosition = a_position1;
        QuadNode proxyNode = GetLeafNode(workPosition);
        QuadNode positionalNode2 = GetLeafNode(a_position2);
        if(positionalNode2 == null)
        {
            return a_list;
        }

        NodeStep finalStep = new NodeStep()
        {
            Node = proxyNode, 
            Point = a_position1, 
            Blocked = proxyNode.Blocked == QuadNode.BlockState.Fully
        };
        QuadNode end = null;
        // The walk also stops without moving when the start leaf is the root, that is, when the
        // tree has never been split.
        while(proxyNode != Root)
        {
            if(proxyNode == positionalNode2)
            {
                finalStep.AtEnd = true;
                finalStep.Blocked = proxyNode.Blocked == QuadNode.BlockState.Fully;
                finalStep.Point = a_position2;
                break;
            }

            Ray ray = new Ray(workPosition, a_position2 - workPosition);
            finalStep.Node = proxyNode;
            finalStep.Point = ray.origin;
            finalStep.Direction = ray.direction;
            // The ray direction is unit length. On later passes this puts the origin back on the
            // wall point where the walk entered the leaf; on the first pass it puts the origin one
            // unit behind a_position1.
            ray.origin -= ray.direction;

            QuadNode.WallDir hitWall;
            float whenHitWall;
            if(!proxyNode.GetWallHit(ray, out hitWall, out whenHitWall))
            {
                break;
            }
            Vector3 wallHitPt = ray.origin + (ray.direction * whenHitWall);
            workPosition = wallHitPt + ray.direction;
            QuadNode nextNode = GetLeafNode(workPosition);
            finalStep.Point = wallHitPt;
            finalStep.Blocked = nextNode.Blocked == QuadNode.BlockState.Fully;
            if(finalStep.Blocked)
            {
                break;
            }

            // A next leaf equal to the current one means the one-unit step stayed inside it. A
            // next leaf equal to `end`, the previous leaf, means the walk would bounce back, so
            // both cases stop the loop.
            if(proxyNode == nextNode)
            {
                break;
            }
            if(end == nextNode)
            {
                break;
            }
            // Without diagonal pathing, the two leaves beside the crossing corner are checked: one
            // at (new x, old z) and one at (old x, new z). If both are distinct and fully blocked,
            // the line squeezes between diagonal blockers, and the empty list makes IsLineOfSight
            // return false.
            if(!AllowDiagonalPathing)
            {
                QuadNode diagNode = GetLeafNode(new Vector3(workPosition.x, 0f, wallHitPt.z - ray.direction.z));
                QuadNode diagNode2 = GetLeafNode(new Vector3(wallHitPt.x - ray.direction.x, 0f, workPosition.z));
                if(diagNode != diagNode2 && diagNode != nextNode && diagNode2 != nextNode && diagNode != proxyNode && diagNode2 != proxyNode)
                {
                    if(diagNode.Blocked == QuadNode.BlockState.Fully && diagNode2.Blocked == QuadNode.BlockState.Fully)
                    {
                        return a_list;
                    }
                }
            }
            end = proxyNode;
            proxyNode = nextNode;
        }
        a_list.PushEnd(finalStep);
        return a_list;
    }

    [Conditional("NEIGHBOR_DEBUG")]
    public void NeighborDebug(string format, params object[] args)
    {
    }
    [Conditional("LOS_DEBUG")]
    public void LosDebug(string format, params object[] args)
    {
    }

    /// <summary>
    /// Static, so every tree shares it; it starts with capacity 256.
    /// </summary>
    static readonly QueueList<NodeStep> sm_shareList = new QueueList<NodeStep>(256);

    public struct NodeStep
    {
        public bool AtEnd;
        public bool Blocked;
        public QuadNode Node;
        public Vector3 Point;
        public Vector3 Direction;
    }

    /// <summary>
    /// Starts from a square of half-extent a_radius around the point. It tests the four inset edges
    /// of every non-open neighbor overlapping that square against the circle and moves the point by
    /// the first touching edge's overlap vector. A vector that would move the point toward the
    /// neighbor's center is negated, and passes repeat until one finds nothing, capped at 20. Later
    /// neighbors in the same pass see the moved position but the area computed at the pass start.
    /// </summary>
    public bool CalculateObstaclePushVector(float a_radius, Vector3 a_point, out Vector3 a_push)
    {
        bool didSomething = false;
        QuadPoint look = new QuadPoint(a_radius, a_radius);
        QuadPoint push = QuadPoint.zero;
        QuadPoint position = a_point;
        int protect = 0;
        bool keepGoing;
        do
        {
            ++protect;
            if(protect > 20)
            {
                break;
            }
            keepGoing = false;
            QuadBounds area = QuadBounds.FromCenterExtent(position, look);
            QuadNode node = GetLeafNode(position);
            foreach(var neighbor in node.GetNeighbors(NeighborListWorkspace))
            {
                if(neighbor.Blocked != QuadNode.BlockState.Open)
                {
                    var nBounds = neighbor.Bounds;
                    if(nBounds.Intersects(area))
                    {
                        for(int segment = 0; segment < 4; ++segment)
                        {
                            Vector2 toClosest;
                            // A zero vector means the circle exactly touches the edge or is
                            // centered on it; it gives no direction, so it is ignored.
                            if(neighbor.Segment[segment].SegmentCircle(new Vector2(position.x, position.z), a_radius, out toClosest) && toClosest != QuadPoint.v2zero)
                            {
                                QuadPoint segVec = new QuadPoint(toClosest.x, toClosest.y);
                                QuadPoint check = position + segVec - nBounds.center;
                                if(check.sqrMagnitude < (position - segVec - nBounds.center).sqrMagnitude)
                                {
                                    segVec = -segVec;
                                }
                                position += segVec;
                                push += segVec;
                                didSomething = true;
                                keepGoing = true;
                                break;
                            }
                        }
                    }
                }
            }
        }while(keepGoing);
        a_push = push;
        return didSomething;
    }

    /// <summary>
    /// Runs the same edge test as CalculateObstaclePushVector without moving the point. The bounds'
    /// huge Y size makes only X and Z matter.
    /// </summary>
    public bool IsAreaBlocked(float a_radius, Vector3 a_point)
    {
        Bounds bounds = new Bounds(a_point, new Vector3(a_radius*2f, float.MaxValue, a_radius*2f));
        QuadNode node = GetLeafNode(a_point);
        foreach(var neighbor in node.GetNeighbors(NeighborListWorkspace))
        {
            if(neighbor.Blocked != QuadNode.BlockState.Open && neighbor.Bounds.Intersects(bounds))
            {
                for(int segment = 0; segment < 4; ++segment)
                {
                    Vector2 toClosest;
                    if(neighbor.Segment[segment].SegmentCircle(new Vector2(a_point.x, a_point.z), a_radius, out toClosest) && toClosest != QuadPoint.v2zero)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    void LateUpdate()
    {
        if(ZonesAreDirty)
        {
            RebuildZones();
        }
    }

    /// <summary>
    /// The cast truncates toward zero, so small negative offsets also land in cell 0. Indices are
    /// clamped, so points outside the tree map to the nearest edge cell. Example: with Bounds.min.x
    /// at -4 and QuadSize 1, x 2.3 gives 6.3, which becomes index 6.
    /// </summary>
    public QuadNode GetLeafNode(Vector3 point)
    {
        int x = (int) ((point.x - Bounds.min.x)*InvQuadSize);
        int z = (int) ((point.z - Bounds.min.z)*InvQuadSize);
        if(x < 0)
        {
            x = 0;
        }
        else if(x >= Width)
        {
            x = Width - 1;
        }
        if(z < 0)
        {
            z = 0;
        }
        else if(z >= Height)
        {
            z = Height - 1;
        }
        return LeafGrid[x, z];
    }

    public QuadNode GetLeafNode(QuadPoint point)
    {
        int x = (int) ((point.x - Bounds.min.x)*InvQuadSize);
        int z = (int) ((point.z - Bounds.min.z)*InvQuadSize);
        if(x < 0)
        {
            x = 0;
        }
        else if(x >= Width)
        {
            x = Width-1;
        }
        if(z < 0)
        {
            z = 0;
        }
        else if(z >= Height)
        {
            z = Height-1;
        }
        return LeafGrid[x, z];
    }

    /// <summary>
    /// Unlike GetLeafNode, no clamping is done, and ptY is a Z coordinate. Callers pass cell
    /// centers that lie inside the tree.
    /// </summary>
    public void SetLeafNode(float ptX, float ptY, QuadNode node)
    {
        int x = (int) ((ptX - Bounds.min.x)*InvQuadSize);
        int y = (int) ((ptY - Bounds.min.z)*InvQuadSize);
        LeafGrid[x, y] = node;
    }
}
