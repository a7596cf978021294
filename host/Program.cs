// The start: does the engine's part — loads scenes, runs the frame loop and reads commands from stdin.
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Program
{
    static string lastModal, lastWait;

    public static int Main(string[] args)
    {
        // The data folder comes from "--data PATH" first, then the WORD_DATA environment variable,
        // then ".data". A trailing "--data" with no value falls through to the variable.
        int i = Array.IndexOf(args, "--data");
        string data = i >= 0 && i + 1 < args.Length ? args[i + 1] : Environment.GetEnvironmentVariable("WORD_DATA") ?? ".data";
        Engine.DataPath = Path.GetFullPath(data);
        Directory.CreateDirectory(Engine.DataPath);
        Console.OutputEncoding = Encoding.UTF8;
        Engine.OnSceneLoaded = s => Console.WriteLine("== scene " + s);
        // Install hooks Scenes.Build and Scenes.Prefab into the engine, so it has to come before
        // the first LoadScene.
        Scenes.Install();
        Engine.LoadScene("login");
        // Runs a tenth of a second of frames so the login scene's start-up output is printed
        // before the first command is read.
        Run(0.1);
        string line;
        // The loop ends on end of input (ReadLine gives null), on "quit", or once the engine is
        // quitting.
        while (!Engine.Quitting && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line == "") continue;
            // Each command is echoed, so the transcript pairs every command with the output it
            // caused.
            Console.WriteLine("> " + line);
            if (line == "quit") break;
            // A failing command is printed and the loop goes on. For example, "wait abc" makes
            // double.Parse throw, and the next line is still read.
            try { Command(line); } catch (Exception e) { Console.WriteLine("Exception: " + e); }
        }
        Console.WriteLine("== quit");
        return 0;
    }

    static void Command(string line)
    {
        // The split keeps at most three parts, so the TEXT of "type NAME TEXT" keeps its spaces:
        // "type user a b" gives "type", "user" and "a b".
        var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        string cmd = parts[0], name = parts.Length > 1 ? parts[1] : "", rest = parts.Length > 2 ? parts[2] : "";
        // After the switch, every command runs frames except show, the help text and an unknown
        // scene. A "no button" message still runs frames, and "wait" only changes how long.
        double wait = 0.1;
        switch (cmd)
        {
            case "show": Show(); return;
            case "click":
                var b = Find<Button>(name);
                if (b == null) Console.WriteLine("no button " + name);
                else if (!b.interactable || !b.enabled) Console.WriteLine(name + " is not interactable");
                else b.onClick.Invoke();
                break;
            case "type":
                var f = Find<InputField>(name);
                if (f == null) Console.WriteLine("no input field " + name); else f.text = rest;
                break;
            case "toggle":
                var t = Find<Toggle>(name);
                if (t == null) Console.WriteLine("no toggle " + name); else t.isOn = rest == "on";
                break;
            case "key":
                // "any" taps. A single letter maps onto the letter keys, so "C" gives KeyCode.A +
                // 2. Another single character is typed as text. A longer name is parsed as a
                // KeyCode ignoring case.
                if (name == "any") Engine.Tap();
                else if (name.Length == 1 && char.IsLetter(name[0])) Engine.PressKey(KeyCode.A + (char.ToLower(name[0]) - 'a'));
                else if (name.Length == 1) Engine.TypeText(name);
                else if (Enum.TryParse(name, true, out KeyCode k)) Engine.PressKey(k);
                else Console.WriteLine("no key " + name);
                break;
            // The invariant culture makes "0.5" parse the same under any locale.
            case "wait": wait = double.Parse(name, System.Globalization.CultureInfo.InvariantCulture); break;
            case "load":
                if (!Scenes.Exists(name)) { Console.WriteLine("no scene " + name); return; }
                Engine.LoadScene(name);
                break;
            default: Console.WriteLine("commands: show, click NAME, type NAME TEXT, toggle NAME on|off, key KEY, wait SECONDS, load SCENE, quit"); return;
        }
        Run(wait);
    }

    /// <summary>
    /// Gives the first active object with this name that has a T, or null. Objects under a hidden
    /// panel are inactive, so their buttons cannot be found.
    /// </summary>
    static T Find<T>(string name) where T : Component =>
        Engine.Objects.Where(g => g.name == name && g.activeInHierarchy).Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

    // Runs frames of simulated time, printing the modal panel's question when it shows.
    static void Run(double seconds)
    {
        // The frame count is seconds over the step, rounded. With a step of 0.02, 0.1 s gives 5
        // frames. A wait under half a step runs none.
        for (int n = (int)Math.Round(seconds / Engine.Step); n > 0 && !Engine.Quitting; n--)
        {
            Engine.Frame();
            var mp = Object.FindObjectOfType<ModalPanel>();
            string q = mp != null && mp.modalPanelObject.activeInHierarchy ? mp.question.text + " [" + mp.button1Text.text + "]" : null;
            // The modal is printed only when its text changes. When it closes, lastModal becomes
            // null, so the same question shown again is printed again.
            if (q != null && q != lastModal) Console.WriteLine("== modal: " + q);
            lastModal = q;
            var mw = Object.FindObjectOfType<ModalWaitting>();
            string w = mw != null && mw.modalPanelObject.activeInHierarchy ? mw.question.text : null;
            // Unlike the modal, the waiting panel prints on closing too. Two frames in a row with
            // no panel print nothing.
            if (w != lastWait) Console.WriteLine(w != null ? "== waiting: " + w : "== waiting closed");
            lastWait = w;
        }
    }

    static void Show()
    {
        foreach (var r in Engine.Roots.ToList()) Show(r, 0);
    }

    static void Show(GameObject g, int depth)
    {
        // An inactive object hides its whole subtree.
        if (!g.activeInHierarchy) return;
        var sb = new StringBuilder();
        foreach (var c in g.GetComponents<Component>())
        {
            // Newlines are escaped so each object stays on one output line.
            if (c is Text t) sb.Append($" text=\"{t.text.Replace("\n", "\\n")}\"");
            else if (c is InputField f) sb.Append($" input=\"{f.text}\"" + (Engine.Selected == f ? " [selected]" : ""));
            else if (c is Button b) sb.Append(b.interactable && b.enabled ? " [button]" : " [button, off]");
            else if (c is Toggle tg) sb.Append(tg.isOn ? " [toggle on]" : " [toggle off]");
            else if (c is Image im && (im.overrideSprite ?? im.sprite) != null) sb.Append(" sprite=" + (im.overrideSprite ?? im.sprite).name);
            else if (c is Animator a && a.state != null) sb.Append(" anim=" + a.state);
            else if (c is AudioSource au && au.isPlaying) sb.Append(" playing=" + au.clip.name);
            else if (c is UniWebView w && w.url != null) sb.Append($" page={w.url} ({w.text?.Length} chars)");
        }
        // The Text and Image children of a button are printed only when they add something other
        // than an empty text. Their own children are still visited.
        bool partOfButton = g.transform.parent != null && g.transform.parent.GetComponent<Button>() != null;
        if (!partOfButton || (sb.Length > 0 && sb.ToString() != " text=\"\"")) Console.WriteLine(new string(' ', depth * 2) + g.name + sb);
        // Children are indented two spaces per level.
        for (int i = 0; i < g.transform.childCount; i++) Show(g.transform.GetChild(i).gameObject, depth + 1);
    }
}
