using UnityEngine;

/// <summary>
/// Build data of one Buildable, set on the prefab and changed while the piece is built.
/// </summary>
[System.Serializable]
public class BuildingProperties
{
    public float State; // build progress, 1 is finished
    public GameObject Build_Frames; // shown while unfinished
    public GameObject[] Build_Ready = new GameObject[0]; // shown once finished
    public int EnergyUsage; // kW drawn while powered
    public bool HaveLight;
    public bool HaveSeating; // NPCs looking for any seat ("*") may use it
    public int UsableInRoom; // room type the piece is used in
    public bool RoomRequired; // works only inside a closed room
    public bool Issues; // a fault was found, saved as "issues"
}
