/*
 * Kill zone: while a non-trigger collider on a layer in the mask stays inside this trigger, it
 * fires the "Ragdoll" event. It does nothing when the editor is active without gravity testing,
 * when the game is frozen, or when the player is already dead. A child mesh marks the zone; it is
 * shown in the editor state and hidden in the game state, set once at Start and again on each
 * "ToggleGameState" event.
 */
using UnityEngine;


public class JumpOff : MonoBehaviour
{
    public LayerMask layerMask;

    private MeshRenderer triggerMesh;

    void Awake()
    {
        triggerMesh = GetComponentInChildren<MeshRenderer>();
    }

    void Start()
    {
        ToggleTriggerVisibility();
    }

    void OnTriggerStay(Collider col)
    {
        if ((LevelEditor.Instance != null && LevelEditor.Instance.enabled == true && LevelEditor.Instance.testingGravity == false) ||
            (InGameController.Instance.freezed && InGameController.Instance.gameState == InGameController.GameState.Game))
            return;

        // checks if object or colliding with player/bike
        if ((~layerMask.value & (1 << col.gameObject.layer)) > 0 ||
            col.isTrigger ||
            InGameController.Instance.dead)
            return;

        // Activate Ragdoll to kill the player
        EventManager.TriggerEvent("Ragdoll");
    }

    void OnEnable()
    {
        if (!enabled)
            return;

        EventManager.StartListening("ToggleGameState", ToggleTriggerVisibility);
    }

    void OnDisable()
    {
        EventManager.StopListening("ToggleGameState", ToggleTriggerVisibility);
    }


    private void ToggleTriggerVisibility()
    {
        if (triggerMesh != null)
        {
            if (InGameController.Instance.gameState == InGameController.GameState.Editor)
            {
                triggerMesh.enabled = true;
            }
            else if (InGameController.Instance.gameState == InGameController.GameState.Game)
            {
                triggerMesh.enabled = false;
            }
        }
        else
        {
            Debug.Log("There's no MeshRenderer component attached to: "+gameObject);
        }
    }
}
