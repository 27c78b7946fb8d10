/*
 * Builds a SharePoint web part that shows a navigation tree of the site: Quick Launch links first,
 * then the webs, lists, libraries and folders from a hierarchy data source, each converted
 * recursively into TreeNodes. When the page belongs to a list whose title matches a list node,
 * that node is expanded. Its folder children get item counts, and it gains one child per chosen
 * metadata column whose children are the column's distinct values, each linking to the list's
 * default view with a filter. The columns come from the default view's GroupBy clause and view
 * fields, minus a built-in ignore list extended from a text file. CreateChildControls drives the
 * steps in order: it fills the shared treeNodes collection, then moves the nodes into an
 * SPTreeView that a navigation manager wraps with a resizer. Most failures are caught, which
 * leaves the tree partial or empty.
 */
using Microsoft.SharePoint.Navigation;
using Microsoft.Office.Server.WebControls;
using System.ComponentModel;
using System.Security.Permissions;
using System.Web.UI.WebControls;
using System.Web.UI;
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel.Design;
using Microsoft.SharePoint.Security;
using System.Data;
using System.Web.UI.WebControls.WebParts;
using System.IO;
using Microsoft.SharePoint.Utilities;
using System.Linq;
using System.Text;

/*
 *<summary>
 *Extended Tree View.</summary>
 *
 *Uses a combination of Tree View, Hierarchical Data Sources, Quick Launch Nodes and 
 *Explorer SharePoint Library view for displaying documents and folders.
 *
 *Creates a hierarchical view of the site, including lists, folders, sites and other
 *descendants.
 *Allows users to filter view based upon Metadata column values to show documents.
 */

namespace ExtendedTreeView.ExtendedTreeView
{
    /// <summary>
    /// Web part whose controls are all built in CreateChildControls; the attribute keeps it out of
    /// the designer toolbox. The public fields below carry state between the methods of one
    /// instance.
    /// </summary>
    [ToolboxItemAttribute(false)]
    public class ExtendedTreeView : WebPart
    {
        #region properties
        /// <summary>
        /// Column titles that never become metadata nodes. SetFields compares each view field's
        /// Title with these, ignoring case, so an entry must match the display title, not the
        /// internal name. ParseIgnoredFieldsFile appends more entries at run time, and repeated
        /// entries change nothing because only equality is tested.
        /// </summary>
        public List<String> ignoredFields = new List<string>(new string[]{"Name",
                                          "Attachments",
                                          "DocIcon",
                                          "Title",
                                          "ID",
                                          "Created By",
                                          "Modified By",
                                          "Edit",
                                          "originalItemID",
                                          "AllDocs",
                                          "Created",
                                          "Modified",
                                          "Classification Date",
                                          "Type",
                                          "Content Type ID",
                                          "Approver Comments",
                                          "Document Modified By",
                                          "Document Created By",
                                          "File Type",
                                          "HTML File Type",
                                          "Source URL",
                                          "Shared File Index",
                                          "Template Link",
                                          "HTML File Link",
                                          "Is Signed",
                                          "Notes",
                                          "Document ID Value",
                                          "Document ID",
                                          "Persist ID",
                                          "Content Type",
                                          "Has Copy Destinations",
                                          "Copy Source",
                                          "Approval Status",
                                          "URL Path",
                                          "Path",
                                          "File Size",
                                          "Item Type",
                                          "Sort Type",
                                          "Effective Permissions Mask",
                                          "ID of the User who has the item Checked Out",
                                          "Is Checked out to local",
                                          "Checked Out To",
                                          "Unique Id",
                                          "Client Id",
                                          "Virus Status",
                                          "Checked Out To",
                                          "Check In Comment",
                                          "Checked Out To",
                                          "Edit Menu Table Start",
                                          "Edit Menu Table Start",
                                          "Edit Menu Table End",
                                          "Server Relative URL",
                                          "Encoded Absolute URL",
                                          "File Size",
                                          "Property Bag",
                                          "Level",
                                          "Is Current Version",
                                          "Item Child Count",
                                          "Folder Child Count",
                                          "Select",
                                          "UI Version",
                                          "Version",
                                          "Instance ID",
                                          "Workflow Version",
                                          "Workflow Instance ID",
                                          "Source Version (Converted Document)",
                                          "Source Name (Converted Document)",
                                          "Document Concurrency Number",
                                          "Merge",
                                          "Relink"});
        /// <summary>
        /// Outer container that ends up holding the tree view and its resizer; it is the only
        /// control CreateChildControls adds to the web part.
        /// </summary>
        SPNavigationManager navMan = new SPNavigationManager();
        /// <summary>
        /// Top-level nodes gathered before the tree view exists: Quick Launch headings first, then
        /// one node per root item of the hierarchy data source. CreateChildControls later adds each
        /// of them to the tree view in this order.
        /// </summary>
        public TreeNodeCollection treeNodes = new TreeNodeCollection();
        /// <summary>
        /// Columns to render as metadata nodes for the current list. SetFields clears and refills
        /// it on each call, GroupBy fields first, then view fields, and passes it to
        /// GetMetadataNodes.
        /// </summary>
        public System.Collections.Generic.List<SPField> fieldsToScan = new System.Collections.Generic.List<SPField>();
        /// <summary>
        /// Root-level items of the hierarchy data source, set by InitDataSourceControl. ConvertNode
        /// also resolves child items through it, so it must be set before any node is converted.
        /// </summary>
        private IHierarchicalEnumerable _dataItems;
        #endregion //properties

        /// <summary>
        /// The ignore list is loaded first so SetFields sees the file's entries. The data source
        /// must be initialised before the conversion loop because ConvertNode reads _dataItems. Any
        /// exception that escapes the inner handlers lands in the outer catch before the navigation
        /// manager is added, and the web part then renders without a tree.
        /// </summary>
        protected override void CreateChildControls()
        {
            base.CreateChildControls();
            this.ParseIgnoredFieldsFile();
            #region init
                /*Initializes the Hierarchy Data Source Control.
                 * We are using it to create drill down
                 * through SharePoint data
                 * */
            try
            {
                //Adds the items from the quick launch bar.
                this.AddQuickLaunchLinks(SPContext.Current.Web.Navigation.QuickLaunch);

                // Must run before the loop below, which enumerates _dataItems.
                this.InitDataSourceControl();

                    foreach (object item in _dataItems)
                    {
                        // GetHierarchyData gives the IHierarchyData form of the item, whose
                        // properties ConvertNode reads through type descriptors.
                        System.Web.UI.IHierarchyData node = _dataItems.GetHierarchyData(item);
                        //Adds the tree nodes generated by ConvertNode method to 
                        //the TreeNodeCollection; a node that failed to convert is left out
                        TreeNode treeNode = ConvertNode(node);
                        if (treeNode != null)
                        {
                            // Nodes are stored in source order, after the Quick Launch headings
                            // added above.
                            treeNodes.Add(treeNode);
                        }
                    }

                //null checker
                if (treeNodes != null)
                {
                    SPTreeView TreeView = new SPTreeView();
                    TreeView.ID = "WebTreeView";
                    //Set properties for our TreeView
                    TreeView.ShowLines = true;
                    // Depth 0 starts every node collapsed; only the nodes expanded explicitly
                    // below appear open.
                    TreeView.ExpandDepth = 0;
                    TreeView.EnableClientScript = true;
                    // With view state off, the node set and the Expand calls below rebuild the
                    // tree's shape on each request.
                    TreeView.EnableViewState = false;
                    TreeView.NodeStyle.CssClass = "ms-navitem";
                    TreeView.NodeStyle.HorizontalPadding = 2;
                    TreeView.SelectedNodeStyle.CssClass = "ms-tvselected";
                    TreeView.SkipLinkText = "";
                    TreeView.NodeIndent = 12;
                    TreeView.AutoExpandSelectedNode = true;

                    TreeView.ShowLines = false;
                    // Expand and collapse glyphs come from the server's layouts images folder;
                    // nodes without children show the blank image.
                    TreeView.ExpandImageUrl = "/_layouts/images/MDNCollapsed.png";
                    TreeView.CollapseImageUrl = "/_layouts/images/MDNExpanded.png";
                    TreeView.NoExpandImageUrl = "/_layouts/images/tvblank.gif";

                    #region siteContent
                    /*
                     * Figure out -if- and -where- we are in context of the SharePoint site
                     * In our case, we want to display when we are in Document Libraries
                     * The Appriopriate behaviors then get mimicked after.
                     */
                    
                    SPList list = null;
                    // If reading the context list throws, the exception is swallowed and list
                    // stays null, so no list node is treated as the current list below.
                    try
                    {
                        list = SPContext.Current.List;
                    }
                    catch (Exception e)
                    {
                        //Uneventful
                    }

                    //Set appropriate behaviors if we are within a Document Library
                    //I.E. we can't call objects that arn't there
                    foreach (TreeNode node in treeNodes)
                    {
                        // Value is the Type property that ConvertNode copied from the hierarchy
                        // item. Quick Launch nodes carry the value QuickLaunch and take the plain
                        // add at the end.
                        if (node.Value == "ListNode")
                        {
                            // If anything in this block throws before a node is added, for example
                            // reading list.Title, the catch swallows it and this list node is left
                            // out of the tree.
                            try
                            {
                                // The current list is matched by title: list.Title against the
                                // node text, which ConvertNode took from the item's Name. Other
                                // list nodes are added collapsed.
                                if (list != null && list.Title == node.Text)
                                {
                                    node.Expand();
                                    TreeNode itemToBeExpanded = null;
                                    // SetFields adds folder counts and metadata nodes to this node
                                    // in place and returns it. If it throws, itemToBeExpanded
                                    // stays null and the finally block adds the node as it stands,
                                    // so the current list still appears.
                                    try
                                    {
                                        //Attempts to render each metadata column as Node with a "Filter" NavigationUrl.
                                        itemToBeExpanded = SetFields(list.DefaultView.ViewFields, node, list);
                                    }
                                    catch (Exception e)
                                    {
                                        //Uneventful
                                        string debug = e.Message;
                                    }
                                    finally
                                    {
                                        // Both branches do the same: add the node, expand it, and
                                        // expand each direct child whose link equals the raw
                                        // request URL character for character, query string
                                        // included.
                                        if (itemToBeExpanded != null)
                                        {
                                            TreeView.Nodes.Add(itemToBeExpanded);
                                            // IndexOf finds the node just added, so this expands
                                            // the same object and shows its folder and metadata
                                            // children.
                                            TreeView.Nodes[TreeView.Nodes.IndexOf(itemToBeExpanded)].Expand();
                                            if (itemToBeExpanded.ChildNodes.Count >= 0)
                                            {
                                                foreach (TreeNode n in itemToBeExpanded.ChildNodes)
                                                {
                                                    //Anticipates end user String (URL) naviation.  Expands the appropriate node based
                                                    //On the current URL.
                                                    if (n.NavigateUrl == this.Context.Request.RawUrl)
                                                    {
                                                        n.Expand();
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Reached when SetFields threw, leaving the node with
                                            // whatever it had gained before the failure.
                                            TreeView.Nodes.Add(node);
                                            TreeView.Nodes[TreeView.Nodes.IndexOf(node)].Expand();
                                            if (node.ChildNodes.Count >= 0)
                                            {
                                                foreach (TreeNode n in node.ChildNodes)
                                                {
                                                    //Anticipates end user String (URL) naviation.  Expands the appropriate node based
                                                    //On the current URL.
                                                    if (n.NavigateUrl == this.Context.Request.RawUrl)
                                                    {
                                                        n.Expand();
                                                    }
                                                }
                                            }
                                        }
                                    }

                                }
                                else
                                {
                                    TreeView.Nodes.Add(node);
                                }
                            }
                            catch (Exception e)
                            {
                                //Uneventful
                                string debug = e.Message;
                            }
                        }
                        else
                        {
                            // Quick Launch headings and nodes of any type other than ListNode go
                            // in unchanged.
                            TreeView.Nodes.Add(node);
                        }
                    }

                    //Instantiate a Navigation Control to hold the Tree View
                    NavResizerControl NavResizer = new NavResizerControl();
                    NavResizer.ID = "NavigationResizer";
                    // The resizer finds its target by control ID, so it depends on the ID given to
                    // the tree view above.
                    NavResizer.ResizeTargetControlName = TreeView.ID;
                    
                     //Set Navigation Manager properties
                    navMan.ID = "TreeViewNavigationManager";
                    navMan.ContainedControl = "TreeView";
                    navMan.EnableViewState = true;
                    // The tree view and the resizer become children of the navigation manager,
                    // which is then the single control added to the web part.
                    navMan.Controls.Add(TreeView);
                    navMan.Controls.Add(NavResizer);
                    
                    //Add the TreeView to the WebPart collection
                    this.Controls.Add(navMan);

                    #endregion //siteContent

                }
                #endregion //init
            }
            catch (Exception e)
            {
                //Fails Silently
                string debug = e.Message;
            }

        }


        #region columnFilters

        /// <summary>
        /// Appends each comma-separated entry of IgnoredFields.txt to ignoredFields. For example
        /// the text "Status, Owner" followed by a line break adds "Status" and "Owner". A doubled
        /// or trailing comma adds an empty entry. Each call appends again; duplicates are harmless
        /// because SetFields only tests equality.
        /// </summary>
        public void ParseIgnoredFieldsFile()
        {
            //Retrieves list of ignored metadata fields the end user does not want displayed in the web part
            try
            {
                // The web path is mapped to the server's layouts folder and read there. If the read
                // fails, the catch leaves the built-in ignore list as it is.
                var text = System.IO.File.ReadAllText(this.Context.Server.MapPath("/_layouts/ExtendedTreeView/IgnoredFields.txt"));
            // Line breaks are not separators: "Status" and "Owner" on two lines with no comma
            // between them stay one entry, trimmed only at its ends.
            string[] words = text.Split(',');
            foreach (string s in words)
            {
                //Trim whitespace
                string fieldToIgnore = s;
                try
                {
                    // White space is trimmed, tabs and line breaks too, so the title matches a
                    // column.
                    fieldToIgnore = fieldToIgnore.TrimStart();
                }
                catch (Exception ex)
                {
                    //Uneventful
                }
                try
                {
                    fieldToIgnore = fieldToIgnore.TrimEnd();
                }
                catch (Exception ex)
                {
                    //Uneventful
                }

                ignoredFields.Add(fieldToIgnore);
            }
                }
            catch (Exception e)
            {
            }
        }

        //Determines what metadata fields are available to render as Nodes.
        public TreeNode SetFields(SPViewFieldCollection viewFields, TreeNode node, SPList list)
        {
            // Folder children get item counts before any metadata node exists, so only hierarchy
            // children are counted. Then fieldsToScan is filled and GetMetadataNodes appends one
            // node per column. The node is changed in place and the same object is returned.
            // Failures in the folder scan, GroupBy parsing and metadata build are swallowed here;
            // the view-field loop is not guarded.
            if (node.ChildNodes.Count >= 1)
            {
                // scan our folders and update them if they are not empty
                try
                {
                    node = ScanFolders(node);
                }
                catch (Exception e)
                {
                    //Uneventful
                    //Throwing errors here if List is empty. Failing silently anyways
                }
            }
            SPFieldCollection fields = list.Fields;
            // Cleared because the list is an instance field filled on every call; without it
            // columns from an earlier call would carry over.
            fieldsToScan.Clear();
            //Checks for existense of GROUP BY property - if one exists, render Site Columns (Managed Metadata) as Tree Nodes
            string[] separator = { "</GroupBy>" };
            string[] cSep = { "Name=" };
            string schemaXml = list.DefaultView.SchemaXml.ToString();
            try
            {
                if (schemaXml.Contains("GroupBy"))
                {
                    string group = "";
                    // The schema is cut at each closing GroupBy tag into at most five pieces; a
                    // piece that still contains "GroupBy" holds the opening tag and the FieldRef
                    // elements inside it.
                    string[] groupByBlocks = schemaXml.Split(separator, 5, StringSplitOptions.None);
                    foreach (string item in groupByBlocks)
                    {
                        if (item.Contains("GroupBy"))
                        {
                            //Filter by only Internal Name in XML
                            string[] field = item.Split(cSep, 5, StringSplitOptions.None);
                            // Only the fourth and fifth pieces are read, that is the text after
                            // the third and fourth "Name=" in the block. The first three
                            // occurrences are passed over, and at most two grouping fields are
                            // taken per block.
                            for (int i = 3; i < field.Length; i++)
                            {
                                if (i < 5)
                                {
                                    group = field[i];
                                    if (group.Contains(@""""))
                                    {
                                        // A piece such as "Category" Ascending="TRUE" /> loses its
                                        // first character, the opening quote, and is cut at the
                                        // next quote, leaving Category. If there is no second
                                        // quote, IndexOf returns -1, Remove throws, and the catch
                                        // ends the GroupBy scan with the fields found so far.
                                        group = group.Remove(0, 1);
                                        group = group.Remove(group.IndexOf(@""""));
                                        //Pull the groupByField - scoping it to fieldsToScan
                                        SPField fieldFromGroupByClause = fields.GetFieldByInternalName(group);
                                        fieldsToScan.Add(fieldFromGroupByClause);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                string debugMessage = e.Message;
            }
            //GROUP BY check ends.
            //Gather metadata column that will be render as Nodes
            StringCollection columns = viewFields.ToStringCollection();
            bool allowed = true;
            foreach (string col in columns)
            {
                allowed = true;
                // Not inside a try: a name that fails to resolve throws out of SetFields, and
                // CreateChildControls then adds the node without metadata.
                SPField field = fields.GetFieldByInternalName(col);
                foreach (string ignored in ignoredFields)
                {
                    // Both sides are uppercased with invariant rules, so an entry "status" hides a
                    // column titled "Status". The loop goes on after a match, but allowed only
                    // moves from true to false, so the outcome is the same.
                    if (field.Title.ToUpperInvariant() == ignored.ToUpperInvariant())
                    {
                        //Ignore this field the user has chosen to not display
                        allowed = false;
                    }
                }
                // A field that the GroupBy clause has already added is not added again.
                if (allowed && !fieldsToScan.Exists(f => f.Id == field.Id))
                {
                    //Add columns to rendered as Nodes from retrieveItems
                    fieldsToScan.Add(field);
                   
                }
            }
            try
            {
                // Binds to the overload that takes a list of fields, because fieldsToScan is a
                // List<SPField>.
                node = GetMetadataNodes(node, list, fieldsToScan);
            }
            catch (Exception e)
            {
                //Uneventful
                string debugA = e.Message;
            }

            return node;
        }
        #endregion //columnFilters
        #region folderFilters
        //Support for folders.
        public TreeNode ScanFolders(TreeNode node)
        {
            //Update the metadata columns to reflect the number of pages as the user chooses a particular folder.
            try
            {
                // Walks the children depth-first. Each folder's item count is appended to its
                // text, and the folders on the current path are expanded. Nodes are changed in
                // place and the same node is returned. Each child has its own try, so a child that
                // throws is skipped along with its descendants while its siblings are still
                // processed.
                string url = this.Context.Request.RawUrl;
                // Only slashes and spaces are decoded so the URL can be compared with
                // server-relative node URLs. For example "?RootFolder=%2FDocs%2FQ1%20Plans"
                // becomes "?RootFolder=/Docs/Q1 Plans", which contains the node URL "/Docs/Q1
                // Plans". Other escapes stay encoded.
                url = url.Replace("%2f", @"/");
                url = url.Replace("%2F", @"/");
                url = url.Replace("%20", " ");
                for (int i = 0; i < node.ChildNodes.Count; i++)
                {
                    try
                    {
                        //Getting the site context can be expensive.  Do not perpetuate queries.
                        TreeNode child = node.ChildNodes[i];
                        SPFolder spUrl = SPContext.Current.Web.GetFolder(child.NavigateUrl);
                        // Substring match: a parent folder also matches while one of its
                        // descendants is open, so every folder on the path to the current one gets
                        // the open icon and is expanded.
                        if (url.Contains(child.NavigateUrl))
                        {
                            child.ImageUrl = "/_layouts/images/openfold.gif";                            
                            child.Expand();
                        }
                        // The folder is fetched before the path check, so a URL that cannot be
                        // read as a folder throws here and skips the child.
                        int num = spUrl.ItemCount;
                        // The tooltip holds the plain name set in ConvertNode, so "Reports" with 4
                        // items becomes "Reports [4]" in both tooltip and text.
                        child.ToolTip = child.ToolTip + " [" + num.ToString() + "]";
                        child.Text = child.ToolTip;
                        if (child.ChildNodes.Count >= 1)
                        {
                            //Child nodes within child nodes
                            try
                            {
                                // Deeper folders go through the same loop; the child node is
                                // changed in place.
                                child = ScanFolders(child);
                            }
                            catch (Exception e)
                            {
                                //Uneventful
                            }
                        }
                    }
                    catch(Exception e)
                    {
                        //Uneventful
                    }
                }
            }
            catch (Exception e)
            {
                //Uneventful
            }
            return node;

        }
        #endregion //folderFilters
        #region metadataFilters
        //Main method for rendering site columns (metadata) as nodes.
        //Scans all metadata columns and renders all the unique values as child nodes
        public TreeNode GetMetadataNodes(TreeNode node, SPList list, List<SPField> fields)
        {
            // For each column the method collects the value of every returned item, keeps the
            // distinct values sorted ascending, and adds a column node. Under it each value
            // becomes a child labelled with how many items carry it and linking to the default
            // view filtered on that value. Column nodes with no values are not added. Everything
            // sits in one try, so an exception stops the remaining columns but keeps the column
            // nodes already added.
            TreeNode fieldNode = null;
            string desiredColumns = "";
            string internalField = "";
            try
            {
                //Extract the columns to build the query with
                StringBuilder columnsToRender = new StringBuilder();
                foreach (SPField f in fields)
                {
                    columnsToRender.Append(f.InternalName + ",");
                }
                desiredColumns = columnsToRender.ToString();
                // Drops the trailing comma. With no fields the string is empty, Remove(-1) throws,
                // and the catch returns the node unchanged.
                desiredColumns = desiredColumns.Remove(desiredColumns.Length - 1);
                string[] arrayOfRetrievedColumns = desiredColumns.Split(',');
                //Get the columns to build the query with
                if (desiredColumns != "")
                {
                    // One query for all columns; the same item collection is then read once per
                    // column.
                    SPListItemCollection items = list.GetItems(arrayOfRetrievedColumns);

                    if (items.Count >= 1)
                    {
                        foreach (SPField f in fields)
                        {
                            //Instantiate the parent node
                            fieldNode = new TreeNode(f.Title, "MetadataField", "/_layouts/images/mdnfieldlabel.png");
                            // Clicking the column node itself goes to the list node's own URL.
                            fieldNode.NavigateUrl = node.NavigateUrl;
                            fieldNode.Target = "_self";
                            // One row per item that has a value, so rows repeat; the repeats are
                            // what give the counts further down.
                            DataTable valueTable = new DataTable("Table");
                            valueTable.Columns.Add("Value");
                            valueTable.Columns.Add("URL");
                            valueTable.Columns.Add("Type");
                            valueTable.Columns.Add("Target");
                            valueTable.Columns.Add("ImageUrl");

                            string value = "";
                            //Parsing each of the Filter column values
                            foreach (SPListItem item in items)
                            {
                                value = "";
                                //Read the value of the metadata column for this item
                                try
                                {
                                    // If reading or converting the value throws, as it does for a
                                    // null value, value stays empty and the item is neither listed
                                    // nor counted.
                                    value = item[f.Id].ToString();
                                }
                                catch (Exception e)
                                {
                                    //Uneventful
                                }

                                if (value != "")
                                {
                                    //Format Navigation URL here
                                    //Replace spaces
                                    StringBuilder NavigateUrlTemp = new StringBuilder();
                                    NavigateUrlTemp.Append(list.DefaultViewUrl);
                                    // The default root is the list's own root folder. If the
                                    // current URL has a RootFolder parameter, everything from it
                                    // to the end of the URL is kept instead. For example a request
                                    // ending "?RootFolder=%2FDocs%2FA&View=x" gives newRoot
                                    // "RootFolder=%2FDocs%2FA&View=x".
                                    string newRoot = "RootFolder=" + list.RootFolder.ServerRelativeUrl;
                                    try
                                    {
                                        string originalRoot = this.Context.Request.RawUrl;
                                        // Without RootFolder in the URL, IndexOf returns -1,
                                        // Remove throws, and the catch keeps the list-root
                                        // default.
                                        originalRoot = originalRoot.Remove(0, originalRoot.IndexOf("RootFolder"));
                                        if (originalRoot != "")
                                        {
                                            newRoot = originalRoot;
                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        //Uneventful
                                    }

                                    NavigateUrlTemp.Append("?" + newRoot);
                                    //Replace Nav URL where filters are created
                                    //Replace the 20 for the filter.
                                    internalField = f.InternalName;
                                    // Spaces in the internal name become %5F in the link, and the
                                    // same encoded name is what the URL check further down looks
                                    // for.
                                    internalField = internalField.Replace(" ", "%5F");
                                    // The value is escaped only for the link, hyphens too, e.g. "Q1 -
                                    // Plan" becomes "Q1%20%2D%20Plan" and "R&D" "R%26D". It is
                                    // restored afterwards so the Value column holds the text as shown.
                                    value = Uri.EscapeDataString(value);
                                    value = value.Replace("-", "%2D");
                                    // Everything after the # is the URL fragment, so the filter
                                    // settings travel in the link's fragment rather than in its
                                    // query string.
                                    NavigateUrlTemp.Append("&VisibilityContext=WSSTabPersistence#ServerFilter=FilterField1=" + internalField);
                                    NavigateUrlTemp.Append("&FilterValue1=" + value + "&TreeField=" + internalField + "&TreeView=" + f.Title);
                                    NavigateUrlTemp.Append("&OverrideScope=RecursiveAll&ProcessQStringToCAML=1");
                                    value = Uri.UnescapeDataString(value);
                                    // Columns are the displayed value, link, node value, target
                                    // and icon; within one column only the value and the link
                                    // derived from it vary.
                                    valueTable.Rows.Add(value, NavigateUrlTemp.ToString(), "MetadataTag", "_self", "/_layouts/images/mdnvalue.png");
                                }
                            }
                            //Add unique values of renderable Metadata Columns to TreeView.
                            DataView dv = new DataView(valueTable);

                            string[] columns = { "Value", "URL", "Type", "Target", "ImageUrl" };
                            // Distinct over all five columns. The other columns are fixed for a
                            // column node or derived from the value, so one row remains per
                            // distinct value.
                            DataTable distinctTable = dv.ToTable("Table", true, columns);
                            dv = new DataView(distinctTable);
                            //Sort values in ascending order
                            dv.Sort = "Value ASC";
                            // Value is a string column, so the sort is textual: "10" comes before
                            // "9".
                            distinctTable = dv.ToTable();

                            if (distinctTable.Rows.Count >= 1)
                            {
                                foreach (DataRow row in distinctTable.Rows)
                                {
                                    // Counts the collected rows equal to this value, with single
                                    // quotes doubled for the filter syntax: O'Neil becomes
                                    // 'O''Neil'. Items holding Red, Blue, Red yield the children
                                    // "Blue [1]" and "Red [2]".
                                    DataRow[] countRows = valueTable.Select("Value = '" + row["Value"].ToString().Replace("'", "''") + "'");
                                    TreeNode childTemp = new TreeNode(row["Value"].ToString() + " [" + countRows.Length.ToString() + "]", row["Type"].ToString(), row["ImageUrl"].ToString(), row["URL"].ToString(), row["Target"].ToString());
                                    childTemp.ToolTip = row["Value"].ToString() + " [" + countRows.Length.ToString() + "]";

                                    //Anticipates end user String (URL) naviation.  Expands the appropriate node based
                                    //on the current URL.
                                    if (this.Context.Request.RawUrl.Contains(internalField))
                                    {
                                        fieldNode.Expand();
                                        //Replace spaces
                                        value = Uri.EscapeDataString(row["Value"].ToString());
                                        value = value.Replace("-", "%2D");
                                        if (this.Context.Request.RawUrl.Contains(value))
                                        {
                                            childTemp.ImageUrl = "/_layouts/Images/MDNValueSelected.png";
                                            childTemp.Expand();
                                        }

                                    }
                                    fieldNode.ChildNodes.Add(childTemp);
                                }

                                if (fieldNode.ChildNodes.Count <= 0)
                                {
                                    //Avoid adding blank tables
                                }
                                else
                                {
                                    fieldNode.ToolTip = fieldNode.Text;
                                    // Only columns with at least one value node are attached, each
                                    // with its title copied into the tooltip.
                                    node.ChildNodes.Add(fieldNode);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //Error handling logic to handle instances where unexpected items in schemaXML cause issues
            }
            // The node passed in, now with its column nodes appended.
            return node;
        }

        /// <summary>
        /// Builds one column node from list.Items, reading each item through the field's Title and
        /// keeping distinct values without counts. Links are built as in GetMetadataNodes, except
        /// that slashes in the root part are escaped and the parameters after FilterValue1 are
        /// joined by hyphens. The column node is added only when it has at least one value. Any
        /// exception is swallowed and the node is returned as it was.
        /// </summary>
        private TreeNode GetMetadataValuesOnFailure(SPList list, TreeNode node, SPField field)
        {
            try
            {
                TreeNode childTemp = null;
                List<String> stringList = new List<string>();
                SPListItemCollection items = list.Items;
                string value = "";

                if (items.Count >= 0)
                {
                    TreeNode n = new TreeNode(field.Title, "MetadataField", "/_layouts/images/mdnfieldlabel.png");
                    n.NavigateUrl = node.NavigateUrl;
                    n.Target = "_self";
                    
                    foreach (SPListItem item in items)
                    {
                        value = "";
                        try
                        {
                            // A failed read or empty value leaves the empty string, which is
                            // skipped.
                            value = item[field.Title].ToString();
                        }
                        catch (Exception e)
                        {
                        }
                        if (value != "")
                        {
                            //Add all values for each Metadata column to a List
                            stringList.Add(value);
                        }
                    }

                    //Convert List to Distinct
                    stringList = stringList.Distinct().ToList();

                    if (stringList.Count >= 0)
                    {
                        foreach (string s in stringList)
                        {
                            //Format Navigation URL here
                            StringBuilder NavigateUrlTemp = new StringBuilder();
                            NavigateUrlTemp.Append(list.DefaultViewUrl);
                            string newRoot = "RootFolder=" + list.RootFolder.ServerRelativeUrl;
                            try
                            {
                                string originalRoot = this.Context.Request.RawUrl;
                                originalRoot = originalRoot.Remove(0, originalRoot.IndexOf("RootFolder"));
                                if (originalRoot != "")
                                {
                                    newRoot = originalRoot;
                                }
                            }
                            catch (Exception e)
                            {
                                //Uneventful
                            }
                            // Slashes become %2F, for example "RootFolder=/Docs" becomes
                            // "RootFolder=%2FDocs".
                            newRoot = newRoot.Replace("/", "%2F");
                            NavigateUrlTemp.Append("?" + newRoot);
                            //Replace Nav URL where filters are created
                            string internalField = field.InternalName;
                            internalField = internalField.Replace(" ", "%5F");
                            NavigateUrlTemp.Append("&VisibilityContext=WSSTabPersistence#ServerFilter=FilterField1=" + internalField);
                            NavigateUrlTemp.Append("-FilterValue1=" + Uri.EscapeDataString(s).Replace("-", "%2D") + "-TreeField=" + internalField + "-TreeView=" + field.Title);
                            NavigateUrlTemp.Append("-OverrideScope=RecursiveAll-ProcessQStringToCAML=1");
                            // The node text is the bare value, with no item count.
                            childTemp = new TreeNode(s, "MetadataTag", "/_layouts/images/mdnvalue.png", NavigateUrlTemp.ToString(), "_self");
                            n.ChildNodes.Add(childTemp);
                        }

                        if (n.ChildNodes.Count <= 0)
                        {
                            //Avoid adding blank tables
                        }
                        else
                        {
                            node.ChildNodes.Add(n);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                //Safety check
            }
            return node;
        }

        /// <summary>
        /// Builds one column node for a single field. The list is queried for items where the field
        /// has a value, across folders, sorted on the field. The distinct values are taken from the
        /// result's data table, in the column whose caption is the field's internal name or title.
        /// No counts are shown. Query or lookup failures are swallowed, and the node is returned
        /// with or without the new column node.
        /// </summary>
        public TreeNode GetMetadataNodes(TreeNode node, SPList list, SPField field)
            {
            SPQuery newQuery = new SPQuery();
            TreeNode n = null;
            TreeNode childTemp = null;
            System.Data.DataTable dt = null;
            System.Data.DataTable distinctTable = null;
            System.Data.DataView view;
            try
            {
                // CAML names a field by its internal name, escaped for XML because it is placed
                // inside the query text.
                string escapedName = System.Security.SecurityElement.Escape(field.InternalName);
                // Escaping turns a quote in the name into &apos;, so it cannot end the
                // single-quoted attribute. The FieldRef is used twice: once to sort on the field
                // and once to keep only items where it is not null.
                newQuery.Query = "<OrderBy><FieldRef Name='" + escapedName + "' /></OrderBy><Where><IsNotNull><FieldRef Name='" + escapedName + "' /></IsNotNull></Where>";
                // Recursive scope also returns items inside subfolders, not only those at the list
                // root.
                newQuery.ViewAttributes = "Scope=\"Recursive\"";
                // The data table's columns are named by SharePoint, which is why the loop below
                // matches captions against both the internal name and the title.
                dt = list.GetItems(newQuery).GetDataTable();
                view = new System.Data.DataView(dt);
                bool hasMatch = false;
                //For each column in the data table, check if the column in the list
                //contains any values in the metadata field selected to display
                foreach (System.Data.DataColumn column in dt.Columns)
                {
                    // If several columns match, the last one's distinct table is kept.
                    if (column.Caption == field.InternalName || column.Caption == field.Title)
                    {
                        string[] desiredColumns = { column.ColumnName };
                        hasMatch = true;
                        // The distinct table holds one row per value of the matched column, its
                        // only column, which the rows below read by index.
                        distinctTable = view.ToTable("DistinctTable", true, desiredColumns);
                    }
                }
                if (hasMatch && distinctTable != null)
                {
                    n = new TreeNode(field.Title, "MetadataField", "/_layouts/images/mdnfieldlabel.png");
                    n.NavigateUrl = node.NavigateUrl;
                    n.Target = "_self";
                    foreach (System.Data.DataRow row in distinctTable.Rows)
                    {
                        //Format Navigation URL here
                        //Replace spaces
                        StringBuilder NavigateUrlTemp = new StringBuilder();
                        NavigateUrlTemp.Append(list.DefaultViewUrl);
                        string newRoot = "RootFolder=" + list.RootFolder.ServerRelativeUrl;
                        try
                        {
                            string originalRoot = this.Context.Request.RawUrl;
                            originalRoot = originalRoot.Remove(0, originalRoot.IndexOf("RootFolder"));
                            if (originalRoot != "")
                            {
                                newRoot = originalRoot;
                            }
                        }
                        catch (Exception e)
                        {
                            //Uneventful
                        }
                        newRoot = newRoot.Replace("/", "%2F");
                        NavigateUrlTemp.Append("?" + newRoot);
                        //Replace Nav URL where filters are created
                        //Replace the 20 for the filter.
                        string internalField = field.InternalName;
                        internalField = internalField.Replace(" ", "%5F");
                        NavigateUrlTemp.Append("&VisibilityContext=WSSTabPersistence#ServerFilter=FilterField1=" + internalField);
                        // row[0] is the only column of the distinct table; a value "A-1" is
                        // written as "A%2D1" in the link.
                        NavigateUrlTemp.Append("-FilterValue1=" + Uri.EscapeDataString(row[0].ToString()).Replace("-", "%2D") + "-TreeField=" + internalField + "-TreeView=" + field.Title);
                        NavigateUrlTemp.Append("-OverrideScope=RecursiveAll-ProcessQStringToCAML=1");
                        childTemp = new TreeNode(row[0].ToString(), "MetadataTag", "/_layouts/images/mdnvalue.png", NavigateUrlTemp.ToString(), "_self");
                        n.ChildNodes.Add(childTemp);

                    }
                    if (n.ChildNodes.Count <= 0)
                    {
                        //Avoid adding blank tables
                    }
                    else
                    {
                        node.ChildNodes.Add(n);
                    }
                }
            }
            catch (Exception e)
            {
                //Error handling logic case for where query fails.
            }
            return node;
            }
        //Method that support adding Quick Launch items
        public void AddQuickLaunchLinks(SPNavigationNodeCollection quicklaunchnodes)
            {

                // Copies the Quick Launch into treeNodes two levels deep: each heading with its
                // direct children, all with the value QuickLaunch and the same icon. Deeper levels
                // are not copied. Because this runs before the hierarchy loop, the headings come
                // first in the tree. An exception stops the remaining headings; headings already
                // stored stay, but the one being built is lost, since it is stored only after its
                // children.
                try
                {
            TreeNode headingNode = null;
                //For each node in the quick launch collection
                foreach (SPNavigationNode quickLaunchnode in quicklaunchnodes)
                {
                      // Heading nodes link to their Quick Launch URL and open in the same frame.
                      headingNode = new TreeNode(quickLaunchnode.Title, "QuickLaunch", "/_layouts/images/ADDTOFAVORITES.gif", quickLaunchnode.Url, "_self");
                      //Add all their subchildren as well
                      foreach (SPNavigationNode quickLaunchSubNode in quickLaunchnode.Children)
                      {
                          TreeNode tempChild = new TreeNode(quickLaunchSubNode.Title, "QuickLaunch", "/_layouts/images/ADDTOFAVORITES.gif", quickLaunchSubNode.Url, "_self");
                          headingNode.ChildNodes.Add(tempChild);
                      }

                      
                    treeNodes.Add(headingNode);
                }
            }
        catch (Exception e)
            {
            }
            }


        #endregion //metadataFilters
        #region hierarchy
        //Converting the hierarchical data into Tree Nodes
        public TreeNode ConvertNode(System.Web.UI.IHierarchyData node)
            {
                // Text and tooltip come from Name, the value from Type, the icon from ImageUrl and
                // the link from ServerRelativeUrl. Children are converted depth-first through this
                // same method, and a child that fails is left out. Any exception returns null,
                // which the callers skip, so an item that fails also drops its whole subtree.
                try
                {
                string name = GetPropertyDescriptorValue(node, "Name");
                string url = GetPropertyDescriptorValue(node, "ServerRelativeUrl");
                // TreeNode takes text, value, image URL, navigate URL and target in that order; a
                // missing property gives null for that argument.
                TreeNode child = new TreeNode(name, GetPropertyDescriptorValue(node, "Type"), GetPropertyDescriptorValue(node, "ImageUrl"), url, "_self");
                child.ToolTip = name;

                bool hasChildren = false;
                if (node.HasChildren)
                {
                    hasChildren = true;
                }

                SPList selectedList = null;
                if (child.Value == "ListNode")
                {
                    try
                    {
                        // The list is looked up by title in the current web. If that throws, the
                        // catch leaves hasChildren as the data source reported it.
                        selectedList = SPContext.Current.Web.Lists[child.Text];
                        // A list whose default view shows items recursively is not expanded into
                        // its folders: hasChildren is cleared so only the list node itself is
                        // converted.
                        if (selectedList.DefaultView.Scope == SPViewScope.RecursiveAll | selectedList.DefaultView.Scope == SPViewScope.Recursive)
                        {
                            hasChildren = false;
                        }
                        else
                        {
                            //This list has folders - don't turn off MetadataTags etc.
                        }
                        selectedList = null;
                    }
                    catch (Exception e)
                    {
                        //Uneventful
                    }
                }
            // Only the hierarchy's own children are converted here; metadata nodes are added
            // later, for the current list only.
            if (hasChildren)
            {
                System.Web.UI.IHierarchicalEnumerable childItems = node.GetChildren();                
               
                    if (childItems != null)
                    {
                        foreach (object item in childItems)
                        {
                            // Child items are resolved through the root enumerable _dataItems
                            // rather than through childItems; a null result skips the item.
                            System.Web.UI.IHierarchyData n = _dataItems.GetHierarchyData(item);
                            TreeNode childNode = n != null ? ConvertNode(n) : null;
                            if (childNode != null)
                            {
                                child.ChildNodes.Add(childNode);
                            }
                        }
                    }
                }
            return child;
        }
            
            catch(Exception e) 
            {
        //Safety Check
        }
            return null;

}
    
    //Hierarchy DataSourceControl Initialization
        void InitDataSourceControl()
        {
            // The source is set to return webs, lists, libraries, folders and discussion folders,
            // starting from the context object named Web. Only the root level of its default view
            // is read and stored in _dataItems; deeper levels are fetched per node in ConvertNode
            // through GetChildren.
            SPHierarchyDataSourceControl hds = new SPHierarchyDataSourceControl();
            hds.ShowDocLibChildren = true;
            hds.ShowFolderChildren = true;
            hds.ShowListChildren = true;
            hds.ShowWebChildren = true;
            hds.IncludeDiscussionFolders = true;
            hds.RootContextObject = "Web";
            System.Web.UI.HierarchicalDataSourceView hsdv = hds.GetHierarchicalViewPublic("");
            _dataItems = hsdv.Select();
        }

        /// <summary>
        /// Looks up a property by name, ignoring case, among the descriptors TypeDescriptor reports
        /// for the item, and returns its value as a string. It returns null when no property
        /// matches, while a matching property whose value is null gives an empty string through
        /// Convert.ToString.
        /// </summary>
        string GetPropertyDescriptorValue(System.Web.UI.IHierarchyData node, string propertyName)
        {
            System.ComponentModel.PropertyDescriptorCollection pdc = System.ComponentModel.TypeDescriptor.GetProperties(node);
            if (pdc.Count >= 1)
            {
                foreach (System.ComponentModel.PropertyDescriptor pd in pdc)
                {
                    if (string.Compare(pd.Name, propertyName, StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        // Returns at the first match in descriptor order.
                        return Convert.ToString(pd.GetValue(node));
                    }
                }
            }
            return null;
        }
        #endregion //hierarchy methods
    }
}
