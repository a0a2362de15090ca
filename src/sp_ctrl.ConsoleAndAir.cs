/*
 * Handles the developer console, the computer-screen button blink, the station's air simulation
 * and the radial command menu for the shared sp_ctrl controller. ConsoleCommand matches the input
 * field's text against fixed commands, acts on the game state and then flashes the field's outline
 * through ConsoleBlink. CalcAirPressure moves air between neighbouring cells of the AirPressure
 * grid on a timer, and CalcPlayerAirPressure reads the cell under the player to set the helmet,
 * gauge and freeze values. Both air methods rely on AirPressure, Structures, StructureWalls and
 * StructureDoor sharing the same cell indexing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class sp_ctrl : MonoBehaviour
{
    public void ConsoleCommand(GameObject go)
    {
        // Set only by a command that took effect, so ConsoleBlink can flash green for success and
        // red for everything else.
        bool done = false;
        TMP_InputField cinp = go.GetComponent<TMP_InputField>();

        // Commands taking an argument need the trailing space, so a bare "addcash" falls through
        // unmatched.
        if (cinp.text.StartsWith("addcash "))
        {
            string[] _p = cinp.text.Split(" ");
            int c = 0;

            // A non-numeric argument leaves c at 0, which the range check rejects; only 1 to 9999
            // is added.
            int.TryParse(_p[1], out c);

            if (c > 0 && c < 10000)
            {
                AddCash(c);
                done = true;
            }
        }

        else if (cinp.text.StartsWith("meteors "))
        {
            string[] _p = cinp.text.Split(" ");
            int c = 0;

            int.TryParse(_p[1], out c);

            // Refused while MeteorsOnTime is set; the count must be 1 to 59.
            if (c > 0 && c < 60 && MeteorsOnTime == false)
            {
                MeteorsLast = Time.realtimeSinceStartup;
                StartCoroutine(SendMicrometeors(c));

                done = true;
            }
        }

        else if (cinp.text.StartsWith("autobuild"))
        {
            dev_autobuild = true;
            done = true;
        }

        else if (cinp.text.StartsWith("devinfo"))
        {
            GetCanvas("DevInfo").SetActive(true);
            DontDestroyOnLoad(new GameObject { name = "devinfo" });

            done = true;
        }

        else if (cinp.text.StartsWith("additem ") && JetPackOn == false)
        {
            // The argument is a Resources path; only a GameObject prefab tagged Item is spawned.
            UnityEngine.Object tmp = Resources.Load(cinp.text.Split(" ")[1]);

            if (tmp != null)
            {
                if (tmp is GameObject && (tmp as GameObject).CompareTag("Item"))
                {
                    GameObject go_tmp = Instantiate(tmp) as GameObject;
                    go_tmp.name = tmp.name;
                    // Places the item one unit in front of the player and 0.1 up.
                    go_tmp.transform.position = PlayerObj.transform.position + PlayerObj.transform.forward + new Vector3(0f, 0.1f, 0f);

                    sp_ctrl.Global_Objects.Add(go_tmp);

                    done = true;
                }
            }
        }

        else if (cinp.text.StartsWith("timeset "))
        {
            string[] _p = cinp.text.Split(" ");

            // Both hour and minute are required; a part that fails to parse becomes 0, so "timeset
            // x 30" gives 0:30.
            if (_p.Length >= 3)
            {
                int.TryParse(_p[1], out Gametime_h);
                int.TryParse(_p[2], out Gametime_m);

                if (Gametime_h < 0) { Gametime_h = 0; }
                if (Gametime_h > 23) { Gametime_h = 23; }
                if (Gametime_m < 0) { Gametime_m = 0; }
                if (Gametime_m > 59) { Gametime_m = 59; }

                ChangeSunPosition();
                done = true;
            }
        }

        else if (cinp.text.StartsWith("callship "))
        {
            // Nine characters is the length of "callship ", leaving just the ship name.
            string shipType = cinp.text.Substring(9);
            Trader trader = GameObject.Find("Shuttle").GetComponent<Trader>();

            // A state of 2 or more refuses the call and shows a warning instead of marking
            // success.
            if (trader.state < 2)
            {
                if (shipType == "passenger")
                {
                    trader.callNow = Trader.ShipType.Passenger;
                    done = true;
                }
                else if (shipType == "trader")
                {
                    trader.callNow = Trader.ShipType.Trader;
                    done = true;
                }
                else if (shipType == "tanker")
                {
                    trader.callNow = Trader.ShipType.Tanker;
                    done = true;
                }
            }
            else
            {
                ShowCoInfo("<color=#fa0>Hajó jelenleg nem hívható!</color>", 5f);
            }
        }

        else if (cinp.text == "maxpressure")
        {
            for (int i = 0; i < AirCanisters.Count; i++)
            {
                if (AirCanisters[i] != null)
                {
                    AirCanisters[i].Properties.AirPressure = AirCanisters[i].Properties.MaxAirPressure;
                }
            }

            ShowCoInfo("<color=#f0a>Canisters refilled!</color>", 3f);
            done = true;
        }

        else if (cinp.text == "lightoff")
        {
            foreach (Light light in FindObjectsOfType<Light>())
            {
                light.gameObject.SetActive(false);
            }

            ShowCoInfo("<color=#f0a>Lights off!</color>", 3f);
            done = true;
        }

        else if (cinp.text == "shadow:low")
        {
            foreach (Light light in FindObjectsOfType<Light>())
            {
                light.shadowCustomResolution = 64;
            }

            ShowCoInfo("<color=#f0a>Shadow low!</color>", 3f);
            done = true;
        }

        else if (cinp.text == "sleepall")
        {
            // Starts at index 1, so the first unit in Global_Units is never touched.
            for (int i = 1; i < Global_Units.Count; i++)
            {
                NPC npc = Global_Units[i].GetComponent<NPC>();

                // Only lowers energy to 25; NPCs already at or below 25 keep their value.
                if (npc && npc.energy > 25)
                {
                    npc.energy = 25;
                }
            }

            ShowCoInfo("<color=#f0a>NPCs sent to sleep!</color>", 3f);
            done = true;
        }

        else if (cinp.text == "hiderooms")
        {
            for (int i = 0; i < Global_Objects.Count; i++)
            {
                if (Global_Objects[i].name == "Floor")
                {
                    // Each object named Floor is expected to have a child called room.
                    Global_Objects[i].transform.Find("room").gameObject.SetActive(false);
                }
            }

            ShowCoInfo("<color=#f0a>Floor/room hide!</color>", 3f);
            done = true;
        }

        else if (cinp.text.StartsWith("spawn ") && JetPackOn == false)
        {
            // Six characters is the length of "spawn ".
            string npctype = cinp.text.Substring(6);

            GameObject new_npc = Instantiate(Resources.Load("Units/NPC")) as GameObject;
            new_npc.transform.position = PlayerObj.transform.position + PlayerObj.transform.forward + new Vector3(0f, 0.1f, 0f);
            new_npc.name = "NPC";

            if (npctype == "passenger")
            {
                new_npc.GetComponent<NPC>().NPC_Type = NPC.NPC_Types.Passenger;
            }
            else if (npctype == "worker")
            {
                new_npc.GetComponent<NPC>().NPC_Type = NPC.NPC_Types.Worker;
            }
            else if (npctype == "officeworker")
            {
                new_npc.GetComponent<NPC>().NPC_Type = NPC.NPC_Types.OfficeWorker;
            }
            else
            {
                // An unknown NPC type destroys the fresh instance.
                Destroy(new_npc);
                new_npc = null;
            }

            if (new_npc != null)
            {
                // Spawn and registration run only for a recognised type, after the NPC type has
                // been set.
                new_npc.GetComponent<NPC>().Spawn(0);

                sp_ctrl.Global_Units.Add(new_npc);

                done = true;
            }
        }

        else if (cinp.text == "freecam")
        {
            FreeCamMode = !FreeCamMode;

            if (FreeCamMode)
            {
                // The free camera starts at the player's position raised by 1.2 and with the
                // player's rotation.
                Camera.main.transform.position = PlayerObj.transform.position + new Vector3(0f, 1.2f, 0f);
                Camera.main.transform.eulerAngles = PlayerObj.transform.eulerAngles;

                GameObject.Find("Lighting/Moon/Freeze").gameObject.SetActive(false);

                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;

                GetCanvas("GUI").SetActive(false);

                ChangeVisibleLevels();
            }
            else
            {
                // Leaving free camera turns off the camera's FreeLight child and restores the
                // cursor and GUI.
                Camera.main.transform.Find("FreeLight").gameObject.SetActive(false);

                // Find sees only active objects, so the hidden overlay is found under its parent.
                GameObject.Find("Lighting/Moon").transform.Find("Freeze").gameObject.SetActive(true);

                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;

                GetCanvas("GUI").SetActive(true);

                ChangeVisibleLevels();
            }

            ShowCoInfo("<color=#f0a>Szabad kamera mód: " + FreeCamMode + "</color>", 3f);
            done = true;
        }

        // The command is stored before the field is cleared, and the blink gets the field object
        // rather than its text.
        latestConsoleCommand = cinp.text;
        StartCoroutine(ConsoleBlink(go, done));
        cinp.text = "";
    }

    IEnumerator ConsoleBlink(GameObject go, bool done)
    {
        if (done)
        {
            go.GetComponent<Outline>().effectColor = Color.green;
        }
        else
        {
            go.GetComponent<Outline>().effectColor = Color.red;
        }

        // Real-time wait, so the flash lasts half a second even when the game's time scale is
        // changed.
        yield return new WaitForSecondsRealtime(0.5f);

        // Settles to a faint white outline as the idle look.
        go.GetComponent<Outline>().effectColor = new Color(1f, 1f, 1f, 0.1f);
    }

    void ComputerButtonsBlink()
    {
        // Counts down one second of frame time, then toggles ComputerButton and refreshes the
        // indicators.
        if (ComputerButtonTimer > 0)
        {
            ComputerButtonTimer -= Time.deltaTime;
        }
        else
        {
            ComputerButton = !ComputerButton;

            // With transport enabled button2 shows green and button3's yellow light blinks with
            // ComputerButton; otherwise button2 shows red and the yellow light stays off.
            if (StationConfig.transport_enabled)
            {
                ComputerCanvas.transform.Find("screen/button2/green").gameObject.SetActive(true);
                ComputerCanvas.transform.Find("screen/button2/red").gameObject.SetActive(false);

                if (ComputerButton == true)
                {
                    ComputerCanvas.transform.Find("screen/button3/yellow").gameObject.SetActive(true);
                }
                else
                {
                    ComputerCanvas.transform.Find("screen/button3/yellow").gameObject.SetActive(false);
                }
            }
            else
            {
                ComputerCanvas.transform.Find("screen/button2/green").gameObject.SetActive(false);
                ComputerCanvas.transform.Find("screen/button2/red").gameObject.SetActive(true);

                ComputerCanvas.transform.Find("screen/button3/yellow").gameObject.SetActive(false);
            }

            ComputerButtonTimer = 1f;
        }
    }

    /// <summary>
    /// A zero coordinate stands for no cell: from zero creates air, to zero removes it. Otherwise
    /// the amount is capped by what the source holds; a source with 2 asked for 5 moves only 2.
    /// </summary>
    void AirPressureExchange(Vector3Int from, Vector3Int to, int amount)
    {
        int maxamount = amount;
        if (from != Vector3Int.zero) { maxamount = AirPressure[from.x, from.y, from.z]; }
        if (amount > maxamount) { amount = maxamount; }

        if (from != Vector3Int.zero)
        {
            AirPressure[from.x, from.y, from.z] -= amount;
        }
        if (to != Vector3Int.zero)
        {
            AirPressure[to.x, to.y, to.z] += amount;
        }
    }

    void CalcAirPressure()
    {
        float WaitTime = 0.2f;

        // No air is simulated while a level is loading.
        if (LevelLoading == true) { return; }

        if (AirPressureTimer > 0)
        {
            AirPressureTimer -= Time.deltaTime;
        }
        else
        {
            AirPressureTimer = WaitTime;

            if (AirPressure == null || AirPressure.Length == 0)
            {
                Debug.LogError("AirPressure array NULL!");
                // On a missing grid the next attempt is pushed ten seconds away instead of logging
                // every 0.2 seconds.
                AirPressureTimer = 10;
                return;
            }

            int x, y, z, y_max;

            y_max = StructureLevels;
            // The station's air, summed over the scanned cells, for the computer's statistics.
            TotalAirPressure = 0;

            for (y = 0; y < y_max; y++)
            {
                // The outer ring of cells, index 0 and StructuresSize - 1, is never processed as a
                // source.
                for (z = 1; z < StructuresSize - 1; z++)
                {
                    for (x = 1; x < StructuresSize - 1; x++)
                    {
                        // A ground-level cell with no structure is open, so its air is wiped each
                        // pass.
                        if (y == 0 && Structures[x, y, z] == 0)
                        {
                            AirPressure[x, y, z] = 0;
                        }

                        // For each side with no wall or door letter, one unit flows to that
                        // neighbour when this cell holds more. Cells are updated in place, so a
                        // cell can pass on air it received earlier in the same pass.
                        if (StructureWalls[x, y, z].Contains("N") == false && StructureDoor[x, y, z].Contains("N") == false && z < StructuresSize - 1)
                        {
                            if (AirPressure[x, y, z] > AirPressure[x, y, z + 1])
                            {
                                AirPressure[x, y, z] -= 1;
                                AirPressure[x, y, z + 1] += 1;
                            }
                        }
                        if (StructureWalls[x, y, z].Contains("S") == false && StructureDoor[x, y, z].Contains("S") == false && z > 0)
                        {
                            if (AirPressure[x, y, z] > AirPressure[x, y, z - 1])
                            {
                                AirPressure[x, y, z] -= 1;
                                AirPressure[x, y, z - 1] += 1;
                            }
                        }
                        if (StructureWalls[x, y, z].Contains("E") == false && StructureDoor[x, y, z].Contains("E") == false && x < StructuresSize - 1)
                        {
                            if (AirPressure[x, y, z] > AirPressure[x + 1, y, z])
                            {
                                AirPressure[x, y, z] -= 1;
                                AirPressure[x + 1, y, z] += 1;
                            }
                        }
                        if (StructureWalls[x, y, z].Contains("W") == false && StructureDoor[x, y, z].Contains("W") == false && x > 0)
                        {
                            if (AirPressure[x, y, z] > AirPressure[x - 1, y, z])
                            {
                                AirPressure[x, y, z] -= 1;
                                AirPressure[x - 1, y, z] += 1;
                            }
                        }
                        // Added after this cell's own exchanges; neighbours visited later can
                        // still change its value.
                        TotalAirPressure += AirPressure[x, y, z];
                    }
                }
            }
        }
    }

    void CalcPlayerAirPressure(bool max = false)
    {
        float FreezeVolume;

        if (max == true)
        {
            // The max flag forces a full reading of 10 without reading or consuming grid air.
            PlayerAirPressure = 10;
        }
        else
        {
            if (AirPressure == null || AirPressure.Length == 0)
            {
                return;
            }

            if (BreathTimer > 0)
            {
                BreathTimer--;
            }

            // On stairs or in an elevator the method returns before updating helmet, gauge or
            // freeze, so the last values stay.
            if (OnStairs > 0 || inElevator == true)
            {
                return;
            }

            PlayerAirPressure = 0;
            Vector3 block = PlayerBlockPos;
            // World position is floored and shifted by half the grid size; with a size of 64, x =
            // -3.4 gives -4 + 32 = 28.
            block.x = Mathf.Floor(block.x) + (StructuresSize / 2);
            block.y = Mathf.Floor(block.y);
            if (block.y < 0) { block.y = 0; }
            block.z = Mathf.Floor(block.z) + (StructuresSize / 2);

            // Outside the grid PlayerAirPressure stays 0, which puts the helmet on.
            if (block.x > 0 && block.z > 0 && block.x < StructuresSize && block.z < StructuresSize && block.y < StructureLevels)
            {

                int curBlockPressure = AirPressure[(int)block.x, (int)block.y, (int)block.z];

                // Breathing removes one unit from a cell holding 1 to 9 and then waits ten calls;
                // a cell with 10 or more is not drawn down.
                if (BreathTimer == 0 && curBlockPressure > 0 && curBlockPressure < 10)
                {
                    AirPressure[(int)block.x, (int)block.y, (int)block.z] -= 1;
                    BreathTimer = 10;
                }

                if (curBlockPressure > 0)
                {
                    PlayerAirPressure = curBlockPressure;
                }
            }
        }

        // Three units or more count as breathable and take the helmet off.
        if (PlayerAirPressure >= 3)
        {
            helmetOn = false;
        }
        else
        {
            helmetOn = true;
        }

        // Each unit moves the gauge by 33, so 3 units give 99.
        GaugeValueTo = PlayerAirPressure * 33;

        // Freeze rises as pressure falls: 1 gives 1, 2 gives about 0.67 and 4 gives 0, with values
        // clamped to 0..1.
        FreezeVolume = 1f - ((PlayerAirPressure - 1f) / 3f);
        if (FreezeVolume < 0) { FreezeVolume = 0; }
        if (FreezeVolume > 1) { FreezeVolume = 1; }

        FreezeVolumeVal = FreezeVolume;
        Gaugepin_f.fillAmount = FreezeVolumeVal;
    }

    public void CommandCircle(string cmd)
    {
        // Forwards the command only when the current target has an NPC component; otherwise
        // nothing happens.
        NPC npc = CommandCircle_Target.GetComponent<NPC>();

        if (npc)
        {
            npc.Command(cmd);
        }
    }
}
