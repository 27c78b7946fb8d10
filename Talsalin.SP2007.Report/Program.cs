using System;
using Microsoft.SharePoint.WebPartPages;
using System.Web.UI.WebControls.WebParts;
using System.Security.Principal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;

namespace Talsalin.SP2007.Report
{
    class Program
    {
        /// <summary>
        /// The report files are placed in the current working directory, not the executable's
        /// folder, so they land wherever the tool is started from.
        /// </summary>
        static string webLogPath = System.IO.Directory.GetCurrentDirectory() + @"\webinfo.log";
        static string siteLogPath = System.IO.Directory.GetCurrentDirectory() + @"\siteinfo.log";

        static void Main(string[] args)
        {
            // These must run before any scanning. They open the files without append, which
            // truncates them and writes the header row, while every later write appends. Each run
            // therefore starts with fresh reports.
            FormatSite();
            FormatWeb();
            Console.WriteLine("Scanning Web Applications");
            //scan all web applications
            foreach (SPService oService in SPFarm.Local.Services)
            {
                if (oService is SPWebService)
                {
	                foreach (SPWebApplication oWebApplication in ((SPWebService)oService).WebApplications)
                    {
                        SPSiteCollection Sites = oWebApplication.Sites;
                        Console.WriteLine("Processing " + Sites.Count.ToString() + " sites in Web Application " + 
                            oWebApplication.GetResponseUri(SPUrlZone.Default).AbsolutePath);

                        //scan all site collections in this web app
	                    for (int i=0; i < Sites.Count; i++)
                        {
                            // Each site collection taken from the indexer is disposed as soon as
                            // its scan ends, so only one is held open at a time.
                            using (SPSite Site = Sites[i])
                            {
                                ScanSite(Site);
                            }
	                    }
                    }
                }
            }
        }

        /// <summary>
        /// record all pertinent site info, then scan structure
        /// </summary>
        /// <param name="Site">A Sharepoint Site Collection</param>
        private static void ScanSite(SPSite Site)
        {
            using (SPWeb web = Site.RootWeb)
                {
                    // AllWebs counts every web in the collection, including the root web and all
                    // nested sub-sites, not just the direct children.
                    int webs = Site.AllWebs.Count;
                    SPUser SecondaryOwner = Site.SecondaryContact;

                    //add entry on site level to log
                    string data = "\"" + web.Title + "\",\"" + Site.MakeFullUrl(web.Url) + "\",\"" + Site.Owner.Email +  "\",\"";
                    if (SecondaryOwner != null)
                    {
                        data += Site.SecondaryContact.Email;
                    }
                    data += "\",\"" + webs + "\",\"" + Site.ContentDatabase.Name + "\"";
                    try
                    {
                        // The file is opened in append mode for each entry, so rows from earlier
                        // site collections are kept.
                        System.IO.StreamWriter writer = new System.IO.StreamWriter(siteLogPath, true);
                        writer.WriteLine(data);
                        writer.Close();
                        writer.Dispose();
                    }
                    catch (Exception e) 
                    {
                        Console.WriteLine("Error: Unable to update site collection report with data.");
                        Console.WriteLine(data);
                    }

                    //scan all webs in this site
                    Console.WriteLine("Scanning " + webs + " webs in site " + web.Url);
                    ScanWeb(Site.RootWeb);
                }
        }

        /// <summary>
        /// format the site report with column headers
        /// </summary>
        private static void FormatSite()
        {
            string columns = "Title,Url,Owner,SecondaryOwner,Webs,Database";
            System.IO.StreamWriter writer = new System.IO.StreamWriter(siteLogPath);
            writer.WriteLine(columns);
            writer.Close();
        }

        /// <summary>
        /// format the web report with column headers
        /// </summary>
        private static void FormatWeb()
        {
            string columns = "Title,Url,Template,UniquePermissions,Owner,WorkflowName|WorkflowId;,LastModified,IsEmailEnabled," + 
                "ListName|IsEmailEnabled|SendToUrl|ListTemplateID|ItemCount;,HasCustomizedPages,PageName|Url|IsDetached|WebPartTitle|HiddenWebPart|ClosedWebPart|WebPartType;";
            System.IO.StreamWriter writer = new System.IO.StreamWriter(webLogPath);
            writer.WriteLine(columns);
            writer.Close();
        }

        /// <summary>
        /// check a string to see if it is undefined and substitute an empty value if so
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string GetVal(string value)
        {
            // Null and empty both come back as "", so concatenation never writes the word null.
            if (String.IsNullOrEmpty(value)) { return ""; } else { return value;}
        }

        /// <summary>
        /// check a nullable bool to see if it is set and substitute false if not
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static bool GetVal(Nullable<bool> value)
        {
            // An unset value is reported as false.
            if (!value.HasValue) { return false; } else { return value.Value; }
        }

        /// <summary>
        /// record all pertinent web info, then recurse to children for processing
        /// </summary>
        /// <param name="Web">A web to scan</param>
        private static void ScanWeb(SPWeb Web)
        {
            // Any failure not caught by an inner handler abandons this web, including the
            // recursion into its children, so a whole subtree can be missing from the report.
            try
            {
                //parse web object
                string data = "\"" + GetVal(Web.Title) + "\",\"" + GetVal(Web.Url) + "\",\"" +
                    GetVal(Web.WebTemplate) + "\",\"" + GetVal(Web.HasUniquePerm).ToString() + "\",\"";

                // An owner is looked up only for sub-sites with their own permissions. Inherited
                // sites and the root web leave this column empty, and the site report already
                // carries the collection owner.
                if (Web.HasUniquePerm && !Web.IsRootWeb)
                {
                    SPGroup group = Web.AssociatedOwnerGroup;
                    // A group owned by another group has no owner's email to write.
                    if (group != null && group.Owner is SPUser)
                    {
                        data += ((SPUser)group.Owner).Email;
                    }
                }
                data += "\",\"";

                string templates = "";
                foreach (SPWorkflowTemplate template in Web.WorkflowTemplates)
                {
                    // Each workflow template is written as Name|BaseId followed by ';'. Two
                    // templates give "A|id1;B|id2;".
                    templates += GetVal(template.Name) + "|" + template.BaseId + ";";
                }
                data = data + templates + "\",\"";

                data = data + Web.LastItemModifiedDate.ToShortDateString() + "\",\"";
                data = data + GetVal(Web.IsADEmailEnabled).ToString() + "\",\"";

                //scan all lists for email, templates, and item count
                string lists = "";
                // Fields follow the header's
                // ListName|IsEmailEnabled|SendToUrl|ListTemplateID|ItemCount order. Any workflow
                // associations follow the closing ';' as [Name^ParentId] groups.
                foreach (SPList list in Web.Lists)
                {
                    // A failing list adds an error note instead of aborting the web, but any text
                    // for that list appended before the failure stays in the row.
                    try 
                    {
                    lists = lists + GetVal(list.Title) + "|" + GetVal(list.CanReceiveEmail) +
                        "|" + GetVal(list.SendToLocationUrl) + "|" + list.TemplateFeatureId.ToString() + "|" + list.ItemCount.ToString() + ";";
                        foreach (SPWorkflowAssociation wfa in list.WorkflowAssociations)
                        {
                            // A failing association is replaced by a placeholder, so the remaining
                            // associations of the list are still listed.
                            try
                            {
                                lists = lists + "[" + GetVal(wfa.Name) + "^" + wfa.ParentAssociationId.ToString() + "]";
                            }
                            catch (Exception e2)
                            {
                                lists = lists + "[Error processing workflow]";
                            }
                        }
                    }
                    catch (Exception e1) 
                    {
                        lists = lists + "Error processing list: " + list.Title;
                    }
                }
                data = data + lists + "\",\"";

                //scan index pages
                string files = "";
                bool pagesCustomized = false;
                // Only files directly in the web's root folder are examined. Pages in subfolders
                // and libraries are not.
                foreach (SPFile file in Web.RootFolder.Files)
                {
                    try
                    {
                        // The name is lowercased first, so ".ASPX" matches too.
                        if (file.Name.ToLower().EndsWith("aspx"))
                        {
                            files = files + GetVal(file.Name) + "|" + GetVal(file.Url) + "|" +
                               file.CustomizedPageStatus.ToString() + "|";

                            // The flag becomes true if any single root page is customized, and it
                            // stays true.
                            if (file.CustomizedPageStatus == SPCustomizedPageStatus.Customized)
                                pagesCustomized = true;

                            // Shared scope returns the web parts as all users see them, without
                            // any one user's personalization. The manager and the web it opens
                            // are both disposed once the page's web parts are read.
                            using (SPLimitedWebPartManager mgr = file.GetLimitedWebPartManager(PersonalizationScope.Shared))
                            using (mgr.Web)
                            {
                                // Plain ASP.NET web parts stand on the page beside SharePoint's.
                                foreach (System.Web.UI.WebControls.WebParts.WebPart webpart in mgr.WebParts)
                                {
                                    // Each web part adds DisplayTitle|Hidden|IsClosed|assembly| after
                                    // the page's Name|Url|Status| fields.
                                    files = files + webpart.DisplayTitle + "|" + webpart.Hidden.ToString() + "|" +
                                        webpart.IsClosed.ToString() + "|" + webpart.GetType().Assembly + "|";
                                }
                            }

                            // This ';' closes the page entry, so each page ends with ';' however
                            // many web parts it has.
                            files = files + ";";
                        }
                    }
                    catch (Exception e1)
                    {
                        files = files + "Error processing file: " + file.Name;
                    }
                }
                data = data + pagesCustomized.ToString() + "\",\"" + files + "\"";
		

                //write report entry for web
                try
                {
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(webLogPath, true);
                    writer.WriteLine(data);
                    writer.Close();
                    writer.Dispose();
                }
                catch(Exception e)
                { 
                    Console.WriteLine("Error: Unable to update spweb report with data.");
                    Console.WriteLine(data);
                }

                //recurse all child webs
                SPWebCollection Webs = Web.Webs;
                {
                    for (int i=0; i < Webs.Count; i++)
                    {
                        // Child webs are disposed after their own recursive scan finishes, making
                        // the walk depth-first with one open web per level.
                        using (SPWeb web = Webs[i])
                        {
                            ScanWeb(web);
                        }
	                }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error processing web: " + Web.Url);
                Console.WriteLine(ex.Message);
            }
        }
    }
}
