/*
 * Moves a 2D character's eye sprites and blinks its eyelid sprites. Each frame the eyes either
 * follow a look target or move toward a random look position offset from where they started. Start
 * records each eye's starting local position, creates one child anchor object per eye for
 * tracking, hides the eyelids and picks the largest eye as the scale reference. Update starts
 * blinks through the BlinkEyes coroutine, then either tracks lookTarget relative to the anchors or
 * moves the eyes toward lookPosition, and sends a status message to receivers once a new position
 * is reached while broadcast is on. A looping target-affinity coroutine switches lookTarget on and
 * off, sharing lookTarget, lookTargetInternal and randomTimer with Update and the public setters.
 */
using UnityEngine;
using System.Collections;

namespace CrazyMinnow.SALSA
{
	/// <summary>
	/// RandomEyes2D: Set random look positions on a character's eyes and eyelids.
	/// </summary>
	[AddComponentMenu("Crazy Minnow Studio/RandomEyes2D")]
	public class RandomEyes2D : MonoBehaviour {
		/// <summary>
		/// Selects which group of renderers SetOrderInLayer updates.
		/// </summary>
		public enum SpriteRend{ Character, Eyes, EyeLids };
		/// <summary>
		/// Assigned in Start, so with several components it holds whichever ran Start last.
		/// </summary>
		public static RandomEyes2D instance;
		/// <summary>
		/// If this is unset when Start runs, it is replaced by the SpriteRenderer on this object.
		/// </summary>
		public SpriteRenderer character = new SpriteRenderer();
		/// <summary>
		/// Null entries are skipped everywhere. Start sizes the per-eye arrays from this length, so
		/// the array must not grow after Start or those arrays would be indexed past their end.
		/// </summary>
		public SpriteRenderer[] eyes = new SpriteRenderer[0];
		/// <summary>
		/// Holds the last order passed to SetOrderInLayer for eyes, and is written only when the
		/// eyes array is non-empty.
		/// </summary>
		public int eyeLayer = 1;
		public SpriteRenderer[] eyeLids = new SpriteRenderer[0];
		public int eyeLidLayer = 2;
		public int characterLayer;
		public int eyeCount;
		public int eyeLidCount;
		/// <summary>
		/// The target of random-look mode, set by the random generator or by Look. A value that
		/// matches no switch case leaves the eyes where they are.
		/// </summary>
		public RandomEyesLook.Position lookPosition = RandomEyesLook.Position.Forward;
		/// <summary>
		/// In random mode this is a local offset from each eye's home position. When tracking, it
		/// caps the world distance between an eye and its anchor.
		/// </summary>
		[Range(0.0f, 50.0f)]
		public float rangeOfMotion = 0.25f;
		/// <summary>
		/// When true, every eye except the largest has its range and speed scaled by its scale
		/// ratio to the largest eye.
		/// </summary>
		public bool moveProportional = true;
		public GameObject lookTarget;
		public bool targetAffinity;
		/// <summary>
		/// The chance, at each affinity check, that the remembered target is assigned rather than
		/// cleared.
		/// </summary>
		[Range(0.0f, 1.0f)]
		public float targetAffinityPercentage = 0.7f;
		/// <summary>
		/// Bounds in seconds, from x to y, for the delay between affinity checks.
		/// </summary>
		private Vector2 targetAffinityTimerRange = new Vector2(1.0f, 5.0f);
		public bool randomEyes = true;
		/// <summary>
		/// The upper bound in seconds between random looks; the lower bound is fixed at 0.25.
		/// </summary>
		public float maxRandomInterval = 3.0f;
		/// <summary>
		/// In random mode this is units per second for MoveTowards; when tracking it is passed to
		/// the easing helper.
		/// </summary>
		[Range(0.0f, 100.0f)]
		public float blendSpeed = 7.0f;
		public bool blink = true;
		public float maxBlinkInterval = 5.0f;
		public float blinkDuration = 0.05f;
		public bool broadcast;
		public bool expandBroadcast;
		public GameObject[] broadcastReceivers;
		public int broadcastReceiversCount = 1;
		public bool propagateToChildren;
		public bool expandEyes = true;
		public bool expandEyelids = true;
		public bool showBroadcast = true;
		/// <summary>
		/// Set whenever a new look position is chosen and cleared once a status message is sent.
		/// While it is set, every eye recomputes its target.
		/// </summary>
		public bool broadcastNeeded;

		/// <summary>
		/// Local positions captured in Start; random looks offset from these and Forward returns to
		/// them.
		/// </summary>
		private Vector3[] homePositionsLocal;
		private Vector3[] homePositions;
		/// <summary>
		/// For each eye, the offset from its anchor toward the look target after clamping.
		/// </summary>
		private Vector3[] trackPositions;
		/// <summary>
		/// Each anchor is parented to this transform at its eye's starting position, so it moves
		/// with the character and gives tracking a fixed origin. OnEnable also treats a non-null
		/// array as proof that Start has run.
		/// </summary>
		private GameObject[] randomEyes2DGizmos;
		/// <summary>
		/// A single value shared by all eyes and overwritten per eye within a frame.
		/// </summary>
		private Vector3 currentLookPos;
		public bool targetAffinityPrev;
		/// <summary>
		/// Remembers the last target, so lookTarget can be cleared by affinity and restored later.
		/// </summary>
		private GameObject lookTargetInternal;
		private float targetAffinityTimer= 0.0f;
		private float randomTimer = 0.0f;
		private RandomEyesLook.Position lastPosition;
		private float blinkTimer = 0.0f;
		/// <summary>
		/// Defaults to 0, which is also the fallback when eye 0 is used as the reference.
		/// </summary>
		private int largestEyeIndex;
		private SpriteRenderer largestEye;
		private GameObject lookTargetPrev;

		/// <summary>
		/// Unity calls this once before the first Update. Everything Update reads per eye is built
		/// here.
		/// </summary>
		void Start()
		{
			// Every Start overwrites the static field.
			instance = this;

			if (!character)
			{
				character = GetComponent<SpriteRenderer>();
			}

			#region initialization
			// These three arrays run parallel to eyes by index. Slots for null eyes stay at zero.
			homePositionsLocal = new Vector3[eyes.Length];
			homePositions = new Vector3[eyes.Length];
			trackPositions = new Vector3[eyes.Length];
			for (int index = 0; index < eyes.Length; index++)
			{
				if (eyes[index] != null)
				{
					homePositionsLocal[index] = eyes[index].transform.localPosition;
					homePositions[index] = eyes[index].transform.position;
					trackPositions[index] = eyes[index].transform.position;
				}
			}

			// Anchors are created only once per component.
			if (randomEyes2DGizmos == null)
			{
				randomEyes2DGizmos = new GameObject[eyes.Length];
				for (int index = 0; index < eyes.Length; index++)
				{
					GameObject gizmo = new GameObject("RandomEyes2D_Eye_Position_" + index);
					gizmo.AddComponent<RandomEyes2DGizmo>();
					if (eyes[index] != null)
					{
						gizmo.transform.position = eyes[index].transform.position; // initial positions same as eyes
					}
					gizmo.transform.parent = this.transform;

					randomEyes2DGizmos[index] = gizmo;
				}
			}

			for (int index = 0; index < eyeLids.Length; index++)
			{
				if (eyeLids[index] != null)
				{
					// Eyelids stay hidden except during a blink.
					eyeLids[index].enabled = false;
				}
			}
			#endregion

			// The largest eye by local scale magnitude is the reference for proportional movement.
			// The first eye present is the reference unless a strictly larger eye is found.
			if (eyes != null)
			{
				// Identify eye considered "largest"
				if (largestEye == null && eyes.Length > 0 && eyes[0] != null)
				{
					largestEye = eyes[0]; // if somehow a valid eye was not already assigned
				}
				for (int index = 0; index < eyes.Length; index++)
				{
					if (eyes[index] != null)
					{
						Vector3 eyeScale = eyes[index].transform.localScale;
						// A strictly larger magnitude is required, so on a tie the earlier eye
						// stays the reference. If eye 0 is null, the first non-null eye becomes
						// the reference together with its index.
						if (largestEye == null || eyeScale.magnitude > largestEye.transform.localScale.magnitude)
						{
							largestEye = eyes[index]; // index scale currently biggest eye
							largestEyeIndex = index;  // assign index as the biggest eye
						}
					}
				}
			}

			// target-look initialization
			lookTargetPrev = lookTarget;
			targetAffinityPrev = targetAffinity;
			// The first affinity check runs immediately; the delay passed in is used until the
			// second, and each check rolls a new one.
			targetAffinityTimer = Random.Range(targetAffinityTimerRange.x, targetAffinityTimerRange.y);
			StartCoroutine(TargetAffinityUpdate(targetAffinityTimer));

			// blink initialization
			blinkTimer = Time.time;

			// random-look initialization
			randomTimer = Time.time;
		}

		/// <summary>
		/// On the first enable this runs before Start, when the anchors do not yet exist, so no
		/// loop is started. Each later enable starts another affinity loop.
		/// </summary>
		void OnEnable()
		{
			targetAffinityTimer = Random.Range(targetAffinityTimerRange.x, targetAffinityTimerRange.y);
			// Start launches the first loop; this one only follows a later enable.
			if (randomEyes2DGizmos != null) StartCoroutine(TargetAffinityUpdate(targetAffinityTimer));

			// Setting both timers to now makes the next blink and random look fire on the first
			// frame after enabling.
			blinkTimer = Time.time;
			randomTimer = Time.time;
		}

		/// <summary>
		/// Runs every frame: it restores the target after affinity is switched off, starts blinks,
		/// then either tracks or drives random looks. The previous-value fields are saved at the
		/// end for comparison on the next frame.
		/// </summary>
		void Update()
		{
			// Resume look after disconnect from target affinity
			if (targetAffinityPrev && !targetAffinity && lookTargetInternal) // target affinity was disconnected
			{
				SetLookTargetInternal(lookTargetInternal);
			}

			if (lookTarget)
			{
				// Any target in use becomes the one remembered for later restoring.
				lookTargetInternal = lookTarget;

			}

			if (lookTargetPrev != lookTarget)
			{
				// A changed target restarts the random clock, so random looks resume from now when
				// tracking ends.
				randomTimer = Time.time;
			}

			// Handle blinks
			if (blink)
			{
				if (Time.time > blinkTimer)
				{
					// The timer advances from its previous due time rather than from now. Example:
					// due at 10.0 with a roll of 2.1, the next blink is due at 12.1. Blinks are
					// therefore at least 0.25 s apart in schedule.
					blinkTimer += Random.Range(0.25f, maxBlinkInterval); // gaurd against repeated in near same frame instances
					StartCoroutine(BlinkEyes(blinkDuration));
				}
			}

			RandomEyesLookStatus look;
			#region track
			// A target overrides random looks entirely, and the random generator does not run
			// while tracking.
			if (lookTarget)
			{
				for (int index = 0; index < eyes.Length; index++)
				{
					if (eyes[index] == null) continue;
					// The reference eye and all eyes when moveProportional is off use the full
					// range.
					if (index != largestEyeIndex && moveProportional)
					{
						Vector3 largest = eyes[largestEyeIndex].transform.localScale;
						// Only eyes smaller than the reference get a reduced cap. An equal or
						// larger eye uses rangeOfMotion.
						if (largest.magnitude > eyes[index].transform.localScale.magnitude)
						{
							// The offset is measured from the anchor, not from the eye's current
							// position, so the eye stays within the cap of its home. Example: a
							// target 3 units right with range 0.25 gives an offset of (0.25, 0,
							// 0).
							trackPositions[index] = (lookTarget.transform.position) - (randomEyes2DGizmos[index].transform.position);
							// The cap scales by the x-scale ratio. Example: x scale 0.5 against
							// 1.0 with range 0.25 gives a cap of 0.125.
							trackPositions[index] = Vector3.ClampMagnitude(trackPositions[index], (ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, rangeOfMotion)));
							// The eye is eased from its current position toward anchor plus offset
							// at blendSpeed.
							eyes[index].transform.position = SalsaUtility.Lerp2DEyeTracking(eyes[index].transform.position, randomEyes2DGizmos[index].transform.position + trackPositions[index], blendSpeed);
						}
						else
						{
							trackPositions[index] = (lookTarget.transform.position) - (randomEyes2DGizmos[index].transform.position);
							trackPositions[index] = Vector3.ClampMagnitude(trackPositions[index], (rangeOfMotion));
							eyes[index].transform.position = SalsaUtility.Lerp2DEyeTracking(eyes[index].transform.position, randomEyes2DGizmos[index].transform.position + trackPositions[index], blendSpeed);
						}

					}
					else
					{
						trackPositions[index] = (lookTarget.transform.position) - (randomEyes2DGizmos[index].transform.position);
						trackPositions[index] = Vector3.ClampMagnitude(trackPositions[index], (rangeOfMotion));
						eyes[index].transform.position = SalsaUtility.Lerp2DEyeTracking(eyes[index].transform.position, randomEyes2DGizmos[index].transform.position + trackPositions[index], blendSpeed);
					}
				}
			}
			#endregion
			else
			{
				#region random look generator
				if (randomEyes)
				{
					if (Time.time > randomTimer)
					{
						// Scheduled like blinks, from the previous due time. Example: due at 4.0
						// with a roll of 1.5 gives 5.5.
						randomTimer += Random.Range(0.25f, maxRandomInterval);
						// The integer overload excludes its upper bound, so this yields 0 through
						// 8 cast to the enum.
						lookPosition = (RandomEyesLook.Position)Random.Range(0, 9);
						// Rerolls until the result differs, so two random looks in a row are never
						// the same. lastPosition tracks only random picks, not calls to Look.
						while (lastPosition == lookPosition)
						{
							lookPosition = (RandomEyesLook.Position)Random.Range(0, 9);
						}
						lastPosition = lookPosition;
						// Forces every eye to recompute its target and lets the next arrival send
						// a message.
						broadcastNeeded = true;
					}
				}
				#endregion

				#region broadcast
				if (eyes.Length > 0)
				{
					// All directional cases share one shape and differ only in offset signs: Right
					// subtracts from local x, Left adds to x, Up adds to y and Down subtracts from
					// y.
					switch (lookPosition)
					{
						case RandomEyesLook.Position.UpRight:
							for (int index = 0; index < eyes.Length; index++)
							{
								if (eyes[index] != null)
								{
									// currentLookPos is shared by all eyes and recomputed per eye,
									// so this compares the eye with the target of the previous eye
									// processed. That eye is then moved toward its own target, and
									// always while a new look is not yet reached.
									if (broadcastNeeded || eyes[index].transform.localPosition != currentLookPos)
									{
										// A smaller eye uses an offset and speed reduced by its
										// scale ratio; x uses the x ratio and y uses the y ratio.
										if (index != largestEyeIndex && moveProportional)
										{
											// Example: home (0.1, 0.2, 0), scale ratio 0.5 on both
											// axes, range 0.25 gives a target of (-0.025, 0.325,
											// 0).
											currentLookPos = new Vector3(homePositionsLocal[index].x - ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, rangeOfMotion),
																		 homePositionsLocal[index].y + ProportionalMovement(eyes[index].transform.localScale.y, largestEye.transform.localScale.y, rangeOfMotion), homePositionsLocal[index].z);
											// The speed uses the x-scale ratio on both axes.
											// MoveTowards never overshoots, so the eye lands
											// exactly on its target and the equality test below
											// can succeed.
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, Time.deltaTime * ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, blendSpeed));
										}
										else
										{
											// Full-range target for the reference eye, or for any
											// eye when proportional movement is off.
											currentLookPos = new Vector3(homePositionsLocal[index].x - rangeOfMotion, homePositionsLocal[index].y + rangeOfMotion, homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, Time.deltaTime * blendSpeed);
										}
									}
									// Vector3 equality in Unity is approximate. The first eye in
									// index order that reaches its target while the flag is set
									// sends the message and clears the flag, so one message goes
									// out per look change. When broadcast is off the flag stays
									// set, and every eye recomputes and moves each frame.
									if (broadcast && broadcastNeeded && eyes[index].transform.localPosition == currentLookPos) // last matching eye bcasts
									{
										look = new RandomEyesLookStatus();
										look.instance = this;
										look.lookPosition = RandomEyesLook.Position.UpRight;
										look.blendSpeed = blendSpeed;
										look.rangeOfMotion = rangeOfMotion;
										LookStatusChanged(look);
										broadcastNeeded = false;
									}
								}
							}
						break;
						// Vertical only: x stays at home and y rises by the full or proportional
						// range.
						case RandomEyesLook.Position.Up:
							for (int index = 0; index < eyes.Length; index++)
							{
								if (eyes[index] != null)
								{
									if (broadcastNeeded || eyes[index].transform.localPosition != currentLookPos)
									{
										if (index != largestEyeIndex && moveProportional)
										{
											currentLookPos = new Vector3(homePositionsLocal[index].x, homePositionsLocal[index].y + ProportionalMovement(eyes[index].transform.localScale.y, largestEye.transform.localScale.y, rangeOfMotion), homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, Time.deltaTime * ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, blendSpeed));
										}
										else
										{
											currentLookPos = new Vector3(homePositionsLocal[index].x, homePositionsLocal[index].y + rangeOfMotion, homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, Time.deltaTime * blendSpeed);
										}
									}
									if (broadcast && broadcastNeeded && eyes[index].transform.localPosition == currentLookPos) // last matching eye bcasts
									{
										look = new RandomEyesLookStatus();
										look.instance = this;
										look.lookPosition = RandomEyesLook.Position.Up;
										look.blendSpeed = blendSpeed;
										look.rangeOfMotion = rangeOfMotion;
										LookStatusChanged(look);
										broadcastNeeded = false;
									}
								}
							}
						break;
						// Adds to both x and y, mirroring UpRight on x.
						case RandomEyesLook.Position.UpLeft:
							for (int index = 0; index < eyes.Length; index++)
							{
								if (eyes[index] != null)
								{
									if (broadcastNeeded || eyes[index].transform.localPosition != currentLookPos)
									{
										if (index != largestEyeIndex && moveProportional)
										{
											currentLookPos = new Vector3(homePositionsLocal[index].x + ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, rangeOfMotion),
																		 homePositionsLocal[index].y + ProportionalMovement(eyes[index].transform.localScale.y, largestEye.transform.localScale.y, rangeOfMotion), homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, Time.deltaTime * ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, blendSpeed));
										}
										else
										{
											currentLookPos = new Vector3(homePositionsLocal[index].x + rangeOfMotion, homePositionsLocal[index].y + rangeOfMotion, homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, Time.deltaTime * blendSpeed);
										}
									}
									if (broadcast && broadcastNeeded && eyes[index].transform.localPosition == currentLookPos) // last matching eye bcasts
									{
										look = new RandomEyesLookStatus();
										look.instance = this;
										look.lookPosition = RandomEyesLook.Position.UpLeft;
										look.blendSpeed = blendSpeed;
										look.rangeOfMotion = rangeOfMotion;
										LookStatusChanged(look);
										broadcastNeeded = false;
									}
								}
							}
						break;
						// Horizontal only, subtracting from local x; y stays at home.
						case RandomEyesLook.Position.Right:
							for (int index = 0; index < eyes.Length; index++)
							{
								if (eyes[index] != null)
								{
									if (broadcastNeeded || eyes[index].transform.localPosition != currentLookPos)
									{
										if (index != largestEyeIndex && moveProportional)
										{
											currentLookPos = new Vector3(
												homePositionsLocal[index].x - ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, rangeOfMotion),
												homePositionsLocal[index].y, homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos,
												Time.deltaTime * ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, blendSpeed));
										}
										else
										{
											currentLookPos = new Vector3(
												homePositionsLocal[index].x - rangeOfMotion,
												homePositionsLocal[index].y, homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos,
												Time.deltaTime * blendSpeed);
										}
									}
									if (broadcast && broadcastNeeded && eyes[index].transform.localPosition == currentLookPos) // last matching eye bcasts
									{
										look = new RandomEyesLookStatus();
										look.instance = this;
										look.lookPosition = RandomEyesLook.Position.Right;
										look.blendSpeed = blendSpeed;
										look.rangeOfMotion = rangeOfMotion;
										LookStatusChanged(look);
										broadcastNeeded = false;
									}
								}
							}
						break;
						// Each eye returns to its own home position, so the shared currentLookPos
						// is neither read nor written here.
						case RandomEyesLook.Position.Forward:
							for (int index = 0; index < eyes.Length; index++)
							{
								if (eyes[index] != null)
								{
									if (eyes[index].transform.localPosition != homePositionsLocal[index])
									{
										if (index != largestEyeIndex && moveProportional)
										{
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, homePositionsLocal[index], Time.deltaTime * ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, blendSpeed));
										}
										else
										{
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, homePositionsLocal[index],
												Time.deltaTime * blendSpeed);
										}
									}
									// The arrival test compares with the eye's own home position.
									if (broadcast && broadcastNeeded && eyes[index].transform.localPosition == homePositionsLocal[index]) // last matching eye bcasts
									{
										look = new RandomEyesLookStatus();
										look.instance = this;
										look.lookPosition = RandomEyesLook.Position.Forward;
										look.blendSpeed = blendSpeed;
										look.rangeOfMotion = rangeOfMotion;
										LookStatusChanged(look);
										broadcastNeeded = false;
									}
								}
							}
						break;
						// Horizontal only, adding to local x.
						case RandomEyesLook.Position.Left:
							for (int index = 0; index < eyes.Length; index++)
							{
								if (eyes[index] != null)
								{
									if (broadcastNeeded || eyes[index].transform.localPosition != currentLookPos)
									{
										if (index != largestEyeIndex && moveProportional)
										{
											currentLookPos = new Vector3(homePositionsLocal[index].x + ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, rangeOfMotion), 
												homePositionsLocal[index].y, homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, 
												Time.deltaTime * ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, blendSpeed));
										}
										else
										{
											currentLookPos = new Vector3(homePositionsLocal[index].x + rangeOfMotion, 
												homePositionsLocal[index].y, homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, Time.deltaTime * blendSpeed);
										}
									}
									if (broadcast && broadcastNeeded && eyes[index].transform.localPosition == currentLookPos) // last matching eye bcasts
									{
										look = new RandomEyesLookStatus();
										look.instance = this;
										look.lookPosition = RandomEyesLook.Position.Left;
										look.blendSpeed = blendSpeed;
										look.rangeOfMotion = rangeOfMotion;
										LookStatusChanged(look);
										broadcastNeeded = false;
									}
								}
							}
						break;
						// Subtracts from both x and y.
						case RandomEyesLook.Position.DownRight:
							for (int index = 0; index < eyes.Length; index++)
							{
								if (eyes[index] != null)
								{
									if (broadcastNeeded || eyes[index].transform.localPosition != currentLookPos)
									{
										if (index != largestEyeIndex && moveProportional)
										{
											currentLookPos = new Vector3(homePositionsLocal[index].x - ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, rangeOfMotion), 
												homePositionsLocal[index].y - ProportionalMovement(eyes[index].transform.localScale.y, largestEye.transform.localScale.y, rangeOfMotion), 
												homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, 
												Time.deltaTime * ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, blendSpeed));
										}
										else
										{
											currentLookPos = new Vector3(homePositionsLocal[index].x - rangeOfMotion, homePositionsLocal[index].y - rangeOfMotion, homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, Time.deltaTime * blendSpeed);
										}
									}
									if (broadcast && broadcastNeeded && eyes[index].transform.localPosition == currentLookPos) // last matching eye bcasts
									{
										look = new RandomEyesLookStatus();
										look.instance = this;
										look.lookPosition = RandomEyesLook.Position.DownRight;
										look.blendSpeed = blendSpeed;
										look.rangeOfMotion = rangeOfMotion;
										LookStatusChanged(look);
										broadcastNeeded = false;
									}
								}
							}
						break;
						// Vertical only, lowering y by the full or proportional range.
						case RandomEyesLook.Position.Down:
							for (int index = 0; index < eyes.Length; index++)
							{
								if (eyes[index] != null)
								{
									if (broadcastNeeded || eyes[index].transform.localPosition != currentLookPos)
									{
										if (index != largestEyeIndex && moveProportional)
										{
											currentLookPos = new Vector3(homePositionsLocal[index].x, homePositionsLocal[index].y - ProportionalMovement(eyes[index].transform.localScale.y, largestEye.transform.localScale.y, rangeOfMotion), homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, Time.deltaTime * ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, blendSpeed));
										}
										else
										{
											currentLookPos = new Vector3(homePositionsLocal[index].x, homePositionsLocal[index].y - rangeOfMotion, homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, Time.deltaTime * blendSpeed);
										}
									}
									if (broadcast && broadcastNeeded && eyes[index].transform.localPosition == currentLookPos) // last matching eye bcasts
									{
										look = new RandomEyesLookStatus();
										look.instance = this;
										look.lookPosition = RandomEyesLook.Position.Down;
										look.blendSpeed = blendSpeed;
										look.rangeOfMotion = rangeOfMotion;
										LookStatusChanged(look);
										broadcastNeeded = false;
									}
								}
							}
						break;
						// Adds to x and subtracts from y.
						case RandomEyesLook.Position.DownLeft:
							for (int index = 0; index < eyes.Length; index++)
							{
								if (eyes[index] != null)
								{
									if (broadcastNeeded || eyes[index].transform.localPosition != currentLookPos)
									{
										if (index != largestEyeIndex && moveProportional)
										{
											currentLookPos = new Vector3(homePositionsLocal[index].x + ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, rangeOfMotion),
																		 homePositionsLocal[index].y - ProportionalMovement(eyes[index].transform.localScale.y, largestEye.transform.localScale.y, rangeOfMotion),
																		 homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, Time.deltaTime * ProportionalMovement(eyes[index].transform.localScale.x, largestEye.transform.localScale.x, blendSpeed));
										}
										else
										{
											currentLookPos = new Vector3(homePositionsLocal[index].x + rangeOfMotion, homePositionsLocal[index].y - rangeOfMotion, homePositionsLocal[index].z);
											eyes[index].transform.localPosition = Vector3.MoveTowards(eyes[index].transform.localPosition, currentLookPos, Time.deltaTime * blendSpeed);
										}
									}
									if (broadcast && broadcastNeeded && eyes[index].transform.localPosition == currentLookPos) // last matching eye bcasts
									{
										look = new RandomEyesLookStatus();
										look.instance = this;
										look.lookPosition = RandomEyesLook.Position.DownLeft;
										look.blendSpeed = blendSpeed;
										look.rangeOfMotion = rangeOfMotion;
										LookStatusChanged(look);
										broadcastNeeded = false;
									}
								}
							}
						break;
						// Blink, or any other unmatched value, leaves the eyes where they are.
						default:
						break;
					}
				}
				#endregion
			}

			// assign look target prev and affinity prev for next frame
			lookTargetPrev = lookTarget;
			// Saved for next frame's change checks on the target and on affinity.
			targetAffinityPrev = targetAffinity;
		}

		/// <summary>
		/// Returns a proportional value based on the difference between the currentScale value and the largestScale value
		/// with the amount specified as a normalized range. This allows the smaller eye to move proportionally, but at a 
		/// slower pace than the larger eye.
		/// </summary>
		/// <returns>Float value as a proportion of the amount based on size comparison of eyes.</returns>
		private float ProportionalMovement(float currentEyeScale, float largestEyeScale, float amount)
		{
			// The ratio of this eye's scale to the largest eye's scale scales the amount. Example:
			// scale 0.5 against 1.0 with amount 0.25 gives 0.125.
			// The largest scale must be nonzero, and a ratio above 1 would move this eye further
			// than the largest.
			return (currentEyeScale / largestEyeScale) * amount;
		}

		/// <summary>
		/// Coroutine for handling target affinity.
		/// </summary>
		/// <param name="updateDelay">Update delay.</param>
		IEnumerator TargetAffinityUpdate(float updateDelay)
		{
			// Loops for as long as the coroutine runs. Each pass makes one affinity decision, then
			// waits.
			while (true)
			{
				// Together with the next check, this makes lookTargetInternal follow any non-null
				// lookTarget.
				if (lookTarget && !lookTargetInternal)
				{
					lookTargetInternal = lookTarget;
				}

				if (lookTarget && lookTargetInternal && lookTarget != lookTargetInternal)
				{
					lookTargetInternal = lookTarget;
				}

				if (targetAffinity) // affinity active
				{
					// Random.value lies in [0, 1]. Example: at 0.7, about 70 percent of checks
					// assign the target. At 1.0 every check assigns it.
					if (Random.value <= targetAffinityPercentage)
					{
						SetLookTargetInternal(lookTargetInternal);
					}
					else
					{
						// Clears lookTarget only. lookTargetInternal is kept, so a later check can
						// bring the target back.
						SetLookTargetInternal(null);
					}
				}

				yield return new WaitForSeconds(updateDelay);

				// Each wait after the first gets a fresh delay rolled from
				// targetAffinityTimerRange.
				targetAffinityTimer = Random.Range(targetAffinityTimerRange.x, targetAffinityTimerRange.y);
				updateDelay = targetAffinityTimer;
			}
		}

		/// <summary>
		/// Shows every eyelid for the given duration, sends a Blink status if broadcast is on, then
		/// hides them again.
		/// </summary>
		IEnumerator BlinkEyes(float duration)
		{
			for (int index = 0; index < eyeLids.Length; index++)
			{
				if (eyeLids[index] != null)
				{
					eyeLids[index].enabled = true;
				}
			}

			yield return new WaitForSeconds(duration);

			// The Blink message goes out at the end of the blink, before the lids are hidden.
			if (broadcast)
			{
				RandomEyesLookStatus blink = new RandomEyesLookStatus();
				blink.instance = this;
				blink.lookPosition = RandomEyesLook.Position.Blink;
				blink.blendSpeed = blendSpeed;
				blink.rangeOfMotion = rangeOfMotion;
				LookStatusChanged(blink);
			}

			for (int index = 0; index < eyeLids.Length; index++)
			{
				if (eyeLids[index] != null)
				{
					eyeLids[index].enabled = false;
				}
			}
		}

		/// <summary>
		/// Delivers a status to each receiver. BroadcastMessage also reaches the receiver's
		/// descendants, while SendMessage reaches only that object; DontRequireReceiver means an
		/// object without the method raises no error.
		/// </summary>
		private void LookStatusChanged(RandomEyesLookStatus randomEyesStatus)
		{
			if (broadcastReceivers.Length > 0)
			{
				if (propagateToChildren)
				{
					for (int index = 0; index < broadcastReceivers.Length; index++)
					{
						broadcastReceivers[index].BroadcastMessage("RandomEyes_OnLookStatusChanged", randomEyesStatus, SendMessageOptions.DontRequireReceiver);
					}
				}
				else
				{
					for (int index = 0; index < broadcastReceivers.Length; index++)
					{
						broadcastReceivers[index].SendMessage("RandomEyes_OnLookStatusChanged", randomEyesStatus, SendMessageOptions.DontRequireReceiver);
					}
				}
			}
		}

		/// <summary>
		/// Set the look position if RandomEyes is not generating a random look position. Values do not apply
		/// when setting the position directly with this method. Use RandomEyes component if those are desired values.
		/// </summary>
		/// <param name="position">Position.</param>
		public void Look(RandomEyesLook.Position position)
		{
			// Blink is ignored here; Blink(float) triggers a blink. A set position still yields to
			// lookTarget, and is replaced at the next random tick while randomEyes is on.
			if (position != RandomEyesLook.Position.Blink)
			{
				lookPosition = position;
				broadcastNeeded = true;
			}
		}

		public void SetRangeOfMotion(float range)
		{
			// The cap of 50 passed to SalsaUtility.ClampValue matches the inspector Range
			// attribute on rangeOfMotion.
			rangeOfMotion = SalsaUtility.ClampValue(range, 50.0f);
		}

		public void SetBlendSpeed(float speed)
		{
			// The cap of 100 matches the inspector Range attribute on blendSpeed.
			blendSpeed = SalsaUtility.ClampValue(speed, 100.0f);
		}

		public void Blink(float duration)
		{
			// Runs regardless of the blink flag and does not change the blink schedule.
			StartCoroutine(BlinkEyes(duration));
		}

		public void SetOrderInLayer(SpriteRend item, int order)
		{
			switch (item)
			{
				case SpriteRend.Character:
					characterLayer = order;
					// Looks up the renderer on this object rather than using the character field.
					SpriteRenderer characterRenderer = GetComponent<SpriteRenderer>();
					if (characterRenderer)
					{
						characterRenderer.sortingOrder = order;
					}
					break;
				case SpriteRend.Eyes:
					if (eyes.Length > 0)
					{
			
						for (int j = 0; j < eyes.Length; j++)
						{
							// Written inside the loop, so the stored order changes only when the
							// array has entries.
							eyeLayer = order;
							if (eyes[j] != null)
							{
								SpriteRenderer eyeRenderer = eyes[j].GetComponent<SpriteRenderer>();
								if (eyeRenderer)
								{
									eyeRenderer.sortingOrder = order;
								}
							}
						}
					}
					break;
				case SpriteRend.EyeLids:
					for (int index = 0; index < eyeLids.Length; index++)
					{
						// As with eyes, eyeLidLayer is written only if at least one eyelid slot
						// exists.
						eyeLidLayer = order;
						if (eyeLids[index] != null)
						{
							SpriteRenderer eyeLidRenderer = eyeLids[index].GetComponent<SpriteRenderer>();
							if (eyeLidRenderer)
							{
								eyeLidRenderer.sortingOrder = order;
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// Null clears lookTarget but keeps lookTargetInternal for affinity to restore. A non-null
		/// object sets both. Either change restarts the random clock.
		/// </summary>
		private void SetLookTargetInternal(GameObject obj)
		{
			if (!obj && lookTarget)
			{
				randomTimer = Time.time; // reset timer based on next eye position
				lookTarget = null;
			}
			if (obj)
			{
				randomTimer = Time.time; // reset timer based on next eye position
				lookTargetInternal = obj;
				lookTarget = obj;
			}
		}

		/// <summary>
		/// Clearing also forgets the remembered target, so affinity has nothing to restore. Passing
		/// the already remembered object does nothing, even if affinity has currently cleared
		/// lookTarget; the target returns at the next affinity check.
		/// </summary>
		public void SetLookTarget(GameObject obj)
		{
			if (!obj)
			{
				if (lookTargetInternal || lookTarget)
				{
					lookTargetInternal = null;
					SetLookTargetInternal(obj);
				}
			}
			if (obj && obj != lookTargetInternal)
			{
				lookTargetInternal = obj;
				SetLookTargetInternal(obj);
			}
		}

		public void SetTargetAffinity(bool status)
		{
			// Turning this off makes the next Update restore the remembered target.
			targetAffinity = status;
		}

		public void SetAffinityPercentage(float percent)
		{
			// The value is limited to the 0 to 1 range before it is stored.
			targetAffinityPercentage = Mathf.Clamp(percent, 0, 1);
		}

		public void SetRandomEyes(bool status)
		{
			// Resetting both timers makes the next random look and blink due immediately.
			randomEyes = status;
			blinkTimer = Time.time;
			randomTimer = Time.time;
		}

		public void SetBlink(bool status)
		{
			blink = status;
			// Only the blink timer is reset, so the next blink can start on the next frame.
			blinkTimer = Time.time;
		}

		public void SetBlinkDuration(float duration)
		{
			// The value is not limited and applies only to blinks started after this call.
			blinkDuration = duration;
		}
	}
}
