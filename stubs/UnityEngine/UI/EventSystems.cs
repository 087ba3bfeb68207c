// Stand-in for UnityEngine.EventSystems (the engine is not available here): the current EventSystem and its
// selection (select/deselect messages), pointer event data and handler interfaces; no input module, no raycasts.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        /// <summary>
        /// There is no setter here; the engine's current can also be assigned, which makes that
        /// system the current one.
        /// </summary>
        public static EventSystem current { get { return systems.Count > 0 ? systems[0] : null; } }

        GameObject selected;
        bool selecting;
        public GameObject currentSelectedGameObject { get { return selected; } }

        protected virtual void OnEnable() { systems.Add(this); }
        protected virtual void OnDisable() { systems.Remove(this); }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selecting) { Debug.LogError("Attempting to select " + selected + "while already selecting an object."); return; }
            selecting = true;
            try
            {
                if (selected == this.selected) return;
                var data = new BaseEventData(this);
                GameObject old = this.selected;
                UiEvents.Execute<IDeselectHandler>(old, h => h.OnDeselect(data));
                this.selected = selected;
                UiEvents.Execute<ISelectHandler>(selected, h => h.OnSelect(data));
            }
            finally { selecting = false; }
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped, so this data carries nothing. The engine's
        /// BaseEventData keeps it and gives access to its selected object.
        /// </summary>
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }
        public InputButton button;
        public Vector2 position;
        public GameObject pointerEnter, pointerPress;
        public List<GameObject> hovered = new List<GameObject>();
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }
}

namespace UnityEngine.StandIn
{
    using UnityEngine.EventSystems;

    // What the engine's ExecuteEvents does: a message goes to every enabled component of one object that
    // implements the handler; exceptions in a handler are logged, not thrown.
    static class UiEvents
    {
        static List<T> Handlers<T>(GameObject g) where T : class
        {
            var l = new List<T>();
            if (g == null || !g.activeInHierarchy) return l;
            foreach (var h in g.GetComponents<T>()) if (!(h is Behaviour b) || b.isActiveAndEnabled) l.Add(h);
            return l;
        }
        internal static bool Execute<T>(GameObject g, Action<T> f) where T : class
        {
            var hs = Handlers<T>(g);
            foreach (var h in hs)
            {
                try { f(h); } catch (Exception e) { Engine.LogException(e); }
            }
            return hs.Count > 0;
        }
        // The object itself or its nearest ancestor that has a handler.
        internal static GameObject HandlerOf<T>(GameObject g) where T : class
        {
            for (Transform t = g == null ? null : g.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            return null;
        }
    }
}
