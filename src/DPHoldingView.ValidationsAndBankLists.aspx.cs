/*
 * Code-behind logic for the DP holding page: it checks hold and release requests entered in the
 * holding grid, loads DP bank and client beneficiary lists, and copies session values into page
 * fields and hidden inputs. CheckQueryString and SetOdinInfo fill hidUserId, hidGroupId and the
 * other hidden inputs. GetODINDPDetails and FillDPBankAndClientBeneficiaryId read those inputs
 * later. FillDPBankAndClientBeneficiaryId joins the ODIN DP rows, the active DP banks and,
 * optionally, a DP-to-bank mapping, stores the results in session, binds both dropdowns and then
 * calls ddlDPBank_SelectedIndexChanged itself, so the beneficiary list and CNT URL follow the
 * chosen bank. Every query method replaces the shared dataFetcher field, and the two validators
 * report failures only through their out message.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using FT.DP;
using GenericDBManipulation;
using FT;
using FT.GenericBL;

public partial class DPGateway_DPHoldingView : BasePage
{

    /// <summary>
    /// Redirects to the hidden return URL only when IsLocalReturnUrl accepts it; otherwise the page
    /// stays where it is and a log line is written.
    /// </summary>
    protected void btnReleaseSubmit_Click(object sender, EventArgs e)
    {
        string strReturnURL = hidReturnURL.Value.Trim();
        if (IsLocalReturnUrl(strReturnURL))
        {
            // Passing false lets the request finish normally instead of ending the response at
            // this point.
            Response.Redirect(strReturnURL, false);
        }
        else
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "btnReleaseSubmit_Click", "Return URL is not on this site", "DP");
        }
    }

    /// <summary>
    /// Resolves the text against the current request URL, so a relative path such as
    /// "/DP/Home.aspx" becomes an absolute URL on this host and passes. An absolute URL naming
    /// another host, or any scheme other than http or https, returns false. The port is not
    /// compared, so the same host on another port passes.
    /// </summary>
    private bool IsLocalReturnUrl(string strUrl)
    {
        Uri target;
        if (strUrl == null || !Uri.TryCreate(Request.Url, strUrl, out target))
        {
            return false;
        }
        return (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps)
            && string.Equals(target.Host, Request.Url.Host, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Relies on hidUserId and hidGroupId already being filled by CheckQueryString. If the page
    /// field objUser is still null, it falls back to the logged-in user from SessionManager, and
    /// that user's OMConString picks the database. On any exception it logs and returns the empty,
    /// column-less table created first, so callers see zero rows.
    /// </summary>
    private DataTable GetODINDPDetails()
    {
        DataTable dtODINDP = new DataTable();
        try
        {
            // Single quotes in the hidden values are doubled so each value stays inside its quoted
            // argument.
            string str = "Exec stp_GetODINDPGatewayDetails '', '" + hidUserId.Value.Trim().Replace("'", "''") + "', '" + hidGroupId.Value.Trim().Replace("'", "''") + "' ";
            int retCode = 0;
            string retMsg = "";
            if (objUser == null)
            {
                objUser = SessionManager.GetLoggedinUser;
            }
            dataFetcher = new DataFetcher(objUser.UserInfo.OMConString);
            dtODINDP = dataFetcher.ExecuteTable(str, ref retCode, ref retMsg, 0);
            dataFetcher.CloseConnection();
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "GetODINDPGatewayDetails", ex.ToString(), "DP");
        }

        return dtODINDP;
    }

    /// <summary>
    /// Queries the DP gateway database rather than the user's OM database. On failure it logs and
    /// returns an empty table with no columns.
    /// </summary>
    private DataTable GetDPBankAuthDetails(string strDPBankId)
    {
        DataTable dtBankAuth = new DataTable();
        try
        {
            string query = "Exec stp_DPGetBankAuthDetails '" + (strDPBankId == null ? null : strDPBankId.Replace("'", "''")) + "'";
            int retCode = 0;
            string retMsg = "";
            dataFetcher = new DataFetcher(GenericConfigManager.DPGATEWAY_CONN_STRING);
            dtBankAuth = dataFetcher.ExecuteTable(query, ref retCode, ref retMsg, 0);
            dataFetcher.CloseConnection();
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "GetDPBankAuthDetails", ex.ToString(), "DP");
        }

        return dtBankAuth;
    }

    /// <summary>
    /// Returns true only when strMessage ends up empty. IWIN, NET.NET HT MOBILE, APIMOBILE, and WMS
    /// on a detected mobile device use page-level radio buttons and per-row quantity boxes. Every
    /// other product uses per-row Hold and Release check boxes found by fixed cell index. Any
    /// exception yields a generic message and false.
    /// </summary>
    private bool CheckValidationsForHold(out string strMessage, bool bIsHoldAllScripsSelected)
    {
        strMessage = string.Empty;

        try
        {
            bool bIsHoldChecked = false;

            if (hidProduct.Value.ToUpper() == "IWIN" || hidProduct.Value.ToUpper() == "NET.NET HT MOBILE" ||
                hidProduct.Value.ToUpper() == "APIMOBILE" || (hidProduct.Value.ToUpper() == "WMS" && Utility.DetectMobileDevice(true)))
            {
                // Counts rows that carry a quantity, or every row when hold-all is selected. Each
                // error path sets count to 1 so the "Please enter Quantity" fallback below cannot
                // overwrite the specific message. Example: quantities "", "10", "" give count 1
                // and pass; all blank gives 0 and fails.
                int count = 0;
                foreach (GridViewRow row in gvHoldingView.Rows)
                {
                    TextBox txtQuantity = (TextBox)row.FindControl("txtQuantity");

                    // The radio-button check sits inside the loop, so with an empty grid it never
                    // runs; count stays 0 and the user sees "Please enter Quantity" instead.
                    if (rbHoldRequest.Checked == false || rbReleaseRequest.Checked == true)
                    {
                        strMessage = "Please select Hold for Hold Request";
                        count = 1;
                        break;
                    }

                    // With hold-all selected, quantities are not read at all and each row simply
                    // counts.
                    if (bIsHoldAllScripsSelected == false)
                    {
                        // A blank box skips all three checks, so empty rows are passed over.
                        // IsNumeric runs first so the Convert.ToInt32 calls below get digits. A
                        // whole number beyond Int32 range still passes IsNumeric but makes
                        // Convert.ToInt32 throw, and the outer catch turns that into the generic
                        // error.
                        if (txtQuantity.Text.Trim() != string.Empty && IsNumeric(txtQuantity.Text.Trim()) == false)
                        {
                            strMessage = "Please enter valid Quantity";
                            txtQuantity.Text = "";
                            txtQuantity.Focus();
                            count = 1;
                            break;
                        }
                        else if (txtQuantity.Text.Trim() != string.Empty && Convert.ToInt32(txtQuantity.Text.Trim()) <= 0)
                        {
                            strMessage = "Please enter Quantity greater than 0";
                            txtQuantity.Text = "";
                            txtQuantity.Focus();
                            count = 1;
                            break;
                        }
                        else if (txtQuantity.Text.Trim() != string.Empty && Convert.ToInt32(txtQuantity.Text.Trim()) > Convert.ToInt32(((HtmlGenericControl)row.FindControl("lblDPBalanceQty")).InnerText))
                        {
                            strMessage = "Quantity to Hold should not be greater than Available DP Balance Quantity";
                            txtQuantity.Focus();
                            count = 1;
                            break;
                        }
                        bIsHoldChecked = true;

                        if (txtQuantity.Text.Trim() != "")
                        {
                            count += 1;
                        }
                    }
                    else
                    {
                        count += 1;
                    }
                }

                if (count == 0)
                {
                    strMessage = "Please enter Quantity";
                }
            }
            else
            {
                // Controls are found by fixed cell position: chkHold in cell 6, chkRelease in 7,
                // txtQuantity in 8, and the balance as plain text in cell 5. Reordering grid
                // columns breaks these lookups.
                foreach (GridViewRow row in gvHoldingView.Rows)
                {
                    CheckBox chkHold = (CheckBox)row.Cells[6].FindControl("chkHold");
                    CheckBox chkRelease = (CheckBox)row.Cells[7].FindControl("chkRelease");
                    TextBox txtQuantity = (TextBox)row.Cells[8].FindControl("txtQuantity");

                    // A ticked Release box in any row ends hold validation at once. The box is
                    // unticked and focus moves to that row's Hold box.
                    if (chkRelease.Checked == true)
                    {
                        strMessage = "Please select Hold for Hold Request";
                        chkRelease.Checked = false;
                        chkHold.Focus();
                        break;
                    }

                    // Only rows with Hold ticked are checked; unticked rows are ignored whatever
                    // their quantity box holds.
                    if (chkHold.Checked == true)
                    {
                        if (bIsHoldAllScripsSelected == false)
                        {
                            if (txtQuantity.Text.Trim() == "")
                            {
                                strMessage = "Please enter Quantity";
                                txtQuantity.Focus();
                                break;
                            }
                            else if (IsNumeric(txtQuantity.Text.Trim()) == false)
                            {
                                strMessage = "Please enter valid Quantity";
                                txtQuantity.Text = "";
                                txtQuantity.Focus();
                                break;
                            }
                            else if (Convert.ToInt32(txtQuantity.Text.Trim()) <= 0)
                            {
                                strMessage = "Please enter Quantity greater than 0";
                                txtQuantity.Text = "";
                                txtQuantity.Focus();
                                break;
                            }
                            else if (Convert.ToInt32(txtQuantity.Text.Trim()) > Convert.ToInt32(row.Cells[5].Text.Trim()))
                            {
                                strMessage = "Quantity to Hold should not be greater than Available DP Balance Quantity";
                                txtQuantity.Focus();
                                break;
                            }
                        }
                        bIsHoldChecked = true;
                    }
                }

                // The empty-message test keeps a specific per-row error from being replaced. If no
                // row was ticked, including an empty grid, the user is asked to select Hold.
                if (!bIsHoldChecked && strMessage == string.Empty)
                {
                    strMessage = "Please select Hold for Hold Request";
                }
            }

            // The result depends only on the message, so every failure path above must leave a
            // non-blank message.
            if (strMessage.Trim() != "")
            {
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "CheckValidationsForHold", ex.ToString(), "DP");
            strMessage = "Error occurred, Please contact administrator";
            return false;
        }
    }

    /// <summary>
    /// Mirrors CheckValidationsForHold with the roles swapped. The radio and check-box tests are
    /// reversed, and the upper bound is the blocked quantity: lblDPBlockedQty on the mobile path
    /// and cell 4 on the desktop path, rather than the balance.
    /// </summary>
    private bool CheckValidationsForRelease(out string strMessage, bool bIsReleaseAllScripsSelected)
    {
        strMessage = "";

        try
        {
            bool bIsReleaseChecked = false;

            if (hidProduct.Value.ToUpper() == "IWIN" || hidProduct.Value.ToUpper() == "NET.NET HT MOBILE" ||
                hidProduct.Value.ToUpper() == "APIMOBILE" || (hidProduct.Value.ToUpper() == "WMS" && Utility.DetectMobileDevice(true)))
            {
                int count = 0;
                foreach (GridViewRow row in gvHoldingView.Rows)
                {
                    TextBox txtQuantity = (TextBox)row.FindControl("txtQuantity");

                    // As in the hold check, this sits inside the loop, so an empty grid falls
                    // through to "Please enter Quantity".
                    if (rbReleaseRequest.Checked == false || rbHoldRequest.Checked == true)
                    {
                        strMessage = "Please select Release for Release Request";
                        count = 1;
                        break;
                    }

                    if (bIsReleaseAllScripsSelected == false)
                    {
                        if (txtQuantity.Text.Trim() != string.Empty && IsNumeric(txtQuantity.Text.Trim()) == false)
                        {
                            strMessage = "Please enter valid Quantity";
                            txtQuantity.Text = "";
                            txtQuantity.Focus();
                            count = 1;
                            break;
                        }
                        else if (txtQuantity.Text.Trim() != string.Empty && Convert.ToInt32(txtQuantity.Text.Trim()) <= 0)
                        {
                            strMessage = "Please enter Quantity greater than 0";
                            txtQuantity.Text = "";
                            txtQuantity.Focus();
                            count = 1;
                            break;
                        }
                        else if (txtQuantity.Text.Trim() != string.Empty && Convert.ToInt32(txtQuantity.Text.Trim()) > Convert.ToInt32(((HtmlGenericControl)row.FindControl("lblDPBlockedQty")).InnerText))
                        {
                            strMessage = "Quantity to Release should not be greater than Blocked Quantity";
                            txtQuantity.Focus();
                            count = 1;
                            break;
                        }
                        bIsReleaseChecked = true;

                        if (txtQuantity.Text.Trim() != "")
                        {
                            count += 1;
                        }
                    }
                    else
                    {
                        count += 1;
                    }
                }

                if (count == 0)
                {
                    strMessage = "Please enter Quantity";
                }
            }
            else
            {
                foreach (GridViewRow row in gvHoldingView.Rows)
                {
                    CheckBox chkHold = (CheckBox)row.Cells[6].FindControl("chkHold");
                    CheckBox chkRelease = (CheckBox)row.Cells[7].FindControl("chkRelease");
                    TextBox txtQuantity = (TextBox)row.Cells[8].FindControl("txtQuantity");

                    // Any ticked Hold box aborts release validation, unticks Hold and focuses that
                    // row's Release box.
                    if (chkHold.Checked == true)
                    {
                        strMessage = "Please select Release for Release Request";
                        chkHold.Checked = false;
                        chkRelease.Focus();
                        break;
                    }

                    if (chkRelease.Checked == true)
                    {
                        if (bIsReleaseAllScripsSelected == false)
                        {
                            if (txtQuantity.Text.Trim() == "")
                            {
                                strMessage = "Please enter Quantity";
                                txtQuantity.Focus();
                                break;
                            }
                            else if (IsNumeric(txtQuantity.Text.Trim()) == false)
                            {
                                strMessage = "Please enter valid Quantity";
                                txtQuantity.Text = "";
                                txtQuantity.Focus();
                                break;
                            }
                            else if (Convert.ToInt32(txtQuantity.Text.Trim()) <= 0)
                            {
                                strMessage = "Please enter Quantity greater than 0";
                                txtQuantity.Text = "";
                                txtQuantity.Focus();
                                break;
                            }
                            else if (Convert.ToInt32(txtQuantity.Text.Trim()) > Convert.ToInt32(row.Cells[4].Text.Trim()))
                            {
                                strMessage = "Quantity to Release should not be greater than Blocked Quantity";
                                txtQuantity.Focus();
                                break;
                            }
                        }
                        bIsReleaseChecked = true;
                    }
                }

                // Reached with an empty message only when no Release box was ticked, including an
                // empty grid.
                if (!bIsReleaseChecked && strMessage == string.Empty)
                {
                    strMessage = "Please select Release for Release Request";
                }
            }

            if (strMessage.Trim() != "")
            {
                return false;
            }

            return true;
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "CheckValidationsForRelease", ex.ToString(), "DP");
            strMessage = "Error occurred, Please contact administrator";
            return false;
        }
    }

    /// <summary>
    /// Accepts only values that round-trip through double without a decimal point. "12" gives "12"
    /// and returns true. "1.5" gives "1.5" and returns false. Text that does not parse throws and
    /// returns false.
    /// </summary>
    public static bool IsNumeric(string sData)
    {
        try
        {
            // Double formatting keeps whole numbers of up to 15 digits free of a dot, so
            // "123456789" stays "123456789" and returns true. A negative such as "-5" has no dot
            // and returns true; the later "greater than 0" check rejects it.
            if (Convert.ToDouble(sData).ToString().IndexOf(".") > 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// bCheck sets the visibility of the grid and the request buttons, with bank-specific
    /// overrides. When DP_ARIHANT_SIBHOLD is "ON" and the bank id is "SIB", gvSIBHoldingView takes
    /// the grid's place, and all four buttons are hidden whatever bCheck is.
    /// </summary>
    private void EnableDisableControls(bool bCheck)
    {
        try
        {
            if (PGConfigManager.DP_ARIHANT_SIBHOLD == "ON" && hidBankId.Value.Trim() == "SIB")
            {
                gvHoldingView.Visible = false;
                gvSIBHoldingView.Visible = bCheck;
                btnHoldRequest.Visible = false;
                btnReleaseRequest.Visible = false;
                btnHoldAllRequest.Visible = false;
                btnReleaseAllRequest.Visible = false;
            }
            else
            {
                gvHoldingView.Visible = bCheck;
            }

            // Repeats the SIB condition and adds the UCOHOLDSYNC bank id, so the buttons stay
            // hidden for either case. In every other case Hold and Release follow bCheck, and the
            // two "All" buttons appear only for bank id "BOB".
            if (hidBankId.Value.Trim() == FT.Constant.Constants.C_S_BANK_ID_UCOHOLDSYNC || (PGConfigManager.DP_ARIHANT_SIBHOLD == "ON" && hidBankId.Value.Trim() == "SIB"))
            {
                btnHoldRequest.Visible = false;
                btnReleaseRequest.Visible = false;
                btnHoldAllRequest.Visible = false;
                btnReleaseAllRequest.Visible = false;
            }
            else
            {
                btnHoldRequest.Visible = bCheck;
                btnReleaseRequest.Visible = bCheck;

                // Must run after the assignment above; otherwise DP_RELEASE_VISIBLE "OFF" would be
                // undone by bCheck.
                if (ConfigManager.DP_RELEASE_VISIBLE == "OFF")
                {
                    btnReleaseRequest.Visible = false;
                }
                if (hidBankId.Value.Trim() == "BOB")
                {
                    btnHoldAllRequest.Visible = bCheck;
                    btnReleaseAllRequest.Visible = bCheck;
                }
                else
                {
                    btnHoldAllRequest.Visible = false;
                    btnReleaseAllRequest.Visible = false;
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "EnableDisableControls", ex.ToString(), "DP");
        }
    }

    /// <summary>
    /// Reads Session entries, not the request query string. Returns "N" when UserID, GroupId,
    /// Product and ManagerId are all present, and "E" when any of them is missing or an exception
    /// occurs. SessionID, DealerCode and GroupCode are optional and are only logged when absent.
    /// The values are copied into page fields and hidden inputs, which the queries read later.
    /// </summary>
    private string CheckQueryString()
    {
        string strReturnVal = "N";

        try
        {
            string strQueryStringValues = "";

            // Each missing required key overwrites lblErrMsg, so with UserID and Product both
            // missing the label shows only the Product message.
            if (Session["UserID"] != null)
            {
                strDealerID = Convert.ToString(Session["UserID"]);
                strQueryStringValues += " UserId:" + strDealerID.Trim();
            }
            else
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "CheckQueryString", "User Id is not passed in QueryString", "DP");
                lblErrMsg.Text = "User Id is not passed in QueryString";
                strReturnVal = "E";
            }

            if (Session["GroupId"] != null)
            {
                strGroupID = Session["GroupId"].ToString().Trim();
                strQueryStringValues += " GroupId:" + strGroupID.Trim();
            }
            else
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "CheckQueryString", "Group Id is not passed in QueryString", "DP");
                lblErrMsg.Text = "Group Id is not passed in QueryString";
                strReturnVal = "E";
            }

            if (Session["Product"] != null)
            {
                strProduct = Session["Product"].ToString().Trim();
                strQueryStringValues += " Product:" + strProduct.Trim();
            }
            else
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "CheckQueryString", "Product is not passed in QueryString", "DP");
                lblErrMsg.Text = "Product is not passed in QueryString";
                strReturnVal = "E";
            }

            if (Session["ManagerId"] != null)
            {
                strManagerId = Session["ManagerId"].ToString().Trim();
                strQueryStringValues += " ManagerId:" + strManagerId.Trim();
            }
            else
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "CheckQueryString", "Manager Id is not passed in QueryString", "DP");
                lblErrMsg.Text = "Manager Id is not passed in QueryString";
                strReturnVal = "E";
            }

            if (Session["SessionID"] != null)
            {
                strKey = Session["SessionID"].ToString().Trim();
                strQueryStringValues += " Key:" + strKey.Trim();

                Session["OCSessionId"] = Session["SessionID"];
                Session["ChkSessionId"] = Session["SessionID"];
            }
            else
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "CheckQueryString", "Key is not passed in QueryString", "DP");
                strQueryStringValues += " Key:";
            }

            if (Session["DealerCode"] != null)
            {
                strDealerCode = Session["DealerCode"].ToString().Trim();
                // This entry is appended without the leading space the other entries use;
                // strQueryStringValues is only built up here and not written anywhere in this
                // method.
                strQueryStringValues += "DealerCode:" + strDealerCode.Trim();
            }
            else
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "CheckQueryString", "DealerCode is not passed in QueryString", "DP");
                strQueryStringValues += " DealerCode : ";
            }

            if (Session["GroupCode"] != null)
            {
                strGroupCode = Session["GroupCode"].ToString().Trim();
                strQueryStringValues += " GroupCode:" + strGroupCode.Trim();
            }
            else
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "CheckQueryString", "GroupCode is not passed in QueryString", "DP");
                strQueryStringValues += " strGroupCode:";
            }

            // Runs whether or not SessionID exists. Convert.ToString of a missing entry gives an
            // empty string, so both keys get "" in that case and the trimmed value otherwise.
            Session["OCSessionId"] = Convert.ToString(Session["SessionID"]).Trim();
            Session["ChkSessionId"] = Convert.ToString(Session["SessionID"]).Trim();

            // If a required session key was missing and its page field is null, Trim throws here
            // and the catch returns "E".
            hidUserId.Value = strDealerID.Trim();
            hidGroupId.Value = strGroupID.Trim();
            hidUserCode.Value = strDealerCode.Trim();
            hidGroupCode.Value = strGroupCode.Trim();
            hidManagerId.Value = strManagerId.Trim();
            hidKey.Value = strKey.Trim();
            hidProduct.Value = strProduct.Trim();

            // SSO_PRODUCT_LIST is keyed by upper-case product. When the product is listed, a User
            // built from the session values is stored under "NetNetUser".
            if (GenericConfigManager.SSO_PRODUCT_LIST.ContainsKey(strProduct.ToUpper()))
            {
                User objSSOUser = new User(strDealerID, strGroupID, strDealerCode, strGroupCode, "", "", false);
                SessionManager.AddSession("NetNetUser", objSSOUser);
            }
            LogWriter.WriteLog("DPHoldingView.aspx", "CheckQueryString- Dealer Code", hidUserCode.Value, "DP");
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "CheckQueryString", ex.ToString(), "DP");
            strReturnVal = "E";
        }

        return strReturnVal;
    }

    /// <summary>
    /// Builds a local User from the hidden ids only to get its OMConString. It then looks up dealer
    /// and group codes and writes them to the hidden inputs and Session. This local objUser hides
    /// the page field of the same name, so the field GetODINDPDetails reads is not set here.
    /// </summary>
    private void SetOdinInfo()
    {
        try
        {
            string strQuery = "";
            int retCode = 0;
            string retMsg = "";

            User objUser = new User(hidUserId.Value, hidGroupId.Value, false, true, "", "");
            strQuery = "Exec stp_GetDealerCodeDetails '" + hidUserId.Value.Trim().Replace("'", "''") + "', '" + hidGroupId.Value.Trim().Replace("'", "''") + "'";

            dataFetcher = new DataFetcher(objUser.UserInfo.OMConString);

            DataTable dt = dataFetcher.ExecuteTable(strQuery, ref retCode, ref retMsg, 0);

            dataFetcher.CloseConnection();

            if (retCode == 0)
            {
                // Only the first row is used, and Session is written only when the call succeeds
                // and returns a row. Note that OCSessionId is set to the user id here, while
                // CheckQueryString sets it from SessionID.
                if (dt.Rows.Count > 0)
                {
                    hidUserCode.Value = Convert.ToString(dt.Rows[0]["sDealerCode"]).Trim();
                    hidGroupCode.Value = Convert.ToString(dt.Rows[0]["sGroupCode"]).Trim();

                    Session["UserID"] = hidUserId.Value;
                    Session["OCSessionId"] = hidUserId.Value;
                    Session["GroupId"] = hidGroupId.Value;
                    Session["DealerCode"] = hidUserCode.Value;
                    Session["GroupCode"] = hidGroupCode.Value;
                }
            }
            else
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "SetOdinInfo", retMsg.Trim(), "DP");
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "SetOdinInfo", ex.ToString().Trim(), "DP");
        }
    }

    /// <summary>
    /// When DISPLAY_MAPPED_DP_BANK is "ON", it keeps only ODIN DP rows whose DP id has a mapping
    /// and stamps each kept row with the mapped bank id. It then keeps only active banks that some
    /// kept row points to. Example: ODIN DP ids A and B, mapping A to X, active banks X and Y: ODIN
    /// keeps A with bank X, and the bank list keeps X only.
    /// </summary>
    private void FillDPBankAndClientBeneficiaryId()
    {
        try
        {
            DataTable dtODINDP = GetODINDPDetails();
            // Clone copies only the schema, so ImportRow below adds rows with matching columns to
            // an empty table.
            DataTable dtODINMappedDP = dtODINDP.Clone();
            DataTable dtDP = FillActiveDPDetails();
            DataTable dtFilteredDPBanks = dtDP.Clone();
            if (GenericConfigManager.DISPLAY_MAPPED_DP_BANK == "ON")
            {
                DataTable dtMappedDPBanks = GetMappedDPBankNames();
                string bankId = null;
                foreach (DataRow dr in dtODINDP.Rows)
                {
                    // The mapping's "DP Id" is compared as stored against the upper-cased, trimmed
                    // sDPId, so mapping values in another case never match. When several mappings
                    // match, FirstOrDefault takes the first. The bank id is written into the
                    // source row before it is imported.
                    bankId = (from dp in dtMappedDPBanks.AsEnumerable() where dp.Field<string>("DP Id") == Convert.ToString(dr["sDPId"]).ToUpper().Trim() select dp.Field<string>("DP Bank Id")).FirstOrDefault();
                    if (bankId != null)
                    {
                        dr["sDPBankId"] = bankId;
                        dtODINMappedDP.ImportRow(dr);
                    }
                }
                // If GetMappedDPBankNames failed and returned an empty table, no ODIN row matched
                // above, so this loop keeps no bank and both lists end up empty.
                foreach (DataRow drBank in dtDP.Rows)
                {
                    string mappedBankId = (from dp in dtODINMappedDP.AsEnumerable() where dp.Field<string>("sDPBankId") == Convert.ToString(drBank["sDPBankId"]).ToUpper().Trim() select dp.Field<string>("sDPBankId")).FirstOrDefault();
                    if (mappedBankId != null)
                    {
                        dtFilteredDPBanks.ImportRow(drBank);
                    }
                }
            }
            else
            {
                dtODINMappedDP = dtODINDP;
                dtFilteredDPBanks = dtDP;
            }
            // The full mapped set goes to Session so the change handler can narrow it per bank
            // without querying again; the beneficiary list bound here is narrowed by the call at
            // the end.
            SessionManager.AddSession("ODINDPDetails", dtODINMappedDP);
            FillClientBeneficiaryIds(dtODINMappedDP);
            SessionManager.AddSession("DPBankDetails", dtFilteredDPBanks);

            ddlDPBank.DataSource = dtFilteredDPBanks;
            ddlDPBank.DataTextField = "sDPBankName";
            ddlDPBank.DataValueField = "sDPBankId";
            ddlDPBank.DataBind();

            // Selection priority is the hidden bank id, then the second item when exactly two
            // exist, then the first item when DP_DEFAULT_BANK is blank, then DP_DEFAULT_BANK
            // itself. A value not among the bound items makes the SelectedValue setter throw,
            // which lands in the catch and skips the handler call.
            if (hidBankId.Value != "")
            {
                ddlDPBank.SelectedValue = hidBankId.Value;
            }
            else if (ddlDPBank.Items.Count == 2)
            {
                ddlDPBank.SelectedIndex = 1;
            }
            else if (ConfigManager.DP_DEFAULT_BANK.Trim().Length == 0)
            {
                ddlDPBank.SelectedIndex = 0;
            }
            else
            {
                ddlDPBank.SelectedValue = ConfigManager.DP_DEFAULT_BANK.Trim();
            }

            // Invoked directly because setting the selection in code does not raise the event; the
            // handler never reads sender or e, so nulls are fine.
            ddlDPBank_SelectedIndexChanged(null, null);
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "FillDPBankAndClientBeneficiaryId", ex.ToString(), "DP");
        }
    }

    /// <summary>
    /// Binds a value of the form sDPId#nBeneficiaryAccountNumber, for example "IN300#1234", with
    /// display text from GetClientKey. Anything reading the selected value must split on "#". A
    /// null or empty table clears the list instead of binding.
    /// </summary>
    private void FillClientBeneficiaryIds(DataTable dtClientBeneficiaryId)
    {
        try
        {
            if (dtClientBeneficiaryId != null && dtClientBeneficiaryId.Rows.Count > 0)
            {
                DataTable dtmapping = new DataTable();
                DataRow dr = null;
                DataColumn dc = new DataColumn("BeneficiaryId", typeof(System.String));
                DataColumn dc2 = new DataColumn("ClientBeneficiaryId", typeof(System.String));
                dtmapping.Columns.Add(dc);
                dtmapping.Columns.Add(dc2);

                foreach (DataRow row in dtClientBeneficiaryId.Rows)
                {
                    dr = dtmapping.NewRow();
                    dr[0] = Convert.ToString(row["sDPId"]) + "#" + Convert.ToString(row["nBeneficiaryAccountNumber"]);
                    dr[1] = GetClientKey(row["sDPId"], row["nBeneficiaryAccountNumber"]);
                    dtmapping.Rows.Add(dr);
                }

                ddlClientBeneficiaryId.DataSource = dtmapping;
                ddlClientBeneficiaryId.DataTextField = "ClientBeneficiaryId";
                ddlClientBeneficiaryId.DataValueField = "BeneficiaryId";
                ddlClientBeneficiaryId.DataBind();
            }
            else
            {
                ddlClientBeneficiaryId.Items.Clear();
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "FillClientBeneficiaryIds", ex.ToString().Trim(), "DP");
        }
    }

    /// <summary>
    /// Queries the DP gateway database for active DP banks. On success it keeps only banks listed
    /// in DP_ALLOWEDBANKS, and a blank setting clears every row so no bank is offered. When retCode
    /// is non-zero, the table is returned as fetched, without this filter.
    /// </summary>
    private DataTable FillActiveDPDetails()
    {
        DataTable dtActiveDPDetails = new DataTable();
        try
        {
            string strQuery = "Exec stp_GetActiveDPDetails";
            int retCode = 0;
            string retMsg = string.Empty;

            dataFetcher = new DataFetcher(GenericConfigManager.DPGATEWAY_CONN_STRING);
            dtActiveDPDetails = dataFetcher.ExecuteTable(strQuery, ref retCode, ref retMsg, 0);
            dataFetcher.CloseConnection();

            if (retCode == 0)
            {
                if (dtActiveDPDetails != null)
                {
                    if (ConfigManager.DP_ALLOWEDBANKS.Trim().Length > 0)
                    {
                        DataView dv = dtActiveDPDetails.DefaultView;
                        // The bank ids are placed inside a DataView IN list; ToTable makes a new
                        // table holding just the filtered rows.
                        dv.RowFilter = "sDPBankId in (" + GenericMethods.FormatStringinInQueryFormat(ConfigManager.DP_ALLOWEDBANKS) + ")";
                        dtActiveDPDetails = dv.ToTable();
                    }
                    else
                    {
                        // Clearing rows keeps the columns, so the caller's Clone and the sDPBankId
                        // and sDPBankName bindings still work.
                        dtActiveDPDetails.Rows.Clear();
                    }
                }
            }
            else
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "FillActiveDPDetails", retMsg, "DP");
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "FillActiveDPDetails", ex.ToString(), "DP");
        }

        return dtActiveDPDetails;
    }

    /// <summary>
    /// Reads the selected bank's sDPBankCNTURL into strCNTURL and hidCNTURL. When the query fails
    /// or returns no row, both keep their previous values rather than being cleared.
    /// </summary>
    private void FillPNBCNTURL()
    {
        DataTable dt = new DataTable();
        try
        {
            string str = "";
            int retCode = 0;
            string retMsg = "";
            str = "Exec stp_GetDPDetails '" + ddlDPBank.SelectedValue.Trim().Replace("'", "''") + "'";
            retCode = 0; retMsg = "";

            dataFetcher = new DataFetcher(GenericConfigManager.DPGATEWAY_CONN_STRING);
            dt = dataFetcher.ExecuteTable(str, ref retCode, ref retMsg, 0);
            dataFetcher.CloseConnection();

            if (retCode == 0 && dt != null && dt.Rows.Count > 0)
            {
                strCNTURL = Convert.ToString(dt.Rows[0]["sDPBankCNTURL"]);
                hidCNTURL.Value = strCNTURL;
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "FillPNBCNTURL", ex.ToString(), "DP");
        }
    }

    /// <summary>
    /// Reads the DP-to-bank mapping from the web-admin database, passing arguments by position. The
    /// bond flag is 1 only when XPLAZA_ACTIVE_STATUS is "ON". On any error it logs and returns an
    /// empty table with no columns.
    /// </summary>
    public DataTable GetMappedDPBankNames()
    {
        DataTable dtDP = new DataTable();
        try
        {
            int bondActiveFlag = 0;

            if (ConfigManager.XPLAZA_ACTIVE_STATUS == "ON")
            {
                bondActiveFlag = 1;
            }

            Microsoft.Practices.EnterpriseLibrary.Data.Database database = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING, true);
            dtDP = database.ExecuteDataSet("stp_WAGetDPList", "", "", "", 1, "", "", bondActiveFlag, "", "-1").Tables[0];
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "GetMappedDPBankNames", ex.ToString().Trim(), "DP");
        }
        return dtDP;
    }

    /// <summary>
    /// In mapped mode with the session table present, it rebinds beneficiary ids to the rows whose
    /// sDPBankId exactly equals the selected value, with no trimming or case folding. Otherwise the
    /// beneficiary list is left as it was. The CNT URL is reloaded in either case.
    /// </summary>
    protected void ddlDPBank_SelectedIndexChanged(object sender, EventArgs e)
    {
        try
        {
            if (GenericConfigManager.DISPLAY_MAPPED_DP_BANK == "ON" && SessionManager.GetSessionObject("ODINDPDetails") != null)
            {
                DataTable dtODINMappedDP = null;
                DataTable dtODINMappedDPMaster = ((DataTable)SessionManager.GetSessionObject("ODINDPDetails"));

                dtODINMappedDP = dtODINMappedDPMaster.Clone();

                foreach (DataRow drmappedDP in dtODINMappedDPMaster.Rows)
                {
                    if (Convert.ToString(drmappedDP["sDPBankId"]) == ddlDPBank.SelectedValue)
                    {
                        dtODINMappedDP.ImportRow(drmappedDP);
                    }
                }

                FillClientBeneficiaryIds(dtODINMappedDP);
            }
            FillPNBCNTURL();
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "ddlDPBank_SelectedIndexChanged", ex.ToString().Trim(), "DP");
        }
    }
}
