<%@ Control Language="C#" Inherits="SilverlightViewer.WebPart.SilverlightViewer, SilverlightViewer" %>
<%@ Register TagPrefix="asp" Namespace="System.Web.UI" Assembly="System.Web.Extensions, Version=4.0.0.0, Culture=neutral, PublicKeyToken=31bf3856ad364e35" %>
<asp:UpdatePanel ID="showSilverlight" runat="server">
    <ContentTemplate>
        <object data="data:application/x-silverlight-2," type="application/x-silverlight-2" width="<%= parseWidth %>" height="<%= parseHeight %>">
            <param name="source" value="<%= silverlightLocation %>" />
        </object>
    </ContentTemplate>
</asp:UpdatePanel>
