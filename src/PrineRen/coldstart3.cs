/*
 * Runs a cut-down form of the start sequence in coldstart2's simplified branch, without sound,
 * lights or TargRPM: Batt1, Rect1 and Gen1 lock it, a clear Engine flag plays APUStart once, and
 * ROT is smoothed towards LowCar while the clip plays. A start fails if ROT is under 0.75 of
 * LowCar when the clip ends. A failure holds EngineSwitch set and smooths ROT to 0 until cd runs
 * out.
 */
using UnityEngine;
using FistVR;
using Valve.VR.InteractionSystem;

namespace PrineRen
{
	public class coldstart3 : MonoBehaviour
	{
		public AR15HandleSightFlipper Batt1;
		public AR15HandleSightFlipper Rect1;
		public AR15HandleSightFlipper Gen1;
		public AR15HandleSightFlipper Engine;
		public AR15HandleSightFlipper EngineLever;

		public RotateOverTime ROT;
		public RotateOverTime ROTt;
		public float Yref;
		public float LowCar = 500f;
		public float Damp = 5f;
		public float cd = 50f; //initialization cooldown
		public AR15HandleSightFlipper EngineSwitch;
		public AudioSource APUStart;
		public bool APULock = true;
		public bool StartFailed = false;
		public bool isOn = false;
		public bool APUStarted = false;

		public void FixedUpdate()
		{

			if (Batt1.m_isLargeAperture) { Engine.m_isLargeAperture = true; }
			if (!Batt1.m_isLargeAperture && !Rect1.m_isLargeAperture && !Gen1.m_isLargeAperture) { APULock = false; }
			else if (Batt1.m_isLargeAperture || Rect1.m_isLargeAperture || Gen1.m_isLargeAperture) { APULock = true; }
			if (APULock) { Engine.m_isLargeAperture = true; }
			if (!Engine.m_isLargeAperture)
			{
				if (!APUStarted)
				{
					APUStart.Play();
					APUStarted = true;
				}
			}
			if (!APUStart.isPlaying && APUStarted)
			{
				Engine.m_isLargeAperture = true;
				APUStarted = false;
				isOn = false;
				if (ROT.angularVelocity.y < LowCar * 0.75f)
				{
					StartFailed = true;
				}
			}
			// Once ROT has spun up, with isOn still set from the previous step, EngineSwitch is
			// cleared outright; nothing here takes over the way TargRPM does.
			if (ROT.angularVelocity.y > LowCar * 0.75f && isOn)
			{
				EngineSwitch.m_isLargeAperture = false;
			}
			if (ROT.angularVelocity.y > LowCar * 0.75f && EngineLever.m_isLargeAperture)
			{
				StartFailed = true;
			}
			if (StartFailed)
			{
				if (cd > 0)
				{
					cd -= Time.deltaTime;
				}
				EngineSwitch.m_isLargeAperture = true;
				ROT.angularVelocity.y = Mathf.SmoothDamp(ROT.angularVelocity.y, 0, ref Yref, Damp);
				ROTt.angularVelocity.y = ROT.angularVelocity.y;
			}
			// The failure ends with the countdown, 50 s the first time and 75 s after, whatever
			// ROT's speed.
			if (cd <= 0)
			{
				StartFailed = false;
				cd = 75;
			}
			if (APUStart.isPlaying && !EngineLever.m_isLargeAperture && !Engine.m_isLargeAperture)
			{
				ROT.angularVelocity.y = Mathf.SmoothDamp(ROT.angularVelocity.y, LowCar, ref Yref, Damp);
				ROTt.angularVelocity.y = ROT.angularVelocity.y;
				isOn = true;
			}

		}


	}
}
