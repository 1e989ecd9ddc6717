/*
 * Fires one Derringer barrel each time the trigger object tilts past 45 degrees on its local x
 * axis, and re-arms only once it is back at 45 or below, so a held trigger fires once.
 */
using FistVR;
using UnityEngine;
namespace PrineRen
{
    public class FireRopeDer : MonoBehaviour
    {
        public Derringer gun;
        public GameObject trigger;

        private bool fired = false;
        public int number = 0;

        private void FireMS()
        {
            if (!fired)
            {
                gun.FireBarrel(number);
                gun.IterateBarrel();
                number++;
                fired = true;
            }
        }

        private void DontFireMS()
        {
            if (fired)
            {
                fired = false;
            }
        }

        // Update is called once per frame
        void Update()
        {


            if (trigger.transform.localEulerAngles.x > 45f)
            {
                FireMS();
            }

            if (trigger.transform.localEulerAngles.x <= 45f)
            {
                DontFireMS();

            }
            // number counts barrels 0 to 23, wrapping to 0 after the 24th shot.
            if (number > 23)
            {
                number = 0;
            }

        }
    }
}
