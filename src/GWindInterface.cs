using UnityEngine;

/*
interface that specifies method of getting wind speed at some location
*/
public interface GWindInterface
{
    /// <summary>
    /// Returns the wind vector acting at the given world position.
    /// </summary>
    Vector3 windAtImplementation(Vector3 position);
}
