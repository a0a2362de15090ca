/*
 * Manages the station's rooms and the interactive placement of objects, wall items, doors and new
 * room outlines. Rooms live in the static Rooms list as RoomsData structs: a closed outline whose
 * last point repeats the first, plus wall pieces, contents, build progress and a type. Because the
 * entries are structs, every change copies an entry out, edits it and writes it back. Update casts
 * the mouse onto the plane y = 1 and then branches into demolishing, object or wall-item
 * placement, or outline drawing (placement mode 1), which ends in CreateRoom. CreateRoom
 * straightens and orients the outline, builds walls under a "Room_<id>" object and ear-clips a
 * floor mesh. Construction advances Progress while builders are present, and ray crossing counts
 * decide which room the player and the station lights are in.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class Placement : MonoBehaviour
{
    /// <summary>
    /// Record of one placed door: its object, position and yaw, the id of its room (stored in
    /// wallId), and the two segment indices that PlaceObject passes as seg and seg+1.
    /// </summary>
    public struct DoorsData
    {
        public GameObject go;
        public Vector3 pos;
        public float angle;
        public int wallId;
        public int segA;
        public int segB;
    }

    /// <summary>
    /// Per-room record. vec is the closed outline with the first point repeated at the end, so n
    /// corners give n+1 entries and n wall segments. walls holds one Wall_seg per segment plus any
    /// "wall_extend" pieces from PlaceDoor, content holds placed objects including doors, Progress
    /// runs from 0 to 100, and Builder counts the active builders.
    /// </summary>
    public struct RoomsData
    {
        public int id;
        public List<Vector3> vec;
        public List<GameObject> obj;
        public List<GameObject> walls;
        public DoorsData door;
        public float Progress;
        public bool Lights;
        public int Builder;
        public int type;
        public GameObject owner;
        public List<int> nodes;
        public List<GameObject> content;
    }
    /// <summary>
    /// Shared by every instance and by the static helpers. Most methods take an index into this
    /// list, while id is the number in the "Room_&lt;id&gt;" object name. RemoveAt moves every
    /// later room down by one index.
    /// </summary>
    public static List<RoomsData> Rooms = new List<RoomsData>();
    /// <summary>
    /// Every placed door in every room; CheckDoor uses it to keep wall items 1.5 or more away from
    /// any door.
    /// </summary>
    public static List<DoorsData> Doors = new List<DoorsData>();

    /// <summary>
    /// Ghost preview built by SelectBuild. Only its Transform components survive, and its "Object"
    /// child is switched between layers 18 and 19 to show whether the spot is clear.
    /// </summary>
    private GameObject obj;
    /// <summary>
    /// 0 places free-standing objects on the floor plane; 1 places items snapped to a wall segment
    /// and is chosen when Buildable.BuildOnlyWall is set.
    /// </summary>
    private int buildType;
    private string buildName = "";
    /// <summary>
    /// Taken from Buildable.BuildOnStation. It makes the wall search accept every room, raises the
    /// gap to 1, turns the item a further 180 degrees and pushes it 0.45 along its forward axis.
    /// </summary>
    private bool buildFrame;
    private int buildRoomReq;
    Collider co;
    public Material Green;
    public Material Red;

    public GameObject placeDoor;

    /// <summary>
    /// Children of existing buildables that the selected object may snap onto; they are activated
    /// on selection and deactivated when build mode is cancelled.
    /// </summary>
    private List<Transform> snapToList = new List<Transform>();
    /// <summary>
    /// Full size of the preview's "collider" child; Update halves it to get the half extents for
    /// Physics.CheckBox.
    /// </summary>
    private Vector3 placeSize = new Vector3(0.5f, 0.5f, 0.5f);
    public GameObject placeSwitch;
    /// <summary>
    /// "Plan" child of this object; its first five children are the cursor markers for placement
    /// modes 1 to 5.
    /// </summary>
    private GameObject placePlan;

    private bool testMode = false;
    private GameObject Player;
    private float placeAngle = 0;
    private bool blocked;
    /// <summary>
    /// Starts true while blocked starts false, so the first build frame always differs and applies
    /// a layer to the new preview.
    /// </summary>
    private bool blocked_old = true;

    /// <summary>
    /// Two grid overlays that are shown only in placement mode 1; they follow the cursor, and their
    /// materials receive the cursor position as "_Cursor".
    /// </summary>
    public GameObject[] grids;
    public Material[] gridMats;
    /// <summary>
    /// Player position snapped to the 0.25 grid. Room membership is checked again only when this
    /// value changes, so floor creation sets it to (-100,-100,-100) and demolishing a room sets it
    /// to zero, either of which forces a new check.
    /// </summary>
    private Vector3 playerGridPos = Vector3.zero;

    public bool EnabledCtrl = true;

    float camShake = 0;

    /// <summary>
    /// Stays true until ResetPath first runs. After that, Update counts spawner down and spawns one
    /// NPC each time it runs out, then restarts it at a random whole number of seconds from 5 to 9.
    /// </summary>
    private bool spawnOnce = true;
    private float spawner = 5;

    public GameObject demolishMark;
    private GameObject demolishTarget;
    private float demolishDelay;
    /// <summary>
    /// Number of candidates to skip when several buildables lie within 0.5 of the cursor; Tab
    /// cycles it through 0, 1, 2 and 3.
    /// </summary>
    private int demolishOther = 0;
    /// <summary>
    /// Time Q or E has been held. For the first 0.5 s the preview turns at 45 degrees per second,
    /// and after that at 180.
    /// </summary>
    private float holdRotate;
    private float yOff = 0.05f;
    /// <summary>
    /// Cursor point of the last demolish search. A new search runs only after the cursor moves more
    /// than 0.1, and Tab resets this to zero to force one.
    /// </summary>
    private Vector3 iPosOld = Vector3.zero;
    private List<GameObject> Demolishables = new List<GameObject>();

    private bool canPlace = true;
    /// <summary>
    /// Index of the room this player is currently adding a builder to, or -1. Each increment of
    /// Builder is paired with exactly one decrement through this field.
    /// </summary>
    private int constructionRoomID = -1;
    private int inRoomOld = -1;
    private bool wallPlacement;
    private bool doorPlacement;
    private bool lampPlacement;
    private bool canPlaceOld = false;
    /// <summary>
    /// Corners clicked in placement mode 1, kept in step with wallSegObj (one preview segment per
    /// corner). The last segment is stretched to the cursor every frame.
    /// </summary>
    private List<Vector3> wallSegPos = new List<Vector3>();
    private List<GameObject> wallSegObj = new List<GameObject>();
    private Vector3 tV1;
    private Vector3 tV2;
    private RaycastHit hit;
    private List<Vector3> doors = new List<Vector3>();
    private List<Vector3> lamps = new List<Vector3>();
    private GameObject tGo;
    /// <summary>
    /// Index into Rooms of the room the player stands in, or -1 outside every room; it is static so
    /// other code can read it.
    /// </summary>
    public static int inRoom = -1;
    private BuildDissolve bd;
    private bool StationLightsCreated = false;
    public Material FloorMat;
    public Material FloorMat2;
    public Material CarpetMat;
    public Material CafeteriaFloor;
    public Material InRoomMat;
    public Material InRoomCeiling;
    public Material[] FloorTypes;
    /// <summary>
    /// Scratch points shared by the wall searches: the two ends of the current segment and the
    /// cursor projected onto it.
    /// </summary>
    private Vector3 p1;
    private Vector3 p2;
    private Vector3 p3;


    /// <summary>
    /// An object named "Teszt" runs in test mode, where CreateRoom builds floors with the
    /// debug-drawing PlaceFloor coroutine. Any other name takes the player from sp_ctrl and toggles
    /// fixed scene objects found by path.
    /// </summary>
    void Start()
    {
        placePlan = transform.Find("Plan").gameObject;
        placeAngle = 0;
        if (name == "Teszt")
        {
            testMode = true;
        }
        else
        {
            Player = sp_ctrl.CTRL.PlayerObj;
            GameObject.Find("station_temp1/Group002").gameObject.SetActive(false);
            GameObject.Find("PlacementTest").transform.Find("light_blocker1").gameObject.SetActive(true);
            GameObject.Find("PlacementTest").transform.Find("light_blocker2").gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Builds the two fixed rooms: an octagonal outer ring with id 100 and a plus-shaped inner room
    /// with id 101, both of type 0 and both set straight to full progress. Ids up to 999 mark
    /// station rooms, and several methods treat ids above 999 as rooms built by the player.
    /// </summary>
    public void CreateStation()
    {
        // Kör alakú állomás létrehozása
        float stationSize = 7.5f;
        float doorAdd = 3;
        float wallY = 1.75f;
        List<Vector3> tW = new List<Vector3>();
        Vector3 tp;
        float a;
        int vertexCount;
        // Corners sit half a step, about 22.5 degrees, off the axes. With radius 7.65 the first
        // corner is about (7.07, 2.93); rounded to the 0.25 grid that is (7.0, 3.0), and the 1.01
        // scale gives (7.07, 3.03).
        vertexCount = 8;
        stationSize = 7.65f;
        for (int i = 0; i < vertexCount; i++)
        {
            a = 6.28f / vertexCount * i;
            a += (6.28f / vertexCount) * 0.5f;
            tp = new Vector3(Mathf.Cos(a) * stationSize, wallY, Mathf.Sin(a) * stationSize);
            tp.x = Mathf.Round(tp.x / 0.25f) * 0.25f;
            tp.z = Mathf.Round(tp.z / 0.25f) * 0.25f;
            tp.x = tp.x * 1.01f;
            tp.z = tp.z * 1.01f;
            tW.Add(tp);
        }
        // Repeating the first corner closes the outline; every outline loop in this class relies
        // on that, which is why they stop at Count - 1.
        tW.Add(tW[0]);
        // Passing 100 makes it the room's id. ChangeRoom then sets progress to 100, which calls
        // RoomDone immediately.
        int roomIndex = CreateRoom(new List<Vector3>(tW), 0, 100);
        ChangeRoom(roomIndex, 100);
        StartCoroutine(PushWall(roomIndex));

        // Inner room: eight corners forming a plus shape whose arms are 2 wide (from -1 to 1) and
        // reach 2 from the centre, closed by repeating the first point.
        tW = new List<Vector3>();
        doorAdd = 2;
        stationSize = 1f;
        tW.Add(new Vector3(-doorAdd, wallY, stationSize));
        tW.Add(new Vector3(-stationSize, wallY, doorAdd));
        tW.Add(new Vector3(stationSize, wallY, doorAdd));
        tW.Add(new Vector3(doorAdd, wallY, stationSize));
        tW.Add(new Vector3(doorAdd, wallY, -stationSize));
        tW.Add(new Vector3(stationSize, wallY, -doorAdd));
        tW.Add(new Vector3(-stationSize, wallY, -doorAdd));
        tW.Add(new Vector3(-doorAdd, wallY, -stationSize));
        tW.Add(new Vector3(-doorAdd, wallY, stationSize));
        roomIndex = CreateRoom(new List<Vector3>(tW), 0, 101);
        ChangeRoom(roomIndex, 100);
    }

    IEnumerator PushWall(int id)
    {
        yield return new WaitForSeconds(0.5f);
    }

    /// <summary>
    /// Builds a 64 by 64 grid of points at 0.25 spacing, covering -8 to 7.75 on x and z at height
    /// 1, and passes the points to the Dijkstra component on "AIPath". Update calls it when R is
    /// pressed.
    /// </summary>
    void ResetPath()
    {
        List<Vector3> tV = new List<Vector3>(0);
        List<string> nV = new List<string>(0);
        List<string> linked = new List<string>(0);

        int size = 8;
        for (float y = -size; y < size; y += 0.25f)
        {
            for (float x = -size; x < size; x += 0.25f)
            {
                tV.Add(new Vector3(x, 1, y));
                nV.Add("z:0;r:0");
                linked.Add("");
            }
        }
        GameObject.Find("AIPath").GetComponent<Dijkstra>().Prepare(tV);
        // Only the first call starts NPC spawning and the welcome announcement; later calls only
        // rebuild the grid.
        if (spawnOnce)
        {
            spawnOnce = false;
            StartCoroutine(SpawnNPCs());
            StartCoroutine(WelcomeAnnouncement());
        }
    }

    /// <summary>
    /// Plays the chime, then the announcement, each after a 3 s wait.
    /// </summary>
    IEnumerator WelcomeAnnouncement()
    {
        yield return new WaitForSeconds(3);
        GameObject.Find("AudioTest_dingdong").GetComponent<AudioSource>().Play();
        yield return new WaitForSeconds(3);
        GameObject.Find("AudioTest_announ").GetComponent<AudioSource>().Play();
    }

    /// <summary>
    /// Same sequence with the second announcement; SetRoomValue starts it when a room becomes type
    /// 3 during play.
    /// </summary>
    IEnumerator CafeteriaAnnouncement()
    {
        yield return new WaitForSeconds(3);
        GameObject.Find("AudioTest_dingdong").GetComponent<AudioSource>().Play();
        yield return new WaitForSeconds(3);
        GameObject.Find("AudioTest_announ2").GetComponent<AudioSource>().Play();
    }

    IEnumerator SpawnNPCs()
    {
        yield return new WaitForSeconds(1f);
        Globals.SpawnDebugNPCs("passenger", 0);
    }

    /// <summary>
    /// Passing null cancels build mode and hides the snap points. Otherwise the chosen prefab is
    /// cloned into a preview that keeps only its Transform components and its "Object" and
    /// "collider" children, and the "Object" child is moved to layer 19 with colliders and shadows
    /// off. Demolish mode is left first.
    /// </summary>
    public void SelectBuild(GameObject go)
    {
        if (Globals.demolishMode)
        {
            Globals.demolishMode = false;
            demolishMark.SetActive(false);
            if (demolishTarget != null)
            {
                ChangeLayer(demolishTarget.transform.Find("Object"), 0);
                demolishTarget = null;
                Globals.InteractText(Vector3.zero, "");
            }
        }
        // Destroy takes effect only at the end of the frame, so obj still compares non-null just
        // below. When one preview replaces another the previous angle is therefore kept; it resets
        // to 0 only when nothing was selected before.
        if (Globals.buildMode && obj != null) Destroy(obj);
        if (go == null)
        {
            Globals.buildMode = false;
            for (int i = 0; i < snapToList.Count; i++)
            {
                snapToList[i].gameObject.SetActive(false);
            }
            return;
        }
        
        if (obj == null)
        {
            placeAngle = 0;
        }
        // While a placement mode is active, the selection stops here, after the old preview has
        // been removed.
        if (Globals.placementMode > 0) return;
        Globals.buildMode = true;
        buildName = go.name;
        buildType = 0;
        buildRoomReq = 0;
        buildFrame = go.GetComponent<Buildable>().BuildOnStation;
        snapToList.Clear();
        // SnapTo holds "name/child" pairs separated by ';'. For "A/slot;B/slot", every Buildable
        // named A or B contributes its direct children named "slot", and each one is activated.
        if (go.GetComponent<Buildable>().SnapTo.Length > 0)
        {
            string[] tL = go.GetComponent<Buildable>().SnapTo.Split(';');
            string roomS = "";
            string typeS = "";
            Buildable[] buildables = FindObjectsByType<Buildable>(FindObjectsSortMode.None);
            for (int s = 0; s < tL.Length; s++)
            {
                roomS = tL[s].Split('/')[0];
                typeS = tL[s].Split('/')[1];
                for (int i = 0; i < buildables.Length; i++)
                {
                    if (buildables[i].name == roomS)
                    {
                        for (int f = 0; f < buildables[i].transform.childCount; f++)
                        {
                            Transform tT = buildables[i].transform.GetChild(f);
                            if (tT.name == typeS)
                            {
                                snapToList.Add(tT);
                                tT.gameObject.SetActive(true);
                            }
                        }
                    }
                }
            }
        }
        if (go.GetComponent<Buildable>().BuildOnlyWall)
        {
            buildType = 1;
        }
        // The preview is an ordinary clone; the lines below strip its behaviour away.
        obj = Instantiate(go);
        // A prefab without a "collider" child cannot be previewed, so build mode is switched off
        // and an error is logged.
        if (!obj.transform.Find("collider"))
        {
            Globals.buildMode = false;
            buildName = "";
            buildType = 0;
            buildRoomReq = 0;
            Debug.LogError(go.name + " have not Collider!");
            return;
        }
        // The collider is disabled so the overlap test in Update does not hit the preview itself;
        // its local scale gives the box size.
        co = obj.transform.Find("collider").GetComponent<Collider>();
        co.enabled = false;
        placeSize = co.transform.localScale;
        // Every component whose type name contains "Transform" is kept, because a GameObject
        // cannot lose its Transform.
        Component[] cs = obj.GetComponents(typeof(Component));
        for (int i = 0; i < cs.Length; i++)
        {
            if (!cs[i].GetType().ToString().Contains("Transform"))
            {
                Destroy(cs[i]);
            }
        }
        // Because Destroy is deferred, childCount and the child indices stay valid for the whole
        // loop.
        for (int i = 0; i < obj.transform.childCount; i++)
        {
            GameObject tT = obj.transform.GetChild(i).gameObject;
            if (tT.name != "Object" && tT.name != "collider")
            {
                Destroy(tT);
            }
        }
        Transform gT;
        gT = obj.transform.Find("dirt_effect");
        if (gT)
        {
            gT.gameObject.SetActive(false);
        }
        gT = obj.transform.Find("interact");
        if (gT)
        {
            gT.gameObject.SetActive(false);
        }
        gT = obj.transform.Find("ready_effect");
        if (gT)
        {
            gT.gameObject.SetActive(false);
        }
        // Layer 19 is the layer Update uses for a blocked preview and 18 for a clear one; a
        // demolish target is also shown on 19.
        obj.layer = 19;
        ChangeLayer(obj.transform.Find("Object"), 19, true);
        obj.SetActive(Globals.buildMode);
        obj.transform.eulerAngles = new Vector3(0, placeAngle, 0);
    }
    /// <summary>
    /// Leaves build mode, turns on demolish mode and takes a snapshot of every Buildable in the
    /// scene. Objects built later are not demolishable until this runs again.
    /// </summary>
    public void SelectDemolish()
    {
        if (Globals.buildMode) SelectBuild(null);
        demolishOther = 0;
        Globals.demolishMode = true;
        demolishMark.SetActive(true);
        Demolishables.Clear();
        Buildable[] buildables = FindObjectsOfType<Buildable>();
        for (int i = 0; i < buildables.Length; i++)
        {
            Demolishables.Add(buildables[i].gameObject);
        }
    }

    /// <summary>
    /// set 1 forces the lights on, set 0 off, and any other value toggles them. Every content
    /// object whose name contains "light" in any case is updated through Buildable.ChangeActive and
    /// ItemType.IsOn, even when the state does not change. A negative room does nothing.
    /// </summary>
    public static void SwitchLight(int room, int set = -1)
    {
        if (room < 0) return;
        RoomsData tRD = Rooms[room];
        GameObject tGo;
        bool lightsOn = tRD.Lights;
        if (set == 1) lightsOn = true;
        else if (set == 0) lightsOn = false;
        else lightsOn = !lightsOn;
        bool change = lightsOn != tRD.Lights;
        for (int y = 0; y < Rooms[room].content.Count; y++)
        {
            tGo = Rooms[room].content[y];
            if (tGo.name.ToLower().Contains("light"))
            {
                tGo.GetComponent<Buildable>().ChangeActive(lightsOn);
                ItemType it = tGo.GetComponent<ItemType>();
                if (it)
                {
                    it.IsOn = lightsOn;
                }
            }
        }
        // Rooms holds structs, so the new flag takes effect only after the copy is written back
        // into the list.
        if(change)
        {
            tRD.Lights = lightsOn;
            Rooms[room] = tRD;
        }
    }

    /// <summary>
    /// Unregisters the colliders of the room's contents from Globals.Interactables, destroys the
    /// "Room_&lt;id&gt;" object with all of its children, removes the entry, and reapplies the
    /// station lights to suit the new layout.
    /// </summary>
    void RemoveRoom(int rIndex)
    {
        Transform tT;
        int count;
        for(count = 0; count < Rooms[rIndex].content.Count; count++)
        {
            tT = Rooms[rIndex].content[count].transform.Find("collider");
            if(tT)
            {
                Globals.Interactables.Remove(tT.GetComponent<Collider>());
            }
        }
        Destroy(GameObject.Find("Room_" + Rooms[rIndex].id).gameObject);
        Rooms.RemoveAt(rIndex);
        SetStationLights();
    }

    /// <summary>
    /// Steps in order: NPC spawning, release of interacted, the mouse-plane point, key shortcuts,
    /// then demolish, object or wall-item placement, outline drawing or construction input, room
    /// tracking, Construction, and the interact-text timer.
    /// </summary>
    void Update()
    {
        // Nothing below runs, Construction included, while not playing.
        if (!Globals.playing) return;

        if (!spawnOnce)
        {
            if (spawner > 0) spawner -= Time.deltaTime;
            else
            {
                spawner = Random.Range(5, 10);
                Globals.SpawnDebugNPCs("passenger", 1);
            }
        }
        // Handled before the EnabledCtrl check, so a release clears the flag even while controls
        // are off.
        if (Input.GetMouseButtonUp(0))
        {
            Globals.interacted = false;
        }
        // Everything below, room tracking and construction progress included, pauses while
        // EnabledCtrl is false.
        if (!EnabledCtrl) return;
        // Intersects the mouse ray with the plane y = 1. Dividing the direction by its y makes its
        // y equal 1, so stepping back origin.y - 1 along it lands at y = 1. A camera at y 11
        // looking straight down gives (0,1,0) times 10, ending at y 1; a horizontal ray divides by
        // zero.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        float fDist = (ray.origin.y - 1f);
        Vector3 vDir = ray.direction / ray.direction.y;
        Vector3 PointInPlane = ray.origin - vDir * fDist;
        // Taken unless Alpha1 was pressed this frame outside build mode. A right click in build
        // mode cancels the selection; otherwise R rebuilds the path grid.
        if (Globals.buildMode || !Input.GetKeyDown(KeyCode.Alpha1))
        {
            if (Globals.buildMode && Input.GetMouseButtonDown(1))
            {
                SelectBuild(null);
            }
            else if (Input.GetKeyDown(KeyCode.R))
            {
                ResetPath();
            }
        }
        // Demolish mode: the marker follows the cursor, the nearest buildables become candidates,
        // and holding the left button on a target removes it.
        if (Globals.demolishMode)
        {
            PointInPlane.y += 0.05f;
            // While the cursor is in the bottom 100 pixels of the screen, the marker is parked at
            // y -1000 out of sight.
            if (Input.mousePosition.y > 100f)
            {
                demolishMark.transform.position = PointInPlane;
            }
            else
            {
                demolishMark.transform.position = new Vector3(0, -1000, 0);
            }
            float dis;
            int pick = -1;
            // Tab cycles 0, 1, 2, 3, 0, and resetting iPosOld forces the search below to run this
            // frame.
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                demolishOther++;
                if (demolishOther > 3) demolishOther = 0;
                iPosOld = Vector3.zero;
            }
            int pickCount = demolishOther;
            // Walks Demolishables in order and compares horizontal distance. Each candidate within
            // 0.5 becomes pick, and the walk stops after skipping demolishOther candidates. With
            // demolishOther 2 and candidates only at indices 4 and 9, pick ends at 9, the last one
            // found.
            if (Vector3.Distance(iPosOld, PointInPlane) > 0.1f)
            {
                iPosOld = PointInPlane;
                Vector3 objPos;
                for (int i = 0; i < Demolishables.Count; i++)
                {
                    objPos = Demolishables[i].transform.position;
                    objPos.y = PointInPlane.y;
                    dis = Vector3.Distance(PointInPlane, objPos);
                    if (dis < 0.5f)
                    {
                        pick = i;
                        if (pickCount <= 0) break;
                        pickCount--;
                    }
                }
                // Swapping targets returns the old one to layer 0, moves the new one's "Object" to
                // layer 19 and labels it with its name.
                if (pick != -1)
                {
                    if (demolishTarget != Demolishables[pick])
                    {
                        if (demolishTarget != null)
                        {
                            ChangeLayer(demolishTarget.transform.Find("Object"), 0);
                        }
                        demolishTarget = Demolishables[pick];
                        ChangeLayer(demolishTarget.transform.Find("Object"), 19);
                        Globals.InteractText(PointInPlane, "<color=#f00>Lebont > " + demolishTarget.name + "</color>");
                    }
                }
                else
                {
                    if (demolishTarget != null)
                    {
                        ChangeLayer(demolishTarget.transform.Find("Object"), 0);
                        demolishTarget = null;
                        Globals.InteractText(Vector3.zero, "");
                    }
                }
            }
            // The left button must be held for a total of 1 s on a target. After removal the
            // target is cleared, so the next frame takes the else branch and resets the delay.
            if (demolishTarget != null && Input.GetMouseButton(0))
            {
                if (demolishDelay < 1)
                {
                    demolishDelay += Time.deltaTime;
                }
                else
                {
                    demolishOther = 0;
                    // A result above 0 drops the object from the candidates. A result of 2 also
                    // clears the room tracking, so the player's room is looked up again.
                    int removed = Globals.RemoveObject(demolishTarget);
                    if (removed > 0) Demolishables.Remove(demolishTarget);
                    if (removed == 2)
                    {
                        inRoom = -1;
                        inRoomOld = -1;
                        playerGridPos = Vector3.zero;
                    }
                    demolishTarget = null;
                    Globals.InteractText(Vector3.zero, "");
                    
                }
            }
            else
            {
                // Releasing after less than 0.5 s on a target shows a hint, and any frame without
                // the button held resets the timer.
                if (Input.GetMouseButtonUp(0) && demolishTarget != null)
                {
                    if (demolishDelay < 0.5f) sp_ctrl.CTRL.ShowCoInfo("Törléshez tarts hosszan a gombot!", 2);
                }
                demolishDelay = 0;
            }
        }
        else if (Globals.buildMode)
        {
            // Free placement: the preview follows the plane point raised by 0.05, and Q and E
            // rotate it.
            if (buildType == 0)
            {
                PointInPlane.y += 0.05f;
                if (Input.mousePosition.y > 100f)
                {
                    obj.transform.position = PointInPlane;
                }
                else
                {
                    obj.transform.position = new Vector3(0, -1000, 0);
                }
                // Without Shift, Q and E turn the preview smoothly. With Shift, a single press
                // steps 45 degrees and snaps to a multiple of 45: from 100, Shift+Q gives 55,
                // which rounds to 45, and Shift+E gives 145, which rounds to 135.
                if (!Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.Q))
                {
                    if (holdRotate < 0.5f)
                    {
                        holdRotate += Time.deltaTime;
                        placeAngle -= Time.deltaTime * 45;
                    }
                    else
                    {
                        placeAngle -= Time.deltaTime * 180;
                    }
                    if (Input.GetKeyDown(KeyCode.LeftShift))
                    {
                        placeAngle += -45;
                        placeAngle = Mathf.Round(placeAngle / 45) * 45;
                    }
                    // Keeps the angle at 0 or above; -10 becomes 350.
                    if (placeAngle < 0) placeAngle = 360 + placeAngle;
                    obj.transform.eulerAngles = new Vector3(0, placeAngle, 0);
                }
                else if (!Input.GetKey(KeyCode.LeftShift) && Input.GetKey(KeyCode.E))
                {
                    if (holdRotate < 0.5f)
                    {
                        holdRotate += Time.deltaTime;
                        placeAngle += Time.deltaTime * 45;
                    }
                    else
                    {
                        placeAngle += Time.deltaTime * 180;
                    }
                    // Wraps only above 359, so a value between 359 and 360 stays as it is.
                    if (placeAngle > 359) placeAngle -= 360;
                    obj.transform.eulerAngles = new Vector3(0, placeAngle, 0);
                }
                else if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.Q))
                {
                    placeAngle = placeAngle - 45;
                    placeAngle = Mathf.Round(placeAngle / 45) * 45;
                    if (placeAngle < 0) placeAngle = 360 + placeAngle;
                    obj.transform.eulerAngles = new Vector3(0, placeAngle, 0);
                }
                else if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.E))
                {
                    placeAngle += 45;
                    placeAngle = Mathf.Round(placeAngle / 45) * 45;
                    if (placeAngle > 359) placeAngle -= 360;
                    obj.transform.eulerAngles = new Vector3(0, placeAngle, 0);
                }
                else
                {
                    holdRotate = 0;
                }
                // Any snap point within 0.5 of the cursor overrides both position and angle; when
                // several qualify, the last in the list wins. placeAngle is copied so the overlap
                // box below matches the snapped rotation.
                if (snapToList.Count > 0)
                {
                    for (int s = 0; s < snapToList.Count; s++)
                    {
                        if (Vector3.Distance(snapToList[s].position, PointInPlane) < 0.5f)
                        {
                            Vector3 tPos = snapToList[s].position;
                            obj.transform.position = tPos;
                            obj.transform.eulerAngles = new Vector3(0, snapToList[s].eulerAngles.y, 0);
                            placeAngle = snapToList[s].eulerAngles.y;
                        }
                    }
                }
                // Tests a box centred on the collider child with half the preview size against
                // colliders in the default raycast layers; the preview's own collider was disabled
                // in SelectBuild.
                blocked = Physics.CheckBox(co.transform.position, placeSize / 2, Quaternion.Euler(0, placeAngle, 0));
                // Layers are changed only when the blocked state flips, so the recursive
                // ChangeLayer does not run every frame.
                if (blocked_old != blocked)
                {
                    blocked_old = blocked;
                    obj.layer = (blocked ? 19 : 18);
                    ChangeLayer(obj.transform.Find("Object"), (blocked ? 19 : 18), true);
                }
                if (!blocked && Input.GetMouseButtonDown(0))
                {
                    // A preview parked at y -1000 cannot be placed. The 0.04 drop undoes most of
                    // the 0.05 lift, and the object goes into the player's current room, or into
                    // no room when inRoom is -1.
                    if (obj.transform.position.y >= 0)
                    {
                        PlaceObject(inRoom, buildName, obj.transform.position - new Vector3(0, 0.04f, 0), obj.transform.eulerAngles.y, 1);
                    }
                }
            }
            else if (buildType == 1)
            {
                // Wall-item placement: the cursor is projected onto the nearest qualifying wall
                // segment, and the preview is oriented to face out from it.
                Vector3 pPos = PointInPlane;
                float itemAngle = 0f;
                int segID = 0;
                int iRoom = inRoom;
                // Doors search the walls of every room rather than only the room the player stands
                // in.
                if (buildName.StartsWith("Door"))
                {
                    iRoom = -1;
                }
                if (Vector3.Distance(iPosOld, PointInPlane) > 0.1f)
                {
                    iPosOld = PointInPlane;
                }
                // Gap 0.3 keeps items 0.3 away from segment corners; GetWallSegment raises it to 1
                // for frames.
                if (GetWallSegment(ref pPos, ref iRoom, ref segID, 0.3f))
                {
                    // Wall_seg pieces face along their segment (LookAt in CreateRoom), so adding
                    // 90 turns the item across the wall. A wall at yaw 350 gives 440, wrapped to
                    // 80; a frame gets another 180, making 620, wrapped to 260.
                    itemAngle = Rooms[iRoom].walls[segID].transform.eulerAngles.y;
                    itemAngle += 90;
                    // Only non-frame items snap to the 0.25 grid; frames keep the exact projected
                    // point.
                    if(!buildFrame)
                    {
                        pPos.x = Mathf.Round(pPos.x / 0.25f) * 0.25f;
                        pPos.z = Mathf.Round(pPos.z / 0.25f) * 0.25f;
                    }
                    else
                    {
                        itemAngle += 180;
                    }
                    if(itemAngle >= 360)
                    {
                        itemAngle -= 360;
                    }
                    obj.transform.position = pPos;
                    obj.transform.eulerAngles = new Vector3(0,itemAngle, 0);
                    if (buildFrame) obj.transform.Translate(new Vector3(0, 0, 0.45f));
                    // Places the item into the room whose wall was found. Setting interacted stops
                    // the same click from starting construction in the branch further down.
                    if (Input.GetMouseButtonDown(0))
                    {
                        PlaceObject(iRoom, buildName, obj.transform.position, itemAngle, 1, segID);
                        Globals.interacted = true;
                    }
                    blocked = false;
                }
                else
                {
                    // With no wall in reach, the preview floats 0.75 above the cursor plane and is
                    // shown as blocked.
                    if(Input.mousePosition.y > 100f)
                    {
                        obj.transform.position = PointInPlane + new Vector3(0, 0.75f, 0);
                    }
                    else
                    {
                        obj.transform.position = new Vector3(0, -1000, 0);
                    }
                    blocked = true;
                }
                if (blocked_old != blocked)
                {
                    blocked_old = blocked;
                    obj.layer = (blocked ? 19 : 18);
                    ChangeLayer(obj.transform.Find("Object"), (blocked ? 19 : 18));
                }
            }
        }
        // Reset every frame; the outline checks below may clear it.
        canPlace = true;
        // In any placement mode a right click removes the last outline point. With no points left
        // it leaves the mode, except in mode 2, which stays on.
        if (Globals.placementMode > 0 && Input.GetMouseButtonDown(1))
        {
            if(wallSegObj.Count > 0)
            {
                Destroy(wallSegObj[wallSegObj.Count - 1]);
                wallSegObj.RemoveAt(wallSegObj.Count - 1);
                wallSegPos.RemoveAt(wallSegPos.Count - 1);
            }
            else
            {
                wallSegObj.Clear();
                wallSegPos.Clear();
                if (Globals.placementMode != 2)
                {
                    ChangePlacement(0);
                }
            }
        }
        // Outline drawing: the cursor is snapped to the grid and constrained, and each click adds
        // a corner or closes the room.
        if (Globals.placementMode == 1)
        {
            grids[0].transform.position = PointInPlane + new Vector3(0, 0.03f, 0);
            grids[1].transform.position = PointInPlane + new Vector3(0, 0.03f, 0);
            gridMats[0].SetVector("_Cursor", PointInPlane);
            gridMats[1].SetVector("_Cursor", PointInPlane);
            Vector3 pPoint = PointInPlane;
            // Snaps to the 0.25 grid at height 1.75, the same wall height the station outline
            // uses. Grid values are exact in floating point, which lets the closing test below
            // compare points with ==.
            pPoint.x = Mathf.Round(PointInPlane.x * 4f) / 4f;
            pPoint.y = 1.75f;
            pPoint.z = Mathf.Round(PointInPlane.z * 4f) / 4f;
            // Constrains the new point to horizontal, vertical or exactly 45 degrees from the last
            // corner: the larger offset is kept and the other axis copied. From (0,0), a cursor at
            // (2,0.75) becomes (2,0), while (1.5,1.5) stays diagonal. The index relies on both
            // lists having the same length.
            if (wallSegPos.Count > 0)
            {
                Vector3 lastPos = wallSegPos[wallSegObj.Count - 1];
                if (Mathf.Abs(pPoint.x - lastPos.x) > Mathf.Abs(pPoint.z - lastPos.z))
                {
                    pPoint.z = lastPos.z;
                }
                else if (Mathf.Abs(pPoint.x - lastPos.x) != Mathf.Abs(pPoint.z - lastPos.z))
                {
                    pPoint.x = lastPos.x;
                }
                // The turn at the last corner is 180 minus the angle between the previous edge and
                // the new one, and it may not exceed 90. Going straight gives 0 and a right angle
                // gives 90, both allowed; doubling back at 45 degrees gives 135 and is refused.
                if(wallSegPos.Count >= 2)
                {
                    int prevIndex  = wallSegPos.Count - 2;
                    int lastIndex = wallSegPos.Count - 1;
                    float iAngle = 180 - Vector3.Angle(wallSegPos[prevIndex] - wallSegPos[lastIndex], pPoint - wallSegPos[lastIndex]);
                    if (iAngle > 90)
                    {
                        canPlace = false;
                    }
                }
            }
            if (Input.mousePosition.y > 100f)
            {
                placePlan.transform.position = pPoint;
            }
            else
            {
                placePlan.transform.position = new Vector3(0, -1000, 0);
            }
            // The point must lie inside a station room (id up to 999). Points inside a player room
            // or outside every room are refused.
            int roomIndex = CheckInRoom(pPoint);
            if (roomIndex < 0 || Rooms[roomIndex].id > 999) canPlace = false;
            // The last preview segment is aimed at the cursor and stretched to reach it. Its
            // colour is updated only when canPlace flips: translucent green or red, also used as
            // emissive.
            if (wallSegObj.Count > 0)
            {
                GameObject lastSeg = wallSegObj[wallSegObj.Count-1];
                lastSeg.transform.LookAt(pPoint);
                lastSeg.transform.localScale = new Vector3(1,1, Vector3.Distance(lastSeg.transform.position, pPoint));
                if (canPlaceOld != canPlace)
                {
                    canPlaceOld = canPlace;
                    Color oColor = (canPlace ? new Color(0, 0.5f, 0, 0.5f) : new Color(0.5f, 0, 0, 0.5f));
                    lastSeg.transform.Find("plan").GetComponent<Renderer>().material.color = oColor;
                    lastSeg.transform.Find("plan").GetComponent<Renderer>().material.SetColor("_EmissiveColor", oColor);
                }
            }
            // canI stays 0 to add a corner, becomes 1 when a room was created, and -1 when the
            // click is rejected.
            if (Input.GetMouseButtonDown(0) && canPlace && Input.mousePosition.y > 100f)
            {
                int canI = 0;
                // After four or more corners, clicking exactly the first corner appends it and
                // tries CreateRoom with type 1. On failure the appended point is removed and the
                // outline kept. Clicking any other existing corner is refused.
                if (canI == 0 && wallSegObj.Count >= 4)
                {
                    if (pPoint == wallSegObj[0].transform.position)
                    {
                        wallSegPos.Add(pPoint);
                        if (CreateRoom(new List<Vector3>(wallSegPos),1) > -1)
                        {
                            ChangePlacement(0);
                            canI = 1;
                        }
                        else
                        {
                            wallSegPos.RemoveAt(wallSegPos.Count - 1);
                            canI = -1;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < wallSegPos.Count; i++)
                        {
                            if (pPoint == wallSegPos[i])
                            {
                                canI = -1;
                                break;
                            }
                        }
                    }
                }
                if (canI == 0)
                {
                    // A Wall_seg clone with only its "plan" child visible serves as the preview
                    // segment for the new corner.
                    GameObject newSeg = (GameObject)Instantiate(Resources.Load("New/Wall_seg"));
                    newSeg.transform.Find("wall").gameObject.SetActive(false);
                    newSeg.transform.Find("build").gameObject.SetActive(false);
                    newSeg.transform.Find("edge1").gameObject.SetActive(false);
                    newSeg.transform.Find("edge2").gameObject.SetActive(false);
                    newSeg.transform.Find("plan").gameObject.SetActive(true);
                    newSeg.transform.position = pPoint;
                    wallSegObj.Add(newSeg);
                    wallSegPos.Add(pPoint);
                }
            }
        }
        else
        {
            // Outside outline drawing, holding the left button in an unfinished room adds this
            // player as a builder, provided the click did not just place an item.
            if(inRoom > -1)
            {
                if (Input.GetMouseButtonDown(0) && constructionRoomID == -1)
                {
                    if (!Globals.interacted)
                    {
                        // A room needs some content whose name starts with "Door" before building
                        // can start; otherwise a hint is shown.
                        if (Rooms[inRoom].Progress < 100)
                        {
                            bool doorOk = false;
                            for (int a = 0; a < Rooms[inRoom].content.Count; a++)
                            {
                                if (Rooms[inRoom].content[a].name.StartsWith("Door"))
                                {
                                    doorOk = true;
                                }
                            }
                            if (!doorOk)
                            {
                                sp_ctrl.CTRL.ShowCoInfo("Építés előtt helyezd el az ajtót", 3);
                            }
                            else
                            {
                                RoomsData tRD = Rooms[inRoom];
                                tRD.Builder++;
                                Rooms[inRoom] = tRD;
                                constructionRoomID = inRoom;
                            }
                        }
                    }
                }
                else if (Input.GetMouseButtonUp(0) && constructionRoomID > -1)
                {
                    // Releasing removes the builder from the room the player is in now; leaving a
                    // room while holding is handled in the room tracking below.
                    RoomsData tRD = Rooms[inRoom];
                    tRD.Builder--;
                    Rooms[inRoom] = tRD;
                    constructionRoomID = -1;
                }
            }
        }
        // Room tracking runs only when the player's snapped position changes.
        if (Globals.playing && Player != null)
        {
            // Adding 0.125 before rounding puts the cell borders on multiples of 0.25: any x
            // strictly between 0 and 0.25 maps to 0.25.
            Vector3 pPos = Player.transform.position + new Vector3(0.125f, 0, 0.125f);
            pPos.x = Mathf.Round(pPos.x / 0.25f) * 0.25f;
            pPos.z = Mathf.Round(pPos.z / 0.25f) * 0.25f;
            if (playerGridPos != pPos)
            {
                playerGridPos = pPos;
                // Uses the exact position, not the snapped one.
                inRoom = CheckInRoom(Player.transform.position);
                if (inRoomOld != inRoom)
                {
                    bool inCoffee = false;
                    if (inRoom > -1)
                    {
                        sp_ctrl.CTRL.ShowDevInfo(4, string.Format("Room id: {0} -> {1}", inRoom, Rooms[inRoom].id), 3);
                        // Type 2 rooms muffle the walking sound with the low-pass filter and
                        // switch off the reverb; every other place does the opposite.
                        if(Rooms[inRoom].type == 2)
                        {
                            inCoffee = true;
                        }
                    }
                    else
                    {
                        sp_ctrl.CTRL.ShowDevInfo(4, string.Format("Room id: <null>"), 3);
                    }
                    Player.transform.Find("walking").GetComponent<AudioLowPassFilter>().enabled = inCoffee;
                    Player.transform.Find("walking").GetComponent<AudioReverbFilter>().enabled = !inCoffee;
                    // Leaving all rooms cancels placement modes above 2, which need a room;
                    // entering any room cancels outline drawing.
                    if (inRoom == -1 && Globals.placementMode > 2)
                    {
                        ChangePlacement(0);
                    }
                    else if (inRoom > -1 && Globals.placementMode == 1)
                    {
                        ChangePlacement(0);
                    }
                    // For the room just left: hide its "inside" overlay, drop the builder this
                    // player added, and show the ceiling again if it is a finished player room.
                    if (inRoomOld > -1)
                    {
                        GameObject.Find("Room_" + Rooms[inRoomOld].id).transform.Find("inside").gameObject.SetActive(false);
                        if (constructionRoomID == inRoomOld)
                        {
                            RoomsData tRD = Rooms[inRoomOld];
                            tRD.Builder--;
                            Rooms[inRoomOld] = tRD;
                            constructionRoomID = -1;
                        }
                        Transform ceiling = GameObject.Find("Room_" + Rooms[inRoomOld].id).transform.Find("ceiling");
                        if (ceiling && Rooms[inRoomOld].id > 999 && Rooms[inRoomOld].Progress == 100)
                        {
                            ceiling.gameObject.SetActive(true);
                        }
                    }
                    inRoomOld = inRoom;
                    // Entering an unfinished room shows its "inside" overlay, and entering any
                    // room hides its ceiling so the player can see inside.
                    if (inRoom > -1 && Rooms[inRoom].Progress < 100)
                    {
                        GameObject.Find("Room_" + Rooms[inRoom].id).transform.Find("inside").gameObject.SetActive(true);
                    }
                    if (inRoom > -1)
                    {
                        Transform ceiling = GameObject.Find("Room_" + Rooms[inRoom].id).transform.Find("ceiling");
                        if (ceiling)
                        {
                            ceiling.gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
        // Construction and the interact-text timer run only on frames that got this far, that is
        // while playing with EnabledCtrl on.
        Construction();
        if (Globals.InteractDelay > 0)
        {
            Globals.InteractDelay -= Time.deltaTime;
            if (Globals.InteractDelay <= 0)
            {
                Globals.InteractText(Vector3.zero, "");
            }
        }
    }

    /// <summary>
    /// Editor helper: draws the overlap box as a red wire cube at the preview, raised 0.5 and
    /// scaled by this object's lossy scale.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (obj != null)
        {
            Matrix4x4 cubeTransform = Matrix4x4.TRS(obj.transform.position + new Vector3(0, 0.5f, 0), obj.transform.rotation, transform.lossyScale);
            Gizmos.color = Color.red;
            Gizmos.matrix = cubeTransform;
            Gizmos.DrawWireCube(Vector3.zero, placeSize);
        }
    }

    /// <summary>
    /// Legacy overload. segStart gets the segment start. A match needs a projected point more
    /// than 0.5 from both corners, within 0.5 of the cursor raised by 0.75, and away from doors.
    /// </summary>
    bool GetWallSegment(ref Vector3 pos, ref int roomIndex, ref Vector3 segStart)
    {
        // Returns the first segment in room order that passes, not the nearest one.
        for (int i = 0; i < Rooms.Count; i++)
        {
            for (int r = 0; r < Rooms[i].vec.Count - 1; r++)
            {
                p1 = Rooms[i].vec[r];
                p2 = Rooms[i].vec[r + 1];
                p3 = NearestPointOnFiniteLine(p1, p2, pos + new Vector3(0, 0.75f, 0));
                p3.x = Mathf.Round(p3.x * 4f) / 4f;
                p3.z = Mathf.Round(p3.z * 4f) / 4f;
                if (Vector3.Distance(p3, p1) > 0.5f && Vector3.Distance(p3, p2) > 0.5f && Vector3.Distance(p3, pos + new Vector3(0, 0.75f, 0)) < 0.5f && !CheckDoor(pos + new Vector3(0, 0.75f, 0)))
                {
                    roomIndex = i;
                    pos = p3;
                    segStart = p1;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the "wall_&lt;r&gt;" child of "Room_&lt;id&gt;" for the first segment whose
    /// projected point is within 0.5 of pos and more than 0.1 from both corners, or null. Only
    /// original wall pieces are found this way, never "wall_extend" copies.
    /// </summary>
    GameObject GetWall(Vector3 pos)
    {
        for (int i = 0; i < Rooms.Count; i++)
        {
            for (int r = 0; r < Rooms[i].vec.Count - 1; r++)
            {
                p1 = Rooms[i].vec[r];
                p2 = Rooms[i].vec[r + 1];
                p3 = NearestPointOnFiniteLine(p1, p2, pos + new Vector3(0, 0.75f, 0));
                p3.x = Mathf.Round(p3.x * 4f) / 4f;
                p3.z = Mathf.Round(p3.z * 4f) / 4f;
                if (Vector3.Distance(p3, p1) > 0.1f && Vector3.Distance(p3, p2) > 0.1f && Vector3.Distance(p3, pos) < 0.5f)
                {
                    return GameObject.Find("Room_" + Rooms[i].id + "/wall_" + r).gameObject;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Finds the nearest wall segment for a wall item. Only rooms with type above 0 are searched,
    /// unless roomIndex restricts the search. Frames search every room and use a gap of 1.
    /// </summary>
    bool GetWallSegment(ref Vector3 pos, ref int roomIndex, ref int seg, float gap = 0.5f)
    {
        // Placement mode 5 widens the search to every room.
        if (Globals.placementMode == 5) roomIndex = -1;
        if (buildFrame) gap = 1;
        for (int i = 0; i < Rooms.Count; i++)
        {
            // && binds before ||, so frames pass this test for every room whatever its type or
            // roomIndex. Other items need a type above 0, plus roomIndex -1 or a match.
            if ((roomIndex == -1 || i == roomIndex) && Rooms[i].type > 0 || buildFrame)
            {
                for (int r = 0; r < Rooms[i].vec.Count - 1; r++)
                {
                    p1 = Rooms[i].vec[r];
                    p2 = Rooms[i].vec[r + 1];
                    p3 = NearestPointOnFiniteLine(p1, p2, pos + new Vector3(0, 0.75f, 0));
                    // The projected point must lie more than gap from both corners and within gap
                    // of the cursor raised by 0.75. With gap 0.3 on a segment 3 long, only hits
                    // between 0.3 and 2.7 along it count.
                    if (Vector3.Distance(p3, p1) > gap && Vector3.Distance(p3, p2) > gap && Vector3.Distance(p3, pos + new Vector3(0, 0.75f, 0)) < gap)
                    {
                        // A frame is refused outright when an item of the same name in that room
                        // is within 2 times the gap (2 for frames); the search does not move on to
                        // other walls.
                        if (buildFrame)
                        {
                            for(int wj = 0; wj < Rooms[i].content.Count; wj++)
                            {
                                if(Rooms[i].content[wj].name.Equals(buildName) && Vector3.Distance(p3, Rooms[i].content[wj].transform.position) < gap * 2)
                                {
                                    return false;
                                }
                            }
                            roomIndex = i;
                            pos = p3;
                            seg = r;
                            return true;
                        }
                        else if(!CheckDoor(pos + new Vector3(0, 0.75f, 0)))
                        {
                            // Non-frame items are refused within 1.5 of any door, and the search
                            // then continues with the next segment.
                            roomIndex = i;
                            pos = p3;
                            seg = r;
                            return true;
                        }
                        
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Takes a room id, not an index. Swaps the floor to FloorMat2, activates each content's
    /// BuildDissolve ready group and hides the "inside" overlay.
    /// </summary>
    void RoomDone(int id)
    {
        GameObject.Find("Room_" +id).transform.Find("floor").GetComponent<Renderer>().material = FloorMat2;
        int i = GetRoomIndex(id);
        RoomsData tRD = Rooms[i];
        for (int t = 0; t < tRD.content.Count; t++)
        {
            bd = tRD.content[t].GetComponent<BuildDissolve>();
            if (bd != null && bd.readyGroup != null) bd.readyGroup.SetActive(true);
        }
        GameObject.Find("Room_" + id).transform.Find("inside").gameObject.SetActive(false);
    }

    /// <summary>
    /// Progress rises by 25 per second per builder: one builder takes a room from 0 to 100 in 4 s,
    /// two builders in 2 s.
    /// </summary>
    void Construction()
    {
        for(int i = 0; i < Rooms.Count; i++)
        {
            if(Rooms[i].Builder > 0)
            {
                RoomsData tRD = Rooms[i];
                // The room is copied out first and written back below, after its objects have been
                // updated.
                tRD.Progress += Time.deltaTime * 25 * Rooms[i].Builder;
                if (tRD.Progress >= 100)
                {
                    tRD.Progress = 100;
                    tRD.Builder = 0;
                    // At 100 the builders are cleared, so the later mouse release finds
                    // constructionRoomID at -1 and does not decrement again.
                    if (constructionRoomID == i) constructionRoomID = -1;
                    RoomDone(Rooms[i].id);
                }
                // Contents are checked for BuildDissolve before use.
                for (int cc = 0; cc < tRD.content.Count; cc++)
                {
                    bd = tRD.content[cc].GetComponent<BuildDissolve>();
                    if (bd)
                    {
                        tRD.content[cc].GetComponent<BuildDissolve>().Progress(tRD.Progress);
                    }
                }
                for (int cc = 0; cc < tRD.walls.Count; cc++)
                {
                    // Every wall piece, extensions included, is expected to carry a BuildDissolve.
                    tRD.walls[cc].GetComponent<BuildDissolve>().Progress(tRD.Progress);
                }
                Rooms[i] = tRD;
            }
        }
    }
    /// <summary>
    /// Doors of a room are allowed only while the room's progress is 0. They occupy seg and seg+1
    /// and return null. Other objects, and doors outside any room, are loaded from Resources/New
    /// and, when rIndex is -1, are left outside any room.
    /// </summary>
    public GameObject PlaceObject(int rIndex, string oname, Vector3 pos, float angle, int active, int seg = 0)
    {
        // Doors inside a room go to PlaceDoor, which splits the wall at the door.
        if(oname.StartsWith("Door") && rIndex > -1)
        {
            if (Rooms[rIndex].Progress == 0)
            {
                PlaceDoor(rIndex, oname, seg, seg+1, pos, angle);
            }
            else
            {
                sp_ctrl.CTRL.ShowCoInfo("Építés alatt álló szoba nem bővíthető", 3);
            }
            return null;
        }
        else
        {
            GameObject go;
            // Prefabs are looked up by name under Resources/New.
            Object ob = Resources.Load("New/" + oname);
            
            if (ob == null)
            {
                Debug.Log(oname + " not found !");
                return null;
            }
            else
            {
                go = (GameObject)Instantiate(ob);
                // Renaming drops the "(Clone)" suffix, so later checks by name ("Door", "light",
                // buildName) match the prefab name.
                go.name = oname;
                go.transform.position = pos;
                go.transform.eulerAngles = new Vector3(0, angle, 0);
                Transform tT = go.transform.Find("collider");
                if (tT)
                {
                    Buildable build = go.GetComponent<Buildable>();
                    // Only Usable buildables become interactable; a Solarpanel's own Buildable.Start registers it.
                    if (build && build.Usable && oname != "Solarpanel")
                    {
                        Globals.Interactables.Add(tT.GetComponent<Collider>());
                    }
                }
            }
            // Room objects are parented under "Room_<id>", tagged with the room id when they carry
            // an ItemType, and added to the room's contents.
            if (rIndex > -1)
            {
                PlaceInRoom(go, Rooms[rIndex].id);
                ItemType itType = go.GetComponent<ItemType>();
                if(itType)
                {
                    itType.RoomId = Rooms[rIndex].id;
                }
                else
                {
                    Debug.Log(go.name + " ItemType not found!");
                }
                RoomsData tRD = Rooms[rIndex];
                tRD.content.Add(go);
                Rooms[rIndex] = tRD;
            }
            return go;
        }
    }

    /// <summary>
    /// Sets a room's "type" or "lights" value and writes the copied struct back. Any other key logs
    /// an error and stores nothing.
    /// </summary>
    public void SetRoomValue(int rIndex, string data, int value)
    {
        RoomsData tRD = Rooms[rIndex];
        if (data == "type")
        {
            // Seeding Unity's shared generator with the room id makes the type 2 colour the same
            // for a given id each time; it also resets the sequence for later Random calls
            // anywhere.
            Random.InitState(tRD.id);
            // Types 0 and 1 show the wall frames and hide the solid wall renderer; types 2 and
            // above do the opposite.
            if (value <= 1)
            {
                for (int r = 0; r < Rooms[rIndex].walls.Count; r++)
                {
                    Rooms[rIndex].walls[r].transform.Find("wall").GetComponent<Renderer>().enabled = false;
                    Rooms[rIndex].walls[r].transform.Find("wallframe").gameObject.SetActive(true);
                }
            }
            else
            {
                for (int r = 0; r < Rooms[rIndex].walls.Count; r++)
                {
                    Rooms[rIndex].walls[r].transform.Find("wall").GetComponent<Renderer>().enabled = true;
                    Rooms[rIndex].walls[r].transform.Find("wallframe").gameObject.SetActive(false);
                }
            }
            // Type 2 uses a random hue at saturation 0.4 and value 0.9 for the wall trim and the
            // floor, and switches doors named exactly "Door" to their ready_2 variant.
            if (value == 2)
            {
                Color tRand;
                tRand = Random.ColorHSV(0f, 1f, 0.4f, 0.4f, 0.9f, 0.9f);
                for (int r = 0; r < tRD.walls.Count; r++)
                {
                    tRD.walls[r].transform.Find("design").gameObject.SetActive(true);
                    tRD.walls[r].transform.Find("bottom").gameObject.SetActive(true);
                    tRD.walls[r].transform.Find("bottom").GetComponent<Renderer>().material.SetColor("_BaseColor", tRand);
                }
                Renderer tFloor = GameObject.Find("Room_" + tRD.id + "/floor").GetComponent<MeshRenderer>();
                tFloor.material = FloorTypes[0];
                tFloor.material.SetColor("_BaseColor", tRand);
                for (int i = 0; i < tRD.content.Count; i++)
                {
                    if (tRD.content[i].name == "Door")
                    {
                        tRD.content[i].transform.Find("Object/ready_old").gameObject.SetActive(false);
                        tRD.content[i].transform.Find("Object/ready_2").gameObject.SetActive(true);
                    }
                }
            }
            else if (value == 3)
            {
                // Type 3 uses a fixed warm colour, the second floor material and ready_3 doors,
                // and plays the cafeteria announcement during play.
                Color tRand;
                tRand = new Color(1f, 0.75f, 0.5f);
                for (int r = 0; r < tRD.walls.Count; r++)
                {
                    tRD.walls[r].transform.Find("design").gameObject.SetActive(true);
                    tRD.walls[r].transform.Find("bottom").gameObject.SetActive(true);
                    tRD.walls[r].transform.Find("bottom").GetComponent<Renderer>().material.SetColor("_BaseColor", tRand);
                }
                Renderer tFloor = GameObject.Find("Room_" + tRD.id).transform.Find("floor").GetComponent<MeshRenderer>();
                tFloor.material = FloorTypes[1];
                tFloor.material.SetColor("_BaseColor", tRand);
                if (Globals.playing) StartCoroutine(CafeteriaAnnouncement());
                for (int i = 0; i < tRD.content.Count; i++)
                {
                    if (tRD.content[i].name == "Door")
                    {
                        tRD.content[i].transform.Find("Object/ready_old").gameObject.SetActive(false);
                        tRD.content[i].transform.Find("Object/ready_3").gameObject.SetActive(true);
                    }
                }
            }
            else if (value == 4)
            {
                Color tRand;
                tRand = new Color(0.4f, 0.5f, 0.6f);
                for (int r = 0; r < tRD.walls.Count; r++)
                {
                    tRD.walls[r].transform.Find("design").gameObject.SetActive(true);
                    tRD.walls[r].transform.Find("bottom").gameObject.SetActive(true);
                    tRD.walls[r].transform.Find("bottom").GetComponent<Renderer>().material.SetColor("_BaseColor", tRand);
                }
                Renderer tFloor = GameObject.Find("Room_" + tRD.id).transform.Find("floor").GetComponent<MeshRenderer>();
                tFloor.material = FloorTypes[2];
                tFloor.material.SetColor("_BaseColor", tRand);
                for (int i = 0; i < tRD.content.Count; i++)
                {
                    if (tRD.content[i].name == "Door")
                    {
                        tRD.content[i].transform.Find("Object/ready_old").gameObject.SetActive(false);
                        tRD.content[i].transform.Find("Object/ready_3").gameObject.SetActive(true);
                    }
                }
            }
            else
            {
                // Any other type removes the trim, restores the grey FloorMat2 floor and returns
                // doors to ready_old with their variants' rotations zeroed.
                for (int r = 0; r < tRD.walls.Count; r++)
                {
                    tRD.walls[r].transform.Find("design").gameObject.SetActive(false);
                    tRD.walls[r].transform.Find("bottom").gameObject.SetActive(false);
                }
                Renderer tFloor = GameObject.Find("Room_" + tRD.id).transform.Find("floor").GetComponent<MeshRenderer>();
                tFloor.material = FloorMat2;
                tFloor.material.SetColor("_BaseColor", Color.gray);
                for (int i = 0; i < tRD.content.Count; i++)
                {
                    if (tRD.content[i].name == "Door")
                    {
                        tRD.content[i].transform.Find("Object/ready_old").gameObject.SetActive(true);
                        tRD.content[i].transform.Find("Object/ready_2").gameObject.SetActive(false);
                        tRD.content[i].transform.Find("Object/ready_3").gameObject.SetActive(false);
                        tRD.content[i].transform.Find("Object/ready_2").localEulerAngles = Vector3.zero;
                        tRD.content[i].transform.Find("Object/ready_3").localEulerAngles = Vector3.zero;
                    }
                }
            }
            tRD.type = value;
        }
        else if(data == "lights")
        {
            // Only the stored flag changes here; SwitchLight updates the light objects themselves.
            tRD.Lights = (value == 1 ? true : false);
        }
        else
        {
            Debug.LogError("SetRoomValue unknown data type: " + data);
            return;
        }
        Rooms[rIndex] = tRD;
    }

    /// <summary>
    /// Linear search from room id to list index; returns -1 when no room has that id.
    /// </summary>
    public static int GetRoomIndex(int id)
    {
        for (int i = 0; i < Rooms.Count; i++)
        {
            if (Rooms[i].id == id) return i;
        }
        return -1;
    }
    /// <summary>
    /// First finished room of the given type, or -1.
    /// </summary>
    public static int GetRoomByType(int type)
    {
        for (int i = 0; i < Rooms.Count; i++)
        {
            if (Rooms[i].Progress == 100 && Rooms[i].type == type)
            {
                return i;
            }
        }
        return -1;
    }
    /// <summary>
    /// Builds a room from a closed outline and returns its index in Rooms, or -1 when no floor
    /// could be made. The list passed in is edited and stored, which is why callers pass a copy.
    /// </summary>
    public int CreateRoom(List<Vector3> vec, int type, int roomID = -1)
    {
        int iA;
        int iB;
        int iC;

        // An existing room with this id is returned as it is, without building anything.
        for (int i = 0; i < Rooms.Count; i++)
        {
            if (Rooms[i].id == roomID)
            {
                Debug.Log(string.Format("Room with id:{0} exist!", roomID));
                return i;
            }
        }

        // Removes straight corners. Indices wrap over the n distinct corners, so each corner is
        // tested with both neighbours. For (0,0),(1,0),(2,0),(2,2),(0,2),(0,0), the corner (1,0)
        // has an angle of exactly 0 and is dropped. Removing corner 0 also rewrites the closing
        // copy.
        for (int i = 0; i < vec.Count - 1; i++)
        {
            iA = i;
            iB = i + 1;
            iC = i + 2;
            if (iA >= vec.Count - 1) iA -= vec.Count - 1;
            if (iB >= vec.Count - 1) iB -= vec.Count - 1;
            if (iC >= vec.Count - 1) iC -= vec.Count - 1;

            placeAngle = 180 - Vector3.Angle(vec[iA] - vec[iB], vec[iC] - vec[iB]);
            if (placeAngle == 0)
            {
                vec.RemoveAt(iB);
                if (iB == 0) vec[vec.Count - 1] = vec[0];
                // Restarts the scan after a removal, because the indices have shifted; the loop's
                // increment brings i back to 0.
                i = -1;
            }
        }

        // Orients the outline consistently before walls and floor are built.
        SetClockwise(ref vec);

        // Without a given id, a random one from 1000 to 9998 is drawn, which marks the room as
        // player-built.
        int rnd = Random.Range(1000, 9999);
        if (roomID > -1) rnd = roomID;
        GameObject roomObj = new GameObject();
        roomObj.name = "Room_" + rnd;
        List<GameObject> tLW = new List<GameObject>();
        // One Wall_seg per segment: placed at the start corner, turned toward the end and scaled
        // on z to the segment length, then named wall_<i> for GetWall.
        for (int i = 0; i < vec.Count - 1; i++)
        {
            iA = i;
            iB = i + 1;
            if (iB >= vec.Count) iB = 0;
            GameObject piece = (GameObject)Instantiate(Resources.Load("New/Wall_seg"));
            piece.transform.position = vec[iA];
            piece.transform.name = "wall_" + i;
            piece.transform.LookAt(vec[iB]);
            piece.transform.localScale = new Vector3(1, 1, Vector3.Distance(vec[iA], vec[iB]));
            tLW.Add(piece);
            piece.transform.Find("wall").gameObject.SetActive(true);
            piece.transform.SetParent(roomObj.transform);
            // Tests the roomID argument, not the final id, so rooms created with the default -1
            // also take this branch. Frames: a 5-long wall gets floor(5/1.6) = 3 frames, each
            // scaled 1/3 and centred at 1/6, 1/2 and 5/6 along the piece.
            if(roomID <= 999)
            {
                int fCount = Mathf.FloorToInt(Vector3.Distance(vec[iA], vec[iB]) / 1.6f);
                if (fCount < 1) fCount = 1;
                float fScale = 1f / fCount;
                GameObject fo = piece.transform.Find("wallframe").gameObject;
                piece = fo;
                for (int f = 0; f < fCount; f++)
                {
                    if (f > 0)
                    {
                        piece = Instantiate(fo);
                        piece.name = "wallframe";
                        piece.transform.SetParent(fo.transform.parent);
                        piece.transform.localEulerAngles = fo.transform.localEulerAngles;
                    }
                    piece.transform.localScale = new Vector3(1, fScale, 1);
                    piece.transform.localPosition = new Vector3(0, 0, (fScale * 0.5f) + (f * fScale));
                }
            }
            else
            {
                piece.transform.Find("wall").GetComponent<Renderer>().enabled = true;
                piece.transform.Find("wallframe").gameObject.SetActive(false);
            }
            // A column is placed at every corner.
            piece = (GameObject)Instantiate(Resources.Load("New/Wall_column"));
            piece.transform.position = vec[iA];
            piece.transform.name = "column_" + i;
            piece.transform.SetParent(roomObj.transform);
        }
        // The test object builds its floor in a coroutine with its own parent object, so only
        // other instances can fail here.
        if (name == "Teszt")
        {
            StartCoroutine(PlaceFloor(vec));
        }
        else
        {
            // The floor mesh needs the wall group "Room_<id>" to exist already, because
            // PlaceFloor2 finds it by name. When triangulation fails, it is tried once more on the
            // outline started a corner later; if that fails too, the walls are removed, -1 is
            // returned and the room is not added.
            if(!PlaceFloor2(vec, type, rnd))
            {
                List<Vector3> tempVec = new List<Vector3>();
                for(iA=1; iA < vec.Count; iA++)
                {
                    tempVec.Add(vec[iA]);
                }
                tempVec.Add(vec[1]);
                if (!PlaceFloor2(tempVec, type, rnd))
                {
                    Debug.Log("Floor creation issues! Double fail!");
                    Destroy(roomObj);
                    return -1;
                }
            }
        }
        // The outline preview segments are destroyed once the room exists; ChangePlacement(0)
        // below clears the lists.
        for (int i = 0; i < wallSegObj.Count; i++)
        {
            Destroy(wallSegObj[i]);
        }
        // A placeholder is added and then replaced, so the new room's index is Rooms.Count - 1.
        Rooms.Add(new RoomsData());
        RoomsData tRD = new RoomsData();
        tRD.id = rnd;
        // vec and walls are lists, so the stored room shares them with this method.
        tRD.vec = vec;
        tRD.obj = new List<GameObject>();
        tRD.walls = tLW;
        tRD.Progress = 0;
        tRD.content = new List<GameObject>();
        tRD.Builder = 0;
        tRD.type = type;
        tRD.door = new DoorsData();
        tRD.Lights = false;
        tRD.owner = null;
        tRD.nodes = new List<int>();
        Rooms[Rooms.Count - 1] = tRD;
        // The outer ring is lowered 0.01 and loses its ceiling; the inner room loses both its
        // ceiling and its floor.
        if (rnd == 100)
        {
            GameObject.Find("Room_" + rnd).gameObject.transform.Translate(Vector3.down * 0.01f);
            StartCoroutine(PushWall(rnd));
            GameObject.Find("Room_" + rnd + "/ceiling").gameObject.SetActive(false);
        }
        else if (rnd == 101)
        {
            GameObject.Find("Room_" + rnd + "/ceiling").gameObject.SetActive(false);
            GameObject.Find("Room_" + rnd + "/floor").gameObject.SetActive(false);
        }
        if (Globals.placementMode == 1) ChangePlacement(0);
        SetStationLights();
        return Rooms.Count - 1;
    }

    /// <summary>
    /// On the first call it creates the ring lights. On every call it hides each light that stands
    /// inside a player room and gives the others a new random pale colour.
    /// </summary>
    public void SetStationLights()
    {
        Transform sL = GameObject.Find("StationLight").gameObject.transform;
        GameObject light1;
        // 24 clones of the first child of "StationLight": 12 at radius 6.1 and 12 at 3.1, all at
        // height 2.65 and offset half a step, about 15 degrees.
        if (!StationLightsCreated)
        {
            StationLightsCreated = true;
            int vertexCount;
            float a;
            vertexCount = 12;
            float stationSize = 6.1f;
            float statiopnHeight = 2.65f;
            Vector3 tp;
            for (int i = 0; i < vertexCount; i++)
            {
                a = 6.28f / vertexCount * i;
                a += (6.28f / vertexCount) * 0.5f;
                tp = new Vector3(Mathf.Cos(a) * stationSize, statiopnHeight, Mathf.Sin(a) * stationSize);
                GameObject tGo = Instantiate(sL.transform.GetChild(0).gameObject);
                tGo.transform.SetParent(sL);
                tGo.transform.position = tp;
                tGo.name = "Light";
            }
            stationSize = 3.1f;
            for (int i = 0; i < vertexCount; i++)
            {
                a = 6.28f / vertexCount * i;
                a += (6.28f / vertexCount) * 0.5f;
                tp = new Vector3(Mathf.Cos(a) * stationSize, statiopnHeight, Mathf.Sin(a) * stationSize);
                GameObject tGo = Instantiate(sL.transform.GetChild(0).gameObject);
                tGo.transform.SetParent(sL);
                tGo.transform.position = tp;
                tGo.name = "Light";
            }
        }
        // Starts at 1 so the template child is left alone.
        for (int i = 1; i < sL.childCount; i++)
        {
            light1 = sL.GetChild(i).gameObject;
            int rId = CheckInRoom(light1.transform.position);
            // CheckInRoom returns the last matching room, and player rooms are added after the
            // station rooms, so a light inside a player room resolves to that room.
            if (Rooms[rId].id > 999)
            {
                light1.SetActive(false);
            }
            else
            {
                // Saturation 0.1 keeps the random hue close to white.
                light1.GetComponent<Light>().color = Color.HSVToRGB(Random.Range(0f, 1f), 0.1f, 1f);
                light1.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Sets progress directly, updates every dissolve effect and calls RoomDone at 100 or more;
    /// Builder is not touched.
    /// </summary>
    public void ChangeRoom(int index, int progress)
    {
        RoomsData tRD = Rooms[index];
        tRD.Progress = progress;
        Rooms[index] = tRD;
        for (int i = 0; i < tRD.content.Count;i++)
        {
            if (tRD.content[i].GetComponent<BuildDissolve>() != null)
            {
                tRD.content[i].GetComponent<BuildDissolve>().Progress(tRD.Progress);
            }
        }
        for (int i = 0; i < tRD.walls.Count; i++)
        {
            tRD.walls[i].GetComponent<BuildDissolve>().Progress(tRD.Progress);
        }
        if(progress >= 100)
        {
            RoomDone(Rooms[index].id);
        }
    }

    /// <summary>
    /// Even-odd test: counts how many outline edges a segment from the point 1000 units toward +z
    /// crosses, and an odd count means inside.
    /// </summary>
    bool CheckPointInArea(Vector3 pos, List<Vector3> lines)
    {
        // A random nudge of up to 0.05 makes it unlikely that the test segment passes exactly
        // through a corner, where a crossing could be counted twice or not at all. Points closer
        // than that to an edge may get different answers on different calls.
        pos.x += Random.Range(-0.05f, 0.05f);
        pos.z += Random.Range(-0.05f, 0.05f);
        Vector2 point = new Vector2(pos.x, pos.z + 1000);
        Vector2 point2 = new Vector2(pos.x, pos.z);
        Vector2 a;
        Vector2 a2;
        int count = 0;

        for (int i = 0; i < lines.Count - 1; i++)
        {
            a = new Vector2(lines[i].x, lines[i].z);
            a2 = new Vector2(lines[i + 1].x, lines[i + 1].z);
            if (FasterLineSegmentIntersection(point, point2, a, a2))
            {
                count++;
            }
        }
        if (count % 2 == 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// True when the segment pa-pb crosses any outline edge in the xz plane.
    /// </summary>
    bool CheckLines(Vector3 pa, Vector3 pb, List<Vector3> lines)
    {
        Vector2 point = new Vector2(pa.x, pa.z);
        Vector2 point2 = new Vector2(pb.x, pb.z);
        Vector2 a;
        Vector2 a2;
        for (int i = 0; i < lines.Count - 1; i++)
        {
            a = new Vector2(lines[i].x, lines[i].z);
            a2 = new Vector2(lines[i + 1].x, lines[i + 1].z);
            if (FasterLineSegmentIntersection(point, point2, a, a2))
            {
                return true;
            }
        }
        return false;
    }



    /// <summary>
    /// Reverses the list when the outline turns mostly counterclockwise seen from above with x
    /// right and z up, and returns false in that case, true otherwise. Reversing a closed list
    /// keeps first and last equal.
    /// </summary>
    bool SetClockwise(ref List<Vector3> vec)
    {
        int i = 0;
        // Each of the four cases is a left turn between axis moves: +z then -x, -z then +x, -x
        // then -z, +x then +z. They score +1; every other triple, straight or diagonal ones
        // included, scores -1. A closed list of n+1 points yields n-1 triples.
        for (int i2 = 0; i2 < vec.Count - 2; i2++)
        {
            if (vec[i2 + 1].z > vec[i2].z && vec[i2 + 2].x < vec[i2 + 1].x)
            {
                i++;
            }
            else if (vec[i2 + 1].z < vec[i2].z && vec[i2 + 2].x > vec[i2 + 1].x)
            {
                i++;
            }
            else if (vec[i2 + 1].x < vec[i2].x && vec[i2 + 2].z < vec[i2 + 1].z)
            {
                i++;
            }
            else if (vec[i2 + 1].x > vec[i2].x && vec[i2 + 2].z > vec[i2 + 1].z)
            {
                i++;
            }
            else
            {
                i--;
            }
        }
        if (i >= 0)
        {
            vec.Reverse();
            return false;
        }
        return true;
    }

    /// <summary>
    /// Test-mode version of PlaceFloor2 that pauses and draws each tried triangle, pulls triangle
    /// corners 0.1 inward, and after a failure retries with the outline started one corner later.
    /// </summary>
    IEnumerator PlaceFloor(List<Vector3> vec)
    {
        Mesh mesh = new Mesh();
        int[] trianglesArray = new int[0];
        if (testMode) Debug.Log("<color=#fa0>Folytatólagos pontok ellenőrzése, és ismétlődő pont kihagyása!</color>");
        SetClockwise(ref vec);
        Vector3[] vertexArray = new Vector3[vec.Count - 1];
        Vector2[] uvArray = new Vector2[vec.Count - 1];
        Vector3[] p;
        Vector3 cMiddle;

        for (int i = 0; i < vertexArray.Length; i++)
        {
            vertexArray[i] = vec[i];
            uvArray[i] = new Vector2(vec[i].x, vec[i].z);
        }
        List<Vector3> all = new List<Vector3>();
        for (int i = 0; i < vec.Count; i++)
        {
            all.Add(vec[i]);
        }
        if (testMode) yield return new WaitForSeconds(2f);
        trianglesArray = new int[(vertexArray.Length - 2) * 3];
        int tid = 0;
        List<int> vlst = new List<int>();
        for (int i = 0; i < vertexArray.Length; i++)
        {
            vlst.Add(i);
        }
        int vId = 0;
        int count = 0;
        // Allows at most 100 tries; a corner removed per accepted triangle means n corners need
        // n-2 successes.
        while (count < 100 && vlst.Count > 2)
        {
            count++;
            if (vId >= vlst.Count) vId = 0;
            int v1 = vlst[vId];
            int v2;
            if (vId + 1 < vlst.Count) v2 = vlst[vId + 1];
            else v2 = vlst[vId + 1 - vlst.Count];
            int v3;
            if (vId + 2 < vlst.Count) v3 = vlst[vId + 2];
            else v3 = vlst[vId + 2 - vlst.Count];
            cMiddle = vertexArray[v1];
            cMiddle += vertexArray[v2];
            cMiddle += vertexArray[v3];
            cMiddle /= 3;
            p = new Vector3[3];
            if (testMode) Debug.DrawRay(cMiddle, Vector3.up, Color.magenta, 1f);
            p[0] = vertexArray[v1];
            p[1] = vertexArray[v2];
            p[2] = vertexArray[v3];
            Vector3 dir = (cMiddle - p[0]).normalized;
            p[0] += dir * 0.1f;
            dir = (cMiddle - p[1]).normalized;
            p[1] += dir * 0.1f;
            dir = (cMiddle - p[2]).normalized;
            p[2] += dir * 0.1f;
            if (CheckPointInArea(cMiddle, all))
            {
                bool ok = true;
                if (CheckLines(p[0], p[1], all))
                {
                    if (testMode) Debug.DrawLine(p[0], p[1], Color.blue, 1f);
                    ok = false;
                }
                else
                {
                    if (testMode) Debug.DrawLine(p[0], p[1], Color.green, 1f);
                }
                if (CheckLines(p[1], p[2], all))
                {
                    if (testMode) Debug.DrawLine(p[1], p[2], Color.blue, 1f);
                    ok = false;
                }
                else
                {
                    if (testMode) Debug.DrawLine(p[1], p[2], Color.green, 1f);
                }
                if (CheckLines(p[2], p[0], all))
                {
                    if (testMode) Debug.DrawLine(p[2], p[0], Color.blue, 1f);
                    ok = false;
                }
                else
                {
                    if (testMode) Debug.DrawLine(p[2], p[0], Color.green, 1f);
                }
                if (testMode) yield return new WaitForSeconds(1f);
                if (ok)
                {
                    trianglesArray[tid] = v1;
                    tid++;
                    trianglesArray[tid] = v2;
                    tid++;
                    trianglesArray[tid] = v3;
                    tid++;
                    vlst.Remove(v2);
                }
                else
                {
                    vId++;
                }
            }
            else
            {
                if (testMode) Debug.Log("Point out of area!");
                if (testMode) Debug.DrawLine(p[0], p[1], Color.red, 1f);
                if (testMode) Debug.DrawLine(p[1], p[2], Color.red, 1f);
                if (testMode) Debug.DrawLine(p[2], p[0], Color.red, 1f);
                if (testMode) Debug.DrawRay(cMiddle, Vector3.up, Color.yellow, 1f);
                if (vlst.Count > 3)
                {
                    if (testMode) Debug.Log("OUT -> Next");
                    yield return new WaitForSeconds(1f);
                    vId++;
                }
                else
                {
                    Debug.Log("OUT -> Error");
                    yield return new WaitForSeconds(1f);
                    count = 100;
                }
            }
            DrawTris(trianglesArray, vertexArray);
        }
        // count reaches 100 either from too many tries or from an outside centroid with only three
        // corners left.
        if (count > 99)
        {
            if (testMode)
            {
                Debug.Log("LOT OF CALC - Try another..");
                yield return new WaitForSeconds(1f);
                List<Vector3> roomV = new List<Vector3>(vec);
                Vector3 cutV = roomV[1];
                roomV.RemoveAt(0);
                roomV.Add(cutV);
                StartCoroutine(PlaceFloor(roomV));
            }
            else
            {
                Debug.Log("Triangulation error!");
            }
            yield break;
        }

        mesh.vertices = vertexArray;
        mesh.uv = uvArray;
        mesh.triangles = trianglesArray;
        mesh.RecalculateNormals();

        // The floor gets a new parent named after the current room count instead of being placed
        // under the wall group.
        GameObject goO = new GameObject();
        goO.name = "Room_" + Rooms.Count;
        GameObject goC = new GameObject("floor", typeof(MeshFilter), typeof(MeshRenderer));
        MeshFilter filter = goC.GetComponent<MeshFilter>();
        filter.mesh = mesh;
        filter.mesh.Optimize();
        MeshRenderer mr = goC.GetComponent<MeshRenderer>();
        mr.material = FloorMat;
        mr.shadowCastingMode = ShadowCastingMode.Off;
        goC.transform.position = new Vector3(0, -0.73f, 0);
        goC.transform.SetParent(goO.transform);
        GameObject goI = Instantiate(goC);
        goI.name = "inside";
        goI.transform.position += new Vector3(0, 0.01f, 0);
        goI.GetComponent<Renderer>().material = InRoomMat;
        goI.SetActive(false);
        goI.transform.SetParent(goO.transform);
        GameObject goIC = Instantiate(goC);
        goIC.name = "ceiling";
        goIC.transform.position += new Vector3(0, 1.42f, 0);
        goIC.GetComponent<Renderer>().material = InRoomCeiling;
        goIC.SetActive(true);
        goIC.transform.SetParent(goO.transform);
        playerGridPos = new Vector3(-100, -100, -100);
    }

    /// <summary>
    /// Ear clipping over the outline without its closing copy. vlst holds the corners still in
    /// play; at vId three consecutive ones form a candidate. The candidate is accepted when its
    /// centroid lies inside and its sides cross no outline edge, and the middle corner is then
    /// removed. A square A,B,C,D yields A,B,C, then A,C,D.
    /// </summary>
    bool PlaceFloor2(List<Vector3> vec, int type, int roomID)
    {
        Mesh mesh = new Mesh();
        int[] trianglesArray = new int[0];
        // The closing copy is left out, so a room with n corners has n vertices and needs n-2
        // triangles.
        Vector3[] vertexArray = new Vector3[vec.Count - 1];
        Vector2[] uvArray = new Vector2[vec.Count - 1];
        Vector3[] p;
        Vector3 cMiddle;

        for (int i = 0; i < vertexArray.Length; i++)
        {
            vertexArray[i] = vec[i];
            uvArray[i] = new Vector2(vec[i].x, vec[i].z);
        }
        List<Vector3> all = new List<Vector3>();
        for (int i = 0; i < vec.Count; i++)
        {
            all.Add(vec[i]);
        }
        // Sized for exactly n-2 triangles, the count a simple polygon with n corners splits into.
        trianglesArray = new int[(vertexArray.Length - 2) * 3];
        int tid = 0;
        List<int> vlst = new List<int>();
        for (int i = 0; i < vertexArray.Length; i++)
        {
            vlst.Add(i);
        }
        int vId = 0;
        int count = 0;
        // Fails after 100 tries. A rejected candidate moves vId on, and vId wraps to 0 at the end
        // of the list.
        while (count < 100 && vlst.Count > 2)
        {
            count++;
            if (vId >= vlst.Count) vId = 0;
            int v1 = vlst[vId];
            int v2;
            if (vId + 1 < vlst.Count) v2 = vlst[vId + 1];
            else v2 = vlst[vId + 1 - vlst.Count];
            int v3;
            if (vId + 2 < vlst.Count) v3 = vlst[vId + 2];
            else v3 = vlst[vId + 2 - vlst.Count];
            cMiddle = vertexArray[v1];
            cMiddle += vertexArray[v2];
            cMiddle += vertexArray[v3];
            cMiddle /= 3;
            p = new Vector3[3];
            p[0] = vertexArray[v1];
            p[1] = vertexArray[v2];
            p[2] = vertexArray[v3];
            // Pulling each corner 0.01 toward the centroid keeps sides that start on outline
            // corners from counting as crossings of the edges that meet there.
            Vector3 dir = (cMiddle - p[0]).normalized;
            p[0] += dir * 0.01f;
            dir = (cMiddle - p[1]).normalized;
            p[1] += dir * 0.01f;
            dir = (cMiddle - p[2]).normalized;
            p[2] += dir * 0.01f;
            // The centroid test rejects triangles outside the outline, as at a concave corner.
            if (CheckPointInArea(cMiddle, all))
            {
                bool ok = true;
                if (CheckLines(p[0], p[1], all))
                {
                    ok = false;
                }
                if (CheckLines(p[1], p[2], all))
                {
                    ok = false;
                }
                if (CheckLines(p[2], p[0], all))
                {
                    ok = false;
                }
                // Removing the middle corner cuts the accepted ear off, and vId stays put so the
                // next candidate starts from the same corner.
                if (ok)
                {
                    trianglesArray[tid] = v1;
                    tid++;
                    trianglesArray[tid] = v2;
                    tid++;
                    trianglesArray[tid] = v3;
                    tid++;
                    vlst.Remove(v2);
                }
                else
                {
                    vId++;
                }
            }
            else
            {
                // With only three corners left and the centroid outside, no ear can be found, so
                // the loop is ended as a failure.
                if (vlst.Count > 3)
                {
                    vId++;
                }
                else
                {
                    count = 100;
                }
            }
        }
        if (count > 99)
        {
            Debug.Log("Triangulation error!");
            return false;
        }

        // UVs are the world x and z, so floor textures tile in world units.
        mesh.vertices = vertexArray;
        mesh.uv = uvArray;
        mesh.triangles = trianglesArray;
        mesh.RecalculateNormals();
        
        GameObject goC = new GameObject("floor", typeof(MeshFilter), typeof(MeshRenderer));
        MeshFilter filter = goC.GetComponent<MeshFilter>();
        filter.mesh = mesh;
        filter.mesh.Optimize();
        MeshRenderer mr = goC.GetComponent<MeshRenderer>();
        mr.material = FloorMat;
        mr.shadowCastingMode = ShadowCastingMode.Off;
        // Outline corners sit at y 1.75, so type 0 floors end at 1.01 and other floors at 1.02.
        if (type == 0)
        {
            goC.transform.position = new Vector3(0, -0.74f, 0);
        }
        else
        {
            goC.transform.position = new Vector3(0, -0.73f, 0);
        }
        // The BoxCollider is added after the mesh is assigned, so it takes the mesh's bounds.
        goC.layer = 9;
        goC.AddComponent<BoxCollider>();
        // The "inside" overlay is a hidden clone 0.01 higher with the InRoomMat material; Update
        // shows it while the player is in an unfinished room.
        GameObject goI = Instantiate(goC);
        goI.name = "inside";
        goI.transform.position += new Vector3(0, 0.01f, 0);
        goI.GetComponent<Renderer>().material = InRoomMat;
        goI.SetActive(false);
        GameObject goO;
        // The wall group created by CreateRoom must already exist under this name.
        goO = GameObject.Find("Room_" + roomID); 
        goC.transform.SetParent(goO.transform);
        goI.transform.SetParent(goO.transform);
        // Only type 1 rooms, the ones drawn by the player, get a ceiling, placed 1.3 above the
        // floor.
        if (type == 1)
        {
            GameObject goIC = Instantiate(goC);
            goIC.name = "ceiling";
            goIC.transform.position += new Vector3(0, 1.3f, 0);
            goIC.GetComponent<Renderer>().material = InRoomCeiling;
            goIC.SetActive(true);
            goIC.transform.SetParent(goO.transform);
        }
        playerGridPos = new Vector3(-100, -100, -100);
        return true;
    }

    /// <summary>
    /// Debug drawing of every triangle for 2 s.
    /// </summary>
    void DrawTris(int[] tris, Vector3[] vert)
    {
        for (int i = 0; i < tris.Length; i += 3)
        {
            Debug.DrawLine(vert[tris[i]], vert[tris[i + 1]], Color.white, 2f);
            Debug.DrawLine(vert[tris[i + 1]], vert[tris[i + 2]], Color.white, 2f);
            Debug.DrawLine(vert[tris[i + 2]], vert[tris[i]], Color.white, 2f);
        }
    }

    /// <summary>
    /// Parents an object under the "Room_&lt;id&gt;" group.
    /// </summary>
    void PlaceInRoom(GameObject go, int roomId)
    {
        GameObject room = GameObject.Find("Room_" + roomId);
        go.transform.SetParent(room.transform);
    }
    /// <summary>
    /// Creates the door, records it in Doors and in the room, then cuts a 1-wide gap into the wall
    /// piece under it.
    /// </summary>
    public void PlaceDoor(int rIndex, string oname, int segA, int segB, Vector3 pos, float ang)
    {
        int roomId = Rooms[rIndex].id;
        GameObject door = (GameObject)Instantiate(Resources.Load("New/" + oname));
        door.transform.position = pos;
        door.name = oname;
        door.transform.eulerAngles = new Vector3(0, ang, 0);
        PlaceInRoom(door, roomId);
        DoorsData doorData = new DoorsData();
        doorData.go = door;
        doorData.pos = pos;
        doorData.angle = ang;
        doorData.wallId = roomId;
        doorData.segA = segA;
        doorData.segB = segB;
        Doors.Add(doorData);
        // obj and content are lists, so adding through a copied struct still changes the stored
        // room.
        Rooms[rIndex].obj.Add(door);
        RoomsData tRD = Rooms[rIndex];
        tRD.content.Add(door);
        tRD.door = doorData;
        Rooms[rIndex] = tRD;

        // A Wall_seg's z scale equals its length, measured from its start corner.
        GameObject go_1 = GetWall(pos);
        float scaleZ = go_1.transform.localScale.z;
        // The first part now ends 0.5 before the door. On a wall 4 long with the door 1.5 from the
        // start, w1 is 1.0, and 4 - 1 - 1 leaves 2 for the extension.
        float w1 = Vector3.Distance(go_1.transform.position, pos) - 0.5f;
        go_1.transform.localScale = new Vector3(1, 1, w1);
        scaleZ -= w1;
        scaleZ -= 1;
        if(scaleZ > 0)
        {
            // The extension is a copy of the piece that starts 0.5 past the door, here at 2.0, and
            // is 2 long, so it ends at the original 4. It is added to walls so construction
            // reveals it too.
            GameObject cWall = Instantiate(go_1);
            cWall.transform.position = pos + (cWall.transform.forward * 0.5f);
            cWall.name = "wall_extend";
            cWall.transform.localScale = new Vector3(1, 1, scaleZ);
            PlaceInRoom(cWall, roomId);
            Rooms[rIndex].walls.Add(cWall);
        }
        // A door exactly 0.5 from the start leaves no first part, so the piece is hidden.
        if(w1 == 0)
        {
            go_1.SetActive(false);
        }
    }

    /// <summary>
    /// Switches placement modes: 0 none, 1 outline drawing, and markers for modes 2 to 5. Any
    /// preview is destroyed first, even when the switch is then refused.
    /// </summary>
    public void ChangePlacement(int mode)
    {
        if (obj != null)
        {
            Destroy(obj);
        }
        // Leaving the placement modes discards the unfinished outline and its preview segments.
        if(mode == 0 && wallSegObj.Count > 0)
        {
            for (int i = 0; i < wallSegObj.Count; i++)
            {
                Destroy(wallSegObj[i]);
            }
            wallSegObj.Clear();
            wallSegPos.Clear();
        }
        // Going from one nonzero mode to another is ignored; mode 0 has to come between them.
        if (mode > 0 && Globals.placementMode > 0) return;
        // Outlines cannot be started inside a player room, and modes above 2 need one.
        if (mode == 1)
        {
            int tR = inRoom;
            if (tR > -1 && Rooms[tR].id > 999)
            {
                sp_ctrl.CTRL.ShowCoInfo(string.Format("Can't build room in another room! ({0})", Rooms[tR].id), 3);
                return;
            }
        }
        else if(mode > 2)
        {
            if (inRoom == -1 || Rooms[inRoom].id <= 999)
            {
                sp_ctrl.CTRL.ShowCoInfo(string.Format("Can't build outside of room! ({0})", (inRoom > -1 ? Rooms[inRoom].id : -1)), 3);
                return;
            }
        }
        // The grids show only while drawing outlines.
        grids[0].SetActive(mode == 1);
        grids[1].SetActive(mode == 1);
        if (mode == 0 && Globals.placementMode == 1)
        {
            wallPlacement = false;
            wallSegObj.Clear();
            wallSegPos.Clear();
        }
        if(mode == 0)
        {
            placePlan.transform.eulerAngles = Vector3.zero;
        }
        // Child i-1 of placePlan is the marker for mode i.
        placePlan.transform.GetChild(0).gameObject.SetActive(mode == 1);
        placePlan.transform.GetChild(1).gameObject.SetActive(mode == 2);
        placePlan.transform.GetChild(2).gameObject.SetActive(mode == 3);
        placePlan.transform.GetChild(3).gameObject.SetActive(mode == 4);
        placePlan.transform.GetChild(4).gameObject.SetActive(mode == 5);
        // Stored last, so every refused switch above leaves the old mode in place.
        Globals.placementMode = mode;
    }

    /// <summary>
    /// Segment crossing test without division. token3 is the cross product of the two directions,
    /// and token1/token3 and token2/token3 are the positions along each segment, both of which must
    /// lie in [0,1]. Touching endpoints count as crossing.
    /// </summary>
    static bool FasterLineSegmentIntersection(Vector2 line1point1, Vector2 line1point2, Vector2 line2point1, Vector2 line2point2)
    {
        Vector2 v1 = line1point2 - line1point1;
        Vector2 v2 = line2point1 - line2point2;

        Vector2 v3 = line1point1 - line2point1;
        float token1 = v2.y * v3.x - v2.x * v3.y;
        float token2 = v1.x * v3.y - v1.y * v3.x;
        float token3 = v1.y * v2.x - v1.x * v2.y;

        // Parallel and collinear segments count as not crossing.
        if (token3 == 0)
        {
            return false;
        }

        // The sign of token3 decides the bound checks, so the fractions never need dividing out.
        if (token3 > 0)
        {
            if (token1 < 0 || token1 > token3 || token2 < 0 || token2 > token3)
            {
                return false;
            }
        }
        else
        {
            if (token1 > 0 || token1 < token3 || token2 > 0 || token2 < token3)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Callers raise the plane point (y 1) by 0.75 to 1.75, the height door positions are stored
    /// at, so this is in effect a horizontal distance.
    /// </summary>
    private bool CheckDoor(Vector3 pos)
    {
        for (int i = 0; i < Doors.Count; i++)
        {
            if (Vector3.Distance(pos, Doors[i].pos) < 1.5f) return true;
        }
        return false;
    }

    private bool CheckLamp(Vector3 pos)
    {
        for (int i = 0; i < lamps.Count; i++)
        {
            if (Vector3.Distance(pos, lamps[i]) < 1.5f) return true;
        }
        return false;
    }

    /// <summary>
    /// Projects pnt onto the segment and clamps it between the ends: from (0,0,0) to (4,0,0), the
    /// point (5,0,2) gives (4,0,0). A zero-length segment returns start.
    /// </summary>
    public static Vector3 NearestPointOnFiniteLine(Vector3 start, Vector3 end, Vector3 pnt)
    {
        var line = (end - start);
        var len = line.magnitude;
        line.Normalize();

        var v = pnt - start;
        var d = Vector3.Dot(v, line);
        // Clamping keeps the result on the segment rather than on the infinite line.
        d = Mathf.Clamp(d, 0f, len);
        return start + line * d;
    }

    /// <summary>
    /// Even-odd test against every room of the given type, or every room for -1, using a segment
    /// 100 units toward +z. When several rooms contain the point, the one added last wins, so a
    /// player room beats the station ring around it.
    /// </summary>
    public static int CheckInRoom(Vector3 pos, int roomType = -1)
    {
        // The 0.001 nudge moves grid-aligned positions off corners and edges, so the crossing
        // count is well defined.
        pos.x += 0.001f;
        pos.z += 0.001f;
        Vector2 point = new Vector2(pos.x, pos.z);
        Vector2 point2 = new Vector2(pos.x, pos.z + 100);
        Vector2 a;
        Vector2 a2;
        List<int> rList = new List<int>();
        int room = -1;


        for (int i2 = 0; i2 < Rooms.Count; i2++)
        {
            if ((Rooms[i2].type == roomType || roomType == -1))
            {
                int count = 0;
                for (int i = 0; i < Rooms[i2].vec.Count - 1; i++)
                {
                    a = new Vector2(Rooms[i2].vec[i].x, Rooms[i2].vec[i].z);
                    a2 = new Vector2(Rooms[i2].vec[i + 1].x, Rooms[i2].vec[i + 1].z);
                    if (FasterLineSegmentIntersection(point, point2, a, a2))
                    {
                        count++;
                    }
                }
                if (count % 2 != 0)
                {
                    rList.Add(i2);
                }
            }
        }
        // Both branches take the last entry; a single match is simply that entry.
        if (rList.Count == 1)
        {
            room = rList[0];
        }
        else if(rList.Count > 1)
        {
            room = rList[rList.Count - 1];
        }
        return room;
    }

    /// <summary>
    /// First content object with exactly this name, or null.
    /// </summary>
    public static GameObject GetRoomObject(int rIndex, string oName)
    {
        for (int i = 0; i < Rooms[rIndex].content.Count; i++)
        {
            if (Rooms[rIndex].content[i].name == oName)
            {
                return Rooms[rIndex].content[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Same crossing test for one room, without the nudge, so a point exactly on a corner may be
    /// counted wrongly.
    /// </summary>
    public static bool CheckSpecRoom(Vector3 pos, int roomIndex)
    {
        Vector2 point = new Vector2(pos.x, pos.z);
        Vector2 point2 = new Vector2(pos.x, pos.z + 100);
        Vector2 a;
        Vector2 a2;
        int count = 0;
        for (int i = 0; i < Rooms[roomIndex].vec.Count - 1; i++)
        {
            a = new Vector2(Rooms[roomIndex].vec[i].x, Rooms[roomIndex].vec[i].z);
            a2 = new Vector2(Rooms[roomIndex].vec[i + 1].x, Rooms[roomIndex].vec[i + 1].z);
            if (FasterLineSegmentIntersection(point, point2, a, a2))
            {
                count++;
            }
        }
        if (count % 2 != 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets the layer on a transform and every descendant. For previews (isPlan) it also disables
    /// their colliders and shadow casting.
    /// </summary>
    private void ChangeLayer(Transform t, int layer, bool isPlan = false)
    {
        t.gameObject.layer = layer;
        if (isPlan)
        {
            Collider c = t.GetComponent<Collider>();
            if (c)
            {
                c.enabled = false;
            }
            MeshRenderer m = t.GetComponent<MeshRenderer>();
            if(m)
            {
                m.shadowCastingMode = ShadowCastingMode.Off;
            }
        }
        for (int i = 0; i < t.childCount; i++)
        {
            ChangeLayer(t.GetChild(i), layer, isPlan);
        }
    }

    /// <summary>
    /// While camShake is positive it decays by real time and adds random offsets of up to 2 times
    /// its value in degrees to each camera angle. The offsets are added to the current angles each
    /// frame.
    /// </summary>
    private void LateUpdate()
    {
        if (camShake > 0)
        {
            camShake -= Time.deltaTime;
            if (camShake < 0)
            {
                camShake = 0;
            }
            float strength = 2f;
            if (camShake > 0)
                Camera.main.transform.eulerAngles += new Vector3(
                    UnityEngine.Random.Range(-camShake, camShake) * strength,
                    UnityEngine.Random.Range(-camShake, camShake) * strength,
                    UnityEngine.Random.Range(-camShake, camShake) * strength);
        }
    }
}
