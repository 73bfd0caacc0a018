using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>Drives the room scene as the host does: clicks invoke onClick, the mouse is set per frame.</summary>
static class Room
{
    public static RoomScene Start()
    {
        var scene = RoomScene.Load();
        // The near wall's fade takes 0.2 s.
        scene.Frames(15);
        return scene;
    }

    public static void Click(this RoomScene s, Button b)
    {
        b.onClick.Invoke();
        s.Frames(1);
    }

    /// <summary>A visible category, sub-category or filter entry, by its text.</summary>
    public static Button Entry(this RoomScene s, string text) => Entries(s).FirstOrDefault(b => b.GetComponentInChildren<Text>().text == text);

    public static Button[] Entries(this RoomScene s) => s.View.ResTypeContent.GetComponentsInChildren<Button>()
        .Concat(s.View.ScreenContent.GetComponentsInChildren<Button>()).Where(b => b.gameObject.activeInHierarchy).ToArray();

    public static void Open(this RoomScene s, string category, string child)
    {
        s.Click(s.Entry(category));
        s.Click(s.Entry(child));
    }

    public static ResItem[] AllItems(this RoomScene s) =>
        s.View.ResItemContent.Cast<Transform>().Select(t => t.GetComponent<ResItem>()).Where(r => r.ResData != null).ToArray();

    /// <summary>The visible list items.</summary>
    public static ResItem[] Items(this RoomScene s) => s.AllItems().Where(r => r.gameObject.activeSelf).ToArray();

    public static ResItem Item(this RoomScene s, string name, bool template = true) =>
        s.AllItems().First(r => r.ShowName.text == name && r.isTemplate == template);

    /// <summary>Opens the category and places its first template, waiting for the delayed snapping.</summary>
    public static ModelController Place(this RoomScene s, string category, string child)
    {
        if (s.Entry(child) == null) s.Click(s.Entry(category));
        s.Click(s.Entry(child));
        s.Click(s.Items().First(r => r.isTemplate && r.ShowName.text != "默认类型").GetComponent<Button>());
        s.Frames(5);
        return s.Panel.ctrl;
    }

    /// <summary>Gives a wall model's footprint (its Side) another size before it is placed.</summary>
    public static void SetSide(this RoomScene s, ResDataEnum type, Vector3 size) =>
        s.View.ModelDataList.Find(m => m.Type == type).Model.GetComponent<ScenePropComponet>().Side.GetComponent<MeshFilter>().mesh = RoomScene.Box(size);

    /// <summary>A mouse-down frame at a screen point, then the button released.</summary>
    public static void MouseClick(this RoomScene s, Vector3 screen)
    {
        Input.mousePosition = screen;
        Input.SetMouseButton(0, true);
        s.Frames(1);
        Input.SetMouseButton(0, false);
        s.Frames(1);
    }

    /// <summary>Drags the edit handle from where it is to the screen points of the world points, a frame each.</summary>
    public static void Drag(this RoomScene s, params Vector3[] worldPoints)
    {
        var data = new PointerEventData(s.Events);
        s.Events.pointerOverGameObject = true;
        Input.mousePosition = s.Handle.BtnGroup.position;
        Input.SetMouseButton(0, true);
        s.Handle.OnPointerDown(data);
        s.Frames(1);
        foreach (var p in worldPoints)
        {
            Input.mousePosition = Screen(p);
            s.Handle.OnDrag(data);
            s.Frames(1);
        }
        Input.SetMouseButton(0, false);
        s.Events.pointerOverGameObject = false;
        s.Frames(1);
    }

    /// <summary>Holds the left button and moves the mouse sideways over some frames (5 degrees a mouse unit).</summary>
    public static void Orbit(this RoomScene s, float degrees, float up = 0, int frames = 10)
    {
        Input.SetMouseButton(0, true);
        for (int i = 0; i <= frames; i++)
        {
            Input.SetAxis("Mouse X", i < frames ? degrees / 5 / frames : 0);
            Input.SetAxis("Mouse Y", i < frames ? -up / 5 / frames : 0);
            s.Frames(1);
        }
        Input.SetMouseButton(0, false);
        s.Frames(20);
    }

    /// <summary>What the action prints to the console, where Debug.Log writes.</summary>
    public static string Logged(Action action)
    {
        var log = new StringWriter();
        var console = Console.Out;
        Console.SetOut(log);
        try { action(); } finally { Console.SetOut(console); }
        return log.ToString();
    }

    public static Vector3 Screen(Vector3 world) => Camera.main.WorldToScreenPoint(world);
}
