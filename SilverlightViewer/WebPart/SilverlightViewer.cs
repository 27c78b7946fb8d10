using System;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;



namespace SilverlightViewer.WebPart
{
    public class SilverlightViewer : System.Web.UI.UserControl
{

    
    string silverlightPath;

        public string silverlightLocation
        {
            get { return silverlightPath; }
            set { silverlightPath = value; }
        }

        double sWidth;
        public double width
        {
            get { return sWidth; }
            set { sWidth = value; }
        }

        double sHeight;
        public double height
        {
            get { return sHeight; }
            set { sHeight = value; }
        }

        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);

            // Converted here rather than in the setters so values assigned any time before
            // rendering, including in CreateChildControls, reach the markup; 390 becomes "390px",
            // and a size of zero or less, which no viewer can have, fills the part ("100%").
            parseHeight = height > 0 ? height.ToString() + "px" : "100%";
            parseWidth = width > 0 ? width.ToString() + "px" : "100%";
            
            
        }


    public string parseHeight = "";
    public string parseWidth = "";

    protected System.Web.UI.UpdatePanel showSilverlight;
}




    [ToolboxItemAttribute(false)]
    public class SLHost : System.Web.UI.WebControls.WebParts.WebPart
    {
        // Visual Studio might automatically update this path when you change the Visual Web Part project item.
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/SilverlightViewer/slviewer/VisualWebPart1UserControl.ascx";

        string silverlightPath;

        /// <summary>
        /// Personalizable stores the location per page or user, and WebBrowsable exposes it in the
        /// tool pane.
        /// </summary>
        [WebBrowsable(true), Category("Silverlight Settings"), Personalizable(), WebDisplayName("File location")]
        public string SlViewer
        {
            get { return silverlightPath; }
            set { silverlightPath = value; }
        }

        protected override void CreateChildControls()
        {
            Control control = Page.LoadControl(_ascxPath);

            if (control != null)
            {
                if (!string.IsNullOrEmpty(SlViewer))
                {
                    // The "as" cast yields null if the loaded control is not a SilverlightViewer,
                    // and the next line would then throw.
                    SilverlightViewer ctl =  control as SilverlightViewer;
                    ctl.silverlightLocation = SlViewer;
                    // Unit.Value is in the unit the editor chose (pixels here by assumption), so
                    // subtracting 10 shrinks the viewer by that many units; a web part width of
                    // 400 gives 390. An unset Width has Value 0, giving -10, and the viewer then
                    // fills the part.
                    ctl.width = this.Width.Value - 10;
                    ctl.height = this.Height.Value - 10;

                    Controls.Add(ctl);
                }
                else
                {
                    Controls.Add(new LiteralControl("Please specify a silverlight .xap location in the tool pane."));
                }
                
            }
           
        }
    }



}
