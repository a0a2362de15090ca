/*
 * Drives one placed station object through construction, per-level visibility, docking ports, gas
 * leaks, air vents, sunlight and saving. Construction progress lives in Properties.State:
 * SetBuildState adds to it, swaps frame and finished meshes, and sets a fill value on the plan
 * material. Update runs the per-frame work: pressure exchange through open doors, sunlight for
 * slim windows, shutter animation, power-change reactions, air vent effects and auto-building.
 * Several methods read or write shared grids on sp_ctrl.CTRL (StructureList, AirPressure,
 * LeakingObjects) and compare against the static sp_ctrl.onLevel. Start must run before docking,
 * because it fills the port lists that CheckPort and RemoveFromDock walk.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

public class Buildable : MonoBehaviour
{
    public string Item = "";
    public string Group = "";
    public int Value = 1;
    public Classes Class;
    public bool Usable;
    public bool Interactive;
    public string SnapTo = "";
    public Vector2 Size = Vector2.one;
    public Sprite Icon;
    /// <summary>
    /// Rooms this object belongs to; AddRoomId keeps the list free of duplicates.
    /// </summary>
    public List<int> RoomId = new List<int>(0);
    /// <summary>
    /// Starts at -1, which matches neither 0 nor 1, so the first Update always runs the
    /// power-change branch and sets the standby light.
    /// </summary>
    private int PowerOnOld = -1;
    public int ZoneType;
    public float Damage;
    public enum Classes { None, Bed, Seat, Switch, Intercom, Lamp, Multimedia}
    [HideInInspector] public AIPath node;
    public BuildingProperties Properties;
    [HideInInspector] public GameObject UsedBy;
    public bool BuildOnlyWall;
    public bool BuildOnlyFloor;
    public bool BuildOnlyOutside;
    public bool BuildOnStation;
    public bool StructuralElement;
    public bool UseWithoutPower;
    public bool Block;
    public bool CanStore;
    public bool Autobuild;
    /// <summary>
    /// port and portLock are parallel lists filled together in Start. portLock[a] is the GameObject
    /// docked at port[a], or null while that port is free.
    /// </summary>
    private List<Transform> port = new List<Transform>(0);
    private List<GameObject> portLock = new List<GameObject>(0);
    private HDAdditionalLightData light;
    /// <summary>
    /// Stays empty unless Item is "Window". Update indexes entries 0 and 1 whenever shutterState
    /// moves, so ShutterMode(true) needs both shutters to have been found in Start.
    /// </summary>
    private GameObject[] Shutters = new GameObject[0];
    /// <summary>
    /// Floor of the world y position taken in Start, e.g. y 2.7 gives level 2; CheckLevel compares
    /// it with the viewed level.
    /// </summary>
    [HideInInspector] public int onLevel;
    private int defaultLayer;
    /// <summary>
    /// Set while CheckLevel has applied the hidden look, so hiding and showing only run when the
    /// state flips.
    /// </summary>
    private bool hidden;
    /// <summary>
    /// Seconds of vent airflow left; Update counts it down and keeps the vent effect on while it
    /// stays positive.
    /// </summary>
    public float AirVent;
    private float AirVentPower;
    private bool AirVentOn;
    private ParticleSystem AirVentEffect;
    /// <summary>
    /// Countdown for the vent LED blink: while positive, each time it runs out the LED toggles and
    /// the timer restarts at 1 second.
    /// </summary>
    public float AirVentIssue;
    public bool PowerOn;
    /// <summary>
    /// -3 is the "not set yet" marker that lets ChangeFreezeValue take its first target at once.
    /// </summary>
    private int freezeValue = -3;
    private int freezeValueOld = -3;
    public Material BuildMaterial;
    private sp_ctrl ctrl;
    private Door door;
    /// <summary>
    /// Integer part of the last build state applied; -1 makes the first SetBuildState call always
    /// apply the frame or finished look.
    /// </summary>
    private int buildState = -1;
    private float shutterState;
    /// <summary>
    /// -1 means the sunlight setup has not run, -2 means sunlight is off for good and Update stops
    /// calling SunlightControl, and a positive value is the countdown to the next intensity update.
    /// </summary>
    private float slTimer = -1;
    /// <summary>
    /// Seconds until ChangeObjectAppearance runs once from Update; setting it positive again makes
    /// it run again.
    /// </summary>
    public float checkAppearance = 1;
    private bool shutterMode;
    /// <summary>
    /// Ensures the plan object gets BuildMaterial only on the first unfinished SetBuildState call.
    /// </summary>
    private bool matChanged;
    public Material defMat;
    private ParticleSystem leakParticle;
    /// <summary>
    /// Last leak power that Repair pushed, so it only updates the particles when the rounded damage
    /// step changes.
    /// </summary>
    private float damageTmp;
    /// <summary>
    /// Throttles PressureMovement to one exchange every 0.2 seconds.
    /// </summary>
    private float pressureTimer;
    /// <summary>
    /// Starts at -1 so the first ChangeUsableType call selects child 0.
    /// </summary>
    private int usedType = -1;
    /// <summary>
    /// Handle of the running neon flicker, kept so ChangeActive can stop it before starting a new
    /// one.
    /// </summary>
    private Coroutine neonBlink;
    /// <summary>
    /// Set by RemoveBegin so the removal animation starts only once.
    /// </summary>
    private bool RemoveInit;

    /// <summary>
    /// Shows the "standby" child while powered. It looks first for a direct child, then under
    /// "Object". Objects with no energy use and no light are skipped.
    /// </summary>
    public void ChangeLights()
    {
        if (Properties.EnergyUsage == 0 && !Properties.HaveLight) return;
        var standby = transform.Find("standby");
        if (standby == null) standby = transform.Find("Object/standby");
        if (standby != null) standby.gameObject.SetActive(PowerOn);
    }

    /// <summary>
    /// Linear scan, so an id already present is ignored and the list keeps at most one copy of each
    /// id.
    /// </summary>
    public void AddRoomId(int id)
    {
        for (var a = 0; a < RoomId.Count; a++)
        {
            if (RoomId[a] == id) return;
        }
        RoomId.Add(id);
    }

    /// <summary>
    /// Removes only the first match. Because AddRoomId never adds a duplicate, that is the only
    /// copy; an absent id is a no-op.
    /// </summary>
    public void RemoveRoomId(int id)
    {
        for (var a = 0; a < RoomId.Count; a++)
        {
            if (RoomId[a] == id)
            {
                RoomId.RemoveAt(a);
                return;
            }
        }
    }

    private void Start()
    {
        var dirt_effect = transform.Find("dirt_effect");
        // The dirt effect is left to play for 3 seconds before it is destroyed.
        if (dirt_effect) Destroy(dirt_effect.gameObject, 3);
        node = null;
        if (Item == "TravelMonitor")
        {
            transform.Find("canv/bg/info").GetComponent<TextMeshProUGUI>().text = "";
            transform.Find("canv/bg/gate").GetComponent<TextMeshProUGUI>().text = "";
        }
        // Instantiate gives this object its own copies of both materials, so the _Fill and
        // emissive changes made later stay on this object.
        if (defMat != null) defMat = Instantiate(defMat);
        if (BuildMaterial != null) BuildMaterial = Instantiate(BuildMaterial);
        door = GetComponent<Door>();
        // Adding 0 applies the look for a partly built state without changing progress.
        if (Properties.State < 1) SetBuildState(0);

        Transform tr;
        if (Item == "Window_slim")
        {
            tr = transform.Find("Sunshine");
            if (tr) light = tr.GetComponent<HDAdditionalLightData>();
        }

        onLevel = Mathf.FloorToInt(transform.position.y);
        defaultLayer = gameObject.layer;
        // A floor on any level above 0 hides its platform piece in both the finished and the frame
        // variant. It then applies the level visibility at once.
        if (Item == "Floor")
        {
            if (onLevel > 0)
            {
                Properties.Build_Ready[0].transform.Find("platform").gameObject.SetActive(false);
                Properties.Build_Frames.transform.Find("platform").gameObject.SetActive(false);
            }
            else
            {
                Properties.Build_Ready[0].transform.Find("platform").gameObject.SetActive(true);
                Properties.Build_Frames.transform.Find("platform").gameObject.SetActive(true);
            }
            CheckLevel();
        }
        if (transform.Find("air")) AirVentEffect = transform.Find("air").GetComponent<ParticleSystem>();
        // collecting connectors
        for (var a = 0; a < transform.childCount; a++)
        {
            if (transform.GetChild(a).name == "connect")
            {
                port.Add(transform.GetChild(a));
                portLock.Add(null);
            }
        }
        // Both shutter slots are always created, but a slot stays null if its child is missing.
        if (Item == "Window")
        {
            Shutters = new GameObject[2];
            tr = transform.Find("Object").GetChild(0).Find("shutter_left");
            if (tr) Shutters[0] = tr.gameObject;
            tr = transform.Find("Object").GetChild(0).Find("shutter_right");
            if (tr) Shutters[1] = tr.gameObject;
        }
        if (Item == "Bed")
        {
            // Seeds Unity's shared random generator from the summed integer position, so the same
            // spot always gets the same cover. For example, position (3.5, 0, -2) seeds 1.
            // Range(1, 4) with ints yields 1, 2 or 3, picking covers/cover1..cover3.
            Random.InitState((int)transform.position.x + (int)transform.position.y + (int)transform.position.z);
            var ind = Random.Range(1, 4);
            var mat = transform.Find("covers/cover" + ind.ToString()).GetComponent<Renderer>().material;
            transform.Find("Object/bed_1/cover_a").GetComponent<Renderer>().material = mat;
            transform.Find("Object/bed_1/cover_b").GetComponent<Renderer>().material = mat;
        }
        // Tested by GameObject name rather than Item. When the object is Usable, its "collider"
        // child is registered in Globals.Interactables.
        if (name == "Solarpanel")
        {
            tr = transform.Find("collider");
            if (tr)
            {
                var buildable = GetComponent<Buildable>();
                if (buildable)
                {
                    if (buildable.Usable) Globals.Interactables.Add(tr.GetComponent<Collider>());
                }
            }
        }
    }

    /// <summary>
    /// Only sets the target. Update moves shutterState toward 1 when on and toward 0 when off.
    /// </summary>
    public void ShutterMode(bool on)
    {
        shutterMode = on;
    }

    public void ChangeFreezeValue(int val)
    {
        // The target is doubled. The first call (from the start value −3) takes it at once, and
        // freezeValue then steps by only 1 toward it on each call, so the frost fades in
        // gradually. The alpha is 1 − freezeValue / 10, clamped to 0..1. For example,
        // freezeValue 4 gives an alpha of 0.6, and 10 or above makes the frost invisible.
        val *= 2;
        if (freezeValue == -3) freezeValue = val;
        else if (freezeValue > val) freezeValue--;
        else if (freezeValue < val) freezeValue++;
        if (freezeValueOld != freezeValue)
        {
            freezeValueOld = freezeValue;
            // This method only activates freeze_1 and never hides it; the frost disappears through
            // alpha 0 instead.
            transform.Find("freeze_1").gameObject.SetActive(true);
            var alpha = freezeValue / 10f;
            alpha = 1 - alpha;
            if (alpha < 0) alpha = 0;
            if (alpha > 1) alpha = 1;
            transform.Find("freeze_1").GetComponent<Renderer>().material.color = new(0.6f, 0.75f, 1f, alpha);
        }
    }

    /// <summary>
    /// True while any port is locked by some object.
    /// </summary>
    public bool CheckInUse()
    {
        for (var a = 0; a < port.Count; a++)
        {
            if (portLock[a] != null) return true;
        }
        return false;
    }

    /// <summary>
    /// Claims the first free port for `by`, lights its port_N_on indicator, hides port_N_off and
    /// returns the port transform. For example, with port 0 taken and port 1 free, it turns on
    /// Object/port_2_on and returns port[1]. It returns null when every port is locked or there are
    /// none.
    /// </summary>
    public Transform CheckPort(GameObject by)
    {
        for (var a = 0; a < port.Count; a++)
        {
            if (portLock[a] == null)
            {
                if (transform.Find("Object/port_" + (a + 1).ToString() + "_on")) transform.Find("Object/port_" + (a + 1).ToString() + "_on").gameObject.SetActive(true);
                if (transform.Find("Object/port_" + (a + 1).ToString() + "_off")) transform.Find("Object/port_" + (a + 1).ToString() + "_off").gameObject.SetActive(false);
                portLock[a] = by;
                return port[a];
            }
        }
        return null;
    }

    /// <summary>
    /// Frees the first port locked by `by` and restores its indicators; nothing happens if `by`
    /// holds no port.
    /// </summary>
    public void RemoveFromDock(GameObject by)
    {
        for (var a = 0; a < port.Count; a++)
        {
            if (portLock[a] == by)
            {
                if (transform.Find("Object/port_" + (a + 1).ToString() + "_on")) transform.Find("Object/port_" + (a + 1).ToString() + "_on").gameObject.SetActive(false);
                if (transform.Find("Object/port_" + (a + 1).ToString() + "_off")) transform.Find("Object/port_" + (a + 1).ToString() + "_off").gameObject.SetActive(true);
                portLock[a] = null;
                return;
            }
        }
    }

    /// <summary>
    /// Structural pieces (Floor, any "_slim" item, Stairs, Wall, WallEdge) are hidden only when
    /// they are above the viewed level. Everything else is hidden unless it is on the viewed level
    /// or one above. With the viewed level at 1, a wall at level 2 is hidden and a lamp at level 2
    /// stays visible; a lamp at level 0 or 3 is hidden. Free-camera mode shows everything.
    /// </summary>
    public void CheckLevel()
    {
        if (Item == "Floor" || Item.EndsWith("_slim") || Item == "Stairs" || Item == "Wall" || Item == "WallEdge")
        {
            if (onLevel > sp_ctrl.onLevel && !sp_ctrl.FreeCamMode)
            {
                if (!hidden)
                {
                    hidden = true;
                    if (Item == "Floor")
                    {
                        // A hidden floor still casts shadows, switches its frame to frame_bottom,
                        // turns off its room sprite, and puts its hidden and pressure children on
                        // layer 10.
                        Properties.Build_Ready[0].transform.Find("base").GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
                        Properties.Build_Frames.transform.Find("frame_bottom").gameObject.SetActive(true);
                        Properties.Build_Frames.transform.Find("frame").gameObject.SetActive(false);
                        transform.Find("room").GetComponent<SpriteRenderer>().enabled = false;
                        transform.Find("hidden").gameObject.layer = 10;
                    }
                    else if (transform.Find("Object")) HideByLevel(transform.Find("Object"));
                    if (Item == "Window_slim")
                    {
                        var tm = transform.Find("Sunshine");
                        if (tm) tm.gameObject.SetActive(false);                        
                    }
                    if (Item == "Floor")
                    {
                        transform.Find("pressure").gameObject.layer = 10;
                        transform.Find("pressure/top").gameObject.layer = 10;
                    }
                }
            }
            else if (hidden)
            {
                hidden = false;
                if (Item == "Floor")
                {
                    Properties.Build_Ready[0].transform.Find("base").GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
                    Properties.Build_Frames.transform.Find("frame_bottom").gameObject.SetActive(false);
                    Properties.Build_Frames.transform.Find("frame").gameObject.SetActive(true);
                    transform.Find("room").GetComponent<SpriteRenderer>().enabled = true;
                    transform.Find("hidden").gameObject.layer = 0;
                }
                else if (transform.Find("Object")) ShowByLevel(transform.Find("Object"));
                if (Item == "Window_slim")
                {
                    var tm = transform.Find("Sunshine");
                    if (tm) tm.gameObject.SetActive(true);
                }
                if (Item == "Floor")
                {
                    transform.Find("pressure").gameObject.layer = 0;
                    transform.Find("pressure/top").gameObject.layer = 0;
                }
            }
        }
        else
        {
            if (onLevel != sp_ctrl.onLevel && onLevel != sp_ctrl.onLevel + 1 && !sp_ctrl.FreeCamMode)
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
    }

    /// <summary>
    /// Recurses through the subtree. "glass" nodes are deactivated and not descended. Floor,
    /// Wall_slim and Window_slim only switch renderers to shadows-only. Other items move renderer
    /// nodes to layer 10 and disable lights and canvases. A canvas's children and the
    /// upper_mark/lower_mark subtrees are not visited.
    /// </summary>
    private void HideByLevel(Transform tr)
    {
        if (tr.gameObject.name == "glass")
        {
            tr.gameObject.SetActive(false);
            return;
        }
        if (Item == "Floor" || Item == "Wall_slim" || Item == "Window_slim")
        {
            if (tr.GetComponent<Renderer>()) tr.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly;
            for (var a = 0; a < tr.childCount; a++) HideByLevel(tr.GetChild(a));
        }
        else
        {
            if (tr.GetComponent<Renderer>()) tr.gameObject.layer = 10;
            if (tr.GetComponent<Light>()) tr.GetComponent<Light>().enabled = false;
            if (tr.GetComponent<Canvas>()) tr.GetComponent<Canvas>().enabled = false;
            else
            {
                if (tr.name == "upper_mark" || tr.name == "lower_mark") return;
                for (var a = 0; a < tr.childCount; a++) HideByLevel(tr.GetChild(a));
            }
        }
    }

    /// <summary>
    /// Mirror of HideByLevel. Renderer nodes return to defaultLayer, which is the root's layer
    /// captured in Start, not each node's own earlier layer.
    /// </summary>
    private void ShowByLevel(Transform tr)
    {
        if (tr.gameObject.name == "glass")
        {
            tr.gameObject.SetActive(true);
            return;
        }
        if (Item == "Floor" || Item == "Wall_slim" || Item == "Window_slim")
        {
            if (tr.GetComponent<Renderer>()) tr.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On;
            for (var a = 0; a < tr.childCount; a++) ShowByLevel(tr.GetChild(a));
        }
        else
        {
            if (tr.GetComponent<Renderer>()) tr.gameObject.layer = defaultLayer;
            if (tr.GetComponent<Light>()) tr.GetComponent<Light>().enabled = true;
            if (tr.GetComponent<Canvas>()) tr.GetComponent<Canvas>().enabled = true;
            else
            {
                // Unlike HideByLevel, this also walks into upper_mark/lower_mark; their children
                // were not altered by hiding.
                for (var a = 0; a < tr.childCount; a++) ShowByLevel(tr.GetChild(a));
            }
        }        
    }

    /// <summary>
    /// Adds a progress delta to Properties.State, capping it at 1 with no lower bound, and returns
    /// the new state. The outline is enabled only at completion. The frame and finished meshes swap
    /// only when the floored state changes: 0 while under 1, and 1 once complete. Completion also
    /// enables the door, calls ItemType.Ready, and refreshes lights and level visibility.
    /// </summary>
    public float SetBuildState(float state)
    {
        Properties.State += state;
        if (Properties.State >= 1)
        {
            Properties.State = 1;
            var outline = GetComponent<SetOutline>();
            if (outline) outline.enabled = true;
        }
        else
        {
            var outline = GetComponent<SetOutline>();
            if (outline) outline.enabled = false;
        }
        
        if (buildState != (int)Mathf.Floor(Properties.State))
        {
            buildState = (int)Mathf.Floor(Properties.State);
            if (Properties.State >= 1)
            {
                if (Properties.Build_Frames != null) Properties.Build_Frames.SetActive(false);
                for (var ready = 0; ready < Properties.Build_Ready.Length; ready++)
                {
                    Properties.Build_Ready[ready].SetActive(true);
                }
                if (door) door.enabled = true;
                var it = GetComponent<ItemType>();
                if (it) it.Ready();
                ChangeLights();
                CheckLevel();
            }
            else
            {
                if (Properties.Build_Frames != null) Properties.Build_Frames.SetActive(true);
                for (var ready = 0; ready < Properties.Build_Ready.Length; ready++)
                {
                    Properties.Build_Ready[ready].SetActive(false);
                }
                if (door) door.enabled = false;
            }
        }
        // While unfinished, the plan object shows BuildMaterial with _Fill at world y plus
        // progress. For example, an object at y 2 with state 0.4 gets _Fill 2.4. Each call at full
        // state starts another HidePlanObj.
        if (Properties.State < 1)
        {
            if (!matChanged)
            {
                matChanged = true;
                ChangeMats(transform.Find("plan_obj"), BuildMaterial);
                transform.Find("plan_obj").gameObject.SetActive(true);
            }
            var y = transform.position.y + Properties.State;
            BuildMaterial.SetFloat("_Fill", y);
        }
        else StartCoroutine(HidePlanObj());
        return Properties.State;
    }

    /// <summary>
    /// Emits a burst of 100 particles, switches the plan object to defMat, and fades a green
    /// emissive from strength 15 to 0 over about one second. It then hides the plan object.
    /// </summary>
    private IEnumerator HidePlanObj()
    {
        transform.Find("ready_effect").GetComponent<ParticleSystem>().Emit(100);
        ChangeMats(transform.Find("plan_obj"), defMat);
        transform.Find("plan_obj").gameObject.SetActive(true);
        var lerp = 1f;
        while (lerp > 0)
        {
            lerp -= Time.deltaTime * 1f;
            defMat.SetColor("_EmissiveColor", Color.green * lerp * 15);
            yield return null;
        }
        transform.Find("plan_obj").gameObject.SetActive(false);
        // By now lerp is zero or just below, so this leaves the emissive at about nothing.
        defMat.SetColor("_EmissiveColor", Color.green * lerp * 1);
    }

    /// <summary>
    /// Sets a green emissive of the given strength on each renderer's shared material in the
    /// subtree, skipping "dir" and "interact" branches.
    /// </summary>
    private void ChangeMatInt(Transform tr, float intensity)
    {
        var ren = tr.GetComponent<Renderer>();
        if (ren) ren.sharedMaterial.SetColor("_EmissiveColor", Color.green * intensity);
        for (var a = 0; a < tr.childCount; a++)
        {
            if (tr.GetChild(a).name != "dir" && tr.GetChild(a).name != "interact")
                ChangeMatInt(tr.GetChild(a), intensity);
        }
    }

    /// <summary>
    /// Assigns one shared material to every renderer in the subtree, skipping "dir" and "interact"
    /// branches. It resets _Fill to 0; SetBuildState then sets the real fill on that same material.
    /// </summary>
    private void ChangeMats(Transform tr, Material mat)
    {
        var ren = tr.GetComponent<Renderer>();
        if (ren)
        {
            ren.sharedMaterial = mat;
            ren.sharedMaterial.SetFloat("_Fill", 0);
        }
        for (var a = 0; a < tr.childCount; a++)
        {
            if (tr.GetChild(a).name != "dir" && tr.GetChild(a).name != "interact")
                ChangeMats(tr.GetChild(a), mat);
        }
    }

    /// <summary>
    /// Builds a semicolon-separated record starting with "#name", then pos, floored y angle, and
    /// damage times ten floored. For example, Damage 2.37 is saved as 23. Leak position and angle
    /// are added only when a GasLeak child exists.
    /// </summary>
    public string Save()
    {
        var save = "#" + name;
        save += ";pos:" + sp_ctrl.Vector3ToString(transform.position);
        save += ";ang:" + Mathf.Floor(transform.eulerAngles.y).ToString();
        save += ";damage:" + Mathf.Floor(Damage * 10).ToString();
        var leak = transform.Find("GasLeak");
        if (leak)
        {
            save += ";leakpos:" + sp_ctrl.Vector3ToString(leak.transform.position);
            save += ";leakang:" + Mathf.Floor(leak.transform.eulerAngles.y).ToString();
        }
        return save;
    }

    /// <summary>
    /// Parses a record made of semicolon-separated tokens. Each token is matched by its prefix, so
    /// token order does not matter. The leak is rebuilt after the loop. Besides the fields written
    /// by Save, it also reads zone, state (a percentage, so 75 becomes 0.75), issues and elev.
    /// </summary>
    public void Load(string data)
    {
        transform.SetParent(GameObject.Find("Station").transform);
        var dirt_effect = transform.Find("dirt_effect");
        if (dirt_effect) dirt_effect.gameObject.SetActive(false);
        var da = data.Split(";");
        var leakPos = Vector3.zero;
        var leakAng = 0f;
        for (var a = 0; a < da.Length; a++)
        {
            if (da[a].StartsWith("#"))
            {
                name = da[a][1..];
            }
            else if (da[a].StartsWith("pos:"))
            {
                transform.position = sp_ctrl.StringToVector3(da[a][4..]);
            }
            else if (da[a].StartsWith("ang:"))
            {
                // int.Parse throws on a value that is not an integer, unlike the TryParse calls
                // used for the other numeric fields.
                transform.eulerAngles = new Vector3(0, int.Parse(da[a][4..]), 0);
            }
            else if (da[a].StartsWith("damage:"))
            {
                if (int.TryParse(da[a][7..], out var damage)) Damage = damage / 10f;
            }
            else if (da[a].StartsWith("leakpos:"))
            {
                leakPos = sp_ctrl.StringToVector3(da[a][8..]);
            }
            else if (da[a].StartsWith("leakang:"))
            {
                float.TryParse(da[a][8..], out leakAng);
            }
            else if (da[a].StartsWith("zone:"))
            {
                if (int.TryParse(da[a][5..], out var val))
                {
                    // Zone type N uses material ZoneMat_A[N-1]; 0 or negative leaves the zone
                    // untouched.
                    if (val > 0) ChangeZoneType(val, sp_ctrl.CTRL.ZoneMat_A[val - 1]);
                }
            }
            else if (da[a].StartsWith("state:"))
            {
                if (int.TryParse(da[a][6..], out var val)) Properties.State = val / 100f;
            }
            else if (da[a].StartsWith("issues"))
            {
                Properties.Issues = true;
            }
            else if (da[a].StartsWith("elev:"))
            {
                var ev = GetComponent<Elevator>();
                if (ev)
                {
                    // Only the exact strings "1" and "-1" change the elevator direction.
                    if (da[a][5..] == "1") ev.direction = 1;
                    else if (da[a][5..] == "-1") ev.direction = -1;
                }
            }
        }

        // A saved damage of 23 gives Damage 2.3, which rounds up to 3 and leak power 0.6. Without
        // a leakpos token the leak is placed at the world origin.
        if (Damage > 0)
        {
            if (leakParticle == null) CreateGasLeak(leakPos, leakAng);
            ChangeLeakPower(Mathf.Ceil(Damage) * 0.2f);
        }
    }

    /// <summary>
    /// The first call decides whether sunlight applies at all. At quality level 0 the light is
    /// turned off for good. Otherwise it casts rays 20 units upward, only against layer 9, from one
    /// unit in front and one unit behind. If exactly one side is covered, the light is enabled, and
    /// it is turned 180° when the front side is the covered one. If both or neither are covered,
    /// the light is switched off and slTimer is set to -2.
    /// </summary>
    void SunlightControl()
    {
        if (slTimer == -1)
        {
            if (QualitySettings.GetQualityLevel() != 0)
            {
                int mask = (1 << 9);
                bool front = Physics.Raycast(new Ray(transform.position - transform.forward, Vector3.up), out RaycastHit hit, 20, mask);
                bool back = Physics.Raycast(new Ray(transform.position + transform.forward, Vector3.up), out hit, 20, mask);
                if (!front && back)
                {
                    light.gameObject.GetComponent<Light>().enabled = true;
                }
                else if (front && !back)
                {
                    light.gameObject.GetComponent<Light>().enabled = true;
                    light.gameObject.transform.localEulerAngles = new Vector3(0, 180, 0);
                }
                else
                {
                    light.gameObject.GetComponent<Light>().enabled = false;
                    slTimer = -2;
                    return;
                }
            }
            else
            {
                light.gameObject.GetComponent<Light>().enabled = false;
                slTimer = -2;
                return;
            }
        }
        if (slTimer > 0)
        {
            slTimer -= Time.deltaTime;
            return;
        }
        // Once per second the intensity follows game time in minutes m = h*60 + min. Up to 780
        // (13:00) the factor is (m - 360) / 420, after that (1200 - m) / 420, never below 0. For
        // example, 06:00 gives 0, 13:00 gives 1, 16:30 (990) gives 0.5, and 20:00 or later gives
        // 0.
        if (light != null)
        {
            slTimer = 1;
            float eulerA = transform.eulerAngles.y;
            if (eulerA < 0) eulerA = 360 + eulerA;
            float modifier = sp_ctrl.CTRL.Gametime_h * 60 + sp_ctrl.CTRL.Gametime_m;
            if (modifier <= 780) modifier -= 360;
            else modifier = 1200 - modifier;
            if (modifier < 0) modifier = 0;
            modifier /= 420f;
            // Windows at exactly 0° or 180° get half the intensity of the other rotations: 10
            // instead of 20 times the factor.
            if (eulerA == 0 || eulerA == 180)
            {
                light.intensity = 10 * modifier;
            }
            else
            {
                light.intensity = 20 * modifier;
            }
        }
    }
    /// <summary>
    /// Only "Window_slim" changes here. The grid index shifts x and z by half of StructuresSize and
    /// floors y, matching PressureMovement. For each side it records 0 for nothing, 1 for a
    /// same-named window, or 2 for a Door_slim.
    /// </summary>
    private void ChangeObjectAppearance()
    {
        var centerDiv2 = sp_ctrl.CTRL.StructuresSize / 2;
        var x = (int)transform.position.x + centerDiv2;
        var y = (int)Mathf.Floor(transform.position.y);
        var z = (int)transform.position.z + centerDiv2;
        var ang = (int)transform.eulerAngles.y;
        if (name == "Window_slim")
        {
            int isWindow1 = 0;
            int isWindow2 = 0;
            // Along the wall, side 1 is x-1 and side 2 is x+1 for a neighbour with the same
            // rotation. The diagonal cells at z-1 are checked for pieces facing the opposite way
            // (delta 180). A hit there overwrites the side's earlier result. A non-integer or
            // other rotation leaves both sides at 0.
            if (ang == 0)
            {
                foreach (var go in sp_ctrl.CTRL.StructureList[x - 1, y, z])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 0)
                    {
                        if (go.name == name)
                        {
                            isWindow1 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow1 = 2;
                            break;
                        }
                    }
                }
                foreach (var go in sp_ctrl.CTRL.StructureList[x + 1, y, z])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 0)
                    {
                        if (go.name == name)
                        {
                            isWindow2 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow2 = 2;
                            break;
                        }
                    }
                }                
                foreach (var go in sp_ctrl.CTRL.StructureList[x - 1, y, z - 1])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 180)
                    {
                        if (go.name == name)
                        {
                            isWindow1 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow1 = 2;
                            break;
                        }
                    }
                }
                foreach (var go in sp_ctrl.CTRL.StructureList[x + 1, y, z - 1])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 180)
                    {
                        if (go.name == name)
                        {
                            isWindow2 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow2 = 2;
                            break;
                        }
                    }
                }
            }
            else if (ang == 180)
            {
                foreach (var go in sp_ctrl.CTRL.StructureList[x + 1, y, z])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 0)
                    {
                        if (go.name == name)
                        {
                            isWindow1 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow1 = 2;
                            break;
                        }
                    }
                }
                foreach (var go in sp_ctrl.CTRL.StructureList[x - 1, y, z])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 0)
                    {
                        if (go.name == name)
                        {
                            isWindow2 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow2 = 2;
                            break;
                        }
                    }
                }
                foreach (var go in sp_ctrl.CTRL.StructureList[x + 1, y, z + 1])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 180)
                    {
                        if (go.name == name)
                        {
                            isWindow1 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow1 = 2;
                            break;
                        }
                    }
                }
                foreach (var go in sp_ctrl.CTRL.StructureList[x - 1, y, z + 1])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 180)
                    {
                        if (go.name == name)
                        {
                            isWindow2 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow2 = 2;
                            break;
                        }
                    }
                }
            }
            else if (ang == 90)
            {
                foreach (var go in sp_ctrl.CTRL.StructureList[x, y, z + 1])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 0)
                    {
                        if (go.name == name)
                        {
                            isWindow1 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow1 = 2;
                            break;
                        }
                    }
                }
                foreach (var go in sp_ctrl.CTRL.StructureList[x, y, z - 1])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 0)
                    {
                        if (go.name == name)
                        {
                            isWindow2 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow2 = 2;
                            break;
                        }
                    }
                }
                foreach (var go in sp_ctrl.CTRL.StructureList[x - 1, y, z + 1])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 180)
                    {
                        if (go.name == name)
                        {
                            isWindow1 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow1 = 2;
                            break;
                        }
                    }
                }
                foreach (var go in sp_ctrl.CTRL.StructureList[x - 1, y, z - 1])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 180)
                    {
                        if (go.name == name)
                        {
                            isWindow2 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow2 = 2;
                            break;
                        }
                    }
                }
            }
            else if (ang == 270)
            {
                foreach (var go in sp_ctrl.CTRL.StructureList[x, y, z - 1])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 0)
                    {
                        if (go.name == name)
                        {
                            isWindow1 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow1 = 2;
                            break;
                        }
                    }
                }
                foreach (var go in sp_ctrl.CTRL.StructureList[x, y, z + 1])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 0)
                    {
                        if (go.name == name)
                        {
                            isWindow2 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow2 = 2;
                            break;
                        }
                    }
                }
                foreach (var go in sp_ctrl.CTRL.StructureList[x + 1, y, z - 1])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 180)
                    {
                        if (go.name == name)
                        {
                            isWindow1 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow1 = 2;
                            break;
                        }
                    }
                }
                foreach (var go in sp_ctrl.CTRL.StructureList[x + 1, y, z + 1])
                {
                    if (Mathf.DeltaAngle(go.transform.eulerAngles.y, transform.eulerAngles.y) == 180)
                    {
                        if (go.name == name)
                        {
                            isWindow2 = 1;
                            break;
                        }
                        else if (go.name == "Door_slim")
                        {
                            isWindow2 = 2;
                            break;
                        }
                    }
                }
            }
            // All variants are cleared first so exactly one layout remains visible.
            transform.Find("Object/base/window_1").gameObject.SetActive(false);
            transform.Find("Object/base/window_1c").gameObject.SetActive(false);
            transform.Find("Object/base/window_d_left").gameObject.SetActive(false);
            transform.Find("Object/base/window_d_right").gameObject.SetActive(false);
            transform.Find("Object/base/window_left").gameObject.SetActive(false);
            transform.Find("Object/base/window_right").gameObject.SetActive(false);
            // A lone window uses window_1. Otherwise window_1c is shown, and side 1 drives the
            // right piece while side 2 drives the left. A door neighbour adds the _d edge and an
            // empty side adds the plain edge. For example, side 1 = window and side 2 = empty
            // gives window_1c plus window_left.
            if (isWindow1 == 0 && isWindow2 == 0)
            {
                transform.Find("Object/base/window_1").gameObject.SetActive(true);
            }
            else
            {
                transform.Find("Object/base/window_1c").gameObject.SetActive(true);
                if (isWindow1 == 2) transform.Find("Object/base/window_d_right").gameObject.SetActive(true);
                else if (isWindow1 == 0) transform.Find("Object/base/window_right").gameObject.SetActive(true);
                if (isWindow2 == 2) transform.Find("Object/base/window_d_left").gameObject.SetActive(true);
                else if (isWindow2 == 0) transform.Find("Object/base/window_left").gameObject.SetActive(true);
            }
        }
    }

    private void Update()
    {
        // A door counts as open enough to exchange air once its state passes 0.5.
        if (door && door.state > 0.5f)
        {
            PressureMovement(1);
        }
        if (Item == "Airduct") PressureMovement(2); // ventilation
        // Sunlight runs only on completed slim windows while no level is loading, and stops once
        // SunlightControl sets slTimer to -2.
        if (Item == "Window_slim" && sp_ctrl.CTRL && !sp_ctrl.CTRL.LevelLoading && Properties.State == 1 && slTimer > -2)
        {
            SunlightControl();
        }
        if (checkAppearance > 0)
        {
            checkAppearance -= Time.deltaTime;
            if (checkAppearance <= 0) ChangeObjectAppearance();
        }
        // shutterState moves at 0.2 per second, so a full travel takes 5 seconds. It scales both
        // shutters on x from 1 up to 12.3.
        if (shutterMode)
        {
            if (shutterState < 1)
            {
                shutterState += Time.deltaTime * 0.2f;
                if (shutterState > 1) shutterState = 1;
                Shutters[0].transform.localScale = new Vector3(1 + shutterState * 11.3f, 1, 1);
                Shutters[1].transform.localScale = new Vector3(1 + shutterState * 11.3f, 1, 1);
            }
        }
        else
        {
            if (shutterState > 0)
            {
                shutterState -= Time.deltaTime * 0.2f;
                if (shutterState < 0) shutterState = 0;
                Shutters[0].transform.localScale = new Vector3(1 + shutterState * 11.3f, 1, 1);
                Shutters[1].transform.localScale = new Vector3(1 + shutterState * 11.3f, 1, 1);
            }
        }
        // Acts only on a change of PowerOn, not every frame.
        if (PowerOnOld != (PowerOn ? 1 : 0))
        {
            PowerOnOld = PowerOn ? 1 : 0;
            ChangeLights();
            if (Item == "PcDesk")
            {
                // A PcDesk shows "off" while powered and "nopower" while unpowered, with "on"
                // always hidden here. Losing power makes an NPC using the desk stand up.
                transform.Find("Object/on").gameObject.SetActive(false);
                transform.Find("Object/off").gameObject.SetActive(PowerOn);
                transform.Find("Object/nopower").gameObject.SetActive(!PowerOn);
                if (!PowerOn && UsedBy != null)
                {
                    var sit = UsedBy.GetComponent<NPC>();
                    if (sit) sit.StandUp("nopower");
                }
            }
            else if (Item == "Elevator")
            {
                GetComponent<Elevator>().CheckElevs();
            }
        }
        if (AirVentEffect != null)
        {
            // air vent malfunction
            if (AirVentIssue > 0)
            {
                AirVentIssue -= Time.deltaTime;
                if (AirVentIssue <= 0)
                {
                    AirVentIssue = 1;
                    var led = transform.Find("on/led");
                    if (led) led.gameObject.SetActive(!led.gameObject.activeSelf);
                }
            }
            if (AirVent > 0)
            {
                AirVent -= Time.deltaTime;
                if (AirVent > 0)
                {
                    if (!AirVentOn)
                    {
                        AirVentOn = true;
                        var emit = AirVentEffect.emission;
                        emit.enabled = true;
                        AirVentIssue = 0;
                        var led = transform.Find("on/led");
                        if (led) led.gameObject.SetActive(true);
                    }
                    // Effect presets are reapplied only when the rounded level AirVent/5 changes.
                    // For example, 12 seconds left gives level 2 and the strong preset, while 2
                    // seconds gives 0 and the weak preset. Mathf.Round sends .5 to the even
                    // number, so 2.5 seconds still counts as 0.
                    if (AirVentPower != Mathf.Round(AirVent / 5f))
                    {
                        AirVentPower = Mathf.Round(AirVent / 5f);
                        var emit = AirVentEffect.emission;
                        if (AirVentPower > 0)
                        {
                            var main = AirVentEffect.main;
                            main.startLifetime = 2;
                            main.startSpeed = 0.6f;
                            main.startSize = 0.5f;
                            emit.rateOverTime = 15;
                        }
                        else
                        {
                            var main = AirVentEffect.main;
                            main.startLifetime = 3;
                            main.startSpeed = 0.2f;
                            main.startSize = 0.3f;
                            emit.rateOverTime = 5;
                        }
                    }
                }
                else
                {
                    AirVentOn = false;
                    var emit = AirVentEffect.emission;
                    emit.enabled = false;
                }
            }
        }
        if (Autobuild)
        {
            // Adds 0.2 on every tenth frame, so an auto-built object completes after about fifty
            // frames.
            if (Properties.State < 1 && Time.frameCount % 10 == 0) SetBuildState(0.2f);
        }
    }

    /// <summary>
    /// Stores the zone on this object and its path node. Type 0 or below hides the zone child. For
    /// floors, types 1 and 2 also turn on the pathblocker.
    /// </summary>
    public void ChangeZoneType(int type, Material mat = null)
    {
        ZoneType = type;
        if (node) node.ZoneType = type;
        if (type > 0)
        {
            transform.Find("zone").gameObject.SetActive(true);
            transform.Find("zone").GetComponent<Renderer>().material = mat;
        }
        else
        {
            transform.Find("zone").gameObject.SetActive(false);
        }
        if (Item == "Floor")
        {
            if (type == 1 || type == 2)
            {
                transform.Find("zone/pathblocker").gameObject.SetActive(true);
            }
            else
            {
                transform.Find("zone/pathblocker").gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Each hit adds 1 damage, capped at 5, and drives the leak at ceil(damage) times 0.2, e.g. 5
    /// damage gives power 1. A leak is created only for contacts with a horizontal normal.
    /// Otherwise leakParticle stays null and ChangeLeakPower logs an error and returns.
    /// </summary>
    public void HitDamage(ContactPoint item)
    {
        Damage += 1;
        if (Damage > 5) Damage = 5;
        if (leakParticle == null) CreateGasLeak(item);
        ChangeLeakPower(Mathf.Ceil(Damage) * 0.2f);
        sp_ctrl.CTRL.MicrostoneHit();
    }

    /// <summary>
    /// Returns the damage left. At 0 the leak gets power 0, which destroys it, and the object
    /// leaves LeakingObjects. Otherwise particles update only when the rounded-up step changes. For
    /// example, 2.5 minus 0.6 is 1.9, which rounds up to 2 and gives power 0.4.
    /// </summary>
    public float Repair(float value)
    {
        Damage -= value;
        if (Damage <= 0)
        {
            Damage = 0;
            ChangeLeakPower(0);
            sp_ctrl.CTRL.LeakingObjects.Remove(gameObject);
        }
        else
        {
            var val = Mathf.Ceil(Damage) * 0.2f;
            if (damageTmp != val)
            {
                damageTmp = val;
                ChangeLeakPower(val);
            }
        }
        return Damage;
    }

    /// <summary>
    /// Maps power onto the particles. For example, power 0.6 gives size 1.8, speed 3.6, lifetime
    /// 3.5 and rate 16. Power 0 or below destroys the whole GasLeak object after 3 seconds and
    /// clears the reference, so the next hit builds a new leak.
    /// </summary>
    public void ChangeLeakPower(float power)
    {
        if (leakParticle == null)
        {
            Debug.LogError("leakParticle NULL !!");
            return;
        }
        var main = leakParticle.main;
        main.startSize = power * 3;
        main.startSpeed = power * 6;
        main.startLifetime = 0.5f + power * 5;
        var emission = leakParticle.emission;
        emission.rateOverTime = 10 + power * 10;
        if (power <= 0)
        {
            Destroy(leakParticle.gameObject.transform.parent.gameObject, 3);
            leakParticle = null;
        }
    }

    /// <summary>
    /// Only contacts whose normal has y exactly 0 create a leak.
    /// </summary>
    private void CreateGasLeak(ContactPoint item)
    {
        var dir = item.normal;
        if (Mathf.Abs(dir.y) == 0)
        {
            var leak = Instantiate(Resources.Load("GasLeak")) as GameObject;
            leak.name = "GasLeak";
            leak.transform.position = item.point;
            leakParticle = leak.transform.Find("effect").GetComponent<ParticleSystem>();
            // The normal is flattened to its dominant horizontal axis, e.g. (0.8, 0, 0.6) becomes
            // (0.8, 0, 0). The leak then faces away from the normal, nudged 0.02 forward and up to
            // 0.3 sideways and up.
            if (Mathf.Abs(dir.x) > Mathf.Abs(dir.z)) dir.z = 0;
            else dir.x = 0;
            var targ = item.point - dir * 10;
            leak.transform.LookAt(targ);
            leak.transform.Translate(Vector3.forward * 0.02f);
            leak.transform.Translate(Vector3.left * Random.Range(-0.3f, 0.3f));
            leak.transform.Translate(Vector3.up * Random.Range(-0.3f, 0.3f));
            leak.transform.SetParent(transform);
            // The object is added to LeakingObjects only once, however many leaks it gets.
            if (sp_ctrl.CTRL.LeakingObjects.IndexOf(gameObject) == -1) sp_ctrl.CTRL.LeakingObjects.Add(gameObject);
        }
    }

    /// <summary>
    /// Rebuilds a leak from saved data at the given world position and y angle, parented to this
    /// object.
    /// </summary>
    private void CreateGasLeak(Vector3 pos, float ang)
    {
        var leak = Instantiate(Resources.Load("GasLeak")) as GameObject;
        leak.name = "GasLeak";
        leakParticle = leak.transform.Find("effect").GetComponent<ParticleSystem>();
        leak.transform.position = pos;
        leak.transform.eulerAngles = new Vector3(0, ang, 0);
        leak.transform.SetParent(transform);
        if (sp_ctrl.CTRL.LeakingObjects.IndexOf(gameObject) == -1) sp_ctrl.CTRL.LeakingObjects.Add(gameObject);
    }

    /// <summary>
    /// At most every 0.2 seconds, mode 1 pools the air pressure of this cell and the neighbour the
    /// door faces. The floored half goes to the neighbour and the rest stays here. For example, 7
    /// and 2 pool to 9, leaving 5 here and 4 there. A sum of 1 or less is left alone.
    /// </summary>
    void PressureMovement(int mode)
    {
        if (ctrl == null) ctrl = sp_ctrl.CTRL;
        if (pressureTimer > 0)
        {
            pressureTimer -= Time.deltaTime;
            return;
        }
        pressureTimer = 0.2f;
        var pos = transform.position;
        var centerDiv2 = ctrl.StructuresSize / 2;
        pos.x = Mathf.Floor(pos.x) + centerDiv2;
        pos.y = Mathf.Floor(pos.y);
        pos.z = Mathf.Floor(pos.z) + centerDiv2;
        var south = 0;
        var west = 0;
        // At 0° the partner cell is z-1, at 90° x-1, at 180° z+1 and at 270° x+1. For any other
        // rotation the cell is paired with itself, which leaves its value unchanged.
        if (mode == 1)
        {
            if (transform.eulerAngles.y == 0)
            {
                south = 0;
                west = -1;
            }
            else if (transform.eulerAngles.y == 90)
            {
                south = -1;
                west = 0;
            }
            else if (transform.eulerAngles.y == 180)
            {
                south = 0;
                west = 1;
            }
            else if (transform.eulerAngles.y == 270)
            {
                south = 1;
                west = 0;
            }
            var pressure = ctrl.AirPressure[(int)pos.x, (int)pos.y, (int)pos.z] + ctrl.AirPressure[(int)pos.x + south, (int)pos.y, (int)pos.z + west];
            if (pressure > 1)
            {
                var pressure2 = Mathf.FloorToInt(pressure / 2f);
                ctrl.AirPressure[(int)pos.x, (int)pos.y, (int)pos.z] = pressure - pressure2;
                ctrl.AirPressure[(int)pos.x + south, (int)pos.y, (int)pos.z + west] = pressure2;
            }
        }
    }

    /// <summary>
    /// Swaps the on and off children. Objects whose name contains "machine" or "wallneon" in any
    /// case also restart the flicker when switched on, and stop it when switched off.
    /// </summary>
    public void ChangeActive(bool mode)
    {
        transform.Find("Object/on").gameObject.SetActive(mode);
        transform.Find("Object/off").gameObject.SetActive(!mode);
        if (name.ToLower().Contains("machine") || name.ToLower().Contains("wallneon"))
        {
            if (neonBlink != null) StopCoroutine(neonBlink);
            if (mode) neonBlink = StartCoroutine(NeonBlink_());
        }
    }

    /// <summary>
    /// Flicker sequence on the light and the front material. It stays dark for 0.4 to 0.6 seconds,
    /// ramps up over about 1/20 second, drops to a dim level, pauses, then ramps again to full
    /// strength, where it stays.
    /// </summary>
    private IEnumerator NeonBlink_()
    {
        var ld = transform.Find("Object/on/Light").GetComponent<HDAdditionalLightData>();
        var m = transform.Find("Object/on/front").GetComponent<Renderer>().material;
        ld.intensity = 0;
        m.SetFloat("_Emission", 0);
        m.SetColor("_EmissiveColor", Color.cyan * 0);
        yield return new WaitForSeconds(Random.Range(0.4f, 0.6f));
        var lerp = 0f;
        while (lerp < 1)
        {
            lerp += Time.deltaTime * 20;
            ld.intensity = Mathf.Lerp(0, 50, lerp);
            m.SetFloat("_Emission", Mathf.Lerp(0, 500, lerp));
            m.SetColor("_EmissiveColor", Color.cyan * Mathf.Lerp(0, 200, lerp));
            yield return null;
        }
        yield return new WaitForSeconds(0.05f);
        ld.intensity = 10;
        m.SetFloat("_Emission", 10);
        m.SetColor("_EmissiveColor", Color.cyan * 0);
        yield return new WaitForSeconds(Random.Range(0.05f, 0.1f));
        lerp = 0f;
        while (lerp < 1)
        {
            lerp += Time.deltaTime * 20;
            ld.intensity = Mathf.Lerp(10, 50, lerp);
            m.SetFloat("_Emission", Mathf.Lerp(100, 1000, lerp));
            m.SetColor("_EmissiveColor", Color.cyan * Mathf.Lerp(0, 500, lerp));
            yield return null;
        }
        neonBlink = null;
    }

    /// <summary>
    /// Cycles through the children of Object/on/types, keeping only the selected one active. With 3
    /// children, successive calls select 0, 1, 2, 0.
    /// </summary>
    public void ChangeUsableType()
    {
        usedType++;
        if (usedType > transform.Find("Object/on/types").childCount - 1) usedType = 0;
        for (var a = 0; a < transform.Find("Object/on/types").childCount; a++)
        {
            transform.Find("Object/on/types").GetChild(a).gameObject.SetActive(a == usedType);
        }
    }

    public void RemoveBegin()
    {
        if (!RemoveInit)
        {
            RemoveInit = true;
            StartCoroutine(RemoveEffect_());
        }
    }

    /// <summary>
    /// Shrinks the object to zero scale over about half a second, turning it slowly around its
    /// local (1,0,1) axis, then destroys it.
    /// </summary>
    private IEnumerator RemoveEffect_()
    {
        var scale = transform.localScale;
        var lerp = 0f;
        while (lerp < 1)
        {
            lerp += Time.deltaTime * 2;
            transform.localScale = Vector3.Lerp(scale, Vector3.zero, lerp);
            transform.Rotate(new Vector3(1, 0, 1), Time.deltaTime, Space.Self);
            yield return null;
        }
        Destroy(gameObject);
    }
}
