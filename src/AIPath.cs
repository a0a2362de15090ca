using UnityEngine;

/// <summary>
/// Path node standing on a floor piece. It carries the floor's zone type, which
/// Buildable.ChangeZoneType keeps in step.
/// </summary>
public class AIPath : MonoBehaviour
{
    public int ZoneType;
}
