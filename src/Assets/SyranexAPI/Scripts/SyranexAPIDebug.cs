/*
 * Static logging helpers that write to the Unity console only while the public DEBUG flag is true,
 * which it is by default.
 */
using System;
using UnityEngine;
using BestHTTP;

namespace Assets.SyranexAPI.Scripts
{
    public static class SyranexAPIDebug
    {
        public static bool DEBUG = true;

        public static void LogMessage(object obj,string message)
        {
            if (DEBUG)
            {
                // Prefixes the message with the runtime type name of obj, so obj must not be null;
                // a SyranexAPIBilling caller gives "SyranexAPIBilling:...".
                Debug.Log(string.Format("{0}:{1}", obj.GetType().Name, message));
            }
        }

        /// <summary>
        /// Logs the message, status code and body text as three lines, each tagged with path.
        /// </summary>
        public static void DebugHTTPResponse(HTTPResponse response,string path)
        {
            if (DEBUG)
            {
                Debug.Log(string.Format("SyranexAPI:{0}:Message:{1}", path, response.Message));
                Debug.Log(string.Format("SyranexAPI:{0}:Status Code:{1}", path, response.StatusCode));
                Debug.Log(string.Format("SyranexAPI:{0}:Downloaded Data:{1}", path, response.DataAsText));
            }
        }

        public static void DebugHTTPException(Exception e,string path)
        {
            if (DEBUG)
            {
                Debug.Log(string.Format("SyranexAPI:Error processing {0}:{1}", path, e.Message));
            }
        }
    }
}
