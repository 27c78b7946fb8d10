using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Workflow;

namespace AutoApplyMasterPage.BrandingReceiver
{
    /// <summary>
    /// SPWeb Events
    /// </summary>
    public class BrandingReceiver : SPWebEventReceiver
    {
        public override void WebMoved(SPWebEventProperties properties)
        {
            base.WebMoved(properties);
            ApplyBranding(properties);
        }
        /// <summary>
        /// A site was provisioned.
        /// </summary>
        public override void WebProvisioned(SPWebEventProperties properties)
        {
            base.WebProvisioned(properties);
            ApplyBranding(properties);
        }
        public void ApplyBranding(SPWebEventProperties properties)
        {
            // Uppercasing first is required because the template checks compare against upper-case
            // markers and Contains is case-sensitive.
            if (!UnhandledTemplate(properties.Web.WebTemplate.ToUpper()))
            {
                SetMasterPage(properties.Web);
            }
        }
        public void SetMasterPage(SPWeb web)
        {
            try 
            {

                // On a top-level site ParentWeb is null, so the next lines throw and the catch
                // leaves the site unchanged.
                SPWeb parentWeb = web.ParentWeb;
                // Unsafe updates are switched on only around Update and turned off again once it
                // succeeds.
                web.AllowUnsafeUpdates = true;
                web.MasterUrl = parentWeb.MasterUrl;
                web.CustomMasterUrl = parentWeb.CustomMasterUrl;
                web.Update();
                web.AllowUnsafeUpdates = false;
                // The parent web belongs to the child web, which disposes it, so it is not
                // disposed here.

        }
            catch(Exception)
            {

            }
        }
        public bool UnhandledTemplate(string Template)
        {
            //The template must be all caps to match here.
            if (!(Template.Contains("STS") || Template.Contains("BLANKINTERNET")) || Template.Contains("BLOG") || Template.Contains("WIKI") || Template.Contains("MPS") || Template.Contains("PUBLISHING"))
            {
                return true;
            }
            return false;
        }
    }
}
