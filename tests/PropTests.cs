/*
 * Checks placing, moving, rotating, blocking and selecting props through the RoomScene driver. A
 * placed prop snaps to 0.2 cells on the floor or on a wall, drags follow cells and stop at edges,
 * and overlapping cells block Sure and turn red. Cancel, collect and list items change the
 * selection and the counts. PropTests covers first placement, PropEditTests covers moving and
 * blocking, and PropSelectTests covers selection and removal.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class PropTests
{
    /// <summary>
    /// True when v is an odd multiple of 0.1, the centre of a 0.2 cell: 0.5 gives 5, 5 % 2 = 1 and
    /// |1 - 1| = 0, so true; 0.4 gives 4 % 2 = 0 and |0 - 1| = 1, so false. The inner Abs lets -0.3
    /// pass as 3.
    /// </summary>
    static bool OnCell(float v) => System.Math.Abs(System.Math.Abs(v * 10) % 2 - 1) < 1e-3;

    /// <summary>
    /// A new prop sits under an offset child, has six cells, stands on a cell centre at y = 0 and
    /// keeps that spot as InitPos. The handle follows its screen point without the collect button,
    /// the template count drops from ×5 to ×4, and a placed list item with id 0 appears.
    /// </summary>
    [Fact]
    public void PlaceAGroundProp()
    {
        var s = Room.Start();
        s.Open("家具", "沙发");
        var template = s.Item("沙发");
        var sofa = s.Place("家具", "沙发");

        Assert.Equal("offset", sofa.transform.GetChild(0).name);
        Assert.Same(sofa.ModelTrans.parent, sofa.OffsetTrans);
        Assert.Equal(6, sofa.GridGroup.Count);
        Assert.True(OnCell(sofa.transform.position.x) && OnCell(sofa.transform.position.z), sofa.transform.position.ToString());
        Assert.Equal(0, sofa.transform.position.y, 3);
        Assert.Equal(sofa.transform.position, sofa.InitPos);

        Assert.Equal("Sofa", s.Panel.ShowNameText.text);
        Assert.True(s.Handle.BtnGroup.gameObject.activeSelf);
        Assert.True(Room.Screen(sofa.transform.position) == s.Handle.BtnGroup.position);
        Assert.False(s.Handle.collectBtn.gameObject.activeSelf);
        Assert.True(MeshGridHandler.instance.PanelGridDatas[0].Renderer.gameObject.activeSelf);
        Assert.Equal("×4", template.CountText.text);
        var placed = s.Item("沙发", template: false);
        Assert.Equal(0, placed.ResData.Id);
        Assert.NotEqual(template.ResData.Id, placed.ResData.Id);
        Assert.Equal(150, s.View.btnListRect.anchoredPosition.x);
    }

    /// <summary>
    /// With the camera at its start, a picture goes on the Forward wall, turned 180 degrees about
    /// y, set just inside z = 2 on a cell centre, with no cell blocked.
    /// </summary>
    [Fact]
    public void PlaceAWallPropOnTheWallFacingTheCamera()
    {
        var s = Room.Start();
        var picture = s.Place("家具", "画框");
        Assert.Equal(ObjectDirection.Forward, picture.ModelDirType);
        Assert.Equal(4, picture.GridGroup.Count);
        Assert.Equal(180, picture.transform.eulerAngles.y, 3);
        var p = picture.transform.position;
        Assert.True(p.z > 1.95f && p.z < 2, p.ToString());
        Assert.True(OnCell(p.x) && OnCell(p.y), p.ToString());
        var wall = MeshGridHandler.instance.PanelGridDatas.Find(d => d.Dir == ObjectDirection.Forward);
        Assert.True(wall.Renderer.gameObject.activeSelf);
        Assert.Empty(picture.ProhibitGridLists);

        // An odd footprint (1 x 3) snaps by its middle cell, so it stays on the middle row.
        s.Click(s.Handle.SureBtn);
        s.SetSide(ResDataEnum.Window, new Vector3(0.2f, 0.6f, 0.01f));
        Assert.Equal(1.5f, s.Place("装潢", "窗户").transform.position.y, 3);
    }
}

public class PropEditTests
{
    static Vector3 Floor(float x, float z) => new Vector3(x, 0, z);
    /// <summary>
    /// The Sure button's sprite name, Sure or UnAllow, tells whether the selected prop can be
    /// confirmed.
    /// </summary>
    static Sprite SureSprite(RoomScene s) => s.Handle.SureBtn.GetComponent<Image>().sprite;

    [Fact]
    public void DragFollowsFloorCellsAndStopsAtTheEdge()
    {
        var s = Room.Start();
        var sofa = s.Place("家具", "沙发");
        s.Drag(Floor(0.5f, 0.5f));
        Assert.True(Floor(0.5f, 0.5f) == sofa.transform.position, sofa.transform.position.ToString());

        // Range(3, 8) gives i = 3 to 10, so the drag steps z through 0.7, 0.9 … 2.1; the sofa must
        // stop at z = 1.7, with its first cell at z = 1.9, inside the room.
        s.Drag(Enumerable.Range(3, 8).Select(i => Floor(0.5f, 0.1f + 0.2f * i)).ToArray());
        Assert.True(Floor(0.5f, 1.7f) == sofa.transform.position, sofa.transform.position.ToString());
        Assert.Equal(1.9f, sofa.FirstGrid.position.z, 3);
        Assert.Empty(sofa.ProhibitGridLists);
    }

    /// <summary>Points a cell apart from one point to another, one axis after the other.</summary>
    static Vector3[] Steps(Vector3 from, Vector3 to)
    {
        var path = new System.Collections.Generic.List<Vector3>();
        for (int axis = 0; axis < 3; axis++)
            while (Mathf.Abs(to[axis] - from[axis]) > 0.1f)
            {
                from[axis] += System.Math.Sign(to[axis] - from[axis]) * 0.2f;
                path.Add(from);
            }
        return path.ToArray();
    }

    /// <summary>
    /// The orbit angle decides which wall the prop lands on, and turns sets how many rotate clicks
    /// it gets. Dragging cell by cell to the wall's first and last cells must bring some cell of
    /// the prop within 0.1 of each corner, with nothing blocked.
    /// </summary>
    [Theory]
    [InlineData(180, "家具", "画框", 0)]
    [InlineData(180, "装潢", "窗户", 1)]
    [InlineData(180, "家具", "画框", 2)]
    [InlineData(-90, "装潢", "窗户", 0)]
    [InlineData(90, "装潢", "窗户", 0)]
    public void WallPropsReachEveryEdgeOfTheirWallAndStopThere(float orbit, string category, string child, int turns)
    {
        var s = Room.Start();
        s.Orbit(orbit);
        var prop = s.Place(category, child);
        for (int i = 0; i < turns; i++) s.Click(s.Handle.RotaBtn);
        var wall = MeshGridHandler.instance.PanelGridDatas.Find(d => d.Dir == prop.ModelDirType);
        // The wall's first and last cells are opposite corners.
        foreach (var corner in new[] { wall.GridItems[0], wall.GridItems[wall.GridItems.Count - 1] }.Select(g => g.transform.position))
        {
            s.Drag(Steps(prop.transform.position, corner));
            Assert.Contains(prop.GridGroup, g => Vector3.Distance(g.transform.position, corner) < 0.1f);
            Assert.Empty(prop.ProhibitGridLists);
        }
    }

    [Fact]
    public void ACellOfAnotherSurfaceSendsTheHandleBack()
    {
        var s = Room.Start();
        var sofa = s.Place("家具", "沙发");
        var before = sofa.transform.position;
        s.Drag(new Vector3(0.1f, 1.5f, 2));
        Assert.True(before == sofa.transform.position);
        Assert.True(Room.Screen(before) == s.Handle.BtnGroup.position);
    }

    [Fact]
    public void RotateTurnsFloorPropsAboutYAndWallPropsAboutZ()
    {
        var s = Room.Start();
        var sofa = s.Place("家具", "沙发");
        s.Click(s.Handle.RotaBtn);
        Assert.Equal(90, sofa.transform.eulerAngles.y, 3);
        s.Click(s.Handle.SureBtn);

        var picture = s.Place("家具", "画框");
        s.Click(s.Handle.RotaBtn);
        Assert.Equal(90, picture.transform.eulerAngles.z, 3);
        Assert.Equal(180, picture.transform.eulerAngles.y, 3);
    }

    /// <summary>
    /// A confirmed sofa leaves create state and hides its cells while their colliders stay on. The
    /// table placed next is blocked, shows UnAllow and red cells, and Sure keeps it selected until
    /// it is dragged to (-0.9, 0, -0.9), where Sure takes its new spot as InitPos.
    /// </summary>
    [Fact]
    public void BlockedCellsRefuseConfirmUntilMovedClear()
    {
        var s = Room.Start();
        var sofa = s.Place("家具", "沙发");
        s.Click(s.Handle.SureBtn);
        Assert.False(sofa.isCreateState);
        Assert.Null(s.Panel.ctrl);
        Assert.All(sofa.GridGroup, g => Assert.False(g.GetComponent<MeshRenderer>().enabled));
        Assert.All(sofa.GridGroup, g => Assert.True(g.GetComponent<Collider>().enabled));
        Assert.False(s.Handle.BtnGroup.gameObject.activeSelf);
        Assert.False(MeshGridHandler.instance.PanelGridDatas[0].Renderer.gameObject.activeSelf);

        var table = s.Place("家具", "桌子");
        Assert.NotEmpty(table.ProhibitGridLists);
        Assert.Equal("UnAllow", SureSprite(s).name);
        var red = table.GridGroup[table.ProhibitGridLists[0]].GetComponent<MeshRenderer>().material.GetColor("_Color");
        Assert.Equal(new Color(1, 0, 0, 0.3f), red);
        s.Click(s.Handle.SureBtn);
        Assert.Same(table, s.Panel.ctrl);
        Assert.True(table.isCreateState);

        s.Drag(Floor(-0.9f, -0.9f));
        Assert.Empty(table.ProhibitGridLists);
        Assert.Equal("Sure", SureSprite(s).name);
        s.Click(s.Handle.SureBtn);
        Assert.False(table.isCreateState);
        Assert.Equal(table.transform.position, table.InitPos);
    }

    /// <summary>
    /// At z = 1.7 the sofa's first cell was at 1.9, so here it is at 2.1, past the floor's edge at
    /// 2: that row of three cells has no room cell under it.
    /// </summary>
    [Fact]
    public void CellsOverNoRoomCellAreBlocked()
    {
        var s = Room.Start();
        var sofa = s.Place("家具", "沙发");
        s.Drag(Floor(0.5f, 1.9f));
        Assert.Equal(3, sofa.ProhibitGridLists.Count);
        Assert.Equal("UnAllow", SureSprite(s).name);
    }

    /// <summary>
    /// A carpet or window is confirmed first, and a sofa or picture dragged onto it stays
    /// unblocked. A second sticker of the same kind, moved one cell off the first (0.2 along x on
    /// the floor, 0.2 along y on the wall), overlaps it and is blocked.
    /// </summary>
    [Theory]
    [InlineData("家具", "地毯", "家具", "沙发", 0.2f, 0)]
    [InlineData("装潢", "窗户", "家具", "画框", 0, 0.2f)]
    public void ACarpetOrStickerIsBlockedOnlyByItsOwnKind(string category, string sticker, string propCategory, string prop, float dx, float dy)
    {
        var s = Room.Start();
        var first = s.Place(category, sticker);
        s.Click(s.Handle.SureBtn);
        var over = s.Place(propCategory, prop);
        s.Drag(first.transform.position);
        Assert.Empty(over.ProhibitGridLists);
        s.Click(s.Handle.SureBtn);

        var second = s.Place(category, sticker);
        s.Drag(first.transform.position + new Vector3(dx, dy, 0));
        Assert.NotEmpty(second.ProhibitGridLists);
    }

    /// <summary>
    /// The plant is dragged over the floor and then onto the table's first top cell; confirming
    /// there parents it to the table and stands it at the table's ModleHeight of 0.5.
    /// </summary>
    [Fact]
    public void APlantDroppedOnTheTableTopStandsOnIt()
    {
        var s = Room.Start();
        var table = s.Place("家具", "桌子");
        s.Click(s.Handle.SureBtn);
        var plant = s.Place("家具", "盆栽");
        var top = table.TopGridItems[0].transform.position;
        s.Drag(Floor(-1.1f, -1.1f), top);
        Assert.Empty(plant.ProhibitGridLists);
        s.Click(s.Handle.SureBtn);
        Assert.Same(table.transform, plant.transform.parent);
        Assert.Equal(table.ModleHeight, plant.transform.position.y, 3);
        Assert.Equal(0.5f, table.ModleHeight, 3);
    }
}

public class PropSelectTests
{
    /// <summary>
    /// The view's Cancel destroys a prop that was never confirmed and returns its count to ×5; the
    /// handle's Cancel on a confirmed, reselected prop puts it back where it was confirmed.
    /// </summary>
    [Fact]
    public void CancelCollectsANewPropAndResetsAPlacedOne()
    {
        var s = Room.Start();
        var sofa = s.Place("家具", "沙发");
        s.Click(s.View.CancelBtn);
        Assert.False(sofa);
        Assert.Equal("×5", s.Item("沙发").CountText.text);

        sofa = s.Place("家具", "沙发");
        var placed = sofa.transform.position;
        s.Click(s.Handle.SureBtn);
        s.MouseClick(Room.Screen(sofa.transform.position + Vector3.up * 0.2f));
        Assert.Same(sofa, s.Panel.ctrl);
        s.Drag(new Vector3(-0.5f, 0, -0.5f));
        Assert.False(placed == sofa.transform.position);
        s.Click(s.Handle.CancelBtn);
        Assert.True(placed == sofa.transform.position);
    }

    /// <summary>
    /// At z = 1.9 the sofa is blocked, as in CellsOverNoRoomCellAreBlocked, so it is still
    /// unconfirmed when cancelled and is collected.
    /// </summary>
    [Fact]
    public void CancelCollectsABlockedPropAfterTheMenuClosed()
    {
        var s = Room.Start();
        var sofa = s.Place("家具", "沙发");
        s.Drag(new Vector3(0.5f, 0, 1.9f));
        // Closing the menu confirms nothing while the prop is blocked.
        s.Click(s.Entry("家具"));
        Assert.Same(sofa, s.Panel.ctrl);
        s.Click(s.Handle.CancelBtn);
        Assert.False(sofa);
        Assert.Equal("×5", s.Item("沙发").CountText.text);
    }

    /// <summary>
    /// Collect shows only for a placed prop. After five frames the table is destroyed, its top
    /// entry has left PanelGridDatas, the count is back from ×4 to ×5, and the button list has
    /// returned from x = 150 to 0.
    /// </summary>
    [Fact]
    public void CollectRemovesThePropAndReturnsItsCount()
    {
        var s = Room.Start();
        var table = s.Place("家具", "桌子");
        s.Click(s.Handle.SureBtn);
        int panels = MeshGridHandler.instance.PanelGridDatas.Count;
        s.MouseClick(Room.Screen(table.transform.position + Vector3.up * 0.3f));
        Assert.True(s.Handle.collectBtn.gameObject.activeSelf);
        Assert.Equal("×4", s.Item("茶几").CountText.text);
        s.Click(s.Handle.collectBtn);
        s.Frames(5);
        Assert.False(table);
        Assert.Equal(panels - 1, MeshGridHandler.instance.PanelGridDatas.Count);
        Assert.Equal("×5", s.Item("茶几").CountText.text);
        Assert.DoesNotContain(s.AllItems(), r => !r.isTemplate);
        Assert.Equal(0, s.View.btnListRect.anchoredPosition.x);
        Assert.Empty(s.Panel.modelControllers);
    }

    /// <summary>
    /// Collecting the first table must remove only its own top entry: exactly one IsTop entry is
    /// left, and it belongs to the other table's Top.
    /// </summary>
    [Fact]
    public void CollectKeepsTheTopGridsOfOtherProps()
    {
        var s = Room.Start();
        var table = s.Place("家具", "桌子");
        s.Click(s.Handle.SureBtn);
        var other = s.Place("家具", "桌子");
        s.Drag(new Vector3(-0.9f, 0, -0.9f));
        s.Click(s.Handle.SureBtn);
        s.MouseClick(Room.Screen(table.transform.position + Vector3.up * 0.3f));
        s.Click(s.Handle.collectBtn);
        s.Frames(2);
        Assert.Single(MeshGridHandler.instance.PanelGridDatas, p => p.IsTop && p.Panel == other.propCom.Top.gameObject);
    }

    /// <summary>
    /// A confirmed prop can be selected again by clicking 0.2 above its base or by clicking its
    /// placed list item.
    /// </summary>
    [Fact]
    public void SelectAPlacedPropByClickOrListItem()
    {
        var s = Room.Start();
        var sofa = s.Place("家具", "沙发");
        s.Click(s.Handle.SureBtn);
        s.MouseClick(Room.Screen(sofa.transform.position + Vector3.up * 0.2f));
        Assert.Same(sofa, s.Panel.ctrl);
        Assert.Equal("Sofa", s.Panel.ShowNameText.text);
        Assert.True(s.Handle.collectBtn.gameObject.activeSelf);
        s.Click(s.Handle.SureBtn);

        s.Click(s.Item("沙发", template: false).GetComponent<Button>());
        Assert.Same(sofa, s.Panel.ctrl);
        s.Click(s.Handle.SureBtn);

        // A click on a placed prop is refused while another prop is selected.
        var table = s.Place("家具", "桌子");
        s.Drag(new Vector3(-0.9f, 0, -0.9f));
        s.MouseClick(Room.Screen(sofa.transform.position + Vector3.up * 0.2f));
        Assert.Same(table, s.Panel.ctrl);
    }

    [Fact]
    public void AListItemIsRefusedWhileItsWallIsFaded()
    {
        var s = Room.Start();
        var picture = s.Place("家具", "画框");
        s.Click(s.Handle.SureBtn);
        // Orbit half a turn: the camera now looks through the picture's wall.
        s.Orbit(180);
        Assert.False(s.Walls[ObjectDirection.Forward].activeSelf);
        s.Click(s.Item("画框", template: false).GetComponent<Button>());
        Assert.Null(s.Panel.ctrl);
    }
}
