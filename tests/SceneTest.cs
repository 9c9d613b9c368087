using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using Assets.SyranexAPI.Scripts;
using Server;
using UnityEngine;
using Xunit;

// The engine, the SDK and the store plugins keep their state in statics: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets the start's scene on Android, a new data folder, and the API server stand-in on a free
/// loopback port serving the full-game setup; frames are stepped 0.02 s at a time.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly string Folder = Directory.CreateTempSubdirectory("program-tests").FullName;
    protected readonly ApiServer Server;
    protected Scene Scene;
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter syncLog;
    private readonly string url;

    protected SceneTest()
    {
        syncLog = TextWriter.Synchronized(log);
        Console.SetOut(syncLog);
        Application.persistentDataPath = Folder;
        Application.platform = RuntimePlatform.Android;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        WriteApp("FullGameInApp", "full_game", "coins_100", "no_ads");
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        Server = new ApiServer(port, Folder);
        url = "http://127.0.0.1:" + port + "/";
        Load();
    }

    /// <summary>
    /// Ends the running scene, as a new run of the program would, and builds the start's scene again.
    /// </summary>
    protected void Load()
    {
        Engine.Reset();
        foreach (Type type in typeof(SyranexAPI).Assembly.GetTypes().Concat(typeof(ISN_Result).Assembly.GetTypes()))
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !type.ContainsGenericParameters && !field.IsInitOnly)
                    field.SetValue(null, null);
            }
        }
        Scene = Scene.Build(url);
    }

    protected string Log
    {
        get { lock (syncLog) return log.ToString(); }
    }

    protected string CachePath
    {
        get { return Path.Combine(Folder, "Cache"); }
    }

    protected void WriteApp(string freemiumType, string fullGameInApp, params string[] inAppProductIDs)
    {
        File.WriteAllText(Path.Combine(Folder, "app.json"), JsonSerializer.Serialize(new { freemiumType, fullGameInApp, inAppProductIDs }));
    }

    /// <summary>
    /// Steps frames until done holds, waiting a little between them for the loopback server's answers.
    /// </summary>
    protected void StepUntil(Func<bool> done)
    {
        for (int i = 0; i < 1000 && !done(); i++)
        {
            Engine.Step(0.02f);
            Thread.Sleep(5);
        }
        Assert.True(done());
    }

    protected static bool Owned(string inappID)
    {
        return PlayerPrefs.GetInt("InAppProducts_" + inappID) == 1;
    }

    public void Dispose()
    {
        Server.Dispose();
        Console.SetOut(console);
        Directory.Delete(Folder, true);
    }
}
