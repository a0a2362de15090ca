using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;

public partial class sp_ctrl : MonoBehaviour
{
	/// <summary>
	/// One room of the station. Entries of Global_Rooms are copied, changed and stored back.
	/// </summary>
	public struct RoomsData
	{
		public int id;
		public string name;
		public int type;
		public Vector3 init;
		public Vector3 pos;
		public Vector2 size;
		public Color color;
		public int lightIntensity;
		public int rent_npcId;
		public float lastRent;
		public bool hidden;
		public GameObject go;
		public List<GameObject> frames;
		public List<Vector2Int> grid;
	}

	//****************************//
	//       Global lists         //
	//****************************//
	public static List<GameObject> Global_Objects = new List<GameObject>(0);
	public static List<GameObject> Global_Units = new List<GameObject>(0);
	public static List<RoomsData> Global_Rooms = new List<RoomsData>(0);
	public static List<ShipData> Global_Ships = new List<ShipData>(0);
	public static List<GameObject> Global_Asteroids = new List<GameObject>(0);

	public List<ItemType> AirCanisters = new List<ItemType>(0);
	public List<ItemType> EnergyPods = new List<ItemType>(0);
	List<ItemType> MaterialCrates = new List<ItemType>(0);
	List<GameObject> Interactables = new List<GameObject>(0);
	public List<GameObject> LeakingObjects = new List<GameObject>(0);
	public List<GameObject> StartingPack = new List<GameObject>(0);
	List<ShipArDes> ShipArDes_list = new List<ShipArDes>(0);
	List<string> consoleCmds = new List<string>(0);
	List<string> SaveLoadFiles = new List<string>(0);

	//****************************//
	//      Structure grids       //
	//****************************//
	public List<GameObject>[,,] StructureList;  //[x, level, z] pieces in the cell
	int[,,] Structures;  //1 where the cell holds structure
	string[,,] StructureWalls;  //sides with a wall: "N", "S", "E", "W"
	string[,,] StructureDoor;  //sides with a door
	public int[,,] StructureRoom;  //room id of the cell
	public int[,,] AirPressure;
	float AirPressureTimer;
	float gridSize = 1f;

	//****************************//
	//        Modes, state        //
	//****************************//
	public static bool ConstructionMode;
	public static bool Demolish;
	public static bool FreeCamMode;
	public static float onLevel;
	public bool ControlEnabled = true;
	bool guiEnabled = true;
	bool LockCamera = true;
	bool ShowInteractables;
	public float gamespeed = 1;
	public float CanvasScale = 1;
	public float AsteroidSpawner = 5;
	float MeteorsTimer = 10;
	float Gametime_Timer;
	float GameTitleVisibleTimer;
	string gameFile = "";
	string SaveLoadMode = "";
	string latestConsoleCommand = "";
	int selectedRoomID = -1;
	int copiedRoomID = -1;
	Vector3 selectedBuildablePlanPos;
	Vector3 lastCPos;
	Coroutine[] DevInfoRun = new Coroutine[5];
	int shipCounter;

	//****************************//
	//     Player and camera      //
	//****************************//
	Vector3 PlayerBlockPos;
	Vector3 PlayerBlockPos_old;
	Vector3 PlayerPosOld;
	Vector3 PushBackPlayerDir;
	Vector3 lastFloorPos;
	Vector3 floorObjectPos;
	Vector3 CursorPosOld;
	string floorName = "";
	string ReadyForInteractInfo = "";
	float InteractRange = 1.5f;
	float JetPackEnergy = 1f;
	bool helmetOn;
	float playerSpd = 1.6f, playerAcc = 30f;
	float CamY = 4.5f, CamZ = 0.8f, CamYMax = 6, CamYMin = 3, camSpd = 10;

	//****************************//
	//        Each frame          //
	//****************************//
	// Each physics step of play, while control is on, the air flows and the player breathes (the
	// player is steered once a frame, in Update, where its keys are read).
	void FixedUpdate() {
		if (ControlEnabled && !LevelLoading) {
			CalcAirPressure();
			CalcPlayerAirPressure();
		}
	}

	//****************************//
	//         Messages           //
	//****************************//
	public void ShowCoInfo(string text, float time) {
		GameObject info = GetCanvas("CoInfo");
		info.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = text;
		info.SetActive(true);
		if (CoInfoRun != null) {
			StopCoroutine(CoInfoRun);
		}
		CoInfoRun = StartCoroutine(HideInfo(info, time));
	}

	public void ShowDevInfo(int line, string text, float time) {
		GameObject info = GetCanvas("DevInfo/bg" + line);
		info.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = text;
		info.SetActive(true);
		if (DevInfoRun[line] != null) {
			StopCoroutine(DevInfoRun[line]);
		}
		DevInfoRun[line] = StartCoroutine(HideInfo(info, time));
	}

	void ShowGameInfo(string text) {
		GameObject info = GetCanvas("GameInfo");
		info.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = text;
		info.SetActive(true);
		if (GameInfoRun != null) {
			StopCoroutine(GameInfoRun);
		}
		GameInfoRun = StartCoroutine(HideInfo(info, 5f));
	}

	// Real time, so a message still hides while the game is paused.
	IEnumerator HideInfo(GameObject info, float time) {
		yield return new WaitForSecondsRealtime(time);
		info.SetActive(false);
	}

	//****************************//
	//      Save text values      //
	//****************************//
	// Each value is written in hundredths as a whole number, joined with ',': (1.5, 1, -6.8) is
	// "150,100,-680". NPC paths are read back from this text the same way.
	public static string Vector3ToString(Vector3 v) {
		return Mathf.RoundToInt(v.x * 100).ToString(CultureInfo.InvariantCulture) + "," + Mathf.RoundToInt(v.y * 100).ToString(CultureInfo.InvariantCulture) + "," + Mathf.RoundToInt(v.z * 100).ToString(CultureInfo.InvariantCulture);
	}

	public static Vector3 StringToVector3(string s) {
		string[] v = s.Split(',');
		return new Vector3(float.Parse(v[0], CultureInfo.InvariantCulture) / 100, float.Parse(v[1], CultureInfo.InvariantCulture) / 100, float.Parse(v[2], CultureInfo.InvariantCulture) / 100);
	}

	public static Vector2 StringToVector2(string s) {
		string[] v = s.Split(',');
		return new Vector2(float.Parse(v[0], CultureInfo.InvariantCulture) / 100, float.Parse(v[1], CultureInfo.InvariantCulture) / 100);
	}

	public static Color StringToColor(string s) {
		string[] v = s.Split(',');
		return new Color(float.Parse(v[0], CultureInfo.InvariantCulture) / 100, float.Parse(v[1], CultureInfo.InvariantCulture) / 100, float.Parse(v[2], CultureInfo.InvariantCulture) / 100, float.Parse(v[3], CultureInfo.InvariantCulture) / 100);
	}

	//****************************//
	//      Objects and rooms     //
	//****************************//
	public static bool FindParentBuildable(Transform tr, out Buildable bb) {
		while (tr != null) {
			bb = tr.GetComponent<Buildable>();
			if (bb) {
				return true;
			}
			tr = tr.parent;
		}
		bb = null;
		return false;
	}

	// An unknown id gives an empty room (id 0).
	public RoomsData GetRoomById(int id) {
		for (int i = 0; i < Global_Rooms.Count; i++) {
			if (Global_Rooms[i].id == id) {
				return Global_Rooms[i];
			}
		}
		return new RoomsData();
	}

	// The room of the grid cell the object stands in, indexed as in GetStructureValue.
	public RoomsData GetRoomByObject(GameObject go) {
		Vector3Int cell = Vector3Int.RoundToInt(go.transform.position);
		return GetRoomById(StructureRoom[cell.x + StructuresSize / 2, (int)Mathf.Floor(go.transform.position.y), cell.z + StructuresSize / 2]);
	}

	// Called from ItemType.Start (remove false) and ItemType.OnDestroy (remove true).
	public void CheckItem(GameObject go, bool remove) {
		ItemType it = go.GetComponent<ItemType>();
		if (remove) {
			AirCanisters.Remove(it);
			EnergyPods.Remove(it);
			MaterialCrates.Remove(it);
			Interactables.Remove(go);
			Global_Objects.Remove(go);
			return;
		}
		if (it.Properties.MaxAirPressure > 0 && AirCanisters.IndexOf(it) < 0) {
			AirCanisters.Add(it);
		}
		if (it.Properties.Energy > 0 && EnergyPods.IndexOf(it) < 0) {
			EnergyPods.Add(it);
		}
		if (it.Item == "MaterialCrate" && it.CarriedBy == null && MaterialCrates.IndexOf(it) < 0) {
			MaterialCrates.Add(it);
		}
		if ((it.CanCarry || it.Usable || it.Breakable) && Interactables.IndexOf(go) < 0) {
			Interactables.Add(go);
		}
		if (Global_Objects.IndexOf(go) < 0) {
			Global_Objects.Add(go);
		}
	}

	// Levels 0..9: building reaches onLevel 8, with the ceiling above it. x and z reach size and
	// their neighbours are read one further, so each side holds size + 2 cells.
	void SetGridSize(int size) {
		StructuresSize = size;
		StructureLevels = 10;
		int s = size + 2;
		StructureList = new List<GameObject>[s, StructureLevels, s];
		Structures = new int[s, StructureLevels, s];
		StructureWalls = new string[s, StructureLevels, s];
		StructureDoor = new string[s, StructureLevels, s];
		StructureRoom = new int[s, StructureLevels, s];
		AirPressure = new int[s, StructureLevels, s];
		for (int x = 0; x < s; x++) {
			for (int y = 0; y < StructureLevels; y++) {
				for (int z = 0; z < s; z++) {
					StructureList[x, y, z] = new List<GameObject>(0);
					StructureWalls[x, y, z] = "";
					StructureDoor[x, y, z] = "";
				}
			}
		}
	}

	//****************************//
	// Load, structures, rooms, ships, air and power //
	//****************************//
	// Runs after the scene reload that PrepareLoadGame asked for. "mem:NAME" is the bundled map
	// Maps/NAME, written to a file as F10 does, so it goes through the same load path as a save.
	// The watcher shows an error if the load or GameBegin stops on the way.
	IEnumerator LoadGame(string filename) {
		LevelLoading = true;
		loadGameTimer = 2;
		Coroutine watcher = StartCoroutine(LoadGameWatcher());
		if (filename.StartsWith("mem:")) {
			string txt = Resources.Load("Maps/" + filename.Substring(4)).ToString();
			filename = gameFile = Application.persistentDataPath + "/" + filename.Substring(4) + ".txt";
			System.IO.File.WriteAllText(filename, txt);
		}
		yield return SaveLoad.LoadGame(filename);
		UpdateStructureAll();
		GameBegin();
		StopCoroutine(watcher);
		LevelLoading = false;
	}

	// A built piece goes into (add) or out of the cell of its position, indexed as CheckStructure
	// reads it. A Floor is the 1 in Structures of its cell, where construction's neighbour checks
	// read it, and of the cell above, where the workers and the path grid read it; a cell stays 1
	// while a floor stands in it or under it. A slim wall, or a piece that carries a Door, closes
	// the side its rotation faces (0 S, 90 W, 180 N, 270 E) and the same edge of the neighbour
	// cell. The walls' connection is checked again 3 seconds later.
	void UpdateStructure(GameObject go, bool add) {
		if (go.GetComponent<Buildable>() == null) {
			return;
		}
		int x = (int)go.transform.position.x + StructuresSize / 2;
		int y = (int)Mathf.Floor(go.transform.position.y);
		int z = (int)go.transform.position.z + StructuresSize / 2;
		StructureList[x, y, z].Remove(go);
		if (add) {
			StructureList[x, y, z].Add(go);
		}
		if (go.name == "Floor") {
			for (int l = y; l <= y + 1; l++) {
				Structures[x, l, z] = StructureList[x, l, z].Exists(f => f.name == "Floor") || l > 0 && StructureList[x, l - 1, z].Exists(f => f.name == "Floor") ? 1 : 0;
			}
		}

		bool door = go.GetComponent<Door>() != null;
		if (door || go.name.EndsWith("_slim")) {
			string[,,] sides = door ? StructureDoor : StructureWalls;
			int r = Mathf.RoundToInt(go.transform.eulerAngles.y);
			if (r == 0) {
				SetSide(sides, x, y, z, "S", add);
				SetSide(sides, x, y, z - 1, "N", add);
			} else if (r == 90) {
				SetSide(sides, x, y, z, "W", add);
				SetSide(sides, x - 1, y, z, "E", add);
			} else if (r == 180) {
				SetSide(sides, x, y, z, "N", add);
				SetSide(sides, x, y, z + 1, "S", add);
			} else if (r == 270) {
				SetSide(sides, x, y, z, "E", add);
				SetSide(sides, x + 1, y, z, "W", add);
			}
		}
		structuresChanged = 3f;
	}

	void SetSide(string[,,] sides, int x, int y, int z, string side, bool add) {
		sides[x, y, z] = sides[x, y, z].Replace(side, "");
		if (add) {
			sides[x, y, z] += side;
		}
	}

	// A room lies on the level of pos, with the walls and doors of that level round it and its
	// floors one level below (the level GameBegin and ChangeRoom read at init.y - 1). With id 0 the
	// area keeps the room it has, or takes a new id. 0 where the area is not closed.
	public int Area_Create(Vector3 pos, int id) {
		List<Vector2Int> cells = Area_Check(pos);
		if (cells.Count == 0) {
			return 0;
		}
		if (id == 0) {
			id = Area_ID(pos);
		}
		if (id == 0) {
			foreach (RoomsData r in Global_Rooms) {
				id = Mathf.Max(id, r.id);
			}
			id++;
		}
		int n = Global_Rooms.FindIndex(r => r.id == id);
		RoomsData room = n < 0 ? new RoomsData { id = id, name = "", color = Color.white, lightIntensity = 20 } : Global_Rooms[n];
		int y = (int)Mathf.Floor(pos.y);
		Vector2Int min = cells[0], max = cells[0];
		foreach (Vector2Int c in cells) {
			StructureRoom[c.x, y, c.y] = id;
			min = new Vector2Int(Mathf.Min(min.x, c.x), Mathf.Min(min.y, c.y));
			max = new Vector2Int(Mathf.Max(max.x, c.x), Mathf.Max(max.y, c.y));
		}
		// pos and size are the rectangle round the cells, as the tablet finds the room.
		room.init = pos;
		room.pos = new Vector3((min.x + max.x) / 2f - StructuresSize / 2, y, (min.y + max.y) / 2f - StructuresSize / 2);
		room.size = new Vector2(max.x - min.x + 1, max.y - min.y + 1);
		room.grid = cells;
		if (n < 0) {
			Global_Rooms.Add(room);
		} else {
			Global_Rooms[n] = room;
		}
		return id;
	}

	// The cells (grid indices) reached from pos over floor without passing a wall or door side;
	// empty where one side opens onto a cell without floor.
	public List<Vector2Int> Area_Check(Vector3 pos) {
		List<Vector2Int> cells = new List<Vector2Int>(0);
		int y = (int)Mathf.Floor(pos.y);
		Vector2Int start = new Vector2Int(Mathf.RoundToInt(pos.x) + StructuresSize / 2, Mathf.RoundToInt(pos.z) + StructuresSize / 2);
		if (!FloorAt(start, y)) {
			return cells;
		}
		string[] sides = { "N", "S", "E", "W" };
		int[] dx = { 0, 0, 1, -1 }, dz = { 1, -1, 0, 0 };
		cells.Add(start);
		for (int i = 0; i < cells.Count; i++) {
			Vector2Int c = cells[i];
			for (int s = 0; s < 4; s++) {
				if (StructureWalls[c.x, y, c.y].Contains(sides[s]) || StructureDoor[c.x, y, c.y].Contains(sides[s])) {
					continue;
				}
				Vector2Int next = new Vector2Int(c.x + dx[s], c.y + dz[s]);
				if (!FloorAt(next, y)) {
					return new List<Vector2Int>(0);
				}
				if (!cells.Contains(next)) {
					cells.Add(next);
				}
			}
		}
		return cells;
	}

	bool FloorAt(Vector2Int c, int y) {
		return y > 0 && y < StructureLevels && c.x >= 0 && c.y >= 0 && c.x < Structures.GetLength(0) && c.y < Structures.GetLength(2) && Structures[c.x, y - 1, c.y] == 1;
	}

	// 0 outside the grid, and in the cells of a removed room.
	public int Area_ID(Vector3 pos) {
		int x = Mathf.RoundToInt(pos.x) + StructuresSize / 2;
		int y = (int)Mathf.Floor(pos.y);
		int z = Mathf.RoundToInt(pos.z) + StructuresSize / 2;
		if (x < 0 || y < 0 || z < 0 || x >= StructureRoom.GetLength(0) || y >= StructureLevels || z >= StructureRoom.GetLength(2)) {
			return 0;
		}
		return GetRoomById(StructureRoom[x, y, z]).id;
	}

	public List<Vector2Int> Area_List(int id) {
		return GetRoomById(id).grid;
	}

	// Mode 0, once a game minute: sends the ship that the schedule or a call (callNow on the
	// scene's Shuttle) asks for; a call waits until a ship can be sent. Modes 1-3 ask for a
	// passenger, trader or tanker ship now; true when one comes.
	public bool ControlShips(int mode) {
		for (int i = Global_Ships.Count - 1; i >= 0; i--) {
			if (Global_Ships[i].go == null) {
				Global_Ships.RemoveAt(i);
			}
		}
		// The scene's Shuttle is entry 0, the station's line to its ships, as the computer's ship
		// page reads it: its state is that of the ship out, 0 while none is.
		Trader shuttle = GameObject.Find("Shuttle").GetComponent<Trader>();
		if (Global_Ships.Count == 0) {
			ShipData line = new ShipData();
			line.go = shuttle.gameObject;
			line.scr = shuttle;
			Global_Ships.Add(line);
		}
		shuttle.state = Global_Ships.Count > 1 ? Global_Ships[1].scr.state : 0;
		if (mode > 0) {
			return SendShip(shuttle, (Trader.ShipType)mode, mode);
		}
		if (shuttle.callNow != Trader.ShipType.None && SendShip(shuttle, shuttle.callNow, 0)) {
			shuttle.callNow = Trader.ShipType.None;
		}
		foreach (ShipArDes sched in ShipArDes_list) {
			if (sched.Arrive_Hour == Gametime_h && sched.Arrive_Min == Gametime_m && SendShip(shuttle, Trader.ShipType.Passenger, 0)) {
				// The clock runs two game minutes a second.
				Global_Ships[1].scr.stayInDock = sched.StayForMin / 2f;
			}
		}
		return false;
	}

	// One ship at a time: a copy of the scene's Shuttle flies to a free powered Blastdoor, a
	// tanker to the PipePort.
	bool SendShip(Trader shuttle, Trader.ShipType type, int request) {
		if (Global_Ships.Count > 1) {
			return false;
		}
		Door dock = null;
		if (type == Trader.ShipType.Tanker) {
			if (!GetComponent<ComputerInterface>().CheckPipePort()) {
				return false;
			}
		} else {
			foreach (GameObject a in Global_Objects) {
				if (a.name == "Blastdoor" && a.GetComponent<Buildable>().PowerOn && a.GetComponent<Door>().Occuppied == null) {
					dock = a.GetComponent<Door>();
					break;
				}
			}
			if (dock == null) {
				return false;
			}
		}
		ShipData data = new ShipData();
		data.id = ++shipCounter;
		data.go = Instantiate(shuttle.gameObject);
		data.go.name = "Ship_" + data.id;
		data.scr = data.go.GetComponent<Trader>();
		data.scr.Type = type;
		data.scr.Dock = dock;
		data.scr.shipID = data.id;
		data.scr.enabled = true;
		data.request = request;
		data.type = type;
		Global_Ships.Add(data);
		return true;
	}

	// The answer to a ship's call (dialogue 30, the ship's name as speaker) is kept as its last
	// word.
	public void ShipResponse(string name, int answer) {
		for (int i = 0; i < Global_Ships.Count; i++) {
			if (Global_Ships[i].go != null && Global_Ships[i].go.name == name) {
				ShipData data = Global_Ships[i];
				data.lastcom = answer;
				Global_Ships[i] = data;
			}
		}
	}

	// The computer's radio: dialogue 50, whose third answer reaches Space Traffic Control.
	void UseRadio() {
		GetCanvas("Com").GetComponent<ComSat>().Message(50, "", "*** radio on ***\r\nWho do you call?", "Radio check;Anybody there?;Space Traffic Control");
	}

	// P: the pressure map on or off.
	void ChangePressureMap() {
		ShowPressureMap = !ShowPressureMap;
		RefreshPressureMap();
	}

	// Each Floor's "pressure" child shows, as its height (10 full), the air of the cell the floor
	// carries: one level above its own, as CheckWallsConnection takes a slab's walkable cell.
	void RefreshPressureMap() {
		foreach (GameObject go in Global_Objects) {
			if (go.name == "Floor") {
				Transform pressure = go.transform.Find("pressure");
				int x = (int)go.transform.position.x + StructuresSize / 2;
				int y = (int)Mathf.Floor(go.transform.position.y) + 1;
				int z = (int)go.transform.position.z + StructuresSize / 2;
				pressure.gameObject.SetActive(ShowPressureMap);
				pressure.localScale = new Vector3(1f, AirPressure[x, y, z] / 10f, 1f);
			}
		}
	}

	// The station's power (PowerSwitch, or an overload). An item takes it and hands it on to its
	// buildable (ItemType.Update); a plain buildable takes it at once, as TurnOffRooms does. A
	// PowerSwitch shows it with its on part, which the save reads.
	public void StationPower(bool on) {
		PowerGrid = on;
		foreach (GameObject go in Global_Objects) {
			ItemType it = go.GetComponent<ItemType>();
			if (it) {
				it.PowerOn = on;
				if (it.Item == "PowerSwitch") go.transform.Find("Object/on").gameObject.SetActive(on);
			} else if (go.GetComponent<Buildable>()) {
				go.GetComponent<Buildable>().PowerOn = on;
			}
		}
	}

	// The computer's config buttons: the flag is set and its button shows it (com_ + the
	// button's name).
	public void ChangeStationConfig(string key, int value) {
		string button = "";
		if (key == "transport_enabled") {
			StationConfig.transport_enabled = value > 0;
			button = "gates";
		} else if (key == "station_title") {
			StationConfig.station_title = value > 0;
			button = "nametable";
		} else if (key == "station_airvents") {
			StationConfig.station_airvents = value > 0;
			button = "airvents";
		}
		GetComponent<ComputerInterface>().ChangeConfig(button, value);
	}

	// A stone hit a buildable (Buildable.HitDamage): the player is warned of the new leak.
	public void MicrostoneHit() {
		ShowCoInfo("<color=#f00>Meteor becsapódás! Szivárgás!</color>", 3f);
	}
}
