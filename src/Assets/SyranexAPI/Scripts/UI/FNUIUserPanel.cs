using UnityEngine;

namespace Assets.SyranexAPI.Scripts.UI
{
    /// <summary>
    /// The user panel's billing side: records the full game as owned once the server has accepted its
    /// purchase or its restore.
    /// </summary>
    public class FNUIUserPanel : MonoBehaviour
    {
        public static FNUIUserPanel Instance;

        void Awake()
        {
            Instance = this;
        }

        public void OnBillingBuy()
        {
            SyranexAPIDebug.LogMessage(this, "Full game bought");
            SyranexAPI.Instance.WriteInAppProductsData(SyranexAPI.Instance.FullGameInApp, true);
        }

        public void OnBillingRestore()
        {
            SyranexAPIDebug.LogMessage(this, "Full game restored");
            SyranexAPI.Instance.WriteInAppProductsData(SyranexAPI.Instance.FullGameInApp, true);
        }
    }
}
