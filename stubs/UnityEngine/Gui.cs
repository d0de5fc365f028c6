// Stand-in for Unity's UnityEngine (IMGUI: GUI, GUILayout, GUIStyle): a plain replacement so the game's scripts run outside Unity;
// nothing is drawn, the texts of this frame's windows, buttons, labels and fields are recorded (EngineLoop.guiTexts).
namespace UnityEngine
{
    public enum FontStyle
    {
        Normal,
        Bold,
        Italic,
        BoldAndItalic
    }

    public static class GUI
    {
        public delegate void WindowFunction(int id);

        public static Color contentColor { get; set; } = Color.white;

        public static GUISkin skin { get; } = new GUISkin();

        // The window's function runs once; the rect comes back unchanged.
        public static Rect Window(int id, Rect clientRect, WindowFunction func, string text)
        {
            EngineLoop.guiTexts.Add(text);
            func(id);
            return clientRect;
        }

        /// <summary>
        /// Empty here; in Unity this lets the user drag the window by the given area.
        /// </summary>
        public static void DragWindow(Rect position)
        {
        }
    }

    public class GUISkin
    {
        public GUIStyle verticalScrollbar { get; } = new GUIStyle();

        public GUIStyle verticalScrollbarThumb { get; } = new GUIStyle();
    }

    public class GUIStyle
    {
        public GUIStyleState normal { get; } = new GUIStyleState();

        public int fontSize { get; set; }

        public bool wordWrap { get; set; }

        public float fixedWidth { get; set; }

        /// <summary>
        /// A new default style, whatever the string; Unity looks up the style of that name in the
        /// current skin.
        /// </summary>
        public static implicit operator GUIStyle(string str) => new GUIStyle();
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUILayoutOption
    {
    }

    public static class GUILayout
    {
        static readonly GUILayoutOption option = new GUILayoutOption();

        // True once for the text given to EngineLoop.ClickButton.
        public static bool Button(string text, params GUILayoutOption[] options)
        {
            EngineLoop.guiTexts.Add(text);
            if (text == null || text != EngineLoop.guiClick)
            {
                return false;
            }
            EngineLoop.guiClick = null;
            return true;
        }

        /// <summary>
        /// The size is ignored, and every option is the same shared object.
        /// </summary>
        public static GUILayoutOption Width(float width) => option;

        public static GUILayoutOption Height(float height) => option;

        public static void BeginHorizontal(params GUILayoutOption[] options)
        {
        }

        public static void BeginHorizontal(GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void EndHorizontal()
        {
        }

        public static void BeginVertical(params GUILayoutOption[] options)
        {
        }

        public static void BeginVertical(GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static void EndVertical()
        {
        }

        public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle style, params GUILayoutOption[] options) => scrollPosition;

        public static void EndScrollView()
        {
        }

        public static void FlexibleSpace()
        {
        }

        public static void Label(string text, params GUILayoutOption[] options) => EngineLoop.guiTexts.Add(text);

        /// <summary>
        /// The text comes back unedited, because no typing ever reaches these fields in this stub.
        /// </summary>
        public static string TextArea(string text, GUIStyle style, params GUILayoutOption[] options) => Label(text, text);

        public static string TextField(string text, params GUILayoutOption[] options) => Label(text, text);

        /// <summary>
        /// The value comes back unchanged, since no toggle can be clicked here.
        /// </summary>
        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options) => Label(text, value);

        static T Label<T>(string text, T value)
        {
            EngineLoop.guiTexts.Add(text);
            return value;
        }
    }
}
