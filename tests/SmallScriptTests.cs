/*
 * Builds small scenes in code to exercise several game scripts, drives them through EngineLoop,
 * and asserts on transforms, physics bodies and weapon state. Every class inherits SceneTest,
 * whose constructor empties the scene and the shared statics, so constructor setup such as the
 * player body is rebuilt for each test. EngineLoop.Frame advances one step of the given length and
 * EngineLoop.Run advances a span of time. Inputs such as handle positions or switch angles are
 * changed between steps to stand in for a player moving a part.
 */
using FistVR;
using PrineRen;
using Sellelia;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MultiSpawnAnimalNoiseMakerTests : SceneTest
    {
        private MultiSpawnAnimalNoiseMaker maker;
        private Collider ground;

        /// <summary>
        /// The head faces (1, -0.5, 0). The landing test expects a yaw of 90 and a pitch of 0,
        /// which is this direction with its downward part dropped.
        /// </summary>
        public MultiSpawnAnimalNoiseMakerTests()
        {
            GM.CurrentPlayerBody = new GameObject("Player").AddComponent<FVRPlayerBody>();
            GM.CurrentPlayerBody.Head = new GameObject("Head").transform;
            GM.CurrentPlayerBody.Head.forward = new Vector3(1f, -0.5f, 0f);
            maker = new GameObject("NoiseMaker").AddComponent<MultiSpawnAnimalNoiseMaker>();
            maker.transform.position = new Vector3(0f, 1f, 0f);
            maker.SpawnOnHit = true;
            // Primed so that a landing can spawn; the unprimed case clears this flag itself.
            maker.m_isPrimed = true;
            maker.MoreSpawnOnHitObjects = new[] { Animal("Cow"), Animal("Pig") };
            // An empty offset list puts every spawn at the contact point itself.
            maker.AdditionalSpawnPositions = new Transform[0];
            // The ground has no Rigidbody. The crate in the second test adds one to be the body
            // case.
            ground = new GameObject("Ground").AddComponent<Collider>();
        }

        /// <summary>
        /// The tag lets tests count clones with FindGameObjectsWithTag. The child lets a test check
        /// that the prefab's hierarchy is copied along with it.
        /// </summary>
        private static FVRObject Animal(string name)
        {
            GameObject prefab = new GameObject(name) { tag = "Animal" };
            Child(prefab, name + "Body");
            return new FVRObject(prefab);
        }

        private void Land(Collider surface, Vector3 normal)
        {
            // Every landing touches at (2, 0, 3) with the given normal. The frame that follows
            // lets anything spawned during the step show up before the asserts.
            maker.gameObject.SendMessage("OnCollisionEnter", new Collision(surface, new ContactPoint(new Vector3(2f, 0f, 3f), normal)));
            EngineLoop.Frame(0.02f);
        }

        [Fact]
        public void LandingOnFlatGroundSpawnsEachExtraObjectOnceAtTheContact()
        {
            Assert.Empty(GameObject.FindGameObjectsWithTag("Animal"));
            Land(ground, Vector3.up);
            // A second landing still leaves exactly two animals, so each extra object is spawned
            // only once.
            Land(ground, Vector3.up);
            // Unity's Instantiate names each copy with a "(Clone)" suffix.
            GameObject cow = GameObject.Find("Cow(Clone)");
            Assert.Equal(2, GameObject.FindGameObjectsWithTag("Animal").Length);
            Assert.NotNull(GameObject.Find("Pig(Clone)"));
            Assert.Equal(new Vector3(2f, 0f, 3f), cow.transform.position);
            // The head's forward (1, -0.5, 0), flattened to (1, 0, 0), points along +x, which is a
            // yaw of 90 degrees.
            Assert.Equal(90f, cow.transform.eulerAngles.y, 3);
            Assert.Equal(0f, cow.transform.eulerAngles.x, 3);
            Assert.NotNull(GameObject.Find("CowBody"));
            Assert.True(maker.m_hasSpawned);
        }

        [Fact]
        public void NothingSpawnsWhenUnprimedOnABodyOrOnASlope()
        {
            // Each landing breaks exactly one condition: the maker is unprimed, the surface
            // carries a Rigidbody, or the normal is tilted 20 degrees from up.
            maker.m_isPrimed = false;
            Land(ground, Vector3.up);
            maker.m_isPrimed = true;
            Collider crate = new GameObject("Crate").AddComponent<Collider>();
            crate.gameObject.AddComponent<Rigidbody>();
            Land(crate, Vector3.up);
            Land(ground, Quaternion.Euler(20f, 0f, 0f) * Vector3.up);
            Assert.Empty(GameObject.FindGameObjectsWithTag("Animal"));
            Assert.False(maker.m_hasSpawned);
        }

        [Fact]
        public void GivenPositionsOffsetEachSpawnFromTheContact()
        {
            // The maker sits at (0, 1, 0), so the spots lie at (1, 0, 0) and (0, 0.5, -2) from it.
            maker.AdditionalSpawnPositions = new[] { Child(null, "CowSpot").transform, Child(null, "PigSpot").transform };
            maker.AdditionalSpawnPositions[0].position = new Vector3(1f, 1f, 0f);
            maker.AdditionalSpawnPositions[1].position = new Vector3(0f, 1.5f, -2f);
            Land(ground, Vector3.up);
            // (2, 0, 3) plus (1, 0, 0) gives (3, 0, 3); (2, 0, 3) plus (0, 0.5, -2) gives (2, 0.5,
            // 1). This matches each spot's offset from the maker being added to the contact.
            Assert.Equal(new Vector3(3f, 0f, 3f), GameObject.Find("Cow(Clone)").transform.position);
            Assert.Equal(new Vector3(2f, 0.5f, 1f), GameObject.Find("Pig(Clone)").transform.position);
        }
    }

    public class PhysicsStepScriptTests : SceneTest
    {
        [Fact]
        public void ChangeMassSetsTheTargetMassAfterItsCountdown()
        {
            ChangeMass change = new GameObject("Cargo").AddComponent<ChangeMass>();
            change.rb = change.gameObject.AddComponent<Rigidbody>();
            change.masstarg = 40f;
            change.cd = 0.5f;
            // A new Rigidbody starts at mass 1. After 0.4 s the 0.5 s countdown has not run out;
            // after 0.6 s in all it has.
            EngineLoop.Run(0.4f);
            Assert.Equal(1f, change.rb.mass);
            EngineLoop.Run(0.2f);
            Assert.Equal(40f, change.rb.mass);
        }

        [Fact]
        public void ControllerScaleLockPutsBothHandsBackToUnitScale()
        {
            FVRMovementManager manager = new GameObject("Movement").AddComponent<FVRMovementManager>();
            manager.LeftHand = new GameObject("LeftHand");
            manager.RightHand = new GameObject("RightHand");
            // The lock can reach both hands through this static. SceneTest resets it to null
            // before each test.
            GM.CurrentMovementManager = manager;
            // The lock sits on an unrelated object. The scales are distorted only after it exists,
            // and one frame must restore both hands.
            new GameObject("Cockpit").AddComponent<ControllerScaleLock>();
            manager.LeftHand.transform.localScale = new Vector3(2f, 2f, 2f);
            manager.RightHand.transform.localScale = new Vector3(0.5f, 1f, 3f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(Vector3.one, manager.LeftHand.transform.localScale);
            Assert.Equal(Vector3.one, manager.RightHand.transform.localScale);
        }
    }

    public class RopeTriggerTests : SceneTest
    {
        [Fact]
        public void FireRopeFiresTheGunOnceTheHandleIsPulledOut()
        {
            FireRope rope = new GameObject("Rope").AddComponent<FireRope>();
            rope.gun = new GameObject("Gun").AddComponent<ClosedBoltWeapon>();
            // The chamber is filled so that a shot shows up as the round turning spent.
            rope.gun.Chamber.IsFull = true;
            rope.trigger = Child(rope.gameObject, "Handle");
            // Pulled 0.05 out along local z the gun does not fire; pulled 0.1 out it does.
            rope.trigger.transform.localPosition = new Vector3(0f, 0f, 0.05f);
            EngineLoop.Frame(0.02f);
            Assert.False(rope.gun.Chamber.IsSpent);
            rope.trigger.transform.localPosition = new Vector3(0f, 0f, 0.1f);
            EngineLoop.Frame(0.02f);
            Assert.True(rope.gun.Chamber.IsSpent);
        }

        [Fact]
        public void FireRopeDerFiresOneBarrelPerPullAndWrapsAfter23()
        {
            FireRopeDer rope = new GameObject("Rope").AddComponent<FireRopeDer>();
            rope.gun = new GameObject("Derringer").AddComponent<Derringer>();
            rope.trigger = Child(rope.gameObject, "Handle");
            // Each pull tilts the handle to 60 degrees, then eases back to 45, with several frames
            // in each pose. Two pulls fire barrels 0 and 1.
            for (int pull = 0; pull < 2; ++pull)
            {
                rope.trigger.transform.localEulerAngles = new Vector3(60f, 0f, 0f);
                EngineLoop.Run(0.1f);
                rope.trigger.transform.localEulerAngles = new Vector3(45f, 0f, 0f);
                EngineLoop.Run(0.1f);
            }
            Assert.Equal(new[] { 0, 1 }, rope.gun.FiredBarrels);
            // With number forced to 23, the next two pulls fire barrel 23 and then 0. After four
            // pulls in all, m_curBarrel stands at 4.
            rope.number = 23;
            for (int pull = 0; pull < 2; ++pull)
            {
                // These pulls swing between 50 and 10 degrees and take a single frame per pose.
                rope.trigger.transform.localEulerAngles = new Vector3(50f, 0f, 0f);
                EngineLoop.Frame(0.02f);
                rope.trigger.transform.localEulerAngles = new Vector3(10f, 0f, 0f);
                EngineLoop.Frame(0.02f);
            }
            Assert.Equal(new[] { 0, 1, 23, 0 }, rope.gun.FiredBarrels);
            Assert.Equal(4, rope.gun.m_curBarrel);
        }
    }

    public class SnapTests : SceneTest
    {
        [Fact]
        public void SnapToPointFollowsTheTargetAndGoesWithIt()
        {
            GameObject target = new GameObject("Target");
            SnapToPoint snap = new GameObject("Follower").AddComponent<SnapToPoint>();
            snap.pointSpapTo = target.transform;
            // The follower copies the target's position and Euler angles in one frame.
            target.transform.position = new Vector3(1f, 2f, 3f);
            target.transform.eulerAngles = new Vector3(10f, 250f, 0f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(new Vector3(1f, 2f, 3f), snap.transform.position);
            Assert.Equal(new Vector3(10f, 250f, 0f), snap.transform.eulerAngles);
            // Object.Destroy is deferred to the end of the frame. The follower is therefore still
            // alive after the next frame and gone only after the one after that.
            Object.Destroy(target);
            EngineLoop.Frame(0.02f);
            Assert.True(snap != null);
            EngineLoop.Frame(0.02f);
            Assert.True(snap == null);
            Assert.Null(GameObject.Find("Follower"));
        }

        [Fact]
        public void SnapToPointRigidbodyPullsTheBodyInThenPinsItKinematic()
        {
            GameObject target = new GameObject("Mount");
            target.transform.position = new Vector3(3f, 2f, 1f);
            target.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            GameObject cargo = new GameObject("Cargo");
            // The cargo starts about 5.10 from the mount, the square root of 9 + 16 + 1. After 0.5
            // s it is closer but still dynamic. By 1.1 s it is kinematic, sits on the mount and
            // has taken its 90 degree yaw.
            cargo.transform.position = new Vector3(0f, 6f, 0f);
            cargo.AddComponent<Rigidbody>();
            SnapToPointRigidbody snap = cargo.AddComponent<SnapToPointRigidbody>();
            snap.snapTo = target.transform;
            snap.snapTime = 2f;
            float start = Vector3.Distance(cargo.transform.position, target.transform.position);
            EngineLoop.Run(0.5f);
            Assert.False(cargo.GetComponent<Rigidbody>().isKinematic);
            Assert.True(Vector3.Distance(cargo.transform.position, target.transform.position) < start);
            EngineLoop.Run(0.6f);
            Assert.True(cargo.GetComponent<Rigidbody>().isKinematic);
            Assert.Equal(target.transform.position, cargo.transform.position);
            Assert.Equal(90f, cargo.transform.eulerAngles.y, 3);
            // Removing the mount takes the cargo object with it within 0.1 s.
            Object.Destroy(target);
            EngineLoop.Run(0.1f);
            Assert.True(cargo == null);
        }
    }

    public class LeverTests : SceneTest
    {
        [Fact]
        public void StickControlClampsEachGripAxis()
        {
            StickControl stick = new GameObject("Stick").AddComponent<StickControl>();
            stick._GunGrip = new GameObject("Grip");
            // (0.6, 0.3, 0.05) comes out as (0.4, 0, 0.1): x is capped at 0.4, y is held at 0 and
            // z is raised to 0.1.
            stick.transform.localPosition = new Vector3(0.6f, 0.3f, 0.05f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(new Vector3(0.4f, 0f, 0.1f), stick._GunGrip.transform.localPosition);
            // A position inside every limit passes through unchanged.
            stick.transform.localPosition = new Vector3(0.25f, 0f, 0.3f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(new Vector3(0.25f, 0f, 0.3f), stick._GunGrip.transform.localPosition);
        }

        [Fact]
        public void RudderSwitchSetsTheHingeLimitsAndKeepsThemAtExactly45()
        {
            RudderControlAndVortex rudder = new GameObject("Rudder").AddComponent<RudderControlAndVortex>();
            rudder.thr = rudder.gameObject.AddComponent<HingeJoint>();
            rudder.Switch = Child(rudder.gameObject, "Switch");
            // At 60 degrees the hinge limits become 0 to 44. At exactly 45 the max stays 44. At 30
            // the limits become -6 to -2.
            rudder.Switch.transform.localEulerAngles = new Vector3(60f, 0f, 0f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(0f, rudder.thr.limits.min);
            Assert.Equal(44f, rudder.thr.limits.max);
            rudder.Switch.transform.localEulerAngles = new Vector3(45f, 0f, 0f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(44f, rudder.thr.limits.max);
            rudder.Switch.transform.localEulerAngles = new Vector3(30f, 0f, 0f);
            EngineLoop.Frame(0.02f);
            Assert.Equal(-6f, rudder.thr.limits.min);
            Assert.Equal(-2f, rudder.thr.limits.max);
        }
    }

    public class DamageTailTests : SceneTest
    {
        [Fact]
        public void ProjectileDamagePastTheThresholdBreaksTheTailAndWindsTheRotorDown()
        {
            // Both helicopters come from the same builder and are set up the same way. Only broken
            // gets a damagetail, so intact serves as the comparison.
            coldstart2 broken = ColdStart2Tests.Build(false);
            coldstart2 intact = ColdStart2Tests.Build(false);
            foreach (coldstart2 helicopter in new[] { broken, intact })
            {
                helicopter.EngineLever.m_isLargeAperture = false;
                helicopter.EngineSwitch.m_isLargeAperture = false;
                // The rotors start spinning at 1000 with a target RPM of 1000.
                helicopter.ROT.angularVelocity.y = 1000f;
                helicopter.TargRPM = 1000f;
            }
            damagetail tail = Child(broken.gameObject, "Tail").AddComponent<damagetail>();
            tail.tb = broken.tb;
            // Setting Min and Max both to 5000 makes the threshold exactly 5000.
            tail.MinDamageRequired = tail.MaxDamageRequired = 5000f;
            // The tail goes through one frame before it is hit.
            EngineLoop.Frame(0.02f);
            IFVRDamageable damageable = tail.GetComponent<IFVRDamageable>();
            // 9000 melee does not crash the tail and 3000 projectile does not either. The next
            // 2000 brings the projectile hits to 5000, and only then is tb.crashed set.
            damageable.Damage(new Damage { Class = Damage.DamageClass.Melee, Dam_Blunt = 9000f });
            damageable.Damage(new Damage { Class = Damage.DamageClass.Projectile, Dam_Blunt = 3000f });
            Assert.False(broken.tb.crashed);
            damageable.Damage(new Damage { Class = Damage.DamageClass.Projectile, Dam_Blunt = 2000f });
            Assert.True(broken.tb.crashed);
            // After 5 s the broken rotor has fallen below 700, while the intact one has risen past
            // 1000. Only the crashed tail winds its rotor down.
            EngineLoop.Run(5f);
            Assert.True(broken.ROT.angularVelocity.y < 700f);
            Assert.True(intact.ROT.angularVelocity.y > 1000f);
        }
    }
}
