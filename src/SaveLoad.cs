/*
 * Writes the game state to a text file and rebuilds the game from such a file. SaveGame first
 * writes key:value lines for the player, camera, flags, money, station config, game time and
 * settings. It then writes tag-like lines: SLOT lines for inventory, a ROOM block per room holding
 * an AREA point list and OBJ lines, and OBJ lines for loose objects. LoadGame reads the lines in
 * file order and keeps the current room id and the current open tag in locals, so AREA points, the
 * closing tags and OBJ lines apply to the ROOM opened before them. The three Get…FromData helpers
 * read name=value tokens out of a tag line by splitting it at spaces.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Collections;

public class SaveLoad : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Does all its work before its single yield, so started as a coroutine it writes the whole
    /// file within one frame.
    /// </summary>
    public static IEnumerator SaveGame(string filename)
    {
        Debug.Log("Save begin");

        Player p = GameObject.Find("Player").gameObject.GetComponent<Player>();

        string d = filename;
        sp_ctrl sp = sp_ctrl.CTRL;
        GameObject pl = sp_ctrl.CTRL.PlayerObj;
        Vector3 ppl = pl.transform.position;

        // Only the local copy is clamped, since Vector3 is a struct. A player below zero is saved
        // at y 0, and the live transform is left unchanged.
        if(ppl.y < 0) { ppl.y = 0f; }

        StreamWriter writer = File.CreateText(filename);
        // LoadGame skips a line starting with Savegame:, and the Version line matches none of its
        // branches, so both are ignored on load.
        writer.WriteLine("Savegame:" + d);
        writer.WriteLine("Version: B2");
        writer.WriteLine("Player_pos:" + sp_ctrl.Vector3ToString(ppl));
        // Stored as whole degrees because LoadGame reads this value with int.Parse.
        writer.WriteLine("Player_ang:" + Mathf.Floor(pl.transform.eulerAngles.y).ToString());
        writer.WriteLine("camy:" + Player.cameraY.ToString());
        writer.WriteLine("camp:" + Player.cameraPitch.ToString());
        // Flags are written as 1 or 0; LoadGame reads inside, helmet and jetpack together into
        // Player.loadValues.
        writer.WriteLine("Spotlight:" + (sp.Flashlight ? 1 : 0).ToString());
        writer.WriteLine("inside:" + (p.inside ? 1 : 0).ToString());
        writer.WriteLine("helmet:" + (p.helmetOn ? 1 : 0).ToString());
        writer.WriteLine("jetpack:" + (p.JetPackOn ? 1 : 0).ToString());
        writer.WriteLine("oxygen:" + Mathf.RoundToInt(Player.GaugeValueTo).ToString());
        writer.WriteLine("Cash:" + sp.PlayerCash.ToString());
        writer.WriteLine("Reps:" + sp.Reputation.ToString());
        // Five comma fields in this order: id, unit_limit, transport, title, airvents. LoadGame
        // also accepts a line with only the first two.
        writer.WriteLine("station_config:" + sp_ctrl.StationConfig.id.ToString() + "," + sp_ctrl.StationConfig.unit_limit.ToString() + "," + (sp_ctrl.StationConfig.transport_enabled ? 1 : 0).ToString() + "," + (sp_ctrl.StationConfig.station_title ? 1 : 0).ToString() + "," + (sp_ctrl.StationConfig.station_airvents ? 1 : 0).ToString());
        // Keeps one decimal place: 2.37 is written as 23 and loads back as 2.3.
        writer.WriteLine("astspwn:" + Mathf.Floor(sp.AsteroidSpawner*10).ToString());
        // Day, hour and minute, separated by semicolons; LoadGame needs all three fields.
        writer.WriteLine("gametime:" + sp.Gametime_d.ToString() + ";" + sp.Gametime_h.ToString() + ";" + sp.Gametime_m.ToString());
        // The qu, fr and gs fields are joined with semicolons. On load, each number goes straight
        // into the matching config slider, and ChangeOnGUI applies it.
        string savesettings = "settings:";
        savesettings += "qu:" + QualitySettings.GetQualityLevel().ToString();
        savesettings += ";fr:" + GameObject.Find("Canvas").transform.Find("Config/Bar/Slider_framerate").GetComponent<UnityEngine.UI.Slider>().value.ToString();
        savesettings += ";gs:" + Mathf.Floor(sp.CanvasScale * 100).ToString();
        writer.WriteLine(savesettings);

        string save;

        save = "";

        //save inventory items
        for (int i = 0; i < Inventory.iData.Length; i++)
        {
            // Slots with an empty name are treated as empty and are not written.
            if (Inventory.iData[i].name != "")
            {
                // The slot number is one-based here and LoadGame subtracts one. The name must hold
                // no space, because the loader splits the line at spaces.
                save += $"\r\n<SLOT slot={i + 1} name=\"{Inventory.iData[i].name}\"";
                // A battery below zero means the item has none, so the attribute is left out.
                // Otherwise 0.75 is written as 7 and loads back as 0.7.
                if (Inventory.iData[i].battery > -1)
                {
                    save += $" battery={Mathf.Floor(Inventory.iData[i].battery * 10)}";
                }
                save += $" amount={Mathf.FloorToInt(Inventory.iData[i].amount)}";
                save += " />";
            }
        }
        // Each entry starts with its own line break, so the written text begins with an empty
        // line; LoadGame ignores empty lines outside an AREA block.
        writer.WriteLine(save);

        //print rooms for save
        for (int i = 0; i < Placement.Rooms.Count; i++)
        {
            // The ROOM tag ends with > and not />, so while loading it stays the current tag until
            // a closing tag clears it.
            save = $"\r\n<ROOM id={Placement.Rooms[i].id} ready={Mathf.FloorToInt(Placement.Rooms[i].Progress)} lights={(Placement.Rooms[i].Lights ? 1 : 0)} type={Placement.Rooms[i].type}>";
            save += "\r\n<AREA>";
            for (int x = 0; x < Placement.Rooms[i].vec.Count; x++)
            {
                save += "\r\n" + sp_ctrl.Vector3ToString(Placement.Rooms[i].vec[x]);
            }
            save += "\r\n</AREA>";

            // Passing the room index lets door objects write the room's door segment.
            for (int x = 0; x < Placement.Rooms[i].content.Count; x++)
            {
                save += GatherObjectData(Placement.Rooms[i].content[x], i);
            }

            save += "\r\n</ROOM>";
            writer.WriteLine(save);
        }

        //print outside objects
        save = "";
        // FindObjectsOfType returns only active objects. Inactive loose items are therefore not
        // saved.
        ItemType[] items = Object.FindObjectsOfType<ItemType>();

        for (int i = 0; i < items.Length; i++)
        {
            // Only items with no room (RoomId 0 or less) are written here, and items whose parent
            // is named Item are left out.
            if (items[i].RoomId <= 0 && (items[i].transform.parent == null || items[i].transform.parent.name != "Item"))
            {
                save += GatherObjectData(items[i].gameObject);
            }
        }
        // These OBJ lines come after every ROOM block, when the loader's room id is back to -1, so
        // that is the id it passes to GetRoomIndex for them.
        writer.WriteLine(save);

        //close writer
        writer.Close();

        Debug.Log("Save done");
        yield return null;
    }

    /// <summary>
    /// Builds one OBJ line holding the object's name, world position, yaw floored to whole degrees
    /// and any optional attributes. rIndex is -1 for objects outside rooms. GetVectorFromData later
    /// reads the pos value only up to the next space.
    /// </summary>
    public static string GatherObjectData(GameObject go, int rIndex = -1)
    {
        string save = "";
        ItemType it = go.GetComponent<ItemType>();
        save += "\r\n<OBJ name=\"" + go.name + "\"";
        save += " pos=" + sp_ctrl.Vector3ToString(go.transform.position);
        save += $" ang={Mathf.Floor(go.transform.eulerAngles.y)}";
        // Written only for objects whose name starts with Door and only when a room index is
        // given. The value is that room's single door segA, not a per-object value.
        if (go.name.StartsWith("Door") && rIndex > -1)
        {
            save += $" seg={Placement.Rooms[rIndex].door.segA}";
        }
        if (it)
        {
            if (it.ResourceData.IsResource)
            {
                // hp and gain are stored times ten and floored, so an hp of 3.75 is written as 37
                // and loads as 3.7.
                save += $" type=\"resource\" hp={Mathf.Floor(it.ResourceData.hp * 10)} gain={Mathf.Floor(it.ResourceData.gain * 10)}";
            }
            if (it.BatteryData.HaveBattery)
            {
                save += $" battery={Mathf.Floor(it.BatteryData.energy * 10)}";
            }
            if (it.StackLimit > 0)
            {
                save += $" stack={it.Stack}";
            }
            // A docked item goes back into its dock on load.
            if (it.Properties.InDock == 2)
            {
                save += " docked=1";
            }
        }
        // An object counts as active when it has an Object/on child that is itself active
        // (activeSelf).
        if (CheckActive(go))
        {
            save += $" active=1";
        }
        save += " />";
        return save;
    }

    /// <summary>
    /// Resets globals first, then applies each line in file order. Room objects are placed as the
    /// loop reaches them, so each ROOM must be created by its AREA before its OBJ lines. At the end
    /// it re-enables the Player component and the save button, then waits one second before the
    /// coroutine finishes.
    /// </summary>
    public static IEnumerator LoadGame(string filename)
    {
        //reset game setup back to start
        Globals.ResetValues();

        // Looks up the controller, placement and player objects by their scene names.
        sp_ctrl sp = GameObject.Find("Control").GetComponent<sp_ctrl>();
        Placement pl = GameObject.Find("PlacementTest").GetComponent<Placement>();
        GameObject go = GameObject.Find("Player").gameObject;
        Player p = go.GetComponent<Player>();

        //read the data
        StreamReader reader = File.OpenText(filename);
        string savedata = reader.ReadToEnd();
        reader.Close();

        int tmp_room = -1;
        int tmp_roomready = 0;
        string tmp_type = "";
        List<Vector3> area = new List<Vector3>(0);

        int tmp_lightson = 0;
        int tmp_roomtype = 0;

        // Splitting on both line endings reads files written with either; empty entries are kept
        // and match no branch.
        string[] save = savedata.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.None);

        for (int x = 0; x < save.Length; x++)
        {

            if (save[x].StartsWith("Cash:"))
            {
                //player cash
                sp.PlayerCash = int.Parse(save[x].Substring(5));
                sp.AddCash(0);
            } else if (save[x].StartsWith("Reps:"))
            {
                sp.Reputation = int.Parse(save[x].Substring(5));
            } else if (save[x].StartsWith("Spotlight:"))
            {
                // Only a saved 1 calls SwitchSpotlight. A saved 0 leaves the state as it was.
                if (int.Parse(save[x].Substring(10)) == 1)
                {
                    sp.SwitchSpotlight(true);
                }
            } else if (save[x].StartsWith("station_config:"))
            {
                // If id or unit_limit fails to parse, TryParse leaves 0 there. The three flags are
                // read only when present, and with int.Parse a bad value throws.
                string[] cfg = save[x].Substring("station_config:".Length).Split(',');
                int.TryParse(cfg[0], out sp_ctrl.StationConfig.id);
                int.TryParse(cfg[1], out sp_ctrl.StationConfig.unit_limit);
                if (cfg.Length >= 3) sp_ctrl.StationConfig.transport_enabled = int.Parse(cfg[2]) > 0;
                if (cfg.Length >= 4) sp_ctrl.StationConfig.station_title = int.Parse(cfg[3]) > 0;
                if (cfg.Length >= 5) sp_ctrl.StationConfig.station_airvents = int.Parse(cfg[4]) > 0;
            } else if (save[x].StartsWith("astspwn:"))
            {
                // Undoes the times-ten from SaveGame: 23 becomes 2.3.
                sp.AsteroidSpawner = float.Parse(save[x].Substring(8)) / 10;
            } else if (save[x].StartsWith("gametime:"))
            {
                string gt = save[x].Substring(9);
                string[] gts = gt.Split(";");

                int.TryParse(gts[0], out sp.Gametime_d);
                int.TryParse(gts[1], out sp.Gametime_h);
                int.TryParse(gts[2], out sp.Gametime_m);
            } else if (save[x].StartsWith("comsat:"))
            {
                // satellite incomes (not in use atm)
                int.TryParse(save[x].Substring(7), out sp.ComSatVal);
            } else if (save[x].StartsWith("settings:"))
            {
                //game settings
                string gt = save[x].Substring(9);
                string[] gts = gt.Split(';');
                GameObject slider;

                for (int y = 0; y < gts.Length; y++)
                {
                    if (gts[y].StartsWith("qu:"))
                    {
                        //graphics quality
                        slider = GameObject.Find("Canvas").transform.Find("Config/Bar/Slider_quality").gameObject;
                        slider.GetComponent<UnityEngine.UI.Slider>().value = int.Parse(gts[y].Substring(3));
                        sp.ChangeOnGUI(slider);
                    } else if (gts[y].StartsWith("fr:"))
                    {
                        //framerate
                        slider = GameObject.Find("Canvas").transform.Find("Config/Bar/Slider_framerate").gameObject;
                        slider.GetComponent<UnityEngine.UI.Slider>().value = int.Parse(gts[y].Substring(3));
                        sp.ChangeOnGUI(slider);
                    } else if (gts[y].StartsWith("gs:"))
                    {
                        //gui size
                        slider = GameObject.Find("Canvas").transform.Find("Config/Bar/Slider_guisize").gameObject;
                        slider.GetComponent<UnityEngine.UI.Slider>().value = int.Parse(gts[y].Substring(3));
                        sp.ChangeOnGUI(slider);
                    }
                }
            } else if (save[x].StartsWith("ast_timer:"))
            {
                //satellite asteroid timer (not in use atm)
                if (!float.TryParse(save[x].Substring(10), out sp.AsteroidSpawner))
                {
                    sp.AsteroidSpawner = 10;
                }
            } else if (!save[x].StartsWith("Savegame:"))
            {

                if (save[x].StartsWith("Player_pos:"))
                {
                    //player position
                    go.transform.position = sp_ctrl.StringToVector3(save[x].Substring(11));
                    // The level is the floored height: a y of 3.7 gives level 3.
                    sp_ctrl.onLevel = Mathf.FloorToInt(go.transform.position.y);
                } else if (save[x].StartsWith("Player_ang:"))
                {
                    //player rotation
                    go.transform.eulerAngles = new Vector3(0, int.Parse(save[x].Substring(11)), 0);
                } else if (save[x].StartsWith("camy:"))
                {
                    //camera up/down
                    float.TryParse(save[x].Substring(5), out Player.cameraY);
                } else if (save[x].StartsWith("camp:"))
                {
                    //point of view turn
                    float.TryParse(save[x].Substring(5), out Player.cameraPitch);
                } else if (save[x].StartsWith("inside:"))
                {
                    //insdide or outside
                    int ic = 0;
                    int.TryParse(save[x].Substring(7), out ic);
                    // inside assigns the string and helmet and jetpack append to it, so inside
                    // must come first, as SaveGame writes it. Flags 1, 0, 1 give "101".
                    Player.loadValues = ic.ToString();
                } else if (save[x].StartsWith("helmet:"))
                {
                    int ic = 0;
                    int.TryParse(save[x].Substring(7), out ic);
                    Player.loadValues += ic.ToString();
                } else if (save[x].StartsWith("jetpack:"))
                {
                    int ic = 0;
                    int.TryParse(save[x].Substring(8), out ic);
                    Player.loadValues += ic.ToString();
                } else if (save[x].StartsWith("oxygen:"))
                {
                    int ic = 0;
                    int.TryParse(save[x].Substring(7), out ic);
                    // Restores the rounded integer value that SaveGame wrote.
                    Player.GaugeValueTo = ic;
                } else if (save[x].StartsWith("<ROOM"))
                {
                    //room area and the objects inside it
                    area = new List<Vector3>();
                    // The other room values are read only when the id parses. Otherwise tmp_room
                    // keeps its previous value.
                    if (GetValueFromData(save[x], "id", ref tmp_room))
                    {
                        GetValueFromData(save[x], "ready", ref tmp_roomready);
                        GetValueFromData(save[x], "lights", ref tmp_lightson);
                        GetValueFromData(save[x], "type", ref tmp_roomtype);
                    }
                }

                else if (tmp_type == "AREA" && !save[x].StartsWith("<"))
                {
                    area.Add(sp_ctrl.StringToVector3(save[x]));
                } else if (save[x].StartsWith("</AREA"))
                {
                    //create room area
                    pl.CreateRoom(new List<Vector3>(area), 1, tmp_room);
                } else if (save[x].StartsWith("</ROOM"))
                {
                    //do last moves with the building and start its build progress
                    int roomIndex = Placement.GetRoomIndex(tmp_room);
                    // The room is found by its saved id, then its progress, type and lights are
                    // applied.
                    pl.ChangeRoom(roomIndex, tmp_roomready);
                    pl.SetRoomValue(roomIndex, "type", tmp_roomtype);
                    pl.SetRoomValue(roomIndex, "lights", tmp_lightson);
                    // Resetting the id makes objects after this block count as outside any room.
                    tmp_room = -1;
                } else if (save[x].StartsWith("<OBJ"))
                {
                    string name = "";
                    Vector3 pos = Vector3.zero;
                    int ang = 0;
                    int segAf = 0;
                    int active = 0;

                    //resource (ore)
                    string res_type = "";
                    int res_hp = 0;
                    int res_gain = 0;

                    int battery = 0;
                    int stack = 0;
                    int docked = 0;

                    // An OBJ line without a name attribute is skipped completely.
                    if (GetStringFromData(save[x], "name", ref name))
                    {
                        GetVectorFromData(save[x], "pos", ref pos);
                        GetValueFromData(save[x], "ang", ref ang);
                        GetValueFromData(save[x], "segA", ref segAf);
                        // Both segA and seg are accepted. Since seg is read second, it wins when
                        // both are present; a token starting segA= does not match the prefix seg=.
                        GetValueFromData(save[x], "seg", ref segAf);
                        GetValueFromData(save[x], "active", ref active);

                        GetStringFromData(save[x], "type", ref res_type);
                        if(res_type == "resource")
                        {
                            GetValueFromData(save[x], "hp", ref res_hp);
                            GetValueFromData(save[x], "gain", ref res_gain);
                        }
                        GetValueFromData(save[x], "battery", ref battery);
                        GetValueFromData(save[x], "stack", ref stack);
                        GetValueFromData(save[x], "docked", ref docked);

                        // tmp_room is -1 outside ROOM blocks, and that is what reaches
                        // GetRoomIndex here.
                        GameObject g = pl.PlaceObject(Placement.GetRoomIndex(tmp_room), name, pos, ang, active, segAf);

                        if (g)
                        {
                            ItemType itemType = g.GetComponent<ItemType>();
                            if (itemType)
                            {
                                if (res_type == "resource")
                                {
                                    itemType.ResourceData.IsResource = true;
                                    // Saved values are times ten: 37 becomes 3.7.
                                    itemType.ResourceData.hp = res_hp / 10f;
                                    itemType.ResourceData.gain = res_gain / 10f;
                                    itemType.Stack = stack;
                                    itemType.UpdateStackDisplay();
                                }
                                if (itemType.BatteryData.HaveBattery)
                                {
                                    // Applied only if the placed object has a battery; with no
                                    // battery attribute, energy becomes 0.
                                    itemType.BatteryData.energy = battery / 10f;
                                }
                                // Stackable objects get their saved stack back, as GatherObjectData
                                // writes it.
                                if (itemType.StackLimit > 0)
                                {
                                    itemType.Stack = stack;
                                    itemType.UpdateStackDisplay();
                                }
                                // ItemType's own "docked" puts it back into the dock beside it once loading ends.
                                if (docked > 0) itemType.Load("docked");
                                // The power switch's on state is its item's, which powers the station.
                                if (active > 0 && itemType.Item == "PowerSwitch") itemType.Change(true);
                            }
                            // Every object saved as active is switched on through Globals.UseItem
                            // after its own fields are restored.
                            if(active > 0) Globals.UseItem(g, true);
                        }
                    }
                } else if (save[x].StartsWith("<SLOT"))
                {
                    //load inventory slots
                    string name = "";
                    int slot = 0;
                    int battery = -10;
                    int amount = 1;

                    if (GetStringFromData(save[x], "name", ref name))
                    {
                        GetValueFromData(save[x], "slot", ref slot);
                        // Converts the one-based slot to an index. Without a slot attribute, the
                        // item lands in index 0.
                        if (slot > 0) slot--;
                        GetValueFromData(save[x], "battery", ref battery);
                        GetValueFromData(save[x], "amount", ref amount);

                        Inventory.iData[slot] = new Inventory.iDatas();
                        Inventory.iData[slot].name = name;
                        // The prefab is loaded from the Resources folder under New/ plus the item
                        // name.
                        Inventory.iData[slot].item = Resources.Load("New/" + Inventory.iData[slot].name) as GameObject;
                        // Stored times ten. With no battery attribute, -10 becomes -1 (none) here.
                        Inventory.iData[slot].battery = battery / 10f;
                        Inventory.iData[slot].amount = amount;
                        slot++;
                    }
                }
            }

            // Records the tag name for the next line. "<AREA>" gives AREA and "<ROOM id=3 …>"
            // gives ROOM.
            if (save[x].StartsWith("<"))
            {
                tmp_type = save[x].Substring(1).Split(" ")[0];
                if (tmp_type.EndsWith(">"))
                {
                    tmp_type = tmp_type.Substring(0, tmp_type.Length - 1);
                }
            }
            // Closing and self-closing tags clear the current tag, so only open tags such as ROOM
            // and AREA stay current across the lines that follow them.
            if (save[x].StartsWith("</") || save[x].EndsWith("/>")) tmp_type = "";
        }

        Globals.playing = true;
        go.GetComponent<Player>().enabled = true;
        Globals.GetCanvas("EscapePrompt/bg/buttons/savegame").GetComponent<UnityEngine.UI.Button>().interactable = true;
        Globals.GetCanvas("EscapePrompt/bg/buttons/savegame/text").GetComponent<TMPro.TextMeshProUGUI>().color = Color.white;

        yield return new WaitForSeconds(1f);

        yield return null;
    }

    /// <summary>
    /// Removes angle brackets, splits at spaces and returns the first token starting with name=,
    /// with every quote removed. For name="Drill" the result is Drill. When no token matches it
    /// returns false and leaves output unchanged.
    /// </summary>
    static bool GetStringFromData(string data, string name, ref string output)
    {
        data = data.Replace("<", "");
        data = data.Replace(">", "");
        string name2 = name + "=";
        string[] tokens = data.Split(" ");
        for (int i = 0; i < tokens.Length; i++)
        {
            if (tokens[i].StartsWith(name2))
            {
                output = tokens[i].Substring(name2.Length).Replace("\"", "");
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Works like GetStringFromData, but parses the value as an int. If parsing fails it logs an
    /// error and returns false, and TryParse has already set output to 0, so the caller's default
    /// is lost.
    /// </summary>
    static bool GetValueFromData(string data, string name, ref int output)
    {
        data = data.Replace("<", "");
        data = data.Replace(">", "");
        string name2 = name + "=";
        string[] tokens = data.Split(" ");
        for (int i = 0; i < tokens.Length; i++)
        {
            if (tokens[i].StartsWith(name2))
            {
                string val = tokens[i].Substring(name2.Length);
                if(int.TryParse(val, out output))
                {
                    return true;
                }
                else
                {
                    Debug.LogError($"{name} -> FAILED");
                    return false;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Hands the token text after name= to StringToVector3 without checking its format, and returns
    /// true once a token matches.
    /// </summary>
    static bool GetVectorFromData(string data, string name, ref Vector3 output)
    {
        data = data.Replace("<", "");
        data = data.Replace(">", "");
        string name2 = name + "=";
        string[] tokens = data.Split(" ");
        for (int i = 0; i < tokens.Length; i++)
        {
            if (tokens[i].StartsWith(name2))
            {
                output = sp_ctrl.StringToVector3(tokens[i].Substring(name2.Length));
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns true only when an Object/on child exists and is itself active.
    /// </summary>
    static bool CheckActive(GameObject go)
    {
        Transform onChild = go.transform.Find("Object/on");
        if (onChild && onChild.gameObject.activeSelf)
        {
            return true;
        }
        return false;
    }
}
