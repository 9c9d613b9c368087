/*
 * Collects analytics events in memory and delivers them through files. SendCustomEvent appends to
 * EventBatchList; Update writes that list to a JSON file in the persistent Cache directory once it
 * holds MaxEventBatchSize events, and OnApplicationQuit flushes whatever remains after adding a
 * session-end event. On a timer, and only while the network is available and LockSendEvents is
 * off, CheckEventsCache sends each cached file through SyranexAPI.SendCustomEventBatch and deletes
 * it on success. Events reach the server only through the cache directory, which Init must create
 * before any write or check.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using LitJson;
using UnityEngine;

using Debug = UnityEngine.Debug;

namespace Assets.SyranexAPI.Scripts
{
    public class SyranexAPIEvents : MonoBehaviour
    {
        [Serializable]
        public class AppCustomEventBatch
        {
            public AppCustomEvent[] EventBatch;

            public AppCustomEventBatch(int length)
            {
                EventBatch = new AppCustomEvent[length];
            }
        }

        [Serializable]
        public class AppCustomEvent
        {
            public string deviceToken;
            public int eventType;
            public string sessionGuid;
            public string appId;
            public string installationGuid;
            public string userGuid;
            public string advGuid;
            public string googleCID;
            public string param1;
            public string param2;
            public string param3;
            public string param4;
            public string param5;
            public string param6;
            public string param7;
            public string param8;
            public string param9;
            public string param10;
            public string createdAt;
        }

        /// <summary>
        /// Values are stored as ints in eventType; the numbering has gaps, and the int overload can
        /// still send numbers that are not listed here.
        /// </summary>
        public enum EventType
        {
            ViewFocus = 1,
            ObjectAction = 2,
            ObjectProcess = 3,
            HitMap = 4,
            SessionStart = 5,
            SessionEnd = 6,
            GameStart = 7,
            GameFinish = 8,
            Kills = 9,
            Info = 10,
            Login = 11,
            FBLogin = 12,
            BannerServerResponse = 13,
            Requested = 14,
            Received = 15,
            Decodeerror = 16,
            Downloaderror = 17,
            Shown = 18,
            Clicked = 19,
            Timeout = 20,
            Closed = 21,
            Downloaded = 22,
            Common = 23,
            Gamepad = 26,
            Registration = 27,
            TriesLeft = 30,
            FullVersion = 36,
            SphereOpen = 37,
            SphereClose = 38,
            AttractionStart = 39,
            AttractionEnd = 40,
            FlightStart = 41,
            FlightEnd = 42,
            TimeOnScreen = 43,
            LevelStart = 44,
            LevelFinish = 45,
            Checkpoint = 46,
            MultiplayerStart = 47,
            SkinsChange = 48,
        }

        public static SyranexAPIEvents Instance;

        /// <summary>
        /// Update writes the batch to disk once EventBatchList.Count reaches this value; a value of
        /// 0 or less writes a file on every frame that has network.
        /// </summary>
        public int MaxEventBatchSize;
        /// <summary>
        /// Seconds between cache checks, measured on Time.time.
        /// </summary>
        public float EventBatchSendRate;
        /// <summary>
        /// While true, the cache is not sent, but the check timer still advances.
        /// </summary>
        public bool LockSendEvents = false;

        private string cachePath;

        /// <summary>
        /// Starts at 0, so the first Update with network runs a cache check.
        /// </summary>
        private float nextEventBatch = 0.0f;
        /// <summary>
        /// True while a SendCachedEvents round runs, which blocks a second, overlapping round.
        /// </summary>
        private bool sendingEventsCache = false;
        private bool Initialized = false;
        private DirectoryInfo cacheDirectoryInfo;
        public List<AppCustomEvent> EventBatchList = new List<AppCustomEvent>();
        public static Guid sessionUID;
        /// <summary>
        /// Seconds since Init, advanced every frame even without network, and reported in the
        /// session-end event.
        /// </summary>
        private float sessionTimer;

        void Awake()
        {
            SyranexAPIDebug.LogMessage(this, "Awake");
            if (Instance == null)
            {
                Instance = this;
            }
            else if (Instance != this)
            {
                Destroy(gameObject.GetComponent(Instance.GetType()));
            }

            DontDestroyOnLoad(gameObject);

            if (!Initialized)
            {
                Init();
            }
        }

        void Init()
        {            
            // A new Guid on each Init.
            sessionUID = Guid.NewGuid();
            sessionTimer = 0f;

            SyranexAPIDebug.LogMessage(this, "Init");
            // The cache sits under persistentDataPath, so unsent files survive restarts.
            cachePath = Application.persistentDataPath + "/Cache";
            Debug.Log(cachePath);
            if (!Directory.Exists(cachePath))
            {
                Directory.CreateDirectory(cachePath);
            }
            cacheDirectoryInfo = new DirectoryInfo(cachePath);

           
        }

        public void StartSessionEvent()
        {
            // Only param1, the session status, is given; the enum overload pads the rest with
            // nulls.
            Instance.SendCustomEvent(EventType.SessionStart, new string[] { IsFirstSession()}, string.Empty);
        }

        /// <summary>
        /// Creates the key with "FirstSession" on its first call and returns the stored value; once
        /// EndSessionEvent stores "NextSession", later runs report that.
        /// </summary>
        string IsFirstSession()
        {
            const string playerPrefsKey = "Events_Session";

            if (!PlayerPrefs.HasKey(playerPrefsKey))
                PlayerPrefs.SetString(playerPrefsKey, "FirstSession");

            return PlayerPrefs.GetString(playerPrefsKey);
        }
        
        /// <summary>
        /// Sends every file now in the cache directory; a file is deleted only after a successful
        /// send. Skipped while the last round of sends is still running.
        /// </summary>
        private void CheckEventsCache()
        {               
            // The file list is taken once per check, so files written during a send round wait for
            // the next round.
            FileInfo[] eventCacheFiles = cacheDirectoryInfo.GetFiles();

            if (eventCacheFiles.Length > 0 && !sendingEventsCache)
            {
                SyranexAPIDebug.LogMessage(this, "Custom event cache found");
                sendingEventsCache = true;
                StartCoroutine(SendCachedEvents(eventCacheFiles));

            }
        }

        public void SendCustomEvent(EventType eventType, string[] eventParams, string advGuid)
        {
            // Pads short arrays to ten entries and leaves the gaps null; for example,
            // {"FirstSession"} becomes "FirstSession" followed by nine nulls. Longer arrays pass
            // through unchanged, and entries past the tenth are not read.
            if (eventParams.Length < 10)
            {
                string[] newParamList = new string[10];
                for (int i = 0; i < eventParams.Length; i++)
                {
                    newParamList[i] = eventParams[i];
                }
                eventParams = newParamList;
            }
            SendCustomEvent((int)eventType, eventParams, advGuid);
        }

        /// <summary>
        /// Reads indices 0 to 9 directly, so the array must hold at least ten entries; the enum
        /// overload ensures that.
        /// </summary>
        public void SendCustomEvent(int eventType, string[] eventParams, string advGuid)
        {                     
            SyranexAPIDebug.LogMessage(this,"Event type: "+((EventType)eventType).ToString());
            

            // createdAt is stamped when the event is queued, not when it is sent.
            AppCustomEvent newEvent= new AppCustomEvent
                {
                    deviceToken = SyranexAPI.DeviceToken,
                    eventType = eventType,
                    sessionGuid = SyranexAPI.SessionGuid,
                    appId = SyranexAPI.AppGuid,
                    installationGuid = SyranexAPI.InstallationGuid,
                    userGuid = SyranexAPI.UserGuid,
                    advGuid = advGuid,
                    param1 = eventParams[0],
                    param2 = eventParams[1],
                    param3 = eventParams[2],
                    param4 = eventParams[3],
                    param5 = eventParams[4],
                    param6 = eventParams[5],
                    param7 = eventParams[6],
                    param8 = eventParams[7],
                    param9 = eventParams[8],
                    param10 = eventParams[9],
                    createdAt = SyranexAPI.GetFormattedW3CDate()
                };
            
                // Only queued here; Update or OnApplicationQuit moves it to disk.
                EventBatchList.Add(newEvent);
           
            
        }

        IEnumerator SendCachedEvents(FileInfo[] eventCache)
        {

            // Each send finishes before the next one starts, because the loop yields on the
            // SyranexAPI coroutine.
            for (int i = 0; i < eventCache.Length; i++)
            {
                yield return SyranexAPI.Instance.StartCoroutine(SyranexAPI.Instance.SendCustomEventBatch(File.ReadAllText(eventCache[i].FullName),
                () => eventCache[i].Delete(), () => { }));
            }
            // Cleared only after the last file, which reopens CheckEventsCache for the next round.
            sendingEventsCache = false;

        }

        private void WriteEventsCache()
        {
            SyranexAPIDebug.LogMessage(this,"Writing custom event batch");
            // Each file name gets a fresh Guid, so batches never overwrite each other; the content
            // is the queued events as one JSON array from LitJson.
            File.WriteAllText(cachePath + "/ebatch" + Guid.NewGuid() + ".txt", JsonMapper.ToJson(EventBatchList.ToArray()));
        }

        void OnApplicationQuit()
        {
            // Queued before the flush below, so the session-end event is written to disk too.
            EndSessionEvent();

            if (EventBatchList.Count > 0)
            {
              WriteEventsCache();
              EventBatchList.Clear();                                
            }
             

        }

        private void EndSessionEvent()
        {           

            // Already ten entries, so it passes through the enum overload unchanged: p[0] is the
            // session status, p[2] is the whole seconds of sessionTimer (125.7 becomes "125"), and
            // the other entries stay null.
            string[] p = new string[10];
            p[0] = IsFirstSession();
            p[2] = ((int)sessionTimer).ToString();
            Instance.SendCustomEvent(EventType.SessionEnd, p, string.Empty);

            // Marks later runs as not the first, which IsFirstSession then reports.
            PlayerPrefs.SetString("Events_Session", "NextSession");
        }

        void Update()
        {     

            sessionTimer += Time.deltaTime;

            // Without network, both the cache check and the batch write below are skipped, so
            // events keep queuing in memory.
            if (!SyranexAPI.NetworkAvailable)
            {
                return;
            }

            // For example, with EventBatchSendRate 30, a check at Time.time 10 schedules the next
            // one for after 40.
            if (Time.time > nextEventBatch)
            {
                if (!LockSendEvents)
                {
                    nextEventBatch = Time.time + EventBatchSendRate;
                    CheckEventsCache();
                }
                else
                {
                    nextEventBatch = Time.time + EventBatchSendRate;
                }
            }
            // The file written here is sent by a later cache check.
            if (EventBatchList.Count >= MaxEventBatchSize)
            {
                SyranexAPIDebug.LogMessage(this, "EventBatchList Count: " + EventBatchList.Count);
                WriteEventsCache();
                EventBatchList.Clear();
            }
        }
    }
}
