using UnityEngine;

/// <summary>
/// Outline of an object that is pointed at: the object and its children on layer 0 go to the
/// outline layer 18 and back, as sp_ctrl does when it marks one. No outline is drawn while the
/// object is carried or while this is disabled (Buildable disables it until the piece is built).
/// </summary>
public class SetOutline : MonoBehaviour
{
    public bool carried;

    /// <summary>
    /// True while the object is on the outline layer, whoever put it there.
    /// </summary>
    public bool showOutlines
    {
        get { return gameObject.layer == 18; }
    }

    public void ChangeSelection(bool on)
    {
        ChangeLayer(transform, on && enabled && !carried);
    }

    void ChangeLayer(Transform tr, bool on)
    {
        if (on && tr.gameObject.layer == 0) tr.gameObject.layer = 18;
        else if (!on && tr.gameObject.layer == 18) tr.gameObject.layer = 0;

        for (int a = 0; a < tr.childCount; a++)
        {
            ChangeLayer(tr.GetChild(a), on);
        }
    }
}
