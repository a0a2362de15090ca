using UnityEngine;
using TMPro;

/// <summary>
/// Floating "+N" label of a payment, shown by its child Text: it rises and fades out over a second,
/// then removes itself.
/// </summary>
public class Payment : MonoBehaviour
{
    private TextMeshProUGUI text;
    private float lerp;

    public void ShowValue(int amount)
    {
        text = transform.Find("Text").GetComponent<TextMeshProUGUI>();
        text.text = "+" + amount;
    }

    void Update()
    {
        // Rises 0.5 units while fading out.
        lerp += Time.deltaTime;
        transform.position += new Vector3(0, Time.deltaTime * 0.5f, 0);
        Color c = text.color;
        c.a = 1 - lerp;
        text.color = c;
        if (lerp >= 1) Destroy(gameObject);
    }
}
