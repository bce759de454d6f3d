// Stand-in for Unity's UI package (UnityEngine.UI) and its events (UnityEngine.Events): the
// components hold the values set on them, and a Button's onClick runs its listeners when a click
// invokes it. Nothing is drawn, and LayoutRebuilder lays nothing out.
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            _listeners.Add(call);
        }

        public void Invoke()
        {
            foreach (var listener in _listeners.ToArray())
                listener();
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    /// <summary>
    /// Concrete here, so AddComponent&lt;Graphic&gt; works; in Unity Graphic is abstract.
    /// </summary>
    public class Graphic : MonoBehaviour
    {
        public Color color;
    }

    public class Image : Graphic
    {
    }

    public class Text : Graphic
    {
        public string text;
        public Font font;
        public int fontSize;
        public FontStyle fontStyle;
        public TextAnchor alignment;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
    }

    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
    }

    public class Selectable : MonoBehaviour
    {
        public ColorBlock colors;
        public Graphic targetGraphic;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
    }

    public class Scrollbar : Selectable
    {
        public enum Direction
        {
            BottomToTop
        }

        public Direction direction;
        public RectTransform handleRect;
    }

    public class ScrollRect : MonoBehaviour
    {
        public enum ScrollbarVisibility
        {
            AutoHideAndExpandViewport
        }

        public bool horizontal;
        public bool vertical;
        public float scrollSensitivity;
        public Scrollbar verticalScrollbar;
        public ScrollbarVisibility verticalScrollbarVisibility;
        public RectTransform viewport;
        public RectTransform content;
    }

    public class RectMask2D : MonoBehaviour
    {
    }

    public class CanvasScaler : MonoBehaviour
    {
    }

    public class GraphicRaycaster : MonoBehaviour
    {
    }

    public class HorizontalOrVerticalLayoutGroup : MonoBehaviour
    {
        public float spacing;
        public RectOffset padding;
        public bool childControlWidth;
        public bool childControlHeight;
        public bool childForceExpandWidth;
        public bool childForceExpandHeight;
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class LayoutElement : MonoBehaviour
    {
        public float minWidth;
        public float preferredWidth;
        public float flexibleWidth;
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode
        {
            PreferredSize
        }

        public FitMode verticalFit;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Empty here, while Unity's recalculates the layout of the root and its children at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
