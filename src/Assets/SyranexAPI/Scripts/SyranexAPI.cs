using System;
using System.Collections;
using System.Globalization;
using System.Text;
using BestHTTP;
using LitJson;
using UnityEngine;

namespace Assets.SyranexAPI.Scripts
{
    /// <summary>
    /// Singleton component that registers the installation with the API server, takes the app's store
    /// setup from the answer, and sends event batches and purchase receipts to the server.
    /// </summary>
    public class SyranexAPI : MonoBehaviour
    {
        /// <summary>
        /// How the app sells itself; the server's answer names one by its name.
        /// </summary>
        public enum FreemiumType
        {
            FullGameInApp,
            TrialLevel,
            CustomInApps
        }

        /// <summary>
        /// The server's answer to the installation request.
        /// </summary>
        [Serializable]
        public class InstallationAnswer
        {
            public string deviceToken;
            public string userGuid;
            public string freemiumType;
            public string fullGameInApp;
            public string[] inAppProductIDs;
        }

        public static SyranexAPI Instance;

        /// <summary>
        /// Raised once the installation is registered and the store setup is known; not raised when the
        /// registration fails.
        /// </summary>
        public static event EventHandler InitializedEvent;

        public static string DeviceToken;
        public static string UserGuid;

        /// <summary>
        /// Base URL of the API server, ending with a slash; request paths are appended to it.
        /// </summary>
        [SerializeField]
        private string apiUrl;
        [SerializeField]
        private string appGuid;

        public FreemiumType AppFreemiumType;
        public string FullGameInApp;
        public string[] InAppProductIDs = new string[0];

        public static bool NetworkAvailable
        {
            get { return Application.internetReachability != NetworkReachability.NotReachable; }
        }

        public static string SessionGuid
        {
            get { return SyranexAPIEvents.sessionUID.ToString(); }
        }

        public static string AppGuid
        {
            get { return Instance.appGuid; }
        }

        /// <summary>
        /// Made on first use and kept in PlayerPrefs, so it stays the same in every session.
        /// </summary>
        public static string InstallationGuid
        {
            get
            {
                const string playerPrefsKey = "SyranexAPI_InstallationGuid";

                if (!PlayerPrefs.HasKey(playerPrefsKey))
                    PlayerPrefs.SetString(playerPrefsKey, Guid.NewGuid().ToString());

                return PlayerPrefs.GetString(playerPrefsKey);
            }
        }

        /// <summary>
        /// The current UTC time in the W3C form, such as 2016-05-01T12:30:00Z.
        /// </summary>
        public static string GetFormattedW3CDate()
        {
            return DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }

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
        }

        /// <summary>
        /// Registration waits for Start, so the serialized settings are in place.
        /// </summary>
        void Start()
        {
            StartCoroutine(Init());
        }

        IEnumerator Init()
        {
            SyranexAPIDebug.LogMessage(this, "Init");

            SyranexAPIDeviceInfo.InstallationInfo device = new SyranexAPIDeviceInfo.InstallationInfo();
            device.os.name = SystemInfo.operatingSystem;
            device.resolution.height = Screen.height;
            device.resolution.width = Screen.width;
            device.supports.accelerometer = SystemInfo.supportsAccelerometer;
            device.supports.gyroscope = SystemInfo.supportsGyroscope;
            device.memory.graphicMemorySize = SystemInfo.graphicsMemorySize;
            device.memory.maxTextureSize = SystemInfo.maxTextureSize;
            device.memory.systemMemorySize = SystemInfo.systemMemorySize;
            device.datetime.timezone = TimeZoneInfo.Local.Id;
            device.app.id = AppGuid;

            string json = JsonMapper.ToJson(new SyranexAPIDeviceInfo.DeviceInfo { device = device });
            return Post("installations", json, OnInstallationRegistered,
                () => SyranexAPIDebug.LogMessage(this, "Registration failed"));
        }

        private void OnInstallationRegistered(HTTPResponse response)
        {
            InstallationAnswer answer = JsonMapper.ToObject<InstallationAnswer>(response.DataAsText);
            DeviceToken = answer.deviceToken;
            UserGuid = answer.userGuid;
            AppFreemiumType = (FreemiumType)Enum.Parse(typeof(FreemiumType), answer.freemiumType);
            FullGameInApp = answer.fullGameInApp;
            InAppProductIDs = answer.inAppProductIDs;

            SyranexAPIDebug.LogMessage(this, "Initialized: " + AppFreemiumType);
            if (InitializedEvent != null)
            {
                InitializedEvent(this, new EventArgs());
            }

            SyranexAPIEvents.Instance.StartSessionEvent();
        }

        public IEnumerator SendCustomEventBatch(string json, Action onSuccess, Action onFailure)
        {
            return Post("events", json, response => onSuccess(), onFailure);
        }

        public IEnumerator SendAndroidPurchase(string receipt, Action onSuccess, Action onFailure)
        {
            SyranexAPIPayments.AndroidPurchase purchase = new SyranexAPIPayments.AndroidPurchase { userGuid = UserGuid, receipt = receipt };
            return Post("payments/android", JsonMapper.ToJson(purchase), response => onSuccess(), onFailure);
        }

        public IEnumerator SendIOSPurchase(string receipt, Action onSuccess, Action onFailure)
        {
            SyranexAPIPayments.IOSPurchase purchase = new SyranexAPIPayments.IOSPurchase { userGuid = UserGuid, receipt = receipt };
            return Post("payments/ios", JsonMapper.ToJson(purchase), response => onSuccess(), onFailure);
        }

        /// <summary>
        /// Keeps whether the product is owned, by its id, in PlayerPrefs as 1 or 0.
        /// </summary>
        public void WriteInAppProductsData(string inappID, bool owned)
        {
            PlayerPrefs.SetInt("InAppProducts_" + inappID, owned ? 1 : 0);
        }

        /// <summary>
        /// Posts json to the path and waits for the answer without blocking frames; a 2xx answer calls
        /// onSuccess, any other answer or none calls onFailure.
        /// </summary>
        private IEnumerator Post(string path, string json, Action<HTTPResponse> onSuccess, Action onFailure)
        {
            HTTPRequest request = new HTTPRequest(new Uri(apiUrl + path), HTTPMethods.Post);
            request.RawData = Encoding.UTF8.GetBytes(json);
            yield return StartCoroutine(request.Send());

            if (request.Response == null)
            {
                SyranexAPIDebug.DebugHTTPException(request.Exception, path);
                onFailure();
            }
            else
            {
                SyranexAPIDebug.DebugHTTPResponse(request.Response, path);
                if (request.Response.IsSuccess)
                    onSuccess(request.Response);
                else
                    onFailure();
            }
        }
    }
}
