/*
 * Drives one target from an animation curve sampled on a looping one-unit timer. Each frame it
 * toggles the target's visibility, sets its HDRP light intensity or scales its emissive colour.
 * Start disables the component when there is no target, or when emission mode finds no Renderer.
 */
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;

public class CurveController : MonoBehaviour
{
    public GameObject ControlThis;
    public AnimationCurve Curve = new AnimationCurve();
    public float speed = 1;
    public CurveMode ControlMode = CurveMode.Visibility;
    public enum CurveMode { Visibility, LightIntensity, MaterialEmission }

    float timer;
    Color c = Color.clear;

    void Start()
    {
        if (ControlThis == null) { enabled = false;  return; }
        if (ControlMode == CurveMode.MaterialEmission) {
            if (ControlThis.GetComponent<Renderer>()) {
                c = ControlThis.GetComponent<Renderer>().material.GetColor("_EmissiveColor");
            }
            else { enabled = false; }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // speed is in cycles per second, so 0.5 gives a two-second loop.
        timer += Time.deltaTime*speed;
        // Wraps and keeps the overshoot, so the curve is only sampled on 0..1.
        if (timer > 1) { timer %= 1; }
        float val = Curve.Evaluate(timer);

        // The target is active whenever the curve value is at least 0.5.
        if (ControlMode == CurveMode.Visibility) { ControlThis.SetActive(val >= 0.5f); }
        else if (ControlMode == CurveMode.LightIntensity) {
            ControlThis.GetComponent<HDAdditionalLightData>().intensity = val;
        }else if (ControlMode == CurveMode.MaterialEmission) {
            // Scales the colour captured in Start by two to the power val, so 0 keeps it and 1
            // doubles it.
            ControlThis.GetComponent<Renderer>().material.SetColor("_EmissiveColor", c * Mathf.Pow(2, val));
        }

    }
}
