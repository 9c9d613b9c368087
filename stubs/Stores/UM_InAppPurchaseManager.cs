// Stand-in for the cross-platform store layer, global namespace as the SDK names it: called members only.
using System.Collections.Generic;

public class UM_InAppProduct
{
    public GoogleProductTemplate AndroidTemplate;
    public IOSProductTemplate IOSTemplate;

    public void SetTemplate(GoogleProductTemplate template)
    {
        AndroidTemplate = template;
    }

    public void SetTemplate(IOSProductTemplate template)
    {
        IOSTemplate = template;
    }
}

public class UM_InAppPurchaseManager
{
    public static readonly UM_InAppPurchaseManager Instance = new UM_InAppPurchaseManager();

    public List<UM_InAppProduct> InAppProducts = new List<UM_InAppProduct>();
}
