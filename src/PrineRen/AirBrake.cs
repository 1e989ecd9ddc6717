/*
 * Each physics step maps cockpit part angles onto the aircraft. The airbrake's tilt sets the
 * rigidbody drag, and the hook's tilt toggles HookTrig. The gear post's angle enables or disables
 * WL, WR and WM. The handbrake angle plus throttle input set brakeResidualForce on WL and WR.
 * hasTrigger picks the brake input: the held hand's trigger for graded braking drawn on HBGeo, or
 * the touchpad pushed down for full braking.
 */
using FistVR;
using UnityEngine;

namespace PrineRen
{
    public class AirBrake : MonoBehaviour
    {
        public Rigidbody rb;
        public GameObject hook;
        public GameObject airbrake;
        public GameObject gearlever;
        public Collider HookTrig;
        public GLandingGear WL;
        public GLandingGear WR;
        public GLandingGear WM;
        public GameObject handbrake;
        public GameObject gearpost;
        public FVRInteractiveObject throttle;
        /// <summary>
        /// true selects trigger-graded braking, false selects touchpad full braking.
        /// </summary>
        public bool hasTrigger = false;
        public GameObject HBGeo;
        // Start is called before the first frame update
        void Start()
        {

        }



        // Update is called once per frame
        void FixedUpdate()
        {
            if (hasTrigger)
            {
                // In trigger mode the brakes are left untouched while HBGeo is unset.
                if (HBGeo != null)
                {
                    if (throttle.IsHeld)
                    {
                        if (handbrake.transform.localEulerAngles.x > 45)
                        {
                            // Handbrake released (above 45°) with the throttle held: the trigger
                            // scales the brake linearly, so a TriggerFloat of 0.5 gives a 7.5°
                            // lever and 2500 on each of WL and WR.
                            HBGeo.transform.localEulerAngles = new Vector3(Mathf.Lerp(0, 15, throttle.m_hand.Input.TriggerFloat), 0, 0);
                            WL.brakeResidualForce = Mathf.Lerp(0, 5000, throttle.m_hand.Input.TriggerFloat);
                            WR.brakeResidualForce = Mathf.Lerp(0, 5000, throttle.m_hand.Input.TriggerFloat);
                        }
                        else if (handbrake.transform.localEulerAngles.x <= 45)
                        {
                            // Handbrake set: full force of 5000 whatever the trigger reads, with
                            // the lever geometry at rest.
                            HBGeo.transform.localEulerAngles = new Vector3(0, 0, 0);
                            WL.brakeResidualForce = 5000;
                            WR.brakeResidualForce = 5000;
                        }

                    }
                    else if (!throttle.IsHeld)
                    {
                        if (handbrake.transform.localEulerAngles.x > 45)
                        {
                            // Letting go of the throttle drops graded braking to 0 unless the
                            // handbrake holds it at 5000.
                            HBGeo.transform.localEulerAngles = new Vector3(0, 0, 0);
                            WL.brakeResidualForce = 0;
                            WR.brakeResidualForce = 0;
                        }
                        else if (handbrake.transform.localEulerAngles.x <= 45)
                        {
                            HBGeo.transform.localEulerAngles = new Vector3(0, 0, 0);
                            WL.brakeResidualForce = 5000;
                            WR.brakeResidualForce = 5000;
                        }

                    }
                }
            }
            // Drag is linear in the airbrake's x angle, read in the 0–360 range: 40° gives 0.03.
            rb.drag = 0.00075f * airbrake.transform.localEulerAngles.x;
            if (!hasTrigger)
            {
                if (throttle.IsHeld)
                {
                    // This if has no braces, so it governs only the if/else-if pair below; the
                    // next if runs whenever the throttle is held.
                    if (throttle.m_hand.Input.TouchpadAxes.y > -0.5f)
                        if (handbrake.transform.localEulerAngles.x > 45)
                        {
                            WL.brakeResidualForce = 0;
                            WR.brakeResidualForce = 0;
                        }
                        else if (handbrake.transform.localEulerAngles.x <= 45)
                        {
                            WL.brakeResidualForce = 5000;
                            WR.brakeResidualForce = 5000;
                        }
                    // Runs after the pair above and overrides it: touchpad pushed down to -0.5 or
                    // beyond, or the handbrake set, gives full braking.
                    if (throttle.m_hand.Input.TouchpadAxes.y <= -0.5f || handbrake.transform.localEulerAngles.x <= 45)
                    {
                        WL.brakeResidualForce = 5000;
                        WR.brakeResidualForce = 5000;
                    }
                }
                else if (!throttle.IsHeld)
                {
                    if (handbrake.transform.localEulerAngles.x > 45)
                    {
                        WL.brakeResidualForce = 0;
                        WR.brakeResidualForce = 0;
                    }
                    else if (handbrake.transform.localEulerAngles.x <= 45)
                    {
                        WL.brakeResidualForce = 5000;
                        WR.brakeResidualForce = 5000;
                    }
                }
            }
            // The hook trigger collider is enabled only once the hook has swung 25° or more.
            if (hook.transform.localEulerAngles.x < 25)
            {
                HookTrig.enabled = false;
            }
            if (hook.transform.localEulerAngles.x >= 25)
            {
                HookTrig.enabled = true;
            }
            // Above 40°, WL, WR and WM are disabled and their visibleWheelSuspension objects reset
            // to local zero; below 40° they are re-enabled. At exactly 40 nothing changes.
            if (gearpost.transform.localEulerAngles.y > 40)
            {
                WL.enabled = false;
                WR.enabled = false;
                WM.enabled = false;
                WL.visibleWheelSuspension.gameObject.transform.localPosition = new Vector3(0, 0, 0);
                WR.visibleWheelSuspension.gameObject.transform.localPosition = new Vector3(0, 0, 0);
                WM.visibleWheelSuspension.gameObject.transform.localPosition = new Vector3(0, 0, 0);
            }
            else if (gearpost.transform.localEulerAngles.y < 40)
            {
                WL.enabled = true;
                WR.enabled = true;
                WM.enabled = true;
            }
        }
    }
}
