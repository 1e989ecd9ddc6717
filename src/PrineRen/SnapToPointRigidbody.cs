/*
 * Pulls a rigidbody onto snapTo over half of snapTime, then pins it there as kinematic each
 * physics step; the object destroys itself once snapTo is gone.
 */
using UnityEngine;

namespace PrineRen {
public class SnapToPointRigidbody: MonoBehaviour
{
    public Transform snapTo;
    [System.NonSerialized]
    Rigidbody body;
    [System.NonSerialized]
    float dropTimer;
    public float snapTime = 2;

    public void Start()
    {
        body = GetComponent<Rigidbody>();
    }

    public void FixedUpdate()
    {
        if (snapTo == null)
        {
            Destroy(this.gameObject);
            return;
        }
        // dropTimer reaches 1 after half of snapTime, e.g. 1 s when snapTime is 2.
        dropTimer += Time.deltaTime/(snapTime/2);
        body.isKinematic = dropTimer > 1;
        if (dropTimer > 1)
        {
            transform.position = snapTo.position;
            transform.rotation = snapTo.rotation;
        }
        else
        {
            // Tension grows from 1 to 35 as dropTimer goes from 0 to 1, strengthening the pull
            // toward the end while velocity is damped and a force opposite gravity is added.
            float tension = Mathf.Pow(35, dropTimer);
            body.velocity = Vector3.Lerp(body.velocity, Vector3.zero, Time.fixedDeltaTime * 4);
            if (body.useGravity)
            {
                body.AddForce(-Physics.gravity);
            }
            transform.position = Vector3.Lerp(transform.position, snapTo.position, Time.fixedDeltaTime * tension * 3);
            transform.rotation = Quaternion.Slerp(transform.rotation, snapTo.rotation, Time.fixedDeltaTime * tension * 2);
        }
    }
}
}
