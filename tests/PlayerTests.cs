/*
 * Tests the player's own controls and the developer console in the running game: walking, the
 * jetpack, the flashlight, carrying and selling, the tools, the elevator and console commands.
 * Private fields of sp_ctrl are read by reflection through Get, on the instance in sp_ctrl.CTRL.
 * Title starts a fresh game at its title screen with a new data directory, where console commands
 * can be typed before Close hands control to the player; Play does both. The outline colour of the
 * command line shows whether a command was accepted.
 */
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PlayerTests
{
    static sp_ctrl Ctrl { get { return sp_ctrl.CTRL; } }
    /// <summary>
    /// Searches public and non-public instance fields, so any sp_ctrl field can be read by name. T
    /// must match the field's type, or the cast throws.
    /// </summary>
    static T Get<T>(string field) { return (T)typeof(sp_ctrl).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Ctrl); }
    static GameObject CommandLine { get { return GameObject.Find("Canvas/EscapePrompt/commandline"); } }
    static bool Lamp { get { return Ctrl.PlayerObj.transform.Find("Headlight_on").gameObject.activeSelf; } }
    /// <summary>
    /// Green after an accepted command, red after a refused one, then back to white at 0.1 alpha.
    /// </summary>
    static Color Blink { get { return CommandLine.GetComponent<Outline>().effectColor; } }

    /// <summary>
    /// Any logged line that contains Exception counts, whatever its level.
    /// </summary>
    static string[] Errors { get { return Host.Log.Where(l => l.Contains("Exception")).ToArray(); } }

    // The title, as the scene starts: the console is open to the player here.
    static void Title() { Host.Start(StartTests.NewDataDir()); }

    // Closes the title as its "no" button does: time runs and the player has control.
    static void Close() { Host.Do("ui Control sp_ctrl.ChangeOnGUI EscapePrompt/bg/exit_no"); }
    static void Play() { Title(); Close(); }

    // The cursor on the item and the button held: the player picks it up.
    static void PickUp(string item)
    {
        Host.Do("point " + item);
        Host.Do("mouse 0 down");
        // The button is held for 1.1 s.
        Host.Do("wait 1.1");
        Host.Do("mouse 0 up");
    }

    // Return opens the console line, the command is typed, Return submits it.
    static void Console(string command)
    {
        Host.Do("key Return");
        Host.Do("text EscapePrompt/commandline " + command);
        Host.Do("key Return");
    }

    // A Window piece, finished as a construction leaves it, or (state 0) just placed.
    static Buildable Window(float state = 1f)
    {
        var bb = Game.Piece("Window", new Vector3(0f, 1f, 0.5f)).GetComponent<Buildable>();
        // State is set on the Properties before the short wait: 1 for finished, 0 for just placed.
        bb.Properties.State = state;
        Host.Do("wait 0.02");
        return bb;
    }

    /// <summary>
    /// The left shutter sits under the first child of Object. The meteor test reads its x scale as
    /// 1 when open and above 6 when shut.
    /// </summary>
    static GameObject Shutter(Buildable window) { return window.transform.Find("Object").GetChild(0).Find("shutter_left").gameObject; }

    [Fact]
    public void WASD_moves_the_player_and_the_jetpack_spends_its_energy()
    {
        Play();
        Vector3 start = Ctrl.PlayerObj.transform.position;
        Host.Do("hold W");
        Host.Do("hold D");
        Host.Do("hold LeftShift");
        Host.Do("wait 2");
        Host.Do("release W");
        Host.Do("release D");
        Host.Do("release LeftShift");
        Vector3 moved = Ctrl.PlayerObj.transform.position - start;
        // Both axes must move more than 1 after 2 s of W and D held together with LeftShift.
        Assert.True(moved.z > 1f && moved.x > 1f, "moved " + moved);
        // No floor below in the empty scene, so the jetpack carries the player.
        Assert.True(Ctrl.JetPackOn);
        // After 2 s of flight the JetPackEnergy field reads between 0.7 and 0.85.
        Assert.InRange(Get<float>("JetPackEnergy"), 0.7f, 0.85f);
        Host.Do("wait 1");
        // A second after release, playerAccZ is back to 0.
        Assert.Equal(0f, Get<float>("playerAccZ"));
        Assert.Empty(Errors);
    }

    [Fact]
    public void The_jetpack_runs_low_and_the_player_slows_while_flying_on()
    {
        Play();
        Host.Do("hold W");
        Host.Do("hold LeftShift");
        Host.Do("wait 12");
        // After 12 s of flight the energy is near 0, while JetPackOn stays true.
        Assert.InRange(Get<float>("JetPackEnergy"), 0f, 0.02f);
        Assert.True(Ctrl.JetPackOn);
        float z = Ctrl.PlayerObj.transform.position.z;
        Host.Do("wait 1");
        float speed = Ctrl.PlayerObj.transform.position.z - z;
        // The distance covered in 1 s must lie above 0.1 and below 0.5 * 2.4 * 0.99, about 1.19.
        Assert.InRange(speed, 0.1f, 0.5f * 2.4f * 0.99f);
    }

    // In a game both the controller and the astronaut read L: the lamp shown is the one saved.
    [Fact]
    public void L_switches_the_flashlight_a_quickload_keeps_it_and_scroll_zooms_the_camera()
    {
        SaveLoadTests.NewGame();
        Assert.False(Ctrl.Flashlight || Lamp);
        Host.Do("key L");
        Assert.True(Ctrl.Flashlight && Lamp);
        Host.Do("key L");
        Assert.False(Ctrl.Flashlight || Lamp);
        // A third press turns the lamp on just before the quicksave, so the loaded game must show
        // it on.
        Host.Do("key L");
        Host.Do("key F5");
        Host.Do("wait 3.5");
        Host.Do("key F9");
        Host.Do("wait 4");
        Assert.True(Ctrl.Flashlight && Lamp);
        EngineHost.Scroll(1f);
        // Twenty more scroll steps, each followed by a frame, take CamY to 3.
        for (int i = 0; i < 20; i++) { EngineHost.Scroll(1f); EngineHost.Step(); }
        Assert.Equal(3f, Get<float>("CamY"));
    }

    // Keys are read once a frame: at gamespeed 2 one PageUp lifts the jetpack one level, one L
    // switches the light on.
    [Fact]
    public void At_gamespeed_2_one_PageUp_lifts_the_jetpack_one_level_and_one_L_switches_the_light()
    {
        Play();
        // With LeftControl held, two PageUp presses change the game speed to 2 instead of the
        // level.
        Host.Do("hold LeftControl");
        Host.Do("key PageUp");
        Host.Do("key PageUp");
        Host.Do("release LeftControl");
        Assert.Equal(2f, Time.timeScale);
        float level = sp_ctrl.onLevel;
        Host.Do("key PageUp");
        Host.Do("key L");
        Assert.Equal(level + 1f, sp_ctrl.onLevel);
        Assert.True(Ctrl.Flashlight);
    }

    [Fact]
    public void In_a_new_game_W_walks_along_plus_z()
    {
        SaveLoadTests.NewGame();
        Vector3 start = Ctrl.PlayerObj.transform.position;
        Host.Do("hold W");
        Host.Do("wait 0.5");
        Host.Do("release W");
        Vector3 moved = Ctrl.PlayerObj.transform.position - start;
        // Moves more than 0.5 along z, while x stays within 0.01.
        Assert.True(moved.z > 0.5f && Mathf.Abs(moved.x) < 0.01f, "moved " + moved);
    }

    // The room's Bed stands on the player's level, so a level change (freecam and back) leaves it
    // shown.
    [Fact]
    public void The_new_games_Bed_stays_shown_after_freecam()
    {
        SaveLoadTests.NewGame();
        Game.Console("freecam");
        Game.Console("freecam");
        // A hidden piece is drawn on layer 10.
        Assert.Equal(0, GameObject.Find("Bed").layer);
    }

    [Fact]
    public void A_carried_item_is_dropped_with_the_right_button_and_sold()
    {
        Title();
        // The item is added while the title is open, where the console works, and control is
        // handed over only afterwards.
        Console("additem Crystal");
        Close();
        GameObject crystal = GameObject.Find("Crystal");
        // Mined out of its rock with the button held, then picked up.
        Host.Do("point Crystal");
        Host.Do("mouse 0 down");
        Host.Do("wait 4");
        Host.Do("mouse 0 up");
        PickUp("Crystal");
        Assert.Equal(crystal, Get<GameObject>("CarryItem"));
        Host.Do("wait 0.6");
        Host.Do("mouse 1 down");
        Host.Do("mouse 1 up");
        Assert.Null(Get<GameObject>("CarryItem"));
        Assert.False(Get<bool>("OnCarry"));

        // Put down again over a Sellbox in front of the player, a mined crystal is sold.
        Host.Do("wait 1");
        PickUp("Crystal");
        var box = (GameObject)Object.Instantiate(Resources.Load("Sellbox"));
        box.name = "Sellbox";
        // The Sellbox is put one unit in front of the player and 0.2 lower, under where the
        // carried crystal is put down.
        box.transform.position = Ctrl.PlayerObj.transform.position + Ctrl.PlayerObj.transform.forward - new Vector3(0f, 0.2f, 0f);
        Host.Do("wait 0.6");
        Host.Do("mouse 1 down");
        Host.Do("mouse 1 up");
        Host.Do("wait 0.1");
        Assert.True(crystal == null);
        // Selling the mined crystal brings the cash to exactly 500.
        Assert.Equal(500, Ctrl.PlayerCash);
        Assert.Contains("Canvas/GUI/Cash/Text: 500 c", Host.Do("screen"));
    }

    [Fact]
    public void The_detector_pings_when_the_button_is_held()
    {
        Title();
        Console("additem detector");
        // On a floor, where the jetpack stays off.
        Game.Piece("Floor", new Vector3(0f, -1f, 0f));
        Close();
        PickUp("Detector");
        Assert.False(Ctrl.JetPackOn);
        Host.Do("mouse 0 down");
        Host.Do("wait 1.1");
        Host.Do("mouse 0 up");
        Assert.NotNull(GameObject.Find("signal_mark"));
    }

    [Fact]
    public void A_blueprint_picked_up_is_read_out_by_John_and_gone()
    {
        Title();
        Console("additem Blueprint");
        Close();
        PickUp("Blueprint");
        Assert.Contains("You found a blueprint!", Host.Do("screen"));
        Host.Do("wait 1.1");
        // The dialogue option on btn_1 is chosen through ComSat.SelectOption.
        Host.Do("ui Canvas/Com ComSat.SelectOption Com/dialogue/options/btn_1");
        Assert.Contains("Now, you can build new structures!", Host.Do("screen"));
        Assert.Null(GameObject.Find("Blueprint"));
    }

    [Fact]
    public void A_hit_stone_makes_a_buildable_leak_until_the_torch_repairs_it()
    {
        Title();
        Console("additem renovator");
        Close();
        Buildable window = Window();
        GameObject stone = Object.Instantiate(Resources.Load("Microstone")) as GameObject;
        // The stand-in never collides: the collision message is sent as the engine would.
        var hit = new Collision { collider = window.gameObject.AddComponent<BoxCollider>() };
        hit.contacts = new[] { new ContactPoint { point = window.transform.position, normal = new Vector3(0f, 0f, -1f) } };
        // OnCollisionEnter is private, so it is invoked by reflection with the Collision built
        // above.
        typeof(Microstone).GetMethod("OnCollisionEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(stone.GetComponent<Microstone>(), new object[] { hit });
        Host.Do("wait 0.1");
        Assert.Equal(1f, window.Damage);
        Assert.Contains(window.gameObject, Ctrl.LeakingObjects);
        Assert.NotNull(window.transform.Find("GasLeak"));
        // Unity's bool conversion is false for a destroyed object, so the stone is gone after the
        // hit.
        Assert.False(stone);
        Assert.Contains("Canvas/CoInfo/Text:", Host.Do("screen"));

        // The torch in hand, the button held next to the pane: it is repaired.
        PickUp("Renovator");
        // z -0.2 puts the player beside the window, which stands at z 0.5.
        Ctrl.PlayerObj.transform.position = new Vector3(0f, 1f, -0.2f);
        Host.Do("mouse 0 down");
        Host.Do("wait 5");
        Host.Do("mouse 0 up");
        Assert.Equal(0f, window.Damage);
        Assert.DoesNotContain(window.gameObject, Ctrl.LeakingObjects);
    }

    [Fact]
    public void The_torch_builds_an_unfinished_piece()
    {
        Title();
        Console("additem renovator");
        Close();
        Buildable window = Window(0f);
        PickUp("Renovator");
        Ctrl.PlayerObj.transform.position = new Vector3(0f, 1f, -0.2f);
        Host.Do("mouse 0 down");
        Host.Do("wait 0.5");
        // After 0.5 s the piece is part built, between 0.2 and 0.7. One more second brings it to
        // 1.
        Assert.InRange(window.Properties.State, 0.2f, 0.7f);
        Host.Do("wait 1");
        Host.Do("mouse 0 up");
        Assert.Equal(1f, window.Properties.State);
    }

    [Fact]
    public void E_rides_the_elevator_up_from_its_stand_point_and_back()
    {
        Game.Play();
        // Two stops a floor apart, each on its floor, linked by the station's power.
        Game.Piece("Floor", new Vector3(2f, 0f, 0f));
        GameObject upper = Game.Piece("Floor", new Vector3(2f, 2f, 0f));
        Game.Piece("Elevator UP", new Vector3(2f, 1f, 0f));
        Game.Piece("Elevator", new Vector3(2f, 3f, 0f));
        Ctrl.StationPower(true);
        Ctrl.PlayerObj.transform.position = new Vector3(2f, 1f, 0f);
        // On the stop's floor, the jetpack off, the levels shown for its level (the upper floor hidden below 3).
        void At(float level)
        {
            Assert.InRange(Ctrl.PlayerObj.transform.position.y, level - 0.1f, level + 0.1f);
            Assert.False(Ctrl.JetPackOn);
            Assert.Equal(level, sp_ctrl.onLevel);
            Assert.Equal(level < 3f ? 10 : 0, upper.transform.Find("hidden").gameObject.layer);
        }
        Host.Do("wait 0.2");
        // Holding E boards the lift: inElevator turns true, and the player's Rigidbody is
        // kinematic while riding.
        Host.Do("hold E");
        Assert.True(Get<bool>("inElevator"));
        Assert.True(Ctrl.PlayerObj.GetComponent<Rigidbody>().isKinematic);
        Host.Do("release E");
        Host.Do("wait 2.5");
        At(3f);
        // A single press of E at the top rides back down to level 1.
        Host.Do("key E");
        Host.Do("wait 2.5");
        At(1f);
        Assert.Empty(Errors);
    }

    [Fact]
    public void Addcash_adds_to_the_cash_and_0_is_refused()
    {
        Title();
        Console("addcash 100");
        Assert.Equal(100, Ctrl.PlayerCash);
        Assert.Equal(Color.green, Blink);
        Assert.Contains("Canvas/GUI/Cash/Text: 100 c", Host.Do("screen"));
        // 0 is refused: the cash stays at 100 and the line blinks red. After 0.6 s the outline is
        // white at 0.1 alpha.
        Console("addcash 0");
        Assert.Equal(100, Ctrl.PlayerCash);
        Assert.Equal(Color.red, Blink);
        Host.Do("wait 0.6");
        Assert.Equal(new Color(1f, 1f, 1f, 0.1f), Blink);
    }

    [Fact]
    public void Tab_completes_a_command_and_UpArrow_recalls_the_last()
    {
        Title();
        Host.Do("key Return");
        Host.Do("text EscapePrompt/commandline spawn w");
        // Tab completes spawn w to spawn worker. After Return, UpArrow recalls that same command,
        // and a second Return runs it again, adding one unit.
        Host.Do("key Tab");
        Assert.Equal("spawn worker", CommandLine.GetComponent<TMP_InputField>().text);
        Host.Do("key Return");
        Host.Do("key UpArrow");
        Assert.Equal("spawn worker", CommandLine.GetComponent<TMP_InputField>().text);
        int units = sp_ctrl.Global_Units.Count;
        Host.Do("key Return");
        Assert.Equal(units + 1, sp_ctrl.Global_Units.Count);
    }

    [Fact]
    public void Timeset_25_70_clamps_to_23_59()
    {
        Title();
        // Hour 25 and minute 70 are clamped to 23 and 59, and the command still counts as
        // accepted.
        Console("timeset 25 70");
        Assert.Equal(23, Ctrl.Gametime_h);
        Assert.Equal(59, Ctrl.Gametime_m);
        Assert.Equal(Color.green, Blink);
    }

    [Fact]
    public void Spawn_worker_adds_a_unit()
    {
        Title();
        int units = sp_ctrl.Global_Units.Count;
        Console("spawn worker");
        Assert.Equal(units + 1, sp_ctrl.Global_Units.Count);
        Assert.Equal(NPC.NPC_Types.Worker, sp_ctrl.Global_Units[units].GetComponent<NPC>().NPC_Type);
        // spawn alien is refused: the unit count stays at one more than at the start.
        Console("spawn alien");
        Assert.Equal(units + 1, sp_ctrl.Global_Units.Count);
        Assert.Equal(Color.red, Blink);
        Assert.Empty(Errors);
    }

    [Fact]
    public void A_wrong_command_blinks_red_and_freecam_green()
    {
        Title();
        Console("fly me to the moon");
        Assert.Equal(Color.red, Blink);
        Console("freecam");
        Assert.True(sp_ctrl.FreeCamMode);
        Assert.Equal(Color.green, Blink);
        Console("freecam");
        Assert.False(sp_ctrl.FreeCamMode);
        // After freecam is left, the Freeze object under the moon light is active.
        Assert.True(GameObject.Find("Lighting/Moon/Freeze").activeSelf);
        Assert.Empty(Errors);
    }

    [Fact]
    public void A_meteor_shower_closes_the_window_shutters_and_opens_them_after()
    {
        Title();
        // The alert shows at once. Stones are in the air after 5.1 s, the shutters are shut after
        // 10 s, the shower is over by 16 s, and the shutters are open again by 21 s.
        Console("meteors 5");
        Close();
        Buildable window = Window();
        Assert.Contains("Canvas/News/Alert: !! Meteorzápor !!", Host.Do("screen"));
        Host.Do("wait 5.1");
        Assert.True(Ctrl.MeteorsOnTime);
        Assert.NotNull(GameObject.Find("Microstone"));
        Host.Do("wait 4.9");
        Assert.True(Shutter(window).transform.localScale.x > 6f);
        Host.Do("wait 6");
        Assert.False(Ctrl.MeteorsOnTime);
        Host.Do("wait 5");
        Assert.Equal(1f, Shutter(window).transform.localScale.x);
    }

    [Fact]
    public void With_no_asteroid_one_is_made_that_drifts()
    {
        Play();
        // The scene starts with no asteroid. Within 5 s exactly one appears, with an ID from 1000
        // to 9998. Over the next 5 s its x changes and no second asteroid is made.
        Assert.Empty(sp_ctrl.Global_Asteroids);
        Host.Do("wait 5");
        Assert.Single(sp_ctrl.Global_Asteroids);
        GameObject asteroid = sp_ctrl.Global_Asteroids[0];
        Assert.InRange(asteroid.GetComponent<Asteroid>().ID, 1000, 9998);
        Assert.Contains("Ércekben gazdag aszteroida közeledik", Host.Do("screen"));
        float x = asteroid.transform.position.x;
        Host.Do("wait 5");
        Assert.Single(sp_ctrl.Global_Asteroids);
        Assert.NotEqual(x, asteroid.transform.position.x);
    }
}
