/*
 * Navigation graph node with a position, an index, neighbour links, a cost, a block count and a
 * movement-flag mask.
 */
using Platform.Logging;
using Ionic.Zlib;
using UnityEngine;

[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class NavNode
{
    public int m_nBlockCount = 0;
    public Vector3 m_vPosition = Vector3.zero;
    public int m_nNodeIndex = -1;
    /// <summary>
    /// Eight neighbour slots holding node indices; the constructor sets each to -1, meaning no
    /// link.
    /// </summary>
    public int[] m_nLinks = new int[8];
    public int m_nCost = 1;
    public int m_mapTileIndex = -1;
    public NodeFlags m_eNodeFlags = NodeFlags.Ground;

    public NavNode(Vector3 a_vPosition, int a_nIndex)
    {
        m_vPosition = a_vPosition;
        m_nNodeIndex = a_nIndex;
        for (int index = 0; index < m_nLinks.Length; index++)
        {
            m_nLinks[index] = -1;
        }
    }

    public bool CanTraverseNode(NodeFlags a_flags)
    {
        // None on either side is never traversable.
        if (m_eNodeFlags == NodeFlags.None || a_flags == NodeFlags.None)
        {
            return false;
        }
        // Example: a node flagged Ground accepts any mask that includes Ground.
        if ((m_eNodeFlags & a_flags) != 0)
        {
            //at least 1 matchs, we can use this node
            return true;
        }

        return false;
    }

    public bool IsOnSameMapTile(NavNode other)
    {
        // A node with a negative tile index matches any other node, even null.
        return m_mapTileIndex < 0 || (other != null && m_mapTileIndex == other.m_mapTileIndex);
    }

    public override string ToString()
    {
        // Appends * when blocked and ^ when cost exceeds 1.
        return string.Format("{0}:[{1}]:{2}{3}{4}", m_nNodeIndex, m_mapTileIndex, m_vPosition, (m_nBlockCount > 0 ? "*" : string.Empty), (m_nCost > 1 ? "^" : string.Empty));
    }
}
