/*
 * Runs a close-up control panel made of levers and switches. Globals.UseItem calls InteractiveMode
 * on the controller's instance. CamMode then fades to black, parks the camera in front of the
 * panel and counts transitions in camMoving, so Escape waits for them to end. Update raycasts on
 * layer 20 to pick up a lever_ part, or a switch_ part if the main lever is at its minimum.
 * ControlItems then turns the part, snaps it to an end, sets LEDs and starts or stops the
 * SwitchLights blackout from switch_1. The panel parts carry this component too: they supply angle
 * limits and a click sound and disable themselves in Start.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Interactive : MonoBehaviour
{
    /// <summary>
    /// Evaluated from 0 to 1 during the fade-in, where it multiplies each light's stored intensity.
    /// </summary>
    public AnimationCurve Curve = new AnimationCurve();

    /// <summary>
    /// The panel being viewed; while it is non-null, Update handles input. It is cleared only after
    /// CamMode(false) has restored the camera.
    /// </summary>
    GameObject target;
    /// <summary>
    /// The part being dragged, or null. It is also cleared as soon as the part snaps to an end, so
    /// a drag can end while the button is still held.
    /// </summary>
    Transform pickedObj;

    /// <summary>
    /// The camera pose saved on entry and put back on exit.
    /// </summary>
    private Vector3 camPos = Vector3.zero;
    private Vector3 camAng = Vector3.zero;
    /// <summary>
    /// Set on panel parts, which keep their AudioSource as the click sound and disable themselves,
    /// so that only the controller's Update runs.
    /// </summary>
    public bool IsInteractive;
    public ControlVars vars = new ControlVars();
    /// <summary>
    /// True while the lever is at its minimum; switches can be grabbed only then.
    /// </summary>
    private bool MainLever = true;
    private AudioSource switchSound;
    /// <summary>
    /// Camera transitions under way; Escape waits for them to end.
    /// </summary>
    private int camMoving;
    /// <summary>
    /// Only the restore coroutine is kept here, so that a new restore can stop a fade still under
    /// way; a blackout is started without being stored.
    /// </summary>
    private Coroutine lightsCo;
    /// <summary>
    /// Each station light's own intensity, taken the first time it is restored, so a restore that
    /// starts while another is still fading brings it back to full.
    /// </summary>
    private Dictionary<Light, float> lightPower = new Dictionary<Light, float>();

    void Start()
    {
        if (IsInteractive)
        {
            switchSound = GetComponent<AudioSource>();
            enabled = false;
        }
    }

    /// <summary>
    /// A non-null go enters close-up mode and sets InteractOn to 0; null leaves it. Both paths run
    /// as coroutines.
    /// </summary>
    public void InteractiveMode(GameObject go)
    {
        if (go != null)
        {
            Globals.InteractOn = 0;
            Globals.InteractiveGo = go;
            target = go;

            StartCoroutine(CamMode(true));
            return;
        }

        StartCoroutine(CamMode(false));
    }


    void Update()
    {
        if (target != null && camMoving == 0 && Input.GetKeyDown(KeyCode.Escape))
        {
            InteractiveMode(null);
        }

        if (target != null)
        {
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit;
            // The ray only hits layer 20 and only within 1 unit of the camera.
            int mask = 1 << 20;

            if (pickedObj == null)
            {
                if (Physics.Raycast(ray, out hit, 1, mask))
                {
                    Globals.InteractText(hit.point, "Kapcsol");
                    bool on = Input.GetMouseButton(0);
                    if (Input.GetMouseButtonDown(0))
                    {
                        if (hit.transform.gameObject.name.StartsWith("lever_"))
                        {
                            pickedObj = hit.transform;
                            // The first nudge gives immediate feedback before any mouse movement
                            // arrives.
                            RotateBit(pickedObj);
                        }
                        else if (hit.transform.gameObject.name.StartsWith("switch_") && MainLever)
                        {
                            pickedObj = hit.transform;
                            RotateBit(pickedObj);
                        }
                    }
                }
            }
            else
            {
                // On release, the part settles to the nearer end; otherwise it keeps following the
                // mouse.
                if (Input.GetMouseButtonUp(0))
                {
                    ControlItems(pickedObj, true);
                    pickedObj = null;
                }
                else
                {
                    ControlItems(pickedObj);
                }

            }
        }

    }

    private void RotateBit(Transform tr)
    {
        Interactive interact = tr.GetComponent<Interactive>();
        // Moves 5 degrees from the current side toward the other end. With angMin 0 and angMax 60
        // the midpoint is 30: a part at 60 goes to 55, and one at 0 goes to 5.
        if (tr.localEulerAngles.z - (interact.vars.angMin + (interact.vars.angMax - interact.vars.angMin) / 2) > 1)
        {
            tr.localEulerAngles -= new Vector3(0, 0, 5.0f);
        }
        else
        {
            tr.localEulerAngles += new Vector3(0, 0, 5.0f);
        }
    }

    /// <summary>
    /// Mouse Y turns the held part. Passing either end snaps it there, and on release it settles to
    /// the nearer end. A switch at its minimum shows a green LED, at its maximum a red one. When
    /// called is true the mouse does not turn it and the click sound is skipped, which is used when
    /// the lever forces switches.
    /// </summary>
    private void ControlItems(Transform tr, bool release = false, bool called = false)
    {
        Interactive interact = tr.GetComponent<Interactive>();
        if (!interact)
        {
            return;
        }

        float angMin = interact.vars.angMin;
        float angMax = interact.vars.angMax;

        // Each unit of Mouse Y turns the part 20 degrees about local Z in the opposite direction.
        if (!called) tr.Rotate(Vector3.forward, Input.GetAxis("Mouse Y") * -20, Space.Self);

        Vector3 chk = tr.localEulerAngles;
        if (Application.isEditor && Time.frameCount % 10 == 0)
        {
            sp_ctrl.CTRL.ShowDevInfo(3, tr.name + ": " + tr.localEulerAngles.ToString(), 0.5f);
        }

        if (tr.name.StartsWith("switch_"))
        {
            // Example with angMin 0 and angMax 60: a release at 30 snaps to 0, a release at 31
            // snaps to 60, and dragging past either limit snaps at once.
            if (chk.z < angMin | (release & chk.z <= angMin + (angMax - angMin) / 2))
            {
                chk.z = angMin;
                if (!release)
                {
                    tr.localEulerAngles = chk;
                }
                else
                {
                    StartCoroutine(FlipAnim(tr, chk));
                }
                string[] substr = tr.gameObject.name.Split('_');
                // The LED is a sibling named after the part after its first underscore, so
                // switch_3 lights led_3.
                tr.parent.transform.Find("led_" + substr[1]).gameObject.GetComponent<Renderer>().material.SetColor("_EmissiveColor", Color.green * 300);
                pickedObj = null;
                if (tr.name == "switch_1")
                {
                    // Turning switch_1 on starts a restore and stops any earlier one, so two fades
                    // never run together.
                    if (lightsCo != null) StopCoroutine(lightsCo);
                    lightsCo = StartCoroutine(SwitchLights(true));
                }
                if (interact.switchSound != null && !called)
                {
                    interact.switchSound.Play();
                }
            }
            else if (chk.z > angMax | (release & chk.z > angMin + (angMax - angMin) / 2))
            {
                chk.z = angMax;
                if (!release)
                {
                    tr.localEulerAngles = chk;
                }
                else
                {
                    StartCoroutine(FlipAnim(tr, chk));
                }
                string[] substr = tr.gameObject.name.Split('_');
                tr.parent.transform.Find("led_" + substr[1]).gameObject.GetComponent<Renderer>().material.SetColor("_EmissiveColor", Color.red * 300);
                pickedObj = null;
                if (tr.name == "switch_1")
                {
                    StartCoroutine(SwitchLights(false));
                }
                if (interact.switchSound != null && !called)
                {
                    interact.switchSound.Play();
                }
            }
        }
        else if (tr.name.StartsWith("lever_"))
        {
            if (chk.z < angMin | (release & chk.z <= angMin + (angMax - angMin) / 2))
            {
                chk.z = angMin;
                if (!release)
                {
                    tr.localEulerAngles = chk;
                }
                else
                {
                    StartCoroutine(FlipAnim(tr, chk));
                }
                // With the lever at its minimum, the panel is powered and switches can be grabbed
                // again.
                SwitchList(tr.parent, true);
                pickedObj = null;
                MainLever = true;
                if (interact.switchSound != null && !called)
                {
                    interact.switchSound.Play();
                }
            }
            else if (chk.z > angMax | (release & chk.z > angMin + (angMax - angMin) / 2))
            {
                chk.z = angMax;
                if (!release)
                {
                    tr.localEulerAngles = chk;
                }
                else
                {
                    StartCoroutine(FlipAnim(tr, chk));
                }
                // With the lever at its maximum, SwitchList forces every switch to its maximum.
                SwitchList(tr.parent, false);
                pickedObj = null;
                MainLever = false;
                if (interact.switchSound != null && !called)
                {
                    interact.switchSound.Play();
                }
            }
        }
    }

    /// <summary>
    /// Advances 5 × 18 = 90 per second, so a flip usually ends within a frame or two. Vector3.Slerp
    /// clamps t, so a step that overshoots 1 lands exactly on the target.
    /// </summary>
    IEnumerator FlipAnim(Transform tr, Vector3 to)
    {
        float lerp = 0;
        Vector3 from = tr.localEulerAngles;
        float speed = 5.0f;

        while (lerp < 1)
        {
            lerp += Time.deltaTime * speed * 18;

            var pos = Vector3.Slerp(from, to, lerp);
            tr.localEulerAngles = pos;

            yield return null;
        }
    }

    /// <summary>
    /// Drives the target's sound and Lamp colour and the leds_ children. Turning off also moves
    /// every switch to angMax - 5 and runs ControlItems on it as a release. With angMax 60 that
    /// gives 55, which is above the midpoint of 30, so the switch flips to 60 and shows red. For
    /// switch_1 this also starts a blackout, without the click sound.
    /// </summary>
    void SwitchList(Transform root, bool mode)
    {
        if (mode == true)
        {
            target.GetComponent<AudioSource>().Play();
            target.transform.Find("Lamp").GetComponent<Light>().color = new Color(0.5f, 1, 0.5f);
            for (int i = 0; i < root.childCount; i++)
            {
                if (root.transform.GetChild(i).name.StartsWith("leds_"))
                {
                    Transform tmp = root.transform.GetChild(i);
                    tmp.GetComponent<Renderer>().material.SetColor("_EmissiveColor", new Color(1f, 0.5f, 0f) * 100);
                }
            }

        }
        else
        {
            target.GetComponent<AudioSource>().Stop();
            target.transform.Find("Lamp").GetComponent<Light>().color = new Color(1, 0.5f, 0.5f);
            for (int i = 0; i < root.childCount; i++)
            {
                if (root.transform.GetChild(i).name.StartsWith("switch_"))
                {
                    Transform tmp = root.transform.GetChild(i);
                    Vector3 lerpTo = tmp.localEulerAngles;
                    lerpTo.z = tmp.GetComponent<Interactive>().vars.angMax - 5;
                    tmp.localEulerAngles = lerpTo;
                    ControlItems(tmp, true, true);
                }
                else if (root.transform.GetChild(i).name.StartsWith("leds_"))
                {
                    Transform tmp = root.transform.GetChild(i);
                    tmp.GetComponent<Renderer>().material.SetColor("_EmissiveColor", Color.black);
                }
            }

        }
    }

    /// <summary>
    /// Blackout and restore. Turning off disables every light whose parent is named StationLight
    /// and shows each item's blackout child. Turning on brings back on/off from ItemType.IsOn, then
    /// fades the station lights back in after 2 seconds along Curve over 0.5 seconds. Each light's
    /// intensity is captured the first time it is zeroed, so each ends at the intensity it had
    /// before, even when switch_1 goes on again during the fade, which stops the earlier fade.
    /// </summary>
    IEnumerator SwitchLights(bool mode)
    {
        // lights and pwr are filled in parallel, so index i of one matches index i of the other.
        List<Light> lights = new List<Light>();
        List<float> pwr = new List<float>();
        string txt = "List:";
        Light[] alllights = FindObjectsOfType(typeof(Light)) as Light[];
        for (int i = 0; i < alllights.Length; i++)
        {
            // A light at the root of the scene has no parent, and so no name to match.
            string objName = alllights[i].transform.parent ? alllights[i].transform.parent.name : "";
            txt += "\r\n" + objName;
            if (objName == "StationLight")
            {
                if (mode == false)
                {
                    alllights[i].enabled = mode;
                }
                else
                {
                    lights.Add(alllights[i]);
                    if (!lightPower.ContainsKey(alllights[i])) lightPower[alllights[i]] = alllights[i].intensity;
                    pwr.Add(lightPower[alllights[i]]);
                }
            }
        }

        ItemType[] allItems = FindObjectsOfType(typeof(ItemType)) as ItemType[];
        for (int i = 0; i < allItems.Length; i++)
        {
            if (mode == true)
            {
                Transform tr = allItems[i].transform.Find("Object/on");
                if (tr)
                {
                    tr.gameObject.SetActive(allItems[i].IsOn);
                }
                tr = allItems[i].transform.Find("Object/off");
                if (tr)
                {
                    tr.gameObject.SetActive(!allItems[i].IsOn);
                }
                tr = allItems[i].transform.Find("Object/blackout");
                if (tr)
                {
                    tr.gameObject.SetActive(false);
                }
            }
            else
            {
                Transform tr = allItems[i].transform.Find("Object/on");
                if (tr)
                {
                    tr.gameObject.SetActive(false);
                }
                tr = allItems[i].transform.Find("Object/off");
                if (tr)
                {
                    tr.gameObject.SetActive(false);
                }
                tr = allItems[i].transform.Find("Object/blackout");
                if (tr)
                {
                    tr.gameObject.SetActive(true);
                }
            }
        }

        // Blackout is on whenever the lights are off, and the player's VisionMask child is shown
        // with it.
        Player.Blackout = !mode;
        Player.pref.gameObject.transform.Find("VisionMask").gameObject.SetActive(!mode);

        // With no station lights found, the restore ends once the items are back.
        if (lights.Count == 0)
        {
            yield break;
        }
        for (int i = 0; i < lights.Count; i++)
        {
            // The lights are enabled at zero intensity so that they fade up from dark after the
            // 2-second wait.
            lights[i].intensity = 0;
            lights[i].enabled = true;
        }

        yield return new WaitForSeconds(2f);

        float lerp = 0;
        while (lerp < 1)
        {
            // Rises at 2 per second, so the fade lasts about 0.5 seconds. The clamp makes the last
            // frame evaluate Curve at exactly 1.
            lerp += Time.deltaTime * 2;
            if (lerp > 1)
            {
                lerp = 1;
            }

            for (int i = 0; i < lights.Count; i++)
            {
                lights[i].intensity = pwr[i] * Curve.Evaluate(lerp);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Increments camMoving first and decrements it at the end, so Escape is ignored for the whole
    /// transition. Both fades start from the current alpha of Black, at 2 per second, so a fade
    /// from 0 to 1 takes about 0.5 seconds.
    /// </summary>
    IEnumerator CamMode(bool mode)
    {
        sp_ctrl.CTRL.GetCanvas("Black/Title").GetComponent<TextMeshProUGUI>().text = "";
        CanvasGroup blk = sp_ctrl.CTRL.GetCanvas("Black").GetComponent<CanvasGroup>();
        TextMeshProUGUI info = blk.transform.Find("info").GetComponent<TextMeshProUGUI>();
        float lerp;
        Vector3 lerpFrom;
        Vector3 lerpTo;
        camMoving++;

        if (mode == true)
        {
            lerp = blk.alpha;
            while (lerp < 1)
            {
                lerp += Time.deltaTime * 2;
                blk.alpha = lerp;
                yield return null;
            }
            camPos = Camera.main.transform.position;
            camAng = Camera.main.transform.localEulerAngles;
            // The camera sits 0.7 units against the panel's forward axis and 0.8 up, and moves in
            // to 0.6 during the fade back.
            lerpFrom = Globals.InteractiveGo.transform.position + Globals.InteractiveGo.transform.forward * -0.7f + new Vector3(0, 0.8f, 0);
            lerpTo = Globals.InteractiveGo.transform.position + Globals.InteractiveGo.transform.forward * -0.6f + new Vector3(0, 0.8f, 0);
            Camera.main.transform.position = lerpFrom;
            Camera.main.transform.LookAt(Globals.InteractiveGo.transform.position);
            // Keeps the yaw from LookAt but fixes the pitch at 15 degrees and the roll at 0.
            Camera.main.transform.localEulerAngles = new Vector3(15, Camera.main.transform.localEulerAngles.y, 0);

            Player.pref.gameObject.transform.Find("Item").gameObject.SetActive(false);
            while (lerp > 0)
            {
                lerp -= Time.deltaTime * 2;
                blk.alpha = lerp;
                // lerp falls from 1 to 0, so 1 - lerp carries the camera from lerpFrom to lerpTo.
                // At lerp 0.5 it is 0.65 units out.
                Camera.main.transform.position = Vector3.Lerp(lerpFrom, lerpTo, 1 - lerp);
                yield return null;
            }
            target.transform.Find("Lamp").gameObject.SetActive(true);
        }
        else
        {
            target.transform.Find("Lamp").gameObject.SetActive(false);
            lerpTo = Globals.InteractiveGo.transform.position + Globals.InteractiveGo.transform.forward * -0.6f + new Vector3(0, 0.8f, 0);
            lerpFrom = Globals.InteractiveGo.transform.position + Globals.InteractiveGo.transform.forward * -0.7f + new Vector3(0, 0.8f, 0);
            lerp = blk.alpha;
            while (lerp < 1)
            {
                lerp += Time.deltaTime * 2;
                blk.alpha = lerp;
                // The camera backs out from 0.6 to 0.7 while the screen darkens, then snaps to the
                // saved pose once the screen is fully black.
                Camera.main.transform.position = Vector3.Lerp(lerpTo, lerpFrom, lerp);
                yield return null;
            }
            Camera.main.transform.position = camPos;
            Camera.main.transform.localEulerAngles = camAng;
            Player.pref.gameObject.transform.Find("Item").gameObject.SetActive(true);
            target = null;
            Globals.InteractiveGo = null;
            while (lerp > 0)
            {
                lerp -= Time.deltaTime * 2;
                blk.alpha = lerp;
                yield return null;
            }

        }
        camMoving--;
    }
}


/// <summary>
/// Per-part settings set in the Inspector: angMin and angMax are the local Z limits in degrees that
/// ControlItems snaps to.
/// </summary>
[System.Serializable]
public class ControlVars
{
    public float angMin;
    public float angMax;
    public int type;
}
