using UnityEngine;

public class NavNetNode : MonoBehaviour
{
    public int netX, netY, netZ;
    public GameObject nodeToSeek;
    public NavNetNode predecessor;
    public float cost = Mathf.Infinity;
    public float fCost = Mathf.Infinity;//sum of the cost to travel TO this node plus our estimation of the cost to arrive

    public float DistanceFromGoal(NavNetNode goal)
    {
        // Straight-line world distance; used both as step cost and as heuristic.
        return (transform.position - goal.transform.position).magnitude;
    }
    /// <summary>
    /// Restores the unvisited state the search expects: infinite costs and no predecessor.
    /// </summary>
    public void resetNode()
    {
        cost = Mathf.Infinity;
        fCost = Mathf.Infinity;
        predecessor = null;
    }
    public void seekNode()
    {
        NavNet.findPathToPoint(transform.position, nodeToSeek.transform.position);
    }
}
