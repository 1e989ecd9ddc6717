/*
 * Runs a missile lock-and-launch cycle each physics step while a safety control sits at 23–27°. A
 * capsule cast along TargettingDirection picks the nearest AI entity as the locking candidate. A
 * countdown in cd then turns that candidate into a locked target, and the lock drops if the target
 * leaves the off-axis cone. Audio follows this state: a search tone while a candidate exists and a
 * target tone once locked. With a lock, pulling the trigger on the hand holding Stick, or else on
 * the OBR's hand, spawns a missile at the next pylon and restarts the cycle.
 */
using System;
using FistVR;
using UnityEngine;
namespace PrineRen
{
	public class R73Ctrl : MonoBehaviour
	{
		public GameObject missile;
		public GameObject TriggerSafety;
		public FVRInteractiveObject Stick;
		public Transform Pylon1;
		public Transform Pylon2;
		public Transform Pylon3;
		public Transform Pylon4;
		public GameObject Pylon1Geo;
		public GameObject Pylon2Geo;
		public GameObject Pylon3Geo;
		public GameObject Pylon4Geo;
		public GameObject HMD;
		public OpenBoltReceiver OBR;
		public AIEntity m_targetEntity;
		public AIEntity m_lockingEntity;
		public AudioSource AudSource_TargetSound;
		public AudioSource AudSource_SearchSound;
		public Transform TargettingDirection;
		public LayerMask TargettingLM;
		public GameObject FunnelSight;
		public GameObject headref;
		[Tooltip("下一发从第几号挂架发射，1~4")]
		public int num = 1;
		[Tooltip("从开始搜索到锁定所需的时间（秒）")]
		public float cd = 3f;
		[Header("搜索参数")]
		public float searchRadius = 20f;
		public float maxSearchDistance = 2000f;
		public float minSearchDistance = 5f;
		public float maxOffAxisAngle = 45f;
		[Tooltip("目标丢失多久后才真正解锁（秒），避免单帧丢失导致抖动")]
		public float lockGraceTime = 0.5f;
		[Header("发射参数")]
		[Tooltip("扳机阈值，超过该值即视为发射")]
		public float fireTriggerThreshold = 0.5f;
		private float lostTimer = 0f;
		private void FixedUpdate()
		{
			// Every step overwrites the OBR's first three fire-selector modes, setting two to Safe
			// and the third to Burst, so the receiver needs at least three modes.
			this.OBR.FireSelector_Modes[0].ModeType = OpenBoltReceiver.FireSelectorModeType.Safe;
			this.OBR.FireSelector_Modes[1].ModeType = OpenBoltReceiver.FireSelectorModeType.Safe;
			this.OBR.FireSelector_Modes[2].ModeType = OpenBoltReceiver.FireSelectorModeType.Burst;
			// localEulerAngles gives 0–360, so angles above 180 are shifted to negatives: 335
			// becomes −25, which lies outside the armed band.
			float safetyAngle = this.TriggerSafety.transform.localEulerAngles.x;
			if (safetyAngle > 180f)
			{
				safetyAngle -= 360f;
			}
			// Leaving the band wipes all lock state and sets the countdown back to 3, so re-arming
			// starts a full search.
			if (!(safetyAngle >= 23f && safetyAngle <= 27f))
			{
				this.HMD.SetActive(false);
				this.m_targetEntity = null;
				this.m_lockingEntity = null;
				this.lostTimer = 0f;
				this.cd = 3f;
				this.StopAllAudio();
			}
			else
			{
				this.HMD.SetActive(true);
				Vector3 position = this.TargettingDirection.position;
				Vector3 forward = this.TargettingDirection.forward;
				// The capsule reaches maxSearchDistance ahead with radius searchRadius. Triggers
				// are included, and only layers in TargettingLM are hit.
				Collider[] hits = Physics.OverlapCapsule(position, position + forward * this.maxSearchDistance, this.searchRadius, this.TargettingLM, QueryTriggerInteraction.Collide);
				AIEntity closestEntity = null;
				float closestDistance = float.MaxValue;
				for (int i = 0; i < hits.Length; i++)
				{
					// Distance is taken to each collider's transform, not to the hit point. Hits
					// nearer than minSearchDistance are skipped, and the entity lookup runs only
					// for a hit closer than the best so far.
					float distance = Vector3.Distance(hits[i].transform.position, position);
					if (distance >= this.minSearchDistance && distance < closestDistance)
					{
						AIEntity candidate = this.ResolveAIEntity(hits[i]);
						if (candidate != null)
						{
							closestEntity = candidate;
							closestDistance = distance;
						}
					}
				}
				// A step with no candidate only adds to lostTimer. The candidate is dropped after
				// lockGraceTime of continuous misses, which is 0.5 s by default.
				if (closestEntity != null)
				{
					this.m_lockingEntity = closestEntity;
					this.lostTimer = 0f;
				}
				else
				{
					this.lostTimer += Time.fixedDeltaTime;
					if (this.lostTimer >= this.lockGraceTime)
					{
						this.m_lockingEntity = null;
					}
				}
				// The countdown runs only while a candidate exists and nothing is locked; with a
				// 0.02 s fixed step, 3 s takes 150 steps. A different nearest entity can take over
				// mid-count without restarting it. Every reset writes 3, whatever cd started at.
				if (this.m_lockingEntity != null && this.m_targetEntity == null)
				{
					this.cd -= Time.fixedDeltaTime;
					if (this.cd <= 0f)
					{
						this.cd = 0f;
						this.m_targetEntity = this.m_lockingEntity;
					}
				}
				else
				{
					if (this.m_lockingEntity == null && this.m_targetEntity == null)
					{
						this.cd = 3f;
					}
				}
				// The cone is measured from TargettingDirection's position and forward. At
				// maxOffAxisAngle or more, 45° by default, both the lock and the candidate clear.
				if (this.m_targetEntity != null)
				{
					Vector3 toTarget = this.m_targetEntity.transform.position - position;
					float offAxisAngle = Vector3.Angle(toTarget, forward);
					if (offAxisAngle >= this.maxOffAxisAngle)
					{
						this.m_targetEntity = null;
						this.m_lockingEntity = null;
						this.lostTimer = 0f;
						this.cd = 3f;
					}
				}
				this.UpdateAudio();
				this.TryFire();
			}
		}
		/// <summary>
		/// Each source is started only when it is not already playing, so calling this every step
		/// keeps one continuous play instead of restarting it.
		/// </summary>
		private void UpdateAudio()
		{
			if (this.m_targetEntity != null)
			{
				if (this.AudSource_SearchSound != null && this.AudSource_SearchSound.isPlaying)
				{
					this.AudSource_SearchSound.Stop();
				}
				if (this.AudSource_TargetSound != null && !this.AudSource_TargetSound.isPlaying)
				{
					this.AudSource_TargetSound.Play();
				}
			}
			else
			{
				if (this.m_lockingEntity != null)
				{
					if (this.AudSource_TargetSound != null && this.AudSource_TargetSound.isPlaying)
					{
						this.AudSource_TargetSound.Stop();
					}
					if (this.AudSource_SearchSound != null && !this.AudSource_SearchSound.isPlaying)
					{
						this.AudSource_SearchSound.Play();
					}
				}
				else
				{
					this.StopAllAudio();
				}
			}
		}
		private void StopAllAudio()
		{
			if (this.AudSource_SearchSound != null && this.AudSource_SearchSound.isPlaying)
			{
				this.AudSource_SearchSound.Stop();
			}
			if (this.AudSource_TargetSound != null && this.AudSource_TargetSound.isPlaying)
			{
				this.AudSource_TargetSound.Stop();
			}
		}
		/// <summary>
		/// Stops the sounds when the component is disabled, since FixedUpdate no longer runs to
		/// silence them.
		/// </summary>
		private void OnDisable()
		{
			this.StopAllAudio();
		}
		/// <summary>
		/// Looks on the collider's own object, then up its parents, then down its children, and
		/// returns null when none of them has an AIEntity.
		/// </summary>
		private AIEntity ResolveAIEntity(Collider col)
		{
			AIEntity component = col.GetComponent<AIEntity>();
			AIEntity result;
			if (component != null)
			{
				result = component;
			}
			else
			{
				component = col.GetComponentInParent<AIEntity>();
				if (component != null)
				{
					result = component;
				}
				else
				{
					result = col.GetComponentInChildren<AIEntity>();
				}
			}
			return result;
		}
		private void TryFire()
		{
			if (this.m_targetEntity != null)
			{
				// Prefers the hand holding Stick and falls back to the OBR's hand; with neither,
				// nothing fires.
				FVRViveHand hand = null;
				if (this.Stick != null && this.Stick.m_isHeld && this.Stick.m_hand != null)
				{
					hand = this.Stick.m_hand;
				}
				else
				{
					if (this.OBR != null && this.OBR.m_hand != null)
					{
						hand = this.OBR.m_hand;
					}
				}
				if (hand != null)
				{
					if (hand.Input.TriggerFloat > this.fireTriggerThreshold)
					{
						Transform pylon = null;
						GameObject pylonGeo = null;
						// num picks the pylon, and any value outside 1–4 selects none. After
						// firing from pylon 4, num becomes 5 and further trigger pulls do nothing.
						if (this.num == 1)
						{
							pylon = this.Pylon1;
							pylonGeo = this.Pylon1Geo;
						}
						else
						{
							if (this.num == 2)
							{
								pylon = this.Pylon2;
								pylonGeo = this.Pylon2Geo;
							}
							else
							{
								if (this.num == 3)
								{
									pylon = this.Pylon3;
									pylonGeo = this.Pylon3Geo;
								}
								else
								{
									if (this.num == 4)
									{
										pylon = this.Pylon4;
										pylonGeo = this.Pylon4Geo;
									}
								}
							}
						}
						if (pylon != null && pylonGeo != null)
						{
							// The missile spawns at the pylon's pose and the pylon geometry is
							// hidden. Fire is passed the locked entity only when the spawned
							// object has a StingerMissile.
							GameObject missileObject = Instantiate(this.missile, pylon.position, pylon.rotation);
							pylonGeo.SetActive(false);
							StingerMissile stinger = missileObject.GetComponent<StingerMissile>();
							if (stinger != null)
							{
								stinger.Fire(this.m_targetEntity);
							}
							// Clearing the lock after a launch means the next shot needs a fresh
							// countdown, so a held trigger does not empty every pylon at once.
							this.num++;
							this.m_targetEntity = null;
							this.m_lockingEntity = null;
							this.lostTimer = 0f;
							this.cd = 3f;
						}
					}
				}
			}
		}
	}
}
