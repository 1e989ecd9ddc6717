/*
 * Tests CannonFunnelSight on the stub engine. Each test starts from a jet whose Rigidbody has
 * gravity off, a camera at the head's position, a loaded shader and a drag curve. The tests run
 * frames through EngineLoop and check the triangles that GL recorded. Private fields and methods
 * are reached by reflection. The tests expect GL.vertices to hold only the latest frame's
 * triangles, so an empty list means nothing was drawn in that frame.
 */
using System;
using System.Reflection;
using ElveFen;
using FistVR;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class CannonFunnelSightTests : SceneTest
    {
        private GameObject jet;
        private readonly Camera camera;

        /// <summary>
        /// The jet sits at the origin, so the camera at (0, 1, -0.3) is in the same place as the
        /// head, which is placed at local (0, 1, -0.3) under the jet. The drag curve rises from 0.2
        /// to 0.45 and then falls to 0.25 over its keys at 0 to 3.
        /// </summary>
        public CannonFunnelSightTests()
        {
            EngineLoop.LoadShader(AppContext.BaseDirectory + "ElveFen/FunnelLeftEye.shader");
            AM.BDCC = new AnimationCurve(new Keyframe(0f, 0.2f), new Keyframe(1f, 0.45f), new Keyframe(2f, 0.3f), new Keyframe(3f, 0.25f));
            jet = new GameObject("Jet");
            jet.AddComponent<Rigidbody>().useGravity = false;
            camera = new GameObject("MainCamera").AddComponent<Camera>();
            camera.transform.position = new Vector3(0f, 1f, -0.3f);
        }

        // Built inactive, as a prefab is, so that its fields are set before Awake.
        private CannonFunnelSight Sight()
        {
            // The sight is at (0, 1, 0), with the head 0.3 m behind it and the muzzle 0.5 m right,
            // 0.5 m down and 1 m ahead. The sight is made active again only after Head and
            // muzzleTransform are set.
            GameObject obj = Child(jet, "Sight");
            obj.transform.localPosition = new Vector3(0f, 1f, 0f);
            obj.SetActive(false);
            CannonFunnelSight sight = obj.AddComponent<CannonFunnelSight>();
            sight.Head = Child(jet, "Head").transform;
            sight.Head.localPosition = new Vector3(0f, 1f, -0.3f);
            sight.muzzleTransform = Child(jet, "Muzzle").transform;
            sight.muzzleTransform.localPosition = new Vector3(0.5f, 0.5f, 1f);
            obj.SetActive(true);
            return sight;
        }

        private static T Field<T>(CannonFunnelSight sight, string name)
        {
            // If no private instance field has this name, GetField returns null and the GetValue
            // call throws.
            return (T)typeof(CannonFunnelSight).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(sight);
        }

        private static object Call(CannonFunnelSight sight, string name, params object[] arguments)
        {
            MethodInfo method = typeof(CannonFunnelSight).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
            // Reflection writes out-parameter results back into the arguments array, which is how
            // the pixel is read back later.
            return method.Invoke(sight, arguments);
        }

        [Fact]
        public void DrawsTwoFunnelEdgesOnThePlane100MetresAheadInsideTheHudWindow()
        {
            CannonFunnelSight sight = Sight();
            EngineLoop.Run(0.5f);
            Assert.NotEmpty(GL.vertices);
            Assert.Equal(0, GL.vertices.Count % 3);
            // The sight has no rotation, so its forward is +z and the plane's centre is (0, 1,
            // 100).
            Vector3 planeCenter = sight.transform.position + sight.transform.forward * 100f;
            // The 0.3 x 0.24 m window 0.8 m in front of the head, seen on the plane 100.3 m away.
            float scale = 100.3f / 0.8f;
            int leftOfPath = 0, rightOfPath = 0;
            foreach (Vector3 vertex in GL.vertices)
            {
                Assert.Equal(0f, Vector3.Dot(vertex - planeCenter, sight.transform.forward), 2);
                Assert.InRange(vertex.x, -0.15f * scale - 0.01f, 0.15f * scale + 0.01f);
                Assert.InRange(vertex.y - 1f, -0.12f * scale - 0.01f, 0.12f * scale + 0.01f);
                // The split is at x = 0.5 × 100 / 60, about 0.83 m. Each side must get more than
                // 10 vertices.
                if (vertex.x < 0.5f * 100f / 60f) leftOfPath++; else rightOfPath++;
            }
            Assert.True(leftOfPath > 10 && rightOfPath > 10);

            Vector3[] left = Field<Vector3[]>(sight, "left");
            Vector3[] right = Field<Vector3[]>(sight, "right");
            bool[] valid = Field<bool[]>(sight, "valid");
            // Across valid samples, the gap between the left and right edges must shrink at every
            // step, and there must be more than 200 valid samples.
            float lastGap = float.MaxValue;
            int count = 0;
            for (int i = 0; i < valid.Length; ++i)
            {
                if (!valid[i]) continue;
                float gap = Vector3.Distance(left[i], right[i]);
                Assert.True(gap < lastGap);
                lastGap = gap;
                count++;
            }
            Assert.True(count > 200);
            // The last gap × 5 must round to 5, which needs a gap of about 1 m. For example, a gap
            // of 1.0 gives exactly 5.
            Assert.Equal(5f, Vector3.Distance(left[valid.Length - 1], right[valid.Length - 1]) * 500f / 100f, 0);

            // ScreenPoint takes a drawn vertex to its pixel; SubmitVertex takes the pixel back onto
            // the plane.
            Vector3 drawn = GL.vertices[GL.vertices.Count / 2];
            // The null slot receives ScreenPoint's out value.
            object[] arguments = { camera, drawn, null };
            Assert.True((bool)Call(sight, "ScreenPoint", arguments));
            Vector2 pixel = (Vector2)arguments[2];
            Assert.InRange(pixel.x, 0f, camera.pixelWidth);
            Assert.InRange(pixel.y, 0f, camera.pixelHeight);
            // Clearing the list and opening TRIANGLES mode makes the single vertex from
            // SubmitVertex the first one recorded.
            GL.vertices.Clear();
            GL.Begin(GL.TRIANGLES);
            Call(sight, "SubmitVertex", pixel);
            GL.End();
            Assert.True(Vector3.Distance(drawn, GL.vertices[0]) < 0.01f);
            // This point is (0, 1, -1.3), one metre behind the camera, which looks along +z, so
            // ScreenPoint must report failure.
            Assert.False((bool)Call(sight, "ScreenPoint", camera, camera.transform.position - Vector3.forward, null));
        }

        [Fact]
        public void WithoutAShaderItDisablesItselfAndWithoutADragCurveItWarnsOnce()
        {
            AM.BDCC = null;
            CannonFunnelSight sight = Sight();
            EngineLoop.Run(0.2f);
            Assert.Empty(GL.vertices);
            // The warning must be logged once, not once per frame. A one-key override curve then
            // lets the next frame draw.
            Assert.Single(Debug.messages.FindAll(m => m.StartsWith("Warning: CannonFunnelSight: AM.BDCC")));
            sight.dragCoefficientOverride = new AnimationCurve(new Keyframe(0f, 0.3f));
            EngineLoop.Frame(0.02f);
            Assert.NotEmpty(GL.vertices);

            // Per the test's name, this case has no shader. After Reset the new sight is disabled
            // at once and an error is logged. Adding a camera afterwards still draws nothing.
            EngineLoop.Reset();
            jet = new GameObject("Jet");
            CannonFunnelSight unshaded = Sight();
            Assert.False(unshaded.enabled);
            Assert.Contains(Debug.messages, m => m.StartsWith("Error: CannonFunnelSight"));
            new GameObject("MainCamera").AddComponent<Camera>();
            EngineLoop.Run(0.2f);
            Assert.Empty(GL.vertices);
        }

        [Fact]
        public void HeadPastTheWindowOrAFilteredCameraDrawsNothing()
        {
            CannonFunnelSight sight = Sight();
            EngineLoop.Frame(0.02f);
            Assert.NotEmpty(GL.vertices);
            // Moving the head 1 m forward to z 0.7 puts it past the sight at z 0.
            sight.Head.localPosition = new Vector3(0f, 1f, 0.7f);
            EngineLoop.Frame(0.02f);
            Assert.Empty(GL.vertices);
            sight.Head.localPosition = new Vector3(0f, 1f, -0.3f);
            // "Cockpit" does not match "MainCamera" and blocks drawing. "main" does match, so the
            // test expects the name match to ignore case. A name that contains "Reflection" is
            // then skipped even though it still matches.
            sight.cameraNameFilter = "Cockpit";
            EngineLoop.Frame(0.02f);
            Assert.Empty(GL.vertices);
            sight.cameraNameFilter = "main";
            EngineLoop.Frame(0.02f);
            Assert.NotEmpty(GL.vertices);
            camera.gameObject.name = "MainCamera Reflection";
            EngineLoop.Frame(0.02f);
            Assert.Empty(GL.vertices);
        }

        [Fact]
        public void GravityModeComesFromTheGameOptions()
        {
            CannonFunnelSight sight = Sight();
            GM.Options = new GameOptions();
            GM.Options.SimulationOptions.BallisticGravityMode = SimulationOptions.GravityMode.None;
            EngineLoop.Frame(0.02f);
            // The y value of the last left-edge sample shows how far the path drops under the
            // chosen gravity.
            float noGravity = Field<Vector3[]>(sight, "left")[sight.sampleCount - 1].y;
            GM.Options.SimulationOptions.BallisticGravityMode = SimulationOptions.GravityMode.OnTheMoon;
            EngineLoop.Frame(0.02f);
            float moon = Field<Vector3[]>(sight, "left")[sight.sampleCount - 1].y;
            GM.Options.SimulationOptions.BallisticGravityMode = SimulationOptions.GravityMode.Realistic;
            EngineLoop.Frame(0.02f);
            float earth = Field<Vector3[]>(sight, "left")[sight.sampleCount - 1].y;
            Assert.True(noGravity > moon && moon > earth);
            // With the game's setting ignored and gravity set to 0, the drop must match the None
            // mode to 3 decimal places.
            sight.useGameGravityMode = false;
            sight.gravity = 0f;
            EngineLoop.Frame(0.02f);
            Assert.Equal(noGravity, Field<Vector3[]>(sight, "left")[sight.sampleCount - 1].y, 3);
        }
    }
}
