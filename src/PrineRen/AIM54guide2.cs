using FistVR;
using UnityEngine;

namespace PrineRen
{
    /// <summary>
    /// The radar's target, on the object named "F14DRadar"; AIM54Missile reads it every frame.
    /// </summary>
    public class AIM54guide2 : MonoBehaviour
    {
        public SosigLink sosigLink;
        public GameObject enemy1;
    }
}
