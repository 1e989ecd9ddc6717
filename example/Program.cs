// The start: does the host's part for one component, the reduced helicopter cold start (coldstart3).
// It builds the objects as the game's prefab would, switches battery, converter, generator and engine
// lever on, presses the start switch (on is m_isLargeAperture == false) and runs frames through the
// stand-in's loop. The start sound's length in seconds is the first argument (12 if none is given).
using System;
using System.Globalization;
using FistVR;
using PrineRen;
using UnityEngine;

static class Program
{
    static AR15HandleSightFlipper Switch(GameObject panel, string name)
    {
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(panel.transform);
        AR15HandleSightFlipper flipper = obj.AddComponent<AR15HandleSightFlipper>();
        flipper.Flipsight = new GameObject(name + "Flip").transform;
        flipper.Flipsight.SetParent(obj.transform);
        return flipper;
    }

    static void Main(string[] args)
    {
        float clipSeconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 12f;

        GameObject helicopter = new GameObject("Helicopter");
        GameObject rotor = new GameObject("Rotor");
        rotor.transform.SetParent(helicopter.transform);
        GameObject tailRotor = new GameObject("TailRotor");
        tailRotor.transform.SetParent(helicopter.transform);
        coldstart3 start = helicopter.AddComponent<coldstart3>();
        start.Batt1 = Switch(helicopter, "Battery");
        start.Rect1 = Switch(helicopter, "Converter");
        start.Gen1 = Switch(helicopter, "Generator");
        start.Engine = Switch(helicopter, "StartSwitch");
        start.EngineLever = Switch(helicopter, "EngineLever");
        start.EngineSwitch = Switch(helicopter, "EngineSwitch");
        start.ROT = rotor.AddComponent<RotateOverTime>();
        start.ROTt = tailRotor.AddComponent<RotateOverTime>();
        start.APUStart = helicopter.AddComponent<AudioSource>();
        start.APUStart.clip = AudioClip.Create("APUStart", (int)(clipSeconds * 44100), 1, 44100, false);

        Console.WriteLine("Start sound: " + clipSeconds.ToString("F1", CultureInfo.InvariantCulture) + " s");
        EngineLoop.Frame(1f / 60f);
        start.Batt1.m_isLargeAperture = false;
        start.Rect1.m_isLargeAperture = false;
        start.Gen1.m_isLargeAperture = false;
        start.EngineLever.m_isLargeAperture = false;
        EngineLoop.Frame(1f / 60f);
        start.Engine.m_isLargeAperture = false;
        int seconds = (int)Math.Ceiling(clipSeconds) + 3;
        for (int second = 1; second <= seconds; ++second)
        {
            EngineLoop.Run(1f);
            Console.WriteLine("t=" + second + " s  rotor " + start.ROT.angularVelocity.y.ToString("F1", CultureInfo.InvariantCulture) + " deg/s  start sound " + (start.APUStart.isPlaying ? "playing" : "stopped"));
        }
        bool took = !start.EngineSwitch.m_isLargeAperture && !start.StartFailed;
        Console.WriteLine(took ? "Start took: engine switch released." : "Start failed: rotor under 75% of LowCar when the start sound ended.");
    }
}
