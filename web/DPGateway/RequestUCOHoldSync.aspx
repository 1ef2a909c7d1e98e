<%@ Page Language="C#" %>
<script runat="server">
    // UCO's hold sync: sends the browser on to UCO's hold-sync page (UCOHoldSyncurl) with the hold-sync fields.
    protected void Page_Load(object sender, EventArgs e)
    {
        string fields = "";
        foreach (string key in new[] { "dpid", "clientid", "brokerid", "userid", "txnrefno", "accountno", "returnurl" })
        {
            fields += "&" + key + "=" + Uri.EscapeDataString(Request.QueryString[key] ?? "");
        }
        Response.Redirect(Request.QueryString["UCOHoldSyncurl"] + "?" + fields.Substring(1), false);
    }
</script>
