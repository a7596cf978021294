// Stands in for the engine's Input and KeyCode; the state is what Engine.PressKey/TypeText/Tap injected for the current frame.
namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => Engine.keys.Contains(key);
        public static bool anyKeyDown => Engine.keys.Count > 0 || Engine.typed != "" || Engine.tap;
        public static bool anyKey => anyKeyDown;
        public static string inputString => Engine.typed;
    }
}
