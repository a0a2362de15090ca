/*
 * Pays one unit of cash to the "Control" object's sp_ctrl about every ten seconds, then plays a
 * popup on the child "canv" canvas showing the amount. Update counts frame time and starts the
 * payout and the animation together.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class Bed : MonoBehaviour
{
    // GET
    sp_ctrl ctrl;
    GameObject bar;
    void Start()
    {
        ctrl = GameObject.Find("Control").GetComponent<sp_ctrl>();
        bar = transform.Find("canv").gameObject;
    }

    // GIVE 1$ EVERY 10 SECONDS
    float timer;
    void Update()
    {
        // The reset sets timer to 0 and drops any overshoot, so 10.02 seconds becomes 0 and each
        // interval runs slightly over ten seconds.
        if (timer < 10)
            timer += Time.deltaTime;
        else
        {
            timer = 0;
            ctrl.AddCash(1);
            StartCoroutine(ShowCash(1));
        }
    }

    // ANIM
    IEnumerator ShowCash(int value)
    {
        bar.transform.Find("Text").GetComponent<TextMeshProUGUI>().text = '$'+value.ToString();
        float lerp = 0;
        while (lerp < 1)
        {
            lerp += Time.deltaTime;
            // From lerp 0 to 1 the popup rises from 1.2 to 1.5 while its alpha falls from 1 to 0.
            bar.transform.localPosition = new Vector3(0, 1.2f + (lerp * 0.3f), 0);
            bar.GetComponent<CanvasGroup>().alpha = 1 - lerp;
            yield return null;
        }
    }
}
