/*
 * Places a marker that shows its distance to TargetPos, rounded down to a tenth of a meter (12.37
 * shows as "12.3m"), grows in from a tenth of full size, and destroys itself after 60 seconds.
 * Every 15 seconds of level time, Update starts a pulse from 1.1 times full size back to full
 * size, with a delay of 0.2 seconds per meter of distance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SignalMark : MonoBehaviour
{
    public Vector3 TargetPos = Vector3.zero;

    float distance;

    // Start is called before the first frame update
    void Start()
    {
        distance = Vector3.Distance(transform.position, TargetPos);
        distance = Mathf.Floor(distance * 10) / 10;
        transform.Find("canv/text").GetComponent<TMPro.TextMeshProUGUI>().text = distance.ToString() + "m";
        StartCoroutine(growSignal(transform,0.1f));
        Destroy(gameObject, 60);
    }

    IEnumerator growSignal(Transform tr, float from, float delay = 0)
    {
        if (delay > 0) yield return new WaitForSeconds(delay);
        // Only pulses that start above full size play the sound, so the first grow in Start stays
        // silent.
        if (from > 1) GetComponent<AudioSource>().Play();
        float lerp = 0f;
        Vector3 s = Vector3.one * from;
        while (lerp < 1)
        {
            lerp += Time.deltaTime * 2;
            tr.localScale = Vector3.Lerp(s, Vector3.one, lerp);
            yield return null;
        }
    }
    bool mark;

    // Update is called once per frame
    void Update()
    {
        // The mark flag makes a pulse start only once during each second whose floored time is a
        // multiple of 15, including second 0.
        if (Mathf.Floor(Time.timeSinceLevelLoad) % 15 == 0)
        {
            if (!mark)
            {
                mark = true;
                StartCoroutine(growSignal(transform,1.1f, distance*0.2f));
            }
        } else
        {
            mark = false;
        }
    }
}
