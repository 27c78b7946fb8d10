// Stand-in for the SharePoint server's Microsoft.SharePoint.Administration namespace: the farm is
// read from the XML file that the environment variable SHAREPOINT_FARM names (format in README.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum SPUrlZone { Default }

    public class SPFarm
    {
        static SPFarm local;
        readonly XElement element;

        SPFarm(XElement element)
        {
            this.element = element;
        }

        public static SPFarm Local
        {
            get
            {
                if (local == null)
                {
                    string path = Environment.GetEnvironmentVariable("SHAREPOINT_FARM");
                    if (string.IsNullOrEmpty(path))
                        throw new InvalidOperationException("SHAREPOINT_FARM names no farm file.");
                    local = new SPFarm(XDocument.Load(path).Root);
                }
                return local;
            }
        }

        public IEnumerable<SPService> Services
        {
            // Yields just one web service, read from the farm file, whereas a SharePoint farm's
            // Services lists every service of the farm.
            get { return new SPService[] { new SPWebService(element) }; }
        }

        /// <summary>The web of the web application at the URL's host whose server-relative URL is the longest prefix of its path.</summary>
        internal SPWeb FindWeb(Uri url)
        {
            string path = Uri.UnescapeDataString(url.AbsolutePath).TrimEnd('/') + "/";
            return element.Elements("WebApplication")
                .Where(app => new Uri((string)app.Attribute("Url")).Authority == url.Authority)
                .SelectMany(app => app.Descendants("Web"))
                .Select(e => new SPWeb(e))
                .Where(w => path.StartsWith(w.ServerRelativeUrl.TrimEnd('/') + "/", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(w => w.ServerRelativeUrl.Length)
                .FirstOrDefault();
        }
    }

    public class SPService
    {
    }

    public class SPWebService : SPService
    {
        readonly XElement farm;

        internal SPWebService(XElement farm)
        {
            this.farm = farm;
        }

        public IEnumerable<SPWebApplication> WebApplications
        {
            get { return farm.Elements("WebApplication").Select(e => new SPWebApplication(e)); }
        }
    }

    public class SPWebApplication
    {
        readonly XElement element;

        internal SPWebApplication(XElement element)
        {
            this.element = element;
        }

        public SPSiteCollection Sites
        {
            get { return new SPSiteCollection(element.Elements("Site").ToList()); }
        }

        public Uri GetResponseUri(SPUrlZone zone)
        {
            // The zone argument is ignored here and the application's single Url comes back, while
            // SharePoint answers with the URL mapped to the given zone.
            return new Uri((string)element.Attribute("Url"));
        }
    }

    public class SPSiteCollection
    {
        readonly List<XElement> sites;

        internal SPSiteCollection(List<XElement> sites)
        {
            this.sites = sites;
        }

        public int Count
        {
            get { return sites.Count; }
        }

        public SPSite this[int index]
        {
            get { return new SPSite(sites[index]); }
        }
    }

    public class SPContentDatabase
    {
        internal SPContentDatabase(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}
