/*
 * Checks RandomEyes2D on a sprite character. It looks around or at a target by moving eye sprites,
 * blinks by showing lid sprites, and broadcasts look statuses to a listener. The constructor gives
 * each test the same character with random looks and blinks off, so each test turns on only what
 * it checks. The two eyes differ in size, which makes each position check show range of motion
 * scaled by eye size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CrazyMinnow.SALSA;
using UnityEngine;
using Xunit;

namespace CrazyMinnow.SALSA.Tests
{
    public class RandomEyes2DTests : SceneTest
    {
        readonly GameObject character = new GameObject("Character2D");
        readonly RandomEyes2D eyes;
        readonly SpriteRenderer bigEye;
        readonly SpriteRenderer smallEye;
        readonly Listener listener = Receiver("Listener");

        /// <summary>
        /// A character with a big eye at x -1 and an eye half its size at x 1, random looks and
        /// blinks off, broadcasting to a listener.
        /// </summary>
        public RandomEyes2DTests()
        {
            character.AddComponent<SpriteRenderer>();
            eyes = character.AddComponent<RandomEyes2D>();
            // Part's x argument places each eye, so later positions are offsets from -1 and 1.
            bigEye = Part(character, "BigEye", -1f, 1f);
            smallEye = Part(character, "SmallEye", 1f, 0.5f);
            eyes.eyes = new[] { bigEye, smallEye };
            eyes.eyeLids = new[] { Part(character, "BigLid", -1f, 1f), Part(character, "SmallLid", 1f, 0.5f) };
            // 0.2 is the full offset for the size-1 eye, and the half-size eye gets 0.1.
            eyes.rangeOfMotion = 0.2f;
            eyes.randomEyes = false;
            eyes.blink = false;
            eyes.broadcast = true;
            eyes.broadcastReceivers = new[] { listener.gameObject };
        }

        [Fact]
        public void EyesLookAroundWithinTheirProportionalRangeAndBroadcastArrival()
        {
            eyes.randomEyes = true;
            float bigReach = 0f;
            float smallReach = 0f;
            for (int frame = 0; frame < 600; frame++)
            {
                Run(1f / 60f);
                Vector3 big = bigEye.transform.localPosition;
                Vector3 small = smallEye.transform.localPosition;
                // Reach is the largest offset on either axis from the eye's rest point.
                bigReach = Math.Max(bigReach, Math.Max(Math.Abs(big.x + 1f), Math.Abs(big.y)));
                smallReach = Math.Max(smallReach, Math.Max(Math.Abs(small.x - 1f), Math.Abs(small.y)));
            }
            // Ten seconds of random looks must reach the full range and never pass it.
            Assert.Equal(0.2f, bigReach, 4);
            Assert.Equal(0.1f, smallReach, 4);
            Assert.True(Received<RandomEyesLookStatus>(listener).Select(status => status.lookPosition).Distinct().Count() >= 3);

            eyes.randomEyes = false;
            eyes.Look(RandomEyesLook.Position.UpRight);
            // Look ignores Blink, so UpRight stays the target position.
            eyes.Look(RandomEyesLook.Position.Blink);
            Run(0.5f);
            // UpRight moves x down and y up by each eye's range. The big eye goes -1 - 0.2 = -1.2
            // and 0 + 0.2 = 0.2, and the small eye goes 1 - 0.1 = 0.9 and 0.1.
            Assert.Equal(new Vector3(-1.2f, 0.2f, 0f), bigEye.transform.localPosition);
            Assert.Equal(new Vector3(0.9f, 0.1f, 0f), smallEye.transform.localPosition);
            Assert.Equal(RandomEyesLook.Position.UpRight, Received<RandomEyesLookStatus>(listener).Last().lookPosition);

            // A one-eyed character at x 0 checks that going from UpRight to Up brings x back to
            // rest.
            RandomEyes2D oneEyed = new GameObject("OneEyed").AddComponent<RandomEyes2D>();
            SpriteRenderer eye = Part(oneEyed.gameObject, "Eye", 0f, 1f);
            oneEyed.eyes = new[] { eye };
            oneEyed.rangeOfMotion = 0.2f;
            oneEyed.randomEyes = oneEyed.blink = false;
            oneEyed.Look(RandomEyesLook.Position.UpRight);
            Run(0.5f);
            oneEyed.Look(RandomEyesLook.Position.Up);
            Run(0.5f);
            Assert.Equal(new Vector3(0f, 0.2f, 0f), eye.transform.localPosition);
        }

        [Fact]
        public void EyelidsShowForTheBlinkDurationThenHideWithABlinkBroadcast()
        {
            Run(1f / 60f);
            Assert.All(eyes.eyeLids, lid => Assert.False(lid.enabled));

            // Blink shows the lids at once, before any frame.
            eyes.Blink(0.2f);
            Assert.All(eyes.eyeLids, lid => Assert.True(lid.enabled));
            // 0.15 seconds is inside the 0.2 duration, and another 0.1 passes it.
            Run(0.15f);
            Assert.All(eyes.eyeLids, lid => Assert.True(lid.enabled));
            Run(0.1f);
            Assert.All(eyes.eyeLids, lid => Assert.False(lid.enabled));
            // Exactly one Blink status arrives for the whole blink.
            Assert.Equal(RandomEyesLook.Position.Blink, Received<RandomEyesLookStatus>(listener).Single().lookPosition);

            eyes.SetBlinkDuration(0.1f);
            eyes.SetRandomEyes(false);
            eyes.SetBlink(true);
            int blinks = 0;
            for (int frame = 0; frame < 600; frame++)
            {
                bool shown = eyes.eyeLids[0].enabled;
                Run(1f / 60f);
                // A blink counts when lid 0 goes from hidden to shown across a frame. Ten seconds
                // must give between 2 and 40.
                blinks += !shown && eyes.eyeLids[0].enabled ? 1 : 0;
            }
            Assert.InRange(blinks, 2, 40);
        }

        [Fact]
        public void EyesFollowALookTargetWithinRangeAndKeepItAboutTheAffinityShareOfTheTime()
        {
            GameObject target = new GameObject("Target");
            target.transform.position = new Vector3(10f, 0f, 0f);
            // The null slot must be passed over while the two real eyes still follow the target.
            eyes.eyes = new[] { null, bigEye, smallEye };

            eyes.SetLookTarget(target);
            Run(0.5f);
            // A far-right target moves each eye right by its full range: the big eye from -1 to
            // -0.8 and the small eye from 1 to 1.1.
            Assert.Equal(new Vector3(-0.8f, 0f, 0f), bigEye.transform.position);
            Assert.Equal(new Vector3(1.1f, 0f, 0f), smallEye.transform.position);

            // Once the target is cleared, random looks must give at least two positions in five
            // seconds, and lookTarget stays null.
            eyes.SetLookTarget(null);
            eyes.randomEyes = true;
            HashSet<RandomEyesLook.Position> looks = new HashSet<RandomEyesLook.Position>();
            for (int frame = 0; frame < 300; frame++)
            {
                Run(1f / 60f);
                looks.Add(eyes.lookPosition);
            }
            Assert.Null(eyes.lookTarget);
            Assert.True(looks.Count >= 2);

            eyes.SetTargetAffinity(true);
            eyes.SetAffinityPercentage(0.7f);
            eyes.SetLookTarget(target);
            // With affinity at 0.7, the share ShareOfFrames reports over 18000 frames must lie
            // between 0.55 and 0.85.
            Assert.InRange(ShareOfFrames(18000, () => eyes.lookTarget), 0.55f, 0.85f);
        }

        [Fact]
        public void SetOrderInLayerSortsTheCharacterTheEyesOrTheEyelids()
        {
            // Each SpriteRend choice sorts its own set of renderers and stores its own layer
            // field.
            eyes.SetOrderInLayer(RandomEyes2D.SpriteRend.Character, 1);
            eyes.SetOrderInLayer(RandomEyes2D.SpriteRend.Eyes, 2);
            eyes.SetOrderInLayer(RandomEyes2D.SpriteRend.EyeLids, 3);

            Assert.Equal(1, character.GetComponent<SpriteRenderer>().sortingOrder);
            Assert.All(eyes.eyes, eye => Assert.Equal(2, eye.sortingOrder));
            Assert.All(eyes.eyeLids, lid => Assert.Equal(3, lid.sortingOrder));
            Assert.Equal((1, 2, 3), (eyes.characterLayer, eyes.eyeLayer, eyes.eyeLidLayer));
        }

        [Fact]
        public void SettersClampToTheirRangesAndLookIgnoresBlink()
        {
            // Here range of motion is capped at 50, blend speed is floored at 0 and affinity is
            // capped at 1.
            eyes.SetRangeOfMotion(80f);
            eyes.SetBlendSpeed(-3f);
            eyes.SetAffinityPercentage(2f);
            Assert.Equal((50f, 0f, 1f), (eyes.rangeOfMotion, eyes.blendSpeed, eyes.targetAffinityPercentage));

            // Look refuses Blink: the position stays Forward and no broadcast is queued.
            eyes.Look(RandomEyesLook.Position.Blink);
            Assert.Equal((RandomEyesLook.Position.Forward, false), (eyes.lookPosition, eyes.broadcastNeeded));
        }
    }
}
