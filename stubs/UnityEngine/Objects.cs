// Stand-in for Unity's object model: objects, game objects, components, transforms and their layout.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool mDestroyed;
        public string name { get; set; }

        public static void Destroy(Object obj) { if (!ReferenceEquals(obj, null)) Host.mPendingDestroy.Add(obj); }
        public static void DestroyImmediate(Object obj) { if (!ReferenceEquals(obj, null)) Host.DestroyNow(obj); }

        /// <summary>
        /// Only a GameObject can be cloned here, where Unity also accepts a component or any other
        /// Object. The clone keeps the layout, the active flag and the child objects but no other
        /// components, which Unity would copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject go = original as GameObject;
            if (go == null) throw new NotSupportedException("Instantiate takes a GameObject here");
            GameObject clone = go.Clone();
            clone.name = go.name + "(Clone)";
            clone.transform.SetParentKeepLayout(parent);
            return clone as T;
        }

        private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.mDestroyed; }
        public static bool operator ==(Object a, Object b)
        {
            if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
    }

    public class Component : Object
    {
        internal GameObject mGameObject;
        public GameObject gameObject { get { return mGameObject; } }
        public Transform transform { get { return mGameObject.transform; } }
        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal IEnumerator mRoutine;
        internal MonoBehaviour mOwner;
    }

    public class AsyncOperation : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mStarted;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { mRoutine = routine, mOwner = this };
            if (Host.Step(coroutine)) Host.mCoroutines.Add(coroutine);
            return coroutine;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        private bool mActive = true;

        public GameObject(string name)
        {
            this.name = name;
            // Every object made here gets a RectTransform as its transform, where Unity's
            // constructor gives a plain Transform.
            Attach(new RectTransform());
        }

        public Transform transform { get { return (Transform)mComponents[0]; } }
        public bool activeSelf { get { return mActive; } }
        public bool activeInHierarchy
        {
            get { return mActive && !mDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        /// <summary>
        /// Only the flag changes here: no OnEnable or OnDisable is sent, as Unity would send them.
        /// </summary>
        public void SetActive(bool value) { mActive = value; }

        /// <summary>A missing concrete component is added, as the scene file would have held it.</summary>
        public T GetComponent<T>()
        {
            // Unity only searches the attached components and returns null when none matches; the
            // adding below has no Unity counterpart.
            foreach (Component c in mComponents)
            {
                if (c is T found) return found;
            }
            Type type = typeof(T);
            if (!type.IsAbstract && typeof(Component).IsAssignableFrom(type) && Host.IsInScene(this))
            {
                return (T)(object)AddComponent(type);
            }
            return default(T);
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in mComponents) if (c is T t) found.Add(t);
            return found.ToArray();
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            Host.Send(c, "Awake");
            return c;
        }

        private void Attach(Component c)
        {
            c.mGameObject = this;
            c.name = name;
            mComponents.Add(c);
        }

        /// <summary>
        /// Only the objects in Host.mRoots are searched, the last first, whatever their active
        /// flag; Unity searches every active object, children included.
        /// </summary>
        public static GameObject Find(string name)
        {
            for (int i = Host.mRoots.Count - 1; i >= 0; i--)
            {
                if (Host.mRoots[i].name == name) return Host.mRoots[i];
            }
            return null;
        }

        internal GameObject Clone()
        {
            GameObject clone = new GameObject(name);
            RectTransform.CopyLayout((RectTransform)transform, (RectTransform)clone.transform);
            clone.mActive = mActive;
            foreach (Transform child in transform.mChildren)
            {
                child.gameObject.Clone().transform.SetParentKeepLayout(clone.transform);
            }
            return clone;
        }
    }

    public class Transform : Component
    {
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();

        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent
        {
            get { return mParent; }
            // Unity's parent setter keeps the world position; here the local layout is kept, so
            // the object moves with its new parent.
            set { SetParentKeepLayout(value); }
        }

        internal void SetParentKeepLayout(Transform value)
        {
            if (mParent != null) mParent.mChildren.Remove(this);
            mParent = value;
            if (value != null) value.mChildren.Add(this);
        }

        public int childCount { get { return mChildren.Count; } }
        public Transform GetChild(int index) { return mChildren[index]; }

        /// <summary>
        /// A direct child by name. In a loaded scene a missing child is made (active, stretched over
        /// this one), as the scene file would have held it, except one named like a prefab.
        /// </summary>
        public Transform Find(string n)
        {
            // The name is matched whole against direct children only, where Unity also follows
            // paths split by '/'.
            Transform found = FindChild(n);
            if (found == null && Host.IsInScene(gameObject) && !Resources.IsPrefabName(n))
            {
                found = new GameObject(n).transform;
                found.SetParentKeepLayout(this);
            }
            return found;
        }

        internal Transform FindChild(string n)
        {
            foreach (Transform child in mChildren)
            {
                if (child.name == n) return child;
            }
            return null;
        }
    }

    /// <summary>
    /// Unity's layout: the rect follows from the parent's rect, the anchors, sizeDelta and pivot. A
    /// made object is stretched over its parent with its pivot at (0,0).
    /// </summary>
    public sealed class RectTransform : Transform
    {
        private Vector2 mAnchorMin = new Vector2(0, 0);
        private Vector2 mAnchorMax = new Vector2(1, 1);
        private Vector2 mAnchoredPosition;
        private Vector2 mSizeDelta;
        private Vector2 mPivot;

        public Vector2 anchorMin { get { return mAnchorMin; } set { mAnchorMin = value; DimensionsChanged(); } }
        public Vector2 anchorMax { get { return mAnchorMax; } set { mAnchorMax = value; DimensionsChanged(); } }
        public Vector2 anchoredPosition { get { return mAnchoredPosition; } set { mAnchoredPosition = value; } }
        public Vector2 pivot { get { return mPivot; } set { mPivot = value; } }

        /// <summary>Setting it on an object still stretched over its parent first pins it to the parent's bottom-left corner.</summary>
        public Vector2 sizeDelta
        {
            get { return mSizeDelta; }
            set
            {
                // Unity leaves the anchors untouched when sizeDelta is set.
                if (mAnchorMin.x == 0 && mAnchorMin.y == 0 && mAnchorMax.x == 1 && mAnchorMax.y == 1)
                {
                    mAnchorMax = new Vector2(0, 0);
                }
                mSizeDelta = value;
                DimensionsChanged();
            }
        }

        public Vector2 offsetMin
        {
            get { return new Vector2(mAnchoredPosition.x - mSizeDelta.x * mPivot.x, mAnchoredPosition.y - mSizeDelta.y * mPivot.y); }
            set
            {
                Vector2 offset = value - offsetMin;
                mSizeDelta = mSizeDelta - offset;
                mAnchoredPosition = mAnchoredPosition + new Vector2(offset.x * (1 - mPivot.x), offset.y * (1 - mPivot.y));
                DimensionsChanged();
            }
        }

        public Vector2 offsetMax
        {
            get { return new Vector2(mAnchoredPosition.x + mSizeDelta.x * (1 - mPivot.x), mAnchoredPosition.y + mSizeDelta.y * (1 - mPivot.y)); }
            set
            {
                Vector2 offset = value - offsetMax;
                mSizeDelta = mSizeDelta + offset;
                mAnchoredPosition = mAnchoredPosition + new Vector2(offset.x * mPivot.x, offset.y * mPivot.y);
                DimensionsChanged();
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 p = mParent == null ? Vector2.zero : ((RectTransform)mParent).rect.size;
                float w = p.x * (mAnchorMax.x - mAnchorMin.x) + mSizeDelta.x;
                float h = p.y * (mAnchorMax.y - mAnchorMin.y) + mSizeDelta.y;
                return new Rect(-mPivot.x * w, -mPivot.y * h, w, h);
            }
        }

        /// <summary>The pivot's place in the parent's local space (the parent's pivot is its origin).</summary>
        internal Vector3 LocalPosition()
        {
            if (mParent == null) return mAnchoredPosition;
            Rect pr = ((RectTransform)mParent).rect;
            float rx = mAnchorMin.x + (mAnchorMax.x - mAnchorMin.x) * mPivot.x;
            float ry = mAnchorMin.y + (mAnchorMax.y - mAnchorMin.y) * mPivot.y;
            return new Vector3(pr.x + pr.width * rx + mAnchoredPosition.x, pr.y + pr.height * ry + mAnchoredPosition.y, 0);
        }

        /// <summary>Local space to screen.</summary>
        internal Matrix4x4 LocalToScreen()
        {
            Matrix4x4 local = Matrix4x4.TRS(LocalPosition(), localRotation, localScale);
            return mParent == null ? local : ((RectTransform)mParent).LocalToScreen() * local;
        }

        internal static void CopyLayout(RectTransform from, RectTransform to)
        {
            to.mAnchorMin = from.mAnchorMin; to.mAnchorMax = from.mAnchorMax; to.mPivot = from.mPivot;
            to.mSizeDelta = from.mSizeDelta; to.mAnchoredPosition = from.mAnchoredPosition;
            to.localScale = from.localScale; to.localRotation = from.localRotation;
        }

        private void DimensionsChanged()
        {
            if (Host.IsInScene(gameObject)) Host.SendDimensionsChanged(this);
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // The camera is ignored and the result is always true, where Unity returns false when
            // the screen point's ray misses the rectangle's plane.
            localPoint = rect.LocalToScreen().inverse.MultiplyPoint(screenPoint);
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector2 local;
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out local);
            Rect r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }

    public sealed class Camera : Behaviour
    {
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public sealed class Font : Object
    {
    }
}
