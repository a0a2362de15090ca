using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class NpcTests
{
    // A station room round the origin with the player at (0,1,-4), and a finished guest room east
    // of the player (x 1..4, z -5..-2) with its door, bed and intercom (on its south wall).
    const string Save = "helmet:0\njetpack:0\noxygen:100\nSavegame:test\nPlayer_pos:0,100,-400\nPlayer_ang:0\ninside:1\n" +
        "<ROOM id=100 ready=100 lights=1 type=0>\n<AREA>\n-700,175,-700\n-700,175,700\n700,175,700\n700,175,-700\n-700,175,-700\n</AREA>\n</ROOM>\n" +
        "<ROOM id=1000 ready=100 lights=0 type=2>\n<AREA>\n100,175,-500\n100,175,-200\n400,175,-200\n400,175,-500\n100,175,-500\n</AREA>\n" +
        "<OBJ name=\"Door\" pos=100,175,-350 ang=90 seg=0 />\n<OBJ name=\"Bed\" pos=250,96,-400 ang=0 />\n<OBJ name=\"Intercom\" pos=200,175,-500 ang=0 />\n</ROOM>\n";

    // A canteen west of the player (x -4..-1) with its door, a vending machine that is on and a table.
    const string Canteen = "<ROOM id=1001 ready=100 lights=1 type=3>\n<AREA>\n-100,175,-500\n-100,175,-200\n-400,175,-200\n-400,175,-500\n-100,175,-500\n</AREA>\n" +
        "<OBJ name=\"Door\" pos=-100,175,-350 ang=90 seg=0 />\n<OBJ name=\"VendingMachine\" pos=-250,96,-450 ang=0 active=1 />\n<OBJ name=\"Table\" pos=-250,96,-300 ang=0 />\n</ROOM>\n";

    // Loads the save with the game's own loader; the title stays up (time paused) until Play.
    static void Load(string extra = "")
    {
        string dir = StartTests.NewDataDir();
        Host.Start(dir);
        File.WriteAllText(Path.Combine(dir, "test.txt"), Save + extra);
        sp_ctrl.CTRL.StartCoroutine(SaveLoad.LoadGame(Path.Combine(dir, "test.txt")));
        Host.Do("wait 1.2");
    }

    static void Play() { Host.Do("key Escape"); }

    // The console, from the title.
    static NPC Spawn(string type)
    {
        Host.Do("key Return");
        Host.Do("text EscapePrompt/commandline spawn " + type);
        Host.Do("key Return");
        return sp_ctrl.Global_Units.Last().GetComponent<NPC>();
    }

    // Once the player's list of what can be used has taken the NPC in (every 3 s), the cursor on
    // it and the button held open the circle round the cursor; the button is let go on a choice.
    static void Command(NPC npc, int choice, int choices)
    {
        Host.Do("wait 3");
        Host.Do("point " + npc.name);
        Host.Do("mouse 0 down");
        Host.Do("wait 1.1");
        float a = choice * Mathf.PI * 2 / choices;
        Vector3 at = Input.mousePosition;
        Host.Do(string.Format(System.Globalization.CultureInfo.InvariantCulture, "cursor {0} {1}", at.x + Mathf.Sin(a) * 80, at.y + Mathf.Cos(a) * 80));
        Host.Do("mouse 0 up");
    }

    static T Field<T>(object o, string name)
    {
        return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    }

    static void Set(object o, string name, object value)
    {
        o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(o, value);
    }

    // Frames are run one by one until the NPC holds a path.
    static List<Vector3> PathOf(NPC npc, float seconds)
    {
        for (float t = 0f; t < seconds; t += 0.02f)
        {
            Host.Do("wait 0.02");
            if (npc != null && Field<List<Vector3>>(npc, "path").Count > 0) return new List<Vector3>(Field<List<Vector3>>(npc, "path"));
        }
        return new List<Vector3>();
    }

    static string[] Errors { get { return Host.Log.Where(l => l.Contains("Exception")).ToArray(); } }

    static bool InRoom(Vector3 p, int room)
    {
        var nodes = GameObject.Find("AIPath").GetComponent<Dijkstra>().Nodes;
        return Placement.Rooms[room].nodes.Any(i => nodes[i].pos == p);
    }

    [Fact]
    public void R_prepares_the_grid_and_an_arriving_passenger_gets_a_path_to_its_free_room()
    {
        Load();
        Play();
        Host.Do("key R");
        NPC guest = null;
        List<Vector3> path = new List<Vector3>();
        for (int f = 0; f < 100 && path.Count == 0; f++)
        {
            Host.Do("wait 0.02");
            guest = sp_ctrl.Global_Units.Select(u => u.GetComponent<NPC>()).FirstOrDefault(n => n != null && n.roomID == 1000);
            if (guest != null) path = Field<List<Vector3>>(guest, "path");
        }
        Assert.Equal(4096, GameObject.Find("AIPath").GetComponent<Dijkstra>().Nodes.Count);
        Assert.Same(guest.gameObject, Placement.Rooms[1].owner);
        Assert.Equal("I'm going to my room!#mood_good", Field<string>(guest, "lastThought"));
        Assert.True(path.Count > 2);
        Assert.True(Vector3.Distance(guest.transform.position, path[0]) < 0.5f);
        Assert.True(InRoom(path.Last(), 1));
        // Its way crosses the room's west wall in the doorway alone.
        var crossing = path.Where(p => p.x == 1f && p.z >= -5f && p.z <= -2f).ToList();
        Assert.NotEmpty(crossing);
        Assert.All(crossing, p => Assert.InRange(p.z, -3.75f, -3.25f));
        Assert.Empty(Errors);
    }

    // The guest reaches its intercom on the wall and its bag by touch: it sets the bag down at
    // the intercom, and takes it along when its stay is over.
    [Fact]
    public void A_guest_sets_its_luggage_down_at_the_wall_intercom_and_takes_it_along_when_it_leaves()
    {
        Load();
        NPC guest = Spawn("passenger");
        Play();
        Host.Do("key R");
        Transform bag = guest.transform.Find("Luggage");
        for (int f = 0; f < 300 && bag.parent != null; f++) Host.Do("wait 0.1");
        Assert.Null(bag.parent);
        Host.Do("wait 0.5");
        Assert.True(Vector3.Distance(bag.position, Placement.GetRoomObject(1, "Intercom").transform.position) < 0.5f);

        guest.stayTimer = 0f;
        for (int f = 0; f < 300 && bag.parent == null; f++) Host.Do("wait 0.1");
        Assert.Same(guest.transform, bag.parent);
        for (int f = 0; f < 600 && guest != null; f++) Host.Do("wait 0.1");
        Assert.True(guest == null);
        Assert.Empty(Errors);
    }

    // Six by six closets of slim walls (cells x 1..6, z 1..6), each shut on every side: R lays
    // the path grid over them, each closet's inside an area of its own.
    [Fact]
    public void R_prepares_the_grid_over_three_dozen_shut_closets()
    {
        Game.Play();
        for (int a = 1; a <= 7; a++)
        {
            for (int b = 1; b <= 6; b++)
            {
                Game.Piece("Wall_slim", new Vector3(b, 1f, a)); // south edges
                Game.Piece("Wall_slim", new Vector3(a, 1f, b), 90f); // west edges
            }
        }
        Host.Do("key R");
        Host.Do("wait 2");
        var nodes = GameObject.Find("AIPath").GetComponent<Dijkstra>().Nodes;
        Assert.Equal(4096, nodes.Count);
        // A closet's middle, (x, z), is node (z * 4 + 32) * 64 + x * 4 + 32.
        var groups = Enumerable.Range(1, 6).SelectMany(x => Enumerable.Range(1, 6).Select(z => nodes[(z * 4 + 32) * 64 + x * 4 + 32])).ToList();
        Assert.All(groups, n => Assert.True(n.path && n.group > 0 && n.connect.Count == 4));
        Assert.Equal(36, groups.Select(n => n.group).Distinct().Count());
        Assert.Empty(Errors);
    }

    [Fact]
    public void A_path_asked_before_the_grid_is_prepared_fails_and_later_ones_are_served()
    {
        Load();
        NPC guest = Spawn("passenger");
        Play();
        // Its room's intercom, for the luggage, over no grid yet.
        Host.Do("wait 0.5");
        Assert.Contains("<color='#a0f'>Can't reach navpoint! (101)</color>", Host.Log);
        Assert.Empty(Errors);

        Host.Do("key R");
        List<Vector3> path = PathOf(guest, 6f);
        Assert.NotEmpty(path);
        Assert.True(Vector3.Distance(path.Last(), Placement.GetRoomObject(1, "Intercom").transform.position) < 0.5f);
        Assert.Empty(Errors);
    }

    // A guest whose bag is down, rested and fed but bored, stands east of the station's room
    // (x -7..7), in no room at all, when it next asks what to do.
    [Fact]
    public void A_bored_guest_outside_every_room_looks_for_no_seat_there_and_goes_on()
    {
        Load();
        NPC guest = Spawn("passenger");
        Play();
        Host.Do("key R");
        Set(guest, "luggagePos", new Vector3(2f, 1f, -4.5f));
        guest.energy = 100f;
        guest.fun = 10f;
        guest.transform.position = new Vector3(7.5f, 1f, 0f);
        Host.Do("wait 0.1");
        Assert.Equal(-1, Field<int>(guest, "inRoom"));
        Assert.NotEmpty(PathOf(guest, 8f));
        Assert.Empty(Errors);
    }

    [Fact]
    public void A_tired_guest_sleeps_in_its_bed_and_wakes_rested_and_pleased()
    {
        Load();
        NPC guest = Spawn("passenger");
        Play();
        Host.Do("key R");
        Set(guest, "luggagePos", new Vector3(2f, 1f, -4.5f));
        guest.energy = 10f;
        for (int f = 0; f < 300 && !Field<bool>(guest, "sleeping"); f++) Host.Do("wait 0.1");
        Assert.True(Field<bool>(guest, "sleeping"));
        int satisfaction = Field<int>(guest, "satisfaction");
        for (int f = 0; f < 300 && Field<bool>(guest, "sleeping"); f++) Host.Do("wait 0.1");
        Assert.True(guest.energy > 99f);
        Assert.StartsWith("<color=#0f0>I slept", Field<string>(guest, "lastThought"));
        Assert.InRange(Field<int>(guest, "satisfaction"), satisfaction + 1, satisfaction + 2);
        Assert.Empty(Errors);
    }

    [Fact]
    public void A_passenger_whose_stay_is_over_pays_and_adds_its_satisfaction_to_the_reputation_at_the_exit()
    {
        Load();
        NPC guest = Spawn("passenger");
        Play();
        Host.Do("key R");
        // Its stay over: it gives its room back and walks to the exit.
        Set(guest, "satisfaction", 3);
        guest.stayTimer = 0f;
        GameObject left = guest.gameObject;
        int cash = 0, units = 0;
        for (int f = 0; f < 300 && guest != null; f++)
        {
            cash = sp_ctrl.CTRL.PlayerCash;
            units = sp_ctrl.Global_Units.Count;
            Host.Do("wait 0.1");
        }

        Assert.Equal(cash + 2, sp_ctrl.CTRL.PlayerCash);
        Assert.Equal(3, sp_ctrl.CTRL.Reputation);
        Assert.NotSame(left, Placement.Rooms[1].owner);
        Assert.True(guest == null);
        Assert.Equal(units - 1, sp_ctrl.Global_Units.Count);
        Assert.Empty(Errors);
    }

    [Fact]
    public void A_worker_told_to_build_on_the_command_circle_walks_to_the_unfinished_piece_and_raises_it_to_done()
    {
        Load();
        NPC worker = Spawn("worker");
        Play();
        Host.Do("key R");
        // A switch three cells west of the worker, on a floor beside another, as construction leaves it: State 0.
        Game.Piece("Floor", new Vector3(-2f, 0f, -3f));
        Game.Piece("Floor", new Vector3(-3f, 0f, -3f));
        Game.Call("UpdateStructureAll");
        GameObject power = Game.Piece("PowerSwitch", new Vector3(-3f, 1f, -3f));
        Buildable piece = power.GetComponent<Buildable>();
        piece.Properties.State = 0f;
        Command(worker, 3, 7); // Build
        Assert.False(GameObject.Find("Canvas").transform.Find("CommandCircle").GetComponent<CommandCircle>().Show);
        Assert.Equal("build", Field<string>(worker, "workerJob"));

        for (int f = 0; f < 100 && piece.Properties.State == 0f; f++) Host.Do("wait 0.1");
        Assert.InRange(piece.Properties.State, 0.1f, 0.9f);
        Assert.True(Vector3.Distance(worker.transform.position, power.transform.position) <= 1.5f);
        Host.Do("wait 3");
        Assert.Equal(1f, piece.Properties.State);
        Assert.Empty(Errors);
    }

    [Fact]
    public void A_hungry_guest_walks_to_the_canteen_buys_food_at_the_vending_machine_and_eats_it_at_a_table()
    {
        Load(Canteen);
        NPC guest = Spawn("passenger");
        Play();
        Host.Do("key R");
        guest.energy = 100f;
        guest.hunger = 80f;
        for (int f = 0; f < 600 && !guest.transform.Find("Food").gameObject.activeSelf; f++) Host.Do("wait 0.1");
        Assert.True(guest.transform.Find("Food").gameObject.activeSelf);
        // It sits at the table, eats up and goes on.
        for (int f = 0; f < 100 && !Field<bool>(guest, "sitting"); f++) Host.Do("wait 0.1");
        Assert.Equal("Table", Field<Transform>(guest, "sitOn")?.parent.name);
        for (int f = 0; f < 300 && guest.transform.Find("Food").gameObject.activeSelf; f++) Host.Do("wait 0.1");
        Assert.Equal("It was delicious!#mood_good", Field<string>(guest, "lastThought"));
        Host.Do("wait 2");
        Assert.False(Field<bool>(guest, "sitting"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void An_office_worker_told_to_work_sits_at_a_powered_desk()
    {
        Load("<OBJ name=\"PcDesk\" pos=-250,96,-400 ang=0 />\n");
        Play();
        Host.Do("key R");
        Game.Powered();
        Game.Console("spawn officeworker");
        NPC clerk = sp_ctrl.Global_Units.Last().GetComponent<NPC>();
        Command(clerk, 2, 3); // Work
        GameObject desk = GameObject.Find("PcDesk");
        for (int f = 0; f < 600 && desk.GetComponent<Buildable>().UsedBy == null; f++) Host.Do("wait 0.1");
        Assert.Same(clerk.gameObject, desk.GetComponent<Buildable>().UsedBy);
        Host.Do("wait 6");
        Assert.Equal("Working..", Field<string>(clerk, "lastThought"));
        Assert.Empty(Errors);
    }

    // The floors' walk graph (PathFinding): two up stops stacked, the lower one links its floor
    // to the floor above, one way, and the upper one has none above it. A stair (its foot on the
    // lower floor, its head 1.45 north and a level up) leads to another floor a level up.
    [Fact]
    public void A_path_goes_up_a_stair_past_a_one_way_lift_landing()
    {
        Game.Play();
        Game.Piece("Elevator UP", new Vector3(2f, 1f, 0f));
        Game.Piece("Elevator UP", new Vector3(2f, 3f, 0f));
        Game.Piece("Floor", new Vector3(2f, 0f, 0f));
        Game.Piece("Floor", new Vector3(2f, 2f, 0f));
        Game.Piece("Floor", new Vector3(2f, 2f, 2f));
        GameObject stair = Game.Piece("Floor", new Vector3(2f, 1f, 0.45f));
        stair.name = "Stairs";
        stair.GetComponent<Buildable>().Item = "Stairs";
        Game.Call("UpdateStructureAll");
        Host.Do("wait 0.1");
        Assert.True(GameObject.Find("AIPath").GetComponent<PathFinding>().PathTest(new Vector3(2f, 1f, 0f), new Vector3(2f, 3f, 2f)));
        Host.Do("wait 1");
        Assert.True(GameObject.Find("PathTestDummy").activeSelf);
    }
}
