/*
 * Serializable data shapes for sign-in and device payloads. DeviceInfo wraps one InstallationInfo,
 * which groups the OS name, screen size, sensor support, memory figures, timezone and app identity
 * into nested classes. The classes only hold fields; no code here fills or sends them.
 */
using System;
using UnityEngine;

namespace Assets.SyranexAPI.Scripts
{
    public static class SyranexAPIDeviceInfo 
    {
        [Serializable]
        public class SigninData
        {
            public string email;
            public string password;
            public string deviceToken;
        }

        [Serializable]
        public class DeviceInfo
        {
            /// <summary>
            /// Single field, so a serialized DeviceInfo nests everything under "device".
            /// </summary>
            public InstallationInfo device;
        }

        

        [Serializable]
        public class InstallationInfo
        {
            public DeviceOS os;
            public DeviceResolution resolution;
            public DeviceSupports supports;
            public DeviceMemory memory;
            public DeviceDatetime datetime;
            public DeviceApp app;

            /// <summary>
            /// Creates all six nested objects up front, so a fresh InstallationInfo serializes with
            /// empty groups rather than null members.
            /// </summary>
            public InstallationInfo()
            {
                this.os = new DeviceOS();
                this.resolution = new DeviceResolution();
                this.supports = new DeviceSupports();
                this.memory = new DeviceMemory();
                this.datetime = new DeviceDatetime();
                this.app = new DeviceApp();
            }

            [Serializable]
            public class DeviceOS
            {
                public string name;
            }

            [Serializable]
            public class DeviceResolution
            {
                public int height;
                public int width;
            }

            [Serializable]
            public class DeviceSupports
            {
                public bool accelerometer;
                public bool gyroscope;
            }

            [Serializable]
            public class DeviceMemory
            {
                
                public int graphicMemorySize;
                public int maxTextureSize;
                public int systemMemorySize;
            }

            [Serializable]
            public class DeviceDatetime
            {
                public string timezone;
            }

            [Serializable]
            public class DeviceApp
            {
                public string id;                
                public string name;
                public string version;
            }
        }
    }
}
