/*
 * Runs the helicopter scripts end to end in a scene built in code: two engine cold-start
 * controllers, a cargo hook, and a hover autopilot with drop-down hook ropes. Each test class
 * wires every field the component reads using the SceneTest helpers Switch, Child, Hand and Grab.
 * It then moves simulated time forward with EngineLoop.Frame or EngineLoop.Run and checks switch
 * states, rotor speeds, joints and lever angles. Cockpit switches are AR15HandleSightFlipper
 * objects, and the tests turn one on by setting m_isLargeAperture to false. xUnit creates a new
 * class instance for each test, so the constructors rebuild the rig every time and no state
 * carries over.
 */
using System.Reflection;
using FistVR;
using PrineRen;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ColdStart3Tests : SceneTest
    {
        /// <summary>
        /// Builds a coldstart3 rig with its six switches, two RotateOverTime rotors and a start
        /// sound. The clip length comes from the caller: clipSeconds * 1000 samples at 1000 Hz, so
        /// Build(10f) gives 10000 samples, which plays for 10 seconds. The two tests use this
        /// length to choose between a start that succeeds and one that fails.
        /// </summary>
        private coldstart3 Build(float clipSeconds)
        {
            GameObject helicopter = new GameObject("Helicopter");
            coldstart3 start = helicopter.AddComponent<coldstart3>();
            start.Batt1 = Switch(helicopter, "Battery");
            start.Rect1 = Switch(helicopter, "Converter");
            start.Gen1 = Switch(helicopter, "Generator");
            start.Engine = Switch(helicopter, "StartSwitch");
            start.EngineLever = Switch(helicopter, "EngineLever");
            start.EngineSwitch = Switch(helicopter, "EngineSwitch");
            start.ROT = Child(helicopter, "Rotor").AddComponent<RotateOverTime>();
            start.ROTt = Child(helicopter, "TailRotor").AddComponent<RotateOverTime>();
            start.APUStart = helicopter.AddComponent<AudioSource>();
            start.APUStart.clip = AudioClip.Create("APUStart", (int)(clipSeconds * 1000), 1, 1000, false);
            return start;
        }

        /// <summary>
        /// Turns on the battery, converter, generator and engine lever, and runs one frame before
        /// pressing the start switch. This means the component has already been through an update
        /// with the other switches on when the start request arrives. EngineSwitch is left
        /// untouched because the assertions check how the component itself drives it.
        /// </summary>
        private static void SwitchOnAndStart(coldstart3 start)
        {
            start.Batt1.m_isLargeAperture = false;
            start.Rect1.m_isLargeAperture = false;
            start.Gen1.m_isLargeAperture = false;
            start.EngineLever.m_isLargeAperture = false;
            EngineLoop.Frame(0.02f);
            start.Engine.m_isLargeAperture = false;
        }

        [Fact]
        public void LongStartSoundSpinsTheRotorUpAndReleasesTheEngineSwitch()
        {
            // A 10-second start sound finishes inside the 12-second run that follows.
            coldstart3 start = Build(10f);
            SwitchOnAndStart(start);
            EngineLoop.Run(12f);
            Assert.False(start.EngineSwitch.m_isLargeAperture);
            Assert.False(start.StartFailed);
            // The main rotor must be above 375, and the tail rotor in this controller must match
            // it exactly. Compare ColdStart2, where the tail rotor runs at about twice the main
            // rotor.
            Assert.True(start.ROT.angularVelocity.y > 375f);
            Assert.Equal(start.ROT.angularVelocity.y, start.ROTt.angularVelocity.y);
            // Checks that the rotor transform has actually turned, not just that its velocity
            // field was set.
            Assert.NotEqual(Quaternion.identity.eulerAngles, start.ROT.transform.localEulerAngles);
        }

        [Fact]
        public void ShortStartSoundFailsAndWindsTheRotorDownThroughTheCooldown()
        {
            // A 3-second clip ends inside the 4-second run. The test expects that early end to
            // count as a failed start, which pushes both the engine switch and the start switch
            // back off.
            coldstart3 start = Build(3f);
            SwitchOnAndStart(start);
            EngineLoop.Run(4f);
            Assert.True(start.StartFailed);
            Assert.True(start.EngineSwitch.m_isLargeAperture);
            Assert.True(start.Engine.m_isLargeAperture);
            float speed = start.ROT.angularVelocity.y;
            // 50 seconds is long enough for the rotor to drop below 1% of its speed at failure and
            // for the failed state to clear. The test also expects cd to read 75 again afterwards.
            EngineLoop.Run(50f);
            Assert.True(start.ROT.angularVelocity.y < speed * 0.01f);
            Assert.False(start.StartFailed);
            Assert.Equal(75f, start.cd);
        }
    }
}

namespace Tests
{
    /// <summary>
    /// The same checks for coldstart2, the full cockpit with many switches. Its Build is internal
    /// static so that other tests can reuse it.
    /// </summary>
    public class ColdStart2Tests : SceneTest
    {
        // The prefab sets every switch; each starts as the game has it (m_isLargeAperture true).
        internal static coldstart2 Build(bool simplified, float clipSeconds = 10f)
        {
            GameObject helicopter = new GameObject("MI8");
            coldstart2 start = helicopter.AddComponent<coldstart2>();
            // Uses reflection over the public fields only. Each AR15HandleSightFlipper field gets
            // a switch child named after the field, each Material field gets a blank material, and
            // each RotateOverTime or AudioSource field gets a child holding that component. Fields
            // of any other type stay unset, so they are assigned by hand below.
            foreach (FieldInfo field in typeof(coldstart2).GetFields())
                if (field.FieldType == typeof(AR15HandleSightFlipper)) field.SetValue(start, Switch(helicopter, field.Name));
                else if (field.FieldType == typeof(Material)) field.SetValue(start, new Material(null));
                else if (field.FieldType == typeof(RotateOverTime)) field.SetValue(start, Child(helicopter, field.Name).AddComponent<RotateOverTime>());
                else if (field.FieldType == typeof(AudioSource)) field.SetValue(start, Child(helicopter, field.Name).AddComponent<AudioSource>());
            start.warnaudio = Child(helicopter, "Warn");
            start.warnaudiobase = Child(helicopter, "WarnBase");
            start.tb = helicopter.AddComponent<tailbreak>();
            start.IsSimplified = simplified;
            // APUStart is an AudioSource field that only the reflection loop creates here, so the
            // clip can only be set after that loop. The length rule is the same as in ColdStart3:
            // seconds times 1000 samples at 1000 Hz.
            start.APUStart.clip = AudioClip.Create("APUStart", (int)(clipSeconds * 1000), 1, 1000, false);
            return start;
        }

        // Every battery, converter, generator, breaker, oil pump and lever on (false); the
        // checklist switch, the APU start switch and the engine switch stay as they are.
        private static void SwitchAllOn(coldstart2 start)
        {
            // Compares names against the field list, so any new switch field on coldstart2 is
            // turned on here automatically unless it is one of the three excluded names.
            foreach (FieldInfo field in typeof(coldstart2).GetFields())
                if (field.FieldType == typeof(AR15HandleSightFlipper) && field.Name != "cheat" && field.Name != "APU" && field.Name != "EngineSwitch")
                    ((AR15HandleSightFlipper)field.GetValue(start)).m_isLargeAperture = false;
        }

        [Fact]
        public void FullColdStartSpinsTheRotorUpThenHandsOverToTheRpmRampUntilTheEngineLeverShutsItDown()
        {
            coldstart2 start = Build(false);
            SwitchAllOn(start);
            // One frame with every other switch on, before pressing the APU start switch. Without
            // this frame the APU start could meet the switch-lock check shown in
            // AnySwitchLeftOffLocksTheApuStart.
            EngineLoop.Frame(0.02f);
            start.APU.m_isLargeAperture = false;
            EngineLoop.Run(1f);
            Assert.True(start.APUStart.isPlaying);
            // After 11 seconds in total the 10-second clip has ended. The start has passed, the
            // engine switch has been turned on by the component, and TargRPM is above 800.
            EngineLoop.Run(10f);
            Assert.False(start.APUStart.isPlaying);
            Assert.False(start.StartFailed);
            Assert.False(start.EngineSwitch.m_isLargeAperture);
            Assert.True(start.TargRPM > 800f);
            EngineLoop.Run(20f);
            Assert.True(start.ROT.angularVelocity.y > 1500f);
            // In this controller the tail rotor spins at least 1.99 times the main rotor, and
            // RotLeanPlate follows the main rotor exactly.
            Assert.True(start.ROTt.angularVelocity.y > start.ROT.angularVelocity.y * 1.99f);
            Assert.Equal(start.ROT.angularVelocity.y, start.RotLeanPlate.angularVelocity.y);
            // Setting the engine lever back to true (off) is enough to make the running engine
            // count as failed within a single frame.
            start.EngineLever.m_isLargeAperture = true;
            EngineLoop.Frame(0.02f);
            Assert.True(start.StartFailed);
            ClearsAfterTheCooldownAndStartsAgain(start);
        }

        // The failure holds the engine switch off until the cooldown runs out and the rotor has
        // wound down; then a new start (engine lever on, APU start switch pressed) takes.
        private static void ClearsAfterTheCooldownAndStartsAgain(coldstart2 start)
        {
            // After 45 seconds the failure still holds and keeps the engine switch off. After 10
            // more seconds (55 in all) it has cleared and cd is back at 75.
            EngineLoop.Run(45f);
            Assert.True(start.StartFailed);
            Assert.True(start.EngineSwitch.m_isLargeAperture);
            EngineLoop.Run(10f);
            Assert.False(start.StartFailed);
            Assert.Equal(75f, start.cd);
            // Loads a fresh 10-second clip because one caller starts with a 2-second clip. Without
            // this, the restart would fail again in that case.
            start.APUStart.clip = AudioClip.Create("APUStart", 10000, 1, 1000, false);
            start.EngineLever.m_isLargeAperture = false;
            start.APU.m_isLargeAperture = false;
            EngineLoop.Run(11f);
            Assert.False(start.StartFailed);
            Assert.False(start.EngineSwitch.m_isLargeAperture);
            Assert.True(start.ROT.angularVelocity.y > 375f);
        }

        [Fact]
        public void AnySwitchLeftOffLocksTheApuStart()
        {
            coldstart2 start = Build(false);
            SwitchAllOn(start);
            // Leaves only Gen2 off. The test expects the APU start switch to flip back on its own,
            // APULock to be set and no sound to play. Once Gen2 is on and the switch is pressed
            // again, the sound starts.
            start.Gen2.m_isLargeAperture = true;
            EngineLoop.Frame(0.02f);
            start.APU.m_isLargeAperture = false;
            EngineLoop.Run(1f);
            Assert.True(start.APULock);
            Assert.True(start.APU.m_isLargeAperture);
            Assert.False(start.APUStart.isPlaying);
            start.Gen2.m_isLargeAperture = false;
            EngineLoop.Frame(0.02f);
            start.APU.m_isLargeAperture = false;
            EngineLoop.Run(1f);
            Assert.True(start.APUStart.isPlaying);
        }

        [Fact]
        public void TooShortAStartSoundFailsUntilTheCooldownRunsOut()
        {
            // A 2-second clip ends inside the 3-second run, so the start fails. The following 2
            // seconds check that the rotor is already slowing down before the shared cooldown
            // check runs.
            coldstart2 start = Build(false, 2f);
            SwitchAllOn(start);
            EngineLoop.Frame(0.02f);
            start.APU.m_isLargeAperture = false;
            EngineLoop.Run(3f);
            Assert.True(start.StartFailed);
            Assert.True(start.EngineSwitch.m_isLargeAperture);
            float speed = start.ROT.angularVelocity.y;
            EngineLoop.Run(2f);
            Assert.True(start.ROT.angularVelocity.y < speed);
            ClearsAfterTheCooldownAndStartsAgain(start);
        }

        [Fact]
        public void ChecklistSwitchRunsTheWholeSequence()
        {
            coldstart2 start = Build(false);
            // Pressing only the checklist switch must, within 0.1 seconds, turn on batteries,
            // generators, oil pumps, Butt59, the start switch and the engine lever, and start the
            // APU sound. The checklist switch must also flip back to true.
            start.cheat.m_isLargeAperture = false;
            EngineLoop.Run(0.1f);
            Assert.True(start.cheat.m_isLargeAperture);
            Assert.False(start.Batt2.m_isLargeAperture || start.Gen2.m_isLargeAperture || start.OilPump2.m_isLargeAperture || start.Butt59.m_isLargeAperture);
            Assert.False(start.Engine.m_isLargeAperture || start.EngineLever.m_isLargeAperture);
            Assert.True(start.APUStart.isPlaying);
            EngineLoop.Run(12f);
            Assert.False(start.EngineSwitch.m_isLargeAperture);
        }

        [Fact]
        public void WarningLampsAndSoundFollowTheBatteriesAndRotorSpeed()
        {
            coldstart2 start = Build(false);
            // With every switch at its default (off), M4 has an emission weight of 0,
            // warnaudiobase is inactive and warnaudio is active. Turning on both batteries makes
            // M7 glow at weight 1 and enables warnaudiobase.
            EngineLoop.Frame(0.02f);
            Assert.Equal(0f, start.M4.GetFloat("_EmissionWeight"));
            Assert.False(start.warnaudiobase.activeSelf);
            Assert.True(start.warnaudio.activeSelf);
            start.Batt1.m_isLargeAperture = false;
            start.Batt2.m_isLargeAperture = false;
            EngineLoop.Frame(0.02f);
            Assert.Equal(1f, start.M7.GetFloat("_EmissionWeight"));
            Assert.True(start.warnaudiobase.activeSelf);
            // Sets the main rotor speed directly to 750 and then 300 to sample the engine sound
            // mapping. At 750 the test expects 0.5 for HI volume and LO pitch. At 300 it expects
            // LO volume 0.05 and HI pitch strictly between 0.25 and 0.5.
            start.ROT.angularVelocity.y = 750f;
            EngineLoop.Frame(0.02f);
            Assert.Equal(0.5f, start.HI.volume, 3);
            Assert.Equal(0.5f, start.LO.pitch, 3);
            start.ROT.angularVelocity.y = 300f;
            EngineLoop.Frame(0.02f);
            Assert.Equal(0.05f, start.LO.volume, 3);
            Assert.True(start.HI.pitch < 0.5f && start.HI.pitch > 0.25f);
        }

        [Fact]
        public void SimplifiedModeLocksOnBatteryConverterAndGeneratorOnly()
        {
            // Batt2, Gen2 and every other switch stay at their off default for this whole test.
            // The start is blocked only while Rect1 is off, and once Rect1 is on the start
            // completes. RotLeanPlate2 then follows the main rotor.
            coldstart2 start = Build(true);
            start.Batt1.m_isLargeAperture = false;
            start.Gen1.m_isLargeAperture = false;
            start.EngineLever.m_isLargeAperture = false;
            EngineLoop.Frame(0.02f);
            start.Engine.m_isLargeAperture = false;
            EngineLoop.Run(0.5f);
            Assert.True(start.Engine.m_isLargeAperture);
            Assert.False(start.APUStart.isPlaying);
            start.Rect1.m_isLargeAperture = false;
            start.Engine.m_isLargeAperture = false;
            EngineLoop.Run(11f);
            Assert.False(start.StartFailed);
            Assert.False(start.EngineSwitch.m_isLargeAperture);
            Assert.Equal(start.ROT.angularVelocity.y, start.RotLeanPlate2.angularVelocity.y);
        }
    }
}

namespace Tests
{
    /// <summary>
    /// Checks when the held cargo hook latches onto a body and when it lets go.
    /// </summary>
    public class MI8HookTests : SceneTest
    {
        private MI8Hook hook;
        private FVRViveHand hand;
        private Rigidbody cargo;

        /// <summary>
        /// The hook rig has no gravity, so it stays in place between frames. Physic and Claw are
        /// plain child objects whose active state the tests read.
        /// </summary>
        public MI8HookTests()
        {
            hook = new GameObject("Hook").AddComponent<MI8Hook>();
            hook.rig = hook.gameObject.AddComponent<Rigidbody>();
            hook.rig.useGravity = false;
            hook.grab = hook.gameObject.AddComponent<FVRPhysicalObject>();
            hook.physic = Child(hook.gameObject, "Physic");
            hook.Hook = Child(hook.gameObject, "Claw");
            hand = Hand("RightHand");
            cargo = new GameObject("Crate").AddComponent<Rigidbody>();
            cargo.useGravity = false;
        }

        /// <summary>
        /// Sends OnCollisionStay to the hook by hand, using a collider on the touched object. It
        /// adds a Collider first if the object has none, so a bare GameObject can be touched.
        /// </summary>
        private void Touch(GameObject obj)
        {
            Collider collider = obj.GetComponent<Collider>() ?? obj.AddComponent<Collider>();
            hook.gameObject.SendMessage("OnCollisionStay", new Collision(collider, new ContactPoint(obj.transform.position, Vector3.up)));
        }

        [Fact]
        public void HeldHookWithTriggerPulledLatchesWhatItTouchesAndAFreshPullReleasesIt()
        {
            // A trigger value of 0.9 while holding the hook is above the latch threshold. The 0.75
            // value in the next test is below it.
            Grab(hook.grab, hand);
            hand.Input.TriggerFloat = 0.9f;
            EngineLoop.Frame(0.02f);
            Touch(cargo.gameObject);
            Assert.Same(cargo, hook.FJ.connectedBody);
            // Latching forces the hand to let go of the hook. A second later Physic is inactive
            // and the hook's drag is above 0.5.
            Assert.False(hook.grab.m_isHeld);
            EngineLoop.Run(1f);
            Assert.False(hook.physic.activeSelf);
            Assert.True(hook.rig.drag > 0.5f);
            // Grabbing again, which is a fresh grab, removes the FixedJoint within one frame.
            // Physic comes back after a second.
            Grab(hook.grab, hand);
            EngineLoop.Frame(0.02f);
            Assert.True(hook.FJ == null);
            Assert.Null(hook.GetComponent<FixedJoint>());
            EngineLoop.Run(1f);
            Assert.True(hook.physic.activeSelf);
        }

        [Fact]
        public void NothingLatchesUnlessHeldWithTheTriggerPastThreshold()
        {
            // Touching without holding does nothing, and neither does touching while holding at
            // trigger 0.75. Touching a wall that has no Rigidbody does nothing even at full
            // trigger. Touching CrateHandle, a child of the crate, latches the crate's own
            // Rigidbody, not a body on the handle.
            Touch(cargo.gameObject);
            Grab(hook.grab, hand);
            hand.Input.TriggerFloat = 0.75f;
            Touch(cargo.gameObject);
            Touch(new GameObject("Wall"));
            Assert.True(hook.FJ == null);
            hand.Input.TriggerFloat = 1f;
            GameObject handle = Child(cargo.gameObject, "CrateHandle");
            Touch(handle);
            Assert.Same(cargo, hook.FJ.connectedBody);
        }
    }

    /// <summary>
    /// Covers the hover autopilot and the four-hook rope system on one helicopter rig.
    /// </summary>
    public class HelicopterHoverControlTests : SceneTest
    {
        private HelicopterHoverControl heli;

        public HelicopterHoverControlTests()
        {
            heli = new GameObject("MI8").AddComponent<HelicopterHoverControl>();
            heli.plane = heli.gameObject.AddComponent<Rigidbody>();
            heli.plane.useGravity = false;
            // The helicopter starts 50 units up, which the hover test expects to be stored as
            // hoverPosition.y. The rope holder sits 2 units below it.
            heli.transform.position = new Vector3(0f, 50f, 0f);
            heli.SpawnRopes = Child(heli.gameObject, "RopeHandle").AddComponent<FVRInteractiveObject>();
            heli.RopeHolder = Child(heli.gameObject, "RopeHolder");
            heli.RopeHolder.transform.localPosition = new Vector3(0f, -2f, 0f);
            heli.trunk = Child(heli.gameObject, "Trunk");
            heli.MainKnot = Child(heli.RopeHolder, "Knot");
            heli.MainRope = Child(heli.gameObject, "MainRope").AddComponent<LineRenderer>();
            heli.rope1 = Child(heli.gameObject, "Rope1").AddComponent<LineRenderer>();
            heli.rope2 = Child(heli.gameObject, "Rope2").AddComponent<LineRenderer>();
            heli.rope3 = Child(heli.gameObject, "Rope3").AddComponent<LineRenderer>();
            heli.rope4 = Child(heli.gameObject, "Rope4").AddComponent<LineRenderer>();
            heli.hook1 = HookPrefab("Hook1");
            heli.hook2 = HookPrefab("Hook2");
            heli.hook3 = HookPrefab("Hook3");
            heli.hook4 = HookPrefab("Hook4");
            // Each Instantiate copy is named after its prefab with "(Clone)" added, so these names
            // match the spawned hooks. Stick, Throttle, RealStick and RealThrottle are object
            // names the component looks for in order to detect someone at the controls.
            heli.hookname1 = "Hook1(Clone)";
            heli.hookname2 = "Hook2(Clone)";
            heli.hookname3 = "Hook3(Clone)";
            heli.hookname4 = "Hook4(Clone)";
            heli.stickname = "Stick";
            heli.throttlename = "Throttle";
            heli.realstickname = "RealStick";
            heli.realthrottlename = "RealThrottle";
            heli.switchonoff = Switch(heli.gameObject, "HoverSwitch");
            heli.thrGeo = Child(heli.gameObject, "Collective").transform;
            heli.StickLeverX = Child(heli.gameObject, "StickX").transform;
            heli.StickLeverY = Child(heli.gameObject, "StickY").transform;
            heli.Rud = Child(heli.gameObject, "Pedals").transform;
            // Pedals at 90 degrees of yaw and StickY at 15 are the resting angles that the hover
            // test expects the levers to return to.
            heli.Rud.localEulerAngles = new Vector3(0f, 90f, 0f);
            heli.StickLeverY.localEulerAngles = new Vector3(0f, 15f, 0f);
        }

        /// <summary>
        /// Tags the hook prefab PlayerHand so the tests can count live hook copies with
        /// FindGameObjectsWithTag.
        /// </summary>
        private static FVRObject HookPrefab(string name)
        {
            GameObject prefab = new GameObject(name) { tag = "PlayerHand" };
            prefab.AddComponent<Rigidbody>();
            return new FVRObject(prefab);
        }

        private GameObject[] Hooks()
        {
            return new[] { heli.hookObj1, heli.hookObj2, heli.hookObj3, heli.hookObj4 };
        }

        [Fact]
        public void GrabbingTheHandleSpawnsFourHooksOnSpringsAndGrabbingAgainReelsThemIn()
        {
            EngineLoop.Frame(0.02f);
            Assert.False(heli.RopeHolder.activeSelf);
            // Marking the handle as held is enough. The component is expected to release it, set
            // spawned, hide the trunk, show the rope holder and create exactly four hooks.
            heli.SpawnRopes.m_isHeld = true;
            EngineLoop.Run(0.1f);
            Assert.False(heli.SpawnRopes.m_isHeld);
            Assert.True(heli.spawned);
            Assert.False(heli.trunk.activeSelf);
            Assert.True(heli.RopeHolder.activeSelf);
            Assert.Equal(4, GameObject.FindGameObjectsWithTag("PlayerHand").Length);
            foreach (GameObject hook in Hooks())
            {
                // Every hook's first SpringJoint ties it to the helicopter body with maxDistance
                // 15, spring 1000, and a connected anchor that is not auto-configured.
                SpringJoint spring = hook.GetComponent<SpringJoint>();
                Assert.Same(heli.plane, spring.connectedBody);
                Assert.Equal(15f, spring.maxDistance);
                Assert.Equal(1000f, spring.spring);
                Assert.False(spring.autoConfigureConnectedAnchor);
            }
            for (int i = 0; i < 4; ++i)
            {
                // Each hook's second SpringJoint ties it to the next hook around the ring with
                // maxDistance 2. Index 3 wraps to (3 + 1) % 4 = 0, so hook 4 connects back to hook
                // 1.
                SpringJoint[] springs = Hooks()[i].GetComponents<SpringJoint>();
                Assert.Equal(2, springs.Length);
                Assert.Same(Hooks()[(i + 1) % 4].GetComponent<Rigidbody>(), springs[1].connectedBody);
                Assert.Equal(2f, springs[1].maxDistance);
            }
            Assert.True(Vector3.Distance(heli.hookObj3.transform.position, heli.rope3.GetPosition(0)) < 0.1f);
            Assert.True(Vector3.Distance(heli.MainKnot.transform.position, heli.rope3.GetPosition(1)) < 0.1f);
            Assert.Equal(heli.RopeHolder.transform.position, heli.MainRope.GetPosition(0));
            Vector3 center = (heli.hookObj1.transform.position + heli.hookObj2.transform.position + heli.hookObj3.transform.position + heli.hookObj4.transform.position) * 0.25f;
            // The main knot sits 20% of the way from the average of the four hook positions toward
            // the helicopter's position. For example, with the hooks centred 15 below a helicopter
            // at y 50, the knot would be at y 38.
            Assert.True(Vector3.Distance(Vector3.Lerp(center, heli.transform.position, 0.2f), heli.MainKnot.transform.position) < 0.1f);

            EngineLoop.Run(0.5f);
            // A second grab reels the hooks in. Within 1 second they are kinematic and within 1
            // unit of the holder. Two seconds later they are destroyed, the ropes have collapsed
            // onto the holder, the trunk is back and cddelete reads 2.5.
            heli.SpawnRopes.m_isHeld = true;
            EngineLoop.Run(1f);
            Assert.False(heli.spawned);
            Assert.True(heli.hookObj1.GetComponent<Rigidbody>().isKinematic);
            Assert.True(Vector3.Distance(heli.hookObj1.transform.position, heli.RopeHolder.transform.position) < 1f);
            EngineLoop.Run(2f);
            Assert.Empty(GameObject.FindGameObjectsWithTag("PlayerHand"));
            Assert.False(heli.RopeHolder.activeSelf);
            Assert.Equal(heli.RopeHolder.transform.position, heli.rope2.GetPosition(0));
            Assert.True(heli.trunk.activeSelf);
            Assert.Equal(2.5f, heli.cddelete);
        }

        [Fact]
        public void AMissingHookRemovesTheRest()
        {
            heli.SpawnRopes.m_isHeld = true;
            EngineLoop.Run(0.1f);
            // Destroying any single hook must remove the other three and collapse the ropes to the
            // holder within 0.1 seconds.
            Object.Destroy(heli.hookObj3);
            EngineLoop.Run(0.1f);
            Assert.Empty(GameObject.FindGameObjectsWithTag("PlayerHand"));
            Assert.Equal(heli.RopeHolder.transform.position, heli.rope1.GetPosition(1));
        }

        [Fact]
        public void WithNobodyAtTheControlsItHoldsHeightHeadingAndPosition()
        {
            // Turning the hover switch on with nobody at the controls starts hover mode and
            // records the current height of 50. The stick X angle of 21 is kept, and the
            // collective stays under 15.
            heli.defaultAngleX = 6f;
            heli.StickLeverX.localEulerAngles = new Vector3(21f, 0f, 0f);
            heli.thrGeo.localEulerAngles = new Vector3(0f, 0f, -2f);
            heli.switchonoff.m_isLargeAperture = false;
            EngineLoop.Frame(0.02f);
            Assert.True(heli.HoverMode);
            Assert.Equal(50f, heli.hoverPosition.y, 3);
            Assert.Equal(21f, heli.StickLeverX.localEulerAngles.x, 1);
            Assert.True(heli.thrGeo.localEulerAngles.z < 15f);
            // Sinking at 1 unit per second while drifting, plus a 10-degree yaw, must push the
            // collective above 0.413 * 60 + 10 = 34.78. It must also pull stick X below 18, StickY
            // below 12 and the pedals below 88.
            heli.plane.velocity = new Vector3(2f, -1f, 1f);
            heli.transform.eulerAngles = new Vector3(0f, 10f, 0f);
            EngineLoop.Run(1f);
            Assert.True(heli.StickLeverX.localEulerAngles.x < 18f);
            Assert.True(heli.thrGeo.localEulerAngles.z > 0.413f * 60f + 10f);
            Assert.True(heli.StickLeverY.localEulerAngles.y < 12f);
            Assert.True(heli.Rud.localEulerAngles.y < 88f);
            // Back at rest on the recorded point, the collective settles at 0.413 * 60 = 24.78 and
            // the stick returns to 21 and 15. The pedals end above 90, which is the opposite side
            // from the correction in the previous step.
            heli.plane.velocity = Vector3.zero;
            heli.transform.eulerAngles = Vector3.zero;
            heli.transform.position = heli.hoverPosition;
            EngineLoop.Run(1f);
            Assert.Equal(0.413f * 60f, heli.thrGeo.localEulerAngles.z, 1);
            Assert.Equal(15f, heli.StickLeverY.localEulerAngles.y, 1);
            Assert.Equal(21f, heli.StickLeverX.localEulerAngles.x, 1);
            Assert.True(heli.Rud.localEulerAngles.y > 90f);
        }

        [Fact]
        public void WithTheSwitchOnOrSomeoneAtTheControlsItLeavesTheLeversAlone()
        {
            heli.plane.velocity = new Vector3(2f, -1f, 0f);
            EngineLoop.Run(0.5f);
            Assert.False(heli.HoverMode);
            heli.switchonoff.m_isLargeAperture = false;
            // A RealThrottle object tagged Player counts as someone at the controls, so hover mode
            // stays off even with the switch on. Both lever angles remain at their starting
            // values.
            new GameObject("RealThrottle") { tag = "Player" };
            EngineLoop.Run(0.5f);
            Assert.False(heli.HoverMode);
            Assert.Equal(0f, heli.thrGeo.localEulerAngles.z);
            Assert.Equal(90f, heli.Rud.localEulerAngles.y);
        }
    }
}
