/*
 * Handles row binding and paging for the holding-view grids, and the hold flow that blocks a scrip
 * quantity at a DP bank and confirms the block with an OTP. Row binding shows or hides columns by
 * the bank id in hidBankId, the session product and the DP_RELEASE_VISIBLE setting, and it wires
 * the client-side checkbox and quantity scripts. The hold flow runs in order. btnSearch_Click
 * resolves the scrip into hidScrip and hidISIN. btnPNBHold_Click looks up the bank, records the
 * request and builds its URL. ProcessPNBCNTRequest sends that URL and keeps it in session, and
 * btnSubmit_Click resends it with the OTP. Every handler logs its exceptions through LogWriter,
 * and the button handlers then redirect to Error.aspx.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Net;
using FT;
using FT.GenericBL;

public partial class DPGateway_DPHoldingView : FT.DP.BasePage
{
    /// <summary>
    /// Runs once for every grid row, whether header, data or footer. The cell indexes assume the
    /// grid's fixed column order, so adding or moving a column in the markup means updating every
    /// index here. An exception is logged and swallowed, so styling stops for that row but the grid
    /// still binds.
    /// </summary>
    protected void gvHoldingView_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            // Pager and empty-data rows are skipped here; header, data and footer rows get the
            // column visibility below.
            if (e.Row.RowType != DataControlRowType.Pager && e.Row.RowType != DataControlRowType.EmptyDataRow)
            {
                // A row with more than one cell is a normal column row. A single-cell row is
                // searched instead for its trBOBVal1, trBOBVal2 and tdStockVal controls.
                if (e.Row.Cells.Count > 1)
                {
                    // Columns 9 to 12 and 18 are hidden on every such row; column 18 is shown
                    // again just below for the two bank ids tested there.
                    e.Row.Cells[9].Style.Add("display", "none");
                    e.Row.Cells[10].Style.Add("display", "none");
                    e.Row.Cells[11].Style.Add("display", "none");
                    e.Row.Cells[12].Style.Add("display", "none");
                    e.Row.Cells[18].Style.Add("display", "none");
                    // Style.Add on a key that already exists replaces its value, so this "" undoes
                    // the "none" just added. The comparison uses hidBankId untrimmed, unlike the
                    // tests below.
                    if (hidBankId.Value == "AXISNSDL" || hidBankId.Value == "AXISCDSL")
                        e.Row.Cells[18].Style.Add("display", "");
                    // For every bank id except the trimmed one tested here, column 0 (the buy and
                    // sell links) and columns 13 to 16 are hidden.
                    if (hidBankId.Value.Trim() != "BOB")
                    {
                        e.Row.Cells[0].Style.Add("display", "none");
                        e.Row.Cells[13].Style.Add("display", "none");
                        e.Row.Cells[14].Style.Add("display", "none");
                        e.Row.Cells[15].Style.Add("display", "none");
                        e.Row.Cells[16].Style.Add("display", "none");
                    }
                    else
                    {
                        // The session product is upper-cased before comparing, so the match
                        // ignores case; Session["Product"] must already be set when the grid
                        // binds.
                        if (Session["Product"].ToString().ToUpper()=="DIET" || Session["Product"].ToString().ToUpper()=="CNT" || Session["Product"].ToString().ToUpper()=="TWS")
                            e.Row.Cells[0].Style.Add("display", "");
                        else
                            e.Row.Cells[0].Style.Add("display", "none");
                    }

                    // With DP_RELEASE_VISIBLE exactly "OFF", the release column 7 is hidden; the
                    // header and data branches below repeat the same test for their rows.
                    if (ConfigManager.DP_RELEASE_VISIBLE == "OFF")
                    {
                        e.Row.Cells[7].Style.Add("display", "none");
                    }
                }
                else
                {
                    // The extra rows are shown, and tdStockVal gets the setting's text, only for
                    // the trimmed bank id tested here. Each control is looked up first because the
                    // row may not contain it.
                    if (hidBankId.Value.Trim() == "BOB")
                    {
                        if (e.Row.FindControl("trBOBVal1") != null)
                            ((HtmlTableRow)e.Row.FindControl("trBOBVal1")).Style.Add("display", "");
                        if (e.Row.FindControl("trBOBVal2") != null)
                            ((HtmlTableRow)e.Row.FindControl("trBOBVal2")).Style.Add("display", "");
                        if (e.Row.FindControl("tdStockVal") != null)
                            ((HtmlGenericControl)e.Row.FindControl("tdStockVal")).InnerText = ConfigManager.DP_HOLDINGVIEW_STOCKVALUE_TEXT;
                    }
                    else
                    {
                        if (e.Row.FindControl("trBOBVal1") != null)
                            ((HtmlTableRow)e.Row.FindControl("trBOBVal1")).Style.Add("display", "none");
                        if (e.Row.FindControl("trBOBVal2") != null)
                            ((HtmlTableRow)e.Row.FindControl("trBOBVal2")).Style.Add("display", "none");
                    }
                }
            }
            // The header pass wires the select-all checkboxes, translates the header texts and
            // then overrides column 16. A header row with only one cell is hidden entirely.
            if (e.Row.RowType == DataControlRowType.Header)
            {
                if (e.Row.Cells.Count > 1)
                {

                    CheckBox chkHeadHold = (CheckBox)e.Row.Cells[6].FindControl("chkHeadHold");
                    // The two column arguments are swapped between hold-all (6, 7) and release-all
                    // (7, 6), and they must match the cells the checkboxes sit in.
                    chkHeadHold.Attributes.Add("onclick", "javascript:CheckAllBoxes(this, '6', '7');");
                    CheckBox chkHeadRelease = (CheckBox)e.Row.Cells[7].FindControl("chkHeadRelease");
                    chkHeadRelease.Attributes.Add("onclick", "javascript:CheckAllBoxes(this,'7', '6');");

                    if (e.Row.RowType == DataControlRowType.Header)
                    {
                        // Cells with empty Text are skipped. Setting Text on a table cell replaces
                        // its child controls, so the skip keeps template headers such as the
                        // checkbox cells intact.
                        for (int i = 0; i < e.Row.Cells.Count; i++)
                        {
                            if (e.Row.Cells[i].Text != "")
                            {
                                e.Row.Cells[i].Text = ResourceManager.GetCultureSpecificNames(e.Row.Cells[i].Text);
                            }
                        }
                    }

                    // For the UCOHOLDSYNC bank id, columns 1, 3 and 5 to 8, which include hold,
                    // release and quantity, are hidden. The data branch hides the same list so
                    // data cells stay under their headings.
                    if (hidBankId.Value.Trim() == "UCOHOLDSYNC")
                    {
                        e.Row.Cells[1].Style.Add("display", "none");
                        e.Row.Cells[3].Style.Add("display", "none");
                        e.Row.Cells[5].Style.Add("display", "none");
                        e.Row.Cells[6].Style.Add("display", "none");
                        e.Row.Cells[7].Style.Add("display", "none");
                        e.Row.Cells[8].Style.Add("display", "none");
                    }

                    // This runs after the translation loop, so column 16 shows the setting's text
                    // untranslated.
                    e.Row.Cells[16].Text = ConfigManager.DP_HOLDINGVIEW_STOCKVALUE_TEXT;

                    e.Row.Cells[17].Style.Add("display", "none");
                    if (ConfigManager.DP_RELEASE_VISIBLE == "OFF")
                    {
                        e.Row.Cells[7].Style.Add("display", "none");
                    }

                }
                else
                    e.Row.Style.Add("display", "none");
               
            }
            // Data rows only. This branch wires the per-row checkbox and quantity scripts, builds
            // the buy and sell links from the bound row and fills the segment list for two bank
            // ids.
            if (e.Row.RowType == DataControlRowType.DataRow && e.Row.Cells.Count > 1)
            {
                CheckBox chkHold = (CheckBox)e.Row.Cells[6].FindControl("chkHold");
                // CheckRow gets the same column pairs as the header's CheckAllBoxes: 6 and 7 for
                // hold, 7 and 6 for release.
                chkHold.Attributes.Add("onclick", "javascript:CheckRow(this, '6', '7');");
                CheckBox chkRelease = (CheckBox)e.Row.Cells[7].FindControl("chkRelease");
                chkRelease.Attributes.Add("onclick", "javascript:CheckRow(this, '7', '6');");
                TextBox txtQuantity = (TextBox)e.Row.Cells[8].FindControl("txtQuantity");
                txtQuantity.Attributes.Add("onkeypress", "javascript:IntegerOnly(this);");
                // This list must match the header's UCOHOLDSYNC list exactly, or data cells would
                // sit under the wrong headings.
                if (hidBankId.Value.Trim() == "UCOHOLDSYNC")
                {
                    e.Row.Cells[1].Style.Add("display", "none");
                    e.Row.Cells[3].Style.Add("display", "none");
                    e.Row.Cells[5].Style.Add("display", "none");
                    e.Row.Cells[6].Style.Add("display", "none");
                    e.Row.Cells[7].Style.Add("display", "none");
                    e.Row.Cells[8].Style.Add("display", "none");
                }
                // The grid must be bound to a DataTable or DataView for this cast to hold.
                DataRowView drv = (DataRowView)e.Row.DataItem;

                HyperLink buyAlt = (HyperLink)e.Row.Cells[0].FindControl("buyDPAlternative");
                // getBuySellHrefString gets the row's data and DataItemIndex, which is the
                // position in the whole data source, not on the current page.
                buyAlt.NavigateUrl = getBuySellHrefString("BUY", drv.Row, e.Row.DataItemIndex);
                HyperLink sellAlt = (HyperLink)e.Row.Cells[0].FindControl("sellDPAlternative");
                sellAlt.NavigateUrl = getBuySellHrefString("SELL", drv.Row, e.Row.DataItemIndex);

                e.Row.Cells[17].Style.Add("display", "none");
                if (ConfigManager.DP_RELEASE_VISIBLE == "OFF")
                {
                    e.Row.Cells[7].Style.Add("display", "none");
                }

                if (hidBankId.Value == "AXISNSDL" || hidBankId.Value == "AXISCDSL")
                {
                    if (SessionManager.GetLoggedinUser != null)
                    {
                        objUser = SessionManager.GetLoggedinUser;
                    }

                    // The dropdown is bound to Session["DPAXISSegment"] with the columns
                    // sProductId and sProductName; without that session entry it stays unbound.
                    if (Session["DPAXISSegment"] != null)
                    {
                        DropDownList ddlSegment = (DropDownList)e.Row.Cells[18].FindControl("ddlSegment");
                        ddlSegment.DataSource = Session["DPAXISSegment"];
                        ddlSegment.DataValueField = "sProductId";
                        ddlSegment.DataTextField = "sProductName";
                        ddlSegment.DataBind();

                        // With two or more items the second one is selected, so with three items
                        // index 1 is chosen; with exactly one item that item is selected.
                        if (ddlSegment.Items.Count > 1)
                            ddlSegment.SelectedIndex = 1;
                        else
                            ddlSegment.SelectedIndex = 0;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "gvHoldingView_RowDataBound", ex.ToString(), "DP");
        }
    }

    /// <summary>
    /// Formats the numeric cells of data rows to two decimals. A "0" in column 3 turns columns 3 to
    /// 6 into "NA" instead.
    /// </summary>
    protected void gvSIBHoldingView_RowDataBound(object sender, GridViewRowEventArgs e)
    {
        try
        {
            if (e.Row.RowType == DataControlRowType.DataRow && e.Row.Cells.Count > 1)
            {

                // Cell text is parsed with Convert.ToDecimal under the current culture, so "12.5"
                // becomes "12.50"; text that does not parse is logged and the rest of that row
                // stays unformatted.
                e.Row.Cells[2].Text = Convert.ToDecimal(e.Row.Cells[2].Text).ToString("0.00");
                // Only the exact text "0" counts as zero; "0.00" is formatted as a number.
                if (e.Row.Cells[3].Text == "0")
                    e.Row.Cells[3].Text = "NA";
                else
                    e.Row.Cells[3].Text = Convert.ToDecimal(e.Row.Cells[3].Text).ToString("0.00");
                // Columns 4 to 6 test column 3 after it was rewritten, so they follow its "NA".
                // For example, cells 3 to 6 of "0", "7", "8", "9" become all "NA", while "2", "7",
                // "8", "9" become "2.00", "7.00", "8.00", "9.00".
                if (e.Row.Cells[3].Text == "NA")
                    e.Row.Cells[4].Text = "NA";
                else
                    e.Row.Cells[4].Text = Convert.ToDecimal(e.Row.Cells[4].Text).ToString("0.00");
                if (e.Row.Cells[3].Text == "NA")
                    e.Row.Cells[5].Text = "NA";
                else
                    e.Row.Cells[5].Text = Convert.ToDecimal(e.Row.Cells[5].Text).ToString("0.00");
                if (e.Row.Cells[3].Text == "NA")
                    e.Row.Cells[6].Text = "NA";
                else
                    e.Row.Cells[6].Text = Convert.ToDecimal(e.Row.Cells[6].Text).ToString("0.00");
                // Column 7 is formatted whatever column 3 holds.
                e.Row.Cells[7].Text = Convert.ToDecimal(e.Row.Cells[7].Text).ToString("0.00");


            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "gvSIBHoldingView_RowDataBound", ex.ToString(), "DP");
        }
    }

    /// <summary>
    /// Sets the new page and then reloads through GetHoldingView('Y'). Before that it refreshes the
    /// DP-level and cipher fields, and their hidden inputs, from the session user.
    /// </summary>
    protected void gvSIBHoldingView_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        try
        {
            // PageIndex is set before the reload, so the rebind shows the requested page.
            gvSIBHoldingView.PageIndex = e.NewPageIndex;
            // The session user is read only when objUser is not already set on this page instance.
            if (objUser == null)
            {
                objUser = SessionManager.GetLoggedinUser;
            }
            bDPLevel = objUser.IsDPLevel;
            // The hidden inputs hold Convert.ToString text: a bool becomes "True" or "False", and
            // CipherValidity becomes its digits.
            hidbDPLevel.Value = Convert.ToString(bDPLevel);

            bCipherLnkEnabled = objUser.IsCipherLnkEnabled;
            hidbCipherLnkEnabled.Value = Convert.ToString(bCipherLnkEnabled);

            CipherValidity = objUser.CipherValidity;
            hidCipherValidity.Value = Convert.ToString(CipherValidity);

            GetHoldingView('Y');
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "gvHoldingView_PageIndexChanging", ex.ToString(), "DP");
        }
    }

    /// <summary>
    /// Same steps as the SIB grid's paging handler, applied to gvHoldingView.
    /// </summary>
    protected void gvHoldingView_PageIndexChanging(object sender, GridViewPageEventArgs e)
    {
        try
        {
            gvHoldingView.PageIndex = e.NewPageIndex;
            if (objUser == null)
            {
                objUser = SessionManager.GetLoggedinUser;
            }
            bDPLevel = objUser.IsDPLevel;
            hidbDPLevel.Value = Convert.ToString(bDPLevel);

            bCipherLnkEnabled = objUser.IsCipherLnkEnabled;
            hidbCipherLnkEnabled.Value = Convert.ToString(bCipherLnkEnabled);

            CipherValidity = objUser.CipherValidity;
            hidCipherValidity.Value = Convert.ToString(CipherValidity);

            GetHoldingView('Y');
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "gvHoldingView_PageIndexChanging", ex.ToString(), "DP");
        }
    }

    /// <summary>
    /// Resolves the scrip text into hidScrip and hidISIN and, on success, shows and enables the
    /// quantity box and hold button. It must run before btnPNBHold_Click, which reads those hidden
    /// fields.
    /// </summary>
    protected void btnSearch_Click(object sender, EventArgs e)
    {
        string strValue = ScripSearchUC.DP;
        lblScripName.Text = "";
        bool result = true;
        if (!string.IsNullOrEmpty(strValue))
        {
            // Text with exactly one '-' is used without a lookup: "X-Y" gives hidScrip "X" and
            // hidISIN "Y". After a lookup the box holds "name - ISIN", so the spaces stay here,
            // and the hold request trims them later.
            string[] strtext = strValue.Split('-');
            if (strtext.Length == 2)
            {
                hidScrip.Value = strtext[0];
                hidISIN.Value = strtext[1];
                lblScripName.Text = strValue;
            }
            else if (GetScripDetails())
            {
                // The looked-up name and ISIN are written back into the search box as "name -
                // ISIN".
                strValue = hidScrip.Value + " - " + hidISIN.Value;
                lblScripName.Text = strValue;
                ScripSearchUC.DP = strValue;
            }
            else
            {
                // A failed lookup leaves result false, so the hold controls are not enabled here.
                lblDPErrMsg.Text = "Not a valid Scrip; Kindly select the Scrip from the list";
                result = false;
            }
        }
        else
        {
            lblDPErrMsg.Text = "Kindly select / enter a valid Scrip";
            result = false;
        }

        if (result)
        {
            // On success the quantity box is cleared, so each search starts with an empty
            // quantity.
            btnPNBHold.Enabled = true;
            txtQty.Disabled = false;
            btnPNBHold.Visible = true;
            txtQty.Visible = true;
            txtQty.Value = "";
            lblQty.Visible = true;
        }
    }

    /// <summary>
    /// Searches with the box text, the search flag as an integer and the user's OMConString. It
    /// trims the first row's sSecurityDesc and sISINCode into hidScrip and hidISIN. A null or empty
    /// result returns false and leaves both fields unchanged.
    /// </summary>
    private bool GetScripDetails()
    {
        bool result = false;
        DataTable dt = FT.TradingBL.CommonMethods.GetScripDetails(ScripSearchUC.DP, Convert.ToInt32(ScripSearchUC.SearchFlag), SessionManager.GetLoggedinUser.UserInfo.OMConString);
        if (dt != null)
        {
            if (dt.Rows.Count > 0)
            {
                hidScrip.Value = dt.Rows[0]["sSecurityDesc"].ToString().Trim();
                hidISIN.Value = dt.Rows[0]["sISINCode"].ToString().Trim();
                result = true;
            }
        }
        return result;
    }
    /// <summary>
    /// Builds and sends the hold request for the searched scrip. It looks up the selected bank with
    /// stp_GetDPDetails, makes a batch id and records the request. The URL plus its query string
    /// then goes to ProcessPNBCNTRequest. Only the bank id tested below sends anything; other banks
    /// with a URL stop without a message.
    /// </summary>
    protected void btnPNBHold_Click(object sender, EventArgs e)
    {
        try
        {
            // The button and quantity box are locked first. ProcessPNBCNTRequest unlocks them
            // after a failed response and keeps them locked while the OTP is awaited.
            btnPNBHold.Enabled = false;
            txtQty.Disabled = true;

            // A single quote in the bank id is doubled so it stays inside the literal. DataFetcher
            // then runs this text as CALL stp_GetDPDetails('...').
            string strQuery = "Exec stp_GetDPDetails '" + ddlDPBank.SelectedValue.Trim().Replace("'", "''") + "'";
            int retvalue = 0;
            string stMessage = "";

            dataFetcher = new GenericDBManipulation.DataFetcher(GenericConfigManager.DPGATEWAY_CONN_STRING);
            DataTable dtDPBankInfo = dataFetcher.ExecuteTable(strQuery, ref retvalue, ref stMessage);
            // Each call opens its own DataFetcher and closes it right after the query.
            dataFetcher.CloseConnection();

            if (objUser == null)
            {
                objUser = SessionManager.GetLoggedinUser;
            }

            //Create BatchId based on Userid
            hidBatchId.Value = GenericMethods.GenerateBatchId(hidUserId.Value.Trim());

            // retvalue is DataFetcher's errorCode. It is 0 on success; on -1 the page logs
            // stMessage and redirects to Error.aspx.
            if (retvalue == 0)
            {
                if (dtDPBankInfo != null)
                {
                    // Only the first row of the bank lookup is read.
                    string pnbDPBankUrl = Convert.ToString(dtDPBankInfo.Rows[0]["sDPBankCNTURL"]);
                    string brokerId = Convert.ToString(dtDPBankInfo.Rows[0]["sBrokerId"]);
                    string dpBankId = Convert.ToString(dtDPBankInfo.Rows[0]["sDPBankId"]);
                    string sRelationId = Convert.ToString(dtDPBankInfo.Rows[0]["sRelationId"]);
                    dtDPBankInfo.Dispose();

                    // An empty sDPBankCNTURL shows "DP Bank URL not set" and sends nothing.
                    if (pnbDPBankUrl.Trim() != "")
                    {
                        if (ddlClientBeneficiaryId.Items.Count > 0)
                        {
                            // The selected value has the form "beneficiaryId#clientId", so "B1#C1"
                            // gives beneficiaryId "B1" and clientId "C1".
                            string[] arrDPId = ddlClientBeneficiaryId.SelectedValue.Split('#');
                            string clientId = arrDPId[1];
                            string beneficiaryId = arrDPId[0];

                            if (dpBankId == "PNB")
                            {
                                // The hold list has one row of ISIN, quantity and scrip name, all
                                // trimmed. They come from the fields btnSearch_Click set and from
                                // the quantity box, and the quantity stays text.
                                DataTable dt = new DataTable();
                                dt.Columns.Add("ISIN", typeof(string));
                                dt.Columns.Add("Quantity", typeof(string));
                                dt.Columns.Add("ScripName", typeof(string));

                                DataRow row = dt.NewRow();
                                row[0] = hidISIN.Value.Trim();
                                row[1] = txtQty.Value.Trim();
                                row[2] = hidScrip.Value.Trim();
                                dt.Rows.Add(row);

                                clsDPSendRequest HoldRequest = new clsDPSendRequest();
                                // btnSubmit_Click later rewrites "msg=1" to "msg=3" in the stored
                                // URL, so the query string built from this request must carry that
                                // text.
                                HoldRequest.MessageValue = 1;
                                HoldRequest.DPBankId = dpBankId;
                                HoldRequest.ClientId = clientId.Trim();
                                HoldRequest.BrokerId = brokerId.Trim();
                                HoldRequest.DPBenificiaryId = beneficiaryId.Trim();
                                HoldRequest.HoldReleaseValue = dt;
                                HoldRequest.Exchange = "NSE";
                                HoldRequest.TransactionReferenceNo = HoldRequest.GetDPTransactionRefNo(hidUserId.Value);
                                // The date is the day, a three-letter month and a four-digit year
                                // in server local time; the month name follows the current
                                // culture.
                                HoldRequest.DateTime = DateTime.Now.ToString("dd-MMM-yyyy");
                                HoldRequest.ManagerId = objUser.UserInfo.OMIP;
                                HoldRequest.Description = "HOLD REQUEST";
                                HoldRequest.BatchId = hidBatchId.Value;
                                // The request is recorded before any HTTP call is made for it.
                                HoldRequest.InsertDPBankRequest(string.Empty, hidUserId.Value.Trim(), hidGroupId.Value.Trim(), hidUserCode.Value.Trim(), HoldRequest, "Dealer - " + strCNTDealerId);

                                string QueryStr = HoldRequest.FormQueryString("1", "");

                                // ProcessPNBCNTRequest keeps this full URL in session for the OTP
                                // step.
                                pnbDPBankUrl = pnbDPBankUrl + "?" + QueryStr;
                                LogWriter.WriteLog("DPHoldingView.aspx", "HOLD REQUEST", pnbDPBankUrl, "DP");

                                ProcessPNBCNTRequest(pnbDPBankUrl);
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
                LogWriter.WriteLog("DPHoldingView.aspx", "btnPNBHold_Click", stMessage, "DP");
                Response.Redirect("Error.aspx", false);
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "btnPNBHold_Click", ex.ToString(), "DP");
            Response.Redirect("Error.aspx", false);
        }
    }

    /// <summary>
    /// Second step of the hold. It takes the URL saved by ProcessPNBCNTRequest, appends the OTP,
    /// switches msg=1 to msg=3 and sends the result, and on success it hides all hold and OTP
    /// controls. Session["PNBDPBANKURL"] must have been set by an earlier hold in this session.
    /// </summary>
    protected void btnSubmit_Click(object sender, EventArgs e)
    {
        try
        {
            if (string.IsNullOrEmpty(txtOPT.Value))
            {
                lblDPErrMsg.Text = "Kindly enter OTP";
            }
            else
            {
                String pnbDPBankUrl = Session["PNBDPBANKURL"].ToString();
                // The trimmed OTP is percent-encoded, so "12 34" is appended as "12%2034".
                pnbDPBankUrl = pnbDPBankUrl + "&otp=" + Uri.EscapeDataString(txtOPT.Value.Trim());
                // A plain string replace on the saved URL; it relies on the hold URL carrying
                // msg=1.
                pnbDPBankUrl = pnbDPBankUrl.Replace("msg=1", "msg=3");
                if (ProcessPNBOTPRequest(pnbDPBankUrl))
                {
                    lblDPErrMsg.Text = txtQty.Value + " Quantity of Scrip " + hidScrip.Value + " for client " + hidUserId.Value + " is blocked successfully";
                    btnSubmit.Visible = false;
                    txtOPT.Visible = false;
                    btnPNBHold.Visible = false;
                    txtQty.Visible = false;
                    lblQty.Visible = false;
                    lblOTP.Visible = false;
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "btnSubmit_Click", ex.ToString(), "DP");
            Response.Redirect("Error.aspx", false);
        }
    }

    /// <summary>
    /// Sends the OTP URL by GET through the proxy from PGConfigManager, reads the whole body and
    /// parses its query string. An approvalcode of exactly "000" counts as success, and the values
    /// are handed to AllDPResponse.ProcessDPResponse. Any other code sets lblDPErrMsg from
    /// GetPNBHoldResponseErrorDesc, any exception sets it to "Error", and both return false.
    /// </summary>
    private bool ProcessPNBOTPRequest(string strTargetURL)
    {
        try
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "ProcessPNBOTPRequest - OTP", strTargetURL, "DP");
            Uri target = new Uri(strTargetURL);

            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(target);

            webRequest.Method = "GET";

            LogWriter.WriteLog("DPHoldingView.aspx", "ProcessPNBOTPRequest", "Proxy IP:" +
                              PGConfigManager.PG_PNB_PROXY_IP + " - Proxy UserName:" + PGConfigManager.PG_PNB_PROXY_USERNAME, "DP");
            WebProxy myWebProxy = null;

            NetworkCredential myNetworkCredential = new NetworkCredential(PGConfigManager.PG_PNB_PROXY_USERNAME, PGConfigManager.PG_PNB_PROXY_PWD);
            // PG_PNB_PROXY_PORT must parse as an integer; an empty or non-numeric setting throws
            // here and ends as "Error".
            myWebProxy = new WebProxy(PGConfigManager.PG_PNB_PROXY_IP, Convert.ToInt32(PGConfigManager.PG_PNB_PROXY_PORT));
            myWebProxy.Credentials = myNetworkCredential;

            // assign proxy to webResponse object
            if (myWebProxy != null)
            {
                // Set the 'Proxy' property of 'webReq' to our newly created proxy class
                webRequest.Proxy = myWebProxy;
            }

            HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
            BinaryReader br = new BinaryReader(response.GetResponseStream());
            string strResp = string.Empty;
            byte[] bSrc;
            // Reads the body in 4096-byte blocks until ReadBytes returns an empty array at end of
            // stream. Each block is decoded as ASCII, so any byte above 127 becomes '?'.
            while (true)
            {
                bSrc = br.ReadBytes(4096);
                if (bSrc.Length == 0)
                    break;
                else
                    strResp += System.Text.Encoding.ASCII.GetString(bSrc);
            }

            br.Close();
            response.Close();
            strResp = strResp.Trim();
            LogWriter.WriteLog("DPHoldingView.aspx", "ProcessPNBOTPRequest - OTP Response - 001-00-518152", strResp, "DP");
            // Only the text after the first '?' is parsed, so a body such as
            // "x?approvalcode=000&a=b" yields approvalcode "000".
            NameValueCollection nvClientResponse = GetQueryStringDetails(strResp);
            if (nvClientResponse["approvalcode"] == "000")
            {
                AllDPResponse resp = new AllDPResponse();
                resp.ProcessDPResponse("PNB", nvClientResponse, null);
                return true;
            }
            else
            {
                lblDPErrMsg.Text = "Error Code - " + GetPNBHoldResponseErrorDesc(nvClientResponse["approvalcode"].Trim());
                return false;
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "ProcessPNBOTPRequest", ex.ToString(), "DP");
            lblDPErrMsg.Text = "Error";
            return false;
        }
    }

    /// <summary>
    /// Sends the hold URL, records the chosen beneficiary with stp_InsertDPUserDetails, and passes
    /// the parsed response plus ISIN and Qty to ProcessDPPNBCNTResponse. A RespCode of "000" shows
    /// message DP01 and the OTP controls; any other code re-enables the hold button and quantity
    /// box. There is no catch here, so errors reach btnPNBHold_Click, which logs them and
    /// redirects.
    /// </summary>
    private void ProcessPNBCNTRequest(string strTargetURL)
    {
        LogWriter.WriteLog("DPHoldingView.aspx", "ProcessPNBCNTRequest - Hold", strTargetURL, "DP");
        // The URL is stored before the request, so the OTP step has it even when this response
        // fails.
        Session["PNBDPBANKURL"] = strTargetURL;
        Uri target = new Uri(strTargetURL);

        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(target);

        webRequest.Method = "GET";
        LogWriter.WriteLog("DPHoldingView.aspx", "ProcessPNBCNTRequest - 001-00-518152", "Proxy IP:" +
                         PGConfigManager.PG_PNB_PROXY_IP + "Proxy UserName:" + PGConfigManager.PG_PNB_PROXY_USERNAME, "DP");
        WebProxy myWebProxy = null;

        NetworkCredential myNetworkCredential = new NetworkCredential(PGConfigManager.PG_PNB_PROXY_USERNAME, PGConfigManager.PG_PNB_PROXY_PWD);
        myWebProxy = new WebProxy(PGConfigManager.PG_PNB_PROXY_IP, Convert.ToInt32(PGConfigManager.PG_PNB_PROXY_PORT));
        myWebProxy.Credentials = myNetworkCredential;

        // assign proxy to webResponse object
        if (myWebProxy != null)
        {
            // Set the 'Proxy' property of 'webReq' to our newly created proxy class
            webRequest.Proxy = myWebProxy;
        }

        HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
        BinaryReader br = new BinaryReader(response.GetResponseStream());
        string strResp = string.Empty;
        byte[] bSrc;
        while (true)
        {
            bSrc = br.ReadBytes(4096);
            if (bSrc.Length == 0)
                break;
            else
                strResp += System.Text.Encoding.ASCII.GetString(bSrc);
        }

        br.Close();
        response.Close();
        strResp = strResp.Trim();
        LogWriter.WriteLog("DPHoldingView.aspx", "ProcessPNBCNTRequest - Hold Response - 001-00-518152", strResp, "DP");
        NameValueCollection nvClientResponse = GetQueryStringDetails(strResp);
        // ISIN and Qty travel with the bank's fields. If the response already has a key of that
        // name, NameValueCollection.Add keeps both values and returns them comma-joined.
        nvClientResponse.Add("ISIN", hidISIN.Value.Trim());
        nvClientResponse.Add("Qty", txtQty.Value.Trim());
        int retvalue = 0;
        string stMessage = "";
        dataFetcher = new GenericDBManipulation.DataFetcher(GenericConfigManager.DPGATEWAY_CONN_STRING);
        // Quotes are doubled in the user id, the group id and the selected beneficiary text. The
        // insert runs before the response code is examined.
        dataFetcher.ExecuteQuery("Exec stp_InsertDPUserDetails '" + hidUserId.Value.Replace("'", "''") + "', '" + hidGroupId.Value.Replace("'", "''") + "', '" + ddlClientBeneficiaryId.SelectedItem.Text.Replace("'", "''") + "'", ref retvalue, ref stMessage);
        dataFetcher.CloseConnection();

        AllDPResponse resp = new AllDPResponse();
        DPres = resp.ProcessDPPNBCNTResponse("PNB", nvClientResponse);
        if (DPres.RespCode == "000")
        {
            // The text comes from the message table through MsgManager; with no row the label
            // shows "DP01".
            lblDPErrMsg.Text = MsgManager.GetMsgCodeValue("DP01");
            btnSubmit.Visible = true;
            txtOPT.Visible = true;
            txtOPT.Value = "";
            lblOTP.Visible = true;
            btnPNBHold.Enabled = false;
            txtQty.Disabled = true;
        }
        else
        {
            lblDPErrMsg.Text = "Error Code - " + GetPNBHoldResponseErrorDesc(DPres.RespCode);
            btnPNBHold.Enabled = true;
            txtQty.Disabled = false;
        }
    }
    /// <summary>
    /// Maps a response code to "code : text". "116" gives "116 : Insufficient Quantity", and an
    /// unknown code such as "999" gives "999 : " with an empty text.
    /// </summary>
    private string GetPNBHoldResponseErrorDesc(string respCode)
    {
        string strErrorDesc = "";
        switch (respCode)
        {
            case "114":
                strErrorDesc = "Invalid Demat Account Number";
                break;
            case "115":
                strErrorDesc = "Access not allowed";
                break;
            case "116":
                strErrorDesc = "Insufficient Quantity";
                break;
            case "117":
                strErrorDesc = "Invalid Broker ID";
                break;
            case "118":
                strErrorDesc = "Invalid Broker Transaction Id";
                break;
            case "120":
                strErrorDesc = "Invalid OTP";
                break;
            case "121":
                strErrorDesc = "Invalid ISIN";
                break;
            case "904":
                strErrorDesc = "Format Error";
                break;
            default:
                break;
        }
        return (respCode + " : " + strErrorDesc);
    }

    /// <summary>
    /// Splits the text after the first '?' on '&amp;' and then on '=' into name/value pairs; text
    /// without a '?' gives an empty collection. "r?approvalcode=000&amp;ref=7" yields
    /// approvalcode=000 and ref=7. Only the first two '=' pieces are kept, so "a=b=c" yields a=b,
    /// and values are not URL-decoded.
    /// </summary>
    private NameValueCollection GetQueryStringDetails(string strResponse)
    {
        NameValueCollection nvParameters = new NameValueCollection();
        string[] splResponse = strResponse.Split('?');
        if (splResponse.Length > 1)
        {
            string[] splValues = splResponse[1].Split('&');
            foreach (string strParameter in splValues)
            {
                string[] values = strParameter.Split('=');
                nvParameters.Add(values[0], values[1]);
            }
        }
        return nvParameters;
    }

}
