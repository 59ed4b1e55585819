/*
 * Wind zone: colliders with a rigidbody that enter the trigger are tracked, and each physics step
 * pushes every tracked rigidbody along this object's up direction. The list is pruned on exit and
 * during FixedUpdate. A child mesh showing the zone is visible in the editor state and hidden in
 * the game state.
 */
using System.Collections.Generic;

using UnityEngine;

public class WindArea : MonoBehaviour
{
    public LayerMask layerMask;
    public float force = 10;
    public List<Rigidbody> affectedRigidbodies = new List<Rigidbody>();
    public List<Collider> affectedColliders = new List<Collider>();

    private MeshRenderer triggerMesh;

    void Awake()
    {
        triggerMesh = GetComponentInChildren<MeshRenderer>();
    }

    void Start()
    {
        ToggleTriggerVisibility();
    }

    void OnTriggerEnter(Collider col)
    {
        // Only colliders with an attached rigidbody are tracked, each at most once.
        if (!affectedColliders.Contains(col) && col.attachedRigidbody != null)
            affectedColliders.Add(col);
    }

    void OnTriggerExit(Collider col)
    {
        if (affectedColliders.Contains(col))
            affectedColliders.Remove(col);
    }

    void FixedUpdate()
    {
        if ((LevelEditor.Instance != null && LevelEditor.Instance.enabled == true && LevelEditor.Instance.testingGravity == false) ||
            InGameController.Instance == null ||
            (InGameController.Instance.freezed && InGameController.Instance.gameState == InGameController.GameState.Game) ||
            affectedColliders == null || affectedColliders.Count == 0 )
            return;

        // Rebuilt each step as the set of bodies already pushed, so a body with several colliders
        // inside gets force once per step.
        if (affectedRigidbodies.Count > 0)
            affectedRigidbodies.Clear();

        for(int i = 0; i < affectedColliders.Count; i++)
        {
            // Destroyed, disabled, inactive or kinematic entries are dropped. Because their enter
            // message has already fired, they come back only by entering the trigger again.
            if(affectedColliders[i] == null ||
                affectedColliders[i].enabled == false ||
                affectedColliders[i].gameObject.activeInHierarchy == false ||
                (affectedColliders[i].attachedRigidbody != null && affectedColliders[i].attachedRigidbody.isKinematic == true))
            {
                affectedColliders.RemoveAt(i);
                // Step back so the element shifted into index i is still checked.
                i--;
                continue;
            }

            if (affectedColliders[i].attachedRigidbody == null)
                continue;

            if (affectedRigidbodies.Contains(affectedColliders[i].attachedRigidbody) == false)
            {
                affectedRigidbodies.Add(affectedColliders[i].attachedRigidbody);
                // Acceleration mode ignores mass: with force 10, every body, light or heavy, gains
                // 10 units per second squared along the zone's up direction.
                affectedColliders[i].attachedRigidbody.AddForce(transform.up * force, ForceMode.Acceleration);
            }
        }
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
            if(InGameController.Instance.gameState == InGameController.GameState.Editor)
            {
                triggerMesh.enabled = true;
            }
            else if(InGameController.Instance.gameState == InGameController.GameState.Game)
            {
                triggerMesh.enabled = false;
            }
        }
        else
        {
            Debug.Log("There's no MeshRenderer component attached to: " + gameObject);
        }
    }
}
