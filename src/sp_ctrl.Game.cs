/*
 * Drives the play-side of the station game: level visibility refreshes, the jetpack and its HUD,
 * picking up carried items, the headlight, cash and reputation with an animated change marker, a
 * free-fly camera, and a frame counter in LateUpdate. A new game runs CreatePlatform, which lays
 * floor tiles, starts the Intro coroutine and then calls GameBegin; Intro ends by calling
 * PrepareLoadGame("mem:scene_01"). SaveAirPressure writes the AirPressure grid as digit text, and
 * LoadAirPressure reads that same layout back. The methods share the Global_Objects, Global_Units
 * and Global_Rooms lists, PlayerObj and the AirPressure and StructureList arrays, which ResetScene
 * empties or resets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

public partial class sp_ctrl : MonoBehaviour
{
    /// <summary>
    /// Refreshes what is shown for the current onLevel. The grid is raised first, zone styling is
    /// refreshed when ZoneMode is on, every non-door Buildable rechecks its level, plain ItemType
    /// objects recheck after all Buildables are done, and units recheck last.
    /// </summary>
    private void ChangeVisibleLevels()
    {
        // Puts the grid a small offset above the level height, so onLevel 2 gives y = 2.001.
        Vector3 grid = Pref_Grid.transform.position; grid.y = onLevel + 0.001f; Pref_Grid.transform.position = grid;

        if (ZoneMode) { ChangeZoneStyle(); }

        // ItemType objects are collected here and rechecked only after the whole Buildable pass
        // has run.
        List<ItemType> itemTypes = new List<ItemType>(0);
        for (int i = 0, s = Global_Objects.Count; i < s; ++i)
        {
            Buildable item = Global_Objects[i].GetComponent<Buildable>();
            if (item)
            {
                // Objects whose Item contains "door", in any case, are left out of this level pass.
                if (!item.Item.ToLower().Contains("door")) { item.CheckLevel(); }
            }
            else
            {
                // Only objects with no Buildable component are checked for an ItemType.
                ItemType obj = Global_Objects[i].GetComponent<ItemType>();
                if (obj) { itemTypes.Add(obj); }
            }
        }

        for (int i = 0, s = itemTypes.Count; i < s; ++i)
        {
            itemTypes[i].CheckLevel();
        }

        // The loop starts at 1, so Global_Units[0] never gets a level check here.
        for (int i = 1, s = Global_Units.Count; i < s; ++i)
        {
            NPC unit = Global_Units[i].GetComponent<NPC>();
            if (unit) { unit.CheckLevel(); }
        }
    }

    /// <summary>
    /// Fades JetpackCanvas over about half a second, because the step is deltaTime * 2. Showing
    /// raises alpha from 0 toward 1, and hiding lowers it from 1 toward 0.
    /// </summary>
    IEnumerator ShowJetpackCanvas(bool show)
    {
        float lerp = 0.0f;
        while (lerp < 1.0f)
        {
            lerp += Time.deltaTime * 2.0f;
            JetpackCanvas.alpha = show ? lerp : 1.0f - lerp;
            yield return null;
        }
    }

    /// <summary>
    /// Sets the bar fill from JetPackEnergy, so energy is meant to be in the 0..1 fill range. While
    /// the jetpack is on, the outline is yellow above 0.33. At or below 0.33 the red channel pulses
    /// as (sin(t*5)+1)/2, which moves between 0 and 1 about every 1.26 s.
    /// </summary>
    void RefreshJetpackDisplay()
    {
        JetpackImage.fillAmount = JetPackEnergy;
        if (JetPackOn)
        {
            if (JetPackEnergy > 0.33f)
            {
                JetpackBg.effectColor = new Color(1, 1, 0);
            }
            else
            {
                float flash = (Mathf.Sin(Time.realtimeSinceStartup * 5) + 1) / 2;
                JetpackBg.effectColor = new Color(flash, 0, 0);
            }
        }
    }

    /// <summary>
    /// Turning the jetpack off happens only when it is on and use is false. That restores
    /// rotation-only freezing, acceleration 30 and a black outline. Turning it on needs more than
    /// 0.01 energy. It freezes the Y position, so the player holds height, and drops acceleration
    /// to 5. Calling with use false while already off does nothing.
    /// </summary>
    void JetPack(bool use)
    {
        if (JetPackOn && !use)
        {
            JetPackOn = false;
            PlayerObj.transform.Find("jetpack_sound").gameObject.SetActive(false);
            PlayerObj.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation;
            JetPackEffect.enabled = false;
            playerAcc = 30;
            JetpackBg.effectColor = Color.black;
            RefreshJetpackDisplay();
        }
        else if (use && JetPackEnergy > 0.01f)
        {
            JetPackOn = true;
            PlayerObj.transform.Find("jetpack_sound").gameObject.SetActive(true);
            PlayerObj.GetComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionY;
            JetPackEffect.enabled = true;
            playerAcc = 5;
            RefreshJetpackDisplay();
        }
    }

    /// <summary>
    /// A pickup needs an item that can be carried and is not carried by anyone. Because &amp;&amp;
    /// binds tighter than ||, it also needs one of two cases: the player carries nothing, or the
    /// back slot is empty and the hand item's Item starts with "Mineral".
    /// </summary>
    public void PickUpItem(GameObject g)
    {
        ItemType go = g.GetComponent<ItemType>();
        if (go.CanCarry && go.CarriedBy == null)
        {
            if (!OnCarry || CarryItem2 == null && CarryItemType.Item.StartsWith("Mineral"))
            {
                // A heavy item can only be lifted within 0.4 units of its "interact" child;
                // otherwise a hint is shown instead of picking it up.
                if (go.Heavy && Vector3.Distance(PlayerObj.transform.position, go.transform.Find("interact").transform.position) > 0.4f)
                {
                    // lastGrabTry is refreshed on every failed try. The icon and hint therefore
                    // appear only when the previous failed try was more than 3 seconds ago, so
                    // rapid retries stay silent.
                    if (lastGrabTry < Time.realtimeSinceStartup - 3.0f)
                    {
                        go.ShowIcon();
                        ShowCoInfo("<color=#fa0>A végénél emeld meg!</color>", 3.0f);
                    }
                    lastGrabTry = Time.realtimeSinceStartup;
                }
                else
                {

                    // An item already in the hand moves to the back slot before the new item takes
                    // the hand, which is how two items are held at once.
                    if (CarryItem != null)
                    {
                        CarryItem2 = CarryItem;
                        ItemType codrop2 = CarryItem2.GetComponent<ItemType>();
                        codrop2.parentID = "player_back";
                        codrop2.Carry(PlayerObj, true);
                    }
                    go.Carry(PlayerObj, false);
                    OnCarry = true;
                    ShowInteractables = false;
                    CarryItem = g;
                    CarryItemType = go;
                    if (CarryItemType.Heavy) { PlayerObj.transform.Find("heavy_collider").gameObject.SetActive(true); }
                    go.parentID = "player_hand";
                    // The carried weight is taken from the item's Rigidbody mass, so the item must
                    // have a Rigidbody.
                    CarryItemWeight = g.GetComponent<Rigidbody>().mass;
                    // Items with energy change the power totals, so the computer interface
                    // recomputes them.
                    if (CarryItemType.Properties.Energy > 0) { GetComponent<ComputerInterface>().RefreshPowerData(); }

                    // Visible hands of ItemType model - not PlayerModel
                    Transform hand = g.transform.Find("Hand_l");
                    // When the item model has its own hand objects, they are shown and the
                    // player's matching hand is hidden so only one pair is visible.
                    if (hand)
                    {
                        hand.gameObject.SetActive(true);
                        PlayerObj.transform.Find("Hand_l").gameObject.SetActive(false);
                    }
                    hand = g.transform.Find("Hand_r");
                    if (hand)
                    {
                        hand.gameObject.SetActive(true);
                        PlayerObj.transform.Find("Hand_r").gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Shows one headlight object and hides the other, and records the state in Flashlight.
    /// </summary>
    public void SwitchSpotlight(bool on)
    {
        GameObject light_on = PlayerObj.transform.Find("Headlight_on").gameObject;
        GameObject light_off = PlayerObj.transform.Find("Headlight_off").gameObject;

        if (on)
        {
            light_on.SetActive(true);
            light_off.SetActive(false);
            Flashlight = on;
        }
        else
        {
            light_on.SetActive(false);
            light_off.SetActive(true);
            Flashlight = on;
        }
    }

    /// <summary>
    /// Nothing limits the cash total, so negative amounts can take it below zero; the label is the
    /// total followed by " c".
    /// </summary>
    public void AddCash(int amount)
    {
        PlayerCash += amount;
        CashText.text = PlayerCash.ToString() + " c";
    }

    /// <summary>
    /// Reputation is floored at 0, but the marker still uses the raw change. With 3 points and a
    /// change of -5, the total becomes 0 and a red downward marker is shown.
    /// </summary>
    public void AddReputation(int amount)
    {
        Reputation += amount;
        if (Reputation < 0) { Reputation = 0; }
        RepText.text = Reputation.ToString();
        StartCoroutine(ShowRepChange(amount));
    }

    /// <summary>
    /// Clones the hidden "new" template under the reputation panel and animates the clone for about
    /// one second before destroying it. A positive change rises 10 units, and a negative change is
    /// flipped, turned red and sinks 10 units. A change of 0 takes the sinking path but keeps the
    /// template's color and rotation.
    /// </summary>
    IEnumerator ShowRepChange(int change)
    {
        float lerp = 0;
        Transform parent = RepText.transform.parent.transform;
        GameObject gone = Instantiate(parent.Find("new").gameObject);
        gone.transform.SetParent(parent);
        gone.name = "new1";
        gone.SetActive(true);
        Color c = gone.GetComponent<Image>().color;

        if (change < 0) { gone.transform.localEulerAngles = new Vector3(0, 180, 180); c = Color.red; }

        while (lerp < 1.0f)
        {
            if (change > 0)
            {
                gone.GetComponent<RectTransform>().anchoredPosition = new Vector2(40, lerp * 10);
                c.a = 1.0f - lerp;
            }
            else
            {
                gone.GetComponent<RectTransform>().anchoredPosition = new Vector2(40, lerp * -10);
                c.a = 1.0f - lerp;
            }

            gone.GetComponent<Image>().color = c;
            // The parent outline gets the same color at a much fainter alpha, 0.03 scaled by the
            // remaining time.
            c.a = 0.03f * (1.0f - lerp);
            parent.GetComponent<Outline>().effectColor = c;
            lerp += Time.deltaTime;
            yield return null;
        }
        Destroy(gone);
    }

    /// <summary>
    /// Moves the camera at 2 units per second, or 5 with LeftShift held. W wins over S and D wins
    /// over A when both keys are held. Mouse axes turn the camera at 90 degrees per second per unit
    /// of axis input. L toggles the camera's FreeLight child.
    /// </summary>
    void ControlFreeCam()
    {
        if (Input.GetKeyDown(KeyCode.L)) { Camera.main.transform.Find("FreeLight").gameObject.SetActive(!Camera.main.transform.Find("FreeLight").gameObject.activeSelf); }
        if (Input.GetKey(KeyCode.W))
        {
            Camera.main.transform.Translate(new Vector3(0, 0, Time.deltaTime) * (Input.GetKey(KeyCode.LeftShift) ? 5 : 2));
        }
        else if (Input.GetKey(KeyCode.S))
        {
            Camera.main.transform.Translate(new Vector3(0, 0, Time.deltaTime) * (Input.GetKey(KeyCode.LeftShift) ? -5 : -2));
        }

        if (Input.GetKey(KeyCode.D))
        {
            Camera.main.transform.Translate(new Vector3(Time.deltaTime, 0, 0) * (Input.GetKey(KeyCode.LeftShift) ? 5 : 2));
        }
        else if (Input.GetKey(KeyCode.A))
        {
            Camera.main.transform.Translate(new Vector3(Time.deltaTime, 0, 0) * (Input.GetKey(KeyCode.LeftShift) ? -5 : -2));
        }

        float Xaxis = Input.GetAxis("Mouse X");
        float Yaxis = Input.GetAxis("Mouse Y");
        Vector3 rotation = Camera.main.transform.eulerAngles;
        rotation.x -= Time.deltaTime * Yaxis * 90;
        rotation.y += Time.deltaTime * Xaxis * 90;
        // eulerAngles.x is reported in 0..360, so pitch is clamped on both sides of straight
        // ahead. For example, x = 95 becomes 89, and x = 200 becomes 271, which is -89.
        if (rotation.x < 180 && rotation.x > 89) { rotation.x = 89; } else if (rotation.x > 180 && rotation.x < 271) { rotation.x = 271; }
        Camera.main.transform.eulerAngles = rotation;
    }

    /// <summary>
    /// Runs after the frame's Update calls. It moves the player on the floor, switches to an
    /// orthographic view of size 3 on Ctrl+I, drives the free camera when that mode is on, and
    /// updates the frame counter.
    /// </summary>
    void LateUpdate()
    {
        MovePlayerOnFloor();

        if (Input.GetKeyDown(KeyCode.I) && Input.GetKey(KeyCode.LeftControl))
        {
            isometric = true;
            Camera.main.orthographic = true;
            Camera.main.orthographicSize = 3.0f;
        }

        if (FreeCamMode) { ControlFreeCam(); }

        fpsCount++;
        // Frames are counted until real time passes fpsTime. The count is then shown and reset,
        // giving frames per real second.
        if (fpsTime < Time.realtimeSinceStartup)
        {
            fpsTime = Time.realtimeSinceStartup + 1.0f;
            FPS.text = fpsCount.ToString() + " fps";
            fpsCount = 0;
        }
    }

    /// <summary>
    /// Lays a size by size grid of floor tiles centred near the origin. size / 2 is integer
    /// division: size 3 gives 1, so tiles sit at -1..1; size 4 gives 2, so tiles sit at -2..1 and
    /// lean toward negative.
    /// </summary>
    void CreatePlatform(int size = 3)
    {
        PlatformSize = size;

        for (int i = 0; i < size; ++i)
        {
            for (int j = 0; j < size; ++j)
            {
                GameObject floor = Instantiate(Resources.Load("Floor")) as GameObject;
                floor.name = "Floor";
                floor.transform.position = new Vector3(j - Mathf.Floor(size / 2), 0, i - Mathf.Floor(size / 2));
                floor.transform.eulerAngles = Vector3.zero;
                floor.transform.SetParent(GameObject.Find("Station").transform);
                floor.SetActive(true);
                Global_Objects.Add(floor);
            }
        }

        UpdateStructureAll();
        Time.timeScale = 1.0f;

        // StartCoroutine runs Intro up to its first yield before returning, so Intro's hiding of
        // the GUI, station and player happens before GameBegin runs.
        StartCoroutine(Intro());

        GameBegin();
    }

    /// <summary>
    /// Plays the opening sequence. It hides the world and GUI, fades seven text lines in and out
    /// with extra effects on set lines, then lowers the camera while the black overlay fades out.
    /// When no key was pressed it plays two voiced radio lines and a Com message, fades back to
    /// black, and finally loads the scene either way.
    /// </summary>
    IEnumerator Intro()
    {
        TextMeshProUGUI text = GetCanvas("Black").transform.Find("Title").GetComponent<TextMeshProUGUI>();
        text.text = "";
        LockCamera = false;
        AudioSource music = GetCanvas("Black").transform.Find("Music").GetComponent<AudioSource>();
        GetCanvas("GUI").gameObject.SetActive(false);
        GetCanvas("Black").transform.Find("salute").gameObject.SetActive(true);
        GetCanvas("Black").transform.Find("skip").gameObject.SetActive(true);
        GetCanvas("Com").transform.Find("dialogue/radio_sound").gameObject.SetActive(false);
        GameObject.Find("MainAsteroid").gameObject.SetActive(false);
        GameObject.Find("Station").gameObject.SetActive(false);
        IntroObject[0].SetActive(true);
        PlayerObj.gameObject.SetActive(false);
        Camera.main.gameObject.GetComponent<AudioListener>().enabled = true;

        text = GetCanvas("Black").transform.Find("Gametitle").GetComponent<TextMeshProUGUI>();
        text.gameObject.SetActive(true);
        text.color = Color.clear;
        CanvasGroup main = GameObject.Find("Canvas/Black").GetComponent<CanvasGroup>(); main.alpha = 1;
        bool skip = false;
        TextMeshProUGUI t = main.transform.Find("info").GetComponent<TextMeshProUGUI>();
        yield return new WaitForSeconds(2.0f);

        List<string> desc = new List<string>(0);
        desc.Add("A földi delegáció úgy határozott, hogy létre kívánja hozni bolygónk első kereskedelmi és intergalaktikus űrállomását.");
        desc.Add("Az eddigi próbálkozások eltérő országok részéről kudarcba fulladtak az állandó konfliktusok miatt.");
        desc.Add("Hosszú idő után felmérték, hogy az emberiség kizárólag összefogással érheti el magasztos célját, hogy idegen civilizációkkal vegyék fel a kapcsolatot.");
        desc.Add("Egy megfelelő emberre volt szükségük, aki majd közvetlenül az űrből irányíthatja a projektet, és probléma esetén azonnal beavatkozhat.");
        desc.Add("Több száz jelentkező közül kizárólag egyetlen ember volt, aki nem csak parancsokat teljesített. Tudta, hogy ez létezésének legfőbb célja.");
        desc.Add("Elkezdődött a Spaceport Projekt, az emberiség legnagyobb és egyben legfontosabb kihívása, ahol Te irányítod a küldetést.");
        desc.Add("Készen állsz kiépíteni az emberiség és egyben jövőd útját?");

        // The skip hint is only visible during the first two-second wait.
        GetCanvas("Black").transform.Find("skip").gameObject.SetActive(false);

        float lerp;
        for (int i = 0; i < desc.Count; ++i)
        {
            t.text = desc[i];
            lerp = 0;
            while (lerp < 1.0f)
            {
                lerp += Time.deltaTime * 0.8f;
                t.color = Color.white * lerp;
                // Index 6 is the last of the seven lines and also fades in the game title; index 3
                // fades the salute image in and index 4 fades it out. Adding or removing lines
                // moves these effects.
                if (i == 6)
                {
                    text.color = Color.white * lerp;
                    // When the last line reaches full brightness, it holds for an extra second
                    // before the fade-in loop ends.
                    if (lerp >= 1.0f) { yield return new WaitForSeconds(1.0f); }
                }
                else if (i == 3)
                {
                    GetCanvas("Black").transform.Find("salute").GetComponent<Image>().color = Color.white * lerp;
                }

                // Any key sets skip. Every later loop checks skip before it yields, so each one
                // exits on its first pass and the sequence jumps forward.
                if (skip || Input.anyKeyDown) { skip = true; break; }
                yield return null;
            }

            lerp = 0;
            while (lerp < 5.0f) { lerp += Time.deltaTime; if (skip || Input.anyKeyDown) { skip = true; break; } yield return null; }
            // Music starts after the second line's hold. A skip during the first line breaks out
            // before this point, so music.Play is never called; a skip during the second line
            // still starts it.
            if (i == 1) { music.Play(); }

            lerp = 1;
            while (lerp > 0.0f)
            {
                lerp -= Time.deltaTime * 0.8f;
                t.color = Color.white * lerp;
                if (i == 6) { text.color = Color.white * lerp; }
                else if (i == 4) { GetCanvas("Black").transform.Find("salute").GetComponent<Image>().color = Color.white * lerp; }
                if (skip || Input.anyKeyDown) { skip = true; break; }
                yield return null;
            }

            if (skip) { break; }
        }

        float lerp2 = 0;
        while (lerp2 < 3.0f)
        {
            lerp2 += Time.deltaTime;
            if (skip || Input.anyKeyDown) { skip = true; break; }
            yield return null;
        }
        GetCanvas("Black").transform.Find("salute").gameObject.SetActive(false);
        GetCanvas("Black").transform.Find("skip").gameObject.SetActive(false);

        t.text = "";
        text.color = Color.clear;
        lerp2 = 0;
        while (lerp2 < 3.0f) { lerp2 += Time.deltaTime; if (skip || Input.anyKeyDown) { skip = true; break; } yield return null; }
        GameObject.Find("Spacepath_l").gameObject.SetActive(false);
        GameObject.Find("Spacepath_r").gameObject.SetActive(false);
        GameObject.Find("Lighting/Stardust").gameObject.SetActive(false);
        GameObject.Find("Lighting/Microstone").gameObject.SetActive(false);

        // Sets the camera height to 15, but the fade loop below immediately moves it to between 30
        // and 20.
        Camera.main.transform.position = new Vector3(0, 15, 0);
        Camera.main.farClipPlane = 50;

        // Sets the in-game clock to 3:00 and moves the sun to match.
        Gametime_h = 3; Gametime_m = 0;
        ChangeSunPosition();

        AudioSource audio = GameObject.Find("Intro/ambient_sound").GetComponent<AudioSource>();
        audio.volume = 0.0f;
        audio.Play();
        lerp = 1.0f;
        // With a step of 0.2 per second, this fade takes about 5 seconds. The camera moves from y
        // 30 down to 20, the music fades out and the ambient sound fades in by the same amount.
        while (lerp > 0)
        {
            lerp -= Time.deltaTime * 2.0f * 0.1f;
            main.alpha = lerp;
            music.volume = lerp;
            audio.volume = 1.0f - lerp;
            Camera.main.transform.position = new Vector3(0, 20 + lerp * 10, 0);
            if (skip || Input.anyKeyDown) { skip = true; break; }
            yield return null;
        }

        // The voiced exchange only plays when the sequence was never skipped.
        if (!skip)
        {
            yield return new WaitForSeconds(2.0f);

            audio = GameObject.Find("Intro/speak2").GetComponent<AudioSource>();
            AudioSource audio2 = GameObject.Find("Intro/speak1").GetComponent<AudioSource>();

            audio.Play();

            GetCanvas("Intro").transform.Find("bg/Ship").GetComponent<TextMeshProUGUI>().text = "<color=#0af><b>Irányítóközpont:</b></color>\r\nKözpont az 'SPS-1' jelű hajónak.\r\nHamarosan megérkezel a kijelölt területre,\r\nügyelj az állomás körüli törmelékmezőre.";
            GetCanvas("Intro").gameObject.SetActive(true);
            // Each radio line stays on screen for a fixed time, 6.5 s here and 5.5 s for the
            // reply, and then its audio is paused.
            yield return new WaitForSeconds(6.5f);
            audio.Pause();
            GetCanvas("Intro").gameObject.SetActive(false);

            yield return new WaitForSeconds(1.5f);

            audio2.Play();

            GetCanvas("Intro").transform.Find("bg/Ship").GetComponent<TextMeshProUGUI>().text = "<color=#0af><b>Pilóta:</b></color>\r\n'SPS-1' központnak. Értettem! Már látjuk a célpontot.\r\nEz esetben a megadott ponttól további 200 méterre állunk meg.";
            GetCanvas("Intro").gameObject.SetActive(true);
            yield return new WaitForSeconds(5.5f);
            audio2.Pause();
            GetCanvas("Intro").gameObject.SetActive(false);

            yield return new WaitForSeconds(2.0f);
            GetCanvas("Com").GetComponent<ComSat>().Message(40, "Pilóta", "Nos.. van egy jó és egy rossz hírem.", "Értem");
            yield return new WaitForSeconds(1.0f);

            // Fades the black overlay back in over one second while the camera rises from y 20
            // back to 30.
            lerp = 0;
            while (lerp < 1.0f)
            {
                lerp += Time.deltaTime * 1.0f;
                main.alpha = lerp;
                Camera.main.transform.position = new Vector3(0, 20 + lerp * 10, 0);
                yield return null;
            }

            yield return new WaitForSeconds(1.0f);
        }

        // Reached whether or not the sequence was skipped.
        PrepareLoadGame("mem:scene_01");
    }

    /// <summary>
    /// Adds ".txt" when missing, so "save" becomes "save.txt". SaveLoadCalled is stamped before the
    /// ScriptChanged check, so a refused save still updates it. The file name is stored as the
    /// latest save in PlayerPrefs, and the SaveLoad.SaveGame coroutine does the writing.
    /// </summary>
    void SaveGame(string filename = "save.txt")
    {
        if (!filename.EndsWith(".txt")) { filename += ".txt"; }
        SaveLoadCalled = Time.realtimeSinceStartup;
        if (ScriptChanged) { ShowGameInfo("<color=#f00>Script changed, cant save!</color>"); return; }
        gameFile = filename;
        PlayerPrefs.SetString("latestsave", filename);
        Vector3 pos = PlayerObj.transform.position;
        if (pos.y < 0) { pos.y = 0; }

        StartCoroutine(SaveLoad.SaveGame(filename));
    }

    /// <summary>
    /// Writes a "level:N" header for each level, then StructuresSize rows per level. Each row
    /// covers one value of the third index and each character one value of the first index. Values
    /// 0..9 are written as a digit and anything else as ".". For example, one level of size 2
    /// holding 5 and 12 on its first row becomes "\r\nlevel:0\r\n5.\r\n..".
    /// </summary>
    string SaveAirPressure()
    {
        string b = "";
        for (int l = 0; l < StructureLevels; l++)
        {
            b += "\r\nlevel:" + l.ToString();
            for (int i = 0; i < StructuresSize; ++i)
            {
                b += "\r\n";
                for (int j = 0; j < StructuresSize; ++j)
                {
                    if (AirPressure[j, l, i] >= 0 && AirPressure[j, l, i] <= 9) { b += AirPressure[j, l, i].ToString(); }
                    else { b += "."; }
                }
            }
        }
        return b;
    }

    /// <summary>
    /// Reads the SaveAirPressure layout back. A header sets the level and restarts the row counter,
    /// and each other row fills one z line with its character index as x. The leading empty row
    /// from the first CRLF bumps z, but the header right after resets it. "." cells are not
    /// written, so they keep whatever AirPressure already held.
    /// </summary>
    void LoadAirPressure(string data)
    {
        string[] rows = data.Split("\r\n");
        int level = 0;
        int z = 0;
        for (int j = 0, js = rows.Length; j < js; ++j)
        {
            if (rows[j].StartsWith("level:"))
            {
                // A header that does not parse stops the whole load, and later levels are not
                // read.
                if (!int.TryParse(rows[j].Split(":")[1], out level)) { Debug.LogError("LoadAirPressure 'level' TryParse failed! -> '" + rows[j].Split(":")[1] + "'"); return; }
                z = 0;
            }
            else
            {
                string textRow = rows[j];
                for (int i = 0, s = textRow.Length; i < s; ++i)
                {
                    string c = textRow.Substring(i, 1);
                    if (c != ".")
                    {
                        try
                        {
                            // Indices past StructuresSize are logged, and any exception raised in
                            // this block is discarded so the cell is skipped.
                            if (i > StructuresSize || z > StructuresSize) { AirPressure[i, level, z] = 0; Debug.Log($"Out of range -> {i}, {level}, {z}"); }
                            else
                            {
                                // A character that is not a digit logs an error and stops the
                                // load.
                                if (!int.TryParse(c, out AirPressure[i, level, z])) { Debug.LogError("LoadAirPressure 'value' TryParse failed! -> '" + c + "'"); return; }
                            }
                        }
                        catch { }
                    }
                }
                z++;
            }
        }
    }

    /// <summary>
    /// Waits while loadGameTimer stays above zero. When it runs out, the loading screen shows an
    /// error, waits for a key press and reloads scene 0. Other code has to keep refreshing
    /// loadGameTimer to hold this off, as GameBegin does.
    /// </summary>
    IEnumerator LoadGameWatcher()
    {
        while (loadGameTimer > 0.0f) { yield return new WaitForFixedUpdate(); loadGameTimer -= Time.deltaTime; }
        GameObject.Find("Canvas/Black").GetComponent<CanvasGroup>().transform.Find("info").GetComponent<TextMeshProUGUI>().text = "<color=#f00>An error occurred while loading!</color>\r\nPress any key..";
        while (!Input.anyKeyDown) { yield return new WaitForFixedUpdate(); }
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Empties all five global lists without destroying their objects, and frees and shows the
    /// cursor.
    /// </summary>
    void ResetScene()
    {
        ShowInteractables = false; FreeCamMode = false;
        onLevel = 0; Cursor.visible = true; Cursor.lockState = CursorLockMode.None;
        Global_Objects.Clear(); Global_Units.Clear(); Global_Rooms.Clear(); Global_Ships.Clear(); Global_Asteroids.Clear();
    }

    /// <summary>
    /// Announces the shower, waits 5 s, then speeds up the ambient particles and closes the
    /// shutters of every "Window" Buildable. A Microstone is spawned every 1.5 s at y 1, x 20..30,
    /// z 30..40, and each is destroyed after 30 s. With timer 6, spawns come at about 0, 1.5, 3 and
    /// 4.5 s, giving about four stones. Afterwards the particles and shutters are restored and the
    /// flag is cleared.
    /// </summary>
    IEnumerator SendMicrometeors(float timer)
    {
        MeteorsOnTime = true;
        ShowNews("!! Meteorzápor !!#important", true);
        yield return new WaitForSeconds(5.0f);
        ParticleSystem p = GameObject.Find("Lighting/Microstone/particles").GetComponent<ParticleSystem>();
        // ParticleSystem module structs write straight through to the system, so setting them on
        // these locals changes the emitter.
        var main = p.main; var emission = p.emission;
        main.startSpeed = new ParticleSystem.MinMaxCurve(5.0f, 10.0f);
        emission.rateOverTime = 5.0f;
        foreach (GameObject g in Global_Objects)
        {
            Buildable bu = g.GetComponent<Buildable>();
            if (bu && bu.Item == "Window") { bu.ShutterMode(true); }
        }
        float timeout = Time.realtimeSinceStartup + timer;
        while (timeout > Time.realtimeSinceStartup)
        {
            GameObject go = Instantiate(Resources.Load("Microstone")) as GameObject;
            go.name = "Microstone";
            go.transform.position = new Vector3(Random.Range(20.0f, 30.0f), 1, Random.Range(30.0f, 40.0f));
            Destroy(go, 30.0f);
            yield return new WaitForSeconds(1.5f);
        }
        main.startSpeed = new ParticleSystem.MinMaxCurve(0.5f, 2.0f);
        emission.rateOverTime = 0.5f;
        foreach (GameObject g in Global_Objects)
        {
            Buildable bu = g.GetComponent<Buildable>();
            if (bu && bu.Item == "Window") { bu.ShutterMode(false); }
        }
        MeteorsOnTime = false;
    }

    /// <summary>
    /// Places the starting pack, builds the rooms and hides the floors under rooms, and applies
    /// mission start settings. It returns true on every path.
    /// </summary>
    bool GameBegin()
    {
        GameObject g = null;
        // Items are spaced one unit apart along x around the origin. With 4 items, half is 2 and
        // they sit at x = -2, -1, 0 and 1.
        float half = StartingPack.Count / 2.0f;
        if (StartingPack != null)
        {
            for (int i = 0; i < StartingPack.Count; ++i)
            {
                // Each item keeps the load watcher's timer at one second.
                loadGameTimer = 1;
                bool isFast = false;
                for (int j = 0; j < Global_Objects.Count; ++j)
                {
                    if (Global_Objects[j].name == StartingPack[i].name) { isFast = true; break; }
                }
                if (!isFast)
                {
                    // "(Clone)" is removed so the names match the prefab names. The check above
                    // then finds objects that are already placed, and a second call does not spawn
                    // duplicates.
                    g = Instantiate(StartingPack[i]); g.name = g.name.Replace("(Clone)", "");
                    g.transform.position = new Vector3(0 - half + i, 1, 0);
                    g.transform.eulerAngles = Vector3.zero;
                    // Items with an air capacity start full, and ChangeAirPressure(0) applies that
                    // value without adding any pressure.
                    if (g.GetComponent<ItemType>().Properties.MaxAirPressure > 0)
                    {
                        g.GetComponent<ItemType>().Properties.AirPressure = g.GetComponent<ItemType>().Properties.MaxAirPressure;
                        g.GetComponent<ItemType>().ChangeAirPressure(0);
                    }
                    Global_Objects.Add(g);
                }
            }
        }

        for (int j = 0, js = Global_Rooms.Count; j < js; ++j) { Area_Create(Global_Rooms[j].init, Global_Rooms[j].id); }

        Debug.Log("<color=#a0f>Hidden area teszt</color>");
        // Every room with a grid is marked hidden. The element is copied out, changed and stored
        // back, so the change lands in the list.
        for (int i = 0; i < Global_Rooms.Count; i++) { if (Global_Rooms[i].grid != null) { RoomsData r = Global_Rooms[i]; r.hidden = true; Global_Rooms[i] = r; } }
        for (int i = 0; i < Global_Rooms.Count; ++i)
        {
            if (Global_Rooms[i].hidden)
            {
                for (int j = 0; j < Global_Rooms[i].grid.Count; ++j)
                {
                    Vector2Int gp = Global_Rooms[i].grid[j];
                    // StructureList is indexed [x, level, z], and init.y - 1 selects the floor
                    // level under the room.
                    List<GameObject> foreGround = StructureList[gp.x, (int)Global_Rooms[i].init.y - 1, gp.y];
                    for (int k = 0; k < foreGround.Count; ++k)
                    {
                        if (foreGround[k].name == "Floor")
                        {
                            foreGround[k].transform.Find("hidden").gameObject.SetActive(true);
                            // The hidden overlay's layer is changed when the player is not on the
                            // room's height. For example, a player at y 0.4 rounds to 0, a room at
                            // y 1 does not match, and the overlay is put on layer 10.
                            if (Mathf.Round(PlayerObj.transform.position.y) != (int)Global_Rooms[i].init.y) { foreGround[k].transform.Find("hidden").gameObject.layer = 10; }
                        }
                    }
                }
            }
        }

        // When a mission is set, the space paths, GUI and drawing of the GUI are switched off, the
        // mission intro object is shown, the clock is set to 3:00 and Com_Delay is set to 15.
        if (mission > 0)
        {
            GameObject.Find("Spacepath_l").gameObject.SetActive(false);
            GameObject.Find("Spacepath_r").gameObject.SetActive(false);
            guiEnabled = false;
            IntroObject[1].SetActive(true);
            GetCanvas("GUI").gameObject.SetActive(false);
            Gametime_h = 3; Gametime_m = 0; ChangeSunPosition();
            Com_Delay = 15.0f;
        }
        return true;
    }
}
