using UnityEngine;
namespace PrineRen
{
	/// <summary>
	/// The gauge parts whose angles MIG29Utils reads: the airspeed needle (Y angle) and the gear
	/// (X angle).
	/// </summary>
	public class AutoGear : MonoBehaviour
	{
		public GameObject airspeed;
		public GameObject gear;
	}
}
