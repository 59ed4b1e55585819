/*
 * Fills a PrefabsHolder with two categories of level objects, Basic and Special. Category files
 * each object under its own GameObject name, so the names set here are the ones the entries carry.
 * Every maker, Gate included, ends by calling Settings, which adds LevelObjectSettings with its
 * renderer and useGravity. Each maker except Gate runs its body through Asset, and Fill wraps the
 * checkpoint Gate in Asset. Riders joins the bike and rider layers and is the layerMask given to
 * Star, the Gate scripts, Breakable, the two trigger zones and Spikes.
 */
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The level objects of PrefabsHolder, built as prefab assets under the names level files
    /// save, each with its LevelObjectSettings whose rend is its renderer. Checkpoint and the
    /// scene's Finish share one gate.
    /// </summary>
    public static class Prefabs
    {
        /// <summary>
        /// Riders is a property, so each read rebuilds the mask.
        /// </summary>
        static LayerMask Riders => Build.Layers(Build.BikeLayer, Build.RiderLayer);

        public static void Fill(PrefabsHolder holder)
        {
            // Basic holds, in this order, Star, Checkpoint, Box and Ramp. The checkpoint is the
            // gate with finish set to false.
            holder.prefabCategories.Add(Category("Basic", Star(), Asset(() => Gate("Checkpoint", false)), Box(), Ramp()));
            holder.prefabCategories.Add(Category("Special",
                Trigger("WindArea", zone => zone.AddComponent<WindArea>().layerMask = Riders),
                Trigger("JumpOff", zone => zone.AddComponent<JumpOff>().layerMask = Riders),
                Spikes(), Hinged<HingePlatform>("HingePlatform", typeof(BoxCollider)), KillerWhale(),
                Hinged<WheelSpin>("Wheel", typeof(SphereCollider))));
        }

        static PrefabsHolder.PrefabCategory Category(string name, params GameObject[] prefabs)
        {
            var category = new PrefabsHolder.PrefabCategory { name = name };
            foreach (GameObject prefab in prefabs)
                category.prefabs.Add(new PrefabsHolder.Prefab { name = prefab.name, prefab = prefab.transform });
            return category;
        }

        static LevelObjectSettings Settings(GameObject go, Renderer rend, bool useGravity)
        {
            // Settings returns the component so callers can set further fields on it in the same
            // line.
            LevelObjectSettings settings = go.AddComponent<LevelObjectSettings>();
            settings.rend = rend;
            settings.useGravity = useGravity;
            return settings;
        }

        static GameObject Asset(System.Func<GameObject> make) => Assets.Build(make);

        static GameObject Star() => Asset(() =>
        {
            GameObject star = Build.Obj("Star", null, typeof(SphereCollider));
            star.GetComponent<SphereCollider>().isTrigger = true;
            Star script = star.AddComponent<Star>();
            script.layerMask = Riders;
            script.sound = "Star";
            GameObject particles = Build.Obj("StarsParticles", null, typeof(ParticleSystem));
            // The particles object has no parent; the Star script reaches it through
            // starsParticles.
            particles.AddComponent<DestroyInTime>().time = 1;
            script.starsParticles = particles.transform;
            star.AddComponent<ObjectRotate>();
            // useGravity is false for the star.
            Settings(star, Build.Renderer(star), false);
            return star;
        });

        /// <summary>A checkpoint, or the level's finish: a trigger gate whose child plays
        /// CheckpointPass / CheckpointReset and shows the trigger in the editor.</summary>
        public static GameObject Gate(string name, bool finish)
        {
            GameObject gate = Build.Obj(name, null, typeof(BoxCollider));
            BoxCollider trigger = gate.GetComponent<BoxCollider>();
            trigger.isTrigger = true;
            // With center y 2 and size 4 by 4 by 1, the trigger spans from the gate's base up to 4
            // units, 4 wide and 1 deep.
            trigger.center = new Vector3(0, 2, 0);
            trigger.size = new Vector3(4, 4, 1);
            if (finish)
            {
                Finish script = gate.AddComponent<Finish>();
                script.layerMask = Riders;
                script.sound = "Finish";
            }
            else
            {
                Checkpoint script = gate.AddComponent<Checkpoint>();
                script.layerMask = Riders;
                script.sound = "Checkpoint";
            }
            GameObject flag = Build.Obj("Flag", gate.transform, typeof(Animator));
            // The renderer recorded for the gate is the Flag child's, not the gate root's.
            LevelObjectSettings settings = Settings(gate, Build.Renderer(flag), false);
            // Checkpoints get true for both delete and duplicate, and the finish gets false for
            // both.
            settings.delete = settings.duplicate = !finish;
            return gate;
        }

        static GameObject Box() => Asset(() =>
        {
            GameObject box = Build.Obj("Box", null, typeof(Rigidbody), typeof(BoxCollider));
            GameObject mesh = Build.Obj("Mesh", box.transform);
            Breakable breakable = box.AddComponent<Breakable>();
            // The Breakable starts disabled, and its collision and enable handlers return early
            // while disabled, so a plain box does not break.
            breakable.enabled = false;
            breakable.breakableMaterial = Build.Material("Breakable");
            breakable.timeBreakableMaterial = Build.Material("TimeBreakable");
            breakable.layerMask = Riders;
            // FreezeConstraints is given the Mesh child to rotate.
            box.AddComponent<FreezeConstraints>().rotateChildren = new[] { mesh.transform };
            // The two snap points sit at y 0.5 and y -0.5 on the box.
            SnapPoints(box, new Vector3(0, 0.5f, 0), new Vector3(0, -0.5f, 0));
            // The box uses gravity, and useType is set on its settings.
            Settings(box, Build.Renderer(mesh), true).useType = true;
            return box;
        });

        static GameObject Ramp() => Asset(() =>
        {
            GameObject ramp = Build.Obj("Ramp", null, typeof(BoxCollider));
            ramp.GetComponent<BoxCollider>().size = new Vector3(4, 0.2f, 6);
            // The snap points at z 3 and z -3 lie at the two ends of the 6-long ramp collider.
            SnapPoints(ramp, new Vector3(0, 0, 3), new Vector3(0, 0, -3));
            Settings(ramp, Build.Renderer(ramp), false);
            return ramp;
        });

        static void SnapPoints(GameObject go, params Vector3[] positions)
        {
            Snap snap = go.AddComponent<Snap>();
            foreach (Vector3 position in positions)
            {
                GameObject point = Build.Obj("SnapPoint", go.transform);
                point.transform.localPosition = position;
                // Snap points start inactive.
                point.SetActive(false);
                snap.snapPoints.Add(point);
            }
        }

        /// <summary>A trigger zone (wind, jump-off) acting on the bike and rider, its area shown
        /// in the editor.</summary>
        static GameObject Trigger(string name, System.Action<GameObject> addScript) => Asset(() =>
        {
            GameObject zone = Build.Obj(name, null, typeof(BoxCollider));
            BoxCollider trigger = zone.GetComponent<BoxCollider>();
            trigger.isTrigger = true;
            trigger.center = new Vector3(0, 2, 0);
            // With center y 2 and size 2 by 4 by 4, the zone spans from its base up to 4 units.
            trigger.size = new Vector3(2, 4, 4);
            // The zone's own script is added before Settings, so its layerMask is already Riders.
            addScript(zone);
            Settings(zone, Build.Renderer(Build.Obj("Area", zone.transform)), false);
            return zone;
        });

        static GameObject Spikes() => Asset(() =>
        {
            GameObject spikes = Build.Obj("Spikes", null, typeof(BoxCollider));
            spikes.AddComponent<KillOnCollision>().layerMask = Riders;
            Settings(spikes, Build.Renderer(spikes), false);
            return spikes;
        });

        /// <summary>A body on a hinge (platform, wheel) whose anchor follows it on each gravity
        /// toggle.</summary>
        static GameObject Hinged<T>(string name, System.Type collider) where T : MonoBehaviour => Asset(() =>
        {
            // The collider type is passed in, so the platform gets a BoxCollider and the wheel a
            // SphereCollider.
            GameObject go = Build.Obj(name, null, typeof(Rigidbody), collider);
            go.AddComponent<HingeJoint>();
            go.AddComponent<T>();
            // Hinged bodies are the only objects here with gravity set to true in their settings,
            // besides having useGravity on.
            Settings(go, Build.Renderer(go), true).gravity = true;
            return go;
        });

        static GameObject KillerWhale() => Asset(() =>
        {
            GameObject whale = Build.Obj("KillerWhale", null, typeof(BoxCollider));
            KillerWhale script = whale.AddComponent<KillerWhale>();
            script.bigSplashSound = "BigSplash";
            script.splashSound = "Splash";
            // Both splash particle systems are children of the whale root.
            Build.Add<ParticleSystem>("BigSplashParticles", whale.transform);
            Build.Add<ParticleSystem>("SplashParticles", whale.transform);
            GameObject body = Build.Obj("Whale", whale.transform, typeof(Animator));
            // The renderer recorded for the whale is the animated Whale child's.
            Settings(whale, Build.Renderer(body), false);
            return whale;
        });
    }
}
