// Stand-in for UnityEngine.ParticleSystem (the engine is not available here): it keeps its settings and its play/stop state; particles exist only as counts from Emit, each living startLifetime; emission over time, movement and drawing are not simulated.
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }

    public class ParticleSystem : Component, IEngineHooks
    {
        public struct MinMaxCurve
        {
            public ParticleSystemCurveMode mode;
            public float constantMin, constantMax;
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; }
            public float constant { get { return constantMax; } set { constantMax = value; } }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MinMaxGradient
        {
            public Color color;
            public MinMaxGradient(Color color) { this.color = color; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        // Settings the modules read and write.
        float duration = 5f, rateMultiplier = 10f;
        bool loop = true, playOnAwake = true, emissionEnabled = true;
        MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, rotX = 0f, rotY = 0f, rotZ = 0f;
        MinMaxGradient startColor = Color.white;
        ParticleSystemSimulationSpace space;
        // State.
        bool playing, paused;
        float playStart;
        List<float> deaths = new List<float>(); // time at which each emitted particle dies

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get { return ps.duration; } set { ps.duration = value; } }
            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
            public bool playOnAwake { get { return ps.playOnAwake; } set { ps.playOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
            public float startLifetimeMultiplier { get { return ps.startLifetime.constantMax; } set { ps.startLifetime = value; } } // a constant curve's multiplier is its value
            public MinMaxCurve startSpeed { get { return ps.startSpeed; } set { ps.startSpeed = value; } }
            public MinMaxCurve startSize { get { return ps.startSize; } set { ps.startSize = value; } }
            public MinMaxCurve startRotationX { get { return ps.rotX; } set { ps.rotX = value; } }
            public MinMaxCurve startRotationY { get { return ps.rotY; } set { ps.rotY = value; } }
            public MinMaxCurve startRotationZ { get { return ps.rotZ; } set { ps.rotZ = value; } }
            public MinMaxGradient startColor { get { return ps.startColor; } set { ps.startColor = value; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return ps.space; } set { ps.space = value; } }
        }
        public struct EmissionModule
        {
            readonly ParticleSystem ps;
            internal EmissionModule(ParticleSystem ps) { this.ps = ps; }
            public bool enabled { get { return ps.emissionEnabled; } set { ps.emissionEnabled = value; } }
            public float rateOverTimeMultiplier { get { return ps.rateMultiplier; } set { ps.rateMultiplier = value; } }
            public MinMaxCurve rateOverTime { get { return ps.rateMultiplier; } set { ps.rateMultiplier = value.constant; } }
        }
        public MainModule main { get { return new MainModule(this); } }
        public EmissionModule emission { get { return new EmissionModule(this); } }

        /// <summary>
        /// Only constantMax is read, so a TwoConstants or curve lifetime gives every particle the
        /// same, maximum, lifetime. The engine picks each particle's lifetime from the range or
        /// curve.
        /// </summary>
        float Lifetime { get { return startLifetime.constantMax; } }
        ParticleSystem[] WithChildren(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (var p in WithChildren(withChildren))
            {
                if (p.paused) { p.paused = false; continue; }
                if (!p.playing) { p.playing = true; p.playStart = Time.time; }
            }
        }
        public void Stop() { Stop(true); }
        public void Stop(bool withChildren) { foreach (var p in WithChildren(withChildren)) { p.playing = false; p.paused = false; } }
        public void Pause() { Pause(true); }
        public void Pause(bool withChildren) { foreach (var p in WithChildren(withChildren)) if (p.isPlaying) p.paused = true; }
        public void Clear() { Clear(true); }
        public void Clear(bool withChildren) { foreach (var p in WithChildren(withChildren)) p.deaths.Clear(); }
        public void Emit(int count) { for (int i = 0; i < count; i++) deaths.Add(Time.time + Lifetime); }

        // A system that does not loop plays for its duration, then until its last particle is gone.
        public bool isPlaying { get { return playing && !paused && (loop || Time.time < playStart + duration || particleCount > 0); } }
        public bool isPaused { get { return paused; } }
        public bool isStopped { get { return !isPlaying && !paused && particleCount == 0; } }
        /// <summary>
        /// Death times are absolute, so time spent paused still ages particles. On resume,
        /// particles that are past due vanish at once. The duration check in isPlaying also counts
        /// paused time. The engine freezes the simulation while paused.
        /// </summary>
        public int particleCount { get { if (!paused) deaths.RemoveAll(d => d <= Time.time); return deaths.Count; } }

        public void OnActivated() { if (playOnAwake && !playing) { playing = true; playStart = Time.time; } }
        public void OnDeactivated() { playing = false; paused = false; deaths.Clear(); }
    }
}
