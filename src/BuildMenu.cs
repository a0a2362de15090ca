using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// Build menu, on the Control object. Canvas/Buildmenu/List shows the groups of Buildables or the
/// buildables of one group as Buildlist rows made from Row; List2 holds the "Demolish" row.
/// </summary>
public class BuildMenu : MonoBehaviour
{
    public List<GameObject> Buildables = new List<GameObject>(0); // prefabs with a Buildable, grouped by Buildable.Group
    public GameObject Row; // row template: Buildlist, Content (Image), Content/Text, Content/hotkey

    void Start()
    {
        AddRow(GameObject.Find("Canvas").transform.Find("Buildmenu/List2"), "Demolish", null, "(Del)");
    }

    /// <summary>
    /// "" lists the groups; a group name lists its buildables, each row titled with its prefab's
    /// name (so a "Ceiling" prefab of a Floor is told apart by sp_ctrl.SelectBuildable).
    /// </summary>
    public void ShowGroup(string group)
    {
        Transform list = GameObject.Find("Canvas").transform.Find("Buildmenu/List");
        for (int i = 0; i < list.childCount; i++)
        {
            Destroy(list.GetChild(i).gameObject);
        }

        List<string> groups = new List<string>(0);
        int n = 0;
        for (int i = 0; i < Buildables.Count; i++)
        {
            string g = Buildables[i].GetComponent<Buildable>().Group;
            if (group == "")
            {
                if (!groups.Contains(g))
                {
                    groups.Add(g);
                    AddRow(list, g, null, "(" + n++ + ")");
                }
            }
            else if (g == group)
            {
                AddRow(list, Buildables[i].name, Buildables[i], "(" + n++ + ")");
            }
        }
    }

    /// <summary>
    /// A group row opens its group; any other row goes to sp_ctrl.SelectBuildable.
    /// </summary>
    public void SelectItem(GameObject row)
    {
        Buildlist bl = row.GetComponent<Buildlist>();
        if (bl.Item == null && bl.Text != "Demolish") ShowGroup(bl.Text);
        else GetComponent<sp_ctrl>().SelectBuildable(row);
    }

    void AddRow(Transform list, string text, GameObject item, string hotkey)
    {
        GameObject row = Instantiate(Row, list);
        row.name = Row.name;
        row.SetActive(true);
        row.GetComponent<Buildlist>().Text = text;
        row.GetComponent<Buildlist>().Item = item;
        row.transform.Find("Content/Text").GetComponent<TextMeshProUGUI>().text = text;
        row.transform.Find("Content/hotkey").GetComponent<TextMeshProUGUI>().text = hotkey;
    }
}
