// Stand-in for the game engine's rendering, sound, particle and animation components: they hold
// and report the values the scripts set; nothing is drawn or heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Material : Object { }

    public class Sprite : Object { }

    public class AudioClip : Object
    {
        public float length;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class ParticleSystem : Component
    {
        public bool enableEmission = true;
        public float emissionRate;
        public bool isPlaying;

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    /// <summary>
    /// isPlaying follows Play, Pause and Stop; one-shots are counted with the last one's volume.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1.0f;
        public float pitch = 1.0f;
        public bool isPlaying;
        public bool is_paused;
        public int count_one_shots;
        public float volume_one_shot;

        public void Play()
        {
            isPlaying = true;
            is_paused = false;
        }

        public void Pause()
        {
            is_paused = isPlaying;
            isPlaying = false;
        }

        public void Stop()
        {
            isPlaying = false;
            is_paused = false;
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            count_one_shots++;
            volume_one_shot = volumeScale;
        }
    }

    public class Animator : Behaviour
    {
        public Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public void SetBool(string name, bool value) => bools[name] = value;
    }
}
