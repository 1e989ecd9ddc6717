// Stand-in for the game's own types (namespace FistVR), which can't run here: the player, hands and
// options the host sets, the grabbable objects and guns the scripts drive, damage, AI entities,
// sounds and the drag curve. Written from what the scripts in src/ call.
using System.Collections.Generic;
using UnityEngine;

namespace FistVR
{
    public static class GM
    {
        public static FVRPlayerBody CurrentPlayerBody;
        public static FVRMovementManager CurrentMovementManager;
        public static GameOptions Options;
    }

    public class FVRPlayerBody : MonoBehaviour
    {
        public Transform Head;
    }

    public class FVRMovementManager : MonoBehaviour
    {
        public GameObject LeftHand;
        public GameObject RightHand;
        public FVRViveHand[] Hands;
    }

    public class GameOptions
    {
        public SimulationOptions SimulationOptions = new SimulationOptions();
    }

    public class SimulationOptions
    {
        public enum GravityMode { Realistic, Playful, OnTheMoon, None }

        public GravityMode BallisticGravityMode;
    }

    public class HandInput
    {
        public float TriggerFloat;
        public Vector2 TouchpadAxes;
        public Vector3 VelLinearWorld;
    }

    public class FVRViveHand : MonoBehaviour
    {
        public HandInput Input = new HandInput();
        public Transform PalmTransform;
    }

    public class FVRInteractiveObject : MonoBehaviour
    {
        public bool m_isHeld;
        public FVRViveHand m_hand;

        public bool IsHeld { get { return m_isHeld; } }

        // The hand lets go.
        public void ForceBreakInteraction()
        {
            m_isHeld = false;
            m_hand = null;
        }
    }

    public class FVRPhysicalObject : FVRInteractiveObject
    {
    }

    public class AR15HandleSightFlipper : FVRInteractiveObject
    {
        public bool m_isLargeAperture = true;
        public Transform Flipsight;
    }

    public class OpenBoltReceiver : FVRPhysicalObject
    {
        public enum FireSelectorModeType { Safe, Burst }

        public class FireSelectorMode
        {
            public FireSelectorModeType ModeType;
        }

        public FireSelectorMode[] FireSelector_Modes;
    }

    public class FVRFireArmChamber
    {
        public bool IsAccessible;
        public bool IsFull;
        public bool IsSpent;
    }

    public class ClosedBoltWeapon : FVRPhysicalObject
    {
        public FVRFireArmChamber Chamber = new FVRFireArmChamber();

        // Fires a full, unspent chamber; it is spent after.
        public bool Fire()
        {
            if (!Chamber.IsFull || Chamber.IsSpent) return false;
            Chamber.IsSpent = true;
            return true;
        }
    }

    public class Derringer : FVRPhysicalObject
    {
        public int m_curBarrel;
        public readonly List<int> FiredBarrels = new List<int>();

        public void FireBarrel(int i) { FiredBarrels.Add(i); }
        public void IterateBarrel() { m_curBarrel++; }
    }

    public class AIEntity : MonoBehaviour
    {
    }

    public class SosigLink : MonoBehaviour
    {
    }

    public class StingerMissile : MonoBehaviour
    {
        public AIEntity Target;

        public void Fire(AIEntity target) { Target = target; }
    }

    public interface IFVRDamageable
    {
        void Damage(Damage dam);
    }

    public class Damage
    {
        public enum DamageClass { Abstract, Projectile, Melee, Explosive }

        public DamageClass Class;
        public float Dam_Blunt;
    }

    // An item of the game's object catalogue: names the prefab the host holds.
    public class FVRObject
    {
        private readonly GameObject prefab;

        public FVRObject(GameObject prefab) { this.prefab = EngineLoop.Prefab(prefab); }

        public GameObject GetGameObject() { return prefab; }
    }

    public class AnimalNoiseMaker : FVRPhysicalObject
    {
        public bool SpawnOnHit;
        public bool m_isPrimed;
        public bool m_hasSpawned;

        public virtual void OnCollisionEnter(Collision col)
        {
            m_hasSpawned = true;
        }
    }

    public enum FVRPooledAudioType { VaultFiringSupersonic }

    public class AudioEvent
    {
    }

    // Sound manager: keeps where each sound was played.
    public static class SM
    {
        public static readonly List<Vector3> Played = new List<Vector3>();

        public static void PlayCoreSound(FVRPooledAudioType type, AudioEvent audioEvent, Vector3 position) { Played.Add(position); }
    }

    // Ammunition manager: the game's Mach-to-drag curve, none until the host sets one.
    public static class AM
    {
        public static AnimationCurve BDCC;
    }

    public enum BallisticProjectileType { AP }
}

namespace Valve.VR.InteractionSystem
{
    // The scripts name this namespace but take nothing from it.
    public static class NamespacePlaceholder { }
}
