// Stand-in for Unity's UI (UnityEngine.UI), its events (UnityEngine.Events) and its pointer event
// types (UnityEngine.EventSystems); the delivery of pointer events is in Host.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        /// <summary>Each listener runs; one that throws is logged and the others still run, as in Unity.</summary>
        protected static void Call(Action call)
        {
            try { call(); }
            catch (Exception e) { Host.LogException(e); }
        }
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> mCalls = new List<UnityAction>();
        public void AddListener(UnityAction call) { mCalls.Add(call); }
        public void Invoke() { foreach (UnityAction call in mCalls.ToArray()) Call(() => call()); }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> mCalls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { mCalls.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in mCalls.ToArray()) Call(() => call(arg0)); }
    }
}

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnRectTransformDimensionsChange() { }
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public int pointerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
        public int clickCount { get; set; }
        public bool dragging { get; set; }
    }

    public static class EventSystem
    {
        /// <summary>Pixels a pointer moves before a drag begins.</summary>
        public const float DragThreshold = 10;
    }

    public interface IEventSystemHandler { }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    /// <summary>The mesh that a Graphic builds in OnPopulateMesh.</summary>
    public class VertexHelper
    {
        public readonly List<Vector3> Positions = new List<Vector3>();
        public readonly List<Color> Colors = new List<Color>();
        public readonly List<int> Indices = new List<int>();
        public int currentVertCount { get { return Positions.Count; } }
        public void Clear() { Positions.Clear(); Colors.Clear(); Indices.Clear(); }
        public void AddVert(Vector3 position, Color color, Vector2 uv0) { Positions.Add(position); Colors.Add(color); }
        public void AddTriangle(int idx0, int idx1, int idx2) { Indices.Add(idx0); Indices.Add(idx1); Indices.Add(idx2); }
    }

    public abstract class Graphic : UIBehaviour
    {
        private static Material sDefaultMaterial;
        private Material mMaterial;
        private bool mDirty = true;

        /// <summary>The mesh from the last canvas update.</summary>
        public readonly VertexHelper Mesh = new VertexHelper();

        public virtual Color color { get; set; } = Color.white;

        /// <summary>A shared plain UI material unless one is given.</summary>
        public virtual Material material
        {
            get
            {
                if (mMaterial != null) return mMaterial;
                if (sDefaultMaterial == null) sDefaultMaterial = new Material(new PlainShader());
                return sDefaultMaterial;
            }
            set { mMaterial = value; }
        }

        /// <summary>The mesh is rebuilt when the canvas updates, at the end of the frame.</summary>
        public virtual void SetVerticesDirty()
        {
            if (!Host.mDirtyGraphics.Contains(this)) Host.mDirtyGraphics.Add(this);
        }

        /// <summary>
        /// The base Graphic only clears the mesh, so a graphic that does not override this draws
        /// nothing, while Unity's Graphic fills a quad over its rect in its colour. Image and Text
        /// here add no override, so unlike in Unity they build no sprite or glyph mesh.
        /// </summary>
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }

        internal void Rebuild() { OnPopulateMesh(Mesh); }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic { }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
    }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public Font font { get; set; }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition { None = 0, ColorTint = 1 }
        protected enum SelectionState { Normal = 0, Highlighted = 1, Pressed = 2, Selected = 3, Disabled = 4 }

        private bool mInteractable = true;
        public Transition transition { get; set; } = Transition.ColorTint;

        public bool interactable
        {
            get { return mInteractable; }
            set
            {
                if (mInteractable == value) return;
                mInteractable = value;
                DoStateTransition(value ? SelectionState.Normal : SelectionState.Disabled, true);
            }
        }

        protected virtual void DoStateTransition(SelectionState state, bool instant) { }

        public virtual void OnPointerDown(PointerEventData eventData) { if (mInteractable) DoStateTransition(SelectionState.Pressed, false); }
        public virtual void OnPointerUp(PointerEventData eventData) { DoStateTransition(mInteractable ? SelectionState.Normal : SelectionState.Disabled, false); }
        public virtual void OnPointerEnter(PointerEventData eventData) { if (mInteractable) DoStateTransition(SelectionState.Highlighted, false); }
        public virtual void OnPointerExit(PointerEventData eventData) { DoStateTransition(mInteractable ? SelectionState.Normal : SelectionState.Disabled, false); }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        /// <summary>
        /// The stub does not look at which pointer button clicked, while Unity's Button and Toggle
        /// respond only to the left button.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (gameObject.activeInHierarchy && interactable) onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        private bool mIsOn;

        public bool isOn
        {
            get { return mIsOn; }
            set
            {
                if (mIsOn == value) return;
                mIsOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (gameObject.activeInHierarchy && interactable) isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; } = new SliderEvent();
        private float mMin, mMax = 1, mValue;

        public float minValue { get { return mMin; } set { mMin = value; Set(mValue); } }
        public float maxValue { get { return mMax; } set { mMax = value; Set(mValue); } }
        public virtual float value { get { return mValue; } set { Set(value); } }

        /// <summary>Clamped to the range; the listeners run only when the value changes.</summary>
        private void Set(float v)
        {
            v = Mathf.Clamp(v, mMin, mMax);
            if (v == mValue) return;
            mValue = v;
            onValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();
        private string mText = "";

        /// <summary>The listeners run only when the text changes.</summary>
        public string text
        {
            get { return mText; }
            set
            {
                value = value ?? "";
                if (mText == value) return;
                mText = value;
                onValueChanged.Invoke(value);
            }
        }

        public void SetTextWithoutNotify(string value) { mText = value ?? ""; }
    }
}
