using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The host's part for the room scene: builds the objects that the scene and its project would hold,
/// sets every inspector field before Awake, activates them and runs the frames.
/// </summary>
public class RoomScene
{
    public GameObject Ground, Canvas, CameraObject, Assets;
    public readonly Dictionary<ObjectDirection, GameObject> Walls = new Dictionary<ObjectDirection, GameObject>();
    public UIPanelCtrl Panel;
    public UIResView View;
    public PropEditHandle Handle;
    public CameraMove CameraMove;
    public EventSystem Events;

    public static Mesh Box(Vector3 size, Vector3 center = default)
    {
        var h = size / 2;
        var mesh = new Mesh();
        mesh.vertices = new[] { -1, 1 }.SelectMany(x => new[] { -1, 1 }.SelectMany(y => new[] { -1, 1 }
            .Select(z => center + new Vector3(x * h.x, y * h.y, z * h.z)))).ToArray();
        return mesh;
    }

    /// <summary>An object with a box mesh, a renderer and a box collider.</summary>
    public static GameObject Solid(string name, Vector3 size, Vector3 center, Transform parent, Vector3 localPos)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = localPos;
        go.AddComponent<MeshFilter>().mesh = Box(size, center);
        go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name };
        go.AddComponent<BoxCollider>();
        return go;
    }

    static T Ui<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent);
        return typeof(T) == typeof(RectTransform) ? go.GetComponent<T>() : go.AddComponent<T>();
    }

    static Button TextButton(string name, Transform parent)
    {
        var b = Ui<Button>(name, parent);
        b.gameObject.AddComponent<Image>();
        Ui<Text>("Text", b.transform);
        return b;
    }

    public static RoomScene Load()
    {
        EngineHost.Clear();
        Application.dataPath = Path.Combine(AppContext.BaseDirectory, "Assets");
        var s = new RoomScene();
        s.Build();
        return s;
    }

    void Build()
    {
        // Project assets sit under an inactive holder, out of the scene, as prefabs do.
        Assets = new GameObject("Assets");
        Assets.SetActive(false);
        var cell = Solid("Grid", Vector3.one, Vector3.zero, Assets.transform, Vector3.zero);
        Resources.Register("Material/Grid", cell);
        Resources.Register("Material/PMaterial", new Material(Shader.Find("Custom/GridOverlay")) { name = "PMaterial" });

        // The room: a 4 x 4 floor and four thin 3 m walls, each with its grid overlay as first child.
        Ground = Room("Ground", new Vector3(4, 0.01f, 4), Vector3.zero, 0);
        Walls[ObjectDirection.Forward] = Room("Wall_Forward", new Vector3(4, 3, 0.002f), new Vector3(0, 1.5f, 2), 10);
        Walls[ObjectDirection.Back] = Room("Wall_Back", new Vector3(4, 3, 0.002f), new Vector3(0, 1.5f, -2), 10);
        Walls[ObjectDirection.Left] = Room("Wall_Left", new Vector3(0.002f, 3, 4), new Vector3(-2, 1.5f, 0), 10);
        Walls[ObjectDirection.Right] = Room("Wall_Right", new Vector3(0.002f, 3, 4), new Vector3(2, 1.5f, 0), 10);
        foreach (var w in Walls.Values) w.GetComponent<MeshRenderer>().sharedMaterial.SetFloat("_DitherMask", 1);

        var target = new GameObject("CameraTarget");
        target.transform.position = new Vector3(0, 0.5f, 0);
        target.transform.eulerAngles = new Vector3(0, 180, 0);
        target.SetActive(false);

        Events = new GameObject("EventSystem").AddComponent<EventSystem>();
        Events.gameObject.SetActive(false);

        CameraObject = new GameObject("Main Camera") { tag = "MainCamera" };
        CameraObject.SetActive(false);
        CameraObject.AddComponent<Camera>();
        CameraMove = CameraObject.AddComponent<CameraMove>();
        // The scene's camera pose, a little to the side of where the orbit starts.
        var pose = Quaternion.Euler(42, 15, 0);
        CameraObject.transform.rotation = pose;
        CameraObject.transform.position = target.transform.position + pose * new Vector3(0, 0, -4.2f);
        CameraMove.Target = target.transform;

        BuildCanvas();
        CameraMove.m_UIPanelCtrl = Panel;

        foreach (var go in new[] { Ground }.Concat(Walls.Values).Concat(new[] { target, Events.gameObject, CameraObject, Canvas }))
            go.SetActive(true);
    }

    GameObject Room(string name, Vector3 size, Vector3 pos, int layer)
    {
        var go = Solid(name, size, Vector3.zero, null, pos);
        go.layer = layer;
        go.SetActive(false);
        var overlay = new GameObject("GridOverlay");
        overlay.transform.SetParent(go.transform, false);
        overlay.AddComponent<MeshFilter>().mesh = Box(size);
        overlay.AddComponent<MeshRenderer>();
        return go;
    }

    void BuildCanvas()
    {
        Canvas = new GameObject("Canvas", typeof(RectTransform));
        Canvas.SetActive(false);
        var c = Canvas.transform;
        Panel = Canvas.AddComponent<UIPanelCtrl>();
        View = Canvas.AddComponent<UIResView>();

        Panel.CreatePanel = Ui<RectTransform>("CreatePanel", c).gameObject;
        Panel.EditBtn = TextButton("EditBtn", Panel.CreatePanel.transform);
        Panel.ShowNameText = Ui<Text>("ShowNameText", Panel.CreatePanel.transform);
        Panel.EditPanel = Ui<RectTransform>("EditPanel", c).gameObject;
        Panel.SaveBtn = TextButton("SaveBtn", Panel.EditPanel.transform);
        Panel.EditPanel.SetActive(false);
        Panel.Ground = Ground;
        Panel.GridMaterial = new Material(Shader.Find("Custom/GridCell")) { name = "GridMaterial" };
        Panel.uiResPanel = View;

        Handle = Ui<PropEditHandle>("PropEditHandle", c);
        Handle.BtnGroup = Ui<RectTransform>("BtnGroup", Handle.transform);
        Handle.SureBtn = TextButton("SureBtn", Handle.BtnGroup);
        Handle.CancelBtn = TextButton("CancelBtn", Handle.BtnGroup);
        Handle.RotaBtn = TextButton("RotaBtn", Handle.BtnGroup);
        Handle.collectBtn = TextButton("collectBtn", Handle.BtnGroup);
        Handle.SureSprite = new Sprite { name = "Sure" };
        Handle.RotaSprite = new Sprite { name = "Rota" };
        Handle.UnAllowSprite = new Sprite { name = "UnAllow" };
        Panel.PropEditHandle = Handle;

        var v = View;
        v.UICtrl = Panel;
        v.UpBtn = TextButton("UpBtn", c);
        v.BottomBtn = TextButton("BottomBtn", c);
        v.ExitEditorBtn = TextButton("ExitEditorBtn", c);
        v.StorageBtn = TextButton("StorageBtn", c);
        v.CancelBtn = TextButton("CancelBtn", c);
        v.SaveBtn = TextButton("SaveBtn", c);
        v.ScreenBtn = TextButton("ScreenBtn", c);
        v.tipsRect = Ui<RectTransform>("Tips", c);
        v.TipsShowText = Ui<Text>("TipsText", v.tipsRect);
        v.btnListRect = Ui<RectTransform>("BtnList", c);
        v.resTypeRect = Ui<RectTransform>("ResType", c);
        v.ResTypeContent = Ui<RectTransform>("ResTypeContent", v.resTypeRect);
        v.ResTypeItem = TextButton("ResTypeItem", v.ResTypeContent).gameObject;
        v.ResChildItem = TextButton("ResChildItem", v.ResTypeContent).gameObject;
        v.ResListRect = Ui<RectTransform>("ResList", c);
        v.ResItemContent = Ui<RectTransform>("ResItemContent", v.ResListRect);
        v.ScreenContent = Ui<RectTransform>("ScreenContent", c);
        v.ScreenItem = TextButton("ScreenItem", v.ScreenContent).gameObject;
        v.ThemeRect = Ui<RectTransform>("ThemeBar", c);

        var item = Ui<ResItem>("ResItem", v.ResItemContent);
        item.gameObject.AddComponent<Button>();
        item.Icon = Ui<RawImage>("Icon", item.transform);
        item.ShowName = Ui<Text>("Name", item.transform);
        item.CountTag = Ui<RectTransform>("CountTag", item.transform).gameObject;
        item.CountText = Ui<Text>("Count", item.CountTag.transform);
        item.Tag = Ui<RectTransform>("Tag", item.transform).gameObject;
        v.Resitem = item.gameObject;

        v.ModelDataList = new List<DIYModelData>
        {
            Model("沙发", ResDataEnum.Sofa, RoomPropType.GroundProp, new Vector3(0.6f, 0.4f, 0.4f)),
            Model("茶几", ResDataEnum.Table, RoomPropType.GroundProp, new Vector3(0.8f, 0.5f, 0.4f), top: true),
            Model("盆栽", ResDataEnum.PottedPlant, RoomPropType.GroundProp, new Vector3(0.2f, 0.4f, 0.2f), onOther: true),
            Model("地毯", ResDataEnum.Carpet, RoomPropType.Carpet, new Vector3(0.8f, 0.01f, 0.6f)),
            Model("画框", ResDataEnum.Picture, RoomPropType.WallProp, new Vector3(0.4f, 0.4f, 0.02f)),
            Model("窗户", ResDataEnum.Window, RoomPropType.WallSticker, new Vector3(0.6f, 0.6f, 0.02f)),
            Model("房门", ResDataEnum.Door, RoomPropType.Door, new Vector3(0.8f, 2f, 0.04f), rotate: false),
        };
    }

    /// <summary>A blank placeholder model with its anchors: Bottom on the floor, Side on the wall, Top to stand on.</summary>
    DIYModelData Model(string name, ResDataEnum type, RoomPropType kind, Vector3 size, bool top = false, bool onOther = false, bool rotate = true)
    {
        bool wall = kind == RoomPropType.WallProp || kind == RoomPropType.WallSticker || kind == RoomPropType.Door;
        var root = Solid(type.ToString(), size, wall ? new Vector3(0, 0, size.z / 2) : new Vector3(0, size.y / 2, 0), Assets.transform, Vector3.zero);
        var com = root.AddComponent<ScenePropComponet>();
        com.RoomPropType = kind;
        com.canSetOnOther = onOther;
        com.isRota = rotate;
        if (wall)
            com.Side = Solid("Side", new Vector3(size.x, size.y, 0.01f), Vector3.zero, root.transform, Vector3.zero).transform;
        else
            com.Bottom = Solid("Bottom", new Vector3(size.x, 0.01f, size.z), Vector3.zero, root.transform, Vector3.zero).transform;
        if (top)
        {
            com.Top = Solid("Top", Vector3.one, Vector3.zero, root.transform, new Vector3(0, size.y, 0)).transform;
            com.Top.localScale = new Vector3(size.x, 0.01f, size.z);
        }
        return new DIYModelData { FileName = name, Type = type, Model = root };
    }

    public void Frames(int count = 1)
    {
        for (int i = 0; i < count && !EngineHost.quitRequested; i++) EngineHost.RunFrame();
    }

    /// <summary>What the screen shows: tips, visible categories and items, grid cells and faded walls.</summary>
    public string Describe()
    {
        var lines = new List<string> { "tips: " + View.TipsShowText.text };
        lines.Add("categories: " + string.Join(", ", View.ResTypeContent.GetComponentsInChildren<Button>()
            .Where(b => b.gameObject.activeInHierarchy).Select(b => b.GetComponentInChildren<Text>().text)));
        lines.Add("items: " + string.Join(", ", View.ResItemContent.GetComponentsInChildren<ResItem>()
            .Where(r => r.gameObject.activeInHierarchy)
            .Select(r => r.ShowName.text + (r.CountTag.activeSelf ? " " + r.CountText.text : "") + (r.isTemplate ? "" : " (placed)"))));
        foreach (var p in MeshGridHandler.instance.PanelGridDatas)
            lines.Add($"grid {p.Dir}{(p.IsTop ? " top" : "")}: {p.GridItems.Count} cells ({p.widthCount} x {p.hightCount}), shown: {p.Renderer.gameObject.activeSelf}");
        lines.Add("faded walls: " + string.Join(", ", Walls.Where(w => !w.Value.activeSelf).Select(w => w.Key)));
        lines.Add("props: " + string.Join(", ", Panel.modelControllers.Select(m => $"{m.name} at {m.transform.position}")));
        lines.Add("selected: " + Panel.ShowNameText.text);
        return string.Join(Environment.NewLine, lines);
    }
}
