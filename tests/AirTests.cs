using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Xunit;

public class AirTests
{
    sp_ctrl ctrl;

    void Play() { ctrl = Game.Play(); }

    // A finished piece as the load puts it down, in the structure grid.
    GameObject Piece(string name, Vector3 pos, float angle)
    {
        GameObject go = Game.Piece(name, pos, angle);
        Call("UpdateStructure", go, true);
        return go;
    }

    // A machine that the builder finishes (Buildable.SetBuildState): it is on once ready.
    GameObject Built(string name, Vector3 pos)
    {
        GameObject go = Piece(name, pos, 0);
        go.GetComponent<Buildable>().Properties.State = 0;
        Host.Do("wait 0.02");
        go.GetComponent<Buildable>().SetBuildState(1f);
        return go;
    }

    // Runs the next air tick now (CalcAirPressure runs each 0.2 s).
    void Tick()
    {
        typeof(sp_ctrl).GetField("AirPressureTimer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ctrl, 0f);
        Host.Do("wait 0.02");
    }

    static object Call(string method, params object[] args) { return Game.Call(method, args); }

    // Steps into a cell; the next breath (one unit of a part-filled cell) is ten calls away and
    // the next air tick a second away.
    void StepTo(float x, float z)
    {
        typeof(sp_ctrl).GetField("AirPressureTimer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ctrl, 1f);
        typeof(sp_ctrl).GetField("BreathTimer", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(ctrl, 10);
        ctrl.PlayerObj.transform.position = new Vector3(x, 1f, z);
        Host.Do("wait 0.04");
    }

    T Get<T>(string field) { return (T)typeof(sp_ctrl).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(ctrl); }

    // Air of the cell at a world position (level by its height).
    ref int Air(float x, int level, float z)
    {
        return ref ctrl.AirPressure[(int)x + ctrl.StructuresSize / 2, level, (int)z + ctrl.StructuresSize / 2];
    }

    static string Text(string path) { return GameObject.Find("Canvas").transform.Find(path).GetComponent<TextMeshProUGUI>().text; }
    // The gauge's freeze image, filled as far as the cold reaches.
    static float Freeze() { return GameObject.Find("Canvas").transform.Find("GUI/AirGauge/freeze").GetComponent<Image>().fillAmount; }

    // Two floor cells (0,0) and (1,0) walled on level 1, the east side a door to space.
    GameObject Room()
    {
        foreach (float x in new[] { 0f, 1f })
        {
            Piece("Floor", new Vector3(x, 0f, 0f), 0);
            Piece("Wall_slim", new Vector3(x, 1f, 0f), 0);
            Piece("Wall_slim", new Vector3(x, 1f, 0f), 180);
        }
        Piece("Wall_slim", new Vector3(0f, 1f, 0f), 90);
        return Piece("Door_slim", new Vector3(1f, 1f, 0f), 270);
    }

    [Fact]
    public void A_vent_fills_a_closed_room_from_a_docked_canister_and_an_open_door_lets_it_out()
    {
        Play();
        GameObject door = Room();
        Piece("Airvent", new Vector3(0f, 1f, 0f), 0);
        // The player waits outside at the canister's dock, in vacuum, then steps in.
        ItemType canister = Game.Docked("AirCanister", "AirDock", new Vector3(-1f, 1f, 0f));
        ctrl.PlayerObj.transform.position = new Vector3(-1f, 1f, 0f);
        Host.Do("wait 5");
        Assert.True(Get<bool>("helmetOn"));
        Assert.InRange(Air(0, 1, 0), 8, 9);
        Assert.InRange(Air(1, 1, 0), 8, 9);
        Assert.Equal(0, Air(2, 1, 0));
        ctrl.PlayerObj.transform.position = new Vector3(1f, 1f, 0f);
        Host.Do("wait 0.04");
        Assert.InRange(Get<float>("GaugeValueTo"), 8 * 33, 9 * 33);
        Assert.False(Get<bool>("helmetOn"));

        // The computer's statistics page: the canister's air and the station's average.
        Game.Powered();
        GameObject computer = Piece("Computer", new Vector3(-2f, 1f, 1f), 0);
        Game.Use(computer);
        Host.Do("ui Control ComputerInterface.Clicked Computer/screen/com_menu2");
        Host.Do("wait 1.1");
        string screen = Host.Screen();
        Assert.Contains("Canvas/Computer/screen/Title: Statisztika", screen);
        Assert.Contains("Canvas/Computer/Bar_2/bg/info_airpressure/Value: " + canister.Properties.AirPressure + " / 100", screen);
        Assert.Contains("O<sup>2</sup> szint: <color=#0f0>100 %", screen);
        Host.Do("ui Control ComputerInterface.Clicked Computer/screen/com_close");

        // P: each floor shows the air of the cell it carries.
        Host.Do("key P");
        Transform column = sp_ctrl.Global_Objects.Find(g => g.name == "Floor" && g.transform.position.x == 1f).transform.Find("pressure");
        Assert.True(column.gameObject.activeSelf);
        Assert.InRange(column.localScale.y, 0.5f, 0.9f);

        // The door opens (what the player's use of it does) and the air goes out into space.
        Game.Use(door);
        Host.Do("wait 5");
        Assert.True(Air(1, 1, 0) <= 3);
        Assert.True(Get<float>("GaugeValueTo") <= 99);
        Assert.True(Get<bool>("helmetOn"));
        Assert.True(column.localScale.y <= 0.3f);
        Host.Do("key P");
        Assert.False(column.gameObject.activeSelf);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    [Fact]
    public void Air_flows_one_unit_a_tick_to_a_lower_open_neighbour_but_not_through_a_wall_a_closed_door_or_an_airlock()
    {
        Play();
        ctrl.PlayerObj.transform.position = new Vector3(-4f, 1f, -4f);
        Piece("Wall_slim", new Vector3(0f, 1f, 0f), 270); // east
        Piece("Door_slim", new Vector3(0f, 1f, 0f), 180); // north, closed
        Piece("Airlock", new Vector3(0f, 1f, 0f), 0); // south
        Air(0, 1, 0) = 9;
        Tick();

        Assert.Equal(0, Air(1, 1, 0));
        Assert.Equal(0, Air(0, 1, 1));
        Assert.Equal(0, Air(0, 1, -1));
        Assert.Equal(1, Air(-1, 1, 0));
        Assert.Equal(8, Air(0, 1, 0));
        // Level 0 with no floor is open space.
        Air(3, 0, 3) = 5;
        Tick();
        Assert.Equal(0, Air(3, 0, 3));
    }

    [Fact]
    public void The_gauge_helmet_and_freeze_follow_the_cell_the_player_stands_in()
    {
        Play();
        Air(2, 1, 2) = 9;
        Air(-2, 1, -2) = 2;
        StepTo(2f, 2f);
        Assert.Equal(9 * 33f, Get<float>("GaugeValueTo"));
        Assert.False(Get<bool>("helmetOn"));
        Assert.Equal(0f, Freeze());

        StepTo(-2f, -2f);
        Assert.Equal(2 * 33f, Get<float>("GaugeValueTo"));
        Assert.True(Get<bool>("helmetOn"));
        Assert.Equal(2f / 3f, Freeze(), 3);

        // Out of the station: a vacuum, full freeze.
        StepTo(4f, -4f);
        Assert.Equal(0f, Get<float>("GaugeValueTo"));
        Assert.Equal(1f, Freeze());
    }

    [Fact]
    public void Machines_over_the_docked_pods_capacity_warn_and_turn_the_station_off_the_switch_turns_it_on_again()
    {
        Play();
        GameObject power = Game.Powered();
        Assert.True(ctrl.PowerGrid);
        GameObject[] machines = { Built("Computer", new Vector3(2f, 1f, 2f)), Built("Computer", new Vector3(3f, 1f, 2f)) };
        Assert.True(machines[0].GetComponent<ItemType>().PowerOn);
        Host.Do("wait 5.5");
        // 60 of 100 kW: a yellow meter, no warning.
        Image meter = power.transform.Find("canv/usage").GetComponent<Image>();
        Assert.Equal(0.6f, meter.fillAmount, 3);
        Assert.Equal(Color.yellow, meter.color);
        Assert.Equal("Energia: <color=#ff0>60/100 kW</color>", Text("Computer/Bar_2/bg/info_energy/Value"));
        Assert.DoesNotContain("Kritikus", Text("News/Alert"));

        // 120 kW: the meter warns, then the station's power goes off.
        Built("Computer", new Vector3(4f, 1f, 2f));
        Built("Computer", new Vector3(4f, 1f, 3f));
        Host.Do("wait 5.5");
        Assert.Equal(1f, meter.fillAmount);
        Assert.Equal(Color.red, meter.color);
        Assert.Contains("Kritikus energia használat", Text("News/Alert"));
        Assert.Contains("Nincs elég energia!", Text("CoInfo/Text"));
        Host.Do("wait 1.1");
        Assert.False(ctrl.PowerGrid);
        Assert.False(machines[0].GetComponent<ItemType>().PowerOn);
        Assert.False(machines[0].GetComponent<Buildable>().PowerOn);

        // The switch off and on: the station has power again.
        Game.UseSwitch(power);
        Game.UseSwitch(power);
        Host.Do("wait 0.1");
        Assert.True(ctrl.PowerGrid);
        Assert.True(machines[0].GetComponent<Buildable>().PowerOn);
    }

    [Fact]
    public void The_computer_switches_pages_and_each_config_button_flips_its_flag_and_colour()
    {
        Play();
        Piece("Floor", Vector3.zero, 0);
        Game.Powered();
        GameObject computer = Piece("Computer", new Vector3(0f, 1f, 0f), 0);
        Game.Use(computer);
        Assert.True(ctrl.ComputerShow);
        Assert.False(ctrl.ControlEnabled);
        // It opens on its main page alone.
        Assert.Contains("Canvas/Computer/screen/Title: Állomás vezérlő", Host.Screen());
        Assert.NotNull(GameObject.Find("Canvas/Computer/Bar_0"));
        for (int i = 1; i <= 4; i++) Assert.Null(GameObject.Find("Canvas/Computer/Bar_" + i));

        Host.Do("ui Control ComputerInterface.Clicked Computer/screen/com_menu1");
        Assert.Contains("Canvas/Computer/screen/Title: Állomás konfig", Host.Screen());
        foreach (var (button, flag) in new[] { ("gates", "transport_enabled"), ("nametable", "station_title"), ("airvents", "station_airvents") })
        {
            Transform tr = GameObject.Find("Canvas").transform.Find("Computer/Bar_1/bg/com_" + button);
            FieldInfo f = typeof(sp_ctrl.StationConfigData).GetField(flag);
            Host.Do("ui Control ComputerInterface.Clicked Computer/Bar_1/bg/com_" + button);
            Assert.True((bool)f.GetValue(sp_ctrl.StationConfig));
            Assert.Equal(Color.green, tr.GetComponent<Image>().color);
            Host.Do("ui Control ComputerInterface.Clicked Computer/Bar_1/bg/com_" + button);
            Assert.False((bool)f.GetValue(sp_ctrl.StationConfig));
            Assert.Equal(Color.red, tr.GetComponent<Image>().color);
        }
        Assert.Equal("(Kikapcsolva)", Text("Computer/Bar_2/bg/info_airusage/Value"));

        // The map page draws the station's floor.
        Host.Do("ui Control ComputerInterface.Clicked Computer/screen/com_menu4");
        Host.Do("wait 3");
        RawImage image = GameObject.Find("Canvas").transform.Find("Computer/Bar_4/bg/map").GetComponent<RawImage>();
        var map = (Texture2D)image.texture;
        Assert.NotNull(map);
        // Each second's map replaces the last one, which is destroyed.
        Host.Do("wait 1.1");
        Assert.NotSame(map, image.texture);
        Assert.True(map == null);

        Host.Do("ui Control ComputerInterface.Clicked Computer/screen/com_close");
        Assert.False(ctrl.ComputerShow);
        Assert.True(ctrl.ControlEnabled);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }
}
