/*
 * Drives one entry in a zone list. Hovering shows its text in the shared Buildinfo panel and
 * slides its Content up to 35, and leaving hides the panel and slides it back to 25 unless the
 * entry is selected. Selecting hands the entry to the controller's SelectZoneType, and
 * MarkSelected then keeps it raised and fades its color from yellow to green. All slides share one
 * coroutine handle, so each new slide stops the previous one. Start must run before the first
 * slide, because Slide writes to the RectTransform that Start caches.
 */
using System.Collections;
using UnityEngine;

public class Zonelist : MonoBehaviour
{
    private GameObject TextObj;
    private float y;
    private bool selected;
    private Coroutine co;
    public string Text;
    public int zoneid;
    private RectTransform rt;

    public void ShowText() {

        TextObj = GameObject.Find("Canvas").transform.Find("Buildinfo/Text").gameObject;
        TextObj.GetComponent<TMPro.TextMeshProUGUI>().text = this.Text;
        TextObj.transform.parent.gameObject.SetActive(true);

        if (co != null) StopCoroutine(co);
        co = StartCoroutine(Slide(35f));
    }

    public void HideText()
    {
        TextObj.transform.parent.gameObject.SetActive(false);

        if (!selected)
        {
            if (co != null) StopCoroutine(co);
            // A selected entry stays raised after the pointer leaves.
            co = StartCoroutine(Slide(25f));
        }
    }

    public void SelectItem()
    {
        if (!selected) GameObject.Find("Control").GetComponent<sp_ctrl>().SelectZoneType(gameObject, true);
    }

    public void MarkSelected() {
        selected = true;
        transform.Find("Content/new").gameObject.SetActive(false);
        // Glow stops early if the entry is unselected while it runs.
        StartCoroutine(Glow());
    }

    IEnumerator Glow()
    {
        if (co != null) StopCoroutine(co);
        co = StartCoroutine(Slide(35f));

        float lerp = 0;

        while(lerp < 1)
        {
            if (!selected) yield break;

            lerp += Time.deltaTime * 5;
            transform.Find("Content").GetComponent<UnityEngine.UI.Image>().color = Color.Lerp(new Color(1f,1f,0,1f), new Color(0f, 1f, 0f, 1f), lerp);
            yield return null;
        }
    }

    public void UnselectItem(bool anim = true)
    {
        // Content is set straight to y 25 before any slide. The animated branch then starts from
        // the stored y value, not from this position.
        transform.Find("Content").GetComponent<RectTransform>().anchoredPosition = new Vector2(25f, 25f);

        transform.Find("Content").GetComponent<UnityEngine.UI.Image>().color = new Color(0.5f,0.75f,1f,1f);
        selected = false;
        if (anim) {
            if (co != null) StopCoroutine(co);
            co = StartCoroutine(Slide(25f));
        } else
        {
            rt.anchoredPosition = new Vector2(25f, 25f);
        }
    }

    IEnumerator Slide(float to)
    {
        float lerp = 0;

        while (lerp < 1)
        {
            lerp += Time.deltaTime * 10;
            // Lerping from the current y with a factor that grows each frame gives an ease-out
            // that reaches the target after about a tenth of a second of frames.
            y = Mathf.Lerp(y, to, lerp);
            rt.anchoredPosition = new Vector2(25f, y);
            yield return null;
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        rt = transform.Find("Content").GetComponent<RectTransform>();
        y = rt.anchoredPosition.y;

    }

    private void OnDisable()
    {
        // Disabling drops the entry back to its resting position; the check skips this if Start
        // has not yet cached rt.
        if (rt) rt.anchoredPosition = new Vector2(25f, 25f);
    }
}
