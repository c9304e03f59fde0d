/*
 * Checks SalsaUtility's resource loading against a temporary Resources folder on disk, and its
 * blending and clamping helpers against worked values.
 */
using System;
using System.IO;
using CrazyMinnow.SALSA;
using UnityEngine;
using Xunit;

namespace CrazyMinnow.SALSA.Tests
{
    /// <summary>
    /// Deriving from SceneTest clears the scene loop and seeds the random generator before each
    /// test.
    /// </summary>
    public class SalsaUtilityTests : SceneTest
    {
        [Fact]
        public void LoadResourceFindsATextureUnderAResourcesFolderOrGivesNull()
        {
            // A fresh GUID-suffixed folder keeps each run from reusing another's files.
            string assets = Path.Combine(Directory.GetCurrentDirectory(), "Assets-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(assets, "Resources"));
            File.WriteAllBytes(Path.Combine(assets, "Resources", "EyeIcon.png"), new byte[] { 0x89, 0x50, 0x4E, 0x47 });
            try
            {
                Assert.Equal("EyeIcon", SalsaUtility.LoadResource("EyeIcon").name);
                Assert.Null(SalsaUtility.LoadResource("MissingIcon"));
            }
            finally
            {
                // Deletes the whole folder tree recursively, even when an assertion above fails.
                Directory.Delete(assets, true);
            }
        }

        [Fact]
        public void BlendsStayWithinTheRangeOfMotion()
        {
            // Stepping 45 up by 10 toward 50 stops at 50, and stepping 5 down by 10 stops at 0.
            Assert.Equal(50f, SalsaUtility.LerpRangeOfMotion(45f, 10f, 50f, SalsaUtility.BlendDirection.Increment));
            Assert.Equal(0f, SalsaUtility.LerpRangeOfMotion(5f, 10f, 50f, SalsaUtility.BlendDirection.Decrement));
            Assert.Equal(90f, SalsaUtility.LerpRangeOfMotion(100f, 10f, 50f, SalsaUtility.BlendDirection.Increment));
            Assert.Equal(100f, SalsaUtility.LerpRangeOfMotion(150f, 10f, 100f, SalsaUtility.BlendDirection.Increment));

            // Eye tracking moves by at most the step toward the target: 0 toward 35 by 10 gives
            // 10, and 35 toward 30 lands on 30.
            Assert.Equal(10f, SalsaUtility.Lerp3DEyeTracking(0f, 35f, 10f));
            Assert.Equal(40f, SalsaUtility.Lerp3DEyeTracking(50f, 30f, 10f));
            Assert.Equal(30f, SalsaUtility.Lerp3DEyeTracking(35f, 30f, 10f));
            Assert.Equal(10f, SalsaUtility.Lerp3DEyeTracking(5f, 10f, 8f));

            // A step of 10 covers half the way from the origin to (2,4), and a step of 30 reaches
            // it.
            Assert.Equal(new Vector3(1f, 2f, 0f), SalsaUtility.Lerp2DEyeTracking(new Vector3(0f, 0f, 0f), new Vector3(2f, 4f, 0f), 10f));
            Assert.Equal(new Vector3(2f, 4f, 0f), SalsaUtility.Lerp2DEyeTracking(new Vector3(0f, 0f, 0f), new Vector3(2f, 4f, 0f), 30f));

            Assert.Equal(100f, SalsaUtility.ClampValue(120f, 100f));
            Assert.Equal(0f, SalsaUtility.ClampValue(-3f, 100f));
            // With a negative limit of -5, the value 20 comes back as -5.
            Assert.Equal(-5f, SalsaUtility.ClampValue(20f, -5f));
            Assert.Equal(10f, SalsaUtility.ClampValueMinMax(5f, 10f, 80f));
        }
    }
}
