/*
 * Routes clicks and value changes from named UI objects to game actions, and holds helpers for the
 * news ticker, asteroid spawning, room rentals, the game clock and travel monitor screens.
 * ChangeOnGUI matches the sender's GameObject name and acts on it. Room edits use selectedRoomID
 * to pick an entry of Global_Rooms; the entry is read, changed, stored back at that index and
 * passed to ChangeRoom. The save and load screens both rebuild a list of save files, newest first,
 * from Application.persistentDataPath. Gametime_Tick advances the clock in game minutes, and each
 * change of minute also calls ControlShips; every call turns the scene light and the atmosphere.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

public partial class sp_ctrl : MonoBehaviour {

    /// <summary>
    /// Each branch matches one exact UI object name, except the room type entries, which are
    /// matched by the prefix "room_type_". A name that matches no branch is only logged at the end.
    /// </summary>
    public void ChangeOnGUI (GameObject go) {
        if (go.name == "continuegame") {
            // PlayerPrefs.GetString returns an empty string when the key is missing, so nothing is
            // loaded until a save has been recorded under "latestsave".
            string filename = PlayerPrefs.GetString("latestsave");
            if (filename != "") {
                PrepareLoadGame(filename);
            }
        } else if (go.name == "updateapp") {
            StartCoroutine( DownloadSetup() );
        } else if (go.name == "HideGauge") {
            // The gauge slides between x = 80 and x = -80, and the two buttons swap visibility so
            // that only the opposite action can be clicked.
            GetCanvas("GUI/AirGauge").GetComponent<RectTransform>().anchoredPosition = new Vector2(80,150);
            GetCanvas("GUI/AirGauge/HideGauge").gameObject.SetActive(false);
            GetCanvas("GUI/AirGauge/ShowGauge").gameObject.SetActive(true);
        } else if (go.name == "ShowGauge") {
            GetCanvas("GUI/AirGauge").GetComponent<RectTransform>().anchoredPosition = new Vector2(-80,150);
            GetCanvas("GUI/AirGauge/HideGauge").gameObject.SetActive(true);
            GetCanvas("GUI/AirGauge/ShowGauge").gameObject.SetActive(false);
        }
        //-------------------- Color map
        else if (go.name == "colormap") {
            Vector2 mousePos = Input.mousePosition;
            Color pickedColor = Color.white;
            Vector2 colsize = go.GetComponent<RectTransform>().sizeDelta;

            // Converts the mouse position from screen pixels to pixel coordinates on the colour
            // map texture, measured from the screen centre. Example: a 1920x1080 screen,
            // CanvasScale 1, a 256x256 map and the mouse at (1000,600) give (40,60) from the
            // centre and then (168,188) on the texture.
            mousePos.x -= Screen.width / 2;
            mousePos.y -= Screen.height / 2;
            mousePos.x /= CanvasScale;
            mousePos.y /= CanvasScale;
            mousePos.x += colsize.x / 2;
            mousePos.y += colsize.y / 2;

            pickedColor = ((Texture2D)go.GetComponent<Image>().mainTexture).GetPixel( (int)mousePos.x, (int)mousePos.y );
            
            // Only fully opaque pixels count. A click on a transparent part of the map changes
            // nothing and leaves the picker open.
            if(pickedColor.a >= 1.0F){
                GetCanvas("Tablet/Bar/room_color").GetComponent<Image>().color = pickedColor;
                go.transform.Find("picker").GetComponent<RectTransform>().anchoredPosition = mousePos;
                // selectedRoomID is used here as an index into Global_Rooms, not matched against
                // RoomsData.id.
                RoomsData updated = Global_Rooms[selectedRoomID];
                updated.color = pickedColor;
                Global_Rooms[selectedRoomID] = updated;
                ChangeRoom(selectedRoomID);
                GetCanvas("Tablet/cmap_bg").SetActive(false);
            }
        }

        else if (go.name == "room_lightin") {
            // The slider value is cut to an int before it is stored as the light intensity.
            int lightInVal = (int)go.GetComponent<Slider>().value;
            RoomsData updated = Global_Rooms[selectedRoomID];
            updated.lightIntensity = lightInVal;
            Global_Rooms[selectedRoomID] = updated;
            ChangeRoom(selectedRoomID);
        }

        //-------------------- Room type drop down menu
        else if (go.name == "room_dropdown") {
            // Toggles the list. When it opens, the child whose index equals the room's type is
            // coloured green, so the child order of the list must follow the type numbers.
            go.transform.Find("List").gameObject.SetActive( !go.transform.Find("List").gameObject.activeSelf );
            if(go.transform.Find("List").gameObject.activeSelf){
                RoomsData cr = Global_Rooms[selectedRoomID];
                for(int kidno = 0; kidno < GetCanvas("Tablet/Bar/room_dropdown/List").transform.childCount; kidno++){
                    Color txtCol;
                    if(kidno == cr.type){ txtCol = Color.green; }else{ txtCol = Color.white; }
                    GetCanvas("Tablet/Bar/room_dropdown/List").transform.GetChild(kidno).GetComponent<TextMeshProUGUI>().color = txtCol;
                }
            }
        }
        // Room type selected: 
        else if (go.name.StartsWith("room_type_")) {
            GetCanvas("Tablet/Bar/room_dropdown/List").SetActive(false);
            // For a name such as "room_type_3", splitting on "_" gives "room", "type" and "3", so
            // the type becomes 3. A name without a number in that place makes int.Parse throw.
            int selectedRoomType = int.Parse(go.name.Split("_")[2]);
            GetCanvas("Tablet/Bar/room_dropdown/room_type").GetComponent<TextMeshProUGUI>().text = go.GetComponent<TextMeshProUGUI>().text;
            RoomsData updated = Global_Rooms[selectedRoomID];
            updated.type = selectedRoomType;
            Global_Rooms[selectedRoomID] = updated;
            ChangeRoom(selectedRoomID);
        }

        //-------------------- Room name input field
        else if (go.name == "room_name") {
            RoomsData updated = Global_Rooms[selectedRoomID];
            updated.name = go.GetComponent<TMP_InputField>().text;
            Global_Rooms[selectedRoomID] = updated;
            ChangeRoom(selectedRoomID);
        }

        //-------------------- Room color map menu "open" button pressed
        else if (go.name == "room_color") {
            GetCanvas("Tablet/cmap_bg").SetActive(true);
        }

        // -------------------- Room for rent toggle button pressed
        else if (go.name == "tablet_rentable") {

        }
        // -------------------- Roomdata table close button pressed
        else if (go.name == "tablet_close") {
            // The dropdown list is closed first, so it is not still open the next time the tablet
            // appears. selectedRoomID = -1 marks that no room is selected.
            GetCanvas("Tablet/Bar/room_dropdown/List").SetActive(false);
            TabletMenuVisible = false;
            GetCanvas("Tablet").SetActive(false);
            selectedRoomID = -1;
        }
        // -------------------- Room for removing button pressed
        else if (go.name == "tablet_clear_room") {
            GetCanvas("Tablet/Bar/room_dropdown/List").SetActive(false);
            TabletMenuVisible = false;
            GetCanvas("Tablet").SetActive(false);
            // RemoveRoom is given the id before selectedRoomID is reset, because the reset would
            // lose it.
            RemoveRoom(selectedRoomID);
            selectedRoomID = -1;
        }

        //-------------------- Config screen sliders
        else if (go.name == "Slider_quality") {
            // The slider value is used directly as a quality level index and as the index into
            // QualitySettings.names for the label.
            int val = (int)go.GetComponent<Slider>().value;
            QualitySettings.SetQualityLevel( val );
            string[] names = QualitySettings.names;
            go.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = "<color=#0af>Megjelenítés:</color> " + names[val];
        } else if (go.name == "Slider_framerate") {
            int val = (int)go.GetComponent<Slider>().value;
            string txt = "(vsync)";
            // At the slider's maximum, vsync is turned on. Below it, vsync is turned off, because
            // Unity ignores targetFrameRate while vSyncCount is above 0. Example: with a maximum
            // of 120, the value 60 gives vSyncCount 0, a target of 60 and the label "60 fps".
            if(val >= go.GetComponent<Slider>().maxValue){
                QualitySettings.vSyncCount = 1;
            }else{
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = val;
                txt = val.ToString() + " fps";
            }
            go.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = "<color=#0af>Képfrissítés (max):</color> " + txt;
        } else if (go.name == "Slider_aipath") {
            int val = (int)go.GetComponent<Slider>().value;
            string sContent;
            // 0 selects the first label. Any other value selects the second, and the raw value is
            // stored in PathFinding.PathMode.
            if(val == 0){ sContent = "Egyszerű"; }else{ sContent = "Összetett"; }
            PathFinding.PathMode = val;
            go.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = "<color=#0af>Útvonaltervező:</color> " + sContent;
        } else if (go.name == "Slider_guisize") {
            float val = go.GetComponent<Slider>().value;
            go.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = "<color=#0af>Kezelőfelület mérete:</color> " + val.ToString() + "%";
            // Converts a percentage to a scale factor, for example 150 to 1.5. The colour map
            // click handling also divides by CanvasScale.
            CanvasScale = (val / 100);
            GameObject.Find("Canvas").GetComponent<CanvasScaler>().scaleFactor = CanvasScale;
        }

        //-------------------- Computer screen events:
        else if (go.name == "station_gates") {

        }
        else if (go.name == "station_title") {

        }
        else if (go.name == "station_callship") {

        }
        else if (go.name == "station_closebar") {
            // Closing the computer screen gives control back and clears the ComputerShow flag.
            ComputerCanvas.SetActive(false);
            ControlEnabled = true;
            ComputerShow = false;
        }

        //-------------------- Mainmenu system events
        else if (go.name == "exit_no") {
            CloseMainmenu();
        }
        else if (go.name == "exit_yes" || go.name == "quit") {
            Debug.Log("Close App");
            Application.Quit();
        }
        else if (go.name == "newgame") {
            StartCoroutine(StartNewGame());
        }
        else if (go.name == "savegame") {
            // Lists every file in the save folder. Only names ending in ".txt" become rows below.
            FileInfo[] filedates = new DirectoryInfo(Application.persistentDataPath).GetFiles();
            // Starts at child 1 so that the template at index 0, expected to be file_def, is kept.
            // Unity's Destroy is deferred to the end of the frame, so childCount does not shrink
            // during this loop.
            for(int i=1; i<SaveLoadList.transform.childCount; i++){ // Remove all item but file_def
                Destroy(SaveLoadList.transform.GetChild(i).gameObject);
            }
            SaveLoadFiles.Clear();
            List<FileInfo> orderedByDate = new List<FileInfo>(0);

            // Churn: order files by Last write descending
            foreach (var fi in filedates){
                if(orderedByDate.Count > 0){
                    bool inserted = false;
                    for(int sh=0; sh<orderedByDate.Count; sh++){
                        if(orderedByDate[sh].LastWriteTime.Subtract(fi.LastWriteTime).TotalSeconds > 0.0f){
                            orderedByDate.Insert(sh, fi);
                            inserted = true;
                            break;
                        }
                    }
                    if(!inserted){ orderedByDate.Add(fi); }
                }else{ orderedByDate.Add(fi); }
            }
            orderedByDate.Reverse();

            for(int s=0; s<orderedByDate.Count; s++){
                // SaveLoadFiles gets the name without ".txt" in the same order as the rows that
                // are created, so a row's position can be matched to its file name.
                if(orderedByDate[s].Name.EndsWith(".txt")){
                    SaveLoadFiles.Add(orderedByDate[s].Name.Replace(".txt",""));
                    // Each row is a copy of the file_def template. The copy starts in the
                    // template's active state, so it is switched on at the end.
                    GameObject newfile = Instantiate(SaveLoadList.transform.Find("file_def").gameObject);
                    newfile.transform.SetParent(SaveLoadList.transform);
                    newfile.name = "file";
                    string fdate = orderedByDate[s].LastWriteTime.ToString();
                    // Adds a leading zero to hours below 10 by replacing ". H" with ". 0H". This
                    // changes the text only in date formats where the hour follows ". ".
                    if(orderedByDate[s].LastWriteTime.Hour < 10){ fdate = fdate.Replace(". "+orderedByDate[s].LastWriteTime.Hour, ". 0"+orderedByDate[s].LastWriteTime.Hour); }
                    newfile.transform.Find("date").GetComponent<TextMeshProUGUI>().text = "["+fdate+"]";
                    newfile.GetComponent<TextMeshProUGUI>().text = orderedByDate[s].Name.Replace(".txt","");
                    newfile.SetActive(true);
                }
            }
            // Puts the shared panel in save mode: it shows the name field and labels the action
            // button for saving.
            GetCanvas("EscapePrompt/saveload/Title").GetComponent<TextMeshProUGUI>().text = "Játék mentése";
            GetCanvas("EscapePrompt/saveload/save_name").gameObject.SetActive(true);
            GetCanvas("EscapePrompt/saveload/saveload_do/Text").GetComponent<TextMeshProUGUI>().text = "Mentés";
            if(gameFile != ""){
                // Only the last path segment, without .txt, is offered as the default name.
                // Quicksave and autosave names are never proposed, so they are not overwritten by
                // accident.
                String[] fPaths = gameFile.Split('/'); // Remove any other folders from filename
                // Both checks look only at the last path segment, so folders in gameFile do not
                // affect the quicksave and autosave test.
                if(!fPaths[fPaths.Length-1].StartsWith("quicksave") && !fPaths[fPaths.Length-1].StartsWith("autosave")){
                    GetCanvas("EscapePrompt/saveload/save_name").GetComponent<TMP_InputField>().text = fPaths[fPaths.Length-1].Replace(".txt","");
                }else{
                    GetCanvas("EscapePrompt/saveload/save_name").GetComponent<TMP_InputField>().text = "";
                }
            }else{
                GetCanvas("EscapePrompt/saveload/save_name").GetComponent<TMP_InputField>().text = "";
            };
            // The escape background is hidden while the panel is shown. SaveLoadMode records which
            // of the two modes the panel is in.
            GetCanvas("EscapePrompt/bg").SetActive(false);
            GetCanvas("EscapePrompt/saveload").SetActive(true);
            SaveLoadMode = "save";
        }
        else if (go.name == "loadgame") {
            // Builds the same newest-first list as the save branch. In load mode the name field is
            // hidden instead of filled.
            FileInfo[] filelist = new DirectoryInfo(Application.persistentDataPath).GetFiles();
            for(int i=1; i<SaveLoadList.transform.childCount; i++){ // Remove all item but file_def
                Destroy(SaveLoadList.transform.GetChild(i).gameObject);
            }
            SaveLoadFiles.Clear();
            List<FileInfo> orderedByDate = new List<FileInfo>(0);
            
            // Churn: order files by Last write descending
            foreach (var fi in filelist){
                if(orderedByDate.Count > 0){
                    bool inserted = false;
                    for(int sh=0; sh<orderedByDate.Count; sh++){
                        if(orderedByDate[sh].LastWriteTime.Subtract(fi.LastWriteTime).TotalSeconds > 0.0f){
                            orderedByDate.Insert(sh, fi);
                            inserted = true;
                            break;
                        }
                    }
                    if(!inserted){ orderedByDate.Add(fi); }
                }else{ orderedByDate.Add(fi); }
            }
            orderedByDate.Reverse();

            for(int s=0; s<orderedByDate.Count; s++){
                if(orderedByDate[s].Name.EndsWith(".txt")){
                    SaveLoadFiles.Add(orderedByDate[s].Name.Replace(".txt",""));
                    GameObject newfile = Instantiate(SaveLoadList.transform.Find("file_def").gameObject);
                    newfile.transform.SetParent(SaveLoadList.transform);
                    newfile.name = "file";
                    string fdate = orderedByDate[s].LastWriteTime.ToString();
                    if(orderedByDate[s].LastWriteTime.Hour < 10){ fdate = fdate.Replace(". "+orderedByDate[s].LastWriteTime.Hour, ". 0"+orderedByDate[s].LastWriteTime.Hour); }
                    newfile.transform.Find("date").GetComponent<TextMeshProUGUI>().text = "["+fdate+"]";
                    newfile.GetComponent<TextMeshProUGUI>().text = orderedByDate[s].Name.Replace(".txt","");
                    newfile.SetActive(true);
                }
            }
            GetCanvas("EscapePrompt/saveload/Title").GetComponent<TextMeshProUGUI>().text = "Játék betöltése";
            GetCanvas("EscapePrompt/saveload/save_name").gameObject.SetActive(false);
            GetCanvas("EscapePrompt/saveload/saveload_do/Text").GetComponent<TextMeshProUGUI>().text = "Betöltés";
            GetCanvas("EscapePrompt/bg").SetActive(false);
            GetCanvas("EscapePrompt/saveload").SetActive(true);
            SaveLoadMode = "load";
        }
        else if (go.name == "settings") {
            // Opening the settings screen turns player control off and sets the ConfigScreen flag.
            GameObject.Find("Canvas").transform.Find("Config").gameObject.SetActive(true);
            ControlEnabled = false;
            ConfigScreen = true;
        }
// -------------------------------------------------------------------
        else{
            Debug.Log("ChangeOnGUI not defined: "+go.name);
        }
    }

    /// <summary>
    /// timeScale is set to 1 first, because both the fade, which uses Time.deltaTime, and
    /// WaitForSeconds run on scaled time and would stall at a time scale of 0. The object
    /// "prepare_newgame" is kept through the scene load by DontDestroyOnLoad.
    /// </summary>
    IEnumerator StartNewGame () {
        Time.timeScale = 1;
        DontDestroyOnLoad(new GameObject(){ name = "prepare_newgame" });
        GetCanvas("Black").transform.Find("Title").GetComponent<TextMeshProUGUI>().text = "";
        CanvasGroup cg = GameObject.Find("Canvas/Black").GetComponent<CanvasGroup>();
        cg.alpha = 1;
        float lerp = 0f;
        // lerp rises by twice the frame time, so the fade takes about 0.5 seconds. A further 0.5
        // second wait follows before scene 0 is loaded.
        while(lerp < 1){
            lerp += Time.deltaTime*2;
            cg.alpha = lerp;
            yield return null;
        }
        yield return new WaitForSeconds(0.5f);
        SceneManager.LoadScene(0);
    }
    /// <summary>
    /// Undoes the menu state: it turns control back on, restores the game speed and resets the
    /// escape prompt's sub-panels, so the next opening starts on the background page.
    /// </summary>
    void CloseMainmenu () {
        GameObject mEscape = GameObject.Find("Canvas").transform.Find("EscapePrompt").gameObject;
        mEscape.SetActive(false);
        ControlEnabled = true;
        // The player's input component is switched back on only while Globals.playing is true.
        if(Globals.playing){ Player.pref.enabled = ControlEnabled; }
        Time.timeScale = gamespeed;
        MainMenuVisible = false;
        ChangePlacement(!MainMenuVisible);
        Camera.main.transform.Find("menufade").gameObject.SetActive(false);
        GetCanvas("EscapePrompt/saveload/overwrite").gameObject.SetActive(false);
        GetCanvas("EscapePrompt/bg").SetActive(true);
        GetCanvas("EscapePrompt/saveload").SetActive(false);
        GetCanvas("EscapePrompt/commandline").SetActive(false);
        // EscapePrompt was switched off above, so this always sets an alpha of 1.
        GetCanvas("GUI").GetComponent<CanvasGroup>().alpha = mEscape.activeSelf ? 0.2f : 1f;
    }

    //------------- news and alerts ---------------
    public void ShowNews (string msg, bool append = true) {
        if(msg.Contains("#important")){
            GetCanvas("News").GetComponent<RawImage>().color = new Color(0.5f,0,0,0.5f);
            GetCanvas("News/Left").GetComponent<TextMeshProUGUI>().color = new Color(1,0,0,0.75f);
            GetCanvas("News/Right").GetComponent<TextMeshProUGUI>().color = new Color(1,0,0,0.75f);
            newsText.gameObject.SetActive(false);
            GetCanvas("News/Alert").GetComponent<TextMeshProUGUI>().text = msg.Replace("#important","");
            GetCanvas("News/Alert").gameObject.SetActive(true);
            newsImportant = 10;
        }else if(newsImportant < 0){
            newsImportant = 0;
            newsText.color = new Color(0,1,0,0.75f);
            GetCanvas("News").GetComponent<RawImage>().color = new Color(0.15f,0.15f,0.15f,0.5f);
            GetCanvas("News/Left").GetComponent<TextMeshProUGUI>().color = new Color(0,1,0,0.75f);
            GetCanvas("News/Right").GetComponent<TextMeshProUGUI>().color = new Color(0,1,0,0.75f);
            newsText.gameObject.SetActive(true);
            GetCanvas("News/Alert").gameObject.SetActive(false);
        }

        // An empty message clears the text, hides the ticker and sets position and width to 0.
        if(msg == ""){                        // Stop scroll
            newsText.text = "";
            newsTextPos = 0;
            GetCanvas("News").gameObject.SetActive(false);
            newsTextWidth = 0;
        }else{
            // While a scroll is running, which means both width and position are above 0, new text
            // is added to the end. Otherwise the text is replaced and the scroll restarts from the
            // right screen edge.
            if(newsTextWidth > 0 && newsTextPos > 0){
                newsText.text += msg + " . . . ";
            }else{                                  // Start scroll
                newsText.text = " . . . " + msg + " . . . ";
                newsTextPos = Screen.width;
                newsRect.anchoredPosition = new Vector2(newsTextPos, 0);
                GetCanvas("News").gameObject.SetActive(true);
            }
            newsTextWidth = newsRect.sizeDelta.x;
        }
    }

    //-------------- asteroid generator ------------
    void CheckAsteroids(){
        // Reseeds Unity's random generator with a value from 0 to 998 drawn from the generator
        // itself. A new asteroid is made only when none exist.
        UnityEngine.Random.InitState(UnityEngine.Random.Range(0,999));
        if(Global_Asteroids.Count == 0){
            ShowNews("Ércekben gazdag aszteroida közeledik");
            CreateAsteroid();
        }
    }
    /// <summary>
    /// Zero vectors for pos and move mean "pick at random", so an exact zero position or movement
    /// can never be passed in. The defaults are x = -25 with z from 5 to 15, and a drift along x of
    /// 0.2 to 0.4.
    /// </summary>
    private void CreateAsteroid ( Vector3 pos = new Vector3(), Vector3 move = new Vector3(), float size = 1f ) {
        GameObject asteroidPrefab = Resources.Load("Asteroid") as GameObject;
        // The prefab is switched off before it is cloned, so the clone stays inactive until its
        // position, scale, ID and movement are set.
        asteroidPrefab.SetActive(false);
        GameObject newObj = Instantiate(asteroidPrefab);
        newObj.name = newObj.name.Replace("(Clone)", "");
        Asteroid aster = newObj.GetComponent<Asteroid>();
        if(pos == Vector3.zero){ pos = new Vector3(-25, 0, UnityEngine.Random.Range(5, 15)); }
        if(move == Vector3.zero){ move = new Vector3(UnityEngine.Random.Range(0.2f, 0.4f), 0, 0); }

        newObj.transform.position = pos;
        newObj.transform.eulerAngles = new Vector3(0, UnityEngine.Random.Range(0, 360), 0);
        // x and z use the given size. The height scale is a random value from 0.5 to 1.2.
        newObj.transform.localScale = new Vector3(size, UnityEngine.Random.Range(0.5f, 1.2f), size);

        aster.ID = UnityEngine.Random.Range(1000, 9999);
        aster.Movement = move;
        newObj.SetActive(true);
        Global_Asteroids.Add(newObj);
        // Gives 0 to 10 minerals, or 8 to 14 when PlayerCash is below 50.
        int minCount = UnityEngine.Random.Range(0, 11);
        if(PlayerCash < 50){ minCount = UnityEngine.Random.Range(8, 15); }
        aster.CreateMinerals( minCount );
    }

    //---------- rooms
    private bool CheckRoomsInUse(List<int> lst){
        for(int i=0; i<Global_Rooms.Count; i++){
            for(int x=0; x<lst.Count; x++){
                if(Global_Rooms[i].id == lst[x] && Global_Rooms[i].rent_npcId > 0){
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Rooms are checked in list order. Before each check, a renter that FindNpcByID cannot find is
    /// cleared from that room. Because the method returns at the first match, rooms after that
    /// match are not cleaned. A nonzero roomid takes the room with that id, even if it is already
    /// rented. With roomid 0, the first type 1 room is taken that has no renter and was not freed
    /// in the last 15 seconds. The result is the room id, or 0 when no room fits.
    /// </summary>
    public int ConnectRoomToNPC(int npcID, int roomid = 0){
        for(int i=0; i<Global_Rooms.Count; i++){
            RoomsData rd = Global_Rooms[i];
            if(rd.rent_npcId > 0 && FindNpcByID(rd.rent_npcId) == null){
                Debug.Log("Resident not found in " + rd.name + " -> " + rd.rent_npcId);
                rd.rent_npcId = 0;
                Global_Rooms[i] = rd;
            }
            // Example: a room freed at 100 s is skipped at 110 s, because 100 < 95 is false, and
            // can be taken at 116 s, because 100 < 101.
            if((roomid == 0 && rd.type == 1 && rd.rent_npcId == 0 && (rd.lastRent == 0 || rd.lastRent < Time.realtimeSinceStartup-15)) || rd.id == roomid){
                rd.rent_npcId = npcID;
                Global_Rooms[i] = rd;
                return rd.id;
            }
        }
        return 0;
    }
    /// <summary>
    /// When no room matches, both outputs stay zero. When several rooms share the id, the last one
    /// wins.
    /// </summary>
    public void GetRoomPos(int id, out Vector3 pos, out Vector2 size){
        pos = Vector3.zero; size = Vector3.zero;
        for(int i=0; i<Global_Rooms.Count; i++){
            if(Global_Rooms[i].id == id){
                pos = Global_Rooms[i].init;
                size = Global_Rooms[i].size;
            }
        }
    }
    /// <summary>
    /// Frees only the first room rented by npcID. It also stamps lastRent, so that ConnectRoomToNPC
    /// waits 15 seconds before giving that room to a new renter.
    /// </summary>
    public void DisconnectRoomFromNPC(int npcID){
        for(int i=0; i<Global_Rooms.Count; i++){
            RoomsData rd = Global_Rooms[i];
            if(rd.rent_npcId == npcID){
                rd.rent_npcId = 0;
                rd.lastRent = Time.realtimeSinceStartup;
                Global_Rooms[i] = rd;
                return;
            }
        }
    }

    //-------------- game date-time ---------------
    private int GametimeTotal(){
        // Total game minutes: day 2, 03:15 gives 2*1440 + 3*60 + 15 = 3075.
        return ((Gametime_d*1440)+(Gametime_h*60)+Gametime_m);
    }
    /// <summary>
    /// The clock stops while a level loads or the player object is inactive. The timer falls by
    /// twice the frame time, so one game minute passes every 0.5 seconds of scaled time, with
    /// minutes rolling into hours and hours into days.
    /// </summary>
    private void Gametime_Tick () {
        if(LevelLoading || !PlayerObj.activeSelf){ return; }
        if(Gametime_Timer > 0){
            Gametime_Timer -= Time.deltaTime*2;
        }else{
            Gametime_Timer = 1;
            if(Gametime_m < 59){ Gametime_m += 1; }else{ Gametime_m = 0;
                if(Gametime_h < 23){ Gametime_h += 1; }else{ Gametime_h = 0;
                    Gametime_d += 1;
                }
            }
            if(showGameDay == true){ 
                Gametime_Text.text = Gametime_d.ToString() + " days";
            }else{
                Gametime_Text.text = Gametime_h.ToString().PadLeft(2,'0') +":"+ Gametime_m.ToString().PadLeft(2,'0');
            }
            // Ships are updated once per game minute, while the sun is moved on every call.
            ControlShips(0);
        }
        ChangeSunPosition();
    }
    private void ChangeSunPosition () {
        if(SceneSun == null){ SceneSun = GameObject.Find("Lighting").transform.Find("Moon").gameObject; }
        // Minutes of the day, plus how far the current minute has run (1 - Gametime_Timer),
        // divided by 4 give degrees: a full day of 1440 minutes is 360 degrees. Example: 06:00
        // with the timer at 1 gives 90, so the light is turned to x = 180.
        float loc_time = ((Gametime_h*60) + Gametime_m + (1.0f-Gametime_Timer)) / 4;
        SceneSun.transform.localEulerAngles = Vector3.zero;
        SceneSun.transform.Rotate(new Vector3((360-loc_time)-90,95,0), Space.World);
        Quaternion newRot = Quaternion.Euler(SceneSun.transform.eulerAngles.x,SceneSun.transform.eulerAngles.y,SceneSun.transform.eulerAngles.z);
        // The x, y and z parts of the light's rotation quaternion are passed as the atmosphere
        // shader's "_Dir" vector.
        Vector4 ShaderDir = new Vector4(newRot.x, newRot.y, newRot.z, 0.0f);
        GameObject.Find("Planet_earth/Atmo").GetComponent<Renderer>().material.SetVector("_Dir", ShaderDir);
        GameObject.Find("Planet_earth/AtmoGroup").transform.localEulerAngles = Vector3.zero;
        // The atmosphere group is reset and turned around Y by the negative of the same day angle,
        // so it stays in step with the light.
        GameObject.Find("Planet_earth/AtmoGroup").transform.Rotate(-(new Vector3(0,360-loc_time-90,0)), Space.World);
    }

    //-------------- Travel Monitor
    public void ChangeTravelMonitor (string text, string gate) {
        for(int i=0; i<Global_Objects.Count; i++){
            Buildable b = Global_Objects[i].GetComponent<Buildable>();
            if(b && b.Item == "Travel Monitor"){
                StartCoroutine( _ChangeTravelMonitor(Global_Objects[i], text, gate) );
            }
        }
    }
    /// <summary>
    /// The gate text appears at once, while the info text is typed out one piece every 0.05
    /// seconds. A "&lt;br&gt;" tag is added whole, and a space is added together with the next
    /// character. Example: "A B&lt;br&gt;C" arrives as "A", " B", "&lt;br&gt;", "C", with three
    /// waits. An empty text skips the loop.
    /// </summary>
    IEnumerator _ChangeTravelMonitor(GameObject go, string infoText, string gateText){
        var info = go.transform.Find("canv/bg/info").GetComponent<TextMeshProUGUI>();
        var gate = go.transform.Find("canv/bg/gate").GetComponent<TextMeshProUGUI>();
        info.text = "";
        gate.text = gateText;
        if(infoText.Length > 0){
            for(;;){
                string ch;
                if(infoText.StartsWith("<br>")){
                    ch = infoText.Substring(0,4);
                    infoText = infoText.Substring(4);
                }else if(infoText.StartsWith(" ") && infoText.Length > 1){
                    ch = infoText.Substring(0,2);
                    infoText = infoText.Substring(2);
                }else{
                    ch = infoText.Substring(0,1);
                    infoText = infoText.Substring(1);
                }
                info.text += ch;
                if(infoText.Length == 0){ break; }
                yield return new WaitForSeconds(0.05f);
            }
        }
    }
}
