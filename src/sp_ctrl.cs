/*
 * Scene controller for the station game; this part of the class covers startup, the save/load
 * menu, the update check and setup download, and room data. Start collects UI references through
 * GetCanvas, fills console command hints, seeds the ship schedule, then branches on marker objects
 * that survive scene loads. FirstRun shows the title with time frozen, prepare_loadgame hands a
 * save path to LoadGame, prepare_newgame starts the intro, and with neither a version request
 * runs. Loading a save works by creating prepare_loadgame, fading to black and reloading scene 0,
 * so the next Start finds that marker.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Audio;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using System.IO;
using UnityEngine.Networking;
using System.Diagnostics;

public partial class sp_ctrl : MonoBehaviour
{
	public int mission = 0;
	public GameObject PlayerObj;
	public GameObject Pref_Grid;
	public GameObject Pref_floor;
	public GameObject Pref_wall;
	GameObject MenuInFront;
	public Material GhostMat, GhostMatRed;
	public GameObject SaveLoadList;
	GameObject ComputerCanvas;
	CanvasGroup JetpackCanvas;
	Outline JetpackBg;
	Image JetpackImage;
	float JetpackCtimer;
	public int walkableFloor;
	public AudioMixer audioMixer;
	public AudioMixerSnapshot[] audioSnapshots;
	float SaveLoadCalled;
	TextMeshProUGUI CashText;
	TextMeshProUGUI RepText;
	TextMeshProUGUI PopText;
	TextMeshProUGUI StructureText;
	public Material[] ZoneMat_A;
	public Material[] ZoneMat_B;
	
	#region Variables
	/// <summary>
	/// Static handle to the controller, assigned to the live instance in Start after ResetScene has
	/// run.
	/// </summary>
	public static sp_ctrl CTRL;
	
	int PlatformSize;
	TextMeshProUGUI FPS;
	float fpsTime;
	int fpsCount;
	int ConstructionAngle;
	bool MainMenuVisible;
	bool TabletMenuVisible;
	bool ZoneMode;
	public int ZoneType;
	
	bool ConfigScreen;
	
	public int PlayerCash;
	public int Reputation;
	public int Gametime_d;
	public int Gametime_h; //from 0(12-am) to 11(11-am) second 12(12-pm) - 23(23-pm) (day/night)
	public int Gametime_m; //0 to 5
	TextMeshProUGUI Gametime_Text;
	bool showGameDay;
	
	public bool JetPackOn;
	float JetPackAngle;
	public bool OnCarry;
	GameObject CarryItem;
	GameObject CarryItem2;
	ItemType CarryItemType;
	float CarryItemWeight;
	float interactDelay;
	public GameObject Load_CarryItem;
	public GameObject Load_CarryItem2;
	public bool LevelLoading;
	bool ComSatOn;
	float ControlHoldDelay;
	public bool ComputerShow;
	public bool Flashlight;
	
	/// <summary>
	/// Static, so it outlives this instance; Start overwrites it with id 1, a unit limit of 5, and
	/// transport and station title off.
	/// </summary>
	public static StationConfigData StationConfig;
	ParticleSystem.EmissionModule JetPackEffect;
	
	GameObject InteractDot;
	CanvasGroup InteractDotCanvas;
	GameObject DemolishIcon;
	TextMeshProUGUI DemolishText;
	
    Volume FreezeVolume;
	float FreezeVolumeVal;
	float Freeze;
	float PlayerAirPressure;
	public float TotalAirPressure;  //global
	float PlayerAirPressureTimer;
	bool ShowPressureMap;
	bool GameTitleVisible;
	bool FirstRun;
	bool NewGame;
	
	GameObject Gaugepin;
	GameObject Gaugepin_s;
	Image Gaugepin_f;
	TextMeshProUGUI GaugeDigit;
	float GaugeValue;
	float GaugeValueTo;
	LineRenderer Line;
	
	public int ComSatVal = 0;
	
	/// <summary>
	/// Last clicked save/load list entry; together with SaveLoadSelTime it lets SaveLoadSelected
	/// detect a double click on the same entry.
	/// </summary>
	GameObject SaveLoadSel;
	float SaveLoadSelTime;
	
	/// <summary>
	/// True while DownloadSetup is running; cleared again only when the download fails.
	/// </summary>
	bool UpdateProcess;
	bool Rooms_Highlighted;
	//****************************//
	//    Structures Variables    //
	//****************************//
	GameObject selectedZone;
	public GameObject selectedBuildable;
	public Buildable selectedBuildableData;
	int selectedBuildableExtra;
	GameObject selectedBuildablePlan;
	public float structuresChanged;
	
	public int StructuresSize = 0;  //just for debug
	public int StructureLevels = 0;  //just for debug
	
	GameObject SelectedDemolish;
	
	
	//****************************//
	//      NEWS   Variables      //
	//****************************//
	RectTransform newsRect;
	float newsTextPos;
	float newsTextWidth;
	TextMeshProUGUI newsText;
	float newsImportant;
	
	bool ScriptChanged;
	GameObject SceneSun;
	//****************************//
	//           Rooms            //
	//****************************//
	
	int playerRoomId, playerRoomIdPrev, playerRoomType;
	bool dev_autobuild;
	
	bool ComputerButton;
	float ComputerButtonTimer;
	int AirPressureVenting;
	int FreezeTimer, BreathTimer;
	float InteractHold, InteractHoldOld;
	Image InteractCircle;
	
	bool CommandCircle_Show;
	GameObject CommandCircle_Target;
	float Com_Delay;
	
	GameObject[] PathTestObj;
	Coroutine _PathTestRoutine;
	Buildable bb;
	private float playerAccX;
	private float playerAccZ;
	private float detectorTimer;
	private float PushBackPlayer;
	private bool AreaScannerActive;
	private GameObject TorchTarget;
	private bool blockInteract;
	private float checkInteractableTimer;
	private GameObject MineTarget;
	private GameObject ReadyForInteract;
	private ItemType RFI_ItemType;
	private Buildable RFI_Buildable;
	private NPC RFI_NPC;
	private bool InteractBlock;
	private GameObject OutlinedObject;
	private ItemType OutlinedObjectScr;
	private GameObject floorObject;
	public int OnStairs;   //0-normal floor   1-stairs   2-inclined floor
	public int floorType;
	private float jetpackDelay;
	public bool inElevator;
	private Elevator nearestElevator;
	private Coroutine _UsingElevator;
	private float lastGrabTry;
	private bool isometric;
	public GameObject[] IntroObject;
	private float loadGameTimer;
	public bool MeteorsOnTime;
	private float MeteorsLast;
	private float latestCallShip;
	public GameObject PipePort;
	private float radioPulse;
	private Coroutine GameInfoRun;
	private Coroutine CoInfoRun;
	private bool turnBody;
	private Transform Head;
	private float PlayerDirTimer;
	private float quake;
	private Coroutine _flickerLights;
	public bool PowerGrid;
	private bool InstantPower;
	
	#endregion
	
	/// <summary>
	/// Switching on also forces construct and zone mode on; switching off only clears the flag and
	/// leaves both modes as they were.
	/// </summary>
	public void ComSat(bool on) {
		ComSatOn = on;
		if (on) {
			ChangeConstructMode(true);
			ChangeZoneMode(true);
		}
	}
	
	
	
	//****************************//
	//    UI - 2022-09-21   
	//****************************//
	
	public GameObject GetCanvas(string name) {
	    // Searches only the direct path under the object named "Canvas"; a missing child is logged
	    // as an error and gives null.
	    Transform t;
	    
	    t = GameObject.Find("Canvas").transform.Find(name);
	    if (t) {
	        return t.gameObject;        
	    } else {
	        UnityEngine.Debug.LogError("GetCanvas not found -> " + name); 
	        return null;
	    }
	}
	
	//****************************//
	//****************************//
	private void ChangeAudioMixer(bool inSpace) {
		// Blend weights for the two mixer snapshots: in space the first snapshot gets full weight
		// and the second none, otherwise the reverse, so audioSnapshots needs at least two entries
		// in that order.
		float[] v = new float[2];
		
		if (inSpace) {
			v[0] = 1;
			v[1] = 0;
		} else {
			v[0] = 0;
			v[1] = 1;
		}		
		// The final argument is the transition time, so the change fades in over one second.
		audioMixer.TransitionToSnapshots(audioSnapshots, v, 1);
	}
	
	private void ChangePlacement (bool enabled) {
		// Looks up the placement object by name on every call and toggles its control flag; Start
		// uses it to turn placement off while the title menu is showing.
		GameObject g = GameObject.Find("PlacementTest");
		g.GetComponent<Placement>().EnabledCtrl = enabled;
	}
	//****************************//
	// START
	//****************************//
	void Start()
    {
    	//--console commands--//
	    consoleCmds.Add("freecam");
	    consoleCmds.Add("autobuild");
	    consoleCmds.Add("meteors <sec>");
	    consoleCmds.Add("addcash <amount>");
        consoleCmds.Add("additem energypod");
        consoleCmds.Add("additem materialcrate");
        consoleCmds.Add("additem torchlight");
        consoleCmds.Add("additem detector");
        consoleCmds.Add("additem renovator");
        consoleCmds.Add("additem <item>");
        consoleCmds.Add("spawn passenger");
        consoleCmds.Add("spawn worker");
        consoleCmds.Add("spawn officeworker");
        consoleCmds.Add("spawn <unit>");
        consoleCmds.Add("maxpressure");
        consoleCmds.Add("callship passenger");
        consoleCmds.Add("callship trader");
        consoleCmds.Add("callship tanker");
        consoleCmds.Add("callship <type>");
        consoleCmds.Add("timeset <hour> <min>");
        consoleCmds.Add("devinfo");
		
		// Path mode and the scene are reset before CTRL is assigned and before any UI lookups, so
		// the rest of Start works on a fresh scene.
		PathFinding.PathMode = 0;
		ResetScene();
		CTRL = this;
		Line = transform.Find("Line").GetComponent<LineRenderer>();
		// The game clock starts at 08:00 on every scene start; a loaded save can change it
		// afterwards.
		Gametime_h = 8;
		
		Pref_Grid.GetComponent<MeshRenderer>().enabled = false;
		
		
		
		// EmissionModule is a struct, but it still drives the player's jetpack particle system, so
		// setting it later controls the effect.
		JetPackEffect = PlayerObj.transform.Find("Jetpack/effect").GetComponent<ParticleSystem>().emission;
		JetpackCanvas = GetCanvas("GUI/Jetpack").GetComponent<CanvasGroup>();
	    JetpackBg = GetCanvas("GUI/Jetpack/bg").GetComponent<Outline>();
	    JetpackImage = GetCanvas("GUI/Jetpack/energy").GetComponent<Image>();
	
	    
	    CashText = GetCanvas("GUI/Cash/Text").GetComponent<TextMeshProUGUI>();
	    RepText = GetCanvas("GUI/Reputation/Text").GetComponent<TextMeshProUGUI>();;
	    PopText = GetCanvas("GUI/Population/Text").GetComponent<TextMeshProUGUI>();;
	    StructureText = GetCanvas("GUI/Structure/Text").GetComponent<TextMeshProUGUI>();;
	    Gametime_Text = GetCanvas("GUI/Gametime/Text").GetComponent<TextMeshProUGUI>();;
  	    Gaugepin = GetCanvas("GUI/AirGauge/pin").gameObject;
	    Gaugepin_s = GetCanvas("GUI/AirGauge/pin_s").gameObject;
	    Gaugepin_f = GetCanvas("GUI/AirGauge/freeze").GetComponent<Image>();
	    GaugeDigit = GetCanvas("GUI/AirGauge/bg/Value").GetComponent<TextMeshProUGUI>();

	    ComputerCanvas = GetCanvas("Computer");
	    
	    InteractCircle = GameObject.Find("Player").transform.Find("canv/bg/interact/value").GetComponent<Image>();
	
	    GetCanvas("EscapePrompt/ver").GetComponent<TextMeshProUGUI>().text = "Build version: " + Application.version;
	    
	    InteractDot = GetCanvas("InteractDot");
	    InteractDotCanvas = InteractDot.GetComponent<CanvasGroup>();
	    DemolishIcon = GetCanvas("DemolishIcon");
	    DemolishText = GetCanvas("DemolishIcon/bg/info").GetComponent<TextMeshProUGUI>();
        FreezeVolume = GameObject.Find("Lighting/Moon/Freeze").GetComponent<Volume>();
        FPS = GetCanvas("Fps/Text").GetComponent<TextMeshProUGUI>();
        
        newsRect = GetCanvas("News/mask/Text").GetComponent<RectTransform>();
        newsText = GetCanvas("News/mask/Text").GetComponent<TextMeshProUGUI>();
        
        StationConfig = default(StationConfigData);
        StationConfig.id = 1;
        StationConfig.unit_limit = 5;
		StationConfig.transport_enabled = false;
		StationConfig.station_title = false;
		
        // The dev info panel shows in the editor or when the scene holds an object named devinfo.
        if ( GameObject.Find("devinfo") || Application.isEditor) {
            GetCanvas("DevInfo").SetActive(true);
        } else {
            GetCanvas("DevInfo").SetActive(false);
        }		
		
		
		//////////////////////////////
		// FIRST RUN
		//////////////////////////////
		if ( !GameObject.Find("FirstRun") ) {
	        GameObject _dir = new GameObject();
	        _dir.name = "FirstRun";
	        FirstRun = true;
	        DontDestroyOnLoad(_dir);
	        
	        // The continue button appears only when PlayerPrefs holds a non-empty latestsave
	        // entry.
	        if ( PlayerPrefs.GetString("latestsave") != "" ) {  //continue_game.Visible
	        	GetCanvas("EscapePrompt/bg/bg_continue").gameObject.SetActive(true);
	        }
	        
	        GetCanvas("EscapePrompt").gameObject.SetActive(true);  //title visible
	        GetCanvas("EscapePrompt").transform.Find("background").gameObject.SetActive(true);
	        
			ControlEnabled = false;
			MainMenuVisible = true;
			ChangePlacement(!MainMenuVisible);
		
			// Time is frozen behind the title menu; later paths such as PrepareLoadGame and the
			// new game branch set timeScale back to 1.
			Time.timeScale = 0;
			
		}
		
		// Adds nine arrivals at the even hours 2, 4, … 18, each at minute 0 and staying 60
		// minutes.
		for (int i=2; i<20; i+=2) {
			//  hour, min, stay 
			ShipArDes_Add( i, 0, 60);
		}
		
		// The player is added first, so it sits at index 0 of Global_Units; FindNpcByID relies on
		// this and starts its search at 1.
		GlobalUnits_Add(PlayerObj);
		
		LoadZones();
		
		StartCoroutine(HideForDevText());
		
		SetGridSize(12);
		
		
		// PrepareLoadGame leaves this marker before reloading the scene; its first child's name is
		// the full save path, so that name is read and the marker destroyed after the load
		// coroutine has started.
		if (GameObject.Find("prepare_loadgame")) {
			Globals.playing = false;
			
			gameFile = GameObject.Find("prepare_loadgame").transform.GetChild(0).gameObject.name;
			StartCoroutine( LoadGame(gameFile) );
			Destroy( GameObject.Find("prepare_loadgame").gameObject );
			
		} else if ( GameObject.Find("prepare_newgame") ) {
			Destroy( GameObject.Find("prepare_newgame").gameObject );

			NewGame = true;
			Time.timeScale = 1;
			StartCoroutine(Intro());
			
		} else {
			// Only a plain start, with neither load nor new game pending, checks the server for a
			// newer build.
			StartCoroutine(GetRequest("https://game.example/version.php"));
		}
		
		Head = PlayerObj.transform.Find("Head");
		
    }

    /// <summary>
    /// Single handler for every save/load menu control, told apart by object name and, for list
    /// entries, by a parent named files; each branch returns, so one click runs one action.
    /// </summary>
    public void SaveLoadSelected(GameObject go) {
    	if (go.name == "saveload_folder") {
    		Application.OpenURL("file://" + Application.persistentDataPath);
    		return;
    	}
    	
    	if ( go.transform.parent.name== "files") {
    		string tx = go.GetComponent<TextMeshProUGUI>().text;
			go.transform.Find("selected").gameObject.SetActive(true);
		    if (SaveLoadSel != null) {
		    	// A second click on the same entry within 0.3 seconds of real time counts as a
		    	// double click: in save mode it goes through the overwrite check, in load mode it
		    	// closes the menu and loads the named file with .txt appended.
		    	if (SaveLoadSel == go) {   //in case of double click
		    		if (SaveLoadSelTime > Time.realtimeSinceStartup - 0.3f) {
		    			if (SaveLoadMode == "save") {
		    				CheckSaveFile();
		    			} else {
		    				CloseMainmenu();
		    				PrepareLoadGame(Application.persistentDataPath + "/" + tx + ".txt");
		    			}
		    		}
		    	} else {
		    		SaveLoadSel.transform.Find("selected").gameObject.SetActive(false);
		    	}
			}
    		// Real time is used because the menu can be open while timeScale is 0.
    		SaveLoadSelTime = Time.realtimeSinceStartup;
    		SaveLoadSel = go;
			
			// Copies the entry's text into the name field and enables the action button, so a
			// single click selects a file for the action button.
			GetCanvas("EscapePrompt/saveload/save_name").GetComponent<TMP_InputField>().text = tx;
			GetCanvas("EscapePrompt/saveload/saveload_do").GetComponent<Button>().interactable = true;
			return;
    	}
    	
    	if (go.name == "saveload_close") {
			GetCanvas("EscapePrompt/saveload").gameObject.SetActive(false);
			GetCanvas("EscapePrompt/bg").gameObject.SetActive(true);
			
			GetCanvas("EscapePrompt/saveload/save_name").GetComponent<TMP_InputField>().text = "";
			GetCanvas("EscapePrompt/saveload/saveload_do").GetComponent<Button>().interactable = false;
    		return;
    	}
		
    	if (go.name == "save_name") {
    		// The action button is enabled only while the name field holds at least one character.
    		if (go.GetComponent<TMP_InputField>().text.Length > 0) {
				GetCanvas("EscapePrompt/saveload/saveload_do").GetComponent<Button>().interactable = true;
    		} else {
    			GetCanvas("EscapePrompt/saveload/saveload_do").GetComponent<Button>().interactable = false;
    		}
    		return;
    	}
    	
		if (go.name == "saveload_do") {
    		if (SaveLoadMode == "save") {
    			CheckSaveFile();
    		} else {
				string tx = GetCanvas("EscapePrompt/saveload/save_name").GetComponent<TMP_InputField>().text;
    			PrepareLoadGame( Application.persistentDataPath + "/" + tx + ".txt" );
    		}
      		return;
		}

    	// Confirming the overwrite prompt that CheckSaveFile opened saves under the typed name.
    	if (go.name == "overwrite_ok") {
			string tx = GetCanvas("EscapePrompt/saveload/save_name").GetComponent<TMP_InputField>().text;
			CloseMainmenu();
			SaveGame( Application.persistentDataPath + "/" + tx );
    		return;
    	}
    	
    	if (go.name == "overwrite_no") {
    		GetCanvas("EscapePrompt/saveload/overwrite").gameObject.SetActive(false);
    		return;
    	}
    }
    
    void CheckSaveFile() {
		string tx = GetCanvas("EscapePrompt/saveload/save_name").GetComponent<TMP_InputField>().text;
    	// Any exact match among the listed save names opens the overwrite prompt instead of
    	// saving; the save then waits for overwrite_ok.
    	for (int i=0; i<SaveLoadFiles.Count; i++) {
    		if (SaveLoadFiles[i] == tx) {
    			GetCanvas("EscapePrompt/saveload/overwrite").gameObject.SetActive(true);
    			return;
    		}
    	}
		CloseMainmenu();
		SaveGame( Application.persistentDataPath + "/" + tx );
    }
    /// <summary>
    /// Disables every NPC, Buildable and ItemType script so none of them runs during the fade
    /// before the scene reload.
    /// </summary>
    void PrepareLoadGame (string filename) {
    	//just in case scene has an error
    	NPC[] npcs = FindObjectsOfType<NPC>();
    	foreach (NPC npc in npcs) {
    		npc.enabled = false;
    	}
    	Buildable[] builds = FindObjectsOfType<Buildable>();
    	foreach (Buildable build in builds) {
    		build.enabled = false;
    	}
    	ItemType[] itypes = FindObjectsOfType<ItemType>();
    	foreach (ItemType itype in itypes) {
    		itype.enabled = false;
    	}
    	
    	// The marker and its child carrying the path survive the reload through DontDestroyOnLoad,
    	// and the next Start turns them into a LoadGame call.
    	GameObject dir = new GameObject();
    	
        dir.name = "prepare_loadgame";
		DontDestroyOnLoad(dir);

    	GameObject file = new GameObject();
    	file.transform.SetParent(dir.transform);
		file.name = filename;
		gamespeed = 1;
		// Time has to run here because LoadGameBlack fades with scaled deltaTime; with timeScale
		// at 0 the fade would never reach 1 and the scene would never reload.
		Time.timeScale = gamespeed;
		PlayerObj.GetComponent<Rigidbody>().isKinematic = true;
		
		StartCoroutine( LoadGameBlack() );
    } 
    
    IEnumerator LoadGameBlack () {
		GetCanvas("EscapePrompt").gameObject.SetActive(true);

		GetCanvas("Black/Title").GetComponent<TextMeshProUGUI>().text = "Loading...";
		CanvasGroup cg = GetCanvas("Black").GetComponent<CanvasGroup>();
		TextMeshProUGUI info = cg.transform.Find("info").GetComponent<TextMeshProUGUI>();
		
		// Starts from the current alpha and adds 2 per scaled second, so a fully clear overlay
		// reaches black in half a second before scene 0 is loaded.
		float lerp = cg.alpha;
		while (lerp < 1) {
			lerp += Time.deltaTime * 2;
			cg.alpha = lerp;
			yield return null;
		}
		
		SceneManager.LoadScene(0);    	
    }
    
    /// <summary>
    /// Stay defaults to 30 minutes when omitted; Start passes 60 for every entry.
    /// </summary>
    void ShipArDes_Add(int hour, int min, int stay = 30) {
    	ShipArDes data;
    	
    	data = new ShipArDes();
    	data.Arrive_Hour = hour;
    	data.Arrive_Min = min;
    	data.StayForMin = stay;
    	ShipArDes_list.Add(data);
    }
    
    /// <summary>
    /// Hides both dev text objects right away; the single yield only ends the coroutine one frame
    /// later.
    /// </summary>
    IEnumerator HideForDevText() {
		GetCanvas("DevInfo/forDev").gameObject.SetActive(false);
		GetCanvas("DevInfo/forDev2").gameObject.SetActive(false);
		yield return null;
    }
    
	IEnumerator DownloadSetup() {
    // The current game is autosaved before anything is downloaded, under a name built from the
    // local clock: two-digit year, month and day padded to two digits, an underscore, then hour
    // and minute padded to two digits.
    UpdateProcess = true;
    UnityEngine.Debug.Log("Download setup");
    Coroutine spinner = StartCoroutine(DownloadProcessImg());
    
    GetCanvas("EscapePrompt").gameObject.SetActive(false);
    GetCanvas("UpdateProcess").gameObject.SetActive(true);
    GetCanvas("UpdateProcess/bg/from").GetComponent<TextMeshProUGUI>().text = Application.version;
   	GetCanvas("UpdateProcess/bg/to").GetComponent<TextMeshProUGUI>().text = "NEW VER";
    
    DateTime localDate = DateTime.Now;
    string dated = "autosave_" + localDate.Year.ToString().Substring(2,2);
    dated += localDate.Month.ToString().PadLeft(2, '0') + localDate.Day.ToString().PadLeft(2, '0');
    dated += "_" + localDate.Hour.ToString().PadLeft(2, '0') + localDate.Minute.ToString().PadLeft(2, '0');

    SaveGame( Application.persistentDataPath + "/" + dated + ".txt" );
    UnityEngine.Debug.Log("Game saved: " + dated);

	// The setup is written next to the game data, and any copy left from an earlier run is deleted
	// first.
	string write_path = Application.dataPath + "/Spaceport_downloaded.exe";
    if ( File.Exists(write_path) ) {
	    File.Delete(write_path);		//remove previously downloaded setup
	    UnityEngine.Debug.Log("Previous setup deleted..");
    }
    
   	using UnityWebRequest www = new UnityWebRequest("https://game.example/download/Spaceport_setup.exe");
    www.downloadHandler = new DownloadHandlerBuffer();
    
    yield return www.SendWebRequest();

    // On failure the spinner is stopped and the escape menu comes back; on success the bytes are
    // written, the setup is started, and the game quits except in the editor, which only logs.
    if ( www.result != UnityWebRequest.Result.Success ) {
	    UnityEngine.Debug.Log( www.error );
	    // A failed download goes back to the menu.
	    StopCoroutine(spinner);
	    GetCanvas("UpdateProcess").gameObject.SetActive(false);
	    GetCanvas("EscapePrompt").gameObject.SetActive(true);
	    UpdateProcess = false;
    } else {
    	byte[] file = www.downloadHandler.data;
    	
	    File.WriteAllBytes(write_path, file);
	    UnityEngine.Debug.Log("Download done");
	    
	    UnityEngine.Debug.Log("Run Setup..");    
	    StartSetup(write_path);
	    
	    if ( Application.isEditor ) {
		UnityEngine.Debug.Log("QUIT");
	    } else {
		Application.Quit();
	    }
    }
    
    }
    
    /// <summary>
    /// Turns the spinner by 360/30 = 12 degrees every 0.05 seconds of real time, a full turn in 1.5
    /// seconds; past 360 it wraps, for example 372 becomes 12, and 360 - pos makes the angle run
    /// backwards.
    /// </summary>
    IEnumerator DownloadProcessImg() {
    	GameObject go = GetCanvas("UpdateProcess/bg/process").gameObject;
    	float pos = 0;
    	
    	while(true) {
			pos += 360/30;
			if ( pos > 360 ) pos -= 360;
			go.transform.localEulerAngles = new Vector3(0,0, 360-pos);
			yield return new WaitForSecondsRealtime(0.05f);
    	}
    }

	/// <summary>
	/// Starts the file as a process with its standard streams redirected and begins reading its
	/// output asynchronously; any exception while starting is only logged.
	/// </summary>
	private void StartSetup(string file) {
	  try
	  {
	   Process proc = new Process()
	   {
		EnableRaisingEvents = false,
		StartInfo = {
	          FileName = file,
	          UseShellExecute = false,
		  RedirectStandardOutput = true,
         	  RedirectStandardInput = true,
         	  RedirectStandardError = true
	        }
	   };
	   proc.Start();
	   proc.BeginOutputReadLine();
	   UnityEngine.Debug.Log("Successfully launched app");
	  }
	  catch 
	  {
	    UnityEngine.Debug.LogError("Unable to launch app");
	  }
	}
	
	IEnumerator GetRequest(string uri)
	{	
	string output = "";

	    using (UnityWebRequest webRequest = UnityWebRequest.Get(uri))
	    {
	        // Request and wait for the desired page.
	        yield return webRequest.SendWebRequest();

	        // Only the last path segment of the address is used, as a prefix for the error logs.
	        string[] pages = uri.Split('/');
	        int page = pages.Length - 1;

	        switch (webRequest.result)
	        {
	            case UnityWebRequest.Result.ConnectionError:
	            case UnityWebRequest.Result.DataProcessingError:
	                UnityEngine.Debug.LogError(pages[page] + ": Error: " + webRequest.error);
	                break;
	            case UnityWebRequest.Result.ProtocolError:
	                UnityEngine.Debug.LogError(pages[page] + ": HTTP Error: " + webRequest.error);
	                break;
	            case UnityWebRequest.Result.Success:
	                output = webRequest.downloadHandler.text;
	                break;
	        }
	    }

		// The local build is identified by the last write time of the game assembly; without that
		// file the version label is marked [DEV] and no comparison is made.
		string file = Application.dataPath + "/Managed/Assembly-CSharp.dll";
		if ( File.Exists( file ) ) {
			DateTime last = File.GetLastWriteTime(file);
			string[] ns = last.ToString().Split(" ");
			
			string dll_date = last.ToString();
			// An empty server reply, which includes every failed request, ends the check without a
			// popup.
			if ( output == "" ) {
				yield break;
			}
			
			// The server text before "build_" is trimmed and stripped of parentheses and compared
			// with the assembly date string; only an exact match clears the flag, so any
			// difference, or an exception inside the try, shows the version panel.
			bool match = true;
			string dd = ""; 
			try {
				dd = output.Split("build_")[0].Trim().Replace("(","").Replace(")", ""); 
				if (dd == dll_date) {
					match = false;
				} else {
					UnityEngine.Debug.Log(dd + " ... " + dll_date);
					
					// For display the compared text loses its first six and last three characters.
					dd = dd.Substring(6);
					dd = dd.Substring(0, dd.Length-3);
				}
			} catch {
				
			}
			

			if (match) {
				StartCoroutine(  PopupVersionPanel("(" + dd + ")") );
			}
		} else {
			TextMeshProUGUI ver = GetCanvas("EscapePrompt/ver").GetComponent<TextMeshProUGUI>();
			ver.text += " [DEV]";
		}	

	}

	IEnumerator PopupVersionPanel(string info) {
		GameObject obj = GetCanvas("VersionPanel").gameObject;
		RectTransform rt = obj.GetComponent<RectTransform>();
		CanvasGroup cg = obj.GetComponent<CanvasGroup>();
		
		obj.transform.Find("Version").GetComponent<TextMeshProUGUI>().text = info;
		
		// lerp gains 2 per unscaled second, so the panel rises 80 units and fades in over half a
		// second, holds for five real seconds, then reverses; unscaled time keeps it moving while
		// the game is paused.
		float lerp = 0;
		while (lerp < 1) {
			lerp += Time.unscaledDeltaTime * 2;
			rt.anchoredPosition = new Vector2(0, 80 * lerp);
			cg.alpha = lerp;
			yield return null;
		}
		
		yield return new WaitForSecondsRealtime(5f);
		
		while (lerp > 0) {
			lerp -= Time.unscaledDeltaTime * 2;
			rt.anchoredPosition = new Vector2(0, 80 * lerp);
			cg.alpha = lerp;
			yield return null;
		}
	}
	
	public void GotoWebpage() {
		Application.OpenURL("https://game.example");
	}

	/// <summary>
	/// Parses one semicolon-separated room record; field 0 is not read, fields 1 to 8 are required,
	/// and field 9 is an optional light intensity that defaults to 20.
	/// </summary>
	void LoadRoom(string lst) {
		string[] node = lst.Split(";");
		
		RoomsData data;
		
		data = new RoomsData();
		data.lightIntensity = 20;
		
		// A field that fails int.TryParse leaves 0 in the target, so a bad id, type or renter id
		// becomes 0 rather than an error.
		int.TryParse( node[1], out data.id ); 
		data.init = StringToVector3( node[2] );
		data.name = node[3];
		data.pos = StringToVector3( node[4] );
		data.size = StringToVector2( node[5] );
		data.color = StringToColor( node[6] );
		
		int.TryParse( node[7], out data.type);
		int.TryParse( node[8], out data.rent_npcId );
		if (node.Length > 9) {
			int.TryParse( node[9], out data.lightIntensity );
		}
		
		data.hidden = false;
		
		Global_Rooms.Add( data );
	}
	
	
	NPC FindNpcByID(int id) {
		// Linear search through all units; returns the first NPC with the id, or null when none
		// has it.
		for (int i=1; i<Global_Units.Count; i++) {  //list and start from 1 because 0 is a player
			NPC scr = Global_Units[i].GetComponent<NPC>();
			if (scr) {
				if (scr.npcID == id) {
					return scr;
				}
			}
		}
		return null;
	}
	
	void ChangeRoom(int id) {
		// id indexes Global_Rooms directly, so it must be a valid list index.
		RoomsData data = Global_Rooms[id];
		
		Color c = data.color;
		for (int i=0; i<data.grid.Count; i++) {
			// Only floor objects in the room's grid cells are recoloured, on the structure level
			// one below the room's init y.
			foreach (GameObject go in StructureList[data.grid[i].x, (int)data.init.y - 1, data.grid[i].y]) {
				if (go.name == "Floor") {
					go.transform.Find("room").GetComponent<SpriteRenderer>().color = c;
				}
			}
		}
		
		// A room of a type other than 1 that has a renter id above 0 and a renter still present
		// makes that NPC leave with argument 2; the lookup runs twice, once to check and once to
		// call.
		if (data.type != 1 && data.rent_npcId > 0 && FindNpcByID(data.rent_npcId) != null) {  //not Passenger
			FindNpcByID(data.rent_npcId).LeaveRoom(2);

		}
		
		// Resets the player's stored previous block position and previous room id after the room
		// has changed.
		PlayerBlockPos_old = new Vector3(-1,-1,-1);
		playerRoomIdPrev = 0;
	}
    
}
