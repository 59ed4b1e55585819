/*
 * Switches a bike rider between a riding state and a loose physics ragdoll. SetupRagdoll wraps
 * every transform under the bike (two levels up) in a RagdollObject, making masked bodies other
 * than Head kinematic and masked colliders disabled; Awake reruns it only when serialized results
 * are missing. ToRagdoll and FromRagdoll flip those bodies and colliders, swap IK for
 * ConfigurableJointIK, move the camera, and detach or reattach the character's pelvis joint to the
 * frame. Hard hits, or contact lasting over a second, call ToRagdoll and play a hit sound. While
 * riding, FixedUpdate keeps the character collider on the pelvis and records the velocity used at
 * the switch.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class Ragdoll : MonoBehaviour
{
    //--------------------------------------------------------------
    // private references
    [SerializeField, HideInInspector]
    private GameObject Bike;
    [SerializeField, HideInInspector]
    private Collider characterCollider;
    [SerializeField, HideInInspector]
    private Rigidbody characterRigidbody;
    [SerializeField, HideInInspector]
    private ConfigurableJoint characterPelvisJoint;
    [SerializeField, HideInInspector]
    private GameObject pelvis;
    [SerializeField, HideInInspector]
    private Rigidbody pelvisRigidbody;
    [SerializeField, HideInInspector]
    private IK[] iks;
    [SerializeField, HideInInspector]
    private ConfigurableJointIK[] physicIKs;

    /// <summary>
    /// True while the rider is a ragdoll; ToRagdoll and FromRagdoll return early when it already
    /// matches their target state, so repeated calls do nothing.
    /// </summary>
    public bool 			ragdoll;
    //--------------------------------------------------------------

    [SerializeField, HideInInspector]
    private List<RagdollObject> 		ragdollObjects = new List<RagdollObject> ();

    //-- sound
    public List<string> hitSounds = new List<string>();
    /// <summary>
    /// Hit force range for DeathSound; forces below hitMin sound like hitMin, and forces above
    /// hitMax sound like hitMax.
    /// </summary>
    public float hitMax = 20;
    public float hitMin = 3;

    public float volumeMax = 0.9f;
    public float volumeMin = 0.4f;
    public bool randomizeVolume = true;
    public float pitchMax = 1.2f;
    public float pitchMin = 0.8f;
    public bool randomizePitch = true;

    //private 
    [SerializeField, HideInInspector]
    private Rigidbody frame;
    [SerializeField, HideInInspector]
    private Rigidbody head;
    
    /// <summary>
    /// Layers that take part in the ragdoll; each switch tests a body's or collider's layer bit
    /// against this mask.
    /// </summary>
    public LayerMask ragdollLayerMask;
    
    /// <summary>
    /// Seconds of contact counted by OnCollisionStay and cleared by OnCollisionExit.
    /// </summary>
    public float collisionTime;
    /// <summary>
    /// Character velocity from the last physics step while riding; ToRagdoll gives each masked body
    /// half of it.
    /// </summary>
    public Vector3 velocityBeforeHit;
    /// <summary>
    /// Impact threshold checked against the collision impulse in OnCollisionEnter.
    /// </summary>
    public float force = 5f;
    //--------------------------------------------------------------
    
    void Awake () 
		{
        Debug.Log ("Setup Ragdoll: "+ ragdollObjects.Count);
        for (int i = 0; i < ragdollObjects.Count; i++)
        {
            RagdollObject currentRagdollObject = ragdollObjects[i];
        }
        
        // Setup runs only when a needed serialized result is missing, so an existing list is kept.
        if(characterCollider == null || ragdollObjects.Count == 0)
        {
            Debug.Log("Setup Ragdoll");
            SetupRagdoll();
        }
    }
    //--------------------------------------------------------------
    
    public void SetupRagdoll () 
		{
        characterPelvisJoint = GetComponent<ConfigurableJoint>();
        // Expects the rider two levels below the bike; every transform under that object, the bike
        // itself included, becomes a RagdollObject.
        Bike = transform.parent.parent.gameObject;
       
        Transform[] childTransforms = Bike.GetComponentsInChildren<Transform>();
        
        // Cleared first so a second setup does not duplicate entries.
        ragdollObjects.Clear ();
        
        foreach (Transform childTransform in childTransforms) 
			    {
            ragdollObjects.Add (new RagdollObject (childTransform));
				    if (ragdollObjects[ragdollObjects.Count-1].rigidbody != null) 
					  {
                print("Body RagdollObject to: " + childTransform.name); 
                Rigidbody rigid = ragdollObjects[ragdollObjects.Count-1].rigidbody;
                // Shift binds tighter than &, so this tests the body's layer bit: layer 8 gives
                // 256, and the result is nonzero only if the mask includes layer 8.
                if((ragdollLayerMask.value & 1 << rigid.gameObject.layer) > 0)	
                {
                    // The body named Head is not made kinematic here and is kept for
                    // FreezeRagdoll's toggle while riding.
                    if (rigid.name == "Head")
                    {
                        head = rigid;
                    }
                    else
                    {
                        rigid.isKinematic = true;
                    }
            
                } 
            } 
            else 
            {
                print("NOT body RagdollObject to: " + childTransform.name);
            }
            if (ragdollObjects[ragdollObjects.Count-1].collider != null) 
					  {
                Collider col = ragdollObjects[ragdollObjects.Count-1].collider;
                if((ragdollLayerMask.value & 1 << col.gameObject.layer) > 0)
                {
                    // Masked colliders stay off while riding and are turned on by ToRagdoll.
                    col.enabled = false;
                }
            }
        }
        
		    // While riding, the single collider on the CharacterCollider child and the
		    // non-kinematic character body stand in for the limbs.
		    characterCollider = transform.Find("CharacterCollider").GetComponent<Collider>();
        print("CharacterCollider: " + transform.Find("CharacterCollider"));
        print("GetComponent<Collider>: " + transform.Find("CharacterCollider").GetComponent<Collider>());
        characterCollider.enabled = true;
        characterRigidbody = GetComponent<Rigidbody>();
        characterRigidbody.isKinematic = false;
        characterRigidbody.interpolation = RigidbodyInterpolation.None;
        
        // Frame is looked up under the bike and the pelvis under the frame by fixed paths; if
        // either is missing, this throws.
        frame = Bike.transform.Find("Frame").GetComponent<Rigidbody>();
        pelvis = frame.transform.Find("Character/Armature/Pelvis").gameObject;
        
        // Collects both IK kinds under this object, which ToRagdoll and FromRagdoll switch on and
        // off against each other.
        iks = GetComponentsInChildren<IK>();
        physicIKs = GetComponentsInChildren<ConfigurableJointIK>();
        
        pelvisRigidbody = pelvis.GetComponent<Rigidbody> ();
    }
    //--------------------------------------------------------------
    
    public void ToRagdoll () 
		{		
        if (ragdoll)
            return;
            
        ragdoll = true;
        
        // Listeners hear of the switch before any body changes.
        EventManager.TriggerEvent("ToRagdoll");
        
        foreach (RagdollObject ragdollObject in ragdollObjects) 
		    {
            if (ragdollObject.rigidbody != null) 
			      {
                if((ragdollLayerMask.value & 1 << ragdollObject.rigidbody.gameObject.layer) > 0)
                {
					// Masked bodies go dynamic and start with half the last riding velocity and
					// the character's angular velocity, so the fall carries on the rider's motion.
					ragdollObject.rigidbody.isKinematic = false;
					ragdollObject.rigidbody.velocity = velocityBeforeHit / 2;
					ragdollObject.rigidbody.angularVelocity = characterRigidbody.angularVelocity;
				}
                // Constraints are cleared on every wrapped body, not only masked ones; FromRagdoll
                // restores the stored values.
                ragdollObject.rigidbody.constraints = RigidbodyConstraints.None;
            }
            if (ragdollObject.collider != null) 
			      {
                if((ragdollLayerMask.value & 1 << ragdollObject.collider.gameObject.layer) > 0)
                {
                    ragdollObject.collider.enabled = true;
                }
            }
        }
        
        foreach (IK ik in iks) 
		    {
            // End bones return to their start pose before the animated IK stops, and enabling the
            // joint IK frees its joints through its OnEnable.
            ik.ResetEndRotation();
            ik.enabled = false;
        }
        foreach (ConfigurableJointIK jointIK in physicIKs) 
		    {
            jointIK.enabled = true;
        }
        
        if (CameraFollow.Instance.enabled)
		    {
            CameraFollow.Instance.ChangeTarget(pelvis.transform, pelvisRigidbody);
        }
		
		// The character body is frozen and cut from the pelvis joint, and its collider is turned
		// off; this object is then moved under the bike object.
		characterRigidbody.isKinematic = true;
        characterPelvisJoint.connectedBody = null;

        characterCollider.enabled = false;

        transform.SetParent(Bike.transform);
    }
    //--------------------------------------------------------------
    public void ParentBack()
    {
        // Reparents this object under the frame; FromRagdoll does not reparent, so this is a
        // separate call.
        transform.SetParent(frame.transform);
    }
    //--------------------------------------------------------------
    public void FromRagdoll () 
		{
        if (!ragdoll)
            return;
            
        ragdoll = false;

        EventManager.TriggerEvent("FromRagdoll");
        
        foreach (RagdollObject ragdollObject in ragdollObjects) 
		    {
            if (ragdollObject.rigidbody != null) 
			      {
                if((ragdollLayerMask.value & 1 << ragdollObject.rigidbody.gameObject.layer) > 0)
                {
                    // Masked bodies go back to kinematic, and every body gets back the constraints
                    // stored when it was wrapped.
                    ragdollObject.rigidbody.isKinematic = true;
                }
                ragdollObject.rigidbody.constraints = ragdollObject.constraints;
            }
            if (ragdollObject.collider != null) 
			      {
                if((ragdollLayerMask.value & 1 << ragdollObject.collider.gameObject.layer) > 0)
                {
                    ragdollObject.collider.enabled = false;
                }
            }
        }
        
        foreach (IK ik in iks) 
		    {
            // Animated IK resumes, and disabling the joint IK sets its joints back to Limited.
            ik.enabled = true;
        }
        foreach (ConfigurableJointIK jointIK in physicIKs) 
		    {
            jointIK.enabled = false;
        }
        
        // The character body follows the frame's joint again, as set up for riding.
        characterRigidbody.isKinematic = false;
        characterPelvisJoint.connectedBody = frame;

        characterCollider.enabled = true;
		
		if (CameraFollow.Instance.enabled)
		    {

            // The camera goes back to InGameController's camTarget, with the frame as its body.
            CameraFollow.Instance.ChangeTarget(InGameController.Instance.camTarget, frame);
        }
    }
    //--------------------------------------------------------------
    //--------------------------------------------------------------
    void FixedUpdate () 
		  {
        if (!ragdoll)
        {
            // While riding, the collider follows the pelvis each physics step; its local Z
            // rotation is then zeroed, so it turns with the pelvis but does not roll.
            characterCollider.transform.position = pelvis.transform.position;
            characterCollider.transform.rotation = pelvis.transform.rotation;
            characterCollider.transform.localRotation = Quaternion.Euler(characterCollider.transform.localRotation.eulerAngles.x, characterCollider.transform.localRotation.eulerAngles.y, 0);
			// Recorded only while riding, so after the switch it holds the last pre-hit value.
			velocityBeforeHit = characterRigidbody.velocity;

		}
    }
    //--------------------------------------------------------------
    void OnCollisionEnter (Collision col) 
		{
        if(!ragdoll)
        {
            // Against a dynamic body the impulse is scaled by that body's mass clamped to 0..1. An
            // impulse of 10 from a 0.3 kg body counts as 3, below the default force of 5, while
            // bodies of 1 kg or more count in full.
            if (col.rigidbody != null && !col.rigidbody.isKinematic) 
			      {
                if (col.impulse.magnitude * Mathf.Clamp01(col.rigidbody.mass) > force) 
				    {
                    ToRagdoll();
                    DeathSound(col.impulse.magnitude * Mathf.Clamp01(col.rigidbody.mass));
                }
            }
            else 
			      {
                // Static or kinematic contacts are judged on the raw impulse.
                if (col.impulse.magnitude > force) 
				      {
                    ToRagdoll();
                    DeathSound(col.impulse.magnitude);
                }
            }
        }
        
    }
    //--------------------------------------------------------------
    void OnCollisionStay (Collision col) {
        if(!ragdoll)
        {
            // Time adds up on each stay callback while riding, and any collision exit resets it;
            // passing one second triggers the switch, with a sound at the hitMin level.
            collisionTime+=Time.deltaTime;
            if(collisionTime > 1.0f)
            {
                ToRagdoll();
                DeathSound(hitMin);
                collisionTime = 0.0f;
            }
        }
    }
    //--------------------------------------------------------------
    void OnCollisionExit () {
        collisionTime = 0;
    }
    //--------------------------------------------------------------
    void DeathSound (float hitForce) {
        // The hit force, kept within hitMin..hitMax, over hitMax. A force of 10 with hitMax 20
        // gives 0.5, and random volume then scales it to 0.2..0.45.
        float volume = Mathf.Clamp(hitForce, hitMin, hitMax) / hitMax;
        // Pitch stays 1 unless randomizePitch is set.
        float pitch = 1;
        if(randomizeVolume)
        {
            volume = volume * Random.Range(volumeMin, volumeMax);
        }
        if(randomizePitch)
        {
            pitch = Random.Range(pitchMin, pitchMax);
        }

        if (hitSounds.Count > 0)
        {
            // The int form of Random.Range excludes its upper bound, so any entry can be picked;
            // with an empty list no sound plays.
            int rnd = Random.Range(0, hitSounds.Count);
            SoundManager.Instance.PlaySfxAtPosition(hitSounds[rnd], Vector3.zero, transform, true, volume, false, 0, pitch, true, 1);
        }
    }
    //--------------------------------------------------------------
    void OnEnable()
    {
        if (!enabled)
        {
            return;
        }
        // The "Ragdoll" event calls ToRagdoll and "ToggleGravity" calls FreezeRagdoll; OnDisable
        // removes the same pair.
        EventManager.StartListening("Ragdoll", ToRagdoll);
        EventManager.StartListening("ToggleGravity", FreezeRagdoll);
    }
    //--------------------------------------------------------------
    void OnDisable()
    {
        EventManager.StopListening("Ragdoll", ToRagdoll);
        EventManager.StopListening("ToggleGravity", FreezeRagdoll);
    }
    //--------------------------------------------------------------
    public void FreezeRagdoll()
    {
        // Each call flips isKinematic: while ragdolled on every masked body, otherwise only on the
        // head, so two calls restore the earlier state.
        if (ragdoll)
        {
            foreach (RagdollObject ragdollObject in ragdollObjects)
            {
                if (ragdollObject.rigidbody != null)
                {
                    if ((ragdollLayerMask.value & 1 << ragdollObject.rigidbody.gameObject.layer) > 0)
                    {
                        if (ragdollObject.rigidbody.isKinematic)
                        {
                            ragdollObject.rigidbody.isKinematic = false;
                        }
                        else
                        {
                            ragdollObject.rigidbody.isKinematic = true;
                        }
                    }
                }
            }
        }
        else
        {
            if (head.isKinematic)
            {
                head.isKinematic = false;
            }
            else
            {
                head.isKinematic = true;
            }
        }
    }
    /// <summary>
    /// Holds one transform's Rigidbody and Collider, either of which may be null, and the body's
    /// constraints at setup, which FromRagdoll restores.
    /// </summary>
    [System.Serializable]
    public class RagdollObject
    {
        public Rigidbody rigidbody;
        public Collider collider;
        public RigidbodyConstraints constraints;

        public RagdollObject(Transform t)
        {
            if (t.GetComponent<Rigidbody>())
            {
                rigidbody = t.GetComponent<Rigidbody>();
                constraints = rigidbody.constraints;
            }
            if (t.GetComponent<Collider>())
            {
                collider = t.GetComponent<Collider>();
            }
        }
    }
}
