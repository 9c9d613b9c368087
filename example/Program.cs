using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Assets.SyranexAPI.Scripts;
using UnityEngine;

using Stopwatch = System.Diagnostics.Stopwatch;

/// <summary>
/// The start, doing the engine's part: builds the scene, runs frames in real time until Enter, then quits.
/// Arguments: the API server's base URL, then the platform (Android by default, or IPhonePlayer).
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Application.persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SyranexExample");
        Directory.CreateDirectory(Application.persistentDataPath);
        Application.platform = args.Length > 1 ? Enum.Parse<RuntimePlatform>(args[1]) : RuntimePlatform.Android;
        Scene.Build(args[0]);
        SyranexAPIBilling.BillingReady += (sender, e) => Debug.Log("BillingReady: the store is ready to sell");

        Task<string> enter = Task.Run(Console.ReadLine);
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0;
        while (!enter.IsCompleted)
        {
            Thread.Sleep(16);
            double now = clock.Elapsed.TotalSeconds;
            Engine.Step((float)(now - last));
            last = now;
        }
        Engine.Quit();
    }
}
