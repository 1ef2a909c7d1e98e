<%@ Page Language="C#" Inherits="FT.DP.BasePage" %>
<%@ Import Namespace="FT.GenericBL" %>
<%@ Import Namespace="Microsoft.Practices.EnterpriseLibrary.Data" %>
<script runat="server">
    // The result of an ING hold or release: each scrip of the batch (BatchId) with the answer ING gave it.
    protected void Page_Load(object sender, EventArgs e)
    {
        gvRespSummary.DataSource = DatabaseFactory.CreateDatabase(GenericConfigManager.DPGATEWAY_CONN_STRING)
            .ExecuteDataSet("stp_GetDPRespSummary", Convert.ToString(Request.QueryString["BatchId"]));
        gvRespSummary.DataBind();
    }
</script>
<!DOCTYPE html>
<html>
<head>
    <title>DP Request Summary</title>
</head>
<body>
    <h3><%: Request.QueryString["BankId"] %> request <%: Request.QueryString["BatchId"] %></h3>
    <form id="form1" runat="server">
    <asp:GridView ID="gvRespSummary" runat="server" AutoGenerateColumns="false" EmptyDataText="No scrips in this request">
        <Columns>
            <asp:BoundField DataField="sScripName" HeaderText="Scrip Name" />
            <asp:BoundField DataField="sISIN" HeaderText="ISIN" />
            <asp:BoundField DataField="nQuantity" HeaderText="Quantity" />
            <asp:BoundField DataField="sStatus" HeaderText="Status" />
            <asp:BoundField DataField="sRespDesc" HeaderText="Description" />
        </Columns>
    </asp:GridView>
    </form>
    <%-- Back to the holding page (desktop or mobile) the browser was sent here from. --%>
    <p><a href="<%: Request.UrlReferrer != null ? Request.UrlReferrer.AbsolutePath : "DPHoldingView.aspx" %>">Back to DP Holding View</a></p>
</body>
</html>
