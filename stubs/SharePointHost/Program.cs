// Stands in for SharePoint's host part: over the farm file that SHAREPOINT_FARM names, it creates a
// receiver or a web part from its type name, as SharePoint does from a feature's manifest or a page,
// and calls it.
using System;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace SharePointHost
{
    static class Program
    {
        const string Usage = "usage: SharePointHost provision <parent web url> <name> <template> <receiver type>\n" +
            "       SharePointHost move <web url> <new parent web url> <receiver type>\n" +
            "       SharePointHost activate <web url> <feature id> <receiver type>\n" +
            "       SharePointHost render <url> <web part type> [Property=Value ...]";

        static int Main(string[] args)
        {
            try
            {
                string command = args.Length > 0 ? args[0] : "";
                if (command == "provision" && args.Length == 5)
                    Provision(args[1], args[2], args[3], args[4]);
                else if (command == "move" && args.Length == 4)
                    Move(args[1], args[2], args[3]);
                else if (command == "activate" && args.Length == 4)
                    Activate(args[1], new Guid(args[2]), args[3]);
                else if (command == "render" && args.Length >= 3)
                    Console.WriteLine(Render(args[1], args[2], args.Skip(3).ToArray()));
                else
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }

        static SPWeb OpenWeb(string url)
        {
            SPWeb web = SPFarm.Local.FindWeb(new Uri(url));
            if (web == null || web.Url != url.TrimEnd('/'))
                throw new ArgumentException("No web at " + url);
            return web;
        }

        static T Create<T>(string typeName)
        {
            return (T)Activator.CreateInstance(Type.GetType(typeName, true));
        }

        /// <summary>
        /// Adds a web with its own default master page, no theme and no logo: a sub-web of the parent,
        /// or, where the name is a path such as /sites/new, the root web of a new site collection.
        /// </summary>
        static void Provision(string parentUrl, string name, string template, string receiverType)
        {
            SPWebEventReceiver receiver = Create<SPWebEventReceiver>(receiverType);
            SPWeb parent = OpenWeb(parentUrl);
            XElement web = new XElement("Web", new XAttribute("Title", name.Trim('/')), new XAttribute("Template", template));
            if (name.StartsWith("/"))
                parent.Element.Ancestors("WebApplication").First().Add(new XElement("Site", new XAttribute("Path", name), web));
            else
            {
                web.SetAttributeValue("Name", name);
                parent.Element.Add(web);
            }
            string master = new SPWeb(web).Site.ServerRelativeUrl.TrimEnd('/') + "/_catalogs/masterpage/v4.master";
            web.SetAttributeValue("MasterUrl", master);
            web.SetAttributeValue("CustomMasterUrl", master);
            receiver.WebProvisioned(new SPWebEventProperties { Web = new SPWeb(web) });
            Print(new SPWeb(web));
        }

        static void Move(string webUrl, string newParentUrl, string receiverType)
        {
            SPWebEventReceiver receiver = Create<SPWebEventReceiver>(receiverType);
            SPWeb web = OpenWeb(webUrl);
            SPWeb newParent = OpenWeb(newParentUrl);
            if (web.IsRootWeb)
                throw new ArgumentException("A root web can't be moved.");
            web.Element.Remove();
            newParent.Element.Add(web.Element);
            receiver.WebMoved(new SPWebEventProperties { Web = new SPWeb(web.Element) });
            Print(new SPWeb(web.Element));
        }

        static void Activate(string webUrl, Guid featureId, string receiverType)
        {
            SPFeatureReceiver receiver = Create<SPFeatureReceiver>(receiverType);
            SPWeb web = OpenWeb(webUrl);
            receiver.FeatureActivated(new SPFeatureReceiverProperties { Feature = web.Features.Add(featureId) });
            // SharePoint goes on with the feature's parent web after its receiver has run.
            Print(web);
            Console.WriteLine("Features: " + string.Join(", ", web.Features.Select(f => f.DefinitionId)));
        }

        static void Print(SPWeb web)
        {
            Console.WriteLine("Url: " + web.Url);
            Console.WriteLine("WebTemplate: " + web.WebTemplate);
            Console.WriteLine("MasterUrl: " + web.MasterUrl);
            Console.WriteLine("CustomMasterUrl: " + web.CustomMasterUrl);
            Console.WriteLine("Theme: " + web.Theme);
            Console.WriteLine("SiteLogoUrl: " + web.SiteLogoUrl);
        }

        /// <summary>
        /// Runs an ASP.NET application over a folder holding bin/, the parts' _CONTROLTEMPLATES and the
        /// _layouts folder beside the host (where there is one), and renders the web part there.
        /// </summary>
        static string Render(string url, string partType, string[] properties)
        {
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string root = Path.Combine(Path.GetTempPath(), "SharePointHost-" + Guid.NewGuid().ToString("N"));
            try
            {
                Directory.CreateDirectory(Path.Combine(root, "bin"));
                foreach (string file in Directory.GetFiles(baseDir))
                    File.Copy(file, Path.Combine(root, "bin", Path.GetFileName(file)));
                foreach (string file in new[] { "_CONTROLTEMPLATES", "_layouts" }.Where(d => Directory.Exists(Path.Combine(baseDir, d)))
                    .SelectMany(d => Directory.GetFiles(Path.Combine(baseDir, d), "*", SearchOption.AllDirectories)))
                {
                    string target = Path.Combine(root, file.Substring(baseDir.Length).TrimStart('/', '\\'));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                File.WriteAllText(Path.Combine(root, "web.config"),
                    "<configuration><system.web><compilation><assemblies>" +
                    "<add assembly=\"System.Web.Extensions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35\" />" +
                    "</assemblies></compilation><httpHandlers>" +
                    "<add verb=\"*\" path=\"*\" type=\"SharePointHost.PartPage, SharePointHost\" />" +
                    "</httpHandlers></system.web></configuration>");
                PageHost host = (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", root);
                string html = host.Render(url, partType, properties);
                // Unloaded first, so that its watch on the folder has ended before the folder goes.
                AppDomain.Unload(host.Domain);
                return html;
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
