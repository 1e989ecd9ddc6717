/*
 * Resets both player hands' local scale to one on every physics step while a movement manager
 * exists.
 */
using FistVR;
using UnityEngine;
namespace PrineRen
{
	public class ControllerScaleLock : MonoBehaviour
	{
		private void FixedUpdate()
		{
			if (GM.CurrentMovementManager != null)
			{
				GM.CurrentMovementManager.LeftHand.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
				GM.CurrentMovementManager.RightHand.gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
			}
		}

	}
}
