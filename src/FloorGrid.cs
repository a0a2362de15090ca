/*
 * Lights a floor tile while the object named Player is within range, fading its emission and its
 * first child's light in along curve. Both switch off once the player has been away for waitFor
 * seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FloorGrid : MonoBehaviour
{
    public float waitFor = 1;
    public float range = 1, onSpeed = 1;
    public float emission = 300;
    GameObject Player;
    
    void Start()
    {
        Player = GameObject.Find("Player").gameObject;
    }

    float timer = 1;
    bool on = true;
    public AnimationCurve curve;
    void Update()
    {
        // Distance is checked only every tenth frame. The other frames fall into the countdown
        // branch, which the next nearby check refills.
        if(Time.frameCount % 10 == 0 && Vector3.Distance(this.transform.position, Player.transform.position) < range)
        {
            timer = waitFor;
            if(on == false)
            {
                on = true;
                StartCoroutine(ChangeLight());
            }
        }
        else
        {
            if(timer > 0)
            {
                timer -= Time.deltaTime;
                if(timer <= 0 && on == true)
                {
                    on = false;
                    var r = GetComponent<Renderer>();
                    r.material.SetFloat("_Emission", 0);
                    this.transform.GetChild(0).gameObject.SetActive(false);
                }
            }
        }
    }

    IEnumerator ChangeLight()
    {
        var r = GetComponent<Renderer>();
        var l = this.transform.GetChild(0).GetComponent<Light>();
        l.intensity = 0;
        l.gameObject.SetActive(true);
        float t = 0;
        while(true)
        {
            // Turning off ends the fade, so an off tile stays dark.
            if (on == false) yield break;
            t += Time.deltaTime * onSpeed;
            if(t > 1) t = 1;
            // t reaches 1 after 1 / onSpeed seconds. curve maps it to a factor: _Emission is that
            // factor times emission, and the light intensity is 80 times the factor.
            float e = curve.Evaluate(t);
            r.material.SetFloat("_Emission", e * emission);
            l.intensity = e * 80;
            if(t >= 1)
            {
                break;
            }
            yield return null;
        }
    }
}
