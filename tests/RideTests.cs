/*
 * Plays the bundled Easy levels through commands to the in-game controller and to physics objects,
 * and checks riding, tricks, boost, checkpoints, crashes and bone breaking, objectives and stars,
 * the pause menu, level unlocking and the behaviour of placed level objects. FirstPlay and Open
 * reach a level through the menu, and both end in Loaded, which waits for the Game scene with the
 * named level and then half a second more before the controller is used. Obj finds placed objects
 * by name and order, while Layer, Stars, HeadKinematic and TimedBoost read animator, saved and
 * physics state; TimedBoost reads a private field by reflection and breaks if that field is
 * renamed. Each test ends by checking that the engine logged no exceptions.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class RideTests : GameTest
    {
        /// <summary>
        /// Frame starts with a space, so "touch X" + Frame names the touched object and then the
        /// bike frame that touches it; Rider is the character collider that hits are aimed at.
        /// </summary>
        const string Ctl = "InGameController ", LevelObjects = "Level/LevelObjects/", Frame = " Bikes/Bike0/Frame", Rider = "Bikes/Bike0/Frame/Character/CharacterCollider",
            Pause = "InGameCanvas/PausePanel/", PauseButton = "InGameCanvas/InGamePanel/PauseButton OnSubmit",
            RestartButton = "InGameCanvas/InGamePanel/ControlButtons/RightHanded/RestartButton", PressRestart = RestartButton + " OnSubmit";

        /// <summary>The first Play loads easy1-F straight away.</summary>
        static InGameController FirstPlay()
        {
            Do("MainCanvas/HomePanel/PlayButton OnSubmit");
            return Loaded("easy1-F");
        }

        /// <summary>A level of the Easy list, bought earlier.</summary>
        static InGameController Open(string level)
        {
            // The played key is set so that Play leads on to the level panels below rather than
            // loading the first level.
            PlayerPrefs.SetInt("played", 1);
            // The unlock key is the level name without its two-character suffix plus Lock, e.g.
            // easy3-A gives easy3Lock.
            PlayerPrefs.SetInt(level.Remove(level.Length - 2) + "Lock", 1);
            Do("MainCanvas/HomePanel/PlayButton OnSubmit");
            Do("MainCanvas/PlayPanel/LevelsButton OnSubmit");
            Do("MainCanvas/LevelsPanel/EasyButton OnSubmit");
            Do("MainCanvas/EasyPanel/List/Viewport/Content/" + level + " OnSubmit");
            return Loaded(level);
        }

        static InGameController Loaded(string level)
        {
            // Matching the level name keeps this from returning early on the scene that was
            // already running when Next loads another level.
            Until(() => Scene == "Game" && Level.Instance != null && Level.Instance.level.name == level);
            Wait(0.5f);
            return InGameController.Instance;
        }

        /// <summary>
        /// n counts matches in levelGameObjects order, so Obj("Star", 1) is the second star;
        /// ElementAt throws when there are fewer matches.
        /// </summary>
        static GameObject Obj(string name, int n = 0) => Level.Instance.levelGameObjects.Where(o => o.name == name).ElementAt(n);

        /// <summary>The rear wheel on the ground for a while.</summary>
        static void Ride(float seconds)
        {
            Do("ground Bikes/Bike0/WheelBackPhysical on");
            Wait(seconds);
        }

        /// <summary>
        /// The tests read game states such as Finished on layer 0 and trick messages on layer 1.
        /// </summary>
        static string Layer(int layer) => InGameController.Instance.inGameAnimator.CurrentStateName(layer);

        static int Stars => PlayerPrefs.GetInt("Stars");

        static bool HeadKinematic => Find("Bikes/Bike0/Frame/Character/Armature/Pelvis/Spine/Neck/Head").GetComponent<Rigidbody>().isKinematic;

        /// <summary>
        /// Gives the timed boost left, in seconds.
        /// </summary>
        static float TimedBoost(BikeMotor motor) => (float)typeof(BikeMotor).GetField("totalBoostTime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(motor);

        [Fact]
        public void ControlsUnfreezeStartTheTimerDriveBrakeLeanAndBoost()
        {
            InGameController game = FirstPlay();
            BikeMotor motor = game.bikeMotor;
            Rigidbody rear = Find("Bikes/Bike0/WheelBackPhysical").GetComponent<Rigidbody>();
            // The level starts frozen, and the first Accelerate unfreezes it.
            Assert.True(game.freezed);
            Do(Ctl + "Accelerate");
            Assert.False(game.freezed);
            Ride(1f);
            // The timer starts with the ride, so it reads about 1 s after it.
            Assert.InRange(Timer.Instance.time, 1f, 1.1f);
            // Speed along the wheel's rolling direction rather than along a world axis.
            float speed = Vector3.Dot(rear.velocity, rear.GetComponent<Wheel>().wheelDirection);
            Assert.True(speed > 5f);

            // That wheelie earns boost when the front wheel lands; Boost spends it and pushes the frame.
            Do("ground Bikes/Bike0/WheelFront on");
            float boost = motor.boostLevel;
            Assert.True(boost > 0.5f);
            Do(Ctl + "Boost");
            Ride(0.3f);
            // ButtonUp takes the button's index; in these tests 0 releases Accelerate, 1 Brake, 3
            // LeanBack and 4 Boost.
            Do(Ctl + "ButtonUp 4");
            // 0.3 s of held boost spends between 0.25 and 0.4 of the level.
            Assert.InRange(motor.boostLevel, boost - 0.4f, boost - 0.25f);
            Assert.True(game.frame.GetComponent<Rigidbody>().velocity.z > 15f);

            // Two timed boosts run as one; held boost then spends the level first, and once that is
            // spent the timed boost counts down again.
            EventManager.TriggerEvent("Boost");
            EventManager.TriggerEvent("Boost");
            Wait(0.5f);
            // Two events at once give about 6 s of timed boost in total, so about 5.5 s are left
            // after half a second.
            Assert.InRange(TimedBoost(motor), 5.45f, 5.55f);
            Do(Ctl + "Boost");
            // Held for the level's value in seconds plus 0.5, so the level runs out and the last
            // 0.5 s come off the timed boost: 5.5 minus 0.5 gives the 4.9 to 5.05 range.
            Wait(motor.boostLevel + 0.5f);
            Do(Ctl + "ButtonUp 4");
            // The level may end slightly below zero, by at most 0.03.
            Assert.InRange(motor.boostLevel, -0.03f, 0f);
            Assert.InRange(TimedBoost(motor), 4.9f, 5.05f);

            Do(Ctl + "ButtonUp 0");
            speed = rear.velocity.z;
            Do(Ctl + "Brake");
            Ride(0.2f);
            // 0.2 s of braking with the wheel grounded must at least halve the rear speed.
            Assert.True(rear.velocity.z < speed / 2);
            Do(Ctl + "ButtonUp 1");
            ConfigurableJoint rider = game.ragdoll.GetComponent<ConfigurableJoint>();
            Do(Ctl + "LeanBack");
            // LeanBack sets the rider joint's target z to 0.1 and LeanForward to -0.1, compared to
            // three decimals.
            Assert.Equal(0.1f, rider.targetPosition.z, 3);
            Do(Ctl + "ButtonUp 3");
            Do(Ctl + "LeanForward");
            Assert.Equal(-0.1f, rider.targetPosition.z, 3);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TricksOnTheBicycleShowTheirMessagesAndAddTheirValueToBoost()
        {
            // With bike 3 chosen, every object path in this test goes through Bike3.
            PlayerPrefs.SetInt("CurrentBike", 3);
            InGameController game = FirstPlay();
            BikeMotor motor = game.bikeMotor;
            Do(Ctl + "Accelerate");
            Do("ground Bikes/Bike3/WheelBackPhysical on");
            Wait(1f);
            Assert.Equal("InGame Wheelie Show", Layer(1));
            Assert.StartsWith("Wheelie 0.", game.wheelieText.text);
            Do(Ctl + "ButtonUp 0");
            Do("ground Bikes/Bike3/WheelFront on");
            // Landing the front wheel after the wheelie adds 0.6 to 0.8 boost.
            Assert.InRange(motor.boostLevel, 0.6f, 0.8f);

            // With only the front wheel on the ground the trick is a stoppie.
            Do("ground Bikes/Bike3/WheelBackPhysical off");
            Wait(0.8f);
            Assert.Equal("InGame Stoppie Show", Layer(1));

            // With both wheels off the ground the trick is airtime, and leaning back during it
            // counts a backflip.
            Do("ground Bikes/Bike3/WheelFront off");
            Wait(1.2f);
            Assert.Equal("InGame Airtime Show", Layer(1));
            Do(Ctl + "LeanBack");
            Wait(1f);
            Assert.StartsWith("Backflip x", game.backflipText.text);
            Do(Ctl + "ButtonUp 3");
            Do("ground Bikes/Bike3/WheelFront on");
            // Landing after airtime and a backflip fills the boost to its maximum, so the value
            // ends capped there.
            Assert.Equal(motor.maxBoostLevel, motor.boostLevel);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void ACheckpointKeepsTheStarsPickedBeforeItAndGoingBackBringsTheOthersBack()
        {
            InGameController game = FirstPlay();
            Do(Ctl + "Accelerate");
            Do(Ctl + "ButtonUp 0");
            // The first star of the three the level counts.
            Do("touch " + LevelObjects + "Star" + Frame);
            Assert.Equal("Stars 1/3", game.pickStarsText.text);
            GameObject particles = Find("StarsParticles(Clone)");

            // The pickup's effect waits while the game is paused.
            Do(PauseButton);
            Wait(2f);
            // After two seconds of pause the pickup effect still exists.
            Assert.True(particles != null);
            Do(Pause + "Continue OnSubmit");
            Do(Ctl + "Accelerate");
            Assert.True(particles.GetComponent<ParticleSystem>().isPlaying);

            // A picked star counts as applied only once a checkpoint is passed.
            Assert.Equal(0, game.appliedStars);
            Do("touch " + LevelObjects + "Checkpoint" + Frame);
            Assert.Same(Obj("Checkpoint").transform, game.lastCheckpoint);
            Assert.Equal(1, game.appliedStars);
            Do("touch " + LevelObjects + "Star#2" + Frame);
            Assert.Equal(2, game.collectedStars);

            // A hit of force 10 kills the rider, and the restart returns to the checkpoint at z
            // 20.
            Do("hit " + Rider + " 10");
            Do(PressRestart);
            Assert.Equal(new Vector3(0, 0, 20), game.currentBike.position);
            // The star picked after the checkpoint can be picked again; the one before it stays
            // taken.
            Assert.True(Obj("Star", 1).GetComponent<Collider>().enabled);
            Assert.False(Obj("Star").GetComponent<Collider>().enabled);
            Assert.Equal(1, game.collectedStars);
            // A return to a checkpoint counts as a retry, and the leftover pickup effect is gone.
            Assert.Equal(1, game.retries);
            Assert.True(particles == null);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void AHardHitRagdollsAndBreaksBonesThenControlsMoveTheLimbsUntilRestart()
        {
            InGameController game = FirstPlay();
            Animator limbs = game.characterPhysicController.animatorIK;
            Do(Ctl + "Accelerate");
            // A hit of 4 is too soft to crash; 10 crashes and shows the restart button.
            Do("hit " + Rider + " 4");
            Assert.False(game.dead);
            Do("hit " + Rider + " 10");
            Assert.True(game.dead && game.ragdoll.ragdoll && Find(RestartButton).activeSelf);
            // While ragdolled the head is reached without the Frame segment, since the ragdoll is
            // out from under the frame until the restart puts it back.
            const string head = "Bikes/Bike0/Character/Armature/Pelvis/Spine/Neck/Head";
            BreakableBone bone = Find(head).GetComponent<BreakableBone>();
            Assert.False(bone.GetComponent<Rigidbody>().isKinematic);

            Do("hit " + head + " 10");
            Assert.True(bone.broken && bone.boneMesh.enabled);
            Assert.Equal("InGame Crashed", Layer(0));

            Do(Ctl + "LeanBack");
            // Right after the crash, leaning does not move limb layer 4.
            Assert.Equal(0f, limbs.GetLayerWeight(4));
            Do(Ctl + "ButtonUp 3");
            Wait(0.5f);
            Do(Ctl + "LeanBack");
            Do(Ctl + "Accelerate");
            // Half a second later LeanBack and Accelerate raise limb layers 4 and 2 to full
            // weight, and releasing LeanBack drops layer 4 again.
            Assert.Equal(1f, limbs.GetLayerWeight(4));
            Assert.Equal(1f, limbs.GetLayerWeight(2));
            Do(Ctl + "ButtonUp 3");
            Assert.Equal(0f, limbs.GetLayerWeight(4));

            // With no checkpoint passed the restart is a full retry.
            Do(PressRestart);
            // The restart clears death, ragdoll and the broken bone's mesh and collider.
            Assert.False(game.dead || game.ragdoll.ragdoll || bone.boneMesh.enabled || bone.GetComponent<Collider>().enabled);
            Assert.Same(game.frame, game.ragdoll.transform.parent);
            Assert.Equal(0f, limbs.GetLayerWeight(2));
            Assert.Equal(0f, Timer.Instance.time);
            Assert.False(Find(RestartButton).activeSelf);
            // Riding again, the head is simulated as before and the run still counts as clean.
            Do(Ctl + "Accelerate");
            Assert.False(bone.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal(0, game.retries);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void TheFinishAwardsEachNewlyMetObjectiveOnceAndADueInterstitialComesFirst()
        {
            FirstPlay();
            // One star of three and a checkpoint return miss "collect stars" and "finish safely".
            Do(Ctl + "Accelerate");
            Do("touch " + LevelObjects + "Star" + Frame);
            Do("touch " + LevelObjects + "Checkpoint" + Frame);
            Do("hit " + Rider + " 10");
            Do(PressRestart);
            Do(Ctl + "Accelerate");
            Do("touch Finish" + Frame);
            Assert.Equal("InGame Finished", Layer(0));
            // Objectives 0 and 1 are met, giving 2 stars.
            Assert.Equal(2, Stars);
            Assert.Equal(new[] { 1, 1, 0, 0 }, Enumerable.Range(0, 4).Select(i => PlayerPrefs.GetInt("easy1-FObjective" + i)));
            // The second of the finish panel's stars shows up.
            Assert.Equal("Star ShowUp", InGameController.Instance.starAnimator[1].CurrentStateName(0));

            // A clean run with every star meets the other two; the first two give nothing again.
            Do(Pause + "Retry OnSubmit");
            Do(Ctl + "Accelerate");
            for (int i = 1; i <= 3; i++) Do("touch " + LevelObjects + "Star#" + i + Frame);
            Do("touch Finish" + Frame);
            // Objectives 2 and 3 add two stars, for 4; objectives 0 and 1 add none again.
            Assert.Equal(4, Stars);
            Assert.Equal("\u2713 Collect 3 stars", Level.Instance.objectivesText[2].text);

            // The third finish brings adDelay to 0: the interstitial plays, then the panel and stars.
            Do(Pause + "Next OnSubmit");
            Loaded("easy2-D");
            Do(Ctl + "Accelerate");
            Do("touch Finish" + Frame);
            // Right after the finish the interstitial plays instead of the panel, and stars are
            // not yet added.
            Assert.NotEqual("InGame Finished", Layer(0));
            Wait(0.9f);
            Assert.Equal(4, Stars);
            Wait(0.2f);
            Assert.Equal("InGame Finished", Layer(0));
            // Once the panel shows, easy2-D's objectives raise Stars from 4 to 7.
            Assert.Equal(7, Stars);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void PauseContinueRetryNextFreeBoughtOrUnlockedByAVideoAndQuitToTheList()
        {
            // Three stars to spend on the locked levels reached by Next.
            PlayerPrefs.SetInt("Stars", 3);
            InGameController game = Open("easy1-F");
            Do(Ctl + "Accelerate");
            Wait(0.5f);
            Do("key Escape");
            // Escape pauses and freezes, and the timer holds still.
            Assert.True(game.paused && game.freezed);
            Assert.Equal("InGame Pause", Layer(0));
            float time = Timer.Instance.time;
            Wait(0.5f);
            Assert.Equal(time, Timer.Instance.time);
            Do("key Escape");
            // A second Escape unpauses, and the timer runs again after Accelerate.
            Assert.Equal("InGame UnPause", Layer(0));
            Do(Ctl + "Accelerate");
            Assert.True(!game.paused && Timer.Instance.time > time);
            Do(PauseButton);
            Do(Pause + "Retry OnSubmit");
            // Retry resets the timer to 0 and leaves the level unpaused but frozen.
            Assert.Equal(0f, Timer.Instance.time);
            Assert.True(!game.paused && game.freezed);
            // Retried from the pause menu, the rider's head is simulated again once riding.
            Do(Ctl + "Accelerate");
            Assert.False(HeadKinematic);

            // easy2-D is free, easy3-A costs 2 of the 3 stars, medium1-D's 5 are too many.
            Do(PauseButton);
            Do(Pause + "Next OnSubmit");
            Loaded("easy2-D");
            Assert.Equal(3, Stars);
            Do(PauseButton);
            Do(Pause + "Next OnSubmit");
            Loaded("easy3-A");
            Assert.Equal(1, Stars);
            Do(PauseButton);
            Do(Pause + "Next OnSubmit");
            // The failed Next stays on easy3-A and opens the add-stars panel.
            Wait(3f);
            Assert.Equal("easy3-A", Level.Instance.level.name);
            Assert.True(Find("InGameCanvas/AddStarsPanel").activeSelf);
            Do(Pause + "UnlockWithAd OnSubmit");
            Wait(0.1f);
            // Unlocking by video hides the buy marker on Next without spending stars.
            Assert.False(Find(Pause + "Next/BuyUnlock").activeSelf);
            Do(Pause + "Next OnSubmit");
            Loaded("medium1-D");
            Assert.Equal(1, Stars);

            // Retry on the finish panel gives Escape back; then the rider crashes and the player quits.
            Do(Ctl + "Accelerate");
            Do("touch Finish" + Frame);
            Do(Pause + "Retry OnSubmit");
            Do("key Escape");
            Assert.True(InGameController.Instance.paused);
            Do(Pause + "Continue OnSubmit");
            Do(Ctl + "Accelerate");
            Assert.False(HeadKinematic);
            Do("hit " + Rider + " 10");
            Do(PauseButton);
            Do(Pause + "Quit OnSubmit");
            Until(() => Scene == "MainMenu" && Menu.Instance != null);
            Wait(0.5f);
            // Quit returns the menu to the Easy list state.
            Assert.Equal("MainMenu Easy F", Menu.Instance.menuAnimator.CurrentStateName(0));
            Assert.Equal(Menu.MenuState.Easy, Menu.Instance.menuState);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void SkidmarksWindTurningStarsEffectsGoingBoxesBreakingAndComingBackFreezeConstraints()
        {
            Open("easy2-D");
            GameObject box = Obj("Box");
            // The star's rotation before riding, to show it turns.
            Quaternion star = Obj("Star").transform.rotation;
            Do(Ctl + "Accelerate");
            Ride(1.5f);
            Do(Ctl + "ButtonUp 0");
            Do(Ctl + "Brake");
            // Braking leaves skidmark vertices on the ground mesh.
            Assert.NotEmpty(Find("Level/Desert/Ground/Skidmark").GetComponent<MeshFilter>().sharedMesh.vertices);
            Do(Ctl + "ButtonUp 1");

            Do("touch " + LevelObjects + "WindArea" + Frame);
            Wait(0.5f);
            // The wind pushes the frame at about 5 along the wind area's up direction.
            Assert.InRange(Vector3.Dot(Find(Frame.Trim()).GetComponent<Rigidbody>().velocity, Obj("WindArea").transform.up), 4.5f, 5.5f);
            Assert.NotEqual(star, Obj("Star").transform.rotation);

            Do("touch " + LevelObjects + "Star" + Frame);
            GameObject particles = Find("StarsParticles(Clone)");
            Wait(1.2f);
            // Unpaused, the pickup effect is gone within 1.2 s.
            Assert.True(particles == null);

            // A hit of 5 leaves the box in place; 20 breaks it.
            Do("hit " + LevelObjects + "Box 5" + Frame);
            Assert.True(box.activeSelf);
            Do("hit " + LevelObjects + "Box 20" + Frame);
            Assert.False(box.activeSelf);
            Do(PauseButton);
            Do(Pause + "Retry OnSubmit");
            // Retry restores the box, active again, at its placed position.
            Assert.True(box.activeSelf && new Vector3(0, 0.5f, 15) == box.transform.position);

            // Pushed sideways (as the solver would), the box keeps its x (within the last step).
            Do(Ctl + "Accelerate");
            box.GetComponent<Rigidbody>().velocity = new Vector3(2, 0, 2);
            Wait(0.5f);
            // x stays within 0.05 of 0 while z moves past 15.5.
            Assert.InRange(box.transform.position.x, 0f, 0.05f);
            Assert.True(box.transform.position.z > 15.5f);
            Assert.Empty(Engine.Exceptions);
        }

        [Fact]
        public void HingesFollowTheGravityToggleTimeBreakableGoesWhaleSplashesJumpOffAndSpikesKill()
        {
            InGameController game = Open("easy3-A");
            // Places three objects at run time at z 44, 46 and 48; only the Box is made
            // TimeBreakable.
            foreach (var (name, z) in new[] { ("HingePlatform", 44), ("Wheel", 46), ("Box", 48) })
                Level.Instance.CreateObject(new Vector3(0, 1, z), Quaternion.identity, name, true, true, 0, name == "Box" ? Level.ObjectType.TimeBreakable : 0, false);
            Wait(0.1f);
            Do(Ctl + "Accelerate");
            // Once riding starts, each hinge's connected anchor is its placement position.
            Assert.Equal(new Vector3(0, 1, 44), Obj("HingePlatform").GetComponent<HingeJoint>().connectedAnchor);
            Assert.Equal(new Vector3(0, 1, 46), Obj("Wheel").GetComponent<HingeJoint>().connectedAnchor);

            GameObject box = Obj("Box");
            // Hit with force 1, the time-breakable box is still there after 0.8 s and gone by 1.1
            // s.
            Do("hit " + LevelObjects + "Box 1" + Frame);
            Wait(0.8f);
            Assert.True(box.activeSelf);
            Wait(0.3f);
            Assert.False(box.activeSelf);

            // Triggers the whale's BigSplash directly, without a ride.
            Do(LevelObjects + "KillerWhale BigSplash");
            Assert.True(Find(LevelObjects + "KillerWhale/BigSplashParticles").GetComponent<ParticleSystem>().isPlaying);

            // Touching JumpOff kills the rider.
            Do("touch " + LevelObjects + "JumpOff" + Frame);
            Assert.True(game.dead);
            Do(PressRestart);
            // The restart brings the broken box back.
            Assert.True(!game.dead && box.activeSelf);
            Do(Ctl + "Accelerate");
            // A hit of only 1 from the spikes kills.
            Do("hit " + LevelObjects + "Spikes 1" + Frame);
            Assert.True(game.dead);
            Assert.Empty(Engine.Exceptions);
        }
    }
}
