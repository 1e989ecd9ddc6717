/*
 * Drives a helicopter's four-hook rope rig and an automatic hover autopilot, all from the physics
 * step. Each FixedUpdate first draws the ropes and joins the hooks with springs, using the hook
 * references from the last step. It then finds the hooks again by name among objects tagged
 * PlayerHand, and a grab on SpawnRopes either spawns the hooks or reels them back in. Last, it
 * decides whether hover mode is on: EnterHoverMode latches the altitude and heading on the
 * off-to-on edge. CalculateHoverControl then turns drift, attitude and heading errors into target
 * lever values, and ApplyControls moves the lever angles toward those targets at a limited rate.
 */
using UnityEngine;
using System;
using FistVR;
using PrineRen;
namespace PrineRen
{
    public class HelicopterHoverControl : MonoBehaviour
    {
        /// <summary>
        /// Exact names of objects tagged Player that FindControlObjects looks for. While
        /// switchonoff's flag is false, finding any one of the four turns hover mode off.
        /// </summary>
        public string stickname;
        public string throttlename;
        public string realstickname;
        public string realthrottlename;
        /// <summary>
        /// Offset in degrees that ApplyStickX adds to StickLeverX's x angle and GetStickXNormalized
        /// subtracts again, so the neutral stick sits at 15 plus this offset.
        /// </summary>
        public float defaultAngleX;
        /// <summary>
        /// When switchonoff's m_isLargeAperture flag is true, hover mode is forced off.
        /// engineswitch's flag, when true, sets that flag true, but never sets it back to false.
        /// </summary>
        public AR15HandleSightFlipper switchonoff;
        public AR15HandleSightFlipper engineswitch;
        public Vector3 knotPos;
        public Vector3 planePos;
        /// <summary>
        /// Rigidbody that each hook's long spring connects to; its position is also the point the
        /// knot is pulled toward.
        /// </summary>
        public Rigidbody plane;
        /// <summary>
        /// Edge latch for grabs on SpawnRopes. It is set when a grab is handled and cleared only
        /// after release, so one grab toggles the ropes once.
        /// </summary>
        public bool held;
        public FVRInteractiveObject SpawnRopes;
        public GameObject RopeHolder;
        public GameObject Ropes;
        public GameObject trunk;
        public FVRObject hook1;
        public FVRObject hook2;
        public FVRObject hook3;
        public FVRObject hook4;
        /// <summary>
        /// Live hook instances, found again every step by name. The ropes count as attached only
        /// while all four are non-null.
        /// </summary>
        public GameObject hookObj1;
        public GameObject hookObj2;
        public GameObject hookObj3;
        public GameObject hookObj4;
        public GameObject MainKnot;
        public string hookname1;
        public string hookname2;
        public string hookname3;
        public string hookname4;
        /// <summary>
        /// True after a grab has spawned the ropes. False shows the trunk and reels in any hooks
        /// that are present.
        /// </summary>
        public bool spawned = false;
        public LineRenderer MainRope;
        public LineRenderer rope1;
        public LineRenderer rope2;
        public LineRenderer rope3;
        public LineRenderer rope4;
        [Header("References")]
        public Rigidbody helicopterRigidbody;
        public Transform thrGeo;
        public Transform StickLeverX;
        public Transform StickLeverY;
        public Transform Rud;

        /// <summary>
        /// World position latched on entering hover. Only its y is used, as the altitude target.
        /// </summary>
        [Header("Debug")]
        public Vector3 hoverPosition;
        /// <summary>
        /// Heading in degrees from -180 to 180, latched in Start and again on entering hover. The
        /// yaw loop steers back to it.
        /// </summary>
        public float hoverHeading;
        /// <summary>
        /// Outputs of CalculateHoverControl. Collective is kept in 0..1 and the other three in
        /// -1..1.
        /// </summary>
        public float targetCollective;
        public float targetStickX;
        public float targetStickY;
        public float targetRudder;
        /// <summary>
        /// Values actually written to the levers. ApplyControls moves them toward the targets at a
        /// limited rate each step.
        /// </summary>
        private float currentCollective;
        private float currentStickX;
        private float currentStickY;
        private float currentRudder;
        /// <summary>
        /// Yaw-only rotation built from hoverHeading. Drift is turned into this frame, not the
        /// current one, so tilt commands keep the latched heading's axes.
        /// </summary>
        private Quaternion hoverYawRotation;
        public GameObject stick;
        public GameObject throttle;
        public GameObject realstick;
        public GameObject realthrottle;
        /// <summary>
        /// Countdown in seconds while the hooks are reeled in. When it reaches zero, all four hooks
        /// are destroyed and it goes back to 2.5.
        /// </summary>
        public float cddelete = 2.5f;
        /// <summary>
        /// Used in FixedUpdate; while false, FixedUpdate returns before any control work.
        /// </summary>
        [Header("Hover")]
        public bool HoverMode = false;
        public bool LockHoverPosition = false;
        /// <summary>
        /// Limit in degrees on the pitch and roll the drift hold may ask for. A local correction of
        /// 1 along an axis already asks for the full tilt.
        /// </summary>
        public float maxHoverTilt = 12f;

        [Header("Velocity Hold")]
        public float velocityHoldP = 0.75f;
        public float maxVelocityCorrection = 8f;

        [Header("Altitude PID")]
        public bool UseAltitudeHold = true;
        /// <summary>
        /// At 0.18 and 0.22, being 2 m below target while rising at 0.5 m/s gives 2 × 0.18 − 0.5 ×
        /// 0.22 = 0.25. Added to 0.413, that makes a target collective of 0.663.
        /// </summary>
        public float altitudeP = 0.18f;
        public float verticalVelocityD = 0.22f;
        /// <summary>
        /// Collective assumed to hold altitude when there is no error. GetCollectiveNormalized also
        /// returns it when thrGeo is missing.
        /// </summary>
        [Range(0f, 1f)]
        public float hoverCollective = 0.413f;
        /// <summary>
        /// Maps degrees of tilt error to stick travel. With a 10 degree error and no rotation, the
        /// command is 0.35.
        /// </summary>
        [Header("Attitude PID")]        public float attitudeP = 0.035f;
        public float angularVelocityD = 0.008f;

        /// <summary>
        /// A 20 degree heading error with no yaw rate gives 20 × 0.025 = 0.5 rudder, plus the
        /// torque compensation.
        /// </summary>
        [Header("Yaw PID")]
        public float yawHeadingP = 0.025f;
        public float yawRateP = 0.012f;

        /// <summary>
        /// Constant added to the rudder command. With no heading error and no yaw rate, the rudder
        /// sits at 0.08, which is 90 + 0.08 × 30 = 92.4 degrees.
        /// </summary>
        public float mainRotorLeftTorqueCompensation = 0.08f;

        /// <summary>
        /// Slew rates in units per second. At 8 and a 0.02 s step, collective moves at most 0.16
        /// per step.
        /// </summary>
        [Header("Control Response")]
        public float collectiveResponse = 8f;
        public float cyclicResponse = 4f;
        public float rudderResponse = 4f;

        /// <summary>
        /// Hover state from the previous step, so EnterHoverMode runs only when hover turns on.
        /// </summary>
        private bool wasHoverMode = false;
        /// <summary>
        /// Moves each of the four corners a fraction t of the way toward e, then averages them.
        /// Because this is linear, the result is the corners' centroid moved t of the way toward e.
        /// With a centroid at (0,0,0), e at (0,10,0) and t at 0.2, it returns (0,2,0).
        /// </summary>
        public static Vector3 GetQuadCenter(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 e, float t = 0.2f)
        {
            Vector3 a2 = Vector3.Lerp(a, e, t);
            Vector3 b2 = Vector3.Lerp(b, e, t);
            Vector3 c2 = Vector3.Lerp(c, e, t);
            Vector3 d2 = Vector3.Lerp(d, e, t);
            return (a2 + b2 + c2 + d2) * 0.25f;
        }
        /// <summary>
        /// Falls back to this object's Rigidbody, and disables the component if there is none. It
        /// seeds both the current and the target values from the lever poses, so the first
        /// ApplyControls does not jump.
        /// </summary>
        private void Start()
        {
            if (helicopterRigidbody == null)
            {
                helicopterRigidbody = GetComponent<Rigidbody>();
            }

            if (helicopterRigidbody == null)
            {
                Debug.LogError("HelicopterHoverControl: Rigidbody not found.");
                enabled = false;
                return;
            }


            currentCollective = GetCollectiveNormalized();
            currentStickX = GetStickXNormalized();
            currentStickY = GetStickYNormalized();
            currentRudder = GetRudderNormalized();
            targetCollective = currentCollective;
            targetStickX = currentStickX;
            targetStickY = currentStickY;
            targetRudder = currentRudder;
            hoverHeading = GetHeading();
            hoverYawRotation = Quaternion.Euler(0f, hoverHeading, 0f);
        }
        /// <summary>
        /// Order matters here. The rope drawing and joints use last step's hook references, the
        /// name search then refreshes them, grab handling acts on those fresh references, and hover
        /// control runs last and may return early.
        /// </summary>
        private void FixedUpdate()
        {
            if (spawned == true)
            {
                trunk.SetActive(false);
            }

            if (!spawned)
            {
                trunk.SetActive(true);
            }
            // If any hook is missing, every rope collapses to the holder point and the knot
            // returns to its local origin. Any hooks still present are destroyed, so a partial set
            // never survives.
            if (hookObj1 == null || hookObj2 == null || hookObj3 == null || hookObj4 == null)
            {
                RopeHolder.SetActive(false);
                MainKnot.transform.localPosition = new Vector3(0, 0, 0);
                MainRope.SetPosition(0, RopeHolder.transform.position);
                MainRope.SetPosition(1, RopeHolder.transform.position);
                rope1.SetPosition(0, RopeHolder.transform.position);
                rope1.SetPosition(1, RopeHolder.transform.position);
                rope2.SetPosition(0, RopeHolder.transform.position);
                rope2.SetPosition(1, RopeHolder.transform.position);
                rope3.SetPosition(0, RopeHolder.transform.position);
                rope3.SetPosition(1, RopeHolder.transform.position);
                rope4.SetPosition(0, RopeHolder.transform.position);
                rope4.SetPosition(1, RopeHolder.transform.position);
                if (hookObj1 != null) {Destroy(hookObj1);}
                if (hookObj2 != null) {Destroy(hookObj2);}
                if (hookObj3 != null) {Destroy(hookObj3);}
                if (hookObj4 != null) {Destroy(hookObj4);}
            }
            if (hookObj1!=null  && hookObj2!=null  && hookObj3!=null  && hookObj4!=null) 
            {
                RopeHolder.SetActive(true);
                MainRope.SetPosition(0, RopeHolder.transform.position);
                MainRope.SetPosition(1, MainKnot.transform.position);
                rope1.SetPosition(0, hookObj1.transform.position);
                rope1.SetPosition(1, MainKnot.transform.position);
                rope2.SetPosition(0, hookObj2.transform.position);
                rope2.SetPosition(1, MainKnot.transform.position);
                rope3.SetPosition(0, hookObj3.transform.position);
                rope3.SetPosition(1, MainKnot.transform.position);
                rope4.SetPosition(0, hookObj4.transform.position);
                rope4.SetPosition(1, MainKnot.transform.position);
                // Knot sits at the hooks' centroid, pulled 20 percent of the way toward the
                // airframe.
                MainKnot.transform.position = GetQuadCenter(hookObj1.transform.position, hookObj2.transform.position, hookObj3.transform.position, hookObj4.transform.position, plane.transform.position, 0.2f);

                // First spring on each hook ties it to the airframe at both objects' origins. With
                // min 0 and max 15, the rope is slack within 15 m and pulls hard (1000) beyond
                // that. The null check adds it only once.
                if (hookObj1.GetComponent<SpringJoint>() == null)
                {
                    SpringJoint joint = hookObj1.AddComponent<SpringJoint>();
                    joint.autoConfigureConnectedAnchor = false;
                    joint.spring = 1000f;
                    joint.damper = 10f;
                    joint.maxDistance = 15f;
                    joint.minDistance = 0f;
                    joint.connectedBody = plane.GetComponent<Rigidbody>();  
                    joint.connectedAnchor = Vector3.zero;
                    joint.anchor = Vector3.zero;
                }
                if (hookObj2.GetComponent<SpringJoint>() == null)
                {
                    SpringJoint joint = hookObj2.AddComponent<SpringJoint>();
                    joint.autoConfigureConnectedAnchor = false;
                    joint.spring = 1000f;
                    joint.damper = 10f;
                    joint.maxDistance = 15f;
                    joint.minDistance = 0f;
                    joint.connectedBody = plane.GetComponent<Rigidbody>();  
                    joint.connectedAnchor = Vector3.zero;
                    joint.anchor = Vector3.zero;
                }
                if (hookObj3.GetComponent<SpringJoint>() == null)
                {
                    SpringJoint joint = hookObj3.AddComponent<SpringJoint>();
                    joint.autoConfigureConnectedAnchor = false;
                    joint.spring = 1000f;
                    joint.damper = 10f;
                    joint.maxDistance = 15f;
                    joint.minDistance = 0f;
                    joint.connectedBody = plane.GetComponent<Rigidbody>();  
                    joint.connectedAnchor = Vector3.zero;
                    joint.anchor = Vector3.zero;
                }
                if (hookObj4.GetComponent<SpringJoint>() == null)
                {
                    SpringJoint joint = hookObj4.AddComponent<SpringJoint>();
                    joint.autoConfigureConnectedAnchor = false;
                    joint.spring = 1000f;
                    joint.damper = 10f;
                    joint.maxDistance = 15f;
                    joint.minDistance = 0f;
                    joint.connectedBody = plane.GetComponent<Rigidbody>();  
                    joint.connectedAnchor = Vector3.zero;
                    joint.anchor = Vector3.zero;
                }
                // Each hook then gets a second, softer spring to the next hook round. The count
                // allows for the airframe spring above, so this too runs once per hook.
                if (hookObj1.GetComponents<SpringJoint>().Length < 2)
                {
                    // The hooks form a ring, 1→2→3→4→1. Each link is slack up to 2 m and pulls
                    // with a softer spring of 100 beyond that.
                    SpringJoint joint = hookObj1.AddComponent<SpringJoint>();
                    joint.autoConfigureConnectedAnchor = false;
                    joint.spring = 100f;
                    joint.damper = 10f;
                    joint.maxDistance = 2f;
                    joint.minDistance = 0f;
                    joint.connectedBody = hookObj2.GetComponent<Rigidbody>();  
                    joint.connectedAnchor = Vector3.zero;
                    joint.anchor = Vector3.zero;
                }
                if (hookObj2.GetComponents<SpringJoint>().Length < 2)
                {
                    SpringJoint joint = hookObj2.AddComponent<SpringJoint>();
                    joint.autoConfigureConnectedAnchor = false;
                    joint.spring = 100f;
                    joint.damper = 10f;
                    joint.maxDistance = 2f;
                    joint.minDistance = 0f;
                    joint.connectedBody = hookObj3.GetComponent<Rigidbody>();  
                    joint.connectedAnchor = Vector3.zero;
                    joint.anchor = Vector3.zero;
                }
                if (hookObj3.GetComponents<SpringJoint>().Length < 2)
                {
                    SpringJoint joint = hookObj3.AddComponent<SpringJoint>();
                    joint.autoConfigureConnectedAnchor = false;
                    joint.spring = 100f;
                    joint.damper = 10f;
                    joint.maxDistance = 2f;
                    joint.minDistance = 0f;
                    joint.connectedBody = hookObj4.GetComponent<Rigidbody>();  
                    joint.connectedAnchor = Vector3.zero;
                    joint.anchor = Vector3.zero;
                }
                if (hookObj4.GetComponents<SpringJoint>().Length < 2)
                {
                    SpringJoint joint = hookObj4.AddComponent<SpringJoint>();
                    joint.autoConfigureConnectedAnchor = false;
                    joint.spring = 100f;
                    joint.damper = 10f;
                    joint.maxDistance = 2f;
                    joint.minDistance = 0f;
                    joint.connectedBody = hookObj1.GetComponent<Rigidbody>();  
                    joint.connectedAnchor = Vector3.zero;
                    joint.anchor = Vector3.zero;
                }
            }
            // If several objects share a name, the last match wins. A name with no match keeps the
            // old reference, which compares equal to null once Destroy has taken effect.
            GameObject[] playerHandObjects = GameObject.FindGameObjectsWithTag("PlayerHand");
            foreach (var obj in playerHandObjects) {if (obj.name == hookname1) {hookObj1 = obj;}}
            foreach (var obj in playerHandObjects) {if (obj.name == hookname2) {hookObj2 = obj;}}
            foreach (var obj in playerHandObjects) {if (obj.name == hookname3) {hookObj3 = obj;}}
            foreach (var obj in playerHandObjects) {if (obj.name == hookname4) {hookObj4 = obj;}}
            // Each branch breaks the grab at once. held then stops that same grab from toggling
            // again until SpawnRopes is released.
            if (SpawnRopes.m_isHeld)
            {
                if (spawned && !held)
                {
                    SpawnRopes.ForceBreakInteraction();
                    held = true;
                    // Because held is now true, the spawn branch below cannot also run on this
                    // same grab.
                    spawned = false;
                }
                if (!spawned && !held)
                {
                    // New hooks are made only when the set is incomplete, and they are placed at
                    // the holder. The name search picks them up on the next step; spawned becomes
                    // true either way.
                    if (hookObj1 == null || hookObj2 == null || hookObj3 == null || hookObj4 == null)
                    {
                        Instantiate(hook1.GetGameObject(), RopeHolder.transform.position, RopeHolder.transform.rotation);
                        Instantiate(hook2.GetGameObject(), RopeHolder.transform.position, RopeHolder.transform.rotation);
                        Instantiate(hook3.GetGameObject(), RopeHolder.transform.position, RopeHolder.transform.rotation);
                        Instantiate(hook4.GetGameObject(), RopeHolder.transform.position, RopeHolder.transform.rotation);
                    }
                    SpawnRopes.ForceBreakInteraction();
                    held = true;
                    spawned = true;
                }
            }
            // Reel-in runs only while not spawned, with all four hooks present and none of them
            // holding a FixedJoint. The hooks go kinematic and lerp toward the holder at 2.5 per
            // second; in a 0.02 s step each covers 5 percent of its remaining distance.
            if (!spawned)
                {
                    if (hookObj1 != null  && hookObj2 != null  && hookObj3 != null  && hookObj4 != null) {
                        if (hookObj1.GetComponent<FixedJoint>() == null && hookObj2.GetComponent<FixedJoint>() == null && hookObj3.GetComponent<FixedJoint>() == null && hookObj4.GetComponent<FixedJoint>() == null)
                        {
                            if (hookObj1.GetComponent<Rigidbody>() != null) {hookObj1.GetComponent<Rigidbody>().useGravity = false; hookObj1.GetComponent<Rigidbody>().isKinematic = true;}
                            if (hookObj2.GetComponent<Rigidbody>() != null) {hookObj2.GetComponent<Rigidbody>().useGravity = false; hookObj2.GetComponent<Rigidbody>().isKinematic = true;}
                            if (hookObj3.GetComponent<Rigidbody>() != null) {hookObj3.GetComponent<Rigidbody>().useGravity = false; hookObj3.GetComponent<Rigidbody>().isKinematic = true;}
                            if (hookObj4.GetComponent<Rigidbody>() != null) {hookObj4.GetComponent<Rigidbody>().useGravity = false; hookObj4.GetComponent<Rigidbody>().isKinematic = true;}
                            hookObj1.transform.position = Vector3.Lerp(hookObj1.transform.position, RopeHolder.transform.position, Time.deltaTime * 2.5f);
                            hookObj2.transform.position = Vector3.Lerp(hookObj2.transform.position, RopeHolder.transform.position, Time.deltaTime * 2.5f);
                            hookObj3.transform.position = Vector3.Lerp(hookObj3.transform.position, RopeHolder.transform.position, Time.deltaTime * 2.5f);
                            hookObj4.transform.position = Vector3.Lerp(hookObj4.transform.position, RopeHolder.transform.position, Time.deltaTime * 2.5f);
                            // Any grab on SpawnRopes is broken on every step of the countdown.
                            // After about 2.5 s, all four hooks are destroyed.
                            if (cddelete > 0f)
                            {
                                SpawnRopes.ForceBreakInteraction();
                                cddelete -= Time.deltaTime;
                            }
                            if (cddelete <= 0f)
                            {
                                Destroy(hookObj1);
                                Destroy(hookObj2);
                                Destroy(hookObj3);
                                Destroy(hookObj4);
                                cddelete = 2.5f;
                            }

                        }
                    }
                }
            if (!SpawnRopes.m_isHeld)
            {
                // Releasing SpawnRopes re-arms the grab latch.
                held = false;
                if (spawned && hookObj1 != null  && hookObj2 != null  && hookObj3 != null  && hookObj4 != null)
                {
                    // While the ropes are out, hooks that are not being held fall and collide
                    // normally, so they can swing on their springs; while reeling in they stay
                    // kinematic.
                    if (hookObj1.GetComponent<Rigidbody>() != null) {hookObj1.GetComponent<Rigidbody>().useGravity = true; hookObj1.GetComponent<Rigidbody>().isKinematic = false;}
                    if (hookObj2.GetComponent<Rigidbody>() != null) {hookObj2.GetComponent<Rigidbody>().useGravity = true; hookObj2.GetComponent<Rigidbody>().isKinematic = false;}
                    if (hookObj3.GetComponent<Rigidbody>() != null) {hookObj3.GetComponent<Rigidbody>().useGravity = true; hookObj3.GetComponent<Rigidbody>().isKinematic = false;}
                    if (hookObj4.GetComponent<Rigidbody>() != null) {hookObj4.GetComponent<Rigidbody>().useGravity = true; hookObj4.GetComponent<Rigidbody>().isKinematic = false;}
                }
            }
            if (engineswitch != null && switchonoff != null)
            {
                // Latches switchonoff's flag on when the engine switch is set; nothing here turns
                // it back off.
                if (engineswitch.m_isLargeAperture)
                {
                    switchonoff.m_isLargeAperture = true;
                }
            }
            if (switchonoff != null && switchonoff.m_isLargeAperture)
            {
                HoverMode = false;
            }
            // With the switch flag false, the control objects are searched for every step. Hover
            // mode is on only while none of the four named objects exists.
            if (switchonoff != null && switchonoff.m_isLargeAperture == false)
            {
                FindControlObjects();
                if (stick == null && throttle == null && realstick == null && realthrottle == null)
                {
                    HoverMode = true;
                }
                else
                {
                    HoverMode = false;
                }
            }
            // Latches position and heading only on the off-to-on edge. CalculateHoverControl below
            // then replaces the targets set in EnterHoverMode within the same step.
            if (HoverMode && !wasHoverMode)
            {
                EnterHoverMode();
            }

            if (!HoverMode)
            {
                wasHoverMode = false;
                return;
            }

            wasHoverMode = true;

            CalculateHoverControl();
            ApplyControls();
        }

        /// <summary>
        /// Clears all four references first, so an object that has left the scene stops blocking
        /// hover. If several objects share a name, the last one found wins.
        /// </summary>
        private void FindControlObjects()
        {
            stick = null;
            throttle = null;
            realstick = null;
            realthrottle = null;

            GameObject[] playerObjects = GameObject.FindGameObjectsWithTag("Player");

            foreach (GameObject obj in playerObjects)
            {
                if (obj == null) continue;

                if (obj.name == stickname)
                {
                    stick = obj;
                }

                if (obj.name == throttlename)
                {
                    throttle = obj;
                }

                if (obj.name == realstickname)
                {
                    realstick = obj;
                }

                if (obj.name == realthrottlename)
                {
                    realthrottle = obj;
                }
            }
        }
        private void EnterHoverMode()
        {
            hoverPosition = helicopterRigidbody.position;
            hoverHeading = GetHeading();
            hoverYawRotation = Quaternion.Euler(0f, hoverHeading, 0f);

            // Reads the real lever poses as starting values, so the rate-limited slew begins from
            // where the levers are.
            currentCollective = GetCollectiveNormalized();
            currentStickX = GetStickXNormalized();
            currentStickY = GetStickYNormalized();
            currentRudder = GetRudderNormalized();

            // Start gently from wherever the helicopter currently is.
            // The controls will then help keep it level at the current position.
            targetStickX = 0f;
            targetStickY = 0f;

            targetCollective = hoverCollective;
            targetRudder = 0f;

            // The logged angle is the collective times 60, the same mapping ApplyCollective uses.
            Debug.Log(
                "Hover Mode ON | Velocity Hold | Heading: " + hoverHeading +
                " | Collective: " + currentCollective +
                " | CollectiveAngle: " + (currentCollective * 60f)
            );
        }

        /// <summary>
        /// Runs three independent loops. Collective holds altitude. Pitch and roll cancel
        /// horizontal drift by tilting, with damping from the body rotation rates. Rudder holds the
        /// latched heading.
        /// </summary>
        private void CalculateHoverControl()
        {
            Vector3 velocity = helicopterRigidbody.velocity;

            // Unity gives angularVelocity in radians/sec.
            // Convert to degrees/sec for easier tuning.
            Vector3 angularVelocityDegrees = helicopterRigidbody.angularVelocity * Mathf.Rad2Deg;

            /* =====================================================
             * ALTITUDE HOLD
             * ===================================================== */

            if (UseAltitudeHold)
            {
                // Positive when below the latched altitude. Subtracting the vertical velocity term
                // damps the climb as it nears the target.
                float heightError = hoverPosition.y - helicopterRigidbody.position.y;
                float verticalVelocity = velocity.y;

                float altitudeCorrection =
                    heightError * altitudeP -
                    verticalVelocity * verticalVelocityD;

                targetCollective = hoverCollective + altitudeCorrection;
                targetCollective = Mathf.Clamp01(targetCollective);
            }
            else
            {
                targetCollective = hoverCollective;
            }

            /* =====================================================
             * VELOCITY HOLD
             *
             * This is the main anti-drift feature.
             * If the helicopter is not moving, this has zero effect.
             * If it starts drifting, this creates opposite velocity.
             * ===================================================== */

            Vector3 horizontalVelocity = velocity;
            // Only horizontal drift is cancelled here; vertical motion belongs to the altitude
            // loop.
            horizontalVelocity.y = 0f;

            Vector3 desiredVelocityCorrection =
                -horizontalVelocity * velocityHoldP;

            // Caps the length of the whole vector, not each axis, so a diagonal drift keeps its
            // direction.
            desiredVelocityCorrection =
                Vector3.ClampMagnitude(
                    desiredVelocityCorrection,
                    maxVelocityCorrection
                );

            // Convert world-space correction into helicopter-local space.
            Vector3 localVelocityCorrection =
                Quaternion.Inverse(hoverYawRotation) * desiredVelocityCorrection;

            // Convert desired movement into desired tilt.
            // If helicopter is moving forward instead of backward,
            // it needs to pitch backward slightly, and vice versa.
            // A positive X angle tilts the nose down, so pitch keeps the correction's sign.
            float desiredPitch =
                localVelocityCorrection.z * maxHoverTilt;

            // Roll takes the opposite sign of the lateral correction, unlike pitch.
            float desiredRoll =
                -localVelocityCorrection.x * maxHoverTilt;

            desiredPitch =
                Mathf.Clamp(
                    desiredPitch,
                    -maxHoverTilt,
                    maxHoverTilt
                );

            desiredRoll =
                Mathf.Clamp(
                    desiredRoll,
                    -maxHoverTilt,
                    maxHoverTilt
                );

            // World Euler angles are folded to -180..180, so a slight nose-down reads as -5
            // instead of 355.
            Vector3 currentEuler = transform.eulerAngles;

            float currentPitch = NormalizeAngle(currentEuler.x);
            float currentRoll = NormalizeAngle(currentEuler.z);

            // Rotation rates in the body axes, in degrees per second, used for damping.
            Vector3 localAngularVelocity =
                transform.InverseTransformDirection(angularVelocityDegrees);

            /* =====================================================
             * ATTITUDE PID
             * ===================================================== */

            float pitchError = desiredPitch - currentPitch;
            float pitchRate = localAngularVelocity.x;

            float pitchPID =
                pitchError * attitudeP -
                pitchRate * angularVelocityD;

            // Example: a desired pitch of 0, a current pitch of 10 and a rate of 0 give −0.35.
            targetStickX = Mathf.Clamp(pitchPID, -1f, 1f);

            float rollError = desiredRoll - currentRoll;
            float rollRate = localAngularVelocity.z;

            float rollPID =
                rollError * attitudeP -
                rollRate * angularVelocityD;

            // Roll output is negated before it becomes StickY.
            targetStickY = Mathf.Clamp(-rollPID, -1f, 1f);

            /* =====================================================
             * YAW PID
             * ===================================================== */

            float currentHeading = GetHeading();
            // DeltaAngle gives the shortest signed turn. From 170 toward −170 it gives +20, not
            // −340.
            float headingError = Mathf.DeltaAngle(currentHeading, hoverHeading);
            float yawRate = localAngularVelocity.y;

            float yawPID =
                headingError * yawHeadingP -
                yawRate * yawRateP +
                mainRotorLeftTorqueCompensation;

            targetRudder = Mathf.Clamp(yawPID, -1f, 1f);
        }

        /// <summary>
        /// MoveTowards changes each value by at most its response times the fixed step, and never
        /// overshoots the target.
        /// </summary>
        private void ApplyControls()
        {
            currentCollective = Mathf.MoveTowards(
                currentCollective,
                targetCollective,
                collectiveResponse * Time.fixedDeltaTime
            );

            currentStickX = Mathf.MoveTowards(
                currentStickX,
                targetStickX,
                cyclicResponse * Time.fixedDeltaTime
            );

            currentStickY = Mathf.MoveTowards(
                currentStickY,
                targetStickY,
                cyclicResponse * Time.fixedDeltaTime
            );

            currentRudder = Mathf.MoveTowards(
                currentRudder,
                targetRudder,
                rudderResponse * Time.fixedDeltaTime
            );

            ApplyCollective(currentCollective);
            ApplyStickX(currentStickX);
            ApplyStickY(currentStickY);
            ApplyRudder(currentRudder);
        }

        /// <summary>
        /// Maps 0..1 to 0..60 degrees on z and keeps the other two axes; 0.5 gives 30 degrees.
        /// </summary>
        private void ApplyCollective(float value)
        {
            if (thrGeo == null) return;

            value = Mathf.Clamp01(value);

            float angle = value * 60f;

            Vector3 localEuler = thrGeo.localEulerAngles;
            localEuler.z = angle;

            thrGeo.localEulerAngles = localEuler;
        }

        /// <summary>
        /// Maps −1..1 to 0..30 degrees plus defaultAngleX on x; 0 gives 15 plus the offset.
        /// </summary>
        private void ApplyStickX(float value)
        {
            if (StickLeverX == null) return;

            value = Mathf.Clamp(value, -1f, 1f);

            float angle = 15f + value * 15f;

            Vector3 localEuler = StickLeverX.localEulerAngles;
            localEuler.x = angle + defaultAngleX;

            StickLeverX.localEulerAngles = localEuler;
        }

        /// <summary>
        /// Same mapping as ApplyStickX, but on y and with no offset.
        /// </summary>
        private void ApplyStickY(float value)
        {
            if (StickLeverY == null) return;

            value = Mathf.Clamp(value, -1f, 1f);

            float angle = 15f + value * 15f;

            Vector3 localEuler = StickLeverY.localEulerAngles;
            localEuler.y = angle;

            StickLeverY.localEulerAngles = localEuler;
        }

        /// <summary>
        /// Maps −1..1 to 60..120 degrees on y, centred on 90; 0.5 gives 105.
        /// </summary>
        private void ApplyRudder(float value)
        {
            if (Rud == null) return;

            value = Mathf.Clamp(value, -1f, 1f);

            float angle = 90f + value * 30f;

            Vector3 localEuler = Rud.localEulerAngles;
            localEuler.y = angle;

            Rud.localEulerAngles = localEuler;
        }

        /// <summary>
        /// Inverse of ApplyCollective, so 30 degrees reads as 0.5.
        /// </summary>
        private float GetCollectiveNormalized()
        {
            if (thrGeo == null) return hoverCollective;

            float angle = NormalizeAngle(thrGeo.localEulerAngles.z);

            // A lever resting slightly below zero reads as 0, the bottom of ApplyCollective's
            // range, so −10 does not read as full collective.
            if (angle < 0f)
            {
                angle = 0f;
            }

            return Mathf.Clamp01(angle / 60f);
        }

        private float GetStickXNormalized()
        {
            if (StickLeverX == null) return 0f;

            float angle = NormalizeAngle(StickLeverX.localEulerAngles.x);

            // This is the inverse of ApplyStickX. 15 degrees plus the offset reads as 0, and 30
            // degrees plus the offset reads as 1.
            return Mathf.Clamp((angle - defaultAngleX - 15f) / 15f, -1f, 1f);
        }

        private float GetStickYNormalized()
        {
            if (StickLeverY == null) return 0f;

            // Inverse of ApplyStickY. 0 degrees reads as −1, and 30 degrees reads as 1.
            float angle = NormalizeAngle(StickLeverY.localEulerAngles.y);

            return Mathf.Clamp((angle - 15f) / 15f, -1f, 1f);
        }

        private float GetRudderNormalized()
        {
            if (Rud == null) return 0f;

            // Inverse of ApplyRudder. 120 degrees reads as 1, and 60 degrees reads as −1.
            float angle = NormalizeAngle(Rud.localEulerAngles.y);

            return Mathf.Clamp((angle - 90f) / 30f, -1f, 1f);
        }

        /// <summary>
        /// World yaw folded into −180..180, the same range as hoverHeading.
        /// </summary>
        private float GetHeading()
        {
            return NormalizeAngle(transform.eulerAngles.y);
        }

        /// <summary>
        /// Folds by whole turns into −180..180. 350 becomes −10, while 180 and −180 stay as they
        /// are.
        /// </summary>
        private float NormalizeAngle(float angle)
        {
            while (angle > 180f)
            {
                angle -= 360f;
            }

            while (angle < -180f)
            {
                angle += 360f;
            }

            return angle;
        }
    }

   
}
