/*
 * Keeps the main camera at a yaw offset, distance and damped height from a target, aimed at a
 * child point that leans with the target's velocity. FixedUpdate picks this follow mode or a
 * smoothed zoomed mode, which ChangeTarget turns on for any target not named "CamTarget".
 * Coroutines animate cameraDistance and field of view, and a short shake jitters the camera around
 * neutralPos, the last position a follow step set. Rebuild and game-state events snap the camera
 * back, but only while the game state is Game.
 */
using UnityEngine;
using System.Collections;

public class CameraFollow : MonoBehaviour {

	/// <summary>
	/// Set in Awake, so the last CameraFollow to wake is the one reached here.
	/// </summary>
	public static CameraFollow Instance;

	public float cameraDistance = 10f;
	public float cameraHeight = 5f;
	public float cameraHeightDamping = 2f;
	public float cameraOffsetRotation = 25f;

	public Transform target;
	private Rigidbody targetRigidbody;

	public Vector3 targetOffset;
	public Vector3 targetDampingRadius = new Vector3(0, 3, 1);
	public float targetDampingTime = 2f;

	private Vector3 dampPosition;
	private Vector3 dampVelocity = Vector3.zero;

	public float cameraSmoothZoom = 0.2f;

	public bool cameraFreezed;

	private GameObject viewTarget;

	private float startCameraDistance;

	private float startFieldOfView;

	private bool targetChanged;

	private bool inZoom = false;
	private IEnumerator zoomCoroutine;
	private IEnumerator heightCoroutine;

	void Awake()
	{
		Instance = this;
		
		// viewTarget is parented to the target known at Awake; ChangeTarget does not reparent it,
		// but LookAt sets its world position each step.
		viewTarget = new GameObject();
		viewTarget.name = "viewTarget";
		viewTarget.transform.parent = target;
		viewTarget.transform.localPosition = Vector3.zero;

		startCameraDistance = cameraDistance;

		// Kept for SetStartPosition; the other resets use a fixed 60.
		startFieldOfView = Camera.main.fieldOfView;

		targetRigidbody = target.GetComponent<Rigidbody>();
	}

	void FixedUpdate ()
	{
		// A frozen camera also pauses zoom progress, since ZoomOnTime advances only while not
		// frozen.
		if (!target || cameraFreezed) {
			return;
		}

		if (targetChanged) {
			LookAtZoomed();
		} else {
			LookAt();
		}
	}

	private Vector3 neutralPos;

	private void LookAt()
	{
		float finalHeight = target.position.y + cameraHeight;
		float currentCameraHeight = transform.position.y;
		// Each step closes cameraHeightDamping times the step of the height gap: 2 with a 0.02 s
		// step closes 4%.
		currentCameraHeight = Mathf.Lerp(currentCameraHeight, finalHeight, cameraHeightDamping * Time.fixedDeltaTime);

		Quaternion currentRotation = Quaternion.Euler (0, cameraOffsetRotation, 0);

		// Set the position of the camera on the x-z plane to:
		// distance meters behind the target
		transform.position = target.position;
		// With the defaults of 25 degrees and 10, the camera ends about 9.06 along +X and 4.23
		// along -Z from the target.
		transform.position -= currentRotation * Vector3.left * cameraDistance;
           
		// Set the height of the camera
		transform.position = new Vector3(transform.position.x, currentCameraHeight, transform.position.z);

		neutralPos = transform.position;

		// Velocity as a fraction of the bike's max speed, scaled per axis: with the default
		// radius, motion along X never moves the aim, while motion along Y and Z shifts it by up
		// to 3 and 1.
		Vector3 finalDampPos = Vector3.Scale(targetRigidbody.velocity / InGameController.Instance.bikeMotor.maxSpeed, targetDampingRadius);

		// With targetDampingTime 2 the aim point eases toward that offset over about two seconds
		// instead of jumping.
		dampPosition = Vector3.SmoothDamp(dampPosition, finalDampPos, ref dampVelocity, targetDampingTime);

		viewTarget.transform.position = target.position + targetOffset + dampPosition;

		transform.LookAt(viewTarget.transform);
	}

	private void LookAtZoomed() {

		Vector3 wantedPosition = new Vector3(target.position.x, target.position.y + cameraHeight, target.position.z);

		Quaternion currentRotation = Quaternion.Euler (0, cameraOffsetRotation, 0);

		// Position moves dt over cameraSmoothZoom of the way per step (0.02 / 0.2 is 10%), while
		// rotation and the field of view, which eases toward 40, move ten times slower.
		transform.position = Vector3.Lerp(transform.position, wantedPosition - currentRotation * Vector3.left * cameraDistance, Time.fixedDeltaTime / cameraSmoothZoom);

		neutralPos = transform.position;

		Quaternion wantedRotation = Quaternion.LookRotation(target.position - transform.position);

		transform.rotation = Quaternion.Lerp(transform.rotation, wantedRotation, Time.fixedDeltaTime / (cameraSmoothZoom * 10));

		Camera.main.fieldOfView = Mathf.Lerp(Camera.main.fieldOfView, 40f, Time.fixedDeltaTime / (cameraSmoothZoom * 10));

	}

	#region ZOOM

	public void Zoom() {

		// Repeat calls leave a running zoom alone instead of restarting the 2 s move to FOV 80 and
		// distance 5.
		if (inZoom) {
			return;
		}

		if (zoomCoroutine != null) {
			StopCoroutine(zoomCoroutine);
		}

		inZoom = true;

		zoomCoroutine = ZoomOnTime(2f, 80f, 5f);
		StartCoroutine(zoomCoroutine);
	}

	public void ZoomBack() {
	
		if (!inZoom) {
			return;
		}

		inZoom = false;

		// inZoom is only true after Zoom has set zoomCoroutine.
		StopCoroutine(zoomCoroutine);
		zoomCoroutine = ZoomOnTime(0.5f, 60f, startCameraDistance);
		StartCoroutine(zoomCoroutine);
	}

	public void ResetZoom() {
		
		inZoom = false;

		if (zoomCoroutine != null) {
			StopCoroutine(zoomCoroutine);
		}
		
		Camera.main.fieldOfView = 60;

		cameraDistance = startCameraDistance;
	}

	/// <summary>
	/// Unlike Zoom and ZoomBack, this leaves inZoom untouched.
	/// </summary>
	public void SetZoom(float time, float FOV, float camDist) {

		if (zoomCoroutine != null) {
			StopCoroutine(zoomCoroutine);
		}
		
		zoomCoroutine = ZoomOnTime(time, FOV, camDist);
		StartCoroutine(zoomCoroutine);

	}

	/// <summary>
	/// Progress is 1 - time/startTime: 0.5 s into a 2 s zoom from distance 10 to 5 it is 0.25,
	/// giving 8.75. The exact end values are set after the loop, and a time of 0 or less sets them
	/// at once.
	/// </summary>
	IEnumerator ZoomOnTime(float time, float FOV, float camDist) {

		float startTime = time;

		float startFOV = Camera.main.fieldOfView;

		float startCamDist = cameraDistance;

		while (time > 0) {

			if (!cameraFreezed) {
				cameraDistance = Mathf.Lerp(startCamDist, camDist, 1 - time / startTime);
				Camera.main.fieldOfView = Mathf.Lerp(startFOV, FOV, 1 - time / startTime);

				// Counts fixed steps, so a zoom lasts the same in game time at any frame rate and
				// frozen steps do not count.
				time -= Time.fixedDeltaTime;
			}

			yield return new WaitForFixedUpdate();
		}

		Camera.main.fieldOfView = FOV;
		cameraDistance = camDist;

	}

	#endregion

	#region Target management

	public void ChangeTarget(Transform newTarget, Rigidbody newTargetRigidbody) {

		target = newTarget;

		// A target named "CamTarget" brings back follow mode at FOV 60; any other target stops a
		// running zoom so zoomed mode alone drives the field of view.
		if (target.name == "CamTarget") {
			targetChanged = false;
			Camera.main.fieldOfView = 60;
		} else {
			targetChanged = true;

			if (zoomCoroutine != null) {
				StopCoroutine(zoomCoroutine);
			}
		}

		targetRigidbody = newTargetRigidbody;
	}

	#endregion

	#region Explosion

	public void ExplosionShake(float distance) {
		
		if (!this.enabled) {
			return;
		}

		if (shakeCoroutine != null) {
			StopCoroutine(shakeCoroutine);
		}

		shakeCoroutine = Shake(0.3f, distance);
		StartCoroutine(shakeCoroutine);

	}

	private IEnumerator shakeCoroutine;

	private IEnumerator Shake(float shakeTime, float shakeDistance) {

		// The shake jitters around the position at its start and puts the camera back there when
		// it ends.
		neutralPos = transform.position;

		while (shakeTime > 0) {

			transform.position = neutralPos + Random.insideUnitSphere * shakeDistance;

			// Dividing by timeScale counts roughly real seconds, so slow motion does not stretch
			// the 0.3 s shake.
			shakeTime -= Time.deltaTime / Time.timeScale;
			yield return new WaitForEndOfFrame();
		}

		transform.position = neutralPos;
	}

	#endregion

	#region EventListeners

	void OnEnable() {

		if (!this.enabled)
		{
			return;
		}

		// Both events call CamReset, which resets the camera only in the Game state.
		EventManager.StartListening("RebuildLevel", CamReset);
		EventManager.StartListening("ToggleGameState", CamReset);
	}

	void OnDisable() {
		
		EventManager.StopListening("RebuildLevel", CamReset);
		EventManager.StopListening("ToggleGameState", CamReset);
	}

	public void CamReset() {
		SetStartPosition();
	}

	public void SetStartPosition() {
		
		// Resets only in the Game state.
		if (InGameController.Instance.gameState == InGameController.GameState.Game) {

			if (zoomCoroutine != null) {
				StopCoroutine(zoomCoroutine);
			}
			
			if (shakeCoroutine != null) {
				StopCoroutine(shakeCoroutine);
			}

			Quaternion currentRotation = Quaternion.Euler (0, cameraOffsetRotation, 0);
			
			// Set the position of the camera on the x-z plane to:
			// distance meters behind the target
			transform.position = target.position;
			transform.position -= currentRotation * Vector3.left * cameraDistance;
			
			// Set the height of the camera
			transform.position = new Vector3(transform.position.x, target.position.y + cameraHeight, transform.position.z);
			
			// The current dampPosition is kept, so the aim keeps any lean it had before the reset.
			viewTarget.transform.position = target.position + targetOffset + dampPosition;
			
			transform.LookAt(viewTarget.transform);

			Camera.main.fieldOfView = startFieldOfView;
			
			cameraDistance = startCameraDistance;
		}

	}

	#endregion

	/// <summary>
	/// Runs the given method one frame later.
	/// </summary>
	IEnumerator WaitForFrameAndExecute(System.Action method) {
		yield return null; 
		method();            
	}

}
