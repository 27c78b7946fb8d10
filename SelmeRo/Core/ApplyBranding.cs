/*
 * Makes a non-root subweb take its parent's master pages, theme and logo when its template name
 * contains STS or BLANKINTERNET.
 */
using System;
using System.Linq;
using Microsoft.SharePoint;

namespace SelmeRo.Core
{
    public class ApplyBranding
    {
        public static void SetMasterPage(SPWeb web)
        {
            // A template such as STS#0 contains STS, so it passes this filter and is branded.
            if (!web.IsRootWeb && !UnhandledTemplate(web.WebTemplate))
            {
                // The parent web belongs to the child web, which disposes it; the child web stays
                // open for the caller.
                SPWeb parentWeb = web.ParentWeb;
                web.AllowUnsafeUpdates = true;
                web.MasterUrl = parentWeb.MasterUrl;
                web.CustomMasterUrl = parentWeb.CustomMasterUrl;

                // Theme or logo failures are swallowed, so the master page settings still reach
                // Update below.
                try
                {
                    //inherit branding
                    web.ApplyTheme(parentWeb.Theme);
                    web.SiteLogoUrl = parentWeb.SiteLogoUrl;
                }
                catch (Exception)
                {
                }

                web.Update();
                web.AllowUnsafeUpdates = false;
            }
        }
        public static bool UnhandledTemplate(string Template)
        {
            // Contains is case-sensitive, so lowercase sts would count as unhandled.
            if (!(Template.Contains("STS") || Template.Contains("BLANKINTERNET")))
            {
                return true;
            }
            return false;
        }
    }
}
