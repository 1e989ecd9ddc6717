/*
 * Adds up the blunt damage of projectile hits and sets tb.crashed once the total reaches a
 * threshold drawn at Start between MinDamageRequired and MaxDamageRequired.
 */
using UnityEngine;
using FistVR;
using System;
using Valve.VR.InteractionSystem;

namespace PrineRen
{
	public class damagetail : MonoBehaviour, IFVRDamageable
	{
		public tailbreak tb;

		private float _damageRequired;
		private float _damageReceived;
		
		public float MinDamageRequired = 5000f;
		
		public float MaxDamageRequired = 10000f;
		

		private void Start()
		{
			_damageRequired = UnityEngine.Random.Range(MinDamageRequired, MaxDamageRequired);
		}

		public void Damage(FistVR.Damage dam)
		{
			if (dam.Class == FistVR.Damage.DamageClass.Projectile)
			{
				// Only the blunt part counts; other classes add nothing.
				_damageReceived += dam.Dam_Blunt;
				if (_damageReceived >= _damageRequired)
				{
					tb.crashed = true;
				}
				
			}
		}

		private void FixedUpdate()
        {

		}
	}
}
