/*
 * Drives the room editor end to end through the RoomScene from Room.Start. Tests place props by
 * menu category and item, drag them, click handle, panel and view buttons, or orbit and zoom the
 * camera. They then check cells, visibility, colours, counts and the camera pose. Frames(n) lets
 * updates run before checks on state that settles later.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EditModeTests
{
    /// <summary>
    /// The table is confirmed at (-0.9, 0, -0.9), so the sofa dragged to (-0.9, 0, -1.1) overlaps
    /// it with cells 0, 1 and 2; edit mode hides the table and shows every sofa cell so that each
    /// can be clicked.
    /// </summary>
    [Fact]
    public void FootprintEditExemptsClickedCells()
    {
        var s = Room.Start();
        var table = s.Place("家具", "桌子");
        s.Drag(new Vector3(-0.9f, 0, -0.9f));
        s.Click(s.Handle.SureBtn);
        var sofa = s.Place("家具", "沙发");
        // Moved over the table, the sofa's front cells are blocked until they are exempt.
        s.Drag(new Vector3(-0.9f, 0, -1.1f));
        Assert.Equal(new[] { 0, 1, 2 }, sofa.ProhibitGridLists.OrderBy(i => i));
        s.Click(s.Panel.EditBtn);
        Assert.True(s.Panel.EditPanel.activeSelf);
        Assert.False(table.gameObject.activeSelf);
        Assert.All(sofa.GridGroup, g => Assert.True(g.GetComponent<MeshRenderer>().enabled));

        string log = Room.Logged(() =>
        {
            // Each click lands on the screen point of a cell's centre; cells 0 and 1 get one
            // click, cell 2 gets two, and the log must name index 1.
            foreach (var i in new[] { 0, 1, 2, 2 }) s.MouseClick(Room.Screen(sofa.GridGroup[i].transform.position));
        });
        Assert.Contains("添加不检测的下标：1", log);
        Assert.False(sofa.GridGroup[0].isAllow);
        Assert.True(sofa.GridGroup[2].isAllow);
        Assert.Equal(new Color(1, 0, 0, 0.3f), sofa.GridGroup[0].GetComponent<MeshRenderer>().material.GetColor("_Color"));
        Assert.Equal(new Color(0, 1, 0, 0.3f), sofa.GridGroup[2].GetComponent<MeshRenderer>().material.GetColor("_Color"));

        // After saving, the blocked list is read only once two frames have run, and it must then
        // hold index 2 alone.
        s.Click(s.Panel.SaveBtn);
        Assert.True(table.gameObject.activeSelf);
        Assert.Same(sofa, s.Panel.ctrl);
        s.Frames(2);
        Assert.Equal(new[] { 2 }, sofa.ProhibitGridLists);
    }

    /// <summary>
    /// A door on the Forward wall hides 80 wall cells above its first grid, but while the picture
    /// is placed GetUnCheckAndProp is true and Sure keeps the door selected. Once the picture is
    /// collected, a new door is accepted and its 40 unCheckWallGrids are hidden.
    /// </summary>
    [Fact]
    public void DoorTakesItsSlotHidesCellsAndIsRefusedBehindAProp()
    {
        var s = Room.Start();
        var picture = s.Place("家具", "画框");
        s.Click(s.Handle.SureBtn);
        var wall = MeshGridHandler.instance.PanelGridDatas.Find(d => d.Dir == ObjectDirection.Forward);
        var door = s.Place("装潢", "房门");
        Assert.Equal(ObjectDirection.Forward, door.ModelDirType);
        Assert.True(new Vector3(-0.3f, 1.1f, 1.9865f) == door.transform.position, door.transform.position.ToString());
        var hidden = wall.GridItems.Where(g => !g.gameObject.activeSelf).ToList();
        Assert.Equal(80, hidden.Count);
        Assert.All(hidden, g => Assert.True(g.transform.position.y > door.FirstGrid.position.y));
        Assert.True(door.GetUnCheckAndProp());
        s.Click(s.Handle.SureBtn);
        Assert.Same(door, s.Panel.ctrl);

        s.Click(s.Handle.RotaBtn);
        Assert.Equal(Vector3.zero, door.transform.eulerAngles - new Vector3(0, 180, 0));
        s.Click(s.Handle.CancelBtn);
        s.MouseClick(Room.Screen(picture.transform.position));
        s.Click(s.Handle.collectBtn);
        s.Frames(2);

        door = s.Place("装潢", "房门");
        Assert.False(door.GetUnCheckAndProp());
        s.Click(s.Handle.SureBtn);
        Assert.Null(s.Panel.ctrl);
        Assert.Equal(40, door.unCheckWallGrids.Count);
        Assert.All(door.unCheckWallGrids, g => Assert.False(g.gameObject.activeSelf));
    }

    [Fact]
    public void ADoorOneCellHighTakesTheBottomRowSlot()
    {
        var s = Room.Start();
        // A door 0.2 high fills one 0.2 cell row, so its centre must sit at y = 0.1, and placing
        // it must log no exception.
        s.SetSide(ResDataEnum.Door, new Vector3(0.8f, 0.2f, 0.01f));
        string log = Room.Logged(() => s.Place("装潢", "房门"));
        Assert.DoesNotContain("Exception", log);
        Assert.Equal(0.1f, s.Panel.ctrl.transform.position.y, 3);
    }

    /// <summary>
    /// With floor and wall textures set, a sofa confirmed and a picture still selected, Storage
    /// must destroy every placed prop and list item, reset template counts (×1 for floor, wall and
    /// door types, ×5 otherwise) and clear both _BaseMap textures.
    /// </summary>
    [Fact]
    public void StoreAwayClearsTheRoom()
    {
        var s = Room.Start();
        s.Open("装潢", "地板");
        s.Click(s.Item("floor_wood").GetComponent<Button>());
        s.Click(s.Entry("墙面"));
        s.Click(s.Item("wall_paint").GetComponent<Button>());
        var sofa = s.Place("家具", "沙发");
        s.Click(s.Handle.SureBtn);
        s.Place("家具", "画框");

        s.Click(s.View.StorageBtn);
        Assert.False(sofa);
        Assert.Empty(s.Panel.modelControllers);
        Assert.DoesNotContain(s.AllItems(), r => !r.isTemplate);
        Assert.All(s.AllItems().Where(r => r.isTemplate && r.ResData.Id >= 0), r =>
            Assert.Equal(r.Type == ResDataEnum.Floor || r.Type == ResDataEnum.Wall || r.Type == ResDataEnum.Door ? "×1" : "×5", r.CountText.text));
        Assert.DoesNotContain(s.AllItems(), r => r.isUse);
        int baseMap = Shader.PropertyToID("_BaseMap");
        Assert.Null(s.Ground.GetComponent<MeshRenderer>().material.GetTexture(baseMap));
        Assert.All(s.Walls.Values, w => Assert.Null(w.GetComponent<MeshRenderer>().material.GetTexture(baseMap)));
    }
}

public class CameraTests
{
    static float Distance(RoomScene s) => Vector3.Distance(s.CameraObject.transform.position, s.CameraMove.Target.position);

    /// <summary>
    /// At 45 degrees the back and left walls are hidden and the camera is at negative x; at 90 the
    /// back wall returns with _DitherMask 1 while the left wall stays hidden.
    /// </summary>
    [Fact]
    public void OrbitFadesWallsByAngleBand()
    {
        var s = Room.Start();
        s.Orbit(45);
        Assert.False(s.Walls[ObjectDirection.Back].activeSelf);
        Assert.False(s.Walls[ObjectDirection.Left].activeSelf);
        Assert.True(s.CameraObject.transform.position.x < 0);

        s.Orbit(45);
        Assert.True(s.Walls[ObjectDirection.Back].activeSelf);
        Assert.Equal(1, s.Walls[ObjectDirection.Back].GetComponent<MeshRenderer>().material.GetFloat("_DitherMask"));
        Assert.False(s.Walls[ObjectDirection.Left].activeSelf);
    }

    [Fact]
    public void WallPropsFadeWithTheirWall()
    {
        var s = Room.Start();
        var picture = s.Place("家具", "画框");
        s.Click(s.Handle.SureBtn);
        s.Orbit(180, frames: 60);
        Assert.False(s.Walls[ObjectDirection.Forward].activeSelf);
        Assert.False(picture.gameObject.activeSelf);
        s.Orbit(-180, frames: 60);
        Assert.True(s.Walls[ObjectDirection.Forward].activeSelf);
        Assert.True(picture.gameObject.activeSelf);

        // Past the middle band before the back wall has faded in: the picture's wall fades.
        s.Orbit(125, frames: 5);
        Assert.False(s.Walls[ObjectDirection.Forward].activeSelf);
        Assert.False(picture.gameObject.activeSelf);
    }

    [Fact]
    public void ZoomAndVerticalAngleAreClamped()
    {
        var s = Room.Start();
        Assert.Equal(4.2f, Distance(s), 3);
        Input.SetAxis("Mouse ScrollWheel", 0.5f);
        s.Frames(1);
        Assert.Equal(3, Distance(s), 3);
        Input.SetAxis("Mouse ScrollWheel", -1);
        s.Frames(1);
        Assert.Equal(5, Distance(s), 3);

        s.Orbit(0, up: 90);
        Assert.Equal(45, s.CameraObject.transform.eulerAngles.x, 3);
    }

    [Fact]
    public void ADragBegunOverUiDoesNotOrbit()
    {
        var s = Room.Start();
        var before = s.CameraObject.transform.position;
        s.Events.pointerOverGameObject = true;
        s.Orbit(90);
        Assert.True(before == s.CameraObject.transform.position);
    }

    [Fact]
    public void OrbitStopsBeforeTheSelectedWallPropTurnsAway()
    {
        var s = Room.Start();
        var picture = s.Place("家具", "画框");
        s.Orbit(180, frames: 36);
        Assert.True(s.Walls[ObjectDirection.Forward].activeSelf);
        var toCamera = s.CameraObject.transform.position - picture.transform.position;
        Assert.InRange(Vector3.Angle(new Vector3(toCamera.x, 0, toCamera.z), picture.transform.forward), 65, 75);
    }
}
