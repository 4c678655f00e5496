// Test helper: boots the game through the example's scenes, plays commands as a player would and
// resets the engine's and the game's static state between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GameTest : IDisposable
{
    static readonly List<(FieldInfo field, object value)> initial = Snapshot();
    protected readonly string prefsFile = Path.Combine(Path.GetTempPath(), $"prefs-{Guid.NewGuid():N}.txt");

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefsFile);
        EngineHost.Reset();
        UnityEngine.Random.InitState(1);
        foreach (var (field, value) in initial)
        {
            if (field.GetValue(null) is IList list && !(list is Array)) list.Clear();
            else if (field.GetValue(null) is IDictionary dictionary) dictionary.Clear();
            else if (!field.IsInitOnly) field.SetValue(null, value);
        }
    }

    public void Dispose() => File.Delete(prefsFile);

    // Every static field of the game's types with its value before any scene ran.
    static List<(FieldInfo, object)> Snapshot() => typeof(Bootstrap).Assembly.GetTypes()
        .Where(t => !t.ContainsGenericParameters)
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        .Where(f => !f.IsLiteral)
        .Select(f => (f, f.FieldType.IsValueType || f.FieldType == typeof(string) ? f.GetValue(null) : null)).ToList();

    // Boots into scene and runs its first frame.
    protected static void Boot(string scene)
    {
        Game.Boot(scene);
        EngineHost.Step();
    }

    // Runs example commands (`W 1`, `click Start`, `2`, ...).
    protected static void Play(params string[] commands)
    {
        foreach (var command in commands) Game.Run(command);
    }

    protected static List<string> Screen() => Game.Screen();

    protected static bool Shows(string text) => Screen().Any(line => line.Contains(text));

    protected static T Find<T>() where T : UnityEngine.Object => UnityEngine.Object.FindAnyObjectByType<T>();

    protected static Actor Player => Actor.PLAYER;

    // The actor's state on the screen's [world] line.
    protected static string State(Actor a) => Screen().Last(l => l.StartsWith($"[world] {a.name} (")).Split(' ').Last();

    // The scene in its fight: the first enemy 1.2 m before the player facing it, the others far off.
    protected static Actor Fight(string scene = "SlapFest", string wait = "1.1")
    {
        Boot(scene);
        Play(wait);
        var p = Player.transform;
        foreach (var e in GameModeBase.enemies) e.transform.position = p.position - p.forward * 40f;
        var enemy = GameModeBase.enemies[0];
        enemy.transform.SetPositionAndRotation(p.position + p.forward * 1.2f, Quaternion.LookRotation(-p.forward));
        return enemy;
    }
}
