/*
 * Shows info bars over NPCs the mouse points at while Left Control is held. Update projects the
 * cursor onto the horizontal plane at height 1 and adds nearby NPCs to three parallel lists (bar,
 * timer, NPC script) that share indices. It then counts every timer down, refreshing the text of
 * live entries and removing expired ones. A hovered entry keeps a short timer that is renewed
 * while hovered, and clicking pins it with a very long one.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class NPC_Stat : MonoBehaviour {
    List<GameObject> lst = new List<GameObject>();
    List<float> timer = new List<float>();
    List<NPC> scr = new List<NPC>();
    GameObject bar;
    int index;
    string info;

    // Start is called before the first frame update
    void Start(){

    }

    // Float to Round
    float FTD(float val){
        // Mathf.Round sends halves to the even number, so 2.5 shows as 2.
        return Mathf.Round(val);
    }

    // Update is called once per frame
    void Update(){
        if(Input.GetKey(KeyCode.LeftControl)){
            // Get Collision point
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            float originHeight = ray.origin.y - 1f;
            // Dividing by direction.y gives the step per unit of height; with origin y 11 and
            // direction y -0.5, originHeight is 10 and the resulting point lands at y 1.
            Vector3 scale = ray.direction / ray.direction.y;
            Vector3 worldPosition = ray.origin - scale * originHeight;
            
            // Check Distances
            for(int a = 0; a < Globals.NPCs.Count; a++){
                if(Vector3.Distance(Globals.NPCs[a].gameObject.transform.position, worldPosition) < 0.5f){
                    bar = Globals.NPCs[a].transform.Find("infobar").gameObject;
                    index = lst.IndexOf(bar);
                    if(index == -1){
                        lst.Add(bar);
                        timer.Add(0.1f);
                        scr.Add(Globals.NPCs[a]);
                        bar.SetActive(true);
                    } else {
                        if(Input.GetMouseButtonDown(0)){
                            // 9999 marks a pinned bar; any value above 999 also adds the asterisk
                            // in Refresh.
                            if(timer[index] > 999f) { timer[index] = 0.1f; } else { timer[index] = 9999f; }
                        }
                        // Renews unpinned entries so they disappear about 0.1 s after the cursor
                        // leaves.
                        if(timer[index] < 1f) timer[index] = 0.1f;
                    }
                }
            }
        }

        // Update NPC infos
        for(int a = 0; a < lst.Count; a++){
            if(timer[a] > 0f){
                timer[a] -= Time.deltaTime;
                // A destroyed bar is dropped as well, and the same index is removed from all three
                // lists to keep them aligned.
                if(timer[a] <= 0f || lst[a] == null) {
                    if(lst[a] != null) lst[a].SetActive(false);
                    lst.RemoveAt(a);
                    timer.RemoveAt(a);
                    scr.RemoveAt(a);
                    // Step back so the element shifted into this index is not skipped.
                    a--;
                } else {
                    Refresh(a);
                }
            }
        }
    }

    void Refresh(int id){
        info = scr[id].gameObject.name + (timer[id] > 999f ? "*" : "");
        info += string.Format("\r\nstaytimer: {0}", FTD(scr[id].stayTimer));
        info += string.Format("\r\nenergy: {0}%", FTD(scr[id].energy));
        info += string.Format("\r\ncomfort: {0}%", FTD(scr[id].comfort));
        info += string.Format("\r\nfun: {0}%", FTD(scr[id].fun));
        info += string.Format("\r\nhunger: {0}%", FTD(scr[id].hunger));
        // The color tag is TextMeshPro rich text, showing the path target and purpose in green.
        if(scr[id].pathTarget != null) info += "\r\n<color=#0f0>" + scr[id].pathTarget.name + " > " + scr[id].pathPurpose + "</color>";
        
        lst[id].transform.Find("bg/text").GetComponent<TextMeshProUGUI>().text = info;
    }
}
