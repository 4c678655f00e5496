// The example host: `dotnet run --project example -- [SCENE]`, then one command a line on standard input.
using System;
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        Game.Boot(args.Length > 0 ? args[0] : "MainMenu");
        EngineHost.Step();
        Print();
        string line;
        while (!EngineHost.quitRequested && (line = Console.ReadLine()) != null)
        {
            Game.Run(line);
            Print();
        }
        EngineHost.Quit();
        return 0;
    }

    static void Print()
    {
        foreach (var line in Game.Changed()) Console.WriteLine(line);
    }
}
