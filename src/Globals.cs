/*
 * Holds game-wide static state and helpers that other scripts call directly: the placement flags,
 * the list of interactable colliders, the NPC list and the on-screen interaction prompt.
 * ResetValues clears rooms, doors, inventory and the shared lists, and it looks up the prompt's UI
 * object, so it must run before InteractText is used. UseItem is the entry point for using a
 * placed object. It either hands the object to Interactive's close-up mode or flips its Object/on
 * and Object/off children, and it records the state on ItemType. RemoveObject and RemoveRoom take
 * objects out of Placement.Rooms content and drop their colliders from Interactables.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Globals : MonoBehaviour
{

    /// <summary>
    /// Read by UseItem: an Intercom changes its room's type only while this is true.
    /// </summary>
    public static bool playing = false;

    public static int placementMode = 0;

    /// <summary>
    /// Holds the collider child named "collider" of placed objects; RemoveObject and RemoveRoom
    /// take those colliders back out.
    /// </summary>
    public static List<Collider> Interactables = new List<Collider>();

    /// <summary>
    /// ChangeRoomType scans this list for an NPC whose roomID matches a room that is being
    /// reverted.
    /// </summary>
    public static List<NPC> NPCs = new List<NPC>();

    public static bool buildMode = false;
    public static bool demolishMode = false;
    public static bool interacted = false;
    /// <summary>
    /// Assigned only in ResetValues and used without a null check by InteractText, so ResetValues
    /// has to run first.
    /// </summary>
    private static RectTransform InteractDot = null;
    /// <summary>
    /// Holds 1 while the prompt is shown and -1 once it is hidden; Interactive sets it to 0 when it
    /// enters close-up mode.
    /// </summary>
    public static int InteractOn = -1;
    public static float InteractDelay = 0.0f;
    /// <summary>
    /// Caches the last prompt text, so the label is rewritten and reactivated only when the text
    /// changes, not on every frame it is shown.
    /// </summary>
    private static string InteractTextOld = "";
    public static GameObject InteractiveGo = null;

    /// <summary>
    /// Clears per-session state in one pass: rooms, doors, the current room index, blackout, every
    /// inventory slot and both shared lists.
    /// </summary>
    public static void ResetValues()
    {
        //törlés a szobákból
        Placement.Rooms.Clear();
        Placement.Doors.Clear();
        Placement.inRoom = -1;
        Player.Blackout = false;

        //törlés az invből
        for (int i = 0; i < Inventory.iData.Length; i++)
        {
            // Each slot gets a fresh iDatas instance, and its name is then set explicitly to an
            // empty string.
            Inventory.iData[i] = new Inventory.iDatas();
            Inventory.iData[i].name = "";
        }

        //törlés a globalokból
        Interactables.Clear();
        NPCs.Clear();

        // Finds Canvas/InteractDot by path; if either object is missing, this line throws.
        InteractDot = GameObject.Find("Canvas").transform.Find("InteractDot").GetComponent<RectTransform>();
    }

    /// <summary>
    /// A non-empty txt moves the prompt to pos and shows it; an empty txt hides it and resets the
    /// cache, so the next text is written again.
    /// </summary>
    public static void InteractText(Vector3 pos, string txt)
    {
        if (txt != "")
        {
            Vector3 screenPos = Camera.main.WorldToScreenPoint(pos) / 1;

            // Uses the screen x and y as the anchored position and drops z, which is the depth
            // from the camera.
            InteractDot.GetComponent<RectTransform>().anchoredPosition = new Vector2(screenPos.x, screenPos.y);
            InteractOn = 1;
            // Each call that shows text sets this back to 0.1.
            InteractDelay = 0.1f;
            if (InteractTextOld != txt)
            {
                InteractTextOld = txt;
                InteractDot.transform.Find("bg/info").GetComponent<TextMeshProUGUI>().text = txt;
                InteractDot.gameObject.SetActive(true);
            }
        }
        else
        {
            InteractDot.gameObject.SetActive(false);
            InteractTextOld = "";
            InteractOn = -1;
        }
    }

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Finds PlacementTest and calls ChangePlacement(0) and then SelectBuild(null) on its
    /// Placement.
    /// </summary>
    public static void CancelBuild()
    {
        GameObject.Find("PlacementTest").GetComponent<Placement>().ChangePlacement(0);
        GameObject.Find("PlacementTest").GetComponent<Placement>().SelectBuild(null);
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Looks only among Canvas's children by path; a miss logs an error and returns null.
    /// </summary>
    public static GameObject GetCanvas(string name)
    {
        Transform tr = GameObject.Find("Canvas").transform.Find(name);
        if (tr)
        {
            return tr.gameObject;
        }
        Debug.LogError("GetCanvas not found -> " + name);
        return null;
    }

    /// <summary>
    /// A pos equal to the zero vector, which is also the default, means no world position. The text
    /// is then cloned from the DevInfo template and removed after 5 seconds. Any other pos spawns
    /// an infocolumn prefab there for 10 seconds, so a label requested at exactly the origin goes
    /// to the text log instead.
    /// </summary>
    public static void LogInfo(string text, Vector3 pos = new Vector3())
    {
        if (pos == Vector3.zero)
        {
            TextMeshProUGUI original = GetCanvas("DevInfo/bg5/default").GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI logger = GameObject.Instantiate(original);
            logger.transform.SetParent(original.transform.parent);
            logger.name = "log";
            logger.text = text;
            logger.gameObject.SetActive(true);

            GameObject.Destroy(logger.gameObject, 5);
        }
        else
        {
            GameObject go = Instantiate(Resources.Load("infocolumn")) as GameObject;
            go.transform.position = pos;
            go.transform.Find("canv/text").GetComponent<TextMeshProUGUI>().text = text;
            GameObject.Destroy(go, 10);
        }
    }

    /// <summary>
    /// Mode 0 places six NPCs on a circle of radius 3 at height 1, and mode 1 places a single NPC
    /// at (0, 1, -6.8). An unknown utype spawns nothing.
    /// </summary>
    public static void SpawnDebugNPCs(string utype = "passenger", int mode = 0)
    {
        int max = 6;
        float rad = 3.0f;
        float ypos = 1.0f;
        if (mode == 1)
        {
            max = 1;
        }
        for (int i = 0; i < max; i++)
        {
            // The offset of half a step keeps NPCs off the axes. With max 6 and i 0: ang = 1.047 ×
            // 0.5 ≈ 0.523, which gives x ≈ 2.598 and z ≈ 1.57 before snapping.
            float ang = 6.28f / max * i;
            ang += 6.28f / max * 0.5f;
            Vector3 pos = new Vector3(Mathf.Cos(ang) * rad, ypos, Mathf.Sin(ang) * rad);

            // Snaps x and z to a 0.25 grid: 2.598 / 0.25 ≈ 10.39, which rounds to 10 and gives
            // 2.5, and 1.57 gives 1.5.
            pos.x = Mathf.Round(pos.x / 0.25f) * 0.25f;
            pos.z = Mathf.Round(pos.z / 0.25f) * 0.25f;

            if (mode == 1)
            {
                pos = new Vector3(0, 1, -6.8f);
            }

            GameObject npc = Instantiate(Resources.Load("Units/NPC")) as GameObject;
            npc.transform.position = pos;
            npc.name = "NPC";
            if (utype == "passenger")
            {
                npc.GetComponent<NPC>().NPC_Type = NPC.NPC_Types.Passenger;
            }
            else if (utype == "worker")
            {
                npc.GetComponent<NPC>().NPC_Type = NPC.NPC_Types.Worker;
            }
            else if (utype == "officeworker")
            {
                npc.GetComponent<NPC>().NPC_Type = NPC.NPC_Types.OfficeWorker;
            }
            else
            {
                // Any other type string destroys the instance at once, so it gets no stats and is
                // not added to Global_Units.
                Destroy(npc);
                npc = null;
            }

            if (npc != null)
            {
                npc.GetComponent<NPC>().Spawn(mode);
                // The int overload of Random.Range excludes its upper bound, so stayTimer falls in
                // 60..119 and hunger in 30..59.
                npc.GetComponent<NPC>().stayTimer = UnityEngine.Random.Range(60, 120);
                npc.GetComponent<NPC>().energy = UnityEngine.Random.Range(50, 100);
                npc.GetComponent<NPC>().comfort = UnityEngine.Random.Range(50, 100);
                npc.GetComponent<NPC>().fun = UnityEngine.Random.Range(50, 100);
                npc.GetComponent<NPC>().hunger = UnityEngine.Random.Range(30, 60);

                sp_ctrl.Global_Units.Add(npc);
            }
        }
    }

    /// <summary>
    /// Sets the owner only on the first room whose id matches; with no match, nothing changes.
    /// Writing the entry back keeps the change even if the list holds value types.
    /// </summary>
    public static void SetRoomOwner(int id, GameObject owner)
    {
        for (int i = 0; i < Placement.Rooms.Count; i++)
        {
            if (Placement.Rooms[i].id == id)
            {
                var room = Placement.Rooms[i];
                room.owner = owner;
                Placement.Rooms[i] = room;
                return;
            }
        }
    }


    /// <summary>
    /// Checks in order: an Interactive Buildable opens close-up mode and a Solarpanel toggles its
    /// movement, and both return true. Otherwise the on and off children are flipped. The method
    /// returns the new on state, or false if a child is missing.
    /// </summary>
    public static bool UseItem(GameObject go, bool isOn = false)
    {
        Transform on = go.transform.Find("Object/on");
        Transform off = go.transform.Find("Object/off");
        Buildable bd;
        bool retbool = false;

        bd = go.GetComponent<Buildable>();
        if (bd && bd.Interactive)
        {
            sp_ctrl.CTRL.GetComponent<Interactive>().InteractiveMode(go);
            return true;
        }

        if (go.name == "Solarpanel")
        {
            go.transform.Find("Object/solarpanel").gameObject.GetComponent<Solarpanel>().ChangeMove();
            return true;
        }

        if (on && off)
        {
            // If off is visible the object turns on; isOn forces it on even when it is already on.
            if (off.gameObject.activeSelf | isOn)
            {
                if (go.name == "Switch")
                {
                    // A Switch acts on the room just in front of it: SwitchLight gets 1 when
                    // turning on and 0 when turning off.
                    Placement.SwitchLight(Placement.CheckInRoom(go.transform.position + go.transform.forward), 1);
                }
                off.gameObject.SetActive(false);
                on.gameObject.SetActive(true);

                // Multimedia and Jukebox call ChangeUsableType on their Buildable only when they
                // are turned on.
                if (go.name == "Multimedia" || go.name == "Jukebox")
                {
                    bd = go.GetComponent<Buildable>();
                    bd.ChangeUsableType();
                }
                retbool = true;
            }
            else
            {
                if (go.name == "Switch")
                {
                    Placement.SwitchLight(Placement.CheckInRoom(go.transform.position + go.transform.forward), 0);
                }
                off.gameObject.SetActive(true);
                on.gameObject.SetActive(false);
                retbool = false;
            }
            // Recording IsOn lets Interactive.SwitchLights restore the right child after a
            // blackout.
            ItemType it = go.GetComponent<ItemType>();
            if (it)
            {
                it.IsOn = retbool;
            }

            if (playing && go.name == "Intercom")
            {
                ChangeRoomType(go, retbool);
            }
        }
        else
        {

            Debug.LogError(go.name + "on/off missing");
        }
        return retbool;
    }

    /// <summary>
    /// Reads the room a quarter unit in front of the object. Turning on classifies the room by its
    /// content, and turning off sets type 1 and sends one NPC of that room away.
    /// </summary>
    private static void ChangeRoomType(GameObject go, bool mode)
    {
        Placement plc = GameObject.Find("PlacementTest").GetComponent<Placement>();
        int targetedRoom = Placement.CheckInRoom(go.transform.position + go.transform.forward * 0.25f);
        int roomid;
        if (mode == true)
        {
            int bedcount = 0;
            int vendingmanchinecount = 0;
            int computercount = 0;
            for (int i = 0; i < Placement.Rooms[targetedRoom].content.Count; i++)
            {
                Buildable bld = Placement.Rooms[targetedRoom].content[i].GetComponent<Buildable>();
                // Each object is counted at most once: the Bed class is checked before the names.
                if (bld.Class == Buildable.Classes.Bed)
                {
                    bedcount++;
                }
                else if (bld.name == "VendingMachine")
                {
                    vendingmanchinecount++;
                }
                else if (bld.name == "Computer")
                {
                    computercount++;
                }
            }

            // The order gives precedence to the first match. A room with beds and no vending
            // machines gets type 2; a room with vending machines and no beds gets type 3, even if
            // it has computers; computers with no beds give type 4. One bed and one vending
            // machine together give type 1.
            if (bedcount > 0 && vendingmanchinecount == 0)
            {
                sp_ctrl.CTRL.ShowCoInfo("<color=#0f0>Vendégszoba létrehozva</color>", 2);
                plc.SetRoomValue(targetedRoom, "type", 2);
            }
            else if (vendingmanchinecount > 0 && bedcount == 0)
            {
                sp_ctrl.CTRL.ShowCoInfo("<color=#0f0>Étkező létrehozva</color>", 2);
                plc.SetRoomValue(targetedRoom, "type", 3);
            }
            else if (computercount > 0 && bedcount == 0)
            {
                sp_ctrl.CTRL.ShowCoInfo("<color=#0f0>Iroda létrehozva</color>", 2);
                plc.SetRoomValue(targetedRoom, "type", 4);
            }
            else
            {
                sp_ctrl.CTRL.ShowCoInfo("Nem definiált helyiség", 2);
                plc.SetRoomValue(targetedRoom, "type", 1);
            }

        }
        else
        {
            plc.SetRoomValue(targetedRoom, "type", 1);
            sp_ctrl.CTRL.ShowCoInfo("<color=#aaa>Helyiség visszavonva</color>", 2);
        }

        roomid = Placement.Rooms[targetedRoom].id;
        if (mode == false)
        {
            // Only the first NPC whose roomID matches is told to leave, because the return ends
            // the loop.
            for (int i = 0; i < NPCs.Count; i++)
            {
                if (NPCs[i].roomID == roomid)
                {
                    NPCs[i].LeaveRoom(2);
                    return;
                }
            }
        }
    }

    /// <summary>
    /// Random.Range(0, count) yields 0..count-1, and the loop shows only the child at that index
    /// under Object/on/types.
    /// </summary>
    private static void ChangeUsableType(GameObject go)
    {
        int rndType = UnityEngine.Random.Range(0, go.transform.Find("Object/on/types").childCount);

        for (int i = 0; i < go.transform.Find("Object/on/types").childCount; i++)
        {
            go.transform.Find("Object/on/types").GetChild(i).gameObject.SetActive(i == rndType);
        }
    }

    /// <summary>
    /// Returns true only when Object/on exists and is active itself, whatever the state of its
    /// parents.
    /// </summary>
    public static bool CheckActive(GameObject go)
    {
        Transform tr;
        tr = go.transform.Find("Object/on");
        if (tr && tr.gameObject.activeSelf)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Return codes: -1 means go was not found in any room, 0 means a door was refused because its
    /// room still has other content, 1 means go was removed, and 2 means a door was the last
    /// content, so the whole room was removed. An rIndex of -1 makes the method search every room.
    /// </summary>
    public static int RemoveObject(GameObject go, int rIndex = -1)
    {
        if (rIndex == -1)
        {
            for (int indx = 0; indx < Placement.Rooms.Count; indx++)
            {
                for (int cindx = 0; cindx < Placement.Rooms[indx].content.Count; cindx++)
                {
                    if (Placement.Rooms[indx].content[cindx] == go)
                    {
                        rIndex = indx;
                        break;
                    }
                }
                // The inner break leaves only the content loop, so this second check stops the
                // room loop too.
                if (rIndex > -1)
                {
                    break;
                }
            }
        }
        if (rIndex == -1)
        {
            Debug.LogError("RemoveObject fail: '" + go.name + "' not found in content list!");
            return -1;
        }
        int n = Placement.Rooms[rIndex].content.Count;
        if (go.name.StartsWith("Door"))
        {
            // A count of 1 means the door is the only content left, so removing it deletes the
            // room.
            if (n == 1)
            {
                RemoveRoom(rIndex);
                return 2;
            }
            sp_ctrl.CTRL.ShowCoInfo("Szoba törléséhez bonts le mindent!", 3.0f);
            return 0;
        }
        // Removes go from its room's content first, then drops its collider and leaves it showing
        // its off state.
        Placement.Rooms[rIndex].content.Remove(go);
        Transform tr = go.transform.Find("collider");
        if (tr)
        {
            Interactables.Remove(tr.GetComponent<Collider>());
        }
        tr = go.transform.Find("Object/on");
        if (tr)
        {
            tr.gameObject.SetActive(false);
        }
        tr = go.transform.Find("Object/off");
        if (tr)
        {
            tr.gameObject.SetActive(true);
        }

        GameObject effect = Instantiate(Resources.Load("Effects/DemolishEffect")) as GameObject;
        effect.name = "effect";
        effect.transform.position = go.transform.position;
        Destroy(effect, 5);

        Buildable bd = go.GetComponent<Buildable>();
        // Objects that have a Buildable are passed to RemoveBegin rather than destroyed here; any
        // other object is destroyed at once.
        if (bd)
        {
            bd.RemoveBegin();
        }
        else
        {
            Destroy(go);
        }

        return 1;
    }

    /// <summary>
    /// rIndex must be a valid index. The colliders of every content object are dropped before the
    /// entry is removed. The scene object named Room_ plus the room's id is destroyed, and station
    /// lights are updated after the list shrinks.
    /// </summary>
    public static void RemoveRoom(int rIndex)
    {
        for (int i = 0; i < Placement.Rooms[rIndex].content.Count; i++)
        {
            Transform tr = Placement.Rooms[rIndex].content[i].transform.Find("collider");
            if (tr)
            {
                Interactables.Remove(tr.GetComponent<Collider>());
            }
        }
        Destroy(GameObject.Find("Room_" + Placement.Rooms[rIndex].id.ToString()).gameObject);
        Placement.Rooms.RemoveAt(rIndex);
        GameObject.Find("PlacementTest").GetComponent<Placement>().SetStationLights();
        sp_ctrl.CTRL.ShowCoInfo("Szoba törölve!", 3.0f);
    }
}
