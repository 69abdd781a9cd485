// Stand-in for UnityEngine.Debug: writes the log to standard output; exceptions are also kept in Engine.ExceptionsLogged (not Unity's code).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// Always true in this stub, unlike Unity, where a release player build gives false.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        static string Text(object message)
        {
            return message == null ? "Null" : message.ToString();
        }

        public static void Log(object message)
        {
            Console.WriteLine(Text(message));
        }

        public static void LogWarning(object message)
        {
            Console.WriteLine("Warning: " + Text(message));
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + Text(message));
        }

        public static void LogException(Exception exception)
        {
            lock (Engine.ExceptionsLogged) Engine.ExceptionsLogged.Add(exception);
            Console.WriteLine("Exception: " + exception);
        }
    }
}
