/*
 * Links an elevator pad to the pad directly above or below it and hands units standing on it to
 * the lift. CheckElevs must run before the pad does anything, because PowerOn starts false. It
 * finds the partner in the pad's direction and sets the sign, light, arrow, effects and cached
 * PowerOn. Every fifth frame, Update drops NPCs whose needElevator is 0 and passes each unit on
 * the pad to ElevatorObj: the player through sp_ctrl.CTRL, NPCs directly. The npcUsedUp and
 * npcUsedDown id lists make each NPC trigger once per direction until NPCExit or pruning removes
 * its id.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Elevator : MonoBehaviour
{
    List<GameObject> skip = new List<GameObject>(0);
    public float waitForUse = 1;
    /// <summary>
    /// -1 links to the pad one level below, 1 to the pad one level above.
    /// </summary>
    public int direction = -1;

    /// <summary>
    /// Ids of NPCs already handed over for a ride in each direction; NPCExit and the pruning in
    /// Update remove them.
    /// </summary>
    public List<int> npcUsedDown = new List<int>(0);
    public List<int> npcUsedUp = new List<int>(0);

    /// <summary>
    /// The NPC objects behind those ids, kept so Update can see when their needElevator returns to
    /// 0.
    /// </summary>
    public List<NPC> npcUsed = new List<NPC>(0);

    public GameObject nav_down;
    public GameObject nav_up;
    Transform t1;
    Vector3 n1;
    Vector3 n2;
    Vector3 p1;
    /// <summary>
    /// Partner pad in the current direction, which is the pad above when direction is 1; null when
    /// no pad qualifies.
    /// </summary>
    public GameObject Elev_lower;
    float timer;
    /// <summary>
    /// Cached from CheckElevs; Update does nothing while it is false.
    /// </summary>
    bool PowerOn;

    NPC npc;

    void Start()
    {
        nav_down = transform.Find("nav_left").gameObject;
    }
    /// <summary>
    /// Finds the partner and refreshes the pad's display. A partner must be a Buildable "Elevator"
    /// with Properties.State 1 and exactly the same x, z and yaw. When several pads qualify, the
    /// last one in Global_Objects wins.
    /// </summary>
    public void CheckElevs() {

        Elev_lower = null;

        for (int n=0; n < sp_ctrl.Global_Objects.Count;n++) {
            Buildable b = sp_ctrl.Global_Objects[n].GetComponent<Buildable>();
            if (b) {
                if (b.Item == "Elevator" && b.Properties.State == 1) {
                    
                    t1 = sp_ctrl.Global_Objects[n].transform;//above

                    if (t1.position.x == transform.position.x && t1.position.z == transform.position.z && t1.eulerAngles.y == transform.eulerAngles.y) {
                        // Levels are two units tall. A pad at y 4 is level 2 and one at y 6.5 is
                        // level 3, giving delta 1, which links only when direction is 1.
                        float delta = Mathf.Floor(t1.transform.position.y / 2) - Mathf.Floor(transform.position.y / 2);
                        if (delta == 1 && direction == 1) {
                            Elev_lower = sp_ctrl.Global_Objects[n];
                        } else if (delta == -1 && direction == -1) {
                            Elev_lower = sp_ctrl.Global_Objects[n];
                        }
                    }

                }
            }
        }
        // Without power the sign shows a dark red X and PowerOn is cleared, so Update stops
        // handing over units.
        if (GetComponent<Buildable>().PowerOn == false) {
            TextMeshProUGUI t = transform.Find("Object/canv/bg/text_l").GetComponent<TextMeshProUGUI>();
            t.text = "X";
            t.color = new Color(0.25f, 0, 0);
            transform.Find("Object/Light").GetComponent<Light>().color = new Color(0.5f, 0, 0);
            transform.Find("Object/effect_down").gameObject.SetActive(false);
            transform.Find("Object/effect_up").gameObject.SetActive(false);            
            transform.Find("Object/arrow").gameObject.SetActive(false);
            PowerOn = false;
        } else {
            //downdir
            if (Elev_lower != null && direction == -1) {
                transform.Find("Object/effect_down").gameObject.SetActive(true);
                TextMeshProUGUI t = transform.Find("Object/canv/bg/text_l").GetComponent<TextMeshProUGUI>();
                t.text = "DOWN";
                t.color = new Color(0, 1, 0.1f);
                transform.Find("Object/Light").GetComponent<Light>().color = new Color(0.5f, 1, 0.5f);
                transform.Find("Object/arrow").localEulerAngles = new Vector3(0,0,180);
                transform.Find("Object/arrow").gameObject.SetActive(true);
                PowerOn = true;
            } else if (Elev_lower != null && direction == 1) {
                transform.Find("Object/effect_up").gameObject.SetActive(true);
                TextMeshProUGUI t = transform.Find("Object/canv/bg/text_l").GetComponent<TextMeshProUGUI>();
                t.text = "UP";
                t.color = new Color(0, 1, 0.1f);
                transform.Find("Object/Light").GetComponent<Light>().color = new Color(0.5f, 1, 0.5f);
                transform.Find("Object/arrow").localEulerAngles = new Vector3(0, 0, 0);
                transform.Find("Object/arrow").gameObject.SetActive(true);
                PowerOn = true;
            } else {
                transform.Find("Object/effect_down").gameObject.SetActive(false);
                transform.Find("Object/effect_up").gameObject.SetActive(false);
                TextMeshProUGUI t = transform.Find("Object/canv/bg/text_l").GetComponent<TextMeshProUGUI>();
                t.text = "X";
                t.color = new Color(0.5f, 0, 0);
                transform.Find("Object/Light").GetComponent<Light>().color = new Color(1, 0.5f, 0.5f);
                transform.Find("Object/arrow").gameObject.SetActive(false);
                PowerOn = true;
            }
        }
    }

    /// <summary>
    /// dir above zero frees the id for another upward ride; otherwise it frees it for a downward
    /// one.
    /// </summary>
    public void NPCExit(int id, int dir) {
        if (dir > 0) {
            npcUsedUp.Remove(id);
        }else {
            npcUsedDown.Remove(id);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!PowerOn) { return; }
        //Kick away NPC From the list
        if (Time.frameCount % 5 == 0) {
            for (int n = 0; n < npcUsed.Count; n++) {
                if (npcUsed[n].needElevator == 0) {
                    npcUsedUp.Remove(npcUsed[n].npcID);
                    npcUsedDown.Remove(npcUsed[n].npcID);
                    npcUsed.RemoveAt(n);
                }
            }
        }
        //Check for NPS
        if (Time.frameCount % 5 == 0)
        {
            for (int n = 0; n < sp_ctrl.Global_Units.Count; n++)
            {
                if (sp_ctrl.Global_Units[n] != null)
                {
                    // A unit counts as on the pad when it is within 0.5 units in distance and
                    // within 0.5 in height.
                    if (Vector3.Distance(sp_ctrl.Global_Units[n].transform.position, transform.position) < 0.5f && 
                        Mathf.Abs(sp_ctrl.Global_Units[n].transform.position.y - transform.position.y)<0.5f)
                    {
                        // The player is passed to the controller on every checked frame while
                        // standing here, with no id list.
                        if (sp_ctrl.Global_Units[n].name == "Player") { 
                            sp_ctrl.CTRL.ElevatorObj(this); 
                        }
                        else {
                            npc = sp_ctrl.Global_Units[n].GetComponent<NPC>();
                            if (npc) {
                                // needElevator above zero means the NPC wants to go up and below
                                // zero means down. An NPC already listed for that direction is
                                // skipped.
                                if (npc.needElevator > 0 && !npcUsedUp.Contains(npc.npcID)) {
                                    npcUsed.Add(npc);
                                    npcUsedUp.Add(npc.npcID);
                                    npc.ElevatorObj(this);
                                } else if (npc.needElevator < 0 && !npcUsedDown.Contains(npc.npcID)) {
                                    npcUsed.Add(npc);
                                    npcUsedDown.Add(npc.npcID);
                                    npc.ElevatorObj(this);
                                }
                            }
                        }
                    }
                }
            }
        }

    }
}
