/*
 * Builds a walkable node graph from floor tiles, blast doors, stairs and elevators, then answers
 * path requests over it and hands each result back to the requester. InitNavPoints stores three
 * index-aligned floor lists and runs InitNodes, which fills Nodes_tmp, links neighbours, copies
 * the result into Nodes and sets NodesReady. PathFind, PathTest, PathFindNodeByZone and
 * PathFindNodeByRoom pick a start node nearest the requester and a goal node, then start the
 * Dijkstra coroutine on a copy of Nodes. Dijkstra walks back from the goal and passes the
 * positions to OptimizeAndSend, which thins them with sphere casts and delivers them to an NPC or
 * sp_ctrl. Failures go through DijkstraFail, which delivers an empty path; activeFinding counts
 * searches in flight, and Update shows that count with the average search time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PathFinding : MonoBehaviour
{
    /// <summary>
    /// Filled in Start from the scene object named Control; its PlayerObj becomes Player, whose
    /// height DrawNodes uses to dim other levels.
    /// </summary>
    private sp_ctrl Control;

    public List<Vector3> navs = new List<Vector3>(0);
    private List<Vector3> paths = new List<Vector3>(0);

    /// <summary>
    /// The graph every query reads. A node's position in this list is always its id minus one, and
    /// connect entries are list indices, not ids.
    /// </summary>
    public List<NodesData> Nodes = new List<NodesData>(0);
    /// <summary>
    /// Work list that InitNodes clears and refills on every rebuild before copying it into Nodes.
    /// </summary>
    public List<NodesData> Nodes_tmp = new List<NodesData>(0);

    /// <summary>
    /// Static, so one setting is shared by every PathFinding instance; OptimizeAndSend reads it on
    /// each delivery.
    /// </summary>
    static public int PathMode = 1; // 0 - direct way, otherwise optimized path

    /// <summary>
    /// Set once InitNodes has published Nodes; until then the queries return false, 0 or
    /// Vector3.zero, and Dijkstra waits on it.
    /// </summary>
    public bool NodesReady;
    private bool DijkstraBusy;

    /// <summary>
    /// Searches started but not finished: raised at the top of Dijkstra and lowered once, either at
    /// its successful end or in DijkstraFail.
    /// </summary>
    private int activeFinding;
    /// <summary>
    /// avgJobtimes and avgJobs hold the summed milliseconds and the count of successful searches in
    /// the window that ends at avgTime; Update turns them into avgValue.
    /// </summary>
    private float avgJobtimes;
    private int avgJobs;
    private float avgValue;
    private float avgTime;

    /// <summary>
    /// Floors, FloorData and FloorWalls are index-aligned, so entry i of each describes the same
    /// tile; FloorWalls also carries one empty filler for each extra node InitNodes adds.
    /// </summary>
    private List<Vector3> Floors = new List<Vector3>(0);
    private List<string> FloorWalls = new List<string>(0);
    private List<string> FloorData = new List<string>(0);

    private GameObject Player;

    private bool drawNodes;

    #region types
    /// <summary>
    /// One graph vertex. zoneid sets the colour in DrawNodes and the step cost in Dijkstra. Links
    /// in connect are directed, so a two-way passage needs an entry in both nodes.
    /// </summary>
    [System.Serializable]
    public struct NodesData
    {
        public int                  id;
        public string               name;
        public Vector3              pos;
        public int                  zoneid;
        public sp_ctrl.RoomsData    room;    
        public int                  airpressure;
        public bool                 isDoor;
        public List<int>            connect;
    }
    #endregion // types

    // Start is called before the first frame update
    void Start()
    {
        // Looks the controller up by object name once, before any frame runs.
        Control = GameObject.Find("Control").GetComponent<sp_ctrl>();
        Player = Control.PlayerObj;
    }

    /// <summary>
    /// Linear scan reporting whether any node lies within 0.1 units of pos; before the first build
    /// Nodes is empty, so the result is false.
    /// </summary>
    public bool CheckNode(Vector3 pos)
    {
        foreach (var item in Nodes)
        {
            if(Vector3.Distance(item.pos, pos) < 0.1f)
            {
                return true;
            }
        }
        return false;
    }

    private void Update()
    {
        // SHOW NODES IN EDITOR **********************
        if (Application.isEditor && drawNodes)
        {
            DrawNodes();
        }

        // TOGGLE NODES DRAW (LeftCtrl + 0/1)
        if (Input.GetKeyDown(KeyCode.Alpha0) && Input.GetKey(KeyCode.LeftControl))
        {
            // hide
            drawNodes = false;
        }
        if (Input.GetKeyDown(KeyCode.Alpha1) && Input.GetKey(KeyCode.LeftControl))
        {
            // show
            drawNodes = true;
        }

        // Mean search time of the window in whole ms; for example, 4, 5 and 7 ms give floor(16 /
        // 3) = 5. With no searches this is 0 / 0, which is NaN, so the value > 0 test keeps the
        // previous avgValue.
        float value = Mathf.Floor(avgJobtimes / avgJobs);
        if(avgTime < Time.realtimeSinceStartup)
        {
            if(value > 0)
            {
                avgValue = value;
            }

            // Opens the next 3 second window; the sums reset whether or not the window produced a
            // value.
            avgTime = Time.realtimeSinceStartup + 3f;
            avgJobtimes = 0;
            avgJobs = 0;
        }

        // The overlay is refreshed every 10th frame instead of every frame.
        if(Time.frameCount % 10 == 0)
        {
            ShowDevInfo(2, "Pathfinding: " + activeFinding + " (" + avgValue + " ms)", 0.5f);
        }
    }

    // ********************** Nodes handling ********************************
    public void InitNavPoints(List<Vector3> lst, List<string> data, List<string> seal)
    {
        // The three lists are stored by reference, not copied, so the removals and filler entries
        // made here also appear in the caller's lists.
        Floors = lst;
        FloorData = data;
        FloorWalls = seal;
        // InitNodes does all its work before its only yield, so Nodes is rebuilt and NodesReady is
        // set before this call returns.
        StartCoroutine(InitNodes());
    }

    /// <summary>
    /// Removes the first tile whose position equals pos (Unity's Vector3 == allows a tiny
    /// tolerance) at the same index in all three lists to keep them aligned. The whole graph is
    /// rebuilt even when nothing matched.
    /// </summary>
    public void RemoveNavPoint(Vector3 pos)
    {
        for (int i = 0; i < Floors.Count; i++)
        {
            if (Floors[i] == pos)
            {
                Floors.RemoveAt(i);
                FloorData.RemoveAt(i);
                FloorWalls.RemoveAt(i);

                break;
            }
        }
        StartCoroutine(InitNodes());
    }

    /// <summary>
    /// Linear lookup of a room's type in sp_ctrl.Global_Rooms; an unknown id gives 0.
    /// </summary>
    private int GetRoomType(int id)
    {
        for (int i = 0; i < sp_ctrl.Global_Rooms.Count; i++)
        {
            if(sp_ctrl.Global_Rooms[i].id == id)
            {
                return sp_ctrl.Global_Rooms[i].type;
            }
        }
        return 0;
    }

    // Check collisons between pos A to pos B
    bool CheckPath(Vector3 from, Vector3 to, float d = 1f)
    {
        // Both ends are raised 0.5, so the test runs half a unit above the node positions instead
        // of along them.
        from.y += 0.5f;
        to.y += 0.5f;
        int layerMask = 1 << 0; // hit only struct (layer0)
        float wide = 0.1f;

        // A cast runs from each end toward the other because a sphere cast does not report
        // colliders it already overlaps at its origin. InitNodes passes d = 0.25, its largest
        // linked gap, so each cast covers the whole gap.
        Ray ray = new Ray(from, to - from);
        Ray iRay = new Ray(to, from - to);

        // A hit in either direction, or geometry overlapping either end in the check below,
        // rejects the link; only layer 0 is tested.
        if (Physics.SphereCast(ray, wide, d, layerMask) || Physics.SphereCast(iRay, wide, d, layerMask))
        {
            Debug.DrawLine(from, to, Color.red, 5);
            return false;
        }
        else if (Physics.OverlapSphere(from, wide, layerMask).Length != 0 || Physics.OverlapSphere(to, wide, layerMask).Length != 0)
        {
            Debug.DrawLine(from, to, Color.red, 5);
            return false;
        }

        Debug.DrawLine(from, to, Color.green, 5);
        return true;
    }

    IEnumerator InitNodes()
    {
        // Start calculate time of nodes
        float oldTime = Time.realtimeSinceStartup;

        // Every node is regenerated on each call, so ids and indices from an earlier build do not
        // carry over to the new graph.
        Nodes_tmp.Clear();
        // The last build's fillers (below) are dropped, so FloorWalls does not grow with each rebuild.
        if (FloorWalls.Count > Floors.Count) FloorWalls.RemoveRange(Floors.Count, FloorWalls.Count - Floors.Count);

        // Calculate field positions to nodes
        int offset = sp_ctrl.CTRL.StructuresSize / 2;
        for (int i = 0; i < Floors.Count; i++)
        {
            // Create node data
            NodesData nd = new NodesData();
            // id is always the node's index plus one; Dijkstra's start, goal and prev values use
            // these ids.
            nd.id = Nodes_tmp.Count + 1;
            // Every kind of node gets the same 0.05 lift, so nodes on one level share an exact y,
            // which the linking pass below compares with ==.
            nd.pos = Floors[i] + new Vector3(0f, 0.05f, 0f);
            // The zone is the text after the first ':' in the first ';' part of the tile data; for
            // example, 'a:2;b' gives 2. Non-integer text leaves 0 and logs an error.
            if(!int.TryParse(FloorData[i].Split(";")[0].Split(":")[1], out nd.zoneid))
            {
                nd.zoneid = 0;
                Debug.LogError("Can't TryParse zoneid");
            }
            // StructureRoom is indexed from zero, so half of StructuresSize is added to shift
            // centred coordinates. x and z are cast with (int), which truncates toward zero, while
            // y uses FloorToInt: with an offset of 50, x = -3.5 gives -3 + 50 = 47, and y = -0.5
            // gives -1.
            var _offsetX = (int)Floors[i].x + offset;
            var _offsetY = Mathf.FloorToInt(Floors[i].y);
            var _offsetZ = (int)Floors[i].z + offset;
            nd.room = sp_ctrl.CTRL.GetRoomById(sp_ctrl.CTRL.StructureRoom[_offsetX, _offsetY, _offsetZ]);
            nd.isDoor = false;
            nd.connect = new List<int>(0);
            // Add to lists
            Nodes_tmp.Add(nd);
        }

        // Add static door for blastdoor
        for (int i = 0; i < sp_ctrl.Global_Objects.Count; i++)
        {
            // Each Blastdoor adds five nodes at its height, from z - 3 to z + 1 in steps of 1,
            // with zone 4. They get no links here; the same-height pass below links them, and at 1
            // unit apart they link to nearby floor nodes, not to each other.
            if(sp_ctrl.Global_Objects[i].name == "Blastdoor")
            {
                for (int w = 0; w < 5; w++)
                {
                    NodesData nd = new NodesData();
                    nd.id = Nodes_tmp.Count + 1;
                    nd.pos = new Vector3(sp_ctrl.Global_Objects[i].transform.position.x, sp_ctrl.Global_Objects[i].transform.position.y + 0.05f, sp_ctrl.Global_Objects[i].transform.position.z - 3 + w);
                    nd.zoneid = 4;
                    nd.room = new sp_ctrl.RoomsData();
                    nd.isDoor = false;
                    nd.connect = new List<int>(0);

                    Nodes_tmp.Add(nd);
                    // One empty filler per extra node keeps FloorWalls as long as Nodes_tmp; the
                    // trim at the top of InitNodes removes the fillers on the next rebuild.
                    FloorWalls.Add("");
                }
            }
        }

        // Calculate connections
        Vector3 a;  // pos A
        Vector3 b;  // pos B
        // A link needs exactly equal y, a straight distance of at most 0.25 and a clear CheckPath.
        // On a 0.25 grid, axis neighbours qualify, but a diagonal neighbour is about 0.354 away
        // and is never linked.
        float xz = 0.25f;  // max distance from

        // Every ordered pair is tested, so each direction of a passage is checked and added on its
        // own, and the work grows with the square of the node count.
        for (int ida = 0; ida < Nodes_tmp.Count; ida++)
        {
            for (int idb = 0; idb < Nodes_tmp.Count; idb++)
            {
                if(ida != idb)
                {
                    a = Nodes_tmp[ida].pos;
                    b = Nodes_tmp[idb].pos;
                    if (a.y == b.y && Vector3.Distance(a, b) <= xz && CheckPath(a, b, xz))
                    {
                        // add connection
                        Nodes_tmp[ida].connect.Add(idb);
                    }
                }
            }
        }


        // Nodes_tmp indices of all stair end nodes, used after this loop to join the stairs to the
        // floor graph.
        List<int> stairs = new List<int>(0);
        // Add stairs
        for (int i = 0; i < sp_ctrl.Global_Objects.Count; i++)
        {
            Buildable so = sp_ctrl.Global_Objects[i].GetComponent<Buildable>();
            // The yaw is rounded to whole degrees (360 reads as 0), so 89.99 matches 90. Only 0,
            // 90 and 180 are matched. Any other yaw, such as 45 or 270, takes the west branch.
            int rot = Mathf.RoundToInt(sp_ctrl.Global_Objects[i].transform.eulerAngles.y) % 360;
            // Create stair
            if(so && so.Item == "Stairs" && so.Properties.State == 1)
            {
                // The lower end sits 0.45 behind the stair's position along its facing, and the
                // upper end 1.45 ahead and 2 higher. For yaw 0 at (10, 0, 5), a = (10, 0, 4.55)
                // and b = (10, 2, 6.45).
                if (rot == 0) // view to north
                {
                    a = sp_ctrl.Global_Objects[i].transform.position;
                    b = a;
                    a.z -= 0.45f;
                    b.z += 1.45f;
                    b.y += 2;
                }
                else if (rot == 90) // view to east
                {
                    a = sp_ctrl.Global_Objects[i].transform.position;
                    b = a;
                    a.x -= 0.45f;
                    b.x += 1.45f;
                    b.y += 2;
                }
                else if (rot == 180) // view to south
                {
                    a = sp_ctrl.Global_Objects[i].transform.position;
                    b = a;
                    a.z += 0.45f;
                    b.z -= 1.45f;
                    b.y += 2;
                }
                else // view to west
                {
                    a = sp_ctrl.Global_Objects[i].transform.position;
                    b = a;
                    a.x += 0.45f;
                    b.x -= 1.45f;
                    b.y += 2;
                }
                // A stair is skipped only when one of its ends lands exactly on the world origin.
                if(a != Vector3.zero && b != Vector3.zero)
                {
                    NodesData nd = new NodesData();
                    nd.id = Nodes_tmp.Count + 1;
                    nd.pos = a + new Vector3(0f, 0.05f, 0f);
                    nd.zoneid = 0;
                    nd.room = new sp_ctrl.RoomsData();
                    nd.isDoor = false;
                    nd.connect = new List<int>(0);

                    // The two ends are added back to back, so Count - 2 and Count - 1 below are
                    // the lower and upper node, linked to each other in both directions.
                    stairs.Add(Nodes_tmp.Count);
                    Nodes_tmp.Add(nd);
                    FloorWalls.Add("");

                    nd = new NodesData();
                    nd.id = Nodes_tmp.Count + 1;
                    nd.pos = b + new Vector3(0f, 0.05f, 0f);
                    nd.zoneid = 0;
                    nd.room = new sp_ctrl.RoomsData();
                    nd.isDoor = false;
                    nd.connect = new List<int>(0);

                    stairs.Add(Nodes_tmp.Count);
                    Nodes_tmp.Add(nd);

                    Nodes_tmp[Nodes_tmp.Count - 2].connect.Add(Nodes_tmp.Count - 1);
                    Nodes_tmp[Nodes_tmp.Count - 1].connect.Add(Nodes_tmp.Count - 2);
                    // The second filler comes after the upper node, which keeps FloorWalls the
                    // same length as Nodes_tmp.
                    FloorWalls.Add("");
                }
            }
            else if (so && so.Item == "Elevator" && so.Properties.State == 1)
            {
                // elevator framework fix
                Elevator elev = sp_ctrl.Global_Objects[i].GetComponent<Elevator>();
                // Called before direction and Elev_lower are read below.
                elev.CheckElevs();

                // Get elevator Leftnode
                a = sp_ctrl.Global_Objects[i].transform.Find("nav_left").gameObject.transform.position;

                // low_node is the node within 1 unit of nav_left; up_node is the node within 1
                // unit of the point 2 below (direction -1) or 2 above (direction 1). The scan
                // stops once both are found, so when several nodes are in range, the last match
                // before that point is kept.
                int low_node = -1;
                int up_node = -1;

                for (int k = 0; k < Nodes_tmp.Count; k++)
                {
                    // get left pos node
                    if(Vector3.Distance(Nodes_tmp[k].pos, a) < 1f)
                    {
                        // this is a left node
                        low_node = k;
                    }

                    // get upper pos node
                    if (elev.direction == -1 && Vector3.Distance(Nodes_tmp[k].pos, a - new Vector3(0, 2f, 0)) < 1f)
                    {
                        up_node = k;
                    }
                    if (elev.direction == 1 && Vector3.Distance(Nodes_tmp[k].pos, a + new Vector3(0, 2f, 0)) < 1f)
                    {
                        up_node = k;
                    }
                    

                    // exit from loop
                    if (low_node > -1 && up_node > -1)
                    {
                        break;
                    }
                }
                // Only a one-way link from the nav_left node to the other level is added, and only
                // when the heights agree with direction, so a path can use the elevator in one
                // direction only. No link is added if Elev_lower is null or either node was not
                // found.
                if (elev.Elev_lower != null && low_node > -1 && up_node > -1 && Nodes_tmp[low_node].pos.y > Nodes_tmp[up_node].pos.y && elev.direction == -1)
                {
                    // elevator is upper node, so lower node is connect to upper;
                    Nodes_tmp[low_node].connect.Add(up_node);
                }
                // elev is direction 1
                if (elev.Elev_lower != null && low_node > -1 && up_node > -1 && Nodes_tmp[low_node].pos.y < Nodes_tmp[up_node].pos.y && elev.direction == 1)
                {
                    // elevator is upper node, so lower node is connect to upper;
                    Nodes_tmp[low_node].connect.Add(up_node);
                }
            }
        }

        // We have to reconnect node to stairsfloor0
        for (int si = 0; si < stairs.Count; si++)
        {
            // Each stair end is linked both ways to every node within 0.6 in 3D, other stair ends
            // included, with no equal-height rule and no CheckPath. This is the only way stairs
            // join the floor graph, since they were added after the same-height pass.
            for (int ida = 0; ida < Nodes_tmp.Count; ida++)
            {
                if (stairs[si] != ida && Vector3.Distance(Nodes_tmp[stairs[si]].pos, Nodes_tmp[ida].pos) < 0.6f)
                {
                    // add connection
                    Nodes_tmp[stairs[si]].connect.Add(ida);
                    Nodes_tmp[ida].connect.Add(stairs[si]);
                }
            }
        }

        // Create nodes from tmp field list
        Nodes = new List<NodesData>(Nodes_tmp);
        // From here on every query uses the newly built graph.
        NodesReady = true;

        // Calculate ending time
        float elapsed = Time.realtimeSinceStartup - oldTime;
        sp_ctrl.CTRL.ShowDevInfo(4, string.Format("Nodes calculated: {0} ms", elapsed), 3f);

        yield return null;
    }

    // vertical lifts
    void ConfigNodesByElevator(int n1a, int n1b, int n2a, int n2b)
    {
        Vector3 jitter = Vector3.zero;
        jitter.x = Random.Range(-0.1f, 0.1f);
        jitter.y = Random.Range(-0.1f, 0.1f);
        jitter.z = Random.Range(-0.1f, 0.1f);
    }

    /// <summary>
    /// Debug lines without a duration last one frame, so Update redraws the whole graph every frame
    /// while drawing is on.
    /// </summary>
    void DrawNodes()
    {
        for (int i = 0; i < Nodes.Count; i++)
        {
            Color c = Color.clear;
            // id 1 - living, id 2 - security, id 3 - maintenance, id 4 - garden
            if (Nodes[i].zoneid == 1)
            {
                c = Color.green;
            }
            else if (Nodes[i].zoneid == 2)
            {
                c = Color.blue;
            }
            else if (Nodes[i].zoneid == 3)
            {
                c = new Color(0.5f, 0f, 1f);
            }
            else if (Nodes[i].zoneid == 4)
            {
                c = Color.white;
            }
            else if (Nodes[i].zoneid == 99)
            {
                c = Color.red;
            }
            else
            {
                // Any zone other than 1 to 4 and 99 is drawn gray, including the zone 0 given to
                // stair nodes and to tiles whose zone text failed to parse.
                c = Color.gray;
            }

            // Dim different heights
            if (Mathf.Abs(Nodes[i].pos.y - Player.transform.position.y) > 0.8f)
            {
                // Multiplying a Color by a float scales its alpha too, so nodes more than 0.8
                // above or below the player are drawn at a fifth of their colour and opacity.
                c *= 0.2f;
            }

            // draw "+"
            Vector3 pitch = Vector3.zero;
            // The marker is two 0.4-unit rays along this object's up axis, 0.02 apart.
            Debug.DrawRay(Nodes[i].pos + new Vector3(0.01f, 0f, 0f), transform.up * 0.4f, c);
            Debug.DrawRay(Nodes[i].pos + new Vector3(-0.01f, 0f, 0f), transform.up * 0.4f, c);

            // draw connects
            for (int e = 0; e < Nodes[i].connect.Count; e++)
            {
                // Each link starts green; its alpha later pulses between 0.3 (sine -1) and 1.0
                // (sine 1), about 0.8 times a second.
                c = Color.green;
                pitch.y = 0f;

                if (Mathf.Abs(Nodes[i].pos.y - Player.transform.position.y) > 0.8f)
                {
                    c *= 0.2f;
                }

                // show pitch
                Vector3 differ = Nodes[Nodes[i].connect[e]].pos - Nodes[i].pos;
                // A link with no change in x or z is a purely vertical step and is drawn yellow.
                if (differ.x == 0f && differ.z == 0f)
                {
                    c = new Color(1f, 1f, 0f);
                }
                else if (differ.x > 0f || differ.z > 0f)
                {
                    // Links pointing toward +x or +z are lifted 0.1. For an axis-aligned pair, the
                    // reverse link points toward -x or -z, so the two directions are drawn apart.
                    pitch.y = 0.1f;
                }

                // set alpha
                c.a *= (0.3f + ( Mathf.Sin(Time.realtimeSinceStartup * 5f) + 1 ) / 2 * 0.7f);

                // draw
                Debug.DrawLine(Nodes[i].pos + pitch, Nodes[Nodes[i].connect[e]].pos + pitch, c);
            }
        }
    }
    // ********************** End Nodes handling ********************************

    #region Dijkstra
    // Use dijkstra to find best way between target
    public bool PathFind(GameObject by, Vector3 to = default)
    {
        // The distances start at 999, so a node farther than 999 units is never chosen; if none is
        // nearer, the call returns false without starting a search.
        float d;
        float dist1 = 999f;
        float dist2 = 999f;
        int id1 = -1;   // by nodes index
        int id2 = -1;   // to nodes index

        // Is not ready!
        if (!NodesReady)
        {
            return false;
        }

        // By position - detecting
        Vector3 pos_by = by.transform.position;
        // A zero target means no target, and the goal is drawn at random from nodes with zone 0
        // whose room id or room type is 0. A real target at the world origin is handled the same
        // way.
        if (to == Vector3.zero)
        {
            // Random node - not room 0 and type 0
            List<int> lst = new List<int>(0);
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (Nodes[i].zoneid == 0 && (Nodes[i].room.id == 0 || Nodes[i].room.type == 0))
                {
                    lst.Add(i);
                }
            }
            // With no such node, id2 stays -1 and the call returns false.
            if (lst.Count > 0)
            {
                id2 = lst[Random.Range(0, lst.Count)];
            }
        }


        // To position - detecting
        for (int i = 0; i < Nodes.Count; i++)
        {
            // by
            d = Vector3.Distance(pos_by, Nodes[i].pos);
            // The strict comparison keeps the first of several equally near nodes.
            if(dist1 > d)
            {
                dist1 = d;
                id1 = i;
            }

            // to
            if(to != Vector3.zero)
            {
                d = Vector3.Distance(to, Nodes[i].pos);
                if (dist2 > d)
                {
                    dist2 = d;
                    id2 = i;
                }
            }
                       
        }

        // Start pathfind
        if (id1 >= 0 && id2 >= 0)
        {
            // Returning true only means a search has started; the path, or an empty list on
            // failure, arrives later through OptimizeAndSend.
            StartCoroutine(Dijkstra(by, Nodes[id1], Nodes[id2]));
        }
        else
        {
            return false;
        }

        return true;
    }

    // debug version
    public bool PathTest(Vector3 from, Vector3 to)
    {
        // Same selection as PathFind, but random goals must also be non-door nodes with room id 0,
        // and the result is sent to sp_ctrl.CTRL's object instead of a caller.
        float d;
        float dist1 = 999f;
        float dist2 = 999f;
        int id1 = -1;   // by nodes index
        int id2 = -1;   // to nodes index

        // Is not ready!
        if (!NodesReady)
        {
            return false;
        }

        if (to == Vector3.zero)
        {
            // Random node - not room 0 and type 0
            List<int> lst = new List<int>(0);
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (!Nodes[i].isDoor && Nodes[i].zoneid == 0 && Nodes[i].room.id == 0)
                {
                    lst.Add(i);
                }
            }
            if (lst.Count > 0)
            {
                id2 = lst[Random.Range(0, lst.Count)];
            }
        }


        // To position - detecting
        for (int i = 0; i < Nodes.Count; i++)
        {
            // by
            d = Vector3.Distance(from, Nodes[i].pos);
            if (dist1 > d)
            {
                dist1 = d;
                id1 = i;
            }

            // to
            if (to != Vector3.zero)
            {
                d = Vector3.Distance(to, Nodes[i].pos);
                if (dist2 > d)
                {
                    dist2 = d;
                    id2 = i;
                }
            }

        }

        // Start pathfind
        if (id1 >= 0 && id2 >= 0)
        {
            StartCoroutine(Dijkstra(sp_ctrl.CTRL.gameObject, Nodes[id1], Nodes[id2]));
        }
        else
        {
            return false;
        }

        return true;
    }

    // Find any node by zone
    public bool PathFindNodeByZone(GameObject by, int zone, bool nearest = false)
    {
        // start is the node nearest by; goal is first the nearest node of the zone and is then
        // replaced by a random zone node unless nearest is set. A zone with no nodes leaves goal
        // at -1 and the call returns false.
        float d;
        float dist1 = 999f;
        float dist2 = 999f;
        int start = -1;   // by nodes index
        int goal = -1;   // to nodes index

        // Is not ready!
        if (!NodesReady)
        {
            return false;
        }

        // Get all zone node
        List<int> lst = new List<int>(0);
        for (int i = 0; i < Nodes.Count; i++)
        {
            // get target node index by start
            d = Vector3.Distance(by.transform.position, Nodes[i].pos);
            if (dist1 > d)
            {
                dist1 = d;
                start = i;
            }

            if (Nodes[i].zoneid == zone)
            {
                lst.Add(i);

                // get nearest target node index
                d = Vector3.Distance(by.transform.position, Nodes[i].pos);
                if (dist2 > d)
                {
                    dist2 = d;
                    goal = i;
                }
            }
        }

        // Get random zone node (override nearest target)
        if (!nearest && lst.Count > 0)
        {
            // If by stands on a node of the zone and nearest is true, start equals goal, and
            // Dijkstra ends with the 'start = goal' failure.
            goal = lst[Random.Range(0, lst.Count)];
        }

        // Start pathfind
        if (start >= 0 && goal >= 0)
        {
            StartCoroutine(Dijkstra(by, Nodes[start], Nodes[goal]));
        }
        else
        {
            return false;
        }

        return true;
    }

    public bool PathFindNodeByRoom(GameObject by, int roomID)
    {
        // start is the node nearest by. The goal is a random node of the room that lies more than
        // 0.8 units from by, which keeps it away from the start.
        float d;    // distance
        float dist = 999f;
        int id = -1;    // by
        int id2 = -1;   // to

        // Is not ready!
        if (!NodesReady)
        {
            Debug.Log(by.name + " nodes not ready!");
            return false;
        }

        // Get all zone node
        List<int> lst = new List<int>(0);
        int roomCounter = 0;
        for (int i = 0; i < Nodes.Count; i++)
        {
            // get target node index by start
            d = Vector3.Distance(by.transform.position, Nodes[i].pos);
            if (dist > d)
            {
                dist = d;
                id = i;
            }

            // add room's node indexes
            if (Nodes[i].room.id == roomID && d > 0.8f)
            {
                lst.Add(i);
            }

            // Test if any nodes have not room
            if (Nodes[i].room.id > 0) roomCounter++;
        }
        
        // Warn if no node has a room
        if(Application.isEditor && roomCounter == 0) Debug.LogError("Nodes room not defined!");

        // Get random target node index which is not start node
        try
        {
            // For an empty list, Random.Range(0, 0) returns 0 and indexing the empty list throws,
            // which the catch turns into a failure.
            id2 = lst[Random.Range(0, lst.Count)];
        }
        catch
        {
            if (by != null)
            {
                // No search started: the count is raised for the one that DijkstraFail lowers.
                activeFinding++;
                // The '(try_again)' text makes DijkstraFail call NoPath on an NPC instead of
                // sending it an empty path.
                DijkstraFail(by, "(try_again)");
            }
            else
            {
                Debug.LogError("PathFindNodeByRoom hiba! Nodes.count: " + Nodes.Count + ", lst.count: " + lst.Count);
            }
            return false;   // Important!
        }

        // Start pathfind
        if (id >= 0 && id2 >= 0)
        {
            StartCoroutine(Dijkstra(by, Nodes[id], Nodes[id2]));
        }
        else
        {
            // Couldn't start, why?
            Debug.LogError("PathFindNodeByRoom: Start/end nodes not found!"
                + "\r\nNodes.Count: " + Nodes.Count
                + "\r\nid1: " + id
                + "\r\nid2: " + id2);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the zone of the node nearest by, or 0 when the graph is not built or no node is
    /// within 999 units; 0 is also a real zone value.
    /// </summary>
    public int GetNearestNodeZone(GameObject by)
    {
        if (!NodesReady)
        {
            return 0;
        }
        // find nearest node index
        float d;
        float dist = 999f;
        int id = -1;
        for (int i = 0; i < Nodes.Count; i++)
        {
            // get target node index by start
            d = Vector3.Distance(by.transform.position, Nodes[i].pos);
            if (dist > d)
            {
                dist = d;
                id = i;
            }
        }
        if (id <= -1)
        {
            return 0;
        }
        return Nodes[id].zoneid;
    }

    /// <summary>
    /// Returns the position of the nearest node, with its 0.05 lift, or Vector3.zero when the graph
    /// is not built or no node is within 999 units.
    /// </summary>
    public Vector3 GetNearestNode(Vector3 pos)
    {
        if (!NodesReady)
        {
            return Vector3.zero;
        }
        // find nearest node index
        float d;
        float dist = 999f;
        int id = -1;
        for (int i = 0; i < Nodes.Count; i++)
        {
            // get target node index by start
            d = Vector3.Distance(pos, Nodes[i].pos);
            if (dist > d)
            {
                dist = d;
                id = i;
            }
        }
        if (id <= -1)
        {
            return Vector3.zero;
        }
        return Nodes[id].pos;
    }

    void PlaceHighCostMark(Vector3 pos)
    {
    }

    /// <summary>
    /// O(n²) Dijkstra over node ids: each pass scans all nodes for the nearest unsettled one, then
    /// relaxes its links. The settling loop never yields; only the walk back from the goal does, so
    /// the whole settling runs within one frame.
    /// </summary>
    IEnumerator Dijkstra(GameObject by, NodesData pFrom, NodesData pTo)
    {
        activeFinding++;
        DijkstraBusy = true;
        bool skipZones = false;
        NPC n = by.GetComponent<NPC>();
        // Workers pay the normal cost of 1 to enter zones 1 and 2; all others pay 9999 there.
        if (n && n.NPC_Type == NPC.NPC_Types.Worker)
        {
            skipZones = true;
        }
        // Waits while the graph is not built; callers already check NodesReady, so this normally
        // passes at once.
        while (!NodesReady)
        {
            yield return new WaitForSeconds(0.5f);
        }
        // Works on a copy of the list, so a rebuild that replaces Nodes while this coroutine is
        // suspended leaves the nodes used here unchanged.
        List<NodesData> myNode = new List<NodesData>(Nodes);

        // Measure
        float time_start = Time.realtimeSinceStartup;
        float time_lap = Time.realtimeSinceStartup;

        // Yield indicator
        int yieldTimer = 0;
        // The walk back yields on every 21st pass: 20 passes raise yieldTimer to 20, and the next
        // one yields and resets it.
        int yieldLimit = 20;

        // prepare vars
        int startId = pFrom.id; // id for select start node
        // Start and goal are ids (index plus one), not list indices.
        int to_i = pTo.id;      // id for select end node

        // how many path node have?
        int pathcount = myNode.Count;

        // create arrays for dijkstra
        int[] dist = new int[pathcount];      // distance of int1..n
        // prev holds the id, not the index, of the node a best distance came from, or -1 if
        // unreached; a dist of 999999 marks a node as unreached.
        int[] prev = new int[pathcount];      // 
        bool[] mark = new bool[pathcount];    //

        // My pathfind log (debug info)
        string pf_log = "[Dijkstra]";


        // A Dijkstra algoritmus elokeszitese
        for (int i = 0; i < pathcount; i++)
        {
            // Beallitjuk a tavolsagok erteket vegtelen ertekre
            dist[i] = 999999;
            // Resetelj?k az el?z? pontokat (prew)
            prev[i] = -1;
            mark[i] = false;
            // A start koordinataval (int1) szamo tavolsag legyen 0
            if (myNode[i].id == startId)
                dist[i] = 0;
        }

        for (int i = 0; i < pathcount; i++)
        {
            // Minimum kivalasztas azok koze amelyek nem lettek
            // feldolgozva
            int min = 999999;
            // A node still at 999999 is never picked, because the test is strict; once only
            // unreachable nodes remain, m stays -1 and the remaining passes do nothing.
            int m = -1;
            for (int j = 0; j < pathcount; j++)
            {
                if (min > dist[j] && !mark[j])
                {
                    min = dist[j];
                    m = j;
                }
            }
            
            if (m > -1)
            {
                // Ez a pont mar ki lett ertekelve
                // a tobbit mar nem nezegeti
                mark[m] = true;

                // A settled node with no outgoing links (a lift's landing) is a dead end; the
                // search goes on from the other nodes.
                if(myNode[m].connect.Count == 0)
                {
                    Debug.Log("Nodes[" + m + "] no connect on pos: " + myNode[m].pos);
                }

                // Ez volt a legkozelebbi pont csak ezzel
                // kell foglalkozni ezert az osszes ilyen
                // pontot o-val kell a legrovidebb ut
                // osszeadni

                // connect (tameneti pontok) vizsgalata
                int[] cid = myNode[m].connect.ToArray();
                // cid holds list indices. The lookup below matches by id, and since id is index
                // plus one, idC comes out equal to cid[e] for a graph built by InitNodes.
                for (int e = 0; e < cid.Length; e++)
                {
                    int zone = myNode[cid[e]].zoneid;
                    int cost = 1; // haladasi ertek
                    
                    // A path of 3 plain steps costs 3, while one through a single zone 1 or 2 node
                    // costs at least 9999, so for non-workers any detour shorter than 9999 steps
                    // wins.
                    if (!skipZones)
                    {
                        if (zone == 1 || zone == 2) // 1 living, 2 security
                        {
                            // forbidden
                            cost = 9999;
                        }
                    }

                    // serve cost (of current node) to distance
                    cost += dist[m];

                    int idC = -1;
                    for (int i2 = 0; i2 < pathcount; i2++)
                    {
                        if(myNode[i2].id == myNode[cid[e]].id)
                        {
                            idC = i2;
                            break;
                        }
                    }

                    // A link target whose id is missing from the copy ends the search as a
                    // failure.
                    if (idC == -1)
                    {
                        DijkstraFail(by, "Dijkstra fail 1");
                        yield break;
                    }

                    // Ha a (cost) tavolsaggal nagyobb, mint a celpont
                    if (dist[idC] > cost)
                    {
                        // Az (end) cel tavolsag legyen a menyi lett + a min t?v?
                        dist[idC] = cost;
                        // Cella atvitele
                        prev[idC] = myNode[m].id;
                    }

                }
            }

            // Kilepes az eljarasbol, ha tul sokaig tart
            if (Time.realtimeSinceStartup - time_start > 3f)
            {
                // Measured in real time; since this loop never yields, the limit caps how long a
                // single frame can stall.
                DijkstraFail(by, "Lot of calculating..");
                yield break;
            }
        }




        // Measure
        pf_log += string.Format("\r\nSorting: {0} ms", Time.realtimeSinceStartup - time_lap);
        time_lap = Time.realtimeSinceStartup;

        // Don't worry
        if(startId == to_i)
        {
            // Equal start and goal are reported as a failure only after the full settling loop has
            // run.
            DijkstraFail(by, "start = goal");
            yield break;
        }

        // Rendezes..
        string plan = to_i + "";
        // plan is the chain of ids back to the start, as text; for start 3, goal 12 and prev[12] =
        // 7, it grows from '12' to '7;12' to '3;7;12'. It is used only to spot a pass that found
        // nothing.
        string prevPlan = plan;
        List<Vector3> pathnode = new List<Vector3>(0);
        List<int> pathcost = new List<int>(0);

        // find starts at the goal id and is replaced by each matched node's prev id.
        int find = to_i;
        int remaindist = 9999;

        int counter = 0;
        // Each pass scans every node once. Because find changes inside the scan, a predecessor
        // stored later in the list is matched in the same pass, so one pass can follow several
        // steps.
        while (remaindist > 0)
        {
            // Counter kiiktatasa
            if (counter < 100)
            {
                // At most 100 passes are allowed; a longer walk fails with 'Overcalculate'.
                counter++;
            }
            else
            {
                DijkstraFail(by, "Overcalculate!! (" + pFrom.pos + " -> " + pTo.pos + ")");
                yield break;
            }


            for (int i = 0; i < pathcount; i++)
            {
                if (myNode[i].id == find)
                {
                    find = prev[i];
                    plan = prev[i] + ";" + plan;
                    // pathnode collects positions from the goal backwards, and pathcost the summed
                    // cost at each one; the start position is appended after the loop.
                    pathnode.Add(myNode[i].pos);
                    pathcost.Add(dist[i]);

                    // Done
                    if(prev[i] == startId)
                    {
                        remaindist = 0;
                    }
                }
            }

            // Remain distance cant't be + if prevPlan equ plan..
            if (prevPlan == plan)
            {
                // A pass that changed nothing means find named no node. For an unreachable goal,
                // prev is -1: the first pass turns plan into '-1;' plus the goal, and the next
                // pass finds no id -1 and fails here.
                Debug.DrawLine(pFrom.pos, pTo.pos, Color.red, 5);
                Debug.DrawRay(pTo.pos, Vector3.up * 0.5f, Color.red, 5);
                DijkstraFail(by, "Can't reach! (" + pFrom.pos + " -> " + pTo.pos + ")");
                yield break;
            }
            prevPlan = plan;

            // Kilepes az eljarasbol, ha tul sokaig tart
            if (Time.realtimeSinceStartup - time_start > 3f)
            {
                // This limit counts from the start of the search, so time spent suspended in
                // yields counts toward it too.
                DijkstraFail(by, "Timeout!");
                yield break;
            }

            // Yield injection
            if (yieldTimer < yieldLimit)
            {
                yieldTimer++;
            }
            else
            {
                yieldTimer = 0;
                // WaitForFixedUpdate resumes the walk after the next physics step.
                yield return new WaitForFixedUpdate();
            }
        }

        // Measure
        pf_log += string.Format("\r\nPathfind: {0} ms", Time.realtimeSinceStartup - time_lap);
        time_lap = Time.realtimeSinceStartup;

        // Calculate processing time of path finding.
        float time = Mathf.Floor((Time.realtimeSinceStartup - time_start) * 1000f);
        // Only successful searches feed the average that Update shows.
        avgJobtimes += time;
        avgJobs++;

        // Add start to path
        pathnode.Add(pFrom.pos);

        // New test path color
        float rnd = Random.Range(0f, 2f);
        Color newColor = new Color(0, 0, 0);
        if (rnd > 0.0f && rnd <= 1.0f)
        {
            newColor.r = 1.0f - rnd;
            newColor.g = rnd;
        }
        else if (rnd > 1.0f && rnd <= 2.0f)
        {
            rnd -= 1.0f;
            newColor.g = 1.0f - rnd;
            newColor.b = rnd;
        }
        Color nColor = newColor;
        nColor.r *= 0.3f;
        nColor.g *= 0.3f;
        nColor.b *= 0.3f;
        for (int i = 0; i < pathnode.Count - 1; i++)
        {
        }

        // High cost path log
        int sum = 0;
        for (int i = 0; i < pathcost.Count; i++)
        {
            sum += pathcost[i];
            // Costs are cumulative, so any node costing more than 99 gets an orange ray for 10
            // seconds; on a non-worker's route this covers every node past a zone 1 or 2 node.
            if (by != null && pathcost[i] > 99)
            {
                Debug.DrawRay(pathnode[i], Vector3.up, new Color(1, 0.5f, 0), 10f);
            }
        }
        // Logged when the summed cost exceeds 10 per path node; for example, 5 nodes costing 1 to
        // 5 sum to 15, which is under 50.
        if (by && sum > pathcost.Count * 10f)
        {
            Debug.Log(by.name + " have high cost path -> " + sum);
        }
        Debug.Log(pf_log);

        // Send way to by
        if (by != null)
        {
            // pathnode runs from goal to start; OptimizeAndSend reverses it in place.
            StartCoroutine(OptimizeAndSend(by, pathnode));
        }

        // On success the counter is lowered only here, after delivery has been started.
        DijkstraBusy = false;
        activeFinding--;
        yield return null;
    }
    #endregion // Dijkstra


    /// <summary>
    /// Forwards the message only when sp_ctrl.CTRL exists, so the overlay call in Update does
    /// nothing without it.
    /// </summary>
    void ShowDevInfo(int num, string msg, float time = 3f)
    {
        // use PopupMessage terminal
        if (sp_ctrl.CTRL)
        {
            sp_ctrl.CTRL.ShowDevInfo(num, msg, time);
        }
    }

    /// <summary>
    /// Delivers to NPC.ReceivePath if the receiver has an NPC, otherwise to
    /// sp_ctrl.PathTestReceive; with neither, the path is dropped.
    /// </summary>
    IEnumerator OptimizeAndSend(GameObject to, List<Vector3> nodes)
    {
        float time_start = Time.realtimeSinceStartup;

        NPC n = to.GetComponent<NPC>();
        sp_ctrl c = to.GetComponent<sp_ctrl>();


        // Path is empty
        if (nodes.Count == 0)
        {
            // An empty list is forwarded unchanged; this is how DijkstraFail reports a failure.
            if (n)
            {
                n.ReceivePath(nodes);
            }
            else if (c)
            {
                c.PathTestReceive(nodes);
            }
            yield break;
        }

        //order path
        nodes.Reverse();

        // calc path is [horizontal/vertical]
        bool _isHorizontal;                


        // Path handling (direct to zero block path optimalization)
        #region


        // New test path color
        float rnd = Random.Range(0f, 2f);
        Color newColor = new Color(0, 0, 0);
        if (rnd > 0.0f && rnd <= 1.0f)
        {
            newColor.r = 1.0f - rnd;
            newColor.g = rnd;
        }
        else if (rnd > 1.0f && rnd <= 2.0f)
        {
            rnd -= 1.0f;
            newColor.g = 1.0f - rnd;
            newColor.b = rnd;
        }
        Color nColor = newColor;
        nColor.r *= 0.3f;
        nColor.g *= 0.3f;
        nColor.b *= 0.3f;
        for (int i = 0; i < nodes.Count - 1; i++)
        {
        }




        // PathMode 0 - DIRECT => path begin and end only
        if (PathMode == 0)
        {
            // PathMode 0 sends the reversed node list untouched, with every node from start to
            // goal.
            if (n)
            {
                n.ReceivePath(nodes);
            }
            else if (c)
            {
                c.PathTestReceive(nodes);
            }
            yield break;
        }

        // Calculate path tiles
        float deltaPath = 0.25f;

        // Best path to ending
        List<Vector3> resNodes = new List<Vector3>(0);
        #endregion // Path handling


        // Smart optimize
        #region
        // Prepare variables (mode 2 - collision based optimize)
        int _mode = 2;
        Vector3 lastPos = Vector3.zero;
        Vector3 prev = lastPos;
        // skip is lowered at the top of each step and set back to 1 on a height change, so the
        // step across a height change and the step right after it both keep the previous node
        // instead of casting.
        int skip = 1;

        // Mode 2: better node creator
        if (nodes.Count > 0 && _mode == 2)
        {

            // PATH COLLISION RAYCAST
            // Collision test to SphereCast fellows..
            if (to.name == "Control")
            {
                for (int z = 0; z < nodes.Count - 1; z++)
                {
                    Debug.DrawLine(nodes[z], nodes[z + 1], Color.red, 5.0f);
                }
                yield return new WaitForSeconds(2.0f);
            }

            int _counter = 0;
            // Layers 0, 9, 11 and 12 are cast against, but only hits on a structural, blocking or
            // Railing Buildable (not Door_slim or Blastdoor) break the straight line.
            int layerMasks = 1 << 12 | 1 << 11 | 1 << 9 | 1 << 0;
            Buildable _b = null;

            // prev is the last kept waypoint, and each step tests whether nodes[i] is reachable
            // straight from it. For nodes A, B, C, D where only A to D is blocked, A to B and A to
            // C pass, A to D hits, so C is kept and C to D is retested, giving A, C, D.
            prev = nodes[0];
            resNodes.Add(prev);

            // Optimize path to collision
            for (int i = 1; i < nodes.Count; i++)
            {
                // _counter is never reset and retests count too, so after 100 steps the thinning
                // is dropped and the raw list is sent; a path of 102 or more nodes always ends
                // this way.
                if (_counter < 100)
                {
                    _counter++;
                }
                else
                {
                    Debug.Log(to.name + " -> Overcalculate! Using simple path...");
                    for (int z = 0; z < nodes.Count - 1; z++)
                    {
                        Debug.DrawLine(nodes[z], nodes[z + 1], Color.red, 5.0f);
                    }
                    // Send to player
                    if (n)
                    {
                        n.ReceivePath(nodes);
                    }
                    else if (c)
                    {
                        c.PathTestReceive(nodes);
                    }
                    yield break;
                }

                if (skip > 0)
                {
                    skip--;
                }
                // reset skip
                if (prev.y != nodes[i].y) skip = 1;

                Vector3 from = prev + new Vector3(0f, 0.4f, 0f);
                Vector3 toPos = nodes[i] + new Vector3(0f, 0.4f, 0f);

                // injection skip (first)
                if (skip == 0 && prev.y == nodes[i].y)
                {

                    Ray ray = new Ray(from, toPos - from);
                    float _d = Vector3.Distance(from, toPos) + 0.1f;
                    RaycastHit[] hit = Physics.SphereCastAll(ray, 0.1f, _d, layerMasks);
                    // Only a blocking hit adds a waypoint; with none, prev stays put and the next
                    // node is tested from the same waypoint, which is how intermediate nodes are
                    // dropped.
                    foreach (var item in hit)
                    {
                        if (sp_ctrl.FindParentBuildable(item.collider.transform, out _b))
                        {
                            // ignore node created on hitted collider
                            if (i > 1 && _b.Item != "Door_slim" && _b.Item != "Blastdoor")
                            {
                                if (_b.StructuralElement || _b.Block || _b.Item == "Railing")
                                {
                                    // nodes[i-1] becomes a waypoint, and i-- makes the loop's
                                    // increment retest nodes[i] from it.
                                    resNodes.Add(nodes[i - 1]);
                                    prev = nodes[i - 1];
                                    i--;

                                    // For other receivers the scan stops at the first blocking
                                    // hit; for Control the hit is drawn and logged first.
                                    if (to.name != "Control") break;
                                    Debug.DrawRay(from, toPos - from, new Color(1, 0, 0), 1f);
                                    Debug.Log("Path collide -> " + _b.gameObject.name);
                                    break;
                                }
                            }
                        }
                    }
                    if (hit.Length == 0 && to.name == "Control")
                    {
                        Debug.DrawRay(from, toPos - from, new Color(0, 0, 1), 1f);
                    }

                    // Shown sweetened nodes
                    if (to.name == "Control")
                    {
                        for (int z = 0; z < resNodes.Count - 1; z++)
                        {
                            Debug.DrawLine(resNodes[z], resNodes[z + 1], Color.white, 1.0f);
                        }
                    }
                }
                else
                {
                    if (to.name == "Control")
                    {
                        Debug.DrawRay(from, nodes[i - 1] - from, new Color(1.0f, 0.5f, 0f), 1f);
                    }
                    // Across a height change the previous node is always kept, so stair and
                    // elevator ends stay in the path.
                    resNodes.Add(nodes[i - 1]);

                    prev = nodes[i - 1];
                }

                // Smart optimize test slow step
                if (to.name == "Control")
                {
                    // Thinning takes one frame per step (one second for Control), so the receiver
                    // gets the path several frames after the search ends.
                    yield return new WaitForSeconds(1.0f);
                }
                else
                {
                    yield return null;
                }
            }
            // The goal is appended after the loop as the final waypoint.
            resNodes.Add(nodes[nodes.Count - 1]);

            // Show new path
            if (to.name == "Control")
            {
                for (int z = 0; z < resNodes.Count - 1; z++)
                {
                    Debug.DrawRay(resNodes[z] + new Vector3(Random.Range(-0.2f, 0.2f), 0f, Random.Range(-0.2f, 0.2f)), Vector3.up, Color.cyan, 5.0f);
                    Debug.DrawLine(resNodes[z] + new Vector3(0f, 0.05f, 0f), resNodes[z + 1] + new Vector3(0f, 0.05f, 0f), Color.green, 5.0f);
                }
            }

        }

        // Better node creator..
        else if (nodes.Count > 0)
        {
            for (int i = 0; i < nodes.Count - 1; i++)
            {
                _isHorizontal = true;

                if (i > 0)
                {
                    // Vertical schema  (difference between heights)
                    if (nodes[i].y != nodes[i - 1].y)
                    {
                        _isHorizontal = false;
                    }
                }
                if (i < nodes.Count - 1)
                {
                    // Vertical schema
                    if (nodes[i].y != nodes[i + 1].y)
                    {
                        _isHorizontal = false;
                    }
                }


                // Every 0.25 distance from each points
                if (_isHorizontal)
                {
                    for (float w = 0.0f; w < 1d; w += deltaPath)
                    {
                        Vector3 planpos = Vector3.Lerp(nodes[i], nodes[i + 1], w);
                        if (lastPos == Vector3.zero)
                        {
                            lastPos = planpos;
                            if (planpos.x != 0f && planpos.z != 0f)
                            {
                                resNodes.Add(planpos);
                            }
                        }
                        else
                        {
                            // Detect look-over
                            Vector3 from = lastPos + new Vector3(0f, 0.4f, 0f);
                            Vector3 dir = planpos + new Vector3(0f, 0.4f, 0f) - from;

                            Ray ray = new Ray(from, dir);
                            float _d = Vector3.Distance(planpos, lastPos) + 0.1f;
                            RaycastHit hit;
                            int layerMasks = 1 << 12 | 1 << 11 | 1 << 9;

                            // Not hit Raycast but we have SphereCast..
                            if (!Physics.Raycast(ray, out hit, _d, layerMasks) && Physics.SphereCast(ray, 0.1f, out hit, _d, layerMasks))
                            {
                                // Add previous pos
                                lastPos = prev;
                                if (prev.x != 0f && prev.z != 0f)
                                {
                                    resNodes.Add(prev);
                                }
                            }
                            else
                            {
                                prev = planpos;
                            }
                        }
                    }
                }
                else
                {
                    // don't create node for vertical path
                    resNodes.Add(nodes[i]);
                }
            }
            resNodes.Add(nodes[nodes.Count - 1]);
        }


        #endregion

        // Send smart path to NPC
        if (n)
        {
            // The NPC is checked first, so an object that carries both receives the path through
            // ReceivePath.
            n.ReceivePath(resNodes);
        }
        else if (c)
        {
            c.PathTestReceive(resNodes);
        }
        yield return null;
    }

    /// <summary>
    /// Always lowers activeFinding, so it must be called at most once per search, and only after
    /// the count has been raised for it.
    /// </summary>
    private void DijkstraFail(GameObject by, string err)
    {
        DijkstraBusy = false;
        activeFinding--;
        // An NPC given '(try_again)' is told through NoPath and gets no empty path; any other
        // failure is shown for 10 seconds and then an empty path is sent.
        if (by != null)
        {
            NPC n = by.GetComponent<NPC>();

            // ok, manage try again status
            if (n && err == "(try_again)")
            {
                n.NoPath(err);
                return;
            }

            ShowDevInfo(1, "<color=#f00>" + Time.timeSinceLevelLoad + " -> Dijkstra failed: " + err + " (" + by.name + ") </color>", 10f);
        }
        else
        {
            ShowDevInfo(1, "<color=#f00>" + Time.timeSinceLevelLoad + " -> Dijkstra failed: " + err + " (NULL) </color>", 10f);
        }

        // Send empty path to by
        if (by != null)
        {
            // OptimizeAndSend forwards an empty list at once, without any thinning.
            StartCoroutine(OptimizeAndSend(by, new List<Vector3>(0)));
        }
    }
}
