// Plain stand-ins where the Unity engine renders or plays (audio, particles, video, cameras,
// renderers, animators) and for TextMeshPro's 3D text and the post-processing stack's profile:
// written for this project, not their code. They keep the state that the game sets and reads, and
// run their clocks with the frames; nothing is drawn or heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency > 0 ? (float)samples / frequency : 0f; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public float pitch = 1f;
        bool playing;
        float startTime;

        public void Play()
        {
            playing = clip != null;
            startTime = Time.unscaledTime;
        }

        public void Stop() { playing = false; }

        // Sound runs in real time; a clip that does not loop ends after its length.
        public bool isPlaying
        {
            get { return playing && (loop || Time.unscaledTime - startTime < clip.length / Mathf.Max(0.01f, Mathf.Abs(pitch))); }
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public class ParticleSystem : Behaviour
    {
        public struct Particle
        {
            public Vector3 position;
            public Vector3 velocity;
            public float remainingLifetime;
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public int maxParticles { get { return ps.maxParticles; } set { ps.maxParticles = value; } }
            public float duration { get { return ps.duration; } set { ps.duration = value; } }
            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
        }

        // Every system plays when its object is enabled and emits 20 particles a second that live 1 s.
        const float Rate = 20f, Lifetime = 1f;
        int maxParticles = 100;
        float duration = 1f;
        bool loop = true;
        List<Particle> particles = new List<Particle>();
        bool emitting;
        float playTime, toEmit;
        static readonly System.Random spread = new System.Random(1);

        public MainModule main { get { return new MainModule(this); } }
        public bool isEmitting { get { return emitting; } }
        public bool isPlaying { get { return emitting || particles.Count > 0; } }
        public int particleCount { get { return particles.Count; } }

        public void Play()
        {
            if (!emitting)
                playTime = 0f;
            emitting = true;
        }

        /// <summary>
        /// The withChildren argument is ignored in this stub, so no child systems are stopped,
        /// unlike Unity.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            emitting = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear)
                particles.Clear();
        }

        public int GetParticles(Particle[] buffer)
        {
            int n = Mathf.Min(buffer.Length, particles.Count);
            particles.CopyTo(0, buffer, 0, n);
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles.Clear();
            for (int i = 0; i < size; i++)
                particles.Add(buffer[i]);
        }

        internal override void Send(string message)
        {
            if (message == "OnEnable")
                Play();
            else if (message == "OnDisable")
                Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            else if (message == "Update")
                Simulate(Time.deltaTime);
        }

        // Particles start at the system's origin with a small random speed, move, age and die.
        void Simulate(float dt)
        {
            if (emitting)
            {
                playTime += dt;
                if (!loop && playTime >= duration)
                    emitting = false;
                toEmit += Rate * dt;
                for (; toEmit >= 1f; toEmit -= 1f)
                {
                    if (particles.Count >= maxParticles)
                        continue;
                    var dir = new Vector3((float)spread.NextDouble() - 0.5f, (float)spread.NextDouble() - 0.5f, (float)spread.NextDouble() - 0.5f);
                    particles.Add(new Particle { velocity = dir, remainingLifetime = Lifetime });
                }
            }
            for (int i = particles.Count - 1; i >= 0; i--)
            {
                Particle p = particles[i];
                p.position += p.velocity * dt;
                p.remainingLifetime -= dt;
                if (p.remainingLifetime <= 0f)
                    particles.RemoveAt(i);
                else
                    particles[i] = p;
            }
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Texture mainTexture;

        public Material(string name) { this.name = name; }

        public void SetFloat(string property, float value) { floats[property] = value; }
        public float GetFloat(string property) { return floats.TryGetValue(property, out float v) ? v : 0f; }
    }

    public class Renderer : Component
    {
        Material[] mats = new Material[0];
        public Material[] materials { get { return mats; } set { mats = value; } }
        /// <summary>
        /// The getter returns the stored material itself in this stub, unlike Unity, where reading
        /// material makes and assigns a copy for this renderer.
        /// </summary>
        public Material material { get { return mats.Length > 0 ? mats[0] : null; } set { mats = new[] { value }; } }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public struct AnimatorStateInfo
    {
        public float normalizedTime;
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        float normalizedTime;

        /// <summary>
        /// Both the state hash and the layer are ignored in this stub, which only sets the time,
        /// unlike Unity, where Play switches to the named state on that layer.
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime) { this.normalizedTime = normalizedTime; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo { normalizedTime = normalizedTime }; }

        internal override void Send(string message)
        {
            // The time stops at 1 in this stub, unlike Unity, where a looping state's
            // normalizedTime keeps growing past 1, its whole part counting the loops.
            if (message == "Update")
                normalizedTime = Mathf.Min(1f, normalizedTime + Time.deltaTime * speed);
        }

        public static int StringToHash(string name)
        {
            uint h = 2166136261;
            foreach (char c in name)
                h = (h ^ c) * 16777619;
            return (int)h;
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> parameters = new Dictionary<string, float>();

        /// <summary>
        /// Any name is stored and true is returned in this stub, unlike Unity, which returns false
        /// for a parameter that the mixer does not expose.
        /// </summary>
        public bool SetFloat(string name, float value)
        {
            parameters[name] = value;
            return true;
        }

        public bool GetFloat(string name, out float value) { return parameters.TryGetValue(name, out value); }
    }
}

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public uint width { get; private set; }
        public uint height { get; private set; }
        public double length { get; private set; }

        public VideoClip(string name, uint width, uint height, double length)
        {
            this.name = name;
            this.width = width;
            this.height = height;
            this.length = length;
        }
    }

    public class VideoPlayer : Behaviour
    {
        public VideoClip clip;
        public RenderTexture targetTexture;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Preparation finishes at once in this stub, unlike Unity, where it runs asynchronously
        /// and isPrepared turns true later.
        /// </summary>
        public void Prepare() { isPrepared = clip != null; }
        /// <summary>
        /// Play does nothing here unless Prepare ran first, unlike Unity, which prepares an
        /// unprepared player itself and then plays.
        /// </summary>
        public void Play() { isPlaying = isPrepared; }

        public void Stop()
        {
            isPlaying = false;
            isPrepared = false;
        }
    }
}

namespace UnityEngine.UI
{
    public class RawImage : Behaviour
    {
        public Texture texture;
    }
}

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// SceneManager has no members in this stub, unlike Unity's, which loads and unloads scenes.
    /// </summary>
    public static class SceneManager { }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.Behaviour
    {
        public string text;
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}

namespace UnityEngine.PostProcessing
{
    public class BloomModel
    {
        public struct BloomSettings { public float intensity; }
        public struct Settings { public BloomSettings bloom; }
        public Settings settings;
    }

    public class ColorGradingModel
    {
        public struct BasicSettings { public float temperature; }
        public struct Settings { public BasicSettings basic; }
        public Settings settings;
    }

    public class DepthOfFieldModel
    {
        public struct Settings { public float focusDistance; }
        public Settings settings;
    }

    public class PostProcessingProfile
    {
        public BloomModel bloom = new BloomModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
    }

    public class PostProcessingBehaviour : Behaviour
    {
        public PostProcessingProfile profile = new PostProcessingProfile();
    }
}
