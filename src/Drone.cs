/*
 * Makes an object trail its starting parent. It detaches in Start, then each frame eases toward a
 * point 1.5 above and 0.2 right of the parent with a slow wobble of up to 0.1, and turns toward a
 * smoothed point 5 ahead of it.
 */
using UnityEngine;

public class Drone : MonoBehaviour
{
    GameObject Player;
    public float spd = 1, hover = 1, spdA = 1;
    Vector3 go = Vector3.zero, look = Vector3.zero, lookTo = Vector3.zero;
    Vector3 rndPos = Vector3.zero;

    void Start()
    {
        Player = this.transform.parent.gameObject;
        this.transform.SetParent(null);
    }

    void Update()
    {
        rndPos.x = Mathf.Cos(Time.realtimeSinceStartup * 0.01f * hover) * 0.1f;
        rndPos.y = Mathf.Cos(Time.realtimeSinceStartup * 0.005f * hover) * 0.1f;
        rndPos.z = Mathf.Cos(Time.realtimeSinceStartup * 0.012f * hover) * 0.1f;
        go = Player.transform.position + new Vector3(0, 1.5f, 0) + Player.transform.right * 0.2f;
        transform.position = Vector3.Lerp(transform.position, go + rndPos, Time.deltaTime * spd);
        lookTo = Player.transform.position + Player.transform.forward * 5;
        look = Vector3.Lerp(look, lookTo, Time.deltaTime * spdA);
        transform.LookAt(look);
    }
}
