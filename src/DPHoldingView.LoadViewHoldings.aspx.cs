/*
 * Starts a holdings view for the demat account picked on the page. If the bank is vendor-mapped,
 * the work goes to FetchHoldingsfromNodeAPI. Otherwise the bank's settings are read from
 * stp_GetDPDetails, the user-to-account mapping is saved, the user's stored holdings for that bank
 * are deleted, and the code branches on the bank id. Depending on the bank, it either redirects
 * the browser with a query string built by clsDPSendRequest or hands a filled clsDPSendRequest to
 * a bank-specific Process method. Database failures and exceptions send the user to Error.aspx,
 * while input problems only set lblDPErrMsg.
 */
using System;
using System.Data;
using FT;
using FT.DP;
using GenericBL = FT.GenericBL;
using Constant = FT.Constant;

public partial class DPGateway_DPHoldingView : BasePage
{
    public void LoadViewHoldings()
    {
        // PageIndex is reset before any check runs, so it goes back to 0 even when the request
        // stops on a validation message.
        Session["PageIndex"] = 0;

        // Only two things set this flag: a non-zero error code from stp_GetDPDetails or a caught
        // exception. The finally block reads it to choose the Error.aspx redirect, so validation
        // failures leave it false and the page stays open with its message.
        bool isError = false;
        try
        {
            // Both "-" and an empty value mean that no bank was chosen. Either one gives the
            // "Please select DP Bank" message.
            if (ddlDPBank.SelectedValue.Trim() != "-" && ddlDPBank.SelectedValue.Trim() != "")
            {
                // The hidden field is compared with the exact lowercase string "true". Any other
                // value, "True" included, takes the database-driven path.
                if (hidIsDPVendorMapped.Value == "true")
                {
                    FetchHoldingsfromNodeAPI(1);
                }
                else
                {
                    // The bank id goes into the statement text after SqlQuote doubles its
                    // apostrophes.
                    string strQuery = "Exec stp_GetDPDetails '" + SqlQuote(ddlDPBank.SelectedValue.Trim()) + "'";
                    int errorCode = 0;
                    string errMsg = "";
                    // dataFetcher is a page member, not a local. It is created and closed here,
                    // then reassigned later for the delete.
                    dataFetcher = new GenericDBManipulation.DataFetcher(GenericBL.GenericConfigManager.DPGATEWAY_CONN_STRING);
                    DataTable dtDP = dataFetcher.ExecuteTable(strQuery, ref errorCode, ref errMsg);
                    dataFetcher.CloseConnection();

                    // The fetcher reports failure through errorCode, not by throwing. Zero is the
                    // only value treated as success.
                    if (errorCode == 0)
                    {
                        if (dtDP != null)
                        {
                            // Only the first row is read. Each value passes through
                            // Convert.ToString, so a DBNull column becomes an empty string rather
                            // than throwing.
                            string DPBankUrl = Convert.ToString(dtDP.Rows[0]["sDPBankURL"]);
                            string BrokerId = Convert.ToString(dtDP.Rows[0]["sBrokerId"]);
                            string DPBankId = Convert.ToString(dtDP.Rows[0]["sDPBankId"]);
                            string RelationId = Convert.ToString(dtDP.Rows[0]["sRelationId"]);
                            string DPReturnUrl = Convert.ToString(dtDP.Rows[0]["sDPReturnURL"]);

                            dtDP.Dispose();

                            // An empty URL stops processing with a message on the page. It does
                            // not go to the error page.
                            if (DPBankUrl.Trim() == "")
                            {
                                lblDPErrMsg.Text = "DP Bank URL not set";
                            }
                            else
                            {
                                // With no beneficiary entries in the list, nothing is saved or
                                // deleted and no request is sent.
                                if (ddlClientBeneficiaryId.Items.Count > 0)
                                {
                                    string[] arrDPId;
                                    // The selected value has the form "BeneficiaryId#ClientId".
                                    // For example, "IN300123#C001" gives BeneficiaryId "IN300123"
                                    // and ClientId "C001". A value with no '#' makes arrDPId[1]
                                    // throw, and the catch block then redirects to Error.aspx.
                                    arrDPId = ddlClientBeneficiaryId.SelectedValue.Split('#');

                                    string ClientId = arrDPId[1];
                                    string BeneficiaryId = arrDPId[0];

                                    string UserId = hidUserId.Value;

                                    // The alternate URL is used only when the config switch is
                                    // exactly "ON" and the beneficiary id starts with "IN". Even
                                    // then, the result table must contain a sMultiDPBankURL
                                    // column; otherwise the original URL is kept.
                                    if (GenericBL.PGConfigManager.DP_MULTIDP_URL_OPTION != null && GenericBL.PGConfigManager.DP_MULTIDP_URL_OPTION == "ON" && BeneficiaryId.StartsWith("IN"))
                                    {
                                        if (dtDP.Columns.Contains("sMultiDPBankURL"))
                                        {
                                            DPBankUrl = Convert.ToString(dtDP.Rows[0]["sMultiDPBankURL"]);
                                        }
                                    }

                                    LogWriter.WriteLog("DPHoldingView.aspx", "DP Bank details: Bank: " + DPBankId + " User Id: " + UserId + " DPId: " + BeneficiaryId + " ", "DP");

                                    //Store the User & DPIds mapping in DB for future LogIn allowance
                                    dataFetcher.ExecuteQuery("Exec stp_InsertDPUserDetails '" + SqlQuote(hidUserId.Value) + "', '" + SqlQuote(hidGroupId.Value) + "', '" + SqlQuote(ddlClientBeneficiaryId.SelectedItem.Text) + "'", ref errorCode, ref errMsg);

                                    // This delete runs for every bank id, known or not, and it
                                    // runs before any bank-specific request is built. It is keyed
                                    // by user, group and bank id, and each value is quoted through
                                    // SqlQuote.
                                    string strDeleteQuery = "Exec stp_DeleteHoldingView '" + SqlQuote(hidUserId.Value.Trim()) + "', '" + SqlQuote(hidGroupId.Value.Trim()) + "','" + SqlQuote(DPBankId) + "'";
                                    dataFetcher = new GenericDBManipulation.DataFetcher(GenericBL.GenericConfigManager.DPGATEWAY_CONN_STRING);
                                    dataFetcher.ExecuteQuery(strDeleteQuery, ref errorCode, ref errMsg);
                                    dataFetcher.CloseConnection();

                                    // For this id the message value is 5, and FormQueryString("1",
                                    // "") is appended after a "?". Because Response.Redirect is
                                    // called with false, the response is not ended and execution
                                    // goes on. This id matches none of the later checks, so
                                    // nothing else runs before the redirect.
                                    if (DPBankId == "PNB")
                                    {
                                        clsDPSendRequest objDPSendRequest_PNB = new clsDPSendRequest();
                                        objDPSendRequest_PNB.MessageValue = 5;
                                        objDPSendRequest_PNB.ClientId = ClientId.Trim();
                                        objDPSendRequest_PNB.BrokerId = BrokerId.Trim();
                                        objDPSendRequest_PNB.DPBenificiaryId = BeneficiaryId.Trim();
                                        string Holdingurl_PNB = objDPSendRequest_PNB.FormQueryString("1", "");
                                        DPBankUrl = DPBankUrl + "?" + Holdingurl_PNB;
                                        LogWriter.WriteLog("DPHoldingView.aspx", "HOLDINGS VIEW REQUEST", DPBankUrl, "DP");
                                        Response.Redirect(DPBankUrl, false);
                                    }


                                    // Here DPBenificiaryId takes the ClientId, not the
                                    // BeneficiaryId. The transaction reference number is taken
                                    // from the user id.
                                    if (DPBankId == Constant.Constants.C_S_BANK_ID_UCOHOLDSYNC)
                                    {
                                        clsDPSendRequest objDPSendRequest_UCO = new clsDPSendRequest();
                                        objDPSendRequest_UCO.ClientId = ClientId.Trim();
                                        objDPSendRequest_UCO.BrokerId = BrokerId.Trim();
                                        objDPSendRequest_UCO.DPBenificiaryId = ClientId.Trim();
                                        objDPSendRequest_UCO.UserId = hidUserId.Value;
                                        objDPSendRequest_UCO.TransactionReferenceNo = objDPSendRequest_UCO.GetDPTransactionRefNo(hidUserId.Value);

                                        // The bank account number comes from a different database,
                                        // the WEBADMIN connection string, looked up by user, this
                                        // bank constant and group.
                                        Microsoft.Practices.EnterpriseLibrary.Data.Database database = Microsoft.Practices.EnterpriseLibrary.Data.DatabaseFactory.CreateDatabase(GenericBL.GenericConfigManager.WEBADMIN_CONN_STRING, enableQuerySchemaCaching: true);
                                        DataSet dsBankDetails = database.ExecuteDataSet("stp_GetUserBankDetailsForPG", new object[] { hidUserId.Value, Constant.Constants.C_S_BANK_ID_UCOHOLDSYNC, hidGroupId.Value });

                                        // When no row comes back, the account number is set to "0"
                                        // and the request still goes ahead.
                                        if (dsBankDetails != null && dsBankDetails.Tables.Count > 0 && dsBankDetails.Tables[0].Rows.Count > 0)
                                        {
                                            objDPSendRequest_UCO.BankAccountNo = Convert.ToString(dsBankDetails.Tables[0].Rows[0]["sAccountNo"]);
                                        }
                                        else
                                        {
                                            objDPSendRequest_UCO.BankAccountNo = "0";
                                        }

                                        // The final target is built from the bank URL B and the
                                        // query string Q. It becomes
                                        // RequestUCOHoldSync.aspx?B&Q&UCOHoldSyncurl=B: the base
                                        // URL is both the start of the query and the value of its
                                        // own parameter. It is appended as it is, with no
                                        // encoding.
                                        string HoldingSyncurl = objDPSendRequest_UCO.FormQueryString("11", DPReturnUrl);
                                        string DPBankBaseUrl = DPBankUrl;
                                        DPBankUrl = DPBankUrl + "&" + HoldingSyncurl;
                                        DPBankUrl = DPBankUrl + "&UCOHoldSyncurl=" + DPBankBaseUrl;
                                        LogWriter.WriteLog("DPHoldingView.aspx", "HOLDINGS VIEW REQUEST", DPBankUrl, "DP");
                                        Response.Redirect("RequestUCOHoldSync.aspx?" + DPBankUrl, false);
                                    }
                                    else
                                    {
                                        // These eleven ids share a single request build. They
                                        // differ only in MessageVersion and in the dispatch at the
                                        // end.
                                        if (DPBankId == "BOM" || DPBankId == "SIB" || DPBankId == "CBI" || DPBankId == "OBC" || DPBankId == "HDFC" || DPBankId == "ANDHRA" || DPBankId == "UBI" || DPBankId == "BOB" || DPBankId == "AXISNSDL" || DPBankId == "AXISCDSL" || DPBankId == "SHCIL")
                                        {
                                            clsDPSendRequest objDPSendRequest = new clsDPSendRequest();

                                            objDPSendRequest.DPBankId = DPBankId;

                                            // Every id in the list gets this default version. The
                                            // last id in the list overwrites it just below.
                                            objDPSendRequest.MessageVersion = "DPIF0200";
                                            if (DPBankId == "SHCIL")
                                            {
                                                objDPSendRequest.MessageVersion = "DPISHCIL200";
                                            }
                                            objDPSendRequest.MessageType = "HDRQ";

                                            objDPSendRequest.RelationID = RelationId;
                                            objDPSendRequest.SystemID = BrokerId;
                                            objDPSendRequest.Exchange = "NSE";
                                            // In this format, colons come only between hour,
                                            // minute and second, and nothing separates the date
                                            // digits from the hour.
                                            objDPSendRequest.DateTime = System.DateTime.Now.ToString("yyyyMMddHH:mm:ss");
                                            objDPSendRequest.TransactionReferenceNo = objDPSendRequest.GetDPTransactionRefNo(hidUserId.Value);

                                            objDPSendRequest.DPBenificiaryId = BeneficiaryId;
                                            objDPSendRequest.ClientId = ClientId.Trim();
                                            // The same key is also copied into DematAccNo further
                                            // down. Both come from GetClientKey, called with the
                                            // beneficiary and client ids.
                                            objDPSendRequest.ClientKey = GetClientKey(BeneficiaryId, ClientId.Trim());

                                            // The first holdings page is always requested, with an
                                            // empty ISIN, so the request does not filter by
                                            // security.
                                            objDPSendRequest.CurrentPageNo = 1;
                                            objDPSendRequest.ISIN = string.Empty;

                                            objDPSendRequest.UserId = hidUserId.Value;
                                            objDPSendRequest.GroupId = hidGroupId.Value.Trim();
                                            objDPSendRequest.DematAccNo = objDPSendRequest.ClientKey;

                                            // Every target is the bank URL with "/HoldingDetails"
                                            // appended. One id goes to ProcessBOMRequest. The
                                            // others go to ProcessBankRequest, each with its own
                                            // code string passed through unchanged.
                                            if (DPBankId == "BOM")
                                            {
                                                ProcessBOMRequest(DPBankUrl + "/HoldingDetails", objDPSendRequest);
                                            }
                                            else if (DPBankId == "SIB")
                                            {
                                                ProcessBankRequest(DPBankUrl + "/HoldingDetails", "5", objDPSendRequest);
                                            }
                                            else if (DPBankId == "CBI")
                                            {
                                                ProcessBankRequest(DPBankUrl + "/HoldingDetails", "6", objDPSendRequest);
                                            }
                                            else if (DPBankId == "OBC")
                                            {
                                                ProcessBankRequest(DPBankUrl + "/HoldingDetails", "7", objDPSendRequest);
                                            }
                                            else if (DPBankId == "HDFC")
                                            {
                                                ProcessBankRequest(DPBankUrl + "/HoldingDetails", "8", objDPSendRequest);
                                            }
                                            else if (DPBankId == "ANDHRA")
                                            {
                                                ProcessBankRequest(DPBankUrl + "/HoldingDetails", "9", objDPSendRequest);
                                            }
                                            else if (DPBankId == "UBI")
                                            {
                                                ProcessBankRequest(DPBankUrl + "/HoldingDetails", "10", objDPSendRequest);
                                            }
                                            else if (DPBankId == "BOB")
                                            {
                                                ProcessBankRequest(DPBankUrl + "/HoldingDetails", "12", objDPSendRequest);
                                            }
                                            else if (DPBankId == "AXISNSDL")
                                            {
                                                ProcessBankRequest(DPBankUrl + "/HoldingDetails", "13", objDPSendRequest);
                                            }
                                            else if (DPBankId == "AXISCDSL")
                                            {
                                                ProcessBankRequest(DPBankUrl + "/HoldingDetails", "14", objDPSendRequest);
                                            }
                                            else if (DPBankId == "SHCIL")
                                            {
                                                ProcessBankRequest(DPBankUrl + "/HoldingDetails", "15", objDPSendRequest);
                                            }
                                        }
                                        else if (DPBankId == "FED")
                                        {
                                            // This request uses fixed-width fields. BrokerId is
                                            // padded to 10 characters and UserId to 16. PadRight
                                            // only lengthens, so longer values go out at their
                                            // full length.
                                            clsDPSendRequest objDPSendRequest = new clsDPSendRequest();
                                            // The SMID comes from GetDPSMID, called with the user
                                            // id and the bank id.
                                            objDPSendRequest.SMID = objDPSendRequest.GetDPSMID(hidUserId.Value, DPBankId);
                                            objDPSendRequest.BrokerId = BrokerId.Trim().PadRight(10, ' ');
                                            objDPSendRequest.MessageType = "BITB106A";
                                            // Unlike the list above, this timestamp has no
                                            // separators and is always 14 digits.
                                            objDPSendRequest.DateTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
                                            objDPSendRequest.DPBenificiaryId = BeneficiaryId.Trim();
                                            objDPSendRequest.ClientId = ClientId.Trim();
                                            objDPSendRequest.UserId = UserId.Trim().PadRight(16, ' ');

                                            // The name comes from the logged-in user in the
                                            // session, not from a control on the page.
                                            string strUserName = SessionManager.GetLoggedinUser.UserName.Trim();

                                            // The client name always ends up exactly 40 characters
                                            // long. A 45-character name is cut to its first 40,
                                            // and a 12-character name gets 28 trailing spaces.
                                            if (strUserName.Trim().Length > 40)
                                            {
                                                strUserName = strUserName.Substring(0, 40);
                                            }
                                            strUserName = strUserName.PadRight(40, ' ');

                                            objDPSendRequest.ClientName = strUserName;

                                            objDPSendRequest.BalanceType = "02";
                                            objDPSendRequest.Description = string.Empty;

                                            // For this id, the URL is logged here and the request
                                            // goes to ProcessFedBankRequest with the bank URL
                                            // unchanged, without "/HoldingDetails".
                                            LogWriter.WriteLog("DPHoldingView.aspx", "HOLDINGS VIEW REQUEST", DPBankUrl, "DP");

                                            ProcessFedBankRequest(DPBankUrl, objDPSendRequest);
                                        }
                                        else if (DPBankId.Trim() == "ING")
                                        {
                                            //Prepare the request to send
                                            clsDPSendRequest objDostRequest;

                                            // This request uses MessageVersion "DPIF0100",
                                            // MessageType "AERQ" and the fixed AuthCode "123". It
                                            // sets no DPBankId or DPBenificiaryId. The bank URL
                                            // goes to ProcessINGRequest as it is.
                                            objDostRequest = new clsDPSendRequest();
                                            objDostRequest.MessageVersion = "DPIF0100";
                                            objDostRequest.MessageType = "AERQ";
                                            objDostRequest.RelationID = RelationId;
                                            objDostRequest.SystemID = BrokerId;
                                            objDostRequest.DateTime = System.DateTime.Now.ToString("yyyyMMddHH:mm:ss");
                                            objDostRequest.TransactionReferenceNo = objDostRequest.GetDPTransactionRefNo(hidUserId.Value);

                                            objDostRequest.UserId = hidUserId.Value;
                                            objDostRequest.ClientId = ClientId.Trim();
                                            objDostRequest.AuthCode = "123";
                                            objDostRequest.ClientKey = GetClientKey(BeneficiaryId, ClientId.Trim());
                                            objDostRequest.CurrentPageNo = 1;

                                            ProcessINGRequest(DPBankUrl, objDostRequest);
                                        }
                                    }

                                }
                                else
                                {
                                    // This message is shown only when the beneficiary dropdown is
                                    // empty. By this point the bank lookup has already run.
                                    lblDPErrMsg.Text = "Beneficiary account is not mapped with the Client";
                                }
                            }
                        }
                    }
                    else
                    {
                        // Failures of stp_GetDPDetails are logged under the method name
                        // btnViewHoldings_Click, then left to the finally block to redirect.
                        LogWriter.WriteLog("DPHoldingView.aspx", "btnViewHoldings_Click", errMsg, "DP");
                        isError = true;
                    }
                }
            }
            else
            {
                // This is a validation path, so isError stays false and no redirect follows.
                lblDPErrMsg.Text = "Please select DP Bank";
            }
        }
        catch (Exception ex)
        {
            // Any exception inside the try sets the flag, including a missing '#' in the
            // beneficiary value or a missing column.
            isError = true;
            LogWriter.WriteLog("DPHoldingView.aspx", "btnViewHoldings_Click", ex.ToString(), "DP");
        }
        finally
        {
            // This runs after any bank redirect already set in the try. Here Response.Redirect is
            // also called with false, so the response is not ended.
            if (isError)
            {
                Response.Redirect("Error.aspx", false);
            }
        }
    }

    /// <summary>
    /// Returns an empty string for null and otherwise doubles every single quote, so "a'b" becomes
    /// "a''b". The result is meant to sit between the single quotes of the statements built above.
    /// </summary>
    private static string SqlQuote(string value)
    {
        if (value == null)
        {
            return string.Empty;
        }
        return value.Replace("'", "''");
    }
}
