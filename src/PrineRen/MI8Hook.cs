/*
 * Lets a held hook grab onto whatever rigidbody it touches and let go again, using the hand's
 * trigger as the control. While the object is held and the trigger is past 0.75, a collision fixes
 * a FixedJoint to the touched body and ends the hand's grab. FixedUpdate then eases drag up and
 * turns off the physic object while joined, or reverses both when free. TriggerHeld latches each
 * trigger press so that one press either attaches or detaches.
 */
using UnityEngine;
using FistVR;

namespace PrineRen
{
    public class MI8Hook : MonoBehaviour
    {
        public Rigidbody rig;
        public GameObject physic;
        public FVRPhysicalObject grab;
        private void OnCollisionStay(Collision other)
        {
            if (grab.m_isHeld)
            {
                if (grab.m_hand.Input.TriggerFloat > 0.75f)
                {
                    // The latch and the null check stop a press that is still held from making a
                    // second joint.
                    if (!TriggerHeld && FJ == null)
                    {
                        if (other.gameObject.GetComponent<Rigidbody>() != null)
                        {
                            FJ = gameObject.AddComponent<FixedJoint>();
                            FJ.connectedBody = other.gameObject.GetComponent<Rigidbody>();
                            grab.ForceBreakInteraction();
                            TriggerHeld = true;
                        }
                        // Falls back to the nearest Rigidbody up the parent chain when the touched
                        // collider has none of its own.
                        if (other.gameObject.GetComponent<Rigidbody>() == null)
                        {
                            if (other.gameObject.GetComponentInParent<Rigidbody>() != null)
                            {
                                FJ = gameObject.AddComponent<FixedJoint>();
                                FJ.connectedBody = other.gameObject.GetComponentInParent<Rigidbody>();
                                grab.ForceBreakInteraction();
                                TriggerHeld = true;
                            }
                        }
                    }
                }
            }
        }
        public FixedJoint FJ;
        public bool TriggerHeld;
        public GameObject Hook;
        void Start()
        {
        }
        void FixedUpdate()
        {
            if (FJ != null)
            {
                // Eases by deltaTime of the gap per step, so at 0.02 s a drag of 0 moves to 0.02.
                rig.drag = Mathf.Lerp(rig.drag, 1f, Time.deltaTime);
                physic.SetActive(false);
            }
            if (FJ == null)
            {
                rig.drag = Mathf.Lerp(rig.drag, 0f, Time.deltaTime);
                physic.SetActive(true);
            }
            if (grab.m_isHeld)
            {
                if (grab.m_hand.Input.TriggerFloat <= 0.75f)
                {
                    Hook.transform.localEulerAngles = Vector3.Lerp(Hook.transform.localEulerAngles, new Vector3(0, 0, 0), Time.deltaTime * 5f);
                    TriggerHeld = false;
                }
                if (grab.m_hand.Input.TriggerFloat > 0.75f)
                {
                    Hook.transform.localEulerAngles = Vector3.Lerp(Hook.transform.localEulerAngles, new Vector3(0, 45, 0), Time.deltaTime * 5f);
                    // Only a fresh press detaches; a press that just attached keeps TriggerHeld
                    // true until the trigger drops to 0.75 or below.
                    if (!TriggerHeld)
                    {
                        if (FJ != null)
                        {
                            Destroy(FJ);
                            TriggerHeld = true;
                        }

                    }
                }
            }
            // Clearing the latch when not held makes the first press after the next grab count as
            // fresh.
            if (grab.m_isHeld == false)
            {
                Hook.transform.localEulerAngles = Vector3.Lerp(Hook.transform.localEulerAngles, new Vector3(0, 0, 0), Time.deltaTime * 5f);
                TriggerHeld = false;
            }
        }
    }
}
