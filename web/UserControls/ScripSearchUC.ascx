<%@ Control Language="C#" Inherits="UserControls_ScripSearchUC" %>
<span>
    <asp:TextBox ID="txtScrip" runat="server" />
    <asp:RadioButtonList ID="rblSearchFlag" runat="server" RepeatDirection="Horizontal" RepeatLayout="Flow">
        <asp:ListItem Text="Name" Value="0" Selected="True" />
        <asp:ListItem Text="ISIN" Value="1" />
    </asp:RadioButtonList>
</span>
