/*
 * Runs one station character, which is a passenger, trader, worker or office worker, and is driven
 * frame by frame by Update and LateUpdate. Update advances the needs (hunger, energy, comfort,
 * fun) and the stay timer, and walks the node list in path toward targetPos. When wait runs out
 * while idle, it calls GetPath, which picks a goal and asks the Dijkstra component PF for a route;
 * results come back through ReceivePath or NoPath. Reaching the last node runs PathEnd and then
 * CheckPosition, which acts on pathTarget and pathPurpose: sleeping, sitting through the UseBench
 * coroutine, buying food, switching devices or setting down luggage. LateUpdate poses the body and
 * tracks the room underfoot, ControlWorker and ControlOfficeWorker run staff jobs, and Save and
 * Load round-trip the state as a semicolon-separated key:value string.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class NPC : MonoBehaviour
{
    /// <summary>
    /// Chooses appearance in ConfigCharacter, behaviour in Update and GetPath, and the type written
    /// by Save. Load maps any unrecognised type text back to Passenger.
    /// </summary>
    public enum NPC_Types
    {
        Passenger,
        Trader,
        Worker,
        OfficeWorker
    }

    /// <summary>
    /// Walking speed in units per second. ConfigCharacter overwrites it per type: passengers 1.2 to
    /// 1.4 (0.8 with sunglasses), workers 1.2, office workers 1.0 and traders 0.8. Update scales it
    /// by rest, run and luggage factors.
    /// </summary>
    public float speed = 1f;
    /// <summary>
    /// Countdown in seconds that holds the character still. While idle, Update counts it down and
    /// calls GetPath when it crosses zero. While move is set, a positive wait pauses walking
    /// without dropping the path. Many branches set it to 1 to retry a second later.
    /// </summary>
    public float wait = 0f;
    private Vector3 lastpos = Vector3.zero;
    private Vector3 travelPos = Vector3.zero;
    private float travelTimer = 3f;
    private Vector3 targetPos = Vector3.zero;
    private List<Vector3> path = new List<Vector3>(0);
    /// <summary>
    /// Seconds spent with wait expired, a pathTarget set and no movement. After 3 seconds Update
    /// forces wait to 0.1 and shows a thought, so the idle branch runs again.
    /// </summary>
    public float waitNull = 0f;
    private bool move = false;
    private bool run = false;
    /// <summary>
    /// Restarted at 1.5 seconds whenever the character gets more than 0.3 units from lastpos. If it
    /// expires first, the walk is abandoned as stuck, which means progress slower than about 0.2
    /// units per second.
    /// </summary>
    private float stuckTimer = 0f;
    private int stuckCount = 0;
    /// <summary>
    /// Distance added up in LateUpdate from frame-to-frame position changes. Once a second, Update
    /// truncates it to tenths, adds it into travelDistTotal and restarts it.
    /// </summary>
    private float travelDist = 0f;
    private float travelDistTotal = 0f;
    /// <summary>
    /// A counter set from outside this class. While it is above zero, Update skips the "target out
    /// of Y" abort and CalcNPCAirPressure returns early.
    /// </summary>
    public int OnStairs = 0;
    private Dijkstra PF;
    public GameObject pathTarget;
    /// <summary>
    /// Says what reaching pathTarget should do. Values read here include "sleep", "sit", "buy",
    /// "luggage:grab", "luggage:drop", "switch:on", "switch:off", "shuttle" and "waitingroom".
    /// PathEnd clears it after the last node, and GetPath resets it before choosing a new goal.
    /// </summary>
    public string pathPurpose = "";
    /// <summary>
    /// Multimedia object the character is using. UseMultimedia(true) sets it when it finds the
    /// device already on, and UseMultimedia(false) clears it. When it is set, the fun threshold in
    /// GetPath rises from 50 to 90.
    /// </summary>
    public GameObject useIt;
    private GameObject targetFollow;
    private Vector3 targetFollowPos = Vector3.zero;
    /// <summary>
    /// Applies to traders only: when set, CheckPosition destroys the trader at the end of its path.
    /// </summary>
    public bool RemoveOnPathEnd = false;
    public int npcID = -1;
    /// <summary>
    /// Id of the rented guest room, or 0 or -1 when none is held. LeaveRoom sets it to 0. PathEnd
    /// and CheckPosition charge the walk-in fee of 2 only when it is exactly 0.
    /// </summary>
    public int roomID = -1;
    /// <summary>
    /// Node index in path at which PathEnd starts TryDropItem; -1 turns this off, and it is reset
    /// to -1 once it fires.
    /// </summary>
    public int DropItemAt = -1;
    /// <summary>
    /// Set once the room fee has been charged, or marked as settled when the guest leaves in anger.
    /// LeaveRoom(1) then charges at most once.
    /// </summary>
    public bool checkpaid = false;
    public NPC_Types NPC_Type;
    public bool inElevator = false;
    private bool LeaveStation = false;
    private Color npcColor = Color.white;
    private Vector3 sleep_pos = Vector3.zero;
    private Vector3 sleep_end_pos = Vector3.zero;
    private float sleep_ang = 0f;
    /// <summary>
    /// Seconds of visit left, counted down in Update and floored at 0. At 0 a passenger fetches
    /// luggage, switches devices off, releases the room and walks to the exit. Workers get 720
    /// seconds in Spawn.
    /// </summary>
    public float stayTimer = 30;
    /// <summary>
    /// Needs on a 0 to 100 scale. While awake, energy falls 0.5 per second, comfort falls 1 per
    /// second standing and rises 2 sitting, and fun falls 0.8 without a fun target. Sleeping
    /// restores energy at 5 and comfort at 2 per second.
    /// </summary>
    public float energy = 100;
    public float comfort = 100;
    public float fun = 100;
    /// <summary>
    /// Energy level below which GetPath sends a guest with a room to bed.
    /// </summary>
    private int eToSleep = 30;
    /// <summary>
    /// Seconds left to receive a route after GetPath asked for one (3 seconds). If it runs out,
    /// Update drops the path and shows "No path received". ReceivePath and NoPath zero it.
    /// </summary>
    private float waitForPath = 0f;
    /// <summary>
    /// Index into path of the node being walked to. ReceivePath starts it at 1 when the character
    /// already stands within 0.5 of node 0.
    /// </summary>
    private int pathId = 0;
    private LineRenderer Line;
    private Trader shuttle;
    private GameObject DockObj;
    /// <summary>
    /// Seconds on the station, counted for passengers only. After more than 180 seconds, a rested
    /// wake-up ends the visit.
    /// </summary>
    private float totalstay = 0f;
    private bool sleeping = false;
    /// <summary>
    /// Running score, added to the station reputation when the passenger leaves through the shuttle
    /// or the exit point.
    /// </summary>
    private int satisfaction = 0;
    /// <summary>
    /// Rises 0.4 per second awake and 0.2 asleep, capped at 100. Above 50 it sends a guest with a
    /// room to the canteen.
    /// </summary>
    public float hunger = 0f;
    private GameObject funTarget;
    private float checkFunTarget = 0f;
    /// <summary>
    /// Seconds of eating left. The vending machine sets it to 15, and it only counts down while the
    /// character sits in the canteen room.
    /// </summary>
    private float foodAmount = 0f;
    /// <summary>
    /// Cooldown in seconds after a failed canteen or vending-machine attempt. While it is positive,
    /// GetPath only complains about hunger.
    /// </summary>
    private float skipFood = 0f;
    /// <summary>
    /// Cached index into Placement.Rooms of the canteen (room type 3), or -1 while not yet looked
    /// up or not found.
    /// </summary>
    private int canteenRoomIndex = -1;
    /// <summary>
    /// Rest poses of hands and feet, captured in Start. SwingHands offsets the animation from
    /// these.
    /// </summary>
    private Vector3 Handpos_l = Vector3.zero;
    private Vector3 Handpos_r = Vector3.zero;
    private Vector3 Legpos_l = Vector3.zero;
    private Vector3 Legpos_r = Vector3.zero;
    /// <summary>
    /// Position at the previous SwingHands call. The distance from it is the per-frame speed that
    /// drives the walk cycle.
    /// </summary>
    private Vector3 handTemp = Vector3.zero;
    private bool eyeOpen = true;
    private List<string> mood_types = new List<string>(0);
    private GameObject InHand;
    /// <summary>
    /// World position where the luggage was set down. Vector3.zero means the character is carrying
    /// it, so code tests this field as a carried-or-placed flag.
    /// </summary>
    private Vector3 luggagePos = Vector3.zero;
    /// <summary>
    /// Room index where walking should stop, and how many more 0.25-unit cell changes inside that
    /// room CheckBlock allows before stopping (2 when set). -1 means no stop is pending.
    /// </summary>
    private int stopInRoom = -1;
    private int stopInRoomSteps = 0;
    private Coroutine waitForEvent;
    private bool waitForEventDone = false;
    /// <summary>
    /// Shuffled copy of the rented room's contents, built by GetRoomObjects and cleared by
    /// LeaveRoom. SwitchLights, UseMultimedia, GotoBed and GetObjectInRoom scan it in this random
    /// order.
    /// </summary>
    private List<GameObject> roomObj = new List<GameObject>(0);
    private List<GameObject> roomStruct = new List<GameObject>(0);
    private List<Vector2Int> roomGrid = new List<Vector2Int>(0);
    private Vector3 RoomPos = Vector3.zero;
    private Vector2 RoomSize = Vector2.zero;
    private GameObject Hand_l;
	private GameObject Hand_r;
	private GameObject Leg_l;
	private GameObject Leg_r;
	private GameObject Body;
    private float handMag;
    private float eyeBlink;
    private GameObject Eye_l;
    private GameObject Eye_r;
    private GameObject Head;
    private GameObject Luggage;
    private int luggageAng;
    /// <summary>
    /// Counts missed shuttles and low-air events. LowAirIssues tests it against 3.
    /// </summary>
    private int rush = 0;
    /// <summary>
    /// Random 0..1 per character, used to vary where the luggage stands while the character sits.
    /// </summary>
    private float npcRnd = 0;
    private int gender = 0;
    private sp_ctrl CTRL;
    private Vector3 hVel = Vector3.zero;
    private Transform LookAt;
    private Vector3 lookAtFrom = Vector3.zero;
    private Vector3 lookAtTo = Vector3.zero;
    /// <summary>
    /// Distance ahead of the head used for a neutral gaze point.
    /// </summary>
    private float lookRange = 3f;
    public AudioSource walk;
    private float swingTimer = 0;
    private float stepTemp = 0;
    private Vector3 headT = Vector3.zero;
    private float screenTimer = 0f;
    private bool arriving = false;
    private bool ready = false;
    private int sleepInterruptCounter = 0;
    private float TurnHeadTimer = 0;
    private float TurnHeadBackTimer = 0;
    private Vector3 lookPos = Vector3.zero;
    private Transform lookTarget;
    /// <summary>
    /// Seconds left on the accessory shown by TurnHead. Reaching 0 hides it again.
    /// </summary>
    private float accessoryEnd = 0f;
    public NPC talkPartner;
    private float talkTimer = 0f;
    private Transform lastUsedAccessory;
    private Vector3 cpirVec = Vector3.zero;
    /// <summary>
    /// Parallel worker queues: Job[i] names the task ("build" or "repair") for JobTarget[i]. Index
    /// 0 is the active job, and both lists are removed from together.
    /// </summary>
    private List<string> Job = new List<string>(0);
    private List<GameObject> JobTarget = new List<GameObject>(0);
    /// <summary>
    /// workerJob is the standing order from Command ("rest", "work", "follow", "build", "repair",
    /// "build_auto", "repair_auto"). workerDo is the current step ("idle", "getpath", "waitpath",
    /// "working").
    /// </summary>
    private string workerDo = "idle";
    private string workerJob = "idle";
    /// <summary>
    /// Sign of the height difference between the character and the last path node, with a 0.5-unit
    /// dead zone. Update uses it to honour the elevator queue.
    /// </summary>
    public int needElevator = 0;
    private GameObject bedObj;
    private bool waitForElevator = true;
    private int NPCRoomId = -1;
    private float roomContentCheck = 0f;
    private float highYdiffTimer = 0;
    private Vector3 tmpV;
    private Vector3 tmpVec;
    /// <summary>
    /// Index into Placement.Rooms of the room underfoot, or -1 outside any room. CheckBlock
    /// refreshes it only when the 0.25-unit cell changes.
    /// </summary>
    private int inRoom = -1;
    private int inRoomOld = -1;
    private float checkBuildables = 0f;
    /// <summary>
    /// Seconds of enforced standing still. While it runs, Update turns the character toward
    /// holdMoveLook and workers skip their job logic.
    /// </summary>
    public float holdMove = 0f;
    public GameObject holdMoveLook;
    private GameObject CarryItem;
    private float findLook = 0f;
    private Coroutine _UseBench;
    /// <summary>
    /// Seconds left of backing away at 0.5 units per second after CheckFloor found no floor ahead.
    /// </summary>
    private float moveBack = 0f;
    /// <summary>
    /// Seat anchor (a "sit1".."sit4" child) reserved by this character. The anchor object is
    /// deactivated while reserved, so other characters skip it. UseBench(null) reactivates it.
    /// </summary>
    private Transform sitOn;
    private bool sitting = false;
    private GameObject sitOnObject;
    private Elevator nearestElevator;
    private Elevator lastUsedElevator;
    private int lastElevatorDir;
    private Coroutine _UsingElevator;
    /// <summary>
    /// True while HideByLevel has hidden the model, so CheckLevel only walks the hierarchy when the
    /// state changes.
    /// </summary>
    private bool hidden = false;
    private Coroutine ThoughtRoutine;
    /// <summary>
    /// Display time of the current thought bubble. ChangeThought can extend it without restarting
    /// the fade.
    /// </summary>
    private float ThoughtTime = 0f;
    private string lastThought = "";
    /// <summary>
    /// Low-air state for CalcNPCAirPressure. The wait field counts calls, not seconds, before the
    /// low-air face shows, and NoAirDelay spaces out LowAirIssues by 8 to 11 seconds.
    /// </summary>
    private float NPCAirPressure = 0f;
    private float NPCAirPressureWait = 10f;
    private float NPCAirPressureTimer = 3f;
    private Vector3 NPCAirPressurePos = Vector3.zero;
    private float NoAirDelay = 0f;
    private int BreathTimer = 0;
    private Vector3 NPCBlockPos = Vector3.zero;
    private Vector3 NPCBlockPosOld = Vector3.zero;
    private float lastThoughtTime = 0;
    private List<GameObject> roomContents = new List<GameObject>();
    private int StructuresSize;
    private int StructureLevels;
    /// <summary>
    /// Scratch fields shared by several methods. bb in particular is reassigned by CheckPosition,
    /// SwitchLights, UseMultimedia, GotoBed, GotoSeat, FindBench and GetObjectInRoom, so it is only
    /// meaningful right after it is set.
    /// </summary>
    private Transform tt;
    private Buildable bb;
    private ItemType ii;
    private Door dd;
    private int ss;
    /// <summary>
    /// True while the moveSide_ sidestep runs, so repeated collisions don't stack sidesteps.
    /// </summary>
    private bool moveSide;

    /// <summary>
    /// Caches body parts by fixed child paths. A missing child makes .gameObject throw, so the
    /// prefab hierarchy must match these names. Random blink and head-turn timers keep characters
    /// out of step. Registration in Globals.NPCs is undone in OnDestroy.
    /// </summary>
    void Start()
    {
        Hand_l = transform.Find("Hand_l").gameObject;
        Hand_r = transform.Find("Hand_r").gameObject;
        Handpos_l = Hand_l.transform.localPosition;
        Handpos_r = Hand_r.transform.localPosition;
        Leg_l = transform.Find("human/boots_l2").gameObject;
        Leg_r = transform.Find("human/boots_r2").gameObject;
        Legpos_l = Leg_l.transform.localPosition;
        Legpos_r = Leg_r.transform.localPosition;
        Body = transform.Find("human").gameObject;
        LookAt = transform.Find("LookAt");
        findLook = Random.Range(2f, 5f);

        Eye_l = transform.Find("Head/human_head/eye_l").gameObject;
        Eye_r = transform.Find("Head/human_head/eye_r").gameObject;
        eyeBlink = Random.Range(1, 10);
        Head = transform.Find("Head").gameObject;
        TurnHeadBackTimer = Random.Range(2, 5);
        TurnHeadTimer = TurnHeadBackTimer + Random.Range(3, 15);

        CTRL = sp_ctrl.CTRL;
        StructuresSize = CTRL.StructuresSize;
        StructureLevels = CTRL.StructureLevels;
        
        // Gravity is off and drag is high because Update moves the transform directly and snaps
        // the height. The rigidbody mainly supplies collisions for OnCollisionEnter.
        GetComponent<Rigidbody>().useGravity = false;
        GetComponent<Rigidbody>().drag = 10;

        Globals.NPCs.Add(this);
    }

    /// <summary>
    /// Runs when the object is instantiated, so Luggage and mood_types are ready before a creator
    /// calls Spawn, LeaveShip or Load. mood_types must match the child names under canv/bg/text,
    /// which ChangeThoughtRoutine toggles.
    /// </summary>
    void Awake()
    {
        mood_types.Clear();
        mood_types.Add("mood_angry");
        mood_types.Add("mood_bad");
        mood_types.Add("mood_good");
        mood_types.Add("mood_verygood");
        if (Luggage == null)
        {
            Luggage = transform.Find("Luggage").gameObject;
        }

        ss = sp_ctrl.CTRL.StructuresSize;
    }

    /// <summary>
    /// Animates arms and legs from distance travelled, not from time. Seated or sleeping characters
    /// get a fixed pose instead.
    /// </summary>
    private void SwingHands()
    {
        // handMag doubles as a flag here: it is non-zero only after walking, so the fixed pose is
        // written once and not every frame.
        if (sleeping || sitting)
        {
            if (handMag != 0f)
            {
                handMag = 0f;
                if (sitting)
                {
                    transform.Find("human/boots_l2").transform.localPosition = new Vector3(-0.055f, 0.197f, 0.174f);
                    transform.Find("human/boots_r2").transform.localPosition = new Vector3(0.055f, 0.197f, 0.174f);
                    Hand_l.transform.localPosition = new Vector3(-0.12f, 0.42f, 0.16f);
                    Hand_r.transform.localPosition = new Vector3(0.12f, 0.42f, 0.16f);
                }
                else if (sleeping)
                {
                    Hand_l.transform.localPosition = new Vector3(-0.2f, 0.4f, 0.12f);
                    Hand_r.transform.localPosition = new Vector3(0.2f, 0.4f, 0.12f);
                }
                else
                {
                    Hand_l.transform.localPosition = Handpos_l;
                    Hand_r.transform.localPosition = Handpos_r;
                }
                Leg_l.transform.localPosition = Legpos_l;
                Leg_r.transform.localPosition = Legpos_r;
                Body.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
            }
            return;
        }

        // Counts as walking only when the frame covered more than deltaTime units, which is faster
        // than 1 unit per second. At 60 fps a 1.2-speed walker moves 0.02 units per frame against
        // a threshold of 0.0167. Below that, handMag fades to 0 at 5 per second and the phase
        // resets.
        float cur = (transform.position - handTemp).magnitude;
        float multiplyer = 0.1f;
        // The phase advances 5 radians per unit walked, so one full swing takes 2π/5 ≈ 1.26 units.
        swingTimer += cur * 5;
        if (cur > Time.deltaTime)
        {
            if (handMag < 1)
            {
                handMag += Time.deltaTime * 5;
                if (handMag > 1)
                {
                    handMag = 1;
                }
            }
        }
        else if (handMag > 0)
        {
            handMag -= Time.deltaTime * 5;
            if (handMag < 0)
            {
                handMag = 0;
            }
        }
        else
        {
            swingTimer = 0f;
        }
        // Round(Sin(phase)) steps through -1, 0 and 1. A footstep plays on each arrival at ±1,
        // which is twice per cycle, or roughly every 0.63 units walked, with a random pitch.
        if (stepTemp != Mathf.Round(Mathf.Sin(swingTimer)))
        {
            stepTemp = Mathf.Round(Mathf.Sin(swingTimer));
            if (Mathf.Abs(stepTemp) == 1f)
            {
                walk.pitch = Random.Range(0.9f, 1.1f);
                walk.Play();
            }
        }
        // Swing amplitude is 0.1 local units at full handMag. The left hand moves with the offset
        // and the right hand against it.
        float offset = Mathf.Sin(swingTimer) * handMag * multiplyer;
        Hand_l.transform.localPosition = Handpos_l + new Vector3(0, 0, offset);
		// A guest with a room who is carrying the luggage (luggagePos zero) and standing holds the
		// right hand fixed at the luggage handle instead of swinging it.
		if (roomID > 0 && luggagePos == Vector3.zero && !sitting)
        {
			Hand_r.transform.localPosition = new Vector3(0.25f, 0.45f, -0.05f);
		}
        else
        {
			Hand_r.transform.localPosition = Handpos_r - new Vector3(0, 0, offset);
		}
		handTemp = transform.position;

        // The left foot uses a phase shifted by about π, so the feet lift alternately. Negative
        // values are clipped, so each foot rises only during its own half cycle, up to 0.06 units.
        float magl = Mathf.Cos(swingTimer + 3.14f) * handMag * multiplyer * 0.6f;
        if (magl < 0)
        {
            magl = 0;
        }
        float magr = Mathf.Cos(swingTimer) * handMag * multiplyer * 0.6f;
        if (magr < 0)
        {
            magr = 0;
        }
        Body.transform.localEulerAngles = new Vector3(0, offset * 60, 0);
        Leg_l.transform.localPosition = Legpos_l - new Vector3(0, -magl, offset);
        Leg_r.transform.localPosition = Legpos_r + new Vector3(0, magr, offset);
        // A foot that is both forward (z > 0) and raised is tipped by its z offset times 180
        // degrees. For example, z = 0.05 tips it 9 degrees more than the flat -90.
        if (Leg_l.transform.localPosition.z > 0 && Leg_l.transform.localPosition.y > Legpos_l.y)
        {
            magl = Leg_l.transform.localPosition.z;
        }
        else
        {
            magl = 0;
        }
        if (Leg_r.transform.localPosition.z > 0 && Leg_r.transform.localPosition.y > Legpos_r.y)
        {
            magr = Leg_r.transform.localPosition.z;
        }
        else
        {
            magr = 0;
        }
        Leg_l.transform.localEulerAngles = new Vector3(-90 - magl * 180, 0, 0);
        Leg_r.transform.localEulerAngles = new Vector3(-90 - magr * 180, 0, 0);
    }

    /// <summary>
    /// Typing pose for a seated office worker: the hands circle at two frequencies. Every 1 to 4
    /// seconds (integer Random.Range), a PcDesk gets a new pale screen-light colour and one screen
    /// child.
    /// </summary>
    private void UseKeyboard()
    {
        float y = Mathf.Sin(Time.time * 30);
        float x = Mathf.Sin(Time.time * 10);

        Hand_l.transform.localPosition = new Vector3(-0.15f +0.05f * x, 0.5f + 0.05f * y, 0.30f);
        Hand_r.transform.localPosition = new Vector3(0.15f + 0.05f * -x, 0.5f + 0.05f * -y, 0.30f);

        if(screenTimer > 0f)
        {
            screenTimer -= Time.deltaTime;
            return;
        }
        if(sitOnObject)
        {
            screenTimer = Random.Range(1, 5);
            if (sitOnObject.name == "PcDesk")
            {
                sitOnObject.transform.Find("Object/on/screen_light").GetComponent<HDAdditionalLightData>().color
                        = Random.ColorHSV(0, 1, 0.1f, 0.2f, 1, 1);

                Transform tt = sitOnObject.transform.Find("Object/on/screens");
                for (int d = 0; d < tt.childCount; d++)
                {
                    tt.GetChild(d).gameObject.SetActive(false);
                }
                // The random index starts at 1, so child 0 is switched off by the first change and
                // not chosen again.
                tt.GetChild(Random.Range(1, tt.childCount)).gameObject.SetActive(true);
            }
        }
    }
    
    /// <summary>
    /// Gives the character its look and speed. It is called from Spawn and again from Load after
    /// the saved id is restored.
    /// </summary>
    private void ConfigCharacter()
    {
        PF = GameObject.Find("AIPath").GetComponent<Dijkstra>();
        // Seeds Unity's global generator with npcID, so the same id rebuilds the same colours,
        // hair and speed. Random calls made after this, here and in the caller, follow the seeded
        // sequence too.
        Random.InitState(npcID);

        Renderer ren = transform.Find("human/body").GetComponent<Renderer>();
        // Renderer.materials hands back per-renderer material instances, so the colour changes
        // below affect only this character.
        Material mat1 = ren.materials[0];
        Material mat2 = ren.materials[1];
        transform.Find("walking").GetComponent<AudioSource>().pitch = Random.Range(0.9f, 1.1f);

        npcRnd = Random.Range(0f, 1f);
        // gender is 0 or 1 and selects which head, body and eye meshes are active.
        gender = Random.Range(0, 2);
        
        GameObject newHair = null;
        if (NPC_Type == NPC_Types.Passenger)
        {
            // Passengers get a fully saturated random hue. One in five wear sunglasses, which
            // turns the outfit black and slows them to 0.8.
            npcColor = Random.ColorHSV(0, 1, 1, 1, 0.5f, 1);
            
            speed = Random.Range(1.2f, 1.4f);
            int typ = Random.Range(0, 2);
            transform.Find("Head/human_head/head").gameObject.SetActive(gender == 0);
            transform.Find("Head/human_head/head2").gameObject.SetActive(gender == 1);
            transform.Find("Head/human_head/eyel").gameObject.SetActive(gender == 1);
            if (Random.Range(0, 5) == 0)
            {
                transform.Find("Head/sunglasses").gameObject.SetActive(true);
                npcColor = Color.black;
                speed = 0.8f;
            }
            transform.Find("human/body").gameObject.SetActive(gender == 0);
            transform.Find("human/body2").gameObject.SetActive(gender == 1);
            // Hair: gender 1 gets hair_3 or hair_5 (typ 2 or 4, plus 1), and gender 0 gets hair_1
            // to hair_4.
            if (gender == 1)
            {
                typ = Random.Range(0, 2);
                if(typ == 1)
                {
                    typ = 2;
                }else
                {
                    typ = 4;
                }
                ren = transform.Find("human/body2").GetComponent<Renderer>();
                mat1 = ren.materials[0];
                mat2 = ren.materials[1];
            }
            else
            {
                typ = Random.Range(0, 4);
            }
            newHair = transform.Find("Head/human_head/hair_" + (typ + 1)).gameObject;
            // typ is reused as a 0..4 roll for the luggage emblem: 0 shows emblem, 1 shows
            // emblem2, and 2 to 4 show none.
            typ = Random.Range(0, 5);
            Luggage.transform.Find("Object").GetComponent<Renderer>().material.color
                = Random.ColorHSV(0, 1, 0.5f, 0.5f, 0.5f, 1);
            Luggage.transform.Find("emblem").gameObject.SetActive(typ == 0);
            Luggage.transform.Find("emblem2").gameObject.SetActive(typ == 1);
        }
        else if (NPC_Type == NPC_Types.Worker)
        {
            npcColor = new Color(1f, 0.90f, 0f);
            speed = 1.2f;
            transform.Find("Head/safetyhelmet").gameObject.SetActive(true);
            transform.Find("Hand_r/Hammer").gameObject.SetActive(true);
            transform.Find("Head/human_head/facial_hair" + Random.Range(1, 4)).gameObject.SetActive(true);
            transform.Find("Head/human_head/moustache").gameObject.SetActive(Random.Range(0, 3) == 0);
        }
        else if(NPC_Type == NPC_Types.OfficeWorker)
        {
            npcColor = Color.white;
            speed = 1.0f;
            transform.Find("Tie").gameObject.SetActive(true);
            newHair = transform.Find("Head/human_head/hair_" + (Random.Range(0, 4) + 1)).gameObject;
            transform.Find("Head/human_head/facial_hair" + Random.Range(1, 4)).gameObject.SetActive(true);
            transform.Find("Head/human_head/moustache").gameObject.SetActive(Random.Range(0, 3) == 0);
        }
        else
        {
            // Traders keep the default white outfit and walk at 0.8.
            speed = 0.8f;
        }
        mat1.color = npcColor;
        // The second material is the outfit colour darkened halfway toward black.
        mat2.color = Color.Lerp(npcColor, Color.black, 0.5f);
        if(newHair)
        {
            newHair.GetComponent<Renderer>().material.color = Random.ColorHSV(0.1f, 0.1f, 0f, 1f, 0.1f, 0.3f);
            newHair.SetActive(true);
        }

        // Each call appends "_id" to the object name, so a character configured twice carries two
        // suffixes.
        name += "_" + npcID;
    }

    /// <summary>
    /// Entry point for a passenger stepping off ship. Energy starts at 20 to 59 and comfort at 40
    /// to 59 (integer ranges), so a new arrival can already be below the sleep threshold of 30.
    /// </summary>
    public void LeaveShip(Trader ship)
    {
        shuttle = ship;
        arriving = true;
        wait = 0.1f;
        energy = Random.Range(20, 60);
        comfort = Random.Range(40, 60);
        Spawn();
    }
    
    /// <summary>
    /// Sets up a fresh character. The id is drawn before ConfigCharacter reseeds the generator with
    /// it, so stay length and thoughts below depend on the id. A passenger claims the first free
    /// finished guest room and paths to it. Without a room, mode 1 sends it to the hub facing
    /// forward, and otherwise it wanders. The component is enabled only when the level is not
    /// loading, because WaitForLoad enables it after a load.
    /// </summary>
    public void Spawn(int mode = 0)
    {
        wait = 0.1f;

        npcID = Random.Range(1000, 9999);
        ConfigCharacter();
        List<string> thinks = new List<string>(0);
        if (NPC_Type == NPC_Types.Passenger)
        {
            stayTimer = Random.Range(60, 120);

            FindRoomNew();
            if (roomID > 0)
            {
                PF.PathFindNodeByRoom(gameObject, Placement.GetRoomIndex(roomID));
                thinks.Add("I'm going to my room!");
                Luggage.gameObject.SetActive(true);
            }
            else
            {
                if(mode == 1)
                {
                    transform.eulerAngles = Vector3.zero;
                    PF.PathFind_HUB(gameObject);
                }else
                {
                    PF.PathFind_Wander(gameObject);
                }
                thinks.Add("Hello!");
                thinks.Add("Hey!");
                thinks.Add("I'm here!");
                thinks.Add("Let's rest!");
                thinks.Add("Finally here!");
            }
        }
        else if (NPC_Type == NPC_Types.Worker
            || NPC_Type == NPC_Types.OfficeWorker)
        {
            // Staff stay 720 seconds. ControlWorker and ControlOfficeWorker run only while more
            // than 3 seconds remain.
            stayTimer = 60 * 12f;

            thinks.Add("Hello boss!");
            thinks.Add("Hey boss!");
            thinks.Add("Boss, i'm here!");
        }

        if (thinks.Count > 0)
        {
            int thinkNum = Random.Range(0, thinks.Count);
            // The "#mood_good" tag is stripped by ChangeThoughtRoutine and shows the matching mood
            // icon.
            ChangeThought(thinks[thinkNum] + "#mood_good", 5f);
        }

        if (!sp_ctrl.CTRL.LevelLoading)
        {
            this.enabled = true;
        }
    }

    /// <summary>
    /// Only passengers with time left react. The stay is capped at 5 seconds, LeaveStation blocks
    /// the rested-wake bonus in WakeUp, and satisfaction drops by 1.
    /// </summary>
    public void AskToLeave()
    {
        if (NPC_Type != NPC_Types.Passenger)
        {
            return;
        }
        if (stayTimer <= 0f)
        {
            return;
        }

        LeaveStation = true;
        if (stayTimer > 5f)
        {
            stayTimer = 5f;
        }
        if (sleeping)
        {
            WakeUp();
        }

        satisfaction--;
        ChangeThought("Okay!#mood_bad", 3f);
    }

    /// <summary>
    /// Serialises to "NPC;key:value;...". Floats are multiplied by 10 and floored, so one decimal
    /// survives. For example, stayTimer 73.46 is written as 734 and loaded back as 73.4. Luggage,
    /// sleep and path keys appear only when they apply.
    /// </summary>
    public string Save()
    {
        string data = "";
        data = "NPC";
        data += ";id:" + npcID;
        data += ";pos:" + sp_ctrl.Vector3ToString(transform.position);
        data += ";ang:" + Mathf.Floor(transform.eulerAngles.y);
        data += ";type:" + NPC_Type.ToString();
        data += ";staytimer:" + Mathf.Floor(stayTimer * 10f);
        data += ";totalstay:" + Mathf.Floor(totalstay * 10f);
        data += ";wait:" + Mathf.Floor(wait * 10f);
        data += ";move:" + (move ? 1 : 0);

        data += ";roomid:" + roomID;
        data += ";checkpaid:" + (checkpaid ? 1 : 0);
        if (luggagePos != Vector3.zero)
        {
            data += ";luggage:" + sp_ctrl.Vector3ToString(luggagePos);
            data += ";luggagea:" + Mathf.FloorToInt(luggageAng);
        }

        if (sleeping)
        {
            data += ";sleeping";
            data += ";sleep_pos:" + sp_ctrl.Vector3ToString(sleep_pos);
            data += ";sleep_ang:" + Mathf.Floor(sleep_ang * 10f);
        }
        data += ";satisfaction:" + satisfaction;
        data += ";energy:" + Mathf.Floor(energy * 10f);
        data += ";comfort:" + Mathf.Floor(comfort * 10f);

        if (sitting)
        {
            data += ";sitting";
        }
        // The path is written as the Vector3ToString texts joined by commas. Load reads this key
        // as x,y,z triples divided by 100, so it depends on that string form.
        if (path.Count > 0)
        {
            data += ";pathid:" + pathId;
            data += ";path:";
            for (int a = 0; a < path.Count; a++)
            {
                if (a > 0)
                {
                    data += ",";
                }
                data += sp_ctrl.Vector3ToString(path[a]);
            }
        }
        if (NPC_Type == NPC_Types.Worker || NPC_Type == NPC_Types.OfficeWorker)
        {
            data += ";job:" + workerJob;
        }
        return data;
    }

    /// <summary>
    /// Restores a Save string, with the component disabled so Update doesn't act on half-set state.
    /// Keys are matched by prefix in this order. None of the prefixes is the start of another key,
    /// so for example "pathid:" doesn't match "path:". Missing keys keep the current field values.
    /// </summary>
    public void Load(string data)
    {
        string[] dataArray = data.Split(';');
        path.Clear();
        enabled = false;
        for (int a = 0; a < dataArray.Length; a++)
        {
            if (dataArray[a].StartsWith("id:"))
            {
                int.TryParse(dataArray[a].Substring(3), out npcID);
            }
            else if (dataArray[a].StartsWith("pos:"))
            {
                transform.position = sp_ctrl.StringToVector3(dataArray[a].Substring(4));
            }
            else if (dataArray[a].StartsWith("ang:"))
            {
                // int.Parse throws on a non-integer, so the angle must be stored as Save writes
                // it, floored to whole degrees.
                transform.eulerAngles = new Vector3(0f, int.Parse(dataArray[a].Substring(4)), 0f);
            }
            else if (dataArray[a].StartsWith("type:"))
            {
                string tt = dataArray[a].Substring(5);
                if (tt == "Worker")
                {
                    NPC_Type = NPC_Types.Worker;
                }
                else if (tt == "Trader")
                {
                    NPC_Type = NPC_Types.Trader;
                }
                else if (tt == "OfficeWorker")
                {
                    NPC_Type = NPC_Types.OfficeWorker;
                }
                else
                {
                    NPC_Type = NPC_Types.Passenger;
                }
            }
            else if (dataArray[a].StartsWith("staytimer:"))
            {
                float.TryParse(dataArray[a].Substring(10), out stayTimer);
                stayTimer /= 10f;
            }
            else if (dataArray[a].StartsWith("totalstay:"))
            {
                float.TryParse(dataArray[a].Substring(10), out totalstay);
                totalstay /= 10f;
            }
            else if (dataArray[a].StartsWith("wait:"))
            {
                float.TryParse(dataArray[a].Substring(5), out wait);
                wait /= 10f;
            }
            else if (dataArray[a].StartsWith("move:"))
            {
                int tt = 0;
                int.TryParse(dataArray[a].Substring(5), out tt);
                move = tt > 0;
            }
            else if (dataArray[a].StartsWith("roomid:"))
            {
                int tt = 0;
                int.TryParse(dataArray[a].Substring(7), out tt);
                roomID = tt;
            }
            else if (dataArray[a].StartsWith("checkpaid:"))
            {
                int tt = 0;
                int.TryParse(dataArray[a].Substring(10), out tt);
                checkpaid = tt > 0;
            }
            else if (dataArray[a].StartsWith("luggage:"))
            {
                luggagePos = sp_ctrl.StringToVector3(dataArray[a].Substring(8));
            }
            else if (dataArray[a].StartsWith("luggagea:"))
            {
                int.TryParse(dataArray[a].Substring(9), out luggageAng);
            }
            else if (dataArray[a].StartsWith("sleeping"))
            {
                sleeping = true;
                // A sleeper is made kinematic at once, so physics doesn't move it before
                // LateUpdate pins it to sleep_pos.
                GetComponent<Rigidbody>().isKinematic = true;
            }
            else if (dataArray[a].StartsWith("sleep_pos:"))
            {
                sleep_pos = sp_ctrl.StringToVector3(dataArray[a].Substring(10));
            }
            else if (dataArray[a].StartsWith("sleep_ang:"))
            {
                float.TryParse(dataArray[a].Substring(10), out sleep_ang);
                sleep_ang /= 10f;
            }
            else if (dataArray[a].StartsWith("satisfaction:"))
            {
                int.TryParse(dataArray[a].Substring(13), out satisfaction);
            }
            else if (dataArray[a].StartsWith("energy:"))
            {
                // energy and comfort use float.Parse and throw on a malformed number, unlike the
                // TryParse fields around them.
                energy = float.Parse(dataArray[a].Substring(7)) / 10f;
            }
            else if (dataArray[a].StartsWith("comfort:"))
            {
                comfort = float.Parse(dataArray[a].Substring(8)) / 10f;
            }
            else if (dataArray[a].StartsWith("sitting"))
            {
                sitting = true;
            }
            else if (dataArray[a].StartsWith("pathid:"))
            {
                int.TryParse(dataArray[a].Substring(7), out pathId);
            }
            else if (dataArray[a].StartsWith("path:"))
            {
                int tt = 0;
                Vector3 tp = Vector3.zero;
                // Numbers are consumed in threes: after the third coordinate the vector is added
                // and the counter wraps. Trailing numbers that don't complete a triple are
                // dropped.
                string[] dataArray2 = dataArray[a].Substring(5).Split(',');
                for (int b = 0; b < dataArray2.Length; b++)
                {
                    if (tt == 0)
                    {
                        tp.x = float.Parse(dataArray2[b]) / 100;
                    }
                    else if (tt == 1)
                    {
                        tp.y = float.Parse(dataArray2[b]) / 100;
                    }
                    else if (tt == 2)
                    {
                        tp.z = float.Parse(dataArray2[b]) / 100;
                        path.Add(tp);
                    }
                    tt++;
                    if (tt > 2)
                    {
                        tt = 0;
                    }
                }
            }
            else if (dataArray[a].StartsWith("job:"))
            {
                workerJob = dataArray[a].Substring(4);
            }
        }
        if (path.Count > 0)
        {
            // This resumes walking toward the saved node, not toward node 0. A path walked to its
            // end (pathid past its last point, as ReceivePath leaves a one-point path) resumes at
            // its last point.
            targetPos = path[Mathf.Min(pathId, path.Count - 1)];
        }
        // A character with no stay left gets a 1-second wait, so the idle branch of Update calls
        // GetPath and resumes leaving.
        if (stayTimer <= 0 && wait <= 0)
        {
            wait = 1f;
        }

        // Sleep is restored visually here: lying pose, Z particles and snoring. LateUpdate keeps
        // the body at sleep_pos until WakeUp clears it.
        if (sleeping)
        {
            transform.position = sleep_pos;
            transform.eulerAngles = new Vector3(270f, sleep_ang, 0f);

            ParticleSystem.EmissionModule em = transform.Find("SleepZ").GetComponent<ParticleSystem>().emission;
            em.enabled = true;
            SetSnoring(true);
        }
        // Runs after the id has been parsed, so the appearance seeded from npcID matches the saved
        // character.
        ConfigCharacter();
        StartCoroutine(WaitForLoad());
    }

    /// <summary>
    /// Finishes a load once the level has stopped loading, plus one more second. Passengers with
    /// stay left reconnect their room, traders are removed, set-down luggage is placed back in the
    /// world, and a saved sitter re-finds a seat. It ends by enabling the component with a 1-second
    /// wait.
    /// </summary>
    private IEnumerator WaitForLoad()
    {
        while (sp_ctrl.CTRL.LevelLoading)
        {
            yield return new WaitForFixedUpdate();
        }
        yield return new WaitForSeconds(1f);

        if(stayTimer > 1f && NPC_Type == NPC_Types.Passenger)
        {
            FindRoom();
        }
        // Traders are not carried across a load: the trader releases any room, leaves the unit
        // list and is destroyed.
        if (NPC_Type == NPC_Types.Trader)
        {
            LeaveRoom(0);
            sp_ctrl.GlobalUnits_Remove(gameObject);
            Destroy(gameObject);
            enabled = false;
            Debug.Log("Trader NPC removed!");
            yield break;
        }
        if (roomID > 0)
        {
            Luggage.gameObject.SetActive(true);
            if (luggagePos != Vector3.zero)
            {
                Luggage.transform.SetParent(null);
                Luggage.transform.position = luggagePos;
                Luggage.transform.eulerAngles = new Vector3(0f, luggageAng, 0f);
            }
        }

        SetLineRenderer();
        if (sitting)
        {
            // "*" accepts any powered, finished object with seating. FindBench reserves the
            // nearest slot, and UseBench snaps into it only when it is within 0.6, otherwise the
            // character stands up.
            FindBench("*");
            if(sitOn == null)
            {
                Debug.Log("Seat not found!");
            }
            if (sitOn != null && waitForEvent == null)
            {
                if (Vector3.Distance(transform.position, sitOn.position) < 0.6f)
                {
                    _UseBench = StartCoroutine(UseBench(sitOn));
                }
                else
                {
                    _UseBench = StartCoroutine(UseBench(null));
                }
            }

            
            if (sitOn == null)
            {
                sitting = false;
            }
        }
        wait = 1f;
        enabled = true;
    }

    /// <summary>
    /// Scans Placement.Rooms in list order for the first finished (Progress 100) guest room (type
    /// 2) without an owner. The element is copied, changed and stored back so the claim holds even
    /// when RoomsData is a value type. It returns the room index, or -1 with roomID left unchanged.
    /// </summary>
    int FindRoomNew()
    {
        for(int a = 0; a < Placement.Rooms.Count; a++)
        {
            Placement.RoomsData tmpDta;
            if (Placement.Rooms[a].type == 2
                && Placement.Rooms[a].Progress == 100
                && Placement.Rooms[a].owner == null)
            {
                roomID = Placement.Rooms[a].id;
                stopInRoom = a;
                // Ask CheckBlock to stop the walk after two more cell changes inside the claimed
                // room.
                stopInRoomSteps = 2;
                tmpDta = Placement.Rooms[a];
                tmpDta.owner = gameObject;
                Placement.Rooms[a] = tmpDta;
                return a;
            }
        }
        return -1;
    }

    /// <summary>
    /// Lets the controller link this id to a room, or confirm it, and refreshes the room's grid
    /// cells and bounds. An idle character gets a 1-second wait so GetPath runs with the new room.
    /// </summary>
    void FindRoom()
    {
        roomID = sp_ctrl.CTRL.ConnectRoomToNPC(npcID, roomID);
        if (roomID > 0)
        {
            roomGrid = sp_ctrl.CTRL.Area_List(roomID);
            sp_ctrl.CTRL.GetRoomPos(roomID, out RoomPos, out RoomSize);
            if (wait <= 0f && !move)
            {
                wait = 1f;
            }
        }
    }

    /// <summary>
    /// Leaves a seat if one is held. With cause "nopower", the worker also drops to the rest job
    /// for 3 seconds.
    /// </summary>
    public void StandUp(string cause = "")
    {
        if (sitOn != null)
        {
            _UseBench = StartCoroutine(UseBench(null));
        }
        if (cause == "nopower")
        {
            ChangeThought("What happened?!", 2f);
            workerDo = "idle";
            workerJob = "rest";
            wait = 3f;
        }
    }

    /// <summary>
    /// Route failure callback: clears the pending-path timer and retries in a second. The thought
    /// is shown only in the editor and only for "(try_again)".
    /// </summary>
    public void NoPath(string msg)
    {
        if (Application.isEditor && msg == "(try_again)")
        {
            ChangeThought("DEV: No path", 2f);
        }
        waitForPath = 0f;
        wait = 1f;
        move = false;
    }

    /// <summary>
    /// Route result callback. It draws the route for 5 seconds at a random height offset so
    /// overlapping routes can be told apart. It then resets path state, installs the nodes and
    /// picks the first node to walk to. An error string makes the character wait 5 seconds without
    /// moving.
    /// </summary>
    public void ReceivePath(List<Vector3> nodes, string error = "")
    {
        float offset = Random.Range(0f, 0.2f);
        if (nodes.Count > 1)
        {
            for (int a = 0; a < nodes.Count - 1; a++)
            {
                Debug.DrawLine(nodes[a] + new Vector3(0, offset, 0), nodes[a + 1] + new Vector3(0, offset, 0),
                    npcColor, 5f);
            }
        }

        waitForPath = 0f;
        pathId = 0;
        path.Clear();
        if (error != "")
        {
            wait = 5f;
            Debug.Log("<color='#a0f'>Can't reach navpoint! (" + error + ")</color>");
            return;
        }

        if (nodes.Count > 0)
        {
            if (NPC_Type == NPC_Types.Passenger && stayTimer > 5f)
            {
                float e = energy;
                if (energy < 0f)
                {
                    energy = 0f;
                }
                if (energy < eToSleep && e >= eToSleep)
                {
                    if (roomID > 0)
                    {
                        if (totalstay > 15f)
                        {
                            int tt = Random.Range(0, 2);
                            if (tt == 0)
                            {
                                ChangeThought("<color=#fa0>I'm so tired!</color>", 3f);
                            }
                            else if (tt == 1)
                            {
                                ChangeThought("<color=#fa0>I need to sleep!</color>", 3f);
                            }
                        }
                    }
                    else if (stayTimer > 10f)
                    {
                        stayTimer = 10f;
                    }
                }
            }

            // The list object is adopted, not copied, so later Add calls here append to the
            // caller's list.
            path = nodes;
            // If the character already stands within 0.5 of node 0, it heads for node 1. For a
            // one-node route that leaves pathId equal to Count, so it stops and waits instead.
            if (Vector3.Distance(transform.position, path[0]) < 0.5f)
            {
                pathId = 1;
            }

            if (arriving)
            {
                arriving = false;
            }

            if (path.Count <= pathId)
            {
                wait = 1f;
                move = false;
                return;
            }
            targetPos = path[pathId];
			// A next node more than half a unit higher or lower means a level change, so the
			// character tries to board a nearby elevator.
			if (Mathf.Abs(targetPos.y - transform.position.y) > 0.5f)
			{
				UseElevator();
			}

            // A reserved seat that is not yet occupied gets an extra final point 0.3 in front of
            // the anchor, so the walk ends where UseBench can take over.
            if (sitOn != null && !sitting)
            {
                path.Add(sitOn.transform.position + sitOn.transform.forward * 0.3f);
            }
            // The target object's position is appended as the real end point. targetPos is re-read
            // for the same pathId, so the current leg is unchanged.
            if (pathTarget != null)
            {
				path.Add(pathTarget.transform.position);
				targetPos = path[pathId];
			}

            move = true;
			travelTimer = 2f;
			SetLineRenderer();
        }
        else if (sitOn)
        {
            CheckPosition();
        }
        else if (pathTarget != null)
        {
			path.Add(pathTarget.transform.position);
			targetPos = path[pathId];
			move = true;
			travelTimer = 2f;
			SetLineRenderer();
		}
        else if (targetFollow == null)
        {
            wait = 5f;
            if (Application.isEditor)
            {
                ChangeThought("<color=#f00>No path! (err:1)</color>", 3f);
            }else
            {
                ChangeThought("<color=#f00>No path!</color>", 3f);
            }
        }

        // A new route for anything other than sitting makes a seated character stand up first.
        if (sitOn != null && sitting && pathPurpose != "sit")
        {
            wait = 1f;
            _UseBench = StartCoroutine(UseBench(null));
        }

    }

    /// <summary>
    /// Player orders. "follow" makes the player the follow target, and Update re-paths whenever the
    /// player moves more than a unit. "auto" becomes "build_auto", which ControlWorker alternates
    /// with "repair_auto". "mine" and "store" are refused. Orders in the job group clear the job
    /// queues. Any order other than follow drops the follow target.
    /// </summary>
    public void Command(string cmd)
    {
        if (cmd == "follow")
        {
            move = false;
            wait = 1f;
            path.Clear();
            SetLineRenderer();
            ChangeThought("Let's go", 3f);
            targetFollow = sp_ctrl.CTRL.PlayerObj;

            workerJob = cmd;
            if (sitOn != null)
            {
                _UseBench = StartCoroutine(UseBench(null));
            }
        }
        else if (cmd == "auto" || cmd == "build" || cmd == "repair" 
            || cmd == "mine" || cmd == "store" || cmd == "rest" || cmd == "work")
        {
            if (cmd == "mine" || cmd == "store")
            {
                ChangeThought("I can't do this!", 3f);
                wait = 3f;
                return;
            }
            else
            {
                move = false;
                wait = 1f;
                path.Clear();
                SetLineRenderer();
                ChangeThought("I going to " + (cmd == "auto" ? "work" : cmd), 3f);
                workerJob = cmd;
                if (workerJob == "auto")
                {
                    workerJob = "build_auto";
                }
                Job.Clear();
                JobTarget.Clear();
            }
        }
        else
        {
            ChangeThought("Unknown command!", 3f);
            wait = 3f;
        }

        if (workerJob != "follow")
        {
            targetFollow = null;
        }
    }
    
    /// <summary>
    /// Releases the rented room. Mode 0 is silent. Mode 1 charges once, with a random fee of 8 to
    /// 11 when a room is held and not yet paid. Mode 2 is an angry exit that marks the fee settled
    /// and leaves 1 second of stay. In every mode the owner is cleared, the controller link
    /// removed, roomID set to 0 and the cached room object list emptied.
    /// </summary>
    public void LeaveRoom(int mode)
    {
        if (mode == 1)
        {
            ChangeThought("I'm leaving!", 3f);
            if (roomID > 0 && !checkpaid)
            {
                checkpaid = true;
                int pay = Random.Range(8, 12);
                sp_ctrl.ShowPayment(transform.position, pay);
            }
        }
        else if (mode == 2)
        {
            checkpaid = true;
            ChangeThought("<color=#f00>Outrageous!</color>#mood_angry", 3f);
            stayTimer = 1f;
        }

        Globals.SetRoomOwner(roomID, null);
        sp_ctrl.CTRL.DisconnectRoomFromNPC(npcID);
        roomID = 0;
        
        roomObj.Clear();
    }

    /// <summary>
    /// Ends sleep. It first tries to step 0.6 units to the character's left, then right, testing a
    /// small sphere 0.1 above the floor. If both are blocked it stays put. A red debug ray then
    /// marks the side found blocked at body height.
    /// </summary>
    public void WakeUp(bool interrupted = false)
    {
        if (!sleeping)
        {
            return;
        }
        if (!Physics.CheckSphere(transform.position - transform.right * 0.6f + new Vector3(0f, 0.1f, 0f), 0.05f))
        {
            transform.Translate(new Vector3(-0.6f, 0f, 0f));
        }
        else if (!Physics.CheckSphere(transform.position + transform.right * 0.6f + new Vector3(0f, 0.1f, 0f), 0.05f))
        {
            transform.Translate(new Vector3(0.6f, 0f, 0f));
        }

        if (Physics.CheckSphere(transform.position - transform.right * 0.6f, 0.05f))
        {
            Debug.DrawRay(transform.position - transform.right * 0.6f, Vector3.up * 0.5f, Color.red, 10f);
        }
        else if (Physics.CheckSphere(transform.position + transform.right * 0.6f, 0.05f))
        {
            Debug.DrawRay(transform.position + transform.right * 0.6f, Vector3.up * 0.5f, Color.red, 10f);
        }

        transform.eulerAngles = Vector3.zero;
        Eye_l.SetActive(true);
        Eye_r.SetActive(true);
        transform.Find("human/boots_l2").gameObject.SetActive(true);
        transform.Find("human/boots_r2").gameObject.SetActive(true);
        if (gender == 1)
        {
            transform.Find("Head/human_head/eyel").gameObject.SetActive(true);
        }
        sleeping = false;
        sleep_pos = Vector3.zero;
        sleep_ang = 0f;
        // The info bar goes back to its standing height of 1.5, having been lowered for the lying
        // pose in GoToSleep.
        transform.Find("infobar").GetComponent<RectTransform>().localPosition = new Vector3(0f, 1.5f, 0f);
        GetComponent<Rigidbody>().isKinematic = false;
        move = false;
        wait = 1.5f;

        if (bedObj != null)
        {
            bedObj.transform.Find("Object/bed_1/cover_a").gameObject.SetActive(true);
            bedObj.transform.Find("Object/bed_1/cover_b").gameObject.SetActive(false);
        }

        ParticleSystem.EmissionModule em = transform.Find("SleepZ").GetComponent<ParticleSystem>().emission;
        em.enabled = false;
        SetSnoring(false);

        // An interrupted sleep costs 1 satisfaction. The first interruption only complains. The
        // second and later ones mark the stay as settled and cut it to 0.1 seconds, which ends the
        // visit.
        if (interrupted)
        {
            sleepInterruptCounter++;
            satisfaction--;
            List<string> thoughts99 = new List<string>(0);

            if (sleepInterruptCounter < 2)
            {
                thoughts99.Add("What the hell?!");
                thoughts99.Add("What are you doing?!");
                thoughts99.Add("I can't sleep here!");

                int thoughtNum = Random.Range(0, thoughts99.Count);
                ChangeThought(thoughts99[thoughtNum] + "#mood_bad", 3f);
            }
            else
            {
                thoughts99.Add("Outrageous!");
                thoughts99.Add("I'm leaving!");
                thoughts99.Add("Nonsense!");

                checkpaid = true;
                int thoughtNum = Random.Range(0, thoughts99.Count);
                ChangeThought(thoughts99[thoughtNum] + "#mood_angry", 3f);
                stayTimer = 0.1f;
            }
        }
        else if(!LeaveStation && energy >= 100)
        {
            // A guest that wakes rested, not asked to leave: after more than three minutes on the
            // station, waking ends the visit. Otherwise one wake in four adds 30 seconds and +2
            // satisfaction, and the rest add 5 seconds and +1.
            if (totalstay > 3f * 60f)
            {
                ChangeThought("<color=#0f0>I want to go home!</color>", 3f);
                stayTimer = 0.1f;
            }
            else if (Random.Range(0, 4) == 0)
            {
                stayTimer += 30f;
                ChangeThought("<color=#0f0>I slept very well!#mood_verygood</color>", 3f);
                satisfaction += 2;
            }
            else
            {
                stayTimer += 5f;
                ChangeThought("<color=#0f0>I slept well!</color>", 3f);
                satisfaction += 1;
            }
        }
        // Leaves at least 1 second of stay, so Update's countdown and the exit logic start from a
        // positive timer.
        if(stayTimer <= 0f)
        {
            stayTimer = 1f;
        }
    }

    /// <summary>
    /// Eyes close for the last 0.1 seconds of a 1 to 10 second countdown. They reopen when it
    /// crosses zero, and a new countdown starts. For example, at 3 seconds left the eyes stay open
    /// until 0.1 remains, then close for about 0.1 seconds. A countdown already at zero or below is
    /// reset to 1 with the eyes open.
    /// </summary>
    private void BlinkEyes()
    {
        if (sleeping)
        {
            return;
        }

        if (eyeBlink > 0)
        {
            eyeBlink -= Time.deltaTime;
            if (eyeBlink <= 0 && eyeOpen == false)
            {
                eyeBlink = Random.Range(1f, 10f);
                eyeOpen = true;
                Eye_l.SetActive(eyeOpen);
                Eye_r.SetActive(eyeOpen);
            }
            else if (eyeBlink < 0.1f && eyeOpen == true)
            {
                eyeOpen = false;
                Eye_l.SetActive(eyeOpen);
                Eye_r.SetActive(eyeOpen);
            }
        }
        else
        {
            eyeBlink = 1f;
            eyeOpen = true;
            Eye_l.SetActive(eyeOpen);
            Eye_r.SetActive(eyeOpen);
        }
    }

    /// <summary>
    /// Points the head by smoothing lookAtFrom toward lookAtTo. While walking, the head looks at
    /// the target node, or ahead when within a unit of it. Once the head has settled, TurnHeadTimer
    /// counts down before an idle behaviour is chosen. Passengers glance at a nearby player or
    /// start a talk when seated. Seated office workers look down at the desk or take up papers.
    /// </summary>
    private void TurnHead()
    {
        if(!sitting && accessoryEnd > 0)
        {
            accessoryEnd = 0f;
            UseAccessory("");
        }
        if (sleeping)
        {
            if (lookAtTo != Vector3.zero)
            {
                lookAtTo = Vector3.zero;
                Head.transform.localEulerAngles = Vector3.zero;
            }
            return;
        }

        if (move || lookAtTo == Vector3.zero)
        {
            TurnHeadTimer = 1f;
            if(Vector3.Distance(transform.position, targetPos) > 1f)
            {
                lookAtTo = targetPos + new Vector3(0f, 0.5f, 0f);
            }else
            {
                lookAtTo = Head.transform.position + transform.forward * lookRange;
            }

            if (lookAtFrom == Vector3.zero)
            {
                lookAtFrom = lookAtTo;
            }
        }
        else if (TurnHeadTimer > 0)
        {
            if(Vector3.Distance(lookAtFrom, lookAtTo) < 0.01f)
            {
                TurnHeadTimer -= Time.deltaTime;
            }
        }
        else if (NPC_Type == NPC_Types.Passenger)
        {
            bool newLook = true;
            int think = 0;
            if (sitting)
            {
                think = 2;
            }
            
            if (think == 0)
            {
                lookTarget = sp_ctrl.CTRL.PlayerObj.transform;
                // The player must be within 5 units and on the same level. The half-turn angle
                // must be under 35 degrees, meaning the player is within about 70 degrees of
                // facing. If the player is 60 degrees to the side, the half slerp gives 30 and the
                // head keeps tracking.
                if (Vector3.Distance(transform.position, lookTarget.position) < 5
                    && Mathf.Abs(transform.position.y - lookTarget.position.y) < 1)
                {
                    Vector3 localTarget = lookTarget.position - transform.position;
                    Quaternion quat = Quaternion.Slerp(this.transform.rotation,
                        Quaternion.LookRotation(localTarget), 0.5f);
                    Quaternion quat1 = Quaternion.Slerp(this.transform.rotation,
                        Quaternion.LookRotation(localTarget), 1.0f);
                    float a = Mathf.Abs(Mathf.DeltaAngle(quat.eulerAngles.y, quat1.eulerAngles.y));
                    if (Mathf.Abs(a) < 35f)
                    {
                        newLook = false;
                        TurnHeadBackTimer = Random.Range(2f, 5f);
                        TurnHeadTimer = TurnHeadBackTimer + Random.Range(3f, 15f);
                    }
                }
            }
            else if (think == 1)
            {
                UseAccessory("accessory");
                accessoryEnd = Random.Range(5f, 10f);
                TurnHeadBackTimer = accessoryEnd + 1;
                TurnHeadTimer = TurnHeadBackTimer + Random.Range(3f, 15f);
                newLook = false;
            }
            else if (think == 2 && FindTalkPartner())
            {
                newLook = false;
            }

            if (newLook)
            {
                float off = 2f;
                lookAtTo = Head.transform.position + transform.forward * lookRange
                    + new Vector3(Random.Range(-off, off), Random.Range(-off / 2f, off / 2f), Random.Range(-off, off));
                lookTarget = null;
                TurnHeadBackTimer = Random.Range(2f, 5f);
                TurnHeadTimer = TurnHeadBackTimer + Random.Range(3f, 15f);
            }
        }
        else if (NPC_Type == NPC_Types.OfficeWorker && sitting)
        {
            int think = Random.Range(0, 5);
            if (think == 0)
            {
                lookAtTo = Head.transform.position + transform.forward * lookRange + new Vector3(0, -1, 0);
                lookTarget = null;
                TurnHeadBackTimer = Random.Range(0.5f, 1);
                TurnHeadTimer = TurnHeadBackTimer + Random.Range(3f, 8f);
            }
            else if (think == 1)
            {
                UseAccessory("accessory_paper");
                accessoryEnd = Random.Range(1f, 3f);
                TurnHeadBackTimer = accessoryEnd + 1;
                TurnHeadTimer = TurnHeadBackTimer + Random.Range(3f, 15f);
            }
        }

        if (TurnHeadBackTimer > 0)
        {
            TurnHeadBackTimer -= Time.deltaTime;
            if (TurnHeadBackTimer <= 0)
            {
                lookAtTo = Head.transform.position + transform.forward * lookRange;
            }
        }

        if(sitting && accessoryEnd > 0)
        {
            accessoryEnd -= Time.deltaTime;
            if(accessoryEnd <= 0)
            {
                UseAccessory("");
            }
        }

        if (lookTarget != null)
        {
            lookAtTo = lookTarget.position + new Vector3(0, 0.75f, 0);
        }

        // SmoothDamp with 0.2 seconds smoothing and a speed cap of 80 gives a gradual head turn
        // instead of a snap.
        lookAtFrom = Vector3.SmoothDamp(lookAtFrom, lookAtTo, ref hVel, 0.2f, 80f);
        Head.transform.LookAt(lookAtFrom);

        if (lookTarget != null
            && Vector3.Distance(transform.position, lookTarget.position) > 5f
            && Mathf.Abs(transform.position.y - lookTarget.position.y) > 1)
        {
            lookAtTo = Head.transform.position + transform.forward * lookRange;
            lookTarget = null;
        }

        // Head yaw further than 60 degrees from straight ahead (local y between 60 and 300) resets
        // the gaze forward, so the head never twists backward.
        if (Mathf.Abs(Head.transform.localEulerAngles.y - 180) < 120
            || Mathf.Abs(Head.transform.localEulerAngles.y - 180) > 240)
        {
            lookAtTo = Head.transform.position + transform.forward * lookRange;
            lookTarget = null;
        }
    }

    /// <summary>
    /// Ends any current talk, then collects idle, seated, unpaired characters within 3 units and
    /// 0.3 height. Global_Units is scanned from index 1, so entry 0 is not considered. The last
    /// candidate found becomes the partner, and both sides get a greeting and a 3 to 6 second talk
    /// timer.
    /// </summary>
    private bool FindTalkPartner()
    {
        if (talkPartner != null)
        {
            talkPartner.TalkWith(null);
            talkPartner = null;
        }

        List<NPC> availNpc = new List<NPC>(0);
        NPC tmpNPC;
        for (int a = 1; a < sp_ctrl.Global_Units.Count; a++)
        {
            tmpNPC = sp_ctrl.Global_Units[a].GetComponent<NPC>();

            if (this != tmpNPC
                && Vector3.Distance(transform.position, sp_ctrl.Global_Units[a].transform.position) < 3
                && Mathf.Abs(transform.position.y - sp_ctrl.Global_Units[a].transform.position.y) < 0.3f
                && !tmpNPC.move
                && tmpNPC.sitting
                && tmpNPC.talkPartner == null)
            {
                availNpc.Add(tmpNPC);
            }
        }

        if (availNpc.Count > 0)
        {
            talkPartner = availNpc[availNpc.Count - 1];
            talkPartner.TalkWith(this);
            talkTimer = Random.Range(3f, 6f);
            ChangeThought(string.Format("Hello {0} !", talkPartner.npcID), TurnHeadBackTimer);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Partner side of a conversation. A non-null argument pairs up and greets. Null says goodbye
    /// using the current partner's id, so it expects talkPartner to be set when called.
    /// </summary>
    public void TalkWith(NPC npc)
    {
        if (npc != null)
        {
            talkPartner = npc;
            TurnHeadBackTimer = Random.Range(2f, 5f);
            TurnHeadTimer = TurnHeadBackTimer + Random.Range(3f, 15f);
            ChangeThought(string.Format("Hello {0} !", talkPartner.npcID), TurnHeadBackTimer);
        }
        else
        {
            lookPos = Vector3.zero;
            ChangeThought(string.Format("Bye {0} !", talkPartner.npcID), TurnHeadBackTimer);
            talkPartner = null;
        }
    }

    /// <summary>
    /// A non-empty name shows that child (for example "accessory" or "accessory_paper") and hides
    /// both hands. An empty name hides the last accessory and restores the hands. A name with no
    /// matching child does nothing.
    /// </summary>
    private void UseAccessory(string name)
    {
        if (name != "")
        {
            Transform tr = transform.Find(name);
            if (tr)
            {
                lastUsedAccessory = tr;
                tr.gameObject.SetActive(true);
                transform.Find("Hand_l").gameObject.SetActive(false);
                transform.Find("Hand_r").gameObject.SetActive(false);
            }
        }
        else
        {
            if (lastUsedAccessory != null)
            {
                lastUsedAccessory.gameObject.SetActive(false);
            }
            transform.Find("Hand_l").gameObject.SetActive(true);
            transform.Find("Hand_r").gameObject.SetActive(true);
            lastUsedAccessory = null;
        }
    }

    /// <summary>
    /// Tracks the room underfoot only when the character enters a new 0.25-unit cell. The position
    /// is shifted by 0.125 and rounded to quarters. For example, x 1.10 gives 1.225 × 4 = 4.9,
    /// which rounds to 5, so the cell is 1.25. x 1.00 gives 4.5, which Mathf.Round takes to the
    /// even 4, so the cell is 1.00.
    /// </summary>
    private void CheckBlock()
    {
        Vector3 bp = transform.position + new Vector3(0.125f, 0f, 0.125f);
        bp.x = Mathf.Round(bp.x * 4f) * 0.25f;
        bp.z = Mathf.Round(bp.z * 4f) * 0.25f;
        if (NPCBlockPosOld != bp)
        {
            NPCBlockPosOld = bp;
            int i = Placement.CheckInRoom(transform.position, -1);
            inRoom = i;
            if (inRoomOld != inRoom)
            {
                inRoomOld = inRoom;
                bool isRoom = false;
                if(inRoom > -1)
                {
                    if(Placement.Rooms[inRoom].type == 2)
                    {
                        isRoom = true;
                    }
                    // A copy of the room content list is kept, so Update's jukebox scan can
                    // iterate it while the room list changes.
                    roomContents = new List<GameObject>(Placement.Rooms[inRoom].content);
                }
                // Footsteps are muffled by a low-pass filter inside a guest room and get reverb
                // everywhere else.
                transform.Find("walking").GetComponent<AudioLowPassFilter>().enabled = isRoom;
                transform.Find("walking").GetComponent<AudioReverbFilter>().enabled = !isRoom;
            }

            // Each cell change inside the requested room uses up one step. Once the steps are
            // spent, the request is cleared and CheckPosition runs with a half-second wait.
            if (stopInRoom > -1 && stopInRoom == inRoom)
            {
                if (stopInRoomSteps > 0)
                {
                    stopInRoomSteps--;
                }
                else
                {
                    stopInRoom = -1;
                    wait = .5f;
                    CheckPosition();
                }
            }
        }
    }

    /// <summary>
    /// Per-frame logic: needs and timers, the elevator queue, the floor check, then one movement
    /// branch (follow, hold, walk, idle countdown). After that it runs staff control, the passenger
    /// idle gaze and conversation upkeep, and finally places the gaze target.
    /// </summary>
    private void Update()
    {
        // Height is snapped to whole units every frame, so characters stand on integer floor
        // levels. Any physics drift in y is discarded.
        tmpVec = transform.position;
        tmpVec.y = Mathf.Round(tmpVec.y);
        transform.position = tmpVec;

        if (wait <= 0 && pathTarget != null && move == false)
        {
            if (waitNull < 3f)
            {
                waitNull += Time.deltaTime;
            }else
            {
                wait = 0.1f;
                ChangeThought("Long Wait!!!", 1f);
            }
        }else
        {
            waitNull = 0f;
        }

        // Holding the plain accessory slowly restores fun at 0.5 per second.
        if(lastUsedAccessory != null 
            && lastUsedAccessory.name == "accessory"
            && fun < 100)
        {
            fun += Time.deltaTime * 0.5f;
            if(fun > 100f)
            {
                fun = 100f;
            }
        }

        // Eating only continues while seated in the canteen (canteenRoomIndex). Hunger falls 5 per
        // second while eating and rises 0.4 per second otherwise, or 0.2 while asleep. For
        // example, hunger goes from 0 to above 50 in about 125 awake seconds.
        if(canteenRoomIndex > -1
            && inRoom == canteenRoomIndex
            && foodAmount > 0
            && sitting)
        {
            foodAmount -= Time.deltaTime;
            if(foodAmount <= 0)
            {
                foodAmount = 0;
                transform.Find("Food").gameObject.SetActive(false);
                transform.Find("Hand_l").gameObject.SetActive(true);
                transform.Find("Hand_r").gameObject.SetActive(true);
                ChangeThought("It was delicious!#mood_good", 3f);
            }
            if(hunger > 0)
            {
                hunger -= Time.deltaTime * 5;
                if(hunger < 0)
                {
                    hunger = 0;
                }
            }
        }
        else if (hunger < 100)
        {
            hunger += Time.deltaTime * (sleeping ? 0.2f : 0.4f);
            if (hunger > 100)
            {
                hunger = 100;
            }
        }

        if (skipFood > 0)
        {
            skipFood -= Time.deltaTime;
            if (skipFood <= 0)
            {
                skipFood = 0f;
            }
        }

        // While asleep, energy rises 5 per second, so from 20 a guest is full in 16 seconds.
        // Reaching 100 wakes them. Until then, each frame adds deltaTime to the stay, which the
        // countdown further down takes away again, so the stay is effectively paused during sleep.
        if (sleeping)
        {
            if (energy < 100)
            {
                energy += Time.deltaTime * 5f;
                if (energy >= 100)
                {
                    energy = 100;
                    WakeUp();
                }
                else
                {
                    stayTimer += Time.deltaTime;
                }
            }
            if (comfort < 100)
            {
                comfort += Time.deltaTime * 2;
                if (comfort > 100)
                {
                    comfort = 100;
                }
            }
        }
        else {
            if (roomContentCheck > 0)
            {
                roomContentCheck -= Time.deltaTime;
            }else
            {
                // Every 3 seconds the room snapshot is scanned for an active Jukebox. The last one
                // found becomes the fun target, which adds 2 fun per second while it stays active.
                // It is rechecked once a second.
                roomContentCheck = 3f;
                for (int a = 0; a < roomContents.Count; a++)
                {
                    if (roomContents[a].name.Equals("Jukebox")
                         && Globals.CheckActive(roomContents[a]))
                    {
                        funTarget = roomContents[a];
                    }
                }
            }
            if(funTarget != null)
            {
                if(checkFunTarget > 0f)
                {
                    checkFunTarget -= Time.deltaTime;
                }else
                {
                    checkFunTarget = 1f;
                    if (!Globals.CheckActive(funTarget))
                    {
                        funTarget = null;
                    }
                }

                if (fun < 100)
                {
                    fun += Time.deltaTime * 2f;
                    if (fun > 100f)
                    {
                        fun = 100f;
                    }
                }
            }
            else if (fun > 0)
            {
                fun -= Time.deltaTime * 0.8f;
                if (fun < 0)
                {
                    fun = 0;
                }
            }

            
            // Awake energy falls 0.5 per second, so from 100 it takes 140 seconds to reach the
            // sleep threshold of 30.
            if (energy > 0f)
            {
                energy -= Time.deltaTime * 0.5f;
                if (energy < 0f)
                {
                    energy = 0f;
                }
            }
            if (!sitting)
            {
                if (comfort > 0f)
                {
                    comfort -= Time.deltaTime;
                    if (comfort < 0)
                    {
                        comfort = 0;
                    }
                }
            }
            else if (comfort < 100)
            {
                comfort += Time.deltaTime * 2;
                if (comfort > 100)
                {
                    comfort = 100;
                }
            }
        }



        // Once fewer than 5 seconds of stay remain, this checks every 60th frame for a passenger
        // ship that has not begun CloseGate and has a dock, and adopts the first one found.
        if(shuttle == null && stayTimer < 5 && Time.frameCount % 60 == 0)
        {
            for(int a = 0; a < sp_ctrl.Global_Ships.Count; a++)
            {
                // Only a passenger ship that has a dock and whose phase is still before CloseGate
                // qualifies. The chosen dock is remembered in DockObj.
                if (sp_ctrl.Global_Ships[a].scr                    
                    && sp_ctrl.Global_Ships[a].scr.Type == Trader.ShipType.Passenger
                    && sp_ctrl.Global_Ships[a].scr.phase < Trader.Phase.CloseGate
                    && sp_ctrl.Global_Ships[a].scr.Dock)
                {
                    shuttle = sp_ctrl.Global_Ships[a].scr;
                    DockObj = shuttle.Dock.gameObject;
                    ChangeThought(
                        shuttle.Type.ToString()
                        + " coming to "
                        + (DockObj.transform.position).ToString()
                        );
                    break;
                }
            }
        }

        if (NPC_Type == NPC_Types.Passenger)
        {
            // The air-pressure timer restarts whenever the block position changes and otherwise
            // counts down. NoAirDelay counts down the cooldown between LowAirIssues calls.
            if (NPCAirPressureTimer <= 0f
                    || NPCAirPressurePos != NPCBlockPos)
            {
                NPCAirPressurePos = NPCBlockPos;
                NPCAirPressureTimer = 1f;
            }
            else
            {
                NPCAirPressureTimer -= Time.deltaTime;
            }
            if (NoAirDelay > 0f)
            {
                NoAirDelay -= Time.deltaTime;
            }

            totalstay += Time.deltaTime;
        }

        // A character that falls below y -5 is treated as lost: its room is released and it is
        // removed with its luggage.
        if (transform.position.y < -5)
        {
            LeaveRoom(0);
            sp_ctrl.GlobalUnits_Remove(gameObject);
            if (Luggage != null)
            {
                Destroy(Luggage);
            }
            Destroy(gameObject);
        }

        if (path.Count > 0)
        {
            float dY = path[path.Count - 1].y - transform.position.y;
            if (dY > 0.5f)
            {
                needElevator = 1;
            }else if (dY < -0.5f)
            {
                needElevator = -1;
            }
            else
            {
                needElevator = 0;
            }
        }else
        {
            needElevator = 0;
        }
        // While riding an elevator, UsingElevator owns the position, so the rest of the frame is
        // skipped.
        if (inElevator)
        {
            return;
        }
        // Elevator queues: if the nearest elevator's up or down list starts with another
        // character's id, this character waits, skipping the rest of the frame, until it is first
        // in line for its direction.
        if (nearestElevator != null)
        {
            if (needElevator > 0)
            {
                if (nearestElevator.npcUsedUp.Count > 0 && nearestElevator.npcUsedUp[0] != npcID)
                {
                    return;
                }
            }
            else if (needElevator < 0)
            {
                if (nearestElevator.npcUsedDown.Count > 0 && nearestElevator.npcUsedDown[0] != npcID)
                {
                    return;
                }
            }
        }

        CheckFloor();

        if (waitForPath > 0)
        {
            waitForPath -= Time.deltaTime;
            if (waitForPath <= 0)
            {
                move = false;
                wait = 5f;
                path.Clear();
                SetLineRenderer();
                ChangeThought("<color=#f00>No path received</color>", 3f);
            }
        }

        if (stayTimer > 0)
        {
            stayTimer -= Time.deltaTime;
            if (stayTimer < 0)
            {
                stayTimer = 0;
            }
        }

        // Following re-paths only when the followed object has moved more than a unit since the
        // last request. holdMove is zeroed so the follow isn't held up.
        if (targetFollow != null && Vector3.Distance(targetFollowPos, targetFollow.transform.position) > 1f)
        {
            holdMove = 0f;
            holdMoveLook = targetFollow;
            targetFollowPos = targetFollow.transform.position;
            PF.PathFind(gameObject, targetFollow.transform.position);
        }
        else if (holdMove > 0)
        {
            holdMove -= Time.deltaTime;
            if (holdMove <= 0f)
            {
                holdMoveLook = null;
            }
            else if (holdMoveLook != null)
            {
                Turn(holdMoveLook.transform.position);
                lookAtTo = holdMoveLook.transform.position + new Vector3(0f, 0.65f, 0f);
            }
        }
        else if (move)
        {
            Debug.DrawLine(transform.position, targetPos, npcColor);
            if (talkPartner != null)
            {
                talkPartner.TalkWith(null);
                talkPartner = null;
            }

            // A node more than a unit above or below, with no stairs or elevator involved, is
            // tolerated for 2 seconds. After that the walk is abandoned in place.
            if (Mathf.Abs(transform.position.y - targetPos.y) > 1
                && OnStairs == 0
                && !inElevator)
            {
                if(highYdiffTimer < 2f)
                {
                    highYdiffTimer += Time.deltaTime;
                }else
                {
                    highYdiffTimer = 0f;
                    if (Application.isEditor)
                    {
                        ChangeThought("<color=#a0f>DEV: Target out of (Y)</color>");
                    }
                    path.Clear();
                    SetLineRenderer();
                    move = false;
                    wait = 1f;
                    targetPos = transform.position;
                    return;
                }
            }else
            {
                highYdiffTimer = 0f;
            }
            
            Turn();
            float targetDist = Vector3.Distance(transform.position, targetPos);
            // A follower stops once within a unit of the followed object and drops the rest of the
            // route.
            if (targetFollow != null && Vector3.Distance(transform.position, targetFollow.transform.position) < 1f)
            {
                path.Clear();
                SetLineRenderer();
                pathPurpose = "";
                move = false;
            }
            else if (targetDist < 0.1f || (sitOn && Vector3.Distance(transform.position, sitOn.position) < 0.65f))
            {
                PathEnd();
            }
            else if (wait <= 0)
            {
                Vector3 dirr = targetPos - transform.position;
                Vector3 dir = dirr.normalized;

                // Speed factors, first match wins: resting staff with over 10 seconds left walk at
                // 0.65, runners at 1.5, and guests whose luggage is set down with over 15 seconds
                // of stay at 0.8. For example, a 1.3-speed runner moves 1.95 units per second.
                float spd = speed;
                if (workerJob == "rest" && stayTimer > 10f)
                {
                    spd *= 0.65f;
                }else if(run)
                {
                    spd *= 1.5f;
                }else if(stayTimer > 15f && roomID > 0 && luggagePos != Vector3.zero)
                {
                    spd *= 0.8f;
                }

                transform.position += dir * Time.deltaTime * spd;

                if(travelTimer > 0f)
                {
                    travelTimer -= Time.deltaTime;
                }else
                {
                    travelTimer = 1f;
                    travelDistTotal += Mathf.Floor(travelDist * 10f) / 10f;
                    travelDist = 0f;
                }

                if (Vector3.Distance(lastpos, transform.position) > 0.3f)
                {
                    lastpos = transform.position;
                    stuckTimer = 1.5f;
                    stuckCount = 0;
                }else if (stuckTimer > 0)
                {
                    stuckTimer -= Time.deltaTime;
                    if(stuckTimer <= 0f)
                    {
                        stuckTimer = 0;
                        path.Clear();
                        SetLineRenderer();
                        move = false;
                        wait = 1f;
                        Debug.DrawLine(transform.position, targetPos, Color.red, 5f);
                        Debug.DrawRay(targetPos, Vector3.up * 0.5f, Color.red, 5f);
                        targetPos = transform.position;
                        ChangeThought("<color=#f00>I'm stuck</color>", 3f);
                    }
                }
                
                // A current node more than 30 units away is abandoned. A walk to the shuttle stops
                // as soon as the shuttle is no longer docked, and ShuttleMissed makes the
                // passenger run next time.
                if(Vector3.Distance(transform.position, targetPos) > 30)
                {
                    path.Clear();
                    SetLineRenderer();
                    move = false;
                    wait = 1f;
                    targetPos = transform.position;
                    ChangeThought("<color=#f00>Target far away</color>", 3f);
                } else if (pathPurpose == "shuttle" && shuttle != null && !shuttle.Docked)
                {
                    path.Clear();
                    SetLineRenderer();
                    move = false;
                    wait = 1f;
                    targetPos = transform.position;
                    ShuttleMissed();
                    pathPurpose = "";
                }
            }else if(wait > 0)
            {
                wait -= Time.deltaTime;
            }
        }
        else if (wait > 0 && !sleeping)
        {
            wait -= Time.deltaTime;
            
            if (waitForPath <= 0 && wait <= 0 && (NPC_Type == NPC_Types.Passenger || stayTimer <= 0))
            {
                GetPath();
            }
        }
        else if(targetFollow != null && Vector3.Distance(transform.position, targetFollow.transform.position) < 1f)
        {
            Turn(targetFollow.transform.position);
            lookAtTo = targetFollow.transform.position + new Vector3(0f, 0.65f, 0f);
        }

        // Once the stay is over, an idle character keeps re-arming a 1-second wait, so GetPath
        // keeps retrying the leave sequence.
        if (stayTimer <= 0 && wait <= 0 && !move)
        {
            wait = 1f;
        }

        if (NPC_Type == NPC_Types.Worker && stayTimer > 3f && holdMove <= 0f && targetFollow == null)
        {
            ControlWorker();
        }
        if (NPC_Type == NPC_Types.OfficeWorker && stayTimer > 3f && holdMove <= 0f && targetFollow == null)
        {
            ControlOfficeWorker();
        }
        // Idle, awake, non-eating passengers pick a gaze behaviour every 3 to 6 seconds. Seated
        // ones look around (2 in 5), do nothing (1 in 5), look at the nearest unit (1 in 5) or use
        // the accessory (1 in 5). Standing ones look around (2 in 3) or at the nearest unit (1 in
        // 3). Any talk and accessory in use are ended first.
        if (NPC_Type == NPC_Types.Passenger && !move && !sleeping && foodAmount == 0f)
        {
            if(findLook > 0f)
            {
                findLook -= Time.deltaTime;
            }else
            {
                findLook = Random.Range(3f, 6f);

                lookTarget = null;
                if (talkPartner != null)
                {
                    talkPartner.TalkWith(null);
                    talkPartner = null;
                    transform.Find("TalkBubble").gameObject.SetActive(false);
                }
                if (lastUsedAccessory != null)
                {
                    UseAccessory("");
                }
                if (useIt == null)
                {
                    List<int> thinks = new List<int>(0);
                    if (sitting)
                    {
                        thinks.Add(0);// look
                        thinks.Add(0);
                        thinks.Add(1);
                        thinks.Add(2);
                        thinks.Add(3);// Accessory
                    }
                    else
                    {
                        thinks.Add(0);// look
                        thinks.Add(0);
                        thinks.Add(2);
                    }
                    int thinkNum = thinks[Random.Range(0, thinks.Count)];
                    if (thinkNum == 0)
                    {
                        lookPos = transform.position + transform.forward * 5 + new Vector3(Random.Range(-2f, 2f), Random.Range(-2f, 2f), Random.Range(-2f, 2f));
                    }
                    else if (thinkNum == 1)
                    {

                    }
                    else if (thinkNum == 2)
                    {
                        float distance2 = 999f;
                        int index = -1;
                        for (int a = 0; a < sp_ctrl.Global_Units.Count; a++)
                        {
                            if (sp_ctrl.Global_Units[a] != gameObject)
                            {
                                float dist = Vector3.Distance(transform.position, sp_ctrl.Global_Units[a].transform.position);
                                if (distance2 > dist)
                                {
                                    distance2 = dist;
                                    index = a;
                                }
                            }
                        }
                        if (index > -1)
                        {
                            lookTarget = sp_ctrl.Global_Units[index].transform;
                        }
                    }
                    else if (thinkNum == 3)
                    {
                        UseAccessory("accessory");
                    }
                }
            }
        }else if(path.Count > pathId + 1 && Vector3.Distance(transform.position, path[pathId + 1]) > 1)
        {
            lookPos = path[pathId + 1] + new Vector3(0, 0.6f, 0f);
        }
        else
        {
            lookPos = Vector3.zero;
        }

        if (talkPartner != null)
        {
            if(talkTimer > 0f)
            {
                talkTimer -= Time.deltaTime;
            }else
            {
                talkPartner.TalkWith(null);
                talkPartner = null;
                transform.Find("TalkBubble").gameObject.SetActive(false);
            }
        }

        // Walking or sleeping ends any conversation, gaze target and accessory. Otherwise the gaze
        // falls, in order, on the accessory in hand, the look target (dropped beyond 5 units), the
        // talk partner, or the device in use while seated.
        if (move || sleeping)
        {
            if (talkPartner != null)
            {
                talkPartner.TalkWith(null);
                talkPartner = null;
                transform.Find("TalkBubble").gameObject.SetActive(false);
            }
            if (lookTarget != null)
            {
                lookTarget = null;
            }
            if(lastUsedAccessory != null)
            {
                UseAccessory("");
            }

            if(sleeping)
            {
                lookPos = Vector3.zero;
            }
        }
        else if (lastUsedAccessory)
        {
            lookPos = transform.position + transform.forward * 0.4f + new Vector3(0f, 0.5f, 0f);
        }
        else if (lookTarget != null)
        {
            lookPos = lookTarget.position + new Vector3(0f, 0.9f, 0f);
			if (Vector3.Distance(transform.position, lookPos) > 5f)
			{
				lookTarget = null;
			}
		}
        else if (talkPartner != null)
        {
            lookPos = talkPartner.transform.position + talkPartner.transform.forward * 0.4f + new Vector3(0f, 0.8f, 0f);
        }
        else if (useIt != null && sitting)
        {
            lookPos = useIt.transform.position;
        }

        // Sleepy characters (energy under 30) and sleepers let the LookAt point drift to just
        // ahead and slightly up, which reads as a drooping gaze.
        if (sleeping || energy < 30f)
        {
            LookAt.position = Vector3.Lerp(LookAt.position, transform.position + transform.forward + transform.up * 0.2f, Time.deltaTime * 5f);
        }
        else if (lookPos != Vector3.zero)
        {
            LookAt.position = Vector3.Lerp(LookAt.position, lookPos, Time.deltaTime * 3f);

            if (Mathf.Abs(Head.transform.localEulerAngles.y - 180) < 120
                || Mathf.Abs(Head.transform.localEulerAngles.y - 180) > 240)
            {
                lookPos = Vector3.zero;
                lookTarget = null;
            }
        }else
        {
            LookAt.position = Vector3.Lerp(LookAt.position, transform.position + new Vector3(0f, 0.9f, 2f) + transform.forward, Time.deltaTime * 3f);
        }

        // LookAt is clamped in local space to at least 1 unit ahead, 3 units to either side, 3
        // below and 2 above, so whatever consumes it never points backward or at extreme angles.
        tmpV = LookAt.localPosition;
        if(tmpV.z < 1f)
        {
            tmpV.z = 1f;
            LookAt.transform.localPosition = tmpV;
        }
        if(tmpV.x < -3f)
        {
            tmpV.x = -3f;
            LookAt.transform.localPosition = tmpV;
        }else if(tmpV.x > 3f)
        {
            tmpV.x = 3f;
            LookAt.transform.localPosition = tmpV;
        }
        if (tmpV.y < -3f)
        {
            tmpV.y = -3f;
            LookAt.transform.localPosition = tmpV;
        }
        else if (tmpV.y > 2f)
        {
            tmpV.y = 2f;
            LookAt.transform.localPosition = tmpV;
        }
    }

    /// <summary>
    /// Office worker loop, gated by wait. "rest" wanders whenever no path is held. "work" reserves
    /// the nearest powered PcDesk and paths to it; with no desk it falls back to rest. Once seated
    /// it reports working every 5 seconds.
    /// </summary>
    private void ControlOfficeWorker()
    {
        if (wait > 0)
        {
            return;
        }

        if (workerJob == "rest")
        {
            if (path.Count == 0)
            {
                PF.PathFind_Wander(gameObject);
                workerDo = "getpath";
                ChangeThought("Resting..", 0.5f);
                wait = 1f;
                return;
            }
        }else if (workerJob == "work")
        {
            if(!sitting && sitOn == null)
            {
                FindBench("PcDesk");
                wait = 0.5f;
                workerDo = "waitpath";
                if (sitOn == null)
                {
                    ChangeThought("Desk not found!", 2f);
                    workerDo = "idle";
                    workerJob = "rest";
                    wait = 3f;
                    return;
                }
            }else if(sitting)
            {
                workerDo = "working";
                ChangeThought("Working..", 0.5f);
                wait = 5f;
                return;
            }
        }
    }

    /// <summary>
    /// Worker loop. Between jobs it picks the nearest matching Buildable that the pathfinder can
    /// reach from at least one side. On a job it walks to a free neighbouring cell and applies work
    /// in 0.5-second steps. The auto jobs alternate between building and repairing when nothing is
    /// found.
    /// </summary>
    private void ControlWorker()
    {
        // An idle worker with a job faces the target and looks slightly above its base.
        if (!move && JobTarget.Count > 0 && JobTarget[0] != null)
        {
            Turn(JobTarget[0].transform.position);
            lookAtTo = JobTarget[0].transform.position + new Vector3(0f, 0.35f, 0f);
        }

        if(checkBuildables > 0)
        {
            checkBuildables -= Time.deltaTime;
        }

        if (wait > 0)
        {
            return;
        }

        if (workerJob == "rest")
        {
            if (path.Count == 0)
            {
                PF.PathFind_Wander(gameObject);
                workerDo = "getpath";
                ChangeThought("Resting..", 0.5f);
                wait = 1f;
                return;
            }
        }
        else if (Job.Count == 0)
        {
            Buildable scr;
            workerDo = "idle";
            if (workerJob.StartsWith("build"))
            {
                if (checkBuildables <= 0f)
                {
                    float distance = 999f;
                    float distance2;
                    GameObject target = null;
                    foreach (GameObject b in sp_ctrl.Global_Objects)
                    {
                        scr = b.GetComponent<Buildable>();

                        // Build candidates are unfinished objects (State below 1) with a
                        // pathfinding node on at least one of the four side cells. The nearest
                        // such object wins, starting from a 999-unit limit.
                        if (scr && scr.Properties.State < 1)
                        {

                            distance2 = Vector3.Distance(transform.position, b.transform.position);
                            if (PF.CheckNode(b.transform.position + new Vector3(-1f, 0f, 0f))
                                || PF.CheckNode(b.transform.position + new Vector3(1f, 0f, 0f))
                                || PF.CheckNode(b.transform.position + new Vector3(0f, 0f, -1f))
                                || PF.CheckNode(b.transform.position + new Vector3(0f, 0f, 1f))
                                )
                            {
                                if (distance > distance2)
                                {
                                    distance = distance2;
                                    target = b;
                                }
                            }
                        }
                    }
                    if (target != null)
                    {
                        Job.Add("build");
                        JobTarget.Add(target);
                        workerDo = "getpath";
                    }
                }
            }
            else if (workerJob.StartsWith("repair"))
            {
                if (checkBuildables <= 0f)
                {
                    float distance = 999f;
                    float distance2;
                    GameObject target = null;
                    foreach (GameObject b in sp_ctrl.Global_Objects)
                    {
                        scr = b.GetComponent<Buildable>();

                        // Repair candidates are finished objects (State exactly 1) with positive
                        // Damage, chosen the same nearest-reachable way.
                        if (scr
                            && scr.Properties.State == 1 && scr.Damage > 0)
                        {
                            distance2 = Vector3.Distance(transform.position, b.transform.position);
                            if (PF.CheckNode(b.transform.position + new Vector3(-1f, 0f, 0f))
                                || PF.CheckNode(b.transform.position + new Vector3(1f, 0f, 0f))
                                || PF.CheckNode(b.transform.position + new Vector3(0f, 0f, -1f))
                                || PF.CheckNode(b.transform.position + new Vector3(0f, 0f, 1f))
                                )
                            {
                                if (distance > distance2)
                                {
                                    distance = distance2;
                                    target = b;
                                }
                            }
                        }
                    }
                    if (target != null)
                    {
                        Job.Add("repair");
                        JobTarget.Add(target);
                        workerDo = "getpath";
                    }
                }
            }
            
            // With nothing found, an auto job switches to the other kind and checks again after 5
            // seconds. A manual job just reports "No task!" and retries after 5 seconds.
            if(workerDo == "idle")
            {
                if (workerJob.EndsWith("_auto"))
                {
                    if (workerJob.StartsWith("build"))
                    {
                        workerJob = "repair_auto";
                        ChangeThought("Check damages", 0.5f);
                        wait = 5f;
                        return;
                    }
                    else if (workerJob.StartsWith("repair"))
                    {
                        workerJob = "build_auto";
                        ChangeThought("Check builds", 0.5f);
                        wait = 5f;
                        return;
                    }
                }
                else
                {
                    ChangeThought("No task!", 0.5f);
                    wait = 5f;
                    return;
                }
            }
        }
        else
        {
            if (Job[0] == "build" || Job[0] == "repair")
            {
                if (JobTarget[0] != null)
                {
                    Vector3 or = JobTarget[0].transform.position;
                    // Work happens within 1.5 units. Farther away, with no route, the worker tries
                    // the side cells in the order +x, -x, +z, -z and paths to the first whose
                    // structure value is 1. If none qualifies, the job is dropped.
                    if (Vector3.Distance(transform.position, or) > 1.5f)
                    {
                        if(path.Count == 0)
                        {
                            or = JobTarget[0].transform.position;
                            or.x += 1;
                            if (sp_ctrl.CTRL.GetStructureValue(or) == 1)
                            {
                                PF.PathFind(gameObject, or);
                                workerDo = "waitpath";
                                wait = 2f;
                                return;
                            }
                            or = JobTarget[0].transform.position;
                            or.x -= 1;
                            if (sp_ctrl.CTRL.GetStructureValue(or) == 1)
                            {
                                PF.PathFind(gameObject, or);
                                workerDo = "waitpath";
                                wait = 2f;
                                return;
                            }
                            or = JobTarget[0].transform.position;
                            or.z += 1;
                            if (sp_ctrl.CTRL.GetStructureValue(or) == 1)
                            {
                                PF.PathFind(gameObject, or);
                                workerDo = "waitpath";
                                wait = 2f;
                                return;
                            }
                            or = JobTarget[0].transform.position;
                            or.z -= 1;
                            if (sp_ctrl.CTRL.GetStructureValue(or) == 1)
                            {
                                PF.PathFind(gameObject, or);
                                workerDo = "waitpath";
                                wait = 2f;
                                return;
                            }

                            ChangeThought("Can't reach target!", 3f);
                            workerDo = "idle";
                            wait = 5f;
                            Debug.DrawLine(transform.position, JobTarget[0].transform.position, Color.red, 5f);
                            Job.RemoveAt(0);
                            JobTarget.RemoveAt(0);
                        }else
                        {
                            Debug.DrawLine(transform.position, JobTarget[0].transform.position, Color.green);
                        }
                    }
                    else
                    {
                        if (Job[0] == "build")
                        {
                            // Building advances the target by 0.2 per call and finishes when the
                            // returned state reaches 1. It then raises the controller's
                            // structuresChanged to at least 0.5 seconds.
                            if (JobTarget[0].GetComponent<Buildable>().SetBuildState(0.2f) >= 1f)
                            {
                                ChangeThought("Build done!", 0.5f);
                                wait = 1f;
                                Job.RemoveAt(0);
                                JobTarget.RemoveAt(0);

                                if (sp_ctrl.CTRL.structuresChanged < 0.5f)
                                {
                                    sp_ctrl.CTRL.structuresChanged = 0.5f;
                                }
                            }
                            else
                            {
                                ChangeThought("Build, build..", 0.5f);
                                wait = 0.5f;
                            }
                        }
                        else if (Job[0] == "repair")
                        {
                            // Repair lowers damage by 0.2 per call and finishes when the returned
                            // remaining damage is 0 or less.
                            if (JobTarget[0].GetComponent<Buildable>().Repair(0.2f) <= 0f)
                            {
                                ChangeThought("Repair done!", 0.5f);
                                wait = 1f;
                                Job.RemoveAt(0);
                                JobTarget.RemoveAt(0);
                            }
                            else
                            {
                                ChangeThought("Fix it!", 0.5f);
                                wait = 0.5f;
                            }
                        }
                    }
                }
                else
                {
                    // A target destroyed while queued is dropped after a 1-second pause.
                    wait = 1f;
                    Job.RemoveAt(0);
                    JobTarget.RemoveAt(0);
                }
            }
        }
    }

    /// <summary>
    /// Counts the miss in rush and switches on running, so the next walk goes at 1.5 times speed,
    /// and shows one of four reactions.
    /// </summary>
    void ShuttleMissed()
    {
        rush++;
        run = true;
        int thinkN = Random.Range(0, 4);
        if (thinkN == 0)
        {
            ChangeThought("Damn!", 1f);
        }
        else if (thinkN == 1)
        {
            ChangeThought("I missed the shuttle!", 1f);
        }
        else if (thinkN == 2)
        {
            ChangeThought("I missed it!", 1f);
        }
        else
        {
            ChangeThought("...", 1f);
        }
    }

    /// <summary>
    /// Hands the carried item back through its ItemType and swaps the item's hand meshes for the
    /// character's own.
    /// </summary>
    void DropItem()
    {
        CarryItem.GetComponent<ItemType>().CallDropDown(gameObject);
        Transform tr = CarryItem.transform.Find("Hand_l");
        if (tr)
        {
            tr.gameObject.SetActive(false);
        }
        tr = CarryItem.transform.Find("Hand_r");
        if (tr)
        {
            tr.gameObject.SetActive(false);
        }
        transform.Find("Hand_l").gameObject.SetActive(true);
        transform.Find("Hand_r").gameObject.SetActive(true);

        CarryItem = null;
    }

    /// <summary>
    /// Opposite of DropItem: the item's own hand children, where present, replace the character's
    /// hands while it is carried.
    /// </summary>
    public void GrabItem(GameObject go)
    {
        go.GetComponent<ItemType>().Carry(gameObject);
        Transform tr = go.transform.Find("Hand_l");
        if (tr)
        {
            tr.gameObject.SetActive(true);
            transform.Find("Hand_l").gameObject.SetActive(false);
        }
        tr = go.transform.Find("Hand_r");
        if (tr)
        {
            tr.gameObject.SetActive(true);
            transform.Find("Hand_r").gameObject.SetActive(false);
        }
        CarryItem = go;
    }

    /// <summary>
    /// Stops walking and waits until the spot one unit ahead has no non-floor object within 0.5.
    /// The check applies only while the "Item" holder has children. It complains at most every 6
    /// seconds, polls once a second, then drops the item and resumes walking after half a second.
    /// </summary>
    IEnumerator TryDropItem()
    {
        move = false;
        bool done = false;
        int saydelay = 0;
        while (!done)
        {
            done = true;
            if (transform.Find("Item").childCount > 0)
            {
                foreach (GameObject b in sp_ctrl.Global_Objects)
                {
                    if (!b.CompareTag("Floor")
                    && Vector3.Distance(transform.position + transform.forward, b.transform.position) < 0.5f)
                    {
                        done = false;
                    }
                }
            }
            if (!done)
            {
                if (saydelay > 0)
                {
                    saydelay--;
                }else
                {
                    saydelay = 5;
                    ChangeThought("<color=#fa0>Can't put down!</color>", 2f);
                }
                yield return new WaitForSeconds(1f);
            }
        }
        DropItem();
        ChangeThought("<color=#0f0>Here you go!</color>", 2f);
        yield return new WaitForSeconds(0.5f);
        move = true;
    }

    void OnDestroy()
    {
        Globals.NPCs.Remove(this);
    }

    /// <summary>
    /// Called on reaching the current node. It advances to the next node, or on the last node
    /// finishes the walk.
    /// </summary>
    private void PathEnd()
    {
        if (DropItemAt > -1 && DropItemAt == pathId)
        {
            DropItemAt = -1;
            StartCoroutine(TryDropItem());
        }

        if (pathId < path.Count - 1)
        {
			pathId++;
			targetPos = path[pathId];
			if (Application.isEditor)
			{
				Debug.DrawLine(transform.position, targetPos, Color.cyan, 5f);
			}
			// The elevator check uses the height of the final node, so a route ending on another
			// level tries to board at every intermediate node.
			if (path.Count > 0 && Mathf.Abs(path[path.Count - 1].y - transform.position.y) > 0.5f)
			{
				UseElevator();
			}
		}
		else
        {
            // Leaving passengers who reach within 2 units of a passenger shuttle's entrypoint add
            // their satisfaction to the reputation, pay 2 when exactly without a room (roomID 0),
            // and are removed with their luggage.
            if (stayTimer < 5f && shuttle != null && shuttle.Type == Trader.ShipType.Passenger 
                && Vector3.Distance(shuttle.transform.Find("entrypoint").transform.position, transform.position) < 2)
            {
                sp_ctrl.CTRL.AddReputation(satisfaction);
                if(roomID == 0)
                {
                    sp_ctrl.ShowPayment(transform.position, 2);
                }
                sp_ctrl.GlobalUnits_Remove(gameObject);
                if (Luggage != null)
                {
                    Destroy(Luggage);
                }
                Destroy(gameObject);
                return;
            }
            move = false;
            // The pause after arrival: 1 to 3 seconds when wandering with stay left, 1 second when
            // leaving, and 0.1 seconds when a target or purpose follows so CheckPosition's result
            // acts quickly. The waiting room overrides this with 2 to 5 seconds.
            if(pathTarget == null && pathPurpose == "")
            {
                if (stayTimer > 3)
                {
                    wait = Random.Range(1f, 3f);
                }
                else
                {
                    wait = 1f;
                }
            }else
            {
                wait = 0.1f;
            }

            if(pathPurpose == "waitingroom")
            {
                wait = Random.Range(2f, 5f);
            }

            path.Clear();
            SetLineRenderer();
            CheckPosition();
            pathPurpose = "";
        }
    }

    /// <summary>
    /// Acts on where the walk ended. It handles the exit point, removal of traders, taking a
    /// reserved seat, and the pathTarget purpose. hit is an object just collided with, which counts
    /// as reaching it.
    /// </summary>
    void CheckPosition(GameObject hit = null)
    {
        // The exit point is fixed at (0, 1, -6.8). GetPath sends leaving passengers within half a
        // unit of it on x, and arriving within 1 unit ends the visit as at the shuttle.
        if (NPC_Type == NPC_Types.Passenger && stayTimer <= 0 && Vector3.Distance(new Vector3(0f, 1f, -6.8f), transform.position) < 1f)
        {
            sp_ctrl.CTRL.AddReputation(satisfaction);
            if (roomID == 0)
            {
                sp_ctrl.ShowPayment(transform.position, 2);
            }
            sp_ctrl.GlobalUnits_Remove(gameObject);
            if (Luggage != null)
            {
                Destroy(Luggage);
            }
            Destroy(gameObject);
            return;
        }
        else if(NPC_Type == NPC_Types.Trader)
        {
            if (RemoveOnPathEnd)
            {
                sp_ctrl.Global_Units.Remove(gameObject);
                Destroy(gameObject);
            }
        }
        else if (sitOn != null)
        {
            // Within 0.8 of the reserved seat the character sits and gains 1 satisfaction. Farther
            // away it walks straight to 0.3 in front of the anchor without a new route.
            if(Vector3.Distance(transform.position, sitOn.position) < 0.8f)
            {
                _UseBench = StartCoroutine(UseBench(sitOn));
                satisfaction++;
            }
            else
            {
                path.Clear();
                pathId = 0;
                path.Add(sitOn.transform.position + sitOn.transform.forward * 0.3f);
                targetPos = path[0];
                move = true;
                SetLineRenderer();
            }
        }

        if (pathTarget != null)
        {
            // Reach tests ignore height: the target point is taken at the character's own y.
            Vector3 p = transform.position;
            Vector3 t = pathTarget.transform.position;
            t.y = p.y;
            if(pathTarget == Luggage && pathPurpose == "luggage:grab"
                && Vector3.Distance(p, t) < 0.5f)
            {
                Luggage.transform.SetParent(transform);
                Luggage.transform.localPosition = new Vector3(0.24f, 0f, -0.28f);
                Luggage.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
                luggagePos = Vector3.zero;
                return;
            }
            bool reached = false;
            bb = pathTarget.GetComponent<Buildable>();
            if (bb)
            {
                // Buildables count as reached within 0.65 horizontally, or when the walk ended by
                // colliding with them.
                if(Vector3.Distance(p, t) <= 0.65f || pathTarget == hit)
                {
                    reached = true;
                }
            }
            if (reached)
            {
                move = false;
                path.Clear();
                SetLineRenderer();
                waitForPath = 0f;
                wait = 1f;
                if (bb.Class == Buildable.Classes.Bed)
                {
                    if (pathPurpose == "sleep")
                    {
                        GoToSleep(pathTarget);
                    }
                    else if (pathPurpose == "sit")
                    {
                        // Sitting on a bed: the sit1 anchor is placed 0.5 along the bed. Of the
                        // four directions (+z, +x, -z, -x) from it, the one nearest the character
                        // decides the facing (0, 90, 180 or 270 degrees). The anchor is then moved
                        // 0.26 forward along that facing.
                        sitOnObject = pathTarget;
                        sitOn = sitOnObject.transform.Find("sit1");
                        sitOn.transform.localPosition = new Vector3(0.5f, 0.14f, 0f);
                        float dist = 999f;
                        float dist2 = 0;
                        int bestOne = 0;
                        dist2 = Vector3.Distance(sitOn.transform.position + new Vector3(0, 0, 1), transform.position);
                        if (dist > dist2)
                        {
                            dist = dist2;
                            bestOne = 0;
                        }
                        dist2 = Vector3.Distance(sitOn.transform.position + new Vector3(1, 0, 0), transform.position);
                        if (dist > dist2)
                        {
                            dist = dist2;
                            bestOne = 1;
                        }
                        dist2 = Vector3.Distance(sitOn.transform.position + new Vector3(0, 0, -1), transform.position);
                        if (dist > dist2)
                        {
                            dist = dist2;
                            bestOne = 2;
                        }
                        dist2 = Vector3.Distance(sitOn.transform.position + new Vector3(-1, 0, 0), transform.position);
                        if (dist > dist2)
                        {
                            dist = dist2;
                            bestOne = 3;
                        }

                        if (bestOne == 0)
                        {
                            sitOn.transform.eulerAngles = new Vector3(0f, 0f, 0f);
                        }
                        else if (bestOne == 1)
                        {
                            sitOn.transform.eulerAngles = new Vector3(0f, 90f, 0f);
                        }
                        else if (bestOne == 2)
                        {
                            sitOn.transform.eulerAngles = new Vector3(0f, 180f, 0f);
                        }
                        else
                        {
                            sitOn.transform.eulerAngles = new Vector3(0f, 270f, 0f);
                        }
                        sitOn.transform.Translate(new Vector3(0, 0, 0.26f));

                        _UseBench = StartCoroutine(UseBench(sitOn));
                        wait = 1f;

                    }
                }
                else if (bb.Class == Buildable.Classes.Seat)
                {
                    Transform sitOnSeat = pathTarget.transform.Find("sit1");
                    sitOn = sitOnSeat;
                    _UseBench = StartCoroutine(UseBench(sitOn));
                    wait = 2f;
                }
                else if (bb.name == "VendingMachine")
                {
                    // An active vending machine charges 1, puts food in hand and starts 15 seconds
                    // of eating. An inactive one makes the character skip food for 60 seconds.
                    if (Globals.CheckActive(bb.gameObject))
                    {
                        int pay = 1;
                        sp_ctrl.ShowPayment(transform.position, pay);
                        transform.Find("Food").gameObject.SetActive(true);
                        transform.Find("Hand_l").gameObject.SetActive(false);
                        transform.Find("Hand_r").gameObject.SetActive(false);
                        foodAmount = 15f;
                        wait = 1f;
                    }
                    else
                    {
                        ChangeThought("It's not working!", 2f);
                        skipFood = 60;
                        wait = 1f;
                    }
                }
                else if (bb.Class == Buildable.Classes.Switch
                    || bb.Class == Buildable.Classes.Lamp
                    || bb.Class == Buildable.Classes.Multimedia)
                {
					// Switch purposes end in "on" or "off". The device is toggled only from within
					// 0.5 units; otherwise the distance is logged and nothing changes.
					if (pathPurpose.StartsWith("switch:"))
					{
						bool on = pathPurpose.EndsWith("on");
						if (Vector3.Distance(p, t) < 0.5f)
						{
							Globals.UseItem(pathTarget, on);
							wait = 0.1f;
						}
						else
						{
							Debug.DrawLine(p, t, Color.red, 5f);
							Debug.Log(name + " > " + pathTarget.name + " object too far: " + Vector3.Distance(p, t));
						}
					}
                }
                else if(bb.Class == Buildable.Classes.Intercom)
                {
					// Luggage set-down at the intercom: it slides over 0.25 seconds to 0.25 in
					// front of the intercom's luggagepos marker and takes the intercom's facing.
					// Its position and angle are stored, which also marks the luggage as no longer
					// carried.
					if (pathPurpose == "luggage:drop"
                        && Vector3.Distance(p, t) < 0.5f)
                    {
                        Luggage.transform.SetParent(null);
						Vector3 tt = pathTarget.transform.Find("luggagepos").transform.position + pathTarget.transform.forward * 0.25f;
						StartCoroutine(TranslateObject(Luggage, tt, 0.25f));
						Luggage.transform.eulerAngles = pathTarget.transform.eulerAngles;
						luggagePos = tt;
						luggageAng = Mathf.FloorToInt(Luggage.transform.eulerAngles.y);
					}
				}
            }
        }
        // Coming within a unit of the set-down luggage picks it up again onto the back, and clears
        // luggagePos back to the carried flag.
        if(pathTarget == Luggage && Vector3.Distance(transform.position, Luggage.transform.position) < 1f)
        {
            if (luggagePos != Vector3.zero)
            {
                Luggage.transform.SetParent(transform);
                Luggage.transform.localPosition = new Vector3(0.24f, 0f, -0.28f);
                Luggage.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
            }
            luggagePos = Vector3.zero;
        }
    }

    /// <summary>
    /// Moves go linearly from its current position to pos over sec seconds, one step per frame.
    /// Vector3.Lerp clamps, so the last step lands exactly on pos.
    /// </summary>
    private IEnumerator TranslateObject(GameObject go, Vector3 pos, float sec)
    {
        Vector3 from = go.transform.position;
        float lerp = 0f;
        while(lerp < 1f)
        {
            lerp += Time.deltaTime / sec;
            go.transform.position = Vector3.Lerp(from, pos, lerp);
            yield return null;
        }
    }

    /// <summary>
    /// Post-movement work: distance tracking, pinning sleepers and sitters, body animation,
    /// blinking, and the room cell check. It runs after Update and the coroutines, so these poses
    /// override the frame's movement.
    /// </summary>
    private void LateUpdate()
    {
        if (travelPos != Vector3.zero)
        {
            travelDist += Vector3.Distance(transform.position, travelPos);
        }
        travelPos = transform.position;

        // A non-zero sleep_pos holds the body on the bed, lying at 270 degrees pitch, whatever
        // physics or Update did this frame.
        if (sleep_pos != Vector3.zero)
        {
            transform.position = sleep_pos;
            transform.eulerAngles = new Vector3(270f, sleep_ang, 0f);
        }

        // Seated characters are held at a 12-degree lean (348) facing the seat. If the seat anchor
        // vanished mid-sit, the character stands up angry and loses 1 satisfaction.
        if (sitting)
        {
            if (sitOn != null)
            {
                transform.eulerAngles = new Vector3(348, sitOn.eulerAngles.y, 0f);
            }
            else if (_UseBench == null)
            {
                _UseBench = StartCoroutine(UseBench(null));
                wait = 3;
                ChangeThought("<color=#f00>Hey!#mood_angry</color>", 3f);
                satisfaction--;
            }
        }
        
        // While holding to look at something, the limbs keep their last pose. Otherwise seated
        // working office workers type, and everyone else swings.
        if (holdMoveLook == null)
        {
            if (NPC_Type == NPC_Types.OfficeWorker
                && workerJob == "work"
                && sitting)
            {
                UseKeyboard();
            }
            else
            {
                SwingHands();
            }
        }

        if (!sleeping)
        {
            BlinkEyes();
        }

        CheckBlock();
    }

    /// <summary>
    /// Moves the character onto a seat anchor (tr set) or off one (tr null) over several frames,
    /// animating legs and feet. In the first 10 seconds after a level load, the speed of 100 makes
    /// it complete in one frame. _UseBench is cleared at the end, which LateUpdate and LowAirIssues
    /// use to tell whether a move is running.
    /// </summary>
    private IEnumerator UseBench(Transform tr)
    {
        Vector3 from = transform.position;
        Vector3 forward = transform.forward;
        float lerp = 0f;
        float lerpSpeed = 5f;
        if (Time.timeSinceLevelLoad < 10)
        {
            lerpSpeed = 100f;
        }
        if (tr == null)
        {
            Vector3 to;
            if(sitOnObject != null)
            {
                if (sitOnObject.name == "PcDesk")
                {
                    sitOnObject.transform.Find("Object/on").gameObject.SetActive(false);
                    sitOnObject.transform.Find("Object/off").gameObject.SetActive(true);
                    sitOnObject.GetComponent<Buildable>().UsedBy = null;
                    to = from + forward * -0.4f;
                }
                else
                {
                    to = from + forward * 0.4f;
                }
            }
            else
            {
                to = from + forward * 0.4f;
            }
            // The stand-up end point is the nearest path node of the current room, so the
            // character ends on walkable ground.
            to = PF.GetNearestNodePosByRoom(gameObject, inRoom);
            transform.Find("human/boots_l2").transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
            transform.Find("human/boots_r2").transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
            while (lerp < 1f)
            {
                lerp += Time.deltaTime * lerpSpeed;
                transform.position = Vector3.Lerp(from, to, lerp);
                transform.Find("human/leg_l").transform.localEulerAngles = new Vector3(Mathf.LerpAngle(-170f, -90f, lerp), 0f, 0f);
                transform.Find("human/leg_r").transform.localEulerAngles = new Vector3(Mathf.LerpAngle(-170f, -90f, lerp), 0f, 0f);
                transform.Find("human/boots_l2").transform.localPosition
                    = Vector3.Lerp(new Vector3(-0.055f, 0.197f, 0.174f), new Vector3(-0.055f, 0.197f, 0.028f), lerp);
                transform.Find("human/boots_r2").transform.localPosition
                    = Vector3.Lerp(new Vector3(0.055f, 0.197f, 0.174f), new Vector3(0.055f, 0.197f, 0.028f), lerp);
                yield return null;
            }
            transform.Find("human/leg_l").transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
            transform.Find("human/leg_r").transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
            // Reactivating the anchor releases the reservation FindBench or GotoSeat made by
            // hiding it.
            if(sitOn != null)
            {
                sitOn.gameObject.SetActive(true);
            }
            sitOn = null;
            sitOnObject = null;
            sitting = false;
            GetComponent<Rigidbody>().isKinematic = false;
            transform.Find("Food/sound").gameObject.SetActive(false);
            transform.eulerAngles = new Vector3(0f, transform.eulerAngles.y, 0f);

            // Luggage that is still carried goes back onto the back after standing.
            if (luggagePos == Vector3.zero)
            {
                Luggage.transform.localPosition = new Vector3(0.24f, 0f, -0.28f);
                Luggage.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
            }
        }
        else {
            if (sitOnObject != null)
            {
                if(sitOnObject.name == "PcDesk")
                {
                    sitOnObject.transform.Find("Object/on").gameObject.SetActive(true);
                    sitOnObject.transform.Find("Object/off").gameObject.SetActive(false);
                    sitOnObject.GetComponent<Buildable>().UsedBy = gameObject;
                }
            }

            // The body sits 0.14 below the anchor, and position and rotation blend over a third of
            // a second (speed 3).
            Vector3 to = sitOn.transform.position - new Vector3(0f, 0.14f, 0f);
            Vector3 fa = transform.eulerAngles;
            Vector3 ta = sitOn.transform.eulerAngles;

            GetComponent<Rigidbody>().isKinematic = true;
            
            lerpSpeed = 3;
            sitting = true;
            transform.Find("Food/sound").gameObject.SetActive(true);
            transform.Find("human/boots_l2").transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
            transform.Find("human/boots_r2").transform.localEulerAngles = new Vector3(-90f, 0f, 0f);
            while (lerp < 1f)
            {
                lerp += Time.deltaTime * lerpSpeed;
                transform.position = Vector3.Lerp(from, to, lerp);
                transform.eulerAngles = Vector3.Slerp(fa, ta, lerp);
                transform.Find("human/leg_l").transform.localEulerAngles = new Vector3(Mathf.LerpAngle(-90f, -170f, lerp), 0f, 0f);
                transform.Find("human/leg_r").transform.localEulerAngles = new Vector3(Mathf.LerpAngle(-90f, -170f, lerp), 0f, 0f);
                transform.Find("human/boots_l2").transform.localPosition
                    = Vector3.Lerp(new Vector3(-0.055f, 0.197f, 0.028f), new Vector3(-0.055f, 0.197f, 0.174f), lerp);
                transform.Find("human/boots_r2").transform.localPosition
                    = Vector3.Lerp(new Vector3(0.055f, 0.197f, 0.028f), new Vector3(0.055f, 0.197f, 0.174f), lerp);
                yield return null;
            }

            // Carried luggage is stood in front of the seated character, turned 180 degrees ±20 by
            // npcRnd.
            if (luggagePos == Vector3.zero)
            {
                Luggage.transform.localPosition = new Vector3(0f, 0f, 0.5f);
                Luggage.transform.localEulerAngles = new Vector3(0f, 180f + Mathf.Lerp(-20f, 20f, npcRnd), 0f);
            }
            // Sitting ends any walk, so leftover nodes don't pull the character off the seat.
            path.Clear();
            pathId = 0;
            targetPos = transform.position;
            move = false;
            SetLineRenderer();
        }
        _UseBench = null;
    }

    /// <summary>
    /// Casts from 0.5 above the body and 0.3 ahead, up to 2 units down, against layer 9 only. With
    /// no floor ahead, walking stops, satisfaction drops by 1, and the character backs off for 0.8
    /// seconds at 0.5 units per second, which is 0.4 units.
    /// </summary>
    private void CheckFloor()
    {
        if (move)
        {
            UnityEngine.Ray pFloor
            = new Ray(transform.position + new Vector3(0f, 0.5f, 0f) + transform.forward * 0.3f, new Vector3(0, -1, 0));
            RaycastHit hitFloor;
            int layerMask2 = 1 << 9; // only floor
            if (!Physics.Raycast(pFloor, out hitFloor, 2f, layerMask2))
            {
                move = false;
                wait = 3f;
                path.Clear();
                SetLineRenderer();
                satisfaction--;
                ChangeThought("<color=#f00>No floor!#mood_bad</color>", 3f);
                Debug.DrawRay(transform.position + new Vector3(0f, 0.5f, 0f) + transform.forward * 0.3f,
                    new Vector3(0, -1, 0), Color.red, 3f);
                moveBack = 0.8f;
            }
        }else if (moveBack > 0f)
        {
            moveBack -= Time.deltaTime;
            transform.Translate(new Vector3(0f, 0f, Time.deltaTime * -0.5f));
        }
    }

    /// <summary>
    /// Shows the route as a line only in the editor, and not for a character inside a room with
    /// more than 5 seconds of stay left. In every other case the line is emptied.
    /// </summary>
    private void SetLineRenderer()
    {
        if (Line == null)
        {
            Line = transform.Find("Line").GetComponent<LineRenderer>();
        }
        if (!Application.isEditor || (inRoom > -1 && stayTimer > 5f))
        {
            if (Line.positionCount > 0)
            {
                Line.positionCount = 0;
            }
            return;
        }
        Vector3[] pp = path.ToArray();
        Line.positionCount = pp.Length;
        Line.SetPositions(pp);
    }

    /// <summary>
    /// Coroutine that requests a route to "to" after a 1-second delay.
    /// </summary>
    IEnumerator GetPathDelayed(Vector3 to)
    {
        yield return new WaitForSeconds(1);
        PF.PathFind(gameObject, to);
    }

    /// <summary>
    /// Chooses the next goal and requests its route, arming a 3-second receive timeout. The leave
    /// sequence is: fetch luggage, switch devices off, release the room, walk to the exit. With a
    /// room, the checks run in priority order: luggage drop, sleep, lights, hunger, eating, fun,
    /// comfort, and a walk to the room. Without a room, the passenger wanders.
    /// </summary>
    void GetPath()
    {
        waitForPath = 3f;
        pathTarget = null;
        pathPurpose = "";
        // Until the pathfinder's nodes are ready, nothing is requested and it retries in a second.
        if (!PF.NodesReady)
        {
            Debug.Log(Time.time + " -> " + name + " wait for nodes");
            waitForPath = 0f;
            wait = 1f;
        }
        else if (stayTimer <= 0 && foodAmount <= 0f)
        {
            if (roomID > 0)
            {
                // Set-down luggage more than half a unit away is fetched before leaving.
                // SwitchLights(false) then turns devices off one per call, and only when none is
                // left on is the room released.
                if (luggagePos != Vector3.zero
                    && Vector3.Distance(transform.position, luggagePos) > 0.5f)
                {
                    pathTarget = Luggage;
                    PF.PathFind(gameObject, luggagePos);
                }else if (SwitchLights(false)){}
				else
                {
                    LeaveRoom(0);
                }
            }
            if (roomID <= 0)
            {
                PF.PathFind(gameObject, new Vector3(Random.Range(-0.5f, 0.5f), 1f, -6.8f));
            }
        }
        else
        {
            if (roomID > 0)
            {
                if (roomObj.Count == 0)
                {
                    GetRoomObjects();
                }

                // With under 10 seconds left and no food, a guest waits in place for 3 seconds,
                // which lets the stay run out.
                if(stayTimer < 10 && foodAmount == 0f)
                {
                    waitForPath = 0f;
                    wait = 3f;
                    return;
                }
                else if (luggagePos == Vector3.zero)
                {
                    int ri = Placement.GetRoomIndex(roomID);
                    for (int a = 0; ri > -1 && a < Placement.Rooms[ri].content.Count; a++)
                    {
                        GameObject go = Placement.Rooms[ri].content[a];
                        if (go.name == "Intercom")
                        {
							pathTarget = go;
							pathPurpose = "luggage:drop";
                            PF.PathFind(gameObject, pathTarget.transform.position);
                            wait = 1f;
                            return;
						}
                    }
                    ChangeThought("<color=#f00>Intercom not found!</color>", 0f);
                    waitForPath = 0f;
                    wait = 3f;
                    return;
				}
				else if (energy < eToSleep)
                {
                    if (SwitchLights(false)) { }
					else if (GotoBed())
					{

					}
					else
					{
						ChangeThought("<color=#f00>I need bed!</color>#mood_angry", 3f);
						satisfaction--;
						wait = 5f;
					}
                    return;
				}
				else if (SwitchLights(true))
                {
                    return;
                }
                else if (hunger > 50)
                {
                    if(skipFood > 0f)
                    {
                        ChangeThought("I'm hungry!", 3f);
                    }else
                    {
                        // The canteen is looked up once and cached. Outside it, the guest paths to
                        // a node in it and stops after two cell changes inside. Inside without
                        // food, they go to the vending machine. With food but standing, they take
                        // a random free seat. Seated, they just keep eating.
                        if (canteenRoomIndex == -1)
                        {
                            canteenRoomIndex = Placement.GetRoomByType(3);
                        }

                        if (canteenRoomIndex > -1)
                        {
                            if(inRoom != canteenRoomIndex)
                            {
                                ChangeThought("Go to canteen..", 1f);
                                PF.PathFindNodeByRoom(gameObject, canteenRoomIndex);
                                stopInRoom = canteenRoomIndex;
                                stopInRoomSteps = 2;
                            }
                            else if (!transform.Find("Food").gameObject.activeSelf)
                            {
                                GameObject vendingMachine = Placement.GetRoomObject(canteenRoomIndex, "VendingMachine");
                                if (vendingMachine)
                                {
                                    pathTarget = vendingMachine;
                                    pathPurpose = "buy";
                                    PF.PathFind(gameObject, vendingMachine.transform.position);
                                    wait = 0.1f;
                                    return;
                                }
                                else
                                {
                                    ChangeThought("Vending machine not found", 3f);
                                    wait = 5f;
                                }
                            }else if (!sitting)
                            {
                                if (!GotoSeat())
                                {
                                    ChangeThought("There is no free space", 3f);
                                    PF.PathFindNodeByRoom(gameObject, inRoom);
                                    wait = 1f;
                                    return;
                                }
                            }else
                            {
                                waitForPath = 0f;
                            }
                            wait = 1f;
                            return;
                        }

                        // No canteen room found: hunger is ignored for 30 seconds and the fun
                        // checks below still run.
                        ChangeThought("Can't found canteen!", 3f);
                        skipFood = 30;
                    }
                }
                else if (foodAmount > 0f && sitting)
                {
                    int thn = Random.Range(0, 3);
                    if(thn == 0)
                    {
                        ChangeThought("** nom nom **", 0.1f);
                    }else if(thn == 1)
                    {
                        ChangeThought("** eating **", 0.1f);
                    }
                    else
                    {
                        ChangeThought("** crunching **", 0.1f);
                    }
                    wait = 1f;
                    return;
                }

                // Fun under 50, or under 90 while a device is in use, turns on a multimedia
                // device. Failing that, the guest sits to watch. If already seated, they keep
                // watching and re-check in a second.
                if (fun < 50 || (useIt && fun < 90))
                {
                    if (useIt == null || !Globals.CheckActive(useIt))
                    {
                        if (UseMultimedia(true)) { return; }
                    }

                    if (!sitting)
                    {
                        if (GotoSeat()) { return; }
                    }else
                    {
                        if(useIt != null)
                        {
                            ChangeThought("look " + useIt.name, 0.5f);
                        }
                        wait = 1f;
                        waitForPath = 0f;
                        return;
                    }
                }

                if (UseMultimedia(false)) { }
                else if (!sitting && comfort < 40 || sitting && comfort < 80)
                {
                    if (!sitting)
                    {
                        GotoSeat();
                    }
                }
                else if (pathPurpose == "sit" && sitting)
                {
                    pathTarget = null;
                    pathPurpose = "";
                    wait = Random.Range(1, 5);
                    waitForPath = 0f;
                }
                else if (pathTarget != null)
                {
                    if (sitting)
                    {
                        _UseBench = StartCoroutine(UseBench(null));
                    }
                    if (Application.isEditor)
                    {
                        ChangeThought("<color=#fff>DEV: " + pathPurpose + "</color>", 3f);
                    }
                    if (pathTarget.GetComponent<Buildable>().Block
                        && pathTarget.GetComponent<Buildable>().Size.x > 1)
                    {
                        if (!Physics.Raycast(transform.position + new Vector3(0f, 0.5f, 0f)
                            , pathTarget.transform.position - transform.position
                            , Vector3.Distance(transform.position, pathTarget.transform.position), 2048))
                        {
                            path.Clear();
                            path.Add(pathTarget.transform.position);
                            pathId = 0;
                            targetPos = path[0];
                            move = true;
                            waitForPath = 0f;
                        }
                        else if (Physics.Raycast(pathTarget.transform.position + new Vector3(0f, 0.5f, 0f)
                            , pathTarget.transform.forward, 1f, 2048))
                        {
                            if (Physics.Raycast(pathTarget.transform.position + new Vector3(0f, 0.3f, 0f)
                                , -pathTarget.transform.forward, 1f, 2048))
                            {
                                waitForPath = 0f;
                                ChangeThought("<color=#fff>Can't approach</color>", 3f);
                            }else
                            {
                                PF.PathFind(gameObject, pathTarget.transform.position - pathTarget.transform.forward);
                            }
                        }
                        else
                        {
                            PF.PathFind(gameObject, pathTarget.transform.position + pathTarget.transform.forward);
                        }
                    }else
                    {
                        PF.PathFind(gameObject, pathTarget.transform.position);
                    }
                    wait = 1f;
                }
                else if (energy > 60 && comfort > 60)
                {
                    if (roomID > 0)
                    {
                        PF.PathFindNodeByRoom(gameObject, Placement.GetRoomIndex(roomID));
                    }
                    else
                    {
                        PF.PathFind_Wander(gameObject);
                    }
                    wait = 1f;
                }
                else
                {
                    if(!PF.PathFindNodeByRoom(gameObject, Placement.GetRoomIndex(roomID)))
                    {
                        waitForPath = 0f;
                        wait = 3f;

                        if (Time.timeSinceLevelLoad > 10f)
                        {
                            if (roomGrid.Count > 0)
                            {
                                if (Random.Range(0, 2) == 0)
                                {
                                    ChangeThought("<color=#fa0>My room is small!</color>", 3f);
                                }
                                else
                                {
                                    ChangeThought("<color=#fa0>I don't fit here!</color>", 3f);
                                }
                            }
                            else
                            {
                                ChangeThought("<color=#f00>Where is my room?</color>", 3f);
                            }
                        }
                    }
                }
            }else
            {
                if (!PF.PathFind_Wander(gameObject))
                {
                    if (Application.isEditor)
                    {
                        ChangeThought("<color=#f00>No path! (err:2)</color>", 3f);
                    }
                    else
                    {
                        ChangeThought("<color=#f00>No path!</color>", 3f);
                    }
                    wait = 3f;
                }
            }
        }
    }

    /// <summary>
    /// Lays the character on the bed's sleep_pos marker across the bed (bed yaw + 90). Physics is
    /// frozen, and Z particles, snoring and the swapped bed cover are switched on. The angle is
    /// wrapped below 360 only after the pose is applied, which is the value Save stores.
    /// </summary>
    void GoToSleep(GameObject bed)
    {
        bedObj = bed;
        GetComponent<Rigidbody>().isKinematic = true;

        Transform sp = bed.transform.Find("sleep_pos").transform;
        sleep_pos = sp.position;
        sleep_ang = bed.transform.eulerAngles.y + 90f;
        transform.position = sleep_pos;
        transform.eulerAngles = new Vector3(270f, sleep_ang, 0f);
        if(sleep_ang >= 360)
        {
            sleep_ang -= 360;
        }

        sleep_end_pos = transform.position;

        sleeping = true;
        transform.Find("infobar").GetComponent<RectTransform>().localPosition = new Vector3(0f, 1f, 0.5f);
        ParticleSystem.EmissionModule em = transform.Find("SleepZ").GetComponent<ParticleSystem>().emission;
        em.enabled = true;
        SetSnoring(true);
        Eye_l.SetActive(false);
        Eye_r.SetActive(false);
        transform.Find("human/boots_l2").gameObject.SetActive(false);
        transform.Find("human/boots_r2").gameObject.SetActive(false);
        if (gender == 1)
        {
            transform.Find("Head/human_head/eyel").gameObject.SetActive(false);
        }
        bed.transform.Find("Object/bed_1/cover_a").gameObject.SetActive(false);
        bed.transform.Find("Object/bed_1/cover_b").gameObject.SetActive(true);
    }

    /// <summary>
    /// Snoring starts at a random offset of 0 to 39 seconds into the clip with a slight pitch
    /// change, so sleepers nearby don't snore in unison.
    /// </summary>
    private void SetSnoring(bool on)
    {
        AudioSource ad = transform.Find("SleepZ/snoring").GetComponent<AudioSource>();
        if (on)
        {
            ad.time = Random.Range(0, 40);
            ad.pitch = Random.Range(0.95f, 1.05f);
            ad.Play();
        }else
        {
            ad.Stop();
        }
    }

    /// <summary>
    /// Copies the rented room's content and shuffles it by drawing random entries until none are
    /// left. First-match searches over roomObj then pick among equal objects at random. An unknown
    /// room gives an empty list.
    /// </summary>
    private void GetRoomObjects()
    {
        List<GameObject> tt = new List<GameObject>();
        int ri = Placement.GetRoomIndex(roomID);
        for (int a = 0; ri > -1 && a < Placement.Rooms[ri].content.Count; a++)
        {
            tt.Add(Placement.Rooms[ri].content[a]);
        }
        roomObj.Clear();
        int pick = 0;
        while (tt.Count > 0)
        {
            pick = Random.Range(0, tt.Count);
            roomObj.Add(tt[pick]);
            tt.RemoveAt(pick);
        }
    }

    /// <summary>
    /// Returns the first room object whose Buildable Item equals oName, building the shuffled list
    /// if empty. When none matches, it logs what the room contains and returns null.
    /// </summary>
    GameObject GetObjectInRoom(string oName)
    {
        if (roomObj.Count == 0)
        {
            GetRoomObjects();
        }

        string contentList = "Objects in room (" + roomObj.Count + ") ? " + oName;
        for (int a = 0; a < roomObj.Count; a++)
        {
            bb = roomObj[a].GetComponent<Buildable>();
            if (bb)
            {
                contentList += "\r\n" + bb.Item;
                if (bb.Item == oName)
                {
                    return roomObj[a];
                }
            }
        }
        Debug.Log(contentList);
        return null;
    }

    /// <summary>
    /// Reserves the nearest free seat slot (active sit1..sit4 child within 0.5 height). Candidates
    /// must be finished, match the name prefix ("*" means anything with seating), be powered or
    /// need no power, and stand in a room of the type they are usable in. The slot is deactivated
    /// to reserve it, and a route is requested when it is more than 0.5 away.
    /// </summary>
    void FindBench(string oName = "*")
    {
        Buildable tt;
        float wayD;
        float wayDold = 999f;
        // sitOn is not cleared first, so when no slot qualifies, an anchor held from before stays
        // selected and is processed below.
        for (int a = 0; a < sp_ctrl.Global_Objects.Count; a++)
        {
            tt = sp_ctrl.Global_Objects[a].GetComponent<Buildable>();
            if (tt && tt.Properties.State == 1f)
            {
                if (tt.Item.StartsWith(oName) || (oName == "*" && tt.Properties.HaveSeating))
                {
                    if(tt.Properties.EnergyUsage == 0 || tt.PowerOn)
                    {
                        if(sp_ctrl.CTRL.GetRoomByObject(tt.gameObject).type == tt.Properties.UsableInRoom)
                        {
                            for (int d = 1; d <= 4; d++)
                            {
                                Transform tr;
                                tr = sp_ctrl.Global_Objects[a].transform.Find("sit" + d);
                                if (tr && tr.gameObject.activeSelf)
                                {
                                    wayD = Vector3.Distance(transform.position, tr.position);
                                    if (wayDold > wayD && Mathf.Abs(transform.position.y - tr.position.y) < 0.5f)
                                    {
                                        wayDold = wayD;
                                        sitOn = tr;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        if (sitOn != null)
        {
            sitOn.gameObject.SetActive(false);
            if (sp_ctrl.FindParentBuildable(sitOn, out bb))
            {
                sitOnObject = bb.gameObject;
                wayD = Vector3.Distance(transform.position, sitOn.transform.position);
                pathPurpose = "sit";
                if (wayD > 0.5)
                {
                    // A PcDesk is approached from 0.2 behind its anchor, and other seats from 0.5
                    // in front.
                    if(bb.Item == "PcDesk")
                    {
                        PF.PathFind(gameObject, sitOn.transform.position + sitOn.transform.forward * -0.2f);
                    }
                    else
                    {
                        PF.PathFind(gameObject, sitOn.transform.position + sitOn.transform.forward * 0.5f);
                    }
                }
            }
            else
            {
                sitOn = null;
            }
        }
    }

    /// <summary>
    /// Set from outside to the elevator the character is near. UseElevator forgets it once the
    /// character is more than 2 units away.
    /// </summary>
    public void ElevatorObj(Elevator scr)
    {
        nearestElevator = scr;
    }

    /// <summary>
    /// Boards only within 2 units of the elevator, when not already riding, and only from within
    /// 0.3 of its nav_down point. The ride direction comes from the elevator's current direction,
    /// -1 or 1.
    /// </summary>
    void UseElevator()
    {
        if(nearestElevator == null)
        {
            return;
        }
        if (Vector3.Distance(transform.position, nearestElevator.gameObject.transform.position) > 2f)
        {
            nearestElevator = null;
            return;
        }
        if (_UsingElevator != null)
        {
            return;
        }

        lastUsedElevator = nearestElevator;
        lastElevatorDir = needElevator;

        Vector3 targeted = lastUsedElevator.nav_down.transform.position;
        if (Vector3.Distance(transform.position, targeted) < 0.3f)
        {
            if (lastUsedElevator.Elev_lower != null && lastUsedElevator.direction == -1)
            {
                _UsingElevator = StartCoroutine(UsingElevator(-1));
            }else if (lastUsedElevator.Elev_lower != null && lastUsedElevator.direction == 1)
            {
                _UsingElevator = StartCoroutine(UsingElevator(1));
            }
        }
    }

    /// <summary>
    /// Rides for one second at 2 units per second, so the character moves 2 units up or down. It
    /// frees its queue slot after 0.2 seconds and restores physics at the end.
    /// </summary>
    private IEnumerator UsingElevator(int dir)
    {
        inElevator = true;
        float lerp = 0f;
        GetComponent<Rigidbody>().isKinematic = true;
        bool sendExit = true;
        while (lerp < 1f)
        {
            lerp += Time.deltaTime;
            transform.position += new Vector3(0f, Time.deltaTime * 2f, 0f) * dir;

            if (sendExit && lerp > 0.2f)
            {
                sendExit = false;
                lastUsedElevator.NPCExit(npcID, lastElevatorDir);
            }
            yield return null;
        }
        GetComponent<Rigidbody>().isKinematic = false;
        inElevator = false;
        _UsingElevator = null;
    }

    // As a Buildable that is not a structure: shown on the viewed level and the one above it,
    // the level taken as for the player's block (feet a little under it still count). Free-camera
    // mode shows everything.
    public void CheckLevel()
    {
        int level = Mathf.FloorToInt(transform.position.y + 0.2f);
        if (level != sp_ctrl.onLevel && level != sp_ctrl.onLevel + 1 && !sp_ctrl.FreeCamMode)
        {
            if (!hidden)
            {
                hidden = true;
                HideByLevel(transform);
            }
        }
        else if (hidden)
        {
            hidden = false;
            ShowByLevel(transform);
        }
    }

	/// <summary>
	/// Recursively moves every renderer to layer 10. A Canvas is disabled as a whole, and its
	/// children are not visited.
	/// </summary>
	private void HideByLevel(Transform tr)
	{
		if (tr.GetComponent<Renderer>())
		{
			tr.gameObject.layer = 10;
		}
		if (tr.GetComponent<Canvas>())
		{
			tr.GetComponent<Canvas>().enabled = false;
		}
		else
		{
			for (int a = 0; a < tr.childCount; a++)
			{
				HideByLevel(tr.GetChild(a));
			}
		}
	}

	/// <summary>
	/// Reverses HideByLevel: renderers go back to layer 0 and canvases are re-enabled, with the
	/// same stop at a Canvas.
	/// </summary>
	private void ShowByLevel(Transform tr)
    {
        if (tr.GetComponent<Renderer>())
        {
            tr.gameObject.layer = 0;
        }
        if (tr.GetComponent<Canvas>())
        {
            tr.GetComponent<Canvas>().enabled = true;
        }else
        {
            for (int a = 0; a < tr.childCount; a++)
            {
                ShowByLevel(tr.GetChild(a));
            }
        }
    }

    /// <summary>
    /// Shows a thought bubble for time seconds (0 keeps it up). Repeating the same text within one
    /// real-time second only resets its duration, so per-frame callers don't restart the fade. Real
    /// time is used so pausing the game doesn't affect the check.
    /// </summary>
    public void ChangeThought(string msg, float time = 0f)
    {
        if (lastThought == msg && lastThoughtTime > Time.realtimeSinceStartup - 1f)
        {
            ThoughtTime = time;
            return;
        }
        lastThoughtTime = Time.realtimeSinceStartup;

        if (ThoughtRoutine != null)
        {
            StopCoroutine(ThoughtRoutine);
            ThoughtRoutine = null;
        }
        ThoughtRoutine = StartCoroutine(ChangeThoughtRoutine(msg, time));
        
        lastThought = msg;
    }

    /// <summary>
    /// A "#mood_name" tag anywhere in the text turns on that mood icon and is removed from the
    /// text. For example, "Okay!#mood_bad" shows "Okay!" with mood_bad on. The bubble fades in from
    /// its current alpha at 1 per second, holds while ThoughtTime runs, then fades out.
    /// ChangeThought can extend ThoughtTime from outside.
    /// </summary>
    private IEnumerator ChangeThoughtRoutine(string msg, float time)
    {
        ThoughtTime = time;
        if (msg.Contains("#"))
        {
            for (int a = 0; a < mood_types.Count; a++)
            {
                transform.Find("canv/bg/text/" + mood_types[a]).gameObject.SetActive(msg.Contains("#" + mood_types[a]));
                msg = msg.Replace("#" + mood_types[a], "");
            }
        }
        else
        {
            for (int a = 0; a < mood_types.Count; a++)
            {
                transform.Find("canv/bg/text/" + mood_types[a]).gameObject.SetActive(false);
            }
        }
        transform.Find("canv/bg/text").GetComponent<TextMeshProUGUI>().text = msg;
        CanvasGroup cg = transform.Find("canv").GetComponent<CanvasGroup>();
        float lerp = cg.alpha;
        while (lerp < 1f)
        {
            lerp += Time.deltaTime;
            cg.alpha = lerp;
            yield return null;
        }
        if (ThoughtTime > 0)
        {
            while (ThoughtTime > 0)
            {
                ThoughtTime -= Time.deltaTime;
                yield return null;
            }
            while (lerp > 0f)
            {
                lerp -= Time.deltaTime;
                cg.alpha = lerp;
                yield return null;
            }
        }
    }

    /// <summary>
    /// Turns the character around y toward pos, defaulting to targetPos, so the world origin itself
    /// can't be passed as a target. a is half the remaining turn. For example, 40 degrees off gives
    /// a ≈ 20, which turns at 180 degrees per second. Under 10 degrees off it turns at 90, under 2
    /// at 10, and within 0.2 degrees it stops.
    /// </summary>
    void Turn(Vector3 pos = default(Vector3))
    {
        if (pos == Vector3.zero)
        {
            pos = targetPos;
        }
        if (pos == transform.position)
        {
            return;
        }
        float turnSpeed;
        Vector3 localTarget = pos - transform.position;
        Quaternion quat = Quaternion.Slerp(this.transform.rotation, Quaternion.LookRotation(localTarget), 0.5f);
        Quaternion quat1 = Quaternion.Slerp(this.transform.rotation, Quaternion.LookRotation(localTarget), 1.0f);
        float a = Mathf.DeltaAngle(quat.eulerAngles.y, quat1.eulerAngles.y);
        if (Mathf.Abs(a) > 5f)
        {
            turnSpeed = 180f;
        }
        else if (Mathf.Abs(a) > 1f)
        {
            turnSpeed = 90f;
        }
        else
        {
            turnSpeed = 10f;
        }
        if (a > 0.1f)
        {
            transform.eulerAngles = new Vector3(0f, transform.eulerAngles.y + (Time.deltaTime * turnSpeed), 0f);
        }
        else if (a < -0.1f)
        {
            transform.eulerAngles = new Vector3(0f, transform.eulerAngles.y - (Time.deltaTime * turnSpeed), 0f);
        }
    }

    /// <summary>
    /// Samples the air grid at the character's cell. Coordinates are shifted by half the grid size,
    /// since world 0 is the centre, and level y is clamped at 0. Outside the grid, pressure counts
    /// as 0. Breathing removes 1 unit from the cell once every 10 calls.
    /// </summary>
    void CalcNPCAirPressure()
    {
        if (sp_ctrl.CTRL == null || sp_ctrl.CTRL.AirPressure == null || sp_ctrl.CTRL.AirPressure.Length == 0)
        {
            return;
        }

        if (BreathTimer > 0)
        {
            BreathTimer--;
        }

        if (OnStairs > 0 || inElevator)
        {
            return;
        }

        NPCAirPressure = 0;
        Vector3 hereAt = transform.position + new Vector3(0.5f, 0f, 0.5f);
        hereAt.x = Mathf.Floor(hereAt.x) + sp_ctrl.CTRL.StructuresSize / 2;
        hereAt.y = Mathf.Floor(hereAt.y);
        if (hereAt.y < 0)
        {
            hereAt.y = 0;
        }
        hereAt.z = Mathf.Floor(hereAt.z) + sp_ctrl.CTRL.StructuresSize / 2;
        int pressure = 0;
        if (hereAt.x > 0 && hereAt.z > 0 && hereAt.x < StructuresSize && hereAt.z < StructuresSize && hereAt.y < StructureLevels)
        {
            pressure = sp_ctrl.CTRL.AirPressure[(int)hereAt.x, (int)hereAt.y, (int)hereAt.z];
        }

        if(BreathTimer == 0 && pressure > 0)
        {
            sp_ctrl.CTRL.AirPressure[(int)hereAt.x, (int)hereAt.y, (int)hereAt.z] -= 1;
            BreathTimer = 10;
        }

        // With no air, NPCAirPressureWait counts down one per call before the low-air face
        // appears. After that, LowAirIssues fires each time its cooldown allows. Any air resets
        // the wait to 5 calls and restores the normal face.
        if (pressure <= 0)
        {
            NPCAirPressure = -1;
            if (NPCAirPressureWait > 0f)
            {
                NPCAirPressureWait--;
            }else
            {
                NPCAirPressureWait = 1f;
                transform.Find("Head/face_l").gameObject.SetActive(true);
                transform.Find("Head/face_r").gameObject.SetActive(true);
                transform.Find("Head/head_lowair").gameObject.SetActive(true);
                transform.Find("Head/head").gameObject.SetActive(false);
                if (NoAirDelay <= 0f)
                {
                    LowAirIssues();
                }
            }
        }
        else
        {
            NPCAirPressure = pressure;
            if (NPCAirPressureWait < 5f)
            {
                NPCAirPressureWait = 5f;
                transform.Find("Head/face_l").gameObject.SetActive(false);
                transform.Find("Head/face_r").gameObject.SetActive(false);
                transform.Find("Head/head_lowair").gameObject.SetActive(false);
                transform.Find("Head/head").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Reaction to no air, limited to every 8 to 11 seconds by NoAirDelay. It costs satisfaction,
    /// shortens any wait to 1 second and wakes sleepers. With more than 5 seconds of stay it ends
    /// the visit angrily, otherwise the guest runs.
    /// </summary>
    void LowAirIssues()
    {
        NoAirDelay = Random.Range(8, 12);
        List<string> thoughts99 = new List<string>(0);
        thoughts99.Add("Can't breath!");
        thoughts99.Add("No air!");
        thoughts99.Add("I'm suffocating!");
        satisfaction--;
        rush++;
        if (wait > 1f)
        {
            wait = 1f;
        }
        if (sleeping)
        {
            WakeUp();
        }
        if(rush > 3)
        {
            if(_UseBench != null)
            {
                _UseBench = StartCoroutine(UseBench(null));
            }
        }
        if (stayTimer > 5f)
        {
            checkpaid = true;
            int thoughtNum = Random.Range(0, thoughts99.Count);
            ChangeThought(thoughts99[thoughtNum] + "#mood_angry", 3f);
            stayTimer = 0.1f;
        }
        else
        {
            run = true;
        }
    }

    /// <summary>
    /// While walking, bumping into another character or the player starts one half-second sidestep.
    /// Touching a child of pathTarget counts as arriving at the target.
    /// </summary>
    private void OnCollisionEnter(Collision collision)
    {
        if (move)
        {
			if (collision.gameObject.CompareTag("Npc") || collision.gameObject.name.Equals("Player"))
			{
				if (!moveSide)
				{
					moveSide = true;
					ChangeThought("Sorry mate!", 1f);
					StartCoroutine(moveSide_());
				}
				return;
			}

            tt = collision.transform.parent;
            if (tt != null && pathTarget == tt.gameObject)
            {
                CheckPosition(tt.gameObject);
            }
        }
    }

    /// <summary>
    /// Sidesteps to the character's right at 0.5 units per second for half a second, which is 0.25
    /// units.
    /// </summary>
    private IEnumerator moveSide_()
    {
        float lerp = 0f;
        while(lerp < 0.5f)
        {
            lerp += Time.deltaTime;
            transform.Translate(Vector3.right * Time.deltaTime * 0.5f);
            yield return null;
        }
        moveSide = false;
    }

    /// <summary>
    /// Finds the first object in the shuffled room list whose state differs from "on" and walks to
    /// toggle it. Switches and lamps count both ways, multimedia only when switching off. A Switch
    /// is approached at 0.25 in front. It returns false when everything already matches.
    /// </summary>
    bool SwitchLights(bool on)
    {
        for (int a = 0; a < roomObj.Count; a++)
        {
            bb = roomObj[a].GetComponent<Buildable>();
            bool can = false;
			if (bb.Class == Buildable.Classes.Switch || bb.Class == Buildable.Classes.Lamp)
			{
                can = true;
			}else if (bb.Class == Buildable.Classes.Multimedia && !on)
            {
                can = true;
            }
            if (can && Globals.CheckActive(roomObj[a]) != on)
            {
                pathTarget = roomObj[a];
                pathPurpose = "switch:" + (on ? "on" : "off");
                if(roomObj[a].name == "Switch")
                {
                    PF.PathFind(gameObject, pathTarget.transform.position + pathTarget.transform.forward * 0.25f);
                }
                else
                {
                    PF.PathFind(gameObject, pathTarget.transform.position);
                }
                wait = 0.1f;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Walks to the first multimedia device not in the wanted state and returns true. Devices
    /// already in that state set or clear useIt and funTarget during the scan. It returns false
    /// when all match.
    /// </summary>
    bool UseMultimedia(bool on)
    {
        for (int a = 0; a < roomObj.Count; a++)
        {
            bb = roomObj[a].GetComponent<Buildable>();
            if (bb.Class == Buildable.Classes.Multimedia)
            {
                if (Globals.CheckActive(roomObj[a]) != on)
                {
                    pathTarget = roomObj[a];
                    pathPurpose = "switch:" + (on ? "on" : "off");
                    PF.PathFind(gameObject, pathTarget.transform.position + pathTarget.transform.forward * 0.25f);
                    wait = 0.1f;
                    return true;
                }
                else
                {
                    if (on)
                    {
                        useIt = roomObj[a];
                        funTarget = roomObj[a];
                    }
                    else
                    {
                        useIt = null;
                        funTarget = null;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Paths to the first bed in the shuffled room list, to sleep (mode 0) or sit (mode 1). With no
    /// bed it logs the room's object names and returns false.
    /// </summary>
    bool GotoBed(int mode = 0)//mode 1 = seat
    {
        for (int a = 0; a < roomObj.Count; a++)
        {
            bb = roomObj[a].GetComponent<Buildable>();
            if (bb.Class == Buildable.Classes.Bed)
            {
                pathTarget = roomObj[a];
                pathPurpose = mode == 0 ? "sleep" : "sit";
                PF.PathFind(gameObject, pathTarget.transform.position);
                wait = 0.1f;
                return true;
            }
        }

        string daList = "";
        for (int a = 0; a < roomObj.Count; a++)
        {
            if (daList != "")
            {
                daList += ", ";
            }
            daList += roomObj[a].name;
        }
        Debug.Log(name + " in " + roomID + ", list: " + daList);
        return false;
    }

    /// <summary>
    /// Reads the room by inRoom; outside any room (inRoom -1) there is no seat. The seat is
    /// picked at random among free slots and hidden to reserve it.
    /// </summary>
    bool GotoSeat()
    {
        List<Transform> bs = new List<Transform>();
        for (int a = 0; inRoom > -1 && a < Placement.Rooms[inRoom].content.Count; a++)
        {
            bb = Placement.Rooms[inRoom].content[a].GetComponent<Buildable>();
            if (bb.Class == Buildable.Classes.Seat)
            {
                for (int b = 1; b <= 4; b++)
                {
                    Transform tr;
                    tr = Placement.Rooms[inRoom].content[a].transform.Find("sit" + b);
                    if (tr && tr.gameObject.activeSelf)
                    {
                        bs.Add(tr);
                    }
                }
            }
        }
        if (bs.Count > 0)
        {
            int ar = Random.Range(0, bs.Count);
            Transform so = bs[ar];

            so.gameObject.SetActive(false);
            sitOn = so;
            // The route targets the seat object itself. Its Seat branch in CheckPosition then sits
            // at that object's sit1 child.
            pathTarget = so.parent.gameObject;
            pathPurpose = "sit";
            PF.PathFind(gameObject, pathTarget.transform.position);
            wait = 1f;
            return true;
        }
        return false;
    }
}
