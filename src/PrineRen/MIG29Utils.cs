/*
 * Runs per-frame cockpit effects from the rotations of gauge and control objects: a speed-linked
 * marker, an animated cloud material, a prioritised set of warning panels, nosewheel steering from
 * the throttle hand's touchpad, and wheel torque from the throttle stick. Airspeed and gear
 * position are read as Euler angles from the airspeed and gear transforms of AltWarnSystem.
 * Warnings hold back lower ones by checking which panels are active. MaxAOA outranks OverG, OverG
 * outranks MinSpeed, MinSpeed outranks CheckGear, and CheckGear outranks AltWarn.
 */
using UnityEngine;
using FistVR;
namespace PrineRen
{
	public class MIG29Utils : MonoBehaviour
	{
		public GameObject StickX;
		public GameObject targ;
		public FVRInteractiveObject throttle;
		public GameObject frontgear;
		public GameObject rudM;
		public GameObject rudL;
		public GameObject rudR;
		public WheelCollider wM;
		public WheelCollider wl;
		public WheelCollider wr;
		public GameObject thrstick;
		public Material cloud;
		public AutoGear AltWarnSystem;
		public GameObject gearlever;
		public GameObject AOA;
		public MIG29ACS cs;
		public float cl = 0f;
		/// <summary>
		/// Y is read at index (int)num, so it needs at least maxnum + 1 entries, which is 16 with
		/// the default maxnum.
		/// </summary>
		public float[] Y;
		public float num;
		public GameObject AltWarn;
		public GameObject OverG;
		public GameObject MaxAOA;
		public GameObject MinSpeed;
		public GameObject CheckGear;
		public float maxAOAvalue;
		public float maxangle = 20f;
		/// <summary>
		/// SmoothDamp velocity for steering recentring, kept between frames.
		/// </summary>
		private float currentvel = 0f;
		public bool Left = false;
		public bool Right = false;
		public int maxnum = 15;
		private void Start()
		{
			this.AltWarn.SetActive(false);
			this.OverG.SetActive(false);
			this.MaxAOA.SetActive(false);
			this.MinSpeed.SetActive(false);
			this.CheckGear.SetActive(false);
			this.cl = 0f;
		}
		private void Update()
		{
			// The marker moves half a unit per degree of the airspeed gauge: 120° puts it at z =
			// 60.
			this.targ.transform.localPosition = new Vector3(0f, 0f, this.AltWarnSystem.airspeed.transform.localEulerAngles.y * 0.5f);
			this.cloud.SetColor("_Color", new Color(1f, 1f, 1f, this.cl));
			// num advances 100 per second and wraps to 0 after passing maxnum. With the default
			// 15, the offset cycles about six times a second.
			this.num += 100f * Time.deltaTime;
			if (this.num > this.maxnum)
			{
				this.num = 0f;
			}
			this.cloud.mainTextureOffset = new Vector2(0f, this.Y[(int)this.num]);
			// Cloud alpha eases 5% of the way per frame toward 1 when the gauge reads 100° or more
			// and the stick is pitched 25° or more; otherwise it eases toward 0. Starting from 0
			// it goes 0.05, then 0.0975.
			if (this.AltWarnSystem.airspeed.transform.localEulerAngles.y >= 100f && this.StickX.transform.localEulerAngles.x >= 25f)
			{
				this.cl = Mathf.Lerp(this.cl, 1f, 0.05f);
			}
			if (this.AltWarnSystem.airspeed.transform.localEulerAngles.y < 100f || this.StickX.transform.localEulerAngles.x < 25f)
			{
				this.cl = Mathf.Lerp(this.cl, 0f, 0.05f);
			}
			// AltWarn needs the gear indicator at 45° or less and no other warning panel active.
			// The other panels are set further down, so this reads their state from the previous
			// frame.
			if (this.AltWarnSystem.gear.transform.localEulerAngles.x <= 45f)
			{
				if (!this.CheckGear.activeInHierarchy && !this.OverG.activeInHierarchy && !this.MinSpeed.activeInHierarchy && !this.MaxAOA.activeInHierarchy)
				{
					this.AltWarn.SetActive(true);
				}
				else
				{
					if (this.CheckGear.activeInHierarchy || this.OverG.activeInHierarchy || this.MinSpeed.activeInHierarchy || this.MaxAOA.activeInHierarchy)
					{
						this.AltWarn.SetActive(false);
					}
				}
			}
			else
			{
				if (this.AltWarnSystem.gear.transform.localEulerAngles.x > 45f)
				{
					this.AltWarn.SetActive(false);
				}
			}
			// At exactly 20° on the gear lever, neither this test nor the clearing test below
			// matches, so CheckGear keeps its state.
			if (this.gearlever.transform.localEulerAngles.x > 20f && this.AltWarnSystem.airspeed.transform.localEulerAngles.y >= 120f && this.AltWarnSystem.gear.transform.localEulerAngles.x <= 45f)
			{
				if (!this.OverG.activeInHierarchy && !this.MinSpeed.activeInHierarchy && !this.MaxAOA.activeInHierarchy)
				{
					this.CheckGear.SetActive(true);
				}
				else
				{
					if (this.OverG.activeInHierarchy || this.MinSpeed.activeInHierarchy || this.MaxAOA.activeInHierarchy)
					{
						this.CheckGear.SetActive(false);
					}
				}
			}
			if (this.gearlever.transform.localEulerAngles.x < 20f || this.AltWarnSystem.airspeed.transform.localEulerAngles.y < 120f || this.AltWarnSystem.gear.transform.localEulerAngles.x > 45f)
			{
				this.CheckGear.SetActive(false);
			}
			// MinSpeed shows below 120° on the airspeed gauge with the gear indicator above 45°,
			// unless OverG or MaxAOA is showing.
			if (this.AltWarnSystem.airspeed.transform.localEulerAngles.y < 120f && this.AltWarnSystem.gear.transform.localEulerAngles.x > 45f)
			{
				if (!this.OverG.activeInHierarchy && !this.MaxAOA.activeInHierarchy)
				{
					this.MinSpeed.SetActive(true);
				}
				else
				{
					if (this.OverG.activeInHierarchy || this.MaxAOA.activeInHierarchy)
					{
						this.MinSpeed.SetActive(false);
					}
				}
			}
			else
			{
				if (this.AltWarnSystem.airspeed.transform.localEulerAngles.y >= 120f || this.AltWarnSystem.gear.transform.localEulerAngles.x <= 45f)
				{
					this.MinSpeed.SetActive(false);
				}
			}
			// OverG starts at half of maxAOAvalue and needs the gauge at 120° or more. With
			// maxAOAvalue 20, it shows from 10° until MaxAOA, active from 20°, turns it off on the
			// following frame.
			if (this.AOA.transform.localEulerAngles.x >= 0.5f * this.maxAOAvalue && this.AltWarnSystem.airspeed.transform.localEulerAngles.y >= 120f)
			{
				if (!this.MaxAOA.activeInHierarchy)
				{
					this.OverG.SetActive(true);
				}
				else
				{
					if (this.MaxAOA.activeInHierarchy)
					{
						this.OverG.SetActive(false);
					}
				}
			}
			else
			{
				this.OverG.SetActive(false);
			}
			// MaxAOA shows while the angle of attack is at maxAOAvalue or more.
			if (this.AOA.transform.localEulerAngles.x >= this.maxAOAvalue)
			{
				this.MaxAOA.SetActive(true);
			}
			else
			{
				this.MaxAOA.SetActive(false);
			}
			// Touchpad x beyond ±0.5 chooses a steering direction. Inside that dead zone, or with
			// no hand on the throttle, both flags clear and the wheel recentres.
			if (this.throttle.m_hand != null)
			{
				if (this.throttle.m_hand.Input.TouchpadAxes.x > 0.5f)
				{
					this.Left = false;
					this.Right = true;
				}
				if (this.throttle.m_hand.Input.TouchpadAxes.x < -0.5f)
				{
					this.Left = true;
					this.Right = false;
				}
				if (this.throttle.m_hand.Input.TouchpadAxes.x >= -0.5f && this.throttle.m_hand.Input.TouchpadAxes.x <= 0.5f)
				{
					this.Left = false;
					this.Right = false;
				}
			}
			else
			{
				if (this.throttle.m_hand == null)
				{
					this.Left = false;
					this.Right = false;
				}
			}
			// Visuals are offset by maxangle, so steerAngle from −maxangle to +maxangle maps to 0
			// to 2×maxangle. With maxangle 20, centred steering gives 20° and full right gives
			// 40°, and the side rudders turn the opposite way. They use the steer angle from
			// before this frame's change.
			this.rudM.transform.localEulerAngles = new Vector3(this.wM.steerAngle + this.maxangle, 0f, 0f);
			this.rudL.transform.localEulerAngles = new Vector3(-(this.wM.steerAngle + this.maxangle), 0f, 0f);
			this.rudR.transform.localEulerAngles = new Vector3(-(this.wM.steerAngle + this.maxangle), 0f, 0f);
			this.frontgear.transform.localEulerAngles = new Vector3(0f, 0f, this.wM.steerAngle + this.maxangle);
			// Held input turns the wheel at 25° per second, so reaching the default 20° limit from
			// centre takes 0.8 s. On release, SmoothDamp brings it back over about a second.
			if (this.Left && !this.Right)
			{
				this.wM.steerAngle -= 25f * Time.deltaTime;
			}
			if (!this.Left && this.Right)
			{
				this.wM.steerAngle += 25f * Time.deltaTime;
			}
			if (!this.Left && !this.Right)
			{
				this.wM.steerAngle = Mathf.SmoothDamp(this.wM.steerAngle, 0f, ref this.currentvel, 1f);
			}
			// The clamp comes after the change, so both the stepped and damped paths end within
			// ±maxangle.
			if (this.wM.steerAngle > this.maxangle)
			{
				this.wM.steerAngle = this.maxangle;
			}
			if (this.wM.steerAngle < -this.maxangle)
			{
				this.wM.steerAngle = -this.maxangle;
			}
			// Both main wheels get torque of ten times the throttle stick's z angle: 30° gives
			// 300. Angles past 180 read as large positive values, not negative ones.
			this.wl.motorTorque = 10f * this.thrstick.transform.localEulerAngles.z;
			this.wr.motorTorque = 10f * this.thrstick.transform.localEulerAngles.z;
		}
	}
}
