/*
 * Runs end-to-end tests of the astronaut's side of play: each fact loads a small save through the
 * game's own loader, drives the running game with Host.Do commands (keys, mouse buttons, cursor
 * moves, waits) and then reads the game's static state, scene objects and log. Play writes and
 * starts the save. Hold, Place, Slot, Walk, Use and Throw each turn one player action into a fixed
 * sequence of those commands, so their order and waits are part of what is tested. Game.Aim and
 * Game.Click turn world points into cursor positions. Several facts end by checking that no logged
 * line contains Exception.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class AstronautTests
{
    // A station room (id 100) round the origin; the player stands in it at (0,1,-4), helmet off.
    const string Station = "Savegame:test\nPlayer_pos:0,100,-400\nPlayer_ang:0\ninside:1\n" +
        "<ROOM id=100 ready=100 lights=1 type=0>\n<AREA>\n-700,175,-700\n-700,175,700\n700,175,700\n700,175,-700\n-700,175,-700\n</AREA>\n</ROOM>\n";
    // A player room east of the player (x 1..4, z -5..-2) with its door on the west wall.
    const string PlayerRoom = "<ROOM id=1000 ready={0} lights=0 type=1>\n<AREA>\n100,175,-500\n100,175,-200\n400,175,-200\n400,175,-500\n100,175,-500\n</AREA>\n" +
        "<OBJ name=\"Door\" pos=100,175,-350 ang=90 seg=0 />\n<OBJ name=\"Bed\" pos=250,96,-400 ang=0 />\n</ROOM>\n";

    // Loads a small save with the game's own loader, SaveLoad.LoadGame, as a coroutine on the
    // controller (sp_ctrl's title-menu load is not on this branch yet), then closes the title menu.
    static void Play(string extra = "", int oxygen = 100, int helmet = 0)
    {
        string dir = StartTests.NewDataDir();
        Host.Start(dir);
        // The save opens with helmet, jetpack and oxygen lines built from the arguments, then the
        // station room, then extra, so extra can append OBJ, ROOM or SLOT lines; with the defaults
        // it reads helmet:0, jetpack:0, oxygen:100.
        File.WriteAllText(Path.Combine(dir, "test.txt"), "helmet:" + helmet + "\njetpack:0\noxygen:" + oxygen + "\n" + Station + extra);
        sp_ctrl.CTRL.StartCoroutine(SaveLoad.LoadGame(Path.Combine(dir, "test.txt")));
        // The 1.2 s wait gives the loading coroutine time to run before the Escape that closes the
        // title menu.
        Host.Do("wait 1.2");
        Host.Do("key Escape");
    }

    static void Hold(float x, float z, float seconds)
    {
        // The aim point is lifted to y 1, the floor height Game.Click also uses; how long the
        // button stays down decides what the press does, as the facts below show: one 0.6 s hold
        // picks an item up where six 0.1 s holds do not.
        Game.Aim(new Vector3(x, 1f, z));
        Host.Do("mouse 0 down");
        Host.Do("wait " + seconds.ToString(CultureInfo.InvariantCulture));
        Host.Do("mouse 0 up");
    }

    static void Place(string name, float x, float z)
    {
        // The item is chosen through the Placement component on PlacementTest under New/<name> and
        // put down with a left click; the right click after it ends build mode, which later
        // asserts rely on.
        Host.Do("ui PlacementTest Placement.SelectBuild New/" + name);
        Game.Click(x, z);
        Host.Do("mouse 1 down");
        Host.Do("mouse 1 up");
    }

    // A click on a slot of the GUI's inventory.
    static void Slot(int n) { Host.Do("ui Canvas/GUI/Inventory Inventory.SelectSlot " + n); }

    // The astronaut's Player and sp_ctrl's ControlPlayer both steer the player, so their speeds
    // add.
    static void Walk(string key, float seconds)
    {
        // The time is written in invariant culture so 0.6 is sent as 0.6 and not 0,6; the half
        // second after release passes before the caller reads where the player is.
        Host.Do("hold " + key);
        Host.Do("wait " + seconds.ToString(CultureInfo.InvariantCulture));
        Host.Do("release " + key);
        Host.Do("wait 0.5");
    }

    [Fact]
    public void A_closed_outline_becomes_a_room_that_is_built_typed_and_lit()
    {
        Play();
        Host.Do("ui PlacementTest Placement.ChangePlacement 1");
        // Five clicks trace the outline, the last back on the first corner (1,-5) to close it; the
        // corners match PlayerRoom's area, x 1..4 and z -5..-2.
        foreach (var c in new[] { (1f, -5f), (1f, -2f), (4f, -2f), (4f, -5f), (1f, -5f) }) Game.Click(c.Item1, c.Item2);
        // Two rooms means the station room from the save plus the new one at index 1; placement
        // mode falls back to 0 once the outline closes.
        Assert.Equal(2, Placement.Rooms.Count);
        Assert.Equal(0, Globals.placementMode);
        GameObject room = GameObject.Find("Room_" + Placement.Rooms[1].id);
        // A built room of this four-sided outline holds one child per wall, wall_0 to wall_3, and
        // a floor.
        Assert.Equal(4, Enumerable.Range(0, 4).Count(i => room.transform.Find("wall_" + i) != null));
        Assert.NotNull(room.transform.Find("floor"));

        Place("Door", 1f, -4f);
        // The door sits on the west wall at (1,-4); walking east for 0.6 s carries the player from
        // (0,1,-4) through it, so inRoom reads 1, the new room's index.
        Walk("D", 0.6f);
        Assert.Equal(1, Placement.inRoom);
        Place("Bed", 3f, -4.5f);
        // The wall items go on the wall beside the click, facing into the room.
        Place("Intercom", 2.5f, -4.8f);
        Place("Switch", 3.25f, -4.8f);
        Place("Walllight", 2.5f, -2.2f);
        // Content keeps placement order, so the names come back in the order the five Place calls
        // ran.
        Assert.Equal(new[] { "Door", "Bed", "Intercom", "Switch", "Walllight" }, Placement.Rooms[1].content.Select(g => g.name));
        // The intercom clicked at (2.5,-4.8) ends on the south wall at z -5 and height 1.75.
        Assert.Equal(new Vector3(2.5f, 1.75f, -5f), Placement.GetRoomObject(1, "Intercom").transform.position);

        // Holding the button 4.2 s on the room's floor raises its Progress to 100.
        Hold(2.5f, -3.5f, 4.2f);
        Assert.Equal(100f, Placement.Rooms[1].Progress);

        // The player's own use of them, standing by them.
        Player.pref.transform.position = new Vector3(2.8f, 1f, -4.2f);
        // The 0.1 s wait lets the game take in the player's new place beside the intercom and
        // switch before they are used.
        Host.Do("wait 0.1");
        Use("Intercom");
        Assert.Equal(2, Placement.Rooms[1].type);
        Assert.Contains("Vendégszoba létrehozva", Host.Do("screen"));
        GameObject lamp = Placement.GetRoomObject(1, "Walllight");
        // The switch flips both the room's Lights flag and the lamp's Object/on child, so a second
        // use must leave both off again.
        Use("Switch");
        Assert.True(Placement.Rooms[1].Lights);
        Assert.True(lamp.transform.Find("Object/on").gameObject.activeSelf);
        Use("Switch");
        Assert.False(Placement.Rooms[1].Lights);
        Assert.False(lamp.transform.Find("Object/on").gameObject.activeSelf);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    [Fact]
    public void A_corner_inside_a_player_room_shows_red_and_makes_no_room()
    {
        // string.Format puts 100 into PlayerRoom's ready={0}, so the player room loads finished;
        // No_door_goes_over_a_door passes 0 instead.
        Play(string.Format(PlayerRoom, 100));
        Host.Do("ui PlacementTest Placement.ChangePlacement 1");
        // The fourth corner, (2,-4.5), lies inside the player room's x 1..4, z -5..-2, so no room
        // is made and the count stays at 2.
        foreach (var c in new[] { (-1f, -4.5f), (-1f, -1f), (2f, -1f), (2f, -4.5f), (-1f, -4.5f) }) Game.Click(c.Item1, c.Item2);
        Assert.Equal(2, Placement.Rooms.Count);
        // The segments drawn while placing are kept in Placement's non-public wallSegObj list,
        // read by reflection from the component on PlacementTest; the last one's plan renderer
        // carries the red (0.5,0,0,0.5).
        var segments = (System.Collections.Generic.List<GameObject>)typeof(Placement).GetField("wallSegObj", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(GameObject.Find("PlacementTest").GetComponent<Placement>());
        Assert.Equal(new Color(0.5f, 0f, 0f, 0.5f), segments.Last().transform.Find("plan").GetComponent<Renderer>().material.color);
    }

    [Fact]
    public void No_door_goes_over_a_door()
    {
        Play(string.Format(PlayerRoom, 0));
        Assert.Single(Placement.Doors);
        Host.Do("ui PlacementTest Placement.SelectBuild New/Door");
        // The click at (1,-3) is on the same west wall, half a unit from the loaded door at z
        // -3.5, and must not add a second door.
        Game.Click(1f, -3f);
        Assert.Single(Placement.Doors);
        Host.Do("mouse 1 down");
        Host.Do("mouse 1 up");
        Assert.False(Globals.buildMode);
    }

    [Fact]
    public void Demolishing_takes_the_object_out_of_its_own_room()
    {
        Play(string.Format(PlayerRoom, 100));
        // The player starts in the station room, index 0; the bed is looked up first so the same
        // object can be checked against the room's content after demolishing.
        Assert.Equal(0, Placement.inRoom);
        GameObject bed = Placement.GetRoomObject(1, "Bed");
        Host.Do("ui PlacementTest Placement.SelectDemolish");
        Hold(1f, -3.5f, 1.2f); // refused: the room is not empty
        // The bed at (2.5,-4) leaves its room's content while the door stays in it.
        Hold(2.5f, -4f, 1.2f);
        Assert.DoesNotContain(bed, Placement.Rooms[1].content);
        Assert.Contains(Placement.Rooms[1].content, g => g.name == "Door");
        Hold(1f, -3.5f, 1.2f); // the door of the emptied room takes the room with it
        Assert.Single(Placement.Rooms);
        // Choosing something to build ends demolishing; a right click ends building.
        Place("Bed", -2f, -4f);
        // Selecting Bed ends demolish mode, and Place's closing right click ends build mode, so
        // both flags read false.
        Assert.False(Globals.demolishMode || Globals.buildMode);
    }

    [Fact]
    public void Oxygen_falls_outside_with_the_helmet_on_and_refills_inside_without_it()
    {
        Play();
        var player = Player.pref;
        // Walking south 0.8 s brings the player to the way out, where F starts the trip outside;
        // the 2.5 s wait covers it.
        Walk("S", 0.8f);
        Host.Do("key F");
        Host.Do("wait 2.5");
        Assert.False(player.inside);
        Assert.True(player.helmetOn);
        Host.Do("wait 10");
        // Starting from 100, ten seconds outside with the helmet on leave the gauge between 92 and
        // 95.
        Assert.InRange(Player.GaugeValueTo, 92f, 95f);
        Host.Do("key F");
        Host.Do("wait 2.5");
        Assert.True(player.inside);
        Assert.False(player.helmetOn);
        Assert.Equal(100f, Player.GaugeValueTo);
        // A second way out: the space volume is found again while it is switched off.
        Host.Do("key F");
        Host.Do("wait 2.5");
        Assert.False(player.inside);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    [Fact]
    public void The_docks_gate_swings_open_at_its_way_in_and_the_floor_tile_a_step_outside_lights_underfoot()
    {
        Play();
        Transform door = GameObject.Find("Maindock/gate/door_l").transform;
        // The angle between world right and the left door's rotated right is how far it has swung:
        // 140 open, 0 shut, compared to one decimal place.
        float Swung() => Vector3.Angle(Vector3.right, door.localRotation * Vector3.right);
        Walk("S", 0.8f);
        Host.Do("wait 0.5");
        Assert.Equal(140f, Swung(), 1);
        Host.Do("key F");
        Host.Do("wait 2.5");
        Assert.Equal(0f, Swung(), 1);
        Assert.Null(GameObject.Find("Station/Body/floorgrid/light"));
        Walk("S", 0.3f);
        // The light child appears on the tile only once 0.3 s more walking south puts the player
        // on it.
        Assert.NotNull(GameObject.Find("Station/Body/floorgrid/light"));
    }

    [Fact]
    public void A_floor_tile_left_before_its_fade_in_ends_goes_dark_and_stays_dark()
    {
        Play();
        Walk("S", 0.8f);
        Host.Do("key F");
        Host.Do("wait 2.5");
        GameObject tile = GameObject.Find("Station/Body/floorgrid");
        // With waitFor at 0.2 s and the player gone after 0.3 s, the player leaves before the
        // fade-in ends; 1.5 s later the tile's _Emission must be 0.
        tile.GetComponent<FloorGrid>().waitFor = 0.2f; // shorter than its 1 s fade
        Player.pref.transform.position = tile.transform.position;
        Host.Do("wait 0.3");
        Player.pref.transform.position = tile.transform.position + new Vector3(0f, 0f, 3f);
        Host.Do("wait 1.5");
        Assert.Equal(0f, tile.GetComponent<Renderer>().material.GetFloat("_Emission"));
    }

    [Fact]
    public void A_held_oxygen_bottle_refills_the_gauge_from_the_slot_in_hand()
    {
        // The bottle lies at (0,1,-4.4), just south of the player, and the save starts with oxygen
        // 50 and the helmet on.
        Play("<OBJ name=\"Oxygen\" pos=0,100,-440 ang=0 />\n", 50, 1);
        // Slots count from 1 and iData from 0, so with slot 2 selected the bottle lands in
        // iData[1] and iData[0] stays empty.
        Slot(2);
        Hold(0f, -4.4f, 0.6f);
        Assert.Equal("Oxygen", Inventory.iData[1].name);
        // A 1 s hold on the floor at (-1.5,-4) uses the bottle in hand: the gauge rises from 50
        // into 55..62 and the bottle's amount falls into 38..45.
        Hold(-1.5f, -4f, 1f);
        Assert.InRange(Player.GaugeValueTo, 55f, 62f);
        Assert.InRange(Inventory.iData[1].amount, 38f, 45f);
        Assert.Equal("", Inventory.iData[0].name);
    }

    [Fact]
    public void A_picked_item_fills_a_free_slot_and_drilling_is_refused_when_the_slots_are_full()
    {
        // The drill lies at (0,1,-4.4) with battery 500, the rock at (0.45,1,-4), and slots 2, 3
        // and 4 hold ten crystals each, leaving slot 1 for the drill.
        Play("<OBJ name=\"Drill\" pos=0,100,-440 ang=0 battery=500 />\n<OBJ name=\"Rock\" pos=45,100,-400 ang=0 type=\"resource\" hp=200 gain=0 stack=0 />\n" +
            "<SLOT slot=2 name=\"Crystal\" amount=10 />\n<SLOT slot=3 name=\"Crystal\" amount=10 />\n<SLOT slot=4 name=\"Crystal\" amount=10 />\n");
        Transform slots = GameObject.Find("Canvas/GUI/Inventory").transform;
        Assert.Equal("10", slots.Find("Slot2/amount").GetComponent<TMPro.TextMeshProUGUI>().text);

        Hold(0f, -4.4f, 0.6f);
        Assert.Equal("Drill", Inventory.iData[0].name);
        Assert.Equal("Drill", Player.Equipment.Item);
        Assert.True(slots.Find("Slot1/battery").gameObject.activeSelf);
        // battery=500 shows as a fill of 0.5, the same charge the pick-up prompt fact reads as
        // 50%.
        Assert.Equal(0.5f, slots.Find("Slot1/battery").GetComponent<UnityEngine.UI.Image>().fillAmount);

        Game.Click(0.45f, -4f);
        Assert.Contains("Nincs szabad hely!", Host.Do("screen"));
        // The rock's hp still reading 20 shows the refused click took nothing from it.
        Assert.Equal(20f, Object.FindObjectsOfType<ItemType>().First(i => i.name == "Rock").ResourceData.hp);

        // The right button, the cursor off any item, puts the drill down by the player, out of the hand.
        Host.Do("cursor 0 0");
        Host.Do("mouse 1 down");
        Host.Do("mouse 1 up");
        Assert.Null(Object.FindObjectsOfType<ItemType>().First(i => i.name == "Drill").transform.parent);
        Assert.Null(Player.Equipment);
    }

    [Fact]
    public void Short_clicks_leave_the_drill_down_and_drilling_keeps_it_in_hand_through_a_right_click()
    {
        Play("<OBJ name=\"Drill\" pos=0,100,-440 ang=0 battery=500 />\n<OBJ name=\"Rock\" pos=45,100,-400 ang=0 type=\"resource\" hp=200 gain=0 stack=0 />\n");
        // Six 0.1 s holds on the drill stay short clicks and leave it on the floor; a single 0.6 s
        // hold takes it.
        for (int i = 0; i < 6; i++) Hold(0f, -4.4f, 0.1f);
        Assert.Null(Player.Equipment);
        Hold(0f, -4.4f, 0.6f);
        Assert.Equal("Drill", Player.Equipment.Item);

        Game.Aim(new Vector3(0.45f, 1f, -4f));
        Host.Do("mouse 0 down");
        Host.Do("wait 0.3");
        // The right click comes while the left button is still down from starting to drill, and
        // the drill and MiningScr must both survive it.
        Host.Do("cursor 0 0");
        Host.Do("mouse 1 down");
        Host.Do("mouse 1 up");
        Host.Do("wait 0.3");
        Assert.Equal("Drill", Player.Equipment?.Item);
        Assert.NotNull(Player.MiningScr);
        Host.Do("mouse 0 up");
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    [Fact]
    public void A_new_game_lays_out_the_gear_and_the_drill_mines_the_scenarios_rock_into_a_slot()
    {
        // The drill and the bottle at (-1,1,0) and (0,1,0), the rock at (-1,1,-1).
        SaveLoadTests.NewGame();
        // The player is set at (-1,1,-0.5), between the drill at (-1,1,0) and the rock at
        // (-1,1,-1).
        Assert.Contains(sp_ctrl.Global_Objects, g => g && g.name == "Oxygen");
        Player.pref.transform.position = new Vector3(-1f, 1f, -0.5f);
        Host.Do("wait 1"); // the camera comes over the player
        Slot(2);
        Hold(-1f, 0f, 0.6f);
        // With slot 2 selected the drill goes to iData[1]; 2.5 s of drilling brings the rock's hp
        // to 0, leaves a stack to collect and takes the battery below 50.
        Hold(-1f, -1f, 2.5f);
        ItemType rock = Object.FindObjectsOfType<ItemType>().First(i => i.name == "Rock");
        Assert.Equal(0f, rock.ResourceData.hp);
        Assert.True(rock.Stack > 0);
        Assert.True(Inventory.iData[1].battery < 50f);

        Slot(3);
        Assert.Null(Player.Equipment);
        int mined = rock.Stack;
        // Slot 3 empty leaves the hand empty, so this hold takes the rock's whole stack into
        // iData[0] as crystals.
        Hold(-1f, -1f, 0.6f);
        Assert.Equal("Crystal", Inventory.iData[0].name);
        Assert.Equal(mined, Inventory.iData[0].amount);
        Assert.Equal(0, rock.Stack);

        // The crystal in hand is put down on the floor with the right button and taken again.
        Slot(1);
        // With slot 1 selected the crystal is in hand; the right click with the cursor at 0 0
        // drops it, and the dropped item is found again by its stack size.
        Host.Do("cursor 0 0");
        Host.Do("mouse 1 down");
        Host.Do("mouse 1 up");
        Assert.Equal("", Inventory.iData[0].name);
        Assert.Null(Player.Equipment);
        Transform crystal = Object.FindObjectsOfType<ItemType>().First(i => i.name == "Crystal" && i.Stack == mined).transform;
        Assert.Null(crystal.parent);
        // A 0.6 s hold at the crystal's own position takes it back into iData[0] with the same
        // amount.
        Hold(crystal.position.x, crystal.position.z, 0.6f);
        Assert.Equal(mined, Inventory.iData[0].amount);
        // The drill's slot clicked: the drill is in hand again.
        Slot(2);
        Assert.Equal("Drill", Player.Equipment.Item);
    }

    // The pick-up prompt stays up while the cursor stays on the item.
    [Fact]
    public void The_pick_up_prompt_stays_shown_on_the_drill()
    {
        Play("<OBJ name=\"Drill\" pos=0,100,-350 ang=0 battery=500 active=1 />\n");
        Host.Do("point Drill");
        Host.Do("wait 0.5");
        // The prompt shows the name and the battery as a percentage, 500 giving 50%.
        Assert.Contains("Canvas/InteractDot/bg/info: Drill [50%]", Host.Do("screen"));
    }

    // The player's use of what is in reach: the cursor on it and a click.
    static void Use(string name)
    {
        // The press and release come with no wait between, a click rather than a hold.
        Host.Do("point " + name);
        Host.Do("mouse 0 down");
        Host.Do("mouse 0 up");
    }

    // The panel's part under the cursor, taken with the button, turned with the mouse and let go.
    static void Throw(string part, float mouseY)
    {
        Host.Do("point " + part);
        // The cursor position right after point is kept so the drag can be offset from it: press,
        // vertical move by mouseY (negative drags down), release, then 0.1 s for the part to
        // settle.
        Vector3 at = Input.mousePosition;
        Host.Do("mouse 0 down");
        Host.Do(string.Format(CultureInfo.InvariantCulture, "cursor {0} {1}", at.x, at.y + mouseY));
        Host.Do("mouse 0 up");
        Host.Do("wait 0.1");
    }

    [Fact]
    public void Switch_1_at_its_end_turns_the_station_lights_off_and_back_on_full_and_Escape_waits_for_the_panel_to_fade_in()
    {
        Play("<OBJ name=\"Electricbox\" pos=0,100,-450 ang=0 />\n");
        // Only lights whose parent is named StationLight are counted below, so this root light is
        // not among the 24.
        new GameObject("Sun").AddComponent<Light>(); // a light at the root of the scene
        GameObject box = GameObject.Find("Electricbox");
        Use("Electricbox");
        Host.Do("wait 0.2");
        // Escape 0.2 s after opening, while the panel still fades in, does not close it: 1.1 s
        // later the box is still InteractiveGo.
        Host.Do("key Escape");
        Host.Do("wait 1.1");
        Assert.Equal(box, Globals.InteractiveGo);
        var lights = Object.FindObjectsOfType<Light>().Where(l => l.transform.parent && l.transform.parent.name == "StationLight").ToList();
        Assert.Equal(24, lights.Count(l => l.enabled));

        // Dragging lever_1 down 20 units cuts the power: Blackout is set, switch_1 turns to 90
        // degrees about z and all 24 station lights go off.
        Throw("lever_1", -20f);
        Assert.True(Player.Blackout);
        Assert.Equal(90f, box.transform.Find("Object/panel/switch_1").localEulerAngles.z, 2);
        Assert.Equal(0, lights.Count(l => l.enabled));

        // Lifting the lever back leaves the blackout on; only switch_1 pushed up ends it.
        Throw("lever_1", 20f);
        Assert.True(Player.Blackout);
        Throw("switch_1", 20f);
        Assert.False(Player.Blackout);
        // Off and on again within the fade: the lights still come back full.
        Throw("switch_1", -20f);
        Assert.True(Player.Blackout);
        Throw("switch_1", 20f);
        Assert.False(Player.Blackout);
        Host.Do("wait 3");
        // Three seconds after the off-and-on inside the fade, all 24 lights are enabled at
        // intensity 1.
        Assert.Equal(24, lights.Count(l => l.enabled && l.intensity == 1f));

        // With the panel long faded in, this Escape closes it and clears InteractiveGo.
        Host.Do("key Escape");
        Host.Do("wait 1.1");
        Assert.Null(Globals.InteractiveGo);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }
}
