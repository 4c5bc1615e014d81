// Stand-ins for Unity's UI components and TextMeshPro: they hold what is set on them, and
// nothing is rendered.
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Color color = new Color(1f, 1f, 1f);
    }

    public class LayoutElement : MonoBehaviour
    {
        public bool ignoreLayout;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Center, Top, Bottom }

    public enum TextOverflowModes { Overflow, Ellipsis, Truncate }

    public class TMP_FontAsset : Object { }

    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text;
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public Color color;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public bool enableWordWrapping = true;
        public TextOverflowModes overflowMode;
        public bool raycastTarget = true;

        public RectTransform rectTransform => (RectTransform)transform;
    }
}
