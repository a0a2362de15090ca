using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Radial command menu on Canvas/CommandCircle. ShowUp puts one choice per command around the
/// cursor while the mouse is held; the choice the cursor points at when the circle is hidden
/// goes to sp_ctrl.CommandCircle.
/// </summary>
public class CommandCircle : MonoBehaviour
{
    public float radius = 80;
    private List<GameObject> choices = new List<GameObject>(0);
    private int selected = -1;

    public bool Show
    {
        get { return gameObject.activeSelf; }
        set
        {
            // NPC.Command takes the command names in lower case.
            if (!value && selected > -1) GameObject.Find("Control").GetComponent<sp_ctrl>().CommandCircle(choices[selected].name.ToLower());
            selected = -1;
            gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// commands is a comma separated list, e.g. "Rest,Follow,Work"; the first one sits on top.
    /// </summary>
    public void ShowUp(string commands)
    {
        for (int i = 0; i < choices.Count; i++)
        {
            Destroy(choices[i]);
        }
        choices.Clear();

        // Anchored at the bottom left like the other cursor markers, so screen pixels over the
        // GUI scale give the canvas position.
        GetComponent<RectTransform>().anchoredPosition = (Vector2)Input.mousePosition / sp_ctrl.CTRL.CanvasScale;

        string[] cmd = commands.Split(',');
        for (int i = 0; i < cmd.Length; i++)
        {
            // The inactive child "Choice" with a TextMeshProUGUI is the template.
            GameObject c = Instantiate(transform.Find("Choice").gameObject, transform);
            c.name = cmd[i];
            c.GetComponent<TextMeshProUGUI>().text = cmd[i];
            float a = i * Mathf.PI * 2 / cmd.Length;
            c.GetComponent<RectTransform>().anchoredPosition = new Vector2(Mathf.Sin(a), Mathf.Cos(a)) * radius;
            c.SetActive(true);
            choices.Add(c);
        }
        Show = true;
    }

    void Update()
    {
        // The choice nearest the cursor is marked once the cursor is more than half way out to
        // the choices; in the middle nothing is.
        selected = -1;
        Vector2 mouse = Input.mousePosition;
        if (Vector2.Distance(mouse, transform.position) > radius * 0.5f * sp_ctrl.CTRL.CanvasScale)
        {
            float dist = 9999f;
            for (int i = 0; i < choices.Count; i++)
            {
                float d = Vector2.Distance(mouse, choices[i].transform.position);
                if (d < dist)
                {
                    dist = d;
                    selected = i;
                }
            }
        }
        for (int i = 0; i < choices.Count; i++)
        {
            choices[i].GetComponent<TextMeshProUGUI>().color = i == selected ? new Color(1f, 1f, 0f, 1f) : Color.white;
        }
    }
}
