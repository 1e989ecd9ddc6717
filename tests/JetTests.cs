/*
 * Runs the jet-side cockpit and weapon scripts in scenes built in code: an AIM54 missile guided by
 * a radar object, brakes and gear on a MiG29, a hand-cranked gun pod and a PAK40 fired by slapping
 * the breech, R73 lock-and-fire, and the MiG29 engine start panel and warning utilities. Each
 * class builds its rig with the SceneTest helpers, moves time forward with EngineLoop.Frame or
 * EngineLoop.Run, and checks positions, joints, colliders, sounds and object counts. Prefabs made
 * through EngineLoop.Prefab are tagged so that spawned copies can be counted afterwards.
 */
using FistVR;
using PrineRen;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class AIM54MissileTests : SceneTest
    {
        private AIM54Missile missile;
        private GameObject enemy;

        public AIM54MissileTests()
        {
            // The missile has mass 1000 and no gravity, so any movement comes from its own thrust
            // and steering. Both blast prefabs carry the Blast tag, so a detonation can be
            // confirmed by counting two tagged objects.
            missile = new GameObject("AIM54").AddComponent<AIM54Missile>();
            missile.rocket = missile.gameObject.AddComponent<Rigidbody>();
            missile.rocket.mass = 1000f;
            missile.rocket.useGravity = false;
            missile.roc = Child(missile.gameObject, "Booster");
            missile.subrocket = Child(missile.gameObject, "SubRocket");
            missile.mainrocket = Child(missile.gameObject, "MainRocket");
            missile.ownmark = new GameObject("OwnMark");
            missile.explode = EngineLoop.Prefab(new GameObject("Explode") { tag = "Blast" });
            missile.explosion = EngineLoop.Prefab(new GameObject("Explosion") { tag = "Blast" });
            enemy = new GameObject("Enemy");
            enemy.transform.position = new Vector3(15f, 5f, 80f);
        }

        private void Radar()
        {
            // Creates the radar that the missile looks up by the names F14DRadar and AIM54Mark.
            // Here the radar's target is the enemy placed at (15, 5, 80).
            new GameObject("F14DRadar").AddComponent<AIM54guide2>().enemy1 = enemy;
            new GameObject("AIM54Mark");
        }

        [Fact]
        public void BoostsThenSteersToTheRadarTargetAndDetonatesNearIt()
        {
            Radar();
            // After one second of boost the missile must be moving forward at more than 5 along z,
            // and its own mark must be hidden.
            EngineLoop.Run(1f);
            Assert.True(missile.rocket.velocity.z > 5f);
            Assert.False(missile.ownmark.activeSelf);
            Vector3 last = missile.transform.position;
            // Runs for up to 600 frames at 60 per second, which is 10 seconds. It stops as soon as
            // Unity reports the missile destroyed. last keeps the position from the frame before
            // destruction, so it shows where the missile detonated.
            for (int i = 0; i < 600 && missile != null; ++i)
            {
                last = missile.transform.position;
                EngineLoop.Frame(1f / 60f);
            }
            Assert.True(missile == null);
            // Reading roc from the destroyed component still works on the managed object. The
            // assertion checks that the booster child was destroyed along with it.
            Assert.True(missile.roc == null);
            Assert.True(Vector3.Distance(last, enemy.transform.position) < 3.5f);
            GameObject[] blasts = GameObject.FindGameObjectsWithTag("Blast");
            // A detonation leaves exactly two Blast objects, one of them the Explode copy, and the
            // first found lies within 3.5 of the enemy.
            Assert.Equal(2, blasts.Length);
            Assert.NotNull(GameObject.Find("Explode(Clone)"));
            Assert.True(Vector3.Distance(blasts[0].transform.position, enemy.transform.position) < 3.5f);
        }

        [Fact]
        public void WithOnlyALinkTheMarkGoesToTheLink()
        {
            SosigLink link = new GameObject("Link").AddComponent<SosigLink>();
            link.transform.position = new Vector3(-20f, 0f, 60f);
            new GameObject("F14DRadar").AddComponent<AIM54guide2>().sosigLink = link;
            new GameObject("AIM54Mark");
            // Setting countdown to 24.5 skips ahead in the flight. When the radar holds only a
            // sosigLink, one frame is enough to move the missile's mark onto the link's position.
            missile.countdown = 24.5f;
            EngineLoop.Frame(0.02f);
            Assert.Equal(link.transform.position, missile.ownmark.transform.position);
        }

        [Fact]
        public void AnyCollisionDetonatesAndTheMainRocketTakesOverPastFive()
        {
            EngineLoop.Frame(0.02f);
            Assert.True(missile.subrocket.activeSelf);
            Assert.False(missile.mainrocket.activeSelf);
            // Below a countdown of 5.5 the sub rocket burns. One second past that point the main
            // rocket has taken over. A collision with plain ground then destroys the missile and
            // leaves two blasts.
            missile.countdown = 5.5f;
            EngineLoop.Run(1f);
            Assert.False(missile.subrocket.activeSelf);
            Assert.True(missile.mainrocket.activeSelf);
            missile.gameObject.SendMessage("OnCollisionEnter", new Collision(new GameObject("Ground").AddComponent<Collider>()));
            EngineLoop.Frame(0.02f);
            Assert.True(missile == null);
            Assert.Equal(2, GameObject.FindGameObjectsWithTag("Blast").Length);
        }
    }

    public class AirBrakeTests : SceneTest
    {
        private AirBrake brake;
        private FVRViveHand hand;

        /// <summary>
        /// The MiG29 brake rig uses three GLandingGear wheels and a throttle the hand can hold.
        /// HookTrigger is a child of the hook so it can be checked as enabled or disabled.
        /// </summary>
        public AirBrakeTests()
        {
            brake = new GameObject("MiG29").AddComponent<AirBrake>();
            brake.rb = brake.gameObject.AddComponent<Rigidbody>();
            brake.rb.useGravity = false;
            brake.hook = Child(brake.gameObject, "Hook");
            brake.airbrake = Child(brake.gameObject, "AirBrake");
            brake.gearlever = Child(brake.gameObject, "GearLever");
            brake.handbrake = Child(brake.gameObject, "HandBrake");
            brake.gearpost = Child(brake.gameObject, "GearPost");
            brake.HBGeo = Child(brake.gameObject, "HandBrakeGeo");
            brake.HookTrig = Child(brake.hook, "HookTrigger").AddComponent<Collider>();
            brake.WL = Wheel("WheelL");
            brake.WR = Wheel("WheelR");
            brake.WM = Wheel("WheelNose");
            brake.throttle = Child(brake.gameObject, "Throttle").AddComponent<FVRInteractiveObject>();
            hand = Hand("LeftHand");
        }

        /// <summary>
        /// Each wheel's visible suspension starts at y -0.3. The gear-up check expects the nose
        /// wheel's suspension to move back to zero.
        /// </summary>
        private GLandingGear Wheel(string name)
        {
            GLandingGear gear = Child(brake.gameObject, name).AddComponent<GLandingGear>();
            gear.visibleWheelSuspension = Child(gear.gameObject, name + "Suspension");
            gear.visibleWheelSuspension.transform.localPosition = new Vector3(0f, -0.3f, 0f);
            return gear;
        }

        private void Set(GameObject part, float x, float y = 0f)
        {
            part.transform.localEulerAngles = new Vector3(x, y, 0f);
        }

        [Fact]
        public void BrakesDragHookAndGearFollowTheCockpitControls()
        {
            // With hasTrigger set, a trigger at 0.5 on the held throttle gives 2500 brake force on
            // each main wheel, which is half of the 5000 full value. The handbrake at 60 leaves
            // that to the hand and shows HBGeo at 7.5.
            brake.hasTrigger = true;
            Grab(brake.throttle, hand);
            hand.Input.TriggerFloat = 0.5f;
            Set(brake.handbrake, 60f);
            Set(brake.airbrake, 40f);
            // An airbrake at 40 gives a drag of 0.03. A hook at 30 enables its trigger. Gear post
            // yaw at 60 disables all three wheel colliders and zeroes the nose suspension.
            Set(brake.hook, 30f);
            Set(brake.gearpost, 0f, 60f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(2500f, brake.WL.brakeResidualForce, 2);
            Assert.Equal(2500f, brake.WR.brakeResidualForce, 2);
            Assert.Equal(7.5f, brake.HBGeo.transform.localEulerAngles.x, 3);
            Assert.Equal(0.03f, brake.rb.drag, 5);
            Assert.True(brake.HookTrig.enabled);
            Assert.False(brake.WL.enabled || brake.WR.enabled || brake.WM.enabled);
            Assert.Equal(Vector3.zero, brake.WM.visibleWheelSuspension.transform.localPosition);

            // Lowering the handbrake to 30 applies the full 5000 no matter what the trigger does,
            // and HBGeo reads 0. A hook at 10 and gear post at 10 reverse the earlier states.
            Set(brake.handbrake, 30f);
            Set(brake.hook, 10f);
            Set(brake.gearpost, 0f, 10f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(5000f, brake.WL.brakeResidualForce);
            Assert.Equal(0f, brake.HBGeo.transform.localEulerAngles.x);
            Assert.False(brake.HookTrig.enabled);
            Assert.True(brake.WL.enabled && brake.WR.enabled && brake.WM.enabled);
            // Once the throttle is released with the handbrake back at 60, nothing is left braking
            // and the force drops to 0.
            brake.throttle.ForceBreakInteraction();
            Set(brake.handbrake, 60f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(0f, brake.WR.brakeResidualForce);
        }

        [Fact]
        public void WithoutATriggerTheTouchpadOrHandbrakeBrakes()
        {
            Set(brake.handbrake, 60f);
            Grab(brake.throttle, hand);
            // Without a trigger, pulling the touchpad down to y -0.8 gives full brake. A small
            // upward push of 0.2 releases it. After letting go, a handbrake at 20 brakes fully
            // again.
            hand.Input.TouchpadAxes = new Vector2(0f, -0.8f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(5000f, brake.WL.brakeResidualForce);
            hand.Input.TouchpadAxes = new Vector2(0f, 0.2f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(0f, brake.WL.brakeResidualForce);
            brake.throttle.ForceBreakInteraction();
            Set(brake.handbrake, 20f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(5000f, brake.WR.brakeResidualForce);
        }
    }

    public class CannonTests : SceneTest
    {
        /// <summary>
        /// The wheels are kinematic, so the angular velocity set by the test stays fixed and stands
        /// for a steady crank.
        /// </summary>
        private static Rigidbody Wheel(GameObject parent, string name)
        {
            Rigidbody wheel = Child(parent, name).AddComponent<Rigidbody>();
            wheel.isKinematic = true;
            return wheel;
        }

        [Fact]
        public void HandWheelsTurnTheGunPodAndHighElevationLocksTraverse()
        {
            Cannonrotate pod = new GameObject("GunPod").AddComponent<Cannonrotate>();
            // The pod is yawed 90 degrees, so each wheel rate is given in local axes and rotated
            // into world space. The component has to undo that rotation to read the crank
            // correctly.
            pod.transform.eulerAngles = new Vector3(0f, 90f, 0f);
            pod.hWheel = Wheel(pod.gameObject, "TraverseWheel");
            pod.vWheel = Wheel(pod.gameObject, "ElevationWheel");
            pod.hMount = Child(pod.gameObject, "TraverseMount");
            pod.vMount = Child(pod.hMount, "ElevationMount");
            pod.RotLock = Child(pod.gameObject, "RotLock");
            pod.jointH = pod.hMount.AddComponent<HingeJoint>();
            pod.jointV = pod.vMount.AddComponent<HingeJoint>();
            pod.podTrigger = Child(pod.gameObject, "PodTrigger");
            pod.speedV = 10f;
            pod.speedH = 10f;
            pod.vWheel.angularVelocity = pod.transform.rotation * new Vector3(3f, 0f, 0f);
            pod.hWheel.angularVelocity = pod.transform.rotation * new Vector3(0f, 0f, 2f);
            // With speed 10, one second of crank at 3 gives 3 * 10 * 1 = 30 degrees of elevation,
            // and crank 2 gives 20 degrees of traverse. In this state traverse is free, with no
            // spring and RotLock off, and elevation is held by the spring.
            EngineLoop.Run(1f);
            Assert.Equal(30f, pod.vMount.transform.localEulerAngles.x, 0);
            Assert.Equal(20f, pod.hMount.transform.localEulerAngles.y, 0);
            Assert.False(pod.jointH.useSpring);
            Assert.False(pod.RotLock.activeSelf);
            Assert.True(pod.jointV.useSpring);

            // Slower cranks of 0.5 and -0.9 must leave both mounts exactly where they were.
            pod.vWheel.angularVelocity = pod.transform.rotation * new Vector3(0.5f, 0f, 0f);
            pod.hWheel.angularVelocity = pod.transform.rotation * new Vector3(0f, 0f, -0.9f);
            EngineLoop.Run(1f);
            Assert.Equal(30f, pod.vMount.transform.localEulerAngles.x, 0);
            Assert.Equal(20f, pod.hMount.transform.localEulerAngles.y, 0);

            // Cranking down at -3 for two seconds would give -60 degrees, but elevation must stop
            // between -1 and 0 degrees.
            pod.vWheel.angularVelocity = pod.transform.rotation * new Vector3(-3f, 0f, 0f);
            EngineLoop.Run(2f);
            Assert.InRange(Mathf.DeltaAngle(0f, pod.vMount.transform.localEulerAngles.x), -1f, 0f);
            Assert.False(pod.RotLock.activeSelf);

            pod.vWheel.angularVelocity = Vector3.zero;
            // At 86 degrees of elevation, with the pod trigger yawed 60, traverse cranking has no
            // effect. The traverse spring and RotLock switch on and the elevation spring switches
            // off.
            pod.vMount.transform.localEulerAngles = new Vector3(86f, 0f, 0f);
            pod.hWheel.angularVelocity = pod.transform.rotation * new Vector3(0f, 0f, 2f);
            pod.podTrigger.transform.localEulerAngles = new Vector3(0f, 60f, 0f);
            EngineLoop.Run(1f);
            Assert.Equal(20f, pod.hMount.transform.localEulerAngles.y, 0);
            Assert.True(pod.jointH.useSpring);
            Assert.True(pod.RotLock.activeSelf);
            Assert.False(pod.jointV.useSpring);
        }

        private PAKCannon Pak(out FVRViveHand[] hands)
        {
            // Both hands start at z -10, far from the breech at (0, 1, -1.5). Each test then moves
            // the hand it is checking into place.
            FVRMovementManager manager = new GameObject("Movement").AddComponent<FVRMovementManager>();
            hands = manager.Hands = new[] { Hand("LeftHand"), Hand("RightHand") };
            hands[0].transform.position = new Vector3(0f, 0f, -10f);
            hands[1].transform.position = new Vector3(0f, 0f, -10f);
            GM.CurrentMovementManager = manager;
            PAKCannon pak = new GameObject("PAK40").AddComponent<PAKCannon>();
            pak.main = pak.gameObject.AddComponent<Rigidbody>();
            pak.main.useGravity = false;
            pak.gun = Child(pak.gameObject, "Gun").AddComponent<ClosedBoltWeapon>();
            pak.gun.Chamber.IsFull = true;
            pak.trigger = Child(pak.gameObject, "Trigger");
            pak.vWheel = Wheel(pak.gameObject, "ElevationWheel");
            pak.vMount = Child(pak.gameObject, "ElevationMount");
            // The PAK elevation starts at 20 degrees, inside the 15 to 30 range the slow-hands
            // test expects the wheel to stay within.
            pak.vMount.transform.localEulerAngles = new Vector3(20f, 0f, 0f);
            pak.jointV = pak.vMount.AddComponent<HingeJoint>();
            pak.slapDir = Child(pak.gameObject, "Breech").transform;
            pak.slapDir.position = new Vector3(0f, 1f, -1.5f);
            pak.assistGeo = Child(pak.slapDir.gameObject, "BreechBlock");
            pak.forwardValue = 0.2f;
            pak.slap = new AudioEvent();
            return pak;
        }

        [Fact]
        public void FastSlapAtTheBreechFiresOnceAndKicksTheCannon()
        {
            FVRViveHand[] hands;
            PAKCannon pak = Pak(out hands);
            // A right hand 0.05 from the breech, moving forward at 3, fires the loaded round and
            // makes one entry in SM.Played. It also sets the cannon's velocity to exactly (0, 5,
            // -1).
            hands[1].transform.position = new Vector3(0.05f, 1f, -1.5f);
            hands[1].Input.VelLinearWorld = new Vector3(0f, 0.5f, 3f);
            EngineLoop.Frame(0.02f);
            Assert.True(pak.gun.Chamber.IsSpent);
            Assert.Equal(new Vector3(0f, 5f, -1f), pak.main.velocity);
            Assert.Single(SM.Played);
            pak.main.velocity = Vector3.zero;
            pak.transform.position = Vector3.zero;
            // With the hand left in place and the chamber reloaded, the next frame does not fire.
            // Within 0.3 seconds it fires again and applies the same kick.
            pak.gun.Chamber.IsSpent = false;
            EngineLoop.Frame(0.02f);
            Assert.False(pak.gun.Chamber.IsSpent);
            EngineLoop.Run(0.3f);
            Assert.True(pak.gun.Chamber.IsSpent);
            Assert.Equal(new Vector3(0f, 5f, -1f), pak.main.velocity);
        }

        [Fact]
        public void SlowOrDistantHandsDoNotFireAndTheWheelKeepsElevationIn15To30()
        {
            FVRViveHand[] hands;
            PAKCannon pak = Pak(out hands);
            // The left hand at the breech moving at 0.8 is too slow to fire. The right hand at 5
            // is too far away.
            hands[0].transform.position = new Vector3(0f, 1f, -1.5f);
            hands[0].Input.VelLinearWorld = new Vector3(0f, 0f, 0.8f);
            hands[1].Input.VelLinearWorld = new Vector3(0f, 0f, 5f);
            // Cranking at 5 with speed 10 for one second would add 50 degrees to the starting 20,
            // but elevation stops at 30. Cranking the other way stops at 15.
            pak.vWheel.angularVelocity = new Vector3(5f, 0f, 0f);
            pak.speedV = 10f;
            EngineLoop.Run(1f);
            Assert.False(pak.gun.Chamber.IsSpent);
            Assert.Empty(SM.Played);
            Assert.Equal(30f, pak.vMount.transform.localEulerAngles.x, 3);
            pak.vWheel.angularVelocity = new Vector3(-5f, 0f, 0f);
            EngineLoop.Run(1f);
            Assert.Equal(15f, pak.vMount.transform.localEulerAngles.x, 3);
            hands[1].transform.position = new Vector3(0f, 1f, -1.5f);
            // A fast slap on an empty chamber still counts one SM.Played entry but gives no kick.
            // Destroying the gun object then destroys the cannon as well.
            pak.gun.Chamber.IsFull = false;
            EngineLoop.Frame(0.02f);
            Assert.Single(SM.Played);
            Assert.Equal(Vector3.zero, pak.main.velocity);
            Object.Destroy(pak.gun.gameObject);
            EngineLoop.Run(0.1f);
            Assert.True(pak == null);
        }
    }

    public class R73CtrlTests : SceneTest
    {
        private R73Ctrl ctrl;
        private FVRViveHand hand;

        public R73CtrlTests()
        {
            // The R73 prefab is tagged Missile so launches can be counted. The safety starts at 25
            // degrees, which counts as armed; at 40 everything shuts off. Pylons 3 and 4 stay at
            // the origin.
            ctrl = new GameObject("MiG29").AddComponent<R73Ctrl>();
            GameObject missile = new GameObject("R73") { tag = "Missile" };
            missile.AddComponent<StingerMissile>();
            ctrl.missile = EngineLoop.Prefab(missile);
            ctrl.TriggerSafety = Child(ctrl.gameObject, "Safety");
            ctrl.TriggerSafety.transform.localEulerAngles = new Vector3(25f, 0f, 0f);
            ctrl.Stick = Child(ctrl.gameObject, "Stick").AddComponent<FVRInteractiveObject>();
            ctrl.Pylon1 = Child(ctrl.gameObject, "Pylon1").transform;
            ctrl.Pylon2 = Child(ctrl.gameObject, "Pylon2").transform;
            ctrl.Pylon3 = Child(ctrl.gameObject, "Pylon3").transform;
            ctrl.Pylon4 = Child(ctrl.gameObject, "Pylon4").transform;
            ctrl.Pylon1.position = new Vector3(-3f, -1f, 0f);
            ctrl.Pylon2.position = new Vector3(3f, -1f, 0f);
            ctrl.Pylon1Geo = Child(ctrl.Pylon1.gameObject, "Pylon1Geo");
            ctrl.Pylon2Geo = Child(ctrl.Pylon2.gameObject, "Pylon2Geo");
            ctrl.Pylon3Geo = Child(ctrl.Pylon3.gameObject, "Pylon3Geo");
            ctrl.Pylon4Geo = Child(ctrl.Pylon4.gameObject, "Pylon4Geo");
            ctrl.HMD = Child(ctrl.gameObject, "HMD");
            ctrl.OBR = Child(ctrl.gameObject, "Gun").AddComponent<OpenBoltReceiver>();
            // Three fire selector modes are needed because the test reads entries 1 and 2 once a
            // lock is made.
            ctrl.OBR.FireSelector_Modes = new[] { new OpenBoltReceiver.FireSelectorMode(), new OpenBoltReceiver.FireSelectorMode(), new OpenBoltReceiver.FireSelectorMode() };
            ctrl.AudSource_SearchSound = Sound("Search");
            ctrl.AudSource_TargetSound = Sound("Locked");
            ctrl.TargettingDirection = Child(ctrl.gameObject, "Seeker").transform;
            // Layer mask 1 << 8 = 256 selects layer 8 only, which is the default layer Entity puts
            // targets on.
            ctrl.TargettingLM = 1 << 8;
            hand = Hand("RightHand");
            Grab(ctrl.Stick, hand);
        }

        private AudioSource Sound(string name)
        {
            AudioSource source = Child(ctrl.gameObject, name).AddComponent<AudioSource>();
            // 1,000,000 samples at 1000 Hz is about 16 minutes, so the search and lock sounds stay
            // playing throughout the test.
            source.clip = AudioClip.Create(name, 1000000, 1, 1000, false);
            return source;
        }

        private static AIEntity Entity(string name, Vector3 position, int layer = 8)
        {
            GameObject obj = new GameObject(name) { layer = layer };
            obj.transform.position = position;
            obj.AddComponent<Collider>();
            return obj.AddComponent<AIEntity>();
        }

        [Fact]
        public void LocksTheNearestEntityAfterCdSecondsAndFiresFromEachPylonInTurn()
        {
            // Only Target should be picked. TooClose is 3 units out, OtherLayer is on layer 9,
            // Beside is at a wide angle, and Far is 300 away.
            Entity("TooClose", new Vector3(0f, 0f, 3f));
            Entity("OtherLayer", new Vector3(0f, 0f, 50f), 9);
            Entity("Beside", new Vector3(30f, 0f, 20f));
            AIEntity target = Entity("Target", new Vector3(5f, 0f, 100f));
            Entity("Far", new Vector3(0f, 0f, 300f));
            // After 1 second Target is being locked but not yet held. By 3.1 seconds it is held,
            // the sound has switched from search to lock, and selector entries 1 and 2 read Safe
            // and Burst.
            EngineLoop.Run(1f);
            Assert.True(ctrl.HMD.activeSelf);
            Assert.Same(target, ctrl.m_lockingEntity);
            Assert.Null(ctrl.m_targetEntity);
            Assert.True(ctrl.AudSource_SearchSound.isPlaying);
            EngineLoop.Run(2.1f);
            Assert.Same(target, ctrl.m_targetEntity);
            Assert.True(ctrl.AudSource_TargetSound.isPlaying);
            Assert.False(ctrl.AudSource_SearchSound.isPlaying);
            Assert.Equal(OpenBoltReceiver.FireSelectorModeType.Safe, ctrl.OBR.FireSelector_Modes[1].ModeType);
            Assert.Equal(OpenBoltReceiver.FireSelectorModeType.Burst, ctrl.OBR.FireSelector_Modes[2].ModeType);

            // Trigger 0.9 launches one copy from Pylon1 aimed at Target, hides Pylon1Geo, sets num
            // to 2 and drops the lock. One second later no second missile has been fired.
            hand.Input.TriggerFloat = 0.9f;
            EngineLoop.Frame(0.02f);
            GameObject first = GameObject.Find("R73(Clone)");
            Assert.Equal(ctrl.Pylon1.position, first.transform.position);
            Assert.Same(target, first.GetComponent<StingerMissile>().Target);
            Assert.False(ctrl.Pylon1Geo.activeSelf);
            Assert.Equal(2, ctrl.num);
            Assert.Null(ctrl.m_targetEntity);
            EngineLoop.Run(1f);
            Assert.Equal(2, ctrl.num);
            // After 14 more seconds num reaches 5. Every pylon is empty and four Missile-tagged
            // copies exist, so each pylon fires once in order.
            EngineLoop.Run(14f);
            Assert.Equal(5, ctrl.num);
            Assert.False(ctrl.Pylon2Geo.activeSelf || ctrl.Pylon3Geo.activeSelf || ctrl.Pylon4Geo.activeSelf);
            Assert.Equal(4, GameObject.FindGameObjectsWithTag("Missile").Length);
        }

        [Fact]
        public void OutOfTheSafetyWindowOrOffAxisEverythingResets()
        {
            AIEntity target = Entity("Target", new Vector3(0f, 0f, 100f));
            EngineLoop.Run(3.5f);
            Assert.Same(target, ctrl.m_targetEntity);
            // Pointing the seeker at (1, 0, 0.5) turns it about 63 degrees off Target. That drops
            // the lock at once and cd reads 3.
            ctrl.TargettingDirection.forward = new Vector3(1f, 0f, 0.5f);
            EngineLoop.Frame(0.02f);
            Assert.Null(ctrl.m_targetEntity);
            Assert.Equal(3f, ctrl.cd);
            ctrl.TargettingDirection.forward = Vector3.forward;
            EngineLoop.Run(1f);
            Assert.Same(target, ctrl.m_lockingEntity);
            // Moving the safety to 40 degrees turns off HMD, clears the locking entity, leaves cd
            // at 3 and stops the search sound.
            ctrl.TriggerSafety.transform.localEulerAngles = new Vector3(40f, 0f, 0f);
            EngineLoop.Frame(0.02f);
            Assert.False(ctrl.HMD.activeSelf);
            Assert.Null(ctrl.m_lockingEntity);
            Assert.Equal(3f, ctrl.cd);
            Assert.False(ctrl.AudSource_SearchSound.isPlaying);
        }
    }

    public class MIG29Tests : SceneTest
    {
        private MIG29ACS Panel()
        {
            MIG29ACS cs = new GameObject("MiG29").AddComponent<MIG29ACS>();
            // Reflection turns every public AR15HandleSightFlipper field on MIG29ACS into a switch
            // named after the field. Both engine loops start silent at pitch 0.25.
            foreach (System.Reflection.FieldInfo field in typeof(MIG29ACS).GetFields())
                if (field.FieldType == typeof(AR15HandleSightFlipper)) field.SetValue(cs, Switch(cs.gameObject, field.Name));
            cs.lightL = Child(cs.gameObject, "LightL");
            cs.lightR = Child(cs.gameObject, "LightR");
            cs.HUD = Child(cs.gameObject, "HUD");
            cs.throttlecol = Child(cs.gameObject, "ThrottleGrab").AddComponent<Collider>();
            cs.stickcol = Child(cs.gameObject, "StickGrab").AddComponent<Collider>();
            cs.throttle = Child(cs.gameObject, "Throttle");
            cs.LG = Child(cs.gameObject, "GaugeL");
            cs.RG = Child(cs.gameObject, "GaugeR");
            cs.EngineStart = cs.gameObject.AddComponent<AudioSource>();
            cs.engineloopL = Child(cs.gameObject, "EngineL").AddComponent<AudioSource>();
            cs.engineloopR = Child(cs.gameObject, "EngineR").AddComponent<AudioSource>();
            cs.engineloopL.volume = cs.engineloopR.volume = 0f;
            cs.engineloopL.pitch = cs.engineloopR.pitch = 0.25f;
            return cs;
        }

        [Fact]
        public void StartSpoolsLeftThenRightUnlocksControlsAndAnySwitchWindsBothDown()
        {
            MIG29ACS cs = Panel();
            EngineLoop.Frame(0.02f);
            Assert.False(cs.HUD.activeSelf || cs.throttlecol.enabled);
            // The battery, six buttons and the start button are all on. After 2 seconds csEnd is
            // set, but the left engine is still silent.
            foreach (AR15HandleSightFlipper flipper in new[] { cs.battery, cs.butt1, cs.butt2, cs.butt3, cs.butt4, cs.butt5, cs.butt6, cs.StartBut })
                flipper.m_isLargeAperture = false;
            EngineLoop.Run(2f);
            Assert.True(cs.csEnd);
            Assert.Equal(0f, cs.engineloopL.volume);
            // Turning the start button's Flipsight to 89.5 degrees lets the left engine spool. It
            // must be above 0.3 volume after 10 seconds while the right engine stays silent.
            cs.StartBut.Flipsight.localEulerAngles = new Vector3(89.5f, 0f, 0f);
            EngineLoop.Run(10f);
            Assert.True(cs.engineloopL.volume > 0.3f);
            Assert.Equal(0f, cs.engineloopR.volume);
            // LG's z angle must track 250 * (1 - left volume) to within 1. For example, at volume
            // 0.4 it should be 150.
            Assert.True(System.Math.Abs(250f * (1f - cs.engineloopL.volume) - cs.LG.transform.localEulerAngles.z) < 1f);
            // With the left engine above 0.9, the right engine, HUD and right light come on. The
            // stick collider only enables, together with the throttle collider, after the right
            // engine also passes 0.9.
            EngineLoop.Run(15f);
            Assert.True(cs.engineloopL.volume > 0.9f);
            Assert.True(cs.isrighton && cs.HUD.activeSelf && cs.lightR.activeSelf);
            Assert.False(cs.stickcol.enabled);
            EngineLoop.Run(25f);
            Assert.True(cs.engineloopR.volume > 0.9f);
            Assert.True(cs.throttlecol.enabled && cs.stickcol.enabled);
            // Turning off butt4 with the throttle at 30 winds both engines below 0.5 over 20
            // seconds. The right pitch drops under 0.6, all controls lock and the throttle returns
            // to zero.
            cs.throttle.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
            cs.butt4.m_isLargeAperture = true;
            EngineLoop.Run(20f);
            Assert.True(cs.csEnd);
            Assert.True(cs.engineloopL.volume < 0.5f && cs.engineloopR.volume < 0.5f);
            Assert.True(cs.engineloopR.pitch < 0.6f);
            Assert.False(cs.HUD.activeSelf || cs.throttlecol.enabled || cs.stickcol.enabled);
            Assert.Equal(Vector3.zero, cs.throttle.transform.localEulerAngles);
            // Turning butt4 back on clears csEnd and spools the engines up again without another
            // start button press.
            cs.butt4.m_isLargeAperture = false;
            EngineLoop.Run(25f);
            Assert.False(cs.csEnd);
            Assert.True(cs.engineloopL.volume > 0.9f && cs.isrighton);
        }

        [Fact]
        public void EngineLeverPastHalfwayTurnsThePanelOffUntilLatched()
        {
            MIG29ACS cs = Panel();
            // With the lever on but its Flipsight only at 50 degrees, one frame leaves battery and
            // butt6 on and pushes StartBut back off. Turning the lever to 89.5 puts the lever
            // itself back to true.
            cs.lever.m_isLargeAperture = false;
            cs.lever.Flipsight.localEulerAngles = new Vector3(50f, 0f, 0f);
            cs.StartBut.Flipsight.localEulerAngles = new Vector3(89.5f, 0f, 0f);
            cs.StartBut.m_isLargeAperture = false;
            EngineLoop.Frame(0.02f);
            Assert.False(cs.battery.m_isLargeAperture || cs.butt6.m_isLargeAperture);
            Assert.True(cs.StartBut.m_isLargeAperture);
            cs.lever.Flipsight.localEulerAngles = new Vector3(89.5f, 0f, 0f);
            EngineLoop.Frame(0.02f);
            Assert.True(cs.lever.m_isLargeAperture);
            // Turning butt2 off after that stays off for the next frame.
            cs.butt2.m_isLargeAperture = true;
            EngineLoop.Frame(0.02f);
            Assert.True(cs.butt2.m_isLargeAperture);
        }

        private MIG29Utils Utils(out FVRViveHand hand)
        {
            MIG29Utils utils = new GameObject("MiG29").AddComponent<MIG29Utils>();
            // Reflection creates a child for every public GameObject field and a WheelCollider
            // child for every WheelCollider field.
            foreach (System.Reflection.FieldInfo field in typeof(MIG29Utils).GetFields())
                if (field.FieldType == typeof(GameObject)) field.SetValue(utils, Child(utils.gameObject, field.Name));
                else if (field.FieldType == typeof(WheelCollider)) field.SetValue(utils, Child(utils.gameObject, field.Name).AddComponent<WheelCollider>());
            utils.throttle = Child(utils.gameObject, "ThrottleGrab").AddComponent<FVRInteractiveObject>();
            utils.cloud = new Material(null);
            utils.AltWarnSystem = Child(utils.gameObject, "Gauges").AddComponent<AutoGear>();
            utils.AltWarnSystem.airspeed = Child(utils.AltWarnSystem.gameObject, "Airspeed");
            utils.AltWarnSystem.gear = Child(utils.AltWarnSystem.gameObject, "Gear");
            // Y gets 16 evenly spaced values i / 16, from 0 to 0.9375. maxAOAvalue 30 is the point
            // where the AOA warning changes from OverG to MaxAOA in the test below.
            utils.Y = new float[16];
            for (int i = 0; i < utils.Y.Length; ++i) utils.Y[i] = i / 16f;
            utils.maxAOAvalue = 30f;
            hand = Hand("LeftHand");
            return utils;
        }

        private static void Angle(GameObject part, float x, float y = 0f, float z = 0f)
        {
            part.transform.localEulerAngles = new Vector3(x, y, z);
        }

        [Fact]
        public void WarningsVapourSteeringAndWheelTorqueFollowTheCockpit()
        {
            FVRViveHand hand;
            MIG29Utils utils = Utils(out hand);
            AutoGear gauges = utils.AltWarnSystem;
            // An airspeed gauge yawed to 130 turns on AltWarn and moves targ to z 65.
            Angle(gauges.airspeed, 0f, 130f);
            EngineLoop.Frame(0.02f);
            Assert.True(utils.AltWarn.activeSelf);
            Assert.Equal(65f, utils.targ.transform.localPosition.z, 3);
            // The warnings take over from one another. A gear lever at 30 swaps AltWarn for
            // CheckGear, AOA 20 shows OverG alone, AOA 35 (above 30) shows MaxAOA instead, and AOA
            // 5 clears both and brings CheckGear back.
            Angle(utils.gearlever, 30f);
            EngineLoop.Run(0.1f);
            Assert.True(utils.CheckGear.activeSelf);
            Assert.False(utils.AltWarn.activeSelf);
            Angle(utils.AOA, 20f);
            EngineLoop.Run(0.1f);
            Assert.True(utils.OverG.activeSelf);
            Assert.False(utils.CheckGear.activeSelf || utils.AltWarn.activeSelf);
            Angle(utils.AOA, 35f);
            EngineLoop.Run(0.1f);
            Assert.True(utils.MaxAOA.activeSelf);
            Assert.False(utils.OverG.activeSelf);
            Angle(utils.AOA, 5f);
            EngineLoop.Run(0.1f);
            Assert.False(utils.MaxAOA.activeSelf || utils.OverG.activeSelf);
            Assert.True(utils.CheckGear.activeSelf);

            // StickX at 30 raises cl above 0.9 within a second, and the cloud material's alpha
            // follows it. StickX at 10 brings it back under 0.1.
            Angle(utils.StickX, 30f);
            EngineLoop.Run(1f);
            Assert.True(utils.cl > 0.9f);
            Assert.Equal(utils.cl, utils.cloud.GetColor("_Color").a, 1);
            Angle(utils.StickX, 10f);
            EngineLoop.Run(1f);
            Assert.True(utils.cl < 0.1f);

            Grab(utils.throttle, hand);
            // Touchpad x of 0.8 steers the nose wheel at 25 degrees per second, reaching 10 at 0.4
            // seconds and capping at 20. The front gear's visible angle is twice the steer angle,
            // 40. Pushing left goes to -20 and letting go centres it.
            hand.Input.TouchpadAxes = new Vector2(0.8f, 0f);
            EngineLoop.Run(0.4f);
            Assert.Equal(10f, utils.wM.steerAngle, 0);
            EngineLoop.Run(1f);
            Assert.Equal(20f, utils.wM.steerAngle);
            Assert.Equal(40f, utils.frontgear.transform.localEulerAngles.z, 3);
            hand.Input.TouchpadAxes = new Vector2(-0.8f, 0f);
            EngineLoop.Run(2f);
            Assert.Equal(-20f, utils.wM.steerAngle);
            utils.throttle.ForceBreakInteraction();
            EngineLoop.Run(5f);
            Assert.Equal(0f, utils.wM.steerAngle, 1);
            // A throttle stick at 30 degrees of z gives 300 motor torque on both main wheels.
            Angle(utils.thrstick, 0f, 0f, 30f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(300f, utils.wl.motorTorque, 2);
            Assert.Equal(300f, utils.wr.motorTorque, 2);
        }

        [Fact]
        public void MinSpeedShowsWithGearUpUnderSpeedUnlessOverG()
        {
            FVRViveHand hand;
            MIG29Utils utils = Utils(out hand);
            // Gear at 60 with airspeed 100 shows MinSpeed and hides AltWarn and CheckGear. Raising
            // airspeed to 150 hides MinSpeed.
            Angle(utils.AltWarnSystem.gear, 60f);
            Angle(utils.AltWarnSystem.airspeed, 0f, 100f);
            EngineLoop.Frame(0.02f);
            Assert.True(utils.MinSpeed.activeSelf);
            Assert.False(utils.AltWarn.activeSelf || utils.CheckGear.activeSelf);
            Angle(utils.AltWarnSystem.airspeed, 0f, 150f);
            EngineLoop.Frame(0.02f);
            Assert.False(utils.MinSpeed.activeSelf);
        }
    }
}
