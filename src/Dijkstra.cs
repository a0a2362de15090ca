/*
 * Builds a walkable grid graph from a list of points and answers queued path requests on it.
 * PrepareJob, started by Prepare, spreads its work over frames: it marks each point walkable or
 * blocked, stores each room's walkable nodes, links walkable grid neighbours and labels connected
 * regions with group numbers. Calculate, CalculateArea and the PathFind helpers only append to
 * Job. The Run coroutine started in Start takes those requests in order, searches from the start
 * node, rebuilds the route with FindPath and hands it to the requester's NPC or sp_ctrl component.
 * Run reads Nodes as it stands, so a request served while PrepareJob runs sees a partly built
 * graph.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.SceneManagement;

public class Dijkstra: MonoBehaviour 
{
    /// <summary>
    /// Per-point record. It is a struct held in a List, so a field change needs the copy, change
    /// and store pattern used throughout. The connect and dist lists are references, so adding to
    /// them through a copy reaches the stored node.
    /// </summary>
    public struct NodesData
    {
        public Vector3 pos;
        public List<int> connect;
        public List<float> dist;
        public int prev;
        /// <summary>
        /// Search cost from the start node: 9999 when built, reset to 999 before each search and 0
        /// at the start. With every link weight 1, it counts grid steps.
        /// </summary>
        public float cost;
        public GameObject go;
        /// <summary>
        /// True when no layer-0 collider lies within 0.1 of pos. Only such nodes get links and
        /// groups, and GetNode only picks these.
        /// </summary>
        public bool path;
        /// <summary>
        /// 0 means blocked or not grouped. Walkable nodes joined through links share one number,
        /// and Run only searches when start and goal share it.
        /// </summary>
        public int group;
        public int room;
        public bool done;
    }
    public struct JobData
    {
        public Vector3 from;
        public Vector3 to;
        public GameObject by;
        public Vector2 center;
        public float range;
    }
    bool done = true;
    List<string> chars = new List<string>();
    public List<NodesData> Nodes = new List<NodesData>(0);
    List<TextMeshProUGUI> data = new List<TextMeshProUGUI>();
    public GameObject NodeObj;
    TextMeshProUGUI timer;
    List<Vector3> vec = new List<Vector3>();
    /// <summary>
    /// line is the node count per grid row and st its square root, both set in PrepareJob. init is
    /// the node FindPath walks back to.
    /// </summary>
    int init, line, st, xx, yy;
    /// <summary>
    /// grouplist[g] holds the node indices of group g. Index 0 stays unused, and GetEmptyGroup
    /// grows the array past 32 when needed.
    /// </summary>
    List<int>[] grouplist = new List<int>[32];

    void Start()
    {
        for(int i=0; i<grouplist.Length; i++)
        {
            grouplist[i] = new List<int>();
        }
        StartCoroutine(Run());
    }
    public List<JobData> Job = new List<JobData>();
    public bool NodesReady = true;

    /// <summary>
    /// The index math in PrepareJob and GetNodeID expects a square number of points at 0.25
    /// spacing, stored row by row, with z selecting the row and x the column.
    /// </summary>
    public void Prepare(List<Vector3> lst)
    {
        StartCoroutine(PrepareJob(lst));
    }

    /// <summary>
    /// Units go to layer 10 while on is false and back to layer 0 when true, so the layer-0
    /// CheckSphere test in PrepareJob does not count a unit as an obstacle.
    /// </summary>
    void SetUnitsCollider(bool on)
    {
        for(int i=0; i<sp_ctrl.Global_Units.Count; i++)
        {
            if(on) sp_ctrl.Global_Units[i].gameObject.layer = 0;
            else sp_ctrl.Global_Units[i].gameObject.layer = 10;
        }
    }

    public void SetNodesRoomId()
    {
    }

    /// <summary>
    /// Rebuilds the graph in three passes, yielding a frame whenever a pass has run more than 0.05
    /// s of real time. The passes create the nodes and test walkability, then collect the nodes of
    /// rooms with type above 0, then link neighbours and assign groups. Every node gets fresh
    /// lists, so links from an earlier build are dropped.
    /// </summary>
    IEnumerator PrepareJob(List<Vector3> lst)
    {
        var jobTime = Time.realtimeSinceStartup;
        Globals.LogInfo("PrepareJob start at: " + Time.realtimeSinceStartup.ToString());
        // For 4096 points, line is 64 and st is 8, so the st * 4 offset of 32 maps world x = -8 to
        // column 0 and x = 7.75 to column 63.
        line = (int)Mathf.Sqrt(lst.Count);
        st = (int)Mathf.Sqrt(line);
        NodesData nt;
        for(int i=0; i<grouplist.Length; i++) grouplist[i].Clear();
        float yt = Time.realtimeSinceStartup;
        Nodes.Clear();
        // Mask 1 tests only layer-0 colliders, within a radius of 0.1 around each point.
        int layerMasks = 1;
        float radius = 0.1f;
        SetUnitsCollider(false);
        for(int i=0; i<lst.Count; i++)
        {
            nt = new NodesData();
            nt.pos = lst[i];
            nt.connect = new List<int>();
            nt.dist = new List<float>();
            nt.prev = -1;
            nt.cost = 9999;
            nt.done = false;
            nt.path = !Physics.CheckSphere(lst[i], radius, layerMasks);
            nt.group = 0;
            nt.room = 0;
            Nodes.Add(nt);
            // Yields once this pass has used 0.05 s, then measures the next slice from the time it
            // resumes.
            if(Time.realtimeSinceStartup - yt > 0.05f)
            {
                yt = Time.realtimeSinceStartup;
                yield return null;
            }
        }
        // A room's list holds the walkable nodes inside its XZ bounding box that
        // Placement.CheckSpecRoom accepts for that room index.
        for(int i=0; i<Placement.Rooms.Count; i++)
        {
            if(Placement.Rooms[i].type > 0)
            {
                List<int> tl = new List<int>();
                Vector2 lt = new Vector2(999, 999);
                Vector2 rb = new Vector2(-999, -999);
                for(int j=0; j<Placement.Rooms[i].vec.Count; j++)
                {
                    if(lt.x > Placement.Rooms[i].vec[j].x) lt.x = Placement.Rooms[i].vec[j].x;
                    if(lt.y > Placement.Rooms[i].vec[j].z) lt.y = Placement.Rooms[i].vec[j].z;
                    if(rb.x < Placement.Rooms[i].vec[j].x) rb.x = Placement.Rooms[i].vec[j].x;
                    if(rb.y < Placement.Rooms[i].vec[j].z) rb.y = Placement.Rooms[i].vec[j].z;
                }
                Debug.DrawLine(new Vector3(lt.x, 2, lt.y), new Vector3(lt.x, 2, rb.y), Color.white, 5);
                Debug.DrawLine(new Vector3(lt.x, 2, rb.y), new Vector3(rb.x, 2, rb.y), Color.white, 5);
                Debug.DrawLine(new Vector3(rb.x, 2, rb.y), new Vector3(rb.x, 2, lt.y), Color.white, 5);
                Debug.DrawLine(new Vector3(rb.x, 2, lt.y), new Vector3(lt.x, 2, lt.y), Color.white, 5);
                for(float j=lt.y; j<rb.y; j+=0.25f)
                {
                    for(float k=lt.x; k<rb.x; k+=0.25f)
                    {
                        // Same mapping as GetNodeID but truncating instead of rounding. With st 8,
                        // k = -1.5 gives column -6 + 32 = 26.
                        int xt = (int)(k*4)+st*4;
                        int yt2 = (int)(j*4)+st*4;
                        int id = (yt2*line)+xt;
                        if(Nodes[id].path)
                        {
                            if(Placement.CheckSpecRoom(Nodes[id].pos + new Vector3(0.1f, 0, 0.1f), i))
                            {
                                tl.Add(id);
                            }
                        }
                    }
                }
                Placement.RoomsData tld = Placement.Rooms[i];
                tld.nodes = tl;
                Placement.Rooms[i] = tld;
            }
        }
        SetUnitsCollider(true);
        Globals.LogInfo("PrepareJob next at: " + Time.realtimeSinceStartup.ToString());
        // Holds the groups of up to four neighbours, indexed by their slot in t2 rather than by
        // direction. Slots with no walkable neighbour stay 0.
        int[] gr = new int[4];
        for (int i=0; i<Nodes.Count; i++)
        {
            p1 = Nodes[i].pos;
            yy = Mathf.FloorToInt(i / line);
            xx = i - (yy * line);
            List<int> t2 = new List<int>();
            if ((xx - 1) >= 0)
            {
                t2.Add((yy * line) + (xx - 1));
            }
            if ((xx + 1) <= (line - 1))
            {
                t2.Add((yy * line) + (xx + 1));
            }
            if ((yy - 1) >= 0)
            {
                t2.Add(((yy - 1) * line) + xx);
            }
            if ((yy + 1) <= (line - 1))
            {
                t2.Add(((yy + 1) * line) + xx);
            }
            if (Nodes[i].path)
            {
                if(Nodes[i].group == 0)
                {
                    for(int j=0; j<4; j++)
                    {
                        gr[j] = 0;
                    }
                    for (int j = 0; j < t2.Count; j++)
                    {
                        if (Nodes[t2[j]].path)
                        {
                            nt = Nodes[t2[j]];
                            gr[j] = nt.group;
                        }
                    }
                    // If any walkable neighbour already has a group, the node joins it and all
                    // such groups fuse. Otherwise it starts a new group.
                    if (gr[0] > 0 || gr[1] > 0 || gr[2] > 0 || gr[3] > 0)
                    {
                        MergeGroups(gr, i);
                    }
                    else
                    {
                        nt = Nodes[i];
                        // Group 0 means ungrouped, so numbering starts at 1; the lists grow when
                        // all are in use.
                        nt.group = GetEmptyGroup();
                        Nodes[i] = nt;
                        grouplist[nt.group].Add(i);
                    }
                }
                // Links go only from walkable nodes to walkable neighbours, each with weight 1.
                // Blocked nodes therefore keep empty connect lists, and the search never enters
                // them.
                for (int j = 0; j < t2.Count; j++)
                {
                    if (Nodes[t2[j]].path)
                    {
                        Nodes[i].connect.Add(t2[j]);
                        Nodes[i].dist.Add(1);
                    }
                }
            }
            if(Time.realtimeSinceStartup - yt > 0.05f)
            {
                yt = Time.realtimeSinceStartup;
                if(Application.isEditor) Debug.Log("yield at: " + i.ToString());
                yield return null;
            }
        }
        yield return null;
        float timeDiff = Time.realtimeSinceStartup - jobTime;
        if((timeDiff * 1000) > 50)
        {
            Debug.Log("Time: " + Mathf.Floor(timeDiff * 1000).ToString() + " ms");
        }
    }

    /// <summary>
    /// Relabels every node of group from as group to and moves their indices across, leaving from
    /// empty for GetEmptyGroup to reuse. It returns at once when from is empty or equals to, which
    /// covers the 0 slots MergeGroups passes, since grouplist[0] stays empty.
    /// </summary>
    void MoveGroup(int from, int to)
    {
        if (grouplist[from].Count == 0 || from == to) return;
        NodesData lt;
        for (int l = 0; l < grouplist[from].Count; l++)
        {
            lt = Nodes[grouplist[from][l]];
            lt.group = to;
            Nodes[grouplist[from][l]] = lt;
            grouplist[to].Add(grouplist[from][l]);
        }
        grouplist[from].Clear();
    }

    /// <summary>
    /// Fuses up to four neighbour groups into the one with most nodes, with ties going to the
    /// earlier slot, then adds node id to it. Example: g = {3, 0, 5, 0}, with group 3 at 10 nodes
    /// and group 5 at 40, picks slot 2. Group 3 moves into 5 and the 0 slots are skipped.
    /// </summary>
    void MergeGroups(int[] g, int id)
    {
        NodesData nt;
        if (grouplist[g[0]].Count >= grouplist[g[1]].Count && grouplist[g[0]].Count >= grouplist[g[2]].Count && grouplist[g[0]].Count >= grouplist[g[3]].Count)
        {
            MoveGroup(g[1], g[0]);
            MoveGroup(g[2], g[0]);
            MoveGroup(g[3], g[0]);
            nt = Nodes[id];
            nt.group = g[0];
            Nodes[id] = nt;
            grouplist[g[0]].Add(id);
        }
        else if (grouplist[g[1]].Count >= grouplist[g[0]].Count && grouplist[g[1]].Count >= grouplist[g[2]].Count && grouplist[g[1]].Count >= grouplist[g[3]].Count)
        {
            MoveGroup(g[0], g[1]);
            MoveGroup(g[2], g[1]);
            MoveGroup(g[3], g[1]);
            nt = Nodes[id];
            nt.group = g[1];
            Nodes[id] = nt;
            grouplist[g[1]].Add(id);
        }
        else if (grouplist[g[2]].Count >= grouplist[g[1]].Count && grouplist[g[2]].Count >= grouplist[g[0]].Count && grouplist[g[2]].Count >= grouplist[g[3]].Count)
        {
            MoveGroup(g[1], g[2]);
            MoveGroup(g[0], g[2]);
            MoveGroup(g[3], g[2]);
            nt = Nodes[id];
            nt.group = g[2];
            Nodes[id] = nt;
            grouplist[g[2]].Add(id);
        }
        else
        {
            MoveGroup(g[1], g[3]);
            MoveGroup(g[2], g[3]);
            MoveGroup(g[0], g[3]);
            nt = Nodes[id];
            nt.group = g[3];
            Nodes[id] = nt;
            grouplist[g[3]].Add(id);
        }
    }

    /// <summary>
    /// Adds a list when all groups are in use.
    /// </summary>
    int GetEmptyGroup()
    {
        // Scans from 1, so a list emptied by MoveGroup is reused before the array grows by one.
        for(int i=1; i<grouplist.Length; i++)
        {
            if(grouplist[i].Count == 0) return i;
        }
        Array.Resize(ref grouplist, grouplist.Length + 1);
        grouplist[grouplist.Length - 1] = new List<int>();
        return grouplist.Length - 1;
    }

    List<int> Heap = new List<int>();
    Vector3 p1, p2;
    bool showNodes = false;
    float keyHold;
    /// <summary>
    /// Holding 1 for half a second turns the node view on, and holding 0 turns it off. Releasing
    /// both resets the hold timer.
    /// </summary>
    void Update()
    {
        if(showNodes)
        {
            for(int i=0; i<Nodes.Count; i++)
            {
                if(Nodes[i].group > 0)
                {
                    Debug.DrawRay(Nodes[i].pos, Vector3.up * 0.5f, Color.HSVToRGB(0.0625f * Nodes[i].group, 1, 1));
                }
                for(int j=0; j<Nodes[i].connect.Count; j++)
                {
                    if(i != j)
                    {
                        p1 = Nodes[i].pos;
                        p2 = Nodes[Nodes[i].connect[j]].pos;
                    }
                }
            }
        }
        if (Input.GetKey(KeyCode.Alpha0))
        {
            if (keyHold < 0.5f)
            {
                keyHold += Time.deltaTime;
            }
            else
            {
                if (showNodes == true)
                {
                    showNodes = false;
                    Globals.LogInfo("showNodes: " + showNodes.ToString());
                }
            }
        }
        else if (Input.GetKey(KeyCode.Alpha1))
        {
            if (keyHold < 0.5f)
            {
                keyHold += Time.deltaTime;
            }
            else
            {
                if (showNodes == false)
                {
                    showNodes = true;
                    Globals.LogInfo("showNodes: " + showNodes.ToString());
                }
            }
        }
        else
        {
            keyHold = 0;
        }
    }

    /// <summary>
    /// Queues a search with no area limit. Run later delivers the path to the NPC or sp_ctrl
    /// component of by.
    /// </summary>
    public void Calculate(Vector3 from, Vector3 to, GameObject by = null)
    {
        int ta = GetNode(from);
        int tb = GetNode(to);
        JobData tl = new JobData();
        tl.from = from;
        tl.to = to;
        tl.by = by;
        tl.center = Vector2.zero;
        tl.range = 9999;
        Job.Add(tl);
    }

    public void CalculateArea(Vector3 from, Vector3 to, GameObject by, Vector2 center, float range)
    {
        // Both points are Vector2, so this is the XZ distance. A start outside the circle drops
        // the limit to 9999, because otherwise the search would skip the start's neighbours that
        // lie outside it.
        if(Vector3.Distance(new Vector2(from.x, from.z), center) > range)
        {
            range = 9999;
        }
        int ta = GetNode(from);
        int tb = GetNode(to);

        JobData tl = new JobData();
        tl.from = from;
        tl.to = to;
        tl.by = by;
        tl.center = center;
        tl.range = range;
        Job.Add(tl);
    }

    /// <summary>
    /// Sends the unit to a random point in the 3 by 3 square around it and keeps the search within
    /// radius 3 of its start. Returns false without queueing when no graph exists.
    /// </summary>
    public bool PathFind_Wander(GameObject go)
    {
        if(Nodes.Count > 0)
        {
            Vector2 c = new Vector2(go.transform.position.x, go.transform.position.z);
            float range = 3;
            Vector3 newpos = go.transform.position;
            // Takes up to ten samples. The loop stops at the first one Placement.CheckInRoom
            // reports as -1, and if none is, the tenth sample is used.
            for(int i=0; i<10; i++)
            {
                newpos.x = UnityEngine.Random.Range(c.x - range/2, c.x + range/2);
                newpos.z = UnityEngine.Random.Range(c.y - range/2, c.y + range/2);
                if(Placement.CheckInRoom(newpos, 1) == -1)
                {
                    break;
                }
            }
            CalculateArea(go.transform.position, newpos, go, c, range);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Snaps the position to the 0.25 grid and turns it into a flat index. Example: x = 1.13
    /// becomes 1.25, which gives column 5 + st * 4, or 37 when st is 8.
    /// </summary>
    int GetNodeID(Vector3 pos)
    {
        pos.x = Mathf.Round(pos.x * 4) / 4;
        pos.z = Mathf.Round(pos.z * 4) / 4;
        int xt = (int)(pos.x * 4) + st * 4;
        int yt = (int)(pos.z * 4) + st * 4;
        return (yt*line) + xt;
    }

    /// <summary>
    /// Works like PathFind_Wander but is centred on the world origin: the target is random within
    /// the 2 by 2 square there, and the search stays within radius 2 unless CalculateArea lifts the
    /// limit.
    /// </summary>
    public bool PathFind_HUB(GameObject go)
    {
        if(Nodes.Count > 0)
        {
            Vector2 c = Vector2.zero;
            float range = 2;
            Vector3 newpos = Vector3.zero;
            newpos.x = UnityEngine.Random.Range(c.x - range/2, c.x + range/2);
            newpos.z = UnityEngine.Random.Range(c.y - range/2, c.y + range/2);
            CalculateArea(go.transform.position, newpos, go, c, range);
            return true;
        }
        return false;
    }

    public bool PathFind(GameObject go, Vector3 pos, int roomId = -1)
    {
        Calculate(go.transform.position, pos, go);
        return true;
    }

    /// <summary>
    /// Picks a random node from the room's stored list as the target. Returns false when the graph
    /// is empty, roomId is out of range or the room has no nodes.
    /// </summary>
    public bool PathFindNodeByRoom(GameObject go, int roomId)
    {
        if(Nodes.Count > 0 && roomId > -1 && Placement.Rooms.Count > roomId && Placement.Rooms[roomId].nodes.Count > 0)
        {
            int i = Placement.Rooms[roomId].nodes[UnityEngine.Random.Range(0, Placement.Rooms[roomId].nodes.Count)];
            Vector3 pos = Nodes[i].pos;
            Calculate(go.transform.position, pos, go);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Scans every room node for the one closest to the object. Returns the object's own position
    /// when the room check fails or no node lies within 999.
    /// </summary>
    public Vector3 GetNearestNodePosByRoom(GameObject go, int roomId)
    {
        Vector3 pos = go.transform.position;
        if(Nodes.Count > 0 && roomId > -1 && Placement.Rooms.Count > roomId && Placement.Rooms[roomId].nodes.Count > 0)
        {   
            float tlast = 999;
            for(int i=0; i<Placement.Rooms[roomId].nodes.Count; i++)
            {
                float tnow = Vector3.Distance(go.transform.position, Nodes[Placement.Rooms[roomId].nodes[i]].pos);
                if(tlast > tnow)
                {
                    tlast = tnow;
                    pos = Nodes[Placement.Rooms[roomId].nodes[i]].pos;
                }
            }
        }
        return pos;    
    }

    public int GetNearestNodeZone(GameObject go)
    {
        return 0;
    }

    public bool PathFindNodeByZone(GameObject go, int zone)
    {
        return false;
    }

    public bool CheckNode(Vector3 pos)
    {
        for(int i=0; i<Nodes.Count; i++)
        {
            if(Vector3.Distance(Nodes[i].pos, pos) < 0.1f)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Finds the nearest walkable node to pos, optionally within one group. Returns -1 when none
    /// qualifies, including when every candidate is 999 or more away.
    /// </summary>
    int GetNode(Vector3 pos, int group = -1)
    {
        int id = -1;
        float minDist = 999;
        float tnow;
        for(int i=0; i<Nodes.Count; i++)
        {
            if(Nodes[i].path)
            {
                if(group == -1 || Nodes[i].group == group)
                {
                    tnow = Vector3.Distance(Nodes[i].pos, pos);
                    if(minDist > tnow)
                    {
                        minDist = tnow;
                        id = i;
                    }
                }
            }
        }
        return id;
    }

    /// <summary>
    /// Walks prev links from now back to init, then reverses them into start-to-goal positions.
    /// Returns an empty list if more than 999 steps are needed or a link is missing; a missing link
    /// is also drawn as a red line for 10 seconds.
    /// </summary>
    List<Vector3> FindPath(int now)
    {
        List<Vector3> rt = new List<Vector3>(){};
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        float pixelDistance = ray.origin.y;
        Vector3 pixelWorldPosition = ray.origin - ray.direction * pixelDistance;
        int num = 0, last = now;
        List<int> tl = new List<int>(){};
        tl.Add(now);
        while(now != init)
        {
            if(num < 999) num++;
            else
            {
                Debug.Log("ERROR");
                return rt;
            }
            now = Nodes[now].prev;
            if(now < 0)
            {
                Debug.LogError("Node 'prev' missing! Can't reach goal!");
                Debug.DrawLine(Nodes[last].pos, Nodes[init].pos, Color.red, 10);
                rt.Clear();
                return rt;
            }
            tl.Add(now);
        }
        tl.Reverse();
        for(int i=0; i<tl.Count; i++)
        {
            rt.Add(Nodes[tl[i]].pos);
        }
        return rt;
    }

    /// <summary>
    /// Lowers a node's cost and records where it came from, except that a cost of 999 is always
    /// written, which is how Run resets nodes. Example: at cost 5, an offer of 4 is taken, 6 is
    /// ignored and 999 overwrites.
    /// </summary>
    void SetNode(int id, float cost, int prev)
    {
        var tm = Nodes[id];
        if(tm.cost > cost || cost == 999)
        {
            tm.cost = cost;
            tm.prev = prev;
            Nodes[id] = tm;
        }
    }

    void SetNode(int id, bool done)
    {
        var tm = Nodes[id];
        tm.done = done;
        Nodes[id] = tm;
    }

    /// <summary>
    /// Serves Job front to back. Each search runs to completion inside one frame, and the loop goes
    /// straight to the next request, so the coroutine yields only when the queue is empty.
    /// </summary>
    IEnumerator Run()
    {
        int group = -1;
        while(true)
        {
            if(Job.Count > 0)
            {
                int ta = GetNode(Job[0].from);
                if(ta > -1) group = Nodes[ta].group;
                // The goal is looked for only in the start node's group, so it is the nearest node
                // the start can reach.
                int tb = GetNode(Job[0].to, group);
                if(ta > -1 && tb > -1)
                {
                    if(Vector3.Distance(Job[0].from, Nodes[ta].pos) > 1)
                    {
                        Debug.LogError("Start node far away!");
                        Debug.DrawLine(Job[0].from, Nodes[ta].pos, Color.red, 5);
                        Debug.DrawRay(Job[0].from, Vector3.up, Color.red, 5);
                    }
                    if(Vector3.Distance(Job[0].to, Nodes[tb].pos) > 1)
                    {
                        Debug.LogError("End node far away!");
                        Debug.DrawLine(Job[0].to, Nodes[tb].pos, Color.red, 5);
                        Debug.DrawRay(Job[0].to, Vector3.up, Color.red, 5);
                    }
                }
                
                if(ta > -1 && tb > -1 && Nodes[ta].group == Nodes[tb].group)
                {
                    float searchStart = Time.realtimeSinceStartup;
                    int tn;
                    bool skip;
                    List<Vector3> foundPath;
                    done = false;
                    Heap.Clear();
                    for(int i=0; i<Nodes.Count; i++)
                    {
                        SetNode(i, 999, -1);
                        SetNode(i, false);
                    }
                    init = ta;
                    Heap.Add(ta);
                    SetNode(ta, 0, -1);
                    float time = Time.realtimeSinceStartup;
                    // Nodes are taken from the front of Heap in the order they were added. With
                    // every link weight 1, this visits the start's region breadth first, so each
                    // reached node ends with its step count and a shortest prev link. The whole
                    // reachable region is covered, not just up to the goal.
                    while(Heap.Count > 0)
                    {
                        var now = Heap[0];
                        SetNode(now, true);
                        for(int i=0; i<Nodes[now].connect.Count; i++)
                        {
                            tn = Nodes[now].connect[i];
                            skip = false;
                            // With an area limit, neighbours outside the circle are never entered.
                            // A goal outside it is left without a prev link, and FindPath returns
                            // an empty list.
                            if(Job[0].range < 9999)
                            {
                                if(Vector2.Distance(new Vector2(Nodes[tn].pos.x, Nodes[tn].pos.z), Job[0].center) > Job[0].range)
                                {
                                    skip = true;
                                }
                            }
                            if(!skip && Nodes[tn].done == false)
                            {
                                SetNode(tn, Nodes[now].dist[i] + Nodes[now].cost, now);
                                if(Heap.IndexOf(tn) == -1)
                                {
                                    Heap.Add(tn);
                                }
                            }
                        }
                        Heap.RemoveAt(0);
                    }
                    done = true;
                    foundPath = FindPath(tb);
                    init = tb;
                    var timeDiff2 = Mathf.Floor((Time.realtimeSinceStartup - searchStart) * 1000);
                    if(timeDiff2 > 50)
                    {
                        Debug.Log("Time: " + timeDiff2 + " ms");
                    }
                    if(Job[0].by != null)
                    {
                        if(timeDiff2 > 20)
                        {
                            Debug.Log(("Send to: " + Job[0].by.name + " -> " + timeDiff2.ToString() + " ms"));
                        }
                        // An NPC component takes precedence over sp_ctrl when the requester has
                        // both. With neither, the path is dropped.
                        NPC n = Job[0].by.GetComponent<NPC>();
                        sp_ctrl s = Job[0].by.GetComponent<sp_ctrl>();
                        if(n)
                        {
                            n.ReceivePath(foundPath);
                        }
                        else if (s)
                        {
                            s.PathTestReceive(foundPath);
                        }
                    }
                    else
                    {
                        Debug.Log(("Send to: null"));
                    }
                }
                else
                {
                    // An NPC requester also gets a red line and a log of both nodes when both
                    // exist. An sp_ctrl requester gets just the empty path, and a null requester
                    // gets nothing.
                    if(Job[0].by != null)
                    {
                        NPC n = Job[0].by.GetComponent<NPC>();
                        sp_ctrl s = Job[0].by.GetComponent<sp_ctrl>();
                        List<Vector3> emptyPath = new List<Vector3>();
                        if(n)
                        {
                            if(ta > -1 && tb > -1)
                            {
                                UnityEngine.Debug.DrawLine(Nodes[ta].pos + (Vector3.up * 0.5f), Nodes[tb].pos + (Vector3.up * 0.5f), Color.red, 5);
                                Debug.Log("" + Job[0].by.name + " > From -> Node: " + ta.ToString() + ", g: " + Nodes[ta].group.ToString() + ", pos: " + Nodes[ta].pos.ToString()
                                + "\r\nTo -> Node: " + tb.ToString() + ", g: " + Nodes[tb].group.ToString() + ", pos: " + Nodes[tb].pos.ToString());
                            }
                            // An empty path is sent when start and goal lie in different groups
                            // or either has no node.
                            n.ReceivePath(emptyPath, "101");
                        }
                        else if (s)
                        {
                            s.PathTestReceive(emptyPath);
                        }
                    }
                }
                Job.RemoveAt(0);
            }
            else
            {
                yield return null;
            }
        }
    }
}
