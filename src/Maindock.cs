using UnityEngine;

/// <summary>
/// Door of the main dock. OpenInstant puts it fully open at once; once it has not been called for
/// delay seconds the door slides shut, moving like Door along OpenPos.
/// </summary>
public class Maindock : MonoBehaviour
{
    public GameObject DoorObj;
    public Vector3 OpenPos = Vector3.zero;
    public float delay = 1;
    public float speed = 1;
    Vector3 DefaultPos = Vector3.zero;
    float state;
    float delayT;

    void Start()
    {
        DefaultPos = DoorObj.transform.localPosition;
    }

    /// <summary>
    /// Player calls this every frame while standing at the portal, which keeps the door open.
    /// </summary>
    public void OpenInstant()
    {
        state = 1;
        delayT = delay;
        DoorObj.transform.localPosition = DefaultPos + OpenPos;
    }

    void Update()
    {
        if (delayT > 0)
        {
            delayT -= Time.deltaTime;
        }
        else if (state > 0)
        {
            state -= Time.deltaTime * speed;
            if (state < 0) { state = 0; }
            DoorObj.transform.localPosition = DefaultPos + OpenPos * state;
        }
    }
}
