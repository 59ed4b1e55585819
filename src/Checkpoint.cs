using UnityEngine;

/// <summary>
/// Checkpoint detection and handling
/// Triggers and manages the checkpoint act/deact animations
/// </summary>
public class Checkpoint : MonoBehaviour {
    private Animator animator;
    public string sound;
    /// <summary>
    /// A collider passes only when ~mask &amp; (1 &lt;&lt; layer) is zero, e.g. layer 8 with bit 8
    /// set in the mask.
    /// </summary>
    public LayerMask layerMask;

    private MeshRenderer triggerMesh;
    /// <summary>
    /// Stays true until the next ToggleGameState. OnTriggerStay retries while overlapping, so a
    /// bike already inside when the blocking conditions clear still triggers once.
    /// </summary>
    private bool passed;

    void Start () {
        triggerMesh = GetComponentInChildren<MeshRenderer>();
        animator = GetComponentInChildren<Animator>();

        // Sets visibility for the current state; passed is still false here, so no reset animation
        // plays.
        ToggleTriggerVisibility();
    }
    
    /// <summary>
    /// Verifies if it's passed and plays the checkpoint act animation/sound if it's not.
    /// </summary>
    private void OnTriggerStay(Collider col) {
        // Don't allow it if it's already been passed
        // If object doesn't have this layermask, don't continue
        // If player is dead, if... don't continue
        if (passed || (~layerMask.value & 1 << col.gameObject.layer) > 0 || InGameController.Instance.dead || InGameController.Instance.freezed || InGameController.Instance.gameState == InGameController.GameState.Editor || (LevelEditor.Instance != null && LevelEditor.Instance.enabled && !LevelEditor.Instance.testingGravity))
            return;

        // Play checkpoint sound and animation
        SoundManager.Instance.PlaySfxAtPosition(sound, transform.position);
        // These state names must exist on the child Animator; Finish uses the same two.
        animator.Play("CheckpointPass");

        // Inform the game controller a checkpoint was triggered
        InGameController.Instance.Checkpoint(transform);
        passed = true;

        // Inform world appereances manager that checkpoint was crossed
        EventManager.TriggerEvent("Checkpoint");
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
                // States other than Editor and Game leave the mesh as it is.
                triggerMesh.enabled = false;
            }
        }
        else {
            Debug.Log("There's no MeshRenderer component attached to: " + gameObject);
        }

        // After exit play mode, unpass the checkpoint
        if (passed) {
            // Any ToggleGameState resets a passed checkpoint, whichever state is entered.
            passed = false;
            animator.Play("CheckpointReset");
        }
    }

} // class
