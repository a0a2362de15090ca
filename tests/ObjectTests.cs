/*
 * Tests single machines placed in a running game: doors, a solar panel, elevator stops, a bed, and
 * the airlock with a docked canister. Pieces are placed with Game.Piece. Power comes either from
 * ctrl.StationPower or from setting ItemType.PowerOn directly. Time is advanced with waits before
 * checking fields such as Door.state, the cash and the AirPressure grid, which is indexed with the
 * same shift by half of StructuresSize as the structure grids.
 */
using System.IO;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

public class ObjectTests
{
    sp_ctrl ctrl;

    void Play()
    {
        ctrl = Game.Play();
        // Gives the new scene's objects time to start before a test uses ctrl.
        Host.Do("wait 0.1");
    }

    static GameObject Piece(string name, Vector3 pos, float angle = 0f) { return Game.Piece(name, pos, angle); }

    /// <summary>
    /// The label of an elevator stop, which the tests below expect to read UP, DOWN or X.
    /// </summary>
    static string Text(GameObject elevator) { return elevator.transform.Find("Object/canv/bg/text_l").GetComponent<TextMeshProUGUI>().text; }
    static bool Arrow(GameObject elevator) { return elevator.transform.Find("Object/arrow").gameObject.activeSelf; }

    [Fact]
    public void A_powered_automatic_door_opens_for_a_unit_in_range_and_closes_after_its_delay()
    {
        Play();
        GameObject go = Piece("Door_slim", new Vector3(0f, 1f, 1f));
        // Lets the door start before PowerOn is set on its ItemType.
        Host.Do("wait 0.02");
        // Power as StationPower hands it to the door's ItemType (StationPower is not on this branch).
        go.GetComponent<ItemType>().PowerOn = true;
        Door door = go.GetComponent<Door>();
        Host.Do("wait 1.1");
        // State 1 is fully open, with the leaf slid 0.9 along local x.
        Assert.Equal(1f, door.state);
        Assert.Equal(new Vector3(0.9f, 0f, 0f), door.DoorObj.transform.localPosition);

        // The player walks off: the door waits its delay (3 s), then shuts.
        ctrl.PlayerObj.transform.position = new Vector3(0f, 1f, -5f);
        // 2.5 s is inside the 3 s delay, so the door is still open. A further 1.6 s brings the
        // total to 4.1 s, past the delay, and the door is shut.
        Host.Do("wait 2.5");
        Assert.Equal(1f, door.state);
        Host.Do("wait 1.6");
        Assert.Equal(0f, door.state);

        // Out of power it no longer opens by itself for the player.
        go.GetComponent<ItemType>().PowerOn = false;
        ctrl.PlayerObj.transform.position = new Vector3(0f, 1f, 0f);
        Host.Do("wait 1");
        Assert.Equal(0f, door.state);
    }

    [Fact]
    public void An_unpowered_slim_door_opens_by_hand_from_in_front_of_its_leaf_and_closes_on_the_next_use()
    {
        Play();
        GameObject go = Piece("Door_slim", new Vector3(0f, 1f, 1f));
        Door door = go.GetComponent<Door>();
        // front is 0.8 toward -z from the door.
        Vector3 front = go.transform.position - new Vector3(0f, 0f, 0.8f);
        Game.Use(go, front);
        // Each use is given 8 s before the state is read.
        Host.Do("wait 8");
        Assert.Equal(1f, door.state);
        Game.Use(go, front);
        Host.Do("wait 8");
        Assert.Equal(0f, door.state);
    }

    [Fact]
    public void A_built_solar_panel_after_a_quickload_unfolds_and_turns_to_the_sun_on_one_use_and_folds_on_the_next()
    {
        SaveLoadTests.NewGame();
        // The player is moved next to the cell at x 1, z -1, where the panel is then built.
        Player.pref.transform.position = new Vector3(0.2f, 1f, -1f);
        Host.Do("wait 1");
        Game.Console("autobuild");
        Host.Do("key C");
        Host.Do("type 2"); // Machines
        Host.Do("type 7"); // Solarpanel
        Game.Click(1f, -1f);
        Host.Do("key C");
        Host.Do("wait 1");
        Host.Do("key F5");
        Host.Do("wait 3.5");
        Host.Do("key F9");
        Host.Do("wait 4");
        // Looked up only after the quickload, so the transform belongs to the loaded panel.
        Transform panel = GameObject.Find("Solarpanel").transform.Find("Object/solarpanel/panel1");

        Host.Do("point Solarpanel");
        Host.Do("mouse 0 down");
        Host.Do("mouse 0 up");
        Host.Do("wait 30");
        // localEulerAngles reads back in 0 to 360, so 355 here means -5 and 275 below means -85.
        Assert.InRange(panel.localEulerAngles.x, 354f, 356f); // 85 degrees up
        Assert.NotEqual(0f, panel.localEulerAngles.y);
        Host.Do("mouse 0 down");
        Host.Do("mouse 0 up");
        Host.Do("wait 30");
        Assert.InRange(panel.localEulerAngles.x, 274f, 276f); // down to 5
    }

    [Fact]
    public void Two_elevator_stops_a_floor_apart_link_both_ways_and_show_X_without_power()
    {
        Play();
        GameObject lower = Piece("Elevator UP", new Vector3(2f, 1f, 0f));
        GameObject upper = Piece("Elevator", new Vector3(2f, 3f, 0f));
        lower.GetComponent<Elevator>().direction = 1; // as construction sets an "Elevator UP"
        // The station's power: each stop's ItemType hands it to its Buildable, whose change relinks the stops.
        ctrl.StationPower(true);
        Host.Do("wait 0.1");
        // Each stop names the other as Elev_lower, so the field links the pair in both directions.
        Assert.Same(upper, lower.GetComponent<Elevator>().Elev_lower);
        Assert.Same(lower, upper.GetComponent<Elevator>().Elev_lower);
        Assert.Equal("UP", Text(lower));
        Assert.Equal("DOWN", Text(upper));
        Assert.True(Arrow(lower) && Arrow(upper));

        // The player steps on the lower stop: it is handed to the player.
        ctrl.PlayerObj.transform.position = new Vector3(2f, 1.2f, 0f);
        Host.Do("wait 0.2");
        // nearestElevator is private and is read by reflection.
        Assert.Same(lower.GetComponent<Elevator>(), typeof(sp_ctrl).GetField("nearestElevator", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ctrl));

        // Only the lower stop loses power. It shows X and hides its arrow, while the upper stop
        // keeps DOWN.
        lower.GetComponent<ItemType>().PowerOn = false;
        Host.Do("wait 0.1");
        Assert.Equal("X", Text(lower));
        Assert.False(Arrow(lower));
        Assert.Equal("DOWN", Text(upper));
    }

    [Fact]
    public void A_bed_adds_1_to_the_cash_every_10_seconds()
    {
        Play();
        // The Bed is put down through PlaceObject on the scene's PlacementTest object.
        GameObject.Find("PlacementTest").GetComponent<Placement>().PlaceObject(-1, "Bed", new Vector3(2f, 0.96f, 2f), 0f, 0);
        int cash = ctrl.PlayerCash;
        // 9.9 s and then 0.2 s bracket the 10 s period: no change before it, one more after it,
        // and two after another 10 s.
        Host.Do("wait 9.9");
        Assert.Equal(cash, ctrl.PlayerCash);
        Host.Do("wait 0.2");
        Assert.Equal(cash + 1, ctrl.PlayerCash);
        Assert.Contains("Canvas/GUI/Cash/Text: " + (cash + 1) + " c", Host.Screen());
        Host.Do("wait 10");
        Assert.Equal(cash + 2, ctrl.PlayerCash);
    }

    [Fact]
    public void The_airlock_pumps_the_air_of_the_cell_in_front_into_a_docked_canister_then_opens()
    {
        Play();
        GameObject go = Piece("Airlock", new Vector3(0f, 1f, 2f));
        var canister = EngineHost.Placeholder("Canister").AddComponent<ItemType>();
        canister.Item = "Canister";
        // Room for 10, marked as docked. The 3 units pumped below fit inside that room.
        canister.Properties = new ItemProperties { MaxAirPressure = 10, InDock = 2 };
        Host.Do("wait 0.02");
        go.GetComponent<ItemType>().PowerOn = true; // as StationPower would
        // Cell indices of the airlock at (0, 2). For example, with a size of 20, x is 10 and z is
        // 12. The front cell is then z - 1 = 11, and the cell behind is z + 1 = 13.
        int x = ctrl.StructuresSize / 2, z = 2 + ctrl.StructuresSize / 2;
        // The air between cells stands still (as while the computer is open), so only the pump moves it.
        ctrl.ControlEnabled = false;
        ctrl.AirPressure[x, 1, z - 1] = 3;
        ctrl.AirPressure[x, 1, z + 1] = 5;

        // The player uses the airlock, as a press of the use key does.
        ctrl.PlayerObj.transform.position = go.transform.Find("interact").position;
        Assert.Equal(1, go.GetComponent<ItemType>().Interact());
        Door door = go.GetComponent<Door>();
        Assert.True(door.suckAir > 0);
        Host.Do("wait 0.7");
        // The 3 units in front are moved into the canister and the 5 behind stay, so only the
        // front cell is pumped.
        Assert.Equal(0, ctrl.AirPressure[x, 1, z - 1]);
        Assert.Equal(5, ctrl.AirPressure[x, 1, z + 1]);
        Assert.Equal(3, canister.Properties.AirPressure);

        // The cell is empty: pumping stops and the door opens.
        Host.Do("wait 1.5");
        Assert.Equal(0f, door.suckAir);
        Assert.Equal(1f, door.state);
    }

    [Fact]
    public void An_airlock_turned_a_quarter_turn_that_reads_back_a_hair_off_pumps_the_cell_in_front()
    {
        Play();
        // Rotated 89.99999 degrees, which does not read back as exactly 90, as asserted below.
        // After a quarter turn the cell in front is x - 1 at the same z, and it is still pumped
        // empty.
        GameObject go = Piece("Airlock", new Vector3(0f, 1f, 2f), 89.99999f);
        Host.Do("wait 0.02");
        go.GetComponent<ItemType>().PowerOn = true;
        int x = ctrl.StructuresSize / 2, z = 2 + ctrl.StructuresSize / 2;
        ctrl.ControlEnabled = false;
        ctrl.AirPressure[x - 1, 1, z] = 3;
        ctrl.PlayerObj.transform.position = go.transform.Find("interact").position;
        go.GetComponent<ItemType>().Interact();
        Host.Do("wait 0.5");
        Assert.NotEqual(90f, go.transform.eulerAngles.y);
        Assert.Equal(0, ctrl.AirPressure[x - 1, 1, z]);
        Assert.True(go.GetComponent<Door>().suckAir > 0);
    }
}
