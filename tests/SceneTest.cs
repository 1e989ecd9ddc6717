using FistVR;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // The engine's scene and the game's statics are shared, so tests run one at a time and each
    // starts from an empty scene.
    public abstract class SceneTest
    {
        protected SceneTest()
        {
            EngineLoop.Reset();
            GM.CurrentPlayerBody = null;
            GM.CurrentMovementManager = null;
            GM.Options = null;
            AM.BDCC = null;
            SM.Played.Clear();
        }

        protected static GameObject Child(GameObject parent, string name)
        {
            GameObject obj = new GameObject(name);
            if (parent != null) obj.transform.SetParent(parent.transform, false);
            return obj;
        }

        // A flip switch with its moving part, as the game's prefabs have them.
        protected static AR15HandleSightFlipper Switch(GameObject panel, string name)
        {
            AR15HandleSightFlipper flipper = Child(panel, name).AddComponent<AR15HandleSightFlipper>();
            flipper.Flipsight = Child(flipper.gameObject, name + "Flip").transform;
            return flipper;
        }

        protected static FVRViveHand Hand(string name)
        {
            FVRViveHand hand = new GameObject(name).AddComponent<FVRViveHand>();
            hand.PalmTransform = hand.transform;
            return hand;
        }

        protected static void Grab(FVRInteractiveObject obj, FVRViveHand hand)
        {
            obj.m_isHeld = true;
            obj.m_hand = hand;
        }
    }
}
