/*
 * Serializable receipt payloads that pair a user GUID with a store receipt string, one class per
 * store.
 */
using System;
using UnityEngine;

namespace Assets.SyranexAPI.Scripts
{
    public static class SyranexAPIPayments 
    {

        [Serializable]
        public class AndroidPurchase
        {
            public string userGuid;
            public string receipt;
        }

        [Serializable]
        public class IOSPurchase
        {
            public string userGuid;
            public string receipt;
        }
    }
}
