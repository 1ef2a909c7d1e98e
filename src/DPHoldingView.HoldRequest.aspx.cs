/*
 * Handles the hold-request buttons on the holdings grid. It collects the scrips the user picked,
 * builds a hold request in the format of the selected DP bank, and sends it on. When the page is
 * flagged as vendor-mapped, the picked rows go straight to FetchHoldingsfromNodeAPI. Otherwise the
 * handler validates the input, reads the bank's URL, broker and relation IDs from the database,
 * and branches on the bank ID. Depending on the branch, it either redirects the browser to the
 * bank or calls a per-bank Process method. Every branch reads rows the same way: mobile-style
 * products find controls by ID, and all other products read fixed cell positions. Every branch
 * records the request through InsertDPBankRequest before the bank is contacted.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using FT;
using FT.GenericBL;
using GenericDBManipulation;

public partial class DPGateway_DPHoldingView : FT.DP.BasePage
{
    /// <summary>
    /// Shared click handler: it tells "Hold all" apart from a plain hold by the sender's control
    /// ID, so it must stay wired to both buttons. The outer try/catch turns any failure into a
    /// logged error and a redirect. Failures include a cast to a missing control, a non-numeric
    /// quantity, an empty DP detail table and a malformed beneficiary value.
    /// </summary>
    protected void btnHoldRequest_Click(object sender, System.EventArgs e)
    {
        try
        {
            // Exact, case-sensitive string comparison. Only the literal "true" takes the vendor
            // path; any other value, including "True", falls through to the bank-specific path.
            if (hidIsDPVendorMapped.Value == "true")
            {
                // Each entry is an anonymous object with ISIN, Scripcode and quantity. The
                // quantity stays as trimmed text and is not parsed, so no numeric check happens on
                // this path.
                var lstSelectedScrips = new List<object>();
                for (int rowIndex = 0; rowIndex < gvHoldingView.Rows.Count; rowIndex++)
                {
                    CheckBox chkHold;
                    TextBox txtQuantity;
                    string strScripName = string.Empty;
                    string strIsin = string.Empty;
                    bool blnChecked = false;

                    // Mobile-style layouts (the three product names, or "WMS" when
                    // DetectMobileDevice returns true) have no hold checkbox column. They are read
                    // by control ID, and all other products by fixed cell index. This same test is
                    // repeated in every branch below, so a new mobile product must be added to
                    // each copy.
                    if (hidProduct.Value.ToUpper() == "IWIN"
                        || hidProduct.Value.ToUpper() == "NET.NET HT MOBILE"
                        || hidProduct.Value.ToUpper() == "APIMOBILE"
                        || (hidProduct.Value.ToUpper() == "WMS" && Utility.DetectMobileDevice(true)))
                    {
                        var gridViewRow = gvHoldingView.Rows[rowIndex];
                        // The new CheckBox only fills the variable and is never read. Selection on
                        // mobile layouts comes from the quantity box instead.
                        chkHold = new CheckBox();
                        txtQuantity = (TextBox)gridViewRow.FindControl("txtQuantity");
                        strScripName = ((HtmlGenericControl)gridViewRow.FindControl("lblScrip")).InnerText.Trim();
                        strIsin = ((HtmlGenericControl)gridViewRow.FindControl("lblISIN")).InnerText.Trim();
                        // Any non-empty quantity text counts as a selection, so "0" or a
                        // non-numeric entry still selects the row.
                        blnChecked = txtQuantity.Text.Trim() != string.Empty;
                    }
                    else
                    {
                        var gridViewRow = gvHoldingView.Rows[rowIndex];
                        // Cell indices 6 and 8 (checkbox and quantity) and 1 and 2 (scrip name and
                        // ISIN) depend on the grid's column order. Moving a column makes the cast
                        // or FindControl return the wrong control or null.
                        chkHold = (CheckBox)gridViewRow.Cells[6].FindControl("chkHold");
                        txtQuantity = (TextBox)gridViewRow.Cells[8].FindControl("txtQuantity");
                        strScripName = gridViewRow.Cells[1].Text.Trim();
                        strIsin = gridViewRow.Cells[2].Text.Trim();
                        blnChecked = chkHold.Checked;
                    }

                    if (blnChecked)
                    {
                        var hold = new { ISIN = strIsin, Scripcode = strScripName, quantity = txtQuantity.Text.Trim() };
                        lstSelectedScrips.Add(hold);
                    }
                }
                // The whole selection is passed in one call with the literal 2. If no row was
                // selected, the list is passed empty.
                FetchHoldingsfromNodeAPI(2, lstSelectedScrips);
            }
            else
            {
                // Records the grid's current page index in session before any validation or bank
                // call.
                Session["PageIndex"] = gvHoldingView.PageIndex;
                // Both session entries are cleared up front. A request that stops early, or that
                // goes to a bank not filling them, then leaves no values from an earlier hold in
                // session.
                Session["BOBBankResponseMsgs"] = null;
                string strErrMsg = string.Empty;
                Session["DPAXISHoldScrips"] = null;
                bool blnholdall = false;
                // The same handler serves the hold-all button. The flag changes validation and, in
                // the desktop layout of the multi-bank branch, makes the quantity come from the
                // grid instead of the text box.
                if (((Button)sender).ID == "btnHoldAllRequest")
                {
                    blnholdall = true;
                }
                // CheckValidationsForHold fills strErrMsg through its out parameter. On failure
                // only the message label is set and nothing is sent.
                if (!(CheckValidationsForHold(out strErrMsg, blnholdall)))
                {
                    lblDPErrMsg.Text = strErrMsg;
                }
                else
                {
                    // The selected bank value is embedded in the stored-procedure call text with
                    // every single quote doubled. For example, a value O'X becomes 'O''X' inside
                    // the command.
                    string strDPQuery = "Exec stp_GetDPDetails '" + ddlDPBank.SelectedValue.Trim().Replace("'", "''") + "'";
                    int retValue = 0;
                    string errorMsg = "";
                    // The page-level dataFetcher is replaced with a new instance on the DP gateway
                    // connection string. The connection is closed right after the single read,
                    // before any of the table's values are used.
                    dataFetcher = new DataFetcher(GenericConfigManager.DPGATEWAY_CONN_STRING);
                    DataTable dtDPDetail = dataFetcher.ExecuteTable(strDPQuery, ref retValue, ref errorMsg, 0);
                    dataFetcher.CloseConnection();
                    // objUser is loaded lazily from the session manager. Every branch below reads
                    // objUser.UserInfo.OMIP, so this has to run before any request object is
                    // built.
                    if (objUser == null)
                    {
                        objUser = SessionManager.GetLoggedinUser;
                    }
                    // The batch ID is generated before retValue is checked. The error path below
                    // can then put it into the summary redirect even when the DP detail query
                    // failed.
                    hidBatchId.Value = GenericMethods.GenerateBatchId(hidUserId.Value.Trim());
                    // A retValue of 0 means the query succeeded. Any other value goes to the
                    // logging and redirect branch at the bottom.
                    if (retValue == 0)
                    {
                        // A null table ends the handler with no message shown. A table with no
                        // rows makes Rows[0] throw, which is handled by the catch block.
                        if (dtDPDetail != null)
                        {
                            // Only the first row of the DP detail result is used. The URL, broker
                            // ID, bank ID and relation ID read here drive every later branch.
                            string strHoldAddress = Convert.ToString(dtDPDetail.Rows[0]["sDPHoldURL"]);
                            string BrokerId = Convert.ToString(dtDPDetail.Rows[0]["sBrokerId"]);
                            string sDPBankId = Convert.ToString(dtDPDetail.Rows[0]["sDPBankId"]);
                            string RelationID = Convert.ToString(dtDPDetail.Rows[0]["sRelationId"]);
                            dtDPDetail.Dispose();
                            if (strHoldAddress.Trim() != "")
                            {
                                // With an empty beneficiary list nothing is sent and no message is
                                // shown.
                                if (ddlClientBeneficiaryId.Items.Count > 0)
                                {
                                    // The selected value is expected as "beneficiary#client". For
                                    // example, "X1#C9" gives beneficiary "X1" and client "C9". A
                                    // value without '#' makes index 1 throw into the catch block.
                                    string[] DPClientDetails = ddlClientBeneficiaryId.SelectedValue.Split('#');
                                    string strClientId = DPClientDetails[1];
                                    string strDPBeneficiaryId = DPClientDetails[0];
                                    string strSessionUserId = hidUserId.Value;

                                    // The multi-DP URL replaces the standard one only if three
                                    // things hold: the config option is exactly "ON", the
                                    // beneficiary ID starts with "IN", and the result set has an
                                    // sMultiDPHoldURL column. If any one is false, the sDPHoldURL
                                    // value is kept.
                                    if (PGConfigManager.DP_MULTIDP_URL_OPTION != null
                                    && PGConfigManager.DP_MULTIDP_URL_OPTION == "ON"
                                    && strDPBeneficiaryId.StartsWith("IN") && dtDPDetail.Columns.Contains("sMultiDPHoldURL"))
                                    {
                                        strHoldAddress = Convert.ToString(dtDPDetail.Rows[0]["sMultiDPHoldURL"]);
                                    }
                                    LogWriter.WriteLog("DPHoldingView.aspx", "DP Bank details: Bank: " + sDPBankId + " User Id: " + strSessionUserId + " DPId: " + strDPBeneficiaryId + " ", "DP");

                                    //PNB
                                    if (sDPBankId == "PNB")
                                    {
                                        // The three columns are filled by position in the loop
                                        // below (0 ISIN, 1 quantity, 2 scrip name). Their order
                                        // must match those index writes.
                                        DataTable dtPNBHoldScrips = new DataTable();
                                        dtPNBHoldScrips.Columns.Add("ISIN", typeof(string));
                                        dtPNBHoldScrips.Columns.Add("Quantity", typeof(string));
                                        dtPNBHoldScrips.Columns.Add("ScripName", typeof(string));
                                        for (int i = 0; i < gvHoldingView.Rows.Count; i++)
                                        {
                                            CheckBox chkHold;
                                            TextBox txtQuantity;
                                            string strScripName = string.Empty;
                                            string strIsin = string.Empty;
                                            bool blnChecked = false;

                                            if (hidProduct.Value.ToUpper() == "IWIN"
                                                || hidProduct.Value.ToUpper() == "NET.NET HT MOBILE"
                                                || hidProduct.Value.ToUpper() == "APIMOBILE"
                                                || (hidProduct.Value.ToUpper() == "WMS" && Utility.DetectMobileDevice(true)))
                                            {
                                                var gridViewRow = gvHoldingView.Rows[i];
                                                chkHold = new CheckBox();
                                                txtQuantity = (TextBox)gridViewRow.FindControl("txtQuantity");
                                                strScripName = ((HtmlGenericControl)gridViewRow.FindControl("lblScrip")).InnerText.Trim();
                                                strIsin = ((HtmlGenericControl)gridViewRow.FindControl("lblISIN")).InnerText.Trim();
                                                blnChecked = txtQuantity.Text.Trim() != string.Empty;
                                            }
                                            else
                                            {
                                                var gridViewRow = gvHoldingView.Rows[i];
                                                chkHold = (CheckBox)gridViewRow.Cells[6].FindControl("chkHold");
                                                txtQuantity = (TextBox)gridViewRow.Cells[8].FindControl("txtQuantity");
                                                strScripName = gridViewRow.Cells[1].Text.Trim();
                                                strIsin = gridViewRow.Cells[2].Text.Trim();
                                                blnChecked = chkHold.Checked;
                                            }

                                            if (blnChecked)
                                            {
                                                DataRow dr = dtPNBHoldScrips.NewRow();
                                                dr[0] = strIsin.ToString().Trim();
                                                dr[1] = txtQuantity.Text.Trim();
                                                dr[2] = strScripName;
                                                dtPNBHoldScrips.Rows.Add(dr);
                                            }
                                        }

                                        // This branch does not call the bank directly. It records
                                        // the request, appends the request's query string to the
                                        // hold URL and redirects the browser there.
                                        clsDPSendRequest objDPSendRequest = new clsDPSendRequest();
                                        objDPSendRequest.MessageValue = 1;
                                        objDPSendRequest.DPBankId = sDPBankId;
                                        objDPSendRequest.ClientId = strClientId.Trim();
                                        objDPSendRequest.BrokerId = BrokerId.Trim();
                                        objDPSendRequest.DPBenificiaryId = strDPBeneficiaryId.Trim();
                                        objDPSendRequest.HoldReleaseValue = dtPNBHoldScrips;
                                        objDPSendRequest.Exchange = "NSE";
                                        // The transaction reference is generated from the current
                                        // user ID, one per request.
                                        objDPSendRequest.TransactionReferenceNo = objDPSendRequest.GetDPTransactionRefNo(hidUserId.Value);
                                        // Formatted as a two-digit day, an abbreviated month name
                                        // and a four-digit year, separated by hyphens.
                                        objDPSendRequest.DateTime = System.DateTime.Now.ToString("dd-MMM-yyyy");
                                        objDPSendRequest.ManagerId = objUser.UserInfo.OMIP;
                                        objDPSendRequest.Description = "HOLD REQUEST";
                                        objDPSendRequest.BatchId = hidBatchId.Value;
                                        // The request is recorded before the redirect URL is
                                        // built. A failure in FormQueryString therefore still
                                        // leaves the record in place.
                                        objDPSendRequest.InsertDPBankRequest(string.Empty, hidUserId.Value.Trim(), hidGroupId.Value.Trim(), hidUserCode.Value.Trim(), objDPSendRequest,"");
                                        string strPNBQry = objDPSendRequest.FormQueryString("1", "");
                                        // The query string is added after a literal "?". The hold
                                        // URL from the database is expected to carry no query
                                        // string of its own.
                                        strHoldAddress = strHoldAddress + "?" + strPNBQry;
                                        LogWriter.WriteLog("DPHoldingView.aspx", "HOLD REQUEST", strHoldAddress, "DP");
                                        // Passing false lets the page lifecycle continue after the
                                        // redirect header is set, instead of ending the response
                                        // here.
                                        Response.Redirect(strHoldAddress, false);
                                    }
                                    else if (sDPBankId == "BOM" || sDPBankId == "SIB" || sDPBankId == "CBI" || sDPBankId == "OBC" || sDPBankId == "HDFC" || sDPBankId == "ANDHRA" || sDPBankId == "UBI" || sDPBankId.Trim() == "BOB" || sDPBankId == "AXISNSDL" || sDPBankId.Trim() == "AXISCDSL" || sDPBankId == "SHCIL")
                                    {
                                        // For banks that skip the service check, only status[0] is
                                        // set. The else branch further down reads status[1] and
                                        // status[2], which only CheckNetNetServiceConnection
                                        // fills. It is reachable only when that method returned a
                                        // status other than "true".
                                        string[] status = new string[3];
                                        status[0] = "true";

                                        if (sDPBankId == "BOB" || sDPBankId == "AXISNSDL" || sDPBankId == "AXISCDSL")
                                        {
                                            status = CheckNetNetServiceConnection();
                                        }
                                        if (status[0] == "true")
                                        {
                                            int iRecordCount = 0;
                                            int iHoldQty = 0;

                                            DataTable dtBOMHoldScrips = new DataTable();
                                            dtBOMHoldScrips.Columns.Add("SRNO", typeof(string));
                                            dtBOMHoldScrips.Columns.Add("ISIN", typeof(string));
                                            dtBOMHoldScrips.Columns.Add("Quantity", typeof(string));
                                            dtBOMHoldScrips.Columns.Add("ScripName", typeof(string));
                                            dtBOMHoldScrips.Columns.Add("AllowPart", typeof(string));
                                            dtBOMHoldScrips.Columns.Add("DuplicateFlag", typeof(string));
                                            dtBOMHoldScrips.Columns.Add("SegmentId", typeof(string));
                                            // The three decimal columns are never written in the
                                            // loop below. The table leaves this method with them
                                            // unset.
                                            dtBOMHoldScrips.Columns.Add("nLCP", typeof(decimal));
                                            dtBOMHoldScrips.Columns.Add("nHairCutPer", typeof(decimal));
                                            dtBOMHoldScrips.Columns.Add("nCollateralValue", typeof(decimal));
                                            for (int i = 0; i < gvHoldingView.Rows.Count; i++)
                                            {
                                                string strScripName = string.Empty;
                                                string strIsin = string.Empty;
                                                bool blnChecked = false;
                                                // The quantity defaults to "0" and the segment to
                                                // "0". A hold-all row whose grid quantity is empty
                                                // or not positive is sent with quantity "0", and a
                                                // bank without a segment dropdown sends segment "0".
                                                string strHoldQuantity = "0";
                                                string strSegmentId = "0";

                                                if (hidProduct.Value.ToUpper() == "IWIN"
                                                    || hidProduct.Value.ToUpper() == "NET.NET HT MOBILE"
                                                    || hidProduct.Value.ToUpper() == "APIMOBILE"
                                                    || (hidProduct.Value.ToUpper() == "WMS" && Utility.DetectMobileDevice(true)))
                                                {
                                                    var gridViewRow = gvHoldingView.Rows[i];
                                                    var chkHold = new CheckBox();
                                                    var txtQuantity = (TextBox)gridViewRow.FindControl("txtQuantity");
                                                    // Only the two AXIS bank IDs read the per-row
                                                    // segment dropdown. For every other bank the
                                                    // dropdown is never looked up.
                                                    if (sDPBankId == "AXISNSDL" || sDPBankId.Trim() == "AXISCDSL")
                                                    {
                                                        var ddlSegment = (DropDownList)gridViewRow.FindControl("ddlSegment");
                                                        strSegmentId = ddlSegment.SelectedValue;
                                                    }
                                                    strScripName = ((HtmlGenericControl)gridViewRow.FindControl("lblScrip")).InnerText.Trim();
                                                    strIsin = ((HtmlGenericControl)gridViewRow.FindControl("lblISIN")).InnerText.Trim();
                                                    blnChecked = txtQuantity.Text.Trim() != string.Empty;
                                                    strHoldQuantity = txtQuantity.Text.Trim();
                                                }
                                                else
                                                {
                                                    var gridViewRow = gvHoldingView.Rows[i];
                                                    var chkHold = (CheckBox)gridViewRow.Cells[6].FindControl("chkHold");
                                                    var txtQuantity = (TextBox)gridViewRow.Cells[8].FindControl("txtQuantity");
                                                    if (sDPBankId == "AXISNSDL" || sDPBankId.Trim() == "AXISCDSL")
                                                    {
                                                        // In the desktop layout the segment dropdown sits in
                                                        // cell 18. It is found by position, like the other
                                                        // desktop cells.
                                                        var ddlSegment = (DropDownList)gridViewRow.Cells[18].FindControl("ddlSegment");
                                                        strSegmentId = ddlSegment.SelectedValue;
                                                    }
                                                    strScripName = gridViewRow.Cells[1].Text.Trim();
                                                    strIsin = gridViewRow.Cells[2].Text.Trim();
                                                    blnChecked = chkHold.Checked;
                                                    // Plain hold uses the typed quantity. Hold-all
                                                    // ignores the text box and uses the value in cell 5
                                                    // when it parses to a positive integer. For example,
                                                    // a cell showing 25 sends "25" and a cell showing 0
                                                    // leaves "0".
                                                    if (!blnholdall)
                                                    {
                                                        strHoldQuantity = txtQuantity.Text.Trim();
                                                    }
                                                    else
                                                    {
                                                        // Convert.ToInt32 throws on text that is not an
                                                        // integer. Such a cell aborts the whole request
                                                        // through the catch block, not just this row.
                                                        if (!string.IsNullOrEmpty(gridViewRow.Cells[5].Text.Trim()) && Convert.ToInt32(gridViewRow.Cells[5].Text.Trim()) > 0)
                                                            strHoldQuantity = gridViewRow.Cells[5].Text.Trim();
                                                    }
                                                }

                                                if (blnChecked)
                                                {
                                                    DataRow dr = dtBOMHoldScrips.NewRow();
                                                    // Serial numbers are 1-based and count only checked
                                                    // rows. Three checked rows among ten get SRNO 1, 2
                                                    // and 3, and RecordCount becomes 3.
                                                    dr["SRNO"] = (iRecordCount + 1);
                                                    dr["ISIN"] = strIsin;
                                                    dr["Quantity"] = strHoldQuantity;
                                                    dr["ScripName"] = strScripName;
                                                    dr["AllowPart"] = "N";
                                                    dr["DuplicateFlag"] = "N";
                                                    dr["SegmentId"] = strSegmentId;
                                                    dtBOMHoldScrips.Rows.Add(dr);
                                                    iRecordCount++;
                                                    // Adds up the quantities already written to the row.
                                                    // Rows of 10 and 15 give a TotalBlockedQty of 25. A
                                                    // checked row with empty or non-numeric quantity
                                                    // text throws here.
                                                    iHoldQty = iHoldQty + Convert.ToInt32(dr["Quantity"]);
                                                }
                                            }

                                            clsDPSendRequest objDPSendRequest = new clsDPSendRequest();
                                            // Every bank in this group uses the same message
                                            // version except "SHCIL", which gets its own version
                                            // below.
                                            objDPSendRequest.MessageVersion = "DPIF0200";
                                            if (sDPBankId == "SHCIL")
                                            {
                                                objDPSendRequest.MessageVersion = "DPISHCIL200";
                                            }

                                            objDPSendRequest.MessageType = "HARQ";
                                            objDPSendRequest.RelationID = RelationID;
                                            objDPSendRequest.SystemID = BrokerId;
                                            objDPSendRequest.Exchange = "NSE";
                                            // Date digits run straight into the hour, then minutes
                                            // and seconds are separated by colons. The exact
                                            // pattern must be kept for the receiving side.
                                            objDPSendRequest.DateTime = System.DateTime.Now.ToString("yyyyMMddHH:mm:ss");
                                            objDPSendRequest.RecordCount = iRecordCount;
                                            objDPSendRequest.TotalBlockedQty = iHoldQty;
                                            // A later trimmed assignment to the same property
                                            // overrides this untrimmed value.
                                            objDPSendRequest.DPBenificiaryId = strDPBeneficiaryId;
                                            objDPSendRequest.ClientId = strClientId.Trim();
                                            objDPSendRequest.ClientKey = GetClientKey(strDPBeneficiaryId.Trim(), strClientId.Trim());
                                            objDPSendRequest.DPBankId = sDPBankId;
                                            objDPSendRequest.BrokerId = BrokerId.Trim();
                                            objDPSendRequest.DPBenificiaryId = strDPBeneficiaryId.Trim();
                                            objDPSendRequest.ManagerId = objUser.UserInfo.OMIP;
                                            objDPSendRequest.Description = "HOLD REQUEST";
                                            objDPSendRequest.BatchId = hidBatchId.Value;
                                            objDPSendRequest.UserId = hidUserId.Value;
                                            objDPSendRequest.GroupId = hidGroupId.Value.Trim();
                                            // The demat account number is the same key
                                            // GetClientKey produced, not a separately fetched
                                            // value.
                                            objDPSendRequest.DematAccNo = objDPSendRequest.ClientKey;
                                            // One reference number covers the whole batch here,
                                            // generated with an empty argument. The ING branch
                                            // instead generates one per row.
                                            objDPSendRequest.TransactionReferenceNo = objDPSendRequest.GetDPTransactionRefNo("");
                                            objDPSendRequest.HoldReleaseDetails = dtBOMHoldScrips;
                                            if (sDPBankId == "AXISNSDL" || sDPBankId == "AXISCDSL")
                                            {
                                                // The entry is nulled first and then replaced with
                                                // the result of the AXIS lookup on the hold details
                                                // and the PMS connection string. If that lookup
                                                // throws, the entry stays null.
                                                Session["DPAXISHoldScrips"] = null;
                                                Session["DPAXISHoldScrips"] = GetLCPAndHairCutPerFromScripISINForAXIS(objDPSendRequest.HoldReleaseDetails, GenericConfigManager.PMS_ODIN_CONN_STRING);
                                            }
                                            // The request is recorded before any bank call below.
                                            // If ProcessBankRequest fails, the stored request
                                            // already exists.
                                            objDPSendRequest.InsertDPBankRequest(string.Empty, hidUserId.Value.Trim(), hidGroupId.Value.Trim(), hidUserCode.Value.Trim(), objDPSendRequest,"");

                                            // Every bank here posts to the hold URL plus
                                            // "/AddHolding". "BOM" has its own processing method;
                                            // the rest share ProcessBankRequest, told apart by the
                                            // fixed code string in each call.
                                            if (sDPBankId == "BOM")
                                            {
                                                ProcessBOMRequest(strHoldAddress + "/AddHolding", objDPSendRequest);
                                            }
                                            else if (sDPBankId == "CBI")
                                            {
                                                ProcessBankRequest(strHoldAddress + "/AddHolding", "6", objDPSendRequest);
                                            }
                                            else if (sDPBankId == "SIB")
                                            {
                                                ProcessBankRequest(strHoldAddress + "/AddHolding", "5", objDPSendRequest);
                                            }
                                            else if (sDPBankId == "OBC")
                                            {
                                                ProcessBankRequest(strHoldAddress + "/AddHolding", "7", objDPSendRequest);
                                            }
                                            else if (sDPBankId == "HDFC")
                                            {
                                                ProcessBankRequest(strHoldAddress + "/AddHolding", "8", objDPSendRequest);
                                            }
                                            else if (sDPBankId == "ANDHRA")
                                            {
                                                ProcessBankRequest(strHoldAddress + "/AddHolding", "9", objDPSendRequest);
                                            }
                                            else if (sDPBankId == "UBI")
                                            {
                                                ProcessBankRequest(strHoldAddress + "/AddHolding", "10", objDPSendRequest);
                                            }
                                            else if (sDPBankId == "BOB")
                                            {
                                                ProcessBankRequest(strHoldAddress + "/AddHolding", "12", objDPSendRequest);
                                                // strBOBResponseMsgs is read after
                                                // ProcessBankRequest returns and copied to session,
                                                // so whatever it holds at that point survives into
                                                // later requests.
                                                Session["BOBBankResponseMsgs"] = strBOBResponseMsgs;
                                            }
                                            else if (sDPBankId == "AXISNSDL" || sDPBankId == "AXISCDSL" || sDPBankId == "SHCIL")
                                            {
                                                // The outer condition limits this branch to the
                                                // three IDs tested below, so sGroupCode always gets
                                                // one of the three codes before the call.
                                                string sGroupCode = string.Empty;
                                                if (sDPBankId == "AXISNSDL")
                                                {
                                                    sGroupCode = "13";
                                                }
                                                else if (sDPBankId == "AXISCDSL")
                                                {
                                                    sGroupCode = "14";
                                                }
                                                else if (sDPBankId == "SHCIL")
                                                {
                                                    sGroupCode = "15";
                                                }
                                                ProcessBankRequest(strHoldAddress + "/AddHolding", sGroupCode, objDPSendRequest);
                                                Session["BOBBankResponseMsgs"] = strBOBResponseMsgs;
                                            }
                                        }
                                        else
                                        {
                                            // When status[2] is "1" the message goes to the page
                                            // label. Otherwise status[1] is embedded inside single
                                            // quotes in a JavaScript alert block.
                                            if (status[2] == "1")
                                            {
                                                lblErrMsg.Text = status[1];
                                            }
                                            else
                                            {
                                                ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "btnHoldRequest_Click", "<script>alert('" + status[1] + "');</script>");
                                            }
                                        }
                                    }
                                    //FED
                                    else if (sDPBankId == "FED")
                                    {
                                        // Unlike the other branches, the scrip name here has the
                                        // HTML entity &nbsp; removed. Grid cells can carry that
                                        // text instead of an empty value.
                                        DataTable dtFedBankHoldScrips = new DataTable();
                                        dtFedBankHoldScrips.Columns.Add("ISIN", typeof(string));
                                        dtFedBankHoldScrips.Columns.Add("Quantity", typeof(string));
                                        dtFedBankHoldScrips.Columns.Add("ScripName", typeof(string));
                                        for (int i = 0; i < gvHoldingView.Rows.Count; i++)
                                        {
                                            CheckBox chkHold;
                                            TextBox txtQuantity;
                                            string strScripName = string.Empty;
                                            string strIsin = string.Empty;
                                            bool blnChecked = false;

                                            if (hidProduct.Value.ToUpper() == "IWIN"
                                                || hidProduct.Value.ToUpper() == "NET.NET HT MOBILE"
                                                || hidProduct.Value.ToUpper() == "APIMOBILE"
                                                || (hidProduct.Value.ToUpper() == "WMS" && Utility.DetectMobileDevice(true)))
                                            {
                                                var gridViewRow = gvHoldingView.Rows[i];
                                                chkHold = new CheckBox();
                                                txtQuantity = (TextBox)gridViewRow.FindControl("txtQuantity");
                                                strScripName = ((HtmlGenericControl)gridViewRow.FindControl("lblScrip")).InnerText.Trim();
                                                strIsin = ((HtmlGenericControl)gridViewRow.FindControl("lblISIN")).InnerText.Trim();
                                                blnChecked = txtQuantity.Text.Trim() != string.Empty;
                                            }
                                            else
                                            {
                                                var gridViewRow = gvHoldingView.Rows[i];
                                                chkHold = (CheckBox)gridViewRow.Cells[6].FindControl("chkHold");
                                                txtQuantity = (TextBox)gridViewRow.Cells[8].FindControl("txtQuantity");
                                                strScripName = gridViewRow.Cells[1].Text.Trim();
                                                strIsin = gridViewRow.Cells[2].Text.Trim();
                                                blnChecked = chkHold.Checked;
                                            }

                                            if (blnChecked)
                                            {
                                                DataRow dr = dtFedBankHoldScrips.NewRow();
                                                dr["ISIN"] = strIsin;
                                                dr["Quantity"] = txtQuantity.Text.Trim();
                                                dr["ScripName"] = strScripName.Replace("&nbsp;", "").Trim();
                                                dtFedBankHoldScrips.Rows.Add(dr);
                                            }
                                        }

                                        clsDPSendRequest objFedBankHoldRequest = new clsDPSendRequest();
                                        // The name comes from the session's logged-in user, not
                                        // from objUser. A trimmed length of 40 or more guarantees
                                        // the untrimmed string is also at least 40 long, so the
                                        // 40-character Substring cannot go out of range. A
                                        // 45-character name keeps its first 40 characters.
                                        string FullName = FT.SessionManager.GetLoggedinUser.UserName;
                                        if (FullName.Trim().Length >= 40)
                                        {
                                            FullName = FullName.Substring(0, 40);
                                        }
                                        objFedBankHoldRequest.MessageValue = 1;
                                        objFedBankHoldRequest.DPBankId = "FED";
                                        objFedBankHoldRequest.Exchange = "NSE";
                                        objFedBankHoldRequest.HoldReleaseValue = dtFedBankHoldScrips;
                                        // One SMID is fetched for the user and bank and also used
                                        // as the transaction reference. Every per-row send below
                                        // shares it.
                                        objFedBankHoldRequest.SMID = objFedBankHoldRequest.GetDPSMID(hidUserId.Value, sDPBankId);
                                        objFedBankHoldRequest.TransactionReferenceNo = objFedBankHoldRequest.SMID;
                                        objFedBankHoldRequest.BrokerId = BrokerId.Trim();
                                        objFedBankHoldRequest.MessageType = "BITB203A";
                                        objFedBankHoldRequest.DateTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                                        objFedBankHoldRequest.DPBenificiaryId = strDPBeneficiaryId.Trim();
                                        objFedBankHoldRequest.UserId = strSessionUserId.Trim();
                                        objFedBankHoldRequest.ClientId = strClientId.Trim();
                                        objFedBankHoldRequest.ClientName = FullName.Trim();
                                        // ISIN starts empty and is overwritten per row in the loop
                                        // below.
                                        objFedBankHoldRequest.ISIN = String.Empty;
                                        objFedBankHoldRequest.strActionId = "BRKTESTBLOCK00001   ";
                                        objFedBankHoldRequest.strHoldActionType = "P";
                                        objFedBankHoldRequest.strDate = System.DateTime.Now.ToString("yyyyMMdd");
                                        // The later assignment sets Description to "HOLD REQUEST"
                                        // before the insert, so this empty value is never stored.
                                        objFedBankHoldRequest.Description = String.Empty;
                                        objFedBankHoldRequest.strProcessCode = FormFiller(9);
                                        objFedBankHoldRequest.ManagerId = objUser.UserInfo.OMIP;
                                        objFedBankHoldRequest.Description = "HOLD REQUEST";
                                        // One record is written for the whole selection, before
                                        // any per-row send.
                                        objFedBankHoldRequest.InsertDPBankRequest(string.Empty, hidUserId.Value.Trim(), hidGroupId.Value.Trim(), hidUserCode.Value.Trim(), objFedBankHoldRequest,"");
                                        LogWriter.WriteLog("DPHoldingView.aspx", "HOLDINGS VIEW REQUEST", strHoldAddress, "DP");
                                        // The same request object is reused and changed for each
                                        // row, so each ProcessFedBankRequest call sees only that
                                        // row's ISIN and quantity. If a quantity fails to convert,
                                        // the loop stops and rows already sent are not rolled
                                        // back.
                                        foreach (DataRow drhold in dtFedBankHoldScrips.Rows)
                                        {
                                            objFedBankHoldRequest.TotalBlockedQty = Convert.ToInt32(drhold["Quantity"]);
                                            objFedBankHoldRequest.ISIN = Convert.ToString(drhold["ISIN"]);
                                            ProcessFedBankRequest(strHoldAddress, objFedBankHoldRequest);
                                        }
                                    }
                                    //ING
                                    else if (sDPBankId.Trim() == "ING")
                                    {
                                        // Created before the loop because the loop calls its
                                        // GetDPTransactionRefNo once per checked row.
                                        clsDPSendRequest objDPSendRequest = new clsDPSendRequest();
                                        int iRecordCount = 0;
                                        //ING Bank
                                        DataTable dtINGBankHoldScrips = new DataTable();
                                        dtINGBankHoldScrips.Columns.Add("SRNO", typeof(string));
                                        dtINGBankHoldScrips.Columns.Add("TransRefNo", typeof(string));
                                        dtINGBankHoldScrips.Columns.Add("ISIN", typeof(string));
                                        dtINGBankHoldScrips.Columns.Add("Quantity", typeof(string));
                                        dtINGBankHoldScrips.Columns.Add("ScripName", typeof(string));
                                        dtINGBankHoldScrips.Columns.Add("AllowPart", typeof(string));
                                        dtINGBankHoldScrips.Columns.Add("DuplicateFlag", typeof(string));
                                        for (int i = 0; i < gvHoldingView.Rows.Count; i++)
                                        {
                                            CheckBox chkRelease;
                                            TextBox txtQuantity;
                                            string strScripName = string.Empty;
                                            string strIsin = string.Empty;
                                            bool blnChecked = false;

                                            if (hidProduct.Value.ToUpper() == "IWIN"
                                                || hidProduct.Value.ToUpper() == "NET.NET HT MOBILE"
                                                || hidProduct.Value.ToUpper() == "APIMOBILE"
                                                || (hidProduct.Value.ToUpper() == "WMS" && Utility.DetectMobileDevice(true)))
                                            {
                                                var gridViewRow = gvHoldingView.Rows[i];
                                                var chkHold = new CheckBox();
                                                chkRelease = new CheckBox();
                                                txtQuantity = (TextBox)gridViewRow.FindControl("txtQuantity");
                                                strScripName = ((HtmlGenericControl)gridViewRow.FindControl("lblScrip")).InnerText.Trim();
                                                strIsin = ((HtmlGenericControl)gridViewRow.FindControl("lblISIN")).InnerText.Trim();
                                                blnChecked = txtQuantity.Text.Trim() != string.Empty;
                                            }
                                            else
                                            {
                                                var gridViewRow = gvHoldingView.Rows[i];
                                                var chkHold = (CheckBox)gridViewRow.Cells[6].FindControl("chkHold");
                                                chkRelease = (CheckBox)gridViewRow.Cells[7].FindControl("chkRelease");
                                                txtQuantity = (TextBox)gridViewRow.Cells[8].FindControl("txtQuantity");
                                                strScripName = gridViewRow.Cells[1].Text.Trim();
                                                strIsin = gridViewRow.Cells[2].Text.Trim();
                                                blnChecked = chkHold.Checked;
                                            }

                                            if (blnChecked)
                                            {
                                                // Each checked row gets its own reference number,
                                                // stored in the TransRefNo column. It is applied to
                                                // the request one row at a time below.
                                                string refno = objDPSendRequest.GetDPTransactionRefNo(hidUserId.Value);
                                                DataRow dr = dtINGBankHoldScrips.NewRow();
                                                dr["SRNO"] = (iRecordCount + 1);
                                                dr["TransRefNo"] = refno;
                                                dr["ISIN"] = strIsin;
                                                dr["Quantity"] = txtQuantity.Text.Trim();
                                                dr["ScripName"] = strScripName;
                                                dr["AllowPart"] = "N";
                                                dr["DuplicateFlag"] = "N";
                                                dtINGBankHoldScrips.Rows.Add(dr);
                                                iRecordCount++;
                                            }
                                        }

                                        // The ING branch uses a different message version from the
                                        // multi-bank branch. Its ClientKey is built by direct
                                        // concatenation, not through GetClientKey.
                                        objDPSendRequest.MessageVersion = "DPIF0100";
                                        objDPSendRequest.MessageType = "HARQ";
                                        objDPSendRequest.RelationID = RelationID;
                                        objDPSendRequest.SystemID = BrokerId;
                                        objDPSendRequest.Exchange = "NSE";
                                        objDPSendRequest.DateTime = System.DateTime.Now.ToString("yyyyMMddHH:mm:ss");
                                        objDPSendRequest.RecordCount = iRecordCount;
                                        objDPSendRequest.HoldReleaseDetails = dtINGBankHoldScrips;
                                        objDPSendRequest.DPBenificiaryId = strDPBeneficiaryId;
                                        objDPSendRequest.ClientId = strClientId.Trim();
                                        objDPSendRequest.ClientKey = (strDPBeneficiaryId + strClientId.Trim());
                                        objDPSendRequest.UserId = hidUserId.Value;
                                        objDPSendRequest.AuthCode = "123";
                                        objDPSendRequest.DPBankId = "ING";
                                        objDPSendRequest.BrokerId = BrokerId.Trim();
                                        objDPSendRequest.DPBenificiaryId = strDPBeneficiaryId.Trim();
                                        objDPSendRequest.ManagerId = objUser.UserInfo.OMIP;
                                        objDPSendRequest.Description = "HOLD REQUEST";
                                        objDPSendRequest.BatchId = hidBatchId.Value;
                                        // As in the other branches, the request is recorded once
                                        // before the per-row calls.
                                        objDPSendRequest.InsertDPBankRequest(string.Empty, hidUserId.Value.Trim(), hidGroupId.Value.Trim(), hidUserCode.Value.Trim(), objDPSendRequest,"");

                                        // Quantity, ISIN and the row's own reference number are
                                        // copied onto the shared request object before each
                                        // ProcessINGRequest call. A conversion failure stops the
                                        // remaining rows.
                                        foreach (DataRow drhold in dtINGBankHoldScrips.Rows)
                                        {
                                            objDPSendRequest.TotalBlockedQty = Convert.ToInt32(drhold["Quantity"]);
                                            objDPSendRequest.ISIN = Convert.ToString(drhold["ISIN"]);
                                            objDPSendRequest.TransactionReferenceNo = Convert.ToString(drhold["TransRefNo"]);
                                            ProcessINGRequest(strHoldAddress, objDPSendRequest);
                                        }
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
                        // Reached when the DP detail query returned a non-zero code. The query's
                        // error message is logged, and the user is sent to the ING summary page or
                        // the generic error page.
                        LogWriter.WriteLog("DPHoldingView.aspx", "btnHoldRequest_Click", errorMsg, "DP");
                        if (ddlDPBank.SelectedValue == "ING")
                        {
                            // The batch ID generated above is passed, so the summary page can look
                            // up this attempt.
                            Response.Redirect("DPRespSummary.aspx?BankId=ING&BatchId=" + hidBatchId.Value, false);
                        }
                        else
                        {
                            Response.Redirect("Error.aspx", false);
                        }

                    }
                }
            }
        }
        catch (Exception exception)
        {
            // Any exception from either path lands here, including cast, index and conversion
            // failures. If the failure happens before the batch ID is generated, hidBatchId still
            // holds whatever value it had before this click.
            LogWriter.WriteLog("DPHoldingView.aspx", "btnHoldRequest_Click", exception.ToString(), "DP");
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
