// Stands in for SharePoint's page: the host's ASP.NET application answers every request with a page
// holding one web part, and hands the web part's HTML back to the host program.
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls.WebParts;

namespace SharePointHost
{
    public class PageHost : MarshalByRefObject
    {
        public AppDomain Domain
        {
            get { return AppDomain.CurrentDomain; }
        }

        /// <summary>Makes a GET of the URL through HttpRuntime and gives back the web part's HTML.</summary>
        public string Render(string url, string partType, string[] properties)
        {
            PartPage.PartType = partType;
            PartPage.Properties = properties;
            PartPage.Html = null;
            StringWriter response = new StringWriter();
            PartRequest request = new PartRequest(url, response);
            HttpRuntime.ProcessRequest(request);
            request.Done.WaitOne();
            if (PartPage.Html == null)
                throw new InvalidOperationException("The page failed:\n" + response);
            return PartPage.Html;
        }
    }

    /// <summary>A request whose RawUrl is the URL's path and query, on the URL's host.</summary>
    class PartRequest : SimpleWorkerRequest
    {
        readonly Uri uri;
        readonly string rawUrl;
        public readonly ManualResetEvent Done = new ManualResetEvent(false);

        public PartRequest(string url, TextWriter output)
            : base("", "", output)
        {
            uri = new Uri(url);
            rawUrl = url.Substring(url.IndexOf('/', url.IndexOf("//") + 2));
        }

        public override string GetRawUrl()
        {
            return rawUrl;
        }

        public override string GetUriPath()
        {
            return Uri.UnescapeDataString(rawUrl.Split('?')[0]);
        }

        public override string GetFilePath()
        {
            return GetUriPath();
        }

        public override string GetQueryString()
        {
            return rawUrl.Contains("?") ? rawUrl.Substring(rawUrl.IndexOf('?') + 1) : "";
        }

        public override string GetServerName()
        {
            return uri.Host;
        }

        public override int GetLocalPort()
        {
            return uri.Port;
        }

        public override string GetKnownRequestHeader(int index)
        {
            return index == HeaderHost ? uri.Authority : base.GetKnownRequestHeader(index);
        }

        public override void EndOfRequest()
        {
            base.EndOfRequest();
            Done.Set();
        }
    }

    /// <summary>A form with a ScriptManager holding the web part of the given type and properties.</summary>
    public class PartPage : Page
    {
        internal static string PartType;
        internal static string[] Properties;
        internal static string Html;

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            WebPart part = (WebPart)Activator.CreateInstance(Type.GetType(PartType, true));
            part.ID = "WebPart1";
            foreach (string property in Properties)
            {
                string name = property.Substring(0, property.IndexOf('='));
                PropertyDescriptor descriptor = TypeDescriptor.GetProperties(part).Find(name, true);
                if (descriptor == null)
                    throw new ArgumentException(PartType + " has no property " + name);
                descriptor.SetValue(part, descriptor.Converter.ConvertFromInvariantString(property.Substring(name.Length + 1)));
            }
            HtmlForm form = new HtmlForm();
            Controls.Add(form);
            form.Controls.Add(new ScriptManager());
            form.Controls.Add(new PartHolder(part));
        }
    }

    /// <summary>
    /// Mono's WebPart can't render itself and keeps its children out of the page's control tree, so
    /// they are taken into this holder, where they have their life cycle, and rendered from here.
    /// </summary>
    class PartHolder : Control
    {
        readonly WebPart part;

        public PartHolder(WebPart part)
        {
            this.part = part;
            Controls.Add(part);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // FindControl runs the part's CreateChildControls.
            part.FindControl("WebPart1");
            Controls.Remove(part);
            foreach (Control child in part.Controls.Cast<Control>().ToList())
                Controls.Add(child);
        }

        protected override void Render(HtmlTextWriter writer)
        {
            StringWriter html = new StringWriter();
            base.Render(new HtmlTextWriter(html));
            PartPage.Html = html.ToString();
            writer.Write(PartPage.Html);
        }
    }
}
