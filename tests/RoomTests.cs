using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class RoomTests
{
    sp_ctrl ctrl;

    // The game in play over a floor at the origin, a full crate beside it.
    void Play()
    {
        ctrl = Game.PlayOnFloor();
        var crate = (GameObject)Object.Instantiate(Resources.Load("MaterialCrate"));
        crate.name = "MaterialCrate";
        crate.transform.position = new Vector3(0f, 1f, -3f);
        Host.Do("wait 0.1");
    }

    static object Call(string method, params object[] args) { return Game.Call(method, args); }

    // A slim wall on the cell's side the angle faces: 0 S, 1 W, 2 N, 3 E (R turns it on).
    void Wall(float x, float z, int angle)
    {
        Turn(angle);
        Game.Click(x, z);
    }

    void Turn(int angle)
    {
        int turn = (int)typeof(sp_ctrl).GetField("ConstructionAngle", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ctrl);
        for (; turn != angle; turn = (turn + 1) % 4) Host.Do("key R");
    }

    // Floors at (0,0) and (1,0) walled round on level 1, built as a player builds them.
    void BuildClosedPair(bool leaveEastOpen = false)
    {
        Host.Do("key C");
        Host.Do("type 0"); // Structure
        Host.Do("type 0"); // Floor
        Game.Click(1f, 0f);
        Host.Do("type /");
        Host.Do("type 1"); // Slim
        Host.Do("type 0"); // Wall_slim
        Wall(0f, 0f, 0);
        Wall(1f, 0f, 0);
        Wall(0f, 0f, 1);
        Wall(0f, 0f, 2);
        Wall(1f, 0f, 2);
        if (!leaveEastOpen) Wall(1f, 0f, 3);
        Host.Do("key C");
    }

    // The intercom built from the menu (Machines, the fourth piece) in the cell, finished at once;
    // it goes on a wall, here the cell's south one.
    GameObject Intercom(float x, float z)
    {
        Game.Console("autobuild");
        Host.Do("key C");
        Host.Do("type 2");
        Host.Do("type 3");
        Turn(2);
        Game.Click(x, z);
        Host.Do("key C");
        Host.Do("wait 1");
        return sp_ctrl.Global_Objects.FindLast(g => g.name == "Intercom");
    }

    void Tablet(string button)
    {
        Host.Do("ui Control sp_ctrl.ChangeOnGUI Canvas/Tablet/" + button);
    }

    // An NPC as the controller finds it among the units; kept asleep, it does nothing on its own.
    NPC Npc(int id)
    {
        var go = new GameObject("NPC_" + id);
        go.SetActive(false);
        NPC npc = go.AddComponent<NPC>();
        npc.npcID = id;
        sp_ctrl.GlobalUnits_Add(go);
        return npc;
    }

    [Fact]
    public void A_closed_square_becomes_a_room_that_the_tablet_names_colours_types_lights_and_clears()
    {
        Play();
        BuildClosedPair();
        GameObject intercom = Intercom(1f, 0f);
        Game.Powered();
        // The first use makes the room, the next opens its tablet.
        Game.Use(intercom);
        Assert.Contains("Érvénytelen szoba!", Host.Screen());
        Game.Use(intercom);

        int s = ctrl.StructuresSize / 2;
        sp_ctrl.RoomsData room = Assert.Single(sp_ctrl.Global_Rooms);
        Assert.Equal(new[] { new Vector2Int(s + 1, s), new Vector2Int(s, s) }, room.grid);
        Assert.True(intercom.GetComponent<ItemType>().Active);
        Assert.Equal(room.id, ctrl.GetRoomByObject(ctrl.PlayerObj).id);
        Assert.True(GameObject.Find("Canvas").transform.Find("Tablet").gameObject.activeSelf);

        Host.Do("text Canvas/Tablet/Bar/room_name Lounge");
        Tablet("Bar/room_name");
        Tablet("Bar/room_color");
        Host.Do("cursor " + (Screen.width / 2 + 4) + " " + (Screen.height / 2 - 2)); // pixel (12, 6) of the map
        Tablet("cmap_bg/colormap");
        Tablet("Bar/room_dropdown");
        Tablet("Bar/room_dropdown/List/room_type_1");
        Host.Do("ui Canvas/Tablet/Bar/room_lightin Slider.set_value 35");

        room = sp_ctrl.Global_Rooms[0];
        Color picked = new Color(12 / 15f, 6 / 15f, 1f - 12 / 15f, 1f);
        Assert.Equal(("Lounge", picked, 1, 35), (room.name, room.color, room.type, room.lightIntensity));
        GameObject floor = sp_ctrl.Global_Objects.Find(g => g.name == "Floor" && g.transform.position == new Vector3(1f, 0f, 0f));
        Assert.Equal(picked, floor.transform.Find("room").GetComponent<SpriteRenderer>().color);
        Assert.Contains("Canvas/Tablet/Bar/room_dropdown/room_type: Vendégszoba", Host.Screen());

        // A tablet carried in the room opens the room's page with a click.
        Host.Do("key Escape");
        var pad = (GameObject)Object.Instantiate(Resources.Load("Tablet"));
        pad.name = "Tablet";
        pad.transform.position = new Vector3(0f, 1.1f, 0f);
        Game.Use(pad);
        Assert.False(GameObject.Find("Canvas").transform.Find("Tablet").gameObject.activeSelf);
        Host.Do("mouse 0 down");
        Host.Do("mouse 0 up");
        Assert.Contains("Canvas/Tablet/Bar/room_dropdown/room_type: Vendégszoba", Host.Screen());

        Tablet("Bar/tablet_clear_room");
        Assert.Empty(sp_ctrl.Global_Rooms);

        // The cleared cells read no room, so an intercom built anew in the same walls makes it again.
        GameObject again = Intercom(0f, 0f);
        Game.Use(again);
        Assert.Contains("Érvénytelen szoba!", Host.Screen());
        Game.Use(again);
        Assert.Equal(new[] { new Vector2Int(s, s), new Vector2Int(s + 1, s) }, Assert.Single(sp_ctrl.Global_Rooms).grid);
        Assert.True(GameObject.Find("Canvas").transform.Find("Tablet").gameObject.activeSelf);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    [Fact]
    public void An_area_open_on_one_side_gives_no_room()
    {
        Play();
        BuildClosedPair(leaveEastOpen: true);
        GameObject intercom = Intercom(0f, 0f);
        Game.Powered();
        Game.Use(intercom);

        Assert.Empty(ctrl.Area_Check(intercom.transform.position));
        Assert.Empty(sp_ctrl.Global_Rooms);
        Assert.False(intercom.GetComponent<ItemType>().Active);
        Assert.Contains("Érvénytelen szoba!", Host.Screen());
    }

    [Fact]
    public void A_tenant_takes_a_free_room_of_type_1_which_is_handed_out_again_15_s_after_it_is_let_go()
    {
        Play();
        BuildClosedPair();
        int id = ctrl.Area_Create(new Vector3(0f, 1f, 0f), 0);
        Host.Do("wait 0.1");
        Call("UseIntercom");
        NPC first = Npc(11), second = Npc(12);
        Assert.Equal(0, ctrl.ConnectRoomToNPC(11)); // type 0 is let to no one
        Tablet("Bar/room_dropdown/List/room_type_1");

        Assert.Equal(id, ctrl.ConnectRoomToNPC(11));
        Assert.Equal(0, ctrl.ConnectRoomToNPC(12));
        first.LeaveRoom(0); // the tenant lets the room go
        Host.Do("wait 14");
        Assert.Equal(0, ctrl.ConnectRoomToNPC(12));
        Host.Do("wait 1.1");
        Assert.Equal(id, ctrl.ConnectRoomToNPC(12));

        // The tenant has gone; the room takes another type all the same.
        sp_ctrl.GlobalUnits_Remove(second.gameObject);
        Object.Destroy(second.gameObject);
        Tablet("Bar/room_dropdown/List/room_type_2");
        Assert.Equal(2, sp_ctrl.Global_Rooms[0].type);
        Assert.DoesNotContain(Host.Log, l => l.Contains("Exception"));
    }

    // Room drawing (Placement's mode 1) in the scenario's station room: a click at each corner,
    // then on the first one to close the outline.
    static void Draw(params float[] xz)
    {
        for (int i = 0; i < xz.Length; i += 2) Game.Click(xz[i], xz[i + 1]);
    }

    static List<GameObject> Segments()
    {
        var placement = GameObject.Find("PlacementTest").GetComponent<Placement>();
        return (List<GameObject>)typeof(Placement).GetField("wallSegObj", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(placement);
    }

    [Fact]
    public void A_drawn_outline_that_crosses_itself_is_refused_and_stays_drawn_to_be_mended()
    {
        SaveLoadTests.NewGame();
        int rooms = Placement.Rooms.Count;
        Host.Do("ui PlacementTest Placement.ChangePlacement 1");
        Draw(-5f, 0f, -2f, 0f, -2f, 2f, -3f, 2f, -3f, -1f, -4f, -1f, -5f, 0f);
        Assert.Contains("Floor creation issues! Double fail!", Host.Log);
        Assert.Equal(rooms, Placement.Rooms.Count);
        Assert.Equal(rooms, Object.FindObjectsOfType<Transform>().Count(t => t.name.StartsWith("Room_")));
        Assert.Equal(6, Segments().Count(g => g));

        // Two right clicks take back the crossing corners; two more clicks close a rectangle.
        Host.Do("mouse 1 down");
        Host.Do("mouse 1 up");
        Host.Do("mouse 1 down");
        Host.Do("mouse 1 up");
        Draw(-5f, 2f, -5f, 0f);
        Assert.Equal(rooms + 1, Placement.Rooms.Count);
        Assert.Equal(new[] { new Vector3(-5f, 1.75f, 0f), new Vector3(-2f, 1.75f, 0f), new Vector3(-2f, 1.75f, 2f), new Vector3(-5f, 1.75f, 2f) }.OrderBy(v => v.x * 10 + v.z),
            Placement.Rooms[rooms].vec.Distinct().OrderBy(v => v.x * 10 + v.z));
        Assert.Empty(Segments());
    }

    [Fact]
    public void A_drawn_T_whose_first_triangulation_fails_is_made_from_the_outline_started_a_corner_later()
    {
        SaveLoadTests.NewGame();
        int rooms = Placement.Rooms.Count;
        Host.Do("ui PlacementTest Placement.ChangePlacement 1");
        Draw(-2f, 0f, -3f, 0f, -3f, 2f, -4f, 2f, -4f, 0f, -5f, 0f, -5f, -1f, -2f, -1f, -2f, 0f);
        Assert.Contains("Triangulation error!", Host.Log);
        Assert.Equal(rooms + 1, Placement.Rooms.Count);
    }
}
