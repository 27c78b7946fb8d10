// Stand-in for the SharePoint server's page-side types: the request's context and the controls
// that 002's web part builds its tree with.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPContext
    {
        SPContext(SPWeb web, SPList list)
        {
            Web = web;
            List = list;
        }

        /// <summary>
        /// The current request's web (the one whose server-relative URL is the longest prefix of the
        /// path) and the list whose root folder holds the path; null outside a request.
        /// </summary>
        public static SPContext Current
        {
            get
            {
                if (HttpContext.Current == null)
                    return null;
                Uri url = HttpContext.Current.Request.Url;
                SPWeb web = SPFarm.Local.FindWeb(url);
                if (web == null)
                    return null;
                string path = Uri.UnescapeDataString(url.AbsolutePath) + "/";
                return new SPContext(web, web.Lists.FirstOrDefault(l => path.StartsWith(l.RootFolder.ServerRelativeUrl + "/", StringComparison.OrdinalIgnoreCase)));
            }
        }

        public SPWeb Web { get; private set; }

        public SPList List { get; private set; }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    public class SPTreeView : TreeView
    {
        /// <summary>Expands the selected node and its ancestors when the tree is rendered.</summary>
        public bool AutoExpandSelectedNode { get; set; }

        protected override void OnPreRender(EventArgs e)
        {
            for (TreeNode node = SelectedNode; AutoExpandSelectedNode && node != null; node = node.Parent)
                node.Expand();
            base.OnPreRender(e);
        }
    }

    public class SPNavigationManager : Control
    {
        public string ContainedControl { get; set; }
    }

    /// <summary>Lists the current web's sub-webs and lists, and the lists' folders, as its Show... flags allow.</summary>
    public class SPHierarchyDataSourceControl : HierarchicalDataSourceControl
    {
        public bool ShowWebChildren { get; set; }
        public bool ShowListChildren { get; set; }
        public bool ShowDocLibChildren { get; set; }
        public bool ShowFolderChildren { get; set; }
        public bool IncludeDiscussionFolders { get; set; }
        public string RootContextObject { get; set; }

        public HierarchicalDataSourceView GetHierarchicalViewPublic(string viewPath)
        {
            return GetHierarchicalView(viewPath);
        }

        protected override HierarchicalDataSourceView GetHierarchicalView(string viewPath)
        {
            // viewPath and RootContextObject are ignored here, so the view always starts from the
            // current web's children, while the public control starts from the object that
            // RootContextObject names.
            return new HierarchyView(WebChildren(SPContext.Current.Web));
        }

        IEnumerable<HierarchyNode> WebChildren(SPWeb web)
        {
            if (!ShowWebChildren)
                return new HierarchyNode[0];
            IEnumerable<HierarchyNode> webs = Enumerable.Range(0, web.Webs.Count).Select(i => web.Webs[i])
                .Select(w => new HierarchyNode(w.Title, w.ServerRelativeUrl, "WebNode", "/_layouts/images/SharePointFoundation16.png", () => WebChildren(w)));
            IEnumerable<HierarchyNode> lists = web.Lists.Where(l => !l.Hidden)
                .Select(l => new HierarchyNode(l.Title, l.RootFolder.ServerRelativeUrl, "ListNode", l.ImageUrl, () => ListChildren(l)));
            return webs.Concat(lists).ToList();
        }

        IEnumerable<HierarchyNode> ListChildren(SPList list)
        {
            bool show = list.BaseType == "DocumentLibrary" ? ShowDocLibChildren
                : ShowListChildren && (list.BaseType != "DiscussionBoard" || IncludeDiscussionFolders);
            return show ? FolderNodes(list.RootFolder) : new HierarchyNode[0];
        }

        IEnumerable<HierarchyNode> FolderNodes(SPFolder folder)
        {
            return folder.SubFolders.Select(f => new HierarchyNode(f.ServerRelativeUrl.Substring(f.ServerRelativeUrl.LastIndexOf('/') + 1), f.ServerRelativeUrl,
                "FolderNode", "/_layouts/images/folder.gif", () => ShowFolderChildren ? FolderNodes(f) : new HierarchyNode[0])).ToList();
        }

        class HierarchyView : HierarchicalDataSourceView
        {
            readonly IEnumerable<HierarchyNode> nodes;

            public HierarchyView(IEnumerable<HierarchyNode> nodes)
            {
                this.nodes = nodes;
            }

            public override IHierarchicalEnumerable Select()
            {
                return new HierarchyNodes(nodes);
            }
        }

        class HierarchyNodes : List<HierarchyNode>, IHierarchicalEnumerable
        {
            public HierarchyNodes(IEnumerable<HierarchyNode> nodes) : base(nodes)
            {
            }

            public IHierarchyData GetHierarchyData(object enumeratedItem)
            {
                return (IHierarchyData)enumeratedItem;
            }
        }

        class HierarchyNode : IHierarchyData
        {
            readonly Func<IEnumerable<HierarchyNode>> children;

            public HierarchyNode(string name, string serverRelativeUrl, string type, string imageUrl, Func<IEnumerable<HierarchyNode>> children)
            {
                Name = name;
                ServerRelativeUrl = serverRelativeUrl;
                Type = type;
                ImageUrl = imageUrl;
                this.children = children;
            }

            public string Name { get; private set; }
            public string ServerRelativeUrl { get; private set; }
            public string Type { get; private set; }
            public string ImageUrl { get; private set; }

            public bool HasChildren
            {
                get { return children().Any(); }
            }

            public string Path
            {
                get { return ServerRelativeUrl; }
            }

            public object Item
            {
                get { return this; }
            }

            public IHierarchicalEnumerable GetChildren()
            {
                return new HierarchyNodes(children());
            }

            public IHierarchyData GetParent()
            {
                return null;
            }
        }
    }
}

namespace Microsoft.Office.Server.WebControls
{
    public class NavResizerControl : Control
    {
        public string ResizeTargetControlName { get; set; }
    }
}
