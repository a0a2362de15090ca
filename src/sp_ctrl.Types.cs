using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;
using UnityEngine.PlayerLoop;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine.SceneManagement;

public partial class sp_ctrl : MonoBehaviour
{
 /// <summary>
 /// A ship on its way: its object and Trader, the mode that called it, and its last answer.
 /// </summary>
 public struct ShipData
 {
  public int id;
  public GameObject go;
  public Trader scr;
  public int request;
  public Trader.ShipType type;
  public int lastcom;
 }
 /// <summary>
 /// Arrival time as separate hour and minute, plus a stay length in minutes.
 /// </summary>
 public struct ShipArDes
 {
  public int Arrive_Hour;
  public int Arrive_Min;
  public int StayForMin;
 }
 public struct StationConfigData
 {
  public int id;
  public int unit_limit;
  public bool transport_enabled;
  public bool station_title;
  public bool station_airvents;
 }
 public enum ZoneName
 {
  Restricted,
  Storage,
  WaitingRoom,
  HotelRoom
 };
}
