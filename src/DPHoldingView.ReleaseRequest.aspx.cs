/*
 * Handles the release buttons on the holdings grid; the same handler serves a single release and a
 * release-all, told apart by the sender's ID. For vendor-mapped DPs, it collects the chosen rows
 * and passes them to FetchHoldingsfromNodeAPI with source 3. Otherwise it validates, looks up the
 * bank's settings and takes a branch per bank id. Each branch walks the grid, confirms each scrip
 * with the manager (or, for two ids, checks hold and collateral), and keeps accepted rows in a
 * DataTable. It then alerts per-scrip results, records the batch through InsertDPBankRequest, and
 * hands off to the bank's processing or sets hidReturnURL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using Microsoft.Practices.EnterpriseLibrary.Data;
using FT;
using GenericDBManipulation.DPGateway;
using FT.GenericBL;

public partial class DPGateway_DPHoldingView : FT.DP.BasePage
{
    #region btnReleaseRequest_Click

    /// <summary>
    /// Bound to both btnReleaseRequest and btnReleaseAllRequest. Any exception is logged and sends
    /// the user to the summary page when the selected bank is ING, otherwise to Error.aspx.
    /// </summary>
    protected void btnReleaseRequest_Click(object sender, System.EventArgs e)
    {
        try
        {
            // Only the exact string "true" takes the service path; any other value, including
            // empty, goes through the bank-specific flow below.
            if (hidIsDPVendorMapped.Value == "true")
            {
                List<object> lstSelectedScrips = new List<object>();

                // Only rows on the grid's current page are visited, since gvHoldingView.Rows holds
                // just the rendered page.
                for (int i = 0; i < gvHoldingView.Rows.Count; i++)
                {
                    CheckBox chkRelease;
                    TextBox txtQuantity;
                    string strScripName = string.Empty;
                    string strISINCode = string.Empty;
                    Boolean blnChecked = false;

                    // When the product matches one of these values (the last only on a detected
                    // mobile device), rows use template controls found by id. In that case a row
                    // counts as selected when its quantity box is non-empty, and the CheckBox
                    // created here is never read.
                    if (hidProduct.Value.ToUpper() == "IWIN"
                        || hidProduct.Value.ToUpper() == "NET.NET HT MOBILE"
                        || hidProduct.Value.ToUpper() == "APIMOBILE"
                        || (hidProduct.Value.ToUpper() == "WMS" && Utility.DetectMobileDevice()))
                    {
                        GridViewRow row = gvHoldingView.Rows[i];
                        chkRelease = new CheckBox();
                        txtQuantity = (TextBox)row.FindControl("txtQuantity");
                        strScripName = ((HtmlGenericControl)row.FindControl("lblScrip")).InnerText.Trim();
                        strISINCode = ((HtmlGenericControl)row.FindControl("lblISIN")).InnerText.Trim();
                        blnChecked = txtQuantity.Text.Trim() != string.Empty;

                    }
                    else
                    {
                        GridViewRow row = gvHoldingView.Rows[i];
                        // In the desktop layout, selection comes from the chkRelease checkbox;
                        // scrip name and ISIN are read from cells 1 and 2.
                        chkRelease = (CheckBox)row.Cells[6].FindControl("chkRelease");
                        txtQuantity = (TextBox)row.Cells[8].FindControl("txtQuantity");
                        strScripName = row.Cells[1].Text.Trim();
                        strISINCode = row.Cells[2].Text.Trim();
                        blnChecked = chkRelease.Checked;
                    }

                    if (blnChecked)
                    {
                        // The quantity is passed as the raw trimmed text; no number check happens
                        // on this path.
                        var selectedScrip = new HoldingScrip<string, string, string>(strISINCode, strScripName, txtQuantity.Text.Trim());
                        lstSelectedScrips.Add(selectedScrip);
                    }
                }

                // Source 3 makes FetchHoldingsfromNodeAPI post the list as ReleaseRequest to the
                // release route and then reload the page; an empty list is still sent.
                FetchHoldingsfromNodeAPI(3, lstSelectedScrips);
            }
            else
            {
                // Keeps the grid page index in session and clears any earlier bank response
                // messages before a new attempt.
                Session["PageIndex"] = gvHoldingView.PageIndex;
                Session["BOBBankResponseMsgs"] = null;
                string strErrMsg = "";
                hidReturnURL.Value = "";
                Boolean blnReleaseAll = false;

                // Release-all only changes where the quantity is taken from in the multi-bank
                // branch below; it also feeds the validation call.
                if (((Button)sender).ID == "btnReleaseAllRequest")
                {
                    blnReleaseAll = true;
                }

                // A failed check shows its message in lblDPErrMsg and stops before any database or
                // manager call.
                if (!CheckValidationsForRelease(out strErrMsg, blnReleaseAll))
                {
                    lblDPErrMsg.Text = strErrMsg;
                    return;
                }

                // objUser may already be set on the page; it is loaded from the session only when
                // missing, because later steps read its connection string, manager address and
                // version.
                if (objUser == null)
                {
                    objUser = SessionManager.GetLoggedinUser;
                }
                // Single quotes in the bank value are doubled so the value stays inside the quoted
                // procedure argument.
                string strToGetDPDetailsQuery = "Exec stp_GetDPDetails '" + ddlDPBank.SelectedValue.Trim().Replace("'", "''") + "'";
                int intErrorStatus = 0;
                string strErrorDescription = "";
                string strDPConString = GenericConfigManager.DPGATEWAY_CONN_STRING;
                string strOMConString = objUser.UserInfo.OMConString;

                // A fresh fetcher on the DP gateway connection is used for one lookup and closed
                // straight after, so the connection is not held open during the manager round
                // trips below.
                dataFetcher = new GenericDBManipulation.DataFetcher(GenericConfigManager.DPGATEWAY_CONN_STRING);
                DataTable dtDPBankDetails = dataFetcher.ExecuteTable(strToGetDPDetailsQuery, ref intErrorStatus, ref strErrorDescription);
                dataFetcher.CloseConnection();

                // The batch id is made before any branch, so every request row from this click
                // shares it. The error path also uses it for the summary redirect.
                hidBatchId.Value = GenericMethods.GenerateBatchId(hidUserId.Value.Trim());

                // A non-zero status from the lookup skips all branches and takes the else path,
                // which logs strErrorDescription and redirects.
                if (intErrorStatus == 0)
                {

                    // Only the first row of the lookup is used; the URL, broker, bank and relation
                    // ids all come from it.
                    if (dtDPBankDetails != null)
                    {
                        string strDPBankURL = Convert.ToString(dtDPBankDetails.Rows[0]["sDPReleaseURL"]);
                        string strBrokerId = Convert.ToString(dtDPBankDetails.Rows[0]["sBrokerId"]);
                        string strDPBankId = Convert.ToString(dtDPBankDetails.Rows[0]["sDPBankId"]);
                        string strRelationId = Convert.ToString(dtDPBankDetails.Rows[0]["sRelationId"]);
                        dtDPBankDetails.Dispose();
                        // An empty release URL stops the flow with "DP Bank URL not set" in
                        // lblErrMsg; nothing is sent to the manager.
                        if (strDPBankURL.Trim() != "")
                        {
                            if (ddlClientBeneficiaryId.Items.Count > 0)
                            {
                                String strDPInfo = ddlClientBeneficiaryId.SelectedValue;
                                // Here the part before '#' is treated as the DP beneficiary id and
                                // the part after as the client id, e.g. "A#B" gives DP id A and
                                // client id B.
                                string[] strDPInfoArray = strDPInfo.Split('#');
                                string strClientId = strDPInfoArray[1];
                                string strDPBenificiaryId = strDPInfoArray[0];
                                string strUserId = hidUserId.Value;

                                // The multi-DP release URL replaces the normal one only when the
                                // config option is exactly "ON", the DP id starts with "IN", and
                                // the lookup returned that column. The emptiness test above
                                // covered only the normal URL.
                                if (PGConfigManager.DP_MULTIDP_URL_OPTION != null
                                    && PGConfigManager.DP_MULTIDP_URL_OPTION == "ON"
                                    && strDPBenificiaryId.StartsWith("IN")
                                    && dtDPBankDetails.Columns.Contains("sMultiDPReleaseURL"))
                                {
                                    strDPBankURL = Convert.ToString(dtDPBankDetails.Rows[0]["sMultiDPReleaseURL"]);
                                }

                                LogWriter.WriteLog("DPHoldingView.aspx", "DP Bank details: Bank: " + strDPBankId + " User Id: " + strUserId + " DPId: " + strDPBenificiaryId + " ", "DP");

                                // This branch confirms each selected scrip with the manager one at
                                // a time. Only confirmed rows are kept, and the browser leaves for
                                // the bank through hidReturnURL.
                                if (strDPBankId == "PNB")
                                {
                                    DataTable dt = new DataTable();
                                    dt.Columns.Add("ISIN", typeof(string));
                                    dt.Columns.Add("Quantity", typeof(string));
                                    dt.Columns.Add("ScripName", typeof(string));
                                    string strResultMsg = "";

                                    // Same row reading as the service path, except the desktop
                                    // checkbox is looked up under cell 7.
                                    for (int i = 0; i < gvHoldingView.Rows.Count; i++)
                                    {
                                        string strScripName = string.Empty;
                                        string strISINCode = string.Empty;
                                        bool blnChecked = false;
                                        CheckBox chkRelease;
                                        TextBox txtQuantity;
                                        DataRow dr1 = null;

                                        if (hidProduct.Value.ToUpper() == "IWIN"
                                                || hidProduct.Value.ToUpper() == "NET.NET HT MOBILE"
                                                  || hidProduct.Value.ToUpper() == "APIMOBILE"
                                                   || (hidProduct.Value.ToUpper() == "WMS" && Utility.DetectMobileDevice())
                                            )
                                        {
                                            GridViewRow row = gvHoldingView.Rows[i];
                                            chkRelease = new CheckBox();
                                            txtQuantity = (TextBox)row.FindControl("txtQuantity");
                                            strScripName = ((HtmlGenericControl)row.FindControl("lblScrip")).InnerText.Trim();
                                            strISINCode = ((HtmlGenericControl)row.FindControl("lblISIN")).InnerText.Trim();
                                            blnChecked = txtQuantity.Text.Trim() != string.Empty;

                                        }
                                        else
                                        {
                                            GridViewRow row = gvHoldingView.Rows[i];
                                            chkRelease = (CheckBox)row.Cells[7].FindControl("chkRelease");
                                            txtQuantity = (TextBox)row.Cells[8].FindControl("txtQuantity");
                                            strScripName = row.Cells[1].Text.Trim();
                                            strISINCode = row.Cells[2].Text.Trim();
                                            blnChecked = chkRelease.Checked;

                                        }

                                        // A fresh DataRow is filled for every selected row, but it
                                        // is added to dt only when the manager confirms. Failed
                                        // rows add only a line to the result message.
                                        if (blnChecked)
                                        {
                                            string strScripResultMsg = "";
                                            dr1 = dt.NewRow();
                                            dr1[0] = strISINCode;
                                            dr1[1] = txtQuantity.Text.Trim();
                                            dr1[2] = strScripName;
                                            clsDPSendRequest objSendRequest = new clsDPSendRequest();
                                            // The deallocation message code comes from
                                            // configuration and must parse as an integer, or the
                                            // click ends in the catch.
                                            int intRequestType = Convert.ToInt32(ConfigManager.DP_DEALLOCATION_MSGCODE.ToString().Trim());
                                            string strTransactionRef = objSendRequest.GetDPTransactionRefNo(hidUserId.Value);
                                            objOmsReq = new clsDPOMSRequest();
                                            // The quantity is sent negated, so 25 in the box
                                            // becomes -25. Text that is not a whole number throws
                                            // FormatException before anything is sent.
                                            objOmsReq.DPAllocDeallocRequest(objUser.UserInfo.OMIP, strOMConString, strDPConString, hidUserId.Value.Trim(), hidGroupId.Value.Trim(), "NSE", "PNB", strISINCode, strDPBenificiaryId.Trim(), (Convert.ToInt32(txtQuantity.Text.Trim())) * (-1), 0, hidUserCode.Value.Trim(), 0, 0, intRequestType, "", strTransactionRef, objUser.ManagerVersion);
                                            // The manager's reply is read back by transaction
                                            // reference; the shape used below is fields split on
                                            // '|'.
                                            string strOMSResMsg = objOmsReq.CheckResponse(strTransactionRef, strDPConString);
                                            string[] strOMSResponseParts = strOMSResMsg.Split('|');

                                            LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Release Response from Manager - " + strOMSResMsg, "DP");

                                            // Checks run in order: a first field of "N", a whole
                                            // reply of "E", an empty second field, and a second
                                            // field of "-227" each give a failure message;
                                            // anything else counts as success.
                                            if (strOMSResponseParts[0].Trim() == "N")
                                            {
                                                LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Error occured/No response recieved from Manager for ISIN No - " + strISINCode, "DP");
                                                strScripResultMsg = "Scrip Name : " + strScripName + "          -   Quantity : " + txtQuantity.Text.Trim() + "       -   Message : Confirmation not received from OMS \\n";
                                            }
                                            else if (strOMSResMsg == "E")
                                            {
                                                LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Sql Error occured for ISIN No - " + strISINCode, "DP");
                                                strScripResultMsg = "Scrip Name : " + strScripName + "          -   Quantity : " + txtQuantity.Text.Trim() + "       -   Message : Confirmation not received from OMS \\n";
                                            }
                                            else if (strOMSResponseParts[1].Trim() == "")
                                            {
                                                LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Error occured/No response recieved from Manager for ISIN No - " + strISINCode, "DP");
                                                strScripResultMsg = "Scrip Name : " + strScripName + "          -   Quantity : " + txtQuantity.Text.Trim() + "       -   Message : Confirmation not received from OMS \\n";
                                            }
                                            else if (strOMSResponseParts[1].Trim() == "-227")
                                            {
                                                LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Error occured/No response recieved from Manager for ISIN No - " + strISINCode, "DP");
                                                strScripResultMsg = "Scrip Name : " + strScripName + "          -   Quantity : " + txtQuantity.Text.Trim() + "       -   Message : Not enough Quantity available for Release \\n";
                                            }
                                            else
                                            {
                                                strScripResultMsg = "Scrip Name : " + strScripName + "          -   Quantity : " + txtQuantity.Text.Trim() + "       -   Message : Release Success \\n";
                                                // Only here does a row reach dt, so dt.Rows.Count
                                                // equals the number of confirmed scrips.
                                                dt.Rows.Add(dr1);
                                            }

                                            // Results pile up across rows; the literal \n marks
                                            // between them become line breaks in the alert through
                                            // ScriptText.
                                            strResultMsg += strScripResultMsg;
                                        }

                                        dr1 = null;
                                    }

                                    // With nothing confirmed, the user gets an alert listing each
                                    // failure, hidReturnURL stays empty, and no bank request is
                                    // written.
                                    if (dt.Rows.Count == 0)
                                    {
                                        if (strResultMsg.Trim() != "")
                                        {
                                            this.ClientScript.RegisterClientScriptBlock(this.GetType(), "ReleaseMsg1", "<script language='javascript'>alert('" + ScriptText(strResultMsg) + "');</script>");
                                        }

                                        LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Display Message - " + strResultMsg, "DP");
                                        hidReturnURL.Value = "";
                                        return;
                                    }

                                    // MessageValue 2 and FormQueryString("1") are fixed for this
                                    // branch; the table of confirmed rows is sent as
                                    // HoldReleaseValue.
                                    clsDPSendRequest objDPSendRequest = new clsDPSendRequest();
                                    objDPSendRequest.MessageValue = 2;
                                    objDPSendRequest.DPBankId = "PNB";
                                    objDPSendRequest.ClientId = strClientId.Trim();
                                    objDPSendRequest.BrokerId = strBrokerId.Trim();
                                    objDPSendRequest.DPBenificiaryId = strDPBenificiaryId.Trim();
                                    objDPSendRequest.HoldReleaseValue = dt;
                                    objDPSendRequest.Exchange = "NSE";
                                    // A new reference is taken for the bank request itself, apart
                                    // from the per-scrip references used with the manager.
                                    objDPSendRequest.TransactionReferenceNo = objDPSendRequest.GetDPTransactionRefNo(hidUserId.Value);
                                    // This branch stamps the request with a day-month-year date,
                                    // e.g. 05-Mar-2024, unlike the time-stamped format used in the
                                    // later branches.
                                    objDPSendRequest.DateTime = DateTime.Now.ToString("dd-MMM-yyyy");
                                    objDPSendRequest.ManagerId = objUser.UserInfo.OMIP;
                                    objDPSendRequest.Description = "RELEASE REQUEST";
                                    objDPSendRequest.BatchId = hidBatchId.Value;
                                    // The request is stored before the URL is built, so the bank
                                    // record exists before the browser is sent on.
                                    objDPSendRequest.InsertDPBankRequest("", hidUserId.Value.Trim(), hidGroupId.Value.Trim(), hidUserCode.Value.Trim(), objDPSendRequest);
                                    string strQueryStringValue = objDPSendRequest.FormQueryString("1");
                                    strDPBankURL = strDPBankURL + "?" + strQueryStringValue;

                                    LogWriter.WriteLog("DPHoldingView.aspx", "RELEASE REQUEST", strDPBankURL, "DP");
                                    // The page script is expected to read hidReturnURL after the
                                    // alert; nothing here redirects on the server.
                                    hidReturnURL.Value = strDPBankURL;

                                    this.ClientScript.RegisterClientScriptBlock(this.GetType(), "ReleaseMsg2", "<script language='javascript'>alert('" + ScriptText(strResultMsg) + "');</script>");
                                    return;
                                }
                                else if (strDPBankId == "BOM" || strDPBankId == "SIB" || strDPBankId == "CBI" || strDPBankId == "OBC" || strDPBankId == "HDFC" ||
                                    strDPBankId == "ANDHRA" || strDPBankId == "UBI" || strDPBankId == "BOB" || strDPBankId == "AXISNSDL" || strDPBankId == "AXISCDSL" || strDPBankId == "SHCIL")
                                {
                                    // status[0] starts as "true" so banks that skip the service
                                    // check always proceed; the four ids in the next test replace
                                    // it with the check's result.
                                    String[] status = new string[3];
                                    status[0] = "true";
                                    if (strDPBankId.Trim() == "BOB" || strDPBankId == "AXISNSDL" || strDPBankId == "AXISCDSL" || strDPBankId == "SHCIL")
                                    {
                                        status = CheckNetNetServiceConnection();
                                    }

                                    // When the check fails, status[2] chooses where status[1] is
                                    // shown: "1" puts it in lblErrMsg, anything else raises it as
                                    // a browser alert.
                                    if (status[0] == "true")
                                    {

                                        // intRecordCount numbers the accepted rows and
                                        // intTotalBlockedQty sums their quantities; both go into
                                        // the request header.
                                        int intTotalBlockedQty = 0;
                                        int intRecordCount = 0;
                                        DataTable dt = new DataTable();
                                        dt.Columns.Add("SRNO", typeof(string));
                                        dt.Columns.Add("ISIN", typeof(string));
                                        dt.Columns.Add("Quantity", typeof(string));
                                        dt.Columns.Add("ScripName", typeof(string));
                                        dt.Columns.Add("DuplicateFlag", typeof(string));
                                        dt.Columns.Add("SegmentId", typeof(string));
                                        // The last three columns are filled only on the collateral
                                        // path below; rows from the manager path leave them null.
                                        dt.Columns.Add("nLCP", typeof(decimal));
                                        dt.Columns.Add("nHairCutPer", typeof(decimal));
                                        dt.Columns.Add("nCollateralValue", typeof(decimal));
                                        string strResultMsg = string.Empty;

                                        for (int i = 0; i < gvHoldingView.Rows.Count; i++)
                                        {
                                            string strScripName = string.Empty;
                                            string strISINCode = string.Empty;
                                            Boolean blnChecked = false;
                                            // The quantity defaults to "0", which stays in place
                                            // in release-all mode when cell 4 is empty or not
                                            // positive.
                                            string strQuantity = "0";
                                            // The segment stays 0 unless the bank is one of the
                                            // two ids that read it from the row's ddlSegment.
                                            int intSegmentId = 0;


                                            if (hidProduct.Value.ToUpper() == "IWIN"
                                                || hidProduct.Value.ToUpper() == "NET.NET HT MOBILE"
                                                || hidProduct.Value.ToUpper() == "APIMOBILE"
                                                || (hidProduct.Value.ToUpper() == "WMS" && Utility.DetectMobileDevice()))
                                            {
                                                GridViewRow row = gvHoldingView.Rows[i];
                                                CheckBox chkRelease = new CheckBox();
                                                TextBox txtQuantity = (TextBox)row.FindControl("txtQuantity");
                                                strScripName = ((HtmlGenericControl)row.FindControl("lblScrip")).InnerText.Trim();
                                                strISINCode = ((HtmlGenericControl)row.FindControl("lblISIN")).InnerText.Trim();
                                                // In the template layout, the typed quantity is
                                                // always used, even in release-all mode.
                                                blnChecked = txtQuantity.Text.Trim() != string.Empty;
                                                strQuantity = txtQuantity.Text.Trim();
                                            }
                                            else
                                            {
                                                GridViewRow row = gvHoldingView.Rows[i];
                                                CheckBox chkRelease = (CheckBox)row.Cells[7].FindControl("chkRelease");
                                                TextBox txtQuantity = (TextBox)row.Cells[8].FindControl("txtQuantity");
                                                strScripName = row.Cells[1].Text.Trim();
                                                strISINCode = row.Cells[2].Text.Trim();
                                                blnChecked = chkRelease.Checked;

                                                if (strDPBankId == "AXISNSDL" || strDPBankId == "AXISCDSL")
                                                {
                                                    // Cell 18's segment list must hold an integer value;
                                                    // it feeds the hold lookup, the balance lookup and
                                                    // the request row.
                                                    intSegmentId = Convert.ToInt32(((DropDownList)row.Cells[18].FindControl("ddlSegment")).SelectedValue);
                                                }

                                                // For a single release the typed quantity is used;
                                                // release-all takes the displayed quantity in cell 4
                                                // instead, e.g. 120 there releases 120 whatever was
                                                // typed.
                                                if (!blnReleaseAll)
                                                {
                                                    strQuantity = txtQuantity.Text.Trim();
                                                }
                                                else
                                                {
                                                    // Cell 4 must hold an integer when non-empty, or
                                                    // Convert.ToInt32 throws and the click ends in the
                                                    // catch.
                                                    if (!string.IsNullOrEmpty(row.Cells[4].Text.Trim()) && Convert.ToInt32(row.Cells[4].Text.Trim()) > 0)
                                                    {
                                                        strQuantity = row.Cells[4].Text.Trim();
                                                    }
                                                }
                                            }

                                            // Each selected row makes its own transaction
                                            // reference and a fresh manager request object.
                                            if (blnChecked)
                                            {
                                                string strScripResultMsg = string.Empty;
                                                clsDPSendRequest objSendRequest = new clsDPSendRequest();
                                                int intRequestType = Convert.ToInt32(ConfigManager.DP_DEALLOCATION_MSGCODE);
                                                string strTransactionRef = objSendRequest.GetDPTransactionRefNo(hidUserId.Value);
                                                objOmsReq = new clsDPOMSRequest();

                                                // These two ids skip the manager round trip; they
                                                // check today's held quantity and the account
                                                // balance before accepting a row.
                                                if (strDPBankId.Trim() == "AXISNSDL" || strDPBankId.Trim() == "AXISCDSL")
                                                {
                                                    // A row with no hold record for this ISIN, account
                                                    // and segment adds neither a message nor a row, so
                                                    // it is dropped silently.
                                                    DataTable dtHolding = objOmsReq.GetTodaysHoldQuantity(hidUserId.Value, strDPBankId.Trim(), strISINCode, strDPBenificiaryId, strClientId, intSegmentId);
                                                    if (dtHolding != null && dtHolding.Rows.Count > 0)
                                                    {
                                                        int intAlreadyHoldQty = Convert.ToInt32(dtHolding.Rows[0]["nNetHoldQty"]);
                                                        double dblCollateralValue = Convert.ToDouble(dtHolding.Rows[0]["nCollateralValue"]);
                                                        LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Axis DP : Hold Qty - " + intAlreadyHoldQty + " | lCollateralValue - " + dblCollateralValue, "DP");
                                                        // Releasing more than is held is refused, e.g. 50
                                                        // requested with 40 held gives the
                                                        // not-enough-quantity message.
                                                        if (Convert.ToInt32(strQuantity) > intAlreadyHoldQty)
                                                        {
                                                            strScripResultMsg = "Scrip Name : " + strScripName + " | Quantity : " + strQuantity + " | Message : Not enough Quantity available for Release \\n";
                                                            LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", strScripResultMsg, "DP");
                                                        }
                                                        else
                                                        {
                                                            DataSet dataSet = new DataSet();
                                                            Microsoft.Practices.EnterpriseLibrary.Data.Database database;
                                                            // Funds are read through Enterprise Library from the
                                                            // user's OM database for the current user and group.
                                                            database = DatabaseFactory.CreateDatabase(objUser.UserInfo.OMConString, true);
                                                            dataSet = database.ExecuteDataSet("stp_RMSBasedFundsViewForAll", objUser.UserId, objUser.GroupId);
                                                            // GetBalanceAmount picks the balance for this
                                                            // segment out of the returned data set.
                                                            double dblBalAmount = GetBalanceAmount(intSegmentId, dataSet);
                                                            // The stored collateral value is multiplied by the
                                                            // quantity, so 12.5 with 40 units gives 500. The
                                                            // product, not the per-unit figure, is compared and
                                                            // saved.
                                                            dblCollateralValue = dblCollateralValue * Convert.ToInt32(strQuantity);
                                                            // A release whose total collateral exceeds the
                                                            // balance is refused with a message; equal amounts
                                                            // pass.
                                                            if (dblCollateralValue > dblBalAmount)
                                                            {
                                                                strScripResultMsg = "Scrip Name : " + strScripName + " | Quantity : " + strQuantity + " | Message : Not enough Collateral available for Release \\n";
                                                                LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", strScripResultMsg, "DP");
                                                            }
                                                            else
                                                            {
                                                                // The manager is told about the release before the
                                                                // row is added to dt, with the total collateral
                                                                // value and the segment.
                                                                objOmsReq.SendDPReleaseResponseToManager(objUser.UserId, objUser.GroupId, strTransactionRef, intSegmentId, strDPBankId, dblCollateralValue, strManagerId, objUser.ManagerVersion);

                                                                DataRow dr1 = dt.NewRow();
                                                                // SRNO runs 1, 2, 3 over accepted rows only,
                                                                // skipping refused ones.
                                                                dr1["SRNO"] = intRecordCount + 1;
                                                                dr1["ISIN"] = strISINCode;
                                                                dr1["Quantity"] = strQuantity;
                                                                dr1["ScripName"] = strScripName;
                                                                dr1["DuplicateFlag"] = "N";
                                                                dr1["SegmentId"] = Convert.ToString(intSegmentId);
                                                                dr1["nLCP"] = 0;
                                                                dr1["nHairCutPer"] = 0;
                                                                dr1["nCollateralValue"] = dblCollateralValue;
                                                                dt.Rows.Add(dr1);

                                                                dr1 = null;
                                                                intRecordCount++;
                                                                intTotalBlockedQty += Convert.ToInt32(strQuantity);
                                                            }
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    // Other banks in this branch use the same
                                                    // negated-quantity manager round trip as the
                                                    // single-id branch, now with the bank id passed
                                                    // through.
                                                    objOmsReq.DPAllocDeallocRequest(objUser.UserInfo.OMIP, strOMConString, strDPConString, hidUserId.Value.Trim(), hidGroupId.Value.Trim(), "NSE", strDPBankId, strISINCode, strDPBenificiaryId.Trim(), (Convert.ToInt32(strQuantity)) * (-1), 0, hidUserCode.Value.Trim(), 0, 0, intRequestType, "", strTransactionRef, objUser.ManagerVersion);
                                                    string strOMSResMsg = objOmsReq.CheckResponse(strTransactionRef, strDPConString);
                                                    string[] strOMSResponseParts = strOMSResMsg.Split('|');

                                                    LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Release Response from Manager - " + strOMSResMsg, "DP");

                                                    // Same reply checks, in the same order, as in the
                                                    // single-id branch.
                                                    if (strOMSResponseParts[0].Trim() == "N")
                                                    {
                                                        LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Error occured/No response recieved from Manager for ISIN No - " + strISINCode, "DP");
                                                        strScripResultMsg = "Scrip Name : " + strScripName + " | Quantity : " + strQuantity + " | Message : Confirmation not received from OMS \\n";
                                                    }
                                                    else if (strOMSResMsg == "E")
                                                    {
                                                        LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Sql Error occured for ISIN No - " + strISINCode, "DP");
                                                        strScripResultMsg = "Scrip Name : " + strScripName + " | Quantity : " + strQuantity + " | Message : Confirmation not received from OMS \\n";
                                                    }
                                                    else if (strOMSResponseParts[1].Trim() == string.Empty)
                                                    {
                                                        LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Error occured/No response recieved from Manager for ISIN No - " + strISINCode, "DP");
                                                        strScripResultMsg = "Scrip Name : " + strScripName + " | Quantity : " + strQuantity + " | Message : Confirmation not received from OMS \\n";
                                                    }
                                                    else if (strOMSResponseParts[1].Trim() == "-227")
                                                    {
                                                        LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Error occured/No response recieved from Manager for ISIN No - " + strISINCode, "DP");
                                                        strScripResultMsg = "Scrip Name : " + strScripName + " | Quantity : " + strQuantity + " | Message : Not enough Quantity available for Release \\n";
                                                    }
                                                    else
                                                    {
                                                        // Manager-confirmed rows leave SegmentId and the
                                                        // three collateral columns empty.
                                                        DataRow dr1 = dt.NewRow();
                                                        dr1["SRNO"] = intRecordCount + 1;
                                                        dr1["ISIN"] = strISINCode;
                                                        dr1["Quantity"] = strQuantity;
                                                        dr1["ScripName"] = strScripName;
                                                        dr1["DuplicateFlag"] = "N";
                                                        dt.Rows.Add(dr1);

                                                        dr1 = null;
                                                        intRecordCount++;
                                                        intTotalBlockedQty += Convert.ToInt32(strQuantity);
                                                    }
                                                }

                                                strResultMsg += strScripResultMsg;
                                            }
                                        }

                                        // With nothing accepted, any messages are alerted and the
                                        // method returns before a bank request is recorded.
                                        if (dt.Rows.Count == 0)
                                        {
                                            if (strResultMsg.Trim() != string.Empty)
                                            {
                                                this.ClientScript.RegisterClientScriptBlock(this.GetType(), "ReleaseMsg3", "<script language='javascript'>alert('" + ScriptText(strResultMsg) + "');</script>");
                                            }
                                            return;
                                        }
                                        else
                                        {
                                            if (strResultMsg.Trim() != string.Empty)
                                            {
                                                // When some rows failed and others passed, the alert
                                                // lists the failures and says the rest will go
                                                // ahead.
                                                this.ClientScript.RegisterClientScriptBlock(this.GetType(), "ReleaseMsg4", "<script language='javascript'>alert('" + ScriptText(strResultMsg) + "Rest of the Scrips will be processed');</script>");
                                            }
                                        }

                                        clsDPSendRequest objDPSendRequest = new clsDPSendRequest();
                                        // All banks here use one message version, except SHCIL,
                                        // which gets its own.
                                        objDPSendRequest.MessageVersion = "DPIF0200";
                                        if (strDPBankId == "SHCIL")
                                        {
                                            objDPSendRequest.MessageVersion = "DPISHCIL200";
                                        }
                                        objDPSendRequest.MessageType = "HRRQ";
                                        objDPSendRequest.RelationID = strRelationId;
                                        objDPSendRequest.SystemID = strBrokerId;
                                        objDPSendRequest.Exchange = "NSE";
                                        // Date and time are joined with no separator, e.g.
                                        // 2024030514:05:09.
                                        objDPSendRequest.DateTime = DateTime.Now.ToString("yyyyMMddHH:mm:ss");
                                        objDPSendRequest.RecordCount = intRecordCount;
                                        objDPSendRequest.TotalBlockedQty = intTotalBlockedQty;
                                        objDPSendRequest.DPBenificiaryId = strDPBenificiaryId;
                                        objDPSendRequest.ClientId = strClientId.Trim();
                                        objDPSendRequest.DPBankId = strDPBankId;
                                        objDPSendRequest.BrokerId = strBrokerId.Trim();
                                        objDPSendRequest.DPBenificiaryId = strDPBenificiaryId.Trim();
                                        objDPSendRequest.ManagerId = objUser.UserInfo.OMIP;
                                        objDPSendRequest.Description = "RELEASE REQUEST";
                                        objDPSendRequest.BatchId = hidBatchId.Value;
                                        // The client key comes from GetClientKey and is reused as
                                        // the demat account number.
                                        objDPSendRequest.ClientKey = GetClientKey(strDPBenificiaryId.Trim(), strClientId.Trim());
                                        objDPSendRequest.UserId = hidUserId.Value.Trim();
                                        objDPSendRequest.GroupId = hidGroupId.Value.Trim();
                                        objDPSendRequest.DematAccNo = objDPSendRequest.ClientKey;
                                        // Unlike the per-scrip references, this one is requested
                                        // with an empty string instead of the user id.
                                        objDPSendRequest.TransactionReferenceNo = objDPSendRequest.GetDPTransactionRefNo(string.Empty);
                                        objDPSendRequest.HoldReleaseDetails = dt;
                                        // The request is written before any bank hand-off, so each
                                        // bank processor works from a recorded batch.
                                        objDPSendRequest.InsertDPBankRequest(string.Empty, hidUserId.Value.Trim(), hidGroupId.Value.Trim(), hidUserCode.Value.Trim(), objDPSendRequest, string.Empty);

                                        // Every bank in this branch gets the same /ReleaseHolding
                                        // route appended to its base URL.
                                        var strReleaseRedirectionURL = strDPBankURL + "/ReleaseHolding";

                                        // Each bank id maps to its own processing call; the string
                                        // passed with ProcessBankRequest differs per bank. Only
                                        // two branches return explicitly, and the others reach the
                                        // end of the method anyway.
                                        if (strDPBankId == "BOM")
                                        {
                                            ProcessBOMRequest(strReleaseRedirectionURL, objDPSendRequest);
                                            return;
                                        }
                                        else if (strDPBankId == "CBI")
                                        {
                                            ProcessBankRequest(strReleaseRedirectionURL, "6", objDPSendRequest);
                                            return;
                                        }
                                        else if (strDPBankId == "SIB")
                                        {
                                            ProcessBankRequest(strReleaseRedirectionURL, "5", objDPSendRequest);
                                        }
                                        else if (strDPBankId == "OBC")
                                        {
                                            ProcessBankRequest(strReleaseRedirectionURL, "7", objDPSendRequest);
                                        }
                                        else if (strDPBankId == "HDFC")
                                        {
                                            ProcessBankRequest(strReleaseRedirectionURL, "8", objDPSendRequest);
                                        }
                                        else if (strDPBankId == "ANDHRA")
                                        {
                                            ProcessBankRequest(strReleaseRedirectionURL, "9", objDPSendRequest);
                                        }
                                        else if (strDPBankId == "UBI")
                                        {
                                            ProcessBankRequest(strReleaseRedirectionURL, "10", objDPSendRequest);
                                        }
                                        else if (strDPBankId == "BOB")
                                        {
                                            ProcessBankRequest(strReleaseRedirectionURL, "12", objDPSendRequest);
                                            // The session key cleared at the start of the click is
                                            // set here, after the bank call, from
                                            // strBOBResponseMsgs; the same follows for the next
                                            // three ids.
                                            Session["BOBBankResponseMsgs"] = strBOBResponseMsgs;
                                        }
                                        else if (strDPBankId == "AXISNSDL")
                                        {
                                            ProcessBankRequest(strReleaseRedirectionURL, "13", objDPSendRequest);
                                            Session["BOBBankResponseMsgs"] = strBOBResponseMsgs;
                                        }
                                        else if (strDPBankId == "AXISCDSL")
                                        {
                                            ProcessBankRequest(strReleaseRedirectionURL, "14", objDPSendRequest);
                                            Session["BOBBankResponseMsgs"] = strBOBResponseMsgs;
                                        }
                                        else if (strDPBankId == "SHCIL")
                                        {
                                            ProcessBankRequest(strReleaseRedirectionURL, "15", objDPSendRequest);
                                            Session["BOBBankResponseMsgs"] = strBOBResponseMsgs;
                                        }
                                    }
                                    else if (status[2] == "1")
                                    {
                                        lblErrMsg.Text = status[1];
                                    }
                                    else
                                    {
                                        // The service message is put into the alert as it stands,
                                        // without ScriptText.
                                        this.ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "btnReleaseRequest_Click", "<script>alert('" + status[1] + "');</script>");
                                    }
                                }
                                else if (strDPBankId.Trim() == "ING")
                                {
                                    // This branch also confirms each scrip with the manager, then
                                    // sends one bank call per accepted row, each with its own
                                    // reference.
                                    clsDPSendRequest objDPSendRequest = new clsDPSendRequest();
                                    int intRecordCount = 0;
                                    DataTable dt = new DataTable();
                                    dt.Columns.Add("SRNO", typeof(string));
                                    // TransRefNo keeps each row's manager transaction reference so
                                    // the later per-row calls reuse it.
                                    dt.Columns.Add("TransRefNo", typeof(string));
                                    dt.Columns.Add("ISIN", typeof(string));
                                    dt.Columns.Add("Quantity", typeof(string));
                                    dt.Columns.Add("ScripName", typeof(string));
                                    dt.Columns.Add("DuplicateFlag", typeof(string));
                                    string strResultMsg = string.Empty;

                                    for (int i = 0; i < gvHoldingView.Rows.Count; i++)
                                    {
                                        string strScripName = string.Empty;
                                        string strISINCode = string.Empty;
                                        Boolean blnChecked = false;
                                        CheckBox chkRelease;
                                        TextBox txtQuantity;

                                        if (hidProduct.Value.ToUpper() == "IWIN"
                                            || hidProduct.Value.ToUpper() == "NET.NET HT MOBILE"
                                            || hidProduct.Value.ToUpper() == "APIMOBILE"
                                            || (hidProduct.Value.ToUpper() == "WMS" && Utility.DetectMobileDevice()))
                                        {
                                            GridViewRow row = gvHoldingView.Rows[i];
                                            chkRelease = new CheckBox();
                                            txtQuantity = (TextBox)row.FindControl("txtQuantity");
                                            strScripName = ((HtmlGenericControl)row.FindControl("lblScrip")).InnerText.Trim();
                                            strISINCode = ((HtmlGenericControl)row.FindControl("lblISIN")).InnerText.Trim();
                                            blnChecked = txtQuantity.Text.Trim() != string.Empty;
                                        }
                                        else
                                        {
                                            GridViewRow row = gvHoldingView.Rows[i];
                                            chkRelease = (CheckBox)row.Cells[7].FindControl("chkRelease");
                                            txtQuantity = (TextBox)row.Cells[8].FindControl("txtQuantity");
                                            strScripName = row.Cells[1].Text.Trim();
                                            strISINCode = row.Cells[2].Text.Trim();
                                            blnChecked = chkRelease.Checked;
                                        }

                                        if (blnChecked)
                                        {
                                            clsDPSendRequest objSendRequest = new clsDPSendRequest();
                                            int intRequestType = Convert.ToInt32(ConfigManager.DP_DEALLOCATION_MSGCODE.ToString().Trim());
                                            // The reference made here is both sent to the manager
                                            // and stored in the row, tying the bank call to the
                                            // confirmed release.
                                            string strTransactionRef = objSendRequest.GetDPTransactionRefNo(hidUserId.Value);
                                            objOmsReq = new clsDPOMSRequest();
                                            objOmsReq.DPAllocDeallocRequest(objUser.UserInfo.OMIP, strOMConString, strDPConString, hidUserId.Value.Trim(), hidGroupId.Value.Trim(), "NSE", "ING", strISINCode, strDPBenificiaryId.Trim(), (Convert.ToInt32(txtQuantity.Text.Trim())) * (-1), 0, hidUserCode.Value.Trim(), 0, 0, intRequestType, "", strTransactionRef, objUser.ManagerVersion);
                                            string strOMSResMsg = objOmsReq.CheckResponse(strTransactionRef, strDPConString);
                                            string[] strOMSResponseParts = strOMSResMsg.Split('|');

                                            LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Release Response from Manager - " + strOMSResMsg, "DP");

                                            string strScripResultMsg = string.Empty;
                                            if (strOMSResponseParts[0].Trim() == "N")
                                            {
                                                LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Error occured/No response recieved from Manager for ISIN No - " + strISINCode, "DP");
                                                strScripResultMsg = "Scrip Name : " + strScripName + "          -   Quantity : " + txtQuantity.Text.Trim() + "       -   Message : Confirmation not received from OMS \\n";
                                            }
                                            else if (strOMSResMsg == "E")
                                            {
                                                LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Sql Error occured for ISIN No - " + strISINCode, "DP");
                                                strScripResultMsg = "Scrip Name : " + strScripName + "          -   Quantity : " + txtQuantity.Text.Trim() + "       -   Message : Confirmation not received from OMS \\n";
                                            }
                                            else if (strOMSResponseParts[1].Trim() == "")
                                            {
                                                LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Error occured/No response recieved from Manager for ISIN No - " + strISINCode, "DP");
                                                strScripResultMsg = "Scrip Name : " + strScripName + "          -   Quantity : " + txtQuantity.Text.Trim() + "       -   Message : Confirmation not received from OMS \\n";
                                            }
                                            else if (strOMSResponseParts[1].Trim() == "-227")
                                            {
                                                LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", "Error occured/No response recieved from Manager for ISIN No - " + strISINCode, "DP");
                                                strScripResultMsg = "Scrip Name : " + strScripName + "          -   Quantity : " + txtQuantity.Text.Trim() + "       -   Message : Not enough Quantity available for Release \\n";
                                            }
                                            else
                                            {
                                                // Accepted rows get a "Release Request" line in the
                                                // message, so the alert lists successes as well as
                                                // failures.
                                                strScripResultMsg = "Scrip Name : " + strScripName + "          -   Quantity : " + txtQuantity.Text.Trim() + "       -   Message : Release Request \\n";
                                                DataRow dr1 = dt.NewRow();
                                                dr1["SRNO"] = intRecordCount + 1;
                                                dr1["TransRefNo"] = strTransactionRef;
                                                dr1["ISIN"] = strISINCode;
                                                dr1["Quantity"] = txtQuantity.Text.Trim();
                                                dr1["ScripName"] = strScripName;
                                                dr1["DuplicateFlag"] = "N";
                                                dt.Rows.Add(dr1);

                                                dr1 = null;
                                                intRecordCount++;
                                            }

                                            strResultMsg += strScripResultMsg;
                                        }
                                    }

                                    if (dt.Rows.Count == 0)
                                    {
                                        if (strResultMsg.Trim() != string.Empty)
                                        {
                                            this.ClientScript.RegisterClientScriptBlock(this.GetType(), "ReleaseMsg3", "<script language='javascript'>alert('" + ScriptText(strResultMsg) + "');</script>");
                                        }
                                        return;
                                    }
                                    else
                                    {
                                        if (strResultMsg.Trim() != string.Empty)
                                        {
                                            this.ClientScript.RegisterClientScriptBlock(this.GetType(), "ReleaseMsg4", "<script language='javascript'>alert('" + ScriptText(strResultMsg) + "Rest of the Scrips will be processed');</script>");
                                        }
                                    }

                                    // This branch uses the older message version and does not set
                                    // TotalBlockedQty in the header; it is set per row below.
                                    objDPSendRequest.MessageVersion = "DPIF0100";
                                    objDPSendRequest.MessageType = "HRRQ";
                                    objDPSendRequest.RelationID = strRelationId;
                                    objDPSendRequest.SystemID = strBrokerId;
                                    objDPSendRequest.Exchange = "NSE";
                                    objDPSendRequest.DateTime = DateTime.Now.ToString("yyyyMMddHH:mm:ss");
                                    objDPSendRequest.RecordCount = intRecordCount;
                                    objDPSendRequest.HoldReleaseDetails = dt;
                                    objDPSendRequest.DPBenificiaryId = strDPBenificiaryId;
                                    objDPSendRequest.ClientId = strClientId.Trim();
                                    objDPSendRequest.DPBankId = "ING";
                                    objDPSendRequest.BrokerId = strBrokerId.Trim();
                                    objDPSendRequest.DPBenificiaryId = strDPBenificiaryId.Trim();
                                    objDPSendRequest.ManagerId = objUser.UserInfo.OMIP;
                                    objDPSendRequest.Description = "RELEASE REQUEST";
                                    // ClientKey is first set to the two ids joined, then replaced
                                    // by GetClientKey a few lines down, so the later value is the
                                    // one stored.
                                    objDPSendRequest.ClientKey = strDPBenificiaryId.Trim() + strClientId.Trim();
                                    objDPSendRequest.UserId = hidUserId.Value;
                                    objDPSendRequest.AuthCode = "123";
                                    objDPSendRequest.ClientKey = GetClientKey(strDPBenificiaryId.Trim(), strClientId.Trim());
                                    objDPSendRequest.BatchId = hidBatchId.Value;
                                    // The batch is recorded once for all rows before the per-row
                                    // calls start.
                                    objDPSendRequest.InsertDPBankRequest("", hidUserId.Value.Trim(), hidGroupId.Value.Trim(), hidUserCode.Value.Trim(), objDPSendRequest);

                                    // The same request object is reused, overwriting ISIN,
                                    // quantity and reference before each call. Each
                                    // ProcessINGRequest sees one row's values while the header
                                    // fields stay the same.
                                    foreach (DataRow dr in dt.Rows)
                                    {
                                        objDPSendRequest.ISIN = Convert.ToString(dr["ISIN"]);
                                        objDPSendRequest.TotalBlockedQty = Convert.ToInt32(dr["Quantity"]);
                                        objDPSendRequest.TransactionReferenceNo = Convert.ToString(dr["TransRefNo"]);
                                        ProcessINGRequest(strDPBankURL, objDPSendRequest);
                                    }

                                    // Returns after all rows are sent; a bank id matching no
                                    // branch falls through without any message.
                                    return;
                                }
                            }
                        }
                        else
                        {
                            lblErrMsg.Text = "DP Bank URL not set";
                        }
                    }

                }
                else
                {
                    // The lookup's error text is logged; the user then leaves for the summary page
                    // of this batch when the selected bank is ING, or for the error page
                    // otherwise.
                    LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", strErrorDescription, "DP");
                    if (ddlDPBank.SelectedValue == "ING")
                    {
                        Response.Redirect("DPRespSummary.aspx?BankId=ING&BatchId=" + hidBatchId.Value, false);
                    }
                    else
                    {
                        Response.Redirect("Error.aspx", false);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception in the handler, from parsing, indexing or the calls, ends here with
            // the same choice of redirect as a failed lookup.
            LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseRequest_Click", ex.ToString(), "DP");
            if (ddlDPBank.SelectedValue == "ING")
            {
                Response.Redirect("DPRespSummary.aspx?BankId=ING&BatchId=" + hidBatchId.Value, false);
            }
            else
            {
                Response.Redirect("Error.aspx", false);
            }
        }
    }

    /// <summary>The message as the text of a script string literal; its "\n" marks stay line breaks.</summary>
    private static string ScriptText(string strMessage)
    {
        // Messages use a literal backslash-n as the line break mark. Turning it into a real
        // newline first makes the encoder emit a line break escape instead of escaping the
        // backslash, and the encoder also escapes quotes in scrip names.
        return System.Web.HttpUtility.JavaScriptStringEncode(strMessage.Replace("\\n", "\n"));
    }

    #endregion
}
