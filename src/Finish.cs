using UnityEngine;

/// <summary>
/// Handles the trigger to load the peanuts screen after cross the finish line
/// </summary>
public class Finish : MonoBehaviour {
    private Animator animator;
    public string sound;
    public LayerMask layerMask;

    private MeshRenderer triggerMesh;
    /// <summary>
    /// Same gate as Checkpoint; passed stops Finish() being called again until the next
    /// ToggleGameState.
    /// </summary>
    private bool passed;    

    /// <summary>
    /// Cached in Awake, which runs before OnEnable registers the listener, so a ToggleGameState
    /// arriving before Start finds them set.
    /// </summary>
    private void Awake() {
        animator = GetComponentInChildren<Animator>();
        triggerMesh = GetComponentInChildren<MeshRenderer>();
    }

    private void Start() {
        ToggleTriggerVisibility();
    }

    private void OnTriggerStay(Collider col) {
        // Don't allow it if it's already been passed
        // If object doesn't have this layermask, don't continue
        // If player is dead, if... don't continue
        if (passed || (~layerMask.value & 1 << col.gameObject.layer) > 0 || InGameController.Instance.dead || InGameController.Instance.freezed || InGameController.Instance.gameState == InGameController.GameState.Editor || (LevelEditor.Instance != null && LevelEditor.Instance.enabled && !LevelEditor.Instance.testingGravity))
            return;

        // Fires before Finish(), so "Checkpoint" listeners run before the controller handles the
        // finish.
        EventManager.TriggerEvent("Checkpoint");

        // Play checkpoint sound and animation
        SoundManager.Instance.PlaySfxAtPosition(sound, transform.position);
        // Uses the checkpoint animation states, so this Animator needs CheckpointPass and
        // CheckpointReset.
        animator.Play("CheckpointPass");

        // Inform the game controller the finish was triggered
        InGameController.Instance.Finish();
        passed = true;    
    }

    private void OnEnable() {
        if (!enabled)
            return;

        // Toggle game state
        EventManager.StartListening("ToggleGameState", ToggleTriggerVisibility);
    }

    private void OnDisable() {
        // Toggle game state
        EventManager.StopListening("ToggleGameState", ToggleTriggerVisibility);
    }

    private void ToggleTriggerVisibility() {
        if (triggerMesh != null) {
            if (InGameController.Instance.gameState == InGameController.GameState.Editor) {
                triggerMesh.enabled = true;
            }
            else if (InGameController.Instance.gameState == InGameController.GameState.Game) {
                // Other states leave the mesh unchanged.
                triggerMesh.enabled = false;
            }
        }
        else {
            Debug.Log("There's no MeshRenderer component attached to: " + gameObject);
        }

        // After exit play mode, unpass the checkpoint
        if (passed) {
            passed = false;
            animator.Play("CheckpointReset");
        }
    }
}
