/*
 * Handles the player's per-frame control for building, zone painting and walking. PrepareBuild
 * projects the mouse onto the current level, snaps the point to a cell and runs a chain of
 * placement checks that either hide the preview with a message or show it and build on click.
 * Building spends materials through CheckMaterialCrate, which rebuilds the shared MaterialCrates
 * list, and then UseMaterialCrate, which drains that list. ControlZonemode and ChangeZoneStyle set
 * and show zone types on Floor pieces. ControlPlayer reads keys and mouse for tools, camera zoom,
 * walking with collision probes, carrying and jetpack speed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.HighDefinition;
using TMPro;

public partial class sp_ctrl : MonoBehaviour
{
    void PrepareBuild()
    {
        // Intersects the mouse ray with the horizontal plane y = onLevel. Dividing the direction
        // by its y gives ighazitt a y of 1, so subtracting ighazitt * vviz from the origin lands
        // exactly on that plane. Example: origin (0, 10, 0), direction (0, -0.6, 0.8), onLevel 0
        // gives ighazitt (0, 1, -1.33) and koordinata (0, 0, 13.3).
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
        float vviz = ray.origin.y - onLevel;
        Vector3 ighazitt = ray.direction / (ray.direction.y);
        Vector3 koordinata = ray.origin - ighazitt * vviz;

        // Adding 0.5 before Floor rounds to the nearest whole cell: 13.3 becomes 13, 13.6 becomes
        // 14.
        koordinata = koordinata + new Vector3(0.5f, 0, 0.5f);
        koordinata.x = Mathf.Floor(koordinata.x);
        koordinata.y = onLevel;
        koordinata.z = Mathf.Floor(koordinata.z);


        // Floor pieces are offset one level from onLevel: up when below 8 with
        // selectedBuildableExtra set to 1, otherwise down.
        if (selectedBuildableData.Item == "Floor")
        {
            if(koordinata.y < 8 && selectedBuildableExtra == 1){
                koordinata.y += 1;
            }else{
                koordinata.y -= 1;
            }
        }

		selectedBuildablePlan.transform.position = koordinata;
        selectedBuildablePlan.transform.eulerAngles = new Vector3(0, ConstructionAngle * 90, 0);


		// The checks run only when the snapped cell changes or on a click. Because placement at
		// 391 tests the held button, dragging with the button down builds once in each new cell
		// entered.
		if(selectedBuildablePlanPos != koordinata || Input.GetMouseButtonDown(0)){
			selectedBuildablePlanPos = koordinata;
			
			int overFloorID = -1;
			
			bool selectedBuildablePlanAlreadyExists = false;
            bool show;
            bool overSlim = false;
            bool canPlace = true;
			
			Buildable passBuildable;
			int maxItemID = -1;


            // Shifts world x and z into array indices. With StructuresSize 40, world x -19 maps to
            // 1 and world x 20 maps to 40.
            int x = (int)koordinata.x + StructuresSize/2;
            int y = Mathf.FloorToInt(koordinata.y);
            int z = (int)koordinata.z + StructuresSize/2;
			
			// The bound allows x or z from 1 up to StructuresSize, and later neighbour reads use
			// x+1, x-1, z+1 and z-1, which the arrays (StructuresSize + 2 wide) cover.
			if(x < 1 || x > StructuresSize || z < 1 || z > StructuresSize)
			{
				this.selectedBuildablePlanMode(false);
				if(Input.GetMouseButtonDown(0))
				{
					this.ShowCoInfo("<color=#f00>Csak az engedélyezett területen belül építhetsz!</color>", 3.0f);
				}
				return;
			}
			
			
			if (y >= this.StructureLevels)
			{
				this.selectedBuildablePlanMode(false);
				if (Input.GetMouseButtonDown(0))
				{
					this.ShowCoInfo("<color=#f00>Maximum " + this.StructureLevels.ToString() + " blokk magas lehet az állomás!</color>", 3.0f);
				}
				return;
			}
			
			if(y > 0)
			{
				if (this.StructureWalls[x, y - 1, z].Contains("S") && this.ConstructionAngle == 0)
				{
					overSlim = true;

                }
				else if (this.StructureWalls[x, y - 1, z].Contains("W") && this.ConstructionAngle == 1)
				{
                    overSlim = true;
				}
				else if (this.StructureWalls[x, y - 1, z].Contains("N") && this.ConstructionAngle == 2)
				{
                    overSlim = true;
				}
				else if (this.StructureWalls[x, y - 1, z].Contains("E") && this.ConstructionAngle == 3)
				{
                    overSlim = true;
				}
			}

            // Scans every object sitting exactly on koordinata. An object with State 1 blocks
            // placement. If it is named Floor or Tile, its index is kept so its zone can be reset
            // when a block is built over it. A piece with the same item name counts as a duplicate
            // if it is a block or has the same rotation.
            for (int i = 0; i < Global_Objects.Count; i++) {
                show = true;

                passBuildable = Global_Objects[i].GetComponent<Buildable>();
                if(passBuildable)
                {
                    if(passBuildable.Properties.State == 1 || !show)
                    {
                        if(Global_Objects[i].transform.position == koordinata)
                        {
                            canPlace = false;
                            if (Global_Objects[i].gameObject.name == "Floor" || Global_Objects[i].gameObject.name == "Tile")
                            {
                                overFloorID = 1;
                                maxItemID = i;
                            }
                        }
                    }
                }

                if (Global_Objects[i].transform.position == koordinata)
                {
                    if (this.selectedBuildableData.Item == Global_Objects[i].name)
                    {
                        if (this.selectedBuildableData.Block || Global_Objects[i].transform.eulerAngles.y == (this.ConstructionAngle * 90))
                        {
                            selectedBuildablePlanAlreadyExists = true;
                        }
                    }
                    if (Global_Objects[i].gameObject.CompareTag("Floor"))
                    {
                        if(overFloorID < 0)
                        {
                            overFloorID = 0;
                        }
                    }
                }
			}
			string debugMe = "Place: <color=#0fa>"+this.selectedBuildableData.Item+"</color>";
			
			show = true;
            bool placeOnWall = false;

            debugMe += " (new check)";
			// Any Block piece already in the cell hides the preview. A wall-only piece also does
			// when the selected piece is wall-only and faces the same way.
			foreach(GameObject go in this.StructureList[x, y, z])
			{
				this.bb = go.GetComponent<Buildable>();
				if(this.bb)
				{
					if(this.bb.Block)
					{
                        show = false;
                        break;
					}
					else if(this.bb.BuildOnlyWall && this.selectedBuildableData.BuildOnlyWall && (this.ConstructionAngle * 90) == this.bb.gameObject.transform.eulerAngles.y)
					{
                        show = false;
                        break;
                    }
				}
			}
			if(y >= 1)
			{
				foreach(GameObject go in this.StructureList[x, y-1, z])
				{
					this.bb = go.GetComponent<Buildable>();
					if(this.bb && this.bb.Item == "Wall")
					{
                        placeOnWall = true;
                        break;
					}
				}
			}
			
			if(this.selectedBuildableData.BuildOnlyWall)
			{
				bool approve = false;
				if(this.selectedBuildablePlan.transform.eulerAngles.y == 00 && this.StructureWalls[x, y, z].Contains("N"))
					approve = true;
				else if(this.selectedBuildablePlan.transform.eulerAngles.y == 90 && this.StructureWalls[x, y, z].Contains("E"))
					approve = true;
				else if(this.selectedBuildablePlan.transform.eulerAngles.y == 180 && this.StructureWalls[x, y, z].Contains("S"))
					approve = true;
				else if(this.selectedBuildablePlan.transform.eulerAngles.y == 270 && this.StructureWalls[x, y, z].Contains("W"))
					approve = true;
				
				if(!approve)
					show = false;
			}
			else if(!this.selectedBuildableData.BuildOnlyWall)
			{
				bool go;
				// For other pieces, a wall on the cell side opposite the facing hides slim items
				// and Railing.
				if(this.selectedBuildablePlan.transform.eulerAngles.y == 00 && this.StructureWalls[x, y, z].Contains("S"))
					go = true;
				else if(this.selectedBuildablePlan.transform.eulerAngles.y == 90 && this.StructureWalls[x, y, z].Contains("W"))
					go = true;
				else if(this.selectedBuildablePlan.transform.eulerAngles.y == 180 && this.StructureWalls[x, y, z].Contains("N"))
					go = true;
				else if(this.selectedBuildablePlan.transform.eulerAngles.y == 270 && this.StructureWalls[x, y, z].Contains("E"))
					go = true;
				else
					go = false;
				
				if(go)
				{
					if(this.selectedBuildableData.Item.EndsWith("_slim") || this.selectedBuildableData.Item == "Railing")
						show = false;
				}
			}
			
			// Pieces outside the Structure and Slim groups cannot go on even levels. Example: y 2
			// is refused, y 3 passes.
			if(this.selectedBuildableData.Group != "Structure" && this.selectedBuildableData.Group != "Slim" && Mathf.Abs(koordinata.y % 2) == 0)
			{
				this.selectedBuildablePlanMode(false);
				if(Input.GetMouseButtonDown(0))
				{
					this.ShowCoInfo("<color=#f00>Ezen a szinten nem építhető!</color>", 3.0f);
				}
				return;
			}
			
			
			if(this.selectedBuildableData.Item.StartsWith("Wall") && this.selectedBuildableData.Block)
			{
				// A block wall needs at least one filled neighbour, something below, or a wall
				// already in the cell. On level 0 nothing is below.
				if(this.Structures[x-1, y, z] == 0 && this.Structures[x+1, y, z] == 0 && this.Structures[x, y, z-1] == 0 && this.Structures[x, y, z+1] == 0 && (y < 1 || this.Structures[x, y-1, z] == 0)
				   && this.StructureWalls[x, y, z] == "")
				{
					show = false;
				}
			}
			else if(this.selectedBuildableData.Item == "Floor")
			{
				// A floor counts as supported when the cell below holds any wall letter or a Wall
				// item.
				if((y >= 1 && this.StructureWalls[x, y-1, z] != "") | placeOnWall)
					overSlim = true;
				else
					overSlim = false;
				
				// The Floor bounds come from Pref_Grid's position and scale. Its localScale.y is
				// used as the z extent.
				if(koordinata.x < (this.Pref_Grid.transform.position.x - (this.Pref_Grid.transform.localScale.x/2)) || 
				   koordinata.x > (this.Pref_Grid.transform.position.x + (this.Pref_Grid.transform.localScale.x/2)) || 
				   koordinata.z < (this.Pref_Grid.transform.position.z - (this.Pref_Grid.transform.localScale.y/2)) || 
				   koordinata.z > (this.Pref_Grid.transform.position.z + (this.Pref_Grid.transform.localScale.y/2)))
				{
					this.selectedBuildablePlanMode(false);
					if(Input.GetMouseButtonDown(0))
					{
						this.ShowCoInfo("<color=#f00>Csak a megjelölt területen belül építhetsz!</color>", 3.0f);
					}
					return;
				}
				
				
				// An unsupported floor must touch an existing structure on at least one of its
				// four sides.
				if(!overSlim && this.Structures[x-1, y, z] == 0 && this.Structures[x+1, y, z] == 0 && this.Structures[x, y, z-1] == 0 && this.Structures[x, y, z+1] == 0)
				{
					this.selectedBuildablePlanMode(false);
					if(Input.GetMouseButtonDown(0))
					{
						this.ShowCoInfo("<color=#f00>Kizárólag meglévő talaj mellé építhetsz!</color>", 3.0f);
					}
					return;
				}
				
				if(this.StructureList[x, y, z].Exists(f => f.name == "Floor"))
				{
					this.selectedBuildablePlanMode(false);
					if(Input.GetMouseButtonDown(0))
					{
						this.ShowCoInfo("<color=#f00>Itt már van talaj!</color>", 3.0f);
					}
					return;
				}
				
				// canPlace was cleared at 111 by an object with State 1 at the same spot.
				if(!canPlace)
				{
					this.selectedBuildablePlanMode(false);
					if(Input.GetMouseButtonDown(0))
					{
						this.ShowCoInfo("<color=#f00>Ide nem lehet elhelyezni!</color>", 3.0f);
					}
					return;
				}
			}
			else if(!this.selectedBuildableData.BuildOnlyWall)
			{
				// Non-floor pieces need structure directly beneath them, and on level 0 there is
				// none. A Wall_slim on an upper level may go without it only when the neighbour on
				// its facing side is filled.
				if(y < 1 || this.Structures[x, y-1, z] == 0)
				{
					// Without support below, only a Wall_slim above level 0 may pass, and only if
					// the neighbour on its facing side is filled: angle 0 checks z-1, 1 checks
					// x-1, 2 checks z+1 and 3 checks x+1.
					bool nope = false;
					if(this.selectedBuildableData.Item == "Wall_slim")
					{
						if(y > 0)
						{
							if(this.Structures[x, y, z-1] == 0 && this.ConstructionAngle == 0)
							{
								nope = true;
							}
							else if(this.Structures[x-1, y, z] == 0 && this.ConstructionAngle == 1)
							{
								nope = true;
							}
							else if(this.Structures[x, y, z+1] == 0 && this.ConstructionAngle == 2)
							{
								nope = true;
							}
							else if(this.Structures[x+1, y, z] == 0 && this.ConstructionAngle == 3)
							{
								nope = true;
							}
						}
					}
					else
					{
						nope = true;
					}
					
					if(nope)
					{
						this.selectedBuildablePlanMode(false);
						if(Input.GetMouseButtonDown(0))
						{
							this.ShowCoInfo("<color=#f00>Kész talaj szükséges!</color>", 3.0f);
						}
						return;
					}
				}
			}
			
			
			
			// A block cannot be placed on the cell where the player stands.
			if(this.PlayerBlockPos == koordinata && this.selectedBuildableData.Block)
			{
				this.selectedBuildablePlanMode(false);
				if(Input.GetMouseButtonDown(0))
				{
					this.ShowCoInfo("<color=#f00>Túl közel vagy az építéshez!</color>", 3.0f);
				}
				return;
			}
			
			// Example: y 1 passes, y 3 is refused.
			if(this.selectedBuildableData.BuildOnlyFloor && koordinata.y > 1.0f)
			{
				this.selectedBuildablePlanMode(false);
				if(Input.GetMouseButtonDown(0))
				{
					this.ShowCoInfo("<color=#f00>Kizárólag földszinten lehet elhelyezni!</color>", 3.0f);
				}
				return;
			}
			
			
			
			// The general refusal comes after the specific checks, so their messages take priority
			// over this one.
			if(!show || selectedBuildablePlanAlreadyExists)
			{
				this.selectedBuildablePlanMode(false);
				if(Input.GetMouseButtonDown(0))
				{
					this.ShowCoInfo("<color=#f00>Ide nem lehet elhelyezni!</color>", 3.0f);
				}
				return;
			}
			
			
			
			// CheckMaterialCrate also refreshes MaterialCrates. UseMaterialCrate at 399 depends on
			// that list, so this check has to run first.
			if(this.CheckMaterialCrate() < this.selectedBuildableData.Value)
			{
				this.selectedBuildablePlanMode(false);
				if(Input.GetMouseButtonDown(0))
				{
					this.ShowCoInfo("<color=#f00>Nincs elég építőanyag!</color>", 3.0f);
				}
				return;
			}
			
			// This room-type refusal applies only on the click frame. On other frames the preview
			// still shows as placeable.
			if(Input.GetMouseButtonDown(0))
			{
				if(this.playerRoomType > 0)
				{
					if(this.selectedBuildableData.Block)
					{
						this.ShowCoInfo("<color=#f00>Csak 'nem meghatározott' szobát lehet módosítani!</color>", 3.0f);
						return;
					}
				}
			}
			
			
			
			// Every check has passed, so the preview is shown as valid.
			this.selectedBuildablePlanMode(true);
			if(Input.GetMouseButton(0))
			{
				Buildable floorBuildable = null;
				if(maxItemID > -1)
				{
					floorBuildable = Global_Objects[maxItemID].GetComponent<Buildable>();
				}
				
				this.UseMaterialCrate(this.selectedBuildableData.Value);
				// The copy takes the template's object name. Later scans, such as the checks for
				// "Floor", compare against that name.
				GameObject building = Instantiate(selectedBuildableData.gameObject);
				building.name = this.selectedBuildableData.name;
				building.transform.position = koordinata;
				// Floors keep the template's rotation, while other pieces take the construction
				// angle.
				if(building.name != "Floor")
					building.transform.eulerAngles = new Vector3(0, this.ConstructionAngle * 90, 0);
				// Parenting looks up an object named Station by name on each build.
				building.transform.SetParent(GameObject.Find("Station").transform);
				
				
				// State 0 keeps the new piece from blocking the scan at 107, which reacts only to
				// State 1.
				building.GetComponent<Buildable>().Properties.State = 0;
				building.GetComponent<Buildable>().Autobuild = this.dev_autobuild;
				
				if(this.selectedBuildableData.Item == "Computer")
				{
					building.transform.Find("Object/enabled").gameObject.SetActive(StationConfig.transport_enabled);
					building.transform.Find("Object/disabled").gameObject.SetActive(!StationConfig.transport_enabled);
				}
				else if(this.selectedBuildableData.Item == "Elevator")
				{
					// The elevator direction uses the same test as the Floor level offset at 28.
					if(koordinata.y < 8 && selectedBuildableExtra == 1){
						building.GetComponent<Elevator>().direction = 1;
					}else{
						building.GetComponent<Elevator>().direction = -1;
					}
				}
				
				building.SetActive(true);
				Global_Objects.Add(building);
				// A block built over a Floor or Tile clears that floor's zone type.
				if(floorBuildable && building.GetComponent<Buildable>().Block)
				{
					floorBuildable.ChangeZoneType(0);
				}
				this.UpdateStructure(building, true);
				
				// Shows an empty message for 0.1 seconds, replacing any error still on screen.
				this.ShowCoInfo("<color=#fff></color>", 0.1f);
				this.selectedBuildablePlanMode(false);
			}
		}
		
    }
	
	/// <summary>
	/// Rebuilds MaterialCrates from scratch, sums their materials, writes the total into the build
	/// menu label and returns it.
	/// </summary>
	public int CheckMaterialCrate()
	{
		this.MaterialCrates.Clear();
		
		ItemType it;
		
		for (int i = 0; i < Global_Objects.Count; i++)
		{
			it = Global_Objects[i].GetComponent<ItemType>();
			if(it){
				if(it.Item == "MaterialCrate"){
					// Crates that are being carried are left out, so their materials neither count
					// nor get spent.
					if(it.CarriedBy == null){
						this.MaterialCrates.Add(it);
					}
				}
			}
		}
		
		
		
		// With no crates found, the label shows 0 and the sum is skipped.
		if(this.MaterialCrates.Count == 0)
		{
			this.GetCanvas("Buildmenu/Mats/Amount").GetComponent<TextMeshProUGUI>().text = "0";
			return 0;
		}
		
		int c = 0;
		
		for (int i = 0; i < this.MaterialCrates.Count; i++)
		{
			if(this.MaterialCrates[i] != null)
			{
				c += this.MaterialCrates[i].Properties.Materials;
			}
			else
			{
				this.MaterialCrates.RemoveAt(i);
			}
		}
		
		this.GetCanvas("Buildmenu/Mats/Amount").GetComponent<TextMeshProUGUI>().text = c.ToString();
		
		return c;
	}
	
	/// <summary>
	/// Spends amount from the crates in list order. A crate holding more than the remaining amount
	/// pays the rest and ends the loop. Each crate before it is emptied and queued for removal.
	/// Example: crates of 5 and 10 with amount 8 drain the first crate, leaving 3, and take 3 from
	/// the second.
	/// </summary>
	private void UseMaterialCrate(int amount)
	{
		List<GameObject> removeItems = new List<GameObject>(0);
		
		for (int i = 0; i < this.MaterialCrates.Count; i++)
		{
			if(this.MaterialCrates[i].Properties.Materials > amount)
			{
				this.MaterialCrates[i].UseMaterial(amount);
				break;
			}
			else
			{
				amount -= this.MaterialCrates[i].Properties.Materials;
				
				this.MaterialCrates[i].UseMaterial(this.MaterialCrates[i].Properties.Materials);

				// An emptied crate is frozen, loses its collider, can no longer be carried and
				// activates its destroy child before removal.
				this.MaterialCrates[i].gameObject.GetComponent<Rigidbody>().isKinematic = true;
				this.MaterialCrates[i].gameObject.GetComponent<Collider>().enabled = false;
				this.MaterialCrates[i].CanCarry = false;
				this.MaterialCrates[i].gameObject.transform.Find("destroy").gameObject.SetActive(true);
				
				removeItems.Add(this.MaterialCrates[i].gameObject);
			}
		}
		
		// Removal happens after the loop so the indices used above stay valid. Each object is
		// destroyed after 3 seconds and taken out of both lists.
		foreach(GameObject remObject in removeItems)
		{
			Destroy(remObject, 3.0f);
			this.MaterialCrates.Remove(remObject.GetComponent<ItemType>());
			Global_Objects.Remove(remObject);
		}
		// Recounting updates the materials label after spending.
		this.CheckMaterialCrate();
	}

	/// <summary>
	/// While either mouse button is held, zone painting runs on every fifth frame and ignores the
	/// bottom 100 pixels of the screen.
	/// </summary>
	private void ControlZonemode()
	{
		if(Input.GetMouseButton(0) || Input.GetMouseButton(1))
		{
			if(Time.frameCount % 5 == 0 && Input.mousePosition.y > 100f)
			{
				Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

				RaycastHit[] hit;

				// 1 << 9 is 512, so the mask holds only bit 9.
				int layerMask = 1 << 9;
				layerMask |= 512;
				
				hit = Physics.RaycastAll(ray, 100.0f, layerMask);
				
				foreach(RaycastHit mit in hit)
				{
					Vector3 koordinata = mit.point;
					// x and z snap to multiples of gridSize, and y rounds to a whole level so the
					// onLevel test below can match.
					koordinata.x = Mathf.Round(koordinata.x / this.gridSize) * this.gridSize;
					koordinata.y = Mathf.Round(koordinata.y);
					koordinata.z = Mathf.Round(koordinata.z / this.gridSize) * this.gridSize;
					
					bool nextIsOk = false;
					string parentName = "";
					if(mit.transform.parent)
					{
						parentName = mit.transform.parent.gameObject.name;
					}
					
					// Only the child named collider of a Floor object on the current level is
					// painted.
					if(parentName == "Floor" && mit.collider.gameObject.name == "collider" && koordinata.y == onLevel)
					{
						nextIsOk = true;
					}
					
					
					// lastCPos stops the same cell from being repainted on each sampled frame.
					if(this.lastCPos != koordinata && nextIsOk)
					{
						this.lastCPos = koordinata;
 
						Buildable bb = mit.transform.parent.gameObject.GetComponent<Buildable>();
						if(bb)
						{
							// The left button with ZoneType above 0 paints that type, using
							// ZoneMat_B at index ZoneType-1, so type 2 uses element 1. Otherwise,
							// with the right button or ZoneType 0, the zone is cleared. ZoneType 5
							// changes nothing. structuresChanged is set to 3 on each change.
							if(this.ZoneType > 0 && Input.GetMouseButton(0))
							{
								if(this.ZoneType != 5)
								{
									bb.ChangeZoneType(this.ZoneType, this.ZoneMat_B[this.ZoneType-1]);
									this.structuresChanged = 3.0f;
								}
							}
							else if(this.ZoneType != 5)
							{
								bb.ChangeZoneType(0);
								this.structuresChanged = 3.0f;
							}
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Floors with a zone use the B material while in zone mode and within 1 unit vertically of the
	/// player, and the A material otherwise. Floors with zone type 0 are not touched.
	/// </summary>
	private void ChangeZoneStyle()
	{
		Buildable bb;
		
		for (int i = 0; i < Global_Objects.Count; i++)
		{
			bb = Global_Objects[i].GetComponent<Buildable>();
			if(bb && bb.Item == "Floor")
			{
				if(bb.ZoneType > 0 && this.ZoneMode && Mathf.Abs(Global_Objects[i].transform.position.y - this.PlayerObj.transform.position.y) < 1f)
				{
					Global_Objects[i].transform.Find("zone").GetComponent<Renderer>().material = this.ZoneMat_B[bb.ZoneType-1];
				}
				else if(bb.ZoneType > 0)
				{
					Global_Objects[i].transform.Find("zone").GetComponent<Renderer>().material = this.ZoneMat_A[bb.ZoneType-1];
				}
			}
		}
	}
	
	/// <summary>
	/// The order matters. Tools and interaction run first. A held interaction then freezes movement
	/// and returns before the camera, walking, carrying, jetpack and push-back code.
	/// </summary>
	private void ControlPlayer()
	{
		if(FreeCamMode)
		{
			return;
		}
		
		if(!blockInteract)
		{
			CheckInteractables();
		}
		
		// Detector, torch and tablet act only with no mode active, nothing outlined and no
		// interaction block.
		if(!this.ZoneMode && !ConstructionMode && this.OutlinedObject == null && !this.InteractBlock)
		{
			if(this.CarryItemType != null && this.CarryItemType.Item == "Detector" && !this.JetPackOn)
			{
				this.UseDetector();
			}
			
			this.UseTorch();
			this.UseTablet();
		}
		
		// InteractBlock lasts until the left button is released.
		if(this.InteractBlock && Input.GetMouseButtonUp(0)){
            this.InteractBlock = false;
        }
		
		if(this.InteractHold > 0.0f)
		{
			this.playerAccX = 0.0f;
			this.playerAccZ = 0.0f;
			return;
		}
		
		if(Input.GetKeyDown(KeyCode.L))
		{
			this.SwitchSpotlight(!Flashlight);
		}
		
		float spdMult = 1.0f;
		
		// An almost empty jetpack sputters. Each sine term removes up to 0.4, so spdMult varies
		// between 0.2 and 1.
		if(this.JetPackOn && this.JetPackEnergy < 0.02f)
		{
			spdMult = 1.0f - Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * 3f) * 0.4f) - Mathf.Abs(Mathf.Sin(Time.realtimeSinceStartup * 1.3f) * 0.4f);
			this.JetPackEffect.rateOverTime = 10f + spdMult * 5f;
		}
		else if(this.JetPackOn)
		{
			// Boosting drains 0.05 energy per second and doubles the speed.
			if(Input.GetKey(KeyCode.LeftShift))
			{
				this.JetPackEnergy -= Time.deltaTime * 0.05f;
				spdMult = 2.0f;
			}
			else
			{
				spdMult = 1.5f;
			}
		}
		else if(this.OnCarry && this.CarryItemType.Heavy)
		{
			// The chain is ordered, so with the jetpack on, the heavy-carry slowdown does not
			// apply.
			spdMult = 0.5f;
		}
		else if(!this.JetPackOn && this.OnStairs == 0 && !this.helmetOn && Input.GetKey(KeyCode.LeftShift))
		{
			if(!this.OnCarry || this.CarryItemType.CanRun)
			{
				spdMult = 1.6f;
			}
		}
		else if(this.OnStairs > 0 || this.helmetOn)
		{
			spdMult = 0.6f;
		}
		
		// An active detector timer stops all movement, overriding every multiplier above.
		if(detectorTimer > 0f){
            spdMult = 0f;
        }
		
		// Ctrl plus scroll moves CamZ within 0 to 1.6. Plain scroll moves CamY between CamYMin and
		// CamYMax. The step depends on frame time, not on scroll size.
		if(Input.GetKey(KeyCode.LeftControl))
		{
			if(Input.mouseScrollDelta.y > 0.0f)
			{
				this.CamZ -= Time.deltaTime * 5;
				if (this.CamZ < 0)
				{
					this.CamZ = 0;
				}
			}
			if (Input.mouseScrollDelta.y < 0.0f)
			{
				this.CamZ += Time.deltaTime * 5;
				if (this.CamZ > 1.6f)
				{
					this.CamZ = 1.6f;
				}
			}
		}
		else
		{
			if (Input.mouseScrollDelta.y > 0.0f)
			{
				this.CamY -= Time.deltaTime * this.camSpd * 5;
				if (this.CamY < CamYMin)
					this.CamY = CamYMin;
			}
			if (Input.mouseScrollDelta.y < 0.0f)
			{
				this.CamY += Time.deltaTime * this.camSpd * 5;
				if (this.CamY > CamYMax)
					this.CamY = CamYMax;
			}
		}
		
		RaycastHit tHit;
		float travelSec = .3f;
		
		// 2049 sets bits 0 and 11, so the probes only see those two layers.
		LayerMask onlyBuildables2 = 2049;
		
		// Each axis sends a 0.3-unit probe from 0.5 above the player in the input direction. A hit
		// zeroes that axis. Otherwise speed eases toward playerSpd * spdMult. W wins over S, and D
		// wins over A.
		if (Input.GetKey (KeyCode.W))
		{
			if (!Physics.Raycast (new Ray (this.PlayerObj.transform.position + new Vector3(0, 0.5f, 0), new Vector3(0, 0, 1)), out tHit, travelSec, onlyBuildables2))
			{
				this.playerAccZ = Mathf.Lerp (this.playerAccZ, this.playerSpd*spdMult, Time.deltaTime * this.playerAcc);
			}
			else
				this.playerAccZ = 0f;
		}
		else if (Input.GetKey (KeyCode.S))
		{
			if (!Physics.Raycast (new Ray (this.PlayerObj.transform.position + new Vector3(0, 0.5f, 0), new Vector3(0, 0, -1)), out tHit , travelSec, onlyBuildables2))
			{
				this.playerAccZ = Mathf.Lerp (this.playerAccZ, -this.playerSpd*spdMult, Time.deltaTime * this.playerAcc);
			}
			else
				this.playerAccZ = 0f;
		}
		else if (this.playerAccZ > 0f)
		{
			// With no key held, speed falls linearly by playerAcc per second and is clamped so it
			// stops at zero instead of reversing.
			this.playerAccZ -= Time.deltaTime * this.playerAcc;
			if (this.playerAccZ < 0f)
				this.playerAccZ = 0f;
		}
		else if (this.playerAccZ < 0f)
		{
			this.playerAccZ += Time.deltaTime * this.playerAcc;
			if (this.playerAccZ > 0f)
				this.playerAccZ = 0f;
		}
		
		
		if (Input.GetKey (KeyCode.D))
		{
			if (!Physics.Raycast (new Ray (this.PlayerObj.transform.position + new Vector3(0, 0.5f, 0), new Vector3(1, 0, 0)), out tHit, travelSec, onlyBuildables2))
			{
				this.playerAccX = Mathf.Lerp (this.playerAccX, this.playerSpd*spdMult, Time.deltaTime * this.playerAcc);
			}
			else
				this.playerAccX = 0;
		}
		else if (Input.GetKey (KeyCode.A))
		{
			if (!Physics.Raycast (new Ray (this.PlayerObj.transform.position + new Vector3(0, 0.5f, 0), new Vector3(-1, 0, 0)), out tHit, travelSec, onlyBuildables2))
			{
				this.playerAccX = Mathf.Lerp (this.playerAccX, -this.playerSpd*spdMult, Time.deltaTime * this.playerAcc);
			}
			else
				this.playerAccX = 0;
		}
		else if (this.playerAccX > 0f)
		{
			this.playerAccX -= Time.deltaTime * this.playerAcc;
			if (this.playerAccX < 0f)
				this.playerAccX = 0f;
		}
		else if (this.playerAccX < 0f)
		{
			this.playerAccX += Time.deltaTime * this.playerAcc;
			if (this.playerAccX > 0f)
				this.playerAccX = 0f;
		}
		
		
		if(Input.GetKey(KeyCode.E) && this.nearestElevator != null && !this.inElevator)
		{
			this.UseElevator();
		}
		
		// While a heavy item is carried, the player turns to face it each frame, and
		// ControlHoldDelay is set to 0.5.
		if(this.CarryItem != null && this.CarryItemType.Heavy)
		{
			this.ControlHoldDelay = 0.5f;
			this.PlayerObj.transform.LookAt(this.CarryItem.transform.position);
			this.PlayerObj.transform.eulerAngles = new Vector3(0, this.PlayerObj.transform.eulerAngles.y, 0);
		}
		
		// Right-click drops the carried item, limited by interactDelay. Carry(null, false) reports
		// whether the drop succeeded, and a failed drop only shows a warning.
		if(!ConstructionMode && !this.ZoneMode && Input.GetMouseButtonDown(1) && this.OnCarry && this.interactDelay < Time.realtimeSinceStartup)
		{
			if(this.CarryItemType.Carry(null, false))
			{
				this.CarryItemType.parentID = "";
				this.OnCarry = false;
				this.CarryItem = null;
				this.PlayerObj.transform.Find("heavy_collider").gameObject.SetActive(false);
				this.CarryItemType = null;
				this.CarryItemWeight = 0;
				
				// A second carried item moves into the hand and takes over the carry fields,
				// including weight from its Rigidbody mass.
				if(this.CarryItem2 != null)
				{
					ItemType itemType = this.CarryItem2.GetComponent<ItemType>();
					
					itemType.Carry(this.PlayerObj, false);
					
					this.OnCarry = true;
					this.CarryItem = this.CarryItem2;
					this.CarryItem2 = null;
					this.CarryItemType = itemType;
					this.CarryItemType.parentID = "player_hand";
					this.CarryItemWeight = this.CarryItem.GetComponent<Rigidbody>().mass;
					
					// When the item has its own hand models, they are shown and the player's
					// matching hands are hidden.
					Transform hand = this.CarryItem.transform.Find("Hand_l");
					if(hand)
					{
						hand.gameObject.SetActive(true);
						this.PlayerObj.transform.Find("Hand_l").gameObject.SetActive(false);
					}
					hand = this.CarryItem.transform.Find("Hand_r");
					if(hand)
					{
						hand.gameObject.SetActive(true);
						this.PlayerObj.transform.Find("Hand_r").gameObject.SetActive(false);
					}
				}
				else
				{
					ShowInteractables = true;
					
					this.PlayerObj.transform.Find("Hand_l").gameObject.SetActive(true);
					this.PlayerObj.transform.Find("Hand_r").gameObject.SetActive(true);
				}
				
				// Blocks another drop for half a second.
				this.interactDelay = Time.realtimeSinceStartup + 0.5f;
			}
			else
			{
				this.ShowCoInfo("<color=#fa0>Ide nem tudod lerakni!</color>", 3.0f);
			}
		}
		
		this.ControlJetpack();
		
		// PlayerPosOld is stored before moving, so the stairs check at 886 can push the player
		// back along this frame's step.
		this.PlayerPosOld = this.PlayerObj.transform.position;
		// While a push-back lasts, it replaces normal movement and moves the player 50 times
		// PushBackPlayerDir per second.
		if(this.PushBackPlayer > 0f)
		{
			this.PushBackPlayer -= Time.deltaTime;
			this.PlayerObj.transform.Translate(this.PushBackPlayerDir * Time.deltaTime * 50f, Space.World);
		}
		else
		{
			float accx = this.playerAccX;
			float accz = this.playerAccZ;
			
			// Moving on both axes scales each by 0.75. Example: 4 and 4 become 3 and 3, for about
			// 4.24 instead of 5.66.
			if(Mathf.Abs(accx) > 0f && Mathf.Abs(accz) > 0f)
			{
				accx *= 0.75f;
				accz *= 0.75f;
			}
			
			// jetpackDelay counts down only while the player is moving.
			if(accx != 0 || accz != 0)
			{
				if(this.jetpackDelay > 0)
				{
					this.jetpackDelay -= Time.deltaTime;
				}
			}
			
			// Jetpack particles grow with speed: 15 plus 15 times the summed axis speeds.
			if(this.JetPackOn && this.JetPackEnergy > 0.02f)
			{
				this.JetPackEffect.rateOverTime = 15f + (Mathf.Abs(accx) + Mathf.Abs(accz)) * 15f;
			}
			
			this.PlayerObj.transform.position += new Vector3(Time.deltaTime * accx, 0, Time.deltaTime * accz);
		}
		
		
		// Trying to carry a heavy item on stairs starts a half-second push-back opposite to this
		// frame's movement.
		if(this.PushBackPlayer <= 0f && this.CarryItem != null && this.CarryItemType.Heavy && this.OnStairs > 0)
		{
			this.PushBackPlayer = 0.5f;
			this.PushBackPlayerDir = this.PlayerPosOld - this.PlayerObj.transform.position;
			this.ShowCoInfo("<color=#fa0>Nehéz tárgyakat nem lehet felhúzni a lépcsőn!</color>", 3.0f);
		}
	}
	
	private void UseDetector()
	{
		// Fires once a held interaction reaches 1. Resetting it to -1 keeps the detector from
		// firing again on the next frame.
		if(this.InteractHold >= 1.0f)
		{
			this.InteractHold = -1.0f;
			
			Transform tr = this.CarryItem.transform.Find("Object/led_on");
			tr.gameObject.SetActive(true);
			
			StartCoroutine(this.detectorLedOff(tr));
			
			// Spawns a signal_mark at the player with a fixed TargetPos, lights the LED briefly
			// and plays the item's sound.
			GameObject point = (GameObject)Instantiate(Resources.Load("signal_mark"));
			point.name = "signal_mark";
			point.transform.position = PlayerObj.transform.position;
			point.GetComponent<SignalMark>().TargetPos = new Vector3(7, 1, 1);
			
			this.CarryItem.GetComponent<AudioSource>().Play();
		}
	}
	
	/// <summary>
	/// Turns the LED off after 0.2 seconds of scaled game time.
	/// </summary>
	IEnumerator detectorLedOff(Transform tr)
	{
		yield return new WaitForSeconds(0.2f);
		
		tr.gameObject.SetActive(false);
	}
}
