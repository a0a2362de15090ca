/*
 * Cycles a set of markers. A coroutine started in Start waits delay seconds, then lights only the
 * marker at index id and advances id, looping forever.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Dock : MonoBehaviour
{
    public GameObject[] lst_on;
    public float delay;
    int id;

    void Start()
    {
        StartCoroutine(Markers());

    }
    IEnumerator Markers() {
        while (true) {
            yield return new WaitForSeconds(delay);
            for (int n = 0; n < lst_on.Length; n++) {
                if (n == id) {
                    lst_on[n].SetActive(true);
                } else {
                    lst_on[n].SetActive(false);
                }
            }
            id++;
            // With three markers, id runs 0, 1, 2, 3. At 3 no marker matches, so all stay off for
            // one interval before id resets to 0.
            if (id > lst_on.Length) { id = 0; }
        }
    }
    // Update is called once per frame
    void Update()
    {        
    }
}
