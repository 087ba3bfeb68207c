// Stand-in helper for the host program (the engine is not available here): plays the player's clicks, typing,
// choices and hovers on UI objects as the engine's event system would deliver them, and reads back UI state.
// Each action is the player's own code (Engine.PlayerCode); typing ends the edit with Return.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine.StandIn
{
    public static class UiDriver
    {
        static PointerEventData hover;

        static PointerEventData Pointer(PointerEventData.InputButton button)
        {
            return new PointerEventData(EventSystem.current) { button = button, position = Input.mousePosition };
        }
        static bool Live(GameObject g) { return g != null && g.activeInHierarchy; }
        // A message counts as handled unless it only reached a control that is not interactable.
        static bool Counts(object h) { return !(h is Selectable s) || (s.IsActive() && s.IsInteractable()); }

        static bool AsPlayer(Func<bool> f) { bool r = false; Engine.AsPlayer(() => r = f()); return r; }
        // Press and release on g: pointer-down to g or its nearest handling ancestor, which also moves the
        // selection; then a click to the click handler if it is the pressed object.
        public static bool Click(GameObject g) { return AsPlayer(() => Press(g, PointerEventData.InputButton.Left)); }
        public static bool RightClick(GameObject g) { return AsPlayer(() => Press(g, PointerEventData.InputButton.Right)); }
        static bool Press(GameObject g, PointerEventData.InputButton button)
        {
            if (!Live(g)) return false;
            var data = Pointer(button);
            bool handled = false;
            var es = EventSystem.current;
            if (es != null && UiEvents.HandlerOf<ISelectHandler>(g) != es.currentSelectedGameObject) es.SetSelectedGameObject(null);
            GameObject pressed = UiEvents.HandlerOf<IPointerDownHandler>(g);
            if (pressed != null) UiEvents.Execute<IPointerDownHandler>(pressed, h => { handled |= Counts(h); h.OnPointerDown(data); });
            if (pressed == null) pressed = UiEvents.HandlerOf<IPointerClickHandler>(g);
            data.pointerPress = pressed;
            UiEvents.Execute<IPointerUpHandler>(pressed, h => h.OnPointerUp(data));
            if (pressed != null && UiEvents.HandlerOf<IPointerClickHandler>(g) == pressed)
                UiEvents.Execute<IPointerClickHandler>(pressed, h => { handled |= Counts(h); h.OnPointerClick(data); });
            return handled;
        }

        // The edit ends with Return, as a player ends it.
        public static bool Type(GameObject g, string text) { return AsPlayer(() => TypeNow(g, text)); }
        static bool TypeNow(GameObject g, string text)
        {
            var f = Live(g) ? g.GetComponent<InputField>() : null;
            if (f == null || !f.IsActive() || !f.IsInteractable()) return false;
            Input.Press("return");
            Guard(() => f.Submit(text));
            return true;
        }

        public static bool Choose(GameObject g, int index) { return AsPlayer(() => ChooseNow(g, index)); }
        static bool ChooseNow(GameObject g, int index)
        {
            var d = Live(g) ? g.GetComponent<Dropdown>() : null;
            if (d == null || !d.IsActive() || !d.IsInteractable() || index < 0 || index >= d.options.Count) return false;
            Guard(() => d.value = index);
            return true;
        }

        public static bool Slide(GameObject g, float v) { return AsPlayer(() => SlideNow(g, v)); }
        static bool SlideNow(GameObject g, float v)
        {
            var s = Live(g) ? g.GetComponent<Slider>() : null;
            if (s == null || !s.IsActive() || !s.IsInteractable()) return false;
            Guard(() => s.value = v);
            return true;
        }

        // The pointer enters g (leaving what it was over before), or leaves it; enter and exit go to every
        // object between the hovered one and the common ancestor, as in the engine.
        public static bool Hover(GameObject g, bool enter) { return AsPlayer(() => HoverNow(g, enter)); }
        static bool HoverNow(GameObject g, bool enter)
        {
            if (hover == null) hover = Pointer(PointerEventData.InputButton.Left);
            hover.position = Input.mousePosition;
            if (enter) return Live(g) && MoveHover(g);
            if (hover.pointerEnter != null && hover.hovered.Contains(g)) return MoveHover(null);
            return Live(g) && UiEvents.Execute<IPointerExitHandler>(g, h => h.OnPointerExit(hover));
        }
        static bool MoveHover(GameObject target)
        {
            bool handled = false;
            GameObject old = hover.pointerEnter;
            if (old == target && target != null) return false;
            var targetChain = new List<GameObject>();
            for (Transform t = target == null ? null : target.transform; t != null; t = t.parent) targetChain.Add(t.gameObject);
            for (Transform t = old == null ? null : old.transform; t != null; t = t.parent)
            {
                if (targetChain.Contains(t.gameObject)) break;
                handled |= UiEvents.Execute<IPointerExitHandler>(t.gameObject, h => h.OnPointerExit(hover));
                hover.hovered.Remove(t.gameObject);
            }
            if (target == null) { foreach (var h in hover.hovered.ToArray()) if (h != null) handled |= UiEvents.Execute<IPointerExitHandler>(h, x => x.OnPointerExit(hover)); hover.hovered.Clear(); }
            hover.pointerEnter = target;
            foreach (var go in targetChain)
            {
                if (hover.hovered.Contains(go)) break;
                handled |= UiEvents.Execute<IPointerEnterHandler>(go, h => h.OnPointerEnter(hover));
                hover.hovered.Add(go);
            }
            return handled;
        }

        public static string Describe(GameObject g)
        {
            if (g == null) return "missing";
            if (!g.activeInHierarchy) return "inactive";
            var inv = CultureInfo.InvariantCulture;
            var f = g.GetComponent<InputField>(); if (f != null) return f.text;
            var d = g.GetComponent<Dropdown>(); if (d != null) return d.captionText != null ? d.captionText.text : d.value < d.options.Count ? d.options[d.value].text : "";
            var tg = g.GetComponent<Toggle>(); if (tg != null) return tg.isOn ? "on" : "off";
            var s = g.GetComponent<Slider>(); if (s != null) return s.value.ToString(inv);
            var t = g.GetComponent<Text>(); if (t != null) return t.text;
            var tmp = g.GetComponent<TMPro.TMP_Text>(); if (tmp != null) return tmp.text;
            var b = g.GetComponent<Button>();
            if (b != null)
            {
                var label = g.GetComponentInChildren<Text>();
                return (label != null ? label.text + " " : "") + (b.IsInteractable() ? "interactable" : "not interactable");
            }
            return "active";
        }

        // The engine's event system logs an exception thrown by a handler and goes on.
        static void Guard(Action a)
        {
            try { a(); } catch (Exception e) { Engine.LogException(e); }
        }
    }
}
