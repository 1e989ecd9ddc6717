using UnityEngine;

namespace ElveFen
{
    public partial class CannonFunnelSight
    {
        // 世界坐标点 -> 像素：SubmitVertex 的逆过程。A world point goes through this frame's
        // renderView and renderProjection to pixels over renderWidth × renderHeight; a point at or
        // behind the eye has no pixel.
        private bool ScreenPoint(Camera camera, Vector3 world, out Vector2 pixel)
        {
            Vector4 clip = (renderProjection * renderView) * new Vector4(world.x, world.y, world.z, 1f);
            pixel = Vector2.zero;
            if (clip.w <= 1e-6f) return false;
            pixel = new Vector2((clip.x / clip.w + 1f) * 0.5f * renderWidth, (clip.y / clip.w + 1f) * 0.5f * renderHeight);
            return true;
        }
    }
}
