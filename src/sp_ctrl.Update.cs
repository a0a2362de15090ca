/*
 * Per-frame driver of the main controller: Update polls input and timers each frame and hands work
 * to methods of the partial class defined elsewhere, covering player control, the intro and radio
 * message, the interaction hold circle, game speed, the title screen, the player's grid cell and
 * room, the game clock, meteors, the news ticker, asteroid and wall checks, the Escape menu,
 * hotkeys, demolish picking and the build preview. Its order matters, because three early returns
 * (a key on the title screen, Escape while not playing, Delete in demolish mode) skip every later
 * step for that frame. A Ctrl+Shift mouse path test places start and end markers and asks the
 * AIPath object's Dijkstra component to calculate a route. PathTestReceive takes a finished point
 * list, draws it with Line and starts PathTestRoutine, which loops a sphere along it until the
 * next result stops it.
 */
#pragma warning disable 618
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
using UnityEngine.Events;
using System.IO;
using Random = UnityEngine.Random;

public partial class sp_ctrl : MonoBehaviour {

	void Update () {
		if (ControlEnabled && !LevelLoading) {
			ControlPlayer ();
		}
		// Com_Delay only counts down while the camera is locked and no level is loading; the
		// message fires once, on the frame the timer crosses zero, because later frames fail the
		// Com_Delay > 0 test.
		if (Com_Delay > 0 && !LevelLoading && LockCamera) {
			Com_Delay -= Time.deltaTime;
			if (Com_Delay <= 0) {
				GetCanvas("Com").GetComponent<ComSat> ().Message (1, "", "*cough*\r\n. . .\r\nSomebody hear me ?\r\nHello ? ...", "Hello?!;Who are you?;I hear you!");
			}
		}

		// *********** Stop Intro Script at walking towards
		if (mission > 0) {
			// The intro ends when the player comes within 5 units of (0,1,0); setting mission to 0
			// stops this check from running again and also lets the meteor timer below start.
			if (Vector3.Distance (PlayerObj.transform.position, new Vector3 (0f, 1f, 0f)) < 5f) {
				mission = 0;
				guiEnabled = true;
				IntroObject[1].SetActive(false);
				GetCanvas ("GUI").gameObject.SetActive (true);
			}
		}
		// *********** Stop Intro Script at walking towards [END]

		if (radioPulse > 0) {
			// radioPulse drops by ten per second and is clamped at zero, so the scale 1 +
			// sin(radioPulse)*0.2 wobbles between 0.8 and 1.2 and settles at exactly 1; for
			// example a pulse of 3 lasts 0.3 seconds.
			radioPulse -= Time.deltaTime*10f;
			if (radioPulse < 0) {
				radioPulse = 0;
			}
			GetCanvas ("Com/bg").transform.localScale = Vector3.one * (1 + (Mathf.Sin (radioPulse) * 0.2f));
		}

		// ******** Hide command circle if mouse held
		if (Input.GetMouseButtonUp(0) && CommandCircle_Show) {
				CommandCircle_Show = false;
				GetCanvas ("CommandCircle").GetComponent<CommandCircle> ().Show = false;
		}
		// ******** Hide command circle if mouse held [END]

		// ******** Tab console suggestion
		if (MainMenuVisible && Input.GetKeyDown (KeyCode.Tab)) {
			TMP_InputField commandline = GetCanvas ("EscapePrompt/commandline").GetComponent<TMP_InputField>();
			// At least three typed characters are needed, and the loop keeps the last matching
			// entry in consoleCmds order, not the first; entries containing ';' are never filled
			// in.
			if (commandline.text.Length >= 3) {
				string SelectName = "";
				foreach (string name in consoleCmds) {
					if (name.StartsWith (commandline.text)) {
						SelectName = name;
					}
				}
				if (SelectName != "" && !SelectName.Contains (";")) {
					commandline.text = SelectName;
					// The selection runs from just after the first word and its space to the end,
					// leaving the argument highlighted for overtyping; for "spawn npc" loc is 5,
					// focus 6 and anchor 9, which selects "npc".
					int loc = SelectName.Split (' ') [0].Length;
					commandline.selectionStringFocusPosition = loc + 1;
					commandline.selectionStringAnchorPosition = SelectName.Length;
				}
			}
		}
		// ******** Tab console suggestion [END]

		// *********** Interaction circle
		if (InteractHoldOld != InteractHold) {
			// The circle is refreshed only when the hold value changes; values under 0.3 hide it
			// so short clicks show nothing, and a full hold of 1 or more hides it as well.
			InteractHoldOld = InteractHold;
			if (InteractHold <= 0 || InteractHold < 0.3f) {
				InteractCircle.fillAmount = 0;
				InteractCircle.transform.parent.gameObject.SetActive (false);
			} else {
				InteractCircle.fillAmount = InteractHold;
				InteractCircle.transform.parent.gameObject.SetActive (InteractHold<1);
			}
		}

		// The hold grows only while the left button is down, not blocked and below 1; a value of
		// -1 or lower freezes it. An object with InteractSpeed 2 fills in 2 seconds, zero or
		// negative speed fills at once, NPCs fill in 0.5 seconds and a carried detector in 1
		// second.
		if (InteractHold > -1f && Input.GetMouseButton (0) && !InteractBlock && InteractHold < 1f) {
			if (OutlinedObjectScr) {
				if (OutlinedObjectScr.InteractSpeed > 0) {
					InteractHold += Time.deltaTime / OutlinedObjectScr.InteractSpeed;
				} else {
					InteractHold = 1;
				}
			} else if (OutlinedObject && OutlinedObject.CompareTag ("Npc")) {
				InteractHold += Time.deltaTime * 2f;
			} else if (CarryItemType && CarryItemType.Item == "Detector") {
				InteractHold += Time.deltaTime * 1f;
			}
		}
			
		// Releasing the button resets any non-zero hold to 0, including a negative one, and
		// toggle-type objects are toggled first.
		if (InteractHold != 0f && !Input.GetMouseButton (0)) {
			if (OutlinedObjectScr) {
				if (OutlinedObjectScr.InteractToggle) {
					OutlinedObjectScr.ToggleItem ();
				}
			}
			InteractHold = 0f;
		}
		// *********** Interaction circle [END]

		if (!LevelLoading && InstantPower && Time.timeSinceLevelLoad > 10) {
			// InstantPower is cleared once more than 10 seconds have passed since the level
			// loaded.
			InstantPower = false;
		}
		// ******** Change game speed

		if (!LevelLoading && !MainMenuVisible && !ComSatOn && Input.GetKey (KeyCode.LeftControl)) {
			// Ctrl+PageUp and Ctrl+PageDown step the speed by 0.5; starting from 1 it can reach 3
			// in builds and 10 in the editor, and it never goes below 1 because PageDown needs a
			// value above 1.
			if (Input.GetKeyDown (KeyCode.PageUp)) {
				if (gamespeed < 3 || (Application.isEditor && gamespeed<10)) {
					gamespeed += 0.5f;
					Time.timeScale = gamespeed;
					ShowCoInfo ("Gamespeed: " + gamespeed.ToString (), 2f);
				}
			} else if (Input.GetKeyDown (KeyCode.PageDown) && gamespeed>1) {
				gamespeed -= 0.5f;
				Time.timeScale = gamespeed;
				ShowCoInfo ("Gamespeed: " + gamespeed.ToString (), 2f);
			}
		}

		// ******** Change game speed [END]

		// ******** Gametitle prompt
		if (GameTitleVisible) {
			if (GameTitleVisibleTimer > 0) {
				GameTitleVisibleTimer -= Time.deltaTime;
				if (GameTitleVisibleTimer <= 0) {
					GameTitleVisibleTimer = 0;
					GetCanvas ("Gametitle/anykey").gameObject.SetActive (true);
				}
				// In the last two seconds the mini title alpha is 1 minus max(timer - 1, 0): at
				// 1.5 seconds left it is 0.5, and from 1 second left it stays at 1.
				if (GameTitleVisibleTimer < 2f) {
					float tm = GameTitleVisibleTimer - 1f;
					if (tm < 0) {
						tm = 0;
					}
					GetCanvas ("Gametitle/minititle").GetComponent<CanvasGroup> ().alpha = 1f - tm;
				}
			}
			// Any key closes the title and restores the HUD, then returns so the same key press
			// cannot also trigger a hotkey further down this frame.
			if (Input.anyKeyDown) {
				GetCanvas ("Gametitle").gameObject.SetActive (false);
				GetCanvas ("DevInfo").gameObject.SetActive (true);
				GetCanvas ("Fps").gameObject.SetActive (true);
				GetCanvas ("News").GetComponent<CanvasGroup> ().alpha = 1f;
				GetCanvas ("GUI").GetComponent<CanvasGroup> ().alpha = 1f;
				GameObject.Find("Main Camera").transform.Find("menufade").gameObject.SetActive (false);
				GameTitleVisible = false;
				return;
			}
		}
		// ******** Gametitle prompt [END]

		PlayerBlockPos = PlayerObj.transform.position + new Vector3 (0.5f, 0, 0.5f);
		PlayerBlockPos.x = Mathf.Floor (PlayerBlockPos.x); 
		PlayerBlockPos.y = Mathf.Floor (PlayerBlockPos.y + 0.2f);
		PlayerBlockPos.z = Mathf.Floor (PlayerBlockPos.z);
		playerRoomId = Area_ID (PlayerBlockPos);
		playerRoomType = GetRoomType (playerRoomId);

		if (!LevelLoading) {
			Gametime_Tick ();
			ComputerButtonsBlink ();

			// The pressure map is rebuilt only every 30th frame rather than every frame.
			if (ShowPressureMap && Time.frameCount % 30 == 0) {
				RefreshPressureMap ();
			}
		}

		if (MeteorsTimer > 0 && !MeteorsOnTime && mission == 0) {
			MeteorsTimer -= Time.deltaTime;
			if (MeteorsTimer <= 0) {
				// The timer re-arms to 10 seconds on every expiry, so the shower roll happens
				// every 10 seconds; Random.Range(0, 20) on ints excludes 20, making the last test
				// 1 in 20.
				MeteorsTimer = 10f;
				// if the station big enough, player has at least $300
				// and last meteor shower was not less than 2 minutes before
				// last condition has a 5% chance to happen
				if (walkableFloor >= 100 && PlayerCash > 300 && MeteorsLast < Time.realtimeSinceStartup - 120f &&  Random.Range (0, 20) == 0) {
					MeteorsLast = Time.realtimeSinceStartup;
					StartCoroutine (SendMicrometeors (Random.Range (15, 30)));
				}
			}
		}

		// A positive newsImportant is a display countdown; when it runs out it becomes -1 so this
		// branch stops and the scrolling branch takes over.
		if (newsImportant > 0) {
			newsImportant -= Time.deltaTime;
			if (newsImportant <= 0) {
				newsImportant = -1;
				GetCanvas ("News").gameObject.SetActive (false);
				newsTextPos = 0; newsTextWidth = 0;
			}
		} else {
			// The ticker scrolls left at 100 pixels per second until it has moved its full width;
			// resetting position and width to 0 stops the scroll until new values are set.
			if(newsTextPos>-newsTextWidth){
				newsTextPos -= Time.deltaTime*100f;
				newsRect.anchoredPosition = new Vector2(newsTextPos,0f);
				if (newsTextPos <= -newsTextWidth) {
					GetCanvas ("News").gameObject.SetActive (false);
					newsTextPos = 0; newsTextWidth = 0;
				}
			}
		}

		// Asteroids are checked every 5 seconds while the player object is active; a timer already
		// at 0 or below keeps the spawner idle.
		if (AsteroidSpawner > 0) {
			AsteroidSpawner -= Time.deltaTime; // asteroid spawn counter
			if (AsteroidSpawner <= 0) {
				AsteroidSpawner = 5;
				if (PlayerObj.activeSelf) {
					CheckAsteroids ();
				}
			}
		}
		// structuresChanged works as a delay, so several structure changes inside the window lead
		// to a single CheckWallsConnection call when it crosses zero.
		if (structuresChanged > 0) {
			structuresChanged -= Time.deltaTime;
			if (structuresChanged <= 0) {
				CheckWallsConnection ();
			}
		}
		// The labels refresh every 60 frames; the population shown is Global_Units.Count minus
		// one.
		if (Time.frameCount % 60 == 0) {
			RepText.text = Reputation.ToString ();
			PopText.text = (Global_Units.Count - 1).ToString ();
		}

		// This block runs once, since it sets id back to 1; it slows time to 0.01, disables every
		// NPC script, shows the Escape prompt without its background and sets ScriptChanged, which
		// routes input to the block further down.
		if (StationConfig.id == 0) {
			Debug.Log ("<color=#fa0>Script changed!</color>");
			ScriptChanged = true;
			ZoneMode = false;
			ConstructionMode = false;
			Demolish = false;
			StationConfig.id = 1;
			CTRL = this;
			Globals.playing = false;
			Time.timeScale = 0.01f;
			GetCanvas ("EscapePrompt").gameObject.SetActive (true);
			GetCanvas ("EscapePrompt").transform.Find ("bg").gameObject.SetActive (false);
			foreach (GameObject go in GameObject.FindGameObjectsWithTag("Npc")) {
				go.GetComponent<NPC> ().enabled = false;
			}
		}

		if (Input.GetKeyDown (KeyCode.F1)) {
			GameObject.Find ("Canvas").transform.Find ("Helps").gameObject.SetActive (true);
		} else if(Input.GetKeyUp (KeyCode.F1)){
			GameObject.Find ("Canvas").transform.Find ("Helps").gameObject.SetActive (false);
		}

		if (Input.GetKeyDown (KeyCode.F12)) {
			// The Config panel toggles on F12, and player control is always the opposite of its
			// visibility.
			GameObject conf = GameObject.Find ("Canvas").transform.Find ("Config").gameObject;
			conf.SetActive (!conf.activeSelf);
			ControlEnabled = !conf.activeSelf;
			ConfigScreen = conf.activeSelf;
		}


		// Escape closes the first open panel in this order: kiosk, tablet, computer, construction,
		// zone, config; only when none of them is open does it toggle the main menu. It returns
		// early when not playing, which skips the rest of the frame.
		if (!LevelLoading &&  Input.GetKeyDown (KeyCode.Escape) && !UpdateProcess && !ScriptChanged && Globals.InteractiveGo==null) {
			if (!Globals.playing) {
				return;
			}
			if (GetCanvas ("TraderKiosk").gameObject.activeSelf) {
				GetCanvas ("TraderKiosk").gameObject.SetActive (false);
			} else if (TabletMenuVisible) {
				GetCanvas ("Tablet/Bar/room_dropdown/List").SetActive (false);
				TabletMenuVisible = false;
				GetCanvas ("Tablet").SetActive (false);
				selectedRoomID = -1;
			} else if (ComputerShow) {
				ComputerCanvas.SetActive (false);
				ControlEnabled = true;
				ComputerShow = false;
			} else if (ConstructionMode) {
				ChangeConstructMode (true);
			} else if (ZoneMode) {
				ChangeZoneMode (true);
			} else if (ConfigScreen) {
				GetCanvas ("Config").SetActive (false);
				ControlEnabled = true;
				ConfigScreen = false;
			} else {
				GameObject MainMenu = GetCanvas ("EscapePrompt").gameObject;
				MainMenu.SetActive (!MainMenu.activeSelf);
				ControlEnabled = !MainMenu.activeSelf;
				MainMenuVisible = MainMenu.activeSelf;
				ChangePlacement (!MainMenuVisible);
				Player.pref.enabled = ControlEnabled;
				// The cursor is hidden and locked only in free camera mode with the menu closed.
				// Opening the menu sets timeScale to 0, and closing it restores gamespeed rather
				// than 1.
				if (MainMenuVisible || !FreeCamMode) {
					Cursor.visible = true;
					Cursor.lockState = CursorLockMode.None;
				} else {
					Cursor.visible = false;
					Cursor.lockState = CursorLockMode.Locked;
				}
				GetCanvas ("EscapePrompt/bg").SetActive (true);
				GetCanvas ("EscapePrompt/saveload").SetActive (false);
				GetCanvas ("EscapePrompt/commandline").SetActive (false);
				GetCanvas ("EscapePrompt/saveload/save_name").GetComponent<TMP_InputField> ().text = "";
				GetCanvas ("EscapePrompt/saveload/saveload_do").GetComponent<Button> ().interactable = false;
				GetCanvas ("GUI").GetComponent<CanvasGroup> ().alpha = (MainMenu.activeSelf ? 0.2f : 1f);
				Camera.main.transform.Find ("menufade").gameObject.SetActive (MainMenu.activeSelf);
				Time.timeScale = (MainMenu.activeSelf ? 0 : gamespeed);
			}
		}

		// After ScriptChanged only two actions remain: F9 loads the quick save if it exists, and a
		// left click removes FirstRun, closes the menu and reloads scene 0.
		if (ScriptChanged) {
			if (Input.GetKeyDown (KeyCode.F9) && File.Exists(Application.persistentDataPath + "/quicksave.txt")) {
				PrepareLoadGame (Application.persistentDataPath + "/quicksave.txt");
			}
			if (Input.GetMouseButtonDown (0)) {
				Destroy (GameObject.Find ("FirstRun").gameObject);
				CloseMainmenu ();
				SceneManager.LoadScene (0);
			}
		}

		// Gameplay hotkeys need no menu, no ComSat and a locked camera; everything else falls to
		// the console branch below.
		if (!MainMenuVisible && !ScriptChanged && !ComSatOn && LockCamera) {
			if (guiEnabled) {
				if (Input.GetKeyDown (KeyCode.Z) && !TabletMenuVisible) {
					ChangeZoneMode (false);
				}
				if (Input.GetKeyDown (KeyCode.C) && !TabletMenuVisible) {
					ChangeConstructMode (false);
				}
				// Delete in demolish mode leaves construction; the key uses up the frame, so the
				// Delete handling below does not open it again.
				if (Input.GetKeyDown (KeyCode.Delete) && Demolish) {
					ChangeConstructMode (false);
					return;
				}

				if (Input.GetKeyDown (KeyCode.P) && !TabletMenuVisible) {
					ChangePressureMap ();
				}
		
			}
			// Saving and loading are rate-limited to once every 3 seconds after SaveLoadCalled,
			// and F5 is also ignored for the first 10 seconds after startup.
			if (!LevelLoading && SaveLoadCalled < Time.realtimeSinceStartup - 3f) {
				if (Input.GetKeyDown (KeyCode.F5) && Time.realtimeSinceStartup > 10) {
					SaveGame (Application.persistentDataPath + "/quicksave.txt");
				}
				if (Input.GetKeyDown (KeyCode.F9) && File.Exists(Application.persistentDataPath + "/quicksave.txt")) {
					PrepareLoadGame (Application.persistentDataPath + "/quicksave.txt");
				}
				if (Input.GetKeyDown (KeyCode.F10)) {
					// F10 writes the Maps/map_01 text resource out to scenario_01.txt and loads
					// that file, so the scenario goes through the same loader as a save.
					string path = Application.persistentDataPath + "/scenario_01.txt";
					string txt = Resources.Load ("Maps/map_01").ToString ();
					StreamWriter writer = File.CreateText (path);
					writer.Write (txt);
					writer.Close ();
					PrepareLoadGame (path);
				}
			}



			if (ZoneMode) {
				ControlZonemode ();
			}

			// R cycles the angle through 0 to 3 and clears selectedBuildablePlanPos.
			if (ConstructionMode && Input.GetKeyDown (KeyCode.R)) {
				ConstructionAngle++;
				selectedBuildablePlanPos = Vector3.zero;
				if (ConstructionAngle > 3) {
					ConstructionAngle = 0;
				}
			}


		} else {
			// In the console branch Return opens and focuses the command line, and UpArrow refills
			// it with the last command.
			if (Input.GetKeyDown (KeyCode.Return)) {
				GetCanvas ("EscapePrompt/commandline").SetActive (true);
				GetCanvas ("EscapePrompt/commandline").GetComponent<TMP_InputField> ().Select ();
			}
			if (Input.GetKeyDown(KeyCode.UpArrow)) {
				GetCanvas ("EscapePrompt/commandline").GetComponent<TMP_InputField> ().text = latestConsoleCommand;
				GetCanvas ("EscapePrompt/commandline").GetComponent<TMP_InputField> ().Select ();
			}
		}

		if (Input.GetKey (KeyCode.LeftControl)) {
			if (Application.isEditor && Input.GetKeyDown (KeyCode.M)) {
				DrawStructureWalls ();
				ShowCoInfo ("<color=#fff>Falak megrajzolva!</color>", 3);
			}
		}

		if (ZoneMode && Input.inputString != "") {
			// Only the first typed character counts; codes 48 to 57 are '0' to '9', so '3' gives
			// digit 3 and selects the fourth child, if the list has that many.
			int typed = Input.inputString [0];
			if (typed >= 48 && typed <= 57) {
				int digit = typed - 48;
				if (GetCanvas ("Zonemenu/List").transform.childCount >= (digit + 1)) {
					SelectZoneType (GetCanvas ("Zonemenu/List").transform.GetChild (digit).gameObject, true);
				}
			}
		}

		if (ConstructionMode) {
			// Delete selects the first entry of List2, digits pick Buildmenu/List children as
			// above, and code 47 ('/') calls ShowGroup with an empty name.
			if (Input.GetKeyDown (KeyCode.Delete)) {
				SelectBuildable (GetCanvas ("Buildmenu/List2").transform.GetChild (0).gameObject, true);
			} else if (Input.inputString != "") {
				int typed = Input.inputString [0];
				if (typed >= 48 && typed <= 57) {
					int digit = typed - 48;
					if (GetCanvas ("Buildmenu/List").transform.childCount >= (digit + 1)) {
						GetComponent<BuildMenu> ().SelectItem (GetCanvas ("Buildmenu/List").transform.GetChild (digit).gameObject);
					}
				} else if (typed == 47) {
					GetComponent<BuildMenu> ().ShowGroup ("");
				}
			}
		} else if (Input.GetKeyDown (KeyCode.Delete)) {
			// Outside construction mode Delete calls ChangeConstructMode and then selects the same
			// first List2 entry.
			ChangeConstructMode (false);
			SelectBuildable (GetCanvas ("Buildmenu/List2").transform.GetChild (0).gameObject, true);
		}

		// The bottom 100 pixels of the screen are ignored. The ray is scaled so its y step is 1,
		// then moved down by its height above onLevel; with the origin at y 10, onLevel 0 and
		// direction (0.5,-1,0), ray2 is (-0.5,1,0) and the point shifts by (5,-10,0), landing on
		// the level plane before being rounded to a cell.
		if (Demolish && Input.mousePosition.y>100) {
			Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
			float cDist = ray.origin.y - onLevel;
			Vector3 ray2 = ray.direction / ray.direction.y;
			Vector3 nCamPos = ray.origin - (ray2 * cDist);

			nCamPos += new Vector3 (0.5f, 0, 0.5f);
			nCamPos.x = Mathf.Floor (nCamPos.x);
			nCamPos.y = onLevel;
			nCamPos.z = Mathf.Floor (nCamPos.z);

			Collider cl;
			GameObject nDemolish = null;
			Transform gPart;
			Buildable Part;
			float minDist = 999f;
			// The search keeps the nearest hit within 100 units among Buildables on the current
			// level or the one below. The collider is taken from the "collider" child, else
			// "Object/collider", else the object itself; it is enabled only for the raycast, so
			// disabled colliders can still be picked, and then restored.
			foreach (GameObject OI in Global_Objects) {
				Part = OI.GetComponent<Buildable>();
				if (Part) {
					if (Part.onLevel == onLevel || Part.onLevel == onLevel-1) {
						gPart = OI.transform.Find("collider");
						if (gPart) {
							cl = gPart.GetComponent<Collider>();
						} else {
							gPart = OI.transform.Find("Object/collider");
							if (gPart) {
								cl = gPart.GetComponent<Collider>();
							} else {
								cl = OI.GetComponent<Collider>();
							}
						}
						if (cl) {
							bool en = cl.enabled;
							cl.enabled = true;
							RaycastHit hit;
							if (cl.Raycast(ray,out hit,100f)) {
								if (minDist > hit.distance) {
									minDist = hit.distance;
									nDemolish = OI;
								}
							}
							cl.enabled = en;
						}
					}
				}
			}
			if (nDemolish != null) {
				ChangeDemolish(true,nDemolish);
				// On click the checks run in order and only the first failure's message shows. On
				// success the structure is updated, then the object is removed from Global_Objects
				// before Destroy, lastCPos is cleared and the highlight is dropped.
				if (Input.GetMouseButtonDown (0)) {
					Buildable bu = nDemolish.GetComponent<Buildable> ();
					if (playerRoomType>0 && bu.Block) {
						ShowCoInfo ("<color=#f00>Csak 'nem meghatározott' szobát lehet módosítani!</color>",3f);
					} else if (!CheckStructure (nDemolish)) {
						ShowCoInfo ("<color=#f00>Alátámasztást nem lehet lebontani!</color>",3f);
					} else if (bu.CheckInUse ()) {
						ShowCoInfo ("<color=#f00>A tárgy használatban van!</color>",3f);
					} else if (bu && bu.StructuralElement && !Input.GetKey(KeyCode.LeftControl)) {
						ShowCoInfo ("<color=#f00>Struktúrális elem törléséhez tartsd nyomva a CTRL gombot!</color>",3f);
					} else {
						ShowCoInfo ("<color=#fff></color>",0.1f); // hide info
						UpdateStructure(nDemolish,false);
						Global_Objects.Remove(nDemolish);
						Destroy (nDemolish);
						lastCPos = Vector3.zero;
						ChangeDemolish(true,null);
					}
				}
			} else {
				ChangeDemolish(true,null);
			}
		}

		if (!Demolish && ConstructionMode && Input.mousePosition.y>100) {
			if (selectedBuildable != null && selectedBuildablePlan != null) {
				// The build preview is recomputed every 5th frame, or at once on a click so the
				// placement uses the current mouse position.
				if (Time.frameCount % 5 == 0 || Input.GetMouseButtonDown(0)) {
					PrepareBuild ();
				}
			}
		}
			
		// ------------------------ NAVMESH PATH TEST
		if (Input.GetMouseButtonDown(0) && Input.GetKey (KeyCode.LeftControl) && Input.GetKey (KeyCode.LeftShift)) {
			// The markers are created on first use without colliders. The end marker is parked at
			// (-100,-100,-100) and the line is cleared until a right click sets the end.
			if (PathTestObj == null) {
				PathTestObj = new GameObject[3];
				PathTestObj [0] = GameObject.CreatePrimitive (PrimitiveType.Cylinder);
				PathTestObj [0].name = "PathTestFrom";
				PathTestObj [0].transform.localScale = new Vector3 (0.1f, 0.5f, 0.1f);
				Destroy (PathTestObj [0].GetComponent<Collider> ());
				PathTestObj [0].GetComponent<Renderer> ().material = GhostMatRed;

				PathTestObj [1] = GameObject.CreatePrimitive (PrimitiveType.Cylinder);
				PathTestObj [1].name = "PathTestTo";
				PathTestObj [1].transform.localScale = new Vector3 (0.1f, 0.5f, 0.1f);
				Destroy (PathTestObj [1].GetComponent<Collider> ());
				PathTestObj [1].GetComponent<Renderer> ().material = GhostMatRed;

				PathTestObj [2] = GameObject.CreatePrimitive (PrimitiveType.Sphere);
				PathTestObj [2].name = "PathTestDummy";
				PathTestObj [2].transform.localScale = Vector3.one*0.2f;
				Destroy (PathTestObj [2].GetComponent<Collider> ());
				PathTestObj [2].GetComponent<Renderer> ().material = GhostMat;
			}
			PathTestObj [0].transform.position = PlayerObj.transform.position;
			PathTestObj [1].transform.position = new Vector3 (-100, -100, -100);
			PathTestObj [2].SetActive (false);

			List<Vector3> vecs = new List<Vector3>(0);
			SetLineRenderer (vecs);
		} else if (Input.GetMouseButtonDown(1) && Input.GetKey (KeyCode.LeftControl) && Input.GetKey (KeyCode.LeftShift) && PathTestObj != null) {
			// The end marker goes to the player's position, and this controller's gameObject is
			// passed to Calculate together with both positions.
			PathTestObj [1].transform.position = PlayerObj.transform.position;
			GameObject.Find ("AIPath").GetComponent<Dijkstra>().Calculate(PathTestObj[0].transform.position,PathTestObj[1].transform.position,gameObject);
		}
	}


	/// <summary>
	/// Creates the markers if they are missing and stops any running walker. A path of two or more
	/// points gets GhostMat markers and a looping walker; otherwise the markers get GhostMatRed.
	/// The line is drawn in both cases.
	/// </summary>
	public void PathTestReceive(List<Vector3> path){
		if (PathTestObj == null) {
			PathTestObj = new GameObject[3];
			PathTestObj [0] = GameObject.CreatePrimitive (PrimitiveType.Cylinder);
			PathTestObj [0].name = "PathTestFrom";
			PathTestObj [0].transform.localScale = new Vector3 (0.1f, 0.5f, 0.1f);
			Destroy (PathTestObj [0].GetComponent<Collider> ());
			PathTestObj [0].GetComponent<Renderer> ().material = GhostMatRed;

			PathTestObj [1] = GameObject.CreatePrimitive (PrimitiveType.Cylinder);
			PathTestObj [1].name = "PathTestTo";
			PathTestObj [1].transform.localScale = new Vector3 (0.1f, 0.5f, 0.1f);
			Destroy (PathTestObj [1].GetComponent<Collider> ());
			PathTestObj [1].GetComponent<Renderer> ().material = GhostMatRed;

			PathTestObj [2] = GameObject.CreatePrimitive (PrimitiveType.Sphere);
			PathTestObj [2].name = "PathTestDummy";
			PathTestObj [2].transform.localScale = Vector3.one*0.2f;
			Destroy (PathTestObj [2].GetComponent<Collider> ());
			PathTestObj [2].GetComponent<Renderer> ().material = GhostMat;
		}
		PathTestObj [2].SetActive (false);
		if (_PathTestRoutine != null) {
			StopCoroutine (_PathTestRoutine);
		}
		if (path.Count > 1) {
			PathTestObj [0].GetComponent<Renderer>().material = GhostMat;
			PathTestObj [1].GetComponent<Renderer>().material = GhostMat;
			ShowDevInfo (4, "Path test done!", 3f);
			_PathTestRoutine = StartCoroutine(PathTestRoutine (path));
		} else {
			PathTestObj [0].GetComponent<Renderer>().material = GhostMatRed;
			PathTestObj [1].GetComponent<Renderer>().material = GhostMatRed;
			ShowDevInfo (4, "Path test fail!", 3f);
		}
		SetLineRenderer (path);
	}
	

	/// <summary>
	/// The walker moves at 2 units per second: time grows by deltaTime*2/dist, so each segment
	/// takes dist/2 seconds. After the last point it jumps back to path[0]. The loop never ends on
	/// its own, so only StopCoroutine ends it. A zero-length segment makes moveTime infinite, and
	/// that segment finishes in a single frame.
	/// </summary>
	private IEnumerator PathTestRoutine(List<Vector3> path){
		int look = 1;
		Vector3 calcPos = path [0];
		float time = 0f;
		float dist;
		float moveTime;

		PathTestObj [2].SetActive (true);
		dist = Vector3.Distance (calcPos, path [look]);
		moveTime = 1 / dist;
		
		while (true){
			if (time < 1f) {
				time += Time.deltaTime * moveTime *2f;
				calcPos = Vector3.Lerp (path [look - 1], path [look], time);
				PathTestObj [2].transform.position = calcPos;
			} else {
				time = 0;
				if (look >= path.Count - 1) {
					calcPos = path [0];
					look = 1;
				} else {
					look++;
				}
				dist = Vector3.Distance (calcPos, path [look]);
				moveTime = 1 / dist;
			}
			yield return null;
		}
	}

	/// <summary>
	/// positionCount is set from the list length, so an empty list clears the line.
	/// </summary>
	private void SetLineRenderer(List<Vector3> path){
		Vector3[] points = path.ToArray ();
		Line.positionCount = points.Length;
		Line.SetPositions (points);
	}
}
