// Stand-in for the Unity engine: UI elements as data, UnityEvent with listeners that Instantiate
// re-targets, and the EventSystem's selection.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase
    {
        internal abstract UnityEventBase CloneFor(Dictionary<Object, Object> map);
    }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray())
            {
                if (call.Target is Object o && o == null) continue;
                call();
            }
        }

        // listeners on objects inside a copied hierarchy call the copies
        internal override UnityEventBase CloneFor(Dictionary<Object, Object> map)
        {
            var copy = new UnityEvent();
            foreach (UnityAction call in listeners)
            {
                if (call.Target is Object o && map.TryGetValue(o, out Object target))
                    copy.listeners.Add((UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, call.Method));
                else copy.listeners.Add(call);
            }
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            color = ((Graphic)source).color;
        }
    }

    public class Image : Graphic
    {
        /// <summary>
        /// A plain field with no clamping, unlike Unity, which clamps fillAmount into 0 to 1.
        /// </summary>
        public float fillAmount = 1f;
        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            fillAmount = ((Image)source).fillAmount;
        }
    }

    public class Text : Graphic
    {
        public string text = "";
        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            text = ((Text)source).text;
        }
    }

    /// <summary>
    /// Has no onClick event, unlike Unity's Button.
    /// </summary>
    public class Button : Behaviour { }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }
        internal override void OnAdded() => current = this;
        /// <summary>
        /// Only stores the object, whereas Unity also sends deselect and select events to the old
        /// and new selections.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
    }
}
