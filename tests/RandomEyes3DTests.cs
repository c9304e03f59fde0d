/*
 * Checks RandomEyes3D on a blend-shape head, where looks and blinks are weights on linked shapes,
 * along with its custom shapes and the gizmo that marks the eye position. The Eyes helper links
 * the eye shapes from the mesh names and places the marker that target offsets are measured from.
 * It leaves random looks and blinks off, so each test enables only what it checks. On HeadShapes,
 * Look reads up, down, left and right at indices 3 to 6, blink sits at 7, and browsUp and smile at
 * 8 and 9. Random looks, blinks and custom shapes are sampled over many frames against wide bounds
 * rather than exact values.
 */
using System.Collections.Generic;
using System.Linq;
using CrazyMinnow.SALSA;
using UnityEngine;
using Xunit;

namespace CrazyMinnow.SALSA.Tests
{
    public class RandomEyes3DTests : SceneTest
    {
        /// <summary>
        /// A head with linked eyes and an eye marker at (0, 1, 0), random looks and blinks off.
        /// </summary>
        static RandomEyes3D Eyes(SkinnedMeshRenderer head)
        {
            RandomEyes3D eyes = head.gameObject.AddComponent<RandomEyes3D>();
            eyes.GetBlendShapes();
            eyes.AutoLinkEyes();
            eyes.eyePosition = new GameObject("EyePosition");
            eyes.eyePosition.transform.position = new Vector3(0f, 1f, 0f);
            eyes.randomEyes = false;
            eyes.blink = false;
            return eyes;
        }

        static float[] Look(SkinnedMeshRenderer head)
        {
            // The order is up, down, left, right, which the tracking checks index into.
            return new[] { head.GetBlendShapeWeight(3), head.GetBlendShapeWeight(4), head.GetBlendShapeWeight(5), head.GetBlendShapeWeight(6) };
        }

        [Fact]
        public void RandomEyesLookAroundAndLookWhereToldBroadcastingEachArrival()
        {
            SkinnedMeshRenderer head = Head("Head", HeadShapes);
            RandomEyes3D eyes = Eyes(head);
            Listener listener = Receiver("Listener");
            eyes.broadcast = true;
            eyes.broadcastReceivers = new[] { listener.gameObject };
            eyes.randomEyes = true;

            HashSet<float> upWeights = new HashSet<float>();
            for (int frame = 0; frame < 600; frame++)
            {
                Run(1f / 60f);
                upWeights.Add(eyes.lookAmount.lookUp);
            }
            Assert.True(Received<RandomEyesLookStatus>(listener).Select(status => status.lookPosition).Distinct().Count() >= 3);
            // Random looks must cover the whole range, from 0 up to 100.
            Assert.Contains(100f, upWeights);
            Assert.Contains(0f, upWeights);

            eyes.randomEyes = false;
            eyes.Look(RandomEyesLook.Position.DownLeft);
            // Look ignores Blink, so DownLeft stays.
            eyes.Look(RandomEyesLook.Position.Blink);
            Run(0.5f);
            Assert.Equal(RandomEyesLook.Position.DownLeft, eyes.lookPosition);
            // DownLeft opens down and left fully and leaves up and right at 0.
            Assert.Equal(new[] { 0f, 100f, 100f, 0f }, Look(head));
            RandomEyesLookStatus arrival = Received<RandomEyesLookStatus>(listener).Last();
            // The arrival status carries the component's current blend speed and range of motion,
            // 10 and 100 here.
            Assert.Equal((RandomEyesLook.Position.DownLeft, 10f, 100f), (arrival.lookPosition, arrival.blendSpeed, arrival.rangeOfMotion));
            Assert.Same(eyes, arrival.instance);
        }

        [Fact]
        public void BlinksCloseToCloseMaxAndReopenToOpenMax()
        {
            SkinnedMeshRenderer head = Head("Head", HeadShapes);
            RandomEyes3D eyes = Eyes(head);
            eyes.SetBlinkSpeed(25f);
            eyes.SetOpenMax(10f);
            eyes.SetCloseMax(80f);
            Run(0.5f);
            // With no blink under way, the lid rests at openMax (10), not at 0.
            Assert.Equal(10f, head.GetBlendShapeWeight(7));

            eyes.Blink(0.2f);
            Run(0.15f);
            // By 0.15 s the lid has reached closeMax (80), and Blink has stored its duration.
            // After 0.2 s more it is back at openMax.
            Assert.Equal((80f, 0.2f), (head.GetBlendShapeWeight(7), eyes.blinkDuration));
            Run(0.2f);
            Assert.Equal(10f, eyes.lookAmount.blink);

            eyes.SetBlinkDuration(0.1f);
            eyes.SetBlink(true);
            int closings = 0;
            for (int frame = 0; frame < 600; frame++)
            {
                float before = head.GetBlendShapeWeight(7);
                Run(1f / 60f);
                // A closing counts when the weight reaches exactly 80 from below. Ten seconds of
                // random blinks must give between 2 and 7.
                closings += before < 80f && head.GetBlendShapeWeight(7) == 80f ? 1 : 0;
            }
            Assert.True(closings >= 2);
            Assert.True(closings <= 7);
        }

        [Fact]
        public void TracksATargetOnTheAllowedSideAndKeepsItAboutTheAffinityShareOfTheTime()
        {
            SkinnedMeshRenderer head = Head("Head", HeadShapes);
            RandomEyes3D eyes = Eyes(head);
            GameObject target = new GameObject("Target");
            // The target is 0.6 left, 0.8 up and 1 ahead of the marker at (0, 1, 0).
            target.transform.position = new Vector3(-0.6f, 1.8f, 1f);

            GameObject marker = eyes.eyePosition;
            // Without a marker, the target is set but every look weight stays 0.
            eyes.eyePosition = null;
            eyes.SetLookTarget(target);
            Run(0.1f);
            Assert.Equal(new float[4], Look(head));
            eyes.eyePosition = marker;
            Run(0.5f);
            Assert.Same(target, eyes.lookTarget);
            float[] look = Look(head);
            // The weights match the offset (-0.6, 0.8, 1) divided by its length √2 and scaled to
            // 100: 0.8 / 1.414 × 100 ≈ 56.57 up and 0.6 / 1.414 × 100 ≈ 42.43 left.
            Assert.Equal(56.57f, look[0], 2);
            Assert.Equal(42.43f, look[2], 2);
            Assert.Equal((0f, 0f), (look[1], look[3]));

            // At z -1 the target is behind the marker, and the eyes drop it.
            target.transform.position = new Vector3(0f, 1f, -1f);
            Run(0.1f);
            Assert.Null(eyes.lookTarget);
            // invertTracking swaps the allowed side: the target is held behind and dropped in
            // front. trackBehind then allows the side that invertTracking rules out.
            eyes.invertTracking = true;
            Run(0.1f);
            Assert.Same(target, eyes.lookTarget);
            target.transform.position = new Vector3(0f, 1f, 1f);
            Run(0.1f);
            Assert.Null(eyes.lookTarget);
            eyes.trackBehind = true;
            Run(0.1f);
            Assert.Same(target, eyes.lookTarget);

            eyes.SetLookTarget(null);
            eyes.randomEyes = true;
            Run(1f);
            Assert.Null(eyes.lookTarget);
            // A second of random looks with the target cleared must open at least one look shape.
            Assert.Contains(Look(head), weight => weight > 0f);

            eyes.SetTargetAffinity(true);
            eyes.SetAffinityPercentage(0.7f);
            eyes.SetLookTarget(target);
            GameObject held = target;
            // changedAt starts ten seconds back, so the first switch measures a long gap instead
            // of a false short one.
            float changedAt = -10f;
            float shortestGap = float.MaxValue;
            // Each frame, the callback records any switch of lookTarget and the time since the
            // last switch. It then returns the current target for ShareOfFrames to count.
            Assert.InRange(ShareOfFrames(18000, () =>
            {
                if (eyes.lookTarget != held)
                {
                    shortestGap = System.Math.Min(shortestGap, Time.time - changedAt);
                    changedAt = Time.time;
                    held = eyes.lookTarget;
                }
                return eyes.lookTarget;
            }), 0.55f, 0.85f);
            // Target and random looks must each last about a second before switching.
            Assert.True(shortestGap > 0.99f);
        }

        [Fact]
        public void AutoLinkEyesLinksLookShapesByPrefixAndBlinkByName()
        {
            // Look shapes link by prefix in any case, such as "LookUp_L" and "LOOKLEFT". Blink
            // links only by the name "Blink", so blinkLeft and the bare "look" stay unlinked.
            SkinnedMeshRenderer head = Head("Head", "smile", "LookUp_L", "lookDown", "LOOKLEFT", "lookRight", "Blink", "blinkLeft", "look");
            RandomEyes3D eyes = head.gameObject.AddComponent<RandomEyes3D>();

            eyes.GetBlendShapes();
            eyes.AutoLinkEyes();

            Assert.Equal(8, eyes.blendShapes.Length);
            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, new[] { eyes.lookUpIndex, eyes.lookDownIndex, eyes.lookLeftIndex, eyes.lookRightIndex, eyes.blinkIndex });
        }

        [Fact]
        public void CustomShapesAreListedDrivenAndTheirChangesBroadcast()
        {
            SkinnedMeshRenderer head = Head("Head", HeadShapes);
            Salsa3D salsa = Mouth(head);
            RandomEyes3D eyes = Eyes(head);
            eyes.AutoLinkCustomShapes(true, salsa);
            // The name list ends in "None", while customShapes holds only the real shapes, at mesh
            // indices 8 and 9.
            Assert.Equal(new[] { "browsUp", "smile", "None" }, eyes.dynamicCustomShapes);
            Assert.Equal(new[] { 8, 9 }, eyes.customShapes.Select(shape => shape.shapeIndex));
            Listener listener = Receiver("Listener");
            eyes.broadcastCS = true;
            eyes.broadcastCSReceivers = new[] { listener.gameObject };
            eyes.randomCustomShapes = false;

            // The number acts as a duration: browsUp is still at 100 after 0.9 s of a 1-second
            // call and back at 0 by 1.5 s.
            eyes.SetCustomShape("browsUp", 1f);
            Run(0.9f);
            Assert.Equal((100f, 0f), (head.GetBlendShapeWeight(8), head.GetBlendShapeWeight(9)));
            Run(0.6f);
            Assert.Equal(0f, head.GetBlendShapeWeight(8));
            // The index form addresses smile directly by mesh index 9.
            eyes.SetCustomShape(9, 0.5f);
            Run(0.4f);
            Assert.Equal(100f, head.GetBlendShapeWeight(9));
            Run(0.6f);
            Assert.Equal(0f, head.GetBlendShapeWeight(9));

            eyes.SetCustomShapeBlendSpeed("smile", 10f);
            eyes.SetCustomShapeRangeOfMotion(9, 50f);
            eyes.SetCustomShapeOverride("smile", 0.3f);
            Run(0.2f);
            // The range of 50 set beforehand caps the override.
            Assert.Equal(50f, head.GetBlendShapeWeight(9));
            Run(0.3f);
            // 0.5 s after the 0.3 s override, smile is shut again.
            Assert.Equal(0f, head.GetBlendShapeWeight(9));

            RandomEyesCustomShapeStatus[] changes = Received<RandomEyesCustomShapeStatus>(listener);
            // Each switch on and each switch off sends one status, whether it comes from
            // SetCustomShape or from the override.
            Assert.Equal(new[] { "browsUp True", "browsUp False", "smile True", "smile False", "smile True", "smile False" }, changes.Select(change => change.shapeName + " " + change.isOn));
            // changes[4] is the third smile start and carries the range, blend speed and index set
            // just before it.
            Assert.Equal((50f, 10f, 9), (changes[4].rangeOfMotion, changes[4].blendSpeed, changes[4].shapeIndex));

            eyes.SetCustomShapeRandom(true);
            HashSet<int> driven = new HashSet<int>();
            for (int frame = 0; frame < 600; frame++)
            {
                Run(1f / 60f);
                foreach (RandomEyesCustomShape shape in eyes.customShapes.Where(shape => head.GetBlendShapeWeight(shape.shapeIndex) > 0f))
                {
                    driven.Add(shape.shapeIndex);
                }
            }
            // Random custom shapes must open both shapes within ten seconds.
            Assert.Equal(new[] { 8, 9 }, driven.OrderBy(index => index));
            // Random mode also picks each shape's range within the random min and max.
            Assert.All(eyes.customShapes, shape => Assert.InRange(shape.rangeOfMotion, eyes.randomCSRangeOfMotionMin, eyes.randomCSRangeOfMotionMax));
        }

        [Fact]
        public void CustomShapeOverridesFindShapesByNameAndByMeshIndex()
        {
            SkinnedMeshRenderer head = Head("Head", HeadShapes);
            RandomEyes3D eyes = Eyes(head);
            eyes.AutoLinkCustomShapes(true, null);
            eyes.randomCustomShapes = false;

            // In the bool form the third argument is the weight reached, 40 and 75. The shape then
            // stays on until the false calls, which work by name or index alike.
            eyes.SetCustomShapeOverride("browsUp", 20f, 40f, true);
            eyes.SetCustomShapeOverride(9, 25f, 75f, true);
            Run(0.2f);
            Assert.Equal((40f, 75f), (head.GetBlendShapeWeight(8), head.GetBlendShapeWeight(9)));
            eyes.SetCustomShapeOverride(8, false);
            eyes.SetCustomShapeOverride("smile", false);
            Run(0.2f);
            Assert.Equal((0f, 0f), (head.GetBlendShapeWeight(8), head.GetBlendShapeWeight(9)));

            eyes.SetCustomShapeOverride(8, 0.3f);
            // In the timed form the third argument is again the weight, 30 here. browsUp, given
            // only a duration, takes the range of 60 set before the frame runs.
            eyes.SetCustomShapeOverride("smile", 50f, 30f, 0.3f);
            eyes.SetCustomShapeBlendSpeed(8, 20f);
            eyes.SetCustomShapeRangeOfMotion("browsUp", 60f);
            Run(0.2f);
            Assert.Equal((60f, 30f), (head.GetBlendShapeWeight(8), head.GetBlendShapeWeight(9)));
            Run(0.3f);
            Assert.Equal((0f, 0f), (head.GetBlendShapeWeight(8), head.GetBlendShapeWeight(9)));
            // A later timed override with 20 as its third argument takes smile to 20.
            eyes.SetCustomShapeOverride(9, 10f, 20f, 0.3f);
            Run(0.2f);
            Assert.Equal(20f, head.GetBlendShapeWeight(9));
        }

        [Fact]
        public void CustomShapeListsLeaveOutEyeAndMouthShapesWhereverTheyStandAndEndWithNone()
        {
            // The eye shapes come before the mouth shapes here, unlike in HeadShapes, so exclusion
            // must not depend on position.
            SkinnedMeshRenderer head = Head("Head", "lookUp", "lookDown", "lookLeft", "lookRight", "blink", "saySmall", "sayMedium", "sayLarge", "browsUp", "smile");
            Salsa3D salsa = Mouth(head);
            RandomEyes3D eyes = Eyes(head);

            eyes.AutoLinkCustomShapes(true, salsa);
            Assert.Equal(new[] { "browsUp", "smile", "None" }, eyes.dynamicCustomShapes);
            // selectedCustomShape points at the last entry, "None".
            Assert.Equal(2, eyes.selectedCustomShape);

            // With exclusion off and no Salsa3D, all ten mesh names come before "None".
            eyes.AutoLinkCustomShapes(false, null);
            Assert.Equal(11, eyes.dynamicCustomShapes.Length);
            Assert.Equal("None", eyes.dynamicCustomShapes[10]);

            // Only up and down eye shapes exist here, and the list keeps frown and wink.
            RandomEyes3D upDownOnly = Eyes(Head("UpDownOnly", "smile", "lookUp", "lookDown", "frown", "wink"));
            upDownOnly.AutoLinkCustomShapes(true, null);
            Assert.Equal(new[] { "frown", "wink", "None" }, upDownOnly.dynamicCustomShapes);

            // With customShapes null, the rebuild returns 0 and the list holds only "None".
            eyes.customShapes = null;
            Assert.Equal(0, eyes.RebuildCurrentCustomShapeList());
            Assert.Equal("None", eyes.dynamicCustomShapes[0]);
        }

        [Fact]
        public void EyeSettersClampToTheirRangesAndLookIgnoresBlink()
        {
            RandomEyes3D eyes = Eyes(Head("Head", HeadShapes));

            // Range and blend speed run from 0 to 100 and affinity from 0 to 1, and out-of-range
            // values land on the nearest end.
            eyes.SetRangeOfMotion(150f);
            eyes.SetBlendSpeed(-5f);
            eyes.SetAffinityPercentage(1.5f);
            Assert.Equal((100f, 0f, 1f), (eyes.rangeOfMotion, eyes.blendSpeed, eyes.targetAffinityPercentage));
            eyes.SetRangeOfMotion(-1f);
            eyes.SetBlendSpeed(250f);
            eyes.SetAffinityPercentage(-0.5f);
            Assert.Equal((0f, 100f, 0f), (eyes.rangeOfMotion, eyes.blendSpeed, eyes.targetAffinityPercentage));

            eyes.Look(RandomEyesLook.Position.Blink);
            Assert.Equal((RandomEyesLook.Position.Forward, false), (eyes.lookPosition, eyes.broadcastNeeded));
        }

        [Fact]
        public void TheGizmoDrawsItsIconAtItsPositionWhenShown()
        {
            GameObject marker = new GameObject("EyePosition");
            marker.transform.position = new Vector3(1f, 2f, 3f);
            // The gizmo draws at its object's world position, (1, 2, 3).
            RandomEyes3DGizmo gizmo = marker.AddComponent<RandomEyes3DGizmo>();

            Run(1f / 60f);
            GizmoDraw icon = Assert.Single(Gizmos.draws);
            Assert.Equal(("RandomEyesGizmo", new Vector3(1f, 2f, 3f)), (icon.icon, icon.center));

            // Gizmo draws are cleared before each drawing pass, so an empty list means the hidden
            // gizmo drew nothing.
            gizmo.showGizmo = false;
            Run(1f / 60f);
            Assert.Empty(Gizmos.draws);
        }
    }
}
