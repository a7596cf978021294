// Builds each scene's objects and the prefabs the scripts load by name, as the engine's scene files would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Scenes
{
    static readonly Assembly App = typeof(login).Assembly;

    // Objects the scripts ask for a component their field type does not give.
    static readonly Dictionary<string, Type> Extra = new Dictionary<string, Type>
    {
        ["tChoice1"] = typeof(Button), ["tChoice2"] = typeof(Button), ["tChoice3"] = typeof(Button), ["tChoice4"] = typeof(Button),
        ["tSen"] = typeof(Button), ["tWord"] = typeof(Button), ["pWord"] = typeof(Button), ["sA"] = typeof(Animator),
    };

    // Objects that start hidden in the scenes: the web view TopSceneManager reveals, the modal panels, login's and study's panels.
    static readonly HashSet<string> Hidden = new HashSet<string> { "webview", "modalPanelObject", "pActive", "pForget", "pReg", "pTerm",
        "pInfo", "pMemShowN", "pMemShowU" };

    // Audio sources the scenes give a clip (a named blank placeholder).
    static readonly Dictionary<string, string> Clips = new Dictionary<string, string> { ["aWelcome"] = "audio/welcome" };

    public static void Install()
    {
        Engine.SceneBuilder = Build;
        Engine.PrefabLoader = Prefab;
    }

    public static bool Exists(string scene) => scene == "TopScene" || App.GetType(scene) != null;

    static void Build(string scene)
    {
        if (scene == "login") Script(typeof(Init));
        Script(App.GetType(scene == "TopScene" ? "TopSceneManager" : scene));
        if (scene == "login") Add(Script(typeof(LogClick)).transform, "LogButton", typeof(Button));
        Script(typeof(ModalPanel));
        Script(typeof(ModalWaitting));
    }

    // One object per script; a child per public engine-typed field, named after the field.
    static GameObject Script(Type type)
    {
        if (type == null) return null;
        var go = new GameObject(type.Name);
        var script = go.AddComponent(type);
        var fields = type.GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.DeclaringType.Assembly == App).ToList();
        Transform holder = go.transform;
        var panel = fields.FirstOrDefault(f => f.Name == "modalPanelObject");
        if (panel != null)
        {
            // The panel is a root object holding the script's other fields; BringToFront puts it on top when shown.
            var p = new GameObject(panel.Name);
            p.AddComponent<BringToFront>();
            p.SetActive(false);
            panel.SetValue(script, p);
            holder = p.transform;
        }
        foreach (var f in fields)
        {
            if (f == panel) continue;
            var t = f.FieldType;
            if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
                f.SetValue(script, Add(holder, f.Name, t));
            else if (typeof(Object).IsAssignableFrom(t))
                f.SetValue(script, Resources.Load(f.Name, t));
            if (f.GetValue(script) is AudioSource a && Clips.TryGetValue(f.Name, out var clip)) a.clip = Resources.Load<AudioClip>(clip);
        }
        return go;
    }

    static Object Add(Transform parent, string name, Type type)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        if (Hidden.Contains(name)) go.SetActive(false);
        if (Extra.TryGetValue(name, out var extra)) go.AddComponent(extra);
        return type == typeof(GameObject) ? go : type.IsInstanceOfType(go.transform) ? go.transform : go.GetComponent(type) ?? Part(go, type);
    }

    // A button comes with its image, a child Text and a child Image.
    static Component Part(GameObject go, Type type)
    {
        if (type == typeof(Button)) go.AddComponent<Image>();
        var c = go.AddComponent(type);
        if (type == typeof(Button))
        {
            Child(go, "Text").AddComponent<Text>();
            Child(go, "Image").AddComponent<Image>();
        }
        return c;
    }

    static GameObject Child(GameObject parent, string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    // Prefabs by Resources path; anything else is left to the engine's named blank placeholder.
    static Object Prefab(string path, Type type)
    {
        var go = new GameObject(path);
        switch (path)
        {
            case "ListItem":
                go.tag = "item";
                go.AddComponent<Toggle>();
                Child(go, "Label").AddComponent<Text>();
                return go;
            case "MemItem":
                go.tag = "MemItem";
                go.AddComponent<Toggle>();
                foreach (var n in new[] { "User", "Used", "Context" }) Child(go, n).AddComponent<Text>();
                return go;
            case "Char":
                go.tag = "Char";
                return go;
            case "CAnima":
            case "CAnimaUp":
                go.tag = "CAnima";
                return go;
        }
        if (path.StartsWith("Study")) { go.AddComponent<Text>(); return go; }
        if (path.StartsWith("assistant/")) return new RuntimeAnimatorController { name = path.Substring(path.LastIndexOf('/') + 1) };
        return null;
    }
}
