/*
 * Switches the hinge limits of thr between two ranges based on Switch's x angle.
 */
using UnityEngine;

namespace PrineRen
{
    public class RudderControlAndVortex : MonoBehaviour
    {
        public HingeJoint thr;
        public GameObject Switch;
        // Start is called before the first frame update
        public void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
           

            if (Switch.transform.localEulerAngles.x > 45)
            {
                // JointLimits is a struct, so it is copied, edited and assigned back for the
                // change to apply. Above 45°, thr moves in 0..44; below 45°, in -6..-2; at exactly
                // 45 the limits stay as they were.
                JointLimits jointLimits = thr.limits;

                jointLimits.min = 0;
                jointLimits.max = 44;

                thr.limits = jointLimits;
            }
            if(Switch.transform.localEulerAngles.x < 45)
            {
                JointLimits jointLimits = thr.limits;

                jointLimits.min = -6;
                jointLimits.max = -2;

                thr.limits = jointLimits;
            }
            
        }
    }
}
