/*
 * Draws a cannon aiming funnel: two lines showing where bullets fired earlier from the muzzle are
 * now, at a fixed wingspan apart, as seen through a HUD window. LateUpdate stores muzzle poses in
 * a ring buffer. On every camera's post-render, Render filters the camera, caches left-eye
 * matrices and finds the window outline in pixels. It then calls PrepareBallistics and Compute,
 * which traces shots fired from interpolated past poses and projects their edge points onto a
 * plane ahead of the script. Draw clips each segment to the window and screen rectangle, and
 * SubmitVertex turns the result back into world vertices on that plane. Compute sets
 * maximumFlightTime, and LateUpdate uses it to decide how much history to keep.
 */
using System;
using FistVR;
using UnityEngine;
using UnityEngine.VR;

// 机炮漏斗准星/测距误差线：把机炮弹道投射到飞机前方 100 米的成像平面上。
namespace ElveFen
{
    public partial class CannonFunnelSight : MonoBehaviour
    {
        /// <summary>
        /// Optional; when empty, Render uses the eye position taken from the camera's view matrix.
        /// </summary>
        [Header("引用")]
        public Transform Head;
        public Transform muzzleTransform;
        /// <summary>
        /// Supplies the muzzle point velocity stored in each pose and the angular velocity used by
        /// Extrapolate; when null, the velocity is zero and rotation is not extrapolated.
        /// </summary>
        public Rigidbody sourceRigidbody;

        /// <summary>
        /// Used only when it has keys; StepVelocity evaluates it at speed × 0.00291545.
        /// </summary>
        [Tooltip("留空时读取游戏 AM.BDCC；离线预览需填写相同的 Mach -> Cd 曲线。")]
        public AnimationCurve dragCoefficientOverride;

        [Header("弹道（米、秒）")]
        public float muzzleSpeed = 720f;
        public float bulletMass = 0.11f;
        /// <summary>
        /// Only x is read for ballistics, as the diameter of the drag area; OnValidate restores all
        /// three values.
        /// </summary>
        public Vector3 bulletDimensions = new Vector3(0.02f, 0.02f, 0.085f);
        public float frontArea = Mathf.PI * 0.01f * 0.01f;
        public BallisticProjectileType projectileType = BallisticProjectileType.AP;
        public float keTotalForHit = 28512f;
        public float kePerSquareMeterBase = 6482.608f;
        /// <summary>
        /// Scales each step's displacement and the first flight-time guess, but not the velocity
        /// used for drag; OnValidate keeps it at 0.001 or more.
        /// </summary>
        public float flightVelocityMultiplier = 1f;
        public float airDragMultiplier = 1f;
        public float gravityMultiplier = 1f;
        /// <summary>
        /// When the game's simulation options exist, the gravity mode replaces the gravity field
        /// for the four listed modes.
        /// </summary>
        public bool useGameGravityMode = true;

        [Tooltip("Fire() 不继承载机速度；仅当机炮代码另行叠加速度时开启。")]
        public bool inheritAircraftVelocity;
        /// <summary>
        /// Sample ranges are spaced geometrically between these two values, so minRange must stay
        /// above zero.
        /// </summary>
        public float minRange = 25f;
        public float maxRange = 500f;
        public float gravity = 9.81f;
        public float targetWingspan = 5f;
        /// <summary>
        /// Compute clamps this again to 10–512 and reallocates its arrays when the value changes.
        /// </summary>
        [Range(10, 512)] public int sampleCount = 256;

        [Header("HUD 实体窗口（脚本本地坐标，单位米）")]
        public Transform windowTransform;
        /// <summary>
        /// The first Render may push this forward, and OnValidate keeps it below projectionDistance
        /// by 0.01 m.
        /// </summary>
        public float windowDistance = 0.5f; // 省略 Window Transform 时使用
        public Vector2 windowOffset = Vector2.zero; // 由玻璃中心向上/下/左/右偏移
        public Vector2 windowSize = new Vector2(0.3f, 0.24f); // 按实际 HUD 玻璃实测调整

        [Header("成像平面：脚本位置前方 100 米")]
        public float projectionDistance = 100f;
        public bool autoPlaceWindowOnStart = true;
        public float initialHeadClearance = 0.5f;

        [Header("附加像素裁剪；负尺寸表示整个相机视口")]
        public Vector2 screenRectOffset = Vector2.zero;
        /// <summary>
        /// A negative component means the full render width or height on that axis only; the
        /// rectangle is also clamped to the render size.
        /// </summary>
        public Vector2 screenRectSize = new Vector2(-1f, -1f);
        [Header("漏斗线")]
        public float lineWidth = 1.5f;
        public Color lineColor = new Color(0.65f, 1f, 0.3f, 0.95f);

        [Header("必须绑定 FunnelLeftEye.shader，确保随游戏资源打包")]
        public Shader funnelLineShader;

        [Header("相机过滤")]
        public string cameraNameFilter = "";
        /// <summary>
        /// Awake splits this on commas once, so later changes are not seen; entries are trimmed,
        /// and empty entries are ignored.
        /// </summary>
        public string cameraNameExclude = "Reflection,Preview";

        [Header("VR：项目使用 Single Pass 时勾选；Multi Pass 时取消")]
        public bool singlePassStereo = true;

        private struct Pose
        {
            public float time;
            public Vector3 position;
            public Vector3 velocity;
            public Quaternion rotation;
        }

        /// <summary>
        /// Also caps the number of integration steps in TraceToRange.
        /// </summary>
        private const int HistoryCapacity = 4096;
        private readonly Pose[] history = new Pose[HistoryCapacity];
        /// <summary>
        /// Ring-buffer index of the oldest pose; entries run in increasing time from here.
        /// </summary>
        private int historyStart;
        private int historyCount;

        private Material material;
        /// <summary>
        /// World points on the projection plane for the funnel's left and right edges, one per
        /// sample, with a matching flag in valid.
        /// </summary>
        private Vector3[] left;
        private Vector3[] right;
        private bool[] valid;
        /// <summary>
        /// Window corners in pixels, put in counterclockwise order by Render; the clipper relies on
        /// this order.
        /// </summary>
        private readonly Vector2[] boundary = new Vector2[4];
        /// <summary>
        /// Clipping eight edges of a convex shape adds at most one vertex per edge, so the 4-vertex
        /// quad grows to at most 12 here.
        /// </summary>
        private readonly Vector2[] clipA = new Vector2[16];
        private readonly Vector2[] clipB = new Vector2[16];
        private string[] excluded;
        /// <summary>
        /// Left-eye matrices for the current camera. Render sets them and SubmitVertex reads them.
        /// </summary>
        private Matrix4x4 renderView;
        private Matrix4x4 renderProjection;
        private Matrix4x4 inverseRenderVP;
        private Vector3 renderEyePosition;
        private int renderWidth;
        private int renderHeight;
        private bool warnedHead;
        private bool windowInitialized;
        private AnimationCurve activeDragCurve;
        private bool dragCurveWarning;
        private float activeGravity;
        private float predictionStep;
        /// <summary>
        /// The longest flight time from the last Compute; LateUpdate keeps at least this much
        /// history.
        /// </summary>
        private float maximumFlightTime;

        private void Awake()
        {
            if (sourceRigidbody == null) sourceRigidbody = GetComponentInParent<Rigidbody>();
            if (muzzleTransform == null) muzzleTransform = transform;
            muzzleSpeed = 720f;
            bulletMass = 0.110f;
            minRange = 25f;
            maxRange = 500f;
            targetWingspan = 5f;
            projectionDistance = 100f;
            // The exclusion list is cached here and not rebuilt from the field afterwards.
            excluded = string.IsNullOrEmpty(cameraNameExclude) ? new string[0] : cameraNameExclude.Split(',');

            const string shaderName = "ElveFen/FunnelLeftEye";
            Shader shader = funnelLineShader != null ? funnelLineShader : Shader.Find(shaderName);
            if (shader == null || !shader.isSupported)
            {
                Debug.LogError("CannonFunnelSight: 缺少或不支持 FunnelLeftEye shader，请绑定 funnelLineShader 并将它随资源打包。", this);
                enabled = false;
                return;
            }
            // Hidden and not saved; OnDestroy releases it.
            material = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
        }

        private void OnEnable()
        {
            // Clears history so poses from before the disable are not interpolated. Also makes the
            // window auto-placement run again on the next render.
            historyCount = 0;
            windowInitialized = false;
            warnedHead = false;
            // Camera.onPostRender fires for every camera, so Render does its own filtering.
            Camera.onPostRender += Render;
        }

        private void OnDisable()
        {
            Camera.onPostRender -= Render;
            historyCount = 0;
        }

        private void OnDestroy()
        {
            if (material != null) Destroy(material);
        }

        private Pose CurrentPose()
        {
            // The velocity is the rigidbody's velocity at the muzzle point, which includes
            // rotation about its centre of mass.
            return new Pose
            {
                time = Time.time,
                position = muzzleTransform.position,
                rotation = muzzleTransform.rotation,
                velocity = sourceRigidbody != null ? sourceRigidbody.GetPointVelocity(muzzleTransform.position) : Vector3.zero
            };
        }

        private void LateUpdate()
        {
            if (muzzleTransform == null) return;
            Pose pose = CurrentPose();
            // Appends at most one pose per distinct Time.time, so a paused clock adds nothing.
            if (historyCount > 0 && pose.time <= history[(historyStart + historyCount - 1) % HistoryCapacity].time) return;
            if (historyCount == HistoryCapacity)
            {
                // When the buffer is full, the oldest pose is dropped to make room.
                historyStart = (historyStart + 1) % HistoryCapacity;
                historyCount--;
            }
            history[(historyStart + historyCount) % HistoryCapacity] = pose;
            ++historyCount;

            // Keeps max(2 s, flight time + 0.5 s) of history. For example, at 10 s with a 1 s
            // flight time the cut-off is 8 s. Only poses whose successor is also older than the
            // cut-off are removed, so one pose at or before it remains as a bracket, and at least
            // two are kept.
            float minimumTime = pose.time - Mathf.Max(2f, maximumFlightTime + 0.5f);
            while (historyCount > 2 && history[(historyStart + 1) % HistoryCapacity].time < minimumTime)
            {
                historyStart = (historyStart + 1) % HistoryCapacity;
                historyCount--;
            }
        }

        private Pose PastPose(float time, Pose current)
        {
            // With no history, it extrapolates from the current pose. Before the oldest stored
            // time, it extrapolates backwards from the oldest pose.
            if (historyCount == 0) return Extrapolate(current, time);
            Pose oldest = history[historyStart];
            if (time < oldest.time) return Extrapolate(oldest, time);

            int low = 0, high = historyCount - 1;
            while (low < high)
            {
                // Rounding mid upward makes low = mid always progress, so the search ends at the
                // last pose whose time is at or before the requested time.
                int mid = (low + high + 1) / 2;
                if (history[(historyStart + mid) % HistoryCapacity].time <= time) low = mid;
                else high = mid - 1;
            }

            Pose a = history[(historyStart + low) % HistoryCapacity];
            // After the newest stored pose, it interpolates towards the live current pose.
            Pose b = low + 1 < historyCount ? history[(historyStart + low + 1) % HistoryCapacity] : current;
            float fraction = b.time > a.time ? Mathf.Clamp01((time - a.time) / (b.time - a.time)) : 0f;
            return new Pose
            {
                time = time,
                position = Vector3.Lerp(a.position, b.position, fraction),
                velocity = Vector3.Lerp(a.velocity, b.velocity, fraction),
                rotation = Quaternion.Slerp(a.rotation, b.rotation, fraction)
            };
        }

        private Pose Extrapolate(Pose pose, float time)
        {
            // Position moves linearly with the stored velocity. Rotation uses the rigidbody's
            // current angular velocity, converted from radians. A negative delta runs both
            // backwards.
            float delta = time - pose.time;
            pose.position += pose.velocity * delta;
            if (sourceRigidbody != null)
            {
                Vector3 w = sourceRigidbody.angularVelocity;
                if (w.sqrMagnitude > 1e-6f)
                    pose.rotation = Quaternion.AngleAxis(w.magnitude * delta * Mathf.Rad2Deg, w.normalized) * pose.rotation;
            }
            pose.time = time;
            return pose;
        }

        private bool ProjectToPlane(Vector3 eye, Vector3 point, out Vector3 projected)
        {
            // The ray from eye through point is scaled to meet the plane that lies
            // projectionDistance ahead along forward. For example, with the eye at the script and
            // a point 50 m ahead, the factor is 2. The call fails when the point does not lie
            // ahead along forward, or when the eye is at or past the plane.
            Vector3 forward = transform.forward;
            Vector3 center = transform.position + forward * projectionDistance;
            Vector3 direction = point - eye;
            float denominator = Vector3.Dot(direction, forward);
            float numerator = Vector3.Dot(center - eye, forward);
            projected = Vector3.zero;
            if (denominator <= 1e-5f || numerator <= 0f) return false;
            projected = eye + direction * (numerator / denominator);
            return true;
        }

        private bool PrepareBallistics()
        {
            // When the curve is missing, it warns once until a curve appears, and the frame draws
            // no funnel.
            activeDragCurve = dragCoefficientOverride != null && dragCoefficientOverride.length > 0
                ? dragCoefficientOverride : AM.BDCC;
            if (activeDragCurve == null || activeDragCurve.length == 0)
            {
                if (!dragCurveWarning)
                    Debug.LogWarning("CannonFunnelSight: AM.BDCC 阻力曲线尚未加载；等待游戏初始化，或绑定相同的 Drag Coefficient Override 曲线。", this);
                dragCurveWarning = true;
                return false;
            }
            dragCurveWarning = false;

            activeGravity = gravity;
            if (useGameGravityMode && GM.Options != null && GM.Options.SimulationOptions != null)
            {
                switch (GM.Options.SimulationOptions.BallisticGravityMode)
                {
                    // Any other mode keeps the gravity field's value.
                    case SimulationOptions.GravityMode.Realistic: activeGravity = 9.81f; break;
                    case SimulationOptions.GravityMode.Playful: activeGravity = 5.0f; break;
                    case SimulationOptions.GravityMode.OnTheMoon: activeGravity = 1.622f; break;
                    case SimulationOptions.GravityMode.None: activeGravity = 0f; break;
                }
            }
            // The trace advances in steps of the physics step, but never smaller than 1 ms.
            predictionStep = Mathf.Max(0.001f, Time.fixedDeltaTime);
            return true;
        }

        private Vector3 StepVelocity(Vector3 velocity, float dt)
        {
            // Gravity is applied first. Drag then only shortens the velocity, and the clamp keeps
            // the new speed between 0 and the old speed, so the direction is kept.
            velocity += Vector3.down * (activeGravity * gravityMultiplier * dt);
            float speed = velocity.magnitude;
            if (speed < 1e-6f) return Vector3.zero;

            float area = Mathf.PI * Mathf.Pow(bulletDimensions.x * 0.5f, 2f);
            float coefficient = activeDragCurve.Evaluate(speed * 0.00291545f);
            // This uses the quadratic form 0.5 × 1.225 × Cd × area × v² / mass. For example, with
            // a 0.02 m diameter, mass 0.11, speed 720 and a curve value of 0.3, the result is
            // about 272 m/s².
            float dragAcceleration = 1.225f * airDragMultiplier * 0.5f * coefficient * area /
                                     Mathf.Max(1e-6f, bulletMass) * speed * speed;
            float newSpeed = Mathf.Clamp(speed - dragAcceleration * dt, 0f, speed);
            return velocity * (newSpeed / speed);
        }

        private bool TraceToRange(Pose launch, float range, out Vector3 center, out float flightTime)
        {
            center = launch.position;
            flightTime = 0f;
            // The shot leaves along the launch pose's forward axis; the aircraft velocity is added
            // only when the flag is set.
            Vector3 velocity = launch.rotation * Vector3.forward * muzzleSpeed;
            if (inheritAircraftVelocity) velocity += launch.velocity;

            float traveled = 0f;
            for (int i = 0; i < HistoryCapacity; ++i)
            {
                // The trace gives up when the bullet has nearly stopped or has fallen below world
                // y = -350.
                if (velocity.magnitude < 0.1f || center.y < -350f) return false;
                velocity = StepVelocity(velocity, predictionStep);
                Vector3 displacement = velocity * (predictionStep * flightVelocityMultiplier);
                float segment = displacement.magnitude;
                if (segment < 1e-6f) return false;

                // Range is path length, not straight-line distance. The last step is cut linearly,
                // and flight time is cut by the same fraction. For example, at 720 m/s with 0.02 s
                // steps, each step covers about 14.4 m.
                if (traveled + segment >= range)
                {
                    float fraction = (range - traveled) / segment;
                    center += displacement * fraction;
                    flightTime += predictionStep * fraction;
                    return true;
                }
                center += displacement;
                traveled += segment;
                flightTime += predictionStep;
            }
            // Reaching HistoryCapacity steps without covering the range counts as a failure.
            return false;
        }

        private void Compute()
        {
            int n = Mathf.Clamp(sampleCount, 10, 512);
            if (left == null || left.Length != n)
            {
                left = new Vector3[n];
                right = new Vector3[n];
                valid = new bool[n];
            }
            Pose aircraft = CurrentPose();
            maximumFlightTime = 0f;
            for (int index = 0; index < n; ++index)
            {
                // Ranges run geometrically: 25 m at index 0, 500 m at the last index, and about
                // 112 m halfway with the default values.
                float range = minRange * Mathf.Pow(maxRange / minRange, index / (float)(n - 1));
                // For each range, it finds when the bullet now at that range was fired. It guesses
                // the flight time, takes the pose from that long ago, traces, and uses the traced
                // time as the next guess. It stops after 4 rounds or a change under 0.1 ms. For
                // example, 500 m starts at a guess of about 0.69 s.
                float estimatedTime = range / Mathf.Max(0.001f, muzzleSpeed * flightVelocityMultiplier);
                Pose launch = aircraft;
                Vector3 center = Vector3.zero;
                bool solved = false;
                for (int iteration = 0; iteration < 4; ++iteration)
                {
                    launch = PastPose(aircraft.time - estimatedTime, aircraft);
                    float flightTime;
                    solved = TraceToRange(launch, range, out center, out flightTime);
                    if (!solved) break;
                    float correction = Mathf.Abs(flightTime - estimatedTime);
                    estimatedTime = flightTime;
                    if (correction < 0.0001f) break;
                }
                // This is updated even for unsolved samples, using their last guess.
                maximumFlightTime = Mathf.Max(maximumFlightTime, estimatedTime);
                if (!solved)
                {
                    valid[index] = false;
                    continue;
                }

                // The wingspan is laid along the launch pose's right axis at the bullet's
                // position. It is projected from the script's position rather than the viewer's
                // eye.
                Vector3 gunAxis = launch.rotation * Vector3.right;
                float half = targetWingspan * 0.5f;
                bool leftOk = ProjectToPlane(transform.position, center - gunAxis * half, out left[index]);
                bool rightOk = ProjectToPlane(transform.position, center + gunAxis * half, out right[index]);
                valid[index] = leftOk && rightOk;
            }
        }

        private void Render(Camera camera)
        {
            if (camera == null || material == null || muzzleTransform == null) return;
            // Single-pass stereo draws in one call for both eyes, so the right-eye skip applies
            // only to multi-pass stereo.
            bool eligible = camera.stereoEnabled && singlePassStereo;
            if (camera.stereoEnabled && !eligible && camera.stereoActiveEye == Camera.MonoOrStereoscopicEye.Right) return;
            if (!string.IsNullOrEmpty(cameraNameFilter) && camera.name.IndexOf(cameraNameFilter, StringComparison.OrdinalIgnoreCase) < 0) return;
            if (excluded != null)
            {
                foreach (string item in excluded)
                    if (!string.IsNullOrEmpty(item.Trim()) && camera.name.IndexOf(item.Trim(), StringComparison.OrdinalIgnoreCase) >= 0) return;
            }
            // Stereo cameras always use left-eye matrices, to match the shader's left-eye-only
            // mode.
            renderView = camera.stereoEnabled ? camera.GetStereoViewMatrix(Camera.StereoscopicEye.Left) : camera.worldToCameraMatrix;
            renderProjection = camera.stereoEnabled ? camera.GetStereoProjectionMatrix(Camera.StereoscopicEye.Left) : camera.projectionMatrix;
            inverseRenderVP = (renderProjection * renderView).inverse;
            renderEyePosition = renderView.inverse.MultiplyPoint3x4(Vector3.zero);
            renderWidth = camera.stereoEnabled ? VRSettings.eyeTextureWidth : camera.pixelWidth;
            renderHeight = camera.stereoEnabled ? VRSettings.eyeTextureHeight : camera.pixelHeight;
            // Falls back to the camera's pixel size when the stereo eye texture size reads zero.
            if (renderWidth <= 0) renderWidth = camera.pixelWidth;
            if (renderHeight <= 0) renderHeight = camera.pixelHeight;

            Vector3 eye = Head != null ? Head.position : renderEyePosition;
            float eyeForwardDistance = Vector3.Dot(eye - transform.position, transform.forward);
            // Runs once per enable. With no windowTransform, when the eye is already at or past
            // windowDistance, the window moves to the eye plus the clearance. For example, an eye
            // 0.6 m ahead with 0.5 m clearance gives 1.1 m.
            if (!windowInitialized)
            {
                windowInitialized = true;
                // 省略 windowTransform 时使用本脚本本地前向距离。
                if (windowTransform == null && autoPlaceWindowOnStart && eyeForwardDistance >= windowDistance - 0.001f)
                {
                    windowDistance = eyeForwardDistance + Mathf.Max(0.01f, initialHeadClearance);
                    Debug.Log("CannonFunnelSight: 初始化窗口到 Head 前方，windowDistance=" + windowDistance.ToString("F3") + " m。可绑定 windowTransform 对齐实际 HUD 玻璃。", this);
                }
            }

            Vector3 windowCenter = windowTransform != null ? windowTransform.position : transform.position + transform.forward * windowDistance;
            Vector3 windowRight = windowTransform != null ? windowTransform.right : transform.right;
            Vector3 windowUp = windowTransform != null ? windowTransform.up : transform.up;
            // Right × up gives the window's +Z in Unity's left-handed axes.
            Vector3 windowForward = Vector3.Cross(windowRight, windowUp).normalized;
            float eyeWindowDistance = Vector3.Dot(windowCenter - eye, windowForward);
            // When the eye is on or behind the window plane, nothing is drawn. The warning repeats
            // only after the eye has returned in front.
            if (eyeWindowDistance <= 0.0001f)
            {
                if (!warnedHead)
                {
                    Debug.LogWarning("CannonFunnelSight: Head 已穿过窗口平面。Head 本地前向距离=" + eyeForwardDistance.ToString("F3") + " m，windowDistance=" + windowDistance.ToString("F3") + " m。请将窗口放到 Head 前方，或检查 windowTransform 的 +Z 方向。", this);
                    warnedHead = true;
                }
                return;
            }
            warnedHead = false;

            for (int index = 0; index < 4; ++index)
            {
                // Corners 0–3 are bottom-left, bottom-right, top-right and top-left. Each is cast
                // from the eye onto the projection plane and converted to pixels, and any failure
                // skips the frame.
                float horizontal = ((index == 0 || index == 3) ? -0.5f : 0.5f) * windowSize.x + windowOffset.x;
                float vertical = ((index >= 2) ? 0.5f : -0.5f) * windowSize.y + windowOffset.y;
                Vector3 worldCorner = windowCenter + windowRight * horizontal + windowUp * vertical;
                Vector3 projectedCorner;
                if (!ProjectToPlane(eye, worldCorner, out projectedCorner) || !ScreenPoint(camera, projectedCorner, out boundary[index])) return;
            }
            float cross = 0f;
            // The summed cross products give twice the signed area. A near-zero sum means a
            // degenerate outline, and a negative sum means clockwise order, fixed by swapping
            // corners 1 and 3.
            for (int index = 0; index < 4; ++index) cross += Cross(boundary[index], boundary[(index + 1) % 4]);
            if (Mathf.Abs(cross) < 0.001f) return;
            if (cross < 0f) { Vector2 swap = boundary[1]; boundary[1] = boundary[3]; boundary[3] = swap; }

            // The ballistics run again for every camera that reaches this point, after the cheap
            // window checks.
            if (!PrepareBallistics()) return;
            Compute();
            material.SetFloat("_StereoLeftOnly", camera.stereoEnabled ? 1f : 0f);
            if (!material.SetPass(0)) return;
            // Both edges go into one triangle batch; no segment joins left to right.
            GL.Begin(GL.TRIANGLES);
            GL.Color(lineColor);
            Draw(camera, left);
            Draw(camera, right);
            GL.End();
        }

        private void SubmitVertex(Vector2 point)
        {
            // The pixel is mapped to normalised coordinates at depth 1 and taken through the
            // inverse view-projection to a world point. The ray from the eye through that point is
            // then cut by the projection plane, so each vertex lands on the plane under the same
            // pixel.
            float ndcX = point.x * 2f / renderWidth - 1f;
            float ndcY = point.y * 2f / renderHeight - 1f;
            Vector4 clip = inverseRenderVP * new Vector4(ndcX, ndcY, 1f, 1f);
            Vector3 viewRay;
            // When w is near zero, the unprojected vector is used as a direction.
            if (Mathf.Abs(clip.w) > 1e-6f)
                viewRay = new Vector3(clip.x, clip.y, clip.z) / clip.w - renderEyePosition;
            else
                viewRay = new Vector3(clip.x, clip.y, clip.z);

            Vector3 planeCenter = transform.position + transform.forward * projectionDistance;
            float denominator = Vector3.Dot(viewRay, transform.forward);
            float numerator = Vector3.Dot(planeCenter - renderEyePosition, transform.forward);
            Vector3 projected = renderEyePosition + viewRay * (numerator / denominator);
            GL.Vertex3(projected.x, projected.y, projected.z);
        }

        /// <summary>
        /// A positive result means b lies counterclockwise from a, which is the side the clipper
        /// keeps.
        /// </summary>
        private static float Cross(Vector2 a, Vector2 b) { return a.x * b.y - a.y * b.x; }

        /// <summary>
        /// Each pair of adjacent valid samples becomes a quad lineWidth pixels wide. The quad is
        /// clipped by the four window edges and then the four screen-rectangle edges, and the
        /// result is fan-triangulated.
        /// </summary>
        private void Draw(Camera camera, Vector3[] points)
        {
            for (int i = 0; i < points.Length - 1; ++i)
            {
                if (!valid[i] || !valid[i + 1]) continue;
                Vector2 p, q;
                if (!ScreenPoint(camera, points[i], out p) || !ScreenPoint(camera, points[i + 1], out q)) continue;
                Vector2 direction = q - p;
                if (direction.sqrMagnitude < 1e-6f) continue;
                Vector2 normal = new Vector2(-direction.y, direction.x).normalized * (Mathf.Max(0.1f, lineWidth) * 0.5f);
                clipA[0] = p - normal; clipA[1] = p + normal; clipA[2] = q + normal; clipA[3] = q - normal;

                int count = 4;
                Vector2[] source = clipA, destination = clipB;
                // Edges 0–3 come from the window outline and edges 4–7 from the screen rectangle.
                // A collapsed rectangle ends the clip with nothing.
                for (int edge = 0; edge < 8 && count > 0; ++edge)
                {
                    Vector2 a, b;
                    if (edge < 4) { a = boundary[edge]; b = boundary[(edge + 1) % 4]; }
                    else
                    {
                        float width = screenRectSize.x < 0f ? renderWidth : screenRectSize.x;
                        float height = screenRectSize.y < 0f ? renderHeight : screenRectSize.y;
                        Vector2 min = Vector2.Max(Vector2.zero, screenRectOffset);
                        Vector2 max = Vector2.Min(new Vector2(renderWidth, renderHeight), screenRectOffset + new Vector2(width, height));
                        if (max.x <= min.x || max.y <= min.y) { count = 0; break; }
                        int rectEdge = edge - 4;
                        // Rectangle corners use the same bottom-left, bottom-right, top-right,
                        // top-left order, which is counterclockwise with y up.
                        a = new Vector2((rectEdge == 0 || rectEdge == 3) ? min.x : max.x,
                                        (rectEdge >= 2) ? max.y : min.y);
                        int nextRectEdge = (rectEdge + 1) % 4;
                        b = new Vector2((nextRectEdge == 0 || nextRectEdge == 3) ? min.x : max.x,
                                        (nextRectEdge >= 2) ? max.y : min.y);
                    }
                    int output = 0;
                    Vector2 previous = source[count - 1];
                    float previousSide = Cross(b - a, previous - a);
                    for (int k = 0; k < count; ++k)
                    {
                        Vector2 current = source[k];
                        float side = Cross(b - a, current - a);
                        // When an edge of the polygon crosses the clip line, the crossing point is
                        // interpolated from the two side values. Points on the line count as
                        // inside.
                        if ((side >= 0f) != (previousSide >= 0f))
                            destination[output++] = Vector2.Lerp(previous, current, previousSide / (previousSide - side));
                        if (side >= 0f) destination[output++] = current;
                        previous = current;
                        previousSide = side;
                    }
                    count = output;
                    Vector2[] swap = source; source = destination; destination = swap;
                }
                // A fan needs at least three vertices, so a fully clipped segment emits nothing.
                for (int k = 1; k < count - 1; ++k)
                {
                    SubmitVertex(source[0]);
                    SubmitVertex(source[k]);
                    SubmitVertex(source[k + 1]);
                }
            }
        }

        private void OnValidate()
        {
            // Restores the fixed ballistic values and clamps the tunable ones. The window cap uses
            // the restored 100 m plane, giving 99.99 m.
            if (funnelLineShader == null) funnelLineShader = Shader.Find("ElveFen/FunnelLeftEye");
            muzzleSpeed = 720f;
            bulletMass = 0.110f;
            minRange = 25f;
            maxRange = 500f;
            targetWingspan = 5f;
            projectionDistance = 100f;
            sampleCount = Mathf.Clamp(sampleCount, 10, 512);
            windowSize = new Vector2(Mathf.Max(0.001f, windowSize.x), Mathf.Max(0.001f, windowSize.y));
            windowDistance = Mathf.Min(windowDistance, projectionDistance - 0.01f);
            initialHeadClearance = Mathf.Max(0.01f, initialHeadClearance);
            bulletDimensions = new Vector3(0.02f, 0.02f, 0.085f);
            frontArea = Mathf.PI * 0.01f * 0.01f;
            projectileType = BallisticProjectileType.AP;
            keTotalForHit = 28512f;
            kePerSquareMeterBase = 6482.608f;
            flightVelocityMultiplier = Mathf.Max(0.001f, flightVelocityMultiplier);
            airDragMultiplier = Mathf.Max(0f, airDragMultiplier);
            gravityMultiplier = Mathf.Max(0f, gravityMultiplier);
        }
    }
}
