using System.Reflection;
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

namespace Tests
{
    public class ColdStart2Tests : SceneTest
    {
        // The prefab sets every switch; each starts as the game has it (m_isLargeAperture true).
        internal static coldstart2 Build(bool simplified, float clipSeconds = 10f)
        {
            GameObject helicopter = new GameObject("MI8");
            coldstart2 start = helicopter.AddComponent<coldstart2>();
            foreach (FieldInfo field in typeof(coldstart2).GetFields())
                if (field.FieldType == typeof(AR15HandleSightFlipper)) field.SetValue(start, Switch(helicopter, field.Name));
                else if (field.FieldType == typeof(Material)) field.SetValue(start, new Material(null));
                else if (field.FieldType == typeof(RotateOverTime)) field.SetValue(start, Child(helicopter, field.Name).AddComponent<RotateOverTime>());
                else if (field.FieldType == typeof(AudioSource)) field.SetValue(start, Child(helicopter, field.Name).AddComponent<AudioSource>());
            start.warnaudio = Child(helicopter, "Warn");
            start.warnaudiobase = Child(helicopter, "WarnBase");
            start.tb = helicopter.AddComponent<tailbreak>();
            start.IsSimplified = simplified;
            start.APUStart.clip = AudioClip.Create("APUStart", (int)(clipSeconds * 1000), 1, 1000, false);
            return start;
        }

        // Every battery, converter, generator, breaker, oil pump and lever on (false); the
        // checklist switch, the APU start switch and the engine switch stay as they are.
        private static void SwitchAllOn(coldstart2 start)
        {
            foreach (FieldInfo field in typeof(coldstart2).GetFields())
                if (field.FieldType == typeof(AR15HandleSightFlipper) && field.Name != "cheat" && field.Name != "APU" && field.Name != "EngineSwitch")
                    ((AR15HandleSightFlipper)field.GetValue(start)).m_isLargeAperture = false;
        }

        [Fact]
        public void FullColdStartSpinsTheRotorUpThenHandsOverToTheRpmRamp()
        {
            coldstart2 start = Build(false);
            SwitchAllOn(start);
            EngineLoop.Frame(0.02f);
            start.APU.m_isLargeAperture = false;
            EngineLoop.Run(1f);
            Assert.True(start.APUStart.isPlaying);
            EngineLoop.Run(10f);
            Assert.False(start.APUStart.isPlaying);
            Assert.False(start.StartFailed);
            Assert.False(start.EngineSwitch.m_isLargeAperture);
            Assert.True(start.TargRPM > 800f);
            EngineLoop.Run(20f);
            Assert.True(start.ROT.angularVelocity.y > 1500f);
            Assert.True(start.ROTt.angularVelocity.y > start.ROT.angularVelocity.y * 1.99f);
            Assert.Equal(start.ROT.angularVelocity.y, start.RotLeanPlate.angularVelocity.y);
        }

        [Fact]
        public void AnySwitchLeftOffLocksTheApuStart()
        {
            coldstart2 start = Build(false);
            SwitchAllOn(start);
            start.Gen2.m_isLargeAperture = true;
            EngineLoop.Frame(0.02f);
            start.APU.m_isLargeAperture = false;
            EngineLoop.Run(1f);
            Assert.True(start.APULock);
            Assert.True(start.APU.m_isLargeAperture);
            Assert.False(start.APUStart.isPlaying);
            start.Gen2.m_isLargeAperture = false;
            EngineLoop.Frame(0.02f);
            start.APU.m_isLargeAperture = false;
            EngineLoop.Run(1f);
            Assert.True(start.APUStart.isPlaying);
        }

        [Fact]
        public void TooShortAStartSoundFailsAndHoldsTheCooldown()
        {
            coldstart2 start = Build(false, 2f);
            SwitchAllOn(start);
            EngineLoop.Frame(0.02f);
            start.APU.m_isLargeAperture = false;
            EngineLoop.Run(3f);
            Assert.True(start.StartFailed);
            Assert.True(start.EngineSwitch.m_isLargeAperture);
            float cooldown = start.cd;
            float speed = start.ROT.angularVelocity.y;
            EngineLoop.Run(2f);
            Assert.True(start.cd < cooldown && start.cd > 0f);
            Assert.True(start.ROT.angularVelocity.y < speed);
            Assert.True(start.EngineSwitch.m_isLargeAperture);
        }

        [Fact]
        public void ChecklistSwitchRunsTheWholeSequence()
        {
            coldstart2 start = Build(false);
            start.cheat.m_isLargeAperture = false;
            EngineLoop.Run(0.1f);
            Assert.True(start.cheat.m_isLargeAperture);
            Assert.False(start.Batt2.m_isLargeAperture || start.Gen2.m_isLargeAperture || start.OilPump2.m_isLargeAperture || start.Butt59.m_isLargeAperture);
            Assert.False(start.Engine.m_isLargeAperture || start.EngineLever.m_isLargeAperture);
            Assert.True(start.APUStart.isPlaying);
            EngineLoop.Run(12f);
            Assert.False(start.EngineSwitch.m_isLargeAperture);
        }

        [Fact]
        public void WarningLampsAndSoundFollowTheBatteriesAndRotorSpeed()
        {
            coldstart2 start = Build(false);
            EngineLoop.Frame(0.02f);
            Assert.Equal(0f, start.M4.GetFloat("_EmissionWeight"));
            Assert.False(start.warnaudiobase.activeSelf);
            Assert.True(start.warnaudio.activeSelf);
            start.Batt1.m_isLargeAperture = false;
            start.Batt2.m_isLargeAperture = false;
            EngineLoop.Frame(0.02f);
            Assert.Equal(1f, start.M7.GetFloat("_EmissionWeight"));
            Assert.True(start.warnaudiobase.activeSelf);
            start.ROT.angularVelocity.y = 750f;
            EngineLoop.Frame(0.02f);
            Assert.Equal(0.5f, start.HI.volume, 3);
            Assert.Equal(0.5f, start.LO.pitch, 3);
            start.ROT.angularVelocity.y = 300f;
            EngineLoop.Frame(0.02f);
            Assert.Equal(0.05f, start.LO.volume, 3);
            Assert.True(start.HI.pitch < 0.5f && start.HI.pitch > 0.25f);
        }

        [Fact]
        public void SimplifiedModeLocksOnBatteryConverterAndGeneratorOnly()
        {
            coldstart2 start = Build(true);
            start.Batt1.m_isLargeAperture = false;
            start.Gen1.m_isLargeAperture = false;
            start.EngineLever.m_isLargeAperture = false;
            EngineLoop.Frame(0.02f);
            start.Engine.m_isLargeAperture = false;
            EngineLoop.Run(0.5f);
            Assert.True(start.Engine.m_isLargeAperture);
            Assert.False(start.APUStart.isPlaying);
            start.Rect1.m_isLargeAperture = false;
            start.Engine.m_isLargeAperture = false;
            EngineLoop.Run(11f);
            Assert.False(start.StartFailed);
            Assert.False(start.EngineSwitch.m_isLargeAperture);
            Assert.Equal(start.ROT.angularVelocity.y, start.RotLeanPlate2.angularVelocity.y);
        }
    }
}
