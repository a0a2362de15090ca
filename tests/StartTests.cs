using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;

public class StartTests
{
    public static string NewDataDir()
    {
        string dir = Path.Combine(Path.GetTempPath(), "station-test-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }

    static string Text(string path) { return GameObject.Find("Canvas/" + path).GetComponent<TextMeshProUGUI>().text; }

    // Steps frames until the log holds the line or ten seconds of real time pass (the request is real).
    public static bool WaitForLog(string part)
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        while (clock.ElapsedMilliseconds < 10000)
        {
            if (Host.Log.Any(l => l.Contains(part))) return true;
            Host.Do("wait 0.1");
            System.Threading.Thread.Sleep(10);
        }
        return false;
    }

    [Fact]
    public void The_start_shows_the_title_menu_paused()
    {
        Host.Start(NewDataDir());
        Assert.True(GameObject.Find("Canvas/EscapePrompt").activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.StartsWith("Build version: ", Text("EscapePrompt/ver"));
        Assert.Equal(4, GameObject.Find("Canvas").transform.Find("Zonemenu/List").childCount);
        Assert.True(WaitForLog("version.php: Error"));
        Host.Do("wait 0.1");
        Assert.EndsWith(" [DEV]", Text("EscapePrompt/ver"));
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    [Fact]
    public void A_message_shows_for_its_time_then_hides()
    {
        Host.Start(NewDataDir());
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
        Host.Do("ui Canvas/Config/Bar/Slider_quality Slider.set_value 1");
        Host.Do("ui Canvas/Config/Bar/Slider_guisize Slider.set_value 120");
        Assert.Equal(1, QualitySettings.GetQualityLevel());
        Assert.Equal(1.2f, sp_ctrl.CTRL.CanvasScale, 3);
        Assert.EndsWith("Medium", Text("Config/Bar/Slider_quality/Text"));
        Host.Do("key F12");
        Assert.False(GameObject.Find("Canvas").transform.Find("Config").gameObject.activeSelf);
    }

    [Fact]
    public void Updateapp_writes_an_autosave_and_logs_the_failed_download()
    {
        string dir = NewDataDir();
        Host.Start(dir);
        Host.Do("ui Control sp_ctrl.ChangeOnGUI VersionPanel/updateapp");
        Assert.True(WaitForLog("Name or service not known"));
        Assert.Single(Directory.GetFiles(dir, "autosave_*.txt"));
        Assert.Contains("Canvas/UpdateProcess/bg/from: 1.0", Host.Do("screen"));
    }
}
