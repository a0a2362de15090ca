/*
 * Drives a dissolve effect by writing one _Height value to the materials of every object in
 * dissolveList, and to the wall_o child under each direct child named wallframe. Progress feeds in
 * a percentage, Change applies it, and Start applies the initial zero.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Rendering = UnityEngine.Rendering.HighDefinition;

public class BuildDissolve : MonoBehaviour {
    float h;
    public bool Run;
    public GameObject[] dissolveList;
    public GameObject buildGroup;
    public GameObject readyGroup;
    public bool Ready;
    GameObject g;

    // Start is called before the first frame update
    void Start(){
        Change();
    }

    // Update is called once per frame
    void Update(){

    }

    public void Progress(float value){
        h = value / 100f;
        Change();
    }

    void Change(){
        for(int a = 0; a < dissolveList.Length; a++){
            // Progress 0 puts the height 1 below this object's y, 100 puts it 1 above, and 50 puts
            // it exactly at y.
            dissolveList[a].GetComponent<Renderer>().material.SetFloat("_Height", transform.position.y - 1f + (h * 2f));
        }
        for(int a = 0; a < transform.childCount; a++){
            g = transform.GetChild(a).gameObject;
            if(g.name == "wallframe") g.transform.Find("wall_o").GetComponent<Renderer>().material.SetFloat("_Height", transform.position.y - 1f + (h * 2f));
        }

        if(h >= 1f) {
            if(buildGroup != null) buildGroup.SetActive(false);
            Ready = true;
        }
    }
}
