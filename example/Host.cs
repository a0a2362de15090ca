// The host's part of the game, which the engine does in Unity: it lays the scene's objects as blank
// placeholders with the game's scripts where the scene has them, registers the prefabs that carry
// scripts, runs the frame loop and takes typed commands. Nothing here is drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Host
{
    static readonly string[] Roots = {
        "Canvas", "Control", "Player", "AIPath", "PlacementTest", "Shuttle", "Lighting", "Main Camera",
        "Station", "MainAsteroid", "Planet_earth", "Spacepath_l", "Spacepath_r", "Intro", "StationLight",
        "Maindock", "entrypoint", "devspawn_1", "station_temp1", "AudioTest_dingdong", "AudioTest_announ",
        "AudioTest_announ2", "AudioTest_Music" };
    // The trader kiosk's goods (the computer's KioskTradeList), each a Resources prefab.
    static readonly string[] Goods = { "MaterialCrate", "Detector", "Torchlight", "EnergyPod", "AirCanister", "Tablet" };
    // Panels that the scene keeps hidden until the game shows them.
    static readonly string[] Hidden = {
        "EscapePrompt", "EscapePrompt/bg/bg_continue", "EscapePrompt/saveload", "EscapePrompt/saveload/overwrite",
        "EscapePrompt/saveload/files/file_def",
        "EscapePrompt/background", "Config", "Computer", "Tablet", "Com/dialogue", "Com/fadebg", "CommandCircle", "DevInfo",
        "Computer/Bar_1", "Computer/Bar_2", "Computer/Bar_3", "Computer/Bar_4",
        "CoInfo", "GameInfo", "DemolishIcon", "Buildmenu", "Zonemenu", "GUI/AirGauge/ShowGauge", "TraderKiosk", "Helps",
        "UpdateProcess", "Tablet/Bar/room_dropdown/List" };

    public static readonly List<string> Log = new List<string>();
    public static bool Echo;
    // Frames keep to the clock, as the engine's do; tests run them as fast as they can.
    public static bool RealTime;
    static bool prefabsMade;

    /// <summary>Starts the game as the engine does when it loads the scene: one frame is run.</summary>
    public static void Start(string dataPath = null)
    {
        Application.persistentDataPath = dataPath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".station-game");
        Directory.CreateDirectory(Application.persistentDataPath);
        Log.Clear();
        EngineHost.Log = line => { Log.Add(line); if (Echo) Console.WriteLine(line); };
        EngineHost.SceneLoader = scene => BuildScene();
        EngineHost.Clear();
        FreshStatics();
        Time.timeScale = 1f;
        if (!prefabsMade) { MakePrefabs(); prefabsMade = true; }
        BuildScene();
        EngineHost.Step();
    }

    // A new start is a new process to the game: its static fields get back the values they had
    // before the first start.
    static List<(FieldInfo, object)> statics;
    static void FreshStatics()
    {
        if (statics == null)
        {
            statics = new List<(FieldInfo, object)>();
            foreach (Type t in typeof(sp_ctrl).Assembly.GetTypes())
                foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsLiteral && !f.IsInitOnly && !t.IsGenericTypeDefinition) statics.Add((f, Copy(f.GetValue(null))));
        }
        else foreach (var (f, v) in statics) f.SetValue(null, Copy(v));
    }
    static object Copy(object v)
    {
        if (v is Array a)
        {
            var c = (Array)a.Clone();
            for (int i = 0; i < c.Length; i++) c.SetValue(Copy(c.GetValue(i)), i);
            return c;
        }
        if (v is System.Collections.IList list && v.GetType().IsGenericType) return Activator.CreateInstance(v.GetType(), list);
        if (v != null && !(v is string) && !(v is UnityEngine.Object) && v.GetType().IsClass && v.GetType().Assembly == typeof(sp_ctrl).Assembly)
            return typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(v, null);
        return v;
    }

    static GameObject Root(string name) { return EngineHost.Placeholder(name); }
    static GameObject Child(GameObject parent, string path) { return parent.transform.Find(path).gameObject; }
    static Material[] Blank(int n)
    {
        var mats = new Material[n];
        for (int i = 0; i < n; i++) mats[i] = new Material((Shader)null);
        return mats;
    }

    static void BuildScene()
    {
        var roots = new Dictionary<string, GameObject>();
        foreach (string name in Roots) roots[name] = Root(name);
        GameObject canvas = roots["Canvas"];
        foreach (string path in Hidden) Child(canvas, path).SetActive(false);
        // The version panel is shown by its alpha alone (sp_ctrl.PopupVersionPanel).
        Child(canvas, "VersionPanel").GetComponent<CanvasGroup>().alpha = 0;
        roots["Main Camera"].AddComponent<Camera>();
        roots["Main Camera"].tag = "MainCamera";
        // Over the station, as the astronaut's camera holds it over the player (Player.SetCamPos).
        roots["Main Camera"].transform.position = new Vector3(0f, 5f, -0.2f);
        roots["Main Camera"].transform.LookAt(Vector3.zero);

        // The astronaut's script first, so that its Update reads L before the controller's ControlPlayer,
        // which then sets the lamp by its own Flashlight (what a save writes): the two agree.
        var player = roots["Player"].AddComponent<Player>();
        // The controller next; its Start runs first, as the player waits disabled.
        GameObject control = roots["Control"];
        var ctrl = control.AddComponent<sp_ctrl>();
        ctrl.PlayerObj = roots["Player"];
        ctrl.Pref_Grid = Root("Grid");
        ctrl.Pref_Grid.transform.localScale = new Vector3(12f, 12f, 1f); // the buildable area of SetGridSize(12)
        ctrl.ZoneMat_A = Blank(4);
        ctrl.ZoneMat_B = Blank(4);
        ctrl.GhostMat = new Material((Shader)null);
        ctrl.GhostMatRed = new Material((Shader)null);
        ctrl.SaveLoadList = Child(canvas, "EscapePrompt/saveload/files");
        ctrl.IntroObject = new[] { Child(roots["Intro"], "speak1"), Child(roots["Intro"], "speak2") };
        // The settings sliders call ChangeOnGUI with themselves when moved.
        foreach (var range in new[] { ("Slider_quality", 0f, 2f), ("Slider_framerate", 30f, 150f), ("Slider_aipath", 0f, 1f), ("Slider_guisize", 50f, 150f) })
        {
            GameObject go = Child(canvas, "Config/Bar/" + range.Item1);
            var slider = go.GetComponent<UnityEngine.UI.Slider>();
            slider.wholeNumbers = true;
            slider.minValue = range.Item2;
            slider.maxValue = range.Item3;
            slider.onValueChanged.AddListener(v => ctrl.ChangeOnGUI(go));
        }
        // The console line submits itself to ConsoleCommand.
        var commandline = Child(canvas, "EscapePrompt/commandline").GetComponent<TMP_InputField>();
        commandline.onSubmit.AddListener(text => ctrl.ConsoleCommand(commandline.gameObject));
        // The save dialog's name field hands itself to SaveLoadSelected when its text changes.
        GameObject saveName = Child(canvas, "EscapePrompt/saveload/save_name");
        saveName.GetComponent<TMP_InputField>().onValueChanged.AddListener(text => ctrl.SaveLoadSelected(saveName));
        // The tablet: its light slider, its room types (room_type_N, listed in type order) and its
        // colour map, a picture of colours to pick from.
        GameObject lightin = Child(canvas, "Tablet/Bar/room_lightin");
        var lightSlider = lightin.GetComponent<UnityEngine.UI.Slider>();
        lightSlider.wholeNumbers = true;
        lightSlider.maxValue = 100f;
        lightSlider.onValueChanged.AddListener(v => ctrl.ChangeOnGUI(lightin));
        string[] roomTypes = { "Nem meghatározott", "Vendégszoba", "Étkező", "Iroda" };
        for (int i = 0; i < roomTypes.Length; i++) Child(canvas, "Tablet/Bar/room_dropdown/List/room_type_" + i).GetComponent<TextMeshProUGUI>().text = roomTypes[i];
        var colors = new Texture2D(16, 16);
        for (int i = 0; i < 256; i++) colors.SetPixel(i % 16, i / 16, new Color(i % 16 / 15f, i / 16 / 15f, 1f - i % 16 / 15f, 1f));
        GameObject colormap = Child(canvas, "Tablet/cmap_bg/colormap");
        colormap.GetComponent<UnityEngine.UI.Image>().sprite = new Sprite { texture = colors };
        colormap.GetComponent<RectTransform>().sizeDelta = new Vector2(16f, 16f);
        Child(canvas, "Tablet/cmap_bg").SetActive(false);
        var computer = control.AddComponent<ComputerInterface>();
        // The computer opens on its main page, as its BackToMain leaves it.
        Child(canvas, "Computer/screen/Title").GetComponent<TextMeshProUGUI>().text = "Állomás vezérlő";
        computer.KioskList = Child(canvas, "TraderKiosk/list");
        Child(computer.KioskList, "item_def").SetActive(false);
        foreach (string item in Goods) computer.KioskTradeList.Add((GameObject)Resources.Load(item));
        // The panel's lights come back along its curve.
        control.AddComponent<Interactive>().Curve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
        var menu = control.AddComponent<BuildMenu>();
        menu.Row = Child(canvas, "Buildmenu/row");
        menu.Row.AddComponent<Buildlist>();
        menu.Row.SetActive(false);
        foreach (string name in Buildables) menu.Buildables.Add((GameObject)Resources.Load(name));
        // The astronaut's gear, laid out at each start of play (GameBegin).
        foreach (string gear in new[] { "New/Drill", "New/Oxygen" }) ctrl.StartingPack.Add((GameObject)Resources.Load(gear));

        roots["AIPath"].AddComponent<Dijkstra>();
        roots["AIPath"].AddComponent<PathFinding>();
        var placement = roots["PlacementTest"].AddComponent<Placement>();
        placement.grids = new[] { Root("grid_a"), Root("grid_b") };
        placement.gridMats = Blank(2);
        placement.FloorTypes = Blank(3);
        placement.demolishMark = Child(roots["PlacementTest"], "demolish_mark");
        // The plan cursor has one look per placement mode.
        for (int i = 1; i <= 5; i++) Child(roots["PlacementTest"], "Plan/plan_" + i);
        roots["Player"].AddComponent<Rigidbody>();
        // The lamp starts off, as the controller's Flashlight does.
        Child(roots["Player"], "Headlight_on").SetActive(false);
        player.StationBody = Child(roots["Station"], "Body");
        player.walk = Child(roots["Player"], "walking").GetComponent<AudioSource>();
        // The player waits, disabled, for a game to load (SaveLoad.LoadGame enables it).
        player.enabled = false;
        // The template light that SetStationLights copies round the station.
        Child(roots["StationLight"], "Light");
        Child(canvas, "Com").AddComponent<ComSat>();
        Child(canvas, "CommandCircle").AddComponent<CommandCircle>();
        Child(canvas, "CommandCircle/Choice").SetActive(false);
        Child(canvas, "GUI/Inventory").AddComponent<Inventory>();
        // The ctrl-hover NPC infobars, the music that fades by room, the drone that follows the player.
        control.AddComponent<NPC_Stat>();
        roots["AudioTest_Music"].AddComponent<AudioControl>();
        Child(roots["Player"], "Drone").AddComponent<Drone>();
        // The scene's Shuttle waits: ControlShips sends copies of it.
        roots["Shuttle"].AddComponent<Trader>().enabled = false;
        // Its marks, on its deck: docked 5 south of the dock and turned 270, its +x faces the
        // station. The trader steps out of its hatch at the tunnel and walks 2 north, then 1 west
        // to the kiosk's counter; the kiosk and the sellbox flank that way at the point 3 north
        // of the ship where the player holds it (Trader.Update).
        Child(roots["Shuttle"], "entrypoint").transform.localPosition = new Vector3(1.5f, 0f, 0f);
        Child(roots["Shuttle"], "tradepos").transform.localPosition = new Vector3(2.5f, 0f, 1f);
        Child(roots["Shuttle"], "sellboxpos").transform.localPosition = new Vector3(2.5f, 0f, -1f);
        // The station's gate for arrivals, on the floor's level at the dock's way in, where those
        // who leave go out (NPC.GetPath): a docked ship's passengers step north from it.
        roots["entrypoint"].transform.position = new Vector3(0f, 1f, -6.8f);
        roots["entrypoint"].transform.eulerAngles = new Vector3(0f, 270f, 0f);
        roots["Maindock"].AddComponent<Maindock>().DoorObj = Child(roots["Maindock"], "door");
        // The dock's way in and out, at the south edge of the station.
        Child(roots["Maindock"], "portal_in").transform.position = new Vector3(0f, 1f, -6.5f);
        Child(roots["Maindock"], "portal_out").transform.position = new Vector3(0f, 1f, -9f);
        // The dock's gate at its way in swings open for the player, its sign cycles colour; the station's floor tile
        // a step past the way out lights up under them.
        var gate = Child(roots["Maindock"], "gate").AddComponent<ProximityEvent>();
        gate.transform.position = Child(roots["Maindock"], "portal_in").transform.position;
        gate.door_l = Child(gate.gameObject, "door_l").transform;
        gate.door_r = Child(gate.gameObject, "door_r").transform;
        var tile = Child(roots["Station"], "Body/floorgrid").AddComponent<FloorGrid>();
        tile.transform.position = new Vector3(0f, 1f, -10f);
        tile.curve = new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f));
        Child(tile.gameObject, "light");
        Child(roots["Maindock"], "sign").AddComponent<ColorChanger>();
    }

    // The prefabs that carry scripts, for Resources.Load: each a blank placeholder with its script.
    static void MakePrefabs()
    {
        GameObject npc = EngineHost.Prefab("Units/NPC");
        npc.tag = "Npc";
        npc.AddComponent<SetOutline>();
        npc.AddComponent<Rigidbody>();
        // The step sound, and the body's skin and outfit materials.
        npc.AddComponent<NPC>().walk = Child(npc, "walking").GetComponent<AudioSource>();
        Shape(npc, "proxy", new Vector3(0f, 0.9f, 0f), new Vector3(0.5f, 1.8f, 0.5f), 2);
        // The bag, shown with a passenger who has a room, which it sets down at the room's intercom
        // and comes back to touch.
        Shape(npc, "Luggage/collider", new Vector3(0f, 0.25f, 0f), new Vector3(0.4f, 0.5f, 0.2f), 2);
        Child(npc, "Luggage").SetActive(false);
        // The food in hand shows only while eating.
        Child(npc, "Food").SetActive(false);
        Child(npc, "human/body").AddComponent<SkinnedMeshRenderer>().sharedMaterials = Blank(2);
        Child(npc, "human/body2").AddComponent<SkinnedMeshRenderer>().sharedMaterials = Blank(2);
        EngineHost.Prefab("UI/ZoneUI").AddComponent<Zonelist>();
        EngineHost.Prefab("UI/Payment").AddComponent<Payment>();
        GameObject asteroid = EngineHost.Prefab("Asteroid");
        asteroid.AddComponent<Asteroid>().surface = Child(asteroid, "surface");
        // Its ground, where crystals grow and the player lands.
        asteroid.layer = 9;
        var ground = asteroid.AddComponent<BoxCollider>();
        ground.center = new Vector3(0f, -0.5f, 0f);
        ground.size = new Vector3(8f, 1f, 8f);
        Child(asteroid, "surface").AddComponent<MeshRenderer>();
        foreach (string item in new[] { "Sellbox", "Tradepos" }) Shape(Item(item, item).gameObject, "collider", new Vector3(0f, 0.5f, 0f), new Vector3(0.8f, 1f, 0.8f), 0);
        // The player uses the kiosk standing at its "interact" mark, across the counter from the
        // trader: the trader's way ends 0.5 south of it, the station's side is north, and the
        // kiosk stands turned 270, so its +x faces the station.
        Usable(Item("Tradepos", "Tradepos"));
        Child(EngineHost.Prefab("Tradepos"), "interact").transform.localPosition = new Vector3(0.6f, 0f, 0f);
        foreach (string item in new[] { "Crystal", "Crystal_rare", "Crystal_green" })
        {
            // A crystal sits in rock until mined out, then is carried and sold.
            ItemType it = Carried(item);
            it.CanCarry = false;
            it.Breakable = true;
            it.HealthBar = Child(it.gameObject, "canv/health/bar").GetComponent<UnityEngine.UI.Image>();
        }
        // The items that the kiosk sells and the console's additem spawns: carried in hand (a
        // blueprint is read when picked up).
        foreach (string item in new[] { "EnergyPod", "MaterialCrate", "Torchlight", "Detector", "Renovator", "Tablet", "Blueprint" }) Carried(item);
        Carried("MaterialCrate").Properties = new ItemProperties { Materials = 20, MaxMaterials = 20 };
        EngineHost.Prefab("signal_mark").AddComponent<SignalMark>();
        GameObject stone = EngineHost.Prefab("Microstone");
        stone.AddComponent<Rigidbody>();
        stone.AddComponent<Microstone>();
        // Placement's walls, the objects a room is furnished with, and what the bundled maps place.
        GameObject wallSeg = EngineHost.Prefab("New/Wall_seg");
        wallSeg.AddComponent<BuildDissolve>().dissolveList = new GameObject[0];
        // A room's wall stands along its segment (which runs along its z, scaled to its length),
        // from the floor at 0.75 under the segment up, on the layer of construction's walls, so the
        // path grid leaves the nodes on it blocked.
        Shape(wallSeg, "wall/collider", new Vector3(0f, 0f, 0.5f), new Vector3(0.1f, 1.5f, 1f), 0);
        // The build menu's pieces: name, group, cost in materials; finished, as the loader puts them back
        // (construction starts a new one at 0).
        foreach (string[] b in new[] { new[] { "Floor", "Structure", "2" }, new[] { "Wall_slim", "Slim", "2" }, new[] { "Door_slim", "Slim", "4" },
            new[] { "Airvent", "Machines", "4" }, new[] { "PowerSwitch", "Machines", "2" }, new[] { "Computer", "Machines", "6" }, new[] { "Intercom", "Machines", "2" },
            new[] { "PowerDock", "Machines", "4" }, new[] { "AirDock", "Machines", "4" }, new[] { "PipePort", "Machines", "6" }, new[] { "Solarpanel", "Machines", "4" }, new[] { "Window", "Structure", "4" },
            new[] { "Elevator", "Elevator", "4" }, new[] { "Elevator UP", "Elevator", "4" }, new[] { "Airlock", "Dock", "6" }, new[] { "Blastdoor", "Dock", "8" } })
        {
            GameObject prefab = EngineHost.Prefab(b[0]);
            if (b[0] == "Floor") prefab.tag = "Floor";
            var piece = prefab.AddComponent<Buildable>();
            piece.Item = b[0].StartsWith("Elevator") ? "Elevator" : b[0];
            piece.Group = b[1];
            piece.Value = int.Parse(b[2]);
            piece.BuildMaterial = new Material((Shader)null);
            piece.defMat = new Material((Shader)null);
            piece.Properties = new BuildingProperties { State = 1, Build_Frames = Child(prefab, "frames"), Build_Ready = new[] { Child(prefab, "ready") } };
            // The up stop goes up, as construction sets it; a load puts it back from this prefab.
            if (b[0].StartsWith("Elevator")) prefab.AddComponent<Elevator>().direction = b[0] == "Elevator UP" ? 1 : -1;
            // Its shape: a floor's slab under the level above it (layer 9, where the floor probes
            // look), a slim wall on the south edge of its cell, a machine in its cell. A door's
            // leaf on that edge blocks the way and slides open with it; the door and a lift are
            // walked through, so the cursor alone finds their cell.
            bool wall = b[1] == "Slim" || b[1] == "Dock", leaf = wall && b[0] != "Wall_slim";
            Vector3 edge = new Vector3(0f, 0.5f, -0.5f), across = new Vector3(1f, 1f, 0.1f);
            if (b[0] == "Floor") Shape(prefab, "collider", new Vector3(0f, 0.95f, 0f), new Vector3(1f, 0.1f, 1f), 9);
            else if (wall && !leaf) Shape(prefab, "collider", edge, across, 0);
            else if (b[0] != "Intercom") Shape(prefab, "collider", new Vector3(0f, 0.5f, 0f), new Vector3(0.8f, 1f, 0.8f), leaf || b[1] == "Elevator" ? 2 : 0);
            // The lift's car under the rider: nothing moves it here, so its floor (a floor's slab, on
            // 9) stands where the ride passes the level above the stop, which neither stop's floor is
            // near enough for the floor probe under the rider.
            if (b[1] == "Elevator") Shape(prefab, "car", new Vector3(0f, 0.95f, 0f), new Vector3(0.8f, 0.1f, 0.8f), 9);
            if (leaf)
            {
                var body = Child(prefab, "Object/door").AddComponent<BoxCollider>();
                body.center = edge;
                body.size = across;
            }
            if (b[0] == "Computer") Shape(prefab, "use_Radio", new Vector3(0.35f, 0.5f, 0f), new Vector3(0.1f, 0.2f, 0.1f), 2);
            if (!b[0].StartsWith("Door") && b[0] != "Airlock" && b[0] != "Blastdoor") continue;
            // The doors: powered through their ItemType, used by hand without power from either side of
            // the leaf (their interact mark), the slim door opens by itself for who comes near,
            // the airlock pumps (two leds), the blast door stretches its tunnel to a docked ship.
            prefab.tag = "Door";
            Usable(Item(b[0], b[0]));
            piece.UseWithoutPower = true;
            Child(prefab, "interact").transform.localPosition = new Vector3(0f, 0f, -0.5f);
            var door = prefab.AddComponent<Door>();
            door.DoorObj = Child(prefab, "Object/door");
            door.OpenPos = new Vector3(0.9f, 0f, 0f);
            door.Automatic = b[0] == "Door_slim";
            door.Leds = new[] { Child(prefab, "Object/led_open"), Child(prefab, "Object/led_closed") };
            var area = Child(prefab, "DetectArea").AddComponent<BoxCollider>(); // the doorway and a step either side
            area.center = new Vector3(0f, 1f, 0f);
            area.size = new Vector3(1f, 2f, 3f);
            area.gameObject.layer = 2; // a trigger: no cast stops at it
            if (b[0] == "Blastdoor") door.Tunnel = Child(prefab, "Tunnel");
        }
        // The loader puts each saved piece, and each loose item a save writes, down again from New/NAME.
        foreach (string saved in Buildables) EngineHost.Prefab("New/" + saved, EngineHost.Prefab(saved));
        foreach (string item in new[] { "MaterialCrate", "EnergyPod", "AirCanister", "Torchlight", "Detector", "Renovator", "Tablet", "Crystal_rare", "Crystal_green" })
            EngineHost.Prefab("New/" + item, EngineHost.Prefab(item));
        // The floor's pressure column, shown by the pressure map (P).
        Child(EngineHost.Prefab("Floor"), "pressure").SetActive(false);
        // The station's machines are items too (the door's switch as well); kW drawn while on.
        foreach (string m in new[] { "Door_slim", "Airvent", "PowerSwitch", "Computer" })
        {
            ItemType it = Item(m, m == "Door_slim" ? "Door" : m);
            if (m == "PowerSwitch" || m == "Computer") Usable(it);
        }
        EngineHost.Prefab("Airvent").GetComponent<Buildable>().Properties.EnergyUsage = 40;
        EngineHost.Prefab("Computer").GetComponent<Buildable>().Properties.EnergyUsage = 30;
        // The switch turns the station's power back on, so it works without it; the player uses it
        // standing in front of it.
        EngineHost.Prefab("PowerSwitch").GetComponent<Buildable>().UseWithoutPower = true;
        Child(EngineHost.Prefab("PowerSwitch"), "interact").transform.localPosition = new Vector3(0f, 0f, -0.6f);
        // A canister's air, a pod's energy (kW); each docks into a port ("connect") of its dock.
        Carried("AirCanister").Properties = new ItemProperties { AirPressure = 100, MaxAirPressure = 100 };
        Carried("EnergyPod").Properties.Energy = 100;
        foreach (string[] d in new[] { new[] { "AirCanister", "AirDock" }, new[] { "EnergyPod", "PowerDock" } })
        {
            GameObject dock = EngineHost.Prefab(d[1]);
            Child(dock, "connect");
            Carried(d[0]).Properties.DockableIn = dock;
        }
        // A window fills its cell as a wall does (the computer's map draws it as one); its shutters
        // (the first part of its Object) close over it in a meteor shower.
        GameObject window = EngineHost.Prefab("Window");
        window.GetComponent<Buildable>().Block = true;
        foreach (string side in new[] { "left", "right" }) Child(window, "Object/pane/shutter_" + side);
        // The blast door's landing markers run one after another, its warning flashers blink in turn;
        // the airlock's lamp pulses along a curve.
        GameObject blast = EngineHost.Prefab("Blastdoor");
        blast.AddComponent<Dock>().lst_on = new[] { Child(blast, "Markers/m1"), Child(blast, "Markers/m2"), Child(blast, "Markers/m3") };
        blast.GetComponent<Dock>().delay = 0.5f;
        var flasher = blast.AddComponent<BlueRedFlasher>();
        flasher.Flasher1 = Child(blast, "Object/flasher_blue");
        flasher.Flasher2 = Child(blast, "Object/flasher_red");
        var pulse = EngineHost.Prefab("Airlock").AddComponent<CurveController>();
        pulse.ControlThis = Child(pulse.gameObject, "Object/lamp");
        pulse.Curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        foreach (string name in new[] { "Door", "Bed", "Intercom", "Switch", "Walllight", "Electricbox", "VendingMachine", "PcDesk", "Table" })
        {
            GameObject go = EngineHost.Prefab("New/" + name);
            // The intercom is the build menu's piece as well.
            var b = go.GetComponent<Buildable>() ?? go.AddComponent<Buildable>();
            b.Item = name;
            b.Properties = b.Properties ?? new BuildingProperties();
            b.Properties.State = 1;
            // The door, intercom, switch and wall light go on a room's wall, turned by it.
            b.BuildOnlyWall = name == "Door" || name == "Intercom" || name == "Switch" || name == "Walllight";
            b.Class = name == "Bed" ? Buildable.Classes.Bed : name == "Intercom" ? Buildable.Classes.Intercom : name == "Switch" ? Buildable.Classes.Switch : name == "Walllight" ? Buildable.Classes.Lamp : name == "Table" ? Buildable.Classes.Seat : Buildable.Classes.None;
            b.Usable = name == "Intercom" || name == "Switch" || name == "Electricbox" || name == "VendingMachine";
            b.Interactive = name == "Electricbox";
            Child(go, "Object/on").SetActive(false);
            // Its box, the one Placement checks a place with and the cursor tests: just above the
            // room's floor and under the casts at waist height.
            Shape(go, "collider", new Vector3(0f, 0.3f, 0f), new Vector3(0.3f, 0.15f, 0.3f), 0);
            // A door belongs to the room's walls; the others are objects in the room.
            if (name == "Door") continue;
            var item = go.AddComponent<ItemType>();
            item.Item = name;
            item.Properties = new ItemProperties();
        }
        // The intercom works in a closed room (it makes the room when used) and the player uses it.
        Usable(Item("Intercom", "Intercom"));
        EngineHost.Prefab("Intercom").GetComponent<Buildable>().Properties.RoomRequired = true;
        // A desk draws power; an office worker sits at its one seat, facing it, and its screens
        // change while used.
        GameObject desk = EngineHost.Prefab("New/PcDesk");
        desk.GetComponent<Buildable>().Properties.EnergyUsage = 10;
        Child(desk, "sit1").transform.localPosition = new Vector3(0f, 0f, -0.5f);
        foreach (string seat in new[] { "sit2", "sit3", "sit4" }) Child(desk, seat).SetActive(false);
        foreach (string screen in new[] { "screen_1", "screen_2" }) Child(desk, "Object/on/screens/" + screen);
        // A canteen table seats four, one at each side, facing it.
        GameObject table = EngineHost.Prefab("New/Table");
        for (int i = 0; i < 4; i++)
        {
            Transform seat = Child(table, "sit" + (i + 1)).transform;
            seat.localEulerAngles = new Vector3(0f, 90f * i, 0f);
            seat.localPosition = seat.localRotation * new Vector3(0f, 0f, -0.5f);
        }
        // A bed earns, a solar panel folds its chain of panels and turns with the sun; the player's
        // hand uses the built panel, which its Buildable registers.
        EngineHost.Prefab("New/Bed").AddComponent<Bed>();
        GameObject solar = (GameObject)Resources.Load("New/Solarpanel");
        solar.GetComponent<Buildable>().Usable = true;
        Child(solar, "Object/solarpanel").AddComponent<Solarpanel>();
        Child(solar, "Object/solarpanel/panel1/panel2/panel3");
        // The electrical panel's lever and switch turn between their two ends.
        var box = (GameObject)Resources.Load("New/Electricbox");
        Child(box, "Lamp").SetActive(false);
        Child(box, "Object/panel").transform.localPosition = new Vector3(0f, 0.5f, 0f);
        foreach (string part in new[] { "lever_1", "switch_1" })
        {
            // Within reach of the close-up camera, on layer 20 where the panel's cast looks.
            Shape(box, "Object/panel/" + part, new Vector3(part == "lever_1" ? -0.15f : 0.15f, 0f, 0f), new Vector3(0.1f, 0.1f, 0.1f), 20);
            var it = Child(box, "Object/panel/" + part).AddComponent<Interactive>();
            it.IsInteractive = true;
            it.vars.angMin = 30f;
            it.vars.angMax = 90f;
            it.transform.localEulerAngles = new Vector3(0f, 0f, 30f);
        }
        Child(box, "Object/panel/led_1");
        Child(box, "Object/panel/leds_1");
        // The drill, the bottle and the crystal have a body, which the player puts down by.
        foreach (string gear in new[] { "New/Drill", "New/Oxygen", "New/Crystal" }) EngineHost.Prefab(gear).AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
        // A drill to carry, a crystal rock to drill and the crystal it yields.
        var drill = EngineHost.Prefab("New/Drill").AddComponent<ItemType>();
        drill.Item = "Drill";
        drill.Properties = new ItemProperties();
        drill.CanGrab = true;
        drill.BatteryData = new Item_Battery { HaveBattery = true, energy = 50f, maxenergy = 100f, drain = 1f };
        var crystal = EngineHost.Prefab("New/Crystal").AddComponent<ItemType>();
        crystal.Item = "Crystal";
        crystal.Properties = new ItemProperties();
        crystal.CanGrab = true;
        crystal.StackLimit = 10;
        var bottle = EngineHost.Prefab("New/Oxygen").AddComponent<ItemType>();
        bottle.Item = "Oxygen";
        bottle.Properties = new ItemProperties();
        bottle.CanGrab = true;
        bottle.ContentData = new Item_Content { ContentName = "oxygen", amount = 50f, gain = 10f, drain = 10f };
        GameObject rockGo = EngineHost.Prefab("New/Rock");
        var rock = rockGo.AddComponent<ItemType>();
        rock.Item = "Rock";
        rock.Properties = new ItemProperties();
        rock.StackLimit = 10;
        rock.ResourceData = new Item_Resource { IsResource = true, hp = 20f, maxhp = 20f, maxGain = 10f, drop = crystal.gameObject };
        var display = rockGo.AddComponent<DisplayCanvas>();
        display.cg = Child(rockGo, "canv").GetComponent<CanvasGroup>();
        display.img = Child(rockGo, "canv/bar").GetComponent<UnityEngine.UI.Image>();
        // The gear and the rock, made without Item, hold a hidden on part too.
        foreach (string gear in new[] { "New/Drill", "New/Oxygen", "New/Crystal", "New/Rock" }) Child(EngineHost.Prefab(gear), "Object/on").SetActive(false);
        // SaveGame writes items only: every construction piece is one, as the station's machines
        // and doors are, so that a load puts it back.
        foreach (string saved in Buildables)
            if (!EngineHost.Prefab(saved).GetComponent<ItemType>()) Item(saved, EngineHost.Prefab(saved).GetComponent<Buildable>().Item);
    }
    static ItemType Item(string path, string item)
    {
        GameObject prefab = EngineHost.Prefab(path);
        ItemType it = prefab.GetComponent<ItemType>() ?? prefab.AddComponent<ItemType>();
        it.Item = item;
        it.Properties = it.Properties ?? new ItemProperties();
        // Its on part (Object/on), where the save and the loader look, hidden until the game shows it.
        Child(prefab, "Object/on").SetActive(false);
        return it;
    }
    // A piece the player uses, outlined when pointed at.
    static void Usable(ItemType it)
    {
        it.Usable = true;
        it.gameObject.AddComponent<SetOutline>();
    }
    // An item the player picks up: tagged Item, outlined when pointed at.
    static ItemType Carried(string item)
    {
        ItemType it = Item(item, item);
        GameObject prefab = it.gameObject;
        if (prefab.CompareTag("Item")) return it;
        prefab.tag = "Item";
        prefab.AddComponent<Rigidbody>();
        // Its body, and the same box for the cursor alone.
        prefab.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.5f, 0.5f);
        Shape(prefab, "collider", Vector3.zero, new Vector3(0.5f, 0.5f, 0.5f), 2);
        prefab.AddComponent<SetOutline>();
        it.CanCarry = true;
        return it;
    }
    // A box that the scene's queries find: a child at its place in the object, sized by its scale
    // (as Placement reads it), on a layer. Layer 2 (Ignore Raycast) holds what only the cursor tests.
    static void Shape(GameObject go, string path, Vector3 center, Vector3 size, int layer)
    {
        GameObject shape = Child(go, path);
        shape.layer = layer;
        shape.transform.localPosition = center;
        shape.transform.localScale = size;
        shape.AddComponent<BoxCollider>();
    }
    static readonly string[] Buildables = { "Floor", "Wall_slim", "Door_slim", "Airvent", "PowerSwitch", "Computer", "Intercom", "PowerDock", "AirDock", "PipePort", "Solarpanel", "Window", "Elevator", "Elevator UP", "Airlock", "Blastdoor" };

    /// <summary>Runs one typed command and gives back what it printed.</summary>
    public static string Do(string line)
    {
        int logStart = Log.Count;
        var output = new StringBuilder();
        string[] words = line.Trim().Split(' ', 2);
        string rest = words.Length > 1 ? words[1] : "";
        switch (words[0])
        {
            case "key":
                KeyCode key = Key(rest);
                EngineHost.KeyDown(key); EngineHost.Step();
                EngineHost.KeyUp(key); EngineHost.Step();
                break;
            case "hold": EngineHost.KeyDown(Key(rest)); EngineHost.Step(); break;
            case "release": EngineHost.KeyUp(Key(rest)); EngineHost.Step(); break;
            case "mouse":
                string[] m = rest.Split(' ');
                EngineHost.Mouse(int.Parse(m[0]), m[1] == "down"); EngineHost.Step();
                break;
            case "cursor":
                string[] c = rest.Split(' ');
                EngineHost.Cursor(float.Parse(c[0], CultureInfo.InvariantCulture), float.Parse(c[1], CultureInfo.InvariantCulture));
                EngineHost.Step();
                break;
            case "point":
                // The cursor on the active scene object of that name nearest the player.
                GameObject nearest = null;
                Vector3 player = GameObject.Find("Player").transform.position;
                foreach (var each in UnityEngine.Object.FindObjectsOfType<Transform>())
                    if (each.name == rest && (nearest == null || Vector3.Distance(each.position, player) < Vector3.Distance(nearest.transform.position, player))) nearest = each.gameObject;
                if (nearest == null) { output.AppendLine("no such object: " + rest); break; }
                Vector3 screen = Camera.main.WorldToScreenPoint(nearest.transform.position);
                EngineHost.Cursor(screen.x, screen.y);
                EngineHost.Step();
                break;
            case "type": EngineHost.Type(rest); EngineHost.Step(); break;
            case "text":
                string[] t = rest.Split(' ', 2);
                GameObject field = Canvas(t[0]);
                if (field == null) output.AppendLine("no such field: " + t[0]);
                else field.GetComponent<TMP_InputField>().text = t.Length > 1 ? t[1] : "";
                EngineHost.Step();
                break;
            case "ui": output.Append(Ui(rest)); EngineHost.Step(); break;
            case "wait":
                float seconds = float.Parse(rest, CultureInfo.InvariantCulture);
                for (float w = 0f; w < seconds - 1e-4f; w += EngineHost.FrameLength)
                {
                    EngineHost.Step();
                    if (RealTime) System.Threading.Thread.Sleep((int)(EngineHost.FrameLength * 1000));
                }
                break;
            case "screen": output.Append(Screen()); break;
            case "": break;
            default: output.AppendLine("unknown command: " + words[0]); break;
        }
        var result = new StringBuilder();
        if (!Echo) for (int i = logStart; i < Log.Count; i++) result.AppendLine(Log[i]);
        return result.Append(output).ToString();
    }

    static KeyCode Key(string name) { return (KeyCode)Enum.Parse(typeof(KeyCode), name, true); }

    static GameObject Canvas(string path)
    {
        if (path.StartsWith("Canvas/")) path = path.Substring(7);
        // The placeholder makes what a panel lacks, but a panel that the Canvas lacks is no object.
        Transform canvas = GameObject.Find("Canvas").transform, t = null;
        foreach (Transform panel in canvas) if (panel.name == path.Split('/')[0]) t = canvas.Find(path);
        return t == null ? null : t.gameObject;
    }

    // ui OBJECT COMPONENT.METHOD [ARG]: a UI callback as the scene's event wiring calls it.
    static string Ui(string rest)
    {
        string[] a = rest.Split(' ', 3);
        if (a.Length < 2) return "usage: ui OBJECT COMPONENT.METHOD [ARG]\n";
        GameObject target = GameObject.Find(a[0]);
        if (target == null) return "no such object: " + a[0] + "\n";
        string[] cm = a[1].Split('.');
        Component comp = null;
        foreach (Component each in target.GetComponents<Component>()) if (each.GetType().Name == cm[0]) comp = each;
        if (comp == null) return "no component " + cm[0] + " on " + a[0] + "\n";
        foreach (MethodInfo method in comp.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public))
        {
            if (method.Name != cm[1] || method.GetParameters().Length > (a.Length > 2 ? 1 : 0)) continue;
            object[] args = new object[method.GetParameters().Length];
            if (args.Length == 1)
            {
                Type type = method.GetParameters()[0].ParameterType;
                if (type == typeof(GameObject))
                {
                    // A build button hands on its prefab (New/NAME); other buttons a scene or Canvas object.
                    args[0] = a[2].StartsWith("New/") ? Resources.Load(a[2]) : GameObject.Find(a[2]) ?? Canvas(a[2]);
                    if (args[0] == null) return "no such object: " + a[2] + "\n";
                }
                else args[0] = Convert.ChangeType(a[2], type, CultureInfo.InvariantCulture);
            }
            try { method.Invoke(comp, args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException.GetType().Name + ": " + e.InnerException.Message + "\n" + e.InnerException.StackTrace); }
            return "";
        }
        return "no method " + a[1] + "\n";
    }

    /// <summary>Every active text under Canvas with its path: what the screen shows.</summary>
    public static string Screen()
    {
        var sb = new StringBuilder();
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas != null) Texts(canvas.transform, "Canvas", sb);
        return sb.ToString();
    }

    static void Texts(Transform t, string path, StringBuilder sb)
    {
        foreach (Transform child in t)
        {
            if (!child.gameObject.activeSelf || Array.Exists(child.GetComponents<CanvasGroup>(), g => g.alpha <= 0)) continue;
            string p = path + "/" + child.name;
            foreach (TMP_Text text in child.GetComponents<TMP_Text>()) if (text.enabled && !string.IsNullOrEmpty(text.text)) sb.AppendLine(p + ": " + text.text);
            Texts(child, p, sb);
        }
    }
}
