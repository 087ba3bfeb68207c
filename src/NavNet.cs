/*
 * Builds and searches a 3D grid of navigation nodes held by the NavNetManager singleton.
 * GenerateNetwork samples a regular lattice from navNetOrigin. It places a node object in each
 * cell that is clear of colliders and above the terrain, leaves blocked cells null, and stores the
 * array sizes that the bounds checks in GetNodeOnShell and findNeighbors read. findPathToPoint
 * snaps both ends to nodes with findNearestNodeToPoint, runs A* over findNeighbors, then walks
 * predecessors back to produce turn points. Search state lives on the nodes themselves, so each
 * search resets the nodes it touched, and only one search may use those fields at a time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NavNet
{
    public static NavNetNode[, ,] GenerateNetwork()
    {
        int resInt = NavNetManager.navNetManager.resolution;
        // Integer division drops any remainder. For example, netSizeX 105 at resolution 10 gives
        // netX 10, so there are 11 lattice points along x, from the origin to origin + 100.
        int netX = NavNetManager.navNetManager.netSizeX / resInt;
        int netY = NavNetManager.navNetManager.netSizeY / resInt;
        int netZ = NavNetManager.navNetManager.netSizeZ / resInt;
        NavNetManager.navNetManager.arraySizeX = netX + 1;
        NavNetManager.navNetManager.arraySizeY = netY + 1;
        NavNetManager.navNetManager.arraySizeZ = netZ + 1;
        // The loops use inclusive bounds, so each axis needs netX + 1 entries, and every index
        // gets filled below.
        NavNetNode[, ,] nodeNetwork = new NavNetNode[netX + 1, netY + 1, netZ + 1];
        for (int i = 0; i <= netX; i++)
        {
            for (int j = 0; j <= netY; j++)
            {
                for (int k = 0; k <= netZ; k++)
                {
                    Vector3 pos = Vector3.Scale(new Vector3(i, j, k), new Vector3(resInt, resInt, resInt)) +
                        NavNetManager.navNetManager.navNetOrigin;

                    if (isPositionEmpty(pos))
                    {
                        // A prefab copy is made only for empty cells, and it stores its lattice
                        // indices so findNeighbors can step from it without a position lookup.
                        NavNetNode node = MonoBehaviour.Instantiate(NavNetManager.navNetManager.node).GetComponent<NavNetNode>();
                        setNodeTransform(node.gameObject, pos);
                        node.netX = i;
                        node.netY = j;
                        node.netZ = k;
                        nodeNetwork[i, j, k] = node;
                    }
                    else
                    {
                        // A null entry marks a blocked cell, which findNeighbors and
                        // GetNodeOnShell skip.
                        nodeNetwork[i, j, k] = null;
                    }
                }
            }
        }
        return nodeNetwork;
    }

    public static void setNodeTransform(GameObject node, Vector3 pos)
    {
        node.transform.parent = NavNetManager.navNetManager.transform;
        node.transform.position = pos;
    }

    /// <summary>
    /// The box half-extent is resolution / 2, so the test covers the whole cell. The single |
    /// evaluates both the physics check and the terrain sample on every call. The shifted, divided
    /// x and z are passed as the normalized coordinates that GetInterpolatedHeight takes, and a
    /// cell whose centre lies below that height counts as blocked.
    /// </summary>
    public static bool isPositionEmpty(Vector3 pos)
    {
        //if physics says box, or point is under terrain, return false
        if (Physics.CheckBox(pos, Vector3.one * NavNetManager.navNetManager.resolution / 2) |
            NavNetManager.navNetManager.t.terrainData.GetInterpolatedHeight((pos.x + 512) / 1024, (pos.z + 512) / 1024) > pos.y)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Rounds the offset from the origin to the nearest lattice index and clamps it into the array,
    /// so points outside the net snap to its border. With the origin at zero and resolution 10,
    /// (23, 4, 47) gives indices (2, 0, 5). If that cell is blocked, cubes of radius 1 to 9 cells
    /// are scanned, and null comes back when none holds a node.
    /// </summary>
    public static NavNetNode findNearestNodeToPoint(Vector3 point)
    {
        //get point relative to origin, then scale it to network resolution
        point -= NavNetManager.navNetManager.navNetOrigin;
        NavNetNode node = null;
        int[] indices = new int[3];
        //clamp point indices within network size
        indices[0] = Mathf.Clamp(Mathf.RoundToInt(point.x / NavNetManager.navNetManager.resolution), 0, NavNetManager.navNetManager.nodeNetwork.GetLength(0) - 1);
        indices[1] = Mathf.Clamp(Mathf.RoundToInt(point.y / NavNetManager.navNetManager.resolution), 0, NavNetManager.navNetManager.nodeNetwork.GetLength(1) - 1);
        indices[2] = Mathf.Clamp(Mathf.RoundToInt(point.z / NavNetManager.navNetManager.resolution), 0, NavNetManager.navNetManager.nodeNetwork.GetLength(2) - 1);

        if (NavNetManager.navNetManager.nodeNetwork[indices[0], indices[1], indices[2]] != null)
            node = NavNetManager.navNetManager.nodeNetwork[indices[0], indices[1], indices[2]];
        else
        {
            for (int i = 1; i < 10; i++)
            {
                node = GetNodeOnShell(indices, i);
                if (node != null)
                    return node;
            }
            Debug.Log("no node within 10 units");
        }
        return node;
    }

    /// <summary>
    /// Scans every offset in the cube of side 2 * radius + 1 except its eight corners, inner cells
    /// included, in x, then y, then z order. It returns the first non-null node inside the array,
    /// which is the first one found and not the closest.
    /// </summary>
    public static NavNetNode GetNodeOnShell(int[] center, int radius)
    {
        for (int i = -radius; i <= radius; i++)
        {
            for (int j = -radius; j <= radius; j++)
            {
                for (int k = -radius; k <= radius; k++)
                {
                    if ((Mathf.Abs(i) != radius) || (Mathf.Abs(j) != radius) || (Mathf.Abs(k) != radius))
                    {
                        int x = center[0] + i;
                        int y = center[1] + j;
                        int z = center[2] + k;
                        //if the node is within array bounds:
                        if (x < NavNetManager.navNetManager.arraySizeX && x >= 0 &&
                            y < NavNetManager.navNetManager.arraySizeY && y >= 0 &&
                            z < NavNetManager.navNetManager.arraySizeZ && z >= 0)
                        {
                            if (NavNetManager.navNetManager.nodeNetwork[x, y, z] != null)
                                return NavNetManager.navNetManager.nodeNetwork[x, y, z];
                        }
                    }
                }
            }
        }
        return null;
    }

    //should return an array of points between nodes that the owning object should travel, from start to end positions
    public static Vector3[] findPathToPoint(Vector3 startingPoint, Vector3 endPoint)
    {
        // Runs A* with straight-line distance as both the step cost and the heuristic. cost, fCost
        // and predecessor sit on the nodes and start at infinity after resetNode. The result runs
        // from the reached node back to the start and keeps only the points where direction
        // changes.
        NavNetNode endNode = findNearestNodeToPoint(endPoint);
        HashSet<NavNetNode> closedSet = new HashSet<NavNetNode>();
        HashSet<NavNetNode> openSet = new HashSet<NavNetNode>();
        NavNetNode activeNode = findNearestNodeToPoint(startingPoint);
        if (activeNode == null || endNode == null)
            return new Vector3[0];
        activeNode.fCost = activeNode.DistanceFromGoal(endNode);
        activeNode.cost = 0;
        // The loop allows at most 1500 expansions. If the cap runs out first, the path is built
        // from the last node chosen rather than from the end node.
        for (int loopCt = 0; loopCt < 1500; loopCt++)
        {
            foreach (NavNetNode node in findNeighbors(activeNode))
            {
                // The step cost is the distance between neighbours. At resolution 10 that is 10
                // for a face neighbour, about 14.1 for an edge diagonal and about 17.3 for a
                // corner diagonal.
                float altCost = activeNode.cost + node.DistanceFromGoal(activeNode);
                //if our currently calculated total cost is not worse
                if (!closedSet.Contains(node))
                {
                    // A newly seen node always takes this route. A node already open keeps its
                    // route when the new cost is higher, and ties are overwritten.
                    if (!openSet.Contains(node))
                        openSet.Add(node);
                    else if (altCost > node.cost)
                        continue;
                    //save data
                    node.predecessor = activeNode;
                    node.cost = altCost;
                    node.fCost = altCost + node.DistanceFromGoal(endNode);
                }
            }
            // A linear scan of the open set picks the lowest fCost. On ties, the first node met in
            // HashSet enumeration order wins.
            float bestCost = Mathf.Infinity;
            NavNetNode bestNode = null;
            foreach (NavNetNode node in openSet)
            {
                if (node.fCost < bestCost)
                {
                    //get best node
                    bestCost = node.fCost;
                    bestNode = node;
                }
            }
            //if we found a best node, close activeNode and work on new node
            if (bestNode != null)
            {
                closedSet.Add(activeNode);
                openSet.Remove(bestNode);
                activeNode = bestNode;
                //if we've arrived at the end node, we're done here
                if (activeNode == endNode)
                    break;
            }
            else //we trapped ourselves and need to exit
            {
                // An empty open set means the reachable region is exhausted, and the empty array
                // tells the caller there is no path.
                Debug.Log("did not find a better node " + findNeighbors(activeNode).Count() + " + " + activeNode.transform.position);
                foreach (NavNetNode node in closedSet)
                    node.resetNode();
                activeNode.resetNode();
                return new Vector3[0];
            }
        }

        //we've found a good path - return array of node positions
        List<Vector3> path = new List<Vector3>();
        path.Add(activeNode.transform.position);
        // The last node reached (short of the end node when the cap stops the search) is reset
        // with the others.
        closedSet.Add(activeNode);
        // transitVector starts as the direction from the reached node to its predecessor, so that
        // first node is not added a second time.
        Vector3 transitVector = activeNode.predecessor.transform.position - activeNode.transform.position;
        while (activeNode != null)
        {
            if (activeNode.predecessor != null)
            {
                // A point is kept only where the direction to the next predecessor turns by more
                // than 5 degrees from the last kept direction. A straight run of five nodes
                // therefore contributes just its first node and the start.
                if (Vector3.Angle(transitVector, activeNode.predecessor.transform.position - activeNode.transform.position) > 5)
                {
                    path.Add(activeNode.transform.position);
                    transitVector = activeNode.predecessor.transform.position - activeNode.transform.position;
                }
            }
            else
                path.Add(activeNode.transform.position);

            activeNode = activeNode.predecessor;
        }
        //reset all associated nodes
        foreach (NavNetNode node in closedSet)
            node.resetNode();
        foreach (NavNetNode node in openSet)
            node.resetNode();
        // endNode is reset separately because the search may stop before it enters either set.
        endNode.resetNode();
        return path.ToArray();
    }

    /// <summary>
    /// The threshold of 1.1 * resolution admits only face neighbours. At resolution 10 the limit is
    /// 11, so a neighbour at 10 counts but an edge diagonal at about 14.1 does not.
    /// </summary>
    public static bool isAdjacent(NavNetNode node1, NavNetNode node2)
    {
        if (Vector3.Distance(node1.transform.position, node2.transform.position) < NavNetManager.navNetManager.resolution * 1.1)
            return true;
        return false;
    }
    /// <summary>
    /// Collects up to 26 surrounding cells, skipping the node itself, indices outside the array,
    /// and null (blocked) cells.
    /// </summary>
    public static List<NavNetNode> findNeighbors(NavNetNode startNode)
    {
        List<NavNetNode> nodes = new List<NavNetNode>();
        for (int i = -1; i < 2; i++)
        {
            for (int j = -1; j < 2; j++)
            {
                for (int k = -1; k < 2; k++)
                {
                    int x = startNode.netX + i;
                    int y = startNode.netY + j;
                    int z = startNode.netZ + k;
                    //if the node is within array bounds:
                    if (x < NavNetManager.navNetManager.arraySizeX && x >= 0 &&
                        y < NavNetManager.navNetManager.arraySizeY && y >= 0 &&
                        z < NavNetManager.navNetManager.arraySizeZ && z >= 0)
                    {
                        //exclude self
                        if (!((i == 0) && (j == 0) && (k == 0)))
                        {
                            if (NavNetManager.navNetManager.nodeNetwork[x, y, z] != null)
                                nodes.Add(NavNetManager.navNetManager.nodeNetwork[x, y, z]);
                        }
                    }
                }
            }
        }
        return nodes;
    }
}
