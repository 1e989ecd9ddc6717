/*
 * Fires the cannon when a hand slaps it. Each physics step it reads both hands' world velocities,
 * and a qualifying slap plays a sound and, with a live round chambered, fires and kicks the main
 * rigidbody. Slamed then latches while assistGeo slides forward, and it clears near forwardValue
 * so assistGeo eases back. Update destroys the object once gun is gone, and turns vMount by the
 * vertical wheel's spin within 15 to 30 degrees.
 */
using UnityEngine;
using FistVR;
namespace PrineRen
{
    public class PAKCannon : MonoBehaviour
    {
        public GameObject trigger;
        public ClosedBoltWeapon gun; //closedBoltWeapon to be PAKCannon
        public Rigidbody main;
        public Rigidbody vWheel;
        public GameObject vMount;
        public HingeJoint jointV;
        public float speedV = 0.1f;
        public float slapRange = 0.1f; //The range to PAK-40 before the hand can be think of slapping
        /// <summary>
        /// Set by a slap; blocks further slaps until assistGeo has travelled to 90% of
        /// forwardValue.
        /// </summary>
        private bool Slamed = false;
        private Vector3 velLinearWorldL; //The velocity of the left hand!
        private Vector3 velLinearWorldR;//The same for the right hand!
        public Transform slapDir; //The "Receiver" slaping dirction, probable just the forward.
        public GameObject assistGeo;
        public float forwardValue;
        /// <summary>
        /// SmoothDamp velocity state kept between steps, shared by the forward and return moves.
        /// </summary>
        private float forref;
        public float speedrequired = 1f;
        public AudioEvent slap;


        private void FixedUpdate()
        {
            gun.Chamber.IsAccessible = true; //Set it here now since it will be overriden otherwise for whatever reason...
            velLinearWorldL = GM.CurrentMovementManager.Hands[0].Input.VelLinearWorld; //Get Hand Velocity L
            velLinearWorldR = GM.CurrentMovementManager.Hands[1].Input.VelLinearWorld;//Get Hand Velocity R

            // Left
            if (!Slamed && Vector3.Distance(GM.CurrentMovementManager.Hands[0].PalmTransform.position, slapDir.position) < slapRange && Vector3.Angle(velLinearWorldL, slapDir.forward) < 50 && velLinearWorldL.magnitude > speedrequired)
            {
                // Left hand counts as a slap when its palm is within slapRange of slapDir, moving
                // within 50 degrees of slapDir.forward and faster than speedrequired; the sound
                // plays even with nothing to fire.
                SM.PlayCoreSound(FVRPooledAudioType.VaultFiringSupersonic, slap, assistGeo.transform.position);
                if (gun.Chamber.IsFull && !gun.Chamber.IsSpent)
                {
                    gun.Fire();
                    // Velocity change in main's local frame, 5 up and 1 back, kicking the carriage
                    // on each shot.
                    main.AddRelativeForce(new Vector3(0, 5, -1), ForceMode.VelocityChange);
                }
                Slamed = true;
            }

            // right
            if (!Slamed && Vector3.Distance(GM.CurrentMovementManager.Hands[1].PalmTransform.position, slapDir.position) < slapRange && Vector3.Angle(velLinearWorldR, slapDir.forward) < 50 && velLinearWorldR.magnitude > speedrequired)
            {
                // The right check runs after the left one and sees Slamed, so both hands slapping
                // in one step fire only once.
                SM.PlayCoreSound(FVRPooledAudioType.VaultFiringSupersonic,slap, assistGeo.transform.position);
                if (gun.Chamber.IsFull && !gun.Chamber.IsSpent)
                {
                    gun.Fire();
                    main.AddRelativeForce(new Vector3(0, 5, -1), ForceMode.VelocityChange);
                }

                Slamed = true;
            }

            if(Slamed)
            {
                // Moves assistGeo toward forwardValue on z with a 0.05 s smooth time, zeroing x
                // and y.
                assistGeo.transform.localPosition = new Vector3(0,0,Mathf.SmoothDamp(assistGeo.transform.localPosition.z,forwardValue,ref forref,0.05f));
            }
            else if(!Slamed)
            {
                assistGeo.transform.localPosition = new Vector3(0,0, Mathf.SmoothDamp(assistGeo.transform.localPosition.z,0,ref forref,0.1f));
            }
            // With forwardValue 0.2 the latch clears once z reaches 0.18, after which assistGeo
            // returns to 0 over a 0.1 s smooth time.
            if(assistGeo.transform.localPosition.z >= forwardValue * 0.9f)
            {
                Slamed = false;
            }
        }

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            // Destroy takes effect at the end of the frame, so the rest of Update still runs.
            if (gun == null)
            {
                Destroy(this.gameObject);
            }

            //Vertical
            Vector3 angularVelocity = vWheel.transform.InverseTransformVector(vWheel.angularVelocity);
            // The mount turns only while the wheel spins at 1 rad/s or more either way about its
            // local x axis.
            if (angularVelocity.x >= 1 || angularVelocity.x <= -1)
            {
                // Out-of-range elevation is snapped to the nearest limit, 30 or 15 degrees, and
                // not turned further this frame.
                if (vMount.transform.localEulerAngles.x > 30f)
                {
                    vMount.transform.localEulerAngles = new Vector3(30, 0, 0);
                    vMount.transform.Rotate(0 * Time.deltaTime, 0, 0);
                }
                else if (vMount.transform.localEulerAngles.x < 15f)
                {
                    vMount.transform.localEulerAngles = new Vector3(15, 0, 0);
                    vMount.transform.Rotate(0 * Time.deltaTime, 0, 0);
                }
                else
                {
                    // Rate is the wheel's x spin times speedV, e.g. 2 rad/s with speedV 0.1 gives
                    // 0.2 degrees per second.
                    vMount.transform.Rotate(new Vector3(angularVelocity.x * speedV * Time.deltaTime, 0, 0));
                }
            }
        }
    }
}
