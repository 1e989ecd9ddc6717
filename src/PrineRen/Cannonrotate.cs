/*
 * Turns a gun mount from two handwheels: each frame the wheels' angular velocity, taken in their
 * own local axes, drives vMount's elevation (local x) and hMount's traverse (local y). Elevation
 * is kept between 0 and 90 degrees, and at 85 or more traverse stops and the horizontal hinge's
 * spring is engaged. podTrigger's angle switches the vertical hinge's spring.
 */
using UnityEngine;

namespace PrineRen
{
    public class Cannonrotate : MonoBehaviour
    {
        public Rigidbody hWheel;
        public Rigidbody vWheel;
        public GameObject hMount;
        public GameObject vMount;
        public GameObject RotLock;
        public HingeJoint jointH;
        public HingeJoint jointV;
        public float speedV = 0.1f;
        public float speedH = 0.1f;

        public GameObject podTrigger;
        // Use this for initialization
        void Start()
        {
        
        }

        // Update is called once per frame
        void Update()
        {
            // angularVelocity is in radians per second; converting it into the wheel's local frame
            // makes the spin read on x for vWheel and on z for hWheel however the wheel is
            // oriented.
            Vector3 localVelV = vWheel.transform.InverseTransformVector(vWheel.angularVelocity);
            Vector3 localVelH = hWheel.transform.InverseTransformVector(hWheel.angularVelocity);



            if (podTrigger.transform.localEulerAngles.y < 45)
            {
                jointV.useSpring = true;
            }
            else if (podTrigger.transform.localEulerAngles.y >= 45)
            {
                jointV.useSpring = false;
            }
            ////絶対値が１以上のときに速度計算及び回転を適応する。
            

            //縦のモーター操作
            // Euler x reads a tilt just below zero as about 359, so elevation is read signed
            // (DeltaAngle from 0) wherever it is compared.
            if (localVelV.x >= 1 || localVelV.x <= -1)
            {
                // When elevation exceeds 90 it is snapped to 90; the < 0 test below then fails, so
                // the else still applies this frame's rotation.
                if (Mathf.DeltaAngle(0, vMount.transform.localEulerAngles.x) > 90)
                {
                    vMount.transform.localEulerAngles = new Vector3(90, 0, 0);
                    vMount.transform.Rotate(-(0 * Time.deltaTime), 0,0);
                }if(Mathf.DeltaAngle(0, vMount.transform.localEulerAngles.x) < 0)
                {
                    vMount.transform.localEulerAngles = new Vector3(0,0,0);
                    vMount.transform.Rotate(-(0 * Time.deltaTime), 0,0);
                }
                else
                {
                    // Example: a spin of 10 at speedV 0.1 and deltaTime 0.02 turns 0.02° per
                    // frame; spins under 1 in magnitude are ignored.
                    vMount.transform.Rotate(new Vector3(localVelV.x * speedV * Time.deltaTime, 0f, 0f));

                }


            }

            // At 85° or more traverse input is not applied and the horizontal spring is engaged.
            if (Mathf.DeltaAngle(0, vMount.transform.localEulerAngles.x) >= 85)
            {
                hMount.transform.Rotate(0, 0, 0);
                jointH.useSpring = true;
                if (hMount.transform.localRotation.x > 1)
                {
                    RotLock.SetActive(false);
                }
                else if (hMount.transform.localRotation.x < -1)
                {
                    RotLock.SetActive(false);
                }
                else
                {
                    RotLock.SetActive(true);
                }

            }
            if (Mathf.DeltaAngle(0, vMount.transform.localEulerAngles.x) < 85)
            {
                jointH.useSpring = false;
                RotLock.SetActive(false);

                ////横のモーター操作
                if (localVelH.z >= 1 || localVelH.z <= -1)
                {
                    // Same dead zone as elevation: spins under 1 in magnitude leave the traverse
                    // alone.
                    hMount.transform.Rotate(new Vector3(0, localVelH.z * speedH * Time.deltaTime, 0f));
                }
            }
        }
    }
}
