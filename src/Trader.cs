/*
 * Runs one visiting shuttle as a passenger, trader or tanker ship, from spawning through docking
 * and a stay at the station to departure. Update calls ControlShip every frame, a phase machine
 * that flies quadratic curves and steps through the Phase values, while Init starts the Movement
 * coroutine, a timed schedule of the same trip that waits for the next whole hour and loops after
 * a cooldown. During a stay, passenger ships spawn NPCs at the station gate, a trader sets up a
 * sell box with a kiosk NPC and hands bought items to carrier NPCs one at a time, and a tanker
 * extends pipes and refills the station's air canisters for cash. Dock, stayTimer, Docked and the
 * NPC lists are shared by both paths and by Update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Trader : MonoBehaviour {
	public float speedMax = 10f;
	public float speedMin = 0.2f;
	/// <summary>
	/// Seconds the Movement cycle idles after departure before starting again; a callNow request
	/// ends the idle early.
	/// </summary>
	public float cooldown = 20f;
	/// <summary>
	/// Base stay in seconds. ControlShip uses it as is, while Movement subtracts 3 from it.
	/// </summary>
	public float stayInDock = 20f;
    public ShipType Type = ShipType.Passenger;
    /// <summary>
    /// Requested ship type. Any value other than None cuts Movement's waits short and is passed to
    /// ChangeDesign, which resets it to None.
    /// </summary>
    public ShipType callNow = ShipType.None;
    private List<GameObject> ArrivingNpc = new List<GameObject>(0);
    /// <summary>
    /// Passengers registered through WaitForPassenger; any entry that is not null keeps the stay
    /// open.
    /// </summary>
    private List<GameObject> DeparturingNpc = new List<GameObject>(0);
    private Vector3 dockPos = Vector3.zero;
    /// <summary>
    /// Three nested pipe segments, added in Start from parent to child; ControlPipe addresses them
    /// by index.
    /// </summary>
    private List<GameObject>Pipes = new List<GameObject>(0);
    /// <summary>
    /// Direct children named Plasma of the active skin, rebuilt by ChangeDesign and scaled by
    /// ChangePlasma.
    /// </summary>
    private List<GameObject>Plasma = new List<GameObject>(0);
    private float speed = 0.5f;
    /// <summary>
    /// Seconds from setting off to docking, 33.2 until a trip measures it; CalcWaitTime and
    /// Movement's choice of hour subtract it so that the ship docks on time.
    /// </summary>
    private float travelTime = 33.2f;
    /// <summary>
    /// Air units moved into one canister per refill tick, each costing airprice, so a tick needs at
    /// least 100 * 0.02 = 2 cash.
    /// </summary>
    private int airload = 100;
    private float airprice = 0.02f;
    /// <summary>
    /// Progress marker from 0 (idle) to 7 (leaving), set by both Movement and ControlShip.
    /// </summary>
    public int state = 0;
    public bool Docked = false;
    private bool pipesOn = true;
    private Color defaultGlowColor;
    private UnityEngine.Rendering.HighDefinition.HDAdditionalLightData doorlight;
    private bool TunnelTop = true;
    /// <summary>
    /// False while a trader's kiosk is set up; PrepareTrader(false) sets it back to true.
    /// </summary>
    private bool TraderReady = true;
    /// <summary>
    /// NPCs spawned by this ship. Update drops entries whose objects have been destroyed.
    /// </summary>
    private List<NPC>NPCs = new List<NPC>(0);
    /// <summary>
    /// Queue of resource paths of bought items, handed to carrier NPCs one at a time.
    /// </summary>
    private List<string>BuyList = new List<string>(0);
    public GameObject PipePort;
    public Door Dock;
    private GameObject Player;
    private float beginTime;
    private Coroutine co;
    public int shipID;
    /// <summary>
    /// Caches the door light and the three pipe segments, closes the bridge and parks the ship far
    /// outside the scene until a trip places it.
    /// </summary>
    void Start() {
        doorlight = transform.Find("Bridge/Doorlight").GetComponent<UnityEngine.Rendering.HighDefinition.HDAdditionalLightData>();
        doorlight.range = 0.1f;
		Player = GameObject.Find("Player").gameObject;
        root = transform.Find("Skin_passenger");
		Plasma.Clear();
        StartCoroutine(OpenBridge(false));
		Pipes.Add(transform.Find("Pipes/pipe1").gameObject);
		Pipes.Add(transform.Find("Pipes/pipe1/pipe2").gameObject);
		Pipes.Add(transform.Find("Pipes/pipe1/pipe2/pipe3").gameObject);
        // Parks the ship off-scene; the trip code moves it to its start point.
        transform.position = new Vector3(-1000, 0, -1000);
        PipePort = sp_ctrl.CTRL.PipePort;
    }
    /// <summary>
    /// Pipe extension, from 0 (folded) to 1 (fully extended).
    /// </summary>
    private float pipe_angle = 0f;

	/// <summary>
	/// Moves pipe_angle toward dir at 0.2 per second, so a full extension or retraction takes 5
	/// seconds. Example: at 0.5 the three segments turn to 40, -80 and 40 degrees, at 1 all three
	/// lie at 0, and at 0 they fold to 80, -160 and 80. The light shows while the pipes are out,
	/// and the end LEDs show the fully connected state.
	/// </summary>
	private void ControlPipe(float dir) {
		if(pipe_angle < dir) {
			if(pipe_angle == 0f) {
				transform.Find("Pipes/Light").gameObject.SetActive(true);
			}
			pipe_angle += Time.deltaTime * .2f;
			Pipes[0].transform.localEulerAngles = new Vector3(0f,80f-80f*pipe_angle,0f);
			Pipes[1].transform.localEulerAngles = new Vector3(0f,-160f+160f*pipe_angle,0f);
			Pipes[2].transform.localEulerAngles = new Vector3(0f,80f-80f*pipe_angle,0f);
			if(pipe_angle >= dir) {
				Pipes[2].transform.Find("led_on").gameObject.SetActive(true);
				Pipes[2].transform.Find("led_off").gameObject.SetActive(false);
				pipe_angle = dir;
			}
		} else if(pipe_angle > dir) {
			// The LEDs switch to off only when retraction starts from full extension.
			if(dir == 0f && pipe_angle == 1f) {
				Pipes[2].transform.Find("led_on").gameObject.SetActive(false);
				Pipes[2].transform.Find("led_off").gameObject.SetActive(true);
			}
			pipe_angle -= Time.deltaTime * .2f;
			// Clamping keeps pipe_angle exactly at dir, so the equality checks here and in Update
			// can match.
			if(pipe_angle <= dir) {
				pipe_angle = dir;
			}
			Pipes[0].transform.localEulerAngles = new Vector3(0f,80f-80f*pipe_angle,0f);
			Pipes[1].transform.localEulerAngles = new Vector3(0f,-160f+160f*pipe_angle,0f);
			Pipes[2].transform.localEulerAngles = new Vector3(0f,80f-80f*pipe_angle,0f);
			if(pipe_angle == 0f) {
				transform.Find("Pipes/Light").gameObject.SetActive(false);
			}
		}
	}

    /// <summary>
    /// Feeds the trader's item queue, prunes the NPC list, runs the tanker's refill or the trader's
    /// proximity hold, and then advances ControlShip.
    /// </summary>
    void Update() {
        // Only one carrier walks at a time. Unity's == null also holds for a destroyed object, so
        // the queue moves on once the carrier object has been destroyed.
        if(BuyList.Count > 0 && NpcCarrier == null) {
            CallNPC(BuyList[0]);
            BuyList.RemoveAt(0);
            ShowTradingList();
        }
        // Every tenth frame at most one destroyed NPC is removed, because the loop breaks after
        // its first removal.
        if(Time.frameCount%10 == 0) {
            for(int a = 0; a < NPCs.Count; a++) {
                if(NPCs[a] == null) {
                    NPCs.RemoveAt(a);
                    break;
                }
            }
        }
		// Scrolls the bridge path's emissive texture along X, 0.2 units per second, to animate the
		// walkway.
		transform.Find("Bridge/path").GetComponent<Renderer>().material.SetTextureOffset("_EmissiveColorMap",new Vector2(-Time.time*0.2f,0));
		if(Type == ShipType.Tanker) {
			if(Docked) {
				ControlPipe(1f);
				// Refills run in ticks every 0.2 seconds, and only once the pipes are fully
				// extended.
				if(TankerTimer > 0) {
					TankerTimer -= Time.deltaTime;
				} else if(pipe_angle == 1) {
					TankerTimer = 0.2f;
					int refillCount = 0;
					if(pipesOn && PipePort != null) {
						for(int a = 0; a < sp_ctrl.CTRL.AirCanisters.Count; a++) {
							// A canister is refilled only while the player can afford a full
							// 100-unit load, even when the canister needs less.
							if(sp_ctrl.CTRL.PlayerCash >= (airload * airprice)) {
								cDiff = sp_ctrl.CTRL.AirCanisters[a].Properties.MaxAirPressure - sp_ctrl.CTRL.AirCanisters[a].Properties.AirPressure;
								if(cDiff > 0) {
									if(cDiff > airload) {
										cDiff = airload;
									}
									sp_ctrl.CTRL.AirCanisters[a].ChangeAirPressure(cDiff);
									float price = cDiff *airprice;
									// The price is rounded toward zero. Example: 60 units cost
									// 1.2, CeilToInt(-1.2) is -1, so 1 cash is taken.
									sp_ctrl.CTRL.AddCash(Mathf.CeilToInt(-price));
									refillCount += cDiff;
								}
							}
						}
					}
					// If more than 50 units were moved in a tick, the stay is held at 10 seconds
					// or more. Otherwise pipesOn goes false, which ends refilling until
					// ChangeDesign sets a tanker again, and the stay is cut to at most 1 second.
					if(refillCount > 50) {
						if(stayTimer < 10) {
							stayTimer = 10;
						}
					} else {
						pipesOn = false;
						if(stayTimer > 1) {
							stayTimer = 1;
						}
					}
				}
			} else {
				ControlPipe(0f);
			}
		} else if(Type == ShipType.Trader) {
			// A player within 2 units of a point 3 units ahead of the ship along Z holds the
			// trader's stay at 10 seconds or more.
			if(sp_ctrl.CTRL && Vector3.Distance(transform.position + new Vector3(0,0,3),sp_ctrl.CTRL.PlayerObj.transform.position) < 2) {
				if(stayTimer < 10) {
					stayTimer = 10;
				}
			}
		}
		ControlShip();
    }
	private float TankerTimer = 0;
    private Transform root;
    private float stayTimer;
    private float maxWait;
    private int cDiff;
    private Vector3 from;
    private Vector3 to;
    private float acc;
    private AnimationCurve speedCurve;
	/// <summary>
	/// Stops any running Movement coroutine and starts a new one, so only the latest one is tracked
	/// in co.
	/// </summary>
	public void Init() {
		Plasma.Clear();
		if(co != null) {
			StopCoroutine(co);
		}
		co = StartCoroutine(Movement());
	}

	/// <summary>
	/// Scales every plasma object to (4, 1, 3) times size, and turns its particle emission on only
	/// above 0.2. Example: 1 gives (4, 1, 3) with emission on, while 0.2 gives (0.8, 0.2, 0.6) with
	/// emission off.
	/// </summary>
	private void ChangePlasma(float size) {
		for(int a = 0; a < Plasma.Count; a++) {
			Plasma[a].transform.localScale = new Vector3(4f,1f,3f) * size;
			if(size > 0.2f) {
				var em = Plasma[a].transform.Find("effect").GetComponent<ParticleSystem>().emission;
				em.enabled = true;
			} else {
				var em = Plasma[a].transform.Find("effect").GetComponent<ParticleSystem>().emission;
				em.enabled = false;
			}
		}
	}
	/// <summary>
	/// Game time is counted in minutes (day*1440 + hour*60 + min). Dividing by hourlySpeed turns
	/// the remaining minutes into real seconds at two game minutes per second, and travelTime is
	/// subtracted so the ship arrives on the hour instead of setting off then. Example: 120 minutes away with travelTime 33.2 gives 60 - 33.2 = 26.8
	/// seconds of wait.
	/// </summary>
	private float CalcWaitTime(int day,int hour, int min) {
		float hourlySpeed = 2f;
		float desTime = day*1440 + hour*60 + min;
		float curTime = sp_ctrl.CTRL.Gametime_d*1440 + sp_ctrl.CTRL.Gametime_h*60 + sp_ctrl.CTRL.Gametime_m;
		return ((desTime-curTime)/hourlySpeed) - travelTime;
	}
	/// <summary>
	/// Picks the ship type, shows the matching skin and the proximity or pipe objects, and collects
	/// the skin's plasma children.
	/// </summary>
	private void ChangeDesign(ShipType stype = ShipType.None) {
        callNow = ShipType.None;
        if(stype == ShipType.None) {
            // Random.Range(0, 5) returns 0 to 4, so an unrequested ship is a passenger ship four
            // times in five.
            if(Random.Range(0,5) > 0) {
                Type = ShipType.Passenger;
            } else {
                Type = ShipType.Trader;
            }
        } else {
            Type = stype;
        }
        // Without transport enabled and with fewer than two global units, a passenger ship becomes
        // a trader.
        if(Type == ShipType.Passenger && !sp_ctrl.StationConfig.transport_enabled && sp_ctrl.Global_Units.Count< 2) {
            Type = ShipType.Trader;
        }
        if(root != null) {
            root.gameObject.SetActive(false);
        }
		if(Type == ShipType.Passenger) {
			root = transform.Find("Skin_passenger");
			transform.Find("proximity").gameObject.SetActive(false);
			transform.Find("Pipes").gameObject.SetActive(false);
		} else if(Type == ShipType.Trader) {
			root = transform.Find("Skin_trader");
			transform.Find("proximity").gameObject.SetActive(true);
			transform.Find("Pipes").gameObject.SetActive(false);
		} else if(Type == ShipType.Tanker) {
			root = transform.Find("Skin_tanker");
			transform.Find("proximity").gameObject.SetActive(false);
			transform.Find("Pipes").gameObject.SetActive(true);
			pipesOn = true;
		}
		root.gameObject.SetActive(true);
		Plasma.Clear();
		// Only direct children of the skin named exactly Plasma are collected.
		for(int a = 0; a < root.childCount; a++) {
			if(root.GetChild(a).name == "Plasma") {
				Plasma.Add(root.GetChild(a).gameObject);
			}
		}
	}
	/// <summary>
	/// The coroutine form of a full visit. It waits for the game clock, claims a dock, flies in,
	/// opens the bridge, serves passengers or trade, stays, closes up, flies out, idles for the
	/// cooldown, and then restarts itself through Init.
	/// </summary>
	private IEnumerator Movement() {
		Docked = false;
		float lerp = 0f;
		Vector3 to;
		Vector3 rVel = Vector3.zero;
		while (sp_ctrl.CTRL == null) {
			yield return new WaitForFixedUpdate();
		}
		transform.localScale = Vector3.one * 0.1f;
        transform.position = new Vector3(0,-80,-10);
      	Vector3 start,middle,end,prevpos;
		int v,bb;

		float wh = 0;
		// Finds the first whole hour whose arrival, minus twice travelTime in minutes, is still
		// ahead. Example: at 10:30 (630) with 33.2, hour 11 gives 593.6 and hour 12 gives 653.6 >
		// 630, so 12. If no hour of the day qualifies, wh stays 0, the wait comes out negative and
		// is clamped to 0.
		for(float a = 0; a < 24; a++) {
			float d = (a*60) - (travelTime*2);
			float c = sp_ctrl.CTRL.Gametime_h*60 + sp_ctrl.CTRL.Gametime_m;
			if(d > c) {
				wh = a;
				break;
			}
		}
		float waitFor = CalcWaitTime(sp_ctrl.CTRL.Gametime_d,(int)wh,0);
        if(waitFor < 0) {
            waitFor = 0;
        }
        state = 1;
        while(waitFor > 0) {
        	// Counts down in scaled seconds, as the game clock runs. A requested ship type
        	// (callNow) cuts the wait short.
        	waitFor -=Time.deltaTime;
            if(callNow != ShipType.None) {
                waitFor = 0;
            }
			yield return new WaitForFixedUpdate();
		}
        ChangeDesign(callNow);
        // Passenger and trader ships claim the first unoccupied object named Blastdoor in
        // Global_Objects, retrying every 3 seconds; tankers skip this and dock at PipePort.
        while((Type == ShipType.Passenger || Type == ShipType.Trader) && Dock == null){
			foreach(GameObject a in sp_ctrl.Global_Objects) {
				if(a.name == "Blastdoor") {
					Dock = a.GetComponent<Door>();
					if(Dock.Occuppied == null) {
						Dock.Occuppied = this.gameObject;
						break;
					} else {
						Dock = null;
					}
				}
			}
			if(Dock == null) {
				yield return new WaitForSeconds(3);
			}
		}
		if(Type == ShipType.Passenger || Type == ShipType.Trader) {
			dockPos = Dock.transform.position;
		} else {
			// A tanker's dock position is offset (-2.4, 0, 1) from the pipe port.
			dockPos = PipePort.transform.position + new Vector3(-2.4f,0,1);
		}

		float beginTime = Time.time;

		transform.localScale = Vector3.one * 0.1f;
		start = new Vector3(0,-80,-10);
		transform.position = start;

        transform.eulerAngles = new Vector3(0, 90, 0);
		ChangePlasma(1f);
        state = 2;

		middle = new Vector3(-20f,-80f,-10f);
		end = new Vector3(150f,-80f,-10f);
		if(Random.Range(0,2) == 0) {
			prevpos = new Vector3(150f,-80f,Random.Range(40,80));
		} else {
			prevpos = new Vector3(150f,-80f,Random.Range(-40,-80));
		}
		// Leaves the planet at 0.1 scale along a curve through (150, -80, -10), ending at a random
		// Z between 40 and 80 or between -80 and -40.
		yield return MoveShipAcc(middle,prevpos,0.1f,end);

		transform.localScale = Vector3.one;
		// 0.2 is not above the emission threshold, so the plasma shrinks and its particles stop
		// during the approach.
		ChangePlasma(0.2f);

        transform.eulerAngles = new Vector3(0, 270, 0);
        if (Type == ShipType.Passenger)
        {
            sp_ctrl.CTRL.ShowNews("Szállító hajó érkezik", true);
            sp_ctrl.CTRL.ChangeTravelMonitor("Passenger shuttle arriving", "<color=#0a0>> Main Gate <</color>");
        } else if(Type == ShipType.Trader)
        {
            sp_ctrl.CTRL.ShowNews("Kereskedelmi hajó érkezik", true);
            sp_ctrl.CTRL.ChangeTravelMonitor("Cargo shuttle arriving", "<color=#0a0>> Main Gate <</color>");
        } else if(Type == ShipType.Tanker) {
            sp_ctrl.CTRL.ShowNews("Tartály hajó érkezik", true);
            sp_ctrl.CTRL.ChangeTravelMonitor("Tanker shuttle arriving", "<color=#0a0>> Main Gate <</color>");
        } else {
            sp_ctrl.CTRL.ShowNews("Ismerettlen hajó érkezik", true);
            sp_ctrl.CTRL.ChangeTravelMonitor("Unknown shuttle arriving", "<color=#0a0>> Main Gate <</color>");
        }

		// Approaches from 30 to the right, 10 up and 57 back of the dock, curving through (30, 0,
		// -7) and ending 7 in front of the dock while decelerating.
		yield return MoveShipDec(dockPos + new Vector3(30f,10f,-57f),dockPos + new Vector3(0f,0f,-7f),0.05f,dockPos + new Vector3(30f,0f,-7f));

		lerp = 0f;
		while(lerp < 1f) {
			start = new Vector3(3f,1f,2f);
			to = new Vector3(0.1f,0.1f,0.1f);
			lerp += Time.deltaTime * 2f;
			yield return null;
		}
		for(v = 0; v < Plasma.Count; v++) {
			Plasma[v].SetActive(false);
		}

		to = dockPos + new Vector3(0f,0f,-5f);
		// SmoothDamp with a smooth time of 2 and a top speed of 2 closes the final two units until
		// the ship is within 0.05 of the point 5 in front of the dock.
		while(Vector3.Distance(transform.position,to) > 0.05f) {
			transform.position = Vector3.SmoothDamp(transform.position, to, ref rVel, 2f,2f);
			yield return null;
		}
		if(Type == ShipType.Passenger || Type == ShipType.Trader) {
			// Without power the tunnel stays inactive, so the bridge does not open and no
			// passengers or trade follow below.
			if(Dock.GetComponent<Buildable>().PowerOn) {
				Dock.TunnelActive = true;
				while(Dock.TunnelState < 1f) {
					yield return new WaitForSeconds(0.5f);
				}
			} else {
				Debug.Log("Zsilip áram hiányában nem nyitható!");
			}
		}
        state = 3;
		yield return new WaitForSeconds(1);
		// Measures the trip from beginTime, after the dock was found, including the one-second
		// pause, and feeds it to the next run's scheduling.
		travelTime = Time.time - beginTime;
		Debug.Log("Shuttle travel time: "+travelTime.ToString()+" s, at "+sp_ctrl.CTRL.Gametime_h.ToString().PadLeft(2,'0')+":"+sp_ctrl.CTRL.Gametime_m.ToString().PadLeft(2,'0'));
		if(Type != ShipType.Tanker) {
			if(Dock.TunnelActive) {
				yield return StartCoroutine(OpenBridge(true));
				transform.Find("Bridge/alert").GetComponent<SpriteRenderer>().color = Color.green;
			}
		} else {
			Docked = true;
        }
		if(Type == ShipType.Trader && Dock.TunnelActive) {
			PrepareTrader(true);
		}
        state = 4;
		sp_ctrl.CTRL.ChangeTravelMonitor("Shuttle docked", "<color=#0af>> Main Gate <</color>");
		if(sp_ctrl.StationConfig.transport_enabled && Type == ShipType.Passenger) {
			if(Dock.TunnelActive) {
				// Spawns 2 to 6 passengers, capped by a tenth of the walkable floor minus staying
				// NPCs. Example: floor 85 gives 8, and three staying NPCs leave 5. A negative
				// result is clamped to 0 in DeployNPC.
				int depNpc = Random.Range(0,5)+2;
				int freeSpace = Mathf.FloorToInt(sp_ctrl.CTRL.walkableFloor/10);
				for(int a = 1; a < sp_ctrl.Global_Units.Count; a++) {
					NPC o = sp_ctrl.Global_Units[a].GetComponent<NPC>();
					if(o && o.stayTimer > 0) {
						freeSpace--;
					}
				}
				if(depNpc > freeSpace) {
					depNpc = freeSpace;
				}

				yield return StartCoroutine(DeployNPC(depNpc));
				yield return new WaitForSeconds(3);
			}
		}
		Docked = true;
		// With the default of 20, the stay starts at 17 seconds.
		stayTimer = stayInDock-3;
		float maxWait = 0;
		while(stayTimer > 0) {
			if(maxWait < 30) {
				for(int a = 0; a < DeparturingNpc.Count; a++) {
					if(DeparturingNpc[a] != null && stayTimer < 3) {
						stayTimer = 3;
					}
				}
			}
			stayTimer -= Time.deltaTime;
			maxWait += Time.deltaTime;
			yield return null;
		}
		Docked = false;

		yield return new WaitForSeconds(3);
		sp_ctrl.CTRL.ChangeTravelMonitor("Shuttle departure", "<color=#800>> Main Gate <</color>");
		transform.Find("Bridge/alert").GetComponent<SpriteRenderer>().color = Color.red;
		transform.Find("Bridge/alert").GetComponent<SpriteRenderer>().color = Color.clear;
		if(Type == ShipType.Trader) {
			PrepareTrader(false);
		}

		// After the kiosk is dismantled, TraderReady is true, so this waits until Update has
		// pruned every destroyed NPC from the list.
		while(TraderReady && NPCs.Count > 0) {
			yield return null;
		}

		yield return StartCoroutine(OpenBridge(false));
        state = 5;
		yield return new WaitForSeconds(2);
        state = 6;
		if(Type == ShipType.Passenger || Type == ShipType.Trader) {
			Dock.TunnelActive = false;
			while(Dock.TunnelState > 0f) {
				yield return new WaitForSeconds(0.5f);
			}
		}

		yield return new WaitForSeconds(1);
		to = dockPos + new Vector3(0f,0f,-7f);
		rVel = Vector3.zero;
		while(Vector3.Distance(transform.position,to) > 0.05f) {
			transform.position = Vector3.SmoothDamp(transform.position, to, ref rVel, 3f,3f);
			yield return null;
		}
        
        state = 7;
		sp_ctrl.CTRL.ChangeTravelMonitor("","<color=#222>> Main Gate <</color>");
		for(bb = 0; bb < Plasma.Count; bb++) {
			Plasma[bb].SetActive(true);
		}
		lerp = 0f;
		while(lerp < 1f) {
			start = new Vector3(0.1f,0.1f,0.1f);
			to = new Vector3(3f,1f,2f);
			lerp += Time.deltaTime * 2f;
			yield return null;
		}
		yield return MoveShipAcc(dockPos + new Vector3(0f,0f,-7f),dockPos + new Vector3(-30f,10f,-37f),0.1f,dockPos + new Vector3(-15f,0f,-7f));
		if(Dock != null) {
		    Dock.Occuppied = null;
		    Dock = null;
		}
        state = 0;
        // After the cooldown, or at once on a callNow request, Init starts the next visit.
        waitFor = cooldown;
        while(waitFor > 0) {
        	waitFor -=(Time.deltaTime);
            if(callNow != ShipType.None) {
                waitFor = 0;
            }
			yield return new WaitForFixedUpdate();
		}
        Init();
    }
	/// <summary>
	/// With create true, spawns the sell box, the trade position and a trader NPC that walks to the
	/// trade position, and registers them globally. With false, destroys the box and the trade
	/// position, hides the kiosk canvas and sends every NPC except carriers back to the ship's
	/// entry point to be removed at the path end.
	/// </summary>
	private void PrepareTrader(bool create) {
		GameObject obj;
		NPC utazo;
		List<Vector3>VecList;
		if(create) {
			obj = Instantiate(Resources.Load("Sellbox")) as GameObject;
			obj.transform.SetParent(transform);
			obj.name = "Sellbox";
			obj.transform.position = transform.Find("sellboxpos").position;
			obj.GetComponent<ItemType>().parentID = "Shuttle";
			sp_ctrl.Global_Objects.Add(obj);
			obj = Instantiate(Resources.Load("Tradepos")) as GameObject;
			obj.transform.SetParent(transform);
			obj.name = "Tradepos";
			obj.transform.position = transform.Find("tradepos").position;
			obj.transform.eulerAngles = new Vector3(0,270,0);
			obj.GetComponent<ItemType>().parentID = "Shuttle";
			sp_ctrl.Global_Objects.Add(obj);
			obj = Instantiate(Resources.Load("Units/NPC")) as GameObject;
			obj.transform.SetParent(transform);
			obj.name = "NPC_Trader";
			obj.transform.position = transform.Find("entrypoint").position;
			utazo = obj.GetComponent<NPC>();
			utazo.NPC_Type = NPC.NPC_Types.Trader;
			utazo.Spawn(0);
			NPCs.Add(utazo);
			// Path: the entry point, 2 units ahead of the ship, one unit to the side, then half a
			// unit in front of the trade position.
			VecList = new List<Vector3>(0);
			VecList.Add(obj.transform.position);
			VecList.Add(transform.position + new Vector3(0,0,2));
			VecList.Add(transform.position + new Vector3(-1,0,2));
			VecList.Add(transform.Find("tradepos").position + new Vector3(0,0,-0.5f));
			utazo.speed = 1f;
			utazo.ReceivePath(VecList);
			utazo.enabled = true;
			sp_ctrl.Global_Units.Add(obj);
			TraderReady = false;
			return;
		}
		Transform part = transform.Find("Sellbox");
		if(part) {
			sp_ctrl.Global_Objects.Remove(part.gameObject);
			Destroy(part.gameObject);
		}
		part = transform.Find("Tradepos");
		if(part) {
			sp_ctrl.Global_Objects.Remove(part.gameObject);
			Destroy(part.gameObject);
			sp_ctrl.CTRL.GetCanvas("TraderKiosk").gameObject.SetActive(false);
		}
		foreach(NPC a in NPCs) {
			// Carriers already have their own path and are removed at its end, so they are left
			// alone.
			if(!a.gameObject.name.StartsWith("NPC_Carrier")) {
				VecList = new List<Vector3>(0);
				VecList.Add(a.gameObject.transform.position);
				VecList.Add(transform.position + new Vector3(0,0,2));
				VecList.Add(transform.Find("entrypoint").position);
				a.ReceivePath(VecList);
				a.RemoveOnPathEnd = true;
				a.ChangeThought("<color=#0f0>Bye!</color>",2f);
			}
		}
		TraderReady = true;
	}
	/// <summary>
	/// Queues an item by resource path; Update hands it to a carrier NPC once no carrier is out.
	/// </summary>
	public void BuyItem(string name) {
		BuyList.Add(name);
		ShowTradingList();
	}
	private GameObject NpcCarrier = null;
	/// <summary>
	/// Spawns a carrier NPC at the entry point that walks 5 units ahead and back with the item
	/// loaded from the given resource path, and records it as the current carrier so that Update
	/// waits for it.
	/// </summary>
	private void CallNPC(string item) {
		GameObject obj = Instantiate(Resources.Load("Units/NPC")) as GameObject;
		obj.transform.SetParent(transform);
		obj.name = "NPC_Carrier";
		obj.transform.position = transform.Find("entrypoint").position;
		NPC utazo = obj.GetComponent<NPC>();
		utazo.NPC_Type = NPC.NPC_Types.Trader;
		utazo.Spawn(0);
		List<Vector3>VecList = new List<Vector3>(0);
		VecList.Add(obj.transform.position);
		VecList.Add(transform.position + new Vector3(0,0,5));
		VecList.Add(transform.Find("entrypoint").position);
		utazo.DropItemAt = 1;
		utazo.speed = 1.5f;
		utazo.ReceivePath(VecList);
		utazo.RemoveOnPathEnd = true;
		utazo.enabled = true;
		NPCs.Add(utazo);

		GameObject item2 = Instantiate(Resources.Load(item)) as GameObject;
		// The item is named after its resource path.
		item2.name = item;
		item2.transform.position = transform.position;
		sp_ctrl.Global_Objects.Add(item2);
		utazo.GrabItem(item2);
		sp_ctrl.Global_Units.Add(obj);
		NpcCarrier =  obj;
	}
	private void ShowTradingList() {
		Debug.Log("ShowTradingList kiszedve");
    }
	public void SendOutNPC(NPC.NPC_Types type) {
		StartCoroutine(DeployNPC(1,type));
	}
	/// <summary>
	/// Spawns up to count NPCs of the given type at the station's gate, one per second, then marks
	/// the ship docked 3 seconds after the last one.
	/// </summary>
	private IEnumerator DeployNPC(int count, NPC.NPC_Types type = NPC.NPC_Types.Passenger) {
		// The station's gate, the scene's root 'entrypoint', not a ship's mark of that name.
		GameObject entrypoint = GameObject.Find("/entrypoint");
		// Global units other than the first are counted against a cap of 10. Example: 8 units give
		// 10 - 7 = 3 free slots.
		int freeslots = 10 - (sp_ctrl.Global_Units.Count-1);
		if(count > freeslots) {
			count = freeslots;
		}
		if(count < 0) {
			count = 0;
		}
		yield return new WaitForSeconds(0.5f);
		for(int i = 0; i < count;i++) {
			GameObject newUnit;
			newUnit = Instantiate(Resources.Load("Units/NPC")) as GameObject;
			newUnit.name = "NPC";
			newUnit.transform.position = entrypoint.transform.position;
			newUnit.transform.eulerAngles = new Vector3(0,Mathf.LerpAngle(0,entrypoint.transform.eulerAngles.y+90,1f),0);
			// A random local offset of up to half a unit sideways and 0.2 to 0.6 forward keeps new
			// units from spawning on top of each other.
			newUnit.transform.Translate(new Vector3(Random.Range(-0.5f,0.5f),0,Random.Range(0.2f,0.6f)));
			newUnit.GetComponent<NPC>().NPC_Type = type;
			newUnit.GetComponent<NPC>().LeaveShip(this);
			sp_ctrl.GlobalUnits_Add(newUnit);
			yield return new WaitForSeconds(1f);
		}
		yield return new WaitForSeconds(3f);
		Docked = true;
	}
	/// <summary>
	/// Adds a passenger once; repeated calls with the same object do nothing.
	/// </summary>
	public void WaitForPassenger(GameObject go) {
		if(DeparturingNpc.IndexOf(go) == -1) {
			DeparturingNpc.Add(go);
		}
	}

    /// <summary>
    /// Reseeds Random and picks a random fully saturated, full-brightness hue into
    /// defaultGlowColor.
    /// </summary>
    private void ChangeGlowColor() {
        Random.InitState(Random.Range(0,999));
        defaultGlowColor = Color.HSVToRGB(Random.Range(0f,1f),1f,1f);
    }
    /// <summary>
    /// Shows or hides the bridge path and ramps the door light's range between 0 and 5 over 2
    /// seconds. Particles start before an opening ramp and stop only after a closing one, so they
    /// stay visible for the whole animation.
    /// </summary>
    private IEnumerator OpenBridge(bool open) {
		yield return null;
		transform.Find("Bridge/path").gameObject.SetActive(open);
		
		if(open) {
			var em = transform.Find("Bridge/effect1").GetComponent<ParticleSystem>().emission;
			em.enabled = true;
			em = transform.Find("Bridge/effect2").GetComponent<ParticleSystem>().emission;
			em.enabled = true;
			em = transform.Find("Bridge/effect3").GetComponent<ParticleSystem>().emission;
			em.enabled = true;
		}
        float lerp = 0.0f;
        while(lerp < 1.0f) {
            lerp += Time.deltaTime * 0.5f;
            doorlight.range = (open ? lerp : (1-lerp)) * 5;

            yield return null;
        }
		if(!open) {
			var em = transform.Find("Bridge/effect1").GetComponent<ParticleSystem>().emission;
			em.enabled = false;
			em = transform.Find("Bridge/effect2").GetComponent<ParticleSystem>().emission;
			em.enabled = false;
			em = transform.Find("Bridge/effect3").GetComponent<ParticleSystem>().emission;
			em.enabled = false;
		}
		
    }

	private float plasmaPowerCurrent = 0.01f;
	private float plasmaPower;

	/// <summary>
	/// Flies along a quadratic curve built from nested lerps, speeding up as it goes. The progress
	/// rate is speed * (lerp + 0.01) * 10, so with speed 0.1 progress grows exponentially and
	/// reaches 1 after about ln(101), nearly 4.6 seconds.
	/// </summary>
	private IEnumerator MoveShipAcc(Vector3 from, Vector3 to, float speed,Vector3 middle = default) {
		// A zero middle means no curve point was given, and the midpoint is used instead, so a
		// control point at the origin cannot be passed.
		if(middle == Vector3.zero) {
			middle = Vector3.Lerp(from,to,0.5f);
		}
		float lerp = 0f;
		while(lerp < 1f) {
			lerp += Time.deltaTime * (speed * (lerp+0.01f) * 10);
			Vector3 b = Vector3.Lerp(from,middle,lerp);
			Vector3 c = Vector3.Lerp(middle,to,lerp);
			Vector3 d = Vector3.Lerp(b,c,lerp);
			transform.position = d;
			// Looks at a point 1 percent further along the current segment, so the ship faces its
			// direction of travel.
			transform.LookAt(Vector3.Lerp(b,c,lerp*1.01f));
			yield return null;
		}
	}
	/// <summary>
	/// The same curve with easing out. The rate speed * 10 * (1 - 0.99 * lerp) keeps 1 percent of
	/// its speed at the end, so lerp reaches 1 instead of creeping toward it; with speed 0.05 this
	/// takes about ln(100) / 0.495, nearly 9.3 seconds.
	/// </summary>
	private IEnumerator MoveShipDec(Vector3 from, Vector3 to, float speed,Vector3 middle = default) {
		if(middle == Vector3.zero) {
			middle = Vector3.Lerp(from,to,0.5f);
		}
		float lerp = 0f;
		while(lerp < 1f) {
			lerp += Time.deltaTime * (speed * (1f-(lerp*.99f)) * 10);
			Vector3 b = Vector3.Lerp(from,middle,lerp);
			Vector3 c = Vector3.Lerp(middle,to,lerp);
			Vector3 d = Vector3.Lerp(b,c,lerp);
			transform.position = d;
			transform.LookAt(Vector3.Lerp(b,c,lerp*1.01f));
			yield return null;
		}
	}
	/// <summary>
	/// State of ControlShip. Progress starts at 1, so the first call goes straight to the
	/// Initialize phase, and wait delays the start of each segment.
	/// </summary>
	private float lerp = 1;
	private float wait = 0;
	private Vector3 rVel = Vector3.zero;
	private Vector3 pFrom,pCurve,pTo;
	private Vector3 p4,p5,p6;
	private int curveType = 0;
	private bool curveLookAt = false;
	public Phase phase;
	public enum Phase {
		Initialize,
		LeavePlanet,
		Approaching,
		DockIn,
		OpenGate,
		Waiting,
		CloseGate,
		DockOut,
		Leaving,
	}
	public enum ShipType {
		None,
		Passenger,
		Trader,
		Tanker,
	};
	/// <summary>
	/// Each frame it eases the plasma toward its target power, counts down any wait, advances the
	/// current curve segment, and once the segment is done runs the current phase's setup and moves
	/// to the next phase.
	/// </summary>
	private void ControlShip() {
		if(sp_ctrl.CTRL == null) {
			return;
		}
		// Plasma power moves toward its target at 1 unit per second, so the change from 1 to 0
		// takes one second.
		if(plasmaPowerCurrent < plasmaPower) {
			plasmaPowerCurrent += Time.deltaTime;
			if(plasmaPowerCurrent > plasmaPower) {
				plasmaPowerCurrent = plasmaPower;
			}
			ChangePlasma(plasmaPowerCurrent);
		} else if(plasmaPowerCurrent > plasmaPower) {
			plasmaPowerCurrent -= Time.deltaTime;
			if(plasmaPowerCurrent < plasmaPower) {
				plasmaPowerCurrent = plasmaPower;
			}
			ChangePlasma(plasmaPowerCurrent);
		}
		if(wait > 0) {
			wait -= Time.deltaTime;
		} else	{
			if(lerp < 1f) {
				if(curveType > 0) {
					// With the speed field at 0.5, an accelerating segment grows as 0.5 * (lerp +
					// 0.05) and finishes after about 2 * ln(21), nearly 6.1 seconds.
					lerp += Time.deltaTime * speed * (lerp+0.05f);
					p4 = Vector3.Lerp(pFrom,pCurve,lerp);
					p5 = Vector3.Lerp(pCurve,pTo,lerp);
					p6 = Vector3.Lerp(p4,p5,lerp);
					transform.position = p6;
					if(curveLookAt) {
						transform.LookAt(Vector3.Lerp(p4,p5,lerp*1.01f));
					}
				} else if(curveType < 0) {
					// A decelerating segment slows as 1 - 0.95 * lerp, ending at 5 percent of its
					// speed after about 6.3 seconds.
					lerp += Time.deltaTime * speed * (1f-lerp*.95f);
					p4 = Vector3.Lerp(pFrom,pCurve,lerp);
					p5 = Vector3.Lerp(pCurve,pTo,lerp);
					p6 = Vector3.Lerp(p4,p5,lerp);
					transform.position = p6;
					if(curveLookAt) {
						transform.LookAt(Vector3.Lerp(p4,p5,lerp*1.01f));
					}
				} else {
					// Linear progress at 0.5 per second takes 2 seconds; with pCurve at the
					// midpoint the path is a straight line.
					lerp += Time.deltaTime * speed;
					p4 = Vector3.Lerp(pFrom,pCurve,lerp);
					p5 = Vector3.Lerp(pCurve,pTo,lerp);
					p6 = Vector3.Lerp(p4,p5,lerp);
					transform.position = p6;
					if(curveLookAt) {
						transform.LookAt(Vector3.Lerp(p4,p5,Mathf.SmoothStep(0, 1, lerp)));
					}
				}
			} else {
				// Sets up the departure from the planet below the station: design, a full stay
				// timer, the curve, 0.1 scale, full plasma, and the start time for travelTime.
				if(phase == Phase.Initialize) {
					ChangeDesign(Type);
					stayTimer = stayInDock;
					state = 1;
					maxWait = 0;
					pFrom = new Vector3(-20f,-80f,-10f);
					pCurve = new Vector3(150f,-80f,-10f);
					if(Random.Range(0,2) == 0) {
						pTo = new Vector3(150f,-80f,Random.Range(40,80));
					} else {
						pTo = new Vector3(150f,-80f,Random.Range(-40,-80));
					}
					transform.position = pFrom;
					transform.localScale = Vector3.one * 0.1f;
					if(Type == ShipType.Passenger || Type == ShipType.Trader) {
						dockPos = Dock.transform.position;
					} else {
						dockPos = PipePort.transform.position + new Vector3(-2.4f,0,1);
					}
					phase++;
					wait = 1f;
					lerp = 0f;
					curveType = 1;
					curveLookAt = true;
					plasmaPower = 1f;
					beginTime = Time.time;
				} else if(phase == Phase.LeavePlanet) {
					if(Type == ShipType.Passenger || Type == ShipType.Trader) {
						// Without a free dock, the ship waits here and retries every 3 seconds.
						if(Dock == null || Dock.Occuppied != null) {
							wait = 3f;
							if(Dock != null) {
								Debug.Log("Dock occuppied by: "+Dock.Occuppied.name);
							}
							return;
						}
						Dock.Occuppied = this.gameObject;
					}
					state = 2;
					pFrom = dockPos + new Vector3(30f,10f,-57f);
					pTo = dockPos + new Vector3(0f,0f,-7f);
					pCurve = dockPos + new Vector3(30f,0f,-7f);
					transform.localScale = Vector3.one;
					phase++;
					wait = 3f;
					lerp = 0f;
					curveType = -1;
					curveLookAt = true;
				} else if(phase == Phase.Approaching) {
					plasmaPower = 0f;
					pFrom = transform.position;
					pTo = dockPos + new Vector3(0f,0f,-5f);
					pCurve = Vector3.Lerp(pFrom,pTo,0.5f);
					phase++;
					wait = 2f;
					lerp = 0f;
					curveType = 0;
					curveLookAt = false;
				} else if(phase == Phase.DockIn) {
					// Rechecks every second until the tunnel is fully open. An unpowered dock logs
					// every 30th frame and lets the phase go on without opening the tunnel.
					if(Type == ShipType.Passenger || Type == ShipType.Trader) {
						if(Dock.GetComponent<Buildable>().PowerOn) {
							Dock.TunnelActive = true;
							if(Dock.TunnelState < 1) {
								wait = 1;
								return;
							}
						} else {
							wait = 1;
							if(Time.frameCount%30 == 0) {
								Debug.Log("Zsilip áram hiányában nem nyitható!");
							}
						}
					}

					state = 3;
					phase++;
					travelTime = Time.time - beginTime;
					Debug.Log("Shuttle travel time: "+travelTime.ToString()+" s, at "+sp_ctrl.CTRL.Gametime_h.ToString().PadLeft(2,'0')+":"+sp_ctrl.CTRL.Gametime_m.ToString().PadLeft(2,'0'));
				} else if(phase == Phase.OpenGate) {
					if(Type != ShipType.Tanker) {
						if(Dock.TunnelActive) {
							StartCoroutine(OpenBridge(true));
							transform.Find("Bridge/alert").GetComponent<SpriteRenderer>().color = Color.green;
						}
					} else {
						Docked = true;
					}
					wait = 1f;
					phase++;
				} else if(phase == Phase.Waiting) {
					if(Type == ShipType.Passenger) {
						if(Dock.TunnelActive) {
							if(sp_ctrl.StationConfig.transport_enabled) {
								sp_ctrl.CTRL.ChangeTravelMonitor("#"+shipID+" docked", "<color=#0af>> Main Gate <</color>");
								int depNpc = Random.Range(0,5)+2;
								int freeSpace = Mathf.FloorToInt(sp_ctrl.CTRL.walkableFloor/10);
								for(int a = 1; a < sp_ctrl.Global_Units.Count; a++) {
									NPC o = sp_ctrl.Global_Units[a].GetComponent<NPC>();
									if(o && o.stayTimer > 0) {
										freeSpace--;
									}
								}
								if(depNpc > freeSpace) {
									depNpc = freeSpace;
								}

								// Docked is set by DeployNPC once the spawning ends; without
								// transport it is set here at once.
								StartCoroutine(DeployNPC(depNpc));
							} else {
								Docked = true;
							}
						}
					} else if(Type == ShipType.Trader) {
						PrepareTrader(true);
					}
					state = 4;
					wait = 5;
					phase++;
				} else if(phase == Phase.CloseGate) {
					// The stay only ends once stayTimer runs out. Departing passengers hold it at 3
					// or more, but only during the first 30 seconds of maxWait.
					if(stayTimer > 0) {
						for(int a = 0; a < DeparturingNpc.Count; a++) {
							if(DeparturingNpc[a] != null && stayTimer < 3 && maxWait < 30) {
								stayTimer = 3;
							}
						}
						stayTimer -= Time.deltaTime;
						maxWait += Time.deltaTime;
					} else {
						Docked = false;
						transform.Find("Bridge/alert").GetComponent<SpriteRenderer>().color = Color.red;
						if(Type == ShipType.Trader) {
							PrepareTrader(false);
						}
						if(Type == ShipType.Passenger) {
							sp_ctrl.CTRL.ChangeTravelMonitor("#"+shipID+" departuring", "<color=#0af>> Main Gate <</color>");
						}
						if(Type == ShipType.Passenger || Type == ShipType.Trader) {
							Dock.TunnelActive = false;
							StartCoroutine(OpenBridge(false));
						}
						state = 5;
						wait = 10;
						phase++;
					}
				} else if(phase == Phase.DockOut) {
					state = 6;
					plasmaPower = 0f;
					pFrom = transform.position;
					pTo = dockPos + new Vector3(0f,0f,-7f);
					pCurve = Vector3.Lerp(pFrom,pTo,0.5f);
					phase++;
					wait = 2f;
					lerp = 0f;
					curveType = 0;
					curveLookAt = false;
				} else if(phase == Phase.Leaving) {
					// The dock is released as the ship pulls away, so another ship can claim it.
					if(Dock != null && Dock.Occuppied != null) {
						Dock.Occuppied = null;
					}
					state = 7;
					pFrom = transform.position;
					pTo = dockPos + new Vector3(-30f,10f,-37f);
					pCurve = dockPos + new Vector3(-15f,0f,-7f);
					plasmaPower = 1f;
					phase++;
					wait = 1f;
					lerp = 0f;
					curveType = 1;
					curveLookAt = true;
				} else {
					// Past the last phase, removes this ship's NPCs from the global units,
					// destroys the ship after one second and stops further updates.
					for(int dn = 0;dn < NPCs.Count; dn++) {
						if(NPCs[dn] != null) {
							sp_ctrl.GlobalUnits_Remove(NPCs[dn].gameObject);
						}
					}
					Destroy(this.gameObject, 1f);
					this.enabled = false;
				}
			}
		}
	}
}
