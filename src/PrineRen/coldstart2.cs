/*
 * Runs a start-up sequence for a spinning rotor from parts whose m_isLargeAperture flags it reads
 * and writes. In FixedUpdate an optional cheat part first clears flags in order, engine sound
 * follows ROT's speed, and one of two branches chosen by IsSimplified locks the start while any
 * watched flag is set, plays a start clip that spins ROT up to LowCar, hands over to a climbing
 * TargRPM, or winds ROT down after a failure or a tail crash. Update caps TargRPM and copies ROT's
 * speed to the console plates; Start and the full branch set seven materials' emission from the
 * battery flags.
 */
using UnityEngine;
using FistVR;
using Valve.VR.InteractionSystem;

namespace PrineRen
{
	/// <summary>
	/// Apart from cheat, every reference a branch reads is used without a null check, so the ones
	/// the branch chosen by IsSimplified reads must be assigned.
	/// </summary>
	public class coldstart2 : MonoBehaviour
	{
		//warn
		public GameObject warnaudio;
		/// <summary>
		/// Shown while both battery flags are clear; warnaudio is instead turned on by a set pump
		/// cover and turned off only when the lock clears.
		/// </summary>
		public GameObject warnaudiobase;
		/// <summary>
		/// Emission of these seven is set in Start and in the full branch only, and it reaches
		/// every renderer sharing each Material.
		/// </summary>
		public Material M1;
		public Material M2;
		public Material M3;
		public Material M4;
		public Material M5;
		public Material M6;
		public Material M7;
		public tailbreak tb;
		
		/// <summary>
		/// Optional; while its flag is false, FixedUpdate clears the other flags in order, then
		/// sets this flag to stop.
		/// </summary>
		public AR15HandleSightFlipper cheat;
		public AR15HandleSightFlipper Batt1;
		public AR15HandleSightFlipper Batt2;
		public AR15HandleSightFlipper Rect1;
		public AR15HandleSightFlipper Rect2;
		public AR15HandleSightFlipper Rect3;
		public AR15HandleSightFlipper Gen1;
		public AR15HandleSightFlipper Gen2;

		/// <summary>
		/// Six groups of nine; in the full branch each group is kept clear while its ButtLev flag,
		/// declared below, is clear.
		/// </summary>
		public AR15HandleSightFlipper Butt01;
		public AR15HandleSightFlipper Butt02;
		public AR15HandleSightFlipper Butt03;
		public AR15HandleSightFlipper Butt04;
		public AR15HandleSightFlipper Butt05;
		public AR15HandleSightFlipper Butt06;
		public AR15HandleSightFlipper Butt07;
		public AR15HandleSightFlipper Butt08;
		public AR15HandleSightFlipper Butt09;


		public AR15HandleSightFlipper Butt11;
		public AR15HandleSightFlipper Butt12;
		public AR15HandleSightFlipper Butt13;
		public AR15HandleSightFlipper Butt14;
		public AR15HandleSightFlipper Butt15;
		public AR15HandleSightFlipper Butt16;
		public AR15HandleSightFlipper Butt17;
		public AR15HandleSightFlipper Butt18;
		public AR15HandleSightFlipper Butt19;

		public AR15HandleSightFlipper Butt21;
		public AR15HandleSightFlipper Butt22;
		public AR15HandleSightFlipper Butt23;
		public AR15HandleSightFlipper Butt24;
		public AR15HandleSightFlipper Butt25;
		public AR15HandleSightFlipper Butt26;
		public AR15HandleSightFlipper Butt27;
		public AR15HandleSightFlipper Butt28;
		public AR15HandleSightFlipper Butt29;

		public AR15HandleSightFlipper Butt31;
		public AR15HandleSightFlipper Butt32;
		public AR15HandleSightFlipper Butt33;
		public AR15HandleSightFlipper Butt34;
		public AR15HandleSightFlipper Butt35;
		public AR15HandleSightFlipper Butt36;
		public AR15HandleSightFlipper Butt37;
		public AR15HandleSightFlipper Butt38;
		public AR15HandleSightFlipper Butt39;

		public AR15HandleSightFlipper Butt41;
		public AR15HandleSightFlipper Butt42;
		public AR15HandleSightFlipper Butt43;
		public AR15HandleSightFlipper Butt44;
		public AR15HandleSightFlipper Butt45;
		public AR15HandleSightFlipper Butt46;
		public AR15HandleSightFlipper Butt47;
		public AR15HandleSightFlipper Butt48;
		public AR15HandleSightFlipper Butt49;

		public AR15HandleSightFlipper Butt51;
		public AR15HandleSightFlipper Butt52;
		public AR15HandleSightFlipper Butt53;
		public AR15HandleSightFlipper Butt54;
		public AR15HandleSightFlipper Butt55;
		public AR15HandleSightFlipper Butt56;
		public AR15HandleSightFlipper Butt57;
		public AR15HandleSightFlipper Butt58;
		public AR15HandleSightFlipper Butt59;

		public AR15HandleSightFlipper ButtLev1;
		public AR15HandleSightFlipper ButtLev2;
		public AR15HandleSightFlipper ButtLev3;
		public AR15HandleSightFlipper ButtLev4;
		public AR15HandleSightFlipper ButtLev5;
		public AR15HandleSightFlipper ButtLev6;

		/// <summary>
		/// A set cover forces its pump set; the cheat clears a pump only once its cover is clear.
		/// </summary>
		public AR15HandleSightFlipper OilPumpCov1;
		public AR15HandleSightFlipper OilPumpCov2;
		public AR15HandleSightFlipper OilPump1;
		public AR15HandleSightFlipper OilPump2;

		//Engine
		public bool IsSimplified = false;
		/// <summary>
		/// Start trigger of the full branch; the simplified branch uses Engine for this. A clear
		/// trigger starts the clip, and it is forced set while APULock holds and when the clip
		/// ends.
		/// </summary>
		public AR15HandleSightFlipper APU;
		public AR15HandleSightFlipper Engine;
		public AR15HandleSightFlipper EngineLever;
		
        public RotateOverTime ROT;
        public RotateOverTime ROTt;
        /// <summary>
        /// SmoothDamp velocity state shared by spin-up and the simplified spin-down, so the rate of
        /// change carries over when the target switches.
        /// </summary>
        public float Yref;
		/// <summary>
		/// Spin-up target; 0.75 of it, 375 at the default, separates a failed start from one that
		/// may hand over to TargRPM.
		/// </summary>
		public float LowCar = 500f;
		/// <summary>
		/// Set to 800 at handover, raised 2.5 per fixed step while EngineSwitch is clear, zeroed
		/// while it is set, and capped to 0–2000 in Update.
		/// </summary>
		public float TargRPM = 0f;
		public float Damp = 5f;
		/// <summary>
		/// Counts down only during a failure, so the first failure lasts at least 50 s; it is then
		/// reset to 75 for later ones.
		/// </summary>
		public float cd = 50f; //initialization cooldown
		public AR15HandleSightFlipper EngineSwitch;
		public AudioSource APUStart;
		/// <summary>
		/// True while any watched flag is set; it holds the start trigger set so the clip cannot
		/// start.
		/// </summary>
		public bool APULock = true;
		public bool StartFailed = false;
		/// <summary>
		/// Set on each step that the clip is spinning ROT up and cleared when the clip ends, so the
		/// handover to TargRPM can only happen while the clip plays.
		/// </summary>
		public bool isOn = false;
		/// <summary>
		/// Latches after Play so the clip is played once per attempt; clearing it when the clip
		/// ends is what closes the attempt.
		/// </summary>
		public bool APUStarted = false;
		//sound
		public float VOL;
		public float PITCH;
		public AudioSource HI;
		public AudioSource LO;
		//console
		public RotateOverTime RotLeanPlate;
		/// <summary>
		/// Follows ROT only in the simplified branch; RotLeanPlate follows it in both.
		/// </summary>
		public RotateOverTime RotLeanPlate2;

		void Start()
		{
			if (!IsSimplified)
            {
				this.M1.SetFloat("_EmissionWeight", 0f);
				this.M2.SetFloat("_EmissionWeight", 0f);
				this.M3.SetFloat("_EmissionWeight", 0f);
				this.M4.SetFloat("_EmissionWeight", 0f);
				this.M5.SetFloat("_EmissionWeight", 0f);
				this.M6.SetFloat("_EmissionWeight", 0f);
				this.M7.SetFloat("_EmissionWeight", 0f);
			}
		}

		/// <summary>
		/// The cheat runs first, so the branch's lock checks see the flags it clears in the same
		/// step.
		/// </summary>
		public void FixedUpdate()
		{
			if (cheat != null)
			{
				// Every set flag in this chain is cleared, so the whole chain runs: batteries,
				// rectifiers, generators, all six ButtLev flags, both covers, then each pump
				// behind its now-clear cover.
				if (!cheat.m_isLargeAperture)
				{
					if (Batt1.m_isLargeAperture) { Batt1.m_isLargeAperture = false; }
					if (!Batt1.m_isLargeAperture)
					{
						if (Batt2.m_isLargeAperture) { Batt2.m_isLargeAperture = false; }
						if (!Batt2.m_isLargeAperture)
						{
							if (Rect1.m_isLargeAperture) { Rect1.m_isLargeAperture = false; }
							if (!Rect1.m_isLargeAperture)
							{
								if (Rect2.m_isLargeAperture) { Rect2.m_isLargeAperture = false; }
								if (!Rect2.m_isLargeAperture)
								{
									if (Rect3.m_isLargeAperture) { Rect3.m_isLargeAperture = false; }
									if (!Rect3.m_isLargeAperture)
									{
										if (Gen1.m_isLargeAperture) { Gen1.m_isLargeAperture = false; }
										if (!Gen1.m_isLargeAperture)
										{
											if (Gen2.m_isLargeAperture) { Gen2.m_isLargeAperture = false; }
											if (!Gen2.m_isLargeAperture)
											{
												if (ButtLev1.m_isLargeAperture) { ButtLev1.m_isLargeAperture = false; }
												if (ButtLev2.m_isLargeAperture) { ButtLev2.m_isLargeAperture = false; }
												if (ButtLev3.m_isLargeAperture) { ButtLev3.m_isLargeAperture = false; }
												if (ButtLev4.m_isLargeAperture) { ButtLev4.m_isLargeAperture = false; }
												if (ButtLev5.m_isLargeAperture) { ButtLev5.m_isLargeAperture = false; }
												if (ButtLev6.m_isLargeAperture) { ButtLev6.m_isLargeAperture = false; }

												if (OilPumpCov1.m_isLargeAperture) { OilPumpCov1.m_isLargeAperture = false; }
												if (OilPumpCov2.m_isLargeAperture) { OilPumpCov2.m_isLargeAperture = false; }
												if (!OilPumpCov1.m_isLargeAperture)
                                                {
													if (OilPump1.m_isLargeAperture) { OilPump1.m_isLargeAperture = false; }
												}
												if (!OilPumpCov2.m_isLargeAperture)
												{
													if (OilPump2.m_isLargeAperture) { OilPump2.m_isLargeAperture = false; }
												}
											}
										}
									}
								}
							}
						}
					}

					// Completes only once the first Butt of each group and both pumps are clear.
					// In the full branch the clear ButtLev flags make the group clearing at the
					// end of FixedUpdate do that, so this usually passes a step later; with every
					// lock flag then clear, clearing APU lets the same step start the clip, and
					// setting cheat stops the sequence.
					if (!Butt01.m_isLargeAperture && !Butt11.m_isLargeAperture && !Butt21.m_isLargeAperture && !Butt31.m_isLargeAperture && !Butt41.m_isLargeAperture && !Butt51.m_isLargeAperture && !OilPump1.m_isLargeAperture && !OilPump2.m_isLargeAperture)
					{
						if (APU.m_isLargeAperture) { APU.m_isLargeAperture = false; }
						if (!APU.m_isLargeAperture)
						{
							if (Engine.m_isLargeAperture) { Engine.m_isLargeAperture = false; }
							if (!Engine.m_isLargeAperture)
							{
								if (EngineLever.m_isLargeAperture) { EngineLever.m_isLargeAperture = false; }
								if (!EngineLever.m_isLargeAperture)
								{
									cheat.m_isLargeAperture = true;
								}
							}
						}
					}
				}
			}


			//sound
			VOL = Mathf.Clamp(VOL, 0, 1);
			if (VOL > 1)
            {
				VOL = 1;
            }
			// Volume is 0 at 250 and gains 1 per 1000 of speed, e.g. 750 gives (750 - 250) / 1000
			// = 0.5. Below 250 it decays by a quarter of the step time per step: 0.5% at a 0.02 s
			// step.
			if (ROT.angularVelocity.y >= 250)
			{
				VOL = Mathf.Min((ROT.angularVelocity.y - 250) / 1000, 1);
			}
			if (ROT.angularVelocity.y < 250)
			{
				VOL = Mathf.Lerp(VOL, 0, Time.deltaTime*0.25f);
			}
			// The 0.25 floor also lifts PITCH's initial 0 on the first step.
			PITCH = Mathf.Clamp(PITCH, 0.25f, 1);
			if (PITCH > 1)
			{
				PITCH = 1;
			}
			// Pitch uses the same 250 offset but only from 500 upward, so it jumps from its floor
			// to 0.25 at exactly 500: (500 - 250) / 1000. Volume and pitch both top out at 1
			// from 1250.
			if (ROT.angularVelocity.y >= 500)
			{
				PITCH = Mathf.Min((ROT.angularVelocity.y - 250) / 1000, 1);
			}
			if (ROT.angularVelocity.y < 500)
			{
				PITCH = Mathf.Lerp(PITCH, 0.25f, Time.deltaTime * 0.25f);
			}
			HI.volume = VOL;
			HI.pitch = PITCH;
			LO.volume = VOL;
			LO.pitch = PITCH;

			// Simplified start: only Batt1, Rect1 and Gen1 lock it, and Engine is the trigger.
			if (IsSimplified)
			{ 
				//start sys
				if (Batt1.m_isLargeAperture) { Engine.m_isLargeAperture = true; }
				// The else-if is the exact negation of the first test, so APULock is rewritten
				// every step.
				if (!Batt1.m_isLargeAperture && !Rect1.m_isLargeAperture && !Gen1.m_isLargeAperture) { APULock = false; }
				else if (Batt1.m_isLargeAperture || Rect1.m_isLargeAperture || Gen1.m_isLargeAperture) { APULock = true; }
				if (APULock) { Engine.m_isLargeAperture = true; }
				// APUStarted latches so Play is called once per attempt, not on every step the
				// trigger is clear.
				if (!Engine.m_isLargeAperture)
				{
					if (!APUStarted)
					{
						APUStart.Play();
						APUStarted = true;
					}
				}
				// The attempt ends when the clip stops; if ROT is still below 0.75 of LowCar, the
				// start is marked failed.
				if (!APUStart.isPlaying && APUStarted)
				{
					Engine.m_isLargeAperture = true;
					APUStarted = false;
					isOn = false;
					if (ROT.angularVelocity.y < LowCar*0.75f)
					{
						StartFailed = true;
					}
				}
				// isOn here is from the previous step, so a set EngineSwitch is cleared, with
				// TargRPM starting at 800, only above 375 while the clip still plays.
				if (ROT.angularVelocity.y > LowCar*0.75f && isOn)
				{
					if (EngineSwitch.m_isLargeAperture)
					{
						TargRPM = 800;
						EngineSwitch.m_isLargeAperture = false;
					}
				}
				if (ROT.angularVelocity.y > LowCar*0.75f && EngineLever.m_isLargeAperture)
				{
					StartFailed = true;
				}
				// EngineSwitch is held set, which keeps TargRPM at 0, while SmoothDamp brings ROT
				// to 0 over roughly Damp seconds.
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
				// Here the failure ends with the countdown, whatever the speed.
				if (cd <= 0)
				{
					StartFailed = false;
					cd = 75;
				}
				if (EngineSwitch.m_isLargeAperture)
				{
					TargRPM = 0f;
				}
				// Overrides the one-to-one copy in the failure block; only the spin-up block below
				// copies ROT one to one again.
				ROTt.angularVelocity.y = ROT.angularVelocity.y * 2;
				
				if (!EngineSwitch.m_isLargeAperture)
                {
					// Each step ROT closes a tenth of the step time of its gap (0.2% at 0.02 s),
					// while TargRPM climbs 125 per second at that step and reaches Update's 2000
					// cap 480 steps after handover.
					ROT.angularVelocity.y = Mathf.Lerp(ROT.angularVelocity.y, TargRPM, Time.deltaTime*0.1f);
					TargRPM += 2.5f;
				}
				
				// Spin-up towards LowCar; the isOn set here is read by the next step's handover
				// check.
				if (APUStart.isPlaying && !EngineLever.m_isLargeAperture && !Engine.m_isLargeAperture)
                {
					ROT.angularVelocity.y = Mathf.SmoothDamp(ROT.angularVelocity.y, LowCar, ref Yref, Damp);
					ROTt.angularVelocity.y = ROT.angularVelocity.y;
					isOn = true;
				}
			}

			// Full start: the batteries drive lights and warnings, and 63 flags hold the lock: the
			// seven battery, rectifier and generator flags, the 54 Butt flags and both pumps.
			if (!IsSimplified)
            {
				if (!Batt1.m_isLargeAperture && !Batt2.m_isLargeAperture)
				{
					this.M1.SetFloat("_EmissionWeight", 1f);
					this.M2.SetFloat("_EmissionWeight", 1f);
					this.M3.SetFloat("_EmissionWeight", 1f);
					this.M4.SetFloat("_EmissionWeight", 1f);
					this.M5.SetFloat("_EmissionWeight", 1f);
					this.M6.SetFloat("_EmissionWeight", 1f);
					this.M7.SetFloat("_EmissionWeight", 1f);
					this.warnaudiobase.SetActive(true);
				}
				// Either battery set turns the lights off and forces both pumps set, which keeps
				// APULock true, and Engine set, which blocks spin-up.
				if (Batt1.m_isLargeAperture || Batt2.m_isLargeAperture)
				{
					this.warnaudiobase.SetActive(false);
					this.M1.SetFloat("_EmissionWeight", 0f);
					this.M2.SetFloat("_EmissionWeight", 0f);
					this.M3.SetFloat("_EmissionWeight", 0f);
					this.M4.SetFloat("_EmissionWeight", 0f);
					this.M5.SetFloat("_EmissionWeight", 0f);
					this.M6.SetFloat("_EmissionWeight", 0f);
					this.M7.SetFloat("_EmissionWeight", 0f);
					if (!OilPump1.m_isLargeAperture) { OilPump1.m_isLargeAperture = true; }
					if (!OilPump2.m_isLargeAperture) { OilPump2.m_isLargeAperture = true; }
					if (!Engine.m_isLargeAperture) { Engine.m_isLargeAperture = true; }
				}
				// The cover forces its pump set, so the lock holds; warnaudio goes off only when
				// the lock clears below.
				if (OilPumpCov1.m_isLargeAperture)
				{
					if (!OilPump1.m_isLargeAperture) { OilPump1.m_isLargeAperture = true; }
					this.warnaudio.SetActive(true);
				}
				if (OilPumpCov2.m_isLargeAperture)
				{
					if (!OilPump2.m_isLargeAperture) { OilPump2.m_isLargeAperture = true; }
					this.warnaudio.SetActive(true);
				}

				// APULock clears, and warnaudio goes off, only when all 63 flags are clear.
				if (!Batt1.m_isLargeAperture && !Batt2.m_isLargeAperture
				&& !Rect1.m_isLargeAperture && !Rect2.m_isLargeAperture && !Rect3.m_isLargeAperture
				&& !Gen1.m_isLargeAperture && !Gen2.m_isLargeAperture
				&& !Butt01.m_isLargeAperture && !Butt02.m_isLargeAperture && !Butt03.m_isLargeAperture && !Butt04.m_isLargeAperture && !Butt05.m_isLargeAperture && !Butt06.m_isLargeAperture && !Butt07.m_isLargeAperture && !Butt08.m_isLargeAperture && !Butt09.m_isLargeAperture
				&& !Butt11.m_isLargeAperture && !Butt12.m_isLargeAperture && !Butt13.m_isLargeAperture && !Butt14.m_isLargeAperture && !Butt15.m_isLargeAperture && !Butt16.m_isLargeAperture && !Butt17.m_isLargeAperture && !Butt18.m_isLargeAperture && !Butt19.m_isLargeAperture
				&& !Butt21.m_isLargeAperture && !Butt22.m_isLargeAperture && !Butt23.m_isLargeAperture && !Butt24.m_isLargeAperture && !Butt25.m_isLargeAperture && !Butt26.m_isLargeAperture && !Butt27.m_isLargeAperture && !Butt28.m_isLargeAperture && !Butt29.m_isLargeAperture
				&& !Butt31.m_isLargeAperture && !Butt32.m_isLargeAperture && !Butt33.m_isLargeAperture && !Butt34.m_isLargeAperture && !Butt35.m_isLargeAperture && !Butt36.m_isLargeAperture && !Butt37.m_isLargeAperture && !Butt38.m_isLargeAperture && !Butt39.m_isLargeAperture
				&& !Butt41.m_isLargeAperture && !Butt42.m_isLargeAperture && !Butt43.m_isLargeAperture && !Butt44.m_isLargeAperture && !Butt45.m_isLargeAperture && !Butt46.m_isLargeAperture && !Butt47.m_isLargeAperture && !Butt48.m_isLargeAperture && !Butt49.m_isLargeAperture
				&& !Butt51.m_isLargeAperture && !Butt52.m_isLargeAperture && !Butt53.m_isLargeAperture && !Butt54.m_isLargeAperture && !Butt55.m_isLargeAperture && !Butt56.m_isLargeAperture && !Butt57.m_isLargeAperture && !Butt58.m_isLargeAperture && !Butt59.m_isLargeAperture
				&& !OilPump1.m_isLargeAperture && !OilPump2.m_isLargeAperture)
				{ APULock = false; this.warnaudio.SetActive(false); }
				else if (Batt1.m_isLargeAperture || Batt2.m_isLargeAperture
				 || Rect1.m_isLargeAperture || Rect2.m_isLargeAperture || Rect3.m_isLargeAperture
				 || Gen1.m_isLargeAperture || Gen2.m_isLargeAperture
				 || Butt01.m_isLargeAperture || Butt02.m_isLargeAperture || Butt03.m_isLargeAperture || Butt04.m_isLargeAperture || Butt05.m_isLargeAperture || Butt06.m_isLargeAperture || Butt07.m_isLargeAperture || Butt08.m_isLargeAperture || Butt09.m_isLargeAperture
				 || Butt11.m_isLargeAperture || Butt12.m_isLargeAperture || Butt13.m_isLargeAperture || Butt14.m_isLargeAperture || Butt15.m_isLargeAperture || Butt16.m_isLargeAperture || Butt17.m_isLargeAperture || Butt18.m_isLargeAperture || Butt19.m_isLargeAperture
				 || Butt21.m_isLargeAperture || Butt22.m_isLargeAperture || Butt23.m_isLargeAperture || Butt24.m_isLargeAperture || Butt25.m_isLargeAperture || Butt26.m_isLargeAperture || Butt27.m_isLargeAperture || Butt28.m_isLargeAperture || Butt29.m_isLargeAperture
				 || Butt31.m_isLargeAperture || Butt32.m_isLargeAperture || Butt33.m_isLargeAperture || Butt34.m_isLargeAperture || Butt35.m_isLargeAperture || Butt36.m_isLargeAperture || Butt37.m_isLargeAperture || Butt38.m_isLargeAperture || Butt39.m_isLargeAperture
				 || Butt41.m_isLargeAperture || Butt42.m_isLargeAperture || Butt43.m_isLargeAperture || Butt44.m_isLargeAperture || Butt45.m_isLargeAperture || Butt46.m_isLargeAperture || Butt47.m_isLargeAperture || Butt48.m_isLargeAperture || Butt49.m_isLargeAperture
				 || Butt51.m_isLargeAperture || Butt52.m_isLargeAperture || Butt53.m_isLargeAperture || Butt54.m_isLargeAperture || Butt55.m_isLargeAperture || Butt56.m_isLargeAperture || Butt57.m_isLargeAperture || Butt58.m_isLargeAperture || Butt59.m_isLargeAperture
				|| OilPump1.m_isLargeAperture || OilPump2.m_isLargeAperture)
				{ APULock = true; }
				// APU is this branch's trigger: a clear APU plays the clip once per attempt.
				if (APULock) { APU.m_isLargeAperture = true; }
				if (!APU.m_isLargeAperture)
				{
					if (!APUStarted)
					{
						APUStart.Play();
						APUStarted = true;
					}
				}
				if (!APUStart.isPlaying && APUStarted)
				{
					APU.m_isLargeAperture = true;
					APUStarted = false;
					isOn = false;
					if (ROT.angularVelocity.y < LowCar * 0.75f)
					{
						StartFailed = true;
					}
				}
				if (ROT.angularVelocity.y > LowCar * 0.75f && isOn)
				{
					if (EngineSwitch.m_isLargeAperture)
					{
						TargRPM = 800;
						EngineSwitch.m_isLargeAperture = false;
					}
				}
				if (ROT.angularVelocity.y > LowCar * 0.75f && EngineLever.m_isLargeAperture)
				{
					StartFailed = true;
				}
				// A failure here eases ROT to 0 by a quarter of the step time per step, 0.5% at
				// 0.02 s, instead of using SmoothDamp.
				if (StartFailed)
				{
					if (cd > 0)
					{
						cd -= Time.deltaTime;
					}
					EngineSwitch.m_isLargeAperture = true;
					ROT.angularVelocity.y = Mathf.Lerp(ROT.angularVelocity.y, 0, Time.deltaTime * 0.25f);
					ROTt.angularVelocity.y = ROT.angularVelocity.y;
				}
				// Unlike the simplified branch, the failure clears only once the rotor has all but
				// stopped (under 1 degree per second); the lerp towards 0 never reaches exactly zero.
				if (cd <= 0 && ROT.angularVelocity.y < 1)
				{
					StartFailed = false;
					cd = 75;
				}
				// A tail crash eases ROT to 0 at twice that rate but leaves EngineSwitch alone, so
				// with the switch clear, the TargRPM lerp below still pulls the other way.
				if (tb.crashed)
				{
					ROT.angularVelocity.y = Mathf.Lerp(ROT.angularVelocity.y, 0, Time.deltaTime * 0.5f);
					ROTt.angularVelocity.y = ROT.angularVelocity.y;
				}
				// Spin-up checks Engine, not APU, so Engine must also be clear for the clip to
				// raise ROT.
				if (APUStart.isPlaying && !EngineLever.m_isLargeAperture && !Engine.m_isLargeAperture)
				{
					ROT.angularVelocity.y = Mathf.SmoothDamp(ROT.angularVelocity.y, LowCar, ref Yref, Damp);
					ROTt.angularVelocity.y = ROT.angularVelocity.y;
					isOn = true;
				}
				if (EngineSwitch.m_isLargeAperture)
				{
					TargRPM = 0f;
				}
				// Overrides every one-to-one copy above, so in this branch ROTt ends each step at
				// twice ROT's speed from before the lerp.
				ROTt.angularVelocity.y = ROT.angularVelocity.y * 2;

				if (!EngineSwitch.m_isLargeAperture)
                {
					ROT.angularVelocity.y = Mathf.Lerp(ROT.angularVelocity.y, TargRPM, Time.deltaTime * 0.1f);
					TargRPM += 2.5f;
				}

				// While ButtLev1 is clear, its nine Butt flags are cleared every step; it is set
				// once its Flipsight's local X angle exceeds 55. Unity reports that angle in 0 to
				// 360, so a tilt of -10 reads as 350 and also passes. The five blocks below do the
				// same for the other groups.
				if (!ButtLev1.m_isLargeAperture)
				{
					if (Butt01.m_isLargeAperture) { Butt01.m_isLargeAperture = false; }
					if (Butt02.m_isLargeAperture) { Butt02.m_isLargeAperture = false; }
					if (Butt03.m_isLargeAperture) { Butt03.m_isLargeAperture = false; }
					if (Butt04.m_isLargeAperture) { Butt04.m_isLargeAperture = false; }
					if (Butt05.m_isLargeAperture) { Butt05.m_isLargeAperture = false; }
					if (Butt06.m_isLargeAperture) { Butt06.m_isLargeAperture = false; }
					if (Butt07.m_isLargeAperture) { Butt07.m_isLargeAperture = false; }
					if (Butt08.m_isLargeAperture) { Butt08.m_isLargeAperture = false; }
					if (Butt09.m_isLargeAperture) { Butt09.m_isLargeAperture = false; }
					if (ButtLev1.Flipsight.transform.localEulerAngles.x > 55) { ButtLev1.m_isLargeAperture = true; }
				}
				if (!ButtLev2.m_isLargeAperture)
				{
					if (Butt11.m_isLargeAperture) { Butt11.m_isLargeAperture = false; }
					if (Butt12.m_isLargeAperture) { Butt12.m_isLargeAperture = false; }
					if (Butt13.m_isLargeAperture) { Butt13.m_isLargeAperture = false; }
					if (Butt14.m_isLargeAperture) { Butt14.m_isLargeAperture = false; }
					if (Butt15.m_isLargeAperture) { Butt15.m_isLargeAperture = false; }
					if (Butt16.m_isLargeAperture) { Butt16.m_isLargeAperture = false; }
					if (Butt17.m_isLargeAperture) { Butt17.m_isLargeAperture = false; }
					if (Butt18.m_isLargeAperture) { Butt18.m_isLargeAperture = false; }
					if (Butt19.m_isLargeAperture) { Butt19.m_isLargeAperture = false; }
					if (ButtLev2.Flipsight.transform.localEulerAngles.x > 55) { ButtLev2.m_isLargeAperture = true; }
				}
				if (!ButtLev3.m_isLargeAperture)
				{
					if (Butt21.m_isLargeAperture) { Butt21.m_isLargeAperture = false; }
					if (Butt22.m_isLargeAperture) { Butt22.m_isLargeAperture = false; }
					if (Butt23.m_isLargeAperture) { Butt23.m_isLargeAperture = false; }
					if (Butt24.m_isLargeAperture) { Butt24.m_isLargeAperture = false; }
					if (Butt25.m_isLargeAperture) { Butt25.m_isLargeAperture = false; }
					if (Butt26.m_isLargeAperture) { Butt26.m_isLargeAperture = false; }
					if (Butt27.m_isLargeAperture) { Butt27.m_isLargeAperture = false; }
					if (Butt28.m_isLargeAperture) { Butt28.m_isLargeAperture = false; }
					if (Butt29.m_isLargeAperture) { Butt29.m_isLargeAperture = false; }
					if (ButtLev3.Flipsight.transform.localEulerAngles.x > 55) { ButtLev3.m_isLargeAperture = true; }

				}
				if (!ButtLev4.m_isLargeAperture)
				{
					if (Butt31.m_isLargeAperture) { Butt31.m_isLargeAperture = false; }
					if (Butt32.m_isLargeAperture) { Butt32.m_isLargeAperture = false; }
					if (Butt33.m_isLargeAperture) { Butt33.m_isLargeAperture = false; }
					if (Butt34.m_isLargeAperture) { Butt34.m_isLargeAperture = false; }
					if (Butt35.m_isLargeAperture) { Butt35.m_isLargeAperture = false; }
					if (Butt36.m_isLargeAperture) { Butt36.m_isLargeAperture = false; }
					if (Butt37.m_isLargeAperture) { Butt37.m_isLargeAperture = false; }
					if (Butt38.m_isLargeAperture) { Butt38.m_isLargeAperture = false; }
					if (Butt39.m_isLargeAperture) { Butt39.m_isLargeAperture = false; }
					if (ButtLev4.Flipsight.transform.localEulerAngles.x > 55) { ButtLev4.m_isLargeAperture = true; }

				}
				if (!ButtLev5.m_isLargeAperture)
				{
					if (Butt41.m_isLargeAperture) { Butt41.m_isLargeAperture = false; }
					if (Butt42.m_isLargeAperture) { Butt42.m_isLargeAperture = false; }
					if (Butt43.m_isLargeAperture) { Butt43.m_isLargeAperture = false; }
					if (Butt44.m_isLargeAperture) { Butt44.m_isLargeAperture = false; }
					if (Butt45.m_isLargeAperture) { Butt45.m_isLargeAperture = false; }
					if (Butt46.m_isLargeAperture) { Butt46.m_isLargeAperture = false; }
					if (Butt47.m_isLargeAperture) { Butt47.m_isLargeAperture = false; }
					if (Butt48.m_isLargeAperture) { Butt48.m_isLargeAperture = false; }
					if (Butt49.m_isLargeAperture) { Butt49.m_isLargeAperture = false; }
					if (ButtLev5.Flipsight.transform.localEulerAngles.x > 55) { ButtLev5.m_isLargeAperture = true; }

				}
				if (!ButtLev6.m_isLargeAperture)
				{
					if (Butt51.m_isLargeAperture) { Butt51.m_isLargeAperture = false; }
					if (Butt52.m_isLargeAperture) { Butt52.m_isLargeAperture = false; }
					if (Butt53.m_isLargeAperture) { Butt53.m_isLargeAperture = false; }
					if (Butt54.m_isLargeAperture) { Butt54.m_isLargeAperture = false; }
					if (Butt55.m_isLargeAperture) { Butt55.m_isLargeAperture = false; }
					if (Butt56.m_isLargeAperture) { Butt56.m_isLargeAperture = false; }
					if (Butt57.m_isLargeAperture) { Butt57.m_isLargeAperture = false; }
					if (Butt58.m_isLargeAperture) { Butt58.m_isLargeAperture = false; }
					if (Butt59.m_isLargeAperture) { Butt59.m_isLargeAperture = false; }
					if (ButtLev6.Flipsight.transform.localEulerAngles.x > 55) { ButtLev6.m_isLargeAperture = true; }

				}
            }
		}

		public void Update()
		{
			// Capped per frame, so several fixed steps within one frame can push TargRPM a few
			// increments past 2000 first.
			TargRPM = Mathf.Clamp(TargRPM, 0, 2000);

			RotLeanPlate.angularVelocity.y = ROT.angularVelocity.y;

			if (IsSimplified) { RotLeanPlate2.angularVelocity.y = ROT.angularVelocity.y; }
		}
	}
}
