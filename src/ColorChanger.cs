/*
 * Cycles a hue around the colour wheel and applies it each frame to an HDRP light and to the
 * renderer's emissive colour, whichever of the two is present.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Rendering = UnityEngine.Rendering.HighDefinition;

public class ColorChanger : MonoBehaviour
{
    public float speed = 1;
    Rendering.HDAdditionalLightData light;
    Material mat;
    float hue;

    // Start is called before the first frame update
    void Start(){
        light = GetComponent<Rendering.HDAdditionalLightData>();
        if(GetComponent<Renderer>()){
            mat = GetComponent<Renderer>().material;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // With speed 1 a full cycle takes about one second; hue wraps to 0 once it passes 1.
        hue += Time.deltaTime * speed;
        if(hue > 1) hue = 0;

        if(light){
            light.color = Color.HSVToRGB(hue, 1, 1);
        }
        if(mat){
            mat.SetColor("_EmissiveColor", Color.HSVToRGB(hue, 1, 1) * 40f);
        }
    }
}
