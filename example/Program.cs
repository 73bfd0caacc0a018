using System;
using UnityEngine;

/// <summary>
/// Starts a scene as the engine would and runs its frames: the room editor by default, or the rendering
/// library's example with "renderer". A number sets how many frames run.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        int frames = -1;
        foreach (var a in args) if (int.TryParse(a, out int n)) frames = n;
        if (Array.IndexOf(args, "renderer") >= 0)
        {
            Console.WriteLine(RendererScene.Run(frames < 0 ? 10 : frames));
            return;
        }
        if (frames < 0) frames = 30;
        var scene = RoomScene.Load();
        scene.Frames(frames);
        Console.WriteLine($"frames run: {Time.frameCount}{(EngineHost.quitRequested ? " (quit)" : "")}");
        Console.WriteLine(scene.Describe());
    }
}
