/*
 * Listens for a subweb being moved or newly provisioned and, after the base handler runs, passes
 * that web to the shared routine that copies its parent's master pages, theme and logo.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using System.Security.Principal;

namespace SelmeRo.ApplyBranding.AutoApplyBranding
{
    public class AutoApplyBranding : Microsoft.SharePoint.SPWebEventReceiver
    {
        public override void WebMoved(SPWebEventProperties properties)
        {
            base.WebMoved(properties);

            Core.ApplyBranding.SetMasterPage(properties.Web);
        }
        public override void WebProvisioned(SPWebEventProperties properties)
        {
            base.WebProvisioned(properties);

            Core.ApplyBranding.SetMasterPage(properties.Web);
        }
    }
}
