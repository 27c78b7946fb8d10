/*
 * Tests the report program by writing a farm file, running the program in a fresh folder and
 * reading the two CSV logs it leaves there. Report returns the web log's lines and hands back the
 * site log through an out parameter. Most tests check the header and whole rows, so a change to
 * column order, quoting or separators inside a cell shows up here.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class ReportTests
    {
        /// <summary>
        /// {0} takes extra attributes of the site, such as a secondary contact, and {1} takes its
        /// web tree.
        /// </summary>
        const string Site = "<WebApplication Url='http://portal.test/'><Site Path='/' OwnerEmail='owner@test' {0} ContentDatabase='DB1'>{1}</Site></WebApplication>";

        /// <summary>
        /// The program gets no arguments: it finds the farm through the environment variable that
        /// Run sets, and writes siteinfo.log and webinfo.log into its working folder.
        /// </summary>
        static string[] Report(string farm, out string[] sites)
        {
            string folder = Run.NewFolder();
            Run.Program("Talsalin.SP2007.Report.exe", farm, folder);
            sites = File.ReadAllLines(Path.Combine(folder, "siteinfo.log"));
            return File.ReadAllLines(Path.Combine(folder, "webinfo.log"));
        }

        [Fact]
        public void ReportWritesARowForEachSiteCollectionAndWeb()
        {
            string farm = string.Format(Site, "SecondaryContactEmail='second@test'",
                "<Web Title='Portal' Template='STS#0' LastModified='2026-03-04' EmailEnabled='true'>" +
                "<WorkflowTemplate Name='Approval' BaseId='11111111-1111-1111-1111-111111111111' />" +
                "<File Name='default.aspx' Status='Customized'><WebPart /><WebPart Hidden='true' Closed='true' /></File>" +
                "<File Name='logo.png' />" +
                "<List Title='Docs' CanReceiveEmail='true' SendToUrl='http://records.test/' TemplateFeatureId='22222222-2222-2222-2222-222222222222'>" +
                "<WorkflowAssociation Name='Review' ParentAssociationId='33333333-3333-3333-3333-333333333333' />" +
                "<Folder Name='A'><Item /><Folder Name='B'><Item /></Folder></Folder><Item /></List>" +
                "<Web Name='team' Title='Team' Template='STS#1'><Web Name='deep' Title='Deep' Template='STS#0' /></Web></Web>");
            string[] sites;
            string[] webs = Report(farm, out sites);

            // Webs is 3 because Portal, team and deep are all counted, at every depth of the tree.
            Assert.Equal(new[] { "Title,Url,Owner,SecondaryOwner,Webs,Database", "\"Portal\",\"http://portal.test\",\"owner@test\",\"second@test\",\"3\",\"DB1\"" }, sites);
            // One header line and one row for each of the three webs.
            Assert.Equal(4, webs.Length);
            Assert.StartsWith("Title,Url,Template,UniquePermissions,Owner,", webs[0]);
            // Workflow templates appear as Name|BaseId; and the date goes through the current
            // culture's short date form. The list cell reads
            // Title|CanReceiveEmail|SendToUrl|TemplateFeatureId|count, where 5 is folders A and B
            // plus the three items. Its workflow associations follow in brackets as
            // Name^ParentAssociationId. Only default.aspx is listed, as logo.png has no web parts.
            // Each part reads Title|Hidden|Closed|assembly, and a part without a title reads
            // Untitled.
            Assert.Equal("\"Portal\",\"http://portal.test\",\"STS#0\",\"True\",\"\",\"Approval|11111111-1111-1111-1111-111111111111;\",\"" +
                new System.DateTime(2026, 3, 4).ToShortDateString() + "\",\"True\",\"" +
                "Docs|True|http://records.test/|22222222-2222-2222-2222-222222222222|5;[Review^33333333-3333-3333-3333-333333333333]\",\"True\",\"" +
                "default.aspx|default.aspx|Customized|Untitled|False|False|Microsoft.SharePoint, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null|" +
                "Untitled|True|True|Microsoft.SharePoint, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null|;\"", webs[1]);
            // Team has no LastModified and so shows 1 January 2000, with every other column false
            // or empty.
            Assert.Equal("\"Team\",\"http://portal.test/team\",\"STS#1\",\"False\",\"\",\"\",\"" + new System.DateTime(2000, 1, 1).ToShortDateString() +
                "\",\"False\",\"\",\"False\",\"\"", webs[2]);
            // Only deep's opening columns are checked; the row shows that nested sub-webs are
            // reported too.
            Assert.StartsWith("\"Deep\",\"http://portal.test/team/deep\",\"STS#0\",", webs[3]);
        }

        [Fact]
        public void SiteCollectionWithoutSecondaryContactLeavesItsColumnEmpty()
        {
            string[] sites;
            Report(string.Format(Site, "", "<Web Title='Portal' Template='STS#0' />"), out sites);
            // Without a secondary contact that column is empty, and Webs is 1 for the lone root
            // web.
            Assert.Equal("\"Portal\",\"http://portal.test\",\"owner@test\",\"\",\"1\",\"DB1\"", sites[1]);
        }

        [Fact]
        public void OwnerIsWrittenOnlyForASubSiteWithUniquePermissionsAndAUserOwningItsGroup()
        {
            // {0} becomes the user part of the group owner's email, so each row shows which web's
            // group it came from.
            const string Group = "<OwnerGroup Name='Owners' OwnerEmail='{0}@test' />";
            string[] sites;
            string[] webs = Report(string.Format(Site, "",
                "<Web Title='Root' Template='STS#0'>" + string.Format(Group, "root") +
                "<Web Name='own' Title='Own' Template='STS#0' UniquePermissions='true'>" + string.Format(Group, "own") + "</Web>" +
                "<Web Name='inherit' Title='Inherit' Template='STS#0'>" + string.Format(Group, "inherit") + "</Web>" +
                "<Web Name='grouped' Title='Grouped' Template='STS#0' UniquePermissions='true'><OwnerGroup Name='Owners' OwnerGroup='Admins' />" +
                "<Web Name='child' Title='Child' Template='STS#0' /></Web></Web>"), out sites);
            // The root web reports unique permissions but no owner, although its group has an
            // owner's email.
            Assert.StartsWith("\"Root\",\"http://portal.test\",\"STS#0\",\"True\",\"\",", webs[1]);
            // Only here are both conditions met: a sub-web with unique permissions whose owner
            // group is owned by a user.
            Assert.StartsWith("\"Own\",\"http://portal.test/own\",\"STS#0\",\"True\",\"own@test\",", webs[2]);
            // Inheriting permissions leaves both columns false and empty, whatever its group
            // holds.
            Assert.StartsWith("\"Inherit\",\"http://portal.test/inherit\",\"STS#0\",\"False\",\"\",", webs[3]);
            // Unique permissions alone are not enough when the owner group is itself owned by a
            // group.
            Assert.StartsWith("\"Grouped\",\"http://portal.test/grouped\",\"STS#0\",\"True\",\"\",", webs[4]);
            // Child, without permissions or group of its own, is listed right after grouped, so
            // rows follow the web tree in depth-first order.
            Assert.StartsWith("\"Child\",\"http://portal.test/grouped/child\",", webs[5]);
        }

        [Fact]
        public void PageWithAPlainAspNetWebPartListsItBesideTheOthers()
        {
            string[] sites;
            string[] webs = Report(string.Format(Site, "",
                "<Web Title='Root' Template='STS#0'>" +
                "<File Name='viewer.aspx'><WebPart Type='SilverlightViewer.WebPart.SLHost, SilverlightViewer' /></File>" +
                "<File Name='home.aspx'><WebPart /></File>" +
                "<Web Name='sub' Title='Sub' Template='STS#0'><File Name='default.aspx'><WebPart /></File></Web></Web>"), out sites);
            // A part of a type outside SharePoint is reported with its own assembly name. Files
            // without a Status attribute read Uncustomized. The pages come in the farm file's
            // order.
            Assert.EndsWith("\"False\",\"viewer.aspx|viewer.aspx|Uncustomized|Untitled|False|False|SilverlightViewer, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null|;" +
                "home.aspx|home.aspx|Uncustomized|Untitled|False|False|Microsoft.SharePoint, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null|;\"", webs[1]);
            Assert.StartsWith("\"Root\",\"http://portal.test\",\"STS#0\",", webs[1]);
            // The second column gives the file's path within the site collection,
            // sub/default.aspx, while the first keeps the bare file name.
            Assert.EndsWith("\"False\",\"default.aspx|sub/default.aspx|Uncustomized|Untitled|False|False|Microsoft.SharePoint, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null|;\"", webs[2]);
        }
    }
}
