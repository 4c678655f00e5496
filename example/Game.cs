// The host's part: boots the game as Unity would, runs the player's commands and prints the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Game
{
    static HashSet<string> shown = new HashSet<string>();

    // Fills Resources, registers the build list, calls the game's runtime-initialize methods, opens scene.
    public static void Boot(string scene)
    {
        shown = new HashSet<string>();
        EngineHost.AddResource("SYSTEMS", Build.Prefab(Scenes.BuildSystems));
        EngineHost.AddResource("AnimationInfo", Scenes.animationInfo);
        Scenes.Register();
        EngineHost.Boot(typeof(Bootstrap).Assembly, scene);
    }

    // One input command: `KEY... [SECONDS]`, `SECONDS`, `click NAME` or `slide NAME VALUE`.
    public static void Run(string command)
    {
        var words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        if (words[0] == "click" && words.Length > 1)
        {
            if (!EngineHost.Click(string.Join(" ", words.Skip(1)))) Console.WriteLine($"[host] no button {words[1]}");
            Frames(1);
            return;
        }
        if (words[0] == "slide" && words.Length > 2)
        {
            if (!EngineHost.Slide(words[1], float.Parse(words[2], CultureInfo.InvariantCulture))) Console.WriteLine($"[host] no slider {words[1]}");
            Frames(1);
            return;
        }
        var keys = new List<KeyCode>();
        float seconds = -1;
        foreach (var word in words)
        {
            if (float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out var s)) seconds = s;
            else if (Enum.TryParse<KeyCode>(word, true, out var key)) keys.Add(key);
            else Console.WriteLine($"[host] unknown key {word}");
        }
        EngineHost.HoldKeys(keys);
        Frames(seconds < 0 ? 1 : Math.Max(1, (int)Math.Round(seconds / 0.02f)));
        EngineHost.HoldKeys();
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count && !EngineHost.quitRequested; i++) EngineHost.Step();
    }

    // The screen as lines: texts and partly filled images under enabled canvases, GUI labels, the world.
    public static List<string> Screen()
    {
        var lines = new List<string>();
        foreach (var graphic in EngineHost.DrawnGraphics())
        {
            if (graphic is Text text) lines.Add($"[screen] {Path(text.transform)}: \"{text.text}\"");
            else if (graphic is Image image && image.fillAmount < 1f)
                lines.Add($"[screen] {Path(image.transform)}: fill {image.fillAmount.ToString("0.##", CultureInfo.InvariantCulture)}");
        }
        lines.AddRange(EngineHost.GUILabels.Select(label => $"[screen] {label}"));
        foreach (var (animator, state) in EngineHost.AnimatorStates())
        {
            var p = animator.transform.position;
            var ragdoll = animator.GetComponent<ActorRagdoll>();
            lines.Add(string.Format(CultureInfo.InvariantCulture, "[world] {0} ({1:0.0}, {2:0.0}, {3:0.0}) {4}",
                animator.name, Round(p.x), Round(p.y), Round(p.z), ragdoll != null && ragdoll.active ? "ragdoll" : state));
        }
        return lines;
    }

    // The screen lines that changed since the last call.
    public static List<string> Changed()
    {
        var lines = Screen();
        var changed = lines.Where(line => !shown.Contains(line)).ToList();
        shown = new HashSet<string>(lines);
        return changed;
    }

    static double Round(float v) => Math.Round(v, 1) + 0.0;

    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
}
