// Stand-in for UnityEngine.Animator, AnimatorStateInfo, StateMachineBehaviour and ScriptableObject (the engine is not available here): parameters are stored; there are no clips or poses beyond the blends below. The controller is plain data the host defines per prefab (AddState/AddEvent): a default state and states entered by a trigger, a bool or a condition, each with a length, behaviours and animation events, and blends (a child's rotation by a float parameter); the animator runs it once per frame, before the scripts' Update.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            var o = (T)Activator.CreateInstance(typeof(T), true);
            o.Wake();
            return o;
        }
        internal ScriptableObject Copy()
        {
            var c = (ScriptableObject)MemberwiseClone();
            c.NewId();
            c.Wake();
            return c;
        }
        void Wake()
        {
            var m = Engine.FindMethod(GetType(), "Awake");
            if (m == null) return;
            try { m.Invoke(this, null); } catch (System.Reflection.TargetInvocationException e) { Engine.LogException(e.InnerException); }
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        internal int animatorId; // the animator this copy belongs to
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo
    {
        internal int nameHash, pathHash, tag;
        internal float normalized, len;
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == nameHash || h == pathHash; }
        public bool IsTag(string tag) { return Animator.StringToHash(tag) == this.tag; }
        public int tagHash { get { return tag; } }
        public float normalizedTime { get { return normalized; } }
        public float length { get { return len; } }
    }

    // One state of the host-defined controller.
    public class AnimatorState
    {
        public string name, tag = "";
        public string parameter;          // trigger (consumed on entry) or bool that enters the state
        public string from;               // null: entered from the default state as soon as parameter/condition hold;
                                          // "*": the same from any state; a state's name: entered when that state ends
        public Func<Animator, bool> condition; // extra test before entering (e.g. an int parameter at zero)
        public float length = 1f;         // seconds at speed 1
        public string speedParameter;     // float parameter multiplying the state's speed (as the engine's speed multiplier)
        public bool loop;                 // a looping state never ends by itself (the default state loops)
        internal bool isDefault;
        public StateMachineBehaviour[] behaviours = new StateMachineBehaviour[0];
        public List<AnimatorEvent> events = new List<AnimatorEvent>();
    }
    public class AnimatorEvent { public float time; public string method; }
    // A clip in its plainest form: a child's local rotation blended by a float parameter (rest * Euler(perUnit * value)).
    public class AnimatorBlend { public string parameter; public Transform target; public Quaternion rest; public Vector3 perUnit; }

    public class Animator : Behaviour, IEngineHooks
    {
        static readonly List<Animator> live = new List<Animator>();

        public float speed = 1f;
        Dictionary<int, float> floats = new Dictionary<int, float>();
        Dictionary<int, int> ints = new Dictionary<int, int>();
        Dictionary<int, bool> bools = new Dictionary<int, bool>();
        Dictionary<int, bool> triggers = new Dictionary<int, bool>();
        Dictionary<int, float> dampVelocity = new Dictionary<int, float>();

        List<AnimatorState> states = new List<AnimatorState>();
        int current = -1;          // index into states; -1 = not started yet
        float stateTime;           // seconds into the current state (after speed)
        List<int> firedEvents = new List<int>();
        List<AnimatorBlend> blends = new List<AnimatorBlend>();

        public static int StringToHash(string name) { var b = Encoding.UTF8.GetBytes(name ?? ""); return (int)Crc32.Compute(b, 0, b.Length); }

        // ---------- parameters ----------
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { floats[id] = value; }
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(StringToHash(name), value, dampTime, deltaTime); }
        public void SetFloat(int id, float value, float dampTime, float deltaTime)
        {
            dampVelocity.TryGetValue(id, out float v);
            floats[id] = Mathf.SmoothDamp(GetFloat(id), value, ref v, dampTime, float.PositiveInfinity, deltaTime);
            dampVelocity[id] = v;
        }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { return floats.TryGetValue(id, out var f) ? f : 0f; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { return ints.TryGetValue(id, out var i) ? i : 0; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { return (bools.TryGetValue(id, out var b) && b) || triggers.ContainsKey(id); }
        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { triggers[id] = true; }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { triggers.Remove(id); }

        // ---------- the controller the host defines ----------
        public AnimatorState AddState(string name, string parameter, float length, params StateMachineBehaviour[] behaviours)
        {
            var s = new AnimatorState { name = name, parameter = parameter, length = length, behaviours = behaviours ?? new StateMachineBehaviour[0] };
            s.isDefault = s.loop = DefaultIndex() < 0 && parameter == null; // the first state without a parameter
            states.Add(s);
            return s;
        }
        public void AddEvent(string state, float time, string method)
        {
            var s = states.Find(x => x.name == state);
            if (s == null) throw new ArgumentException("No state " + state);
            s.events.Add(new AnimatorEvent { time = time, method = method });
        }
        public void AddBlend(string parameter, Transform target, Vector3 perUnit)
        {
            blends.Add(new AnimatorBlend { parameter = parameter, target = target, rest = target.localRotation, perUnit = perUnit });
        }
        int DefaultIndex() { return states.FindIndex(s => s.isDefault); }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            OwnBehaviours();
            foreach (var s in states) foreach (var b in s.behaviours) if (b is T t) return t;
            return null;
        }
        // Each animator has its own copies of its states' behaviours, as the engine makes them.
        void OwnBehaviours()
        {
            var copies = new Dictionary<StateMachineBehaviour, StateMachineBehaviour>();
            foreach (var s in states)
                for (int i = 0; i < s.behaviours.Length; i++)
                {
                    var b = s.behaviours[i];
                    if (b == null || b.animatorId == GetInstanceID()) continue;
                    if (!copies.TryGetValue(b, out var c))
                    {
                        copies[b] = c = (StateMachineBehaviour)b.Copy();
                        c.animatorId = GetInstanceID();
                    }
                    s.behaviours[i] = c;
                }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (layerIndex != 0 || current < 0) return new AnimatorStateInfo();
            return Info(states[current]);
        }
        AnimatorStateInfo Info(AnimatorState s)
        {
            return new AnimatorStateInfo
            {
                nameHash = StringToHash(s.name), pathHash = StringToHash("Base Layer." + s.name), tag = StringToHash(s.tag ?? ""),
                normalized = s.length > 0 ? stateTime / s.length : 0f, len = s.length
            };
        }

        // ---------- running it ----------
        public void OnActivated()
        {
            OwnBehaviours();
            if (!live.Contains(this)) live.Add(this);
            Engine.BeforeUpdate -= TickAll; // Engine.Reset drops the subscription; this renews it
            Engine.BeforeUpdate += TickAll;
        }
        // The engine resets the state machine when the object is deactivated.
        public void OnDeactivated() { live.Remove(this); current = -1; stateTime = 0f; }

        static void TickAll()
        {
            foreach (var a in live.ToArray())
            {
                if (a.destroyed) { live.Remove(a); continue; }
                if (!a.enabled) continue;
                try { a.Tick(Time.deltaTime * a.speed); } catch (Exception e) { Engine.LogException(e); }
            }
        }

        bool CanEnter(AnimatorState s)
        {
            if (s.isDefault || !(s.from == "*" || (s.from == null && current == DefaultIndex()))) return false;
            if (s.parameter != null && !GetBool(s.parameter)) return false;
            return s.condition == null || s.condition(this);
        }
        AnimatorState NextFrom()
        {
            foreach (var s in states) if (CanEnter(s) && states[current] != s) return s;
            return null;
        }

        void Tick(float dt)
        {
            foreach (var b in blends) if (b.target != null) b.target.localRotation = b.rest * Quaternion.Euler(b.perUnit * GetFloat(b.parameter));
            if (states.Count == 0) return;
            OwnBehaviours();
            if (current < 0)
            {
                if (DefaultIndex() < 0) states.Insert(0, new AnimatorState { name = "", length = 0f, loop = true, isDefault = true });
                Enter(DefaultIndex());
            }
            var next = NextFrom();
            if (next != null) { Switch(next); return; }

            AnimatorState cur = states[current];
            float before = stateTime;
            stateTime += dt * (cur.speedParameter != null ? GetFloat(cur.speedParameter) : 1f);
            bool over = !cur.loop && stateTime >= cur.length;
            if (!over) FireEvents(cur, before, stateTime, false);
            else FireEvents(cur, before, cur.length, true);
            if (states[current] != cur) return; // an event switched state
            var info = Info(cur);
            foreach (var b in cur.behaviours) b?.OnStateUpdate(this, info, 0);
            if (over)
            {
                // After its length the state goes to a state entered from it, or back to the default state.
                var after = states.Find(s => !s.isDefault && s.from == cur.name && (s.parameter == null || GetBool(s.parameter)) && (s.condition == null || s.condition(this)));
                Switch(after ?? states[DefaultIndex()]);
            }
            else if (cur.loop && cur.length > 0 && stateTime >= cur.length)
            {
                stateTime %= cur.length;
                firedEvents.Clear();
            }
        }

        void FireEvents(AnimatorState s, float from, float to, bool inclusive)
        {
            for (int i = 0; i < s.events.Count; i++)
            {
                float t = s.events[i].time;
                if (firedEvents.Contains(i) || t < from || t > to || (t == to && !inclusive)) continue;
                firedEvents.Add(i);
                gameObject.SendMessage(s.events[i].method, SendMessageOptions.RequireReceiver);
            }
        }

        void Switch(AnimatorState next)
        {
            Exit();
            if (next.parameter != null) triggers.Remove(StringToHash(next.parameter));
            Enter(states.IndexOf(next));
        }
        void Enter(int index)
        {
            current = index; stateTime = 0f; firedEvents.Clear();
            var s = states[index];
            var info = Info(s);
            foreach (var b in s.behaviours) b?.OnStateEnter(this, info, 0);
        }
        void Exit()
        {
            var s = states[current];
            var info = Info(s);
            foreach (var b in s.behaviours) b?.OnStateExit(this, info, 0);
        }
    }
}
