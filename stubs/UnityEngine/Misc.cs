// Stand-in for the rest of the Unity engine that the scripts name: Time, Debug, the inspector
// attributes, HideFlags, and the UnityEngine.UI namespace.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float time;
        public static float deltaTime;
        public static float fixedDeltaTime = 0.02f;
    }

    // Prints to the console and keeps each message, with its kind, for a run to read.
    public static class Debug
    {
        public static readonly List<string> messages = new List<string>();

        public static void Log(object message) { Write("Log", message); }
        public static void Log(object message, Object context) { Write("Log", message); }
        public static void LogWarning(object message, Object context) { Write("Warning", message); }
        public static void LogError(object message) { Write("Error", message); }
        public static void LogError(object message, Object context) { Write("Error", message); }

        private static void Write(string kind, object message)
        {
            messages.Add(kind + ": " + message);
            Console.WriteLine(kind + ": " + message);
        }
    }

    public enum HideFlags { HideAndDontSave }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }
}

namespace UnityEngine.UI
{
    // The scripts name this namespace but take nothing from it.
    public static class NamespacePlaceholder { }
}
