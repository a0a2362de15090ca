/*
 * Runs the player's hands-on interaction each frame. It finds the object under the mouse, outlines
 * and labels it, and acts on it: carrying, using, mining or opening an NPC command circle. It also
 * covers the carried tablet and renovator tools, the jetpack hover and elevator rides.
 * CheckInteractables rebuilds the candidate list every 3 seconds, picks the best candidate when
 * the cursor moves, filters it again each frame and confirms it with a collider raycast before
 * acting. The methods share fields: ReadyForInteract with its cached RFI_ components,
 * OutlinedObject, InteractHold, interactDelay timestamps, TorchTarget, MineTarget and onLevel. The
 * jetpack and elevator both change onLevel and then call ChangeVisibleLevels.
 */
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using UnityEngine.Scripting;
using TMPro;
using UnityEngine.UI;
using UnityEngine.XR;


public partial class sp_ctrl : MonoBehaviour
{

    //--------------------------------------------------------------
    //
    //			    Felhozás a Canvasra
    //
    //--------------------------------------------------------------

    void UseIntercom()
    {

        // Only room ids above zero are looked up; zero or below shows a notice instead.
        if (playerRoomId > 0)
        {

            // selectedRoomID holds an index into Global_Rooms, not a room id, so the id is
            // searched linearly; it stays -1 when no room carries playerRoomId.
            selectedRoomID = -1;
            for (int a = 0; a < Global_Rooms.Count; a++)
                if (Global_Rooms[a].id == playerRoomId) { selectedRoomID = a; break; }

            if (selectedRoomID > -1)
            {
                RoomsData room = Global_Rooms[selectedRoomID];

                GetCanvas("Tablet/Bar/room_name").GetComponent<TMP_InputField>().text = room.name;
                GetCanvas("Tablet/Bar/room_color").GetComponent<Image>().color = room.color;
                // The type label is copied from the dropdown list's child at index room.type, so
                // every type value must match a child position in that list; a larger value makes
                // GetChild throw.
                GetCanvas("Tablet/Bar/room_dropdown/room_type").GetComponent<TextMeshProUGUI>().text = GetCanvas("Tablet/Bar/room_dropdown/List").transform.GetChild(room.type).GetComponent<TextMeshProUGUI>().text;
                
                // The cursor label is cleared so it does not stay visible over the opened tablet.
                TabletMenuVisible = true;
                GetCanvas("Tablet").SetActive(true);
                SetCursorInfo(Vector3.zero, "");
            }
            else
                ShowCoInfo("Hiányzó szoba!",3f);

        }
        else
            ShowCoInfo("Érvénytelen szoba!",3f);

    }
    
    
    void UseTablet()
    {

        // Runs only while a Tablet is carried; in any other case the room highlight is switched
        // off at the end.
        if (CarryItemType != null && CarryItemType.Item == "Tablet")
        {

            Vector3 ppos = PlayerObj.transform.position;
            int roomID = -1;


            // Room picking happens only on the frame the left button goes down, so holding the
            // button does not reselect every frame.
            if (Input.GetMouseButtonDown(0))
            {
                
                for(int a = 0; a < Global_Rooms.Count; a++)
                {
                    Vector3 rpos = Global_Rooms[a].pos;
                    Vector2 rsize = Global_Rooms[a].size;

                    // The player must be within 1 unit of the room's pos vertically and inside a
                    // rectangle centred on pos, size.x wide in x and size.y deep in z. Example:
                    // pos (4,0,2) and size (6,4) accept x from 1 to 7 and z from 0 to 4. The first
                    // matching room in list order wins.
                    if (Mathf.Abs(ppos.y - rpos.y) < 1f && ppos.x >= (rpos.x - rsize.x / 2) && ppos.x <= (rpos.x + rsize.x / 2) && ppos.z >= (rpos.z - rsize.y / 2) && ppos.z <= (rpos.z + rsize.y / 2))
                    {
                        roomID = a;
                        break;
                    }
                }

            }


            // A hold above 0.3 shows the player's area_scanner child, and dropping below that
            // hides it; AreaScannerActive keeps SetActive from being called every frame.
            if (InteractHold > 0.3f)
            {
                if (!AreaScannerActive)
                {
                    AreaScannerActive = true;
                    PlayerObj.transform.Find("area_scanner").gameObject.SetActive(true);
                }

            }
            else if (AreaScannerActive)
            {
                AreaScannerActive = false;
                PlayerObj.transform.Find("area_scanner").gameObject.SetActive(false);
            }

            // Fires either on a full hold of 1 or on a click inside a room. InteractHold is set to
            // -1, so it has to climb from below zero before it can fire again.
            if (InteractHold >= 1f || roomID > -1)
            {

                InteractHold = -1;

                if (roomID > -1)
                {
                    // With left Control held, the click only records the room index and shows a
                    // notice; the return also skips the highlight call for this frame.
                    if (Input.GetKey(KeyCode.LeftControl))
                    {
                        copiedRoomID = roomID;
                        ShowCoInfo("<color=#0f0>Helyiség lemásolva: " + Global_Rooms[roomID].name + "</color>",3f);
                        return;
                    }

                    selectedRoomID = roomID;
                    RoomsData room = Global_Rooms[roomID];

                    GetCanvas("Tablet/Bar/room_name").GetComponent<TMP_InputField>().text = room.name;
                    GetCanvas("Tablet/Bar/room_color").GetComponent<Image>().color = room.color;
                    GetCanvas("Tablet/Bar/room_dropdown/room_type").GetComponent<TextMeshProUGUI>().text = GetCanvas("Tablet/Bar/room_dropdown/List").transform.GetChild(room.type).GetComponent<TextMeshProUGUI>().text;
                    TabletMenuVisible = true;
                    GetCanvas("Tablet").SetActive(true);


                    // The room's id, not its list index, is passed on to mark the room's elements.
                    MarkRoomEls(Global_Rooms[roomID].id);

                }
                else
                {
                    // On a hold with no room clicked, roomID is reused as an index into
                    // Global_Objects for the nearest Floor-tagged object within 1 unit; then a
                    // notice is shown.
                    float mindist = 999f;
                    roomID = -1;

                    for(int a = 0; a < Global_Objects.Count; a++)
                    {
                        if (Global_Objects[a].CompareTag("Floor"))
                        {
                            float fdist = Vector3.Distance(PlayerObj.transform.position, Global_Objects[a].transform.position);
                            if (mindist > fdist && fdist < 1f)
                            {
                                mindist = fdist;
                                roomID = a;
                            }
                        }
                    }

                    ShowCoInfo("<color=#fa0>Helyiség létrehozó kód megváltozott!</color>",3f);
                }


            }

            // The highlight is kept on for every frame the tablet is held.
            Rooms_Highlight(true);
            return;
        }

        Rooms_Highlight(false);
    }

    
    //--------------------------------------------------------------
    //
    //			    Torch
    //
    //--------------------------------------------------------------

    void UseTorch()
    {

        // Releasing the button drops the target, hides the rays and clears blockInteract, which is
        // set only while the rays are showing.
        if (Input.GetMouseButton(0) == false)
        {
            if(TorchTarget)
            {
                TorchTarget = null;
                CarryItem.transform.Find("Rays").gameObject.SetActive(false);
            }

            if (blockInteract)
                blockInteract = false;
        }

        if (CarryItem != null && CarryItemType.Item == "Renovator" && TorchTarget != null)
        {
            // While a target is worked, the rays are turned to a random roll angle every frame.
            CarryItem.transform.Find("Rays").transform.localEulerAngles = new Vector3(0f, 0f, Random.Range(0, 360));
        }


        if (Input.GetMouseButton(0) && CarryItemType != null && CarryItemType.Item == "Renovator")
        {

            // interactDelay is compared with unscaled real time, so work ticks keep their pace
            // whatever Time.timeScale is.
            if (interactDelay < Time.realtimeSinceStartup)
            {

                // All distances in this tool are measured from a point 0.2 units ahead of the
                // player.
                Vector3 from = PlayerObj.transform.position + PlayerObj.transform.forward * 0.2f;

                float eyeview = 1f;

                if (TorchTarget != null)
                {

                    if (blockInteract == false)
                    {
                        blockInteract = true;
                        CarryItem.transform.Find("Rays").gameObject.SetActive(true);
                    }

                    interactDelay = Time.realtimeSinceStartup + 0.1f;
                    float amount = 0.1f;

                    Vector3 to = TorchTarget.transform.position;
                    float dist = Vector3.Distance(from, to);

                    // The target is lost once out of reach (beyond 1 unit for ordinary objects,
                    // 2.1 for objects named Floor). structuresChanged is set to 3 both here and
                    // when the work is finished.
                    if ((TorchTarget.name != "Floor" && dist > eyeview) || (TorchTarget.name == "Floor" && dist > 2.1f))
                    {
                        TorchTarget = null;
                        structuresChanged = 3f;
                        return;
                    }

                    // Unfinished objects (State below 1) are built first, at 0.1 per tick. Only
                    // finished, damaged ones are repaired, at a quarter of that, 0.025 per tick.
                    // Ticks are 0.1 s apart while the button is held.
                    if (TorchTarget.GetComponent<Buildable>().Properties.State < 1f)
                    {

                        TorchTarget.GetComponent<Buildable>().SetBuildState(amount);

                    }
                    else if (TorchTarget.GetComponent<Buildable>().Damage > 0)
                    {
                        TorchTarget.GetComponent<Buildable>().Repair(amount / 4);
                    }
                    else
                    {
                        // Nothing is left to do: the target is dropped and the delay reset so a
                        // new search can run on the next frame.
                        TorchTarget = null;
                        interactDelay = Time.realtimeSinceStartup;
                        structuresChanged = 3f;
                        CarryItem.transform.Find("Rays").gameObject.SetActive(false);
                    }
                    return;
                }


                int objID = -1;
                float mindist = 999f;

                // Picks the nearest Buildable that is unfinished or damaged. Ordinary objects must
                // be within 1 unit and less than 0.5 apart in height. Floor objects get 2.1 for
                // both, tried only when the first test fails.
                for (int a = 0; a < Global_Objects.Count; a++)
                {
                    if (Global_Objects[a].GetComponent<Buildable>())
                    {
                        if (Global_Objects[a].GetComponent<Buildable>().Properties.State < 1f || Global_Objects[a].GetComponent<Buildable>().Damage > 0)
                        {
                            Vector3 to = Global_Objects[a].transform.position;
                            float dist = Vector3.Distance(from, to);
                            if (dist < eyeview && mindist > dist && Mathf.Abs(from.y - to.y) < 0.5f)
                            {
                                mindist = dist;
                                objID = a;
                            }
                            else if (Global_Objects[a].name == "Floor" && dist < 2.1f && mindist > dist && Mathf.Abs(from.y - to.y) <= 2.1f)
                            {
                                mindist = dist;
                                objID = a;
                            }
                        }
                    }
                }


                // A found target is worked from the next frame on; a miss waits 0.2 s before the
                // full scan runs again.
                if (objID > -1)
                {
                    TorchTarget = Global_Objects[objID];
                    interactDelay = Time.realtimeSinceStartup;
                }
                else
                {
                    interactDelay = Time.realtimeSinceStartup + 0.2f;
                }

            }
        }
    }
    
    

    public int GetStructureValue(Vector3 pos)
    {

        // x and z are rounded to the nearest integer and shifted by half the grid size, so the
        // grid is centred on the world origin; y is floored. Example with StructuresSize 64: pos
        // (-3.4, 2.7, 5.6) reads Structures[29, 2, 38]. A position outside the grid makes the
        // access throw IndexOutOfRangeException.
        Vector3Int roundpos = Vector3Int.RoundToInt(pos);

        roundpos.x += StructuresSize / 2;
        roundpos.y = (int)Mathf.Floor(pos.y);
        roundpos.z += StructuresSize / 2;

        return Structures[roundpos.x, roundpos.y, roundpos.z];
    }
    


    void CheckInteractables()
    {

        // Nothing is hovered or used while a heavy item is carried or both hands are full.
        if(CarryItem != null && CarryItemType.Heavy)
        {
            return;
        }
        else
        {
            if (CarryItem != null && CarryItem2 != null)
                return;
        }


        //----------------------

        if(checkInteractableTimer > 0f)
        {
            checkInteractableTimer -= Time.deltaTime;
        }
        else
        {

            // The candidate list is rebuilt at most every 3 seconds, counted down with frame time.
            // Objects added in between are seen only at the next rebuild, and null entries are
            // skipped.
            checkInteractableTimer = 3f;

            Interactables.Clear();
            ItemType itemType;
            NPC npc;

            foreach (GameObject go in Global_Objects)
            {
                if (go != null)
                {

                    itemType = go.GetComponent<ItemType>();

                    if (itemType)
                    {
                        // Only items that can be carried, used or broken become candidates.
                        if (itemType.CanCarry || itemType.Usable || itemType.Breakable)
                        {
                            Interactables.Add(go);
                        }
                    }
                }
            }


            foreach (GameObject go in Global_Units)
            {
                if (go != null)
                {
                    if (go.CompareTag("Npc"))
                    {
                        npc = go.GetComponent<NPC>();
                        // Only Worker and OfficeWorker NPCs count, and only while their stayTimer
                        // is above 5; the same limit is checked again every frame below.
                        if (npc.NPC_Type != NPC.NPC_Types.Worker && npc.NPC_Type != NPC.NPC_Types.OfficeWorker)
                            continue;

                         if (npc.stayTimer > 5f)
                        {
                            Interactables.Add(go);
                        }

                    }
                }
            }

        }

        //----------------------


        

        if (!Input.GetMouseButton(0) && MineTarget != null)
        {
            // Mining stops as soon as the button is released.
            MineTarget = null;
        }


        if (!ConstructionMode && !ZoneMode && ControlEnabled)
        {

            // The mouse ray is cut with the horizontal plane at the player's height. Example: ray
            // origin y 10, player y 1, direction (0,-0.5,0.5) give dif 9 and mToGround (0,1,-1).
            // mWorldPos is then the origin moved 9 down and 9 forward in z.
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            float dif = ray.origin.y - PlayerObj.transform.position.y;
            Vector3 mToGround = ray.direction / ray.direction.y;
            Vector3 mWorldPos = ray.origin - mToGround * dif;


            float distance;
            float mindist = 999f;

            // The candidate is chosen again only when the cursor has moved and the button is up,
            // so the target stays fixed while the button is held.
            if (!Input.GetMouseButton(0) && CursorPosOld != Input.mousePosition)
            {

                CursorPosOld = Input.mousePosition;
                ReadyForInteract = null;
                ReadyForInteractInfo = "";
                Vector3 to;
                ItemType ityp;

                for (int a = 0; a < Interactables.Count; a++)
                {
                    if (Interactables[a] != null)
                    {
                        if (Interactables[a].CompareTag("Npc"))
                        {
                            to = Interactables[a].transform.position;
                            distance = 0.8f;
                        }
                        else
                        {
                            // An optional child named center gives the reference point; otherwise
                            // the object's own position is used.
                            Transform tobj = Interactables[a].transform.Find("center");
                            if (tobj)
                            {
                                to = tobj.transform.position;
                            }
                            else
                            {
                                to = Interactables[a].transform.position;
                            }

                            ityp = Interactables[a].GetComponent<ItemType>();
                            // Items with InDock above zero get a 1.2 pick radius instead of 0.8.
                            if(ityp && ityp.Properties.InDock > 0)
                                distance = 1.2f;
                            else
                                distance = 0.8f;
                        }

                        // The cursor point must lie within InteractRange of the player and within
                        // the pick radius of the object, and the object must not be in either
                        // hand.
                        if (Vector3.Distance(mWorldPos, PlayerObj.transform.position) <= InteractRange && Vector3.Distance(mWorldPos, to) <= distance && Interactables[a] != CarryItem && Interactables[a] != CarryItem2)
                        {
                            // The score adds the cursor-to-object and player-to-object distances,
                            // so the object near both wins. Example: 0.3 + 1.0 = 1.3 beats 0.1 +
                            // 1.5 = 1.6.
                            float vdist = Vector3.Distance(mWorldPos, to) + Vector3.Distance(PlayerObj.transform.position, to);
                            if (mindist > vdist)
                            {
                                mindist = vdist;
                                ReadyForInteract = Interactables[a];
                                // Components are cached once per selection; each RFI_ field is
                                // null for a component the object lacks.
                                RFI_ItemType = ReadyForInteract.GetComponent<ItemType>();
                                RFI_Buildable = ReadyForInteract.GetComponent<Buildable>();
                                RFI_NPC = ReadyForInteract.GetComponent<NPC>();
                            }
                        }

                    }
                }
            }

            if (ReadyForInteract != null)
            {
                if (ReadyForInteract.CompareTag("Npc"))
                {
                    // Checked again every frame because the choice is only renewed on cursor
                    // moves: an NPC whose stayTimer fell to 5 or below is dropped, and so is an
                    // item now carried.
                    if (RFI_NPC.stayTimer <= 5f)
                    {
                        ReadyForInteract = null;
                    }
                }
                else
                    if (ReadyForInteract == CarryItem || ReadyForInteract == CarryItem2)
                    {
                        ReadyForInteract = null;
                    }
            }


            if (ReadyForInteract != null)
            {

                Collider fc = null;

                // The collider is looked up in this order: the proxy child for NPCs; otherwise the
                // collider child, then Object/collider, then the object's own collider.
                if (ReadyForInteract.CompareTag("Npc"))
                {
                    fc = ReadyForInteract.transform.Find("proxy").GetComponent<Collider>();
                }
                else
                {
                    Transform tr = ReadyForInteract.transform.Find("collider");
                    if (tr)
                    {
                        fc = tr.GetComponent<Collider>();
                    }
                    else
                    {
                        tr = ReadyForInteract.transform.Find("Object/collider");
                        if (tr)
                        {
                            fc = tr.GetComponent<Collider>();
                        }
                        else
                        {
                            fc = ReadyForInteract.GetComponent<Collider>();
                        }
                    }
                }


                if (fc)
                {

                    // The collider is enabled just for the raycast and restored afterwards, since
                    // Collider.Raycast misses disabled colliders. The raycast confirms that the
                    // mouse is over the object's shape, not just near its point.
                    bool fcstate = fc.enabled;
                    fc.enabled = true;

                    ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                    if (fc.Raycast(ray, out RaycastHit hit, 100f) == false)
                    {
                        ReadyForInteract = null;
                    }
                    else
                    {

                        // A Computer has a use_Radio part. A hit on it sets ReadyForInteractInfo
                        // to Radio, which later sends the use to UseRadio and lets the check below
                        // pass without power.
                        if (ReadyForInteract.name == "Computer")
                        {
                            if (ReadyForInteract.transform.Find("use_Radio").GetComponent<Collider>().Raycast(ray, out hit, 100f))
                            {
                                ShowDevInfo(4, "Radio", 1f);
                                ReadyForInteractInfo = "Radio";
                            }
                            else
                            {
                                ShowDevInfo(4, "Computer", 1f);
                            }

                        }
                    }

                    fc.enabled = fcstate;
                }

            }



            if (ReadyForInteract != null && ReadyForInteract.CompareTag("Door"))
            {
                // A door is not offered when it is powered and automatic, when its state is
                // neither 0 nor 1, or while suckAir is above zero.
                if (ReadyForInteract.GetComponent<ItemType>().PowerOn && ReadyForInteract.GetComponent<Door>().Automatic)
                {
                    ReadyForInteract = null;
                }
                else
                    if (ReadyForInteract.GetComponent<Door>().state != 0 && ReadyForInteract.GetComponent<Door>().state != 1)
                    {
                        ReadyForInteract = null;
                    }
                    else
                        if (ReadyForInteract.GetComponent<Door>().suckAir > 0)
                        {
                            ReadyForInteract = null;
                        }
            }


            if (ReadyForInteract != null)
            {

                bool WorkingValid = true;


                if (ReadyForInteract.CompareTag("Npc"))
                {

                    SetCursorInfo(mWorldPos, ReadyForInteract.name);
                    if(Input.GetMouseButton(0))
                    {
                        // Holding the button on an NPC keeps it in place for 3 and turns it to
                        // look at the player.
                        RFI_NPC.holdMove = 3f;
                        RFI_NPC.holdMoveLook = PlayerObj;
                    }

                }
                else
                {
                    // showtext picks the label icon: 1 for carry, 2 for breakable, 3 for usable;
                    // the later test wins when several apply.
                    int showtext = 1;

                    if (RFI_ItemType.Breakable)
                        showtext = 2;

                    if (RFI_ItemType.Usable)
                        showtext = 3;


                    // Unfinished buildables are not workable, and neither are unpowered ones that
                    // need power; a Radio hit lifts only the power rule.
                    if (RFI_Buildable && RFI_Buildable.Properties.State < 1f)
                        WorkingValid = false;


                    if(RFI_Buildable && RFI_ItemType)
                    {
                        if (!RFI_ItemType.PowerOn && !RFI_Buildable.UseWithoutPower)
                        {
                            if (ReadyForInteractInfo == "")
                                WorkingValid = false;
                        }
                    }

                    



                    // While mining, the target takes 5 to 14 damage every 0.1 s (the integer
                    // Random.Range excludes 15) and is released once Damage returns zero or less.
                    // The return skips outlining and the normal action on these frames.
                    if (MineTarget != null)
                    {
                        if (MineTarget == ReadyForInteract && interactDelay < Time.realtimeSinceStartup)
                        {
                            if (ReadyForInteract.GetComponent<ItemType>().Damage(Random.Range(5,15)) <= 0)
                            {
                                MineTarget = null;
                            }

                            interactDelay = Time.realtimeSinceStartup + 0.1f;

                            SetCursorInfo(mWorldPos, ReadyForInteract.GetComponent<ItemType>().Item);
                        }
                        return;
                    }

                    if (WorkingValid)
                    {
                        if (Input.GetMouseButton(0))
                        {
                            // While the button is pressed, the label shows the item name with a #
                            // prefix.
                            SetCursorInfo(mWorldPos, "#" + ReadyForInteract.GetComponent<ItemType>().Item);
                        }
                        else
                        {
                            if(ReadyForInteractInfo != "")
                                SetCursorInfo(mWorldPos, ReadyForInteractInfo, showtext);
                            else
                                SetCursorInfo(mWorldPos, ReadyForInteract.GetComponent<ItemType>().Item, showtext);
                        }
                    }
                    else
                    {
                        SetCursorInfo(Vector3.zero, "");
                    }
                }


                
                // The outline moves only when the target changes. The old one is cleared, and the
                // new one is set only if the object has SetOutline and is workable.
                if(OutlinedObject != ReadyForInteract)
                {
                    
                    if (OutlinedObject != null)
                    {
                        OutlinedObject.GetComponent<SetOutline>().ChangeSelection(false);
                    }
                    
                    if (ReadyForInteract.GetComponent<SetOutline>() && WorkingValid)
                    {
                        SetOutlinedMark(ReadyForInteract);
                    }
                }
                

                // An action needs a full hold of 1, a workable target and a passed cooldown.
                // MineTarget keeps this path open even with the button up.
                if ((Input.GetMouseButton(0) || MineTarget != null) && InteractHold >= 1f && WorkingValid && interactDelay < Time.realtimeSinceStartup)
                {

                    // The hold is set below zero so it must build up again before the next action.
                    InteractHold = -1f;

                    bool hold = false;
                    float interactCd = 0.5f;


                    if (ReadyForInteract.CompareTag("Npc"))
                    {

                        CommandCircle_Show = true;
                        CommandCircle_Target = ReadyForInteract;

                        // Workers get seven commands, office workers three, any other NPC type
                        // only Auto; the list is passed to ShowUp as one comma-separated string.
                        if (RFI_NPC.NPC_Type == NPC.NPC_Types.Worker)
                        {
                            GetCanvas("CommandCircle").GetComponent<CommandCircle>().ShowUp("Rest,Follow,Auto,Build,Repair,Mine,Store");
                        }
                        else
                        {

                            if (RFI_NPC.NPC_Type == NPC.NPC_Types.OfficeWorker)
                                GetCanvas("CommandCircle").GetComponent<CommandCircle>().ShowUp("Rest,Follow,Work");
                            else
                                GetCanvas("CommandCircle").GetComponent<CommandCircle>().ShowUp("Auto");

                        }

                    }
                    else
                    {

                        bool handFree = true;
                        if (CarryItem != null)
                        {
                            handFree = false;
                        }


                        bool equip = false;
                        // Carried equipment blocks picking up, while any carried item at all
                        // blocks mining.
                        if (CarryItem != null && CarryItemType.Equipment)
                        {
                            equip = true;
                        }


                        // This reach test uses the object's own position and InteractRange, not
                        // the cursor point; when it fails, a notice is shown.
                        if (Vector3.Distance(PlayerObj.transform.position, ReadyForInteract.transform.position) <= InteractRange)
                        {

                            if (RFI_ItemType.CanCarry && !equip)
                            {

                                // A Blueprint is not carried: it sends a Com message, and it is
                                // removed from Global_Objects before Destroy so the list keeps no
                                // destroyed entry.
                                if (RFI_ItemType.Item == "Blueprint")
                                {
                                    GetCanvas("Com").GetComponent<ComSat>().Message(20, "John", "Nice!\r\nYou found a blueprint!", "Umm.. thanks!");
                                    Global_Objects.Remove(RFI_ItemType.gameObject);
                                    Destroy(RFI_ItemType.gameObject);
                                }
                                else
                                {
                                    PickUpItem(ReadyForInteract);
                                }
                                InteractBlock = true;
                                hold = true;

                            }
                            else if (RFI_ItemType.Usable)
                            {

                                // Usable buildables that need a room run RoomCheck before being
                                // used.
                                if (RFI_Buildable && RFI_Buildable.Properties.RoomRequired)
                                {
                                    RFI_ItemType.RoomCheck();
                                }

                                if ((RFI_ItemType.Item) == "Computer")
                                {

                                    SetCursorInfo(Vector3.zero, "");

                                    if (ReadyForInteractInfo == "Radio")
                                    {
                                        UseRadio();
                                    }
                                    else
                                    {
                                        // Toggles the Computer canvas; player control is off while
                                        // it is open, and ComputerShow mirrors its state.
                                        GameObject canCom = GameObject.Find("Canvas").transform.Find("Computer").gameObject;
                                        canCom.SetActive(!canCom.activeSelf);

                                        ControlEnabled = !canCom.activeSelf;
                                        ComputerShow = canCom.activeSelf;
                                    }

                                }
                                else if (RFI_ItemType.Item == "Intercom")
                                {
                                    UseIntercom();
                                }
                                else
                                {
                                    // For other usable items, Interact returning 1 counts as a
                                    // hold and is cleaned up below like a pickup.
                                    if (RFI_ItemType.Interact() == 1)
                                    {
                                        hold = true;
                                    }
                                }


                                // Using an item sets a 0.2 s cooldown instead of the default 0.5;
                                // starting to mine sets none.
                                interactCd = 0.2f;

                            }
                            else if (RFI_ItemType.Breakable && handFree)
                            {

                                // Breakables can only be mined with empty hands; MineTarget then
                                // drives the damage block above on later frames.
                                MineTarget = ReadyForInteract;
                                interactCd = 0f;
                            }

                        }
                        else
                        {
                            ShowCoInfo("Túl messze van!", 2f);
                        }
                    }


                    // After a pickup or a held use, the label, outline mark and selection are
                    // cleared so the object in hand is not left outlined.
                    if (hold)
                    {
                        SetCursorInfo(mWorldPos, "");
                        SetOutlinedMark();
                        if (ReadyForInteract.GetComponent<SetOutline>())
                            ReadyForInteract.GetComponent<SetOutline>().ChangeSelection(false);
                    }

                    interactDelay = Time.realtimeSinceStartup + interactCd;

                }

            }
            else
            {
                SetCursorInfo(mWorldPos, "");


                if (OutlinedObject != null)
                {

                    // Objects without SetOutline only log their name here.
                    if (OutlinedObject.GetComponent<SetOutline>())
                        OutlinedObject.GetComponent<SetOutline>().ChangeSelection(false);
                    else
                        Debug.Log("No outline for: " + OutlinedObject.name);
                        


                }
                SetOutlinedMark();


            }
        }
    }
    
    
    
    /// <summary>
    /// With no argument it clears the mark and sets InteractHold to 0, so losing a target cancels a
    /// hold in progress. With an object it does not unmark a previous one, so callers clear that
    /// first.
    /// </summary>
    void SetOutlinedMark(GameObject go = null)
    {
        if (go != null)
        {
            OutlinedObject = go;
            OutlinedObjectScr = OutlinedObject.GetComponent<ItemType>();
            ChangeOutlined(OutlinedObject.transform, true);
        }
        else if (OutlinedObject != null)
        {
            ChangeOutlined(OutlinedObject.transform, false);
            OutlinedObject = null;
            OutlinedObjectScr = null;
            InteractHold = 0f;
        }
    }

    void ChangeOutlined(Transform tr, bool set)
    {

        // Only objects on layer 0 switch to 18 and back, so children on other layers keep theirs
        // through the recursion. Example: a child on layer 5 stays 5 when marked and when
        // unmarked.
        if (set && tr.gameObject.layer == 0)
        {
            tr.gameObject.layer = 18;
        }
           

        if (!set && tr.gameObject.layer == 18)
        {
            tr.gameObject.layer = 0;
        }

        for (int a = 0; a < tr.childCount; a++)
        {
            ChangeOutlined(tr.GetChild(a), set);
        }

    }

    // Labels what is under the cursor at its place on screen; an empty text hides the label, but
    // not a prompt of Globals.InteractText, which hides itself 0.1 s after its last call.
    public void SetCursorInfo(Vector3 pos, string text, int icon=0)
    {
        InteractDot.SetActive(text != "" || Globals.InteractOn == 1);
        if (text == "")
        {
            return;
        }
        InteractDot.transform.Find("bg/info").GetComponent<TextMeshProUGUI>().text = text;
        // Screen pixels are divided by CanvasScale to get canvas units for anchoredPosition.
        Vector3 uiPos = Camera.main.WorldToScreenPoint(pos) / CanvasScale;
        InteractDot.GetComponent<RectTransform>().anchoredPosition = new Vector2(uiPos.x, uiPos.y);
    }
    

    /// <summary>
    /// Every Canisterdock within 1 unit that has a connect child snaps the canister to that child's
    /// pose and makes its Rigidbody kinematic; with several docks in range, the last one in list
    /// order sets the final pose.
    /// </summary>
    void CheckCanister(GameObject go)
    {
        for (int a = 0; a < Global_Objects.Count; a++)
        {
            if (Vector3.Distance(go.transform.position, Global_Objects[a].transform.position) < 1f)
            {
                Buildable bs = Global_Objects[a].GetComponent<Buildable>();
                if(bs && bs.Item == "Canisterdock")
                {
                    Transform tr = bs.transform.Find("connect");
                    if (tr)
                    {

                        go.GetComponent<Rigidbody>().isKinematic = true;
                        go.transform.position = tr.transform.position;
                        go.transform.eulerAngles = tr.transform.eulerAngles;

                        Debug.Log("Canister docked");
                    }
                }
            }
        }
    }
    


    void MovePlayerOnFloor()
    {

        if (floorObject == null)
        {
            // A zero floorObjectPos means there is no previous position, so the first frame on a
            // new floor moves nothing.
            floorObjectPos = Vector3.zero;
            return;
        }

        // On an Asteroid the player is moved by the asteroid's displacement since the last frame;
        // displacements of 5 or more are not applied.
        if (floorObject.name == "Asteroid")
        {
            if (floorObjectPos != Vector3.zero)
            {
                Vector3 direction = floorObject.transform.position - floorObjectPos;

                if (Mathf.Abs(direction.magnitude) < 5f)
                {
                    PlayerObj.transform.position += direction;
                }
            }

            floorObjectPos = floorObject.transform.position;
        }
    }

    void ControlJetpack()
    {

        // The probe starts 0.5 above the feet and reaches 1.5 down, so it finds ground up to 1
        // unit below the feet, on layers 9 and 11 only.
        Ray ray = new Ray(PlayerObj.transform.position + new Vector3(0, 0.5f, 0), new Vector3(0, -1, 0));
        int layerMask = (1 << 9) + (1 << 11);

        // While jetpackDelay is above zero the probe is skipped, so a jetpack that has just
        // started is not switched off by nearby ground.
        if (jetpackDelay <= 0f && Physics.Raycast(ray, out RaycastHit hit, 1.5f, layerMask))
        {
            lastFloorPos = PlayerObj.transform.position;

            // floorObject is the root of the hit object; floorType is 1 for names starting with
            // asteroid in any letter case, 2 for other floors and 0 in the air.
            floorObject = hit.collider.transform.root.gameObject;

            floorName = hit.collider.transform.gameObject.name.ToLower();

            if (floorName.StartsWith("asteroid"))
            {
                floorType = 1;
            }
            else
            {
                floorType = 2;
            }

            if (JetPackOn)
                JetPack(false);
        }
		else
			if (OnStairs == 0)
			{
                // With no floor and no stairs, the jetpack starts if energy is above 0.25;
                // otherwise the player is put back at the last floor position and a notice is
                // shown.
                floorType = 0;
                floorObject = null;
                if (!JetPackOn)
                {
                    if (JetPackEnergy > 0.25f)
                    {
                        JetPack(true);

                        jetpackDelay = 1f;
                    }
                    else
                    {
                        PlayerObj.transform.position = lastFloorPos;
                        ShowCoInfo("<color=#f00>A hátirakétád lemerült!</color>", 2f);
                    }
                }
			}


        // When the jetpack is off, energy recharges at 0.05 per second, from empty to full in 20
        // s, clamped at 1.
        if (JetPackOn == false && JetPackEnergy < 1f)
        {
            JetPackEnergy += Time.deltaTime * 0.05f;

            if (JetPackEnergy > 1f)
                JetPackEnergy = 1f;

            RefreshJetpackDisplay();

        }
        else
            if(JetPackOn)
        {

            // Flying drains 0.05 per second while moving and 0.01 while hovering still, so a full
            // charge lasts 20 s or 100 s.
            if (Mathf.Abs(playerAccX) > 0f || Mathf.Abs(playerAccZ) > 0f)
            {

                if (JetPackEnergy > 0f)
                    JetPackEnergy -= Time.deltaTime * 0.05f;
            }
            else
            {
                if (JetPackEnergy > 0f)
                    JetPackEnergy -= Time.deltaTime * 0.01f;
            }

            // Energy never drops below 0.01 while flying, so it stays above zero.
            if (JetPackEnergy <= 0f)
                JetPackEnergy = 0.01f;


            RefreshJetpackDisplay();

        }


        // The canvas is shown once energy falls below full and hidden 2 s after it is full again.
        // The timer is reset every frame below full, so the show coroutine starts only when the
        // timer has run out.
        if (JetPackEnergy < 1f)
        {
            if (JetpackCtimer <= 0f)
            {
                StartCoroutine(ShowJetpackCanvas(true));
            }

            JetpackCtimer = 2f;
        }
        else
            if (JetpackCtimer > 0f)
        {
            JetpackCtimer -= Time.deltaTime;

            if (JetpackCtimer <= 0f)
            {
                StartCoroutine(ShowJetpackCanvas(false));
            }
        }




        // While flying, PageUp and PageDown move between levels 1 and 8; a level below 1 is raised
        // to 1.
        if (JetPackOn && Input.GetKeyDown(KeyCode.PageUp) && onLevel < 8f)
        {
            onLevel += 1f;
            ChangeVisibleLevels();
        }
        else
            if (JetPackOn && Input.GetKeyDown(KeyCode.PageDown) && onLevel > 1f)
        {
            onLevel -= 1f;
            ChangeVisibleLevels();
        }
        else if (JetPackOn && onLevel < 1f)
        {
            onLevel = 1f;
        }


        if(JetPackOn)
        { 
            Vector3 ppos = PlayerObj.transform.position;
            // The hover height is onLevel + 0.2; the player moves toward it at 1 unit per second
            // and stops exactly on it. Example: from y 1.5 to level 2 (2.2) takes 0.7 s.
            float pleft = onLevel + 0.2f;

            if (ppos.y < pleft)
            {

                ppos.y += Time.deltaTime;
                if(ppos.y > pleft)
                {
                    ppos.y = pleft;
                }
                PlayerObj.transform.position = ppos;
            }
            else if (ppos.y > pleft)
            {

                ppos.y -= Time.deltaTime;
                if (ppos.y < pleft)
                {
                    ppos.y = pleft;
                }
                
                PlayerObj.transform.position = ppos;
            }
        }

        
        if (JetPackOn)
        {
            // The tilt grows 15 per second while flying and can pass 15 by one frame's step; it
            // falls 50 per second when not flying, clamped at 0.
            if (JetPackAngle < 15f)
                JetPackAngle += Time.deltaTime * 15f;
        }
        else
        if(JetPackAngle > 0f)
        {
            JetPackAngle -= Time.deltaTime * 50f;
            if (JetPackAngle < 0f)
                JetPackAngle = 0f;
        }

    }





    public void ElevatorObj(Elevator scr)
    {
        // UseElevator clears this again once the player is more than 1 unit from the elevator.
        nearestElevator = scr;
    }


    void UseElevator()
    {
        if (nearestElevator == null || Vector3.Distance(PlayerObj.transform.position, nearestElevator.gameObject.transform.position) > 1f)
        {
            nearestElevator = null;
            return;
        }

        // The stored coroutine handle blocks a second ride while one is running.
        if (_UsingElevator != null)
            return;


        Vector3 downlevel = nearestElevator.nav_down.transform.position;


        // A ride starts only within 0.3 of the elevator's nav_down point; the elevator's direction
        // picks the sign. Otherwise a notice is shown.
        if (Vector3.Distance(PlayerObj.transform.position, downlevel) < 0.3f)
        {
            if (nearestElevator.Elev_lower != null && nearestElevator.direction == -1)
            {
                _UsingElevator = StartCoroutine(UsingElevator(-1));
                return;
            }

            if (nearestElevator.Elev_lower != null && nearestElevator.direction == 1)
            {
                _UsingElevator = StartCoroutine(UsingElevator(+1));
                return;
            }

            // The notice is shown only every tenth frame, so standing on the spot does not repeat
            // it every frame.
            if(Time.frameCount % 10 == 0)
                ShowCoInfo("A felvonó nem használható!",3f);

        }
    }

    IEnumerator UsingElevator(int dir)
    {

        inElevator = true;
        float lerp = 0f;

        // The Rigidbody is kinematic during the ride so physics does not act on the moved player.
        // The loop moves 2 units per second for about 1 second, roughly 2 units in all.
        PlayerObj.GetComponent<Rigidbody>().isKinematic = true;

        while (lerp < 1f)
        {
            lerp += Time.deltaTime;
            PlayerObj.transform.position += new Vector3(0f, Time.deltaTime * 2f, 0f) * dir;
            yield return null;
        }

        // The rider is two levels up or down: the levels are shown for the stop he stands at.
        onLevel += 2f * dir;
        ChangeVisibleLevels();
        // Physics is restored and the handle cleared, which allows the next ride.
        PlayerObj.GetComponent<Rigidbody>().isKinematic = false;

        inElevator = false;
        _UsingElevator = null;
    }


}
