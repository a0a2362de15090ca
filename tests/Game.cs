using System.Globalization;
using System.Reflection;
using UnityEngine;

// What the construction, room, air and object tests share: the game in play as a load leaves it,
// and finished pieces put down as construction leaves them.
static class Game
{
    // The title closed as the game closes it, play on, the player on level 1 at the origin.
    public static sp_ctrl Play()
    {
        Host.Start(StartTests.NewDataDir());
        Call("CloseMainmenu");
        Globals.playing = true;
        // The astronaut that a load lets go, with the camera over it.
        sp_ctrl.CTRL.PlayerObj.GetComponent<Player>().enabled = true;
        sp_ctrl.CTRL.PlayerObj.transform.position = new Vector3(0f, 1f, 0f);
        sp_ctrl.onLevel = 1f;
        return sp_ctrl.CTRL;
    }

    // The game in play over a floor at the origin that the load puts into the grid.
    public static sp_ctrl PlayOnFloor()
    {
        sp_ctrl ctrl = Play();
        Piece("Floor", Vector3.zero);
        Call("UpdateStructureAll");
        Host.Do("wait 0.1");
        return ctrl;
    }

    // Puts the cursor over a point, as the player aims with the mouse.
    public static void Aim(Vector3 at)
    {
        Vector3 p = Camera.main.WorldToScreenPoint(at);
        Host.Do(string.Format(CultureInfo.InvariantCulture, "cursor {0} {1}", p.x, p.y));
    }

    // A click on a point of the floor (y 1).
    public static void Click(float x, float z)
    {
        Aim(new Vector3(x, 1f, z));
        Host.Do("mouse 0 down");
        Host.Do("mouse 0 up");
    }

    public static GameObject Piece(string name, Vector3 pos, float angle = 0f)
    {
        var go = (GameObject)Object.Instantiate(Resources.Load(name));
        go.name = name;
        go.transform.position = pos;
        go.transform.eulerAngles = new Vector3(0f, angle, 0f);
        go.transform.SetParent(GameObject.Find("Station").transform);
        go.GetComponent<Buildable>().Properties.State = 1;
        sp_ctrl.Global_Objects.Add(go);
        return go;
    }

    // A carried item in its dock, as the load's "docked" puts it back into the dock's port.
    public static ItemType Docked(string name, string dock, Vector3 pos)
    {
        Call("UpdateStructure", Piece(dock, pos), true);
        var go = (GameObject)Object.Instantiate(Resources.Load(name));
        go.name = name;
        go.transform.position = pos;
        go.GetComponent<ItemType>().Load("docked");
        Host.Do("wait 0.04");
        return go.GetComponent<ItemType>();
    }

    // The player's use of an item, standing at it (or at a place given): once the player's list
    // of what can be used has taken it in (every 3 s), the cursor moved onto it and the button held.
    public static void Use(GameObject go, Vector3? at = null)
    {
        sp_ctrl.CTRL.PlayerObj.transform.position = at ?? go.transform.position;
        Host.Do("wait 3");
        Host.Do("cursor 0 0");
        Host.Do("point " + go.name);
        Host.Do("mouse 0 down");
        Host.Do("wait 1.1");
        Host.Do("mouse 0 up");
    }

    // The station's power on, as the player turns it on: an energy pod picked up right beside the
    // PowerDock, put with the right button into the dock the player faces, then the switch used.
    public static GameObject Powered()
    {
        Piece("PowerDock", new Vector3(-3f, 1f, 0f));
        var pod = (GameObject)Object.Instantiate(Resources.Load("EnergyPod"));
        pod.name = "EnergyPod";
        pod.transform.position = new Vector3(-3f, 1f, -0.6f);
        Dock(pod);
        GameObject power = Piece("PowerSwitch", new Vector3(-2f, 1f, 0f));
        UseSwitch(power);
        return power;
    }

    // The pod picked up in front of the PowerDock at (-3,1,0) and put into it.
    public static void Dock(GameObject pod)
    {
        Use(pod, new Vector3(-3f, 1f, -0.6f));
        Host.Do("point PowerDock");
        Host.Do("wait 3");
        Host.Do("mouse 1 down");
        Host.Do("mouse 1 up");
    }

    // The switch is used from in front of it.
    public static void UseSwitch(GameObject power)
    {
        Use(power, power.transform.position - new Vector3(0f, 0f, 0.6f));
    }

    // A line typed on the console, opened from the Escape menu.
    public static void Console(string command)
    {
        Host.Do("key Escape");
        Host.Do("key Return");
        Host.Do("text Canvas/EscapePrompt/commandline " + command);
        Host.Do("ui Control sp_ctrl.ConsoleCommand Canvas/EscapePrompt/commandline");
        Host.Do("key Escape");
    }

    // One of sp_ctrl's own methods, private ones too.
    public static object Call(string method, params object[] args)
    {
        return typeof(sp_ctrl).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(sp_ctrl.CTRL, args);
    }
}
