using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;

namespace SelmeRo.ApplyBranding.Features.Feature1
{
    /// <summary>
    /// This class handles events raised during feature activation, deactivation, installation, uninstallation, and upgrade.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("84192138-66c0-4d8e-91d2-04ce812666f3")]
    public class Feature1EventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The feature's parent web belongs to SharePoint, which goes on using it, so it is
            // not disposed here.
            SPWeb web = (SPWeb)properties.Feature.Parent;
            // The branding is applied once, when the feature is activated on a web.
            Core.ApplyBranding.SetMasterPage(web);

            //Remvoing feature so not far whenever SPSITE is opened.
            web.AllowUnsafeUpdates = true;
            // The feature removes itself after running, so the branding is not applied again
            // later.
            web.Features.Remove(properties.Feature.DefinitionId);
            web.Update();
            web.AllowUnsafeUpdates = false;
        }
    }
}
