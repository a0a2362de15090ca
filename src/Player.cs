/*
 * Drives the player character each frame. It reads keyboard and mouse input to move and turn the
 * body and head, animates arms and legs from the distance walked, and places an orbiting camera in
 * LateUpdate. An oxygen model refills the target value GaugeValueTo while the helmet is off and
 * drains it otherwise; the displayed GaugeValue eases toward it and drives the needle, the alarms
 * and the low-oxygen screen effects. CheckItems handles picking up items, drilling resources with
 * a battery-powered drill and using held oxygen containers. The ChangeArea coroutine moves the
 * player between inside and outside, fading the screen and swapping helmet, jetpack and lighting
 * state; Start restores that state from loadValues.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using TMPro;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Audio;

/// <summary>
/// Start looks up many children and scene objects by name (Hand_l, human/boots_l2, Head, stepdust,
/// Jetpack/effect, heart_beat, Maindock/portal_in, Lighting/Moon/Injured and others). A renamed or
/// missing object makes Find return null, and the first use of it throws.
/// </summary>
public class Player : MonoBehaviour
{
    public sp_ctrl ctrl;

    /// <summary>
    /// Item currently in hand, or null for empty hands. Drilling, oxygen use, the heavy-carry lean
    /// and the right-click drop all read it, and the drop sets it back to null.
    /// </summary>
    public static ItemType Equipment = null;
    /// <summary>
    /// When false, ControlMovement forces running off, and a dropped item is tilted 10 degrees on x
    /// instead of 0.
    /// </summary>
    public static bool canRun = true;
    
    /// <summary>
    /// Target oxygen level. UpdateOxygenGauge clamps it to 0..100 every frame, and the displayed
    /// GaugeValue eases toward it.
    /// </summary>
    public static float GaugeValueTo = 100;
    /// <summary>
    /// Three characters, each "1" or not, read in Start: inside, helmet on, jetpack on. A string of
    /// any other length skips the restore.
    /// </summary>
    public static string loadValues = "000";
    /// <summary>
    /// While true and inside, only the Electricbox interactable can be used, and after 10 seconds
    /// the blackout_noise object is switched on.
    /// </summary>
    public static bool Blackout = false;
    /// <summary>
    /// Resource being drilled, or null when no drilling is in progress. TurnPlayer turns toward it,
    /// and the drill animation coroutine loops for as long as it is set.
    /// </summary>
    public static ItemType MiningScr = null;

    /// <summary>
    /// Assigned in Start to the running instance.
    /// </summary>
    public static Player pref;

    /// <summary>
    /// Set when a hold-to-pick succeeds and cleared on mouse release, so the same press does not go
    /// on to use the newly grabbed item in UseEquipment.
    /// </summary>
    private bool EquipmentPicked;
    private GameObject Hand_l, Hand_r, Leg_l, Leg_r, Body;
    /// <summary>
    /// Rest local positions captured in Start. SwingHands writes every frame as an offset from
    /// these values, never by accumulating.
    /// </summary>
    private Vector3 Handpos_l = Vector3.zero, Handpos_r = Vector3.zero, Legpos_l = Vector3.zero, Legpos_r = Vector3.zero;
    /// <summary>
    /// World positions of the two area portals. ControlMovement checks the distance to them, and
    /// ChangeArea teleports between them.
    /// </summary>
    private Vector3 portal_in = Vector3.zero, portal_out = Vector3.zero;

    public GameObject StationBody;
    CanvasGroup mainCanvas;
    /// <summary>
    /// handMag is the swing amplitude from 0 to 1. It ramps up while moving and down when stopped.
    /// </summary>
    float mainCanvasAlpha = 1, handMag;
    /// <summary>
    /// Player position at the end of the last SwingHands call. It is used to measure the distance
    /// moved since then.
    /// </summary>
    Vector3 handTemp = Vector3.zero;
    public bool canControl = true;
    /// <summary>
    /// Displayed oxygen, lagging behind GaugeValueTo. Gameplay limits read this value rather than
    /// the target: drilling needs at least 10, running needs more than 10, and below 10 speed and
    /// turning drop to 60%.
    /// </summary>
    float GaugeValue = 100;
    private bool getOffHelmet = true;

    bool InjureEffect;
    Volume Volume_Injure;
    /// <summary>
    /// Seconds of injury effect left. Each Microstone collision adds 3, and the Injured volume
    /// weight is min(Injured, 1).
    /// </summary>
    private float Injured;
    Volume Volume_LO;

    public AudioSource walk;

    ParticleSystem ps;
    ParticleSystem.EmissionModule JetPackEffect;

    public AudioMixer audioMixer;
    public AudioMixerSnapshot[] audioSnapshots;

    GameObject Gaugepin, Gaugepin_s;
    TextMeshProUGUI GaugeDigit;
    
    DepthOfField InSpace_depth;
    ColorAdjustments CoAd;

    AudioSource heart_beat;
    /// <summary>
    /// BlackoutTimer counts toward 10 seconds. heartBeating is the countdown to the next heartbeat.
    /// screenLOeffect is the 0..1 beat pulse. screenLOeffectDelay is the low-oxygen volume weight
    /// left to fade out after the danger ends.
    /// </summary>
    float BlackoutTimer = 0, heartBeating = 0, screenLOeffect = 0, screenLOeffectDelay = 0;
    bool lowOxygenAlarm = false;
    /// <summary>
    /// Countdown of 0.2 seconds, refreshed each frame while oxygen is being added. It falls at 2
    /// per second, so the loading sound stops about 0.1 seconds after refilling ends.
    /// </summary>
    float gas_loading = 0;
    /// <summary>
    /// Last arrow state shown on the gauge: 1 filling, -1 draining, 0 hidden. It is kept so the
    /// image is only touched when the state changes.
    /// </summary>
    int gasMovement = 0;

    private Transform DrillHead;
    private Transform DrillObject;
    GameObject MiningObject;
    /// <summary>
    /// Set to 1 when drilling starts. The drill animation resets it to 0 only once the drill has
    /// been retracted, and until then a new drill start and dropping the equipment are both
    /// blocked.
    /// </summary>
    float MiningCooldown = 0;

    float extendInfoTimer;
    ItemType PickableObject;
    ItemType PickableObjectOld;
    /// <summary>
    /// Seconds the left button has been held over the current pickable. It resets when the target
    /// changes.
    /// </summary>
    float PickableDelay;
    bool InventoryFull;
    bool turnBody;
    GameObject floorObject;
    bool OnCarry;
    Trader tr;
    /// <summary>
    /// Signed speeds along the camera-relative strafe (X) and forward (Z) axes, eased toward
    /// ±playerSpd. TurnPlayer reads them to decide whether the player is moving.
    /// </summary>
    float playerAccX, playerAccZ;
    float bodyPitch;
    /// <summary>
    /// Remaining camera-shake time in seconds. LateUpdate counts it down and scales the shake by
    /// min(quake, 1).
    /// </summary>
    float quake;

    /// <summary>
    /// Caches references first, then sets pref, then restores saved state, then refreshes the
    /// inventory slots. The restore calls UseHelmet and JetPack, which need the cached children.
    /// </summary>
    void Start()
    {
        GameObject.Find("PlacementTest").transform.Find("temp_light").gameObject.SetActive(false);

        portal_in = GameObject.Find("Maindock/portal_in").transform.position;
        portal_out = GameObject.Find("Maindock/portal_out").transform.position;

        Hand_l = transform.Find("Hand_l").gameObject;
        Hand_r = transform.Find("Hand_r").gameObject;
        Handpos_l = Hand_l.transform.localPosition;
        Handpos_r = Hand_r.transform.localPosition;

        Leg_l = transform.Find("human/boots_l2").gameObject;
        Leg_r = transform.Find("human/boots_r2").gameObject;
        Legpos_l = Leg_l.transform.localPosition;
        Legpos_r = Leg_r.transform.localPosition;

        Head = transform.Find("Head");
        Body = transform.Find("human").gameObject;

        Volume_Injure = GameObject.Find("Lighting/Moon/Injured").GetComponent<Volume>();
        Volume_LO = GameObject.Find("Lighting/Moon/LowOxygen").GetComponent<Volume>();
        ps = transform.Find("stepdust").GetComponent<ParticleSystem>();
        JetPackEffect = transform.Find("Jetpack/effect").GetComponent<ParticleSystem>().emission;

        Transform g = Globals.GetCanvas("GUI/AirGauge").transform;
        Gaugepin = g.transform.Find("pin").gameObject;
        Gaugepin_s = g.transform.Find("pin_s").gameObject;
        GaugeDigit = g.transform.Find("bg/Value").GetComponent<TextMeshProUGUI>();

        heart_beat = transform.Find("heart_beat").GetComponent<AudioSource>();

        mainCanvas = GameObject.Find("Canvas").GetComponent<CanvasGroup>();

        pref = this;

        // Each character is a flag. For example "101" means inside, helmet off, jetpack on.
        if (loadValues.Length == 3)
        {
            inside = (loadValues.Substring(0, 1) == "1");
            InsideOutsideParams();

            // helmetOn is first set to the opposite value because UseHelmet only acts when the
            // value changes. This forces every helmet-related object to be switched to match the
            // saved state.
            if (loadValues.Substring(1, 1) == "1")
            {
                helmetOn = false;
                UseHelmet(true);
            }
            else
            {
                helmetOn = true;
                UseHelmet(false);
            }
            JetPack((loadValues.Substring(2, 1) == "1"));
        }
        Inventory.InventoryPref.UpdateSlots();

        // Puts the displayed value 1 below the target, so the gap exceeds the 0.1 threshold in
        // UpdateOxygenGauge and the needle and digits are drawn on the first frame.
        GaugeValue = GaugeValueTo - 1;
    }


    /// <summary>
    /// Per-frame order: blackout timer, injury fade, out-of-map reset, input-driven movement,
    /// turning and interaction (only while controllable and playing), limb animation, floor check,
    /// drilling progress, then the oxygen gauge.
    /// </summary>
    void Update()
    {
        // Any release of the left button ends the just-picked guard.
        if (Input.GetMouseButtonUp(0))
        {
            EquipmentPicked = false;
        }
        if (Blackout && inside)
        {
            // Accumulates up to 10 seconds and switches the noise on once at the crossing. Leaving
            // the blackout or going outside resets the timer and hides the noise.
            if (BlackoutTimer < 10)
            {
                BlackoutTimer += Time.deltaTime;
                if (BlackoutTimer >= 10)
                {
                    transform.Find("blackout_noise").gameObject.SetActive(true);
                }
            }
        }
        else
        {
            if (BlackoutTimer > 0)
            {
                BlackoutTimer = 0;
                transform.Find("blackout_noise").gameObject.SetActive(false);
            }
        }

        // For example, a hit sets Injured to 3. The volume weight stays at 1 for 2 seconds, then
        // fades to 0 over the last second.
        if (Injured>0)
        {            
            Injured -= Time.deltaTime;
            if (Injured <= 0)
            {
                Injured = 0;
            }
            Volume_Injure.weight = (Injured > 1 ? 1 : Injured);
        }

        // Falling below y = -10 puts the player back at (0, 1, 0) with zero velocity.
        if (transform.position.y < -10)
        {
            transform.position = new Vector3(0, 1, 0);
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            Debug.Log("Out of map!");
        }
        
        if (canControl && Globals.playing)
        {
            #region lamp onoff
            // The state is read from the off object, so the two objects always end up with
            // opposite active flags.
            if (Input.GetKeyDown(KeyCode.L))
            {
                GameObject go_on = transform.Find("Headlight_on").gameObject;
                GameObject go_off = transform.Find("Headlight_off").gameObject;

                if (go_off.activeSelf)
                {
                    go_on.SetActive(true);
                    go_off.SetActive(false);
                    Flashlight = true;
                }
                else
                {
                    go_on.SetActive(false);
                    go_off.SetActive(true);
                    Flashlight = false;
                }
            }
            #endregion
            // Input is handled only when no interactive object is open. Movement is skipped while
            // drilling so the player stands still, but turning still runs so the player keeps
            // facing the resource.
            if (Globals.InteractiveGo == null)
            {
                if (MiningObject == null)
                {
                    ControlMovement();
                }
                TurnPlayer();

                if (!sp_ctrl.ConstructionMode && !sp_ctrl.Demolish)
                {
                    CheckUsables();
                    CheckItems();
                }
            }

        }

        SwingHands();
        CheckFloor();

        // Drilling continues only within 0.8 units of the resource, with battery left and
        // GaugeValue at least 10. Otherwise it stops without finishing the resource.
        if (MiningObject!=null)
        {
            float dist = Vector3.Distance(transform.position, MiningObject.transform.position);
            if (dist>0.8f || Equipment.BatteryData.energy <= 0 || GaugeValue < 10)
            {
                StopDrilling();
            }
            else
            {
                if (MiningScr.ResourceData.hp>0)
                {
                    // Removes 10 hp per second and adds the same to gain, so one drop needs
                    // maxGain hp. For example, with hp 30 and maxGain 5, a drop appears every 0.5
                    // seconds and 6 drops come out over 3 seconds. Subtracting maxGain (instead of
                    // zeroing) keeps the remainder for the next drop.
                    float amt = Time.deltaTime * 10;
                    MiningScr.ResourceData.hp -= amt;
                    if (MiningScr.ResourceData.hp<0)
                    {
                        MiningScr.ResourceData.hp = 0;
                    }
                    MiningScr.GetComponent<DisplayCanvas>().Change(MiningScr.ResourceData.hp / MiningScr.ResourceData.maxhp);
                    MiningScr.ResourceData.gain += amt;
                    if (MiningScr.ResourceData.gain >= MiningScr.ResourceData.maxGain)
                    {
                        MiningScr.ResourceData.gain -= MiningScr.ResourceData.maxGain;
                        sp_ctrl.CTRL.ShowCoInfo("<color=#0f0>Gain " + MiningScr.ResourceData.drop.name + "</color>", 0.1f);
                        // Drops are counted on the resource's own Stack. The player collects them
                        // later through the resource branch of CheckItems.
                        MiningScr.Stack++;
                        MiningScr.UpdateStackDisplay();
                    }
                    // Drains drain units of battery per second. When it goes below zero, the
                    // message and sound fire once; the next frame sees energy <= 0 and stops
                    // drilling.
                    Equipment.BatteryData.energy -= Time.deltaTime * Equipment.BatteryData.drain;
                    if (Equipment.BatteryData.energy<0)
                    {
                        Equipment.BatteryData.energy = 0;
                        sp_ctrl.CTRL.ShowCoInfo("Az eszköz lemerült!", 2f);
                        transform.Find("sound_battery_drained").GetComponent<AudioSource>().Play();
                    }
                    Inventory.InventoryPref.UpdateSlotBattery(Equipment);
                }
                else
                {
                    // Depleted resource: StopDrilling(true) also hides its type_1 model.
                    StopDrilling(true);
                }
            }
            // Checked again because StopDrilling above may already have cleared MiningObject this
            // frame.
            if (MiningObject != null && Input.GetMouseButtonUp(0))
            {
                StopDrilling();
            }
        }

        UpdateOxygenGauge();
    }

    /// <summary>
    /// Updates the fill/drain arrow, changes the oxygen target, eases the displayed value and
    /// needle, raises alarms, and drives the low-oxygen post effect, heartbeat and canvas dimming.
    /// </summary>
    void UpdateOxygenGauge()
    {
        #region oxigen gauge
        // While refilling, the arrow points up in translucent green. Otherwise it is hidden with
        // the helmet off, or turned 180 degrees in red with the helmet on.
        if (gas_loading > 0)
        {
            gas_loading -= Time.deltaTime * 2f;
            if (gas_loading <= 0)
            {
                transform.Find("gas_loading").GetComponent<AudioSource>().Stop();
                gas_loading = 0;
            }
            if (gasMovement != 1)
            {
                gasMovement = 1;
                var io = Globals.GetCanvas("GUI/AirGauge/change").GetComponent<Image>();
                io.transform.localEulerAngles = new Vector3(0, 0, 0);
                io.color = new Color(0, 1, 0, 0.25f);
                io.enabled = true;
            }
        }
        else
        {
            if (gasMovement!=0 && !helmetOn)
            {
                gasMovement = 0;
                Globals.GetCanvas("GUI/AirGauge/change").GetComponent<Image>().enabled = false;
            }
            else if (gasMovement!=-1 && helmetOn)
            {
                gasMovement = -1;
                var io = Globals.GetCanvas("GUI/AirGauge/change").GetComponent<Image>();
                io.transform.localEulerAngles = new Vector3(0, 0, 180);
                io.color = new Color(1, 0, 0, 0.25f);
                io.enabled = true;
            }
        }

        // With the helmet off and no area change running, oxygen refills at 20 per second up to
        // 100. Otherwise it drains at 0.5 per second, so a full tank lasts 200 seconds.
        if (!helmetOn && !ChangeArea_On)
        {
            if (GaugeValueTo < 100)
            {
                GaugeValueTo += Time.deltaTime * 20f;
                // The sound starts only when gas_loading had reached 0, so it is not restarted
                // every frame.
                if (gas_loading == 0)
                    transform.Find("gas_loading").GetComponent<AudioSource>().Play();
                gas_loading = 0.2f;
            }
        }
        else
        {
            GaugeValueTo -= Time.deltaTime * 0.5f;
        }
        if (GaugeValueTo > 100)
        {
            GaugeValueTo = 100;
        }
        if (GaugeValueTo < 0)
        {
            GaugeValueTo = 0;
        }

        // Needle angle is 150 - 3 × value: 100 gives -150, 50 gives 0, and 0 gives 150, a
        // 300-degree sweep. The needle and text only update while the displayed value is more than
        // 0.1 from the target.
        if (Mathf.Abs(GaugeValue - GaugeValueTo) > 0.1f)
        {
            GaugeValue = Mathf.Lerp(GaugeValue, GaugeValueTo, Time.deltaTime * 2);
            float pp = GaugeValue * 3f;
            if (pp < 0) pp = 0;

            Gaugepin.transform.eulerAngles = new Vector3(0, 0, 150 - pp);
            Gaugepin_s.transform.eulerAngles = new Vector3(0, 0, 150 - pp);
            if (GaugeValue <= 1)
            {
                GaugeDigit.text = "VAC";
            }
            else
            {
                GaugeDigit.text = Mathf.Round(GaugeValue).ToString();
            }
        }
        // Alarms once below 15 and re-arms only at 20 or above, so hovering around 15 does not
        // repeat the alarm.
        if (GaugeValue < 15 && !lowOxygenAlarm)
        {
            lowOxygenAlarm = true;
            transform.Find("low_oxygen").GetComponent<AudioSource>().Play();
            sp_ctrl.CTRL.ShowCoInfo("<b>Alacsony oxigén szint!</b>", 2);
        }
        else if (GaugeValue >= 20)
        {
            lowOxygenAlarm = false;
        }
        #endregion
        // Editor-only key that drops the target to 1 for testing.
        if (Application.isEditor && Input.GetKeyDown(KeyCode.Alpha8))
        {
            GaugeValueTo = 1;

        }
        #region screen low oxigen vfx
        // Below 10 with the helmet on, a heartbeat plays every second. Its volume is 0.8 × (1 -
        // GaugeValue/10); for example, 5 gives 0.4.
        if (GaugeValue < 10 && helmetOn)
        {
            if (heartBeating > 0)
            {
                heartBeating -= Time.deltaTime;
            }
            else
            {
                heartBeating = 1;
                heart_beat.Play();
                sp_ctrl.CTRL.ShowCoInfo("<b>Alacsony oxigén szint!</b>", 0.5f);
            }
            heart_beat.volume = Mathf.Lerp(1, 0, GaugeValue / 10f) * 0.8f;

            // screenLOeffect rises at 5 per second during the first half second after each beat
            // and falls at 1 per second afterwards, which makes a pulse.
            if (heartBeating > 0.5f && screenLOeffect < 1)
            {
                screenLOeffect += Time.deltaTime * 5;
            }
            else if (screenLOeffect > 0)
            {
                screenLOeffect -= Time.deltaTime;
            }
            // For example, GaugeValue 5 with screenLOeffect 0.5 gives bb = 0.65, so the volume
            // weight is 0.35 and the canvas alpha is 0.8.
            float bb = GaugeValue / 10f + screenLOeffect * 0.3f;
            if (bb>1)
            {
                bb = 1;
            }
            Volume_LO.weight = Mathf.Lerp(1, 0, bb);
            
            mainCanvas.alpha = Mathf.Lerp(1, 0.6f, screenLOeffect);
        }
        else
        {
            // On leaving the danger state, the current volume weight is stored so it can fade out
            // instead of snapping to 0.
            if (heartBeating > 0 || screenLOeffect > 0)
            {
                heartBeating = 0;
                screenLOeffect = 0;
                screenLOeffectDelay = Volume_LO.weight;
                heart_beat.volume = 0;
                mainCanvas.alpha = 1;
            }
        }
        // Fades at 0.1 per second; a weight of 0.5 takes 5 seconds. The fade is paused while
        // ChangeArea runs.
        if (screenLOeffectDelay>0 && !ChangeArea_On)
        {
            screenLOeffectDelay -= Time.deltaTime * 0.1f;
            if (screenLOeffectDelay < 0)
            {
                screenLOeffectDelay = 0;
            }
            Volume_LO.weight = screenLOeffectDelay;
        }
        #endregion
    }

    /// <summary>
    /// Needs Equipment and MiningScr to be non-null. Clearing MiningScr ends the spin loop in
    /// _EquipmentAnimation, which then retracts the drill and clears MiningCooldown.
    /// </summary>
    void StopDrilling(bool finish=false)
    {
        transform.Find("sound_drilling").gameObject.SetActive(false);
        ParticleSystem.EmissionModule ps = Equipment.transform.Find("Object/spark").GetComponent<ParticleSystem>().emission;
        ps.enabled = false;
        ps = MiningScr.transform.Find("dust").GetComponent<ParticleSystem>().emission;
        ps.enabled = false;
        if (finish)
        {
            MiningScr.transform.Find("type_1").gameObject.SetActive(false);
        }
        MiningObject = null;
        MiningScr = null;
    }

    /// <summary>
    /// Shrinks the object to zero scale over 2 seconds (lerp grows 0.5 per second) while slowly
    /// rotating it, then destroys it.
    /// </summary>
    IEnumerator RemoveResource(GameObject go)
    {
        var scale = go.transform.localScale;
        float lerp = 0;
        while (lerp<1)
        {
            lerp += Time.deltaTime*0.5f;

            go.transform.localScale = Vector3.Lerp(scale, Vector3.zero, lerp);
            go.transform.Rotate(new Vector3(1, 0, 1), Time.deltaTime, Space.Self);


            yield return null;
        }
        Destroy(go);
    }


    /// <summary>
    /// Finds the item nearest the cursor and near the player. It then either runs the drill start
    /// path (when holding a Drill) or the pick-up, torch-switch and stack-merge path, and when
    /// nothing is targeted it handles dropping or using the held equipment.
    /// </summary>
    void CheckItems()
    {
        // Intersects the cursor ray with the horizontal plane at the player's height. Dividing the
        // direction by its y gives a step with y = 1, so moving back by enter steps lands exactly
        // at that height.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        float enter = ray.origin.y - transform.position.y;
        var desdir = ray.direction / ray.direction.y;
        Vector3 tpos = ray.origin - desdir * enter;

        float dist;
        float distMin = 999;
        int inx = -1;

        float size = 0.65f;
        PickableObject = null;

        ItemType[] its = FindObjectsOfType<ItemType>();
        for (int i = 0; i < its.Length; i++)
        {
            dist = Vector3.Distance(its[i].transform.position, tpos);
            // A candidate must lie within 0.325 of the cursor point and within 0.65 of the player;
            // the one nearest the cursor wins. Items parented under an object named "Item" are
            // skipped.
            if (distMin>dist && dist<size*0.5f && Vector3.Distance(its[i].transform.position,transform.position)<size)
            {
                var pt = its[i].transform.parent;
                if (pt == null || pt.name != "Item")
                {
                    distMin = dist;
                    inx = i;
                    PickableObject = its[i];
                }
            }
        }
        // A new target resets the hold time, so progress on one item never carries over to
        // another.
        if (PickableObjectOld != PickableObject)
        {
            PickableObjectOld = PickableObject;
            extendInfoTimer = 0;
            PickableDelay = 0;
        }

        if (inx > -1)
        {
            #region equipment
            // While holding the drill, targets can only be drilled, not picked up.
            if (Equipment != null && Equipment.Item.Equals("Drill"))
            {
                if (MiningObject == null)
                {
                    if (its[inx].ResourceData.IsResource && its[inx].ResourceData.hp > 0)
                    {
                        // Number of drops left, rounded up. For example, hp 23 with maxGain 5
                        // shows 5.
                        float maxg = Mathf.Ceil(PickableObject.ResourceData.hp / PickableObject.ResourceData.maxGain);
                        if (GaugeValue < 10)
                        {
                            Globals.InteractText(PickableObject.transform.position + new Vector3(0, 0.5f, 0), "<color=#f00>Alacsony oxigén</color>");
                        }
                        else
                        {
                            Globals.InteractText(PickableObject.transform.position + new Vector3(0, 0.5f, 0), string.Format("{0} [{1}]\r\nKitermel", PickableObject.Item, maxg));
                        }
                        // A click starts drilling only when GaugeValue is at least 10, the battery
                        // is not empty, the previous drill animation has finished, and the
                        // inventory has room for one drop.
                        if (Input.GetMouseButtonDown(0))
                        {
                            if (GaugeValue >= 10)
                            {
                                if (Equipment.BatteryData.energy > 0 && MiningCooldown <= 0)
                                {
                                    if (Inventory.CheckFreeSlot(its[inx].ResourceData.drop, 1))
                                    {
                                        MiningObject = its[inx].gameObject;
                                        MiningScr = its[inx];

                                        // Blocks another start until the drill animation has fully
                                        // retracted.
                                        MiningCooldown = 1;

                                        DrillObject = Equipment.transform.Find("Object");
                                        DrillHead = Equipment.transform.Find("Object/drill_2/drillcylinder");

                                        transform.Find("sound_drilling").gameObject.SetActive(true);

                                        EquipmentAnimation();

                                        ParticleSystem.EmissionModule ps = Equipment.transform.Find("Object/spark").GetComponent<ParticleSystem>().emission;
                                        ps.enabled = true;
                                        ps = MiningScr.transform.Find("dust").GetComponent<ParticleSystem>().emission;
                                        ps.enabled = true;
                                    }
                                    else
                                    {
                                        sp_ctrl.CTRL.ShowCoInfo("Nincs szabad hely!", 2f);
                                        transform.Find("sound_battery_drained").GetComponent<AudioSource>().Play();
                                    }
                                }
                                else
                                {
                                    sp_ctrl.CTRL.ShowCoInfo("Az eszköz lemerült!", 2f);
                                    transform.Find("sound_battery_drained").GetComponent<AudioSource>().Play();
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Pick-up is possible with empty hands, or with a stackable item in hand when the
                // target still has a stack.
                if (Equipment == null || (Equipment.StackLimit > 1 && PickableObject.Stack>0))
                {
                    if (PickableObject != null)
                    {
                        // A release after a short hold (PickableDelay above zero) toggles a torch
                        // between its on and off models.
                        if (PickableObject.CanSwitch)
                        {
                            if (Input.GetMouseButtonUp(0) && PickableDelay > 0)
                            {
                                if (PickableObject.Item == "Torchlight")
                                {
                                    var io_on = PickableObject.transform.Find("Object/on").gameObject;
                                    var io_off = PickableObject.transform.Find("Object/off").gameObject;

                                    if (!io_on.activeSelf)
                                    {
                                        io_off.SetActive(false);
                                        io_on.SetActive(true);
                                    }
                                    else
                                    {
                                        io_off.SetActive(true);
                                        io_on.SetActive(false);
                                    }

                                }
                            }
                        }
                        // A target qualifies if it can be grabbed, or if it is a resource with
                        // drops waiting.
                        if (PickableObject.CanGrab || (PickableObject.ResourceData.IsResource && PickableObject.Stack>0))
                        {
                            if (InventoryFull == false)
                            {
                                if (PickableObject.StackLimit > 1)
                                {
                                    Globals.InteractText(PickableObject.transform.position + new Vector3(0, 0.5f, 0), PickableObject.name + " [" + PickableObject.Stack + "]" + "\r\n(Felvesz)");
                                }
                                else if (PickableObject.BatteryData.HaveBattery)
                                {
                                    // Battery shown as a whole percent. For example, energy 37.9
                                    // of 50 shows 75%.
                                    float c = Mathf.Floor(PickableObject.BatteryData.energy / PickableObject.BatteryData.maxenergy * 100);
                                    Globals.InteractText(PickableObject.transform.position + new Vector3(0, 0.5f, 0), PickableObject.name + " [" + c + "%" + "]" + "\r\n(Felvesz)");
                                }
                                else
                                {
                                    Globals.InteractText(PickableObject.transform.position + new Vector3(0, 0.5f, 0), PickableObject.name + "\r\n(Felvesz)");
                                }
                                if (Input.GetMouseButton(0))
                                {
                                    // The button must be held for 0.5 s before the pick happens. A
                                    // release before that, with PickableDelay above zero, counts
                                    // as a click and only switches a torch; the hold then starts
                                    // again from zero.
                                    if (PickableDelay < 0.5f)
                                    {
                                        PickableDelay += Time.deltaTime;
                                    }
                                    else
                                    {
                                        // Resource drops go into slot 0 only if it is empty or
                                        // already holds the same drop. The amount is limited by
                                        // the drop's StackLimit minus what is held: with a limit
                                        // of 10, 7 held and 5 waiting, 3 are added and 2 stay on
                                        // the resource.
                                        if (PickableObject.ResourceData.IsResource)
                                        {
                                            if (Inventory.iData[0].name == "" || Inventory.iData[0].name == PickableObject.ResourceData.drop.name)
                                            {
                                                int inv_amt = PickableObject.Stack;
                                                int max_slot = PickableObject.ResourceData.drop.GetComponent<ItemType>().StackLimit - (int)Inventory.iData[0].amount;
                                                if (max_slot <= 0)
                                                {
                                                    sp_ctrl.CTRL.ShowCoInfo("Megtelt a kezed!", 1);
                                                }
                                                else
                                                {
                                                    int amtt = inv_amt;
                                                    if (amtt > max_slot) amtt = max_slot;
                                                    Inventory.AddItem(PickableObject.ResourceData.drop, amtt);
                                                    PickableObject.Stack -= amtt;

                                                    PickableObject.UpdateStackDisplay();
                                                }
                                            }
                                            else
                                            {
                                                sp_ctrl.CTRL.ShowCoInfo("Nincs szabad kezed!", 1);
                                            }
                                        }
                                        else if (Inventory.iData[0].name == PickableObject.Item && PickableObject.StackLimit > 1)
                                        {
                                            int inv_amt = PickableObject.Stack;
                                            int max_slot = PickableObject.GetComponent<ItemType>().StackLimit - (int)Inventory.iData[0].amount;
                                            if (max_slot <= 0)
                                            {
                                                sp_ctrl.CTRL.ShowCoInfo("Megtelt a kezed!", 1);
                                            }
                                            else
                                            {
                                                int amtt = inv_amt;
                                                if (amtt > max_slot) amtt = max_slot;
                                                Inventory.AddItem(PickableObject.gameObject, amtt);
                                                PickableObject.Stack -= amtt;
                                                if (PickableObject.Stack <= 0)
                                                {
                                                    Destroy(PickableObject.gameObject);
                                                }
                                                else
                                                {
                                                    PickableObject.UpdateStackDisplay();
                                                }
                                            }
                                        }
                                        else if (Equipment != null)
                                        {
                                            sp_ctrl.CTRL.ShowCoInfo("Nincs szabad kezed!", 1f);
                                        }
                                        else if (Inventory.GrabItem(PickableObject.gameObject))
                                        {
                                            EquipmentPicked = true;
                                            Destroy(PickableObject.gameObject);
                                        }
                                        else
                                        {
                                            sp_ctrl.CTRL.ShowCoInfo("Can't grab", 1f);
                                        }
                                        // Cleared so nothing later in this frame acts on the
                                        // object that was just taken or destroyed.
                                        PickableObject = null;
                                    }
                                }
                                else
                                {
                                    PickableDelay = 0;
                                }
                            }
                            else
                            {
                                Globals.InteractText(PickableObject.transform.position + new Vector3(0, 0.5f, 0), "Nincs hely");
                            }
                        }
                    }
                    else
                    {
                        extendInfoTimer = 0;
                    }
                }
            }
            #endregion
        }
        else
        {
            // Right click drops the held equipment, except while the jetpack is on or the drill is
            // at work (MiningCooldown is cleared when its animation has ended).
            if (Input.GetMouseButtonDown(1) && !JetPackOn && Equipment != null && MiningCooldown <= 0)
            {
                // Finds where the held item's collider sits above the player's feet by casting a
                // 2-unit ray upward from foot height through it. It then lowers the item by that
                // distance so it rests at foot height, 0.2 units in front of the player.
                RaycastHit hit;

                var angl = Equipment.transform.localEulerAngles;
                angl.x = canRun ? 0 : 10;
                Equipment.transform.localEulerAngles = angl;

                var cl = Equipment.GetComponent<BoxCollider>();
                cl.enabled = true;
                Vector3 dd = Equipment.transform.position;
                dd.y = transform.position.y;
                Ray rr = new Ray(dd, Vector3.up);

                if (cl.Raycast(rr, out hit, 2))
                {
                    Equipment.transform.SetParent(null);
                    dd = Equipment.transform.position - new Vector3(0, hit.distance, 0);
                    Equipment.transform.position = dd + transform.forward * 0.2f;

                    // inUse is a 1-based slot number, hence the -1. The dropped object takes back
                    // the slot's amount and battery charge.
                    Equipment.GetComponent<ItemType>().Stack = (int)Inventory.iData[Inventory.inUse-1].amount;
                    Equipment.GetComponent<ItemType>().BatteryData.energy = Inventory.iData[Inventory.inUse - 1].battery;
                }
                // Hand models attached to the item are hidden once it leaves the hand.
                Transform t = Equipment.transform.Find("Hand_l");
                if (t) t.gameObject.SetActive(false);
                t = Equipment.transform.Find("Hand_r");
                if (t) t.gameObject.SetActive(false);
                Inventory.InventoryPref.EmptyHand();
                Equipment = null;
            }
            else
            {
                if (Equipment != null)
                {
                    if (!EquipmentPicked)
                    {
                        UseEquipment();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Holding the button with an oxygen container in hand moves oxygen into the target until it
    /// rounds up to 100. For example, drain 5 and gain 20 use 5 units per second and add 20 oxygen
    /// per second.
    /// </summary>
    void UseEquipment()
    {
        if (Input.GetMouseButton(0))
        {
            if (Equipment.ContentData.ContentName != "" && Equipment.ContentData.amount > 0)
            {
                if (Equipment.ContentData.ContentName == "oxygen")
                {
                    if (Mathf.Ceil(GaugeValueTo) < 100)
                    {
                        Equipment.ContentData.amount -= Time.deltaTime * Equipment.ContentData.drain;
                        GaugeValueTo += Time.deltaTime * Equipment.ContentData.gain;
                        // The slot in hand mirrors the held container's amount.
                        Inventory.iData[Inventory.inUse - 1].amount = Equipment.ContentData.amount;
                        Inventory.InventoryPref.UpdateSlot(Inventory.inUse, false);
                        if (gas_loading == 0)
                            transform.Find("gas_loading").GetComponent<AudioSource>().Play();
                        gas_loading = 0.2f;
                    }
                }
                if (Equipment.ContentData.amount <= 0)
                {
                    Equipment.ContentData.amount = 0;
                }
            }
        }
    }

    /// <summary>
    /// Stops any earlier run first, so two coroutines never move the equipment transform at the
    /// same time.
    /// </summary>
    void EquipmentAnimation()
    {
        if (_EquipmentAnimationCo != null)
        {
            StopCoroutine(_EquipmentAnimationCo);
        }
        _EquipmentAnimationCo = StartCoroutine(_EquipmentAnimation());
    }
    Coroutine _EquipmentAnimationCo;

    /// <summary>
    /// Moves the drill into the drilling pose over 0.2 seconds. It then spins the bit at 6 turns
    /// per second with a small forward jitter while MiningScr is set, moves back to the carry pose
    /// over 0.2 seconds, and finally clears MiningCooldown.
    /// </summary>
    IEnumerator _EquipmentAnimation()
    {
        var tr = Equipment.transform;
        Vector3 fromPos, fromAng, toPos, toAng;
        fromPos = tr.localPosition;
        fromAng = tr.localEulerAngles;
        toPos = new Vector3(0, 0.25f, -0.3f);
        toAng = new Vector3(30, 0, 0);

        float lerp = 0;
        while (lerp < 1)
        {
            lerp += Time.deltaTime*5;
            if (tr)
            {
                tr.localPosition = Vector3.Lerp(fromPos, toPos, lerp);
                tr.localEulerAngles = Vector3.Lerp(fromAng, toAng, lerp);
            }
            yield return null;
        }
        Equipment.transform.Find("Object/light").gameObject.SetActive(true);
        while (MiningScr != null)
        {
            DrillHead.Rotate(Vector3.up, Time.deltaTime * 360 * 6f, Space.Self);
            toPos = new Vector3(0, 0.25f, -0.3f);
            Vector3 rand = toPos;
            // The sine at 80 radians per second is mapped to 0..1, which moves the drill between 0
            // and -0.02 on z.
            rand.z += Mathf.Lerp(0, -0.02f, (Mathf.Sin(Time.realtimeSinceStartup * 80) + 1) / 2);
            Equipment.transform.localPosition = rand;
            yield return null;
        }

        Equipment.transform.Find("Object/light").gameObject.SetActive(false);

        fromPos = tr.localPosition;
        fromAng = tr.localEulerAngles;
        toPos = new Vector3(0, 0.2f, -0.1f);
        toAng = Vector3.zero;

        lerp = 0;
        while (lerp < 1)
        {
            lerp += Time.deltaTime * 5;
            if (tr)
            {
                tr.localPosition = Vector3.Lerp(fromPos, toPos, lerp);
                tr.localEulerAngles = Vector3.Lerp(fromAng, toAng, lerp);
            }
            yield return null;
        }
        _EquipmentAnimationCo = null;
        MiningCooldown = 0;
    }

    /// <summary>
    /// Casts 1.5 units down from 0.5 above the player on layer 9, so ground up to 1 unit below the
    /// feet counts. Finding ground turns the jetpack off. Losing ground after having had some turns
    /// it on; with no floor ever seen, nothing switches.
    /// </summary>
    void CheckFloor()
    {
        var ray = new Ray(transform.position + new Vector3(0, 0.5f, 0), new Vector3(0, -1, 0));
        int layer = (1 << 9);
        if (Physics.Raycast(ray, out RaycastHit hitobj, 1.5f, layer))
        {
            floorObject = hitobj.collider.transform.root.gameObject;
            if (JetPackOn)
            {
                JetPack(false);
            }
        }
        else
        {
            if (floorObject != null)
            {
                if (!JetPackOn)
                {
                    JetPack(true);
                }
                floorObject = null;
            }
        }
    }

    /// <summary>
    /// Resets InteractOn each frame. Outside placement, build and demolish modes, it prompts for
    /// any interactable whose collider is under the cursor, whose parent (probed 0.1 in front)
    /// gives the same CheckInRoom result as Placement.inRoom, and which is within 1 unit
    /// horizontally. A left click then uses it.
    /// </summary>
    void CheckUsables()
    {
        var ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        
        Globals.InteractOn = 0;
        if (Globals.placementMode==0 && !Globals.buildMode && !Globals.demolishMode)
        {
            for (int i = 0; i < Globals.Interactables.Count; i++)
            {
                Vector3 pos = Globals.Interactables[i].transform.position;
                pos.y = transform.position.y;
                GameObject go = Globals.Interactables[i].transform.parent.gameObject;
                if (Globals.Interactables[i].Raycast(ray, out RaycastHit hit, 999f) && Placement.CheckInRoom(go.transform.position + go.transform.forward*0.1f, -1)==Placement.inRoom)
                {
                    if (Vector3.Distance(transform.position, pos) < 1)
                    {
                        Globals.InteractOn = 1;
                        if (Blackout && go.name!="Electricbox")
                        {
                            Globals.InteractText(pos, "<color=#f00>Nincs áram</color>");
                        }
                        else
                        {
                            Globals.InteractText(pos, "Kapcsol");

                            if (Input.GetMouseButtonDown(0))
                            {
                                Globals.UseItem(go, false);
                                Globals.interacted = true;
                            }
                        }
                    }
                }
            }
        }
    }
    Vector3 CameraPosition = Vector3.zero;

    /// <summary>
    /// Leans the body, picks a look target, then turns the body and head toward it at rates that
    /// depend on how far they still have to turn.
    /// </summary>
    void TurnPlayer()
    {
        #region body turner
        // Leans forward to 10 degrees while running with Shift or on the jetpack, back to -10 with
        // heavy equipment, and otherwise returns to 0, all at 60 degrees per second.
        if (run && Input.GetKey(KeyCode.LeftShift))
        {
            if (bodyPitch < 10)
            {
                bodyPitch += Time.deltaTime * 60;
            }
        }
        else if (JetPackOn)
        {
            if (bodyPitch < 10)
            {
                bodyPitch += Time.deltaTime * 60;
            }
        }
        else if (Equipment != null && Equipment.Heavy)
        {
            if (bodyPitch > -10)
            {
                bodyPitch -= Time.deltaTime * 60;
            }
        }
        else if (bodyPitch > 0)
        {
            bodyPitch -= Time.deltaTime * 60;
            if (bodyPitch < 0)
            {
                bodyPitch = 0;
            }
        }
        else if (bodyPitch < 0)
        {
            bodyPitch += Time.deltaTime * 60;
            if (bodyPitch > 0)
            {
                bodyPitch = 0;
            }
        }
        #endregion
        Vector3 lookat = transform.position;
        #region camera to mouse dir
        // The look target is where the cursor ray hits layer 6, or else the cursor point on the
        // player's height plane. Drilling overrides it with the resource, and running on foot
        // overrides it with the movement direction.
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        int layerMask = (1 << 6);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, 100f, layerMask))
        {
            lookat = hit.point - transform.position;
        }
        else
        {
            float enter = ray.origin.y - transform.position.y;
            var desdir = ray.direction / ray.direction.y;
            lookat = (ray.origin - desdir * enter) - transform.position;
        }
        #endregion
        if (MiningScr!=null)
        {
            lookat = MiningScr.transform.position - transform.position;
        }
        if (!JetPackOn && run)
        {
            if (playerAccX != 0 || playerAccZ != 0)
            {
                lookat = playerAccVec;
            }
        }
        // A zero vector has no rotation to look along, so turning is skipped.
        if (lookat == Vector3.zero)
        {
            return;
        }
        else
        {
            float rspeed;
            // Comparing the halfway and full slerps gives about half of the yaw still to turn. For
            // example, 40 degrees left gives c of about 20, which selects 180 degrees per second.
            Quaternion target = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(lookat), 0.5f);
            Quaternion target2 = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(lookat), 1);
            float c = Mathf.DeltaAngle(target.eulerAngles.y, target2.eulerAngles.y);
            if (Mathf.Abs(c) > 30)
            {
                rspeed = 360;
                turnBody = true;
            }
            else if (Mathf.Abs(c) > 15)
            {
                rspeed = 180;
            }
            else if (Mathf.Abs(c) > 5)
            {
                rspeed = 120;
            }
            else if (Mathf.Abs(c) > 1)
            {
                rspeed = 90;
            }
            else
            {
                rspeed = 10;
            }
            if (Mathf.Abs(playerAccX) > 0 || Mathf.Abs(playerAccZ) > 0 || Input.GetMouseButton(0) || OnCarry)
            {
                turnBody = true;
            }
            // Caps: 180 outside, 60 on the jetpack, and 60% speed below 10 oxygen on foot.
            if (!inside && rspeed > 180) rspeed = 180;
            if (JetPackOn && rspeed > 60) rspeed = 60;
            if (!JetPackOn)
            {
                if (GaugeValue < 10)
                    rspeed *= 0.6f;
            }
            // Turns by rspeed degrees per second toward the sign of c, with a ±0.5 dead zone.
            // bodyPitch is applied on x each time.
            if (turnBody)
            {
                if (c > 0.5f)
                {
                    transform.eulerAngles = new Vector3(bodyPitch, transform.eulerAngles.y + Time.deltaTime * rspeed, 0);
                }
                else if (c < -0.5f)
                {
                    transform.eulerAngles = new Vector3(bodyPitch, transform.eulerAngles.y - Time.deltaTime * rspeed, 0);
                }
                else
                {
                    transform.eulerAngles = new Vector3(bodyPitch, transform.eulerAngles.y, transform.eulerAngles.z);
                }
            }

            // Tilts the head to 20 degrees while drilling and back toward 0 otherwise, at 60
            // degrees per second.
            if (MiningScr != null)
            {
             if (HeadPitch<20)
                {
                    HeadPitch += Time.deltaTime * 60;
                }   
            }
            else
            {
                if (HeadPitch > 0)
                {
                    HeadPitch -= Time.deltaTime * 60;
                }    
            }

            // The head uses the same scheme with faster rates, capped at 180 with the helmet on
            // and 90 on the jetpack.
            target = Quaternion.Slerp(Head.transform.rotation, Quaternion.LookRotation(lookat), 0.5f);
            target2 = Quaternion.Slerp(Head.transform.rotation, Quaternion.LookRotation(lookat), 1);

            c = Mathf.DeltaAngle(target.eulerAngles.y, target2.eulerAngles.y);
            if (Mathf.Abs(c) > 30)
            {
                rspeed = 720;
            }
            else if (Mathf.Abs(c) > 15)
            {
                rspeed = 360;
            }
            else if (Mathf.Abs(c) > 5)
            {
                rspeed = 180;
            }
            else if (Mathf.Abs(c) > 1)
            {
                rspeed = 90;
            }
            else
            {
                rspeed = 10;
            }
            if (helmetOn && rspeed > 180) rspeed = 180;
            if (JetPackOn && rspeed > 90) rspeed = 90;
            if (!JetPackOn)
            {
                if (GaugeValue < 10)
                    rspeed *= 0.6f;
            }
            if (c > 0.5f)
            {
                Head.transform.eulerAngles = new Vector3(0, Head.transform.eulerAngles.y + Time.deltaTime * rspeed, 0);
            }
            else if (c < -0.5f)
            {
                Head.transform.eulerAngles = new Vector3(0, Head.transform.eulerAngles.y - Time.deltaTime * rspeed, 0);
            }
            else
            {
                Head.transform.eulerAngles = new Vector3(0, Head.transform.eulerAngles.y, Head.transform.eulerAngles.z);
            }

            // Keeps the head within 65 degrees of the body: local yaw from 65 to 180 clamps to 65,
            // and from 180 to 295 clamps to 295 (-65).
            var eu = Head.transform.localEulerAngles;
            if (eu.y > 65 && eu.y < 180)
            {
                eu.y = 65;
            }
            if (eu.y < 295 && eu.y >= 180)
            {
                eu.y = 295;
            }
            eu.x = HeadPitch;
            Head.transform.localEulerAngles = eu;
        }
    }

    float HeadPitch;
    private float swingTimer = 0, stepTemp = 0;

    /// <summary>
    /// Drives the walk cycle from the distance moved, not from input. swingTimer advances 5 radians
    /// per unit moved, and a footstep plays each time the rounded sine reaches ±1, which is twice
    /// per cycle.
    /// </summary>
    void SwingHands()
    {
        // Floored to 0.01, so moves smaller than that in a frame count as standing still.
        float mag = Mathf.Floor((transform.position - handTemp).magnitude * 100) / 100;
        float spd = 0.08f;

        swingTimer += mag * 5f;
        if (run)
        {
            spd = 0.14f;
        }
        float swing = Mathf.Sin(swingTimer) * handMag * spd;
        // The amplitude ramps up at 5 per second while moving and down at 20 per second when
        // stopped. The phase resets once the amplitude reaches 0.
        if (mag > 0f && !JetPackOn)
        {
            if (handMag < 1)
            {
                handMag += Time.deltaTime * 5f;
                if (handMag > 1)
                {
                    handMag = 1;
                }
            }
            if (stepTemp != Mathf.Round(Mathf.Sin(swingTimer)))
            {
                stepTemp = Mathf.Round(Mathf.Sin(swingTimer));
                if (Mathf.Abs(stepTemp) == 1)
                {
                    walk.pitch = Random.Range(0.9f, 1.1f);
                    walk.Play();
                    if (helmetOn)
                    {
                        ps.Emit(3);
                    }
                }
            }
        }
        else
        {
            if (handMag > 0)
            {
                handMag -= Time.deltaTime * 20f;
                if (handMag < 0)
                {
                    handMag = 0;
                }
            }
            else
            {
                swingTimer = 0;
            }
        }
        // Arms swing in opposite directions on z; running moves both 0.1 forward. The torso twists
        // by swing × 60 degrees.
        Hand_l.transform.localPosition = Handpos_l + new Vector3(0, 0, swing + (run ? 0.1f : 0));
        Hand_r.transform.localPosition = Handpos_r - new Vector3(0, 0, swing + (run ? -0.1f : 0));

        Body.transform.localEulerAngles = new Vector3(0, swing * 60, 0);
        // Each leg lifts only on the positive half of its cosine, and the two are about half a
        // cycle apart. A leg tilts past -90 degrees only while it is both forward and raised.
        float swing2 = Mathf.Cos(swingTimer + 3.14f) * handMag * spd * 0.6f;
        if (swing2 < 0) swing2 = 0;
        float swing3 = Mathf.Cos(swingTimer) * handMag * spd * 0.6f;
        if (swing3 < 0) swing3 = 0;

        Leg_l.transform.localPosition = Legpos_l - new Vector3(0, -swing2, swing);
        Leg_r.transform.localPosition = Legpos_r + new Vector3(0, swing3, swing);

        if (Leg_l.transform.localPosition.z > 0 && Leg_l.transform.localPosition.y > Legpos_l.y)
        {
            swing2 = Leg_l.transform.localPosition.z;
        }
        else
        {
            swing2 = 0;
        }
        if (Leg_r.transform.localPosition.z > 0 && Leg_r.transform.localPosition.y > Legpos_r.y)
        {
            swing3 = Leg_r.transform.localPosition.z;
        }
        else
        {
            swing3 = 0;
        }

        Leg_l.transform.localEulerAngles = new Vector3(-90 - swing2 * 180, 0, 0);
        Leg_r.transform.localEulerAngles = new Vector3(-90 - swing3 * 180, 0, 0);

        handTemp = transform.position;
    }

    /// <summary>
    /// cameraY is the orbit angle in degrees and cameraPitch runs from 0 to 1. Both are static.
    /// </summary>
    public static float cameraY = 270, cameraPitch = 1;

    private float CamY = 4.5f, CamZ = 0.8f, CamYMax = 6, CamYMin = 3, camSpd = 10;

    /// <summary>
    /// Ctrl plus scroll changes CamZ within 0..1.6; plain scroll changes CamY between CamYMin and
    /// CamYMax. The step is per frame, scaled by deltaTime.
    /// </summary>
    void ControlCamera()
    {
        if (Input.GetKey(KeyCode.LeftControl))
        {
            if (Input.mouseScrollDelta.y > 0)
            {
                CamZ -= Time.deltaTime * 5;
                if (CamZ < 0)
                {
                    CamZ = 0;
                }
            }
            if (Input.mouseScrollDelta.y < 0)
            {
                CamZ += Time.deltaTime * 5;
                if (CamZ > 1.6f)
                {
                    CamZ = 1.6f;
                }
            }
        }
        else
        {
            if (Input.mouseScrollDelta.y > 0)
            {
                CamY -= Time.deltaTime * camSpd * 2;
                if (CamY < CamYMin)
                {
                    CamY = CamYMin;
                }
            }
            if (Input.mouseScrollDelta.y < 0)
            {
                CamY += Time.deltaTime * camSpd * 2;
                if (CamY > CamYMax)
                {
                    CamY = CamYMax;
                }
            }
        }
    }

    private bool run;
    private bool Flashlight;
    public bool JetPackOn;
    private Transform Head;

    /// <summary>
    /// Defaults. ControlMovement overwrites both every frame from the jetpack and inside state.
    /// </summary>
    private float playerSpd = 1.6f, playerAcc = 10f;
    /// <summary>
    /// Run stamina from 0 to 100. It drains at 20 per second while running (5 seconds from full)
    /// and regains 10 per second otherwise.
    /// </summary>
    private float energy = 100;

    private Vector3 playerAccVec = Vector3.zero, playerAccMove = Vector3.zero;

    public bool inside = true;

    /// <summary>
    /// Sets speed from state, handles running and stamina, builds the move direction from W/A/S/D
    /// relative to the camera angle, checks the portals, then moves the transform directly.
    /// </summary>
    void ControlMovement()
    {
        float collisionChekcLength = 0.3f;
        // Wall probe of 0.3 units on layers 0 and 11 from 0.5 above the feet. A blocked direction
        // adds nothing and zeroes that axis speed.
        int layermask = (1 << 0) | (1 << 11);

        if (JetPackOn)
        {
            JetPackEffect.rateOverTime = 15;
            playerAcc = 1;
            playerSpd = 2;
        }
        else
        {
            if (!inside)
            {
                playerAcc = 5;
                playerSpd = 1.4f;
            }
            else
            {
                playerAcc = 10;
                playerSpd = 1.6f;
            }
        }
        if (!JetPackOn)
        {
            if (GaugeValue < 10)
                playerSpd *= 0.6f;
        }

        // Running starts only on the Shift press, with stamina left, inside, and more than 10
        // oxygen. It ends on release or when stamina runs out.
        if (!canRun)
        {
            run = false;
        }
        else if (Input.GetKeyDown(KeyCode.LeftShift) && energy > 0 && inside && GaugeValue > 10)
        {
            run = true;
        }
        else if (Input.GetKeyUp(KeyCode.LeftShift) || energy <= 0)
        {
            run = false;
        }
        if (run)
        {
            if (energy > 0)
            {
                energy -= Time.deltaTime * 20;
                if (energy < 0)
                {
                    energy = 0;
                }
            }
        }
        else
        {
            if (energy < 100)
            {
                energy += Time.deltaTime * 10;
                if (energy > 100)
                {
                    energy = 100;
                }
            }
        }
        playerAccVec = Vector3.zero;

        if (Input.GetKey(KeyCode.W))
        {
            // The camera sits at angle cameraY around the player, so cameraY + 180 points away
            // from the camera (up the screen), S uses cameraY (toward the camera), D adds 90, and
            // A adds 270.
            float cy = cameraY + 180;
            if (cy > 360)
            {
                cy -= 360;
            }
            Vector3 dir = new Vector3(Mathf.Cos(cy / 360 * 3.14f * 2), 0, Mathf.Sin(cy / 360 * 3.14f * 2));
            if (!Physics.Raycast(new Ray(transform.position + new Vector3(0, 0.5f, 0), dir), out RaycastHit hitt, collisionChekcLength, layermask))
            {
                playerAccVec += dir;
                playerAccZ = Mathf.Lerp(playerAccZ, playerSpd * (run ? 1.8f : 1f), Time.deltaTime * playerAcc);
            }
            else
            {
                playerAccZ = 0;
            }
        }
        else if (Input.GetKey(KeyCode.S))
        {

            float cy = cameraY;
            Vector3 dir = new Vector3(Mathf.Cos(cy / 360 * 3.14f * 2), 0, Mathf.Sin(cy / 360 * 3.14f * 2));
            if (!Physics.Raycast(new Ray(transform.position + new Vector3(0, 0.5f, 0), dir), out RaycastHit hitt, collisionChekcLength, layermask))
            {
                playerAccVec += dir;
                playerAccZ = Mathf.Lerp(playerAccZ, -playerSpd * (run ? 1.8f : 1f), Time.deltaTime * playerAcc);
            }
            else
            {
                playerAccZ = 0;
            }
        }
        else
        {
            if (playerAccZ > 0)
            {
                playerAccZ -= Time.deltaTime * playerAcc;
                if (playerAccZ < 0)
                {
                    playerAccZ = 0;
                }
            }
            else if (playerAccZ < 0)
            {
                playerAccZ += Time.deltaTime * playerAcc;
                if (playerAccZ > 0)
                {
                    playerAccZ = 0;
                }
            }
        }
        if (Input.GetKey(KeyCode.D))
        {
            float cy = cameraY + 90;
            if (cy > 360)
            {
                cy -= 360;
            }

            Vector3 dir = new Vector3(Mathf.Cos(cy / 360 * 3.14f * 2), 0, Mathf.Sin(cy / 360 * 3.14f * 2));
            if (!Physics.Raycast(new Ray(transform.position + new Vector3(0, 0.5f, 0), dir), out RaycastHit hitt, collisionChekcLength, layermask))
            {
                playerAccVec += dir;
                playerAccX = Mathf.Lerp(playerAccX, playerSpd * (run ? 1.8f : 1f), Time.deltaTime * playerAcc);
            }
            else
            {
                playerAccX = 0;
            }
        }
        else if (Input.GetKey(KeyCode.A))
        {
            float cy = cameraY + 270;
            if (cy > 360)
            {
                cy -= 360;
            }
            Vector3 dir = new Vector3(Mathf.Cos(cy / 360 * 3.14f * 2), 0, Mathf.Sin(cy / 360 * 3.14f * 2));
            if (!Physics.Raycast(new Ray(transform.position + new Vector3(0, 0.5f, 0), dir), out RaycastHit hitt, collisionChekcLength, layermask))
            {
                playerAccVec += dir;
                playerAccX = Mathf.Lerp(playerAccX, -playerSpd * (run ? 1.8f : 1f), Time.deltaTime * playerAcc);
            }
            else
            {
                playerAccX = 0;
            }
        }
        else
        {
            if (playerAccX > 0)
            {
                playerAccX -= Time.deltaTime * playerAcc;
                if (playerAccX < 0)
                {
                    playerAccX = 0;
                }
            }
            else if (playerAccX < 0)
            {
                playerAccX += Time.deltaTime * playerAcc;
                if (playerAccX > 0)
                {
                    playerAccX = 0;
                }
            }
        }
        // Within 0.6 units of the current area's portal, a prompt shows every 10th frame and F
        // starts ChangeArea. Inside, the dock is also opened.
        if (!ChangeArea_On)
        {
            if (inside)
            {
                if (Vector3.Distance(transform.position, portal_in) < 0.6f)
                {
                    GameObject.Find("Maindock").GetComponent<Maindock>().OpenInstant();
                    if (Time.frameCount % 10 == 0)
                        sp_ctrl.CTRL.ShowCoInfo("<color=#0f0>Nyomj 'F' billentyűt az elhagyáshoz..</color>", 0.5f);
                    if (Input.GetKeyDown(KeyCode.F))
                    {
                        StartCoroutine(ChangeArea());
                    }
                }
            }
            else
            {
                if (Vector3.Distance(transform.position, portal_out) < 0.6f)
                {
                    if (Time.frameCount % 10 == 0)
                        sp_ctrl.CTRL.ShowCoInfo("<color=#0f0>Nyomj 'F' billentyűt a belépéshez..</color>", 0.5f);
                    if (Input.GetKeyDown(KeyCode.F))
                    {
                        StartCoroutine(ChangeArea());
                    }
                }
            }
        }

        float plx = playerAccX;
        float ply = playerAccZ;


        if (Mathf.Abs(plx) > 0 && Mathf.Abs(ply) > 0)
        {
            plx *= 0.75f;
            ply *= 0.75f;
        }
        // The displayed move eases toward the normalized input direction: half the gap per frame
        // on foot, but only 2% with the jetpack, so jetpack travel drifts.
        playerAccMove = Vector3.Lerp(playerAccMove, playerAccVec.normalized, (JetPackOn ? 0.02f : 0.5f));

        if (JetPackOn)
        {
            // On the jetpack the body rises at 0.2 per second up to y = 1. JetPack freezes
            // Rigidbody Y, so position is changed directly.
            if (transform.position.y < 1)
            {
                transform.position += new Vector3(0f, Time.deltaTime * 0.2f);
            }
        }

        // Speed is playerSpd, × 1.8 when running; for example 1.6 inside becomes 2.88.
        transform.position += playerAccMove * Time.deltaTime * playerSpd * (run ? 1.8f : 1);

        if (Application.isEditor)
        {
            if (Input.GetKeyDown(KeyCode.Alpha9))
            {
                // Editor-only teleport to devspawn_1.
                transform.position = GameObject.Find("devspawn_1").transform.position;
            }
        }
    }

    void SetCamPos()
    {
        // Orbit offset: horizontal radius goes from 1.5 at pitch 0 to 0.2 at pitch 1, height from
        // 3 to 5. For example, cameraY 270 and pitch 1 give about (0, 5, -0.2), almost straight
        // above.
        CameraPosition= new Vector3(Mathf.Cos(cameraY /360* 3.14f * 2)*Mathf.Lerp(1.5f,0.2f,cameraPitch), Mathf.Lerp(3f, 5f, cameraPitch), Mathf.Sin(cameraY / 360 * 3.14f*2) * Mathf.Lerp(1.5f, 0.2f, cameraPitch));        
    }

   

    /// <summary>
    /// Runs after Update so the camera follows the position already moved this frame. Camera input
    /// is ignored in build, demolish and construction modes.
    /// </summary>
    private void LateUpdate()
    {
        Vector3 lookat1 = transform.position;
        Vector3 lookat2 = transform.position;
        if (!Globals.buildMode && !Globals.demolishMode && !sp_ctrl.ConstructionMode)
        {
            if (Input.GetKeyDown(KeyCode.E))
            {
                // E snaps up to a 45-degree step and then steps back one; Q snaps down and then
                // steps forward. For example, from 100, E gives 90 and Q gives 135.
                cameraY = Mathf.Ceil(cameraY / 45) * 45;
                cameraY -= 45;
                if (cameraY < 0)
                {
                    cameraY = 360 + cameraY;
                }
                SetCamPos();
            } 
            else if (Input.GetKeyDown(KeyCode.Q))
            {
                cameraY = Mathf.Floor(cameraY / 45f) * 45;
                cameraY += 45;
                if (cameraY > 360)
                {
                    cameraY -= 360;
                }
                SetCamPos();
            }
            else if (Input.GetKey(KeyCode.LeftControl))
            {
                cameraY -= Input.GetAxis("Mouse X") * 2;
                if (cameraY < 0)
                {
                    cameraY = 360 + cameraY;
                }
                if (cameraY > 360)
                {
                    cameraY -= 360;
                }
                SetCamPos();
            }
            else if (Input.mouseScrollDelta.y != 0)
            {
                // Each scroll notch changes pitch by 0.05 within 0..1; scrolling up lowers it.
                cameraPitch -= Input.mouseScrollDelta.y * 0.05f;
                if (cameraPitch < 0)
                {
                    cameraPitch = 0;
                }
                if (cameraPitch>1)
                {
                    cameraPitch = 1;
                }
                SetCamPos();
            }


            // The cursor is locked and hidden only while Ctrl is held for mouse orbiting.
            if (Input.GetKeyDown(KeyCode.LeftControl))
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            } 
            else if (Input.GetKeyUp(KeyCode.LeftControl))
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }
        #region camera locate
        if (Globals.InteractiveGo == null)
        {
            // CameraPosition is still zero before the first SetCamPos, so it is filled on demand.
            if (CameraPosition == Vector3.zero)
            {
                SetCamPos();
            }
            Camera.main.transform.position = transform.position + CameraPosition;

            if (quake > 0)
            {
                quake -= Time.deltaTime;

                // Shake moves the look point up to 0.06 on x and z, scaled by min(quake, 1). It is
                // skipped on the jetpack.
                if (!JetPackOn)
                {
                    float xx = Random.Range(-0.06f, 0.06f) * (quake > 1 ? 1 : quake);
                    float zz = Random.Range(-0.06f, 0.06f) * (quake > 1 ? 1 : quake);
                    lookat1.x += xx;
                    lookat1.z += zz;
                    lookat2.x += xx;
                    lookat2.z += zz;
                }
            }

            Camera.main.transform.LookAt(lookat2);
        }
        #endregion
    }

    /// <summary>
    /// Turning on freezes Rigidbody Y, starts the thrust particles, disables the in-space depth of
    /// field and stops running. Turning off reverses these changes. The depth-of-field override is
    /// fetched lazily on first call.
    /// </summary>
    public void JetPack(bool use)
    {
        if (InSpace_depth == null)
        {
            GameObject.Find("Lighting/Moon").transform.Find("InSpace").GetComponent<Volume>().profile.TryGet<DepthOfField>(out InSpace_depth);
        }
        if (JetPackOn && !use)
        {
            JetPackOn = false;
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
            JetPackEffect.enabled = false;
            playerAcc = 30;
            InSpace_depth.active = true;
        }
        else if (use)
        {
            JetPackOn = true;
            GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
            JetPackEffect.enabled = true;
            playerAcc = 5;
            InSpace_depth.active = false;
        }
        if (use)
        {
            run = false;
        }
    }

    public bool helmetOn = true;
    /// <summary>
    /// Only acts when the value changes. It switches the helmet, jetpack, head light, breath and
    /// space-ambient objects on with the helmet, and the walking object and hair on without it.
    /// </summary>
    public void UseHelmet(bool use)
    {
        if (helmetOn != use)
        {
            helmetOn = use;
            transform.Find("walking").gameObject.SetActive(!helmetOn);
            transform.Find("human/jetpack").gameObject.SetActive(helmetOn);
            transform.Find("Head/human_head/helmet").gameObject.SetActive(helmetOn);
            transform.Find("Head/human_head/helmet_glass").gameObject.SetActive(helmetOn);
            transform.Find("Head/human_head/hair_1").gameObject.SetActive(!helmetOn);
            transform.Find("Head/inlight").gameObject.SetActive(helmetOn);
            transform.Find("Head/Helmetlamp").gameObject.SetActive(helmetOn);
            transform.Find("breath").gameObject.SetActive(helmetOn);
            transform.Find("space_ambient").gameObject.SetActive(helmetOn);
            transform.Find("leds").gameObject.SetActive(use);
        }
    }

    /// <summary>
    /// Blends fully to the first snapshot in space or to the second otherwise, over 1 second.
    /// audioSnapshots needs at least two entries to match the two weights.
    /// </summary>
    void ChangeAudioMixer(bool inSpace)
    {
        float[] snapshotWeights = new float[2];
        if (inSpace)
        {
            snapshotWeights[0] = 1.0f;
            snapshotWeights[1] = 0.0f;
        }
        else
        {
            snapshotWeights[0] = 0.0f;
            snapshotWeights[1] = 1.0f;
        }
        audioMixer.TransitionToSnapshots(audioSnapshots, snapshotWeights, 1.0f);
    }

    /// <summary>
    /// True while ChangeArea runs. It blocks another portal trigger, pauses the oxygen refill and
    /// holds the low-oxygen fade.
    /// </summary>
    bool ChangeArea_On = false;

    /// <summary>
    /// Fades to black over 1 second, teleports to the other portal, flips inside, applies the
    /// lighting, jetpack and helmet for the new area (both on outside), then fades back in and
    /// returns control.
    /// </summary>
    IEnumerator ChangeArea()
    {
        ChangeArea_On = true;
        canControl = false;
        CanvasGroup cg = Globals.GetCanvas("Black").GetComponent<CanvasGroup>();
        cg.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = (inside ? "Leave.." : "Enter..");
        float lerp = 0;
        while (lerp < 1)
        {
            lerp += Time.deltaTime;
            if (lerp > 1) lerp = 1;
            cg.alpha = lerp;
            yield return null;
        }
        if (inside)
        {
            transform.position = portal_out;
        }
        else
        {
            transform.position = portal_in;
        }
        inside = !inside;
        InsideOutsideParams();
        JetPack(!inside);
        UseHelmet(!inside);
        while (lerp > 0)
        {
            lerp -= Time.deltaTime;
            if (lerp < 0) lerp = 0;
            cg.alpha = lerp;
            yield return null;
        }
        canControl = true;
        ChangeArea_On = false;
    }

    /// <summary>
    /// The station exterior is shown only outside, and the inside light blockers and ambient light
    /// only inside.
    /// </summary>
    public void InsideOutsideParams()
    {
        StationBody.SetActive(!inside);
        GameObject.Find("PlacementTest").transform.Find("light_blocker1").gameObject.SetActive(inside);
        GameObject.Find("PlacementTest").transform.Find("light_blocker2").gameObject.SetActive(inside);
        transform.Find("AmbientLight").gameObject.SetActive(inside);
        GameObject.Find("Lighting/Moon").transform.Find("InSpace").gameObject.SetActive(!inside);
    }

    private void OnTriggerEnter(Collider other)
    {
    }

    /// <summary>
    /// Each hit by an object named Microstone adds 3 seconds of injury and sets the effect to full
    /// at once, so repeated hits stack.
    /// </summary>
    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.name=="Microstone")
        {
            Injured+=3;
            Volume_Injure.weight = 1;
        }
    }
}
