/*
 * Runs a modal radio dialogue. Message fills in the speaker portrait, the text and one button per
 * option, slows the game to a time scale of 0.01 and records which conversation step is showing.
 * SelectOption is wired to the buttons: it reads the chosen button number, branches on that step,
 * and either shows the next Message or closes the dialogue and restores sp_ctrl.CTRL.gamespeed.
 * The closeCom flag links the two, because SelectOption sets it and any Message call inside the
 * branch clears it. Start fills the Profiles table that Message matches speaker names against.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ComSat : MonoBehaviour
{
    public struct ProfileData {
        public string name;
        public string rank;
        public string icon;
    }
    /// <summary>
    /// Speaker table that Message matches by exact name; Start fills it.
    /// </summary>
    public List<ProfileData> Profiles = new List<ProfileData>(0);

    /// <summary>
    /// Seconds of unscaled time during which SelectOption ignores clicks. It is set to 1 only when
    /// the dialogue opens from hidden.
    /// </summary>
    float delay;
    /// <summary>
    /// Step of the conversation currently shown. SelectOption branches on it, and 99 has no branch,
    /// so any option there just closes the dialogue.
    /// </summary>
    int msgID;
    bool closeCom;
    /// <summary>
    /// Speaker name as Message resolved it, passed back to the ship controller when step 30 is
    /// answered.
    /// </summary>
    string comName = "";

    public void EnterOption(GameObject go) {
        go.GetComponent<Image>().color = new Color(0, 0.5f, 0, 0.5f);
    }
    public void ExitOption(GameObject go) {
        go.GetComponent<Image>().color = new Color(0, 0, 0, 0.5f);
    }

    /// <summary>
    /// Called with the clicked button object. Its number comes from the name after the first four
    /// characters, so "btn_3" gives 3 and an unparsable name leaves 0.
    /// </summary>
    public void SelectOption(GameObject go) {
        if (delay > 0) return;
        int btnid = 0;
        int.TryParse(go.name.Substring(4), out btnid);
        // Clears the hover highlight on all three buttons, since the same buttons are reused for
        // the next message.
        for (int n=0;n<3;n++) {
            transform.Find("dialogue/options/btn_" + (n+1)).GetComponent<Image>().color = new Color(0, 0, 0, 0.5f);
        }
        // Assume closing. Every Message call below resets this to false, so only branches that
        // show no further message close the dialogue.
        closeCom = true;
        if (msgID == 1) {
            Message(2,"John","Greetings!\r\nMy name is <color=#0af>John Greenwood</color>!\r\nI am your instructor.","Hi John!");
        } else if (msgID == 2) {
            Message(99,"John",". . .\r\n. . .\r\n<color=#fa0>[Signal lost]</color>","Close");
        }else if (msgID == 20) {
            Message(99,"John","Now, you can build new structures!","Close");
        }else if (msgID == 30) {
            sp_ctrl.CTRL.ShipResponse(comName, btnid);
        }else if (msgID == 40) {
            Message(41,"Pilóta","A jó hír, hogy megtaláltuk az állomást.\r\nA rossz hír, hogy ennél közelebb\r\nnem tudunk menni, így gyalog kell eljutnunk odáig.","Rendben");
        }
        else if (msgID == 50) {
            if (btnid == 1) {
                Message(99, "", "Loud and clear!", "Close");
            } else if (btnid == 2) {
                // The ';' in the options splits into two buttons in Message.
                Message(99, "", "We hear you! Identify yourself!", "Spaceport 1-1-2-3;Spaceport here!");
            } else if (btnid == 3) {
                Message(51, "STC", "Space Traffic Control is reporting!\r\n What type ship you want to call?", "Passenger;Trader;Tanker");
            } else {
                // Reached for button 0 or numbers above 3, such as a name that failed to parse.
                Message(99, "", "*** static noise ***", "Close");
            }
        } else if (msgID == 51) {
            if (btnid == 1) {
                // ControlShips gets the ship type as 1 passenger, 2 trader or 3 tanker, matching
                // the option order offered at step 50.
                if (sp_ctrl.CTRL.ControlShips(1)) {
                    Message(99, "STC", "We sent you a Passenger shuttle! Over'n Out!", "Thank you!");
                } else {
                    Message(99, "STC", "Sorry, but we cant send shuttle now!", "I understood!");
                }
            } else if (btnid == 2) {
                if (sp_ctrl.CTRL.ControlShips(2)) {
                    Message(99, "STC", "We sent you a Trader shuttle! Over'n Out!", "Thank you!");
                } else {
                    Message(99, "STC", "Sorry, but we cant send shuttle now!", "I understood!");
                }
            } else if (btnid == 3) {
                if (sp_ctrl.CTRL.ControlShips(3)) {
                    Message(99, "STC", "We sent you a Tanker shuttle! Over'n Out!", "Thank you!");
                } else if (!sp_ctrl.CTRL.GetComponent<ComputerInterface>().CheckPipePort()) {
                    Message(99, "STC", "Sorry, but you need to build a PipePort!</color>", "I understood!");
                } else {
                    Message(99, "STC", "Sorry, but we cant send shuttle now!", "I understood!");
                }
            }
        }

        if (closeCom) {
            transform.Find("fadebg").gameObject.SetActive(false);
            transform.Find("dialogue").gameObject.SetActive(false);
            sp_ctrl.CTRL.ComSat(false);
            // Undoes the 0.01 time scale set by Message.
            Time.timeScale = sp_ctrl.CTRL.gamespeed;
        } else {
            // The dialogue stays open with new content, so only the click sound plays.
            transform.Find("radio_click").GetComponent<AudioSource>().Play();
        }

    }
    /// <summary>
    /// Shows one dialogue step. id becomes the step SelectOption branches on, name picks the
    /// portrait, and options is a ';'-separated list such as "Passenger;Trader;Tanker" that gives
    /// three buttons.
    /// </summary>
    public void Message(int id, string name, string message, string options) {
        bool found = false;
        string rank = "";
        msgID = id;

        // Hides every profile portrait first so only the matched speaker's stays visible.
        for (int n = 0; n < Profiles.Count; n++) {
                transform.Find("dialogue/portrait_bg/" + Profiles[n].icon).gameObject.SetActive(false);
        }
        for (int n = 0; n < Profiles.Count; n++) {
            // The last matching profile wins.
            if (Profiles[n].name == name) {
                rank = Profiles[n].rank;
                transform.Find("dialogue/portrait_bg/" + Profiles[n].icon).gameObject.SetActive(true);
                transform.Find("dialogue/portrait_bg/Name").GetComponent<TextMeshProUGUI>().text = "<color=#0af>" + name + "</color>\r\n" + rank;
                found = true;
            }
        }
        if (found) {
            transform.Find("dialogue/portrait_bg/unknown").gameObject.SetActive(false);
        } else {
            // A leading '#' keeps the given name on screen with the generic portrait. Any other
            // unmatched name is replaced by "Unknown", which comName then also holds.
            if (name.StartsWith("#")) {//custom face : #text
                transform.Find("dialogue/portrait_bg/unknown").gameObject.SetActive(true);
                transform.Find("dialogue/portrait_bg/Name").GetComponent<TextMeshProUGUI>().text = "<color=#0af>" + name + "</color>";
            } else {
                name = "Unknown";
                transform.Find("dialogue/portrait_bg/unknown").gameObject.SetActive(true);
                transform.Find("dialogue/portrait_bg/Name").GetComponent<TextMeshProUGUI>().text = "<color=#0af>" + "Unknown" + "</color>";
            }
        }
        comName = name;

        // rank stays empty for unmatched speakers, so only the name comes before the text.
        transform.Find("dialogue/text").GetComponent<TextMeshProUGUI>().text = "<color=#0af>"+name+"</color> "+rank + "\r\n\r\n" + message;
        // Hides every option button so leftovers from a longer previous list disappear.
        for (int n = 0; n < transform.Find("dialogue/options").transform.childCount; n++) {
            transform.Find("dialogue/options").GetChild(n).gameObject.SetActive(false);
        }

        string[] ops = options.Split(";");
        Vector2 anchor = Vector2.zero;
        for (int n =0; n<ops.Length;n++) {
            // Buttons stack upward 30 units apart from y 30, so three options sit at 30, 60 and
            // 90.
            anchor = new Vector2(20, 30*(n+1));
            transform.Find("dialogue/options/btn_" + (n + 1)).GetComponent<RectTransform>().anchoredPosition = anchor; 
            transform.Find("dialogue/options/btn_" + (n + 1) + "/text").GetComponent<TextMeshProUGUI>().text = ops[n];
            transform.Find("dialogue/options/btn_" + (n + 1)).gameObject.SetActive(true);
        }

        // This is checked before the dialogue is shown, so the click delay starts only when it was
        // hidden. Chained messages get no delay.
        if (!transform.Find("dialogue").gameObject.activeSelf) { delay = 1; }
        transform.Find("fadebg").gameObject.SetActive(true);
        transform.Find("dialogue").gameObject.SetActive(true);
        sp_ctrl.CTRL.ComSat(true);
        // Slows rather than stops the game; delay therefore counts down in unscaled time in
        // Update.
        Time.timeScale = 0.01f;
        closeCom = false;
    }

    // Start is called before the first frame update
    void Start()
    {
        AddProfile("Guy", "Instructor", "guy_1");
        AddProfile("John", "Instructor", "guy_1");
        AddProfile("Pilóta", "", "pilot_1");
        AddProfile("STC", "", "");



    }
    void AddProfile(string name, string rank, string icon) {
        ProfileData data;
        data.name = name;
        data.rank = rank;
        data.icon = icon;
        Profiles.Add(data);
    }
    // Update is called once per frame
    void Update()
    {
        // Unscaled time keeps the one-second delay in real time while the time scale is 0.01.
        if (delay > 0) { delay -= Time.unscaledDeltaTime; }
    }
}
