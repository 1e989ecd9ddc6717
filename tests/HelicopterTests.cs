using System.Collections.Generic;
using FistVR;
using PrineRen;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ColdStart3Tests : SceneTest
    {
        private coldstart3 Build(float clipSeconds)
        {
            GameObject helicopter = new GameObject("Helicopter");
            coldstart3 start = helicopter.AddComponent<coldstart3>();
            start.Batt1 = Switch(helicopter, "Battery");
            start.Rect1 = Switch(helicopter, "Converter");
            start.Gen1 = Switch(helicopter, "Generator");
            start.Engine = Switch(helicopter, "StartSwitch");
            start.EngineLever = Switch(helicopter, "EngineLever");
            start.EngineSwitch = Switch(helicopter, "EngineSwitch");
            start.ROT = Child(helicopter, "Rotor").AddComponent<RotateOverTime>();
            start.ROTt = Child(helicopter, "TailRotor").AddComponent<RotateOverTime>();
            start.APUStart = helicopter.AddComponent<AudioSource>();
            start.APUStart.clip = AudioClip.Create("APUStart", (int)(clipSeconds * 1000), 1, 1000, false);
            return start;
        }

        private static void SwitchOnAndStart(coldstart3 start)
        {
            start.Batt1.m_isLargeAperture = false;
            start.Rect1.m_isLargeAperture = false;
            start.Gen1.m_isLargeAperture = false;
            start.EngineLever.m_isLargeAperture = false;
            EngineLoop.Frame(0.02f);
            start.Engine.m_isLargeAperture = false;
        }

        [Fact]
        public void LongStartSoundSpinsTheRotorUpAndReleasesTheEngineSwitch()
        {
            coldstart3 start = Build(10f);
            SwitchOnAndStart(start);
            EngineLoop.Run(12f);
            Assert.False(start.EngineSwitch.m_isLargeAperture);
            Assert.False(start.StartFailed);
            Assert.True(start.ROT.angularVelocity.y > 375f);
            Assert.Equal(start.ROT.angularVelocity.y, start.ROTt.angularVelocity.y);
            Assert.NotEqual(Quaternion.identity.eulerAngles, start.ROT.transform.localEulerAngles);
        }
    }
}
