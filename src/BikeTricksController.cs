using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Monitors player actions and triggers events based on defined behaviours
/// </summary>
public class BikeTricksController : MonoBehaviour {
    private Wheel wheelF;
    private Wheel wheelB;
    private Transform bikeFrame;

    /// <summary>
    /// Handles are kept so freeze and reset can stop the monitors; they are only assigned together,
    /// in ToggleTricksMonitoring, and a reset clears wheelieCoroutine, the one it tests.
    /// </summary>
    private Coroutine wheelieCoroutine;
    private Coroutine stoppieCoroutine;
    private Coroutine flipsCoroutine;
    private Coroutine airtimeCoroutine;

    public float wheelieEnterTime = 0.3f;
    public float wheelieExitTime = 0.2f;
    public float stoppieEnterTime = 0.3f;
    public float stoppieExitTime = 0.2f;
    public float airtimeEnterTime = 0.75f;

	private void Start () {        
        // Get front (physical) and back (pivot) wheels
        wheelF = InGameController.Instance.currentBike.Find("WheelFront").GetComponent<Wheel>();
        wheelB = InGameController.Instance.currentBike.Find("WheelBackPhysical").GetComponent<Wheel>();
        
        bikeFrame = InGameController.Instance.frame;        
	}
	
    /// <summary>
    /// Monitors wheelies
    /// </summary>
    private IEnumerator Wheelie() {
        float enterTimer = 0;
        float exitTimer = 0;
        float trickTime = 0;

        // The pose must hold longer than wheelieEnterTime before trickTime grows, e.g. about 19
        // frames at 60 fps for 0.3 s. Landing the front wheel scores at once; both wheels airborne
        // scores only after wheelieExitTime of grace.
        while (true) {
            // If the front wheel is off the ground and the back wheel is on it
            if (!wheelF.onTheGround && wheelB.onTheGround) {
                if (enterTimer <= wheelieEnterTime) {
                    enterTimer += Time.deltaTime;
                }
                else {
                    // Clearing exitTimer here restarts the grace period each time the wheelie pose
                    // is regained after entry.
                    exitTimer = 0;
                    trickTime += Time.deltaTime;
                    InGameController.Instance.WheelieMessage(trickTime);
                }
            }
            // If front wheel (physical) is on the ground
            else if (wheelF.onTheGround) {
                // This runs on every frame the front wheel is down, so after the first such frame
                // it passes 0.
                InGameController.Instance.ApplyTrickValue(trickTime);

                trickTime = 0;
                enterTimer = 0;
            }
            else {
                if (exitTimer <= wheelieExitTime) {
                    exitTimer += Time.deltaTime;
                }
                else {
                    InGameController.Instance.ApplyTrickValue(trickTime);

                    trickTime = 0;
                    enterTimer = 0;
                }
            }

            yield return null;
        }        
    }

    /// <summary>
    /// Monitors stoppies
    /// </summary>
    private IEnumerator Stoppie() {
        float enterTimer = 0;
        float exitTimer = 0;
        float trickTime = 0;

        // Mirror of Wheelie with the wheels swapped: the back wheel landing scores at once, both
        // airborne scores after stoppieExitTime.
        while (true) {
            // If the back wheel (Pivot / Physical) are off the ground
            if (wheelF.onTheGround && !wheelB.onTheGround) {
                if (enterTimer <= stoppieEnterTime) {
                    enterTimer += Time.deltaTime;
                }
                else {
                    exitTimer = 0;
                    trickTime += Time.deltaTime;
                    InGameController.Instance.StoppieMessage(trickTime);
                }                
            }            
            // If the back wheel (Physical) is on the ground
            else if (wheelB.onTheGround) {
                InGameController.Instance.ApplyTrickValue(trickTime);

                trickTime = 0;
                enterTimer = 0;
            }
            else {
                if (exitTimer <= stoppieExitTime) {
                    exitTimer += Time.deltaTime;
                }
                else {
                    InGameController.Instance.ApplyTrickValue(trickTime);

                    trickTime = 0;
                    enterTimer = 0;
                }
            }

            yield return null;
        }
    }

    /// <summary>
    /// Monitors Front/Backflips
    /// </summary>
    private IEnumerator Flips() {
        float angle = 0;
        int trickCount = 0;
        int backflipCount = 0;
        int frontflipCount = 0;

        int lastTrickCount = 0;

        Quaternion lastRotation = bikeFrame.rotation;

        while (true) {
            if (!wheelF.onTheGround && !wheelB.onTheGround) {                
                // Angle change since last frame on a two-dimensional plane
                Vector3 currentRight = bikeFrame.rotation * Vector3.forward;
                Vector3 lastFrameRight = lastRotation * Vector3.forward;

                // Angles since last frame on yz plane
                var theta = Mathf.Atan2(currentRight.y, currentRight.z) * Mathf.Rad2Deg;
                var lastFrameTheta = Mathf.Atan2(lastFrameRight.y, lastFrameRight.z) * Mathf.Rad2Deg;

                // Total angle
                angle = angle + Mathf.DeltaAngle(theta, lastFrameTheta);

                // Get number of flips done
                trickCount = (int)angle / 360;

                // Get the rest
                int overTrick = (int)angle % 360;

                // If rest is more than x, increment trickCount consider it a trick
                if (overTrick > 230)
                    trickCount++;
                else if (overTrick < -230) {
                    trickCount--;
                }

                // If current trick is diferent from the last, do things when yes
                if (lastTrickCount != trickCount) {
                    // Going backwards
                    if (trickCount < lastTrickCount) {
                        backflipCount++;
                        InGameController.Instance.BackflipMessage(backflipCount);
                    }
                    else if (trickCount > lastTrickCount) {
                        frontflipCount++;
                        InGameController.Instance.FrontflipMessage(frontflipCount);
                    }
                }

                // lastRotation is also refreshed while grounded, so the first airborne frame
                // measures from the takeoff pose.
                lastRotation = bikeFrame.rotation;
                lastTrickCount = trickCount;
            }
            else {
                // Apply trick values
                InGameController.Instance.ApplyTrickValue(backflipCount + frontflipCount);

                // Reset trick count
                lastRotation = bikeFrame.rotation;
                trickCount = 0;
                backflipCount = 0;
                frontflipCount = 0;
                angle = 0;
                lastTrickCount = 0;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Monitors Just long jump (airtime)
    /// </summary>
    private IEnumerator Airtime() {
        float enterTimer = 0;        
        
        float trickTime = 0;

        while (true) {
            // If both physical wheels are off the ground
            if (!wheelF.onTheGround && !wheelB.onTheGround) {
                if (enterTimer <= airtimeEnterTime) {
                    enterTimer += Time.deltaTime;
                }
                else {                    
                    trickTime += Time.deltaTime;
                    InGameController.Instance.AirtimeMessage(trickTime);
                }                
            }
            else {
                trickTime = 0;
                enterTimer = 0;
            }

            yield return null;
        }        
    }

    private void OnEnable() {
        if (!enabled)
            return;

        // Get ragFolder destroyed... stop monitoring
        EventManager.StartListening("ToRagdoll", ResetTricksMonitoring);

        // If the bike is rebuilded
        EventManager.StartListening("RebuildLevel", ResetTricksMonitoring);

        // Toggle Gravity
        EventManager.StartListening("ToggleGravity", ToggleTricksMonitoring);
    }

    private void OnDisable() {
        // Get ragFolder destroyed... stop monitoring
        EventManager.StopListening("ToRagdoll", ResetTricksMonitoring);

        // If the bike is rebuilded
        EventManager.StopListening("RebuildLevel", ResetTricksMonitoring);

        // Toggle Gravity
        EventManager.StopListening("ToggleGravity", ToggleTricksMonitoring);
    }

    private void ToggleTricksMonitoring() {
        // Only toggle tricks if a run is active
        if (InGameController.Instance.gameState == InGameController.GameState.Game) {
            // Stopping discards each monitor's local timers and counts; unfreezing restarts them
            // from zero. This is the only place in this class that starts them.
            if (InGameController.Instance.freezed) {
                if (wheelieCoroutine != null)
                    StopCoroutine(wheelieCoroutine);
                if (stoppieCoroutine != null)
                    StopCoroutine(stoppieCoroutine);
                if (flipsCoroutine != null)
                    StopCoroutine(flipsCoroutine);
                if (airtimeCoroutine != null)
                    StopCoroutine(airtimeCoroutine);
            }
            else {
                wheelieCoroutine = StartCoroutine(Wheelie());
                stoppieCoroutine = StartCoroutine(Stoppie());
                flipsCoroutine = StartCoroutine(Flips());
                airtimeCoroutine = StartCoroutine(Airtime());
            }
        }
    }

    private void ResetTricksMonitoring() {
        // Stop monitoring if there's any
        if (wheelieCoroutine != null) {
            StopCoroutine(wheelieCoroutine);
            StopCoroutine(stoppieCoroutine);
            StopCoroutine(flipsCoroutine);
            StopCoroutine(airtimeCoroutine);
            // Cleared so a later reset, with no monitor running, sends no second break message.
            wheelieCoroutine = null;
            // Finish pop up messages and the trick breaks
            InGameController.Instance.TrickBreakMessage();
        }
    }
} // class
