/*
 * Bike builds one bike under a parent as a tree of Rigidbody parts: the Frame with its collider,
 * centre-of-mass marker and particles (plus chain wheel and pedals on the bicycle), the rider from
 * Character, two wheels, two forks, a renderer, steering, engine sound, and BikeMotor on the root.
 * Body and Place create the physical parts as children at a local offset on a given layer.
 * Character builds the rider's limb tree through Limb, with one joint per limb to the limb above.
 * Chain gives each arm and leg two IK solvers aimed at target objects parented to the frame.
 */
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The bike prefab as the Game and Editor scenes hold it: the hierarchy BikeMotor, Ragdoll,
    /// CharacterPhysicController, BreakableBones and the IK scripts look up. The bike rides along
    /// +z on the ground at y 0.
    /// </summary>
    public static class Bikes
    {
        /// <summary>
        /// Indexes run from 0 to 3, and only index 3 (Bike3) is built as the bicycle: it gets the
        /// chain wheel, and its EngineSound and BikeMotor get the bicycle flag.
        /// </summary>
        public const int Count = 4, Bicycle = 3;

        public static Transform Bike(int index, Transform parent)
        {
            Transform bike = Build.Obj("Bike" + index, parent).transform;
            bool bicycle = index == Bicycle;

            // The frame sits 0.7 above the bike's origin on layer 8; most other parts hang from it
            // or from the bike root.
            Rigidbody frame = Body("Frame", bike, new Vector3(0, 0.7f, 0), Build.BikeLayer);
            frame.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.4f, 1.2f);
            Place(Build.Obj("CenterOfMass", frame.transform), new Vector3(0, -0.2f, 0));
            Place(Build.Add<ParticleSystem>("BoostParticles", frame.transform).gameObject, new Vector3(0, 0, -0.6f));
            if (bicycle)
            {
                // The chain wheel lies at bike-local y 0.4; the pedals sit on opposite sides and
                // at opposite ends (x ±0.1, z ±0.15), mirrored through the wheel centre.
                GameObject chainWheel = Place(Build.Obj("ChainWheel", frame.transform), new Vector3(0, -0.3f, 0));
                Place(Build.Obj("Pedal_L", chainWheel.transform), new Vector3(-0.1f, 0, 0.15f));
                Place(Build.Obj("Pedal_R", chainWheel.transform), new Vector3(0.1f, 0, -0.15f));
            }

            // Built after the frame because the rider's joint connects to the frame's body; the
            // returned body becomes the camera target's character.
            Rigidbody character = Character(frame);
            BikeCameraTarget camTarget = Build.Add<BikeCameraTarget>("CamTarget", frame.transform);
            camTarget.bikeFrame = frame.transform;
            camTarget.character = character.transform;

            // Wheels at z +0.7 and -0.7 give a wheelbase of 1.4, and their centre height equals
            // the 0.35 collider radius, so with the bike root at the origin the tyres touch y 0.
            Wheel("WheelFront", "WheelFrontMesh", bike, 0.7f, true);
            Wheel back = Wheel("WheelBackPhysical", "WheelBackMesh", bike, -0.7f, false);
            back.GetComponent<SphereCollider>().sharedMaterial = new PhysicMaterial("Tyre");
            Build.Add<ParticleSystem>("SmokeParticles", back.transform);

            Rigidbody frontFork = Body("FrontFork", bike, new Vector3(0, 0.6f, 0.6f), Build.BikeLayer);
            Body("BackFork", bike, new Vector3(0, 0.45f, -0.4f), Build.BikeLayer);
            Build.Renderer(Build.Obj("BikeRenderer", bike));
            Build.Add<SteerWheel>("SteerWheel", bike).frontFork = frontFork.transform;

            AudioSource engineAudio = Build.Add<AudioSource>("EngineSound", bike);
            engineAudio.clip = new AudioClip("Engine");
            engineAudio.loop = true;
            // One EngineSound instance carries the bicycle flag and is also handed to BikeMotor,
            // so motor and sound share it.
            EngineSound engineSound = engineAudio.gameObject.AddComponent<EngineSound>();
            engineSound.bicycle = bicycle;

            BikeMotor motor = bike.gameObject.AddComponent<BikeMotor>();
            motor.bicycle = bicycle;
            motor.engineSound = engineSound;
            motor.showSkidmarks = true;
            return bike;
        }

        /// <summary>
        /// Creates the wheel body at the given z with a 0.35 sphere collider and a Wheel component
        /// whose visualWheel is the mesh child, then adds "&lt;name&gt;Collider" (e.g.
        /// "WheelFrontCollider") on the bike layer with its MeshCollider disabled.
        /// </summary>
        static Wheel Wheel(string name, string meshName, Transform bike, float z, bool front)
        {
            Rigidbody body = Body(name, bike, new Vector3(0, 0.35f, z), Build.BikeLayer);
            body.gameObject.AddComponent<SphereCollider>().radius = 0.35f;
            Wheel wheel = body.gameObject.AddComponent<Wheel>();
            wheel.front = front;
            GameObject mesh = Build.Obj(meshName, body.transform);
            Build.Renderer(mesh);
            wheel.visualWheel = mesh.transform;
            GameObject meshCollider = Build.Obj(name + "Collider", body.transform);
            meshCollider.layer = Build.BikeLayer;
            meshCollider.AddComponent<MeshCollider>().enabled = false;
            return wheel;
        }

        /// <summary>Frame/Character: the rider's body on layer 8, its limbs on layer 9 held by
        /// joints and driven by IK towards targets on the frame.</summary>
        static Rigidbody Character(Rigidbody frame)
        {
            Rigidbody character = Body("Character", frame.transform, new Vector3(0, 0.3f, -0.25f), Build.BikeLayer);
            GameObject go = character.gameObject;
            go.AddComponent<ConfigurableJoint>().connectedBody = frame;
            Animator animator = go.AddComponent<Animator>();
            GameObject characterCollider = Place(Build.Obj("CharacterCollider", go.transform), new Vector3(0, 0.5f, 0));
            characterCollider.layer = Build.BikeLayer;
            characterCollider.AddComponent<BoxCollider>().size = new Vector3(0.4f, 1f, 0.3f);
            Build.Add<SkinnedMeshRenderer>("UpperBody", go.transform);
            Build.Add<SkinnedMeshRenderer>("LowerBody", go.transform);

            // Limbs nest under Armature: Pelvis is jointed to the character body, and each later
            // limb is both parented and jointed to the one it hangs from (Spine to Pelvis, Neck to
            // Spine, Head to Neck).
            Transform armature = Build.Obj("Armature", go.transform).transform;
            Rigidbody pelvis = Limb("Pelvis", armature, Vector3.zero, character);
            Rigidbody spine = Limb("Spine", pelvis.transform, new Vector3(0, 0.25f, 0), pelvis);
            Rigidbody neck = Limb("Neck", spine.transform, new Vector3(0, 0.3f, 0), spine);
            Rigidbody head = Limb("Head", neck.transform, new Vector3(0, 0.15f, 0), neck);
            Place(Build.Obj("Helmet", head.transform), new Vector3(0, 0.1f, 0));
            // The helmet is looked up by name under the head to get its renderer, so the name here
            // must match the one given just above.
            Build.Renderer(head.transform.Find("Helmet").gameObject);

            foreach (string side in new[] { "L", "R" })
            {
                // x mirrors every side offset, -1 for left and +1 for right, so UpperArm_L sits at
                // x -0.2 and its hand target at x -0.25.
                float x = side == "L" ? -1 : 1;
                Rigidbody upperArm = Limb("UpperArm_" + side, spine.transform, new Vector3(0.2f * x, 0.25f, 0), spine);
                Rigidbody forearm = Limb("Forearm_" + side, upperArm.transform, new Vector3(0, -0.3f, 0), upperArm);
                Rigidbody hand = Limb("Hand_" + side, forearm.transform, new Vector3(0, -0.25f, 0), forearm);
                // The targets are children of the frame, so they move with the bike; the arm's
                // pole is Elbow_<side>Target and its end target is Hand_<side>Target, 0.45
                // forward.
                Chain(upperArm, forearm, hand, Target("Elbow_" + side, frame, new Vector3(0.35f * x, 0.5f, -0.1f)),
                    Target("Hand_" + side, frame, new Vector3(0.25f * x, 0.6f, 0.45f)), true);

                Rigidbody thigh = Limb("Thigh_" + side, pelvis.transform, new Vector3(0.1f * x, -0.05f, 0), pelvis);
                Rigidbody shin = Limb("Shin_" + side, thigh.transform, new Vector3(0, -0.4f, 0), thigh);
                Rigidbody foot = Limb("Foot_" + side, shin.transform, new Vector3(0, -0.4f, 0), shin);
                // Legs aim at the Knee_ and Foot_ targets and pass false for arm.
                Chain(thigh, shin, foot, Target("Knee_" + side, frame, new Vector3(0.2f * x, 0.3f, 0.3f)),
                    Target("Foot_" + side, frame, new Vector3(0.15f * x, -0.2f, 0)), false);
            }

            Ragdoll ragdoll = go.AddComponent<Ragdoll>();
            // Layers(9) is mask 512 (1 << 9), which selects layer 9, where the limbs are, and not
            // layer 8 with the bike bodies.
            ragdoll.ragdollLayerMask = Build.Layers(Build.RiderLayer);
            ragdoll.hitSounds.AddRange(new[] { "Hit1", "Hit2", "Hit3" });
            BreakableBones bones = go.AddComponent<BreakableBones>();
            bones.hitSounds.AddRange(new[] { "Hit1", "Hit2", "Hit3" });
            CharacterPhysicController controller = go.AddComponent<CharacterPhysicController>();
            controller.animatorIK = animator;
            controller.head = head.transform;
            controller.pelvis = pelvis.transform;
            controller.hitLayerMask = Build.Layers(0);
            return character;
        }

        /// <summary>A rider's limb: body, collider, joint to the limb above and a breakable bone
        /// with its (hidden) broken-bone mesh.</summary>
        static Rigidbody Limb(string name, Transform parent, Vector3 position, Rigidbody connected)
        {
            Rigidbody body = Body(name, parent, position, Build.RiderLayer);
            body.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.15f;
            ConfigurableJoint joint = body.gameObject.AddComponent<ConfigurableJoint>();
            joint.connectedBody = connected;
            // Both angular drives get the same spring of 100, damper of 5 and unbounded force.
            joint.angularXDrive = joint.angularYZDrive = new JointDrive { positionSpring = 100, positionDamper = 5, maximumForce = float.MaxValue };
            joint.lowAngularXLimit = new SoftJointLimit { limit = -60 };
            joint.highAngularXLimit = joint.angularYLimit = joint.angularZLimit = new SoftJointLimit { limit = 60 };
            GameObject bone = Build.Obj("Bone", body.transform);
            bone.layer = Build.RiderLayer;
            // The Bone child on layer 9 holds the renderer that becomes the BreakableBone's
            // boneMesh.
            body.gameObject.AddComponent<BreakableBone>().boneMesh = Build.Renderer(bone);
            return body;
        }

        /// <summary>The same two-bone chain solved kinematically while riding (IK) and through the
        /// joints as a ragdoll (ConfigurableJointIK).</summary>
        static void Chain(Rigidbody root, Rigidbody mid, Rigidbody end, Transform pole, Transform target, bool arm)
        {
            // Both solvers go on the root limb with the same three bones, pole, target and arm
            // flag; only the joint solver gets animatePhysics.
            IK ik = root.gameObject.AddComponent<IK>();
            ik.Root = root.transform;
            ik.Mid = mid.transform;
            ik.End = end.transform;
            ik.MidIK = pole;
            ik.EndIK = target;
            ik.armOrLeg = arm;
            ConfigurableJointIK jointIK = root.gameObject.AddComponent<ConfigurableJointIK>();
            jointIK.root = root.transform;
            jointIK.mid = mid.transform;
            jointIK.end = end.transform;
            jointIK.elbowTarget = pole;
            jointIK.target = target;
            jointIK.armOrLeg = arm;
            jointIK.animatePhysics = true;
        }

        /// <summary>
        /// Appends "Target" to the name, so "Hand_L" becomes "Hand_LTarget", parented to the frame.
        /// </summary>
        static Transform Target(string name, Rigidbody frame, Vector3 position)
        {
            return Place(Build.Obj(name + "Target", frame.transform), position).transform;
        }

        /// <summary>
        /// The Rigidbody is created together with the object by Obj, so GetComponent returns that
        /// body; the layer is set after placing.
        /// </summary>
        static Rigidbody Body(string name, Transform parent, Vector3 position, int layer)
        {
            GameObject go = Place(Build.Obj(name, parent, typeof(Rigidbody)), position);
            go.layer = layer;
            return go.GetComponent<Rigidbody>();
        }

        static GameObject Place(GameObject go, Vector3 localPosition)
        {
            go.transform.localPosition = localPosition;
            return go;
        }
    }
}
