/*
 * Builds and refreshes rooms from placed objects, and handles the build, zone and selling actions
 * that go with them. SetRoomBorder tags each Buildable inside a room's bounds with the room id and
 * stores those objects as the room's frames. ChangeRoom_old then reads the frames to lay out
 * floor, wall panels and borders, while RemoveRoom strips the id again. The selection methods
 * build a ghost plan object for the chosen buildable, which the tint methods colour. They share
 * the static Global_Rooms and Global_Objects lists and the selection fields on this controller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public partial class sp_ctrl : MonoBehaviour {

	/// <summary>
	/// Here id is an index into Global_Rooms, not a room id. Every visual part is looked up by
	/// child path under room.go, so renaming a child in the prefab breaks these lookups.
	/// </summary>
	void ChangeRoom_old(int id) {
		RoomsData room = Global_Rooms[id];
		
		Color col;
		col = room.color;
		col.a = 0.1f;
		room.go.transform.Find("Area").GetComponent<SpriteRenderer>().material.SetColor("_BaseColor", col);
		room.go.transform.Find("Area").GetComponent<SpriteRenderer>().size = new Vector2(room.size.x, room.size.y);

		room.go.transform.Find("privacy_effect/fade").transform.localScale = new Vector3(room.size.x + 0.5f, room.size.y + 0.5f, 1f);
		room.go.transform.Find("privacy_effect/text/canv").GetComponent<RectTransform>().sizeDelta = new Vector2(room.size.x * 68f, room.size.y * 68f);
		

		// The title scale follows room width but never drops below 1: for size.x = 3 the ratio is
		// 0.5, which passes the first check and is then raised to 1 by the second. From size.x = 6
		// upward the ratio itself is used.
		Vector3 TeScale = Vector3.one * (room.size.x / 6f);
		if (TeScale.x < 0.5f) {
			TeScale = Vector3.one * 0.5f;
		}
		if (TeScale.x < 1f) {
			TeScale = Vector3.one;
		}
		room.go.transform.Find("Title").transform.localScale = TeScale;
		room.go.transform.Find("Title/canv/bg/text").GetComponent<TextMeshProUGUI>().text = room.name;
		room.go.transform.Find("Light").GetComponent<HDAdditionalLightData>().intensity = room.lightIntensity;
		// A rented room whose type is not 1 sends its tenant out through LeaveRoom(2).
		if ((room.type != 1) && (room.rent_npcId > 0)) {
			FindNpcByID(room.rent_npcId).LeaveRoom(2);
		}

		//  Design start
		Transform rDesign = room.go.transform.Find("design").transform;
		// Child 0 is kept, and the lookups below use "def/...", which is expected to sit there.
		// Unity's Destroy is deferred to the end of the frame, so the child indices stay stable
		// during this loop.
		for (int c = 1, i = rDesign.transform.childCount; c < i; c++) {
			Destroy(rDesign.transform.GetChild(c).gameObject);
		}
		// The bounds start past any wall, so the first wall sets each of them.
		float minx = float.MaxValue, maxx = float.MinValue, minz = float.MaxValue, maxz = float.MinValue;
		// The bounds come only from frames tagged "Wall", so SetRoomBorder must have filled
		// room.frames first.
		for (int i = 0; i < room.frames.Count; i++) {
			if (room.frames[i].GetComponent<Buildable>().Item == "Wall") {
				Vector3 pos = room.frames[i].transform.position;
				if (minx > pos.x) {
					minx = pos.x;
				}
				if (maxx < pos.x) {
					maxx = pos.x;
				}
				if (minz > pos.z) {
					minz = pos.z;
				}
				if (maxz < pos.z) {
					maxz = pos.z;
				}
			}
		}

		GameObject arw;
		// The floor's texture tiling and its scale both equal the room size, so a 4 by 3 room gets
		// a 4 by 3 floor tiled four by three times.
		arw = rDesign.transform.Find("def/floor").gameObject;
		arw.GetComponent<Renderer>().material.mainTextureScale = new Vector2(room.size.x, room.size.y);
		arw.GetComponent<Renderer>().material.SetTextureScale("_EmissiveColorMap", new Vector2(room.size.x, room.size.y));
		arw.transform.localScale = new Vector3(room.size.x, room.size.y, 1f);
		arw.SetActive(true);

		for (int i = 0; i < room.frames.Count; i++) {
			if (room.frames[i].GetComponent<Buildable>().Item == "Wall") {
				Vector3 pos = room.frames[i].transform.position;
				// The four corner walls are skipped, so panels and borders go only on straight
				// wall segments.
				if ((pos != new Vector3(minx, pos.y, minz)) && (pos != new Vector3(maxx, pos.y, minz)) && (pos != new Vector3(maxx, pos.y, maxz)) && (pos != new Vector3(minx, pos.y, maxz))) {
					float angle = -1;
					Vector3 direction = Vector3.zero;
					if (pos.x == minx) {
						angle = 270;
						direction.x = 1f;
					} else if (pos.x == maxx) {
						angle = 90;
						direction.x = -1f;
					} else if (pos.z == maxz) {
						angle = 0;
						direction.z = -1f;
					} else if (pos.z == minz) {
						angle = 180;
						direction.z = 1f;
					}
					// The angle stays -1 for a wall that lies on none of the four bound lines, so
					// interior walls get no panel.
					if (angle >= 0) {
						arw = Instantiate(rDesign.transform.Find("def/wall1").gameObject);
						arw.name = "wall";
						arw.transform.SetParent(rDesign);

						// Each panel moves 0.51 inward from its wall and 0.6 up, and is turned to
						// face into the room.
						if (pos.x == minx) {
							arw.transform.position = new Vector3(pos.x + 0.51f, pos.y + 0.6f, pos.z);
							arw.transform.localEulerAngles = new Vector3(0, 270, 0);
							direction.x = 1f;
						} else if (pos.x == maxx) {
							arw.transform.position = new Vector3(pos.x - 0.51f, pos.y + 0.6f, pos.z);
							arw.transform.localEulerAngles = new Vector3(0, 90, 0);
						} else if (pos.z == maxz) {
							arw.transform.position = new Vector3(pos.x, pos.y + 0.6f, pos.z - 0.51f);
							arw.transform.localEulerAngles = new Vector3(0, 0, 0);
						} else if (pos.z == minz) {
							arw.transform.position = new Vector3(pos.x, pos.y + 0.6f, pos.z + 0.51f);
							arw.transform.localEulerAngles = new Vector3(0, 180, 0);
						}
						arw.SetActive(true);

						arw = Instantiate(rDesign.transform.Find("def/border1").gameObject);
						arw.name = "border";
						arw.transform.SetParent(rDesign);

						// Borders sit 0.54 inward and just above the floor at 0.04, tilted 45
						// degrees about X.
						if (pos.x == minx) {
							arw.transform.position = new Vector3(pos.x + 0.54f, pos.y + 0.04f, pos.z);
							arw.transform.localEulerAngles = new Vector3(45, 270, 0);
							direction.x = 1f;
						} else if (pos.x == maxx) {
							arw.transform.position = new Vector3(pos.x - 0.54f, pos.y + 0.04f, pos.z);
							arw.transform.localEulerAngles = new Vector3(45, 90, 0);
						} else if (pos.z == maxz) {
							arw.transform.position = new Vector3(pos.x, pos.y + 0.04f, pos.z - 0.54f);
							arw.transform.localEulerAngles = new Vector3(45, 0, 0);
						} else if (pos.z == minz) {
							arw.transform.position = new Vector3(pos.x, pos.y + 0.04f, pos.z + 0.54f);
							arw.transform.localEulerAngles = new Vector3(45, 180, 0);
						}
						arw.SetActive(true);
					}
				}
			}
		}

		
		// With highlighting on, the area glows in the room colour at a tenth of its strength. The
		// title shows at most one icon: a rented room gets the green hotel icon, then type 1 a
		// white hotel icon, then types 2 and 3 the storage and office icons.
		if (Rooms_Highlighted) {
			room.go.transform.Find("Area").GetComponent<SpriteRenderer>().material.SetColor("_EmissiveColor", room.color * 0.1f);

			col = Color.white;
			col.a = 0.5f;
			room.go.transform.Find("Title/canv/bg/text").GetComponent<TextMeshProUGUI>().color = col;
			room.go.transform.Find("Title/canv/bg/info").GetComponent<TextMeshProUGUI>().color = col;

			int ico = 0;
			if (room.rent_npcId > 0) {
				col = Color.green;
				col *= 0.5f;
				room.go.transform.Find("Title/canv/bg/icon_hotel").GetComponent<Image>().color = col;
				ico = 1;
				room.go.transform.Find("Title/canv/bg/icon_hotel").gameObject.SetActive(true);
			} else if (room.type == 1) {
				col = Color.white;
				col *= 0.5f;
				room.go.transform.Find("Title/canv/bg/icon_hotel").GetComponent<Image>().color = col;
				ico = 1;
			} else if (room.type == 2) {
				ico = 2;
			} else if (room.type == 3) {
				ico = 3;
			}
			room.go.transform.Find("Title/canv/bg/icon_hotel").gameObject.SetActive(ico == 1);
			room.go.transform.Find("Title/canv/bg/icon_storage").gameObject.SetActive(ico == 2);
			room.go.transform.Find("Title/canv/bg/icon_office").gameObject.SetActive(ico == 3);

		} else {
			// With highlighting off, the glow is black and all three icons are hidden.
			room.go.transform.Find("Area").GetComponent<SpriteRenderer>().material.SetColor("_EmissiveColor", Color.black);
			
			col = Color.white;
			room.go.transform.Find("Title/canv/bg/text").GetComponent<TextMeshProUGUI>().color = Color.white * 0.5f;
			room.go.transform.Find("Title/canv/bg/icon_hotel").gameObject.SetActive(false);
			room.go.transform.Find("Title/canv/bg/icon_storage").gameObject.SetActive(false);
			room.go.transform.Find("Title/canv/bg/icon_office").gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// The early return skips the refresh of all rooms when the state does not change. Otherwise
	/// the flag is set before ChangeRoom runs on each index, so each refresh can read the new
	/// value.
	/// </summary>
	void Rooms_Highlight(bool show) {
		if (Rooms_Highlighted == show) {
			return;
		}
		Rooms_Highlighted = show;
		for (int i = 0; i < Global_Rooms.Count; i++) {
			ChangeRoom(i);
		}
	}


	/// <summary>
	/// rId is a room id, so the list index is found by a linear search. An unknown id changes
	/// nothing.
	/// </summary>
	void SetRoomBorder(int rId) {
		int RoomNr = -1;
		for (int i = 0; i < Global_Rooms.Count; i++) {
			if (Global_Rooms[i].id == rId) {
				RoomNr = i;
				break;
			}
		}
		if (RoomNr < 0) {
			return;
		}

		float minx, maxx, minz, maxz, Y;
		// size.x spans world X and size.y spans world Z around the centre, plus a margin of 0.5 so
		// the walls on the edge fall inside. For pos.x = 10 and size.x = 4, X runs from 7.5 to
		// 12.5. Height accepts objects from 0.1 below the room's Y to 1 above it.
		minx = Global_Rooms[RoomNr].pos.x - Global_Rooms[RoomNr].size.x / 2;
		maxx = Global_Rooms[RoomNr].pos.x + Global_Rooms[RoomNr].size.x / 2;
		minz = Global_Rooms[RoomNr].pos.z - Global_Rooms[RoomNr].size.y / 2;
		maxz = Global_Rooms[RoomNr].pos.z + Global_Rooms[RoomNr].size.y / 2;
		Y = Global_Rooms[RoomNr].pos.y;
		minx -= 0.5f;
		minz -= 0.5f;
		maxx += 0.5f;
		maxz += 0.5f;


		List<GameObject> roomEls = new List<GameObject>(0);
		int roomCol = 0;
		for (int z = 0; z < Global_Objects.Count; z++) {
			if (
				(Global_Objects[z].transform.position.x >= minx) && 
				(Global_Objects[z].transform.position.x <= maxx) && 
				(Global_Objects[z].transform.position.z >= minz) && 
				(Global_Objects[z].transform.position.z <= maxz) &&
				(Global_Objects[z].transform.position.y >= Y - 0.1f) && 
				(Global_Objects[z].transform.position.y <= Y + 1f)
				) {

				// Only objects with a Buildable join the room. AddRoomId runs again on every call,
				// so repeated calls depend on how Buildable treats an id it already holds.
				Buildable data = Global_Objects[z].GetComponent<Buildable>();
				if (data) {
					data.AddRoomId(rId);
					roomEls.Add(Global_Objects[z]);
					roomCol++;
				}
			}
		}
		// The entry is read, changed and stored back, which keeps the list's entry updated even if
		// RoomsData is a value type. The new frame list fully replaces the old one.
		RoomsData dat;
		dat = Global_Rooms[RoomNr];
		dat.frames = roomEls;
		Global_Rooms[RoomNr] = dat;
	}
	/// <summary>
	/// Scans every Buildable whose RoomId list holds id, picking green for walls, yellow for floors
	/// and magenta for anything else.
	/// </summary>
	void MarkRoomEls(int id) {
		int roomCol = 0;
		for (int z = 0; z < Global_Objects.Count; z++) {
			Buildable data = Global_Objects[z].GetComponent<Buildable>();
			if (data) {
				for (int i = 0; i < data.RoomId.Count; i++) {
					if (data.RoomId[i] == id) {
						Color col = Color.magenta;
						if (data.Item == "Wall") {
							col = Color.green;
						} else if (data.Item == "Floor") {
							col = Color.yellow;
						}

						roomCol++;
					}
				}
			}
		}
	}

	/// <summary>
	/// id is a list index here, while RoomId tags hold Global_Rooms[id].id.
	/// </summary>
	void RemoveRoom(int id) {

		float minx, maxx, minz, maxz;
		minx = Global_Rooms[id].pos.x - Global_Rooms[id].size.x + 1f;
		minz = Global_Rooms[id].pos.z - Global_Rooms[id].size.y -1f;
		maxx = Global_Rooms[id].pos.x + Global_Rooms[id].size.x + 1f;
		maxz = Global_Rooms[id].pos.z + Global_Rooms[id].size.y -1f;
		
		// A rented room is refused with a red on-screen notice before anything is changed.
		if (Global_Rooms[id].rent_npcId > 0) {
			ShowCoInfo("<color=#f00>A szoba használatban van!</color>", 3f);
			return;
		}

		// The removal window adds a further unit on each side to the bounds computed above.
		for (int z = 0; z < Global_Objects.Count; z++) {
			if (
				(Global_Objects[z].transform.position.x >= minx - 1f) &&
				(Global_Objects[z].transform.position.x <= maxx + 1f) &&
				(Global_Objects[z].transform.position.z >= minz - 1f) &&
				(Global_Objects[z].transform.position.z <= maxz + 1f)
			) {

				Buildable data = Global_Objects[z].GetComponent<Buildable>();
				if (data) {
					data.RemoveRoomId(Global_Rooms[id].id);
				}
			}
		}

		// RemoveAt shifts every later room down one index, so stored indices into Global_Rooms
		// past id become stale.
		Destroy(Global_Rooms[id].go);
		Global_Rooms.RemoveAt(id);
	}


	public static void GlobalUnits_Add(GameObject go) {
		// The IndexOf check keeps each unit in the list only once.
		if (Global_Units.IndexOf(go) < 0) {
			Global_Units.Add(go);
		}
	}
	/// <summary>
	/// List.Remove drops the first match and does nothing if go is absent.
	/// </summary>
	public static void GlobalUnits_Remove(GameObject go) {
		Global_Units.Remove(go);
	}




	/// <summary>
	/// Being static, this finds the controller through the "Control" object to credit the cash. The
	/// popup is raised to at least Y 1.5 and shifted randomly by up to 0.2 on X and Z, so repeated
	/// payments at one spot do not stack exactly.
	/// </summary>
	public static void ShowPayment(Vector3 pos, int value) {
		float stretch = 0.2f;

		GameObject region = Instantiate(Resources.Load("UI/Payment")) as GameObject;
		region.name = "Payment";
		region.GetComponent<Payment>().ShowValue(value);
		if (pos.y < 1.5f)
			pos.y = 1.5f;

		region.transform.position = pos + new Vector3(
			UnityEngine.Random.Range(-stretch, stretch), 
			0f, 
			UnityEngine.Random.Range(-stretch, stretch)
		);

		GameObject.Find("Control").GetComponent<sp_ctrl>().AddCash(value);
	}

	/// <summary>
	/// ZoneType is reset to 0 before the null check, so passing null leaves no zone type selected.
	/// Otherwise it takes the zoneid of the new entry.
	/// </summary>
	public void SelectZoneType(GameObject sel, bool anim = true) {
		if (selectedZone != null) {
			selectedZone.GetComponent<Zonelist>().UnselectItem(anim);
		}

		ZoneType = 0;

		if (sel == null) {
			return;
		}

		selectedZone = sel;
		selectedZone.GetComponent<Zonelist>().MarkSelected();

		ZoneType = selectedZone.GetComponent<Zonelist>().zoneid;
	}

	/// <summary>
	/// Passing null only clears the current selection and leaves demolish mode off.
	/// </summary>
	public void SelectBuildable(GameObject sel, bool anim = true) {

		if (selectedBuildable != null) {
			selectedBuildable.GetComponent<Buildlist>().UnselectItem(anim);
		}

		lastCPos = Vector3.zero;

		ChangeDemolish(false);

		if (sel == null) {
			return;
		}

		selectedBuildableExtra = 0;

		selectedBuildable = sel;
		selectedBuildable.GetComponent<Buildlist>().MarkSelected();

		// This must run before selectedBuildableData is replaced, since it hides the elevator
		// markers shown for the previous choice.
		if (selectedBuildableData != null) {
			if (selectedBuildableData.Item == "Elevator") {
				foreach (GameObject obj in Global_Objects) {
					if (obj.name == "Elevator") {
						obj.transform.Find("upper_mark").gameObject.SetActive(false);
						obj.transform.Find("lower_mark").gameObject.SetActive(false);
					}
				}
			}
		}

		// Demolish returns before selectedBuildableData and the plan are set.
		if (sel.GetComponent<Buildlist>().Text == "Demolish") {
			GameObject.Find("PlacementTest").GetComponent<Placement>().SelectDemolish();
			ChangeDemolish(true);
			return;
		}

		selectedBuildableData = sel.GetComponent<Buildlist>().Item.GetComponent<Buildable>();

		// selectedBuildableExtra marks a variant: 1 for a Floor entry named Ceiling... or an
		// Elevator entry named Elevator UP, and 0 otherwise.
		if (selectedBuildableData.Item == "Floor") {
			if (sel.GetComponent<Buildlist>().Text.StartsWith("Ceiling")) {
				selectedBuildableExtra = 1;
			}
		} else if (selectedBuildableData.Item == "Elevator") {
			if (sel.GetComponent<Buildlist>().Text.StartsWith("Elevator UP")) {
				selectedBuildableExtra = 1;
			}
		}
		if (selectedBuildableData.Item == "Elevator") {
			foreach (GameObject obj in Global_Objects) {
				if (obj.name == "Elevator") {
					// Elevators on a lower level than onLevel get the upper marker and those on a
					// higher level get the lower marker. Elevators on the same level get neither.
					if (onLevel > obj.GetComponent<Buildable>().onLevel) {
						obj.transform.Find("upper_mark").gameObject.SetActive(true);
					}
					if (onLevel < obj.GetComponent<Buildable>().onLevel) {
						obj.transform.Find("lower_mark").gameObject.SetActive(true);
					}
				}
			}
		}

		if(selectedBuildablePlan != null) {
			Destroy(selectedBuildablePlan);
		}
		selectedBuildablePlanPos = Vector3.zero;



		// The plan is an empty parent holding a "plan" child, which selectedBuildablePlanMode
		// looks up by that name.
		selectedBuildablePlan = new GameObject();

		Transform child = selectedBuildableData.transform.Find("plan_obj");
		if (child) {
			GameObject newPlan = Instantiate(child.gameObject);
			newPlan.name = "plan";
			newPlan.transform.SetParent(selectedBuildablePlan.transform);
			newPlan.transform.localPosition = child.localPosition;
			newPlan.transform.localEulerAngles = child.localEulerAngles;
			newPlan.transform.localScale = child.localScale;
			// The clone's "rules" child is hidden in the ghost.
			child = newPlan.transform.Find("rules");
			if (child) {
				child.gameObject.SetActive(false);
			}
			newPlan.SetActive(true);
		} else {
			// Without a plan_obj, a unit cube is used and an error is logged. Its collider is
			// disabled so the ghost does not collide with anything.
			GameObject newPlan = GameObject.CreatePrimitive(PrimitiveType.Cube);
			newPlan.name = "plan";
			newPlan.transform.SetParent(selectedBuildablePlan.transform);
			newPlan.GetComponent<Collider>().enabled = false;
			newPlan.transform.localPosition = Vector3.zero;
			newPlan.transform.localEulerAngles = Vector3.zero;
			newPlan.transform.localScale = Vector3.one;

			Debug.LogError("No build plan: " + selectedBuildableData.name);
		}
		
		


		selectedBuildablePlan.name = "Buildplan";
		// The plan is parked far out of view until it is placed.
		selectedBuildablePlan.transform.position = new Vector3(-1000, 0, -1000);

	}

	/// <summary>
	/// Recurses over the whole hierarchy. Only mode 2 changes materials, giving them a faint red
	/// base and red emission. Any other mode, including the default 1, leaves the colours as they
	/// are.
	/// </summary>
	void SetGhostMat(Transform tr, int mode = 1) {
		if (tr.GetComponent<Renderer>()) {
			int x = tr.GetComponent<Renderer>().materials.Length;
			for (int i = 0; i < x; i++) {
				if (mode == 2) {
					tr.GetComponent<Renderer>().materials[i].SetColor("_BaseColor", new Color(1f, 0f, 0f, 0.1f));
					tr.GetComponent<Renderer>().materials[i].SetColor("_EmissiveColor", Color.red);
				}
			}
		}
		for (int i = 0; i < tr.childCount; i++) {
			SetGhostMat(tr.GetChild(i), mode);
		}
	}

	/// <summary>
	/// Tints the ghost green when it can be built and red when not, both at alpha 0.2. Only
	/// descendants are tinted, so the renderer on tr itself is left unchanged. Reading
	/// Renderer.materials gives each renderer its own material instances.
	/// </summary>
	void selectedBuildablePlanMode(bool canBuild, Transform tr = null) {
		Color col = canBuild ? Color.green : Color.red;
		col.a = 0.2f;
		if (tr == null) {
			tr = selectedBuildablePlan.transform.Find("plan").transform;
		}

		for (int i = 0; i < tr.childCount; i++) {
			if (tr.GetChild(i).GetComponent<Renderer>()) {
				Material[] rd = tr.GetChild(i).GetComponent<Renderer>().materials;
				foreach (Material rm in rd) {
					rm.color = col;
					rm.SetColor("_EmissiveColor", col);
				}
			}
			selectedBuildablePlanMode(canBuild, tr.GetChild(i));
		}
	}


	void LoadZones() {

		List<string> ZoneNames = new List<string>(0);
		ZoneNames.Add("Restricted");
		ZoneNames.Add("Storage");
		ZoneNames.Add("Waiting room");
		ZoneNames.Add("Passing through");

		GameObject zoneList = GameObject.Find("Canvas").transform.Find("Zonemenu/List").gameObject;
		GameObject zonePrefab = Resources.Load("UI/ZoneUI") as GameObject;

		for (int i = 0; i < ZoneNames.Count; i++) {
			GameObject newZone = Instantiate(zonePrefab);
			newZone.transform.SetParent(zoneList.transform);
			newZone.name = zonePrefab.name;
			newZone.GetComponent<Zonelist>().Text = ZoneNames[i];
			// Zone ids start at 1 because SelectZoneType uses 0 for no zone. The hotkey label
			// shows the 0-based index, so Restricted has id 1 but reads "(0)".
			newZone.GetComponent<Zonelist>().zoneid = (i + 1);
			newZone.transform.Find("Content/Text").GetComponent<TextMeshProUGUI>().text = ZoneNames[i];
			newZone.transform.Find("Content/hotkey").GetComponent<TextMeshProUGUI>().text = "("+ (i).ToString() +")";
			// The button takes the zone material colour at half brightness, so (1, 0, 0) becomes
			// (0.5, 0, 0, 0.8). ZoneMat_A needs at least four entries.
			Color col = GameObject.Find("Control").GetComponent<sp_ctrl>().ZoneMat_A[i].color;
			col.r *= 0.5f;
			col.g *= 0.5f;
			col.b *= 0.5f;
			col.a = 0.8f;
			newZone.transform.Find("Content/bg").GetComponent<Image>().color = col;
		}
	}

	public void SellItem_old() {
		// Selling needs an item in hand that can be sold and has a value above 0.
		if (OnCarry && CarryItemType.CanBeSold && (CarryItemType.Value > 0)) {
			// The value is read before the item is destroyed.
			int v = CarryItem.GetComponent<ItemType>().Value;
			Global_Objects.Remove(CarryItem);
			Destroy(CarryItem);
			OnCarry = false;
			CarryItem = null;
			CarryItemType = null;
			CarryItemWeight = 0f;

			// A second carried item moves into the hand along with its mass. Without one, the
			// interactable markers are shown again.
			if (CarryItem2 != null) {
				ItemType data = CarryItem2.GetComponent<ItemType>();

				data.Carry(PlayerObj);
				OnCarry = true;

				CarryItem = CarryItem2;
				CarryItem2 = null;
				CarryItemType = data;
				CarryItemType.parentID = "player_hand";

				CarryItemWeight = CarryItem.GetComponent<Rigidbody>().mass;
			} else {
				ShowInteractables = true;
			}

			ShowPayment(PlayerObj.transform.position, v);
		}
	}

	/// <summary>
	/// Returns true only when go has an ItemType with a value above 0. The object is then removed
	/// from Global_Objects, destroyed and paid out at the player's position. Null, non-item or
	/// zero-value objects return false and are left untouched.
	/// </summary>
	public bool SellItem(GameObject go) {
		ItemType data = null;
		if (go != null) {
			data = go.GetComponent<ItemType>();
			if (data) {
				if (data.Value > 0) {
					int v = data.Value;
					Global_Objects.Remove(go);
					Destroy(go);
					ShowPayment(PlayerObj.transform.position, v);
					return true;
				}
			}
		}
		return false;
	}

	void ChangeZoneMode(bool hide = false) {
		// The mode toggles, but hide always forces it off. Without hide, an active construction
		// mode is passed to ChangeConstructMode(true), whichever way the toggle went.
		ZoneMode = !ZoneMode;
		if (hide) {
			ZoneMode = false;
		} else {
			if (ConstructionMode) {
				ChangeConstructMode(true);
			}
		}
		// Leaving zone mode clears the zone selection without animation. Entering it clears the
		// cursor info.
		if (!ZoneMode) {
			SelectZoneType(null, false);
		} else {
			SetCursorInfo(Vector3.zero, "");
		}
		ChangeZoneStyle();
		GameObject.Find("Canvas").transform.Find("Zonemenu").gameObject.SetActive(ZoneMode);
	}


	

	/// <summary>
	/// CheckWallsConnection runs once, after every object has been updated.
	/// </summary>
	void UpdateStructureAll() {
		foreach (GameObject el in Global_Objects) {
			UpdateStructure(el, true);
		}
		CheckWallsConnection();
	}

	/// <summary>
	/// Draws the current level's wall edges in red and door edges in green as debug lines that last
	/// 10 seconds. Cell (x, y) is centred at world (x - hs, y - hs) with edges 0.5 away. N is the
	/// +Z edge, S is -Z, E is +X and W is -X. For StructuresSize 100, hs is 50, so cell (50, 50)
	/// sits at the origin.
	/// </summary>
	void DrawStructureWalls() {
		int hs = StructuresSize / 2;
		for (int l = 0; l < StructureLevels; l++) {
			for (int y = 0; y < StructuresSize; y++) {
				for (int x = 0; x < StructuresSize; x++) {

					if (l == onLevel) {
						// A door is drawn only on a side that has no wall letter.
						if (StructureWalls[x, l, y].Contains("N")) {
							Debug.DrawLine(
								new Vector3(x - hs - 0.5f, l, y - hs + 0.5f),
								new Vector3(x - hs + 0.5f, l, y - hs + 0.5f)
								, Color.red, 10f
							);
						} else if (StructureDoor[x, l, y].Contains("N")) {
							Debug.DrawLine(
								new Vector3(x - hs - 0.5f, l, y - hs + 0.5f),
								new Vector3(x - hs + 0.5f, l, y - hs + 0.5f)
								, Color.green, 10f
							);
						}
						if (StructureWalls[x, l, y].Contains("S")) {
							Debug.DrawLine(
								new Vector3(x - hs - 0.5f, l, y - hs - 0.5f),
								new Vector3(x - hs + 0.5f, l, y - hs - 0.5f)
								, Color.red, 10f
							);
						} else if (StructureDoor[x, l, y].Contains("S")) {
							Debug.DrawLine(
								new Vector3(x - hs - 0.5f, l, y - hs - 0.5f),
								new Vector3(x - hs + 0.5f, l, y - hs - 0.5f)
								, Color.green, 10f
							);
						}
						if (StructureWalls[x, l, y].Contains("E")) {
							Debug.DrawLine(
								new Vector3(x - hs + 0.5f, l, y - hs - 0.5f),
								new Vector3(x - hs + 0.5f, l, y - hs + 0.5f)
								, Color.red, 10f
							);
						} else if (StructureDoor[x, l, y].Contains("E")) {
							Debug.DrawLine(
								new Vector3(x - hs + 0.5f, l, y - hs - 0.5f),
								new Vector3(x - hs + 0.5f, l, y - hs + 0.5f)
								, Color.green, 10f
							);
						}
						if (StructureWalls[x, l, y].Contains("W")) {
							Debug.DrawLine(
								new Vector3(x - hs - 0.5f, l, y - hs - 0.5f),
								new Vector3(x - hs - 0.5f, l, y - hs + 0.5f)
								, Color.red, 10f
							);
						} else if (StructureDoor[x, l, y].Contains("W")) {
							Debug.DrawLine(
								new Vector3(x - hs - 0.5f, l, y - hs - 0.5f),
								new Vector3(x - hs - 0.5f, l, y - hs + 0.5f)
								, Color.green, 10f
							);

						}
					}
				}
			}
		}
	}
}
