using System;
using System.Collections.Generic;
using System.Linq;
using CrazyMinnow.SALSA;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace CrazyMinnow.SALSA.Tests
{
    /// <summary>
    /// Receives the scripts' broadcasts, as a user's listener script would.
    /// </summary>
    public class Listener : MonoBehaviour
    {
        public List<object> received = new List<object>();

        void Salsa_OnTalkStatusChanged(SalsaStatus status)
        {
            received.Add(status);
        }

        void RandomEyes_OnLookStatusChanged(RandomEyesLookStatus status)
        {
            received.Add(status);
        }

        void RandomEyes_OnCustomShapeChanged(RandomEyesCustomShapeStatus status)
        {
            received.Add(status);
        }
    }

    /// <summary>
    /// Each test starts from an empty scene with a fixed random seed and builds its own.
    /// </summary>
    public abstract class SceneTest
    {
        protected static readonly string[] HeadShapes = { "saySmall", "sayMedium", "sayLarge", "lookUp", "lookDown", "lookLeft", "lookRight", "blink", "browsUp", "smile" };

        protected SceneTest()
        {
            SceneLoop.Clear();
            UnityEngine.Random.InitState(7);
        }

        protected static void Run(float seconds)
        {
            for (int frame = 0; frame < Math.Round(seconds * 60); frame++)
            {
                SceneLoop.Frame(1f / 60f);
            }
        }

        /// <summary>
        /// A GameObject with a SkinnedMeshRenderer whose mesh has the named blendshapes.
        /// </summary>
        protected static SkinnedMeshRenderer Head(string name, params string[] shapes)
        {
            Mesh mesh = new Mesh();
            foreach (string shape in shapes)
            {
                mesh.AddBlendShapeFrame(shape, 100f, null, null, null);
            }
            SkinnedMeshRenderer renderer = new GameObject(name).AddComponent<SkinnedMeshRenderer>();
            renderer.sharedMesh = mesh;
            return renderer;
        }

        /// <summary>
        /// A mono clip of consecutive tone parts, each (seconds, amplitude) of a 1378 Hz sine.
        /// </summary>
        protected static AudioClip Clip(params float[] secondsThenAmplitude)
        {
            List<float> data = new List<float>();
            for (int part = 0; part < secondsThenAmplitude.Length; part += 2)
            {
                for (int i = 0; i < secondsThenAmplitude[part] * 44100; i++)
                {
                    data.Add(secondsThenAmplitude[part + 1] * (float)Math.Sin(2 * Math.PI * 1378.125 * data.Count / 44100));
                }
            }
            AudioClip clip = AudioClip.Create("tone", data.Count, 1, 44100, false);
            clip.SetData(data.ToArray(), 0);
            return clip;
        }

        protected static Listener Receiver(string name)
        {
            return new GameObject(name).AddComponent<Listener>();
        }

        /// <summary>
        /// A sprite part of a 2D character, placed and scaled in the character's space.
        /// </summary>
        protected static SpriteRenderer Part(GameObject character, string name, float x, float scale)
        {
            GameObject part = new GameObject(name);
            part.transform.parent = character.transform;
            part.transform.localPosition = new Vector3(x, 0f, 0f);
            part.transform.localScale = new Vector3(scale, scale, 1f);
            return part.AddComponent<SpriteRenderer>();
        }

        /// <summary>
        /// Runs the frames and gives the share of them after which the condition holds.
        /// </summary>
        protected static float ShareOfFrames(int frames, Func<bool> holds)
        {
            int count = 0;
            for (int frame = 0; frame < frames; frame++)
            {
                SceneLoop.Frame(1f / 60f);
                count += holds() ? 1 : 0;
            }
            return count / (float)frames;
        }

        /// <summary>
        /// Salsa3D on the head with its mouth linked, as the inspector's buttons link it.
        /// </summary>
        protected static Salsa3D Mouth(SkinnedMeshRenderer head)
        {
            Salsa3D salsa = head.gameObject.AddComponent<Salsa3D>();
            salsa.GetBlendShapes();
            salsa.AutoLinkMouth();
            return salsa;
        }

        protected static T[] Received<T>(Listener listener)
        {
            return listener.received.OfType<T>().ToArray();
        }
    }
}
