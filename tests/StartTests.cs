/*
 * Covers the title screen and its menus, settings, timed messages, the version check and the
 * update download, with each test starting the game on a new data folder. WaitFor steps game
 * frames and sleeps real time until a condition holds or ten seconds pass, since the version check
 * and download are real web requests; WaitForLog is its log form, and other test classes use it
 * too. The update tests set the game's web address through the WEBSERVER_STANDIN environment
 * variable and always clear it in finally, because environment variables are shared by the whole
 * process.
 */
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class StartTests
{
    public static string NewDataDir()
    {
        // A new Guid gives each call its own folder name, and the folder is created before it is
        // returned.
        string dir = Path.Combine(Path.GetTempPath(), "station-test-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    static string Text(string path) { return GameObject.Find("Canvas/" + path).GetComponent<TextMeshProUGUI>().text; }

    // Steps frames until the log holds the line or ten seconds of real time pass (the request is real).
    public static bool WaitForLog(string part) { return WaitFor(() => Host.Log.Any(l => l.Contains(part))); }

    static bool WaitFor(System.Func<bool> done)
    {
        // Each round both steps game time and sleeps 10 ms of real time. If done is already true,
        // it returns at once without stepping.
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < 10000)
        {
            if (done()) return true;
            Host.Do("wait 0.1");
            System.Threading.Thread.Sleep(10);
        }
        // After ten seconds it returns false, so the caller's Assert.True reports the timeout.
        return false;
    }

    [Fact]
    public void The_start_shows_the_title_menu_paused()
    {
        Host.Start(NewDataDir());
        Assert.True(GameObject.Find("Canvas/EscapePrompt").activeSelf);
        // The title is paused, with timeScale at 0.
        Assert.Equal(0f, Time.timeScale);
        Assert.StartsWith("Build version: ", Text("EscapePrompt/ver"));
        Assert.Equal(4, GameObject.Find("Canvas").transform.Find("Zonemenu/List").childCount);
        Assert.True(WaitForLog("version.php: Error"));
        Host.Do("wait 0.1");
        // After the failed version.php request is logged and one more frame runs, the version text
        // must end with the [DEV] mark.
        Assert.EndsWith(" [DEV]", Text("EscapePrompt/ver"));
        // A callback on, or with, an object that the scene lacks is refused.
        Assert.Equal("no such object: NoSuchThing\nno such object: x\n", Host.Do("ui NoSuchThing sp_ctrl.ChangeOnGUI x") + Host.Do("ui Control sp_ctrl.ChangeOnGUI x"));
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    [Fact]
    public void Escape_opens_and_closes_the_main_menu_in_play()
    {
        Host.Start(NewDataDir());
        Host.Do("ui Control sp_ctrl.ChangeOnGUI EscapePrompt/bg/buttons/newgame");
        Host.Do("wait 4");
        Host.Do("key Space");
        Host.Do("wait 10");
        GameObject menu = GameObject.Find("Canvas").transform.Find("EscapePrompt").gameObject;
        Assert.True(Globals.playing);
        Assert.False(menu.activeSelf);
        Host.Do("key Escape");
        Assert.True(menu.activeSelf);
        // Escape pauses and takes away control; the second Escape resumes at gamespeed, not at a
        // fixed 1.
        Assert.Equal(0f, Time.timeScale);
        Assert.False(sp_ctrl.CTRL.ControlEnabled);
        Host.Do("key Escape");
        Assert.False(menu.activeSelf);
        Assert.Equal(sp_ctrl.CTRL.gamespeed, Time.timeScale);
        Assert.True(sp_ctrl.CTRL.ControlEnabled && Player.pref.enabled);
        // Settings closed with Escape give control back, as F12 does.
        Host.Do("key F12");
        Assert.False(sp_ctrl.CTRL.ControlEnabled);
        Host.Do("key Escape");
        Assert.False(GameObject.Find("Canvas").transform.Find("Config").gameObject.activeSelf);
        Assert.True(sp_ctrl.CTRL.ControlEnabled);
        // The menu's "no" to quitting closes it the same way, back to the chosen game speed.
        Host.Do("hold LeftControl");
        // Ctrl+PageUp raises gamespeed to 1.5, so the check after exit_no proves that timeScale
        // comes back to the chosen speed and not to a default.
        Host.Do("key PageUp");
        Host.Do("release LeftControl");
        Assert.Equal(1.5f, sp_ctrl.CTRL.gamespeed);
        Host.Do("key Escape");
        Host.Do("ui Control sp_ctrl.ChangeOnGUI EscapePrompt/bg/exit_no");
        Assert.False(menu.activeSelf);
        Assert.True(sp_ctrl.CTRL.ControlEnabled && Player.pref.enabled);
        Assert.Equal(sp_ctrl.CTRL.gamespeed, Time.timeScale);
    }

    [Fact]
    public void A_message_shows_for_its_time_then_hides()
    {
        Host.Start(NewDataDir());
        // The message is given 1 second: it must be on screen at 0.5 and gone by 1.1.
        sp_ctrl.CTRL.ShowCoInfo("Hello", 1f);
        Host.Do("wait 0.5");
        Assert.Contains("Canvas/CoInfo/Text: Hello", Host.Do("screen"));
        Host.Do("wait 0.6");
        Assert.DoesNotContain("Hello", Host.Do("screen"));
    }

    [Fact]
    public void A_settings_slider_changes_its_setting()
    {
        Host.Start(NewDataDir());
        Host.Do("key F12");
        Assert.True(GameObject.Find("Canvas/Config").activeSelf);
        // Slider.set_value fires the sliders' handlers as a user would: quality 1 reads as Medium,
        // and guisize 120 becomes a CanvasScale of 1.2, compared to 3 decimal places.
        Host.Do("ui Canvas/Config/Bar/Slider_quality Slider.set_value 1");
        Host.Do("ui Canvas/Config/Bar/Slider_guisize Slider.set_value 120");
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(1.2f, sp_ctrl.CTRL.CanvasScale, 3);
        Assert.EndsWith("Medium", Text("Config/Bar/Slider_quality/Text"));
        Host.Do("key F12");
        Assert.False(GameObject.Find("Canvas").transform.Find("Config").gameObject.activeSelf);
    }

    // The game's web server is the stand-in in stubs/webserver, as the README's start points it.
    static readonly string WebServer = Path.GetFullPath(Path.Combine(System.AppContext.BaseDirectory, "../../../../stubs/webserver"));

    [Fact]
    public void A_newer_build_on_the_server_pops_up_the_version_panel_at_the_paused_title()
    {
        // An installed build: its Assembly-CSharp.dll is older than the server's build.
        string dll = Application.dataPath + "/Managed/Assembly-CSharp.dll";
        // The Managed folder is created first because the data path may lack it; finally deletes
        // the whole folder again.
        Directory.CreateDirectory(Path.GetDirectoryName(dll));
        File.WriteAllText(dll, "");
        System.Environment.SetEnvironmentVariable("WEBSERVER_STANDIN", "game.example=" + WebServer);
        try
        {
            Host.Start(NewDataDir());
            // The test waits for a log line containing ' ... ', then one second later the version
            // panel must be up with the title still paused, and five seconds after that it must be
            // gone.
            Assert.True(WaitForLog(" ... "));
            Host.Do("wait 1");
            Assert.Equal(0f, Time.timeScale);
            Assert.Contains("Canvas/VersionPanel/Version: (", Host.Screen());
            Host.Do("wait 5");
            Assert.DoesNotContain("Canvas/VersionPanel", Host.Screen());
        }
        finally
        {
            System.Environment.SetEnvironmentVariable("WEBSERVER_STANDIN", null);
            Directory.Delete(Path.GetDirectoryName(dll), true);
        }
    }

    [Fact]
    public void A_failed_update_download_goes_back_to_the_title_menu()
    {
        string dir = NewDataDir();
        // A server that holds no setup.
        System.Environment.SetEnvironmentVariable("WEBSERVER_STANDIN", "game.example=" + dir);
        try
        {
            Host.Start(dir);
            // updateapp is pressed straight from the title. The log must then show Game saved, the
            // menu must come back with UpdateProcess hidden, and the 404 reply must be logged.
            Host.Do("ui Control sp_ctrl.ChangeOnGUI VersionPanel/updateapp");
            Transform canvas = GameObject.Find("Canvas").transform;
            Assert.True(WaitForLog("Game saved"));
            Assert.True(WaitFor(() => canvas.Find("EscapePrompt").gameObject.activeSelf));
            Assert.False(canvas.Find("UpdateProcess").gameObject.activeSelf);
            Assert.Contains("HTTP/1.1 404 Not Found", Host.Log);
        }
        finally { System.Environment.SetEnvironmentVariable("WEBSERVER_STANDIN", null); }
    }

    [Fact]
    public void Updateapp_writes_an_autosave_downloads_the_setup_and_quits()
    {
        string dir = NewDataDir();
        string setup = Application.dataPath + "/Spaceport_downloaded.exe";
        // A setup left by an earlier run is deleted, so the content check reads only this run's
        // download.
        File.Delete(setup);
        System.Environment.SetEnvironmentVariable("WEBSERVER_STANDIN", "game.example=" + WebServer);
        try
        {
            Host.Start(dir);
            Host.Do("ui Control sp_ctrl.ChangeOnGUI VersionPanel/updateapp");
            Assert.True(WaitForLog("Application.Quit"));
        }
        finally { System.Environment.SetEnvironmentVariable("WEBSERVER_STANDIN", null); }
        // These checks run after finally, so the variable is cleared even when the wait for
        // Application.Quit times out.
        Assert.EndsWith(" [DEV]", GameObject.Find("Canvas").transform.Find("EscapePrompt/ver").GetComponent<TextMeshProUGUI>().text);
        // The new folder must hold exactly one autosave_*.txt, the save that updateapp writes.
        Assert.Single(Directory.GetFiles(dir, "autosave_*.txt"));
        Assert.Contains("Download done", Host.Log);
        Assert.StartsWith("Stand-in for the game's setup", File.ReadAllText(setup));
        Assert.Contains("Run Setup..", Host.Log);
    }
}
