// Stand-in for the engine's UI controls (UnityEngine.UI) and TextMesh Pro's text (TMPro).
namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor, disabledColor;
        public float colorMultiplier, fadeDuration;
    }

    public class Selectable : MonoBehaviour
    {
        public enum Transition
        {
            ColorTint,
            SpriteSwap
        }

        public Transition transition;
        /// <summary>
        /// Starts all zero here, whereas Unity gives a new Selectable its default colour block.
        /// </summary>
        public ColorBlock colors;
        public Graphic targetGraphic;
    }

    public class Button : Selectable
    {
    }

    public class Toggle : Selectable
    {
        public Graphic graphic;
    }

    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
    }
}
