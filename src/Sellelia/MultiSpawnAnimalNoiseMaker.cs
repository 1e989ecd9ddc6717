/*
 * Extends AnimalNoiseMaker so a primed hit on a near-level static surface also spawns every object
 * in MoreSpawnOnHitObjects at the contact point, facing the player's horizontal view, before the
 * base class handles the collision.
 */
using FistVR;
using UnityEngine;

namespace Sellelia
{
    public class MultiSpawnAnimalNoiseMaker : AnimalNoiseMaker
    {
        public FVRObject[] MoreSpawnOnHitObjects;

        [Tooltip("If used needs to be the same amount as the additional objects. Relative to object center.")]
        public Transform[] AdditionalSpawnPositions;
        
        public override void OnCollisionEnter(Collision col)
        {
            // Rejects hits on rigidbodies and on surfaces tilted more than 15 degrees from up.
            if (!SpawnOnHit || !m_isPrimed || m_hasSpawned || col.collider.attachedRigidbody != null || Vector3.Angle(col.contacts[0].normal, Vector3.up) > 15.0)
                return;
            Vector3 point = col.contacts[0].point;
            Vector3 forward = GM.CurrentPlayerBody.Head.forward;
            forward.y = 0.0f;
            forward.Normalize();
            for (int index = 0; index < MoreSpawnOnHitObjects.Length; ++index)
            {
                FVRObject moreSpawnOnHitObject = MoreSpawnOnHitObjects[index];
                Vector3 position = point;
                if(AdditionalSpawnPositions.Length > 0)
                    position = point + AdditionalSpawnPositions[index].position - transform.position;
                Instantiate(moreSpawnOnHitObject.GetGameObject(), position, Quaternion.LookRotation(forward, Vector3.up));
            }

            base.OnCollisionEnter(col);
        }
    }
}
