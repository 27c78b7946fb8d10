// Stand-in for the SharePoint server's web part pages, workflow and navigation types, worked out
// from the farm file's WebPart, WorkflowTemplate, WorkflowAssociation, QuickLaunch and Link elements.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.SharePoint.WebPartPages
{
    public class WebPart : System.Web.UI.WebControls.WebParts.WebPart
    {
        /// <summary>The title where one is set, as SharePoint on .NET gives it (Mono's gives "Untitled" always).</summary>
        public new string DisplayTitle
        {
            get { return string.IsNullOrEmpty(Title) ? "Untitled" : Title; }
        }

        public new bool IsClosed { get; set; }
    }

    public class SPLimitedWebPartManager
    {
        readonly List<System.Web.UI.WebControls.WebParts.WebPart> webParts = new List<System.Web.UI.WebControls.WebParts.WebPart>();

        /// <summary>Creates the page's web parts: a SharePoint WebPart unless the farm file names another type.</summary>
        internal SPLimitedWebPartManager(IEnumerable<XElement> parts)
        {
            foreach (XElement e in parts)
            {
                string type = (string)e.Attribute("Type");
                System.Web.UI.WebControls.WebParts.WebPart part = type == null ? new WebPart()
                    : (System.Web.UI.WebControls.WebParts.WebPart)Activator.CreateInstance(Type.GetType(type, true));
                part.Title = (string)e.Attribute("Title");
                part.Hidden = (bool?)e.Attribute("Hidden") == true;
                if (part is WebPart)
                    ((WebPart)part).IsClosed = (bool?)e.Attribute("Closed") == true;
                webParts.Add(part);
            }
        }

        public IList<System.Web.UI.WebControls.WebParts.WebPart> WebParts
        {
            get { return webParts; }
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
