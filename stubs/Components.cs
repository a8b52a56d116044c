// Stand-ins for Unity's sound, light, particle, animation and navigation parts (UnityEngine,
// UnityEngine.AI): no sound, light or motion, they only keep what they are given.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float pitch = 1f, volume = 1f;
        public bool isPlaying { get; private set; }
        /// <summary>
        /// isPlaying stays true until Stop, even with no clip; in Unity it turns false once a
        /// non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }

    public class Light : Behaviour
    {
        public Color color;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class Animator : Behaviour
    {
        // Parameters and layer weights, made on first use so that a copy gets its own
        Dictionary<string, float> values;
        public Transform avatarRoot => transform;

        float get(string key) => values != null && values.TryGetValue(key, out float v) ? v : 0f;
        void set(string key, float v) => (values ??= new Dictionary<string, float>())[key] = v;
        public bool GetBool(string name) => get(name) != 0f;
        /// <summary>
        /// Any name is stored here; Unity warns and ignores a parameter its controller does not
        /// define.
        /// </summary>
        public void SetBool(string name, bool value) => set(name, value ? 1f : 0f);
        public float GetFloat(string name) => get(name);
        public void SetFloat(string name, float value) => set(name, value);
        public float GetLayerWeight(int layerIndex) => get("layer " + layerIndex);
        public void SetLayerWeight(int layerIndex, float weight) => set("layer " + layerIndex, weight);
    }

    public struct AnimatorStateInfo { }

    public class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour
    {
        public float speed, acceleration, angularSpeed, stoppingDistance;
    }
}
