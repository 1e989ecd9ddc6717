// Stand-in for the flight kit's GLandingGear wheel, which can't run here: it keeps the brake force
// and the visible suspension that the scripts set.
using UnityEngine;

public class GLandingGear : MonoBehaviour
{
    public float brakeResidualForce;
    public GameObject visibleWheelSuspension;
}
