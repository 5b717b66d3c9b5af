// Stand-in for the Unity wiki's Drawing.DrawLine (GUI line drawing): there is no renderer here, so
// it draws nothing.
using UnityEngine;

public class Drawing
{
    public static void DrawLine(Vector2 pointA, Vector2 pointB, Color color, float width)
    {
    }
}
