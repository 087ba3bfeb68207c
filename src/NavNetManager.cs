/*
 * Owns the navigation grid and serves path requests from AutoPilot objects. Start registers the
 * static navNetManager instance that NavNet reads. A coroutine then polls once per frame until an
 * object tagged terrain exists, and raises generateNewNet. Update then starts PathFinder, builds
 * nodeNetwork and disables itself, so both happen once. PathFinder takes requests from the front
 * of pathQueue in order and runs the same A* as NavNet.findPathToPoint, but yields after each
 * expansion so one search spreads across frames, then writes the turn points into the pilot's
 * position queue.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class NavNetManager : MonoBehaviour
{
    [SerializeField]
    public int resolution = 10, netSizeX, netSizeY, netSizeZ;
    [SerializeField]
    public int arraySizeX, arraySizeY, arraySizeZ;//one bigger than the resX and resZ values

    public Vector3 navNetOrigin;
    public bool generateNewNet = false;
    public GameObject node;
    public Terrain t;
    // The ground an AutoPilot ship keeps clear of below it.
    public LayerMask vObstacleLayer = 1;

    [SerializeField]
    private bool working = false;

    public NavNetNode[, ,] nodeNetwork;//starts at 0, 0, 0
    public static NavNetManager navNetManager;

    public Coroutine pathFinder;
    public List<AutoPilot> pathQueue;

    private void Start()
    {
        // This must be assigned before any NavNet call, since every NavNet method reads this
        // static.
        navNetManager = this;
        StartCoroutine(createNetDelayed());
    }

    private void Update()
    {
        if (generateNewNet)
        {
            pathFinder = StartCoroutine(PathFinder());
            nodeNetwork = NavNet.GenerateNetwork();
            // generateNewNet is cleared and the component disabled, so this block runs only once
            // even if the flag is raised again.
            generateNewNet = false;
            enabled = false;
        }
    }

    private IEnumerator createNetDelayed()
    { 
        for (; ; )
        {
            if (GameObject.FindGameObjectWithTag("terrain") != null)
            {
                generateNewNet = true;
                break;
            }
            // The coroutine polls until an object tagged terrain exists, because isPositionEmpty
            // samples the terrain when the grid is built.
            yield return new WaitForEndOfFrame();
        }
    }

    private IEnumerator PathFinder()
    {
        for(; ; )
        { 
            if (pathQueue.Count > 0)
            { 
                // working stays true while a request is in progress and is cleared only when the
                // request is dropped or has failed.
                working = true;
                AutoPilot ap = pathQueue.First();
                NavNetNode endNode = NavNet.findNearestNodeToPoint(ap.endPos);
                HashSet<NavNetNode> closedSet = new HashSet<NavNetNode>();
                HashSet<NavNetNode> openSet = new HashSet<NavNetNode>();
                NavNetNode activeNode = NavNet.findNearestNodeToPoint(ap.startPos);
                if (activeNode == null || endNode == null)
                {
                    // A request is dropped when either end has no node nearby. continue skips the
                    // frame yield, so the next request is served at once.
                    pathQueue.RemoveAt(0);
                    ap.waitingForPath = false;
                    working = false;
                    continue;
                }
                activeNode.fCost = activeNode.DistanceFromGoal(endNode);
                activeNode.cost = 0;
                int loopCt = 0;
                // There is one expansion per frame because of the yield below, so a long search
                // can take up to 1500 frames.
                while (loopCt < 1500)
                {
                    foreach (NavNetNode node in NavNet.findNeighbors(activeNode))
                    {
                        float altCost = activeNode.cost + node.DistanceFromGoal(activeNode);
                            //if our currently calculated total cost is not worse
                            if (!closedSet.Contains(node))
                            {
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
                        {
                            break;
                        }
                    }
                    else //we trapped ourselves and need to exit
                    {
                        Debug.Log("did not find a better node " + NavNet.findNeighbors(activeNode).Count() + " + " + activeNode.transform.position);
                        // On failure the pilot gets an empty queue (keeping its last waypoint), the
                        // searched nodes are reset and the next request is served.
                        pathQueue.RemoveAt(0);
                        ap.waitingForPath = false;
                        // On failure the pilot receives an empty queue, and queuePos is set to 0
                        // before the two CycleQueue calls.
                        ap.positionQueue = new Vector3[0];
                        ap.queuePos = ap.positionQueue.Length;
                        ap.CycleQueue();
                        ap.CycleQueue();
                        foreach (NavNetNode node in closedSet)
                            node.resetNode();
                        activeNode.resetNode();
                        working = false;
                        break;
                    }
                    loopCt++;
                    yield return new WaitForEndOfFrame();
                }
                // working is false only after the dead-end branch, which skips path building.
                // Reaching the end and running out of expansions both fall through to build a
                // path.
                if (!working) continue;


                //we've found a good path - return array of node positions
                List<Vector3> path = new List<Vector3>();
                path.Add(activeNode.transform.position);
                // The reached node joins the closed set so that the reset below covers it.
                closedSet.Add(activeNode);
                Vector3 transitVector = activeNode.predecessor.transform.position - activeNode.transform.position;
                while (activeNode != null)
                {
                    if (activeNode.predecessor != null)
                    {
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
                endNode.resetNode();

                pathQueue.RemoveAt(0);
                ap.waitingForPath = false;
                ap.positionQueue = path.ToArray();
                // queuePos starts at the array length before the two CycleQueue calls.
                // positionQueue[queuePos] is then read, so those calls must leave queuePos a valid
                // index.
                ap.queuePos = ap.positionQueue.Length;
                ap.CycleQueue();
                ap.CycleQueue();
                ap.subDest = ap.positionQueue[ap.queuePos];
                working = false;
            }
            yield return new WaitForEndOfFrame();
        }
    }
}
