/*
 * Animates a solar panel that folds between 5 and 85 degrees on a request, sways after moving, and
 * turns to follow the game clock once raised. ChangeMove sets the direction and a three-second
 * pause. Update runs the pause, the fold with its acceleration, and the sway decay, then eases the
 * panel and base yaw toward the clock angle. ChangeAngle writes the fold and sway onto the panel
 * and down its chain of first children. Instances under a root named …(Clone) disable themselves.
 */
using UnityEngine;

public class Solarpanel : MonoBehaviour
{
    private Transform mainPanel;
    private Transform panelBase;
    private float angle = 5.1f;
    public int move = -1;
    private float acc = 0;
    private float swingPower;
    public float speed = 3f;
    private float lAng;
    private Transform mainLight;
    private Vector3 v;//helper
    private float delay = 0;//after repositioning

    // Start is called before the first frame update
    void Start()
    {
        mainPanel = transform.Find("panel1");
        panelBase = transform.Find("panelbase");
        mainLight = GameObject.Find("Lighting/Moon").transform;

        // Disabling the component stops Update, so cloned copies keep their initial pose.
        if (transform.root.gameObject.name.EndsWith("(Clone)")) enabled = false;
    }

    public void ChangeMove()
    {
        // A moving panel reverses direction. A panel at rest lowers if it is above 45 degrees and
        // raises otherwise. Either way, three seconds pass before it starts.
        if(move > 0) { move = -1; }
        else if (move < 0) { move = 1; }
        else {
            if (angle > 45) move = -1;
            else move = 1;
        }
        delay = 3;
    }

    // Update is called once per frame
    void Update()
    {
        if (sp_ctrl.CTRL == null) return; //quit on load

        lAng = mainLight.localEulerAngles.x+90;
        if (lAng > 360) lAng -= 360;
        
        if (delay > 0) //do nothing after repositioning
        {
            delay -= Time.deltaTime;
        }
        else if (move > 0)
        {
            if (angle < 85)
            {
                // The cosine term varies the rate between 0.8 and 2.8 times speed, so the motion
                // jitters but never reverses. acc ramps from 0 to 1 over two seconds.
                angle += (Mathf.Cos(Time.realtimeSinceStartup * 10) + 1.8f) * Time.deltaTime * speed * acc;
                ChangeAngle(mainPanel,0);
                if (swingPower < 0.1f) swingPower += Time.deltaTime * 0.05f;
                if (acc < 1) acc += Time.deltaTime * 0.5f;
            }
            else
            {
                move = 0;
                acc = 0f;
            }
        }
        else if (move < 0)
        {
            if (angle > 5)
            {
                angle -= (Mathf.Cos(Time.realtimeSinceStartup * 10) + 1.8f) * Time.deltaTime * speed * acc;
                ChangeAngle(mainPanel, 0);
                if (swingPower < 0.1f) swingPower += Time.deltaTime * 0.05f;
                if (acc < 1) acc += Time.deltaTime * 0.5f;
            }
            else
            {
                move = 0;
                acc = 0f;
            }
        } else
        {
            if(swingPower > 0f)
            {
                // Once the panel stops, the sway amplitude decays at 0.02 per second and is
                // refreshed each frame until it reaches 0.
                swingPower -= Time.deltaTime * 0.02f;
                if (swingPower < 0) swingPower = 0;
                ChangeAngle(mainPanel, 0);
            }
        }

        // A quarter degree per game minute: 12:00 gives 180 degrees.
        lAng = (sp_ctrl.CTRL.Gametime_h * 60 + sp_ctrl.CTRL.Gametime_m)*0.25f;

        v = mainPanel.transform.localEulerAngles;
        v.y = lAng;
        // The yaw follows the clock only when the panel is stopped at 85 degrees with no sway
        // left. Otherwise it eases back to 0.
        if (move != 0 || angle < 85 || swingPower > 0f) v.y = 0; //don't rotate while moving or idle
        mainPanel.transform.localRotation = Quaternion.Slerp(mainPanel.transform.localRotation, Quaternion.Euler(v), Time.deltaTime * 1);

        v = panelBase.transform.localEulerAngles;
        v.y = lAng;
        if (move != 0 || angle < 85 || swingPower > 0f) v.y = 0; //same for base
        panelBase.transform.localRotation = Quaternion.Slerp(panelBase.transform.localRotation, Quaternion.Euler(v), Time.deltaTime * 1);
    }

    /// <summary>
    /// The first call sets the panel to -90 plus the angle. Each child down the first-child chain
    /// then alternates between twice the angle and its negative. With an angle of 40, the panel
    /// gets -50, its child 100 and the grandchild -100, all sharing the sway roll.
    /// </summary>
    private void ChangeAngle(Transform tr,int number)
    {
        float fb = Mathf.Cos(Time.realtimeSinceStartup * 10) * swingPower;

        if (number == 0)
        {
            tr.localEulerAngles = new Vector3(-90 + angle, 0, fb);
        }
        else
        {
            if (number % 2 == 0)
            {
                tr.localEulerAngles = new Vector3(-180 + angle * 2, 0, fb);
            }
            else
            {
                tr.localEulerAngles = new Vector3(180 - angle * 2, 0, fb);
            }
        }
        number++;
        if (tr.childCount > 0) ChangeAngle(tr.GetChild(0), number);
    }
}
