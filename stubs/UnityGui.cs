// Stand-in for Unity's immediate-mode GUI (IMGUI) and the screen. Nothing is drawn here: each label
// is written to standard output with its place, font size, colour and turn.
using System;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here, unlike Unity, where both follow the current window.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public class GUIStyle
    {
        public GUIStyle() { }
        /// <summary>
        /// Copies only wordWrap and fontSize, unlike Unity, which copies all of the style's
        /// settings.
        /// </summary>
        public GUIStyle(GUIStyle other) { wordWrap = other.wordWrap; fontSize = other.fontSize; }
        public bool wordWrap { get; set; }
        public int fontSize { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle { fontSize = 14 };
    }

    public sealed class GUILayoutOption { }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        // Degrees clockwise about Pivot, as GUIUtility.RotateAroundPivot leaves them.
        internal static float Turn;
        internal static Vector2 Pivot;

        public static void Label(Rect position, string text, GUIStyle style)
            => Console.WriteLine($"GUI.Label ({position.x:F0}, {position.y:F0}, {position.width:F0}, {position.height:F0}) size {style.fontSize} colour {color} turn {Turn:F0} about ({Pivot.x:F0}, {Pivot.y:F0}): {text}");
    }

    public static class GUILayout
    {
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
            => Console.WriteLine($"GUILayout.Label size {style.fontSize} colour {GUI.color}: {text}");

        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
            GUI.Turn = (GUI.Turn + angle) % 360f;
            GUI.Pivot = pivotPoint;
        }
    }
}
