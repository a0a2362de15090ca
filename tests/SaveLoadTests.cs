/*
 * Drives the game through Host, which takes text commands such as ui callbacks, keys, waits and
 * typed text, and reports the screen and log, to check saving and loading end to end. Each test
 * starts from Title, which empties the static inventory slots and starts the game on a fresh
 * temporary folder; most then go on through NewGame into the bundled scenario. A save is made
 * through the escape menu (SaveAs) or the quicksave key, the live state is changed, and a load
 * must bring the saved state back. The tests read shared static state such as sp_ctrl.CTRL,
 * Placement.Rooms and Inventory.iData, so each check depends on the order of the Host calls before
 * it.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class SaveLoadTests
{
    // The game at its title, saving into a fresh folder.
    static string Title()
    {
        // Path.GetRandomFileName gives each test its own folder, so a save left by another test
        // never appears in this one's load list or continue button.
        string dir = Path.Combine(Path.GetTempPath(), "saveload-" + Path.GetRandomFileName());
        Host.Log.Clear();
        // The slots are static, as in one run of the game: a slot left by another test would
        // point at an object its scene took away.
        for (int i = 0; i < Inventory.iData.Length; i++) Inventory.iData[i] = new Inventory.iDatas();
        // The slots are reset before Host.Start, so the game that starts here begins with no items
        // left by another test.
        Host.Start(dir);
        return dir;
    }

    // From the title: a new game, the intro skipped with a key, the bundled scenario loaded.
    internal static string NewGame()
    {
        string dir = Title();
        // The waits step game time: 4 lets the intro appear, Space skips it, and 10 covers the
        // scenario's load before a test checks Globals.playing.
        Host.Do("ui Control sp_ctrl.ChangeOnGUI EscapePrompt/bg/buttons/newgame");
        Host.Do("wait 4");
        Host.Do("key Space");
        Host.Do("wait 10");
        return dir;
    }

    // The title asks the web for a version, which fails offline.
    static void NoErrors() { Assert.DoesNotContain(Host.Log, line => line.StartsWith("Error") && !line.Contains("version.php")); }

    /// <summary>
    /// Transform.Find from Canvas also reaches inactive children, unlike GameObject.Find, so a
    /// hidden panel gives false here instead of a null reference.
    /// </summary>
    static bool Shown(string path) { return GameObject.Find("Canvas").transform.Find(path).gameObject.activeInHierarchy; }

    /// <summary>
    /// Opens the escape menu and its save page, types the name, and presses the save button. When
    /// the name already exists, the overwrite prompt appears instead and the file stays as it was,
    /// as the next test shows.
    /// </summary>
    static void SaveAs(string name)
    {
        Host.Do("key Escape");
        Host.Do("ui Control sp_ctrl.ChangeOnGUI EscapePrompt/bg/buttons/savegame");
        Host.Do("text EscapePrompt/saveload/save_name " + name);
        Host.Do("ui Control sp_ctrl.SaveLoadSelected EscapePrompt/saveload/saveload_do");
    }

    [Fact]
    public void New_game_shows_the_intro_and_ends_in_the_scenario_with_play_on()
    {
        Title();
        Host.Do("ui Control sp_ctrl.ChangeOnGUI EscapePrompt/bg/buttons/newgame");
        Host.Do("wait 4");
        // The intro text is checked before Space skips it: 4 seconds after new game it must be on
        // the black screen.
        Assert.Contains("Canvas/Black/info: A földi delegáció", Host.Screen());
        Host.Do("key Space");
        Host.Do("wait 10");

        Assert.True(Globals.playing);
        Assert.False(sp_ctrl.CTRL.LevelLoading);
        Assert.Equal(5000, sp_ctrl.CTRL.PlayerCash);
        // Room 1001 is found by id through GetRoomIndex, and its content list must hold the
        // scenario's Bed.
        int room = Placement.GetRoomIndex(1001);
        Assert.Contains(Placement.Rooms[room].content, go => go.name == "Bed");
        Assert.DoesNotContain("An error occurred while loading", Host.Screen());
        NoErrors();
    }

    [Fact]
    public void Save_by_name_writes_the_file_and_the_same_name_asks_to_overwrite()
    {
        string dir = NewGame();
        // The dialog offers the name of the scenario's file that the new game loaded.
        Host.Do("key Escape");
        Host.Do("ui Control sp_ctrl.ChangeOnGUI EscapePrompt/bg/buttons/savegame");
        Assert.Equal("scene_01", GameObject.Find("Canvas/EscapePrompt/saveload/save_name").GetComponent<TMPro.TMP_InputField>().text);
        Assert.True(GameObject.Find("Canvas/EscapePrompt/saveload/saveload_do").GetComponent<UnityEngine.UI.Button>().interactable);
        // Escape closes the save page, so SaveAs can open it again from the menu.
        Host.Do("key Escape");
        SaveAs("mygame");
        string file = Path.Combine(dir, "mygame.txt");
        string text = File.ReadAllText(file);
        Assert.Contains("Cash:" + sp_ctrl.CTRL.PlayerCash, text); // the scenario's bed has earned since the start
        Assert.Contains("<ROOM id=1001", text);
        // The full path of the last save is kept in PlayerPrefs under latestsave.
        Assert.Equal(file, PlayerPrefs.GetString("latestsave"));

        // Cash changes before the second save under the same name, so the test can tell whether
        // the file was rewritten. The file must keep the old text until overwrite_ok is pressed,
        // and hold Cash:777 after it.
        sp_ctrl.CTRL.PlayerCash = 777;
        SaveAs("mygame");
        Assert.True(Shown("EscapePrompt/saveload/overwrite"));
        Assert.Equal(text, File.ReadAllText(file));
        Host.Do("ui Control sp_ctrl.SaveLoadSelected EscapePrompt/saveload/overwrite/overwrite_ok");
        Assert.Contains("Cash:777", File.ReadAllText(file));
        NoErrors();
    }

    [Fact]
    public void Quicksave_then_quickload_brings_back_cash_time_and_station_config()
    {
        NewGame();
        sp_ctrl sp = sp_ctrl.CTRL;
        sp.PlayerCash = 1234;
        sp.Gametime_h = 15;
        sp_ctrl.StationConfig.unit_limit = 9;
        sp.SwitchSpotlight(true);
        Inventory.iData[0] = new Inventory.iDatas { name = "Crystal", amount = 3.4f, item = Resources.Load("New/Crystal") as GameObject };
        Host.Do("key F5");

        // These values change after F5, so only the load can bring back 1234, 15 and 9.
        sp.PlayerCash = 1; sp.Gametime_h = 2; sp_ctrl.StationConfig.unit_limit = 1;
        // Game time runs past the quicksave before F9 asks for the quickload, and the load gets 3
        // more seconds before the checks.
        Host.Do("wait 3.5");
        Host.Do("key F9");
        Host.Do("wait 3");

        // CTRL is read again because the earlier reference was taken before the load.
        sp = sp_ctrl.CTRL;
        Assert.True(Globals.playing);
        Assert.Equal(1234, sp.PlayerCash);
        Assert.Equal(15, sp.Gametime_h);
        Assert.Equal(9, sp_ctrl.StationConfig.unit_limit);
        Assert.True(sp.Flashlight);
        Assert.Equal(3, Inventory.iData[0].amount);
        Assert.Equal(-1f, Inventory.iData[0].battery);
        NoErrors();
    }

    [Fact]
    public void After_a_restart_the_title_offers_to_continue_the_quicksave()
    {
        string dir = NewGame();
        sp_ctrl.CTRL.PlayerCash = 1234;
        Host.Do("key F5");
        // The save belongs to its data folder: a start on another offers none.
        Host.Start(StartTests.NewDataDir());
        Assert.False(Shown("EscapePrompt/bg/bg_continue"));
        // A restart on the first folder shows the continue button again, and continuing loads the
        // quicksave with its 1234 cash.
        Host.Start(dir);
        Assert.True(Shown("EscapePrompt/bg/bg_continue"));
        Host.Do("ui Control sp_ctrl.ChangeOnGUI EscapePrompt/bg/bg_continue/continuegame");
        Host.Do("wait 3");
        Assert.True(Globals.playing);
        Assert.Equal(1234, sp_ctrl.CTRL.PlayerCash);
    }

    [Fact]
    public void A_quickload_puts_back_the_docked_pod_and_the_switch_the_station_stays_powered_or_unpowered()
    {
        NewGame();
        // Game.Powered docks a pod and uses the switch, so the station is powered when the
        // quicksave is taken.
        Game.Powered();
        Host.Do("key F5");
        Host.Do("wait 3.5");
        Host.Do("key F9");
        Host.Do("wait 10"); // past a refresh of the power data, which turns off a station with no pod docked
        Assert.Equal(2, GameObject.Find("EnergyPod").GetComponent<ItemType>().Properties.InDock);
        Assert.True(sp_ctrl.CTRL.PowerGrid);
        // Switched off, it stays off.
        Game.UseSwitch(GameObject.Find("PowerSwitch"));
        Assert.False(sp_ctrl.CTRL.PowerGrid);
        Host.Do("key F5");
        Host.Do("wait 3.5");
        Host.Do("key F9");
        Host.Do("wait 10");
        Assert.False(sp_ctrl.CTRL.PowerGrid);
        NoErrors();
    }

    [Fact]
    public void A_saved_room_with_an_object_comes_back_from_the_load_list()
    {
        NewGame();
        Placement placement = GameObject.Find("PlacementTest").GetComponent<Placement>();
        // PlaceObject takes the room index, the prefab name, a position, a 90 degree turn and a
        // final 0.
        placement.PlaceObject(Placement.GetRoomIndex(1001), "Bed", new Vector3(2, 0.96f, 2), 90, 0);
        SaveAs("base");

        Host.Do("key Escape");
        Host.Do("ui Control sp_ctrl.ChangeOnGUI EscapePrompt/bg/buttons/loadgame");
        // The fresh folder holds only the base save, so the list's file entry is that save.
        Host.Do("ui Control sp_ctrl.SaveLoadSelected EscapePrompt/saveload/files/file");
        Host.Do("ui Control sp_ctrl.SaveLoadSelected EscapePrompt/saveload/files/file");
        Host.Do("wait 3");

        Assert.True(Globals.playing);
        // NotSame shows that the Placement was replaced, so the bed found below did not come from
        // the object placed before the save.
        Assert.NotSame(placement, GameObject.Find("PlacementTest").GetComponent<Placement>());
        Placement.RoomsData room = Placement.Rooms[Placement.GetRoomIndex(1001)];
        // A Progress of 100 and a Door in content show that the room itself came back, not just
        // the bed.
        Assert.Equal(100, room.Progress);
        GameObject bed = room.content.Find(go => go.name == "Bed" && go.transform.position == new Vector3(2, 0.96f, 2));
        Assert.NotNull(bed);
        // The angle read back is a float near 90, so it is rounded before the compare.
        Assert.Equal(90, Mathf.RoundToInt(bed.transform.eulerAngles.y));
        Assert.Contains(room.content, go => go.name == "Door");
        NoErrors();
    }
}
