/*
 * Reads a 16-bit PCM WAV named on the command line into an AudioClip. It then builds a scene in
 * code: a blendshape head carrying Salsa3D and RandomEyes3D, and a sprite character carrying
 * RandomEyes2D and a Salsa2D mouth. SceneLoop.Frame is stepped at a fixed 1/60 s for the clip's
 * length plus one second. The broadcasting components all send to one Listener object, whose
 * handlers print each message as it arrives. After the first frame the recorded gizmo draws are
 * printed, and every sixth frame Line prints a row of mouth, look, custom-shape and sprite state.
 */
using System;
using System.IO;
using System.Text;
using CrazyMinnow.SALSA;
using UnityEngine;

namespace CrazyMinnow.SALSA.Example
{
    /// <summary>
    /// Prints each broadcast it receives.
    /// </summary>
    public class Listener : MonoBehaviour
    {
        /// <summary>
        /// Nothing here calls this by name in code; SendMessage looks methods up by their name on
        /// each MonoBehaviour, so renaming it stops it from being reached.
        /// </summary>
        void Salsa_OnTalkStatusChanged(SalsaStatus status)
        {
            Console.WriteLine("  message: " + status.talkerName + " isTalking=" + status.isTalking + " clip=" + status.clipName);
        }

        void RandomEyes_OnLookStatusChanged(RandomEyesLookStatus status)
        {
            // status.instance is cast to Component so its name property gives the name of the
            // GameObject the component sits on.
            Console.WriteLine("  message: " + ((Component)status.instance).name + " look " + status.lookPosition);
        }

        void RandomEyes_OnCustomShapeChanged(RandomEyesCustomShapeStatus status)
        {
            Console.WriteLine("  message: custom shape " + status.shapeName + " isOn=" + status.isOn);
        }
    } // End Listener

    /// <summary>
    /// The host's part: builds the scene that a user would build in the editor, in the engine
    /// stand-in, and runs it frame by frame.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Shapes are added in this order, so each shape's blendshape index is its position here,
        /// saySmall 0 through smile 9; those indices are what the renderer's weights are keyed on.
        /// </summary>
        static readonly string[] HeadShapes = { "saySmall", "sayMedium", "sayLarge", "lookUp", "lookDown", "lookLeft", "lookRight", "blink", "browsUp", "smile" };

        public static int Main(string[] args)
        {
            // Exactly one argument is needed; no argument, extra arguments or a file Import
            // rejects all leave clip null and end with the usage text and exit code 1.
            AudioClip clip = args.Length == 1 ? Import(args[0]) : null;
            if (clip == null)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- speech.wav   (a 16-bit PCM WAV, mono or stereo)");
                return 1;
            }

            GameObject listener = new GameObject("Listener");
            listener.AddComponent<Listener>();
            // The same receiver array is given to every broadcasting component below, both 3D ones
            // and the 2D eyes, so all messages land on this one Listener.
            GameObject[] receivers = { listener };

            // The 3D head: mouth linked and eyes linked as the inspector's buttons would.
            Mesh mesh = new Mesh();
            foreach (string shape in HeadShapes)
            {
                // The Mesh keeps only the shape name, so the weight and delta arrays are not used
                // and null is accepted.
                mesh.AddBlendShapeFrame(shape, 100f, null, null, null);
            }
            GameObject head = new GameObject("Head");
            SkinnedMeshRenderer face = head.AddComponent<SkinnedMeshRenderer>();
            face.sharedMesh = mesh;
            Salsa3D salsa3D = head.AddComponent<Salsa3D>();
            salsa3D.audioClip = clip;
            salsa3D.broadcast = true;
            salsa3D.broadcastReceivers = receivers;
            // Runs after sharedMesh is set, so the mesh's ten shape names are there to be read.
            salsa3D.GetBlendShapes();
            salsa3D.AutoLinkMouth();

            RandomEyes3D eyes3D = head.AddComponent<RandomEyes3D>();
            eyes3D.GetBlendShapes();
            eyes3D.AutoLinkEyes();
            eyes3D.AutoLinkCustomShapes(true, salsa3D);
            GameObject eyePosition = new GameObject("EyePosition");
            eyePosition.transform.parent = head.transform;
            // Parent is set first, so this offset is in the head's space; the head is at the
            // origin with scale 1, so the eye point's world position is also (0, 1.6, 0.1).
            eyePosition.transform.localPosition = new Vector3(0f, 1.6f, 0.1f);
            eyePosition.AddComponent<RandomEyes3DGizmo>();
            eyes3D.eyePosition = eyePosition;
            GameObject target = new GameObject("Target");
            // Relative to the eye point the target lies at (1, 1, 1.9).
            target.transform.position = new Vector3(1f, 2.6f, 2f);
            eyes3D.lookTarget = target;
            eyes3D.targetAffinity = true;
            eyes3D.broadcast = true;
            eyes3D.broadcastReceivers = receivers;
            eyes3D.broadcastCS = true;
            eyes3D.broadcastCSReceivers = receivers;

            // The 2D character: two eyes of different sizes, two eyelids and a talking mouth.
            GameObject character = new GameObject("Character2D");
            character.AddComponent<SpriteRenderer>();
            RandomEyes2D eyes2D = character.AddComponent<RandomEyes2D>();
            // Left pieces sit at x -0.3 at full scale and right pieces at x 0.3 at 0.7 scale; each
            // lid has the same position and scale as its eye.
            eyes2D.eyes = new[] { Sprite2D(character, "LeftEye", -0.3f, 1f), Sprite2D(character, "RightEye", 0.3f, 0.7f) };
            eyes2D.eyeLids = new[] { Sprite2D(character, "LeftLid", -0.3f, 1f), Sprite2D(character, "RightLid", 0.3f, 0.7f) };
            eyes2D.broadcast = true;
            eyes2D.broadcastReceivers = receivers;
            GameObject mouth = new GameObject("Mouth");
            mouth.transform.parent = character.transform;
            Salsa2D salsa2D = mouth.AddComponent<Salsa2D>();
            salsa2D.audioClip = clip;
            salsa2D.sayRestSprite = Named("sayRest");
            salsa2D.saySmallSprite = Named("saySmall");
            salsa2D.sayMediumSprite = Named("sayMedium");
            salsa2D.sayLargeSprite = Named("sayLarge");

            // Frames cover the clip plus one second at 60 per second, rounded up: a 2.5 s clip
            // gives ceil(3.5 × 60) = 210 frames.
            int frames = (int)Math.Ceiling((clip.length + 1f) * 60f);
            for (int frame = 1; frame <= frames; frame++)
            {
                SceneLoop.Frame(1f / 60f);
                if (frame == 1)
                {
                    // Only read after frame 1; a cube draw has a null icon, which prints as
                    // nothing.
                    foreach (GizmoDraw draw in Gizmos.draws)
                    {
                        Console.WriteLine("gizmo " + draw.icon + " at " + draw.center);
                    }
                }
                // One status row per six frames, that is every 0.1 s of game time.
                if (frame % 6 == 0)
                {
                    Console.WriteLine(Line(salsa3D, eyes3D, salsa2D, eyes2D));
                }
            }
            return 0;
        }

        static string Line(Salsa3D salsa3D, RandomEyes3D eyes3D, Salsa2D salsa2D, RandomEyes2D eyes2D)
        {
            SkinnedMeshRenderer face = salsa3D.skinnedMeshRenderer;
            StringBuilder line = new StringBuilder();
            // Weights are read back at the indices Salsa3D holds for its three mouth shapes; an
            // index that was never set reads as 0.
            line.AppendFormat("t={0,5:F2}s  3D say={1,-6} mouth {2,3:F0} {3,3:F0} {4,3:F0}", Time.time, salsa3D.say, face.GetBlendShapeWeight(salsa3D.saySmallIndex), face.GetBlendShapeWeight(salsa3D.sayMediumIndex), face.GetBlendShapeWeight(salsa3D.sayLargeIndex));
            // While lookTarget is set, the Object-to-bool conversion is true and the column shows
            // tracking instead of lookPosition.
            line.AppendFormat(" | look={0,-9} up/down/left/right {1,3:F0} {2,3:F0} {3,3:F0} {4,3:F0} blink {5,3:F0}", eyes3D.lookTarget ? "tracking" : eyes3D.lookPosition.ToString(), eyes3D.lookAmount.lookUp, eyes3D.lookAmount.lookDown, eyes3D.lookAmount.lookLeft, eyes3D.lookAmount.lookRight, eyes3D.lookAmount.blink);
            line.Append(" | custom");
            foreach (RandomEyesCustomShape shape in eyes3D.customShapes)
            {
                line.AppendFormat(" {0} {1:F0}", shape.shapeName, face.GetBlendShapeWeight(shape.shapeIndex));
            }
            // A missing sprite converts to false and prints a dash.
            line.AppendFormat(" | 2D mouth={0,-9} eyes", salsa2D.spriteRenderer.sprite ? salsa2D.spriteRenderer.sprite.name : "-");
            foreach (SpriteRenderer eye in eyes2D.eyes)
            {
                line.AppendFormat(" ({0:F2}, {1:F2})", eye.transform.localPosition.x, eye.transform.localPosition.y);
            }
            line.Append(eyes2D.eyeLids[0].enabled ? " lids shown" : " lids hidden");
            return line.ToString();
        }

        static SpriteRenderer Sprite2D(GameObject character, string name, float x, float scale)
        {
            GameObject part = new GameObject(name);
            part.transform.parent = character.transform;
            part.transform.localPosition = new Vector3(x, 0.5f, 0f);
            part.transform.localScale = new Vector3(scale, scale, 1f);
            SpriteRenderer renderer = part.AddComponent<SpriteRenderer>();
            renderer.sprite = Named(name);
            return renderer;
        }

        static Sprite Named(string name)
        {
            // Sprites carry only a name, which is how the 2D mouth column tells them apart.
            Sprite sprite = new Sprite();
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// Imports a 16-bit PCM WAV file into an AudioClip, as Unity's import would; null when the
        /// file can't be read as one.
        /// </summary>
        static AudioClip Import(string path)
        {
            byte[] bytes;
            try
            {
                bytes = File.ReadAllBytes(path);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                return null;
            }
            // Needs the 12-byte RIFF header: "RIFF" at offset 0 and "WAVE" at 8; the size field
            // between them is not read.
            if (bytes.Length < 12 || Encoding.ASCII.GetString(bytes, 0, 4) != "RIFF" || Encoding.ASCII.GetString(bytes, 8, 4) != "WAVE")
            {
                return null;
            }
            int channels = 0;
            int frequency = 0;
            int position = 12;
            // Walks the chunks from offset 12, each an ASCII id and a 4-byte size; the loop ends
            // when fewer than 8 bytes remain for another chunk header.
            while (position + 8 <= bytes.Length)
            {
                string chunk = Encoding.ASCII.GetString(bytes, position, 4);
                // The declared size is clamped to the bytes left after the header: a chunk
                // claiming 1000 bytes with 600 left is read as 600.
                int size = (int)Math.Min(BitConverter.ToUInt32(bytes, position + 4), (uint)(bytes.Length - position - 8));
                if (chunk == "fmt " && size >= 16)
                {
                    // Format tag 1 at offset 8 of the chunk and 16 bits per sample at offset 22
                    // mark 16-bit PCM; any other format leaves channels 0, which keeps the data
                    // branch below from running.
                    bool pcm16 = BitConverter.ToUInt16(bytes, position + 8) == 1 && BitConverter.ToUInt16(bytes, position + 22) == 16;
                    channels = pcm16 ? BitConverter.ToUInt16(bytes, position + 10) : 0;
                    frequency = BitConverter.ToInt32(bytes, position + 12);
                }
                // A data chunk counts only once a usable fmt chunk has been seen earlier; one met
                // before it is skipped.
                if (chunk == "data" && (channels == 1 || channels == 2) && frequency > 0)
                {
                    // Byte count halves to samples and rounds down to whole frames: a 1001-byte
                    // stereo chunk gives 500 samples, 250 frames of 2.
                    float[] data = new float[size / 2 / channels * channels];
                    for (int i = 0; i < data.Length; i++)
                    {
                        // Each signed 16-bit sample is divided by 32768, giving -1 up to just
                        // under 1; the samples stay interleaved.
                        data[i] = BitConverter.ToInt16(bytes, position + 8 + 2 * i) / 32768f;
                    }
                    AudioClip clip = AudioClip.Create(Path.GetFileNameWithoutExtension(path), data.Length / channels, channels, frequency, false);
                    clip.SetData(data, 0);
                    // A data chunk too short for one whole frame gives an empty clip, so null is
                    // returned.
                    return data.Length > 0 ? clip : null;
                }
                // Chunks are padded to even length, so an odd size skips one more byte: size 7
                // moves 8 + 7 + 1 = 16.
                position += 8 + size + (size & 1);
            }
            return null;
        }
    } // End Program
}
