using UnityEngine;

/// <summary>
/// Fades an item's icon by the player's distance: opaque within near, gone beyond far. ShowIcon
/// keeps it opaque for 3 seconds whatever the distance.
/// </summary>
public class AlphaByPlayerdist : MonoBehaviour
{
    public float near = 1f;
    public float far = 3f;
    private Renderer rend;
    private float showTimer;

    void Start()
    {
        rend = GetComponent<Renderer>();
    }

    public void ShowIcon()
    {
        showTimer = 3f;
    }

    void Update()
    {
        float alpha = 1;
        if (showTimer > 0)
        {
            showTimer -= Time.deltaTime;
        }
        else
        {
            float dist = Vector3.Distance(transform.position, sp_ctrl.CTRL.PlayerObj.transform.position);
            alpha = Mathf.Clamp01((far - dist) / (far - near));
        }
        Color c = rend.material.color;
        c.a = alpha;
        rend.material.color = c;
    }
}
