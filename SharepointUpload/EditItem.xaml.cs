using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using Microsoft.SharePoint.Client;

namespace SharepointUpload
{
    ///<summary>
    ///Page to edit list items on SP server
    ///</summary>
    public partial class EditItem : UserControl
    {
        Binding siteList = new Binding("SiteList");

        public EditItem()
        {
            // This must run first, because it creates the named elements and storyboards declared
            // in the XAML.
            InitializeComponent();
            // TwoWay lets a selection made in the bound control write back to the SiteList source
            // property.
            this.siteList.Mode = BindingMode.TwoWay;
        }
    }
}
