// Stand-in for the Unity engine: camera projection, and renderers, lights, projectors, materials and
// particle systems as plain data (nothing is drawn).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Camera projection is worked out from fieldOfView, the screen size and the transform, and the
    /// other classes only hold data that is copied between objects.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float[] layerCullDistances = new float[32];
        // Unity sets it only while a camera renders; nothing renders here
        public static Camera current => null;

        float TanHalf => (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
        float Aspect => (float)Screen.width / Screen.height;

        public Ray ScreenPointToRay(Vector3 position)
        {
            float x = (2f * position.x / Screen.width - 1f) * TanHalf * Aspect;
            float y = (2f * position.y / Screen.height - 1f) * TanHalf;
            // The ray starts at the camera's own position, whereas Unity's starts on the near clip
            // plane.
            return new Ray(transform.position, transform.rotation * new Vector3(x, y, 1f));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            if (Math.Abs(v.z) < 1e-6f) v.z = 1e-6f;
            float x = v.x / v.z / (TanHalf * Aspect), y = v.y / v.z / TanHalf;
            return new Vector3((x + 1f) / 2f * Screen.width, (y + 1f) / 2f * Screen.height, v.z);
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            fieldOfView = ((Camera)source).fieldOfView;
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Sprite : Object { }

    public class Renderer : Component
    {
        Material[] shared = { new Material() };
        /// <summary>
        /// Both getters return the shared objects themselves, so a change reaches every renderer
        /// using them, whereas Unity's material and materials getters return per-renderer copies.
        /// </summary>
        public Material material { get => shared.Length > 0 ? shared[0] : null; set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; } }
        public Material[] materials { get => (Material[])shared.Clone(); set => shared = (Material[])value.Clone(); }
        internal override void CopyFrom(Component source, Dictionary<Object, Object> map) => shared = (Material[])((Renderer)source).shared.Clone();
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            sprite = ((SpriteRenderer)source).sprite;
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f, range = 10f;
        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            base.CopyFrom(source, map);
            intensity = ((Light)source).intensity; range = ((Light)source).range;
        }
    }

    public class Projector : Behaviour { }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 velocity;
            public Color32 startColor;
            public Color32 color;
        }

        Particle[] particles = new Particle[0];
        public float time;
        public float emissionRate = 10f;
        public float playbackSpeed = 1f;
        internal bool isPlaying { get; private set; }
        public int particleCount => particles.Length;

        /// <summary>
        /// Play only sets the flag, and no particles are ever emitted, so particleCount changes
        /// only through SetParticles.
        /// </summary>
        public void Play() => isPlaying = true;
        public int GetParticles(Particle[] buffer)
        {
            int n = Math.Min(buffer.Length, particles.Length);
            Array.Copy(particles, buffer, n);
            return n;
        }
        public void SetParticles(Particle[] buffer, int size)
        {
            particles = new Particle[size];
            Array.Copy(buffer, particles, size);
        }

        internal override void CopyFrom(Component source, Dictionary<Object, Object> map)
        {
            var p = (ParticleSystem)source;
            particles = (Particle[])p.particles.Clone();
            time = p.time; emissionRate = p.emissionRate; playbackSpeed = p.playbackSpeed;
        }
    }
}

namespace UnityEngine.Rendering
{
    // the namespace is imported by the scripts; nothing of it is used
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.VFX
{
    // the namespace is imported by the scripts; nothing of it is used
    public class VisualEffect : Behaviour { }
}

namespace TMPro
{
    // the namespace is imported by the scripts; nothing of it is used
    public class TextMeshProUGUI : UnityEngine.Behaviour { }
}
