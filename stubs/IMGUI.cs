// Stand-in for Unity's IMGUI: nothing is rendered. What a frame draws is recorded in
// GUILayout.Drawn so the host's part can print it, and GUILayout.Click makes the next
// Button or Toggle whose text starts with the given text act as clicked, once.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public int fontSize;
        public FontStyle fontStyle;
        public bool wordWrap;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            wordWrap = other.wordWrap;
            normal.textColor = other.normal.textColor;
        }
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
        public GUIStyle button = new GUIStyle();
    }

    public class GUILayoutOption { }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static GUISkin skin = new GUISkin();

        public static void DragWindow(Rect position) { }
    }

    public static class GUILayout
    {
        // One line an item: "window: TITLE", then "  label: ", "  button: " or "  toggle [x]: " and its text.
        public static readonly List<string> Drawn = new List<string>();
        static string _click;

        public static void Click(string text) => _click = text;

        internal static void BeginFrame() => Drawn.Clear();

        static bool Clicked(string text)
        {
            if (_click == null || !text.Trim().StartsWith(_click)) return false;
            _click = null;
            return true;
        }

        public static Rect Window(int id, Rect rect, GUI.WindowFunction func, string title, params GUILayoutOption[] options)
        {
            Drawn.Add("window: " + title);
            func(id);
            return rect;
        }

        public static void Label(string text, params GUILayoutOption[] options) => Drawn.Add("  label: " + text);
        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => Label(text);

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            Drawn.Add("  button: " + text);
            return Clicked(text);
        }

        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) => Button(text);

        public static bool Toggle(bool value, string text, params GUILayoutOption[] options)
        {
            Drawn.Add("  toggle [" + (value ? "x" : " ") + "]: " + text.Trim());
            return Clicked(text) ? !value : value;
        }

        public static void Space(float pixels) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static Vector2 BeginScrollView(Vector2 scroll, params GUILayoutOption[] options) => scroll;
        public static void EndScrollView() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
        public static GUILayoutOption MinHeight(float height) => new GUILayoutOption();
        public static GUILayoutOption MaxHeight(float height) => new GUILayoutOption();
    }
}
