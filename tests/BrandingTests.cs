/*
 * Tests the branding receivers by running the host program in its own process over a small farm
 * and comparing the host's printed web with the expected one. Each test passes the farm text, a
 * host command and a receiver type name, so the host loads the receiver from its assembly and
 * calls it. The expected text is built by Web in the same line order the host prints, so a changed
 * field order in either place breaks every test.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The branding receivers of 001 and 006, created and called by the host as SharePoint does.</summary>
    public class BrandingTests
    {
        /// <summary>
        /// The root web carries a full branding, the sub-web old carries another one, and moving
        /// sits under old with master pages but no theme or logo, so each test can tell whose
        /// values a receiver copied.
        /// </summary>
        const string Farm = "<WebApplication Url='http://portal.test/'><Site Path='/'>" +
            "<Web Title='Root' Template='STS#0' MasterUrl='/m/brand.master' CustomMasterUrl='/m/custom.master' Theme='Azure' SiteLogoUrl='/logo.png'>" +
            "<Web Name='old' Title='Old' Template='STS#0' MasterUrl='/m/old.master' CustomMasterUrl='/m/oldc.master' Theme='Plain' SiteLogoUrl='/old.png'>" +
            "<Web Name='moving' Title='Moving' Template='STS#0' MasterUrl='/m/old.master' CustomMasterUrl='/m/oldc.master' /></Web></Web></Site></WebApplication>";
        const string Receiver001 = "AutoApplyMasterPage.BrandingReceiver.BrandingReceiver, AutoApplyMasterPage";
        const string Receiver006 = "SelmeRo.ApplyBranding.AutoApplyBranding.AutoApplyBranding, SelmeRo";
        const string Feature006 = "SelmeRo.ApplyBranding.Features.Feature1.Feature1EventReceiver, SelmeRo";
        const string FeatureId = "84192138-66c0-4d8e-91d2-04ce812666f3";

        /// <summary>
        /// Each line ends in a bare \n because the host writes with Console.WriteLine under Mono,
        /// and the tests compare the whole output, standard error included, as one string.
        /// </summary>
        static string Web(string url, string template, string master, string customMaster, string theme, string logo)
        {
            return "Url: " + url + "\nWebTemplate: " + template + "\nMasterUrl: " + master + "\nCustomMasterUrl: " + customMaster +
                "\nTheme: " + theme + "\nSiteLogoUrl: " + logo + "\n";
        }

        [Fact]
        public void Receiver001GivesProvisionedAndMovedSubSitesTheParentsMasterPages()
        {
            // Receiver 001 copies only the parent's master pages: team, made under old, gets old's
            // two master pages while its theme and logo stay empty.
            Assert.Equal(Web("http://portal.test/old/team", "STS#0", "/m/old.master", "/m/oldc.master", "", ""),
                Run.Host(Farm, "provision", "http://portal.test/old", "team", "STS#0", Receiver001));
            // After the move, moving's URL loses the old segment and it takes the new parent
            // root's master pages, not the ones it had.
            Assert.Equal(Web("http://portal.test/moving", "STS#0", "/m/brand.master", "/m/custom.master", "", ""),
                Run.Host(Farm, "move", "http://portal.test/old/moving", "http://portal.test", Receiver001));
        }

        [Fact]
        public void Receiver006GivesASubSiteTheParentsMasterPagesThemeAndLogo()
        {
            // Receiver 006 copies theme and logo as well, so team gets Azure and /logo.png from
            // the root web.
            Assert.Equal(Web("http://portal.test/team", "BLANKINTERNET#0", "/m/brand.master", "/m/custom.master", "Azure", "/logo.png"),
                Run.Host(Farm, "provision", "http://portal.test", "team", "BLANKINTERNET#0", Receiver006));
        }

        [Fact]
        public void Feature006BrandsItsWebAndRemovesItself()
        {
            // The empty list after "Features: " shows the feature was removed again, though the
            // host added it before calling the receiver.
            Assert.Equal(Web("http://portal.test/old", "STS#0", "/m/brand.master", "/m/custom.master", "Azure", "/logo.png") + "Features: \n",
                Run.Host(Farm, "activate", "http://portal.test/old", FeatureId, Feature006));
        }

        [Fact]
        public void RootWebStaysAsItWas()
        {
            // A name starting with a slash makes the root web of a new site collection, and both
            // master pages stay at the host's default under /sites/new, so the receiver left that
            // root web untouched.
            Assert.Equal(Web("http://portal.test/sites/new", "STS#0", "/sites/new/_catalogs/masterpage/v4.master", "/sites/new/_catalogs/masterpage/v4.master", "", ""),
                Run.Host(Farm, "provision", "http://portal.test", "/sites/new", "STS#0", Receiver001));
            // The root web's own values come back unchanged after the feature runs on it.
            Assert.Equal(Web("http://portal.test", "STS#0", "/m/brand.master", "/m/custom.master", "Azure", "/logo.png") + "Features: \n",
                Run.Host(Farm, "activate", "http://portal.test", FeatureId, Feature006));
        }

        [Fact]
        public void ReceiversLeaveAnUnhandledTemplateAsItWas()
        {
            // With the site collection at /, the site's relative URL trims to empty, giving the
            // default /_catalogs/masterpage/v4.master, which the receiver leaves in place for
            // WIKI#0.
            Assert.Equal(Web("http://portal.test/wiki", "WIKI#0", "/_catalogs/masterpage/v4.master", "/_catalogs/masterpage/v4.master", "", ""),
                Run.Host(Farm, "provision", "http://portal.test", "wiki", "WIKI#0", Receiver006));
            Assert.Equal(Web("http://portal.test/blog", "BLOG#0", "/_catalogs/masterpage/v4.master", "/_catalogs/masterpage/v4.master", "", ""),
                Run.Host(Farm, "provision", "http://portal.test", "blog", "BLOG#0", Receiver001));
        }
    }
}
