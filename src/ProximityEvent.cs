/*
 * Opens a pair of door leaves once the player has stayed within 0.7 units of this object for half
 * a second, and swings them shut as soon as the player moves away. Start caches the player
 * transform. Each Update runs the delay timer, sets or clears the open flag, and moves one shared
 * lerp value toward 1 or 0 at three units per second. Both leaves' local angles are set from that
 * value.
 */
using UnityEngine;

public class ProximityEvent : MonoBehaviour
{
    Transform Player;
    public Transform door_l;
    public Transform door_r;

    float delay = 0;
    bool open;
    float lerp;

    // Start is called before the first frame update
    void Start()
    {
        Player = sp_ctrl.CTRL.PlayerObj.transform;
    }

    // Update is called once per frame
    void Update()
    {
        if (Vector3.Distance(transform.position,Player.position) < 0.7f)
        {
            //close, open door
            if (delay < 0.5f)
            {
                delay += Time.deltaTime;
            }
            else if(!open)
            {
                open = true;
            }
        } else
        {
            //close door
            delay = 0;
            open = false;
        }

        if (open)
        {
            if (lerp < 1)
            {
                lerp += Time.deltaTime * 3;
                // Vector3.Lerp clamps its factor, so a last step that carries lerp just past 1 or
                // below 0 still lands exactly on the end angles. Halfway, at lerp 0.5, the left
                // leaf sits at z 70 and the right at z 110.
                door_l.localEulerAngles = Vector3.Lerp(new Vector3(-90, 0, 0), new Vector3(-90, 0, 140), lerp);
                door_r.localEulerAngles = Vector3.Lerp(new Vector3(-90, 0, 180), new Vector3(-90, 0, 40), lerp);
            }
        } else
        {
            if (lerp > 0)
            {
                lerp -= Time.deltaTime * 3;
                door_l.localEulerAngles = Vector3.Lerp(new Vector3(-90, 0, 0), new Vector3(-90, 0, 140), lerp);
                door_r.localEulerAngles = Vector3.Lerp(new Vector3(-90, 0, 180), new Vector3(-90, 0, 40), lerp);
            }
        }
    }
}
