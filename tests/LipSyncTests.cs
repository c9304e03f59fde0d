/*
 * Checks the talking components on two kinds of mouth: Salsa3D opens blend shapes on a mesh and
 * Salsa2D swaps sprites. Each test builds its own objects and clips, advances the scene with Run,
 * then reads back mouth weights, sprites, audio source state, broadcast statuses and gizmo draws.
 * Time and its scale are static values shared by every component in a test. Most effects therefore
 * show only after a frame, while calls such as SetAudioClip, Pause and Play are checked at once.
 */
using System.Linq;
using CrazyMinnow.SALSA;
using UnityEngine;
using Xunit;

namespace CrazyMinnow.SALSA.Tests
{
    public class LipSyncTests : SceneTest
    {
        [Fact]
        public void Salsa3DOpensTheShapeChosenByLoudnessAndClosesItInSilence()
        {
            SkinnedMeshRenderer head = Head("Head", HeadShapes);
            Salsa3D salsa = Mouth(head);
            // The loop reads the clip one segment per 0.6-second Run and expects the mouth to step
            // down from Large to Rest in that order.
            salsa.audioClip = Clip(0.6f, 0.5f, 0.6f, 0.3f, 0.6f, 0.18f, 0.6f, 0f);

            string[] says = { "Rest", "Small", "Medium", "Large" };
            for (int sayIndex = 3; sayIndex >= 0; sayIndex--)
            {
                Run(0.6f);
                Assert.Equal(says[sayIndex], salsa.say);
                Assert.Equal(sayIndex, salsa.sayIndex);
                // Only the current say's shape is fully open, and Rest opens none. For example,
                // sayIndex 2 expects {0, 100, 0}, and sayIndex 0 expects all zeros.
                float[] expected = { sayIndex == 1 ? 100f : 0f, sayIndex == 2 ? 100f : 0f, sayIndex == 3 ? 100f : 0f };
                Assert.Equal(expected, new[] { head.GetBlendShapeWeight(0), head.GetBlendShapeWeight(1), head.GetBlendShapeWeight(2) });
                Assert.Equal(expected, new[] { salsa.sayAmount.saySmall, salsa.sayAmount.sayMedium, salsa.sayAmount.sayLarge });
            }
        }

        [Fact]
        public void AutoLinkMouthLinksTheSayShapesByPrefixInAnyCase()
        {
            // Names still link with mixed case and a suffix, but the bare "say" and browsUp at
            // index 0 stay unlinked.
            SkinnedMeshRenderer head = Head("Head", "browsUp", "SAYSMALL_open", "sayMedium", "SayLarge", "say");
            Salsa3D salsa = head.gameObject.AddComponent<Salsa3D>();

            salsa.GetBlendShapes();
            salsa.AutoLinkMouth();

            Assert.Equal(new[] { "browsUp", "SAYSMALL_open", "sayMedium", "SayLarge", "say" }, salsa.blendShapes);
            // The indices point into blendShapes, which keeps every mesh name in mesh order.
            Assert.Equal(new[] { 1, 2, 3 }, new[] { salsa.saySmallIndex, salsa.sayMediumIndex, salsa.sayLargeIndex });
        }

        [Fact]
        public void TalkersBroadcastTalkStatusToReceiversAndWithPropagationToTheirChildren()
        {
            Listener receiver = Receiver("Receiver");
            Listener child = Receiver("Child");
            child.transform.parent = receiver.transform;
            // The scene calls Update in the order components were added, so each round of statuses
            // has Talker3D ahead of Talker2D.
            Salsa3D salsa3D = new GameObject("Talker3D").AddComponent<Salsa3D>();
            Salsa2D salsa2D = new GameObject("Talker2D").AddComponent<Salsa2D>();
            new GameObject("Quiet3D").AddComponent<Salsa3D>();
            new GameObject("Quiet2D").AddComponent<Salsa2D>();
            salsa2D.audioClip = Clip(0.3f, 0.5f);
            // Talker3D is started through its AudioSource rather than audioClip, and it must still
            // report talking.
            salsa3D.GetComponent<AudioSource>().clip = salsa2D.audioClip;
            salsa3D.GetComponent<AudioSource>().Play();
            salsa3D.broadcast = salsa2D.broadcast = true;
            salsa3D.broadcastReceivers = salsa2D.broadcastReceivers = new[] { receiver.gameObject };
            // Both talkers send to the same receiver, but only Talker2D also reaches that
            // receiver's children.
            salsa2D.propagateToChildren = true;

            Run(0.6f);

            SalsaStatus[] direct = Received<SalsaStatus>(receiver);
            // Starts come before stops, and the quiet talkers, with no clip and no broadcast, send
            // nothing.
            Assert.Equal(new[] { "Talker3D True", "Talker2D True", "Talker3D False", "Talker2D False" }, direct.Select(status => status.talkerName + " " + status.isTalking));
            Assert.All(direct, status => Assert.Equal("tone", status.clipName));
            Assert.Equal(new Object[] { salsa3D, salsa2D, salsa3D, salsa2D }, direct.Select(status => status.instance));
            Assert.Equal(new[] { "Talker2D True", "Talker2D False" }, Received<SalsaStatus>(child).Select(status => status.talkerName + " " + status.isTalking));
        }

        [Fact]
        public void PlaybackControlsDriveTheSourceAndRangeOfMotionCapsTheMouth()
        {
            SkinnedMeshRenderer head = Head("Head", HeadShapes);
            Salsa3D salsa3D = Mouth(head);
            Salsa2D salsa2D = new GameObject("Mouth").AddComponent<Salsa2D>();
            AudioClip loud = Clip(3f, 0.5f);
            salsa3D.audioClip = loud;
            // The out-of-range calls must be ignored, not clamped. Clamping -1 to 0 would leave
            // Large shut, but it sits at 40.
            salsa3D.SetRangeOfMotion(40f);
            salsa3D.SetRangeOfMotion(140f);
            salsa3D.SetRangeOfMotion(-1f);
            Run(0.5f);
            Assert.Equal(40f, head.GetBlendShapeWeight(2));

            AudioSource source = salsa3D.GetComponent<AudioSource>();
            // Pause keeps the position, so Play resumes from pausedAt, while Stop rewinds to 0.
            salsa3D.Pause();
            float pausedAt = source.time;
            Run(0.2f);
            Assert.False(source.isPlaying);
            salsa3D.Play();
            Assert.True(source.isPlaying);
            Assert.Equal(pausedAt, source.time);
            salsa3D.Stop();
            Assert.Equal((false, 0f), (source.isPlaying, source.time));
            AudioClip other = Clip(1f, 0f);
            salsa3D.audioClip = other;
            // Assigning the audioClip field reaches the source only on the next frame, whereas
            // SetAudioClip reaches it with no Run.
            Run(1f / 60f);
            Assert.Same(other, source.clip);
            salsa3D.SetAudioClip(loud);
            Assert.Same(loud, source.clip);

            AudioSource source2D = salsa2D.GetComponent<AudioSource>();
            salsa2D.SetAudioClip(loud);
            Assert.Same(loud, source2D.clip);
            salsa2D.Play();
            Run(0.2f);
            salsa2D.Pause();
            pausedAt = source2D.time;
            Assert.False(source2D.isPlaying);
            salsa2D.Play();
            Assert.Equal((true, pausedAt), (source2D.isPlaying, source2D.time));
            salsa2D.Stop();
            Assert.Equal((false, 0f), (source2D.isPlaying, source2D.time));
        }

        [Fact]
        public void DebugSlowsTimeAndDrawsTheVolumeBar()
        {
            Salsa3D salsa3D = new GameObject("Talker3D").AddComponent<Salsa3D>();
            Salsa2D salsa2D = new GameObject("Talker2D").AddComponent<Salsa2D>();
            salsa3D.audioClip = salsa2D.audioClip = Clip(1f, 0f, 2f, 0.5f);
            salsa3D.debug = salsa2D.debug = true;
            // While debug is on, slowTime sets both the global time scale and the audio pitch.
            salsa3D.slowTime = salsa2D.slowTime = 0.5f;

            Run(0.5f);
            Assert.Equal(0.5f, Time.timeScale);
            Assert.Equal(0.5f, salsa3D.GetComponent<AudioSource>().pitch);
            Assert.All(Gizmos.draws, bar => Assert.Equal(Color.red, bar.color));
            // Talker3D draws first, in add order, so draws[0] is its bar.
            Assert.Equal(new Vector3(-0.25f, 2.025f, 0f), Gizmos.draws[0].center);

            Run(2.5f);
            Assert.Equal(2, Gizmos.draws.Count);
            Assert.All(Gizmos.draws, bar => Assert.Equal(Color.green, bar.color));
            // Bar width is the running average times 100, with a fixed height of 0.1 and depth of
            // 0.001.
            Assert.Equal(new Vector3(salsa3D.average * 100, 0.1f, 0.001f), Gizmos.draws[0].size);
            Assert.True(salsa3D.average > salsa3D.saySmallTrigger);

            salsa3D.debug = salsa2D.debug = false;
            Run(1f / 60f);
            Assert.Equal((1f, 1f, 1f), (Time.timeScale, salsa3D.slowTime, salsa2D.GetComponent<AudioSource>().pitch));
            Assert.Empty(Gizmos.draws);
            // A scale set from outside after debug is off must survive a frame, so the components
            // do not force it back to 1.
            Time.timeScale = 0.5f;
            Run(1f / 60f);
            Assert.Equal(0.5f, Time.timeScale);
        }

        [Fact]
        public void Salsa2DShowsTheMouthSpriteForTheLoudnessAndSetsItsOrder()
        {
            Salsa2D salsa = new GameObject("Mouth").AddComponent<Salsa2D>();
            Sprite[] sprites = { new Sprite(), new Sprite(), new Sprite(), new Sprite() };
            salsa.sayRestSprite = sprites[0];
            salsa.saySmallSprite = sprites[1];
            salsa.sayMediumSprite = sprites[2];
            salsa.sayLargeSprite = sprites[3];
            // Four 0.5-second segments must show Large, Medium, Small and Rest in turn, one per
            // Run.
            salsa.audioClip = Clip(0.5f, 0.1f, 0.5f, 0.045f, 0.5f, 0.02f, 0.5f, 0f);

            SpriteRenderer renderer = salsa.GetComponent<SpriteRenderer>();
            for (int sayIndex = 3; sayIndex >= 0; sayIndex--)
            {
                Run(0.5f);
                // Each say must show the exact sprite object assigned to it.
                Assert.Same(sprites[sayIndex], renderer.sprite);
            }

            salsa.SetOrderInLayer(5);
            // SetOrderInLayer updates both the renderer's sortingOrder and the stored mouthLayer.
            Assert.Equal((5, 5), (renderer.sortingOrder, salsa.mouthLayer));
        }
    }
}
