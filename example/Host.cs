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
        "AudioTest_announ2" };
    // Panels that the scene keeps hidden until the game shows them.
    static readonly string[] Hidden = {
        "EscapePrompt", "EscapePrompt/bg/bg_continue", "EscapePrompt/saveload", "EscapePrompt/saveload/overwrite",
        "EscapePrompt/background", "Config", "Computer", "Tablet", "CommandCircle", "DevInfo",
        "CoInfo", "GameInfo", "DemolishIcon", "Buildmenu", "GUI/AirGauge/ShowGauge", "TraderKiosk", "Helps",
        "UpdateProcess", "VersionPanel", "Com/dialogue", "Tablet/Bar/room_dropdown/List" };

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
        foreach (GameObject go in EngineHost.SceneObjects()) if (go.transform.parent == null) UnityEngine.Object.DestroyImmediate(go);
        Time.timeScale = 1f;
        if (!prefabsMade) { MakePrefabs(); prefabsMade = true; }
        BuildScene();
        EngineHost.Step();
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
        roots["Main Camera"].AddComponent<Camera>();
        roots["Main Camera"].tag = "MainCamera";

        // The controller first, so that its Start runs first.
        GameObject control = roots["Control"];
        var ctrl = control.AddComponent<sp_ctrl>();
        ctrl.PlayerObj = roots["Player"];
        ctrl.Pref_Grid = Root("Grid");
        ctrl.ZoneMat_A = Blank(4);
        ctrl.ZoneMat_B = Blank(4);
        ctrl.GhostMat = new Material((Shader)null);
        ctrl.GhostMatRed = new Material((Shader)null);
        ctrl.SaveLoadList = Child(canvas, "EscapePrompt/saveload");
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
        control.AddComponent<ComputerInterface>();
        control.AddComponent<Interactive>();
        var menu = control.AddComponent<BuildMenu>();
        menu.Row = Child(canvas, "Buildmenu/row");
        menu.Row.AddComponent<Buildlist>();
        menu.Row.SetActive(false);

        roots["AIPath"].AddComponent<Dijkstra>();
        roots["AIPath"].AddComponent<PathFinding>();
        roots["PlacementTest"].AddComponent<Placement>();
        roots["Player"].AddComponent<Rigidbody>();
        var player = roots["Player"].AddComponent<Player>();
        player.StationBody = Child(roots["Station"], "Body");
        player.walk = Child(roots["Player"], "walking").GetComponent<AudioSource>();
        Child(canvas, "Com").AddComponent<ComSat>();
        Child(canvas, "CommandCircle").AddComponent<CommandCircle>();
        Child(canvas, "CommandCircle/Choice").SetActive(false);
        Child(canvas, "GUI/Inventory").AddComponent<Inventory>();
        // The scene's Shuttle waits: ControlShips sends copies of it.
        roots["Shuttle"].AddComponent<Trader>().enabled = false;
        roots["Maindock"].AddComponent<Maindock>().DoorObj = Child(roots["Maindock"], "door");
    }

    // The prefabs that carry scripts, for Resources.Load: each a blank placeholder with its script.
    static void MakePrefabs()
    {
        GameObject npc = EngineHost.Prefab("Units/NPC");
        npc.AddComponent<Rigidbody>();
        // The step sound, and the body's skin and outfit materials.
        npc.AddComponent<NPC>().walk = Child(npc, "walking").GetComponent<AudioSource>();
        Child(npc, "human/body").AddComponent<SkinnedMeshRenderer>().sharedMaterials = Blank(2);
        EngineHost.Prefab("UI/ZoneUI").AddComponent<Zonelist>();
        EngineHost.Prefab("UI/Payment").AddComponent<Payment>();
        GameObject asteroid = EngineHost.Prefab("Asteroid");
        asteroid.AddComponent<Asteroid>().surface = Child(asteroid, "surface");
        Child(asteroid, "surface").AddComponent<MeshRenderer>();
        foreach (string item in new[] { "Crystal", "Crystal_rare", "Crystal_green", "Sellbox", "Tradepos" })
        {
            GameObject prefab = EngineHost.Prefab(item);
            ItemType it = prefab.AddComponent<ItemType>();
            it.Item = item;
            it.Properties = new ItemProperties();
            // A crystal sits in rock until mined out, then is carried and sold.
            if (!item.StartsWith("Crystal")) continue;
            prefab.tag = "Item";
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<SetOutline>();
            it.Breakable = true;
            it.HealthBar = Child(prefab, "canv/health/bar").GetComponent<UnityEngine.UI.Image>();
        }
        // The items that the console's additem spawns: carried in hand, outlined when pointed at.
        foreach (string item in new[] { "Energypod", "Materialcrate", "Torchlight", "Detector", "Renovator" })
        {
            GameObject prefab = EngineHost.Prefab(item.ToLower());
            prefab.tag = "Item";
            prefab.AddComponent<Rigidbody>();
            prefab.AddComponent<SetOutline>();
            ItemType it = prefab.AddComponent<ItemType>();
            it.Item = item;
            it.CanCarry = true;
            it.Properties = new ItemProperties();
        }
        EngineHost.Prefab("signal_mark").AddComponent<SignalMark>();
        EngineHost.Prefab("Microstone").AddComponent<Rigidbody>();
        EngineHost.Prefab("Microstone").AddComponent<Microstone>();
    }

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
        Transform t = GameObject.Find("Canvas").transform.Find(path);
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
                    args[0] = GameObject.Find(a[2]) ?? Canvas(a[2]);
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
            if (!child.gameObject.activeSelf) continue;
            string p = path + "/" + child.name;
            foreach (TMP_Text text in child.GetComponents<TMP_Text>()) if (text.enabled && !string.IsNullOrEmpty(text.text)) sb.AppendLine(p + ": " + text.text);
            Texts(child, p, sb);
        }
    }
}
