// Stand-in for the SharePoint server's lists, views, fields, items, folders and files, worked out
// from the farm file's List, Field, View, Folder, Item and File elements.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint
{
    public enum SPViewScope { Default, Recursive, RecursiveAll }

    public enum SPCustomizedPageStatus { None, Uncustomized, Customized }

    public class SPListCollection : IEnumerable<SPList>
    {
        readonly SPWeb web;

        internal SPListCollection(SPWeb web)
        {
            this.web = web;
        }

        public SPList this[string title]
        {
            get
            {
                SPList list = this.FirstOrDefault(l => l.Title == title);
                if (list == null)
                    throw new ArgumentException("List '" + title + "' does not exist at site with URL '" + web.Url + "'.");
                return list;
            }
        }

        public IEnumerator<SPList> GetEnumerator()
        {
            return web.Element.Elements("List").Select(e => new SPList(e, web)).GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPList
    {
        readonly XElement element;
        readonly SPWeb web;

        internal SPList(XElement element, SPWeb web)
        {
            this.element = element;
            this.web = web;
        }

        public string Title
        {
            get { return (string)element.Attribute("Title"); }
        }

        internal string BaseType
        {
            get { return (string)element.Attribute("BaseType") ?? "GenericList"; }
        }

        internal bool Hidden
        {
            get { return (bool?)element.Attribute("Hidden") == true; }
        }

        internal string ImageUrl
        {
            get { return (string)element.Attribute("ImageUrl"); }
        }

        public bool CanReceiveEmail
        {
            get { return (bool?)element.Attribute("CanReceiveEmail") == true; }
        }

        public string SendToLocationUrl
        {
            get { return (string)element.Attribute("SendToUrl"); }
        }

        public Guid TemplateFeatureId
        {
            get { return (Guid?)element.Attribute("TemplateFeatureId") ?? Guid.Empty; }
        }

        /// <summary>The items and folders of the whole list.</summary>
        public int ItemCount
        {
            get { return element.Descendants().Count(e => e.Name == "Item" || e.Name == "Folder"); }
        }

        public IEnumerable<SPWorkflowAssociation> WorkflowAssociations
        {
            get { return element.Elements("WorkflowAssociation").Select(e => new SPWorkflowAssociation((string)e.Attribute("Name"), (Guid)e.Attribute("ParentAssociationId"))); }
        }

        public SPFolder RootFolder
        {
            get { return new SPFolder(element, web.ServerRelativeUrl.TrimEnd('/') + "/" + ((string)element.Attribute("Url") ?? Title), web); }
        }

        public SPView DefaultView
        {
            get { return new SPView(element.Element("View")); }
        }

        public string DefaultViewUrl
        {
            get { return RootFolder.ServerRelativeUrl + "/" + (string)element.Element("View").Attribute("Url"); }
        }

        public SPFieldCollection Fields
        {
            get { return new SPFieldCollection(element.Elements("Field").Select(e => new SPField(e)).ToList()); }
        }

        /// <summary>Every item of the list, in all its folders.</summary>
        public SPListItemCollection Items
        {
            get { return new SPListItemCollection(element.Descendants("Item"), Fields.ToList()); }
        }

        /// <summary>Every item of the list with only the given fields.</summary>
        public SPListItemCollection GetItems(params string[] fields)
        {
            return new SPListItemCollection(element.Descendants("Item"), fields.Select(Fields.GetFieldByInternalName).ToList());
        }

        /// <summary>Runs the query's CAML (Where with IsNotNull, OrderBy) in the scope its ViewAttributes give.</summary>
        public SPListItemCollection GetItems(SPQuery query)
        {
            XElement caml = XElement.Parse("<Query>" + query.Query + "</Query>");
            string scope = Regex.Match(query.ViewAttributes ?? "", "Scope=\"(\\w+)\"").Groups[1].Value;
            IEnumerable<XElement> rows;
            if (scope == "Recursive")
                rows = element.Descendants("Item");
            else if (scope == "RecursiveAll")
                rows = element.Descendants().Where(e => e.Name == "Item" || e.Name == "Folder");
            else
                rows = element.Elements().Where(e => e.Name == "Item" || e.Name == "Folder");
            // Unlike SharePoint, which runs full CAML, this stub accepts only IsNotNull conditions
            // under Where, throwing NotSupportedException for any other, and sorts values only as
            // ordinal strings, not by field type.
            foreach (XElement condition in caml.Elements("Where").Elements())
            {
                if (condition.Name != "IsNotNull")
                    throw new NotSupportedException("CAML " + condition.Name + " is not supported.");
                string name = FieldRef(condition.Element("FieldRef"));
                rows = rows.Where(r => !string.IsNullOrEmpty((string)r.Attribute(name))).ToList();
            }
            foreach (XElement orderBy in caml.Elements("OrderBy").Elements("FieldRef").Reverse())
            {
                string name = FieldRef(orderBy);
                if ((string)orderBy.Attribute("Ascending") == "FALSE")
                    rows = rows.OrderByDescending(r => (string)r.Attribute(name), StringComparer.Ordinal);
                else
                    rows = rows.OrderBy(r => (string)r.Attribute(name), StringComparer.Ordinal);
            }
            return new SPListItemCollection(rows, Fields.ToList());
        }

        string FieldRef(XElement fieldRef)
        {
            return Fields.GetFieldByInternalName((string)fieldRef.Attribute("Name")).InternalName;
        }
    }

    public class SPView
    {
        readonly XElement element;

        internal SPView(XElement element)
        {
            this.element = element;
        }

        public SPViewFieldCollection ViewFields
        {
            get { return new SPViewFieldCollection(element.Elements("ViewField").Select(e => (string)e.Attribute("Name"))); }
        }

        public SPViewScope Scope
        {
            get { return (SPViewScope)Enum.Parse(typeof(SPViewScope), (string)element.Attribute("Scope") ?? "Default"); }
        }

        public string SchemaXml
        {
            get
            {
                XElement query = new XElement("Query");
                List<XElement> groupBy = element.Elements("GroupBy").Select(e => new XElement("FieldRef", new XAttribute("Name", (string)e.Attribute("Name")))).ToList();
                if (groupBy.Count > 0)
                    query.Add(new XElement("GroupBy", groupBy));
                Guid id = (Guid?)element.Attribute("Id") ?? Guid.Empty;
                return new XElement("View",
                    new XAttribute("Name", id.ToString("B").ToUpperInvariant()),
                    new XAttribute("DisplayName", (string)element.Attribute("Name") ?? "All Documents"),
                    query,
                    new XElement("ViewFields", ViewFields.ToStringCollection().Cast<string>().Select(n => new XElement("FieldRef", new XAttribute("Name", n)))))
                    .ToString(SaveOptions.DisableFormatting);
            }
        }
    }

    public class SPViewFieldCollection
    {
        readonly List<string> names;

        internal SPViewFieldCollection(IEnumerable<string> names)
        {
            this.names = names.ToList();
        }

        /// <summary>The internal names of the view's fields.</summary>
        public StringCollection ToStringCollection()
        {
            StringCollection collection = new StringCollection();
            collection.AddRange(names.ToArray());
            return collection;
        }
    }

    public class SPField
    {
        readonly XElement element;

        internal SPField(XElement element)
        {
            this.element = element;
        }

        /// <summary>The Id the farm file gives, else one made from the internal name.</summary>
        public Guid Id
        {
            get
            {
                return (Guid?)element.Attribute("Id") ?? new Guid(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(InternalName)));
            }
        }

        public string InternalName
        {
            get { return (string)element.Attribute("Name"); }
        }

        public string Title
        {
            get { return (string)element.Attribute("Title") ?? InternalName; }
        }
    }

    public class SPFieldCollection : IEnumerable<SPField>
    {
        readonly List<SPField> fields;

        internal SPFieldCollection(List<SPField> fields)
        {
            this.fields = fields;
        }

        public SPField GetFieldByInternalName(string name)
        {
            SPField field = fields.FirstOrDefault(f => f.InternalName == name);
            if (field == null)
                throw new ArgumentException("Field '" + name + "' does not exist.");
            return field;
        }

        public IEnumerator<SPField> GetEnumerator()
        {
            return fields.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPQuery
    {
        public string Query { get; set; }

        public string ViewAttributes { get; set; }
    }

    public class SPListItemCollection : IEnumerable<SPListItem>
    {
        readonly List<SPListItem> items;
        readonly List<SPField> fields;

        internal SPListItemCollection(IEnumerable<XElement> items, List<SPField> fields)
        {
            this.fields = fields;
            this.items = items.Select(e => new SPListItem(e, fields)).ToList();
        }

        public int Count
        {
            get { return items.Count; }
        }

        /// <summary>One column per field, named by internal name, and one row per item.</summary>
        public DataTable GetDataTable()
        {
            DataTable table = new DataTable();
            foreach (SPField field in fields)
                table.Columns.Add(field.InternalName);
            foreach (SPListItem item in items)
                table.Rows.Add(fields.Select(f => item[f.Id] ?? (object)DBNull.Value).ToArray());
            return table;
        }

        public IEnumerator<SPListItem> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class SPListItem
    {
        readonly XElement element;
        readonly List<SPField> fields;

        internal SPListItem(XElement element, List<SPField> fields)
        {
            this.element = element;
            this.fields = fields;
        }

        public object this[Guid fieldId]
        {
            get { return Value(fields.FirstOrDefault(f => f.Id == fieldId)); }
        }

        public object this[string field]
        {
            get { return Value(fields.FirstOrDefault(f => f.Title == field) ?? fields.FirstOrDefault(f => f.InternalName == field)); }
        }

        object Value(SPField field)
        {
            if (field == null)
                throw new ArgumentException("Value does not fall within the expected range.");
            // Always a string or null in this stub, whereas SharePoint returns typed values, such
            // as numbers and dates, for typed fields.
            return (string)element.Attribute(field.InternalName);
        }
    }

    public class SPFolder
    {
        readonly XElement element;
        readonly SPWeb web;

        internal SPFolder(XElement element, string serverRelativeUrl, SPWeb web)
        {
            this.element = element;
            this.web = web;
            ServerRelativeUrl = serverRelativeUrl;
        }

        public string ServerRelativeUrl { get; private set; }

        /// <summary>The items and folders directly in this folder.</summary>
        public int ItemCount
        {
            get { return element.Elements().Count(e => e.Name == "Item" || e.Name == "Folder"); }
        }

        public IEnumerable<SPFile> Files
        {
            get { return element.Elements("File").Select(e => new SPFile(e, this, web)); }
        }

        internal IEnumerable<SPFolder> SubFolders
        {
            get { return element.Elements("Folder").Select(e => new SPFolder(e, ServerRelativeUrl + "/" + (string)e.Attribute("Name"), web)); }
        }

        internal SPFolder Find(string url)
        {
            if (string.Equals(ServerRelativeUrl, url, StringComparison.OrdinalIgnoreCase))
                return this;
            return SubFolders.Select(f => f.Find(url)).FirstOrDefault(f => f != null);
        }
    }

    public class SPFile
    {
        readonly XElement element;
        readonly SPFolder folder;
        readonly SPWeb web;

        internal SPFile(XElement element, SPFolder folder, SPWeb web)
        {
            this.element = element;
            this.folder = folder;
            this.web = web;
        }

        public string Name
        {
            get { return (string)element.Attribute("Name"); }
        }

        /// <summary>The file's URL relative to its site collection.</summary>
        public string Url
        {
            get { return (folder.ServerRelativeUrl.TrimEnd('/') + "/" + Name).Substring(web.Site.ServerRelativeUrl.TrimEnd('/').Length).TrimStart('/'); }
        }

        public SPCustomizedPageStatus CustomizedPageStatus
        {
            get { return (SPCustomizedPageStatus)Enum.Parse(typeof(SPCustomizedPageStatus), (string)element.Attribute("Status") ?? "Uncustomized"); }
        }

        public SPLimitedWebPartManager GetLimitedWebPartManager(System.Web.UI.WebControls.WebParts.PersonalizationScope scope)
        {
            // The scope argument is ignored here, so user and shared scope see the same web parts,
            // while SharePoint's manager works on the personalization of the scope it is given.
            return new SPLimitedWebPartManager(element.Elements("WebPart"), new SPWeb(web.Element));
        }
    }
}
