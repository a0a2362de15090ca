/*
 * Animates a sliding door. Its open fraction state runs from 0 to 1 and moves DoorObj from its
 * start position by OpenPos times state, with DoorObj2 mirrored in x. When powered, it scans
 * sp_ctrl.Global_Units for anyone in the DetectArea collider or within range, opens while someone
 * is found and closes delay seconds after the last detection. When unpowered, each OpenClose call
 * toggles the target and the door creeps there at an uneven speed. An airlock pumps air from the
 * cell in front into canisters, an optional tunnel extends and seals the door open, and a blast
 * door's warning lights show the sealed state.
 */
using System.Collections.Generic;
using UnityEngine;

public class Door : MonoBehaviour
{
    public GameObject DoorObj;
    public GameObject DoorObj2;
    public GameObject Tunnel;
    /// <summary>
    /// Tunnel extension from 0 to 1; its z scale is lerped from 0.5 to 3.
    /// </summary>
    public float TunnelState;
    public bool TunnelActive;
    public GameObject Occuppied;

    public float range = 3;
    public float delay = 3;
    public float speed = 1;
    public Vector3 OpenPos = Vector3.zero;
    public GameObject[] Leds = new GameObject[0];
    /// <summary>
    /// Target for the door: 1 opens and 0 closes, and state moves toward it each frame.
    /// </summary>
    int openclose;
    Vector3 DefaultPos = Vector3.zero;
    /// <summary>
    /// Seconds left before a powered door closes. It is refilled with delay on every frame someone
    /// is detected.
    /// </summary>
    float delayT;
    public float state;
    public bool Sealed;
    ItemType scr;
    bool LedOn;
    Buildable b;
    public bool Automatic;
    /// <summary>
    /// While this is above zero, the unit scan runs even when the door is not automatic or has no
    /// power. Each detection sets it back to 1.
    /// </summary>
    float lastDetect;
    /// <summary>
    /// Starts true so that a door which begins unsealed gets its red colour on its first frame.
    /// </summary>
    bool sealedOld = true;

    Vector3 p1;
    Vector3 p2;

    List<GameObject> warningLights = new List<GameObject>(0);
    float warningLightTimer;

    Collider detectArea;

    //airlock
    public float suckAir;
    float suckAirSec;

    void Start()
    {
        DefaultPos = DoorObj.transform.localPosition;

        b = GetComponent<Buildable>();
        p1 = transform.position;

        Transform t = transform.Find("DetectArea");
        // When present, this collider's bounds replace the range test.
        if (t) { detectArea = t.GetComponent<Collider>(); }

        if (name == "Blastdoor") {
            warningLights.Add(transform.Find("Object/warninglight1").gameObject);
            warningLights.Add(transform.Find("Object/warninglight2").gameObject);
        }


        scr = GetComponent<ItemType>();
        // A door that starts at least half open resumes at 0.9. Without power, OpenClose flips
        // openclose to 1 so the door finishes opening.
        if (state >= 0.5f) {
            state = 0.9f;
            OpenClose();
        }

    }
    /// <summary>
    /// Operates the door by hand. A powered airlock starts 8 seconds of pumping instead of moving.
    /// Any unpowered door flips its target and gets a 0.1-second delay and one second of scanning.
    /// A powered ordinary door ignores the call.
    /// </summary>
    public void OpenClose() {

        if (gameObject.name == "Airlock") {
            if (scr.PowerOn) {
                suckAir = 8;
                ParticleSystem.EmissionModule em = transform.Find("Object/suction").GetComponent<ParticleSystem>().emission;
                em.enabled = true;
            } else {
                lastDetect = 1; openclose = 1 - openclose;
                delayT = 0.1f;
            }
        } else {
            if (scr.PowerOn == false) {
                openclose = 1 - openclose;
                lastDetect = 1;
                delayT = 0.1f;
            }
        }

    }
    void Update()
    {        

        // Counts the reasons to open this frame, from the emptied airlock and from detected units.
        int s = 0;
        //supplying air
        if (suckAir > 0) {
            suckAir -= Time.deltaTime;
            //stop shipping Air
            if (suckAir <= 0) {
                ParticleSystem.EmissionModule em = transform.Find("Object/suction").GetComponent<ParticleSystem>().emission;
                em.enabled = false;
            }

            //led blinking
            if (Mathf.Sin(suckAir * 10) > 0) {
                Leds[1].SetActive(true);
            } else {
                Leds[1].SetActive(false);
            }

            //get air
            if (suckAirSec > 0) {
                suckAirSec -= Time.deltaTime;
            } else {
                // Pulls at most one unit of air per 0.2 seconds, about 40 units over the 8
                // seconds.
                suckAirSec = 0.2f;

                Vector3 ap = transform.position;
                // World position to AirPressure cell: 1 unit per x/z cell offset by half
                // StructuresSize, 1 unit per level.
                ap.x = Mathf.Floor(ap.x / 1) + sp_ctrl.CTRL.StructuresSize / 2;
                ap.y = Mathf.Floor(ap.y / 1);
                ap.z = Mathf.Floor(ap.z / 1) + sp_ctrl.CTRL.StructuresSize / 2;

                int qu = 0;
                // The angle rounded to whole degrees picks the cell in front of the door (a quarter
                // turn may read back a hair off); any other rotation pulls no air and ends pumping.
                int ay = Mathf.RoundToInt(transform.eulerAngles.y) % 360;
                // Yaw 0 draws from the cell at z - 1, 180 from z + 1, 90 from x - 1 and 270 from x
                // + 1.
                if (ay == 0 ) {
                    if (sp_ctrl.CTRL.AirPressure[(int)ap.x, (int)ap.y, (int)ap.z - 1] > 0) {
                        sp_ctrl.CTRL.AirPressure[(int)ap.x, (int)ap.y, (int)ap.z - 1]--;
                        qu = 1;
                    }
                } else if (ay == 180) {
                    if (sp_ctrl.CTRL.AirPressure[(int)ap.x, (int)ap.y, (int)ap.z + 1] > 0) {
                        sp_ctrl.CTRL.AirPressure[(int)ap.x, (int)ap.y, (int)ap.z + 1]--;
                        qu = 1;
                    }
                } else if (ay == 90) {
                    if (sp_ctrl.CTRL.AirPressure[(int)ap.x - 1, (int)ap.y, (int)ap.z ] > 0) {
                        sp_ctrl.CTRL.AirPressure[(int)ap.x - 1, (int)ap.y, (int)ap.z ]--;
                        qu = 1;
                    }
                } else if (ay == 270) {
                    if (sp_ctrl.CTRL.AirPressure[(int)ap.x + 1, (int)ap.y, (int)ap.z] > 0) {
                        sp_ctrl.CTRL.AirPressure[(int)ap.x + 1, (int)ap.y, (int)ap.z]--;
                        qu = 1;
                    }
                }

                // The cell in front is empty, so pumping stops. If the door still has power it
                // opens this frame, and lastDetect at 2 keeps the scan running so units can hold
                // it open.
                if (qu == 0) {
                    ParticleSystem.EmissionModule em = transform.Find("Object/suction").GetComponent<ParticleSystem>().emission;
                    em.enabled = false;
                    suckAir = 0;
                    s++;
                    
                    lastDetect = 2f;//keep open for 2 seconds
                } else {
                    
                    //look for bottles inPipePort
                    for (int n = 0; n < sp_ctrl.CTRL.AirCanisters.Count; n++) {
                        if (sp_ctrl.CTRL.AirCanisters[n]) {
                            if (sp_ctrl.CTRL.AirCanisters[n].Properties.AirPressure < sp_ctrl.CTRL.AirCanisters[n].Properties.MaxAirPressure) {
                                if (sp_ctrl.CTRL.AirCanisters[n].Properties.InDock == 2 || sp_ctrl.CTRL.AirCanisters[n].CanCarry == false) {
                                    sp_ctrl.CTRL.AirCanisters[n].Properties.AirPressure++;
                                    break;
                                } 
                                
                            }
                        }
                    }
                }
            }
        }


        //Human detect TO OPEN
        if (Automatic && scr.PowerOn || lastDetect > 0) {
            
            for (int n = 0; n < sp_ctrl.Global_Units.Count; n++) {
                if (sp_ctrl.Global_Units[n] != null) {
                    p2 = sp_ctrl.Global_Units[n].transform.position;
                    if (detectArea != null) {
                        if (detectArea.bounds.Contains(p2)) {
                            s++;
                            lastDetect = 1;
                        }
                    } else {
                        // Without a DetectArea, a unit must be within range in straight-line
                        // distance and less than one unit apart in height.
                        if (Vector3.Distance(p1, p2) < range && Mathf.Abs(p1.y - p2.y)<1) {
                            s++;
                            lastDetect = 1;
                        }
                    }
                }
            }
        }
        if (lastDetect > 0) {
            lastDetect -= Time.deltaTime;
        }

        //Open
        if (scr.PowerOn) {//powered ON
            if (s > 0) {
                openclose = 1;
                delayT = delay;
                if (LedOn == false) {
                    LedOn = true;
                    if (Leds.Length > 0) {
                        Leds[0].SetActive(true);
                        Leds[1].SetActive(false);
                    }
                }
            } else {
                if (delayT > 0) {
                    if (scr.PowerOn) { delayT -= Time.deltaTime; }

                    if (delayT <= 0) {
                        openclose = 0;
                        if (LedOn == true) {
                            LedOn = false;
                            if (Leds.Length > 0) {
                                Leds[0].SetActive(false);
                                Leds[1].SetActive(true);
                            }
                        }
                    }
                }
            }
        }

        //tunnel opening
        if (Tunnel != null && scr.PowerOn) {
            if (TunnelActive) {
                if (TunnelState < 1) {
                    // At 0.2 per second the tunnel takes 5 seconds to extend or retract;
                    // TunnelState 0.5 gives a z scale of 1.75.
                    TunnelState += Time.deltaTime * 0.2f;
                    if (TunnelState > 1) { TunnelState = 1; }
                    Vector3 lv = Tunnel.transform.localScale;
                    lv.z = Mathf.Lerp(0.5f,3f,TunnelState);
                    Tunnel.transform.localScale = lv;
                } else {
                    openclose = 1;
                    Sealed = true;
                }
            } else {
                openclose = 0;
                // Retracts only once the door is fully closed, and unseals at that point.
                if (state == 0 && TunnelState > 0) {
                    Sealed = false;
                    TunnelState -= Time.deltaTime * 0.2f;
                    if (TunnelState < 0) { TunnelState = 0; }
                    Vector3 lv = Tunnel.transform.localScale;
                    lv.z = Mathf.Lerp(0.5f, 3f, TunnelState);
                    Tunnel.transform.localScale = lv;
                }
            }
        }

        //Door state
        if (openclose > 0 && state < 1) {//Open
            if (scr.PowerOn) {
                // Full travel takes 1/speed seconds, so speed 2 opens the door in half a second.
                state += Time.deltaTime * speed;
            } else {
                // The unpowered rate (sin(t*6)+0.8)*0.2 swings between -0.04 and 0.36 per second,
                // so the door jerks and can briefly slip back.
                state += Time.deltaTime * (Mathf.Sin(Time.realtimeSinceStartup * 6) + 0.8f) * 0.2f;
            }
            if (state > 1) { state = 1; }
            DoorObj.transform.localPosition = DefaultPos + OpenPos * state;
            if (DoorObj2 != null) {
                // Mirrors the first leaf: if DoorObj sits at x 1.0, DoorObj2 goes to x -1.0 with
                // the same y and z.
                Vector3 op = DoorObj.transform.localPosition;
                op.x *= -1;
                DoorObj2.transform.localPosition = op;
            }
        } else if (openclose == 0 && state > 0) {//Closing
            if (scr.PowerOn) { 
                state -= Time.deltaTime * speed;
            }else {
                state -= Time.deltaTime * (Mathf.Sin(Time.realtimeSinceStartup*6)+0.8f)*0.2f;
            }
            if (state < 0) { state = 0; }
            DoorObj.transform.localPosition = DefaultPos + OpenPos * state;
            if (DoorObj2 != null) {
                Vector3 op = DoorObj.transform.localPosition;
                op.x *= -1;
                DoorObj2.transform.localPosition = op;
            }
        }


        //Warning light
        if (warningLights.Count > 0) {
            // Colours change only when Sealed changes: green while sealed, red otherwise.
            if (sealedOld != Sealed) {
                sealedOld = Sealed;
                for (int n = 0; n < warningLights.Count; n++) {
                    if (Sealed) {
                        warningLights[n].GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>().color = Color.green;
                    } else {
                        warningLights[n].GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>().color = Color.red;
                    }
                }

            }


            // A warningLightTimer of 0 means the lights are off. They switch on once when the door
            // leaves closed and off once it is fully shut.
            if (state > 0) {
                if (warningLightTimer == 0) {
                    warningLightTimer = 1;
                    for (int n = 0; n < warningLights.Count; n++) {
                        warningLights[n].SetActive(true);
                    }
                }
            } else {
                if (warningLightTimer > 0) { 
                    warningLightTimer = 0;
                    for (int n = 0; n < warningLights.Count; n++) {
                        warningLights[n].SetActive(false);
                    }
                }
            }


            if (warningLightTimer > 0) {
                warningLightTimer -= (Time.deltaTime) * 1;
                // Counts down one per second and wraps to 1; while sealed it is held at 1.
                if (warningLightTimer <= 0 || Sealed) { warningLightTimer = 1; }

                // Intensity is about 5 at timer 1 and 15 at 0.5. Unsealed lights therefore pulse
                // from 5 to 15 and back each second, while sealed ones stay near 5.
                float aint = Mathf.Sin(warningLightTimer*3.14f) * 10 +5;
                for (int n = 0; n < warningLights.Count; n++) {
                    warningLights[n].GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>().intensity = aint;
                }
            }
        }


    }
}
