// A stand-in for Unity (the engine can't run here): game objects, components and the
// transform hierarchy, kept in one plain in-memory scene that the stand-in player runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Unity's Object overloads == so that a destroyed object equals null; this stub has no
        /// such overload, so a destroyed object stays non-null and only this flag marks it.
        /// </summary>
        internal bool destroyed;
        public virtual string name { get; set; }

        /// <summary>Takes effect at the end of the frame, as in Unity.</summary>
        public static void Destroy(Object obj)
        {
            if (obj != null && !Scene.PendingDestroy.Contains(obj)) Scene.PendingDestroy.Add(obj);
        }

        /// <summary>A live component of type T on an object that is active in the hierarchy.</summary>
        public static T FindAnyObjectByType<T>() where T : Object
            => Scene.Objects.Where(g => !g.destroyed && g.activeInHierarchy)
                    .SelectMany(g => g.components).OfType<T>().FirstOrDefault();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _active = true;

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Scene.Objects.Add(this);
            Scene.Roots.Add(transform);
        }

        public Transform transform { get; private set; }
        public bool activeSelf => _active;
        internal bool activeInHierarchy => _active && (transform.parentTransform == null || transform.parentTransform.gameObject.activeInHierarchy);
        /// <summary>
        /// SetActive only sets the flag here; Unity also calls OnEnable or OnDisable on the
        /// object's behaviours and, on deactivation, stops their coroutines, which here only pause
        /// until the object is active again.
        /// </summary>
        public void SetActive(bool value) => _active = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : Component, new()
        {
            if (typeof(T) == typeof(RectTransform) || typeof(T) == typeof(Canvas) || typeof(UI.Graphic).IsAssignableFrom(typeof(T)))
                UseRectTransform();
            if (typeof(T) == typeof(RectTransform)) return (T)(Component)transform;
            var component = new T { gameObject = this };
            components.Add(component);
            // Unity runs Awake and OnEnable on a new MonoBehaviour inside AddComponent; here only
            // the OnAdded hook runs, and Start comes from the player's next RunFrame.
            component.OnAdded();
            return component;
        }

        // A RectTransform takes the place of the plain Transform, keeping parent, children and order.
        private void UseRectTransform()
        {
            if (transform is RectTransform) return;
            var old = transform;
            var rect = new RectTransform { gameObject = this, parentTransform = old.parentTransform };
            rect.children.AddRange(old.children);
            foreach (var child in rect.children) child.parentTransform = rect;
            var siblings = old.parentTransform?.children ?? Scene.Roots;
            siblings[siblings.IndexOf(old)] = rect;
            components[components.IndexOf(old)] = rect;
            transform = rect;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        internal virtual void OnAdded() { }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine { Owner = this, Routine = routine };
            Scene.Coroutines.Add(coroutine);
            coroutine.Step();
            return coroutine;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in Scene.Coroutines.Where(c => c.Owner == this)) c.Stopped = true;
            Scene.Coroutines.RemoveAll(c => c.Owner == this);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour Owner;
        internal IEnumerator Routine;
        internal bool Stopped;
        internal float WakeAt;
        internal int WakeFrame;

        // Runs to the next yield; a WaitForSeconds sleeps on simulated time, anything else a frame.
        internal void Step()
        {
            if (!Routine.MoveNext()) { Stopped = true; Scene.Coroutines.Remove(this); return; }
            WakeFrame = Scene.Frame + 1;
            // A yielded Coroutine waits only one frame here, whereas Unity resumes the caller only
            // after the yielded coroutine ends.
            WakeAt = Routine.Current is WaitForSeconds wait ? Scene.Time + wait.Seconds : Scene.Time;
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localScale { get; set; } = Vector3.one;
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector2 before = WorldOrigin;
            (parentTransform?.children ?? Scene.Roots).Remove(this);
            parentTransform = newParent;
            (newParent?.children ?? Scene.Roots).Add(this);
            // Only a RectTransform's anchoredPosition is corrected to keep its place; a plain
            // Transform, scale and rotation stay unchanged, while Unity keeps the full world
            // position, rotation and scale.
            if (worldPositionStays && this is RectTransform rect)
                rect.anchoredPosition += before - WorldOrigin;
        }

        public void SetSiblingIndex(int index)
        {
            var siblings = parentTransform?.children ?? Scene.Roots;
            siblings.Remove(this);
            siblings.Insert(Mathf.Clamp(index, 0, siblings.Count), this);
        }

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        /// <summary>Plain 2D offsets: scale and rotation are not applied.</summary>
        public Vector3 TransformPoint(Vector3 position) => WorldOrigin + (Vector2)position;
        public Vector3 InverseTransformPoint(Vector3 position) => (Vector2)position - WorldOrigin;

        /// <summary>Where this transform's origin (a rect's pivot) lies on the screen, y upwards.</summary>
        internal virtual Vector2 WorldOrigin => parentTransform?.WorldOrigin ?? Vector2.zero;
    }

    public sealed class RectTransform : Transform
    {
        /// <summary>A rect with no rect above it measures against the screen.</summary>
        internal static readonly Vector2 Screen = new Vector2(1920, 1080);

        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Scale(sizeDelta, pivot);
            set { Vector2 max = offsetMax; sizeDelta = max - value; anchoredPosition = value + Scale(sizeDelta, pivot); }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Scale(sizeDelta, Vector2.one - pivot);
            set { Vector2 min = offsetMin; sizeDelta = value - min; anchoredPosition = min + Scale(sizeDelta, pivot); }
        }

        /// <summary>Relative to the pivot, as in Unity.</summary>
        public Rect rect
        {
            get { Vector2 size = Size; return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y); }
        }

        internal Vector2 Size => Scale(ParentSize, anchorMax - anchorMin) + sizeDelta;
        /// <summary>
        /// The screen is always 1920 by 1080 here, while in Unity a root canvas measures against
        /// the real screen size.
        /// </summary>
        private Vector2 ParentSize => parentTransform is RectTransform p ? p.Size : Screen;

        internal override Vector2 WorldOrigin
        {
            get
            {
                Vector2 parentMin = parentTransform is RectTransform p ? p.WorldOrigin - Scale(p.Size, p.pivot)
                                  : parentTransform?.WorldOrigin ?? Vector2.zero;
                Vector2 anchor = anchorMin + Scale(anchorMax - anchorMin, pivot);
                return parentMin + Scale(ParentSize, anchor) + anchoredPosition;
            }
        }

        private static Vector2 Scale(Vector2 a, Vector2 b) => new Vector2(a.x * b.x, a.y * b.y);
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam,
                                                              out Vector2 localPoint)
        {
            localPoint = screenPoint - rect.WorldOrigin;
            return true;
        }
    }

    public sealed class Camera : Behaviour { }

    public enum RenderMode { ScreenSpaceOverlay }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }

        // An overlay canvas covers the whole screen.
        internal override void OnAdded()
        {
            var rect = (RectTransform)transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.sizeDelta = Vector2.zero;
            rect.anchoredPosition = Vector2.zero;
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute() : this(RuntimeInitializeLoadType.AfterSceneLoad) { }
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) => this.loadType = loadType;
        public RuntimeInitializeLoadType loadType { get; }
    }

    /// <summary>The one scene the stand-in player runs: every live object, in creation order.</summary>
    internal static class Scene
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Transform> Roots = new List<Transform>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly HashSet<UI.Graphic> Dirty = new HashSet<UI.Graphic>();
        internal static float Time;
        internal static int Frame;

        internal static void Reset()
        {
            Objects.Clear(); Roots.Clear(); PendingDestroy.Clear(); Coroutines.Clear(); Dirty.Clear();
            Time = 0; Frame = 0;
        }

        // The end of a frame: a destroyed object leaves the hierarchy with all below it.
        internal static void FlushDestroyed()
        {
            foreach (var obj in PendingDestroy.ToList())
            {
                if (obj is GameObject go)
                {
                    (go.transform.parentTransform?.children ?? Roots).Remove(go.transform);
                    // No OnDisable or OnDestroy is called on the destroyed behaviours, unlike
                    // Unity.
                    MarkDestroyed(go.transform);
                }
                else if (obj is Component c && !(c is Transform))
                {
                    c.gameObject.components.Remove(c);
                    c.destroyed = true;
                }
            }
            PendingDestroy.Clear();
        }

        private static void MarkDestroyed(Transform t)
        {
            t.gameObject.destroyed = true;
            foreach (var c in t.gameObject.components) c.destroyed = true;
            Objects.Remove(t.gameObject);
            Coroutines.RemoveAll(c => c.Owner.gameObject == t.gameObject);
            foreach (var child in t.children) MarkDestroyed(child);
        }
    }
}
