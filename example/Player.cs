// The start's hand on the mouse: aims at world points through the camera and steps the engine's frames.
using UnityEngine;

/// <summary>Moves the mouse and steps frames as a player and the Unity player would.</summary>
public static class Player
{
    public const float FrameTime = 1f / 60f;

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            Engine.Step(FrameTime);
    }

    public static void Point(Vector3 world) => Input.mousePosition = Camera.main.WorldToScreenPoint(world);

    public static void Press(Vector3 world)
    {
        Point(world);
        Input.mouseHeld = true;
        Frames(1);
    }

    public static void Release()
    {
        Input.mouseHeld = false;
        Frames(1);
    }

    // Presses on from, carries the pointer to to, lets go and waits for the part to settle.
    public static void Drag(Vector3 from, Vector3 to)
    {
        Press(from);
        Point(to);
        Frames(30);
        Release();
        Frames(120);
    }

    public static void Click(Vector3 world)
    {
        Press(world);
        Release();
    }
}
