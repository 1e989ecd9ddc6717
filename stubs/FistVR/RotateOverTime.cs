// Stand-in for the game's global RotateOverTime: turns its transform about its own axes by
// angularVelocity degrees per second.
using UnityEngine;

public class RotateOverTime : MonoBehaviour
{
    public Vector3 angularVelocity;

    private void Update()
    {
        transform.Rotate(angularVelocity * Time.deltaTime);
    }
}
