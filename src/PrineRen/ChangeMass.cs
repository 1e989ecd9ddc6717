/*
 * Sets rb.mass to masstarg once the cd countdown, decremented each physics step, reaches zero,
 * then reassigns it every step.
 */
using FistVR;
using UnityEngine;
using UnityEngine.UI;
namespace PrineRen
{
	public class ChangeMass : MonoBehaviour
	{
		private void Start()
		{
		}

		private void FixedUpdate()
		{
			if (cd > 0f)
			{
				cd -= Time.deltaTime;
			}
			else if (cd<= 0f)
            {
				cd = 0f;
				rb.mass = masstarg;
			}
		}

		public Rigidbody rb;
		public float masstarg;
		public float cd;
	}
}
