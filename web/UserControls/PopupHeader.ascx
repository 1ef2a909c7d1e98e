<%@ Control Language="C#" Inherits="UserControls_PopupHeader" %>
<div>
    <h3>DP Holding View</h3>
    <asp:HyperLink ID="lnkSupport" runat="server" NavigateUrl="#" Text="Live Support" />
</div>
