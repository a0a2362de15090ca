/*
 * Holds the per-object state of a placeable or carryable item (health, stack, dock state, air
 * pressure, materials, power and activation) and drives its visuals every frame. Save writes a
 * ';'-separated record, and Load parses it back. Load defers parenting, docking and activation to
 * coroutines that wait until sp_ctrl.CTRL.LevelLoading clears. Carry, CheckDock and the ThrowInto,
 * DropDown and PutDown coroutines move the item between the floor, a carrier's transform and a
 * Buildable port. Change, Ready, SetRoomId and AirVenting set Active and then call
 * ChangeActiveState, which picks among the nopower, off and on children from PowerOn and Active.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Rendering.HighDefinition;

//ItemType = Gép, tárgy (nem fal, ajtó...stb)
[System.Serializable]
public class ItemType : MonoBehaviour
{
    /// <summary>
    /// Compared against literal names throughout ("WallSwitch", "Airvent", "Light",
    /// "MaterialCrate", "Computer" and others) to choose which behaviour branch runs.
    /// </summary>
    public string Item = ""; //Mit reprezentál (database.cs)
    /// <summary>
    /// Damage sets its fillAmount to Health/MaxHealth. The bar's parent object is what gets shown
    /// and hidden.
    /// </summary>
    public UnityEngine.UI.Image HealthBar; //Mennyi van még hátra Health/MaxHealth
    /// <summary>
    /// Only Damage lowers this. Once it reaches zero or below, DigUp starts and further Damage
    /// calls leave it unchanged.
    /// </summary>
    public int Health = 100; //Aktuális élet
    /// <summary>
    /// Used as the divisor of the health bar fill. A value of 0 would make the float division yield
    /// infinity or NaN instead of a ratio.
    /// </summary>
    public int MaxHealth = 100; //Max élet

    public UnityEngine.Sprite Icon; //Ikon a cipeléshez

    /// <summary>
    /// While true, Update keeps probing the floor and ChangeActiveState returns early. DigUp and
    /// the freed-breakable branches of Load and Setparent switch it on.
    /// </summary>
    public bool CanCarry = false; //Cipelhető?
    /// <summary>
    /// While true, ChangeActiveState does nothing. DigUp clears it, and so does Load or Setparent
    /// when the block has no parent or is held by the player.
    /// </summary>
    public bool Breakable = false; //Darabolni kell?

    public int Value = 500; //Eladási érték
    /// <summary>
    /// Carry only sells through a "Sellbox" when this is true.
    /// </summary>
    public bool CanBeSold = false; //Eladható ez a tárgy?
    /// <summary>
    /// A heavy item is never parented to its carrier. Update drags it behind the carrier instead,
    /// and Carry lowers it with PutDown rather than DropDown.
    /// </summary>
    public bool Heavy = false; //Nehéz, nem lehet mellé állni

    public bool CanRun = false; //Lehet rajta futni?
    /// <summary>
    /// When docked into storage, equipment is turned 180 degrees and pushed 0.15 units back instead
    /// of 0.1 forward.
    /// </summary>
    public bool Equipment = false;
    /// <summary>
    /// UpdateStackDisplay reads IsResource and hp from this to hide the type_1 to type_3 children.
    /// </summary>
    public Item_Resource ResourceData = new Item_Resource(); //Öröklött adatok
    public Item_Battery BatteryData = new Item_Battery(); //Öröklött adatok
    public Item_Content ContentData = new Item_Content(); //Öröklött adatok

    public float InteractSpeed = 0.2f; //Hátha egyes dolgokat lassabban lehet használni. Pl. eszközök, amelyek javítanak
    /// <summary>
    /// For these items Load writes Active directly and flips the Object/on and Object/off children,
    /// in addition to the deferred Change call.
    /// </summary>
    public bool InteractToggle = false; //Kell kétszer kattintani, hogy aktív legyen. Pl. érintőképernyő
    
    /// <summary>
    /// Start fills in "Használ" when this is empty. SetCursorText overrides it for "Light", and
    /// freed breakables get "Cipel".
    /// </summary>
    public string CursorText = "";
    /// <summary>
    /// Drives UpdateStackDisplay together with StackLimit. A StackLimit below 1 turns that display
    /// off completely.
    /// </summary>
    public int Stack = 0; //Darabok, amik cipelve vannak (Pl. Fémlapok)
    public int StackLimit = 0;

    public bool CanGrab = false;
    public bool CanSwitch = false; //Lehet rajta operálni
    public bool IsOn = false; //Be- és kapcsolható?

    public int RoomId = 0; //melyik szonához tartozik

    /// <summary>
    /// Cached from sp_ctrl.CTRL.PlayerObj in Start. Carry, CheckDock and Interact all read it, so
    /// they need Start to have run first.
    /// </summary>
    GameObject Player;
    public bool Usable = false;

    /// <summary>
    /// Flipped by Interact through Change and read by ChangeActiveState. WallSwitch, Intercom and
    /// Airvent logic may also force it from the room state.
    /// </summary>
    public bool Active = false; //Aktivált
    /// <summary>
    /// Seeded from sp_ctrl.CTRL.PowerGrid in Start. Update compares it against PowerOnOld to catch
    /// changes made from outside.
    /// </summary>
    public bool PowerOn = false;

    /// <summary>
    /// Expected form is "kind_value", split on '_' by Setparent, for example player_hand. An empty
    /// string means the item is free, which Load uses to decide whether a breakable is released.
    /// </summary>
    public string parentID = ""; //melyik objecthez tartozik

    public ItemProperties Properties; //megnézheted miben tart számon a dolog

    /// <summary>
    /// Seconds left before Update hides the health bar. Damage resets it to 5.
    /// </summary>
    float hideHp = 0.0f; //healthbar elrejtésére
    /// <summary>
    /// Non-null while someone holds the item. Update uses it to drag heavy items, and Checkfloor
    /// only runs while it is null.
    /// </summary>
    public GameObject CarriedBy; //Ki cipeli?
    /// <summary>
    /// Captured in Start so ShowByLevel can restore renderers after HideByLevel moved them to layer
    /// 10.
    /// </summary>
    int defaultLayer; //Rétegekhez szükséges
    /// <summary>
    /// Makes CheckLevel walk the hierarchy only when visibility actually changes, not every call.
    /// </summary>
    bool hidden; //Rejtettnek lett nyilvánítva
    /// <summary>
    /// Set by a successful CheckDock. When the item is picked up, Carry tells this Buildable to
    /// RemoveFromDock and clears it.
    /// </summary>
    GameObject DockObject; //Ha valamiféle eszközzel össze van kötve, akkor arra hivatkozunk
    /// <summary>
    /// Fetched in Start and may be null. ChangeActiveState returns early when it is null, but
    /// Ready, Update's Airvent check and the room methods dereference it directly.
    /// </summary>
    Buildable thisB; //Buildable osztály

    /// <summary>
    /// Countdown in seconds after TorchLightFlare. Update sets the flare intensity to 200 times the
    /// remaining time, so 0.5 s left gives 100, and disables the flare at zero.
    /// </summary>
    float TorchLightTimer = 0.0f; //Gyujtólánghoz, el kell tüntetni

    /// <summary>
    /// Starts at -1 so the first Update never equals 0 or 1 and always runs ChangeActiveState once.
    /// </summary>
    int PowerOnOld = -1; //Előzőleg nem volt áram rajta, bekapcsoláskor frissítse a node-ot

    /// <summary>
    /// Root object of whatever layer-9 collider lies beneath. MoveObjectOnFloor carries the item
    /// along with it.
    /// </summary>
    GameObject floorObject; //Van tárgy alatta?
    /// <summary>
    /// Last sampled position of floorObject. Vector3.zero stands for "no sample yet", so the first
    /// frame after a new floor applies no delta.
    /// </summary>
    Vector3 floorObjectPos = Vector3.zero;
    /// <summary>
    /// Countdown after a drop. When it expires the interact icon returns and the outline's carried
    /// flag is cleared.
    /// </summary>
    float showStandIcon = 0.0f;

    /// <summary>
    /// Checkfloor runs every frame while this is positive. It starts at 1 s and is reset to 5 s
    /// after a drop or dig-up, so probing stops once the item settles.
    /// </summary>
    float checkFloorTimer = 1.0f; //Minden frame-ben nem logikus felugorjanak csak ezért kell ez
    /// <summary>
    /// Time of the last too-far Interact. The warning shows only when more than 3 s have passed
    /// since the previous attempt.
    /// </summary>
    float lastGrabTry = 0.0f;

    /// <summary>
    /// Grid cells (x, z indices) of the room from Area_Check. For an Airvent, SetRoomId reorders
    /// them nearest first.
    /// </summary>
    List<Vector2Int> RD_pos = new List<Vector2Int>(0);
    /// <summary>
    /// 0 means no valid room. WallSwitch, Intercom and Airvent logic key off a positive value.
    /// </summary>
    int roomId = 0;

    //levegőpalack piszkálása
    ItemType canister = null;
    //levegő keringetése
    float AirVentingTimer = 1.0f;
    //Debug canvas megjelenítése
    TextMeshProUGUI DebugCanvas;
    /// <summary>
    /// Seconds until the editor debug canvas is hidden again.
    /// </summary>
    float DebugCanvasTimer = 0.0f;
    /// <summary>
    /// 0 means the gauge was never drawn, which lets the first redraw bypass the one-second
    /// throttle.
    /// </summary>
    float canvasLastUpdate = 0.0f;

    //világítók hozzáadása (rúd)
    List<GameObject> AreaLight = new List<GameObject>(0);

    /// <summary>
    /// Blink countdown for the led1 and led2 children. ChangeAirPressure sets it to 1 when pressure
    /// hits zero and to 0 when it is refilled.
    /// </summary>
    float lowPressure = 0.0f; //Ha nincs nyomáspalack belerakva, clignotáljon (Airvent)
    /// <summary>
    /// Last number of visible crate child pieces. It starts at 100 so the first UseMaterial almost
    /// surely redraws.
    /// </summary>
    int MatCratVal = 100;
    
    /// <summary>
    /// False means the pressure gauge needs a redraw. Start clears it for items with MaxAirPressure
    /// or Materials, so they draw on their first eligible frame.
    /// </summary>
    bool canvasUpdated = true;

    // Start is called before the first frame update
    void Start()
    {
        // Needs sp_ctrl.CTRL to exist before any item's Start.
        Player = sp_ctrl.CTRL.PlayerObj;
        if (CursorText == "")
        { CursorText = "Használ"; }
        SetCursorText();

        // Only usable or carryable items get the "center" helper child.
        if (Usable == true || CanCarry == true)
        {
            CreateCenter();
        }

        defaultLayer = this.gameObject.layer;
        // Marks the gauge stale so Update paints it once. Update only redraws when MaxAirPressure
        // is positive.
        if (Properties.MaxAirPressure > 0) { canvasUpdated = false; }
        if (Properties.Materials > 0) { canvasUpdated = false; }

        thisB = (this.GetComponent<Buildable>());
        // Seeds from the grid state. PowerOnOld is still -1, so the first Update pushes it through
        // ChangeActiveState.
        PowerOn = sp_ctrl.CTRL.PowerGrid;

        //Egy kapcsolóval bekapcsolhat több lámpát is
        if (Item == "WallSwitch")
        {
            // WallSwitch prefabs must have both children. A missing one makes Find return null and
            // the .gameObject access throw. SetRoomLight and ChangeActiveState index these as
            // entries 0 and 1.
            AreaLight.Add(transform.Find("CeilingLight").gameObject);
            AreaLight.Add(transform.Find("CeilingLight2").gameObject);
        }

        // Registers the item with the controller. OnDestroy makes the matching call with true.
        sp_ctrl.CTRL.CheckItem(this.gameObject, false);
    }

    public void UpdateStackDisplay()
    {
        // Items that do not stack skip all of this, which also avoids dividing by a zero
        // StackLimit below.
        if (StackLimit < 1) { return; }
        Transform childTrans;

        //Ha helytelen (lerakott) fémlap és nincs raktáron, akkor ne jelenjen meg egyik gömbje sem!
        if (ResourceData.IsResource == true && ResourceData.hp <= 0.0f)
        {
            // Each child is optional. Missing ones are skipped.
            childTrans = transform.Find("type_1");
            if (childTrans != null) { childTrans.gameObject.SetActive(false); }
            childTrans = transform.Find("type_2");
            if (childTrans != null) { childTrans.gameObject.SetActive(false); }
            childTrans = transform.Find("type_3");
            if (childTrans != null) { childTrans.gameObject.SetActive(false); }
        }

        //A halom maga
        childTrans = transform.Find("Stack");
        // The pile mesh is visible only while at least one piece is held.
        if (childTrans != null) { childTrans.gameObject.SetActive(Stack > 0); }

        //Stack füzérének mutatása
        float fill = (float)Stack / (float)StackLimit;

        //Display Stack BG
        childTrans = transform.Find("Object/Stack_25p");
        if (childTrans != null) { childTrans.gameObject.SetActive(fill <= 0.25f); }
        childTrans = transform.Find("Object/Stack_50p");
        if (childTrans != null) { childTrans.gameObject.SetActive((fill > 0.25f && fill <= 0.5f)); }
        childTrans = transform.Find("Object/Stack_75p");
        if (childTrans != null) { childTrans.gameObject.SetActive((fill > 0.5f && fill <= 0.75f)); }
        childTrans = transform.Find("Object/Stack_100p");
        if (childTrans != null) { childTrans.gameObject.SetActive(fill > 0.75f); }
    }

    /// <summary>
    /// Adds an empty "center" child at the bounds centre of the largest mesh. The bounds are
    /// measured from the half-diagonal of each direct child of "Object", or of the root when there
    /// is no "Object".
    /// </summary>
    void CreateCenter()
    {
        //Párnázott határolókeret

        int largestIndex = -1;
        float largestExtent = 0.0f;

        // Calling it again is harmless because an existing "center" ends the method.
        if (transform.Find("center") != null) { return; }

        Transform checkTransform = transform;
        if (transform.Find("Object") != null) { checkTransform = transform.Find("Object"); }

        // Only direct children are inspected. Deeper renderers are not measured.
        for (int i = 0; i < checkTransform.childCount; i++)
        {
            //MeshRenderer
            MeshRenderer renderer = checkTransform.GetChild(i).gameObject.GetComponent<MeshRenderer>();
            if (renderer != null)
            {
                // extents.magnitude is half the bounding-box diagonal, so it ranks meshes by
                // overall size regardless of shape.
                float length = renderer.bounds.extents.magnitude;
                if (largestExtent < length)
                {
                    largestExtent = length;
                    largestIndex = i;
                }
            }
        }

        // When no child has a MeshRenderer, no "center" is created.
        if (largestIndex > -1)
        {
            GameObject center = new GameObject();
            center.name = "center";
            center.transform.SetParent(this.transform);
            // Set in world space after parenting, so the helper lands on the mesh centre whatever
            // the root's transform is.
            center.transform.position = checkTransform.GetChild(largestIndex).gameObject.GetComponent<MeshRenderer>().bounds.center;
        }
    }

    public string Save()
    {
        // Example output: "#Crate;pos:...;ang:90;docked;airpressure:5". Optional parts are
        // appended only when they apply.
        string result = "#" + this.name;
        result += ";pos:" + sp_ctrl.Vector3ToString(this.transform.position);
        // Yaw is floored to a whole number, which lets Load read it with int.Parse.
        result += ";ang:" + (Mathf.Floor(this.transform.eulerAngles.y)).ToString();

        //In Dock
        if (Properties.InDock == 2) { result += ";docked"; }
        //In Misc storage without Port
        else if (Properties.InDock == 1) { result += ";stored"; }

        //Levegőpalackok
        if (this.Properties.AirPressure > 0) {
            result += ";airpressure:" + this.Properties.AirPressure.ToString();
        }

        //Fémkészlet tartalma (egy darab csak)
        if (this.Properties.Materials > 0) {
            result += ";materials:" + this.Properties.Materials.ToString();
        }

        return result;
    }

    public void Load(string data)
    {
        // Buildables are reparented under the scene object named "Station" before their data is
        // applied.
        if (thisB != null) { this.transform.SetParent(GameObject.Find("Station").transform); }

        //Dirt_effect
        Transform tr = transform.Find("dirt_effect");
        if (tr) { tr.gameObject.SetActive(false); }

        // Each part is matched by prefix, so unknown keys are ignored. Load also understands zone,
        // active, parent, state and door parts that Save does not produce.
        string[] lst = data.Split(";");
        bool isActive = false;
        int tmp;

        for (int i = 0; i < lst.Length; i++)
        {
            if (lst[i].StartsWith("#"))
            {
                // Restores the object name written after '#'.
                this.name = lst[i].Substring(1);
            }
            else if(lst[i].StartsWith("pos:"))
            {
                this.transform.position = sp_ctrl.StringToVector3(lst[i].Substring(4));
            }
            else if(lst[i].StartsWith("ang:"))
            {
                // int.Parse throws on anything but an integer string. Save always writes a floored
                // yaw, which satisfies this.
                this.transform.eulerAngles = new Vector3(0.0f, int.Parse(lst[i].Substring(4)), 0.0f);
            }
            else if (lst[i].StartsWith("zone:")) {
                // Zone numbers are 1-based into ZoneMat_A, so zone 1 uses element 0. This needs
                // thisB, and values of 0 or below are ignored.
                if (int.TryParse(lst[i].Substring(5), out tmp) == true) {
                    if (tmp > 0) {
                        thisB.ChangeZoneType(tmp, sp_ctrl.CTRL.ZoneMat_A[tmp - 1]);
                    }
                }
            }
            else if(lst[i].StartsWith("active"))
            {
                // Collected first and applied only after loading finishes, through ChangeActive.
                isActive = true;
            }
            else if(lst[i].StartsWith("parent:"))
            {
                parentID = lst[i].Substring(7);
                // The coroutine reads parentID, so the field is assigned before it starts.
                if (parentID != "") { StartCoroutine(Setparent()); }
            }
            else if(lst[i].StartsWith("state:"))
            {
                if(int.TryParse(lst[i].Substring(6), out tmp) == true) {
                    if (thisB != null) {
                        // State is stored in percent. "state:75" becomes 0.75, and
                        // ChangeActiveState and CheckDock treat only 1.0 as complete.
                        thisB.Properties.State = tmp / 100.0f;
                    }
                    else {
                        Debug.Log(Item + " thisB is null!");
                    }
                }
            }
            else if (lst[i].StartsWith("docked")) { Properties.InDock = 2; }
            else if (lst[i].StartsWith("stored")) { Properties.InDock = 1; }
            else if (lst[i].StartsWith("airpressure:")) {
                // On a failed parse TryParse writes 0 into the field. The gauge is then marked for
                // a redraw.
                int.TryParse(lst[i].Substring(12), out this.Properties.AirPressure);
                canvasUpdated = false;
            }
            else if(lst[i].StartsWith("materials:")) {
                int.TryParse(lst[i].Substring(10), out this.Properties.Materials);
                // Requires a canv/text child holding a TextMeshProUGUI.
                transform.Find("canv/text").GetComponent<TextMeshProUGUI>().text = this.Properties.Materials.ToString();
            }
            else if (lst[i].StartsWith("door:"))
            {
                //Ajtók IsOpen változója. SteamROOM - EngineerRoom összekötő
                Door dr = this.GetComponent<Door>();
                if (int.TryParse(lst[i].Substring(5), out tmp) == true) {
                    // Stored in tenths. "door:5" sets the door state to 0.5, and the object must
                    // have a Door component.
                    dr.state = (tmp / 10.0f);
                }
            }
            
        }

        // A breakable with no parent is released at once as a loose, carryable, sellable item with
        // its rock hidden and physics enabled.
        if (Breakable == true && parentID == "") {
            Breakable = false;
            CanCarry = true;
            CanBeSold = true;
            CursorText = "Cipel";
            Transform rck = transform.Find("rock");
            if (rck) { rck.gameObject.SetActive(false); }
            Rigidbody bd = this.GetComponent<Rigidbody>();
            if (bd) { bd.isKinematic = false; }
        }

        // Docked or stored items re-find their port only after loading completes.
        if (Properties.InDock > 0) {
            StartCoroutine(CheckDock_Delayed());
        }

        // The saved on/off state is applied after loading so items placed earlier can be swapped
        // in first.
        StartCoroutine(ChangeActive(isActive));

        if (InteractToggle) {
            Active = isActive;
            // Both Object/on and Object/off children must exist for toggle items.
            transform.Find("Object/on").gameObject.SetActive(Active);
            transform.Find("Object/off").gameObject.SetActive(!Active);
        }
    }

    IEnumerator ChangeActive(bool actived) {
        //Várni kell a betöltés végét hozzá, hgy minden más betöltődjön így az előre behelyezett gépek tudják tartalmát kicserélni
        while (sp_ctrl.CTRL.LevelLoading == true) { yield return new WaitForFixedUpdate(); }

        // Runs the full Change path, including StationPower for a "PowerSwitch".
        Change(actived);
    }

    IEnumerator CheckDock_Delayed() {
        // Held kinematic so the item does not fall while the level is still building under it.
        GetComponent<Rigidbody>().isKinematic = true;
        while (sp_ctrl.CTRL.LevelLoading == true) { yield return new WaitForFixedUpdate(); }
        GetComponent<Rigidbody>().isKinematic = false;
        // A null dock makes CheckDock search the scene for the closest fitting port.
        CheckDock(null);
    }

    IEnumerator Setparent() {
        // pData[1] is required. A parentID without '_' throws when a branch reads index 1.
        string[] pData = parentID.Split("_");

        if (pData[0] == "player") {
            // "player_hand" fills the main carry slot. Any other player suffix goes to the second
            // slot.
            if (pData[1] == "hand") { sp_ctrl.CTRL.Load_CarryItem = this.gameObject; }
            else { sp_ctrl.CTRL.Load_CarryItem2 = this.gameObject; }

            //Breakable block
            if (Breakable == true) {
                Breakable = false;
                CanCarry = true;
                CanBeSold = true;
                CursorText = "Cipel";
                Transform rck = transform.Find("rock");
                if (rck) { rck.gameObject.SetActive(false); }
                Rigidbody bd = this.GetComponent<Rigidbody>();
                if (bd) { bd.isKinematic = false; }
            }

        }
        else if (pData[0] == "Asteroid") {
            while (sp_ctrl.CTRL.LevelLoading == true) { yield return new WaitForFixedUpdate(); }

            // Finds the asteroid whose ID matches and parents the item under that asteroid's "lst"
            // child. Without a match the item stays where it is.
            for (int i = 0; i < sp_ctrl.Global_Asteroids.Count; i++)
            {
                if (sp_ctrl.Global_Asteroids[i].GetComponent<Asteroid>().ID == int.Parse(pData[1]))
                {
                    this.transform.SetParent(sp_ctrl.Global_Asteroids[i].transform.Find("lst").transform);
                    break;
                }
            }
        } else if (pData[0] == "Shuttle") {
            while (sp_ctrl.CTRL.LevelLoading == true) { yield return new WaitForFixedUpdate(); }
            //Mentéskor itt még volt mindegyik, viszont a betöltéskor már a shuttle letöltődésével
            //töröltem fel a listából ezeket. A betöltés alatt nem kell frissíteni ezt csak itt manuálisan
            sp_ctrl.Global_Objects.Remove(this.gameObject);
            // Removed from Global_Objects by hand before Destroy so the list keeps no dead entry.
            Destroy(this.gameObject);
        }
    }

    void SetCursorText()
    {
        // Only "Light" items change their text with Active. Other items keep whatever CursorText
        // holds.
        if (Item == "Light")
        {
            if (Active == true) { CursorText = "Lekapcsol"; }
            else { CursorText = "Felkapcsol"; }
        }
    }

    public void TorchLightFlare(float delay)
    {
        // Update then fades the flare intensity over this many seconds and hides it at zero.
        TorchLightTimer = delay;
        transform.Find("Object/sparks").GetComponent<ParticleSystem>().Emit(10);
        transform.Find("Object/sparks2").GetComponent<ParticleSystem>().Emit(5);
        transform.Find("Object/flare").gameObject.SetActive(true);
    }

    IEnumerator DigUp()
    {
        // Cleared first so ChangeActiveState and Load treat the item as no longer breakable.
        Breakable = false;

        ParticleSystem.EmissionModule em = transform.Find("dust_1").GetComponent<ParticleSystem>().emission;
        em.enabled = true;

        GameObject rock = transform.Find("rock").gameObject;

        float lerp = 0.0f;
        // lerp gains deltaTime, so the loop lasts about one second. The item rises about 0.5 units
        // while the rock sinks about 0.8.
        while(lerp < 1.0f)
        {
            lerp += Time.deltaTime;
            transform.position += new Vector3(0.0f, 0.5f, 0.0f) * Time.deltaTime;
            rock.transform.position -= new Vector3(0.0f, 0.8f, 0.0f) * Time.deltaTime;
            yield return null;
        }

        parentID = "";
        // Suppresses floor probing for 5 s after release.
        checkFloorTimer = 5.0f; //Hadd maradjon nyugiban

        em.enabled = false;
        CanCarry = true;
        CanBeSold = true;
        CursorText = "Cipel";
        rock.SetActive(false);

        // Detaches from its holder and enables physics so the freed item drops as a normal loose
        // object.
        transform.SetParent(null);
        GetComponent<Rigidbody>().isKinematic = false;
    }

    public int Damage(int dmg)
    {
        // After Health reaches zero, further hits do nothing and simply return the current value.
        if(Health > 0)
        {
            Health -= dmg;
            // Example: Health 30 and dmg 50 leave -20, which starts DigUp and hides the bar. A
            // smaller hit puffs 3 dust particles and shows the bar.
            if(Health <= 0)
            {
                StartCoroutine(DigUp());
                HealthBar.transform.parent.gameObject.SetActive(false);
            }
            else
            {
                transform.Find("dust_1").GetComponent<ParticleSystem>().Emit(3);
                HealthBar.transform.parent.gameObject.SetActive(true);
            }
            
            // Any hit keeps the bar visible for 5 more seconds.
            hideHp = 5.0f;
            HealthBar.fillAmount = ((float)Health / (float)MaxHealth);
        }
        return Health;
    }

    void MoveObjectOnFloor()
    {
        // Losing the floor also forgets the sample, so the next floor starts with no delta.
        if (floorObject == null) { 
            floorObjectPos = Vector3.zero;
            return;
        }
        if (floorObjectPos != Vector3.zero)
        {
            Vector3 deltaPos = floorObject.transform.position - floorObjectPos;
            // Moves of 5 units or more in one frame are not copied onto the item.
            if (Mathf.Abs(deltaPos.magnitude) < 5.0f)
            {
                transform.position += deltaPos;
            }
        }
        // Records the floor position for the next frame's delta.
        floorObjectPos = floorObject.transform.position;
    }

    //Mi van alatta?
    void Checkfloor()
    {
        // Starts 0.5 above the pivot and reaches 2.5 down, so it hits surfaces up to 2 units below
        // the item.
        Ray ray = new Ray(transform.position + new Vector3(0.0f, 0.5f, 0.0f), new Vector3(0.0f, -1.0f, 0.0f));
        int mask = (1 << 9);
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit, 2.5f, mask))
        {
            // On a miss floorObject keeps its previous value.
            floorObject = hit.collider.transform.root.gameObject;
        }
    }

    //Update is called once per frame
    void Update()
    {
        // Nothing runs until the controller exists.
        if (sp_ctrl.CTRL == null) { return; }

        if (DebugCanvasTimer > 0.0f) {
            DebugCanvasTimer -= Time.deltaTime;
            if (DebugCanvasTimer <= 0.0f) {
                DebugCanvas.transform.parent.gameObject.SetActive(false);
            }
        }

        //Energia lekapcoslása -> ubootok, szobák, lámpák állandó frissítése. Ide érkezik
        if (PowerOnOld != (PowerOn ? 1 : 0))
        {
            PowerOnOld = PowerOn ? 1 : 0;
            ChangeActiveState();
        }

        //Ha le lett téve és olyam alakúra áll be, hogy a saját helyére dokkolna, jelenjen meg egy ikon
        if (showStandIcon > 0.0f)
        {
            showStandIcon -= Time.deltaTime;
            if (showStandIcon <= 0.0f)
            {
                // The icon comes back one second after a drop, together with clearing the
                // outline's carried flag.
                Transform icon = transform.Find("interact");
                if (icon != null) { icon.gameObject.SetActive(true); }
                this.GetComponent<SetOutline>().carried = false;
            }
        }

        //Nyomásjelző canvas frissítése
        if(Properties.MaxAirPressure > 0 && canvasUpdated == false)
        {
            //Kell mondjuk egy kis delay, hogy ne kelljen állandóan frissítgetni. Max 1 sec/1 cnavas
            if(Time.realtimeSinceStartup - canvasLastUpdate > 1.0f || canvasLastUpdate == 0.0f)
            {
                canvasLastUpdate = Time.realtimeSinceStartup;
                canvasUpdated = true;
                Image img = transform.Find("canv/bg/level").GetComponent<Image>();
                if (img != null)
                {
                    // Example: 3 of 6 gives 0.5, which is shown yellow. Above 0.6 is green, above
                    // 0.4 yellow, above 0.2 orange, and the rest red.
                    img.fillAmount = (float)Properties.AirPressure / (float)Properties.MaxAirPressure;
                    if(img.fillAmount > 0.6f)
                    {
                        //zöld
                        img.color = Color.green;
                    }
                    else if(img.fillAmount > 0.4f)
                    {
                        //sárga
                        img.color = Color.yellow;
                    }
                    else if(img.fillAmount > 0.2f)
                    {
                        //narancs
                        img.color = new Color(1.0f, 0.5f, 0.0f);
                    }
                    else
                    {
                        //piros
                        img.color = Color.red;
                    }
                }
            }
        }

        //Ha nincs benne nyomás, piros lámpák clignotnak
        if(lowPressure > 0.0f)
        {
            lowPressure -= Time.deltaTime;
            if(lowPressure <= 0.0f)
            {
                // Re-arms a one-second period, so the two LEDs toggle once per second until
                // ChangeAirPressure sets lowPressure to 0.
                lowPressure = 1.0f;
                Transform display = transform.Find("Object/led1");
                if (display != null) { display.gameObject.SetActive(!display.gameObject.activeSelf); }
                display = transform.Find("Object/led2");
                if (display != null) { display.gameObject.SetActive(!display.gameObject.activeSelf); }
            }
        }

        //Flarelámpa ledobása után pár pillanatig nagyon ragyog
        if (TorchLightTimer > 0.0f)
        {
            TorchLightTimer -= Time.deltaTime;
            if (TorchLightTimer > 0.0f)
            {
                // Intensity falls linearly to zero as the timer runs out.
                transform.Find("Object/flare").GetComponent<HDAdditionalLightData>().intensity = 200 * TorchLightTimer;
            }
            else
            {
                transform.Find("Object/flare").gameObject.SetActive(false);
            }
        }
        
        if(checkFloorTimer > 0.0f)
        {
            checkFloorTimer -= Time.deltaTime;
            // Only loose, carryable items probe the floor.
            if(CanCarry == true && CarriedBy == null) { Checkfloor(); }
        }

        if (hideHp > 0.0f)
        {
            hideHp -= Time.deltaTime;
            if(hideHp <= 0.0f)
            {
                HealthBar.transform.parent.gameObject.SetActive(false);
            }
        }

        // Checked on every 60th frame. Items that fell below y = -50 are unregistered and
        // destroyed.
        if (Time.frameCount % 60 == 0 && this.transform.position.y < -50.0f) {
            sp_ctrl.Global_Objects.Remove(this.gameObject);
            Destroy(this.gameObject);
        }

        if (CarriedBy != null && Heavy == true)
        {
            // A heavy load is pitched to 350 degrees (10 degrees up) and kept 1.2 units behind the
            // carrier, along the line toward it at the carrier's height.
            this.transform.position = new Vector3(transform.position.x, CarriedBy.transform.position.y, transform.position.z);
            transform.LookAt(CarriedBy.transform.position);
            transform.eulerAngles = new Vector3(350.0f, transform.eulerAngles.y, 0.0f);
            Vector3 dir = (CarriedBy.transform.position - this.transform.position).normalized;
            this.transform.position = CarriedBy.transform.position - (dir * 1.2f);
        }

        // Venting only runs for a finished vent, State exactly 1.0, and at most every
        // AirVentingTimer seconds.
        if(Item == "Airvent" && thisB.Properties.State == 1.0f)
        {
            if(AirVentingTimer > 0.0f) { AirVentingTimer -= Time.deltaTime; return; }
            else { AirVenting(); }
        }
    }

    void LateUpdate()
    {
        // Runs after all Updates, so the floor object's movement this frame is already final when
        // its delta is copied.
        MoveObjectOnFloor();
    }

    public void ShowIcon() {
        Transform icon = transform.Find("interact");
        if (icon != null)
        {
            AlphaByPlayerdist dist = icon.GetComponent<AlphaByPlayerdist>();
            if (dist != null) { dist.ShowIcon(); }
        }
    }

    /// <summary>
    /// Slides the item to its new parent's origin in about a third of a second. During loading lerp
    /// starts at 0.99, so it snaps within a frame.
    /// </summary>
    IEnumerator ThrowInto(bool onFloor) {
        float lerp = 0.0f;
        Vector3 from = transform.localPosition;

        if(sp_ctrl.CTRL.LevelLoading == true) { lerp = 0.99f; }

        float side = 0.0f;
        while (lerp < 1.0f) {
            lerp += Time.deltaTime * 3.0f;
            // Only items that were already parented get the sideways arc. It peaks at 0.3 units
            // halfway through.
            if (onFloor == false) { side = Mathf.Sin(lerp * 3.14f) * 0.3f; }
            transform.localPosition = Vector3.Lerp(from, Vector3.zero, lerp) - new Vector3(side, 0.0f, 0.0f);
            yield return null;
        }
    }

    /// <summary>
    /// Drops the item in front of the given carrier rather than the player. The MaterialCrate count
    /// is rechecked right after CarriedBy is cleared.
    /// </summary>
    public void CallDropDown(GameObject by) {
        CarriedBy = null;
        ShowHideHands();
        if (Item == "MaterialCrate") { sp_ctrl.CTRL.CheckMaterialCrate(); }

        Vector3 pos = by.transform.position + (by.transform.forward * 0.8f) + new Vector3(0.0f, 0.3f, 0.0f);
        //Magasság. Ha ezt nemm frissítjük, mindig alul fognak landolni
        if (GetComponent<BoxCollider>()) { pos.y = GetComponent<BoxCollider>().size.y / 2.0f + 0.05f + by.transform.position.y; }

        StartCoroutine(DropDown(pos));
    }

    IEnumerator DropDown(Vector3 to) {
        //Pozícióban, testben kisimítás
        transform.SetParent(null);
        // Unparenting can leave inherited scale, so scale is reset to one.
        this.transform.localScale = Vector3.one;
        float lerp = 0.0f;
        Vector3 from = this.transform.position;
        while (lerp < 1.0f) {
            lerp += Time.deltaTime * 3.0f;
            transform.position = Vector3.Lerp(from, to, lerp);
            yield return null;
        }
        // Physics and collision come back only after the roughly 1/3 s glide ends.
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Collider>().enabled = true;
    }

    /// <summary>
    /// A positive state swings the Object/GasCanister child to its local origin with a 0.2 sideways
    /// arc. Otherwise it swings to (-0.25, 0.15, 0.5).
    /// </summary>
    IEnumerator TorchAnim(int state) {
        GameObject go = transform.Find("Object/GasCanister").gameObject;

        float lerp = 0.0f;
        if (sp_ctrl.CTRL.LevelLoading == true) { lerp = 0.99f; }
        Vector3 to;
        Vector3 from;
        float value;

        //Match state
        if (state > 0) {
            // This branch resets lerp, so the loading shortcut from above only shortens the other
            // branch.
            lerp = 0.0f;
            from = go.transform.localPosition;
            to = new Vector3(0.0f, 0.0f, 0.0f);

            while (lerp < 1.0f) {
                lerp += Time.deltaTime * 3.0f;
                value = Mathf.Sin(lerp * 3.14f) * 0.2f;
                go.transform.localPosition = Vector3.Lerp(from, to, lerp) + new Vector3(value, 0.0f, 0.0f);
                yield return null;
            }
        }
        else {
            from = go.transform.localPosition;
            to = new Vector3(-0.25f, 0.15f, 0.5f);

            while (lerp < 1.0f) {
                lerp += Time.deltaTime * 3.0f;
                value = Mathf.Sin(lerp * 3.14f) * 0.2f;
                go.transform.localPosition = Vector3.Lerp(from, to, lerp) + new Vector3(value, 0.0f, 0.0f);
                yield return null;
            }
        }
    }

    bool PutIntoCabinet(Vector3 pos) {
        int storageIdx = -1;
        float maxLen = 999.0f;

        for (int i = 0; i < sp_ctrl.Global_Objects.Count; i++)
        {
            if (sp_ctrl.Global_Objects[i].GetComponent<Buildable>().Item == "Cabinet")
            {
                float dist = Vector3.Distance(pos, sp_ctrl.Global_Objects[i].transform.position);
                if (maxLen > dist)
                {
                }
            }
        }

        if (storageIdx > -1) {
            return true;
        }

        return false;
    }

    //Bizonyos típusú gép kezelője (Esetünkben szállított)
    public bool Carry(GameObject by, bool intoPack = false) {
        // A "Detector" lights its Object/on child only while held.
        if (Item == "Detector") { transform.Find("Object/on").gameObject.SetActive(by != null); }

        //Hordozásnak vége, mostantól nem lehet stackolni és minden szabály máshogy van
        if (by != null) {
            //Heavy esetén nem kell játékos mellé igazodnia
            //sőt, ő külön számolja a transform-ját
            if (Heavy == false) {
                Transform parent;
                if (intoPack == true) { parent = by.transform.Find("Pack").transform; }
                else { parent = by.transform.Find("Item").transform; }

                // Recorded before reparenting. ThrowInto adds its arc only when the item already
                // had a parent.
                bool onFloor = this.transform.parent == null;

                this.transform.SetParent(parent);
                if (intoPack == true) {
                    //Smoothly going into
                    StartCoroutine(ThrowInto(onFloor));
                }
                else {
                    //Smoothly going into
                    StartCoroutine(ThrowInto(onFloor));
                }
                this.transform.localEulerAngles = Vector3.zero;

                // Colliders stay off while held so the item does not push its carrier.
                GetComponent<Collider>().enabled = false;
            }
            else {
                GetComponent<Collider>().enabled = false;
            }

            GetComponent<Rigidbody>().isKinematic = true;
        }
        else if (Heavy == false) {
            //Kell rakni mellé
            bool canPutDown = false;
            string failstr = "";
            // Probes along forward plus down, a diagonal about 45 degrees below facing, from 1
            // unit above the player.
            Ray ray = new Ray(Player.transform.position + new Vector3(0.0f, 1.0f, 0.0f), Player.transform.forward + new Vector3(0.0f, -1.0f, 0.0f));
            Debug.DrawRay(Player.transform.position + new Vector3(0.0f, 1.0f, 0.0f), Player.transform.forward + new Vector3(0.0f, -1.0f, 0.0f), Color.yellow, 5.0f);
            // Mask bits for layers 0, 9 and 11.
            int mask = (1 << 0) + (1 << 9) + (1 << 11);
            foreach (RaycastHit hit in Physics.SphereCastAll(ray, 0.3f, 1.0f, mask)) {
                Transform ac = hit.collider.transform;

                // Floor, the player, NPCs and anything on layer 9 never block a drop.
                if (ac.gameObject.name != "Floor" && ac.gameObject.name != "Player" && ac.gameObject.CompareTag("Npc") == false && ac.gameObject.layer != 9)
                {
                    //Egyes falszekrényeknek, szobáknak a saját tárolása referenciaként ennek az objektumnak vizsgálatára visszaad.
                    if (ac.gameObject.GetComponent<ItemType>() == false) { ac = ac.parent; }
                    if (ac) {
                        if (ac.gameObject.name == "Object") { ac = ac.parent; }
                    }
                    if (ac) {
                        Buildable bl = ac.gameObject.GetComponent<Buildable>();
                        // Anything without a Buildable, or marked Block, counts as an obstacle and
                        // its name is collected once.
                        if (bl == null || bl.Block)
                        {
                            if (failstr.Contains(ac.gameObject.name) == false)
                            { failstr += ((failstr != "") ? ", " : "") + ac.gameObject.name; }
                        }
                        if (ac.gameObject.name == "Sellbox" && CanBeSold == true) {
                            //Eladó résznek meghívjuk a sellitem függvényét
                            if (sp_ctrl.CTRL.SellItem(this.gameObject) == true) {
                                return true;
                            }
                        }

                        //Ahol van port, ott landol, feltéve ha van örökölt dockable típusa
                        else if (CheckDock(ac.gameObject) == true) {
                            //1. Ez a gyermeke annak amin landol
                            //2. Ez a tárgy gyermeke a forrásnak amire csak helyez
                            this.transform.SetParent(null);
                            this.transform.localScale = Vector3.one;
                            return true;
                        }
                    }
                }
            }

            // Editor-only notice listing what blocked the drop.
            if (Application.isEditor && failstr != "" && failstr != "Floor") { sp_ctrl.CTRL.ShowDevInfo(1, "<color=#fa0>Can't drop: " + failstr + "</color>", 5.0f); }

            // The drop is allowed only when no obstacle name was collected.
            if (failstr == "" || failstr == "Floor") {
                canPutDown = true;
            }

            if (canPutDown == false)
            { return false; }
            //Ide csak olyan eset update-elődik, ahova simán le lehet tenni

            {
                // Same landing point as CallDropDown, measured from the player.
                Vector3 pos = Player.transform.position + (Player.transform.forward * 0.8f) + new Vector3(0.0f, 0.3f, 0.0f);
                //Magasság. Ha ezt nemm frissítjük, mindig alul fognak landolni
                if (GetComponent<BoxCollider>()) { pos.y = GetComponent<BoxCollider>().size.y / 2.0f + 0.05f + Player.transform.position.y; }

                StartCoroutine(DropDown(pos));
            }
        }
        else if (Heavy == true) {
            // Horizontal direction from the load toward its carrier. PutDown slides the load away
            // from the carrier along it.
            Vector3 dir = (CarriedBy.transform.position - this.transform.position).normalized;
            dir.y = 0.0f;

            //Kell rakni mellé
            Ray ray = new Ray(CarriedBy.transform.position + new Vector3(0.0f, 1.0f, 0.0f) + Player.transform.forward, Vector3.down);
            RaycastHit[] allHit;
            RaycastHit hit;
            GameObject floorItem = null;
            int mask = (1 << 0) + (1 << 9) + (1 << 11);
            allHit = Physics.SphereCastAll(ray, 0.3f, 1.0f, mask);
            Buildable bb = null;
            // When several hits belong to suitable Buildables, the last one in the hit array wins.
            for (int i = 0; i < allHit.Length; i++) {
                hit = allHit[i];
                if (sp_ctrl.FindParentBuildable(hit.collider.transform, out bb)) {
                    if (bb.gameObject.name != "Floor" && bb.gameObject.name != "Player" && bb.gameObject.CompareTag("Npc") == false)
                    {
                        floorItem = bb.gameObject;
                    }
                }
            }

            //Ha nincs mellette valami, amire rá kéne pakolnia
            if (floorItem == null || CheckDock(floorItem) == false) {
                StartCoroutine(PutDown(dir));
            }
        }

        // Pickup bookkeeping: hide the icon, leave any dock and refresh power data, and forget the
        // floor so the item stops following it.
        if (by != null) {
            Transform icon = transform.Find("interact");
            if (icon != null) { icon.gameObject.SetActive(false); }

            GetComponent<SetOutline>().carried = true;

            floorObject = null;
            floorObjectPos = Vector3.zero;
            if (DockObject != null) {
                DockObject.GetComponent<Buildable>().RemoveFromDock(this.gameObject);

                sp_ctrl.CTRL.GetComponent<ComputerInterface>().RefreshPowerData();
                DockObject = null;
            }
            // Held items are never counted as docked.
            Properties.InDock = 0;
            showStandIcon = 0.0f;
        }
        else {
            // Dropped items show their icon again after 1 s and probe the floor for 5 s.
            showStandIcon = 1.0f;
            checkFloorTimer = 5.0f;
        }

        // Assigned after the branches above. A successful CheckDock clears CarriedBy, but by is
        // null on a drop anyway.
        CarriedBy = by;
        ShowHideHands();

        if (Item == "MaterialCrate") { sp_ctrl.CTRL.CheckMaterialCrate(); }

        return true;
    }

    void ShowHideHands() {
        if (CarriedBy != null) {
            Transform hand = transform.Find("Hand_l");
            if (hand) { hand.gameObject.SetActive(true); }
            hand = transform.Find("Hand_r");
            if (hand) { hand.gameObject.SetActive(true); }
        }
        else {
            Transform hand = transform.Find("Hand_l");
            if (hand) { hand.gameObject.SetActive(false); }
            hand = transform.Find("Hand_r");
            if (hand) { hand.gameObject.SetActive(false); }
        }
    }

    //Bejáratok és a talaj ellenőrzése
    bool CheckDock(GameObject dock) {
        // With no dock given, it scans Global_Objects for Buildables that have a "connect" child.
        // It remembers the nearest overall and any one inside a 0.8 x 1.0 x 0.8 box.
        if (dock == null) {
            float minDist = 999.0f;
            GameObject nearest = null;
            foreach (GameObject tr in sp_ctrl.Global_Objects) {
                Buildable bd = tr.GetComponent<Buildable>();
                if (bd != null && tr.transform.Find("connect") != null)
                {
                    float xDist = Mathf.Abs(this.transform.position.x - tr.transform.position.x);
                    float yDist = Mathf.Abs(this.transform.position.y - tr.transform.position.y);
                    float zDist = Mathf.Abs(this.transform.position.z - tr.transform.position.z);
                    float dist = Vector3.Distance(this.transform.position, tr.transform.position);
                    if (minDist > dist)
                    {
                        minDist = dist;
                        nearest = tr;
                    }
                    //Van x,z < 0.8 hatósugár és y < 1.0?
                    if (xDist < 0.8f && yDist < 1.0f && zDist < 0.8f)
                    {
                        //Valaminek a hordozója
                        if (Properties.DockableIn != null && bd.Item == Properties.DockableIn.name)
                        {
                            dock = tr;
                        }
                        //Általános rakodóhelyen
                        if (Heavy == false && bd.CanStore == true)
                        {
                            dock = tr;
                        }
                    }
                }
            }

            // When nothing lies inside the box, the overall nearest candidate is still tried. Only
            // an empty scan ends with InDock 0.
            if (dock == null)
            {
                if (nearest != null)
                {
                    Debug.Log("Nearest: " + nearest.name);
                    dock = nearest;
                }
                else
                {
                    Properties.InDock = 0;
                    Debug.Log(Item + " -> false InDock!");
                    return false;
                }
            }
        }

        if (dock != null)
        {
            Transform compatible = null;
            Buildable bd = dock.GetComponent<Buildable>();
            // Only finished Buildables, State exactly 1.0, accept items.
            if (bd != null && bd.Properties.State == 1.0f)
            {
                int inDock = 0;
                //Ha skatulya, ahova lehet rakni tárgyakat
                if (Heavy == false && bd.CanStore == true) {
                    inDock = 1;
                }
                //Tárgy, mellyel elláthat valaki valamit
                if (Properties.DockableIn != null && bd.Item == Properties.DockableIn.name) {
                    inDock = 2;
                }

                if (inDock > 0)
                {
                    //minden esetben megnézzük, hogy van e szabad helye
                    compatible = bd.CheckPort(this.gameObject);
                    if (compatible != null)
                    {
                        CarriedBy = null;
                        DockObject = bd.gameObject;
                        this.GetComponent<Collider>().enabled = true;

                        // Docked items are pinned by making them kinematic at the port position.
                        GetComponent<Rigidbody>().isKinematic = true;
                        transform.position = compatible.transform.position;

                        //Forgatás ide kerül
                        if (inDock == 2)
                        {
                            transform.eulerAngles = compatible.transform.eulerAngles;
                        }
                        else {
                            // Storage items face the player snapped to 90-degree steps. For
                            // example, a yaw of 100 becomes 90, and anything up to 45 or above 315
                            // becomes 0.
                            transform.LookAt(Player.transform.position);
                            Vector3 ang = transform.eulerAngles;

                            //Melyik irányba forduljon a paraván
                            if (ang.y <= 45.0f || ang.y > 315.0f) { ang.y = 0.0f; }
                            else if (ang.y > 45.0f && ang.y <= 135.0f) { ang.y = 90.0f; }
                            else if (ang.y > 135.0f && ang.y <= 225.0f) { ang.y = 180.0f; }
                            else { ang.y = 270.0f; }

                            if (this.Equipment == true) {
                                // Equipment turns its back to the player. For example, 270 plus
                                // 180 gives 450, which wraps to 90.
                                ang.y += 180.0f;
                                if (ang.y >= 360.0f) { ang.y -= 360.0f; }
                                // Random.Range with ints excludes the maximum, so the jitter is -5
                                // to 4 degrees.
                                transform.eulerAngles = new Vector3(0.0f, ang.y + Random.Range(-5, 5), 0.0f);
                                transform.Translate(Vector3.forward * -0.15f);
                            }
                            else {
                                transform.eulerAngles = new Vector3(0.0f, ang.y + Random.Range(-5, 5), 0.0f);
                                transform.Translate(Vector3.forward * 0.1f);
                            }
                        }

                        Properties.InDock = inDock;
                        ShowHideHands();

                        // Only powered items in a dedicated port trigger a power refresh.
                        if (inDock == 2 && Properties.Energy > 0) {
                            sp_ctrl.CTRL.GetComponent<ComputerInterface>().RefreshPowerData();
                        }
                        return true;
                    }
                }
            }
        }

        return false;
    }

    // As a Buildable that is not a structure: shown on the viewed level and the one above it,
    // by the floored height. Free-camera mode shows everything.
    public void CheckLevel() {
        // Example: with onLevel 2, an item at y 3.7 (level 3) is shown and one at y 4.1 (level 4)
        // is hidden.
        int level = (int)Mathf.Floor(this.transform.position.y);
        if (level != sp_ctrl.onLevel && level != sp_ctrl.onLevel + 1 && !sp_ctrl.FreeCamMode) {
            if (!hidden) {
                hidden = true;
                HideByLevel(transform);
            }
        }
        else if (hidden) {
            hidden = false;
            ShowByLevel(transform);
        }
    }

        private void OnDestroy()
    {
        // Unregisters the item. Needs sp_ctrl.CTRL to still exist when the object is destroyed.
        sp_ctrl.CTRL.CheckItem(this.gameObject, true);
    }

    /// <summary>
    /// Returns -1 when the player is too far away, 1 when a special handler ran (computer, door or
    /// trader), and 0 after a normal toggle.
    /// </summary>
    public int Interact() {
        if (transform.Find("interact"))
        {
            // Items with an "interact" marker require the player within 0.4 units of it.
            if (Vector3.Distance(Player.transform.position, transform.Find("interact").transform.position) > 0.4f)
            {
                if (lastGrabTry < Time.realtimeSinceStartup - 3.0f)
                {
                    ShowIcon();
                    sp_ctrl.CTRL.ShowCoInfo("<color=#fa0>Állj a megfelelő helyre!</color>", 3.0f);
                }
                lastGrabTry = Time.realtimeSinceStartup;
                return -1;
            }
        }
        Door door = GetComponent<Door>();
        
        if (Item == "Computer") {
            // Toggles the Computer panel under the scene's "Canvas". Player control is disabled
            // while the panel is open.
            GameObject go = GameObject.Find("Canvas").transform.Find("Computer").gameObject;
            go.SetActive(!go.activeSelf);
            sp_ctrl.CTRL.ControlEnabled = !go.activeSelf;
            sp_ctrl.CTRL.ComputerShow = go.activeSelf;
            return 1;
        }
        else if (door) { GetComponent<Door>().OpenClose(); return 1; }
        else if (Item == "Tradepos") {
            sp_ctrl.CTRL.GetComponent<ComputerInterface>().ShowTraderKiosk();
            return 1;
        }

        // Everything else toggles Active through the full Change path.
        Change((Active == true) ? false : true);
        return 0;
    }

    public void Change(bool on) {
        Active = on;

        if (Item == "PowerSwitch") {
            // A "PowerSwitch" drives the whole station's power from its new state.
            sp_ctrl.CTRL.StationPower(Active);
        }

        ChangeActiveState();
        SetCursorText();
    }

    //Simán Change nélküli verzió
    public void ToggleItem() {
        // Unlike Change, this skips power, room and cursor handling. It requires both the
        // Object/on and Object/off children.
        Active = !Active;
        transform.Find("Object/on").gameObject.SetActive(Active);
        transform.Find("Object/off").gameObject.SetActive(!Active);
    }

    public void RoomCheck() {
        // Runs only while outlines are shown and no room is set yet. Area_Create returning a
        // positive value means a room was formed at this position.
        if (this.GetComponent<SetOutline>().showOutlines == true && roomId == 0) {
            if (sp_ctrl.CTRL.Area_Create(this.transform.position, 0) > 0) {
                SetRoomId(sp_ctrl.CTRL.Area_ID(this.transform.position), sp_ctrl.CTRL.Area_Check(this.transform.position));
                if (roomId > 0) {
                    Active = true;
                    return;
                }
            } else {
                sp_ctrl.CTRL.ShowCoInfo("Érvényes szobában kell lennie!", 3.0f);
            }
        }
    }

    public void Ready() {
        // Room-dependent Buildables pick up their room and cells first, so the state update below
        // sees the right roomId.
        if (thisB.Properties.RoomRequired == true)
        {
            roomId = sp_ctrl.CTRL.Area_ID(this.transform.position);
            RD_pos = sp_ctrl.CTRL.Area_Check(this.transform.position);
            SetRoomId(roomId, RD_pos);
        }

        // A PowerSwitch is not auto-activated when ready, so station power stays as it was.
        if (Item != "PowerSwitch") {
            Active = true;
            ChangeActiveState();
        }
    }

    void ChangeActiveState() {
        // Loose or breakable items have no on/off visuals to manage.
        if (CanCarry == true || Breakable == true) {
            return;
        }

        if (Item == "PowerSwitch") {
            return;
        }

        if (thisB == null) { return; }
        // Unfinished buildings keep their current visuals.
        if (thisB.Properties.State < 1.0f) { return; }

        thisB.PowerOn = PowerOn;
        thisB.ChangeLights();

        Transform nopower;
        Transform off;
        Transform on;

        //Gen 2 switch tipo
        if (Item == "WallSwitch") {
            if (roomId > 0) {
                for (int i = 0; i < AreaLight.Count; i++) {
                    // Lights are lit only with power, an active switch and a position above y 0.
                    // SetRoomLight parks an unused light at y -1 so it stays dark.
                    AreaLight[i].SetActive(Active == true && PowerOn == true && AreaLight[i].transform.position.y > 0.0f);
                }
            }
            else {
                //szoba nem érvényes
                Active = false;
                for (int i = 0; i < AreaLight.Count; i++) {
                    AreaLight[i].SetActive(false);
                }
            }
        }
        else if(Item == "Intercom")
        {
            if (roomId > 0) {
                Active = true;
            }
            else {
                Active = false;
            }
        }

        //Let check them
        nopower = transform.Find("nopower");
        off = transform.Find("off");
        on = transform.Find("on");

        if(nopower == null) { nopower = transform.Find("Object/nopower"); }
        if(off == null) { off = transform.Find("Object/off"); }
        if(on == null) { on = transform.Find("Object/on"); }

        // No power shows nopower. With power, Active picks on over off, and exactly one existing
        // child stays visible.
        if (PowerOn == false) {
            if (nopower) { nopower.gameObject.SetActive(true); }
            if (off) { off.gameObject.SetActive(false); }
            if (on) { on.gameObject.SetActive(false); }
        }
        else {
            if (Active == false) {
                if (nopower) { nopower.gameObject.SetActive(false); }
                if (off) { off.gameObject.SetActive(true); }
                if (on) { on.gameObject.SetActive(false); }
            }
            else {
                if (nopower) { nopower.gameObject.SetActive(false); }
                if (off) { off.gameObject.SetActive(false); }
                if (on) { on.gameObject.SetActive(true); }
            }
        }
    }

    public void SetRoomId(int id, List<Vector2Int> lst = null)
    {
        // A positive id needs a non-null lst, since its contents are copied into RD_pos.
        roomId = id;
        if (id > 0)
        {
            if(Item == "WallSwitch") {
                // SetRoomLight fills RD_pos from Area_Check itself. The copy of lst right after
                // replaces that.
                SetRoomLight();
            }
            RD_pos = new List<Vector2Int>(lst);

            //Ventilátorhoz közelség szerint rendezzük
            if(Item == "Airvent") {
                ShowDebug("Airvent OK", 1.0f);
                AirVentingTimer = 1.0f;
                // Converts world coordinates to grid indices by adding half StructuresSize. For
                // example, with size 100 an x of -3.7 truncates to -3 and becomes index 47.
                int size = sp_ctrl.CTRL.StructuresSize / 2;
                int x = (int)this.transform.position.x + size;
                int z = (int)this.transform.position.z + size;

                // The caller's list is emptied and refilled in sorted order, so it is changed too.
                lst.Clear();
                int index = -1;
                // Selection sort: each pass moves the cell closest to the vent into lst. The
                // result is ordered nearest first.
                while (RD_pos.Count > 0)
                {
                    float dist;
                    float minDist = 999.0f;
                    for(int i = 0; i < RD_pos.Count; i++)
                    {
                        dist = Vector2.Distance(RD_pos[i], new Vector2Int(x, z));
                        if(minDist > dist)
                        {
                            minDist = dist;
                            index = i;
                        }
                    }
                    lst.Add(RD_pos[index]);
                    RD_pos.RemoveAt(index);
                }
                //Az első elem a ventilátorhoz legközelebbi
                RD_pos = new List<Vector2Int>(lst);
            }
        }
        else
        {
            //Reseteljük, mert ugye más már poszban lehet
            RD_pos = new List<Vector2Int>(0);
        }

        if (Item == "Airvent")
        {
            // A vent is active exactly when it has a room.
            Active = (id > 0);
        }

        ChangeActiveState();
    }

    void ShowDebug(string text, float sec = 3.0f) {
        // Outside the editor this does nothing.
        if (Application.isEditor == false) { return; }

        if (DebugCanvas == null) {
            // The canvas is created on first use from Resources, parented 1.05 units above the
            // item. Update hides it when the timer runs out.
            GameObject tr = Instantiate(Resources.Load("DebugCanvas")) as GameObject;
            DebugCanvas = tr.transform.Find("bg/text").GetComponent<TextMeshProUGUI>();
            tr.transform.SetParent(transform);
            tr.transform.localPosition = new Vector3(0.0f, 1.05f, 0.0f);
        }
        DebugCanvas.text = text;
        DebugCanvasTimer = sec;
        DebugCanvas.transform.parent.gameObject.SetActive(true);
    }

    void AirVenting() {
        // The next venting step runs 0.2 s later.
        AirVentingTimer = 0.2f;

        // Without a pressure grid the vent switches itself off.
        if (sp_ctrl.CTRL.AirPressure.Length == 0) {
            if (Active == true) { 
                ShowDebug("Off", 5.0f);
                Active = false; 
                ChangeActiveState(); 
            }
            return;
        }

        //Ahol van a ventilátor
        int y = (int)Mathf.Floor(this.transform.position.y);

        int canisterFoundIdx = -1;

        // Picks the first canister with pressure that is either docked in a port (InDock 2) or not
        // carryable. Carryable canisters lying around or in storage are skipped.
        for (int i = 0; i < sp_ctrl.CTRL.AirCanisters.Count; i++) {
            canister = sp_ctrl.CTRL.AirCanisters[i];
            if (canister != null && canister.Properties.AirPressure > 0) {
                //Bárhol lehet, viszont nem cipelhető (készletben van)
                if (canister.Properties.InDock != 2 && canister.CanCarry == true) {
                    continue;
                }
                else {
                    canisterFoundIdx = i;
                    break;
                }   
            }
            else if(canister == null) {
                //Akkor lett tönkretéve vagy kitörölve a játékból
                sp_ctrl.CTRL.AirCanisters.RemoveAt(i);
                // Destroyed canisters are pruned, and i is stepped back so the next entry is not
                // skipped.
                i--;
            }
        }

        if (canisterFoundIdx > -1)
        {
            //Nincs azonosított szoba
            if (roomId == 0)
            {
                int size = sp_ctrl.CTRL.StructuresSize / 2;
                int x = (int)this.transform.position.x + size;
                int z = (int)this.transform.position.z + size;

                //Ventilátor alatti nyomás (legfeljebb 2 adható át)
                int ofsLevel = 9 - sp_ctrl.CTRL.AirPressure[x, y, z];
                if (ofsLevel > 2) { ofsLevel = 2; }
                if (ofsLevel > canister.Properties.AirPressure) { ofsLevel = canister.Properties.AirPressure; }

                //Ventilátor alatt hozzáadott és megvont állapot
                sp_ctrl.CTRL.AirPressure[x, y, z] += ofsLevel;
                canister.ChangeAirPressure(-ofsLevel);

                //Levegő és a lámpa aktiválása
                if (Active == false)
                {
                    Active = true;
                    ChangeActiveState();
                }
            }
            //Van szoba id, és rd_pos nem üres
            else if (RD_pos.Count > 0) {
                //nyomások keringetése, a ventilátorhoz legközelebbi mezőtől indulva
                int ofsLevel = 9 - sp_ctrl.CTRL.AirPressure[RD_pos[0].x, y, RD_pos[0].y];
                if (ofsLevel > 2) { ofsLevel = 2; }
                if (ofsLevel > canister.Properties.AirPressure) { ofsLevel = canister.Properties.AirPressure; }
                for (int i = 0; i < RD_pos.Count; i++)
                {
                    if (sp_ctrl.CTRL.AirPressure[RD_pos[i].x, y, RD_pos[i].y] < 9)
                    {
                        //az utolsó elemnek nincs következője
                        if (i < RD_pos.Count - 1)
                        {
                            if (sp_ctrl.CTRL.AirPressure[RD_pos[i].x, y, RD_pos[i].y] >= sp_ctrl.CTRL.AirPressure[RD_pos[i + 1].x, y, RD_pos[i + 1].y] + 1)
                            {
                                continue;
                            }
                        }

                        // One cell gains exactly 1 whenever any cell is below 9. If all cells are
                        // full, ofsLevel remains 9 minus 9, which is 0, and the canister loses
                        // nothing.
                        ofsLevel = 1;
                        sp_ctrl.CTRL.AirPressure[RD_pos[i].x, y, RD_pos[i].y] += ofsLevel;
                        break;
                    }
                }

                //Palackból az az érték levon, amit betöltött
                canister.ChangeAirPressure(-ofsLevel);

                if (Active == false)
                {
                    Active = true;
                    ChangeActiveState();
                }
            }
            else {
                // A room id without cells leaves the vent state unchanged.
                ShowDebug("RD_pos zero -> " + roomId, 3.0f);
                return;
            }
        }
        else
        {
            // No usable canister was found, so the vent turns off.
            canister = null;
            if (Active == true)
            {
                ShowDebug("Out of pressure", 3.0f);
                Active = false;
                ChangeActiveState();
            }
        }
    }

    //ha szoba
    void AirArea()
    {
        int size = sp_ctrl.CTRL.StructuresSize / 2; //OK
        int y = (int)Mathf.Floor(this.transform.position.y); 
        // Shows nopower and flags Issues when the room has no cells. Otherwise it draws debug rays
        // at each cell, with the first cell in blue.
        RD_pos = sp_ctrl.CTRL.Area_Check(this.transform.position);
        if (RD_pos.Count == 0)
        {
            sp_ctrl.CTRL.ShowCoInfo("A szoba kialakítása helytelen!", 3.0f);
            thisB.Properties.Issues = true;
            Transform nopower = transform.Find("nopower");
            Transform off = transform.Find("off");
            Transform on = transform.Find("on");

            if (nopower != null) { nopower.gameObject.SetActive(true); }
            if (off != null) { off.gameObject.SetActive(false); }
            if (on != null) { on.gameObject.SetActive(false); }

            return;
        }

        for (int i = 0; i < RD_pos.Count; i++){
            if (i == 0) { Debug.DrawRay(new Vector3(RD_pos[i].x - size, y, RD_pos[i].y - size), Vector3.up, Color.blue, 5.0f); }
            else { Debug.DrawRay(new Vector3(RD_pos[i].x - size, y, RD_pos[i].y - size), Vector3.up, Color.yellow, 5.0f); }
        }
    }

    //területek keresése, begyűjtése
    void SetRoomLight()
    {        
        // Grid cells convert back to world coordinates by subtracting half StructuresSize.
        int size = sp_ctrl.CTRL.StructuresSize / 2; //OK
        int y = (int)Mathf.Floor(this.transform.position.y);
        RD_pos = sp_ctrl.CTRL.Area_Check(this.transform.position);
        if (RD_pos.Count == 0)
        {
            thisB.Properties.Issues = true;
            return;
        }

        //Ha van már működő villanykapcsoló a szobában, akkor ez nem érvényes
        int num = 0;
        Buildable itemS;
        for (int i = 0; i < RD_pos.Count; i++) {
            // Counts other finished, issue-free objects named "WallSwitch" in the room's cells.
            // Any such switch marks this one as having Issues and leaves its lights unplaced.
            List<GameObject> objs = sp_ctrl.CTRL.StructureList[RD_pos[i].x, y, RD_pos[i].y];
            foreach (GameObject g in objs) {
                if (g.name == "WallSwitch" && g != this.gameObject) {
                    itemS = g.GetComponent<Buildable>();
                    if (itemS.Properties.State == 1.0f && itemS.Properties.Issues == false) {
                        num++;
                    }
                }
            }
        }

        if (num > 0) {
            thisB.Properties.Issues = true;
            return;
        }
        thisB.Properties.Issues = false;

        //Szoba befoglaló téglalapja
        Vector2Int max = new Vector2Int(-100, -100);
        Vector2Int min = new Vector2Int(100, 100);

        for (int i = 0; i < RD_pos.Count; i++)
        {
            if (max.x < RD_pos[i].x) { max.x = RD_pos[i].x; }
            if (max.y < RD_pos[i].y) { max.y = RD_pos[i].y; }
            if (min.x > RD_pos[i].x) { min.x = RD_pos[i].x; }
            if (min.y > RD_pos[i].y) { min.y = RD_pos[i].y; }
        }

        Debug.DrawLine(new Vector3(min.x - size, y, max.y - size), new Vector3(max.x - size, y, max.y - size), Color.white, 5.0f);
        Debug.DrawLine(new Vector3(max.x - size, y, max.y - size), new Vector3(max.x - size, y, min.y - size), Color.white, 5.0f);
        Debug.DrawLine(new Vector3(max.x - size, y, min.y - size), new Vector3(min.x - size, y, min.y - size), Color.white, 5.0f);
        Debug.DrawLine(new Vector3(min.x - size, y, min.y - size), new Vector3(min.x - size, y, max.y - size), Color.white, 5.0f);


        Vector2 delta = new Vector2((float)max.x - min.x, (float)max.y - min.y);
        // Centre of the rectangle, one unit above the floor, in world coordinates.
        Vector3 pot = new Vector3(min.x + delta.x / 2.0f - size, y + 1.0f, min.y + delta.y / 2.0f - size);

        // Width over depth. A one-cell-deep room gives a delta.y of 0, and the float division then
        // yields infinity or NaN.
        float raport = delta.x / delta.y;

        //Ha hosszúkás a szoba
        if (Mathf.Abs(raport) > 1.5f)
        {
            // Long rooms get two lights a third of the width apart along x. For example, a delta
            // of (6, 2) gives a ratio of 3, so the lights sit at the centre minus 2 and plus 2 on
            // x.
            AreaLight[0].transform.position = pot - new Vector3(delta.x / 3.0f, 0.0f, 0.0f);
            AreaLight[1].transform.position = pot + new Vector3(delta.x / 3.0f, 0.0f, 0.0f);
        }
        else if (Mathf.Abs(raport) < 0.75f)
        {
            AreaLight[0].transform.position = pot - new Vector3(0.0f, 0.0f, delta.y / 3.0f);
            AreaLight[1].transform.position = pot + new Vector3(0.0f, 0.0f, delta.y / 3.0f);
        }
        else
        {
            AreaLight[0].transform.position = pot;
            // Near-square rooms use one light. The second is parked at y -1, which
            // ChangeActiveState's height filter keeps off.
            AreaLight[1].transform.position = new Vector3(0.0f, -1.0f, 0.0f);
        }
    }

    /// <summary>
    /// Over about half a second the load slides roughly 0.25 units away from the carrier. Its pitch
    /// eases from 330 to 360 degrees, level again, before physics resumes with zero velocity.
    /// </summary>
    IEnumerator PutDown(Vector3 dir) {
        Vector3 ang = this.transform.eulerAngles;

        float lerp = 0.0f;
        while (lerp < 1.0f) {
            lerp += Time.deltaTime * 2.0f;
            this.transform.position -= (dir * Time.deltaTime * 0.5f);
            ang.x = 330.0f + (30.0f * lerp);
            this.transform.eulerAngles = ang;
            yield return null;
        }
        GetComponent<Collider>().enabled = true;
        GetComponent<Rigidbody>().isKinematic = false;
        GetComponent<Rigidbody>().velocity = Vector3.zero;           
    }

    void HideByLevel(Transform tr) {
        if (tr.GetComponent<Renderer>()) {
            // Layer 10 is applied to every renderer in the hierarchy. The original layer comes
            // back from defaultLayer.
            tr.gameObject.layer = 10;
        }

        if (tr.GetComponent<Canvas>()) {
            tr.GetComponent<Canvas>().enabled = false;
            // A Canvas is disabled as a whole, and its children are not visited.
            return;
        }

        for (int i = 0; i < tr.childCount; i++) {
            HideByLevel(tr.GetChild(i));
        }
    }

    void ShowByLevel(Transform tr) {
        if (tr.GetComponent<Renderer>()) {
            tr.gameObject.layer = defaultLayer;
        }

        if (tr.GetComponent<Canvas>()) {
            tr.GetComponent<Canvas>().enabled = true;
            return;
        }

        for (int i = 0; i < tr.childCount; i++) {
            ShowByLevel(tr.GetChild(i));
        }
    }

    public void UseMaterial(int amount) {
        // Subtracts for every item. Only a MaterialCrate updates its label and pile.
        Properties.Materials -= amount;
        if (Item == "MaterialCrate") {
            // Only an exact zero clears the label and hides the pile.
            if (Properties.Materials == 0) {
                transform.Find("canv/text").GetComponent<TextMeshProUGUI>().text = "";
                transform.Find("Object/materialcrate").gameObject.SetActive(false);
            }
            else {
                transform.Find("canv/text").GetComponent<TextMeshProUGUI>().text = this.Properties.Materials.ToString();
                //Display stuff
                float value = (float)Properties.Materials / (float)Properties.MaxMaterials;
                Transform childTr = transform.Find("Object/materialcrate");
                // Example: 30 of 100 materials with 6 pile children gives ceil(1.8) = 2, plus 1 =
                // 3 visible pieces.
                int val = (Mathf.CeilToInt(childTr.childCount * value)) + 1;
                // Children are toggled only when the visible count changes.
                if (MatCratVal != val) {
                    MatCratVal = val;
                    for (int i = 0; i < childTr.childCount; i++) {
                        childTr.GetChild(i).gameObject.SetActive(i < MatCratVal);
                    }
                }
            }
        }
    }

    public void ChangeAirPressure(int amount = 0) {
        // The new value is clamped to between 0 and MaxAirPressure.
        Properties.AirPressure += amount;
        if(Properties.AirPressure < 0) { Properties.AirPressure = 0; }
        if (Properties.AirPressure > Properties.MaxAirPressure) { Properties.AirPressure = Properties.MaxAirPressure; }

        if (Properties.AirPressure <= 0) {
            Properties.AirPressure = 0;
            // An empty canister starts the one-second LED blink in Update.
            lowPressure = 1.0f;
        }
        else if (Properties.AirPressure > Properties.MaxAirPressure) {
            Properties.AirPressure = Properties.MaxAirPressure;
        }

        // Any pressure stops the blink and turns both LEDs off.
        if (Properties.AirPressure > 0) {
            lowPressure = 0.0f;
            if (transform.Find("Object/led1")) { transform.Find("Object/led1").gameObject.SetActive(false); }
            if (transform.Find("Object/led2")) { transform.Find("Object/led2").gameObject.SetActive(false); }
        }
        // Marks the gauge stale. Update repaints it within its one-second throttle.
        canvasUpdated = false;
    }

}
