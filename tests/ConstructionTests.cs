/*
 * Drives the construction system by sending keyboard and mouse commands to the running game, then
 * checks the result on screen and in sp_ctrl's own grids. Each test starts a game with Play and
 * places pieces in one of two ways: through the build menu, or directly with Piece and
 * UpdateStructure. It then reads the private Structures and StructureWalls arrays by reflection,
 * and StructureList directly. All three are indexed the same way: x and z are shifted by half of
 * StructuresSize, and y is used as is. Tests that build through the menu first put down a Crate,
 * so the build has material to pay with.
 */
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

public class ConstructionTests
{
    /// <summary>
    /// Set by Play. The grid helpers below read it, so every test calls Play before using them.
    /// </summary>
    sp_ctrl ctrl;

    void Play() { ctrl = Game.PlayOnFloor(); }

    static GameObject Piece(string name, Vector3 pos, float angle) { return Game.Piece(name, pos, angle); }

    // A crate as the load puts one down; its Start adds it to the game's objects.
    GameObject Crate(Vector3 pos)
    {
        // The name is reset because Instantiate appends a clone suffix, and name lookups elsewhere
        // match the plain name. The 0.02 s wait gives Start a frame to run before the crate is
        // used.
        var crate = (GameObject)Object.Instantiate(Resources.Load("MaterialCrate"));
        crate.name = "MaterialCrate";
        crate.transform.position = pos;
        Host.Do("wait 0.02");
        return crate;
    }

    static object Call(string method, params object[] args) { return Game.Call(method, args); }

    // The cursor on the piece's box, and a click.
    static void Click(GameObject piece)
    {
        // Aims at the piece's child named collider rather than at its pivot, so the ray meets the
        // piece's own box.
        Game.Aim(piece.transform.Find("collider").position);
        Host.Do("mouse 0 down");
        Host.Do("wait 0.1");
        Host.Do("mouse 0 up");
    }

    int Structure(Vector3 pos)
    {
        // Structures is private, so it is read by reflection. The index shifts x and z by half of
        // StructuresSize so that world position 0 lands in the middle of the grid. For example,
        // with a size of 20, x = 1 reads index 11. The int casts truncate, so positions are
        // expected to be whole numbers.
        var grid = (int[,,])typeof(sp_ctrl).GetField("Structures", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ctrl);
        return grid[(int)pos.x + ctrl.StructuresSize / 2, (int)pos.y, (int)pos.z + ctrl.StructuresSize / 2];
    }

    string Walls(Vector3 pos)
    {
        // Same indexing as Structure, but over the string grid of wall codes. The tests below
        // expect an empty string once a wall is removed, and S under a slim wall.
        var grid = (string[,,])typeof(sp_ctrl).GetField("StructureWalls", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ctrl);
        return grid[(int)pos.x + ctrl.StructuresSize / 2, (int)pos.y, (int)pos.z + ctrl.StructuresSize / 2];
    }

    bool InCell(GameObject go)
    {
        Vector3 p = go.transform.position;
        // True only when the object is listed in the StructureList of the cell its own position
        // falls in, using the same shifted index.
        return ctrl.StructureList[(int)p.x + ctrl.StructuresSize / 2, (int)p.y, (int)p.z + ctrl.StructuresSize / 2].Contains(go);
    }

    [Fact]
    public void A_click_on_a_free_cell_beside_the_floor_builds_a_floor_the_crates_pay_for()
    {
        Play();
        // The crate beside the start floor supplies the material. The area text is read only after
        // a 3.1 s wait, and the same wait is used again after building.
        GameObject crate = Crate(new Vector3(0f, 1f, -1f));
        Host.Do("wait 3.1");
        Assert.Contains("Canvas/GUI/Structure/Text: 1 m<sup>2</sup>", Host.Screen());

        Host.Do("key C");
        Host.Do("type 0"); // the Structure group
        Host.Do("type 0"); // its Floor
        // Selecting the Floor shows the crate's 20 units of material. After the click the crate
        // holds 18, so one floor costs 2.
        Assert.Contains("Canvas/Buildmenu/Mats/Amount: 20", Host.Screen());
        Assert.Contains("Canvas/Buildmenu/List/row/Content/Text: Window", Host.Screen());
        // Clicks the cell at x 1, z 0, next to the start floor at the origin. The new floor is
        // then looked up at (1, 0, 0) in Global_Objects.
        Game.Click(1f, 0f);

        GameObject built = sp_ctrl.Global_Objects.Find(g => g.name == "Floor" && g.transform.position == new Vector3(1f, 0f, 0f));
        Assert.NotNull(built);
        Assert.True(InCell(built));
        Assert.Equal(1, Structure(built.transform.position));
        Assert.Equal(18, crate.GetComponent<ItemType>().Properties.Materials);
        Host.Do("wait 3.1");
        Assert.Contains("Canvas/GUI/Structure/Text: 2 m<sup>2</sup>", Host.Screen());

        // The same cell again: the grid holds the floor, so it is refused and nothing is paid.
        Host.Do("mouse 0 down");
        Host.Do("mouse 0 up");
        Assert.Contains("Itt már van talaj!", Host.Screen());
        // The material still reads 18, so the refusal comes before any payment.
        Assert.Equal(18, crate.GetComponent<ItemType>().Properties.Materials);

        // The Machines group: the docks for pods and canisters, and the tankers' pipe port.
        Host.Do("key C");
        Host.Do("key C");
        Host.Do("type 2");
        foreach (string piece in new[] { "PowerDock", "AirDock", "PipePort" }) Assert.Contains("Canvas/Buildmenu/List/row/Content/Text: " + piece, Host.Screen());
    }

    [Fact]
    public void A_wall_that_carries_another_is_kept_and_one_that_carries_nothing_is_removed()
    {
        Play();
        GameObject lower = Piece("Wall_slim", new Vector3(0f, 1f, 0f), 0);
        GameObject upper = Piece("Wall_slim", new Vector3(0f, 2f, 0f), 0);
        // Both walls are registered through the private UpdateStructure, reached by name through
        // Call, before demolish mode is entered. The lower wall goes first.
        Call("UpdateStructure", lower, true);
        Call("UpdateStructure", upper, true);
        Host.Do("key Delete");
        Assert.True(sp_ctrl.ConstructionMode && sp_ctrl.Demolish);

        // A click on the lower wall is refused; on the upper one, viewed from its level, removes it.
        Click(lower);
        Assert.Contains("Alátámasztást nem lehet lebontani!", Host.Screen());
        // Unity's overloaded comparison makes a destroyed object equal null, so this holds only
        // while the lower wall still exists.
        Assert.True(lower != null);
        sp_ctrl.onLevel = 2f;
        // The position is saved before the click, because the upper wall's transform can no longer
        // be read once it is destroyed.
        Vector3 top = upper.transform.position;
        Click(upper);
        // Unity destroys objects at the end of a frame, so this extra wait is needed before upper
        // == null can hold.
        Host.Do("wait 0.1");

        Assert.True(upper == null);
        Assert.True(InCell(lower));
        Assert.Equal("", Walls(top));
        Assert.Equal("S", Walls(lower.transform.position));
        // CheckStructure is reached through Call and returns a boxed result, hence the cast to
        // bool.
        Assert.True((bool)Call("CheckStructure", lower));

        // Delete again leaves demolish mode and construction.
        Host.Do("key Delete");
        Assert.False(sp_ctrl.ConstructionMode || sp_ctrl.Demolish);
    }

    // A slim wall with a window, as the slim walls are named.
    GameObject Window(Vector3 pos)
    {
        // Built from a Wall_slim prefab, then renamed on both the GameObject and its Buildable
        // Item, so code that checks either name treats it as a window.
        GameObject window = Piece("Wall_slim", pos, 0);
        window.name = "Window_slim";
        window.GetComponent<Buildable>().Item = "Window_slim";
        return window;
    }

    [Fact]
    public void A_window_wall_that_carries_another_wall_is_kept()
    {
        Play();
        GameObject window = Window(new Vector3(0f, 1f, 0f));
        Call("UpdateStructure", window, true);
        // A plain wall sits directly on the window, one level up. That makes the window a support,
        // and demolishing it is refused just as for a plain wall.
        Call("UpdateStructure", Piece("Wall_slim", new Vector3(0f, 2f, 0f), 0), true);
        Host.Do("key Delete");
        Click(window);
        Assert.Contains("Alátámasztást nem lehet lebontani!", Host.Screen());
        Assert.True(window != null);
    }

    [Fact]
    public void A_window_with_a_roof_on_one_side_lets_the_sun_in_above_the_lowest_quality_only()
    {
        Play();
        Piece("Floor", new Vector3(0f, 1f, -1f), 0); // the roof in front of the window
        // F12 opens the settings, the quality slider is set to 2, and F12 closes them again. The
        // window is only placed after that.
        Host.Do("key F12");
        Host.Do("ui Canvas/Config/Bar/Slider_quality Slider.set_value 2");
        Host.Do("key F12");
        Light sun = Window(new Vector3(0f, 1f, 0f)).transform.Find("Sunshine").GetComponent<Light>();
        Host.Do("wait 0.1");
        Assert.True(sun.enabled);
        // At quality 2 the window's Sunshine light is enabled and turned 180 degrees about y.
        Assert.Equal(180f, sun.transform.localEulerAngles.y);

        Host.Do("key F12");
        Host.Do("ui Canvas/Config/Bar/Slider_quality Slider.set_value 0");
        Host.Do("key F12");
        // A new window goes to x 1 after quality is set to 0, so its light is set up under the new
        // setting.
        sun = Window(new Vector3(1f, 1f, 0f)).transform.Find("Sunshine").GetComponent<Light>();
        Host.Do("wait 0.1");
        Assert.False(sun.enabled);
    }

    [Fact]
    public void A_piece_on_the_edge_of_the_area_or_under_level_1_is_refused_with_a_message()
    {
        Play();
        Crate(new Vector3(0f, 1f, -1f));
        Host.Do("key C");
        Host.Do("type 0"); // Structure
        Host.Do("type 0"); // Floor
        // -StructuresSize / 2 shifts to grid index 0, the edge of the area. For example, a size of
        // 20 gives x -10 and index 0.
        Game.Click(-ctrl.StructuresSize / 2, 0f);
        Assert.Contains("Csak az engedélyezett területen belül építhetsz!", Host.Screen());

        // A window on level 0, where a player loaded standing under level 1 aims.
        sp_ctrl.onLevel = 0f;
        Host.Do("type 1"); // Window
        Game.Aim(new Vector3(2f, 0f, 0f));
        Host.Do("mouse 0 down");
        Host.Do("mouse 0 up");
        Assert.Contains("Kész talaj szükséges!", Host.Screen());
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    [Fact]
    public void A_floor_takes_the_zone_type_and_its_material()
    {
        Play();
        // The first entry of Global_Objects is taken as the floor the game starts on.
        GameObject floor = sp_ctrl.Global_Objects[0];
        Host.Do("key Z");
        Host.Do("type 1"); // Storage
        // Storage is entry 1 in the zone menu and sets ZoneType 2. The floor's material then comes
        // from index 1 of the zone material arrays, one below the type.
        Assert.Equal(2, ctrl.ZoneType);

        Click(floor);
        Assert.Equal(2, floor.GetComponent<Buildable>().ZoneType);
        Assert.Same(ctrl.ZoneMat_B[1], floor.transform.Find("zone").GetComponent<Renderer>().sharedMaterial);

        // Pressing Z again leaves zone mode. The floor's zone renderer switches from the B array
        // to the A array at the same index, and its pathblocker child is active.
        Host.Do("key Z");
        Assert.Same(ctrl.ZoneMat_A[1], floor.transform.Find("zone").GetComponent<Renderer>().sharedMaterial);
        Assert.True(floor.transform.Find("zone/pathblocker").gameObject.activeSelf);
    }

    [Fact]
    public void Objects_above_the_viewed_level_hide_and_show_again()
    {
        Play();
        // Crate, wall and door all stand at y 3, above the level that is viewed once freecam is
        // switched off.
        GameObject crate = Crate(new Vector3(1f, 3f, 0f));
        GameObject wall = Piece("Wall_slim", new Vector3(0f, 3f, 0f), 0);
        GameObject door = Piece("Door_slim", new Vector3(0f, 3f, 0f), 180);
        Host.Do("wait 0.1");
        Renderer wallObject = wall.transform.Find("Object").GetComponent<Renderer>();

        // Layer 10 is where hidden objects are drawn. With freecam on, the crate is not on it;
        // with freecam off, pieces above the viewed level move to it.
        Console("freecam"); // on: everything shows
        Assert.NotEqual(10, crate.layer);
        Console("freecam"); // off: level 1 is viewed
        Assert.Equal(10, crate.layer);
        // The hidden wall still casts shadows but is not drawn itself. The door at the same spot
        // is never put on layer 10.
        Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.ShadowsOnly, wallObject.shadowCastingMode);
        Assert.NotEqual(10, door.transform.Find("Object").gameObject.layer);

        // Up two levels with PageUp, in the air off the floor so that the jetpack is on.
        ctrl.PlayerObj.transform.position = new Vector3(3f, 1.2f, 3f);
        // Two PageUp presses take the viewed level from 1 to 3, the height of the pieces. The
        // crate is then shown again and the wall casts shadows normally.
        Host.Do("key PageUp");
        Host.Do("key PageUp");
        Assert.Equal(3f, sp_ctrl.onLevel);
        Assert.NotEqual(10, crate.layer);
        Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.On, wallObject.shadowCastingMode);
    }

    static void Console(string command) { Game.Console(command); }

    /// <summary>
    /// Opens the build menu with C, picks the group by its typed number and the group's first
    /// piece, clicks the cell at x, z, then closes the menu with a second C.
    /// </summary>
    static void Build(string group, float x, float z)
    {
        Host.Do("key C");
        Host.Do("type " + group);
        Host.Do("type 0");
        Game.Click(x, z);
        Host.Do("key C");
    }

    [Fact]
    public void On_level_2_a_floor_is_built_over_a_level_1_floor()
    {
        Play();
        Crate(new Vector3(0f, 1f, -1f));
        // A floor (group 0, first piece) at x 1, next to the start floor.
        Build("0", 1f, 0f);
        // Up a level with PageUp, in the air off the floor so that the jetpack is on.
        ctrl.PlayerObj.transform.position = new Vector3(1f, 1.2f, 2f);
        Host.Do("key PageUp");
        Host.Do("wait 1");
        Host.Do("key C");
        Host.Do("type 0");
        Host.Do("type 0");
        // Over the start floor, beside the one just built: nothing stands there yet.
        Game.Aim(new Vector3(0f, 2f, 0f));
        Host.Do("mouse 0 down");
        Host.Do("mouse 0 up");
        Assert.Contains(sp_ctrl.Global_Objects, g => g.name == "Floor" && g.transform.position == new Vector3(0f, 1f, 0f));
    }

    [Fact]
    public void A_new_game_starts_on_a_platform_and_what_is_built_comes_back_from_a_quicksave()
    {
        // NewGame starts from the real new-game platform, whose structure area reads 9 m2.
        SaveLoadTests.NewGame();
        Assert.Contains("Canvas/GUI/Structure/Text: 9 m<sup>2</sup>", Host.Screen());

        // From the build menu, its group and piece: a floor, a wall and a lift.
        Build("0", -2f, 0f);
        Build("1", 1f, -1f);
        Build("3", 1f, 0f);
        // The door is placed directly with a 90 degree turn rather than through the menu.
        Game.Piece("Door_slim", new Vector3(-1f, 1f, 0f), 90f);
        Host.Do("wait 3.5");
        Assert.Contains("Canvas/GUI/Structure/Text: 10 m<sup>2</sup>", Host.Screen());

        // F5 quicksaves and F9 quickloads. Each gets its own wait before the state is checked.
        Host.Do("key F5");
        Host.Do("wait 3.5");
        Host.Do("key F9");
        Host.Do("wait 4");
        Assert.True(Globals.playing);
        Assert.Contains("Canvas/GUI/Structure/Text: 10 m<sup>2</sup>", Host.Screen());
        // g && uses Unity's bool conversion, so destroyed entries in Global_Objects are skipped
        // rather than read.
        foreach (string piece in new[] { "Door_slim", "Wall_slim", "Elevator" }) Assert.Contains(sp_ctrl.Global_Objects, g => g && g.name == piece);
        // Any logged line that starts with Error fails the test, unless it mentions version.php.
        Assert.DoesNotContain(Host.Log, l => l.StartsWith("Error") && !l.Contains("version.php"));
    }
}
