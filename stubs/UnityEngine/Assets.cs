// Stands in for Unity's asset and media types: Texture/Texture2D, Sprite, AudioClip, AudioSource,
// Material, TextAsset, ScriptableObject, ParticleSystem. State only: nothing is drawn or played.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public sealed class Sprite : Object
    {
        public Rect rect { get; }
        public Texture2D texture { get; }
        public float pixelsPerUnit { get; }
        /// <summary>
        /// Always centred on the origin, as for a centre pivot, whereas Unity's bounds follow the
        /// sprite's pivot. A 100x100 rect at 100 pixels per unit gives a size of 1x1.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));

        internal Sprite(string name, Texture2D texture, Rect rect, float pixelsPerUnit)
        {
            this.name = name; this.texture = texture; this.rect = rect; this.pixelsPerUnit = pixelsPerUnit;
        }

        /// <summary>A blank 100x100 sprite (missing art).</summary>
        internal static Sprite Blank(string name) => new Sprite(name, new Texture2D(100, 100) { name = name }, new Rect(0, 0, 100, 100), 100f);
    }

    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
        internal AudioClip(string name) { this.name = name; }
    }

    /// <summary>Plays nothing: a non-looping clip counts as playing for its length (0 for a blank clip).</summary>
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] bool m_Loop;
        bool playing;
        double startTime;

        public AudioClip clip { get => m_Clip; set => m_Clip = value; }
        public float volume { get => m_Volume; set => m_Volume = Mathf.Clamp01(value); }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public bool isPlaying => playing && clip != null && isActiveAndEnabled && (loop || Time.now < startTime + clip.length);
        public void Play() { playing = true; startTime = Time.now; }
        /// <summary>
        /// Pause is the same as Stop here, so a later Play times the clip from the start. Unity's
        /// Pause keeps the playback position for UnPause, which this stub does not have.
        /// </summary>
        public void Pause() => playing = false;
        public void Stop() => playing = false;
    }

    public sealed class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        internal Material(string name) { this.name = name; }
        public void SetFloat(string name, float value) => floats[name] = value;
    }

    public sealed class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes) { data = bytes ?? Array.Empty<byte>(); }
        public byte[] bytes => data;
        public string text
        {
            get
            {
                int skip = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(data, skip, data.Length - skip);
            }
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }

    /// <summary>Keeps its particles (state only); they age with Time and die at the end of their lifetime.</summary>
    public sealed class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public Vector3 velocity { get; set; }
            public float remainingLifetime { get; set; }
            public float startLifetime { get; set; }
        }

        readonly List<Particle> particles = new List<Particle>();
        double aged;

        /// <summary>
        /// Ageing only counts down lifetime. Positions never move by velocity, unlike Unity's
        /// simulation.
        /// </summary>
        void Age()
        {
            float dt = (float)(Time.now - aged);
            aged = Time.now;
            if (dt <= 0) return;
            for (int i = 0; i < particles.Count; i++) { var p = particles[i]; p.remainingLifetime -= dt; particles[i] = p; }
            particles.RemoveAll(p => p.remainingLifetime <= 0);
        }

        public int particleCount { get { Age(); return particles.Count; } }

        public void Emit(int count)
        {
            Age();
            // Unlike Unity's Emit, which uses the system's settings, each particle here gets a
            // fixed 5 s lifetime and zero velocity.
            for (int i = 0; i < count; i++)
                particles.Add(new Particle { position = transform.position, startLifetime = 5f, remainingLifetime = 5f });
        }

        public int GetParticles(Particle[] buffer)
        {
            Age();
            int n = Math.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles.Clear();
            for (int i = 0; i < size && i < buffer.Length; i++) if (buffer[i].remainingLifetime > 0) particles.Add(buffer[i]);
            aged = Time.now;
        }
    }
}
