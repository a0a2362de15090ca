/*
 * Works out structural support for walls (names ending in "_slim") and floors ("Floor") stored by
 * grid cell in StructureList. It also builds walkable-floor navigation data and drives the
 * construction, demolition and hover UI. CheckStructure looks at the pieces that rest on a given
 * object and calls CheckObjectSupport on each; that method counts neighbouring supports and starts
 * BlinkObject on any piece with fewer than two. CheckWallsConnection scans Global_Objects and
 * passes three index-aligned lists to PathFinding. ChangeConstructMode and ChangeDemolish share
 * the Demolish, SelectedDemolish and selection fields.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.HighDefinition;

public partial class sp_ctrl : MonoBehaviour
{
	/// <summary>
	/// Returns false as soon as any piece depending on go counts fewer than two supports, and true
	/// otherwise. go is not excluded from those counts, so whether it is still in StructureList
	/// changes the result.
	/// </summary>
	bool CheckStructure(GameObject go)	//	Causes of destruction
	{
		// World x and z are shifted by half the grid size so that world 0 lands mid-grid, e.g.
		// StructuresSize 100 and x -3.7 truncate to -3 and give index 47; y is floored instead.
		int X_offset = StructuresSize / 2;
		int Global_x = (int)go.transform.position.x + X_offset;
		int Global_y = (int)Mathf.Floor(go.transform.position.y);
		int Global_z = (int)go.transform.position.z + X_offset;
		int Global_r = (int)go.transform.eulerAngles.y;     
        if (Global_r < 0) Global_r = 360 + Global_r;

		Buildable bu = go.GetComponent<Buildable>();
		ItemType it = go.GetComponent<ItemType>();
		if (go.name == "Wall_slim" || go.name == "Window_slim")	//	bricks, with windows
		{
			// Only walls below level 8 look upward, at the walls one level up and the floors two
			// levels up.
			if (Global_y < 8)
            {
                int Prefix_x, Prefix_z, GlobwallRot;
				// Picks the adjacent cell and partner rotation that the support rules pair with
				// this wall's facing, using exact float comparisons. Any angle other than 0, 90 or
				// 180 is handled as 270.
				if (Mathf.Abs(go.transform.eulerAngles.y) == 0f) {
					Prefix_x = 0;
					Prefix_z = -1;
					GlobwallRot = 180;
				} else if (Mathf.Abs(go.transform.eulerAngles.y) == 90f) {
					Prefix_x = -1;
					Prefix_z = 0;
					GlobwallRot = 270;
				} else if (Mathf.Abs(go.transform.eulerAngles.y) == 180f) {
					Prefix_x = 0;
					Prefix_z = 1;
					GlobwallRot = 0;
				} else {
					Prefix_x = 1;
					Prefix_z = 0;
					GlobwallRot = 90;
				}

				// A wall directly above with the same rotation, or one in the partner cell with
				// the partner rotation, must still have two supports.
				foreach (GameObject wall in StructureList[Global_x, Global_y + 1, Global_z]) {
					if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == Global_r)
						if (CheckObjectSupport(wall) < 2) return false;
				}
				foreach (GameObject wall in StructureList[Global_x + Prefix_x, Global_y + 1, Global_z + Prefix_z]) {
					if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == GlobwallRot)
						if (CheckObjectSupport(wall) < 2) return false;
				}
				// Floors two levels up, in this cell or the partner cell, can rest on this wall
				// and must keep two supports.
				foreach (GameObject wall in StructureList[Global_x, Global_y + 2, Global_z]) {
					if (wall.name == "Floor")
						if (CheckObjectSupport(wall) < 2) return false;
				}
				foreach (GameObject wall in StructureList[Global_x + Prefix_x, Global_y + 2, Global_z + Prefix_z]) {
					if (wall.name == "Floor")
						if (CheckObjectSupport(wall) < 2) return false;
				}
			}
		}
		else if (go.name == "Floor") 	// plash
		{
			// Every other object in the floor's own cell is checked, whatever its type.
			foreach (GameObject wall in StructureList[Global_x, Global_y, Global_z]) {
				if (go != wall)
					if (CheckObjectSupport(wall) < 2) return false;	// bricks under plash
			}

			// Walls in the four neighbouring cells count only when their rotation turns them
			// toward this floor's cell.
			foreach (GameObject wall in StructureList[Global_x, Global_y, Global_z + 1]) {	// front
				if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == 0f)
					if (CheckObjectSupport(wall) < 2) return false;
			}
			foreach (GameObject wall in StructureList[Global_x + 1, Global_y, Global_z])	{	// left
				if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == 90)
					if (CheckObjectSupport(wall) < 2) return false;
			}
			foreach (GameObject wall in StructureList[Global_x, Global_y, Global_z - 1]) {	// back
				if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == 180)
					if (CheckObjectSupport(wall) < 2) return false;
			}
			foreach (GameObject wall in StructureList[Global_x - 1, Global_y, Global_z])	{	// right
				if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == 270)
					if (CheckObjectSupport(wall) < 2) return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Counts supports around go; more than one means supported, otherwise go blinks red for two
	/// seconds. The count is returned either way so callers can apply their own threshold.
	/// </summary>
	int CheckObjectSupport(GameObject go)	// Seeking support
	{
		string log = "Support: " + go.name + " -> ";
		int Supports = 0;
		int X_offset = StructuresSize / 2;
		int Global_x = (int)go.transform.position.x + X_offset;
		int Global_y = (int)Mathf.Floor(go.transform.position.y);
		int Global_z = (int)go.transform.position.z + X_offset;
		int Global_r = (int)go.transform.eulerAngles.y;     
        if (Global_r < 0) Global_r = 360 + Global_r;

		if (go.name == "Floor") 	// плита
		{
			// A floor sits two levels above the walls holding it, so this lookup is skipped below
			// level 2. Example: a floor at y 4 with one wall at y 2 in its own cell and one
			// adjacent floor counts 2 and is supported.
			if (Global_y >= 2) {
				foreach (GameObject wall in StructureList[Global_x, Global_y - 2, Global_z]) {	// direkt bricks
					if (wall.name.EndsWith("_slim")) Supports++;
				}
				foreach (GameObject wall in StructureList[Global_x, Global_y - 2, Global_z - 1]) {
					if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == 180f) Supports++;
				}
				foreach (GameObject wall in StructureList[Global_x - 1, Global_y - 2, Global_z]) {
					if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == 270f) Supports++;
				}
				foreach (GameObject wall in StructureList[Global_x, Global_y - 2, Global_z + 1])  {
					if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == 0f) Supports++;
				}
				foreach (GameObject wall in StructureList[Global_x + 1, Global_y - 2, Global_z]) {
					if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == 90f) Supports++;
				}
			} 
			// Each floor in one of the four side cells at the same level adds one support.
			foreach (GameObject wall in StructureList[Global_x, Global_y, Global_z + 1])  {	// plash side x2
				if (wall.name == "Floor") Supports++;
			}
			foreach (GameObject wall in StructureList[Global_x + 1, Global_y, Global_z])  {
				if (wall.name == "Floor") Supports++;
			}
			foreach (GameObject wall in StructureList[Global_x, Global_y, Global_z - 1]) {
				if (wall.name == "Floor") Supports++;
			}
			foreach (GameObject wall in StructureList[Global_x - 1, Global_y, Global_z]) {
				if (wall.name == "Floor") Supports++;
			}
		}
		else if (go.name.EndsWith("_slim"))	// bricks
		{
			// Floors in the wall's own cell and in the cell above both count as supports.
			foreach (GameObject wall in StructureList[Global_x, Global_y, Global_z]) {	// plash on top of me
				if (wall.name == "Floor") Supports++;
			}

			if (Global_y < 8) {
				foreach (GameObject wall in StructureList[Global_x, Global_y + 1, Global_z]) // plash
				{	if (wall.name == "Floor") Supports++; }	// plash above

                // The extra floor above is looked for in the neighbouring cell that this wall's
                // rotation points to.
                if (Global_r == 0 )	//	--------->
				{
					foreach (GameObject wall in StructureList[Global_x, Global_y + 1, Global_z - 1]) // plash supports
					{	if (wall.name == "Floor") Supports++; }
				}
				else if (Global_r == 90)
				{
					foreach (GameObject wall in StructureList[Global_x - 1, Global_y + 1, Global_z]) // plash supports
					{	if (wall.name == "Floor") Supports++; }
				}
				else if (Global_r == 180)
				{
					foreach (GameObject wall in StructureList[Global_x, Global_y + 1, Global_z + 1]) // plash supports
					{	if (wall.name == "Floor") Supports++; }
				}
				else if (Global_r == 270)
				{
					foreach (GameObject wall in StructureList[Global_x + 1, Global_y + 1, Global_z]) // plash supports
					{	if (wall.name == "Floor") Supports++; }
				}
			}

			if (Global_y > 0)
			{
				// A wall with the same rotation directly below counts, compared as an absolute
				// angle.
				foreach (GameObject wall in StructureList[Global_x, Global_y - 1, Global_z])
				{
					if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == Global_r) {
						Supports++;	// bricks
					}
				}
			}

			// On the rotation side, a floor at the same level and a wall one level lower with the
			// opposite rotation each add one support, matching CheckStructure's pairing.
			if (Global_r == 0)
			{
				foreach (GameObject wall in StructureList[Global_x, Global_y, Global_z - 1]) // plash  supports
				  {	if (wall.name == "Floor") Supports++; }
				if (Global_y >= 1)
				{
					foreach (GameObject wall in StructureList[Global_x, Global_y - 1, Global_z - 1]) {
						if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == 180) {
							Supports++;	// bricks
						}
					}
				}
			}
			else if (Global_r == 90)
			{
				foreach (GameObject wall in StructureList[Global_x - 1, Global_y, Global_z]) // plash supports
				  {	if (wall.name == "Floor") Supports++; }
				if (Global_y >= 1)
				{
					foreach (GameObject wall in StructureList[Global_x - 1, Global_y - 1, Global_z]) {
						if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == 270) {
							Supports++;	// bricks
						}
					}
				}
			}
			else if (Global_r == 180)
			{
				foreach (GameObject wall in StructureList[Global_x, Global_y, Global_z + 1]) // plash
				  {	if (wall.name == "Floor") Supports++; }
				if (Global_y >= 1)
				{
					foreach (GameObject wall in StructureList[Global_x, Global_y - 1, Global_z + 1]) {
						if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == 0) {
							Supports++;	// bricks
						}
					}
				}
			}
			else if (Global_r == 270)
			{
				foreach (GameObject wall in StructureList[Global_x + 1, Global_y, Global_z]) // plash
				  {	if (wall.name == "Floor") Supports++; }
				if (Global_y >= 1)
				{
					foreach (GameObject wall in StructureList[Global_x + 1, Global_y - 1, Global_z]) {
						if (wall.name.EndsWith("_slim") && Mathf.Abs(wall.transform.eulerAngles.y) == 90) {
							Supports++;	// bricks
						}
					}
				}
			}
		}

		// The log text is built here but not printed; only the blink is visible.
		if (Supports > 1)
		{
			log += "<color=#0f0>Have</color> " + Supports.ToString() + " supports";
		} else {
			log += "<color=#f00>No</color> supports";
			StartCoroutine(BlinkObject(go, 2.0f));
		}
		return Supports;
	}

	/// <summary>
	/// Shows the "plan_obj" child with ghost material 2 for sec seconds, then hides it and restores
	/// material 1.
	/// </summary>
	IEnumerator BlinkObject(GameObject go, float sec = 1f)
	{
        SetGhostMat(go.transform.Find("plan_obj"), 2);
        go.transform.Find("plan_obj").gameObject.SetActive(true);

		yield return new WaitForSeconds(sec);
		// The object may be destroyed during the wait; Unity's null comparison catches that before
		// the child is touched.
		if (go != null)
		{
            go.transform.Find("plan_obj").gameObject.SetActive(false);
            SetGhostMat(go.transform.Find("plan_obj"), 1);
		}

		yield break;
	}

	/// <summary>
	/// Searches Global_Rooms linearly and returns 0 when no room has this id.
	/// </summary>
	int GetRoomType(int id)
	{
		for (int i = 0; i < Global_Rooms.Count; i++)
		{
			if (Global_Rooms[i].id == id)
			{
				return Global_Rooms[i].type;
			}
		}
		return 0;
	}

	/// <summary>
	/// Collects every unblocked floor cell as a navigation point with zone, room and wall strings,
	/// then updates the walkable area shown on screen.
	/// </summary>
	void CheckWallsConnection()
	{
		int X_offset = StructuresSize / 2;
		int Global_x, Global_y, Global_z;
		List<Vector3> Rooms = new List<Vector3>(0);
		List<string> RoomData = new List<string>(0);
		List<string> RoomNav = new List<string>(0);
		foreach (GameObject go in Global_Objects)
		{
			Global_x = (int)go.transform.position.x + X_offset;
			// The +1 indexes the cell above the floor, where anything standing on the floor is
			// stored.
			Global_y = (int)Mathf.Floor(go.transform.position.y) + 1;
			Global_z = (int)go.transform.position.z + X_offset;
			int Global_r = (int)Mathf.Abs(go.transform.eulerAngles.y);     
			Buildable bu = go.GetComponent<Buildable>();
			ItemType it = go.GetComponent<ItemType>();
			if (go.name == "Floor") {
				bool blocked = false;
				foreach (GameObject wall in StructureList[Global_x, Global_y, Global_z]) {
					Buildable b = wall.GetComponent<Buildable>();
					if (b && b.Block) {
						blocked = true;
						break;
					}
				}
				// A floor is skipped if any Buildable in that cell has Block set, or if it lies
				// within two levels of the top.
				if (!blocked && Global_y < (StructureLevels - 2)) {
					Rooms.Add(new Vector3(Global_x - X_offset, Global_y, Global_z - X_offset));	// plash 3d coord

					string rd;
					// The zone string is the floor's ZoneType only when Structures marks the cell
					// above with 1; otherwise it is 99. A floor in zone 3 whose first room has
					// type above 0 and id 12 gives "z:3;r:12".
					if (Structures[Global_x, Global_y + 1, Global_z] == 1) {	//	zone data
						rd = "z:" + bu.ZoneType.ToString();
					} else {
						rd = "z:99";
					}
					if (bu.RoomId.Count > 0) {	//	room data
						if (GetRoomType(bu.RoomId[0]) > 0) {
							rd += ";r:" + bu.RoomId[0].ToString();
						} else {
							rd += ";r:0";
						}
					} else {
						rd += ";r:0";
					}
					RoomData.Add(rd);
					// An empty placeholder keeps RoomNav index-aligned with Rooms and RoomData so
					// that the second pass can fill it.
					RoomNav.Add("");
				}
			} else if (go.name == "Window_slim") {
				// Each window gets its checkAppearance set to 0.5 on every scan.
				bu.checkAppearance = 0.5f;
			}
		}

		// The stored x and z are shifted back to grid indices; y already carries the +1.
		for (int i = 0; i < Rooms.Count; i++) {
			Global_x = (int)Rooms[i].x + X_offset;
			Global_y = (int)Rooms[i].y;
			Global_z = (int)Rooms[i].z + X_offset;
			try {
				RoomNav[i] = StructureWalls[Global_x, Global_y, Global_z];	//	wall data
			}
			catch {
				Debug.Log(" err -> " + Global_x.ToString() + ", " + Global_y.ToString() + ", " + Global_z.ToString());
			}
		}

		walkableFloor = Rooms.Count;
		StructureText.text = walkableFloor.ToString() + " m<sup>2</sup>";
		GameObject.Find("AIPath").GetComponent<PathFinding>().InitNavPoints(Rooms, RoomData, RoomNav);
	}

	/// <summary>
	/// The colours, caption and icon change only when the mode actually flips, and entering
	/// demolition hides the grid. The highlight handling below runs on every call.
	/// </summary>
	public void ChangeDemolish(bool show, GameObject go = null)
	{
        if (Demolish != show)
        {
            Demolish = show;
            DemolishIcon.SetActive(show);
            Color co = Color.black;
            if (Demolish)
            {
                co = new Color(0.5f, 0f, 0f, 0.25f);
				GetCanvas("Buildmenu/CMode/Text").GetComponent<TextMeshProUGUI>().text = "Destruction";
            } else {
                co = new Color(0f, 0.5f, 0.25f, 0.25f);
				GetCanvas("Buildmenu/CMode/Text").GetComponent<TextMeshProUGUI>().text = "Construction";
            }
            GetCanvas("Buildmenu/bg").GetComponent<Image>().color = co;
			GetCanvas("Buildmenu/CMode").GetComponent<RawImage>().color = co;

			if (Demolish) {
				Pref_Grid.GetComponent<MeshRenderer>().enabled = false;
			}

        }

		// The previous target's ghost is cleared before a new one is shown, so at most one object
		// stays highlighted.
		if (SelectedDemolish != null) {
			SetGhostMat(SelectedDemolish.transform.Find("plan_obj"), 1);
        	SelectedDemolish.transform.Find("plan_obj").gameObject.SetActive(false);
		}

		// With no target, the icon is placed at the screen projection of a fixed far-away point.
		Vector3 goPos = new Vector3(-1000f, 0f, -1000f);
		if (go != null) {
			goPos = go.transform.position;
			DemolishText.text = go.name;
			SelectedDemolish = go;
			SetGhostMat(SelectedDemolish.transform.Find("plan_obj"), 2);
        	SelectedDemolish.transform.Find("plan_obj").gameObject.SetActive(true);
		}

		// Screen pixels are divided by CanvasScale to get canvas units for anchoredPosition.
		Vector3 goUIPos = Camera.main.WorldToScreenPoint(goPos) / CanvasScale;
		DemolishIcon.GetComponent<RectTransform>().anchoredPosition = new Vector2(goUIPos.x, goUIPos.y);
	}

    /// <summary>
    /// Toggles construction mode, or forces it off when hide is true. Opening it closes zone mode;
    /// closing it cancels the build, exits demolition and clears the selection.
    /// </summary>
    void ChangeConstructMode(bool hide = false)
    {
        ConstructionMode = !ConstructionMode;
        if (hide)
        {
            ConstructionMode = false;
			
		} else {
			if (ZoneMode) ChangeZoneMode(true);	//	close other mode
		}
	    Inventory.InventoryPref.ShowHide(!ConstructionMode);

        if (!ConstructionMode)
		{
			Globals.CancelBuild();
			ChangeDemolish(false);
			selectedBuildable = null;

			// The elevator check must run before selectedBuildableData is cleared; it hides the
			// upper and lower markers on every elevator.
			if (selectedBuildableData != null && selectedBuildableData.Item == "Elevator") {
				foreach (GameObject go in Global_Objects) {
					if (go.name == "Elevator") {
						go.transform.Find("upper_mark").gameObject.SetActive(false);
						go.transform.Find("lower_mark").gameObject.SetActive(false);
					}
				}
			}
			selectedBuildableData = null;
		} else {
			SetCursorInfo(Vector3.zero, "", 0);
		}

		// The placement preview is destroyed and its position reset in both directions.
		if (selectedBuildablePlan != null) {
			Destroy(selectedBuildablePlan);
		}
		selectedBuildablePlanPos = Vector3.zero;

		GetComponent<BuildMenu>().ShowGroup("");

		GameObject.Find("Canvas").transform.Find("Buildmenu").gameObject.SetActive(ConstructionMode);
		if (ConstructionMode)
		{
			Pref_Grid.GetComponent<MeshRenderer>().enabled = true;
			// The grid and the build menu are shown only while the mode is on, and
			// CheckMaterialCrate runs each time it opens.
			CheckMaterialCrate();
		} else {
			Pref_Grid.GetComponent<MeshRenderer>().enabled = false;
			SelectBuildable(null, false);	//	взять руками
			GameObject.Find("Canvas").transform.Find("Buildinfo").gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Applies hover feedback to GUI elements matched by name. MouseOutGUI undoes each case.
	/// </summary>
	public void MouseOverGUI(GameObject go) {
		if (go.name == "tablet_rentable")
		{
			go.GetComponent<Image>().color = new Color(0f, 1f, 0f, 1f);
			return;
		}
		if (go.name == "room_color")
		{
			go.GetComponent<Outline>().enabled = true;
			return;
		}
		if (go.name == "Gametime")
		{
			showGameDay = true;
			// Hovering the clock switches it to the day count.
			Gametime_Text.text = Gametime_d.ToString() + " days";
			return;
		}
	}

	/// <summary>
	/// Restores the hover state set by MouseOverGUI for the same names. Leaving the clock only
	/// clears showGameDay, so something else has to rewrite its text.
	/// </summary>
	public void MouseOutGUI(GameObject go) {
		if (go.name == "tablet_rentable")
		{
			go.GetComponent<Image>().color = new Color(1f, 1f, 0.75f, 1f);
			return;
		}
		if (go.name == "room_color")
		{
			go.GetComponent<Outline>().enabled = false;
			return;
		}
		if (go.name == "Gametime")
		{
			showGameDay = false;
			return;
		}
	}
}
