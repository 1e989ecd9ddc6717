/*
 * Flies a missile through timed phases driven by a countdown that starts at 27 and drops by
 * elapsed seconds each frame. Every frame it looks up the scene objects named AIM54Mark and
 * F14DRadar, copies the radar's target references into link and enemy, and then picks one
 * behavior. It either thrusts with physics along its own forward axis, or turns toward link, enemy
 * or ownmark at m_rotspeed degrees per second while moving itself by m_speed, or detonates.
 * Detonation spawns the explode and explosion prefabs and destroys the missile, either on a
 * collision or, while a mark exists, near a target or late in the countdown.
 */
using FistVR;
using UnityEngine;

namespace PrineRen
{
    public class AIM54Missile : MonoBehaviour
    {
        public AIM54guide2 guide;
        public SosigLink link;
        public GameObject enemy;
        public Rigidbody rocket;
        public GameObject roc;
        public GameObject explosion;
        public GameObject explode;
        public GameObject mark;
        public GameObject ownmark;
        /// <summary>
        /// Flight clock in seconds: above 25 is the boost phase (about the first 2 seconds), homing
        /// starts below 24 (after about 3 seconds), and at 5 or less the visuals switch from
        /// subrocket to mainrocket.
        /// </summary>
        public float countdown = 27;
        public GameObject subrocket = null;
        public GameObject mainrocket = null;

        public float m_speed = 10;    // ミサイルの飛翔速度
        public float acc = 25f;    // ミサイルの加速度
        public float m_rotspeed = 25f; // ミサイルの旋回速度

        // Start is called before the first frame update
        void Start()
        {
            subrocket.SetActive(true);
            mainrocket.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
            // Looked up by name every frame; whether mark is null decides between homing straight
            // on the target and homing on ownmark below.
            mark = GameObject.Find("AIM54Mark");
            GameObject radar = GameObject.Find("F14DRadar");
            guide = radar != null ? radar.GetComponent<AIM54guide2>() : null;
            if (guide != null)
            {
                // Targets are only copied when the radar offers one, so link and enemy keep their
                // last value after the radar stops offering one.
                if (guide.sosigLink != null)
                {
                    link = guide.sosigLink;
                }
                if(guide.enemy1 != null)
                {
                    enemy = guide.enemy1;
                }

            }
            if(countdown > 25)
            {
                // An impulse of 100 is applied on every frame of the boost phase, so the total
                // boost grows with the frame rate.
                rocket.AddRelativeForce(new Vector3(0, 0, 100), ForceMode.Impulse);
                ownmark.SetActive(false);
            }
            if (countdown < 25 && mark == null)
            {
                rocket.AddRelativeForce(new Vector3(0, 0, 200), ForceMode.Force);
                ownmark.SetActive(false);
            }
            // Homing on link runs only without an enemy; when both are set, the enemy branch below
            // steers instead.
            if (countdown < 24 && link != null && enemy == null)
            {
                // ターゲットの方向を計算
                Vector3 direction = (link.transform.position - transform.position).normalized;

                // 回転にかかる時間
                float time = Vector3.Angle(transform.forward, direction) / m_rotspeed;

                // 回転補正
                if (time > 0.01f || time < -0.01f)
                {
                    // time is how long the remaining angle takes at m_rotspeed degrees per second,
                    // so slerping by deltaTime/time turns about m_rotspeed × deltaTime degrees per
                    // frame. Example: 50° off at 25 °/s gives time 2, and at deltaTime 0.02 the
                    // fraction 0.01 turns 0.5°. Below 0.25° the else branch snaps onto the target
                    // and adds acc × deltaTime to m_speed.
                    transform.forward =
                        Vector3.Slerp(transform.forward, direction, Time.deltaTime / time).normalized;
                }
                else
                {
                    // ミサイルを加速する
                    m_speed += acc * Time.deltaTime;
                    transform.forward =
                        Vector3.Slerp(transform.forward, direction, 1.0f).normalized;
                }

                // 前進 (速度は時間によって増加)
                transform.position += transform.forward * m_speed * Time.deltaTime;
            }
            // Same steering as the link branch, aimed at enemy; m_speed keeps its gains across
            // branches, and the position step moves the transform directly on top of the
            // rigidbody's own motion.
            if (countdown < 24 && enemy != null)
            {
                // ターゲットの方向を計算
                Vector3 direction = (enemy.transform.position - transform.position).normalized;

                // 回転にかかる時間
                float time = Vector3.Angle(transform.forward, direction) / m_rotspeed;

                // 回転補正
                if (time > 0.01f || time < -0.01f)
                {
                    transform.forward =
                        Vector3.Slerp(transform.forward, direction, Time.deltaTime / time).normalized;
                }
                else
                {
                    // ミサイルを加速する
                    m_speed += acc * Time.deltaTime;
                    transform.forward =
                        Vector3.Slerp(transform.forward, direction, 1.0f).normalized;
                }

                // 前進 (速度は時間によって増加)
                transform.position += transform.forward * m_speed * Time.deltaTime;
            }
            // With nothing to home on and no mark, the missile keeps thrusting straight ahead.
            if (countdown < 24 &&link == null && mark == null && ownmark.activeInHierarchy == false && enemy == null)
            {

                rocket.AddRelativeForce(new Vector3(0, 0, 200), ForceMode.Force);
            }
            // With a mark present the missile homes on ownmark instead of the target itself.
            if(countdown < 25 && mark != null)
            {

                // Steering uses ownmark where the previous frame left it, since it is moved onto
                // the target further down.
                if (ownmark.activeInHierarchy)
                {
                    // ターゲットの方向を計算
                    Vector3 direction = (ownmark.transform.position - transform.position).normalized;

                    // 回転にかかる時間
                    float time = Vector3.Angle(transform.forward, direction) / m_rotspeed;

                    // 回転補正
                    if (time > 0.01f || time < -0.01f)
                    {
                        transform.forward =
                            Vector3.Slerp(transform.forward, direction, Time.deltaTime / time).normalized;
                    }
                    else
                    {
                        // ミサイルを加速する
                        m_speed += acc * Time.deltaTime;
                        transform.forward =
                            Vector3.Slerp(transform.forward, direction, 1.0f).normalized;
                    }

                    // 前進 (速度は時間によって増加)
                    transform.position += transform.forward * m_speed * Time.deltaTime;
                }
                if (mark.activeInHierarchy)
                {
                    // With an enemy set, ownmark always ends on the enemy. With only a link, it
                    // goes to the link.
                    ownmark.SetActive(true);
                   
                    if(link != null)
                    {
                        ownmark.transform.position = link.transform.position;
                    }
                    if(enemy != null)
                    {
                        ownmark.transform.position = enemy.transform.position;
                    }
                    // roc is destroyed as soon as a mark is active.
                    Destroy(roc);
                }
                // Mark present but inactive and no ownmark shown: keep thrusting forward.
                if (!mark.activeInHierarchy && !ownmark.activeInHierarchy)
                {

                    rocket.AddRelativeForce(new Vector3(0, 0, 200), ForceMode.Force);
                }
            }
            if (mark != null)
            {
                if (countdown <= 0)
                {
                    countdown = 0;
                }
                if (link != null)
                {
                    // Fuse: within 2.5 units of the target, or countdown under 5 (about 22 seconds
                    // after spawn). Both fuse checks sit inside the mark test, so without a mark
                    // only a collision detonates the missile.
                    if (Vector3.Distance(this.transform.position, link.gameObject.transform.position) < 2.5f || countdown < 5)
                    {
                        GameObject.Instantiate(explode, transform.position, transform.rotation);
                        GameObject.Instantiate(explosion, transform.position, transform.rotation);

                        Destroy(gameObject);
                        // Destroy waits for the frame's end; this keeps the enemy check below from
                        // making a second pair of explosions.
                        return;
                    }
                }
                if(enemy != null)
                {
                    if (Vector3.Distance(this.transform.position, enemy.gameObject.transform.position) < 2.5f || countdown < 5)
                    {
                        GameObject.Instantiate(explode, transform.position, transform.rotation);
                        GameObject.Instantiate(explosion, transform.position, transform.rotation);

                        Destroy(gameObject);
                    }
                }
            }

            // At 60 frames per second each frame takes about 0.0167 off; from 27 the countdown
            // reaches 5 after 22 seconds.
            countdown -= 1 * Time.deltaTime;
            if(countdown <= 5)
            {
                subrocket.SetActive(false);
                mainrocket.SetActive(true);
            }
        }
        /// <summary>
        /// Any collision detonates, regardless of phase or countdown.
        /// </summary>
        public void OnCollisionEnter(Collision collision)
        {
            GameObject.Instantiate(explode, transform.position, transform.rotation);
            GameObject.Instantiate(explosion, transform.position, transform.rotation);

            Destroy(gameObject);
        }
    }
}
