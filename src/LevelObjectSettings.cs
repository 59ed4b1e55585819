/*
 * Holds per-object state for level pieces and the bike. It records a start pose to restore on
 * "ResetObjects", and on "ToggleGravity" it freezes or releases the object's rigidbodies depending
 * on the editor or game state. Rigidbodies are collected in Start, either from the current bike
 * filtered by the ragdoll layer mask or from this object's own hierarchy. Parallel lists keep each
 * body's saved velocities so a frozen game resumes with motion intact. Companion Breakable,
 * FreezeConstraints and Snap components are looked up in Awake; the snapping methods skip the call
 * when Snap is absent.
 */
using UnityEngine;

using System.Collections.Generic;

public class LevelObjectSettings : MonoBehaviour
{
    public bool bike;
    public Transform parent;
    public Renderer rend;
    public Vector3 startLocalPosition;
    public Quaternion startLocalRotation;
    public Transform[] allChildren;
    public bool gravity;
    public bool rotate = true;
    public bool move = true;
    public bool delete = true;
    public bool rotateY = true;
    public bool duplicate = true;
    public bool useGravity = true;
    public bool useType;
    public Level.ObjectType type;
    [HideInInspector] public Material startMaterial;
    [HideInInspector] public Breakable breakableScript;
    [HideInInspector] public FreezeConstraints freezeConstraintsScript;
    [HideInInspector] public Snap snapScript;
    [HideInInspector] public float rotationY;
    public LayerMask ragdollLayerMask;

    /// <summary>
    /// These lists hold the local poses of allChildren, index for index; ResetObject relies on this
    /// matching order.
    /// </summary>
    private List<Vector3> childrenStartLocalPositions = new List<Vector3>();
    private List<Quaternion> childrenstartLocalRotation = new List<Quaternion>();

    /// <summary>
    /// Parallel lists: entry i of each velocity list belongs to rigidBodies[i].
    /// </summary>
    private List<Rigidbody> rigidBodies = new List<Rigidbody>();
    private List<Vector3> lastVelocities = new List<Vector3>();
    private List<Vector3> lastAngVelocities = new List<Vector3>();
   

    void Awake()
    {
        startLocalPosition = transform.localPosition;
        startLocalRotation = transform.localRotation;

        if (type == Level.ObjectType.Elastic)
        {
            // GetComponentsInChildren includes this object's own transform, so the root pose is
            // recorded as well.
            allChildren = GetComponentsInChildren<Transform>();
            foreach (var child in allChildren)
            {
                childrenStartLocalPositions.Add(child.localPosition);
                childrenstartLocalRotation.Add(child.localRotation);
            }
        }

        breakableScript = GetComponent<Breakable>();
        // Without a Breakable component the type option is switched off, and likewise rotateY
        // without FreezeConstraints.
        if (breakableScript == null)
            useType = false;

        freezeConstraintsScript = GetComponent<FreezeConstraints>();
        if (freezeConstraintsScript == null)
            rotateY = false;

        snapScript = GetComponent<Snap>();

        // A bike always starts with gravity on.
        if (bike)
        {
            gravity = true;
        }
    }

    void Start()
    {
        // A material assigned before Start is kept; otherwise the renderer's current shared
        // material becomes the one SwitchType returns when going back to Standard.
        if (startMaterial == null)
        {
            startMaterial = rend.sharedMaterial;
        }

        if (bike)
        {
            // Bike poses are taken from the current bike's hierarchy, not from this object.
            allChildren = InGameController.Instance.currentBike.GetComponentsInChildren<Transform>();
            foreach (var child in allChildren)
            {
                childrenStartLocalPositions.Add(child.localPosition);
                childrenstartLocalRotation.Add(child.localRotation);
            }

            var allBikeChildrenRbds = InGameController.Instance.currentBike.GetComponentsInChildren<Rigidbody>();
            foreach(var child in allBikeChildrenRbds)
            {
                // Only bike rigidbodies on layers in ragdollLayerMask are frozen and released by
                // this component.
                if ((ragdollLayerMask.value & (1 << child.gameObject.layer)) > 0)
                {
                    rigidBodies.Add(child);
                    lastVelocities.Add(Vector3.zero);
                    lastAngVelocities.Add(Vector3.zero);
                }
            }
        }
        else
        {
            var allChildrenRbds = GetComponentsInChildren<Rigidbody>();
            foreach (var child in allChildrenRbds)
            {
                rigidBodies.Add(child);
                lastVelocities.Add(Vector3.zero);
                lastAngVelocities.Add(Vector3.zero);
            }
        }

        // Bodies start physically active only when an editor exists and gravity testing is on; in
        // every other case they start kinematic.
        if (InGameController.Instance.levelEditor != null && LevelEditor.Instance.testingGravity == true)
        {
            CheckGravity(gravity);
        }
        else
        {
            CheckGravity(false);
        }
    }

    public bool CheckSnap()
    {
        if (snapScript != null)
        {
            return snapScript.isActive;
        }
        return false;
    }

    public void EnableSnap()
    {
        if (snapScript != null)
            snapScript.ActivateSnapping();
    }

    public void DisableSnap()
    {
        if (snapScript != null)
            snapScript.DeActivateSnapping();
    }

    public void ShowSnap()
    {
        if (snapScript != null)
            snapScript.ShowSnapPoints();
    }

    /// <summary>
    /// Applies the stored type. Standard leaves everything as is, while the two breakable kinds
    /// enable Breakable and take its material, passing true only for TimeBreakable.
    /// </summary>
    public void SetType()
    {
        switch (type)
        {
            case (Level.ObjectType.Standard):
                {

                }
                break;

            case (Level.ObjectType.Breakable):
                {
                    if (!breakableScript.enabled)
                        breakableScript.enabled = true;

                    rend.sharedMaterial = breakableScript.SetBreakableType(false);
                }
                break;

            case (Level.ObjectType.TimeBreakable):
                {
                    if (!breakableScript.enabled)
                        breakableScript.enabled = true;

                    rend.sharedMaterial = breakableScript.SetBreakableType(true);
                }
                break;
        }
    }

    public void SetYRotation(float angle)
    {
        rotationY = angle;
        if (freezeConstraintsScript != null)
        {
            freezeConstraintsScript.SetYRotation(rotationY);
        }
    }

    /// <summary>
    /// Takes the new angle from FreezeConstraints, so it needs that component, unlike SetYRotation,
    /// which checks for it.
    /// </summary>
    public void SwitchYRotation()
    {
        rotationY = freezeConstraintsScript.RotateY();
    }

    /// <summary>
    /// Cycles Standard to Breakable to TimeBreakable and back to Standard, returning the material
    /// for the new type; the step back to Standard returns startMaterial. Breakable is enabled only
    /// around SwitchBreakableType and then disabled again, so it stays off until SetType turns it
    /// on.
    /// </summary>
    public Material SwitchType()
    {
        Material material = startMaterial;

        switch (type)
        {
            case (Level.ObjectType.Standard):
                {
                    type = Level.ObjectType.Breakable;
                    if (!breakableScript.enabled)
                        breakableScript.enabled = true;

                    material = breakableScript.SwitchBreakableType();

                    breakableScript.enabled = false;
                }
                break;

            case (Level.ObjectType.Breakable):
                {
                    type = Level.ObjectType.TimeBreakable;
                    if (!breakableScript.enabled)
                        breakableScript.enabled = true;

                    material = breakableScript.SwitchBreakableType();

                    breakableScript.enabled = false;
                }
                break;

            case (Level.ObjectType.TimeBreakable):
                {
                    type = Level.ObjectType.Standard;
                    if (breakableScript.enabled)
                        breakableScript.enabled = false;
                }
                break;
        }
        return material;
    }

    public Material GetObjectMaterial()
    {
        return rend.sharedMaterial;
    }

    public void SetGravity(bool isGravity)
    {
        gravity = isGravity;

        // Outside editor gravity testing the new flag is only stored, and a later ToggleGravity
        // applies it.
        if (InGameController.Instance.levelEditor != null && LevelEditor.Instance.testingGravity == true)
        {
            CheckGravity(gravity);
        }
    }

    /// <summary>
    /// Sets every collected body kinematic when g is false and non-kinematic when it is true. With
    /// resume, freezing first stores each body's velocity and angular velocity, and releasing
    /// restores them, so a pause in the game continues with the same motion. Without resume the
    /// stored values are left untouched.
    /// </summary>
    private void CheckGravity(bool g, bool resume = false)
    {
        for (int i = 0; i < rigidBodies.Count; i++)
        {
            if (g == false)
            {
                if (resume)
                {
                    lastVelocities[i] = rigidBodies[i].velocity;
                    lastAngVelocities[i] = rigidBodies[i].angularVelocity;
                }
                rigidBodies[i].isKinematic = true;
            }
            else
            {
                rigidBodies[i].isKinematic = false;

                if (resume)
                {
                    rigidBodies[i].velocity = lastVelocities[i];
                    rigidBodies[i].angularVelocity = lastAngVelocities[i];
                }
            }
        }
    }

    /// <summary>
    /// Replaces the pose that ResetObject restores.
    /// </summary>
    public void SetPosionAndRotation(Vector3 pos, Quaternion rot)
    {
        startLocalPosition = pos;
        startLocalRotation = rot;
    }

    void OnEnable()
    {
        if (!enabled)
            return;

        // Subscribes to gravity toggles only for objects that use gravity, the bike, or Elastic
        // pieces; OnDisable checks the same condition to remove the same listener.
        if (useGravity || bike || type == Level.ObjectType.Elastic)
            EventManager.StartListening("ToggleGravity", ToggleGravity);
        EventManager.StartListening("ResetObjects", ResetObject);
    }

    void OnDisable()
    {
        if (useGravity || bike || type == Level.ObjectType.Elastic)
            EventManager.StopListening("ToggleGravity", ToggleGravity);
        EventManager.StopListening("ResetObjects", ResetObject);
    }

    /// <summary>
    /// In the editor, gravity testing applies the object's own gravity flag and type, and leaving
    /// testing freezes the bodies without saving velocities. In the game, unfreezing resumes with
    /// the saved velocities, and freezing saves them first.
    /// </summary>
    public void ToggleGravity()
    {
        if (InGameController.Instance.gameState == InGameController.GameState.Editor)
        {
            if (LevelEditor.Instance.testingGravity == true)
            {
                CheckGravity(gravity);
                SetType();
            }
            else
            {
                CheckGravity(false);
            }
        }
        else if (InGameController.Instance.gameState == InGameController.GameState.Game)
        {
            if (!InGameController.Instance.freezed)
            {
                CheckGravity(gravity, true);
                SetType();
            }
            else
                CheckGravity(false, true);
        }
    }

    // reset object to its initial start position and rotation
    public void ResetObject()
    {
        // For the bike, the ragdoll is parented back before its child poses are restored; then it
        // is turned back from ragdoll and its bones are fixed.
        if (bike)
        {
            InGameController.Instance.ragdoll.ParentBack();
            for (int i = 0; i < allChildren.Length; i++)
            {
                allChildren[i].localPosition = childrenStartLocalPositions[i];
                allChildren[i].localRotation = childrenstartLocalRotation[i];
            }
            InGameController.Instance.ragdoll.FromRagdoll();

            InGameController.Instance.breakableBones.FixBones();
        }
        else if (type == Level.ObjectType.Elastic)
        {
            // Elastic pieces also restore each child's pose from the values recorded in Awake.
            for (int i = 0; i < allChildren.Length; i++)
            {
                allChildren[i].localPosition = childrenStartLocalPositions[i];
                allChildren[i].localRotation = childrenstartLocalRotation[i];
            }
        }
        transform.localPosition = startLocalPosition;
        transform.localRotation = startLocalRotation;
        // Cleared velocities mean the next resume in the game starts these bodies from rest rather
        // than from their motion before the reset.
        for (int i = 0; i < rigidBodies.Count; i++)
        {
            lastVelocities[i] = Vector3.zero;
            lastAngVelocities[i] = Vector3.zero;
        }
    }
}
