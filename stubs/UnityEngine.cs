// Stand-in for Unity's engine as the plug-in meets it: components, the frame loop that calls
// their Update, the keyboard and the clock. The host presses keys and runs frames.
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour(IntPtr pointer) : Il2CppSystem.Object(pointer)
    {
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303,
        LeftShift = 304,
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> Down = new();
        private static readonly HashSet<KeyCode> Held = new();

        public static bool anyKeyDown => Down.Count > 0;
        public static bool GetKeyDown(KeyCode key) => Down.Contains(key);
        public static bool GetKey(KeyCode key) => Held.Contains(key);

        /// <summary>The host's key press: down, and held, for the next frame only.</summary>
        public static void Press(KeyCode key, bool withShift = false)
        {
            Down.Add(key);
            Held.Add(key);
            if (withShift) Held.Add(KeyCode.LeftShift);
        }

        internal static void EndFrame()
        {
            Down.Clear();
            Held.Clear();
        }
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float unscaledTime => (float)Clock.Elapsed.TotalSeconds;
    }

    /// <summary>Unity's frame loop: each frame calls every added component's Update once.</summary>
    public static class FrameLoop
    {
        private static readonly List<(MonoBehaviour Component, MethodInfo? Update)> Components = new();

        public static void Add(MonoBehaviour component) =>
            Components.Add((component, component.GetType().GetMethod("Update",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)));

        public static void Remove<T>() where T : MonoBehaviour => Components.RemoveAll(entry => entry.Component is T);

        public static void RunFrame()
        {
            foreach (var (component, update) in Components.ToList())
                update?.Invoke(component, null);
            Input.EndFrame();
        }

        /// <summary>Runs frames at about 60 a second for this many seconds.</summary>
        public static void Run(double seconds)
        {
            var clock = Stopwatch.StartNew();
            do
            {
                RunFrame();
                Thread.Sleep(16);
            } while (clock.Elapsed.TotalSeconds < seconds);
        }
    }
}

namespace Il2CppSystem
{
    /// <summary>A game object as IL2CPP hands it over: a native pointer with a managed face.</summary>
    public class Object
    {
        private static long _nextPointer = 0x10000;

        public Object() : this((nint)Interlocked.Increment(ref _nextPointer)) { }

        public Object(IntPtr pointer) => Pointer = pointer;

        public IntPtr Pointer { get; }
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> where TKey : notnull
    {
    }
}
