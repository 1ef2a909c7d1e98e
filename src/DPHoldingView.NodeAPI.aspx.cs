/*
 * Calls a configured HTTP service for one of three DP actions, chosen by the source argument: view
 * holdings, hold, or release. It sends the user, group, bank and selected beneficiary from the
 * page. When a reply arrives and is a success with data, the rows become a DataTable kept in
 * session under HoldingViewData_ plus the user id. For any non-null reply, the browser is then
 * sent back to DPHoldingView.aspx with an encrypted query string whose msg value matches the
 * source. Any exception is logged, and the finally block redirects to Error.aspx.
 */
using System;
using System.Data;
using System.Web;
using FT.GenericBL;
using System.Collections.Specialized;
using FT.IPOBL;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;


public partial class DPGateway_DPHoldingView : FT.DP.BasePage
{
    public void FetchHoldingsfromNodeAPI(int source,List<Object> lsRequestItems = null)
    {
        // Set only in the catch, so the finally block redirects to Error.aspx only when something
        // threw.
        bool isException = false;
        try
        {
            DataTable dtHoldings = new DataTable();
            JObject jObjectBody = new JObject();

            string strDpId = string.Empty;
            string strBenfId = string.Empty;
            string strTraceNo = FT.TradingBL.CommonMethods.GenerateTraceNo(this.hidUserId.Value.Trim());

            if (this.ddlClientBeneficiaryId.Items.Count > 0)
            {
                // The selected value holds the DP id and the beneficiary account joined by '#', so
                // "A#B" gives DPId A and account B. A value with no '#' has no index 1, throws,
                // and ends in the catch.
                string[] strArrValues = this.ddlClientBeneficiaryId.SelectedValue.Split('#');
                strDpId = strArrValues[0].ToString();
                strBenfId = strArrValues[1].ToString();
            }

            if (PGConfigManager.PGDP_NODE_SERVICE_URL != null && PGConfigManager.PGDP_NODE_SERVICE_URL.Length>0)
            { 
                string strRouting = PGConfigManager.PGDP_NODE_SERVICE_URL;
                // Ensures exactly one slash before the route name, so a configured base with or
                // without a trailing slash both give base/dpHoldingView for source 1.
                strRouting = strRouting.EndsWith("/") ? strRouting : strRouting + "/";

                jObjectBody.Add("UserId", this.hidUserId.Value.Trim());
                jObjectBody.Add("GroupId", this.hidGroupId.Value.Trim());
                jObjectBody.Add("BankId", this.ddlDPBank.SelectedValue);
                jObjectBody.Add("TenantId", ConfigManager.TENANTID);
                jObjectBody.Add("DPId", strDpId);
                jObjectBody.Add("BeneficiaryAccountNumber", strBenfId);
                jObjectBody.Add("TraceNo", strTraceNo);
                // Source 1 views, 2 holds and 3 releases; 2 and 3 also carry lsRequestItems as
                // HoldRequest or ReleaseRequest. Any other value posts to the bare base URL with
                // no request list and adds no msg parameter later.
                if (source == 1)
                    strRouting = strRouting + "dpHoldingView";
                else if (source == 2)
                {
                    strRouting = strRouting + "dpHold";
                    jObjectBody.Add("HoldRequest", JToken.FromObject(lsRequestItems));
                }
                else if (source == 3)
                {   
                    strRouting = strRouting + "dpRelease";
                    jObjectBody.Add("ReleaseRequest", JToken.FromObject(lsRequestItems));
                }
                // The reply is dynamic, so status, message and data are bound at run time; a
                // missing member throws and ends in the catch.
                dynamic response = RestClientHelper.Post<NodeResponse>(strRouting, jObjectBody, false);
                if (response != null)
                {
                    // The match ignores case, so "success" and "Success" both count.
                    if (Convert.ToString(response.status).ToUpper() == "SUCCESS")
                    {
                        if (response.data != null && response.data.Count > 0)
                        {
                            // Every row gets Token and MktSegId as strings (empty when absent) and
                            // a blank sScripOEInfo, so each row carries these fields before the
                            // array becomes a table.
                            for (int intData = 0; intData < response.data.Count; intData++)
                            {
                                response.data[intData]["Token"] = response.data[intData]["Token"] != null ? response.data[intData]["Token"].ToString() : "";
                                response.data[intData]["MktSegId"] = response.data[intData]["MktSegId"] != null ? response.data[intData]["MktSegId"].ToString() : "";
                                response.data[intData]["sScripOEInfo"] = "";
                            }
                            JArray jArray = JArray.FromObject(response.data);
                            dtHoldings = IPOCommonMethods.toDataTable(jArray);

                            // The user's previous table is removed and replaced, so the session
                            // holds the latest successful fetch. A success with no data leaves the
                            // older table untouched.
                            if (FT.SessionManager.GetSessionObject("HoldingViewData_" + this.hidUserId.Value.Trim()) != null)
                            {
                                FT.SessionManager.RemoveSession("HoldingViewData_" + this.hidUserId.Value.Trim());
                            }
                            FT.SessionManager.AddSession("HoldingViewData_" + this.hidUserId.Value.Trim(), dtHoldings);
                        }
                        else
                        {
                            FT.LogWriter.WriteLog("DPHoldingView.aspx", "FetchHoldingsfromNodeAPI ", "DPGateway data object is null ", "DP");
                        }
                    }
                    else
                    {
                        FT.LogWriter.WriteLog("DPHoldingView.aspx", "FetchHoldingsfromNodeAPI ", "DPGateway Response:" + response.status + " Messaage: " + response.message + " ", "DP");
                    }
                    // This runs for every non-null reply, success or not, so the page reloads
                    // after any answered call; a null reply is only logged and the page stays as
                    // it is.
                    NameValueCollection nvParams = new NameValueCollection();
                    nvParams.Add("UserId", this.hidUserId.Value.Trim());
                    nvParams.Add("GroupId", this.hidGroupId.Value.Trim());
                    nvParams.Add("BankId", this.ddlDPBank.SelectedValue);
                    nvParams.Add("ProductId", "NET.NET HT");
                    if (source == 1)
                        nvParams.Add("msg", "HDRP");
                    else if (source == 2)
                        nvParams.Add("msg", "HARP");
                    else if (source == 3)
                        nvParams.Add("msg", "HRRP");
                    nvParams.Add("BankVendorMapped", "true");
                    string QueryString = "?" + CryptoQueryStringHandler.EncryptQueryStrings(nvParams);
                    // false does not end the response, so the finally block still runs, with
                    // isException false.
                    HttpContext.Current.Response.Redirect(string.Format("{0}{1}", "DPHoldingView.aspx", QueryString), false);
                }
                else
                {
                    FT.LogWriter.WriteLog("DPHoldingView.aspx", "FetchHoldingsfromNodeAPI ", "DPGateway Response Error", "DP");
                }
            }
            else
            {
                FT.LogWriter.WriteLog("DPHoldingView.aspx", "FetchHoldingsfromNodeAPI ", "Check service URL configuration", "DP");
            }
        }
        catch (Exception ex)
        {
            isException = true;
            FT.LogWriter.WriteLog("DPHoldingView.aspx", "FetchHoldingsfromNodeAPI", ex.ToString(), "DP");
        }
        finally
        {
            if (isException == true)
            {
                Response.Redirect("Error.aspx", false);
            }
        }
    }
}
