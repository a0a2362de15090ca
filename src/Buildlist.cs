using System.Collections;
using UnityEngine;

/// <summary>
/// One row of the build menu: a group of buildables (Item is null) or a buildable prefab. Its
/// Content child turns green while selected.
/// </summary>
public class Buildlist : MonoBehaviour
{
    public string Text;
    public GameObject Item;
    private Coroutine co;

    /// <summary>
    /// Called by the row's click; BuildMenu opens the group or selects the buildable.
    /// </summary>
    public void SelectItem()
    {
        GameObject.Find("Control").GetComponent<BuildMenu>().SelectItem(gameObject);
    }

    public void MarkSelected()
    {
        if (co != null) StopCoroutine(co);
        transform.Find("Content").GetComponent<UnityEngine.UI.Image>().color = new Color(0f, 1f, 0f, 1f);
    }

    public void UnselectItem(bool anim = true)
    {
        if (co != null) StopCoroutine(co);
        if (anim) co = StartCoroutine(Fade());
        else transform.Find("Content").GetComponent<UnityEngine.UI.Image>().color = new Color(0.5f, 0.75f, 1f, 1f);
    }

    IEnumerator Fade()
    {
        var img = transform.Find("Content").GetComponent<UnityEngine.UI.Image>();
        Color from = img.color;
        float lerp = 0;

        while (lerp < 1)
        {
            // About a fifth of a second back to the rest colour.
            lerp += Time.deltaTime * 5;
            img.color = Color.Lerp(from, new Color(0.5f, 0.75f, 1f, 1f), lerp);
            yield return null;
        }
    }
}
