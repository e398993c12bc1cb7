// A stand-in for Unity (the engine can't run here): uGUI's graphics, buttons, scroll lists,
// input fields and layout groups, events, pointer handlers and the Input System's devices.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void Invoke() { foreach (var call in _calls.ToList()) call(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void Invoke(T0 arg0) { foreach (var call in _calls.ToList()) call(arg0); }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => (RectTransform)transform;

        /// <summary>The mesh is built again at the end of the frame.</summary>
        public void SetVerticesDirty() => Scene.Dirty.Add(this);
        internal override void OnAdded() => SetVerticesDirty();
        internal void Rebuild(VertexHelper vh) => OnPopulateMesh(vh);

        /// <summary>By default a graphic is one quad over its rect.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            Rect r = rectTransform.rect;
            vh.AddVert(new Vector3(r.x, r.y, 0), color, Vector4.zero);
            vh.AddVert(new Vector3(r.x, r.y + r.height, 0), color, Vector4.zero);
            vh.AddVert(new Vector3(r.x + r.width, r.y + r.height, 0), color, Vector4.zero);
            vh.AddVert(new Vector3(r.x + r.width, r.y, 0), color, Vector4.zero);
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public class MaskableGraphic : Graphic { }

    public sealed class VertexHelper
    {
        private readonly List<Vector3> _positions = new List<Vector3>();
        private readonly List<int> _indices = new List<int>();
        public void Clear() { _positions.Clear(); _indices.Clear(); }
        /// <summary>
        /// Only the position is kept here, and the colour and uv0 are dropped; Unity's VertexHelper
        /// stores both for the mesh.
        /// </summary>
        public void AddVert(Vector3 position, Color color, Vector4 uv0) => _positions.Add(position);
        public void AddTriangle(int idx0, int idx1, int idx2)
        {
            // This stub throws at once on an index outside the added vertices; Unity's AddTriangle
            // does not check its indices.
            if (new[] { idx0, idx1, idx2 }.Any(i => i < 0 || i >= _positions.Count))
                throw new ArgumentOutOfRangeException(nameof(idx0), "A triangle names a vertex that was not added.");
            _indices.AddRange(new[] { idx0, idx1, idx2 });
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; } = 10;
        public int resizeTextMaxSize { get; set; } = 40;
    }

    public class Button : Behaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();
        public Graphic targetGraphic { get; set; }
    }

    public class Outline : Behaviour
    {
        public Color effectColor { get; set; }
        public Vector2 effectDistance { get; set; }
    }

    public class RectMask2D : Behaviour { }

    public class GraphicRaycaster : Behaviour { }

    public class CanvasScaler : Behaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; }
        public float matchWidthOrHeight { get; set; }
    }

    public class ScrollRect : Behaviour
    {
        public RectTransform content { get; set; }
        public bool horizontal { get; set; } = true;

        /// <summary>1 shows the top of the content, 0 its bottom.</summary>
        public float verticalNormalizedPosition
        {
            get
            {
                float hidden = Hidden;
                return hidden <= 0 ? 0 : 1 - Mathf.Clamp01(content.anchoredPosition.y / hidden);
            }
            set => content.anchoredPosition = new Vector2(content.anchoredPosition.x, (1 - Mathf.Clamp01(value)) * Mathf.Max(0, Hidden));
        }

        private float Hidden => content.rect.height - ((RectTransform)transform).rect.height;
    }

    public class InputField : Behaviour
    {
        public class SubmitEvent : UnityEvent<string> { }
        private string _text = "";

        public SubmitEvent onEndEdit { get; } = new SubmitEvent();
        public Graphic placeholder { get; set; }
        public Text textComponent { get; set; }
        internal bool focused;

        /// <summary>The typed text; the placeholder shows while it is empty.</summary>
        public string text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                if (textComponent != null) textComponent.text = _text;
                if (placeholder != null) placeholder.enabled = _text.Length == 0;
            }
        }

        public void ActivateInputField() => focused = true;
    }

    public abstract class LayoutGroup : Behaviour
    {
        internal List<RectTransform> Children
            => transform.children.OfType<RectTransform>().Where(c => c.gameObject.activeSelf).ToList();

        /// <summary>Places the children; returns the height they take.</summary>
        internal abstract float Arrange();

        internal void Rebuild()
        {
            float height = Arrange();
            var fitter = GetComponent<ContentSizeFitter>();
            var rect = (RectTransform)transform;
            if (fitter != null && fitter.verticalFit == ContentSizeFitter.FitMode.PreferredSize)
                rect.sizeDelta = new Vector2(rect.sizeDelta.x, height);
        }

        protected static void Place(RectTransform child, float x, float y, float w, float h)
        {
            child.anchorMin = child.anchorMax = new Vector2(0, 1);
            child.sizeDelta = new Vector2(w, h);
            child.anchoredPosition = new Vector2(x + child.pivot.x * w, -y - (1 - child.pivot.y) * h);
        }
    }

    /// <summary>Stacks the children top down, each at its own height.</summary>
    public class VerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childControlWidth { get; set; } = true;
        public bool childControlHeight { get; set; } = true;
        public bool childForceExpandHeight { get; set; } = true;

        /// <summary>
        /// Each child keeps its own rect height here, and childControlHeight and
        /// childForceExpandHeight are never read; Unity's VerticalLayoutGroup uses them to size its
        /// children.
        /// </summary>
        internal override float Arrange()
        {
            float y = 0, width = ((RectTransform)transform).rect.width;
            foreach (var child in Children)
            {
                Rect r = child.rect;
                Place(child, 0, y, childControlWidth ? width : r.width, r.height);
                y += r.height + spacing;
            }
            return Mathf.Max(0, y - spacing);
        }
    }

    /// <summary>Fills rows of equal cells left to right, top down.</summary>
    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100, 100);
        public Vector2 spacing { get; set; }

        internal override float Arrange()
        {
            var children = Children;
            float width = ((RectTransform)transform).rect.width;
            int columns = Mathf.Max(1, Mathf.FloorToInt((width + spacing.x) / (cellSize.x + spacing.x)));
            for (int i = 0; i < children.Count; i++)
                Place(children[i], (i % columns) * (cellSize.x + spacing.x), (i / columns) * (cellSize.y + spacing.y),
                      cellSize.x, cellSize.y);
            int rows = (children.Count + columns - 1) / columns;
            return Mathf.Max(0, rows * (cellSize.y + spacing.y) - spacing.y);
        }
    }

    public class ContentSizeFitter : Behaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode verticalFit { get; set; }
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// Only the root's own LayoutGroup is arranged; Unity's call also rebuilds the layout of
        /// the elements and groups below the root.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
            => layoutRoot.GetComponent<LayoutGroup>()?.Rebuild();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }

    public class PointerEventData
    {
        /// <summary>
        /// The event system argument is dropped, and no pointer data is kept; Unity's
        /// PointerEventData holds both.
        /// </summary>
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        /// <summary>True for the one frame in which the player pressed it.</summary>
        public bool wasPressedThisFrame { get; internal set; }
    }

    public class KeyControl : ButtonControl { }

    public class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public sealed class Keyboard
    {
        /// <summary>
        /// This stub always has a keyboard, and Mouse.current below always has a mouse; in the
        /// Input System, current is null when no such device is present.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();
        public KeyControl enterKey { get; } = new KeyControl();
        public KeyControl numpadEnterKey { get; } = new KeyControl();
        public KeyControl escapeKey { get; } = new KeyControl();
    }

    public sealed class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public ButtonControl rightButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : MonoBehaviour
    {
        internal bool defaultActions;
        /// <summary>Binds pointer, click and navigation to the devices the player drives.</summary>
        public void AssignDefaultActions() => defaultActions = true;
    }
}
