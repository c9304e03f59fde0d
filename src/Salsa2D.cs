using UnityEngine;
using System.Collections;

namespace CrazyMinnow.SALSA
{
    /// <summary>
    /// GetComponent in Awake and Update relies on these two components being present on the same
    /// object.
    /// </summary>
    [RequireComponent(typeof(AudioSource))]
    [RequireComponent(typeof(SpriteRenderer))]
    [AddComponentMenu("Crazy Minnow Studio/Salsa2D")]
    public class Salsa2D : MonoBehaviour
    {
        public static Salsa2D instance;
        public SpriteRenderer spriteRenderer;
        public AudioSource audioSrc;                // An AudioSource component
        public AudioClip audioClip;                 // An audio track you want to use to test
        public Sprite sayRestSprite;
        public Sprite saySmallSprite;
        public Sprite sayMediumSprite;
        public Sprite sayLargeSprite;
        [Range(0.0001f, 0.012f)]
        public float saySmallTrigger = 0.0002f;     // Small talk threshold
        [Range(0.0001f, 0.012f)]
        public float sayMediumTrigger = 0.0005f;    // Medium talk threshold
        [Range(0.0001f, 0.012f)]
        public float sayLargeTrigger = 0.001f;      // Large talk threshold
        public int mouthLayer = 3;                  // Layer order of mouth shape
        [Range(0.1f, 1f)]
        public float audioUpdateDelay = 0.08f;      // FIDELITY - How frequently to check average volume
        public bool isTalking = false;
        public bool broadcast = false;
        public bool expandBroadcast = false;
        public GameObject[] broadcastReceivers;
        public int broadcastReceiversCount = 1;
        public bool propagateToChildren = false;
        public bool debug = false;
        public float average = 0f;
        public string say;
        public int sayIndex = 0;
        /// <summary>
        /// Divisor for the average; GetSpectrumData needs a power of two between 64 and 8192.
        /// </summary>
        private int sampleSize = 64;                // This is the buffer of samples to take
        [Range(0.3f, 1f)]
        public float slowTime = 1f;                 // Allows for slowing the clip down for visual inspection within the editor
        float[] sample;                             // Hold the samples for the average

        float currentRestValue;
        float currentSmallValue = 0f;                  // Tweening value for smooth movement
        float currentMediumValue = 0f;
        float currentBigValue = 0f;

        // polling tracking for audio clip and isTalking
        AudioClip prevClip;
        /// <summary>
        /// Last isTalking seen by Update; a difference fires one broadcast and then takes the new
        /// value.
        /// </summary>
        public bool prevIsTalking;

        // ============================================================ Unity Methods

        void Awake()
        {
            // Each Awake overwrites this static, so with several talkers it holds the last one
            // awakened.
            instance = this;
            if (!audioSrc) audioSrc = GetComponent<AudioSource>();
            // for polling tracking
            prevClip = audioClip;
            prevIsTalking = isTalking;
            if (!spriteRenderer) spriteRenderer = GetComponent<SpriteRenderer>();

            // If an AudioSource component and a clip is supplied,
            // set the clip and play if play on awake is true in audiosource
            if (audioSrc != null && audioClip != null)
            {
                audioSrc.clip = audioClip;
                // Play the audio source
                if (audioSrc.playOnAwake) audioSrc.Play();
            }

            // Sampling runs for the life of the object; the loop never exits on its own.
            StartCoroutine(UpdateSample());
        } // End Awake

        void Update()
        {
            if (!audioSrc) audioSrc = GetComponent<AudioSource>();
            if (!spriteRenderer) spriteRenderer = GetComponent<SpriteRenderer>();
            // this is the polling method to watch for play status and if audioclip was changed - broadcast, if on, and update internal status while updating
            if (prevClip != audioClip)
            {
                // Changing audioClip in the inspector only reassigns the source clip; it does not
                // start playback.
                audioSrc.clip = audioClip;
                prevClip = audioClip;
            }
            // This check runs before isTalking is refreshed below, so a start or stop is broadcast
            // one frame after the source changes state.
            if (prevIsTalking != isTalking)
            {
                prevIsTalking = isTalking;
                if (broadcast) TalkStatusChanged();
            }

            if (audioSrc)
            {
                if (audioSrc.isPlaying) isTalking = true;
                else isTalking = false;

                if (debug)
                {
                    // timeScale is global, so debug on any one instance slows the whole game.
                    Time.timeScale = slowTime;
                    audioSrc.pitch = slowTime;
                }
                else
                {
                    // Only a slow-down left by debug is undone; a game's own time scale stays.
                    if (slowTime != 1f) Time.timeScale = 1f;
                    slowTime = 1f;
                    audioSrc.pitch = 1f;
                }
            } // end if audiosource assigned
        } // end Update

        /// <summary>
        /// Sends Salsa_OnTalkStatusChanged with a SalsaStatus to each receiver; receivers without
        /// that method are skipped silently.
        /// </summary>
        private void TalkStatusChanged()
        {
            // wrap data into class for SendMessage dispatch
            SalsaStatus data = new SalsaStatus();
            data.instance = this;
            data.talkerName = name;
            data.isTalking = isTalking;
            if (audioSrc && audioSrc.clip) data.clipName = audioSrc.clip.name;

            // if broadcast is enabled, notify listeners
            if (broadcastReceivers.Length > 0)
            {
                // BroadcastMessage also reaches every child of a receiver; SendMessage reaches
                // only the receiver object itself.
                if (propagateToChildren)
                {
                    for (int ndx = 0; ndx < broadcastReceivers.Length; ndx++)
                    {
                        broadcastReceivers[ndx].BroadcastMessage("Salsa_OnTalkStatusChanged", data, SendMessageOptions.DontRequireReceiver);
                    }
                }
                else
                {
                    for (int ndx = 0; ndx < broadcastReceivers.Length; ndx++)
                    {
                        broadcastReceivers[ndx].SendMessage("Salsa_OnTalkStatusChanged", data, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }

        /// <summary>
        /// Thresholds must ascend, small &lt; medium &lt; large, or the middle bands can never be
        /// chosen. Example with the defaults: 0.0003 picks Small, 0.0012 picks Large.
        /// </summary>
        private void UpdateShape()
        {
            say = "";
            if (average < saySmallTrigger)
            {
                say = "Rest";
                sayIndex = 0;
                spriteRenderer.sprite = sayRestSprite;
            }
            else if (average < sayMediumTrigger)
            {
                say = "Small";
                sayIndex = 1;
                spriteRenderer.sprite = saySmallSprite;
            }
            else if (average < sayLargeTrigger)
            {
                say = "Medium";
                sayIndex = 2;
                spriteRenderer.sprite = sayMediumSprite;
            }
            else
            {
                say = "Large";
                sayIndex = 3;
                spriteRenderer.sprite = sayLargeSprite;
            }
        } // End UpdateShape

        /// <summary>
        /// Samples loudness every audioUpdateDelay seconds; the shape is picked after the wait, so
        /// it lags the sample by one interval.
        /// </summary>
        IEnumerator UpdateSample()
        {
            while (true)
            {
                float samples = 0f;
                average = 0f;
                // A new buffer each pass keeps the sum at zero when there is no audio source.
                sample = new float[sampleSize];

                // Fill samples array with audio data from above getSpectrumData for left channel
                if (audioSrc) audioSrc.GetSpectrumData(sample, 0, FFTWindow.Blackman);

                // Loop through sample array and add all values and get combined average
                for (int ndx = 0; ndx < sample.Length; ndx++)
                {
                    // Average of 64 spectrum bins for channel 0. Example: a bin total of 0.064
                    // gives 0.001, which reaches the default large threshold.
                    samples += sample[ndx];
                }

                // Overall average
                average = samples / sampleSize;

                // FIDELITY - defines how often sample code is run
                yield return new WaitForSeconds(audioUpdateDelay);
                // Call the update display mouth
                UpdateShape();
            }
        } // End UpdateSample

        /// <summary>
        /// Keeps each tween value between 0 and 100.
        /// </summary>
        void ClampValues()
        {
           currentRestValue = Mathf.Clamp(currentRestValue, 0f, 100f);
           currentSmallValue = Mathf.Clamp(currentSmallValue, 0f, 100f);
           currentMediumValue = Mathf.Clamp(currentMediumValue, 0f, 100f);
           currentBigValue = Mathf.Clamp(currentBigValue, 0f, 100f);
        }

        void OnDrawGizmos()
        {
            if (debug && average < saySmallTrigger)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawCube(transform.position + new Vector3(-0.25f, 2.025f, 0), new Vector3(-0.5f, 0.1f, 0.001f));
            }
            else if (debug)
            {
                Gizmos.color = Color.green;
                // Bar width scales with average: 0.01 draws a 1-unit bar, centered half a width to
                // the right.
                Gizmos.DrawCube(transform.position + new Vector3(average * 100 / 2, 2.025f, 0), new Vector3(average * 100, 0.1f, 0.001f));
            }
        } // End OnDrawGizmos

        /// <summary>
        /// Play Audio Clip assigned.
        /// </summary>
        public void Play()
        {
            if (audioSrc) audioSrc.Play();
        } // End Play

        /// <summary>
        /// Pause Audio Clip assigned.
        /// </summary>
        public void Pause()
        {
            if (audioSrc) audioSrc.Pause();
        } // End Pause

        /// <summary>
        /// Stop Audio Clip assigned.
        /// </summary>
        public void Stop()
        {
            if (audioSrc) audioSrc.Stop();
        } // End Stop

        /// <summary>
        /// Set the AudioClip for the Salsa assigned AudioSource component.
        /// </summary>
        public void SetAudioClip(AudioClip audioClip)
        {
            this.audioClip = audioClip;
            if (audioSrc) audioSrc.clip = audioClip;
        } // End SetAudioClip

        /// <summary>
        /// Set the Layer Order for the Sprite Renderer component (Lip-Sync Layer).
        /// </summary>
        public void SetOrderInLayer(int order)
        {
            mouthLayer = order;
            SpriteRenderer sr = GetComponent<SpriteRenderer>();
            // Reads the renderer again instead of the cached field, so the order applies to this
            // object's own SpriteRenderer.
            sr.sortingOrder = order;
        } // End SetOrderInLayer
    } // End Salsa2D Class
}// End Namespace
