<%@ Page Language="C#" MasterPageFile="~/Site.master" CodeBehind="Default.aspx.cs" Inherits="WebSite.DefaultPage" %>
<asp:Content ContentPlaceHolderID="Main" runat="server">
    <p>Hello, <asp:Label ID="NameLabel" runat="server" />.</p>
    <p>Query string: <asp:Label ID="QueryLabel" runat="server" /></p>
    <asp:Button ID="PostButton" runat="server" Text="Post back" />
</asp:Content>
