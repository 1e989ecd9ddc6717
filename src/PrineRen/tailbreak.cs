using UnityEngine;
namespace PrineRen
{
	/// <summary>
	/// Set by damagetail once the tail has taken enough damage; coldstart2 reads it to wind the
	/// rotor down.
	/// </summary>
	public class tailbreak : MonoBehaviour
	{
		public bool crashed = false;
	}
}
