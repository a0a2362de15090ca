using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The player's item slots. The slot data is static, so a load can fill it before the player
/// starts; this component draws it in its children Slot1..Slot4 and puts the slot in use into the
/// hand.
/// </summary>
public class Inventory : MonoBehaviour
{
    public class iDatas
    {
        public string name = "";
        public float amount;
        public float battery = -1; // charge of the item's battery, below 0 when it has none
        public GameObject item; // a prefab after a load, otherwise the slot's own object
    }

    public static Inventory InventoryPref;
    public static iDatas[] iData = { new iDatas(), new iDatas(), new iDatas(), new iDatas() };
    public static int inUse = 1; // 1-based slot in hand

    void Awake()
    {
        InventoryPref = this;
    }

    /// <summary>
    /// Index of the slot that takes amount of item: one with the same item and room under its
    /// StackLimit, else the first empty one; -1 when there is none.
    /// </summary>
    static int FindSlot(GameObject item, int amount)
    {
        for (int i = 0; i < iData.Length; i++)
        {
            if (iData[i].name == item.name && iData[i].amount + amount <= item.GetComponent<ItemType>().StackLimit) return i;
        }
        for (int i = 0; i < iData.Length; i++)
        {
            if (iData[i].name == "") return i;
        }
        return -1;
    }

    public static bool CheckFreeSlot(GameObject item, int amount)
    {
        return FindSlot(item, amount) > -1;
    }

    /// <summary>
    /// Stacks amount of item onto its slot, or puts it into the first empty one. Callers check for
    /// room first.
    /// </summary>
    public static void AddItem(GameObject item, int amount)
    {
        int s = FindSlot(item, amount);
        if (iData[s].name == "") Fill(s, item, amount);
        else iData[s].amount += amount;
        if (s == inUse - 1) TakeInHand();
        InventoryPref.UpdateSlot(s + 1, false);
    }

    /// <summary>
    /// Takes item into the hand when the slot in hand is empty. The slot gets its own copy, so the
    /// caller removes the picked object afterwards.
    /// </summary>
    public static bool GrabItem(GameObject item)
    {
        if (iData[inUse - 1].name != "") return false;
        ItemType it = item.GetComponent<ItemType>();
        // An item with content (an oxygen bottle) counts its content, like Player does in hand.
        Fill(inUse - 1, item, it.ContentData.ContentName != "" ? it.ContentData.amount : Mathf.Max(it.Stack, 1));
        TakeInHand();
        InventoryPref.UpdateSlot(inUse, false);
        return true;
    }

    static void Fill(int s, GameObject item, float amount)
    {
        ItemType it = item.GetComponent<ItemType>();
        iData[s] = new iDatas();
        iData[s].name = item.name;
        iData[s].amount = amount;
        iData[s].battery = it.BatteryData.HaveBattery ? it.BatteryData.energy : -1;
        iData[s].item = item;
        Own(iData[s]);
    }

    /// <summary>
    /// Gives the slot its own object, kept inactive under the player's "Item" child (where
    /// Player's pick-up skips it): a prefab or a picked object is copied there with the slot's
    /// battery and content.
    /// </summary>
    static void Own(iDatas d)
    {
        Transform hand = Player.pref.transform.Find("Item");
        if (d.item.transform.parent == hand) return;

        d.item = Instantiate(d.item, hand);
        d.item.name = d.name;
        d.item.SetActive(false);
        d.item.transform.localPosition = new Vector3(0, 0.2f, -0.1f);
        d.item.transform.localEulerAngles = Vector3.zero;
        // Player's drop turns the collider and the item's hands back.
        d.item.GetComponent<BoxCollider>().enabled = false;
        Transform t = d.item.transform.Find("Hand_l");
        if (t) t.gameObject.SetActive(true);
        t = d.item.transform.Find("Hand_r");
        if (t) t.gameObject.SetActive(true);

        ItemType it = d.item.GetComponent<ItemType>();
        if (d.battery >= 0) it.BatteryData.energy = d.battery;
        if (it.ContentData.ContentName != "") it.ContentData.amount = d.amount;
    }

    /// <summary>
    /// Shows the object of the slot in use in the hand as Player.Equipment; an empty slot leaves
    /// the hand empty.
    /// </summary>
    static void TakeInHand()
    {
        Player.Equipment = null;
        iDatas d = iData[inUse - 1];
        if (d.name == "") return;

        Own(d);
        d.item.SetActive(true);
        Player.Equipment = d.item.GetComponent<ItemType>();
        if (Player.Equipment.StackLimit > 1)
        {
            Player.Equipment.Stack = (int)d.amount;
            Player.Equipment.UpdateStackDisplay();
        }
    }

    /// <summary>
    /// Redraws every slot and takes the slot in use into the hand, e.g. after a load.
    /// </summary>
    public void UpdateSlots()
    {
        TakeInHand();
        for (int i = 1; i <= iData.Length; i++) UpdateSlot(i, false);
    }

    /// <summary>
    /// Redraws one slot (1-based). With select it also becomes the slot in hand, and the object
    /// held so far is put away.
    /// </summary>
    public void UpdateSlot(int slot, bool select)
    {
        if (select && slot != inUse)
        {
            if (Player.Equipment) Player.Equipment.gameObject.SetActive(false);
            int old = inUse;
            inUse = slot;
            TakeInHand();
            UpdateSlot(old, false);
        }

        // Slot1, Slot2... each has an Image (yellow while in hand), an "icon" Image, an "amount"
        // text and a filled "battery" Image.
        iDatas d = iData[slot - 1];
        Transform t = transform.Find("Slot" + slot);
        t.GetComponent<Image>().color = slot == inUse ? new Color(1f, 1f, 0f, 1f) : new Color(0.5f, 0.75f, 1f, 1f);
        Image icon = t.Find("icon").GetComponent<Image>();
        icon.enabled = d.name != "";
        t.Find("amount").GetComponent<TextMeshProUGUI>().text = d.amount > 1 ? Mathf.Floor(d.amount).ToString() : "";
        Image battery = t.Find("battery").GetComponent<Image>();
        battery.gameObject.SetActive(d.battery >= 0);
        if (d.name == "") return;

        ItemType it = d.item.GetComponent<ItemType>();
        icon.sprite = it.Icon;
        if (d.battery >= 0) battery.fillAmount = d.battery / it.BatteryData.maxenergy;
    }

    /// <summary>
    /// A click on a slot's button (Slot1..Slot4) hands its number here: that slot goes into the hand.
    /// </summary>
    public void SelectSlot(int slot)
    {
        UpdateSlot(slot, true);
    }

    public void UpdateSlotBattery(ItemType item)
    {
        iData[inUse - 1].battery = item.BatteryData.energy;
        UpdateSlot(inUse, false);
    }

    /// <summary>
    /// Clears the slot in hand after Player dropped its object, which is a world object again.
    /// </summary>
    public void EmptyHand()
    {
        sp_ctrl.Global_Objects.Add(Player.Equipment.gameObject);
        iData[inUse - 1] = new iDatas();
        UpdateSlot(inUse, false);
    }

    public void ShowHide(bool show)
    {
        gameObject.SetActive(show);
    }
}
