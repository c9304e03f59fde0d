// Plain stand-in for the Unity engine: not Unity, only what this project's scripts, example and tests call.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Interleaved samples, as a host's import makes them.
    /// </summary>
    public class AudioClip : Object
    {
        float[] data;
        int channels;
        internal int frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.data = new float[lengthSamples * channels];
            clip.channels = channels;
            clip.frequency = frequency;
            return clip;
        }

        /// <summary>
        /// Copies interleaved data in from the sample frame offsetSamples on.
        /// </summary>
        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, this.data, start, Math.Min(data.Length, this.data.Length - start));
            return true;
        }

        /// <summary>
        /// Seconds.
        /// </summary>
        public float length
        {
            get { return data.Length / channels / (float)frequency; }
        }

        internal int samples
        {
            get { return data.Length / channels; }
        }

        internal float Sample(int frame, int channel)
        {
            return data[frame * channels + channel];
        }
    } // End AudioClip

    /// <summary>
    /// Plays a clip in step with SceneLoop.Frame, at pitch times real speed.
    /// </summary>
    public class AudioSource : Behaviour
    {
        bool paused;

        public AudioClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public float pitch { get; set; } = 1f;
        public float time { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Resumes after Pause, else starts at 0.
        /// </summary>
        public void Play()
        {
            if (!paused)
            {
                time = 0f;
            }
            paused = false;
            isPlaying = clip;
        }

        public void Pause()
        {
            if (isPlaying)
            {
                paused = true;
                isPlaying = false;
            }
        }

        /// <summary>
        /// Stops and rewinds.
        /// </summary>
        public void Stop()
        {
            paused = false;
            isPlaying = false;
            time = 0f;
        }

        internal void Advance(float delta)
        {
            if (isPlaying)
            {
                time += delta * pitch;
                if (!clip || time >= clip.length)
                {
                    Stop();
                }
            }
        }

        /// <summary>
        /// With N = samples.Length: the channel's last 2N samples before the playback position
        /// (zeros where there are none or nothing plays), Blackman windowed; samples[k] is
        /// |DFT(k)| / N.
        /// </summary>
        public void GetSpectrumData(float[] samples, int channel, FFTWindow window)
        {
            int n = samples.Length;
            int width = 2 * n;
            float[] frame = new float[width];
            if (isPlaying && clip)
            {
                int end = (int)(time * clip.frequency);
                for (int i = 0; i < width; i++)
                {
                    int index = end - width + i;
                    if (index >= 0 && index < clip.samples)
                    {
                        double blackman = 0.42 - 0.5 * Math.Cos(2 * Math.PI * i / (width - 1)) + 0.08 * Math.Cos(4 * Math.PI * i / (width - 1));
                        frame[i] = (float)(clip.Sample(index, channel) * blackman);
                    }
                }
            }
            for (int k = 0; k < n; k++)
            {
                double real = 0;
                double imaginary = 0;
                for (int i = 0; i < width; i++)
                {
                    double angle = 2 * Math.PI * k * i / width;
                    real += frame[i] * Math.Cos(angle);
                    imaginary -= frame[i] * Math.Sin(angle);
                }
                samples[k] = (float)(Math.Sqrt(real * real + imaginary * imaginary) / n);
            }
        }
    } // End AudioSource
}
