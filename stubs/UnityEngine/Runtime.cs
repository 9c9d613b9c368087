// Stand-in for the Unity engine (namespace UnityEngine): the runtime values, settings and components that
// this project's scripts call, and no more. Values that a device would give are this machine's, or 0/false.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android,
        IPhonePlayer
    }

    public enum NetworkReachability
    {
        NotReachable,
        ReachableViaCarrierDataNetwork,
        ReachableViaLocalAreaNetwork
    }

    /// <summary>
    /// Set by the host.
    /// </summary>
    public static class Application
    {
        public static string persistentDataPath { get; set; }
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }
    }

    /// <summary>
    /// Kept in a file under Application.persistentDataPath, so the values outlive the run.
    /// </summary>
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> prefs;
        private static string loadedPath;

        private static Dictionary<string, string> Prefs
        {
            get
            {
                string path = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (path != loadedPath)
                {
                    prefs = File.Exists(path)
                        ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
                        : new Dictionary<string, string>();
                    loadedPath = path;
                }
                return prefs;
            }
        }

        public static bool HasKey(string key)
        {
            return Prefs.ContainsKey(key);
        }

        public static string GetString(string key)
        {
            string value;
            return Prefs.TryGetValue(key, out value) ? value : "";
        }

        /// <summary>
        /// Each set writes the whole file straight away; Unity keeps changes in memory and saves on
        /// quit or on PlayerPrefs.Save.
        /// </summary>
        public static void SetString(string key, string value)
        {
            Prefs[key] = value;
            File.WriteAllText(loadedPath, JsonSerializer.Serialize(prefs));
        }

        public static int GetInt(string key)
        {
            // This stub stores ints as strings and parses them, so a key set by SetString is
            // parsed as an int; Unity keeps int and string values apart.
            return HasKey(key) ? int.Parse(GetString(key)) : 0;
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }
    }

    public static class RenderSettings
    {
        public static float fogDensity { get; set; }
    }

    public static class SystemInfo
    {
        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        /// <summary>
        /// In megabytes.
        /// </summary>
        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes >> 20); }
        }

        public static int graphicsMemorySize
        {
            get { return 0; }
        }

        public static int maxTextureSize
        {
            get { return 0; }
        }

        public static bool supportsAccelerometer
        {
            get { return false; }
        }

        public static bool supportsGyroscope
        {
            get { return false; }
        }
    }

    /// <summary>
    /// No screen here.
    /// </summary>
    public static class Screen
    {
        public static int width
        {
            get { return 0; }
        }

        public static int height
        {
            get { return 0; }
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
    }

    /// <summary>
    /// Keeps the state that the scripts set and read; no sound is made.
    /// </summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;

        public bool isPlaying { get; private set; }

        /// <summary>
        /// The delay is ignored here and playing starts at once, while Unity waits that many
        /// samples before playing.
        /// </summary>
        public void Play(ulong delay)
        {
            isPlaying = true;
        }

        public void Stop()
        {
            isPlaying = false;
        }
    }

    /// <summary>
    /// A blank placeholder for the sound asset.
    /// </summary>
    public class AudioClip : Object
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SpaceAttribute : Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }
}
