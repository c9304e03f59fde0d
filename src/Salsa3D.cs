using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace CrazyMinnow.SALSA
{
    /// <summary>
    /// Unlike Salsa2D, no SkinnedMeshRenderer is required; the weights are only written when one is
    /// assigned.
    /// </summary>
    [AddComponentMenu("Crazy Minnow Studio/Salsa3D")]
    [RequireComponent (typeof(AudioSource))]
    public class Salsa3D : MonoBehaviour
    {
        public static Salsa3D instance;
        public SkinnedMeshRenderer skinnedMeshRenderer; // Body mesh which houses lipsync blendshapes
        public SkinnedMeshRenderer prevSkinnedMeshRenderer;
        public bool getSkndMshRndr = false;
        public AudioSource audioSrc;                // An AudioSource component
        public AudioClip audioClip;                 // An audio track you want to use to test
        public string[] blendShapes;                // Blendshapes for lip-sync
        public int saySmallIndex = 0;               // Index of small blendshape
        public int sayMediumIndex;                  // Index of medium blendshape
        public int sayLargeIndex;                   // Index of large blendshape
        [Range(0.0001f, 0.012f)]
        public float saySmallTrigger = 0.002f;      // Small talk threshold
        [Range(0.0001f, 0.012f)]
        public float sayMediumTrigger = 0.004f;     // Medium talk threshold
        [Range(0.0001f, 0.012f)]
        public float sayLargeTrigger = 0.006f;      // Large talk threshold
        [Range(0.01f, 1f)]
        public float audioUpdateDelay = 0.08f;      // FIDELITY - How frequently to check average volume
        /// <summary>
        /// Weight change per frame, not per second, so the mouth moves faster at higher frame
        /// rates.
        /// </summary>
        [Range(0f, 100f)]
        public float blendSpeed = 10f;              // Speed of tweening
        [Range(0f, 100f)]
        public float rangeOfMotion = 100f;               // Amount in scale (0-100)
        public bool isTalking = false;
        public bool prevIsTalking = false;
        public bool broadcast = false;
        public bool expandBroadcast = false;
        public GameObject[] broadcastReceivers;
        public int broadcastReceiversCount = 1;
        public bool propagateToChildren = false;
        public bool debug = false;
        public float average = 0f;
        public string say;
        public int sayIndex = 0;
        private int sampleSize = 64;                // This is the buffer of samples to take
        [Range(0.3f, 1f)]
        public float slowTime = 1f;                 // Allows for slowing the clip down for visual inspection within the editor
        float[] sample;                             // Hold the samples for the average
        public SalsaBlendAmounts sayAmount = new SalsaBlendAmounts();

        float saySmallValue;                           // Tweening value for smooth movement
        float sayMediumValue;
        float sayLargeValue;

        // for polling tracking
        AudioClip prevClip;

        // ============================================================ Unity Methods

        void Reset()
        {
            // Reset runs when the component is added or reset in the editor, filling in a renderer
            // found on the same object.
            if (!skinnedMeshRenderer) skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
        }

        void Awake()
        {
            instance = this;
            if (!audioSrc) audioSrc = GetComponent<AudioSource>();
            // for polling tracking
            prevClip = audioClip;
            prevIsTalking = isTalking;

            // If an AudioSource component and a clip is supplied,
            // set the clip and play if play on awake is true in audiosource
            if (audioSrc != null && audioClip != null)
            {
                audioSrc.clip = audioClip;
                // Play the audio source
                if (audioSrc.playOnAwake) audioSrc.Play();
            }

            StartCoroutine(UpdateSample());
        } // End Awake

        void Update()
        {
            // this is the polling method to watch for talk status and if audioclip was changed - broadcast, if on, and update internal status while updating
            if (prevClip != audioClip && audioSrc != null)
            {
                audioSrc.clip = audioClip;
                prevClip = audioClip;
            }
            if (prevIsTalking != isTalking)
            {
                prevIsTalking = isTalking;
                if (broadcast) TalkStatusChanged();
            }

            // YES - This must be set each frame - Capture average changes and apply to open-close mouth
            if (average < saySmallTrigger)
            {
                say = "Rest";
                sayIndex = 0;
                // In each band only the matching shape rises; the others fall, so at most one
                // shape ends at full weight. Example: speed 10 from 0 reaches 100 in 10 frames.
                saySmallValue = SalsaUtility.LerpRangeOfMotion(saySmallValue, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                sayMediumValue = SalsaUtility.LerpRangeOfMotion(sayMediumValue, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                sayLargeValue = SalsaUtility.LerpRangeOfMotion(sayLargeValue, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
            }
            else if (average < sayMediumTrigger)
            {
                say = "Small";
                sayIndex = 1;
                saySmallValue = SalsaUtility.LerpRangeOfMotion(saySmallValue, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                sayMediumValue = SalsaUtility.LerpRangeOfMotion(sayMediumValue, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                sayLargeValue = SalsaUtility.LerpRangeOfMotion(sayLargeValue, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
            }
            else if (average < sayLargeTrigger)
            {
                say = "Medium";
                sayIndex = 2;
                saySmallValue = SalsaUtility.LerpRangeOfMotion(saySmallValue, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                sayMediumValue = SalsaUtility.LerpRangeOfMotion(sayMediumValue, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                sayLargeValue = SalsaUtility.LerpRangeOfMotion(sayLargeValue, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
            }
            else
            {
                say = "Large";
                sayIndex = 3;
                saySmallValue = SalsaUtility.LerpRangeOfMotion(saySmallValue, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                sayMediumValue = SalsaUtility.LerpRangeOfMotion(sayMediumValue, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                sayLargeValue = SalsaUtility.LerpRangeOfMotion(sayLargeValue, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
            } // End if then Else If (strings used for debug)

            // apply the amounts to the struct
            sayAmount.saySmall = saySmallValue;
            sayAmount.sayMedium = sayMediumValue;
            sayAmount.sayLarge = sayLargeValue;

            if (skinnedMeshRenderer)
            {
                // set blendshapes by index
                skinnedMeshRenderer.SetBlendShapeWeight(saySmallIndex, sayAmount.saySmall);
                skinnedMeshRenderer.SetBlendShapeWeight(sayMediumIndex, sayAmount.sayMedium);
                skinnedMeshRenderer.SetBlendShapeWeight(sayLargeIndex, sayAmount.sayLarge);
            }

            if (audioSrc)
            {
                if (audioSrc.isPlaying) isTalking = true;
                else isTalking = false;
            }

            // Make it so you can slow down the audio
            if (audioSrc)
            {
                if (debug)
                {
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
            } // end if else
        } // End Update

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
                // Only grows the stored count to the array length; it never shrinks it.
                if (broadcastReceivers.Length > broadcastReceiversCount) broadcastReceiversCount = broadcastReceivers.Length;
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
        /// Only refreshes average; Update picks the shape each frame from it.
        /// </summary>
        IEnumerator UpdateSample()
        {
            while (true)
            {
                float samples = 0f;
                average = 0f;
                sample = new float[sampleSize];

                // Fill samples array with audio data from above getSpectrumData for left channel
                if (audioSrc) audioSrc.GetSpectrumData(sample, 0, FFTWindow.Blackman);

                // Loop through sample array and add all values and get combined average
                for (int ndx = 0; ndx < sample.Length; ndx++)
                {
                    samples += sample[ndx];
                }

                // Overall average
                average = samples / sampleSize;

                // FIDELITY - defines how often sample code is run
                yield return new WaitForSeconds(audioUpdateDelay);
            }
        } // End UpdateSample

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
                Gizmos.DrawCube(transform.position + new Vector3(average * 100 / 2, 2.025f, 0), new Vector3(average * 100, 0.1f, 0.001f));
            }
        } // End OnDrawGizmos

        /// <summary>
        /// Store blendshapes for lip-sync.
        /// </summary>
        public void GetBlendShapes()
        {
            if (skinnedMeshRenderer)
            {
                // Lists blendshape names in mesh index order, so each position matches a
                // SetBlendShapeWeight index.
                blendShapes = new string[skinnedMeshRenderer.sharedMesh.blendShapeCount];
                for (int ndx = 0; ndx < blendShapes.Length; ndx++)
                {
                    blendShapes[ndx] = skinnedMeshRenderer.sharedMesh.GetBlendShapeName(ndx);
                }//end for loop
            } // end skinnedMeshRenderer
        } // End GetBlendShapes

        /// <summary>
        /// Auto-magically links up the mouth with the lip-sync.
        /// </summary>
        public void AutoLinkMouth()
        {
            if (skinnedMeshRenderer)
            {
                // An existing list is kept, so call GetBlendShapes first after switching meshes.
                if (blendShapes == null) GetBlendShapes();
                for (int ndx = 0; ndx < blendShapes.Length; ndx++)
                {
                    // Names shorter than four characters cannot match a prefix and are skipped.
                    if (blendShapes[ndx].Length >= 4)
                    {
                        // Case-insensitive prefix match; if several names share a prefix, the last
                        // one wins. Unmatched indices keep their old values.
                        if (blendShapes[ndx].ToLower().Substring(0, 4) == "says")
                        {
                            saySmallIndex = ndx;
                        }
                        if (blendShapes[ndx].ToLower().Substring(0, 4) == "saym")
                        {
                            sayMediumIndex = ndx;
                        }
                        if (blendShapes[ndx].ToLower().Substring(0, 4) == "sayl")
                        {
                            sayLargeIndex = ndx;
                        }
                    }
                }//end for loop
            } // end skinnedMeshRenderer
        } // End AutoLinkMouth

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
        public void SetAudioClip (AudioClip audioClip)
        {
            this.audioClip = audioClip;
            if (audioSrc) audioSrc.clip = audioClip;
        } // End SetAudioClip

        /// <summary>
        /// Set the range of motion in scale.
        /// </summary>
        public void SetRangeOfMotion(float amount)
        {
            // Out-of-range amounts are ignored, leaving the current value unchanged.
            if (amount >= 0f && amount <= 100f) rangeOfMotion = amount;
        } // End SetRangeOfMotion
    } // End Salsa3D Class
}// End Namespace
