/*
 * Drives a two-engine start-up and shut-down sequence from switch flags each physics step. The
 * switch flags decide csEnd: if any of battery or butt1–butt6 is set, the engines shut down, and
 * once all are clear a latched StartBut lets them run. The left loop spools up first. When its
 * volume passes 0.9, the HUD and lights come on and the right loop starts spooling. The throttle
 * and stick colliders are enabled once both loops exceed 0.9 volume. They are disabled whenever
 * the right loop drops below 0.9, which also zeroes the throttle's rotation.
 */
using UnityEngine;
namespace PrineRen
{
	public class MIG29ACS : MonoBehaviour
	{
		public FistVR.AR15HandleSightFlipper flaps;
		/// <summary>
		/// True means shut down. It starts false, so with no switch flags set the engines begin
		/// spooling from the first step.
		/// </summary>
		public bool csEnd = false;
		public GameObject lightL;
		public GameObject lightR;
		public FistVR.AR15HandleSightFlipper battery;
		public FistVR.AR15HandleSightFlipper butt1;
		public FistVR.AR15HandleSightFlipper butt2;
		public FistVR.AR15HandleSightFlipper butt3;
		public FistVR.AR15HandleSightFlipper butt4;
		public FistVR.AR15HandleSightFlipper butt5;
		public FistVR.AR15HandleSightFlipper butt6;
		public FistVR.AR15HandleSightFlipper lever;
		public FistVR.AR15HandleSightFlipper StartBut;
		public AudioSource EngineStart;
		public GameObject HUD;
		public Collider throttlecol;
		public Collider stickcol;
		/// <summary>
		/// The left loop is ramped up only while this is false, and shutdown clears it.
		/// </summary>
		public bool islefton = false;
		public bool isrighton = false;
		public GameObject throttle;
		public GameObject LG;
		public GameObject RG;
		/// <summary>
		/// These four are velocity accumulators passed by ref to Mathf.SmoothDamp, one per damped
		/// volume or pitch. Sharing one between two values would mix their speeds.
		/// </summary>
		public float enginelooprefvolL;
		public float enginelooprefvolR;
		public float enginelooprefL;
		public float enginelooprefR;
		public AudioSource engineloopL;
		public AudioSource engineloopR;
		/// <summary>
		/// Begins with the HUD, lights and both control colliders off; FixedUpdate turns them on
		/// once the loops pass 0.9 volume.
		/// </summary>
		private void Start()
		{
			this.throttlecol.enabled = false;
			this.stickcol.enabled = false;
			this.HUD.SetActive(false);
			this.lightL.SetActive(false);
			this.lightR.SetActive(false);
		}
		private void FixedUpdate()
		{
			// localEulerAngles.x is reported in 0–360, so 89 catches the switch flipped near 90°.
			// The StartBut flag latches here and nothing in this class clears it.
			if (this.StartBut.Flipsight.transform.localEulerAngles.x >= 89f)
			{
				this.StartBut.m_isLargeAperture = true;
			}
			// Until the lever latches, pulling it past 45° clears the battery flag and all six
			// button flags. This lets csEnd go false if StartBut is latched.
			if (!this.lever.m_isLargeAperture)
			{
				if (this.lever.Flipsight.transform.localEulerAngles.x >= 45f)
				{
					this.butt1.m_isLargeAperture = false;
					this.butt2.m_isLargeAperture = false;
					this.butt3.m_isLargeAperture = false;
					this.butt4.m_isLargeAperture = false;
					this.butt5.m_isLargeAperture = false;
					this.butt6.m_isLargeAperture = false;
					this.battery.m_isLargeAperture = false;
				}
			}
			// This is checked after the clearing step, so a lever at 89° or more clears the flags
			// once more in this step before it latches and stops further clearing.
			if (this.lever.Flipsight.transform.localEulerAngles.x >= 89f)
			{
				this.lever.m_isLargeAperture = true;
			}
			// Needle angle falls as volume rises: volume 0 gives 250°, 0.6 gives 100°, and full
			// volume gives 0°.
			this.LG.transform.localEulerAngles = new Vector3(0f, 0f, 250f * (1f - this.engineloopL.volume));
			this.RG.transform.localEulerAngles = new Vector3(0f, 0f, 250f * (1f - this.engineloopR.volume));
			// Any set flag forces shutdown. The next check reopens the engines only when every
			// flag is clear and StartBut is latched; otherwise csEnd keeps its last value.
			if (this.battery.m_isLargeAperture || this.butt1.m_isLargeAperture || this.butt2.m_isLargeAperture || this.butt3.m_isLargeAperture || this.butt4.m_isLargeAperture || this.butt5.m_isLargeAperture || this.butt6.m_isLargeAperture)
			{
				this.csEnd = true;
			}
			if (!this.battery.m_isLargeAperture && !this.butt1.m_isLargeAperture && !this.butt2.m_isLargeAperture && !this.butt3.m_isLargeAperture && !this.butt4.m_isLargeAperture && !this.butt5.m_isLargeAperture && !this.butt6.m_isLargeAperture)
			{
				if (this.StartBut.m_isLargeAperture)
				{
					this.csEnd = false;
				}
			}
			if (!this.csEnd)
			{
				if (!this.islefton)
				{
					// A 10-second smooth time makes the spool-up slow, so volume nears 1 only
					// after several seconds and the 0.9 threshold below is reached late.
					this.engineloopL.pitch = Mathf.SmoothDamp(this.engineloopL.pitch, 1f, ref this.enginelooprefL, 10f);
					this.engineloopL.volume = Mathf.SmoothDamp(this.engineloopL.volume, 1f, ref this.enginelooprefvolL, 10f);
				}
				// Left volume above 0.9 is what starts the right engine: isrighton is set here and
				// stays set until shutdown.
				if (this.engineloopL.volume > 0.9f)
				{
					this.HUD.SetActive(true);
					this.lightL.SetActive(true);
					this.lightR.SetActive(true);
					if (!this.isrighton)
					{
						this.isrighton = true;
					}
				}
				if (this.isrighton)
				{
					this.engineloopR.pitch = Mathf.SmoothDamp(this.engineloopR.pitch, 1f, ref this.enginelooprefR, 10f);
					this.engineloopR.volume = Mathf.SmoothDamp(this.engineloopR.volume, 1f, ref this.enginelooprefvolR, 10f);
				}
			}
			if (this.csEnd)
			{
				// Shutdown clears both start flags and damps each loop toward silence at quarter
				// pitch, which also swings both needles back toward 250°.
				this.islefton = false;
				this.isrighton = false;
				this.engineloopL.pitch = Mathf.SmoothDamp(this.engineloopL.pitch, 0.25f, ref this.enginelooprefL, 10f);
				this.engineloopL.volume = Mathf.SmoothDamp(this.engineloopL.volume, 0f, ref this.enginelooprefvolL, 10f);
				this.engineloopR.pitch = Mathf.SmoothDamp(this.engineloopR.pitch, 0.25f, ref this.enginelooprefR, 10f);
				this.engineloopR.volume = Mathf.SmoothDamp(this.engineloopR.volume, 0f, ref this.enginelooprefvolR, 10f);
			}
			if (this.engineloopL.volume > 0.9f && this.engineloopR.volume > 0.9f)
			{
				this.throttlecol.enabled = true;
				this.stickcol.enabled = true;
			}
			// Each loop has its own threshold check: the right loop gates the controls and the
			// throttle pose, and the left loop gates the HUD and lights.
			if (this.engineloopR.volume < 0.9f)
			{
				this.throttlecol.enabled = false;
				this.stickcol.enabled = false;
				this.throttle.transform.localEulerAngles = new Vector3(0f, 0f, 0f);
			}
			if (this.engineloopL.volume < 0.9f)
			{
				this.HUD.SetActive(false);
				this.lightL.SetActive(false);
				this.lightR.SetActive(false);
			}
		}
	}
}
