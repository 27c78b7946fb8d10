// Stand-in for the SharePoint server's site collections, webs, users and event receivers, worked
// out from the farm file's Site and Web elements.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public class SPSite : IDisposable
    {
        readonly XElement element;

        internal SPSite(XElement element)
        {
            this.element = element;
        }

        public SPWeb RootWeb
        {
            get { return new SPWeb(element.Element("Web")); }
        }

        /// <summary>Every web of the site collection, the root web included.</summary>
        public SPWebCollection AllWebs
        {
            get { return new SPWebCollection(element.Descendants("Web").ToList()); }
        }

        public SPUser Owner
        {
            get { return new SPUser((string)element.Attribute("OwnerEmail")); }
        }

        public SPUser SecondaryContact
        {
            get
            {
                string email = (string)element.Attribute("SecondaryContactEmail");
                return email == null ? null : new SPUser(email);
            }
        }

        public SPContentDatabase ContentDatabase
        {
            get { return new SPContentDatabase((string)element.Attribute("ContentDatabase")); }
        }

        internal string ServerRelativeUrl
        {
            get { return (string)element.Attribute("Path") ?? "/"; }
        }

        /// <summary>Prefixes a server-relative URL with the web application's scheme and host.</summary>
        public string MakeFullUrl(string url)
        {
            if (url.StartsWith("http://") || url.StartsWith("https://"))
                return url;
            return new Uri(new Uri((string)element.Parent.Attribute("Url")), url).ToString();
        }

        /// <summary>
        /// Does nothing in this stub, while SharePoint's SPSite.Dispose releases the resources the
        /// site holds.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class SPWeb : IDisposable
    {
        internal readonly XElement Element;
        // Property changes wait here until Update writes them to the farm.
        readonly Dictionary<string, string> changes = new Dictionary<string, string>();
        bool disposed;

        internal SPWeb(XElement element)
        {
            Element = element;
        }

        /// <summary>A disposed web can't be read or saved any more.</summary>
        void CheckNotDisposed()
        {
            if (disposed)
                throw new InvalidOperationException("This SPWeb has been disposed and can no longer be used.");
        }

        string Get(string name)
        {
            CheckNotDisposed();
            string value;
            return changes.TryGetValue(name, out value) ? value : (string)Element.Attribute(name);
        }

        internal SPSite Site
        {
            get { return new SPSite(Element.Ancestors("Site").First()); }
        }

        public bool IsRootWeb
        {
            get { return Element.Parent.Name == "Site"; }
        }

        public SPWeb ParentWeb
        {
            get { return IsRootWeb ? null : new SPWeb(Element.Parent); }
        }

        internal string ServerRelativeUrl
        {
            get { return IsRootWeb ? Site.ServerRelativeUrl : ParentWeb.ServerRelativeUrl.TrimEnd('/') + "/" + (string)Element.Attribute("Name"); }
        }

        public string Url
        {
            get { return Site.MakeFullUrl(ServerRelativeUrl).TrimEnd('/'); }
        }

        public string Title
        {
            get { return Get("Title"); }
        }

        public string WebTemplate
        {
            get { return Get("Template"); }
        }

        /// <summary>
        /// Stored but never checked: Update here saves during any request, whereas SharePoint
        /// refuses updates made during a GET request unless this is true.
        /// </summary>
        public bool AllowUnsafeUpdates { get; set; }

        public string MasterUrl
        {
            get { return Get("MasterUrl"); }
            set { changes["MasterUrl"] = value; }
        }

        public string CustomMasterUrl
        {
            get { return Get("CustomMasterUrl"); }
            set { changes["CustomMasterUrl"] = value; }
        }

        public string SiteLogoUrl
        {
            get { return Get("SiteLogoUrl"); }
            set { changes["SiteLogoUrl"] = value; }
        }

        public string Theme
        {
            get { return (string)Element.Attribute("Theme") ?? ""; }
        }

        /// <summary>Applies the theme at once, as SharePoint does, without waiting for Update.</summary>
        public void ApplyTheme(string newTheme)
        {
            Element.SetAttributeValue("Theme", newTheme);
        }

        public void Update()
        {
            CheckNotDisposed();
            foreach (KeyValuePair<string, string> change in changes)
                Element.SetAttributeValue(change.Key, change.Value);
            changes.Clear();
        }

        public SPFeatureCollection Features
        {
            get { return new SPFeatureCollection(this); }
        }

        /// <summary>A root web always has its own permissions.</summary>
        public bool HasUniquePerm
        {
            get { return IsRootWeb || (bool?)Element.Attribute("UniquePermissions") == true; }
        }

        public SPGroup AssociatedOwnerGroup
        {
            get
            {
                XElement group = Element.Element("OwnerGroup");
                if (group == null)
                    return null;
                // The group is owned by a user (OwnerEmail) or by another group (OwnerGroup names it).
                return new SPGroup(group.Attribute("OwnerGroup") != null ? (SPPrincipal)new SPGroup(null) : new SPUser((string)group.Attribute("OwnerEmail")));
            }
        }

        public IEnumerable<SPWorkflowTemplate> WorkflowTemplates
        {
            get { return Element.Elements("WorkflowTemplate").Select(e => new SPWorkflowTemplate((string)e.Attribute("Name"), (Guid)e.Attribute("BaseId"))); }
        }

        public DateTime LastItemModifiedDate
        {
            get { return DateTime.Parse((string)Element.Attribute("LastModified") ?? "2000-01-01", CultureInfo.InvariantCulture); }
        }

        public bool IsADEmailEnabled
        {
            get { return (bool?)Element.Attribute("EmailEnabled") == true; }
        }

        public SPListCollection Lists
        {
            get { return new SPListCollection(this); }
        }

        /// <summary>The web's root folder: the pages of the farm file's File elements.</summary>
        public SPFolder RootFolder
        {
            get { return new SPFolder(Element, ServerRelativeUrl, this); }
        }

        public SPWebCollection Webs
        {
            get { return new SPWebCollection(Element.Elements("Web").ToList()); }
        }

        public SPNavigation Navigation
        {
            get { return new SPNavigation(Element); }
        }

        /// <summary>The folder of one of the web's lists at a server-relative URL, or null.</summary>
        public SPFolder GetFolder(string url)
        {
            foreach (SPList list in Lists)
            {
                SPFolder folder = list.RootFolder.Find(url.TrimEnd('/'));
                if (folder != null)
                    return folder;
            }
            // Gives null for a URL that matches no list folder, whereas SharePoint's GetFolder
            // returns a folder object whose Exists is false.
            return null;
        }

        public void Dispose()
        {
            disposed = true;
        }
    }

    public class SPWebCollection
    {
        readonly List<XElement> webs;

        internal SPWebCollection(List<XElement> webs)
        {
            this.webs = webs;
        }

        public int Count
        {
            get { return webs.Count; }
        }

        public SPWeb this[int index]
        {
            get { return new SPWeb(webs[index]); }
        }
    }

    public class SPPrincipal
    {
    }

    public class SPUser : SPPrincipal
    {
        internal SPUser(string email)
        {
            Email = email;
        }

        public string Email { get; private set; }
    }

    public class SPGroup : SPPrincipal
    {
        internal SPGroup(SPPrincipal owner)
        {
            Owner = owner;
        }

        public SPPrincipal Owner { get; private set; }
    }

    public class SPFeature
    {
        internal SPFeature(object parent, Guid definitionId)
        {
            Parent = parent;
            DefinitionId = definitionId;
        }

        public object Parent { get; private set; }

        public Guid DefinitionId { get; private set; }
    }

    /// <summary>The features activated on a web: its Feature elements.</summary>
    public class SPFeatureCollection : IEnumerable<SPFeature>
    {
        readonly SPWeb web;

        internal SPFeatureCollection(SPWeb web)
        {
            this.web = web;
        }

        public SPFeature Add(Guid featureId)
        {
            // Unlike SharePoint, this stub neither runs the feature's receiver nor refuses a
            // feature that is already active, so a second Add leaves two Feature elements with the
            // same Id.
            web.Element.Add(new XElement("Feature", new XAttribute("Id", featureId)));
            return new SPFeature(web, featureId);
        }

        public void Remove(Guid featureId)
        {
            web.Element.Elements("Feature").Where(e => (Guid)e.Attribute("Id") == featureId).Remove();
        }

        public IEnumerator<SPFeature> GetEnumerator()
        {
            return web.Element.Elements("Feature").Select(e => new SPFeature(web, (Guid)e.Attribute("Id"))).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
    }

    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }
    }

    public class SPWebEventProperties
    {
        public SPWeb Web { get; set; }
    }

    public abstract class SPWebEventReceiver
    {
        public virtual void WebProvisioned(SPWebEventProperties properties)
        {
        }

        public virtual void WebMoved(SPWebEventProperties properties)
        {
        }
    }
}
