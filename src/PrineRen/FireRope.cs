using FistVR;
using UnityEngine;

namespace PrineRen
{
    public class FireRope : MonoBehaviour
    {
        public ClosedBoltWeapon gun;
        public GameObject trigger;

        // Start is called before the first frame update
        void Start()
        {
        
        }

        // Update is called once per frame
        void Update()
        {
            // While the rope handle sits at 0.1 or more along local z, Fire is called every frame.
            if(trigger.transform.localPosition.z >= 0.1f) 
            {
                gun.Fire();
            }
        }
    }
}
