/*
 * Tests the tree view and Silverlight web parts by rendering them through the host's render
 * command and picking the wanted parts out of the returned HTML with a regular expression. One
 * test instead sets SHAREPOINT_FARM in this process and calls the tree view's GetMetadataNodes
 * directly over the stub's object model. The farm is built so that item counts at each folder
 * depth and each field value can be checked by number.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Tests
{
    /// <summary>002's and 003's web parts, rendered on a page by the host as SharePoint does.</summary>
    public class WebPartTests
    {
        /// <summary>
        /// Reports holds six items plus Archive with one more, and Policies holds one, so the
        /// counts differ by folder depth. Item d lacks a Category and only a has a Doc Status.
        /// </summary>
        const string Farm = "<WebApplication Url='http://portal.test/'><Site Path='/'><Web Title='Root' Template='STS#0'>" +
            "<QuickLaunch Title='Libraries' Url='/_layouts/viewlsts.aspx'><Link Title='Docs' Url='/Docs/Forms/AllItems.aspx' /></QuickLaunch>" +
            "<List Title='Docs' Url='Docs' BaseType='DocumentLibrary'>" +
            "<Field Name='Title' /><Field Name='Category' /><Field Name='Region' /><Field Name='Doc_x0020_Status' Title='Doc Status' />" +
            "<View Url='Forms/AllItems.aspx'><ViewField Name='Title' /><ViewField Name='Category' /><ViewField Name='Doc_x0020_Status' /><GroupBy Name='Region' /></View>" +
            "<Folder Name='Reports'><Item Title='a' Category='Finance' Region='North' Doc_x0020_Status='Final' /><Item Title='b' Category='Finance' Region='South' />" +
            "<Item Title='c' Category='People' Region='North' /><Item Title='d' Region='North' /><Item Title='e' Category='Finance' Region='North' />" +
            "<Item Title='f' Category='People' Region='North' /><Folder Name='Archive'><Item Title='g' Category='People' Region='West' /></Folder></Folder>" +
            "<Folder Name='Policies'><Item Title='h' Category='Legal' Region='South' /></Folder></List>" +
            "<Web Name='team' Title='Team' Template='STS#0' /></Web></Site></WebApplication>";
        const string TreeView = "ExtendedTreeView.ExtendedTreeView.ExtendedTreeView, ExtendedTreeView";
        const string SLHost = "SilverlightViewer.WebPart.SLHost, SilverlightViewer";
        /// <summary>
        /// The URL carries the folder /Docs/Reports in RootFolder, with its slashes escaped in
        /// lower case.
        /// </summary>
        const string ReportsPage = "http://portal.test/Docs/Forms/AllItems.aspx?RootFolder=%2fDocs%2fReports";

        /// <summary>
        /// Gives the link texts of all navigation items in document order, counts included, such as
        /// "Reports [7]".
        /// </summary>
        static string[] NodeTexts(string html)
        {
            return Regex.Matches(html, "class=\"ms-navitem\"[^>]*>([^<]*)</a>").Cast<Match>().Select(m => m.Groups[1].Value).ToArray();
        }

        /// <summary>
        /// Single throws unless exactly one row holds a link with that text, so the text must be
        /// unique in the page.
        /// </summary>
        static string Row(string html, string text)
        {
            return html.Split(new[] { "<tr>" }, StringSplitOptions.None).Single(r => r.Contains(">" + text + "</a>"));
        }

        [Fact]
        public void TreeHoldsTheQuickLaunchThenSubWebsAndLists()
        {
            // The quick launch heading and its link come first, then the sub-web Team, then the
            // library Docs with its folders, Archive under Reports; without a RootFolder no counts
            // are shown.
            Assert.Equal(new[] { "Libraries", "Docs", "Team", "Docs", "Reports", "Archive", "Policies" },
                NodeTexts(Run.Host(Farm, "render", "http://portal.test/default.aspx", TreeView)));
        }

        [Fact]
        public void CurrentLibrarysFoldersCarryCountsAndTheFolderInTheUrlIsOpen()
        {
            string html = Run.Host(Farm, "render", ReportsPage, TreeView);
            // Reports [7] counts the items a to f and g inside Archive, but not the Archive folder
            // itself.
            Assert.Equal(new[] { "Libraries", "Docs", "Team", "Docs", "Reports [7]", "Archive [1]", "Policies [1]" }, NodeTexts(html).Take(7));
            Assert.Contains("/_layouts/images/openfold.gif", Row(html, "Reports [7]"));
            Assert.Contains("alt=\"Collapse Reports [7]\"", Row(html, "Reports [7]"));
            // A folder that is not the one in the URL keeps the closed folder icon.
            Assert.DoesNotContain("openfold.gif", Row(html, "Policies [1]"));
            // Folder slashes encoded in upper case, as browsers send them.
            Assert.Contains("/_layouts/images/openfold.gif", Row(Run.Host(Farm, "render", ReportsPage.Replace("%2f", "%2F"), TreeView), "Reports [7]"));
        }

        [Fact]
        public void MetadataFieldsCarryTheirValuesWithCountsAndFilterUrls()
        {
            string html = Run.Host(Farm, "render", ReportsPage, TreeView);
            // Counts span the whole list: North has a, c, d, e and f (5), and South has b and h
            // (2). Finance has a, b and e (3), People c, f and g (3), and Legal h (1). Item d has
            // no Category and adds to no Category value. Doc Status shows by its display title,
            // and values are listed in alphabetical order.
            Assert.Equal(new[] { "Region", "North [5]", "South [2]", "West [1]", "Category", "Finance [3]", "Legal [1]", "People [3]", "Doc Status", "Final [1]" },
                NodeTexts(html).Skip(7));
            // The filter URL keeps the page's query and adds the field's internal name and value
            // after the hash, with each & escaped as &amp; inside the attribute.
            Assert.Contains("href=\"/Docs/Forms/AllItems.aspx?RootFolder=%2fDocs%2fReports&amp;VisibilityContext=WSSTabPersistence#ServerFilter=FilterField1=Category" +
                "&amp;FilterValue1=Legal&amp;TreeField=Category&amp;TreeView=Category&amp;OverrideScope=RecursiveAll&amp;ProcessQStringToCAML=1\"", Row(html, "Legal [1]"));
        }

        [Fact]
        public void FieldsNamedInTheIgnoredFieldsFileAreLeftOut()
        {
            // The host serves the _layouts folder beside it as the application's /_layouts.
            string layouts = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "_layouts");
            Directory.CreateDirectory(Path.Combine(layouts, "ExtendedTreeView"));
            // Names are split on commas and whitespace, here a comma and a tab, and are matched by
            // display title, as Doc Status shows.
            File.WriteAllText(Path.Combine(layouts, "ExtendedTreeView", "IgnoredFields.txt"), "Category,\tDoc Status\n");
            try
            {
                Assert.Equal(new[] { "Region", "North [5]", "South [2]", "West [1]" }, NodeTexts(Run.Host(Farm, "render", ReportsPage, TreeView)).Skip(7));
            }
            finally
            {
                // The folder is removed even when the assertion fails, so no other test renders
                // with these fields left out.
                Directory.Delete(layouts, true);
            }
        }

        [Fact]
        public void GetMetadataNodesGivesOneFieldsValuesThroughTheQuery()
        {
            string farm = Path.Combine(Run.NewFolder(), "farm.xml");
            File.WriteAllText(farm, "<Farm>" + Farm + "</Farm>");
            // SPFarm.Local reads the farm file named here, as the programs do, so the library's
            // own classes can be used in this process.
            Environment.SetEnvironmentVariable("SHAREPOINT_FARM", farm);
            SPList list = ((SPWebService)SPFarm.Local.Services.First()).WebApplications.First().Sites[0].RootWeb.Lists["Docs"];
            TreeNode node = new global::ExtendedTreeView.ExtendedTreeView.ExtendedTreeView().GetMetadataNodes(new TreeNode("Docs"), list, list.Fields.GetFieldByInternalName("Category"));
            Assert.Equal("Category", node.ChildNodes.Cast<TreeNode>().Single().Text);
            // Called directly, the values carry no counts and come in alphabetical order.
            Assert.Equal(new[] { "Finance", "Legal", "People" }, node.ChildNodes[0].ChildNodes.Cast<TreeNode>().Select(n => n.Text));
        }

        [Fact]
        public void SilverlightViewerShowsTheXapTenPixelsSmallerThanThePartOrFillsAPartWithoutASize()
        {
            // The part's 400px by 300px size becomes 390px by 290px for the Silverlight object.
            string html = Run.Host(Farm, "render", "http://portal.test/default.aspx", SLHost, "SlViewer=/ClientBin/Upload.xap", "Width=400px", "Height=300px");
            Assert.Contains("width=\"390px\" height=\"290px\"", html);
            Assert.Contains("<param name=\"source\" value=\"/ClientBin/Upload.xap\" />", html);
            Assert.Contains("width=\"100%\" height=\"100%\"", Run.Host(Farm, "render", "http://portal.test/default.aspx", SLHost, "SlViewer=/ClientBin/Upload.xap"));
        }

        [Fact]
        public void SilverlightViewerWithoutALocationAsksForOne()
        {
            // Without SlViewer the part writes only this message, and the trailing \n comes from
            // the host's Console.WriteLine.
            Assert.Equal("Please specify a silverlight .xap location in the tool pane.\n",
                Run.Host(Farm, "render", "http://portal.test/default.aspx", SLHost));
        }
    }
}
