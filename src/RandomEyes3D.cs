using UnityEngine;
using System.Collections;
using System.Collections.Generic;


namespace CrazyMinnow.SALSA
{
    /// <summary>
    /// Drives 3D model's eyes and eyelids. Integrated SALSA eye tracking. Works
    /// as a layered eye subsystem. Handles randomly generated custom shapes as
    /// well as internal eye shapes, all of which can be overriden and controlled
    /// externally for custom eye expressions and behaviour. Give your character
    /// life by creating engaging eyes.
    /// </summary>

    [AddComponentMenu("Crazy Minnow Studio/RandomEyes3D")]
    public class RandomEyes3D : MonoBehaviour
    {
        /// <summary>
        /// Every Start overwrites this, so with several characters it refers to the last one
        /// started.
        /// </summary>
        public static RandomEyes3D instance; /// <internal>Singleton instance of the RandomEyes3D class.</internal>
        #region Eye Shape Variables

        public string[] blendShapes = new string[0];    /// <internal>Local storage of the eye model's available blendshapes</internal>
        private Vector2 targetAffinityTimerRange = new Vector2(1f, 5f);     /// <internal>Timer ranges for the target affinity and wandering behaviour.</internal>
                                                                            
        public Salsa3D salsa3D;             ///< Reference to the SALSA3D component.
        public SkinnedMeshRenderer skinnedMeshRenderer;     ///< Reference to the 3d model's skinned mesh renderer.
        public SkinnedMeshRenderer prevSkinnedMeshRenderer; ///< Reference to the 3d model's skinned mesh renderer used for cycle checks.
        public bool getSkndMshRndr;         ///< Get current skinned mesh renderer.

        public RandomEyesLook.Position lookPosition = RandomEyesLook.Position.Forward; ///< The current 2d look position.
        public RandomEyesBlendAmounts lookAmount = new RandomEyesBlendAmounts();    ///< A class with the current blend amounts for each eye direction.

         // blendshape indices
        public int lookUpIndex;         ///< 3d model's internal look up blendshape index.
        public int lookDownIndex;       ///< 3d model's internal look down blendshape index.
        public int lookLeftIndex;       ///< 3d model's internal look left blendshape index.
        public int lookRightIndex;      ///< 3d model's internal look right blendshape index.
        public int blinkIndex;          ///< 3d model's internal blink blendshape index.

        public bool randomEyes = true;              ///< Driving stock eye shapes on/off.
        public float maxRandomInterval = 3f;        ///< Cyclic interval for look position checks. 0.25-this-val
        [Range(0, 100)]
        public float blendSpeed = 10f;              ///< Blending speed.
        [Range(0, 100)]
        public float rangeOfMotion = 100f;          ///< Blending range of motion.

        public float blinkDuration = 0.05f;         ///< Duration of the blink.
        [Range(0, 100)]
        public float blinkSpeed = 20f;              ///< Blendshape blending speed (time.deltatime unaffected).
        public float openMax = 0f;                  ///< Max open blendshape value.
        public float closeMax = 100f;               ///< Max close blendshape value.

        public GameObject eyePosition;              ///< The 3d model's left or right eye position marker.
        public GameObject eyePosVerify;             ///< Eye position verification marker.
        public GameObject lookTarget;               ///< Internal and/or external look target.
        private GameObject lookTargetInternal;      ///< Internal tracking target.
        private GameObject lookTargetPrev;          ///< Previous look target, for change checks.
        public bool targetAffinity;                 ///< Does the 3d model have affinity for broadcast (applies to first level tracking only)?
        private float targetAffinityTimer;          ///< Timer for affinity deactivity refresh, presence: 1-5 seconds.
        [Range(0,1)]
        public float targetAffinityPercentage = 0.7f; ///< Affinity percentage for tracking a target.
        public bool targetAffinityPrev;             ///< Previous affinity state check.
        public bool invertTracking;                 ///< Creative control for eye tracking alternative behaviours.
        public bool trackBehind;                    ///< Will track to the sides or behind.
        public bool blink = true;                   ///< Automated blinking.
        public float maxBlinkInterval = 5f;         ///< Cyclic interval for automated blinking.
        public bool broadcast;                      ///< Broadcast custom messages on grid position change.
        public int broadcastReceiversCount;         ///< Current broadcastReceivers count.
        public int prevBroadcastReceiversCount;     ///< Previous broadcastReceivers count, for change check.
        public bool expandBroadcast;                ///< Show broadcast receiver fields.
        public GameObject[] broadcastReceivers = new GameObject[0]; ///< Array of broadcast receiver game objects.
        public bool propagateToChildren;            ///< Use BroadcastMessage or SendMessage for message sending.
        public bool broadcastNeeded = false;        ///< Broadcasting internal. Destined to be replaced by pattern event system.
        public bool broadcastCS;                    ///< Broadcast custom messages on custom shape change.
        public int broadcastCSReceiversCount;       ///< Current broadcastCSReceivers count.
        public int prevBroadcastCSReceiversCount;   ///< Previous broadcastCSReceivers count, for change check.
        public bool expandBroadcastCS;              ///< Show broadcast Custom Shape receiver fields.
        public GameObject[] broadcastCSReceivers = new GameObject[0];///< Array of broadcast Custom Shape receiver game objects.
        public bool propagateToChildrenCS;          ///< Use BroadcastMessage or SendMessage for message sending.

        public string[] dynamicCustomShapes = new string[0];    ///< Shapes available to drive to.
        public int selectedCustomShape = 0;         ///< The custom eye shape to override trigger.
        public int noneShapeIndex = 0;              ///< Eye custom shape 'None' index. From current array creation: [AAA, BBB, CCC, None]
        public int customShapeCount = 0;            ///< The number of custom shapes compatible for driving.
        public bool expandCustomShapes;             ///< Shows the custom shape mapping.

        private Vector3 lookDirection;              ///< Look direction local space vector.
        private float currentUpVal = 0;             ///< Current up blending value.
        private float currentRightVal = 0;          ///< Current right blending value.
        private float currentLeftVal = 0;           ///< Current left blending value.
        private float currentDownVal = 0;           ///< Current down blending value.
        private float currentCloseAmount;           ///< Current eyes blink close amount.

        private RandomEyesLook.Position lastPosition;   ///< Last look position for cycle checks.
        private float randomTimer;                  ///< Timer to track random position changes.
        private float blinkTimer;                   ///< Timer to track random blink cycles.

        private bool isBlinking = false;            ///< Currently in a closed blink?
        private bool inBlinkSequence = false;       ///< Currently in the blinking sequence, including opening the eyes?

        #endregion


        #region Custom Shape Variables

        public RandomEyesCustomShape[] customShapes;    ///< Custom shapes available for driving.
        public bool randomCustomShapes = true;      ///< Randomly drive the custom shapes on/off.
        public float maxCustomShapeInterval = 3f;   ///< Cyclic interval for random custom shape checks. 0.25-this-val
        public float randomCSBlendSpeedMin = 0.75f; ///< Minimum blend speed for random custom shapes.
        public float randomCSBlendSpeedMax = 6f;    ///< Maximum blend speed for random custom shapes.
        public float randomCSRangeOfMotionMin = 20f;    ///< Minimum range of motion for random custom shapes.
        public float randomCSRangeOfMotionMax = 60f;    ///< Maximum range of motion for random custom shapes.
        public float randomCSDurationMin = 0.25f;   ///< Minimum duration for random custom shapes.
        public float randomCSDurationMax = 3.5f;    ///< Maximum duration for random custom shapes.
        private string randomShape = "";            ///< Name of the randomly chosen custom shape.

        private int prevCustomShapeCount = 0;       ///< Previous custom shape count, for change tracking.
        private bool prevRandomCustomShapes = false;    ///< Previous random custom shapes setting on or off?
        private bool[] prevIsOn;                    ///< Previous on/off states of the custom shapes
        public bool useCustomShapesOnly;            ///< Run random eyes in normal cycle, or pause under the assumption an external source is driving pickable custom shapes.

        private float currentCustomShapeVal;        ///< Current blending value.
        private float customShapeTimer;             ///< Timer to track random shape changes.
        private RandomEyesCustomShapeStatus customShape; ///< Custom shape class for relay to outside influences.

        public bool showEyeShapes = true;           ///< Internal editor variable for controlling the view of the eye shapes.
        public bool showTracking = true;            ///< Internal editor variable for controlling the view of the eye tracking settings.
        public bool showEyeProps = true;            ///< Internal editor variable for controlling the view of the eye variables.
        public bool showCustom = true;              ///< Internal editor variable for controlling the view of the subordinate eye shapes.
        public bool showBroadcast = true;           ///< Internal editor variable for controlling the view of the broadcast settings.
        public bool showBroadcastCS = true;         ///< Internal editor variable for controlling the view of the broadcast settings.
        public bool excludeEyeShapes = true;        ///< Builds custom shape array with primary eye shapes filtered out.
        #endregion


        //// --END PROPERTIES.FIELDS.VARIABLES.PARAMETERS-------------------------------------------------------------
        /// <internal>
        /// Automatically assigns the skinned mesh renderer containing the target blendshapes in editor.
        /// If the component is not added automatically, enter 'Remove Component' mode and
        /// recycle the script component (i.e., mouse over gear icon, left-click. Mouse over
        /// "Remove Component" and once highlighted in blue, left-click.
        /// </internal>
        void Reset()
        {
            if (!skinnedMeshRenderer)
            {
                // Only looks on this GameObject, so a renderer on a child has to be assigned by
                // hand.
                skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>(); // get mesh in editor and accommodate multiple characters
            }
        }

        #region Plugin Core

        /// <internal>
        /// Called on activation.
        /// </internal>
        void Start ()
        {
            instance = this;    // singleton
            lookTargetPrev = lookTarget;    // look target history tracking
            // The first affinity check interval is rolled here, 1 to 5 seconds; the loop rolls a
            // new one after each check.
            targetAffinityTimer = Random.Range(targetAffinityTimerRange.x, targetAffinityTimerRange.y);
            StartCoroutine(TargetAffinityUpdate(targetAffinityTimer));

            if (randomEyes)
            {
                // The int overload of Random.Range excludes its upper bound, so this picks one of
                // the 9 positions, 0 to 8.
                lookPosition = (RandomEyesLook.Position)Random.Range(0, 9);   // random start position
            }
            lastPosition = lookPosition;    // set last position
            blinkTimer = Time.time;         // blink timer starts ticking
            randomTimer = Time.time;        // start look position timer
            customShapeTimer = Time.time;   // start custom shape timer
            prevCustomShapeCount = customShapeCount;    // track custom shape count changes
            prevRandomCustomShapes = randomCustomShapes;    // track random custom shapes
            // Sized from the array when it is larger, so the per-shape loop in Update can read
            // prevIsOn for every shape.
            prevIsOn = new bool[customShapeCount];  // allocate array size for on/off checks
            if (customShapes != null)
            {
                if (customShapes.Length > prevIsOn.Length)
                {
                    prevIsOn = new bool[customShapes.Length];
                }
                for (int i = 0; i < customShapes.Length; i++)
                {
                    prevIsOn[i] = customShapes[i].isOn; // init value
                }
            }

            if (skinnedMeshRenderer)
            {
                // Starts from the mesh's current lid weight so the first frames ease from there
                // instead of snapping.
                currentCloseAmount = skinnedMeshRenderer.GetBlendShapeWeight(blinkIndex);
            }
        }

        /// <internal>
        /// Called on component enable. Reset.
        /// </internal>
        void OnEnable()
        {
            targetAffinityTimer = Random.Range(targetAffinityTimerRange.x, targetAffinityTimerRange.y);
            // Start launches the first affinity loop; this one only follows a later enable.
            if (prevIsOn != null) StartCoroutine(TargetAffinityUpdate(targetAffinityTimer));

            blinkTimer = Time.time;     // reset timer for idle blinking
            randomTimer = Time.time;    // reset timer for idle looking
            customShapeTimer = Time.time;   // reset random timer
            prevCustomShapeCount = customShapeCount;    // track custom shape count changes
            prevRandomCustomShapes = randomCustomShapes;    // track random custom shapes
        }

        /// <internal>
        /// Called on Unity update.
        /// Drives the character's Random Eyes blendshapes.
        /// </internal>
        void Update()
        {
            int rndShapeIndex = -1; // randomly chosen shape index from the custom shape list
            if (!useCustomShapesOnly)
            {
                // When target affinity has just been switched off while a target was dropped, the
                // internal target is restored so that tracking resumes.
                if (targetAffinityPrev && !targetAffinity && lookTargetInternal)
                {
                    SetLookTargetInternal(lookTargetInternal);
                }
                if (lookTarget)
                {
                    lookTargetInternal = lookTarget;
                }

                // A new or cleared target restarts the random-look timer, so random glancing picks
                // up right away after tracking ends.
                if (lookTargetPrev != lookTarget)
                {
                    randomTimer = Time.time;
                }

                if (blink && Time.time > blinkTimer)
                {
                    // The next blink is scheduled from the previous scheduled time, not from now,
                    // so the cadence holds even if a frame runs late. With blinkTimer 10 and
                    // maxBlinkInterval 5, the next blink falls between 11.5 and 15 seconds.
                    blinkTimer = blinkTimer + Random.Range(1.5f, maxBlinkInterval);
                    Blink(blinkDuration);
                }

                //// shut eyes control
                if (!isBlinking && !inBlinkSequence)
                {
                    if (currentCloseAmount > openMax)
                    {
                        currentCloseAmount = SalsaUtility.LerpRangeOfMotion(currentCloseAmount, 1f, openMax, SalsaUtility.BlendDirection.Decrement);
                    }
                    if (currentCloseAmount < openMax)
                    {
                        currentCloseAmount = SalsaUtility.LerpRangeOfMotion(currentCloseAmount, 1f, openMax, SalsaUtility.BlendDirection.Increment);
                    }
                    if (skinnedMeshRenderer)
                    {
                        skinnedMeshRenderer.SetBlendShapeWeight(blinkIndex, currentCloseAmount);
                    }
                }

                // Closing phase. blinkSpeed is added once per frame and is not scaled by
                // deltaTime, so the blink length depends on frame rate. With blinkSpeed 20,
                // openMax 0 and closeMax 100, the lids close in 5 frames.
                if (isBlinking && inBlinkSequence)
                {
                    if (currentCloseAmount < closeMax)
                    {
                        currentCloseAmount = currentCloseAmount + blinkSpeed;
                    }

                    currentCloseAmount = SalsaUtility.ClampValueMinMax(currentCloseAmount, openMax, closeMax);

                    if (skinnedMeshRenderer)
                    {
                        skinnedMeshRenderer.SetBlendShapeWeight(blinkIndex, currentCloseAmount);
                    }

                    // While the lids stay at closeMax and isBlinking is still true, a BlinkEyes
                    // coroutine is started every frame. The first one to finish clears isBlinking,
                    // which ends the hold and starts the opening phase.
                    if (currentCloseAmount >= closeMax)
                    {
                        StartCoroutine(BlinkEyes(blinkDuration));
                    }
                }
                // Opening phase. Runs after BlinkEyes clears isBlinking and ends the sequence once
                // the lids are back at openMax. Until then, idle easing and random look changes
                // stay off.
                if (!isBlinking && inBlinkSequence)
                {
                    if (currentCloseAmount > openMax)
                    {
                        currentCloseAmount = currentCloseAmount - blinkSpeed;
                    }

                    currentCloseAmount = SalsaUtility.ClampValueMinMax(currentCloseAmount, openMax, closeMax);

                    if (skinnedMeshRenderer)
                    {
                        skinnedMeshRenderer.SetBlendShapeWeight(blinkIndex, currentCloseAmount);
                    }

                    if (currentCloseAmount <= openMax)
                    {
                        inBlinkSequence = false;
                    }
                }
                lookAmount.blink = currentCloseAmount;

                //// eye tracking
                if (lookTargetInternal && eyePosition != null)
                {
                    // Converts the target into the eye marker's local space and normalises it, so
                    // each component lies in -1..1. A positive z means the target is in front of
                    // the eye. The z sign checks below depend on this.
                    lookDirection = eyePosition.transform.InverseTransformPoint(lookTargetInternal.transform.position).normalized;
                }
                // Tracking only runs while the target passes the front/behind rule. A target on
                // the disallowed side is dropped through SetLookTargetInternal(null), which hands
                // control back to random looking.
                if (lookTargetInternal)
                {
                    if (eyePosition != null)
                    {
                        if (targetAffinity)
                        {
                            if (lookTarget)
                            {
                                if (trackBehind)
                                {
                                    LookTracking();
                                    SetLookTargetInternal(lookTargetInternal);
                                }
                                else
                                {
                                    // Normal tracking follows targets in front (z > 0);
                                    // invertTracking follows only targets behind (z < 0). A target
                                    // exactly at z == 0 never passes the tracking test.
                                    if (!invertTracking)
                                    {
                                        if (lookDirection.z > 0)
                                        {
                                            LookTracking();
                                            SetLookTargetInternal(lookTargetInternal);
                                        }
                                        else
                                        {
                                            SetLookTargetInternal(null);
                                        }
                                    }
                                    else if (invertTracking && lookDirection.z < 0)
                                    {
                                        LookTracking();
                                        SetLookTargetInternal(lookTargetInternal);
                                    }
                                    else
                                    {
                                        SetLookTargetInternal(null);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (trackBehind)
                            {
                                LookTracking();
                                SetLookTargetInternal(lookTargetInternal);
                            }
                            else
                            {
                                if (!invertTracking)
                                {
                                    if (lookDirection.z > 0)
                                    {
                                        LookTracking();
                                        SetLookTargetInternal(lookTargetInternal);
                                    }
                                    else
                                    {
                                        SetLookTargetInternal(null);
                                    }
                                }
                                else if (invertTracking && lookDirection.z < 0)
                                {
                                    LookTracking();
                                    SetLookTargetInternal(lookTargetInternal);
                                }
                                else
                                {
                                    SetLookTargetInternal(null);
                                }
                            }
                        }
                    }
                }

                // Random look positions are driven only when there is no look target.
                // UpdatePositions runs every frame so the blend keeps easing toward the chosen
                // position.
                if (!lookTarget)    // non-tracking mode
                {
                    UpdatePositions();

                    if (randomEyes)
                    {
                        if (!isBlinking && Time.time > randomTimer)
                        {
                            // Like the blink timer, this advances from its last scheduled value,
                            // giving a gap of 0.25 s up to maxRandomInterval between changes.
                            randomTimer = randomTimer + Random.Range(0.25f, maxRandomInterval);

                            lookPosition = (RandomEyesLook.Position) Random.Range(0, 9);
                            // Rerolls until the new position differs from the last one. With 9
                            // positions, each roll repeats with a 1 in 9 chance, so the loop ends
                            // quickly.
                            while (lastPosition == lookPosition)
                            {
                                lookPosition = (RandomEyesLook.Position) Random.Range(0, 9);
                            }
                            Look(lookPosition);
                            lastPosition = lookPosition;
                        }
                    }
                }
            }

            // When the shape count changes, the history array is rebuilt from the current isOn
            // states. This keeps the stale history from firing change messages for every shape.
            if (prevCustomShapeCount != customShapeCount)
            {
                prevIsOn = new bool[customShapeCount];  // reallocate prev
                if (customShapes != null)
                {
                    for (int i = 0; i < customShapes.Length; i++)
                    {
                        prevIsOn[i] = customShapes[i].isOn; // re-init value
                    }
                }
            }

            if (customShapes != null)
            {
                for (int i = 0; i < customShapes.Length; i++)
                {
                    // A message is sent only when a shape's isOn flips. prevIsOn is updated only
                    // while broadcastCS is on, so turning broadcasting on later reports any flips
                    // that happened while it was off.
                    if (broadcastCS && prevIsOn[i] != customShapes[i].isOn)
                    {
                        customShape = new RandomEyesCustomShapeStatus();
                        customShape.instance = this;
                        customShape.shapeIndex = customShapes[i].shapeIndex;
                        customShape.shapeName = customShapes[i].shapeName;
                        customShape.overrideOn = customShapes[i].overrideOn;
                        customShape.isOn = customShapes[i].isOn;
                        customShape.blendSpeed = customShapes[i].blendSpeed;
                        customShape.rangeOfMotion = customShapes[i].rangeOfMotion;
                        CustomShapeChanged(customShape);
                        prevIsOn[i] = customShapes[i].isOn;
                    }
                }

                if (customShapes.Length > 0)
                {
                    // The count only grows here to match the array, so
                    // RebuildCurrentCustomShapeList sizes dynamicCustomShapes to cover every
                    // shape.
                    if (customShapes.Length > customShapeCount)
                    {
                        customShapeCount = customShapes.Length;
                    }
                    if (dynamicCustomShapes != null && dynamicCustomShapes.Length > 0)
                    {
                        if (selectedCustomShape < dynamicCustomShapes.Length)
                        {
                            // With "None" selected, only shapes whose override is on are driven up
                            // to their range of motion; all the others fade toward zero by their
                            // own blendSpeed per frame.
                            if (dynamicCustomShapes[selectedCustomShape] == "None")
                            {
                                for (int i = 0; i < customShapes.Length; i++)
                                {
                                    if (customShapes[i].overrideOn == false) //custom shape override
                                    {
                                        if (skinnedMeshRenderer)
                                        {
                                            currentCustomShapeVal = skinnedMeshRenderer.GetBlendShapeWeight(customShapes[i].shapeIndex);
                                        }
                                        if (currentCustomShapeVal > 0)
                                        {
                                            currentCustomShapeVal = currentCustomShapeVal - customShapes[i].blendSpeed;
                                            // The fade stops at zero, and reaching it is what
                                            // marks the shape off. isOn therefore flips only at
                                            // the ends of the range.
                                            if (currentCustomShapeVal <= 0)
                                            {
                                                currentCustomShapeVal = 0;
                                                customShapes[i].isOn = false;
                                            }
                                            if (skinnedMeshRenderer)
                                            {
                                                skinnedMeshRenderer.SetBlendShapeWeight(customShapes[i].shapeIndex, currentCustomShapeVal);
                                            }
                                        }
                                    }
                                    else // not overridden
                                    {
                                        if (skinnedMeshRenderer)
                                        {
                                            currentCustomShapeVal = skinnedMeshRenderer.GetBlendShapeWeight(customShapes[i].shapeIndex);
                                        }
                                        currentCustomShapeVal = SalsaUtility.LerpRangeOfMotion(currentCustomShapeVal, customShapes[i].blendSpeed, customShapes[i].rangeOfMotion, SalsaUtility.BlendDirection.Increment);

                                        if (skinnedMeshRenderer)
                                        {
                                            skinnedMeshRenderer.SetBlendShapeWeight(customShapes[i].shapeIndex, currentCustomShapeVal);
                                        }

                                        // isOn becomes true only on an exact match with
                                        // rangeOfMotion. This relies on LerpRangeOfMotion landing
                                        // exactly on the range.
                                        if (currentCustomShapeVal == customShapes[i].rangeOfMotion)
                                        {
                                            customShapes[i].isOn = true;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                for (int i = 0; i < customShapes.Length; i++)
                                {
                                    // A shape is held rather than faded if its override is on or
                                    // it is the current selection. Because selectedCustomShape
                                    // indexes dynamicCustomShapes, the position i is compared
                                    // here, and the name is compared below.
                                    if (customShapes[i].overrideOn == false && i != selectedCustomShape) //custom shape override
                                    {
                                        if (skinnedMeshRenderer)
                                        {
                                            currentCustomShapeVal = skinnedMeshRenderer.GetBlendShapeWeight(customShapes[i].shapeIndex);
                                        }
                                        if (currentCustomShapeVal > 0)
                                        {
                                            currentCustomShapeVal = currentCustomShapeVal - customShapes[i].blendSpeed;
                                            if (currentCustomShapeVal <= 0)
                                            {
                                                currentCustomShapeVal = 0;
                                                customShapes[i].isOn = false;
                                            }
                                            skinnedMeshRenderer.SetBlendShapeWeight(customShapes[i].shapeIndex, currentCustomShapeVal);
                                        }
                                    }

                                    if (customShapes[i].overrideOn == true || dynamicCustomShapes[selectedCustomShape] == customShapes[i].shapeName) // not overridden
                                    {
                                        if (skinnedMeshRenderer)
                                        {
                                            currentCustomShapeVal = skinnedMeshRenderer.GetBlendShapeWeight(customShapes[i].shapeIndex);
                                        }
                                        currentCustomShapeVal = SalsaUtility.LerpRangeOfMotion(currentCustomShapeVal, customShapes[i].blendSpeed, customShapes[i].rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                                        if (skinnedMeshRenderer)
                                        {
                                            skinnedMeshRenderer.SetBlendShapeWeight(customShapes[i].shapeIndex, currentCustomShapeVal);
                                        }

                                        if (currentCustomShapeVal == customShapes[i].rangeOfMotion)
                                        {
                                            customShapes[i].isOn = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                if (randomCustomShapes && customShapes.Length > 0)
                {
                    // Restarting the timer when random shapes are switched back on prevents a
                    // burst of overdue picks for the time spent off.
                    if (prevRandomCustomShapes != randomCustomShapes)
                    {
                        customShapeTimer = Time.time;
                        prevRandomCustomShapes = randomCustomShapes;
                    }

                    if (Time.time > customShapeTimer)
                    {
                        rndShapeIndex = Random.Range(0, customShapes.Length);
                        randomShape = customShapes[rndShapeIndex].shapeName;
                        // A pick that is overridden, marked notRandom or unnamed is simply
                        // rerolled on the next frame, because the timer only advances after a
                        // successful pick.
                        if (randomShape != "" &&
                            customShapes[rndShapeIndex].overrideOn == false
                            && customShapes[rndShapeIndex].notRandom == false)
                        {
                            SetCustomShapeBlendSpeed(randomShape, Random.Range(randomCSBlendSpeedMin, randomCSBlendSpeedMax));
                            SetCustomShapeRangeOfMotion(randomShape, Random.Range(randomCSRangeOfMotionMin, randomCSRangeOfMotionMax));
                            // The float overload starts a coroutine that turns the override on and
                            // then off after the random duration. The speed and range set just
                            // above stay on the shape afterwards.
                            SetCustomShapeOverride(randomShape, Random.Range(randomCSDurationMin, randomCSDurationMax));
                            customShapeTimer = customShapeTimer + Random.Range(0.25f, maxCustomShapeInterval);
                        }
                    }
                }
            }
            // History is recorded at the end of the frame so that the change checks at the top of
            // the next Update see any edits made in between.
            prevCustomShapeCount = customShapeCount;
            prevRandomCustomShapes = randomCustomShapes;
            lookTargetPrev = lookTarget;
            targetAffinityPrev = targetAffinity;
        }

        /// <internal>
        /// Blink update coroutine.
        /// </internal>
        private IEnumerator BlinkEyes(float duration)
        {
            // Holds the lids shut for duration seconds. The opening phase starts once isBlinking
            // clears.
            yield return new WaitForSeconds(duration);
            isBlinking = false;
        }

        /// <summary>
        /// updates the position or look direction of the 3d model's eyes (local eyes)
        /// </summary>
        void LookTracking()
        {
            if (lookDirection.y > 0)    // look up
            {
                // y = 0.5 gives a lookUp target of 50, later capped by rangeOfMotion.
                lookAmount.lookUp = Mathf.Abs(100f * lookDirection.y);
                currentUpVal = SalsaUtility.Lerp3DEyeTracking(currentUpVal, lookAmount.lookUp, blendSpeed);

                // The opposite shape is pulled down by blendSpeed per frame so the two never
                // fight. The clamps below stop it from going under zero.
                currentDownVal = currentDownVal - blendSpeed;
                lookAmount.lookDown = 0f;
            }
            if (lookDirection.y < 0)    // look down
            {
                lookAmount.lookDown = Mathf.Abs(100f * lookDirection.y);
                currentDownVal = SalsaUtility.Lerp3DEyeTracking(currentDownVal, lookAmount.lookDown, blendSpeed);

                currentUpVal = currentUpVal - blendSpeed;
                lookAmount.lookUp = 0f;
            }

            // invertTracking swaps which side of the x axis drives left and right, mirroring the
            // gaze for targets behind the eye.
            if (invertTracking)
            {
                if (lookDirection.x < 0)    // look right
                {
                    lookAmount.lookRight = Mathf.Abs(100f * lookDirection.x);
                    currentRightVal = SalsaUtility.Lerp3DEyeTracking(currentRightVal, lookAmount.lookRight, blendSpeed);

                    currentLeftVal = currentLeftVal - blendSpeed;
                    lookAmount.lookLeft = 0f;
                }
                if (lookDirection.x > 0)    // look left
                {
                    lookAmount.lookLeft = Mathf.Abs(100f * lookDirection.x);
                    currentLeftVal = SalsaUtility.Lerp3DEyeTracking(currentLeftVal, lookAmount.lookLeft, blendSpeed);

                    currentRightVal = currentRightVal - blendSpeed;
                    lookAmount.lookRight = 0f;
                }
            }
            else
            {
                if (lookDirection.x < 0)    // look left
                {
                    lookAmount.lookLeft = Mathf.Abs(100f * lookDirection.x);
                    currentLeftVal = SalsaUtility.Lerp3DEyeTracking(currentLeftVal, lookAmount.lookLeft, blendSpeed);

                    currentRightVal = currentRightVal - blendSpeed;
                    lookAmount.lookRight = 0f;
                }
                if (lookDirection.x > 0)    // look right
                {
                    lookAmount.lookRight = Mathf.Abs(100f * lookDirection.x);
                    currentRightVal = SalsaUtility.Lerp3DEyeTracking(currentRightVal, lookAmount.lookRight, blendSpeed);

                    currentLeftVal = currentLeftVal - blendSpeed;
                    lookAmount.lookLeft = 0f;
                }
            }

            // ensure bounding
            currentUpVal = SalsaUtility.ClampValue(currentUpVal, rangeOfMotion);
            currentDownVal = SalsaUtility.ClampValue(currentDownVal, rangeOfMotion);
            currentLeftVal = SalsaUtility.ClampValue(currentLeftVal, rangeOfMotion);
            currentRightVal = SalsaUtility.ClampValue(currentRightVal, rangeOfMotion);

            if (skinnedMeshRenderer)
            {
                // apply change to 3d model's looking blendshapes.
                skinnedMeshRenderer.SetBlendShapeWeight(lookUpIndex, currentUpVal);
                skinnedMeshRenderer.SetBlendShapeWeight(lookDownIndex, currentDownVal);
                skinnedMeshRenderer.SetBlendShapeWeight(lookLeftIndex, currentLeftVal);
                skinnedMeshRenderer.SetBlendShapeWeight(lookRightIndex, currentRightVal);
            }
        }

        /// <summary>
        /// updates the position or look direction of the 3d model's eyes (non-tracking mode)
        /// </summary>
        void UpdatePositions()
        {
            RandomEyesLookStatus randEyesStatus;
            switch (lookPosition)
            {
                case RandomEyesLook.Position.UpRight: // up right
                    // Each position raises its own shapes and lowers the rest by blendSpeed per
                    // frame, up to rangeOfMotion. Diagonals raise two shapes at once.
                    currentUpVal = SalsaUtility.LerpRangeOfMotion(currentUpVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                    currentRightVal = SalsaUtility.LerpRangeOfMotion(currentRightVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                    currentLeftVal = SalsaUtility.LerpRangeOfMotion(currentLeftVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentDownVal = SalsaUtility.LerpRangeOfMotion(currentDownVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    // A status message goes out once per Look call, only after the position is
                    // fully reached, and broadcastNeeded is then cleared.
                    if (broadcast && broadcastNeeded)
                    {
                        if (currentUpVal >= rangeOfMotion && currentRightVal >= rangeOfMotion)
                        {
                            randEyesStatus = new RandomEyesLookStatus();
                            randEyesStatus.instance = this;
                            randEyesStatus.lookPosition = RandomEyesLook.Position.UpRight;
                            randEyesStatus.blendSpeed = blendSpeed;
                            randEyesStatus.rangeOfMotion = rangeOfMotion;
                            LookStatusChanged(randEyesStatus);
                            broadcastNeeded = false;
                        }
                    }
                    break;
                case RandomEyesLook.Position.Up: // up
                    currentUpVal = SalsaUtility.LerpRangeOfMotion(currentUpVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                    currentRightVal = SalsaUtility.LerpRangeOfMotion(currentRightVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentLeftVal = SalsaUtility.LerpRangeOfMotion(currentLeftVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentDownVal = SalsaUtility.LerpRangeOfMotion(currentDownVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    if (broadcast && broadcastNeeded)
                    {
                        if (currentUpVal >= rangeOfMotion)
                        {
                            randEyesStatus = new RandomEyesLookStatus();
                            randEyesStatus.instance = this;
                            randEyesStatus.lookPosition = RandomEyesLook.Position.Up;
                            randEyesStatus.blendSpeed = blendSpeed;
                            randEyesStatus.rangeOfMotion = rangeOfMotion;
                            LookStatusChanged(randEyesStatus);
                            broadcastNeeded = false;
                        }
                    }
                    break;
                case RandomEyesLook.Position.UpLeft: // up left
                    currentUpVal = SalsaUtility.LerpRangeOfMotion(currentUpVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                    currentRightVal = SalsaUtility.LerpRangeOfMotion(currentRightVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentLeftVal = SalsaUtility.LerpRangeOfMotion(currentLeftVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                    currentDownVal = SalsaUtility.LerpRangeOfMotion(currentDownVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    if (broadcast && broadcastNeeded)
                    {
                        if (currentUpVal >= rangeOfMotion && currentLeftVal >= rangeOfMotion)
                        {
                            randEyesStatus = new RandomEyesLookStatus();
                            randEyesStatus.instance = this;
                            randEyesStatus.lookPosition = RandomEyesLook.Position.UpLeft;
                            randEyesStatus.blendSpeed = blendSpeed;
                            randEyesStatus.rangeOfMotion = rangeOfMotion;
                            LookStatusChanged(randEyesStatus);
                            broadcastNeeded = false;
                        }
                    }
                    break;
                case RandomEyesLook.Position.Right: // right
                    currentUpVal = SalsaUtility.LerpRangeOfMotion(currentUpVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentRightVal = SalsaUtility.LerpRangeOfMotion(currentRightVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                    currentLeftVal = SalsaUtility.LerpRangeOfMotion(currentLeftVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentDownVal = SalsaUtility.LerpRangeOfMotion(currentDownVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    if (broadcast && broadcastNeeded)
                    {
                        if (currentRightVal >= rangeOfMotion)
                        {
                            randEyesStatus = new RandomEyesLookStatus();
                            randEyesStatus.instance = this;
                            randEyesStatus.lookPosition = RandomEyesLook.Position.Right;
                            randEyesStatus.blendSpeed = blendSpeed;
                            randEyesStatus.rangeOfMotion = rangeOfMotion;
                            LookStatusChanged(randEyesStatus);
                            broadcastNeeded = false;
                        }
                    }
                    break;
                case RandomEyesLook.Position.Forward: // forward
                    currentUpVal = SalsaUtility.LerpRangeOfMotion(currentUpVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentRightVal = SalsaUtility.LerpRangeOfMotion(currentRightVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentLeftVal = SalsaUtility.LerpRangeOfMotion(currentLeftVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentDownVal = SalsaUtility.LerpRangeOfMotion(currentDownVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    if (broadcast && broadcastNeeded)
                    {
                        // Forward counts as reached only when all four weights are exactly zero.
                        if (currentUpVal == 0.0 && currentRightVal == 0.0 && currentLeftVal == 0.0 && currentDownVal == 0.0)
                        {
                            randEyesStatus = new RandomEyesLookStatus();
                            randEyesStatus.instance = this;
                            randEyesStatus.lookPosition = RandomEyesLook.Position.Forward;
                            randEyesStatus.blendSpeed = blendSpeed;
                            randEyesStatus.rangeOfMotion = rangeOfMotion;
                            LookStatusChanged(randEyesStatus);
                            broadcastNeeded = false;
                        }
                    }
                    break;
                case RandomEyesLook.Position.Left: // left
                    currentUpVal = SalsaUtility.LerpRangeOfMotion(currentUpVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentRightVal = SalsaUtility.LerpRangeOfMotion(currentRightVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentLeftVal = SalsaUtility.LerpRangeOfMotion(currentLeftVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                    currentDownVal = SalsaUtility.LerpRangeOfMotion(currentDownVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    if (broadcast && broadcastNeeded)
                    {
                        if (currentLeftVal >= rangeOfMotion)
                        {
                            randEyesStatus = new RandomEyesLookStatus();
                            randEyesStatus.instance = this;
                            randEyesStatus.lookPosition = RandomEyesLook.Position.Left;
                            randEyesStatus.blendSpeed = blendSpeed;
                            randEyesStatus.rangeOfMotion = rangeOfMotion;
                            LookStatusChanged(randEyesStatus);
                            broadcastNeeded = false;
                        }
                    }
                    break;
                case RandomEyesLook.Position.DownRight: // down right
                    currentUpVal = SalsaUtility.LerpRangeOfMotion(currentUpVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentRightVal = SalsaUtility.LerpRangeOfMotion(currentRightVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                    currentLeftVal = SalsaUtility.LerpRangeOfMotion(currentLeftVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentDownVal = SalsaUtility.LerpRangeOfMotion(currentDownVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                    if (broadcast && broadcastNeeded)
                    {
                        if (currentRightVal >= rangeOfMotion && currentDownVal >= rangeOfMotion)
                        {
                            randEyesStatus = new RandomEyesLookStatus();
                            randEyesStatus.instance = this;
                            randEyesStatus.lookPosition = RandomEyesLook.Position.DownRight;
                            randEyesStatus.blendSpeed = blendSpeed;
                            randEyesStatus.rangeOfMotion = rangeOfMotion;
                            LookStatusChanged(randEyesStatus);
                            broadcastNeeded = false;
                        }
                    }
                    break;
                case RandomEyesLook.Position.Down: // down
                    currentUpVal = SalsaUtility.LerpRangeOfMotion(currentUpVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentRightVal = SalsaUtility.LerpRangeOfMotion(currentRightVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentLeftVal = SalsaUtility.LerpRangeOfMotion(currentLeftVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentDownVal = SalsaUtility.LerpRangeOfMotion(currentDownVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                    if (broadcast && broadcastNeeded)
                    {
                        if (currentDownVal >= rangeOfMotion)
                        {
                            randEyesStatus = new RandomEyesLookStatus();
                            randEyesStatus.instance = this;
                            randEyesStatus.lookPosition = RandomEyesLook.Position.Down;
                            randEyesStatus.blendSpeed = blendSpeed;
                            randEyesStatus.rangeOfMotion = rangeOfMotion;
                            LookStatusChanged(randEyesStatus);
                            broadcastNeeded = false;
                        }
                    }
                    break;
                case RandomEyesLook.Position.DownLeft: // down left
                    currentUpVal = SalsaUtility.LerpRangeOfMotion(currentUpVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentRightVal = SalsaUtility.LerpRangeOfMotion(currentRightVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Decrement);
                    currentLeftVal = SalsaUtility.LerpRangeOfMotion(currentLeftVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                    currentDownVal = SalsaUtility.LerpRangeOfMotion(currentDownVal, blendSpeed, rangeOfMotion, SalsaUtility.BlendDirection.Increment);
                    if (broadcast && broadcastNeeded)
                    {
                        if (currentLeftVal >= rangeOfMotion && currentDownVal >= rangeOfMotion)
                        {
                            randEyesStatus = new RandomEyesLookStatus();
                            randEyesStatus.instance = this;
                            randEyesStatus.lookPosition = RandomEyesLook.Position.DownLeft;
                            randEyesStatus.blendSpeed = blendSpeed;
                            randEyesStatus.rangeOfMotion = rangeOfMotion;
                            LookStatusChanged(randEyesStatus);
                            broadcastNeeded = false;
                        }
                    }
                    break;
            }
            // Mirrors the weights into lookAmount so other code can read the current gaze.
            lookAmount.lookUp = currentUpVal;
            lookAmount.lookDown = currentDownVal;
            lookAmount.lookLeft = currentLeftVal;
            lookAmount.lookRight = currentRightVal;

            if (skinnedMeshRenderer)
            {
                skinnedMeshRenderer.SetBlendShapeWeight(lookUpIndex, currentUpVal);
                skinnedMeshRenderer.SetBlendShapeWeight(lookRightIndex, currentRightVal);
                skinnedMeshRenderer.SetBlendShapeWeight(lookLeftIndex, currentLeftVal);
                skinnedMeshRenderer.SetBlendShapeWeight(lookDownIndex, currentDownVal);
            }
        }

        /// <internal>
        /// Target affinity update coroutine.
        /// </internal>
        private IEnumerator TargetAffinityUpdate(float updateDelay)
        {
            while (true)
            {
                // Picks up a target that was set directly on the field, or changed there, so that
                // the affinity check works on the current target.
                if (lookTarget && !lookTargetInternal)
                {
                    lookTargetInternal = lookTarget;
                }

                if (lookTarget && lookTargetInternal && lookTarget != lookTargetInternal)
                {
                    lookTargetInternal = lookTarget;
                }

                if (targetAffinity)
                {
                    // Random.value covers 0..1 inclusive. With a percentage of 0.7, about 70% of
                    // checks keep the target and the rest drop it.
                    if (Random.value <= targetAffinityPercentage)
                    {
                        if (lookTargetInternal && eyePosition != null)
                        {
                            lookDirection = eyePosition.transform.InverseTransformPoint(lookTargetInternal.transform.position).normalized;
                            if (trackBehind)
                            {
                                SetLookTargetInternal(lookTargetInternal);
                            }
                            else
                            {
                                // Uses the same front/behind rule as Update. A target at z == 0
                                // matches neither test and is left unchanged.
                                if (!invertTracking && lookDirection.z > 0 || invertTracking && lookDirection.z < 0)
                                {
                                    SetLookTargetInternal(lookTargetInternal);
                                }

                                if (!invertTracking && lookDirection.z < 0 || invertTracking && lookDirection.z > 0)
                                {
                                    SetLookTargetInternal(null);
                                }
                            }
                        }
                    }
                    else
                    {
                        SetLookTargetInternal(null);
                    }
                }

                yield return new WaitForSeconds(updateDelay);
                targetAffinityTimer = Random.Range(targetAffinityTimerRange.x, targetAffinityTimerRange.y);
                updateDelay = targetAffinityTimer;
            }
        }

        /// <internal>
        /// Custom shape override coroutine.
        /// </internal>
        IEnumerator SetCustomShapeOverrideDuration(string shapeName, float duration)
        {
            SetCustomShapeOverride(shapeName, true);
            yield return new WaitForSeconds(duration);
            SetCustomShapeOverride(shapeName, false);
        }

        /// <internal>
        /// Custom shape override coroutine.
        /// </internal>
        IEnumerator SetCustomShapeOverrideDuration(int shapeIndex, float duration)
        {
            SetCustomShapeOverride(shapeIndex, true);
            yield return new WaitForSeconds(duration);
            SetCustomShapeOverride(shapeIndex, false);
        }

        /// <internal>
        /// Custom shape override duration coroutine.
        /// </internal>
        IEnumerator SetCustomShapeDuration(string shapeName, float duration)
        {
            SetCustomShape(shapeName);
            yield return new WaitForSeconds(duration);
            // Choosing "None" when the duration ends returns the shapes to the random or override
            // cycle.
            SetCustomShape(null);
        }

        /// <internal>
        /// Custom shape override coroutine.
        /// </internal>
        IEnumerator SetCustomShapeDuration(int shapeIndex, float duration)
        {
            SetCustomShape(shapeIndex);
            yield return new WaitForSeconds(duration);
            SetCustomShape(null);
        }
        #endregion


        #region Messaging & Notification

        /// <internal>
        /// Message sending using either BroadcastMessage or SendMessage for on look status change.
        /// </internal>
        private void LookStatusChanged(RandomEyesLookStatus randomEyesStatus)
        {
            if (broadcastReceivers.Length > 0)
            {
                // Keeps the stored receiver counts in line with the array when receivers are
                // added.
                if (broadcastReceivers.Length > broadcastReceiversCount)
                {
                    broadcastReceiversCount = broadcastReceivers.Length;
                    prevBroadcastReceiversCount = broadcastReceiversCount;
                }

                // BroadcastMessage also reaches the receivers' children, while SendMessage reaches
                // only the receiver object itself. DontRequireReceiver suppresses the error when
                // no method matches.
                if (propagateToChildren)
                {
                    for (int i = 0; i < broadcastReceivers.Length; i++)
                    {
                        broadcastReceivers[i].BroadcastMessage("RandomEyes_OnLookStatusChanged", randomEyesStatus, SendMessageOptions.DontRequireReceiver);
                    }
                }
                else
                {
                    for (int i = 0; i < broadcastReceivers.Length; i++)
                    {
                        broadcastReceivers[i].SendMessage("RandomEyes_OnLookStatusChanged", randomEyesStatus, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }

        /// <internal>
        /// Message sending using either BroadcastMessage or SendMessage for on custom shape change.
        /// </internal>
        private void CustomShapeChanged(RandomEyesCustomShapeStatus customShape)
        {
            if (broadcastCSReceivers.Length > 0)
            {
                if (propagateToChildrenCS)
                {
                    for (int i = 0; i < broadcastCSReceivers.Length; i++)
                    {
                        broadcastCSReceivers[i].BroadcastMessage("RandomEyes_OnCustomShapeChanged", customShape, SendMessageOptions.DontRequireReceiver);
                    }
                }
                else
                {
                    for (int i = 0; i < broadcastCSReceivers.Length; i++)
                    {
                        broadcastCSReceivers[i].SendMessage("RandomEyes_OnCustomShapeChanged", customShape, SendMessageOptions.DontRequireReceiver);
                    }
                }
            }
        }

        /// <internal>
        /// Programmatic building of the custom emote array - excludes eye shapes.
        /// </internal>
        private void SetCustomShapeExcludeEyes(bool status)
        {
            excludeEyeShapes = status;
        }

        /// <internal>
        /// Programmatic building of the custom emote array - excludes Salsa shapes.
        /// </internal>
        private void SetCustomShapeExcludeMouth(Salsa3D salsa3D)
        {
            this.salsa3D = salsa3D;
        }
        #endregion


        #region Eye Control Methods

        /// <summary>
        /// Set look position of the 3d model's eyes.
        /// </summary>
        /// <param name="position">RandomEyesLook.Position enum value, e.g., RandomEyesLook.Position.Up. Blink is ignored.</param>
        /// <example>
        /// <para><b>Script Example: position triggering</b></para>
        /// <para>This example sets the look position of the random eyes object
        /// directly, using a reference to the random eyes component.</para>
        /// <code>
        /// gameObject.GetComponent<RandomEyes3D>().Look(RandomEyesLook.Position.Forward);
        /// </code>
        /// </example>
        public void Look(RandomEyesLook.Position position)
        {
            // Blink is a member of the position enum but not a look direction, so it is ignored
            // here; use Blink() instead.
            if (position == RandomEyesLook.Position.Blink)
            {
                return;
            }

            lookPosition = position;
            // Arms a single status broadcast for this position, which UpdatePositions sends once
            // the blend arrives.
            broadcastNeeded = true;
        }

        /// <summary>
        /// Equivalent to adjusting the r.o.m. slider in the RandomEyes3D inspector.
        /// Sets the blendshape blending range of motion to use when driving the 3d
        /// model internal eye blendshapes.
        /// </summary>
        /// <param name="range">0-100 float</param>
        public void SetRangeOfMotion(float range)
        {
            // The inspector slider is limited to 0..100, and this keeps scripted values within the
            // same 100 cap.
            rangeOfMotion = SalsaUtility.ClampValue(range, 100);
        }

        /// <summary>
        /// Equivalent to adjusting the blend speed slider in the RandomEyes3d
        /// inspector. Sets the blend speed to use when driving the 3d
        /// model internal eyes blendshapes.
        /// </summary>
        /// <param name="speed">0-100 float</param>
        public void SetBlendSpeed(float speed)
        {
            blendSpeed = SalsaUtility.ClampValue(speed, 100);
        }

        /// <summary>
        /// Triggers the blink sequence on demand.
        /// </summary>
        /// <param name="duration">The time in seconds to allow the character's eyelids to stay shut.</param>
        /// <example>
        /// <para><b>Script Example: Blinking</b></para>
        /// <para>This example triggers the random eyes object to blink (close) the
        /// eyes for 0.25s</para>
        /// <code>
        /// // Close the eyes by 0.25 seconds, then return to previous eye shape/state.
        /// gameObject.GetComponent<RandomEyes3D>().Blink(0.25f);
        /// </code>
        /// </example>
        public void Blink(float duration)
        {
            // Both flags start the closing phase in Update. Setting only one of them would run a
            // different phase.
            isBlinking = true;
            inBlinkSequence = true;

            StopCoroutine("Look");
            SetBlinkDuration(duration);
        }

        /// <internal>
        /// Same as SetLookTarget except this manages the external call for track target object.
        /// </internal>
        private void SetLookTargetInternal(GameObject obj)
        {
            // Clearing a target restarts the random timer and removes lookTarget, but leaves
            // lookTargetInternal, so Update can restore it when affinity is switched off.
            if (!obj && lookTarget)
            {
                randomTimer = Time.time;   // not tracking, start random look position activity
                lookTarget = null;
            }
            if (obj)
            {
                randomTimer = Time.time;   // tracking, stop: set non-tracking random position timer immediately
                lookTargetInternal = obj;
                lookTarget = obj;
            }
        }

        /// <summary>
        /// Allows for tracking a different object.
        /// </summary>
        /// <param name="obj">Other objects in the world.</param>
        /// <example>
        /// <para><b>Script Example: Setting a look target</b></para>
        /// <para>This example sets character to track the object that owns the script
        /// this code was called from. To set to off, give null and it will revert
        /// back to random eyes from current eye look position.</para>
        /// <code>
        /// SetLookTarget(gameObject);  // track target object
        /// SetLookTarget(null);        // turn off tracking (when gameObject destroyed, use null)
        ///
        /// obj.GetComponent<RandomEyes3D>().SetLookTarget(gameObject);     // track target object from another script
        /// </code>
        /// </example>
        public void SetLookTarget(GameObject obj)
        {
            if (!obj)
            {
                // reset random eye look position timer
                if (lookTargetInternal || lookTarget)
                {
                    lookTargetInternal = null;
                    SetLookTargetInternal(obj);
                }
            }

            // Setting the same target again is a no-op and does not restart the random-look timer.
            if (obj && obj != lookTargetInternal)
            {
                lookTargetInternal = obj;
                SetLookTargetInternal(obj);
            }
        }

        /// <summary>
        /// When on, the 3d model periodically rolls against the target affinity
        /// percentage to decide whether to keep tracking its look target or to
        /// return to random eye movement.
        /// </summary>
        /// <param name="status">True to enable target affinity.</param>
        /// <example>
        /// <para><b>Script Example: SetTargetAffinity</b></para>
        /// <pre>obj.GetComponent<RandomEyes3D>().SetTargetAffinity(false);</pre>
        /// </example>
        public void SetTargetAffinity(bool status)
        {
            targetAffinity = status;
        }

        /// <summary>
        /// Sets the target affinity percentage. On each affinity check the 3d model
        /// rolls a random value against its affinity percentage, 0-1.0. Less than or
        /// equal to the threshold means the model will track its look target. Above
        /// it, means it will ignore its look target and return to random look behaviour.
        /// <para>If Target Affinity is off this setting is ignored.</para>
        /// </summary>
        /// <param name="percent">0-1 float, representing 0-100%</param>
        /// <example>
        /// <para><b>Script Example: SetAffinityPercentage</b></para>
        /// <pre>obj.GetComponent<RandomEyes3D>().SetAffinityPercentage(0.65f);</pre>
        /// </example>
        public void SetAffinityPercentage(float percent)
        {
            // Keeps the percentage within 0..1, the range Random.value is compared against.
            targetAffinityPercentage = Mathf.Clamp(percent, 0, 1f);
        }

        /// <summary>
        /// Equivalent to toggling the Random Eyes checkbox in the inspector.
        /// Describes whether the 3d model should handle natural eye movements with its
        /// internal eye blendshapes.
        /// </summary>
        /// <param name="status">True enables random look positions, false disables them.</param>
        public void SetRandomEyes(bool status)
        {
            randomEyes = status;
            // Restarting both timers avoids a burst of catch-up blinks and looks after toggling.
            blinkTimer = Time.time;     // new blinking wait time
            randomTimer = Time.time;    // new non-tracking random look position timer
        }

        /// <summary>
        /// Equivalent to toggling the blink checkbox in the inspector.
        /// Describes whether the 3d model should automatically blink or not.
        /// </summary>
        /// <param name="status">True and the 3d model will blink automatically. False and it will not.</param>
        public void SetBlink(bool status)
        {
            blink = status;
            blinkTimer = Time.time;     // restart the blink schedule from now
        }

        /// <summary>
        /// Sets the duration of the blink before automatically re-opening the eyes.
        /// </summary>
        /// <param name="duration">Seconds as a float.</param>
        public void SetBlinkDuration(float duration)
        {
            blinkDuration = duration;
        }

        /// <summary>
        /// Sets the speed at which the blink shapes are driven, both open and close.
        /// </summary>
        /// <param name="speed">Amount applied per update, not modified by deltaTime.</param>
        public void SetBlinkSpeed(float speed)
        {
            blinkSpeed = speed;
        }

        /// <summary>
        /// Sets the blink shape value used when the eyes are fully open.
        /// </summary>
        /// <param name="max">Blink blendshape value for open eyes.</param>
        public void SetOpenMax(float max)
        {
            openMax = max;
        }

        /// <summary>
        /// Sets the blink shape value used when the eyes are fully closed. You can
        /// set this lower than 100 if the model's blink shape closes the eyes
        /// before reaching 100.
        /// </summary>
        /// <param name="max">Blink blendshape value for closed eyes.</param>
        public void SetCloseMax(float max)
        {
            closeMax = max;
        }

        /// <summary>
        /// Equivalent to setting the Random shape checkbox in the custom shapes inspector.
        /// This auto-cycles through the custom shape list, driving random shapes with
        /// random blend speeds, ranges of motion and durations. Useful for creating additional
        /// random 'noise' from the character.
        /// </summary>
        /// <param name="status">True to auto play the cutom shapes list.</param>
        public void SetCustomShapeRandom(bool status)
        {
            randomCustomShapes = status;
            // Restarts the random-shape timer so the first pick waits one full interval from now.
            customShapeTimer = Time.time;
        }

        /// <summary>
        /// Sets the custom shape override for shapeName to overrideOn.
        /// </summary>
        /// <param name="shapeName">The custom shapes shape name as found in the inspector.</param>
        /// <param name="overrideOn">True or false - auto driven or not.</param>
        public void SetCustomShapeOverride(string shapeName, bool overrideOn)
        {
            for (int i = 0; i < customShapes.Length; i++)
            {
                if (customShapes[i].shapeName == shapeName)
                {
                    customShapes[i].overrideOn = overrideOn;
                }
            }
        }

        /// <summary>
        /// Sets the custom shape override for shapeIndex to overrideOn.
        /// </summary>
        /// <param name="shapeIndex">The custom shapes shape index as in a zero-based list of the current shapes (NOT the built-in stock shapes)</param>
        /// <param name="overrideOn">True or false - auto driven or not.</param>
        public void SetCustomShapeOverride(int shapeIndex, bool overrideOn)
        {
            for (int i = 0; i < customShapes.Length; i++)
            {
                if (customShapes[i].shapeIndex == shapeIndex)
                {
                    customShapes[i].overrideOn = overrideOn;
                }
            }
        }

        /// <summary>
        /// Sets the custom shape's blendSpeed property, rangeOfMotion property, and overrideOn to overrideOn.
        /// </summary>
        /// <param name="shapeName">The custom shapes shape name as found in the inspector.</param>
        /// <param name="blendSpeed">The override's blend speed, negates the Custom Shape's blend speed setting.</param>
        /// <param name="rangeOfMotion">The override's range of motion, negates the Custom Shape's ROM setting.</param>
        /// <param name="overrideOn">True or false - auto driven or not.</param>
        public void SetCustomShapeOverride(string shapeName, float blendSpeed, float rangeOfMotion, bool overrideOn)
        {
            for (int i = 0; i < customShapes.Length; i++)
            {
                if (customShapes[i].shapeName == shapeName)
                {
                    customShapes[i].blendSpeed = blendSpeed;
                    customShapes[i].rangeOfMotion = rangeOfMotion;
                    customShapes[i].overrideOn = overrideOn;
                }
            }
        }

        /// <summary>
        /// Sets the custom shape's blendSpeed property, rangeOfMotion property, and overrideOn to overrideOn.
        /// </summary>
        /// <param name="shapeIndex">The custom shapes shape index as in a zero-based list of the current shapes (NOT the built-in stock shapes)</param>
        /// <param name="blendSpeed">The override's blend speed, negates the Custom Shape's blend speed setting.</param>
        /// <param name="rangeOfMotion">The override's range of motion, negates the Custom Shape's ROM setting.</param>
        /// <param name="overrideOn">True or false - auto driven or not.</param>
        public void SetCustomShapeOverride(int shapeIndex, float blendSpeed, float rangeOfMotion, bool overrideOn)
        {
            for (int i = 0; i < customShapes.Length; i++)
            {
                if (customShapes[i].shapeIndex == shapeIndex)
                {
                    customShapes[i].blendSpeed = blendSpeed;
                    customShapes[i].rangeOfMotion = rangeOfMotion;
                    customShapes[i].overrideOn = overrideOn;
                }
            }
        }
        /// <summary>
        /// Sets the custom shape override for shapeName to overrideOn then returns control after duration (seconds). Default blendspeed.
        /// </summary>
        /// <param name="shapeName">The custom shapes shape name as found in the inspector.</param>
        /// <param name="duration">Time in seconds to hold the shape until returning control to the custom shapes list.</param>
        public void SetCustomShapeOverride(string shapeName, float duration)
        {
            for (int i = 0; i < customShapes.Length; i++)
            {
                if (customShapes[i].shapeName == shapeName)
                {
                    // A coroutine starts for every entry with this name, and each one clears the
                    // override when its duration ends.
                    StartCoroutine(SetCustomShapeOverrideDuration(shapeName, duration));
                }
            }
        }

        /// <summary>
        /// Sets the custom shape override for shapeIndex to overrideOn then returns control after duration (seconds). Default blendspeed.
        /// </summary>
        /// <param name="shapeIndex">The custom shapes shape index as in a zero-based list of the current shapes (NOT the built-in stock shapes)</param>
        /// <param name="duration">Time in seconds to hold the shape until returning control to the custom shapes list.</param>
        public void SetCustomShapeOverride(int shapeIndex, float duration)
        {
            for (int i = 0; i < customShapes.Length; i++)
            {
                if (customShapes[i].shapeIndex == shapeIndex)
                {
                    StartCoroutine(SetCustomShapeOverrideDuration(shapeIndex, duration));
                }
            }
        }

        /// <summary>
        /// Sets the custom shape's blendSpeed property, rangeOfMotion property, and overrideOn to overrideOn. And sets automated return in duration seconds.
        /// </summary>
        /// <param name="shapeName">The custom shapes shape name as found in the inspector.</param>
        /// <param name="blendSpeed">The override's blend speed, negates the Custom Shape's blend speed setting.</param>
        /// <param name="rangeOfMotion">The override's range of motion, negates the Custom Shape's ROM setting.</param>
        /// <param name="duration">Time in seconds to hold the shape until returning control to the custom shapes list.</param>
        public void SetCustomShapeOverride(string shapeName, float blendSpeed, float rangeOfMotion, float duration)
        {
            for (int i = 0; i < customShapes.Length; i++)
            {
                if (customShapes[i].shapeName == shapeName)
                {
                    customShapes[i].blendSpeed = blendSpeed;
                    customShapes[i].rangeOfMotion = rangeOfMotion;
                    StartCoroutine(SetCustomShapeOverrideDuration(shapeName, duration));
                }
            }
        }

        /// <summary>
        /// Sets the custom shape's blendSpeed property, rangeOfMotion property, and overrideOn to overrideOn. And sets automated return in duration seconds.
        /// </summary>
        /// <param name="shapeIndex">The custom shapes shape index as in a zero-based list of the current shapes (NOT the built-in stock shapes)</param>
        /// <param name="blendSpeed">The override's blend speed, negates the Custom Shape's blend speed setting.</param>
        /// <param name="rangeOfMotion">The override's range of motion, negates the Custom Shape's ROM setting.</param>
        /// <param name="duration">Time in seconds to hold the shape until returning control to the custom shapes list.</param>
        public void SetCustomShapeOverride(int shapeIndex, float blendSpeed, float rangeOfMotion, float duration)
        {
            for (int i = 0; i < customShapes.Length; i++)
            {
                if (customShapes[i].shapeIndex == shapeIndex)
                {
                    customShapes[i].blendSpeed = blendSpeed;
                    customShapes[i].rangeOfMotion = rangeOfMotion;
                    StartCoroutine(SetCustomShapeOverrideDuration(shapeIndex, duration));
                }
            }
        }

        /// <summary>
        /// Sets the custom shape's blend speed to blend.
        /// </summary>
        /// <param name="shapeName">The custom shapes shape name as found in the inspector.</param>
        /// <param name="blend">The amount to set (applied per update)</param>
        public void SetCustomShapeBlendSpeed(string shapeName, float blend)
        {
            for (int i = 0; i < customShapes.Length; i++)
            {
                if (customShapes[i].shapeName == shapeName)
                {
                    customShapes[i].blendSpeed = blend;
                }
            }
        }

        /// <summary>
        /// Sets the custom shape's blend speed to blend.
        /// </summary>
        /// <param name="shapeIndex">The custom shapes shape index as in a zero-based list of the current shapes (NOT the built-in stock shapes)</param>
        /// <param name="blend">The amount to set (applied per update)</param>
        public void SetCustomShapeBlendSpeed(int shapeIndex, float blend)
        {
            for (int i = 0; i < customShapes.Length; i++)
            {
                if (customShapes[i].shapeIndex == shapeIndex)
                {
                    customShapes[i].blendSpeed = blend;
                }
            }
        }

        /// <summary>
        /// Sets the custom shape's range of motion to range.
        /// </summary>
        /// <param name="shapeName">The custom shapes shape name as found in the inspector.</param>
        /// <param name="range">Amount of range to configure as a custom shape's maximum, normally 100.</param>
        public void SetCustomShapeRangeOfMotion(string shapeName, float range)
        {
            for (int i = 0; i < customShapes.Length; i++)
            {
                if (customShapes[i].shapeName == shapeName)
                {
                    customShapes[i].rangeOfMotion = range;
                }
            }
        }

        /// <summary>
        /// Sets the custom shape's range of motion to range.
        /// </summary>
        /// <param name="shapeIndex">The custom shapes shape index as in a zero-based list of the current shapes (NOT the built-in stock shapes)</param>
        /// <param name="range">Amount of range to configure as a custom shape's maximum, normally 100.</param>
        public void SetCustomShapeRangeOfMotion(int shapeIndex, float range)
        {
            for (int i = 0; i < customShapes.Length; i++)
            {
                if (customShapes[i].shapeIndex == shapeIndex)
                {
                    customShapes[i].rangeOfMotion = range;
                }
            }
        }

        /// <summary>
        /// Sets the eye custom shape to drive to shapeName.
        /// </summary>
        /// <param name="shapeName">The custom shapes shape name as found in the inspector.</param>
        public void SetCustomShape(string shapeName)
        {
            for (int i = 0; i < dynamicCustomShapes.Length; i++)
            {
                if (dynamicCustomShapes[i] == shapeName)
                {
                    selectedCustomShape = i;
                }
                // A null or empty name selects the "None" entry, which releases every shape that
                // is not overridden.
                if (shapeName == null || shapeName == "")
                {
                    if (dynamicCustomShapes[i] == "None")
                    {
                        selectedCustomShape = i;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the eye custom shape to drive to shapeIndex.
        /// </summary>
        /// <param name="shapeIndex">The custom shapes shape index as in a zero-based list of the current shapes (NOT the built-in stock shapes)</param>
        public void SetCustomShape(int shapeIndex)
        {
            if (skinnedMeshRenderer)
            {
                string shapeName = "";
                // -1 stands for "None"; any other index is read as a mesh blendshape index, not a
                // position in customShapes.
                if (shapeIndex > -1)
                {
                    // Reads the name from the shared mesh, so shapeIndex must be within its
                    // blendShapeCount.
                    shapeName = skinnedMeshRenderer.sharedMesh.GetBlendShapeName(shapeIndex);
                }

                for (int i = 0; i < dynamicCustomShapes.Length; i++)
                {
                    if (dynamicCustomShapes[i] == shapeName)
                    {
                        selectedCustomShape = i;
                    }
                    if (shapeIndex == -1 && dynamicCustomShapes[i] == "None")
                    {
                        selectedCustomShape = i;
                    }
                }
            }
        }

        /// <summary>
        /// Sets the eye custom shape to drive to shapeName for a duration of time. Returns control to eyes default activities thereafter.
        /// </summary>
        /// <param name="shapeName">The custom shapes shape name as found in the inspector.</param>
        /// <param name="duration">Time in seconds to hold the shape until returning control to the custom shapes list.</param>
        public void SetCustomShape(string shapeName, float duration)
        {
            StartCoroutine(SetCustomShapeDuration(shapeName, duration));
        }

        /// <summary>
        /// Sets the eye custom shape to drive to shapeIndex for a duration of time. Returns control to eyes default activities thereafter.
        /// </summary>
        /// <param name="shapeIndex">The custom shapes shape index as in a zero-based list of the current shapes (NOT the built-in stock shapes)</param>
        /// <param name="duration">Time in seconds to hold the shape until returning control to the custom shapes list.</param>
        public void SetCustomShape(int shapeIndex, float duration)
        {
            StartCoroutine(SetCustomShapeDuration(shapeIndex, duration));
        }
        #endregion


        #region Editor Utility Methods
        /// <summary>
        /// Gets the blendshapes present on the 3d model. Used internally, also available externally.
        /// </summary>
        public void GetBlendShapes()
        {
            if (skinnedMeshRenderer)
            {
                blendShapes = new string[skinnedMeshRenderer.sharedMesh.blendShapeCount];
                for (int i = 0; i < blendShapes.Length; i++)
                {
                    blendShapes[i] = skinnedMeshRenderer.sharedMesh.GetBlendShapeName(i);
                }
            }
        }

        /// <summary>
        /// Automatically links the eye shapes to the predefined (required prefix)
        /// LookUp, LookDown, LookLeft, LookRight, and Blink.
        /// </summary>
        public void AutoLinkEyes()
        {
            if (skinnedMeshRenderer)
            {
                if (blendShapes == null)
                {
                    GetBlendShapes();
                }
                if (blendShapes != null && blendShapes.Length == 0)
                {
                    GetBlendShapes();
                }

                for (int i = 0; i < blendShapes.Length; i++)
                {
                    // Names shorter than 5 characters are skipped because Substring(0, 5) would
                    // throw on them. This also means "blink" must match exactly and in full.
                    if (blendShapes[i].Length >= 5) // if at least a five character shape name
                    {
                        // Matching is on a lowercased prefix, so names like "LookUp_L" also link.
                        // When several names match, the last one wins.
                        if (blendShapes[i].ToLower().Substring(0, 5) == "looku")
                        {
                            lookUpIndex = i;
                        }
                        if (blendShapes[i].ToLower().Substring(0, 5) == "lookd")
                        {
                            lookDownIndex = i;
                        }
                        if (blendShapes[i].ToLower().Substring(0, 5) == "lookl")
                        {
                            lookLeftIndex = i;
                        }
                        if (blendShapes[i].ToLower().Substring(0, 5) == "lookr")
                        {
                            lookRightIndex = i;
                        }
                        if (blendShapes[i].ToLower() == "blink")
                        {
                            blinkIndex = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Automatically builds the custom shape array.
        /// </summary>
        /// <param name="excludeEyeShapes">Indexes from the shape's blendshape index.</param>
        /// <param name="excludeSalsaShapes">Indexes from the Salsa3D's blendshape index.</param>
        public void AutoLinkCustomShapes(bool excludeEyeShapes, Salsa3D excludeSalsaShapes)
        {
            SetCustomShapeExcludeEyes(excludeEyeShapes);
            SetCustomShapeExcludeMouth(excludeSalsaShapes);

            List<int> indexShapes = new List<int>();

            // The filtered path lists every mesh index and then removes the eye and SALSA shapes;
            // otherwise the branch at the end maps every shape.
            if (this.excludeEyeShapes || salsa3D)
            {
                if (skinnedMeshRenderer)
                {
                    for (int i = 0; i < skinnedMeshRenderer.sharedMesh.blendShapeCount; i++)
                    {
                        indexShapes.Add(i);
                    }
                }

                if (this.excludeEyeShapes && skinnedMeshRenderer)
                {
                    // Eye shapes are excluded only if lookUp differs from the other eye indices.
                    // This skips exclusion when the indices are unlinked and all equal.
                    if (lookUpIndex != lookDownIndex
                        && lookUpIndex != lookLeftIndex
                        && lookUpIndex != lookRightIndex
                        && lookUpIndex != blinkIndex)
                    {
                        for (int i = indexShapes.Count - 1; i >= 0; i--)
                        {
                            if (i == lookUpIndex)
                            {
                                indexShapes.RemoveAt(indexShapes[i]);
                            }
                            else if (i == lookDownIndex)
                            {
                                indexShapes.RemoveAt(indexShapes[i]);
                            }
                            else if (i == lookLeftIndex)
                            {
                                indexShapes.RemoveAt(indexShapes[i]);
                            }
                            else if (i == lookRightIndex)
                            {
                                indexShapes.RemoveAt(indexShapes[i]);
                            }
                            else if (i == blinkIndex)
                            {
                                indexShapes.RemoveAt(indexShapes[i]);
                            }
                        }
                    }
                }
                // SALSA mouth shapes are removed only when SALSA drives the same renderer, since
                // other indices would refer to a different mesh.
                if (salsa3D && salsa3D.skinnedMeshRenderer && skinnedMeshRenderer == salsa3D.skinnedMeshRenderer)
                {
                    if (salsa3D.saySmallIndex != salsa3D.sayMediumIndex && salsa3D.saySmallIndex != salsa3D.sayLargeIndex)
                    {
                        for (int i = indexShapes.Count - 1; i >= 0; i--)
                        {
                            if (indexShapes[i] == salsa3D.saySmallIndex)
                            {
                                indexShapes.RemoveAt(i);
                            }
                            else if (indexShapes[i] == salsa3D.sayMediumIndex)
                            {
                                indexShapes.RemoveAt(i);
                            }
                            else if (indexShapes[i] == salsa3D.sayLargeIndex)
                            {
                                indexShapes.RemoveAt(i);
                            }
                        }
                    }
                }

                // The shape count follows what survived the filtering, and the custom shapes are
                // rebuilt from that list.
                customShapeCount = indexShapes.Count;
                customShapes = new RandomEyesCustomShape[customShapeCount];
                for (int i = 0; i < indexShapes.Count; i++)
                {
                    for (int j = 0; j < indexShapes.Count; j++)
                    {
                        customShapes[j] = new RandomEyesCustomShape();
                        customShapes[j].shapeIndex = indexShapes[j];
                        if (skinnedMeshRenderer)
                        {
                            customShapes[j].shapeName = skinnedMeshRenderer.sharedMesh.GetBlendShapeName(indexShapes[j]);
                        }
                    }
                }

                selectedCustomShape = customShapes.Length;
            }
            if (skinnedMeshRenderer && !this.excludeEyeShapes && !salsa3D)
            {
                customShapeCount = skinnedMeshRenderer.sharedMesh.blendShapeCount;
                customShapes = new RandomEyesCustomShape[customShapeCount];
                for (int j = 0; j < skinnedMeshRenderer.sharedMesh.blendShapeCount; j++)
                {
                    customShapes[j] = new RandomEyesCustomShape();
                    customShapes[j].shapeIndex = j;
                    customShapes[j].shapeName = skinnedMeshRenderer.sharedMesh.GetBlendShapeName(j);
                }

                selectedCustomShape = customShapes.Length;
            }
            noneShapeIndex = RebuildCurrentCustomShapeList();
            // The "None" slot comes last, so this overrides the earlier selectedCustomShape
            // assignments and starts with no shape selected.
            selectedCustomShape = noneShapeIndex;
        }

        /// <summary>
        /// Utility method meant for internal use.
        /// </summary>
        /// <returns>The index of the "None" slot.</returns>
        public int RebuildCurrentCustomShapeList()
        {
            int noneIndex = 0;
            // One extra slot holds "None" and its index is returned. With 3 shapes the array is
            // [A, B, C, None] and the method returns 3.
            dynamicCustomShapes = new string[(customShapeCount + 1)];
            for (int i = 0; i < dynamicCustomShapes.Length; i++)
            {
                if (customShapes != null)
                {
                    if (i < customShapes.Length)
                    {
                        if (customShapes[i] != null)
                        {
                            dynamicCustomShapes[i] = customShapes[i].shapeName;
                        }
                    }
                    else
                    {
                        dynamicCustomShapes[i] = "None";
                        noneIndex = i;
                    }
                }
                else
                {
                    // With no shapes array, only slot 0 is named "None" and 0 is returned.
                    dynamicCustomShapes[0] = "None";
                }
            }
            return noneIndex;
        }
        #endregion
    }
}
