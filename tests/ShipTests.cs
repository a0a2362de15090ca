/*
 * Checks the station's clock, ships and trading through the same Host commands, starting each test
 * from Game.Play and reading the static lists sp_ctrl.Global_Ships, Global_Units and
 * Global_Objects. Blastdoor powers the station and builds the dock that ships use, and Console
 * types a command into the in-game command line. DockedTrader chains these to leave a trader
 * docked and its kiosk ready. The tests then wait out game time in fixed steps and check ship
 * state, dock occupancy and screen text, so each wait must stay long enough for the ships' travel
 * and stay in dock.
 */
using System.Reflection;
using UnityEngine;
using Xunit;

public class ShipTests
{
    static sp_ctrl Play() { return Game.Play(); }

    // A Blastdoor piece on the station's power: a pod in a PowerDock, the switch used.
    static Door Blastdoor()
    {
        Game.Powered();
        // The Blastdoor is placed after the station is powered; its Door component is what a ship
        // occupies when it docks.
        return Game.Piece("Blastdoor", new Vector3(1f, 1f, -1f)).GetComponent<Door>();
    }

    static string Console(string command)
    {
        // Return opens the command line, the command is typed into it, and ConsoleCommand runs it;
        // Host's reply for that callback is returned.
        Host.Do("key Return");
        Host.Do("text EscapePrompt/commandline " + command);
        return Host.Do("ui Control sp_ctrl.ConsoleCommand EscapePrompt/commandline");
    }

    static string Clock() { return GameObject.Find("Canvas/GUI/Gametime/Text").GetComponent<TMPro.TextMeshProUGUI>().text; }

    [Fact]
    public void Clock_shows_one_more_minute_each_half_second_and_rolls_over_the_day()
    {
        sp_ctrl ctrl = Play();
        Host.Do("wait 0.5");
        string before = Clock();
        Host.Do("wait 0.5");
        // Builds the expected text from the earlier reading: with 12:34, the first three
        // characters '12:' plus 34+1 padded to '35' give 12:35.
        Assert.Equal(before.Substring(0, 3) + (int.Parse(before.Substring(3)) + 1).ToString("00"), Clock());
        // Setting 23:59 and waiting half a second must give 00:00, with the day counter at 1.
        Console("timeset 23 59");
        Host.Do("wait 0.5");
        Assert.Equal("00:00", Clock());
        Assert.Equal(1, ctrl.Gametime_d);
    }

    [Fact]
    public void Scheduled_ship_is_sent_at_its_time_docks_and_passengers_step_out()
    {
        sp_ctrl ctrl = Play();
        Door dock = Blastdoor();
        sp_ctrl.StationConfig.transport_enabled = true;
        ctrl.walkableFloor = 100;
        // The time is set to 1:59 so that the scheduled ship falls due within the next second of
        // game time: still one entry at 0.4, two at 0.9.
        Console("timeset 1 59");
        Host.Do("wait 0.4");
        // Entry 0 is the scene's Shuttle, the line that the computer's ship page reads.
        Assert.Single(sp_ctrl.Global_Ships);
        Host.Do("wait 0.5");
        Assert.Equal(2, sp_ctrl.Global_Ships.Count);
        Trader ship = sp_ctrl.Global_Ships[1].scr;
        Assert.Equal(Trader.ShipType.Passenger, ship.Type);
        // This ship stays 30 in dock, and the later 6 and 54 second waits outlast that, so it has
        // left by the final checks.
        Assert.Equal(30f, ship.stayInDock);
        Host.Do("wait 30");
        // After 30 seconds, the new ship occupies the Blastdoor and is in state 4, the same as the
        // scene's Shuttle.
        Assert.Same(ship.gameObject, dock.Occuppied);
        Assert.Equal(4, ship.state);
        Assert.Equal(4, sp_ctrl.Global_Ships[0].scr.state);
        Assert.Contains(sp_ctrl.Global_Units, u => u.name.StartsWith("NPC_") && u.GetComponent<NPC>().NPC_Type == NPC.NPC_Types.Passenger);
        // They stand on the floor's level, where R lays the path grid: each one's next ask gets a path.
        Host.Do("key R");
        Host.Do("wait 6");
        // This log line would mean a passenger asked for a path from a point off the laid grid.
        Assert.DoesNotContain(Host.Log, l => l.Contains("Start node far away!"));
        Host.Do("wait 54");
        // Only the Shuttle is left, back in state 0, and the dock is free again.
        Assert.Single(sp_ctrl.Global_Ships);
        Assert.Equal(0, sp_ctrl.Global_Ships[0].scr.state);
        Assert.Null(dock.Occuppied);
    }

    [Fact]
    public void The_computer_ship_page_shows_the_dock_free_and_a_tanker_call_needs_a_PipePort()
    {
        sp_ctrl ctrl = Play();
        Blastdoor();
        GameObject computer = Game.Piece("Computer", new Vector3(2f, 1f, 0f));
        Host.Do("wait 0.1");
        // The player is moved onto the computer before Interact, so the use happens from the
        // computer's own spot.
        ctrl.PlayerObj.transform.position = computer.transform.position;
        computer.GetComponent<ItemType>().Interact();
        Host.Do("ui Control ComputerInterface.Clicked Computer/screen/com_menu3");
        Host.Do("wait 3");
        Assert.Contains("Canvas/Computer/Bar_3/bg/info: A dokk nincs lefoglalva", Host.Screen());
        // A tanker docks at a PipePort, none yet; then one is built.
        Host.Do("ui Control ComputerInterface.Clicked Computer/Bar_3/bg/callship_tanker");
        Assert.Contains("Canvas/Computer/Bar_3/bg/info: Nincs csatlakozási pont az állomáson!", Host.Screen());
        // With a PipePort built, the same call succeeds, and 0.6 seconds later a Tanker is entry 1
        // in Global_Ships.
        Game.Piece("PipePort", new Vector3(2f, 1f, 2f));
        Host.Do("ui Control ComputerInterface.Clicked Computer/Bar_3/bg/callship_tanker");
        Assert.Contains("Canvas/Computer/Bar_3/bg/info: Hajó hívása sikeres: Tanker", Host.Screen());
        Host.Do("wait 0.6");
        Assert.Equal(Trader.ShipType.Tanker, sp_ctrl.Global_Ships[1].type);
    }

    // A trader called from the console, docked at the Blastdoor, which the docked pod keeps
    // powered: its tunnel is stretched out to the ship.
    static Trader DockedTrader()
    {
        Play();
        Door dock = Blastdoor();
        Console("callship trader");
        Host.Do("wait 30");
        Trader ship = sp_ctrl.Global_Ships[1].scr;
        Assert.Equal(Trader.ShipType.Trader, ship.Type);
        Assert.Equal(4, ship.state);
        Assert.True(dock.GetComponent<Buildable>().PowerOn);
        Assert.Equal(3f, dock.Tunnel.transform.localScale.z);
        return ship;
    }

    [Fact]
    public void Kiosk_buy_takes_the_price_and_a_carrier_brings_the_item()
    {
        Trader ship = DockedTrader();
        sp_ctrl ctrl = sp_ctrl.CTRL;
        ctrl.PlayerCash = 1000;
        // The kiosk used from its station side, across the counter from the trader.
        GameObject kiosk = ship.transform.Find("Tradepos").gameObject;
        Game.Use(kiosk, kiosk.transform.position + new Vector3(0f, 0f, 0.6f));
        Assert.Contains("Canvas/TraderKiosk/list/item1: Detector", Host.Screen());
        Assert.Contains("Canvas/TraderKiosk/list/item1/price: 500 c", Host.Screen());
        Assert.Contains("Canvas/TraderKiosk/list/item3: EnergyPod", Host.Screen());
        Assert.Contains("Canvas/TraderKiosk/list/item4: AirCanister", Host.Screen());
        Host.Do("ui Control ComputerInterface.KioskItemSelected TraderKiosk/list/item1");
        Host.Do("ui Control ComputerInterface.Clicked TraderKiosk/kiosk_buy");
        // Detector is listed at 500, so buying it from 1000 leaves 500.
        Assert.Equal(500, ctrl.PlayerCash);
        Host.Do("wait 0.1");
        // The carrier is a child of the ship's transform, which ties it to this trader rather than
        // to some other unit.
        Assert.Contains(sp_ctrl.Global_Units, u => u.name.StartsWith("NPC_Carrier") && u.transform.parent == ship.transform);
        Assert.Contains(sp_ctrl.Global_Objects, o => o.name == "Detector");
    }

    [Fact]
    public void Kiosk_buy_with_too_little_cash_is_refused()
    {
        Trader ship = DockedTrader();
        sp_ctrl.CTRL.PlayerCash = 499;
        // The kiosk is opened and its buy button clicked straight from code, with no player at the
        // counter. Cash must stay at 499, a red message must show, and no carrier may appear.
        Host.Do("ui Control ComputerInterface.ShowTraderKiosk");
        Host.Do("ui Control ComputerInterface.KioskItemSelected TraderKiosk/list/item0");
        sp_ctrl.CTRL.GetComponent<ComputerInterface>().Clicked(GameObject.Find("Canvas/TraderKiosk/kiosk_buy"));
        Assert.Equal(499, sp_ctrl.CTRL.PlayerCash);
        Assert.Contains("Canvas/CoInfo/Text: <color=#f00>Nincs elég pénzed!</color>", Host.Screen());
        Host.Do("wait 0.1");
        Assert.DoesNotContain(sp_ctrl.Global_Units, u => u.name.StartsWith("NPC_Carrier"));
    }

    [Fact]
    public void Standing_at_the_kiosk_holds_the_trader_until_the_player_walks_off()
    {
        Trader ship = DockedTrader();
        GameObject kiosk = ship.transform.Find("Tradepos").gameObject;
        Game.Use(kiosk, kiosk.transform.position + new Vector3(0f, 0f, 0.6f));
        // 60 seconds is longer than the 40 that empties the dock in the kiosk-closing test, yet
        // the list still shows while the player stands at the counter.
        Host.Do("wait 60");
        Assert.Contains("Canvas/TraderKiosk/list/item0: MaterialCrate", Host.Screen());
        // Once the player moves off, the trader can leave, and 12 seconds later its Tradepos is
        // gone.
        sp_ctrl.CTRL.PlayerObj.transform.position = new Vector3(0f, 1f, 0f);
        Host.Do("wait 12");
        Assert.Null(GameObject.Find("Tradepos"));
    }

    [Fact]
    public void The_kiosk_closes_when_the_trader_leaves()
    {
        DockedTrader();
        Host.Do("ui Control ComputerInterface.ShowTraderKiosk");
        Host.Do("wait 40");
        Assert.Null(GameObject.Find("Tradepos"));
        Assert.DoesNotContain("Canvas/TraderKiosk", Host.Screen());
    }

    // The computer's radio, then Space Traffic Control, then the tanker.
    static string RadioTanker()
    {
        // UseRadio is non-public, so reflection calls it on the live controller; while the
        // dialogue is open, timeScale must be 0.01.
        typeof(sp_ctrl).GetMethod("UseRadio", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(sp_ctrl.CTRL, null);
        Assert.Equal(0.01f, Time.timeScale);
        Host.Do("wait 1.1");
        // btn_3 is pressed twice: the first reaches STC, as the portrait name shows, and the
        // second makes the tanker request. The screen text returned holds the reply.
        Host.Do("ui Canvas/Com ComSat.SelectOption Com/dialogue/options/btn_3");
        Assert.Contains("Canvas/Com/dialogue/portrait_bg/Name: <color=#0af>STC</color>", Host.Screen());
        Host.Do("ui Canvas/Com ComSat.SelectOption Com/dialogue/options/btn_3");
        return Host.Screen();
    }

    [Fact]
    public void Radio_tanker_request_is_refused_without_a_PipePort_and_docks_at_a_built_one()
    {
        Play();
        Assert.Contains("Sorry, but you need to build a PipePort!", RadioTanker());
        Assert.Single(sp_ctrl.Global_Ships);
        // btn_1 closes the dialogue and must bring timeScale back to 1.
        Host.Do("ui Canvas/Com ComSat.SelectOption Com/dialogue/options/btn_1");
        Assert.Equal(1f, Time.timeScale);

        // Built, the computer never used.
        GameObject port = Game.Piece("PipePort", new Vector3(2f, 1f, 2f));
        Assert.Contains("We sent you a Tanker shuttle!", RadioTanker());
        Assert.Equal(Trader.ShipType.Tanker, sp_ctrl.Global_Ships[1].type);
        Assert.Equal(3, sp_ctrl.Global_Ships[1].request);
        Host.Do("ui Canvas/Com ComSat.SelectOption Com/dialogue/options/btn_1");
        Host.Do("wait 25");
        Trader ship = sp_ctrl.Global_Ships[1].scr;
        Assert.True(ship.Docked);
        // Its dock point beside the port, less the 5 it stops short of it.
        Assert.Equal(port.transform.position + new Vector3(-2.4f, 0f, 1f - 5f), ship.transform.position);
    }
}
