// Stands in for the engine's Application, Debug, Time, Screen and Resources (assets come from Engine.PrefabLoader or are named blank placeholders).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor => false;
        public static string persistentDataPath
        {
            get { var p = Path.GetFullPath(Engine.DataPath); Directory.CreateDirectory(p); return p; }
        }
        public static void LoadLevel(string name) => Engine.pendingScene = name;
        public static void Quit() => Engine.Quitting = true;
        /// <summary>
        /// Only logs the address, unlike Unity, which opens it in a browser.
        /// </summary>
        public static void OpenURL(string url) => Engine.Log("OpenURL " + url);
    }

    public static class Debug
    {
        public static void Log(object message) => Engine.Log("" + message);
        public static void LogWarning(object message) => Engine.Log("Warning: " + message);
        public static void LogError(object message) => Engine.Log("Error: " + message);
    }

    public static class Time
    {
        public static float time => (float)Engine.Now;
    }

    public static class Screen
    {
        public static int width => 1280;
    }

    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            if (cache.TryGetValue((path, type), out var o)) return o;
            string n = path.Substring(path.LastIndexOf('/') + 1);
            Engine.assetMode++;
            try
            {
                o = Engine.PrefabLoader?.Invoke(path, type);
                // When the loader gives nothing, a blank named placeholder is made, unlike Unity,
                // which returns null for a path it cannot find.
                if (o == null && typeof(Component).IsAssignableFrom(type)) o = new GameObject(n).AddComponent(type);
                else if (o == null) { o = (Object)Activator.CreateInstance(type, true); o.name = n; }
            }
            finally { Engine.assetMode--; }
            if (o is GameObject g && typeof(Component).IsAssignableFrom(type)) o = g.GetComponent(type);
            return cache[(path, type)] = o;
        }
    }
}
