// Stand-in for the SharePoint server's web part pages, workflow and navigation types, worked out
// from the farm file's WebPart, WorkflowTemplate, WorkflowAssociation, QuickLaunch and Link elements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Microsoft.SharePoint.WebPartPages
{
    /// <summary>
    /// This stub's WebPart adds nothing to the ASP.NET WebPart, unlike SharePoint's, which adds
    /// many members of its own.
    /// </summary>
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
    }

    public class SPLimitedWebPartManager : IDisposable
    {
        // System.Web lets only its own manager close a web part; Mono's WebPart keeps IsClosed in this field.
        static readonly FieldInfo isClosed = typeof(System.Web.UI.WebControls.WebParts.WebPart).GetField("isClosed", BindingFlags.Instance | BindingFlags.NonPublic);
        readonly List<System.Web.UI.WebControls.WebParts.WebPart> webParts = new List<System.Web.UI.WebControls.WebParts.WebPart>();

        /// <summary>Creates the page's web parts: a SharePoint WebPart unless the farm file names another type.</summary>
        internal SPLimitedWebPartManager(IEnumerable<XElement> parts, SPWeb web)
        {
            Web = web;
            foreach (XElement e in parts)
            {
                string type = (string)e.Attribute("Type");
                System.Web.UI.WebControls.WebParts.WebPart part = type == null ? new WebPart()
                    : (System.Web.UI.WebControls.WebParts.WebPart)Activator.CreateInstance(Type.GetType(type, true));
                part.Title = (string)e.Attribute("Title");
                part.Hidden = (bool?)e.Attribute("Hidden") == true;
                isClosed.SetValue(part, (bool?)e.Attribute("Closed") == true);
                webParts.Add(part);
            }
        }

        /// <summary>The page's web, opened by the manager for itself: its Dispose leaves it open.</summary>
        public SPWeb Web { get; private set; }

        public IList<System.Web.UI.WebControls.WebParts.WebPart> WebParts
        {
            get { return webParts; }
        }

        /// <summary>
        /// Disposing does nothing in this stub, while SharePoint's manager releases the resources
        /// it holds.
        /// </summary>
        public void Dispose()
        {
        }
    }
}

namespace Microsoft.SharePoint.Workflow
{
    public class SPWorkflowTemplate
    {
        internal SPWorkflowTemplate(string name, Guid baseId)
        {
            Name = name;
            BaseId = baseId;
        }

        public string Name { get; private set; }

        public Guid BaseId { get; private set; }
    }

    public class SPWorkflowAssociation
    {
        internal SPWorkflowAssociation(string name, Guid parentAssociationId)
        {
            Name = name;
            ParentAssociationId = parentAssociationId;
        }

        public string Name { get; private set; }

        public Guid ParentAssociationId { get; private set; }
    }
}

namespace Microsoft.SharePoint.Navigation
{
    public class SPNavigation
    {
        readonly XElement web;

        internal SPNavigation(XElement web)
        {
            this.web = web;
        }

        /// <summary>The quick launch headings, each with its links as children.</summary>
        public SPNavigationNodeCollection QuickLaunch
        {
            get { return new SPNavigationNodeCollection(web.Elements("QuickLaunch")); }
        }
    }

    /// <summary>
    /// This stub's collection can only be enumerated and is built anew on each read, unlike
    /// SharePoint's, which also has Count, an indexer, Add and Delete.
    /// </summary>
    public class SPNavigationNodeCollection : IEnumerable<SPNavigationNode>
    {
        readonly List<SPNavigationNode> nodes;

        internal SPNavigationNodeCollection(IEnumerable<XElement> nodes)
        {
            this.nodes = nodes.Select(e => new SPNavigationNode(e)).ToList();
        }

        public IEnumerator<SPNavigationNode> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPNavigationNode
    {
        readonly XElement element;

        internal SPNavigationNode(XElement element)
        {
            this.element = element;
        }

        public string Title
        {
            get { return (string)element.Attribute("Title"); }
        }

        public string Url
        {
            get { return (string)element.Attribute("Url"); }
        }

        public SPNavigationNodeCollection Children
        {
            get { return new SPNavigationNodeCollection(element.Elements("Link")); }
        }
    }
}

namespace Microsoft.SharePoint.Security
{
    internal class NamespaceMarker
    {
    }
}

namespace Microsoft.SharePoint.Utilities
{
    internal class NamespaceMarker
    {
    }
}
