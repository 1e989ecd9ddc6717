using UnityEngine;
using FistVR;
namespace PrineRen
{
	/// <summary>
	/// Cockpit warnings, vapour effect, nose-wheel steering, rudder visuals and wheel drive, all
	/// read from transform angles of cockpit parts.
	/// </summary>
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
		public float[] Y;
		public float num;
		public GameObject AltWarn;
		public GameObject OverG;
		public GameObject MaxAOA;
		public GameObject MinSpeed;
		public GameObject CheckGear;
		public float maxAOAvalue;
		public float maxangle = 20f;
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
			// The airspeed needle's Y angle serves as the speed value throughout; the target
			// marker moves half a unit per degree.
			this.targ.transform.localPosition = new Vector3(0f, 0f, this.AltWarnSystem.airspeed.transform.localEulerAngles.y * 0.5f);
			this.cloud.SetColor("_Color", new Color(1f, 1f, 1f, this.cl));
			// Frame counter advancing 100 per second and wrapping after maxnum; Y needs at least
			// maxnum+1 entries, since num can reach maxnum before it wraps.
			this.num += 100f * Time.deltaTime;
			bool flag = this.num > (float)this.maxnum;
			if (flag)
			{
				this.num = 0f;
			}
			this.cloud.mainTextureOffset = new Vector2(0f, this.Y[(int)this.num]);
			bool flag2 = this.AltWarnSystem.airspeed.transform.localEulerAngles.y >= 100f && this.StickX.transform.localEulerAngles.x >= 25f;
			if (flag2)
			{
				// Vapour fades in at 5% per frame once speed is 100 or more and the stick is
				// pulled 25 degrees or more, and fades out otherwise.
				this.cl = Mathf.Lerp(this.cl, 1f, 0.05f);
			}
			bool flag3 = this.AltWarnSystem.airspeed.transform.localEulerAngles.y < 100f || this.StickX.transform.localEulerAngles.x < 25f;
			if (flag3)
			{
				this.cl = Mathf.Lerp(this.cl, 0f, 0.05f);
			}
			// Warnings have a priority: AltWarn yields to CheckGear, OverG, MinSpeed and MaxAOA;
			// CheckGear yields to the last three, MinSpeed to OverG and MaxAOA, and OverG to
			// MaxAOA.
			bool flag4 = this.AltWarnSystem.gear.transform.localEulerAngles.x <= 45f;
			if (flag4)
			{
				bool flag5 = !this.CheckGear.activeInHierarchy && !this.OverG.activeInHierarchy && !this.MinSpeed.activeInHierarchy && !this.MaxAOA.activeInHierarchy;
				if (flag5)
				{
					this.AltWarn.SetActive(true);
				}
				else
				{
					bool flag6 = this.CheckGear.activeInHierarchy || this.OverG.activeInHierarchy || this.MinSpeed.activeInHierarchy || this.MaxAOA.activeInHierarchy;
					if (flag6)
					{
						this.AltWarn.SetActive(false);
					}
				}
			}
			else
			{
				bool flag7 = this.AltWarnSystem.gear.transform.localEulerAngles.x > 45f;
				if (flag7)
				{
					this.AltWarn.SetActive(false);
				}
			}
			// CheckGear fires with the gear lever past 20 degrees, speed at 120 or more, and the
			// gear angle at 45 or below.
			bool flag8 = this.gearlever.transform.localEulerAngles.x > 20f && this.AltWarnSystem.airspeed.transform.localEulerAngles.y >= 120f && this.AltWarnSystem.gear.transform.localEulerAngles.x <= 45f;
			if (flag8)
			{
				bool flag9 = !this.OverG.activeInHierarchy && !this.MinSpeed.activeInHierarchy && !this.MaxAOA.activeInHierarchy;
				if (flag9)
				{
					this.CheckGear.SetActive(true);
				}
				else
				{
					bool flag10 = this.OverG.activeInHierarchy || this.MinSpeed.activeInHierarchy || this.MaxAOA.activeInHierarchy;
					if (flag10)
					{
						this.CheckGear.SetActive(false);
					}
				}
			}
			bool flag11 = this.gearlever.transform.localEulerAngles.x < 20f || this.AltWarnSystem.airspeed.transform.localEulerAngles.y < 120f || this.AltWarnSystem.gear.transform.localEulerAngles.x > 45f;
			if (flag11)
			{
				this.CheckGear.SetActive(false);
			}
			bool flag12 = this.AltWarnSystem.airspeed.transform.localEulerAngles.y < 120f && this.AltWarnSystem.gear.transform.localEulerAngles.x > 45f;
			if (flag12)
			{
				bool flag13 = !this.OverG.activeInHierarchy && !this.MaxAOA.activeInHierarchy;
				if (flag13)
				{
					this.MinSpeed.SetActive(true);
				}
				else
				{
					bool flag14 = this.OverG.activeInHierarchy || this.MaxAOA.activeInHierarchy;
					if (flag14)
					{
						this.MinSpeed.SetActive(false);
					}
				}
			}
			else
			{
				bool flag15 = this.AltWarnSystem.airspeed.transform.localEulerAngles.y >= 120f || this.AltWarnSystem.gear.transform.localEulerAngles.x <= 45f;
				if (flag15)
				{
					this.MinSpeed.SetActive(false);
				}
			}
			// OverG triggers at half of maxAOAvalue, but only from speed 120 upward.
			bool flag16 = this.AOA.transform.localEulerAngles.x >= 0.5f * this.maxAOAvalue && this.AltWarnSystem.airspeed.transform.localEulerAngles.y >= 120f;
			if (flag16)
			{
				bool flag17 = !this.MaxAOA.activeInHierarchy;
				if (flag17)
				{
					this.OverG.SetActive(true);
				}
				else
				{
					bool activeInHierarchy = this.MaxAOA.activeInHierarchy;
					if (activeInHierarchy)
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
			bool flag18 = this.AOA.transform.localEulerAngles.x >= this.maxAOAvalue;
			if (flag18)
			{
				this.MaxAOA.SetActive(true);
			}
			else
			{
				this.MaxAOA.SetActive(false);
			}
			bool flag19 = this.throttle.m_hand != null;
			if (flag19)
			{
				// The throttle touchpad steers: beyond plus or minus 0.5 picks a side, the middle
				// band or a released throttle centres the wheel.
				bool flag20 = this.throttle.m_hand.Input.TouchpadAxes.x > 0.5f;
				if (flag20)
				{
					this.Left = false;
					this.Right = true;
				}
				bool flag21 = this.throttle.m_hand.Input.TouchpadAxes.x < -0.5f;
				if (flag21)
				{
					this.Left = true;
					this.Right = false;
				}
				bool flag22 = this.throttle.m_hand.Input.TouchpadAxes.x >= -0.5f && this.throttle.m_hand.Input.TouchpadAxes.x <= 0.5f;
				if (flag22)
				{
					this.Left = false;
					this.Right = false;
				}
			}
			else
			{
				bool flag23 = this.throttle.m_hand == null;
				if (flag23)
				{
					this.Left = false;
					this.Right = false;
				}
			}
			// Rudders and nose gear are drawn with a fixed maxangle offset, so a centred wheel
			// shows as maxangle degrees.
			this.rudM.transform.localEulerAngles = new Vector3(this.wM.steerAngle + this.maxangle, 0f, 0f);
			this.rudL.transform.localEulerAngles = new Vector3(-(this.wM.steerAngle + this.maxangle), 0f, 0f);
			this.rudR.transform.localEulerAngles = new Vector3(-(this.wM.steerAngle + this.maxangle), 0f, 0f);
			this.frontgear.transform.localEulerAngles = new Vector3(0f, 0f, this.wM.steerAngle + this.maxangle);
			bool flag24 = this.Left && !this.Right;
			if (flag24)
			{
				// Steering moves 25 degrees per second, returns to centre with SmoothDamp over
				// about 1 second, and is then clamped to plus or minus maxangle.
				this.wM.steerAngle -= 25f * Time.deltaTime;
			}
			bool flag25 = !this.Left && this.Right;
			if (flag25)
			{
				this.wM.steerAngle += 25f * Time.deltaTime;
			}
			bool flag26 = !this.Left && !this.Right;
			if (flag26)
			{
				this.wM.steerAngle = Mathf.SmoothDamp(this.wM.steerAngle, 0f, ref this.currentvel, 1f);
			}
			bool flag27 = this.wM.steerAngle > this.maxangle;
			if (flag27)
			{
				this.wM.steerAngle = this.maxangle;
			}
			bool flag28 = this.wM.steerAngle < -this.maxangle;
			if (flag28)
			{
				this.wM.steerAngle = -this.maxangle;
			}
			// Wheel torque is 10 per degree of throttle Z angle; with angles from 0 to 360 it is
			// never negative.
			this.wl.motorTorque = 10f * this.thrstick.transform.localEulerAngles.z;
			this.wr.motorTorque = 10f * this.thrstick.transform.localEulerAngles.z;
		}
	}
}
