/*
 * Runs the station computer screen in Unity with TextMeshPro. Start caches the five menu panels
 * and their titles. Update refreshes the statistics and ship-call panels once a second, while
 * DrawMap redraws the station floor map on its own one-second timer. RefreshPowerData recomputes
 * energy supply and demand every five ticks, or when the computer is opened or closed; overuse
 * schedules a station power-off and drives the PowerSwitch gauge and its blinking alert coroutine.
 * Clicked receives button presses and dispatches on the pressed object's name to switch menus,
 * toggle station config, call ships or buy from the trader kiosk.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ComputerInterface : MonoBehaviour
{
    /// <summary>
    /// Child panel names under Computer; index i here pairs with titles[i] and with the number that
    /// follows "com_menu" in a menu button's name, so the two lists must stay parallel.
    /// </summary>
    private List<string> menus = new List<string>();
    private List<string> titles = new List<string>();
    /// <summary>
    /// Starts at 3, so the first once-a-second refresh comes three seconds after load; afterwards
    /// it is reset to 1.
    /// </summary>
    private float updateTimer = 3f;
    /// <summary>
    /// Canister air sum recorded at the previous ten-tick checkpoint; -1 means no sample yet, so
    /// the first checkpoint only records a baseline and shows no rate.
    /// </summary>
    private int pressure10s = -1;
    /// <summary>
    /// One-second ticks left until the next air sample; it is reset to 9, so a sample is taken on
    /// every tenth tick.
    /// </summary>
    private int pressure10sTimer;
    private GameObject Computer;
    private sp_ctrl ctrl;
    private RawImage mapImage, unitsImage;
    /// <summary>
    /// Seconds left on a 30 s cooldown shared by the critical-air and critical-energy news alerts,
    /// so one alert also holds back the other.
    /// </summary>
    private float lastAlert;
    /// <summary>
    /// Set by a successful ship call; keeps the call buttons from being re-enabled until ship 0
    /// reports state 7 or higher.
    /// </summary>
    private bool callshipDone;
    /// <summary>
    /// Seconds during which Update leaves the ship-call info text alone, so a message written by
    /// Clicked stays visible.
    /// </summary>
    private float callshipMsg;
    /// <summary>
    /// Computer's active state as last seen by Update; DrawMap draws only while it is true, and any
    /// change forces a power refresh.
    /// </summary>
    private bool computerActive;
    /// <summary>
    /// Ticks left until RefreshPowerData is forced to run again.
    /// </summary>
    private int energyUsageRefresh;
    private float drawMapTimer;

    /// <summary>
    /// Capacity from docked energy pods and demand from powered consumers, both rebuilt by
    /// RefreshPowerData and shown by Update.
    /// </summary>
    private int maxenergy;
    private int energyusage;
    /// <summary>
    /// Last ratio given to RefreshPowerSwitch, before clamping; a repeat of the same value skips
    /// the work. It starts at 0, so an initial call with 0 changes nothing.
    /// </summary>
    private float lastEnergyPercentage;
    /// <summary>
    /// Handle of the running blink coroutine, or null; it ensures only one blink runs at a time.
    /// </summary>
    private Coroutine _PowerSwitchAlert;

    public GameObject KioskList;
    /// <summary>
    /// Items offered at the kiosk; each must carry an ItemType, which supplies its price and name.
    /// </summary>
    public List<GameObject> KioskTradeList = new List<GameObject>();
    /// <summary>
    /// Index into KioskTradeList of the selected item, or -1; its UI row is child index + 1,
    /// because child 0 is the hidden item_def template.
    /// </summary>
    private int KioskSelectedId = -1;

    void Start()
    {
        menus.Add("Bar_0");
        titles.Add("Állomás vezérlő");
        menus.Add("Bar_1");
        titles.Add("Állomás konfig");
        menus.Add("Bar_2");
        titles.Add("Statisztika");
        menus.Add("Bar_3");
        titles.Add("Hajó hívás");
        menus.Add("Bar_4");
        titles.Add("Állomás térkép");

        // Found once by name and cached; every panel lookup below goes through this object.
        Computer = GameObject.Find("Canvas").transform.Find("Computer").gameObject;
        mapImage = Computer.transform.Find("Bar_4/bg/map").GetComponent<RawImage>();
        unitsImage = Computer.transform.Find("Bar_4/bg/map_units").GetComponent<RawImage>();
        // The sp_ctrl on the same GameObject supplies air canisters, energy pods, walkable floor
        // count and news display.
        ctrl = this.GetComponent<sp_ctrl>();
    }
    /// <summary>
    /// For each of the three call buttons, the CanvasGroup is switched on exactly when the button
    /// is made non-interactive.
    /// </summary>
    private void SetCallshipButtons(bool enable)
    {
        Computer.transform.Find("Bar_3/bg/callship_passenger").GetComponent<Button>().interactable = enable;
        Computer.transform.Find("Bar_3/bg/callship_passenger").GetComponent<CanvasGroup>().enabled = !enable;
        Computer.transform.Find("Bar_3/bg/callship_trader").GetComponent<Button>().interactable = enable;
        Computer.transform.Find("Bar_3/bg/callship_trader").GetComponent<CanvasGroup>().enabled = !enable;
        Computer.transform.Find("Bar_3/bg/callship_tanker").GetComponent<Button>().interactable = enable;
        Computer.transform.Find("Bar_3/bg/callship_tanker").GetComponent<CanvasGroup>().enabled = !enable;
    }
    void Update()
    {
        // Called every frame, but DrawMap throttles itself with its own timer.
        DrawMap();

        if (lastAlert > 0)
            lastAlert -= Time.deltaTime;
        if (callshipMsg > 0)
            callshipMsg -= Time.deltaTime;

        //UPDATE 1 SEC
        if (updateTimer > 0)
            updateTimer -= Time.deltaTime;
        else
        {
            // Everything below runs at most once per second.
            updateTimer = 1f;

            // Ship 0 reaching state 7 clears the post-call lock, so the dock status branch below
            // can re-enable the buttons.
            if (callshipDone && sp_ctrl.Global_Ships[0].scr.state >= 7)
                callshipDone = false;

            if (energyUsageRefresh > 0)
                energyUsageRefresh--;

            // energyUsageRefresh starts at 0, so the first tick refreshes and sets it to 5; it is
            // then decremented by one per tick and hits 0 again five ticks later, giving a power
            // refresh every five seconds plus one each time the computer opens or closes.
            if(computerActive != Computer.activeSelf || energyUsageRefresh == 0)
            {
                energyUsageRefresh = 5;
                computerActive = Computer.activeSelf;
                RefreshPowerData();
            }

            // Skipped while callshipMsg is still running, so a result message from Clicked isn't
            // overwritten.
            if (Computer.activeSelf && callshipMsg <= 0)
            {
                if (sp_ctrl.Global_Ships.Count < 1 || sp_ctrl.Global_Ships.Count == 0)
                {
                    Computer.transform.Find("Bar_3/bg/info").GetComponent<TextMeshProUGUI>().text = "Hívás funkció nem elérhető!";
                    Computer.transform.Find("Bar_3/bg/info").GetComponent<TextMeshProUGUI>().color = Color.red;
                    SetCallshipButtons(false);
                }
                else if(callshipDone == false)
                {
                    // A state below 2 counts as a free dock; Clicked uses the same threshold to
                    // allow a call.
                    if (sp_ctrl.Global_Ships[0].scr.state < 2)
                    {
                        Computer.transform.Find("Bar_3/bg/info").GetComponent<TextMeshProUGUI>().text = "A dokk nincs lefoglalva";
                        Computer.transform.Find("Bar_3/bg/info").GetComponent<TextMeshProUGUI>().color = Color.green;
                        SetCallshipButtons(true);
                    }
                    else
                    {
                        Computer.transform.Find("Bar_3/bg/info").GetComponent<TextMeshProUGUI>().text = "A dokkot egy hajó lefoglalja";
                        Computer.transform.Find("Bar_3/bg/info").GetComponent<TextMeshProUGUI>().color = new Color(1, 0.5f, 0);
                        SetCallshipButtons(false);
                    }
                }
            }

            int airsum = 0, airmax = 0;

            for (int i = 0; i < ctrl.AirCanisters.Count; i++)
            {
                // A canister counts if its tag isn't "Item", or if its InDock value is 2.
                if (!ctrl.AirCanisters[i].CompareTag("Item") || ctrl.AirCanisters[i].Properties.InDock == 2)
                {
                    airsum += ctrl.AirCanisters[i].Properties.AirPressure;
                    airmax += ctrl.AirCanisters[i].Properties.MaxAirPressure;
                }
            }

            // Percentage floored to a whole number; for example, 450 of 600 gives floor(75.0) =
            // 75.
            float p = Mathf.Floor((float)airsum / (float)airmax * 100);

            string s;
            // With no capacity the text shows 0 % instead of p.
            if (airmax > 0)
                s = airsum.ToString() + " / " + airmax.ToString() + "\r\n(" + p.ToString() + " %)";
            else
                s = airsum.ToString() + " / " + airmax.ToString() + "\r\n(0 %)";

            Computer.transform.Find("Bar_2/bg/info_airpressure/Value").GetComponent<TextMeshProUGUI>().text = s;
            // Above 60 is green, above 40 yellow, above 20 orange, otherwise red; exactly 60 is
            // therefore yellow.
            if (p > 60f)
                Computer.transform.Find("Bar_2/bg/info_airpressure/Value").GetComponent<TextMeshProUGUI>().color = Color.green;
            else if (p > 40f)
                Computer.transform.Find("Bar_2/bg/info_airpressure/Value").GetComponent<TextMeshProUGUI>().color = Color.yellow;
            else if (p > 20f)
                Computer.transform.Find("Bar_2/bg/info_airpressure/Value").GetComponent<TextMeshProUGUI>().color = new Color(1, 0.5f, 0);
            else
                Computer.transform.Find("Bar_2/bg/info_airpressure/Value").GetComponent<TextMeshProUGUI>().color = Color.red;

            // Average air pressure per walkable floor tile, floored to one decimal; for example,
            // 270 over 100 tiles gives 2.7.
            p = Mathf.Floor(ctrl.TotalAirPressure / ctrl.walkableFloor * 10) / 10;

            // An average of 3 counts as 100 %: 2.7 / 3 × 100 = 90. The result is clamped to 0–100
            // before the coloured text is picked.
            p = Mathf.Floor(p / 3f * 100);
            if (p > 100) p = 100;
            if (p < 0) p = 0;
            if (p >= 80)
                s = "Állomás átlag O<sup>2</sup> szint: <color=#0f0>" + p.ToString() + " %</color>";
            else if (p >= 60)
                s = "Állomás átlag O<sup>2</sup> szint: <color=#ff0>" + p.ToString() + " %</color>";
            else if (p >= 40)
                s = "Állomás átlag O<sup>2</sup> szint: <color=#fa0>" + p.ToString() + " %</color>";
            else
                s = "Állomás átlag O<sup>2</sup> szint: <color=#f00>" + p.ToString() + " %</color>";
            Computer.transform.Find("Bar_2/bg/info_stationair/Value").GetComponent<TextMeshProUGUI>().text = s;

            // With no canister air, sampling is skipped entirely, so the timer and the stored
            // baseline stay as they were.
            if (airsum == 0)
            {
                Computer.transform.Find("Bar_2/bg/info_airusage/Value").GetComponent<TextMeshProUGUI>().text = "-";
                Computer.transform.Find("Bar_2/bg/info_airusage/Value").GetComponent<TextMeshProUGUI>().color = Color.red;
            }
            else
            {
                // The rate is computed only on the tick where the timer has reached 0.
                if(pressure10sTimer > 0)
                    pressure10sTimer--;
                else
                {
                    if (pressure10s > -1)
                    {
                        // Change over the ten-second window, multiplied by 6 to give a per-minute
                        // rate; for example, 500 then 480 gives -20 × 6 = -120.
                        p = (airsum - pressure10s) * 6;

                        bool isIncreasing = false;

                        if (p > 0) isIncreasing = true;

                        float flr = 0, min = 0;

                        s = p.ToString() + " / perc";

                        if (isIncreasing)
                        {
                            Computer.transform.Find("Bar_2/bg/info_airusage/Value").GetComponent<TextMeshProUGUI>().color = Color.green;
                            s += "\r\n(A nyomás emelkedik)";
                        }
                        else
                        {
                            // When pressure is not rising and the vents are off, the whole rate
                            // text is replaced by the switched-off notice.
                            if (!sp_ctrl.StationConfig.station_airvents)
                                s = "<color=#f00>(Kikapcsolva)</color>";
                            else
                            {
                                if (p != 0)
                                { 
                                    // Time until empty: air left divided by the per-minute drop
                                    // gives minutes, times 60 gives seconds, then split into
                                    // minutes and seconds. For example, 480 / 120 = 4 min, so 240
                                    // s becomes 4 and 0.
                                    flr = Mathf.Floor((airsum / Mathf.Abs(p)) * 60);
                                    min = Mathf.Floor(flr / 60);
                                    flr = flr - (min * 60);

                                    s += "\r\n" + min.ToString() + " p " + flr.ToString() + " mp";
                                }
                                //KRITIKUS NYOMÁS
                                if (min <= 1 && p != 0)
                                {
                                    // Reached when under two whole minutes remain (min ≤ 1) and
                                    // the rate is non-zero; a steady rate of 0 keeps min at 0 but
                                    // skips this branch. The news alert also needs the shared
                                    // cooldown to have expired.
                                    if (lastAlert <= 0 && airmax > 0)
                                    {
                                        lastAlert = 30f;
                                        ctrl.ShowNews("!! Kritikus légnyomás !!#important", true);
                                    }
                                    Computer.transform.Find("Bar_2/bg/info_airusage/Value").GetComponent<TextMeshProUGUI>().color = Color.red;
                                }
                                else
                                    Computer.transform.Find("Bar_2/bg/info_airusage/Value").GetComponent<TextMeshProUGUI>().color = Color.green;
                            }
                        }
                        Computer.transform.Find("Bar_2/bg/info_airusage/Value").GetComponent<TextMeshProUGUI>().text = s;
                    }
                    
                    // This sample becomes the baseline for the next rate, ten ticks later.
                    pressure10s = airsum;
                    pressure10sTimer = 9;
                }
            }

            float usageper = 0;

            // Demand with no capacity counts as fully used (1); no demand counts as 0. For
            // example, 60 of 100 gives 0.6, which is yellow; above 0.8 is red.
            if (energyusage > 0)
            {
                if (maxenergy > 0)
                {
                    usageper = (float)energyusage / maxenergy;
                }
                else
                    usageper = 1;
            }
            else
                usageper = 0;

            if (usageper > 0.8f)
                s = "Energia: <color=#f00>" + energyusage.ToString() + "/" + maxenergy.ToString() + " kW</color>";
            else if (usageper > 0.5f)
                s = "Energia: <color=#ff0>" + energyusage.ToString() + "/" + maxenergy.ToString() + " kW</color>";
            else
                s = "Energia: <color=#0f0>" + energyusage.ToString() + "/" + maxenergy.ToString() + " kW</color>";
            Computer.transform.Find("Bar_2/bg/info_energy/Value").GetComponent<TextMeshProUGUI>().text = s;
        }
    }

    private void DrawMap()
    {
        // drawMapTimer is reset only after a draw, so while the computer is closed it stays at or
        // below 0, and drawing resumes on the first frame after Update sees the computer open.
        if (drawMapTimer > 0)
            drawMapTimer -= Time.deltaTime;
        else
        {
            if (computerActive)
            {
                drawMapTimer = 1f;

                // A 30×30 cell grid drawn at 5 px per cell fills the 150×150 texture. Cell codes
                // are 0 empty, 1 floor, 2 wall or window, 3 door.
                int[,] lut = new int[30, 30];
                int pxSize = 5;
                // A new texture is made every second while the computer is open; the old one is
                // destroyed when the new one replaces it on the image.
                Texture2D texture = new Texture2D(150, 150);
                // Shifts world x and z by half the structure grid size; for example, a size of 30
                // gives 15, mapping world -15..14 onto cells 0..29.
                int baseo = sp_ctrl.CTRL.StructuresSize / 2;

                Vector3Int po;
                Buildable b;
                int id;
                foreach (GameObject go in sp_ctrl.Global_Objects)
                {
                    po = Vector3Int.RoundToInt(go.transform.position);

                    po = new Vector3Int(po.x + baseo, po.y, po.z + baseo);

                    // Only ground-level pieces (rounded y of 0) appear on the map.
                    if (po.y == 0)
                    {
                        b = go.GetComponent<Buildable>();
                        if (b)
                        {
                            if (b.Item == "Floor")
                                id = 1;
                            else if (b.Item == "Wall" || b.Item == "Window")
                                id = 2;
                            else if (b.Item == "Door")
                                id = 3;
                            else
                                id = 0;

                            if (id > 0)
                            {
                                // A higher code overwrites a lower one, so a door standing on a
                                // floor cell is drawn as a door.
                                if (lut[po.x, po.z] < id)
                                {
                                    lut[po.x, po.z] = id;

                                    // Three-wide pieces also mark the two neighbouring cells:
                                    // along x when the yaw is exactly 0 or 180 degrees, along z
                                    // otherwise.
                                    if (b.Size.x == 3)
                                    {
                                        if(go.transform.eulerAngles.y == 0 || go.transform.eulerAngles.y == 180)
                                        {
                                            if (lut[po.x - 1, po.z] < id) lut[po.x - 1, po.z] = id;
                                            if (lut[po.x + 1, po.z] < id) lut[po.x + 1, po.z] = id;
                                        }
                                        else
                                        {
                                            if (lut[po.x, po.z - 1] < id) lut[po.x, po.z - 1] = id;
                                            if (lut[po.x, po.z + 1] < id) lut[po.x, po.z + 1] = id;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                Color[] cols1 = new Color[100];
                for (int i = 0; i < cols1.Length; i++) { cols1[i] = Color.gray; }
                Color[] cols2 = new Color[100];
                for (int i = 0; i < cols2.Length; i++) { cols2[i] = new Color(0.2f, 0.2f, 0.2f); }
                Color[] cols3 = new Color[100];
                for (int i = 0; i < cols3.Length; i++) { cols3[i] = new Color(0, 0.5f, 0); }
                Color[] cols4 = new Color[100];
                for (int i = 0; i < cols4.Length; i++) { cols4[i] = Color.black; }

                Color[] cols = new Color[300];
                for (int i = 0; i < cols.Length; i++)
                {
                    cols[i] = Color.blue;
                }
                int x, y;

                for (y = 0; y < 30; y++)
                {
                    for (x = 0; x < 30; x++)
                    {
                        // The grid's second index (world z) becomes the texture row; texture rows
                        // count up from the bottom edge.
                        if (lut[x, y] == 1)
                            texture.SetPixels(x * pxSize, y * pxSize, pxSize, pxSize, cols1);
                        else if (lut[x, y] == 2)
                            texture.SetPixels(x * pxSize, y * pxSize, pxSize, pxSize, cols2);
                        else if (lut[x, y] == 3)
                            texture.SetPixels(x * pxSize, y * pxSize, pxSize, pxSize, cols3);
                        else
                            texture.SetPixels(x * pxSize, y * pxSize, pxSize, pxSize, cols4);
                    }
                }

                Vector3 unitPos;
                foreach (GameObject go in sp_ctrl.Global_Units)
                {
                    // Units are offset by half a cell before scaling by 5; for example, world (0,
                    // 0, 0) with an offset of 15 becomes 15.5 × 5 = 77.5, which rounds to pixel
                    // 78.
                    unitPos = go.transform.position + new Vector3(baseo + 0.5f, 0, baseo + 0.5f);
                    // Only units within 0.2 of the ground get a single pixel: yellow for the
                    // object named "Player", white for the rest.
                    if (Mathf.Abs(unitPos.y - 0) < 0.2f)
                        texture.SetPixel(Mathf.RoundToInt(unitPos.x * pxSize), Mathf.RoundToInt(unitPos.z * pxSize), go.name == "Player" ? Color.yellow : Color.white);
                }

                // Apply uploads the pixel changes; point filtering keeps the cells as sharp
                // squares when the image is scaled.
                texture.Apply();
                texture.filterMode = FilterMode.Point;
                // The previous map texture is destroyed as it is replaced, so a new texture every
                // second doesn't pile up.
                Destroy(mapImage.texture);
                mapImage.texture = texture;
            }
        }
    }
    /// <summary>
    /// Rebuilds capacity and demand, then updates the PowerSwitch gauge and may schedule a
    /// station-wide power-off.
    /// </summary>
    public void RefreshPowerData()
    {
        maxenergy = 0;
        // Only pods whose InDock is 2 add to capacity.
        for(int i = 0; i < ctrl.EnergyPods.Count; i++)
        {
            if(ctrl.EnergyPods[i].Properties.InDock == 2)
                maxenergy += ctrl.EnergyPods[i].Properties.Energy;
        }

        energyusage = 0;

        Buildable b;
        ItemType it;
        for (int i = 0; i < sp_ctrl.Global_Objects.Count; i++)
        {
            // Skips entries whose objects have been destroyed.
            if (sp_ctrl.Global_Objects[i])
            {
                b = sp_ctrl.Global_Objects[i].GetComponent<Buildable>();
                it = sp_ctrl.Global_Objects[i].GetComponent<ItemType>();
                
                if (b && b.Properties.EnergyUsage > 0)
                {
                    // A consumer without an ItemType always counts; one with an ItemType counts
                    // only while both Active and PowerOn are set.
                    if(!it || (it.Active && it.PowerOn))
                        energyusage += b.Properties.EnergyUsage;
                }
            }
        }

        // For example, 95 against 100 gives 0.95: the gauge update and the critical alert. 110
        // against 100 gives 1.1, which also shows a warning and turns the station off after one
        // second. While demand stays over capacity, each five-second refresh repeats this.
        if (energyusage > 0 && maxenergy > 0)
        {
            float usageRatio = (float)energyusage / (float)maxenergy;
            RefreshPowerSwitch(usageRatio);
            if (lastAlert <= 0 && usageRatio >= 0.9f)
            {
                lastAlert = 30f;
                ctrl.ShowNews("!! Kritikus energia használat !!#important", true);
            }
            if (usageRatio > 1)
            {
                StartCoroutine(TurnOffPower());
                sp_ctrl.CTRL.ShowCoInfo("<color=#f00>Nincs elég energia!</color>", 3f);
            }
        }
        else if (maxenergy == 0)
        {
            // With no docked capacity, the gauge is shown full and power is cut, but only while
            // the station grid is on.
            if (sp_ctrl.CTRL.PowerGrid)
            {
                RefreshPowerSwitch(1);
                sp_ctrl.CTRL.ShowCoInfo("<color=#f00>Nincs használható energia cella!</color>", 3f);
                StartCoroutine(TurnOffPower());
            }
        }
        else if (energyusage == 0)
        {
            // Reached only when there is capacity but no demand; the switch gauge still shows its
            // 0.1 minimum.
            RefreshPowerSwitch(0);
        }
    }
    /// <summary>
    /// Waits one second before turning the whole station power off.
    /// </summary>
    IEnumerator TurnOffPower()
    {
        yield return new WaitForSeconds(1);
        sp_ctrl.CTRL.StationPower(false);
    }
    /// <summary>
    /// Goes through rooms in list order and switches off every consumer, light or usable item in
    /// each room's grid cells at the room's starting height. It waits 0.2 s after each room and
    /// stops after the room at which the running total reaches energyshut.
    /// </summary>
    IEnumerator TurnOffRooms(int energyshut)
    {
        yield return new WaitForSeconds(1);

        Debug.Log("Energy to shut down: " + energyshut);

        Buildable b;
        ItemType it;
        GameObject go;
        int total = 0;

        if (sp_ctrl.Global_Rooms.Count > 0)
        {
            for (int id = 0; id < sp_ctrl.Global_Rooms.Count; id++)
            {
                sp_ctrl.RoomsData rd = sp_ctrl.Global_Rooms[id];

                for (int sndx = 0; sndx < rd.grid.Count; sndx++)
                {
                    foreach (GameObject gi in sp_ctrl.CTRL.StructureList[rd.grid[sndx].x, (int)rd.init.y, rd.grid[sndx].y])
                    {
                        b = gi.GetComponent<Buildable>();
                        it = gi.GetComponent<ItemType>();
                        go = gi;
                        b = go.GetComponent<Buildable>();
                        // Only objects that use energy, have a light, or carry a usable ItemType
                        // are switched off.
                        if ((b && (b.Properties.EnergyUsage > 0 || b.Properties.HaveLight)) || (it && it.Usable))
                        {
                            // Only Buildables that were powered add their usage to the recovered
                            // total.
                            if (b && b.PowerOn)
                            {
                                total += b.Properties.EnergyUsage;
                            }

                            // An ItemType's PowerOn takes precedence. Otherwise the Buildable is
                            // unpowered and its "canv" child is hidden.
                            if (it) it.PowerOn = false;
                            else if (b)
                            {
                                b.PowerOn = false;
                                // CAMERA SHUT OFF, IF ANY
                                Transform tr = go.transform.Find("canv");
                                if (tr) tr.gameObject.SetActive(false);
                            }
                        }
                    }
                }
                Debug.Log("Room " + rd.name + "[" + rd.id + "] power off, energy gained: " + total + " kW");
                yield return new WaitForSeconds(0.2f);
                // total accumulates across rooms, so the loop stops as soon as enough energy has
                // been freed in all.
                if (total >= energyshut)
                    break;
            }
        }
    }
    private void RefreshPowerSwitch(float percentage)
    {
        // The comparison uses the unclamped input; the clamping below affects only what is drawn.
        if(lastEnergyPercentage != percentage)
        {
            lastEnergyPercentage = percentage;
            // Only the first object named "PowerSwitch" is updated, because the loop breaks after
            // it.
            foreach (GameObject obj in sp_ctrl.Global_Objects)
            {
                if (obj.name == "PowerSwitch")
                {
                    Image img = obj.transform.Find("canv/usage").GetComponent<Image>();
                    // Clamped to 0.1–1 so the bar never appears empty; from 0.8 it is red and from
                    // 0.6 yellow.
                    if (percentage > 1) percentage = 1f;
                    if (percentage < 0.1f) percentage = 0.1f;
                    img.fillAmount = percentage;
                    if (percentage >= 0.8f)
                        img.color = Color.red;
                    else if (percentage >= 0.6f)
                        img.color = Color.yellow;
                    else
                        img.color = Color.green;

                    // At 0.9 or more the blink starts once; below that it stops, and the image is
                    // forced visible because it may have stopped while hidden.
                    if (percentage >= 0.9f)
                    {
                        if (_PowerSwitchAlert == null)
                            _PowerSwitchAlert = StartCoroutine(PowerSwitchAlert(img));
                    }
                    else
                    {
                        if (_PowerSwitchAlert != null)
                        {
                            StopCoroutine(_PowerSwitchAlert);
                            _PowerSwitchAlert = null;
                        }
                        img.enabled = true;
                    }
                    break;
                }
            }
        }
    }
    /// <summary>
    /// Toggles the image every second until stopped through _PowerSwitchAlert.
    /// </summary>
    IEnumerator PowerSwitchAlert(Image img)
    {
        while (true)
        {
            img.enabled = !img.enabled;
            yield return new WaitForSeconds(1);
        }
    }
    /// <summary>
    /// Rebuilds the kiosk rows from KioskTradeList and opens the kiosk. Child 0 is the item_def
    /// template and is kept. Destroy is deferred to the end of the frame, so from the next frame
    /// item i sits at child i + 1, as KioskItemSelected expects.
    /// </summary>
    public void ShowTraderKiosk()
    {
        //DESTROY OLD ITEMS IN LIST
        for (int i = 1; i < KioskList.transform.childCount; i++)
            Destroy(KioskList.transform.GetChild(i).gameObject);

        //CREATE NEW LIST
        for (int i = 0; i < KioskTradeList.Count; i++) 
        { 
            GameObject newObj = Instantiate(KioskList.transform.Find("item_def").gameObject);
            newObj.transform.SetParent(KioskList.transform);
            // The "item" name plus the index is parsed back by KioskItemSelected.
            newObj.name = "item" + i.ToString();
            newObj.transform.Find("price").GetComponent<TextMeshProUGUI>().text = KioskTradeList[i].GetComponent<ItemType>().Value.ToString() + " c";
            newObj.GetComponent<TextMeshProUGUI>().text = KioskTradeList[i].GetComponent<ItemType>().Item;
            newObj.SetActive(true);
        }

        // Buying stays disabled until a row is selected.
        sp_ctrl.CTRL.GetCanvas("TraderKiosk/kiosk_buy").GetComponent<Button>().interactable = false;
        KioskSelectedId = -1;

        //SHOW UP
        sp_ctrl.CTRL.GetCanvas("TraderKiosk").gameObject.SetActive(true);
    }

    public void KioskItemSelected(GameObject go)
    {
        int i = -1;
        // Drops the four-letter "item" prefix; for example, "item3" gives 3. A name whose
        // remainder isn't a number throws.
        i = int.Parse(go.name.Substring(4));
        // Clears the previous row's highlight, using the same +1 child offset as the new one.
        if(KioskSelectedId > -1)
            KioskList.transform.GetChild(KioskSelectedId + 1).transform.Find("selected").gameObject.SetActive(false);
        if(i > -1)
        {
            KioskSelectedId = i;
            KioskList.transform.GetChild(KioskSelectedId + 1).transform.Find("selected").gameObject.SetActive(true);

            sp_ctrl.CTRL.GetCanvas("TraderKiosk/kiosk_buy").GetComponent<Button>().interactable = true;
        }
    }

    /// <summary>
    /// Dispatches purely on the pressed object's name; exact names are tested before the "com_menu"
    /// and "callship_" prefixes.
    /// </summary>
    public void Clicked(GameObject by)
    {
        GameObject gp = by.transform.parent.parent.gameObject;
        if (by.name == "kiosk_close")
        {
            sp_ctrl.CTRL.GetCanvas("TraderKiosk").gameObject.SetActive(false);
        }
        else if (by.name == "kiosk_buy")
        {
            if (KioskSelectedId > -1)
            {
                ItemType it = KioskTradeList[KioskSelectedId].GetComponent<ItemType>();
                
                // Cash is compared with the item's Value and, if enough, reduced by it.
                if(sp_ctrl.CTRL.PlayerCash >= it.Value)
                {
                    GameObject go;

                    // Cash is taken before the purchase goes to the docked ship's trader.
                    sp_ctrl.CTRL.AddCash(-it.Value);

                    // The purchase goes to the Trader on the object of ship entry 1.
                    go = sp_ctrl.Global_Ships[1].go;

                    go.GetComponent<Trader>().BuyItem(it.Item);
                }
                else
                {
                    sp_ctrl.CTRL.ShowCoInfo("<color=#f00>Nincs elég pénzed!</color>", 3f);
                }
            }
        }
        else if (by.name == "com_close")
        {
            // Closing hands control back to the player and resets to the main panel, so the next
            // opening starts there.
            Computer.SetActive(false);
            ctrl.ControlEnabled = true;
            ctrl.ComputerShow = false;
            BackToMain();
        }
        else if(by.name == "com_back")
        {
            BackToMain();
        }
        else if(by.name.StartsWith("com_menu"))
        {
            // For example, "com_menu2" splits into "" and "2", giving panel 2; an index past the
            // titles list only logs an error.
            int ndx = int.Parse(by.name.Split("com_menu")[1]);
            if(titles.Count > ndx)
            {
                Computer.transform.Find("screen/Title").GetComponent<TextMeshProUGUI>().text = titles[ndx];
                for (int i = 0; i < menus.Count; i++)
                    Computer.transform.Find(menus[i]).gameObject.SetActive(i == ndx);
            }
            else
                Debug.LogError("Titles not found for " + by.name + " !");
        }
        else if (by.name == "com_gates")
        {
            // These toggles send the opposite of the current config flag as 0 or 1.
            ctrl.ChangeStationConfig("transport_enabled", sp_ctrl.StationConfig.transport_enabled ? 0 : 1);
        }
        else if (by.name == "com_nametable")
        {
            ctrl.ChangeStationConfig("station_title", sp_ctrl.StationConfig.station_title ? 0 : 1);
        }
        else if (by.name == "com_airvents")
        {
            ctrl.ChangeStationConfig("station_airvents", sp_ctrl.StationConfig.station_airvents ? 0 : 1);
        }
        else if(by.name.StartsWith("callship_"))
        {
            // Clears any held message; the part after "callship_" selects the ship type.
            callshipMsg = 0f;
            string[] argobj = by.name.Split("callship_");
            if (GameObject.Find("Shuttle"))
            {
                Trader sh = GameObject.Find("Shuttle").GetComponent<Trader>();
                // A call is accepted only while the Shuttle's state is below 2.
                if (sh.state < 2)
                {
                    if (argobj[1] == "passenger")
                        sh.callNow = Trader.ShipType.Passenger;
                    else if (argobj[1] == "trader")
                        sh.callNow = Trader.ShipType.Trader;
                    else if (argobj[1] == "tanker")
                    {
                        // A tanker needs an active pipe port; without one, the error is held for 5
                        // s and the method returns without locking the buttons.
                        if (!CheckPipePort())
                        {
                            callshipMsg = 5f;
                            Computer.transform.Find("Bar_3/bg/info").GetComponent<TextMeshProUGUI>().text = "Nincs csatlakozási pont az állomáson!";
                            Computer.transform.Find("Bar_3/bg/info").GetComponent<TextMeshProUGUI>().color = Color.red;
                            return;
                        }
                        else
                            sh.callNow = Trader.ShipType.Tanker;
                    }
                    Computer.transform.Find("Bar_3/bg/info").GetComponent<TextMeshProUGUI>().text = "Hajó hívása sikeres: " + sh.callNow.ToString() ;
                    Computer.transform.Find("Bar_3/bg/info").GetComponent<TextMeshProUGUI>().color = Color.green;
                    SetCallshipButtons(false);
                    // The lock holds until Update sees ship 0 reach state 7.
                    callshipDone = true;
                }
                else
                    GetComponent<sp_ctrl>().ShowCoInfo("<color=#fa0>Hajó jelenleg nem hívható!</color>", 5f);
            }
            else
                GetComponent<sp_ctrl>().ShowCoInfo("<color=#f00>Hajó hívása sikertelen!</color>", 5f);
        }
    }

    public bool CheckPipePort()
    {
        Buildable b;
        for (int i = 0; i < sp_ctrl.Global_Objects.Count; i++)
        {
            b = sp_ctrl.Global_Objects[i].GetComponent<Buildable>();
            // The first port with State 1 becomes the station's pipe port, which tankers use.
            if (b && b.Item == "PipePort" && b.Properties.State == 1f)
            {
                // Sets PipePort even when this is called only as a check; on failure it is left
                // unchanged.
                sp_ctrl.CTRL.PipePort = sp_ctrl.Global_Objects[i];
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shows panel 0 with its title and hides all the other panels.
    /// </summary>
    private void BackToMain()
    {
        Computer.transform.Find("screen/Title").GetComponent<TextMeshProUGUI>().text = titles[0];
        for (int i = 0; i < menus.Count; i++)
            Computer.transform.Find(menus[i]).gameObject.SetActive(i == 0);
    }
    /// <summary>
    /// The name comes without the "com_" prefix, matching buttons such as com_gates or
    /// com_airvents. Values above 0 show green with white text; other values show red with black
    /// text. A missing button only logs an error.
    /// </summary>
    public void ChangeConfig(string name, int value)
    {
        Transform tr = GameObject.Find("Canvas").transform.Find("Computer/Bar_1/bg/com_" + name);
        if (tr)
        {
            if (value > 0)
            {
                tr.GetComponent<Image>().color = Color.green;
                tr.Find("Text").GetComponent<TextMeshProUGUI>().color = Color.white;
                // The air usage text is reset here too, so it shows an evaluating or switched-off
                // state until Update's next ten-second sample.
                if (name == "airvents")
                {
                    Computer.transform.Find("Bar_2/bg/info_airusage/Value").GetComponent<TextMeshProUGUI>().text = "Kiértékelés..";
                    Computer.transform.Find("Bar_2/bg/info_airusage/Value").GetComponent<TextMeshProUGUI>().color = Color.green;
                }
            }
            else
            {
                tr.GetComponent<Image>().color = Color.red;
                tr.Find("Text").GetComponent<TextMeshProUGUI>().color = Color.black;
                if (name == "airvents")
                {
                    Computer.transform.Find("Bar_2/bg/info_airusage/Value").GetComponent<TextMeshProUGUI>().text = "(Kikapcsolva)";
                    Computer.transform.Find("Bar_2/bg/info_airusage/Value").GetComponent<TextMeshProUGUI>().color = Color.red;
                }
            }
        }
        else
            Debug.LogError("ChangeConfig not found:" + name);
    }
}
