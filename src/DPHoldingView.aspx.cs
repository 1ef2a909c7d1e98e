/*
 * Code-behind for a depository holdings page. On first load it copies user, group, bank and
 * product identifiers from the query string and session into hidden fields. It then records where
 * the request came from and does one of three things: follows a redirect, closes a pop-up, or
 * fills the bank list and disclaimer. When a message type is present in the query string, it
 * reloads holdings and shows an alert built from a hold/release response list kept in session,
 * then clears that list. The tail of Page_Load runs on every request; any exception is logged and
 * sends the user to Error.aspx.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using FT;
using FT.DP;
using FT.GenericBL;
using FTWebControl;

public partial class DPGateway_DPHoldingView : BasePage, System.Web.SessionState.IRequiresSessionState
{
    protected HtmlHead Head1;
    protected HtmlInputHidden hidUserId;
    protected HtmlInputHidden hidGroupId;
    protected HtmlInputHidden hidUserCode;
    protected HtmlInputHidden hidGroupCode;
    protected HtmlInputHidden hidManagerId;
    protected HtmlInputHidden hidKey;
    protected HtmlInputHidden hidProduct;
    protected HtmlInputHidden hidBankId;
    protected HtmlInputHidden hidHoldCount;
    protected HtmlInputHidden hidReturnURL;
    protected HtmlInputHidden hidBatchId;
    protected HtmlInputHidden hidbDPLevel;
    protected HtmlInputHidden hidbCipherLnkEnabled;
    protected HtmlInputHidden hidCipherValidity;
    protected HtmlInputHidden hidViewHoldBtnCaption;
    protected HtmlInputHidden hidISIN;
    protected HtmlInputHidden hidScrip;
    protected HtmlInputHidden hidCNTURL;
    protected HtmlInputHidden hidCNTProduct;
    protected HtmlInputHidden hidCSSFileName;
    protected HtmlInputHidden hidIsDPVendorMapped;
    protected UserControls_PopupHeader PopupHeader1;
    protected UserControls_DPNavigator DPMenus1;
    protected FTWebLabel Label1;
    protected FTWebLabel lblCipherMsg;
    protected HtmlGenericControl divDisplayCipher;
    protected HtmlInputPassword txtOtp;
    protected FTWebButton btnAuth;
    protected FTWebButton btnCancl;
    protected FTWebLinkButton hpGenerateCipher;
    protected HtmlGenericControl divGenCipher;
    protected FTWebLiteral tnc;
    protected HtmlGenericControl divDisclaimer;
    protected FTWebLabel lblResp;
    protected HtmlGenericControl dvResp;
    protected FTWebLabel selectBank;
    protected DropDownList ddlDPBank;
    protected FTWebLabel lblDPId;
    protected FTWebLiteral FTWebLiteral2;
    protected DropDownList ddlClientBeneficiaryId;
    protected FTWebLabel lblClientBeneficiaryId;
    protected FTWebButton btnViewHoldings;
    protected FTWebLabel lblErrMsg;
    protected FTWebLabel lblTotalValueTxt;
    protected FTWebLabel lblTotalValue;
    protected HtmlTableRow trTotalValue;
    protected UserControls_ScripSearchUC ScripSearchUC;
    protected FTWebButton btnSearch;
    protected FTWebLabel lblScripName;
    protected FTWebLabel lblQty;
    protected HtmlInputText txtQty;
    protected FTWebButton btnPNBHold;
    protected FTWebLabel lblOTP;
    protected HtmlInputText txtOPT;
    protected FTWebButton btnSubmit;
    protected ImageButton imgbtnExcel;
    protected ImageButton btnSIBExcel;
    protected GridView gvHoldingView;
    protected FTWebLabel lblDPErrMsg;
    protected HtmlInputRadioButton rbHoldRequest;
    protected HtmlInputRadioButton rbReleaseRequest;
    protected HtmlGenericControl divHoldReleaseM;
    protected FTWebButton btnHoldRequest;
    protected FTWebButton btnReleaseRequest;
    protected FTWebButton btnReleaseSubmit;
    protected FTWebButton btnHoldAllRequest;
    protected FTWebButton btnReleaseAllRequest;
    protected GridView gvSIBHoldingView;
    protected HtmlGenericControl CustArea10;
    protected HtmlForm frmDPHoldingViewA;

    /// <summary>
    /// Typed view of the request's profile, cast from Context.Profile, so page code can use
    /// DefaultProfile members directly.
    /// </summary>
    protected System.Web.Profile.DefaultProfile Profile
    {
        get { return ((System.Web.Profile.DefaultProfile)((this).Context.Profile)); }
    }

    /// <summary>
    /// Typed view of the running application object, cast from Context.ApplicationInstance.
    /// </summary>
    protected ASP.global_asax ApplicationInstance
    {
        get { return ((ASP.global_asax)(this.Context.ApplicationInstance)); }
    }

    private GenericDBManipulation.DataFetcher dataFetcher;
    private clsDPOMSRequest objOmsReq;
    protected User objUser;
    /// <summary>
    /// Filled from the logged-in user on first load and also written as a string into hidBDPLevel,
    /// so the rendered page carries the same flag.
    /// </summary>
    public bool bDPLevel;
    /// <summary>
    /// Copied from the logged-in user on first load and mirrored into hidbCipherLnkEnabled as
    /// "True" or "False".
    /// </summary>
    public bool bCipherLnkEnabled;
    /// <summary>
    /// Copied from the logged-in user on first load and mirrored into hidCipherValidity as its
    /// decimal text.
    /// </summary>
    public int CipherValidity;
    private clsDPResponse DPres;
    /// <summary>
    /// Set from Utility.DetectMobileDevice just before the request origin is logged, and passed
    /// along with it.
    /// </summary>
    private bool bIsMobileDevice;

    /// <summary>
    /// The whole body sits in one try block, so a failure at any step is logged and answered with a
    /// non-aborting redirect to Error.aspx instead of an error page.
    /// </summary>
    protected void Page_Load(object sender, System.EventArgs e)
    {
        try
        {
            // The statements up to the IsPostBack test run on every request, postbacks included,
            // so captions, styles and session-derived values are reset each time.
            Label1.Text = strOtpMsg.ToString();
            // The release-submit button is hidden with an inline style rather than Visible=false,
            // so it is still rendered and can be shown from the browser.
            btnReleaseSubmit.Style.Add("display", "none");
            passwordCaption = ConfigManager.ECIPHER_PASSWORD_CAPTION;
            hpGenerateCipher.Text = ConfigManager.GENERATE_CIPHER_CAPTION;
            btnAuth.Text = ConfigManager.AUTHENTICATE_BUTTON_CAPTION;
            lblScripName.Text = "";
            // Changing the bank drop-down calls the client-side OnChangeDPBank function with the
            // select element.
            ddlDPBank.Attributes.Add("onchange", "javascript:OnChangeDPBank(this);");
            hidViewHoldBtnCaption.Value = PGConfigManager.UCOHOLD_DP_BUTTON_CAPTION;
            btnSearch.Text = PGConfigManager.SEARCH_BUTTON_CAPTION;
            PopupHeader1.ShowLiveZillaSupport = false;
            // A product value stored in session by an earlier request wins over the hidden field's
            // posted value.
            if (Session["CNTProduct"] != null)
            {
                hidCNTProduct.Value = Session["CNTProduct"].ToString();
            }
            if (Session["DealerCode"] != null)
            {
                hidUserCode.Value = Session["DealerCode"].ToString();
            }
            trTotalValue.Style.Add("display", "none");
            btnHoldAllRequest.Text = ConfigManager.DP_BOB_HOLDALL_SCRIPS_BUTTON_TEXT;
            btnReleaseAllRequest.Text = ConfigManager.DP_BOB_RELEASEALL_SCRIPS_BUTTON_TEXT;
            btnSIBExcel.Visible = false;
            LogWriter.WriteLog("DPHoldingView.aspx", "Page_Load - Dealer Code", hidUserCode.Value, "DP");
            if (!Page.IsPostBack)
            {
                HtmlGenericControl footer = null;
                // Initial state for a fresh page: the quantity, OTP and their buttons are hidden
                // until later steps turn them on.
                EnableDisableControls(false);
                btnPNBHold.Visible = false;
                btnSubmit.Visible = false;
                txtOPT.Visible = false;
                txtQty.Visible = false;
                lblQty.Visible = false;
                lblOTP.Visible = false;
                // The upper-cased page file name picks the stylesheet; for example,
                // "/DPGateway/DPHoldingViewAM.aspx" yields "DPHOLDINGVIEWAM.ASPX" and so
                // stylesM.css. Any other name, including the empty string returned on failure,
                // uses styles.css from CSSFolder.
                String sPageName = CheckIfDalvezoAPIPage();

                if (sPageName == "DPHOLDINGVIEWA.ASPX")
                {
                    hidCSSFileName.Value = ConfigManager.CSS_NETNET_FOLDER_PATH + "RL/styles.css";
                }
                else if (sPageName == "DPHOLDINGVIEWAM.ASPX")
                {
                    hidCSSFileName.Value = ConfigManager.CSS_NETNET_FOLDER_PATH + "RL/stylesM.css";
                }
                else
                {
                    hidCSSFileName.Value = CSSFolder + "styles.css";
                }

                if (Request.QueryString["Product"] != null)
                {
                    // Only the first Product value seen in the session is kept; later query
                    // strings do not overwrite a non-empty session value. It is stored trimmed and
                    // upper-cased.
                    if (Session["CNTProduct"] == null || Session["CNTProduct"].ToString() == "")
                    {
                        Session["CNTProduct"] = Request.QueryString["Product"].ToUpper().Trim();
                    }
                    hidCNTProduct.Value = Session["CNTProduct"].ToString();
                }

                if (Request.QueryString["CallingDealerID"] != null)
                {
                    // As with the product, the calling dealer id is taken only while the session
                    // has none, and later read back into strCNTDealerId on every request.
                    if (Session["CallingDealerID"] == null || Session["CallingDealerID"].ToString() == "")
                    {
                        Session["CallingDealerID"] = Request.QueryString["CallingDealerID"];
                    }
                }

                // A msg parameter marks a return to this page after a request has been sent; the
                // identifiers are then read again from the query string.
                if (Request.QueryString["msg"] != null)
                {
                    // Restores the grid page the user was on. Convert.ToInt32 of a missing (null)
                    // value gives 0, so the second grid falls back to the first page.
                    if (Session["PageIndex"] != null)
                    {
                        gvHoldingView.PageIndex = Convert.ToInt32(Session["PageIndex"]);
                    }

                    gvSIBHoldingView.PageIndex = Convert.ToInt32(Session["PageIndex"]);

                    string strMsgType = Request.QueryString["msg"].Trim();

                    if (Request.QueryString["UserId"] != null)
                    {
                        strDealerID = Request.QueryString["UserId"].Trim();
                    }
                    // The hidden field is assigned even when UserId is absent, taking whatever
                    // strDealerID already holds; the group and bank ids below follow the same
                    // pattern.
                    hidUserId.Value = strDealerID;
                    if (Request.QueryString["GroupId"] != null)
                    {
                        strGroupID = Request.QueryString["GroupId"].Trim();
                    }
                    hidGroupId.Value = strGroupID;
                    if (Request.QueryString["BankId"] != null)
                    {
                        strBankID = Request.QueryString["BankId"].Trim();
                    }
                    hidBankId.Value = strBankID;
                    hidReturnURL.Value = "";
                    if (Request.QueryString["ProductId"] != null)
                    {
                        hidProduct.Value = Request.QueryString["ProductId"].Trim();
                    }
                    if (Request.QueryString["BankVendorMapped"] != null)
                    {
                        hidIsDPVendorMapped.Value = Request.QueryString["BankVendorMapped"].Trim();
                    }

                    // Runs only after the user, group and bank ids from the query string are in
                    // the hidden fields.
                    SetOdinInfo();
                    if (Request.QueryString["BatchId"] != null)
                    {
                        hidBatchId.Value = Request.QueryString["BatchId"];
                    }

                    // Redirect with endResponse false does not stop execution, so the checks and
                    // alerts below still run for this request before the browser follows the
                    // redirect.
                    if (Request.QueryString["BankId"] == "ING" && strMsgType.Trim() != "AERP")
                    {
                        Response.Redirect("DPRespSummary.aspx?BankId=ING&BatchId=" + hidBatchId.Value, false);
                    }
                    // Only these message types trigger a holdings reload; other msg values just
                    // restore identifiers and show any pending response alert.
                    if (strMsgType == "HDRP" || strMsgType == "HARP" || strMsgType == "HRRP" || strMsgType == "AERP" || strMsgType == "BITB206A")
                    {
                        LogWriter.WriteLog("DPHoldingView.aspx", "Page_Load - strMsgType", strMsgType, "DP");
                        GetHoldingView('N');
                    }

                    // For displaying the result message for BOB on holding and releasing scrips
                    if (Session["BOBBankResponseMsgs"] != null)
                    {
                        // The list's first item is the request type. With exactly two items, the
                        // second is a status compared case-insensitively: ["HOLD
                        // REQUEST","Success"] upper-cases to "SUCCESS" and shows PG32, while
                        // "FAILURE" for a release shows PG35.
                        strBOBResponseMsgs = (List<string>)(Session["BOBBankResponseMsgs"]);
                        string strRequestType = strBOBResponseMsgs.ElementAt(0);
                        if (strBOBResponseMsgs.Count == 2)
                        {
                            if (strRequestType == "HOLD REQUEST" && strBOBResponseMsgs.ElementAt(1).ToUpper() == "SUCCESS")
                            {
                                ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "Page_Load", "<script>alert('" + MsgManager.GetMsgCodeValue("PG32") + "');</script>");
                            }
                            else if (strRequestType == "RELEASE REQUEST" && strBOBResponseMsgs.ElementAt(1).ToUpper() == "SUCCESS")
                            {
                                ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "Page_Load", "<script>alert('" + MsgManager.GetMsgCodeValue("PG33") + "');</script>");
                            }
                            else if (strRequestType == "HOLD REQUEST" && strBOBResponseMsgs.ElementAt(1).ToUpper() == "FAILURE")
                            {
                                ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "Page_Load", "<script>alert('" + MsgManager.GetMsgCodeValue("PG34") + "');</script>");
                            }
                            else if (strRequestType == "RELEASE REQUEST" && strBOBResponseMsgs.ElementAt(1).ToUpper() == "FAILURE")
                            {
                                ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "Page_Load", "<script>alert('" + MsgManager.GetMsgCodeValue("PG35") + "');</script>");
                            }
                            else
                            {
                                ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "Page_Load", "<script>alert('Error occurred');</script>");
                            }
                        }
                        else
                        {
                            // With any other count, the exact, case-sensitive item "Failure"
                            // decides. For example, ["RELEASE REQUEST","x","Failure"] shows PG37,
                            // while a hold list without "Failure" shows PG32. Any other first item
                            // gives the generic error alert.
                            if (strRequestType == "HOLD REQUEST" && strBOBResponseMsgs.Contains("Failure"))
                            {
                                ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "Page_Load", "<script>alert('" + MsgManager.GetMsgCodeValue("PG36") + "');</script>");
                            }
                            else if (strRequestType == "RELEASE REQUEST" && strBOBResponseMsgs.Contains("Failure"))
                            {
                                ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "Page_Load", "<script>alert('" + MsgManager.GetMsgCodeValue("PG37") + "');</script>");
                            }
                            else if (strRequestType == "HOLD REQUEST" && !strBOBResponseMsgs.Contains("Failure"))
                            {
                                ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "Page_Load", "<script>alert('" + MsgManager.GetMsgCodeValue("PG32") + "');</script>");
                            }
                            else if (strRequestType == "RELEASE REQUEST" && !strBOBResponseMsgs.Contains("Failure"))
                            {
                                ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "Page_Load", "<script>alert('" + MsgManager.GetMsgCodeValue("PG33") + "');</script>");
                            }
                            else
                            {
                                ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "Page_Load", "<script>alert('Error occurred');</script>");
                            }
                        }
                        // Cleared after the alert is registered so that a refresh or later load
                        // does not show the same result again.
                        Session["BOBBankResponseMsgs"] = null;
                    }
                }
                else
                {
                    // A request without msg starts a new operation, so any leftover response list
                    // from a previous one is dropped.
                    Session["BOBBankResponseMsgs"] = null;   // Clear the session in case of new request
                    // For this product the identifiers are taken from the query string here; other
                    // products rely on CheckQueryString below.
                    if (Request.QueryString["Product"] != null && Request.QueryString["Product"].ToString().Trim() == "CNT")
                    {
                        if (Request.QueryString["UserId"] != null)
                        {
                            strDealerID = Request.QueryString["UserId"].Trim();
                        }
                        hidUserId.Value = strDealerID;
                        if (Request.QueryString["GroupId"] != null)
                        {
                            strGroupID = Request.QueryString["GroupId"].Trim();
                        }
                        hidGroupId.Value = strGroupID;
                        if (Request.QueryString["BankId"] != null)
                        {
                            strBankID = Request.QueryString["BankId"].Trim();
                        }
                        hidBankId.Value = strBankID;
                        hidReturnURL.Value = "";
                        SetOdinInfo();

                        // Logs the dealer code as it stands after SetOdinInfo, next to the earlier
                        // log written at the top of Page_Load.
                        LogWriter.WriteLog("DPHoldingView.aspx", "Page_Load - Dealer Code - after setodininfo", hidUserCode.Value, "DP");
                    }

                    if (Request.QueryString.Count > 0 && Request.QueryString["Product"] != null)
                    {
                        // Product names are compared in lower case against a fixed list; the three
                        // ".direct" entries are built by lower-casing a name and appending
                        // "direct". A match stores the caller's SessionID in session.
                        if (Request.QueryString["Product"].ToLower() == "phoenix" ||
                            (Request.QueryString["Product"].ToLower() == "jupiter" ||
                             (Request.QueryString["Product"].ToLower() == "wave" ||
                              (Request.QueryString["Product"].ToLower() == "NET.NET HT".ToLower() + "direct" ||
                               (Request.QueryString["Product"].ToLower() == "NET.NET HT TAB".ToLower() + "direct" ||
                                (Request.QueryString["Product"].ToLower() == "NET.NET HT MOBILE".ToLower() +
                                 "direct"))))))
                        {
                            Session["SessionID"] = Request.QueryString["SessionID"];
                        }
                    }

                    // A result of "E" ends Page_Load at once, skipping the request logging, the
                    // bank list and the per-request tail below.
                    if ("E" == CheckQueryString())
                    {
                        return;
                    }

                    clsDPSendRequest objDPSendRequest = new clsDPSendRequest();
                    // Keeps the path from "DPHOLD" onward, upper-cased, as the page name that is
                    // recorded. If the path does not contain it, IndexOf returns -1, Substring
                    // throws, and the outer catch redirects to Error.aspx.
                    strCallingFrom = (Request.Url.AbsolutePath).Substring((Request.Url.AbsolutePath).ToUpper().IndexOf("DPHOLD")).ToUpper();
                    bIsMobileDevice = Utility.DetectMobileDevice(true);
                    // Records the origin of a new request: the user and group ids and codes, the
                    // bank currently selected, the product, the page name and the mobile flag.
                    objDPSendRequest.InsertDPRequestInitiatedFrom(hidUserId.Value, hidGroupId.Value, hidUserCode.Value, hidGroupCode.Value, ddlDPBank.SelectedValue, hidProduct.Value,
                                                                  strCallingFrom, bIsMobileDevice);
                }

                // A dpreq parameter makes this page a pass-through. It registers a startup script
                // for the loading message, decodes the target, and returns before the user, bank
                // list and per-request tail are set up.
                if (Request.QueryString.Count > 0 && Request.QueryString["dpreq"] != null)
                {
                    ScriptManager.RegisterStartupScript(this, GetType(), "PHOENIX_LOADING_START",
                                                        "document.getElementById('wrapperPopup').style.display='none';document.getElementById('phoenixMessage').style.display='none';document.getElementById('phoenixSuccessMessage').innerHTML='PHOENIX_LOADING_START';",
                                                        true);
                    string path = Server.UrlDecode(Request.QueryString["dpreq"]);
                    // Only paths accepted by IsLocalRedirectPath are followed; anything else is
                    // logged and the page simply ends.
                    if (IsLocalRedirectPath(path))
                    {
                        Response.Redirect(path, false);
                    }
                    else
                    {
                        LogWriter.WriteLog("DPHoldingView.aspx", "Page_Load - dpreq not a local path", path, "DP");
                    }
                    return;
                }

                // Without dpreq, a ProductId from the same fixed product list means the work is
                // done. The startup script shows the completed message and closes the window, and
                // the method returns.
                if (Request.QueryString.Count > 0 && Request.QueryString["dpreq"] == null &&
                    Request.QueryString["ProductId"] != null)
                {
                    if (Request.QueryString["ProductId"].ToLower() == "phoenix" ||
                        (Request.QueryString["ProductId"].ToLower() == "jupiter" ||
                         (Request.QueryString["ProductId"].ToLower() == "wave" ||
                          (Request.QueryString["ProductId"].ToLower() == "NET.NET HT".ToLower() + "direct" ||
                           (Request.QueryString["ProductId"].ToLower() == "NET.NET HT TAB".ToLower() + "direct" ||
                            (Request.QueryString["ProductId"].ToLower() == "NET.NET HT MOBILE".ToLower() + "direct")))))
                        )
                    {
                        ScriptManager.RegisterStartupScript(this, GetType(), "PHOENIX_LOADING_COMPLETED",
                                                            "document.getElementById('wrapperPopup').style.display='none';document.getElementById('phoenixMessage').style.display='';document.getElementById('phoenixSuccessMessage').innerHTML='PHOENIX_LOADING_COMPLETED';window.close();",
                                                            true);
                        return;
                    }
                }


                // Get UserInformation
                if (SessionManager.GetLoggedinUser != null)
                {
                    objUser = SessionManager.GetLoggedinUser;

                }

                // With no logged-in user in session, one is built from the hidden-field
                // identifiers, stored in session and marked as not authenticated. The reads below
                // then go through SessionManager and find this object.
                if (objUser == null)
                {
                    objUser = new User(hidUserId.Value, hidGroupId.Value, hidUserCode.Value, hidGroupCode.Value, "", "", false);
                    SessionManager.AddSession("NetNetUser", objUser);
                    Utility.SetAuthenticationStatus(false);
                }

                bDPLevel = SessionManager.GetLoggedinUser.IsDPLevel;
                hidbDPLevel.Value = Convert.ToString(bDPLevel);
                bCipherLnkEnabled = SessionManager.GetLoggedinUser.IsCipherLnkEnabled;
                hidbCipherLnkEnabled.Value = Convert.ToString(bCipherLnkEnabled);
                CipherValidity = SessionManager.GetLoggedinUser.CipherValidity;
                hidCipherValidity.Value = Convert.ToString(CipherValidity);
                // The bank and beneficiary lists are filled only after the user and its DP-level
                // and cipher settings are known.
                FillDPBankAndClientBeneficiaryId();
                DataTable dtDisclaimers = new DataTable();


                // The disclaimer is written only when the page has a CustArea10 control and the
                // lookup returns at least one row; the text comes from the first row's second
                // column.
                if (FindControl("CustArea10") != null)
                {
                    dtDisclaimers = GenericMethods.GetDisclaimerDetails("DP");
                    if (dtDisclaimers.Rows.Count >= 1)
                    {
                        string sDisclaimer = dtDisclaimers.Rows[0][1].ToString();
                        footer = (HtmlGenericControl)FindControl("CustArea10");
                        footer.InnerHtml = sDisclaimer.ToString();
                    }
                }
            }
            // From here to the end of the try block, the code runs on every request that did not
            // return early above, including postbacks.
            CheckIfBankIsVendorMapped();
            if (Session["CallingDealerID"] != null)
            {
                strCNTDealerId = Session["CallingDealerID"].ToString();
            }
            ddlDPBank.Focus();
            lblErrMsg.Text = "";
            lblDPErrMsg.Text = "";
            // Published to the page each time so the client side always has the configured hold
            // count.
            hidHoldCount.Value = ConfigManager.DP_HOLD_COUNT.ToString().Trim();
            // Holdings are loaded automatically only for the "BOB" bank value and only when no msg
            // was passed; on a msg return, GetHoldingView has already loaded them.
            if (Request.QueryString["msg"] == null && ddlDPBank.SelectedItem.Value == "BOB")
            {
                LoadViewHoldings();
            }
            // Exactly one export button is visible: the separate one for the "SIB" value when its
            // setting is "ON", otherwise the standard Excel image button.
            if (ddlDPBank.SelectedItem.Value == "SIB" && PGConfigManager.DP_RALLETIX_SIBHOLD == "ON")
            {
                btnSIBExcel.Visible = true;
                imgbtnExcel.Visible = false;
            }
            else
            {
                btnSIBExcel.Visible = false;
                imgbtnExcel.Visible = true;
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "Page_Load", ex.ToString(), "DP");
            Response.Redirect("Error.aspx", false);
        }
    }

    private static bool IsLocalRedirectPath(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return false;
        }
        string candidate = url.Trim();
        // Checked on the trimmed value, so leading spaces cannot hide a "//" prefix.
        if (candidate.Any(char.IsControl) || candidate.StartsWith("//") || candidate.StartsWith("/\\") || candidate.StartsWith("\\"))
        {
            return false;
        }
        Uri parsed;
        return Uri.TryCreate(candidate, UriKind.Relative, out parsed);
    }

    /// <summary>
    /// Returns the request path from "DPHOLD" onward in upper case, such as "DPHOLDINGVIEWA.ASPX".
    /// It returns the empty string when there is no URL or the substring fails, for example when
    /// the path lacks "DPHOLD" and IndexOf returns -1.
    /// </summary>
    private string CheckIfDalvezoAPIPage()
    {
        string sURLFilename = string.Empty;
        try
        {
            if (Request.Url != null)
            {
                sURLFilename = (Request.Url.AbsolutePath).Substring((Request.Url.AbsolutePath).ToUpper().IndexOf("DPHOLD")).ToUpper();
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPTranReport.aspx", "CheckIfDalvezoAPIPage", ex.ToString(), "DP");
            sURLFilename = "";
        }
        return sURLFilename;
    }
}
