// Stand-in for the Unity engine's audio, which can't play here: a played clip counts as playing until
// clip.length seconds of game time have passed.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        private bool playing;
        private float startTime;

        public bool isPlaying { get { return playing && clip != null && Time.time - startTime < clip.length; } }

        public void Play()
        {
            playing = true;
            startTime = Time.time;
        }

        public void Stop()
        {
            playing = false;
        }
    }
}
