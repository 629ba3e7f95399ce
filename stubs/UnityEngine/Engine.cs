// A stand-in for the Unity engine's API, not the engine: the attributes the scripts carry, the log, the gizmo
// lines (written to standard output: there is no renderer) and the play-mode flag, in plain C#.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteAlways : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type m_Type;

        public RequireComponent(Type inType) => m_Type = inType;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    public static class Debug
    {
        public static void Log(object inMessage) => Console.WriteLine(inMessage);
    }

    public static class Gizmos
    {
        public static void DrawLine(Vector3 inFrom, Vector3 inTo) => Console.WriteLine($"Gizmos.DrawLine {inFrom} {inTo}");
    }

    public static class Application
    {
        /// <summary>
        /// True, as in play mode, unless a caller sets it.
        /// </summary>
        public static bool isPlaying { get; set; } = true;
    }
}
