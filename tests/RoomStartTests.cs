/*
 * Starts the room editor with Room.Start and drives its UI through the session helpers. Click,
 * Entry, Open and Item press buttons and find the menu entries and item rows, and Frames advances
 * time so that tweened positions and wall fading settle before they are read. The tests check the
 * grids laid out by MeshGridHandler, the category and filter menus, the floor and wall finishes
 * with their use counts, and that exit and save leave the menus closed.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RoomStartTests
{
    static readonly int baseMap = Shader.PropertyToID("_BaseMap");

    [Fact]
    public void StartLaysGridsBuildsTheListsAndFadesTheNearWall()
    {
        var s = Room.Start();
        var grid = MeshGridHandler.instance;
        Assert.Equal(new[] { ObjectDirection.Ground, ObjectDirection.Forward, ObjectDirection.Left, ObjectDirection.Back, ObjectDirection.Right },
            grid.PanelGridDatas.Select(p => p.Dir));
        // The ground panel has 400 grid cells and each of the four walls has 300; all grid
        // renderers start hidden.
        Assert.Equal(new[] { 400, 300, 300, 300, 300 }, grid.PanelGridDatas.Select(p => p.GridItems.Count));
        Assert.All(grid.PanelGridDatas, p => Assert.False(p.Renderer.gameObject.activeSelf));
        // The boundary values list the panel's edges. The ground spans -1.9 to 1.9, and the
        // forward wall spans 0.1 to 2.9 in height.
        Assert.True(new Vector4(-1.9f, 1.9f, 1.9f, -1.9f) == grid.BoundaryBottom);
        Assert.True(new Vector4(-1.9f, 2.9f, 1.9f, 0.1f) == grid.BoundaryF);
        Assert.NotEqual(Vector4.zero, grid.BoundaryL);
        Assert.NotEqual(Vector4.zero, grid.BoundaryR);

        Assert.Equal("暂无选择", s.View.TipsShowText.text);
        var content = s.View.ResTypeContent;
        Assert.Equal(new[] { "装潢", "家具", "主题" }, content.GetComponentsInChildren<Button>().Where(b => b.gameObject.activeSelf).Select(b => b.GetComponentInChildren<Text>().text));
        // The count of 14 children includes the buttons that are currently hidden, while only the
        // three top categories are active at start.
        Assert.Equal(9 + 3 + 2, content.childCount);
        Assert.Equal(3 + 1, s.View.ScreenContent.childCount);

        var templates = s.AllItems().Where(r => r.isTemplate).ToList();
        // The 12 template rows come first, and the first of them carries Id -1 as the default row.
        Assert.Equal(1 + 4 + 7, templates.Count);
        Assert.Equal(-1, templates[0].ResData.Id);
        Assert.Equal(2, templates.Count(t => t.Type == ResDataEnum.Floor && t.Icon.texture != null));
        Assert.Equal(2, templates.Count(t => t.Type == ResDataEnum.Wall));
        // Range(4, 7) is the seven ids from 4 through 10.
        Assert.Equal(Enumerable.Range(4, 7), s.View.ModelDataList.Select(m => m.Id));

        // After 20 frames the wall nearest the camera has faded its dither mask to 0 and been
        // switched off.
        s.Frames(20);
        Assert.False(s.Walls[ObjectDirection.Back].activeSelf);
        Assert.Equal(0, s.Walls[ObjectDirection.Back].GetComponent<MeshRenderer>().material.GetFloat("_DitherMask"));
        Assert.True(s.Walls[ObjectDirection.Forward].activeSelf);

        // Walls that are gone (the left one) or faded out (the back one) get no grid.
        s.Walls[ObjectDirection.Left].SetActive(false);
        // Init appends to the list, so the list is cleared first to avoid duplicate panels.
        grid.PanelGridDatas.Clear();
        grid.Init();
        Assert.Equal(new[] { ObjectDirection.Ground, ObjectDirection.Forward, ObjectDirection.Right },
            grid.PanelGridDatas.Select(p => p.Dir));
    }

    [Fact]
    public void CategoriesOpenCloseAndSwitch()
    {
        var s = Room.Start();
        s.Click(s.Entry("家具"));
        Assert.True(s.Panel.isStartEdit);
        Assert.True(s.Entry("沙发").gameObject.activeSelf);
        s.Click(s.Entry("沙发"));
        s.Frames(5);
        Assert.Equal("家具/沙发", s.View.TipsShowText.text);
        // The list slides in to y -600 when a sub-category opens and back to -1000 when the menu
        // closes.
        Assert.Equal(-600, s.View.ResListRect.anchoredPosition.y);
        Assert.Equal(new[] { "沙发" }, s.Items().Select(r => r.ShowName.text));

        s.Click(s.Entry("装潢"));
        Assert.True(s.Entry("地板").gameObject.activeSelf);
        // Switching categories removes the previous category's sub-entries rather than hiding
        // them.
        Assert.Null(s.Entry("沙发"));

        // Clicking the open category again closes it, which ends editing and restores the
        // placeholder tip.
        s.Click(s.Entry("装潢"));
        s.Frames(5);
        Assert.False(s.Panel.isStartEdit);
        Assert.Equal("暂无选择", s.View.TipsShowText.text);
        Assert.Equal(-1000, s.View.ResListRect.anchoredPosition.y);
        Assert.Equal(3, s.Entries().Length);

        s.Click(s.Entry("主题"));
        s.Frames(5);
        Assert.Equal("主题", s.View.TipsShowText.text);
        // A theme entry moves the theme panel rather than the item list.
        Assert.Equal(-933, s.View.ThemeRect.anchoredPosition.x);
    }

    [Fact]
    public void FilterShowsAllInUseOrUnused()
    {
        var s = Room.Start();
        // Before a sub-category is chosen, a filter lists nothing.
        s.Click(s.View.ScreenBtn);
        s.Click(s.Entry("使用中"));
        Assert.Empty(s.Items());

        s.Open("装潢", "地板");
        var wood = s.Item("floor_wood");
        s.Click(wood.GetComponent<Button>());

        s.Click(s.View.ScreenBtn);
        Assert.True(s.View.ScreenContent.gameObject.activeSelf);
        s.Click(s.Entry("使用中"));
        // Choosing a filter closes the filter menu, and the default row is always kept in the
        // result.
        Assert.False(s.View.ScreenContent.gameObject.activeSelf);
        Assert.Equal(new[] { "默认类型", "floor_wood" }, s.Items().Select(r => r.ShowName.text));

        s.Click(s.View.ScreenBtn);
        s.Click(s.Entry("未使用"));
        Assert.Equal(new[] { "默认类型", "floor_tile" }, s.Items().Select(r => r.ShowName.text));

        s.Click(s.View.ScreenBtn);
        s.Click(s.Entry("全部"));
        Assert.Equal(3, s.Items().Length);
    }

    [Fact]
    public void FloorAndWallFinishes()
    {
        var s = Room.Start();
        s.Open("装潢", "地板");
        var wood = s.Item("floor_wood");
        var tile = s.Item("floor_tile");
        var ground = s.Ground.GetComponent<MeshRenderer>().material;
        s.Click(wood.GetComponent<Button>());
        Assert.Same(wood.ResData.Icon, ground.GetTexture(baseMap));
        // The count shows what is still free, so the item in use reads ×0 and carries the tag;
        // switching to another item returns it to ×1.
        Assert.Equal("×0", wood.CountText.text);
        Assert.True(wood.Tag.activeSelf);

        s.Click(tile.GetComponent<Button>());
        Assert.Same(tile.ResData.Icon, ground.GetTexture(baseMap));
        Assert.Equal("×1", wood.CountText.text);
        Assert.False(wood.Tag.activeSelf);

        s.Click(s.Item("默认类型").GetComponent<Button>());
        // The default row clears the texture instead of applying one.
        Assert.Null(ground.GetTexture(baseMap));
        Assert.Equal("×1", tile.CountText.text);

        s.Click(s.Entry("墙面"));
        var paint = s.Item("wall_paint");
        s.Click(paint.GetComponent<Button>());
        // A wall finish is applied to every wall at once.
        Assert.All(s.Walls.Values, w => Assert.Same(paint.ResData.Icon, w.GetComponent<MeshRenderer>().material.GetTexture(baseMap)));
    }

    [Fact]
    public void ExitQuitsTheHostLoop()
    {
        var s = Room.Start();
        s.Click(s.View.ExitEditorBtn);
        Assert.True(EngineHost.quitRequested);
        int frame = Time.frameCount;
        s.Frames(10);
        // Once quit is requested, Frames no longer advances the frame count.
        Assert.Equal(frame, Time.frameCount);
    }

    [Fact]
    public void MenuSaveClosesTheOpenMenu()
    {
        var s = Room.Start();
        s.Open("家具", "沙发");
        // Saving with a sub-menu open must close it and return to the three top entries.
        s.Click(s.View.SaveBtn);
        Assert.Equal("暂无选择", s.View.TipsShowText.text);
        Assert.Equal(3, s.Entries().Length);
        Assert.False(s.Panel.isStartEdit);
    }
}
