/*
 * Code-behind for the holdings page. It sends depository requests to several bank back ends and
 * checks their replies. Each Process*Request method builds a request string with
 * clsDPSendRequest.FormQueryString, then calls the bank over HTTP or through the INGDPService
 * proxy, reading the whole reply as ASCII text. It turns escaped angle brackets back into XML and
 * validates the reply with CheckHoldingViewResponse or CheckINGHoldingViewResponse, which also
 * switch grid visibility and the lblDPErrMsg text. Only when that check passes is the reply handed
 * to AllDPResponse for processing. GetLTPFromScripISIN separately sends the holdings' ISINs to a
 * feed database to fetch last traded prices.
 */
using System;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Xml;

using FT;
using FT.DP;
using FT.GenericBL;
using FT.TradingBL;
using INGDPService;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Xml.Linq;

public partial class DPGateway_DPHoldingView : BasePage
{
    /// <summary>
    /// Builds an XML list of the holdings' ISIN codes plus the exchanges the logged-in user may
    /// use, and passes it to the stp_GetLTPUsingISIN procedure on the database named by
    /// strODINFEEDDBConn. The result is roughly &lt;ScripDetails&gt;&lt;Sequence
    /// ISINCode="..."/&gt;...&lt;ExchAllowed MktSegId="..."/&gt;&lt;/ScripDetails&gt; after an XML
    /// declaration. Any exception is logged and swallowed, so callers must check the returned
    /// DataSet's tables rather than expect an error.
    /// </summary>
    private DataSet GetLTPFromScripISIN(DataTable dtHoldings, string strODINFEEDDBConn)
    {
        // Starts as an empty DataSet, so a failure before ExecuteDataSet returns a set with no
        // tables instead of null.
        DataSet dsLTPValFromISIN = new DataSet();
        XmlDocument xmlDoc = new XmlDocument();
        try
        {
            int rowCount = 1;
            LogWriter.WriteLog("DPHoldingView.aspx", "GetLTPFromScripISIN", "Step1 - " + strODINFEEDDBConn, "DP");
            XmlNode docNode = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            xmlDoc.AppendChild(docNode);
            XmlNode xmlNodeParent = xmlDoc.CreateNode(XmlNodeType.Element, "ScripDetails", string.Empty);
            LogWriter.WriteLog("DPHoldingView.aspx", "GetLTPFromScripISIN", "Step2 - XmlRoot", "DP");
            // With a null or empty table the root element stays empty, yet the declaration plus an
            // empty <ScripDetails/> is still sent to the procedure.
            if (dtHoldings != null && dtHoldings.Rows.Count > 0)
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "GetLTPFromScripISIN", "Step3 - dtHoldings Row Count - " + dtHoldings.Rows.Count.ToString(), "DP");
                foreach (DataRow dr in dtHoldings.Rows)
                {
                    XmlElement xmlele = xmlDoc.CreateElement("Sequence");
                    xmlele.Attributes.Append(CommonMethods.CreateXmlAttribute(xmlDoc, "ISINCode", Convert.ToString(dr["sISINNo"])));

                    xmlNodeParent.AppendChild(xmlele);
                    rowCount++;
                }
                //Add Each Exchange Allowed - NSE/BSE/MCX
                XmlElement xmlExchAllowed;
                // ExchAllowed elements are added in NSE, BSE, MCX order, and only when the session
                // user exists and that segment's LoginAllowed entry is exactly "ON". A missing key
                // or any other value leaves the segment out.
                if (SessionManager.GetLoggedinUser != null)
                {
                    if (SessionManager.GetLoggedinUser.LoginAllowed.ContainsKey(((int)CMConstants.MKTSEGMENTID.CAPITAL_NSE).ToString()))
                    {
                        if (SessionManager.GetLoggedinUser.LoginAllowed[((int)CMConstants.MKTSEGMENTID.CAPITAL_NSE).ToString()] == "ON")
                        {
                            xmlExchAllowed = xmlDoc.CreateElement("ExchAllowed");
                            xmlExchAllowed.Attributes.Append(CommonMethods.CreateXmlAttribute(xmlDoc, "MktSegId", ((int)CMConstants.MKTSEGMENTID.CAPITAL_NSE).ToString()));

                            xmlNodeParent.AppendChild(xmlExchAllowed);
                        }
                    }
                    if (SessionManager.GetLoggedinUser.LoginAllowed.ContainsKey(((int)CMConstants.MKTSEGMENTID.CAPITAL_BSE).ToString()))
                    {
                        if (SessionManager.GetLoggedinUser.LoginAllowed[((int)CMConstants.MKTSEGMENTID.CAPITAL_BSE).ToString()] == "ON")
                        {
                            xmlExchAllowed = xmlDoc.CreateElement("ExchAllowed");
                            xmlExchAllowed.Attributes.Append(CommonMethods.CreateXmlAttribute(xmlDoc, "MktSegId", ((int)CMConstants.MKTSEGMENTID.CAPITAL_BSE).ToString()));

                            xmlNodeParent.AppendChild(xmlExchAllowed);
                        }
                    }
                    if (SessionManager.GetLoggedinUser.LoginAllowed.ContainsKey(((int)CMConstants.MKTSEGMENTID.CAPITAL_MCX).ToString()))
                    {
                        if (SessionManager.GetLoggedinUser.LoginAllowed[((int)CMConstants.MKTSEGMENTID.CAPITAL_MCX).ToString()] == "ON")
                        {
                            xmlExchAllowed = xmlDoc.CreateElement("ExchAllowed");
                            xmlExchAllowed.Attributes.Append(CommonMethods.CreateXmlAttribute(xmlDoc, "MktSegId", ((int)CMConstants.MKTSEGMENTID.CAPITAL_MCX).ToString()));

                            xmlNodeParent.AppendChild(xmlExchAllowed);
                        }
                    }
                }
            }
            // The root is appended only after all children are built, so InnerXml holds the
            // declaration followed by the complete element tree.
            xmlDoc.AppendChild(xmlNodeParent);
            LogWriter.WriteLog("DPHoldingView.aspx", "GetLTPFromScripISIN", "Step4 - xmlDoc.InnerXml - " + xmlDoc.InnerXml, "DP");

            //Get LTP Using ISINCode from ODINFEED DB
            Database db = DatabaseFactory.CreateDatabase(strODINFEEDDBConn, true);
            // The whole XML text goes to the stored procedure as its single parameter value.
            dsLTPValFromISIN = db.ExecuteDataSet("stp_GetLTPUsingISIN", xmlDoc.InnerXml);
            if (dsLTPValFromISIN != null && dsLTPValFromISIN.Tables.Count > 0)
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "GetLTPFromScripISIN", "Step5a - dsLTP - Row Count - " + dsLTPValFromISIN.Tables[0].Rows.Count, "DP");
            }
            else
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "GetLTPFromScripISIN", "Step5b - dsLTP - null", "DP");
            }
        }
        catch (Exception ex)
        {
            // Clears the partly built document; the returned DataSet is whatever was assigned
            // before the failure.
            xmlDoc.RemoveAll();
            LogWriter.WriteLog("DPHoldingView.aspx", "GetLTPFromScripISIN", ex.ToString(), "DP");
        }
        return dsLTPValFromISIN;
    }

    /// <summary>
    /// Sends one request to the target URL as a GET and reads the full reply. It cuts the DPIFTXN
    /// payload out of the reply wrapper and, if CheckHoldingViewResponse accepts it under the "BOM"
    /// id, passes it to AllDPResponse.ProcessDPResponse. Exceptions from the web call or the string
    /// cutting are not caught here and reach the caller.
    /// </summary>
    private void ProcessBOMRequest(string strTargetURL, clsDPSendRequest objDPRequest)
    {
        string strRequestParm = objDPRequest.FormQueryString("2", String.Empty);
        // The request parameter is URL-encoded because it rides in the query string under the name
        // sRequestParm.
        string strFinalRequest = strTargetURL + "?sRequestParm=" + HttpUtility.UrlEncode(strRequestParm);
        LogWriter.WriteLog("DPHoldingView.aspx", "RequestType : " + objDPRequest.MessageType, "\\nRequest to BOM : \\n" + strFinalRequest, "DP");

        Uri u = new Uri(strFinalRequest);
        var webRequest = (HttpWebRequest)WebRequest.Create(u);
        webRequest.Method = "GET";
        var webResponse = (HttpWebResponse)webRequest.GetResponse();
        BinaryReader reader = new BinaryReader(webResponse.GetResponseStream());

        string finalString = string.Empty;
        byte[] buffer;

        // Reads 4096-byte chunks until ReadBytes returns an empty array at end of stream. Each
        // chunk is decoded with Encoding.ASCII, so every non-ASCII byte becomes '?'.
        while (true)
        {
            buffer = reader.ReadBytes(4096);

            if (buffer.Length == 0)
                break;
            else
                finalString = finalString + Encoding.ASCII.GetString(buffer);
        }
        reader.Close();
        webResponse.Close();
        LogWriter.WriteLog("DPHoldingView.aspx", "btnViewHoldings_Click", "Unformatted Response from BOM: \\n" + finalString, "DP");

        // Format response from BOM
        string strFormattedResponse = finalString.Replace("&lt;", "<").Replace("&gt;", ">");
        // Keeps text from the first <DPIFTXN> up to the first </string> after it. For example,
        // "...&lt;DPIFTXN&gt;X&lt;/DPIFTXN&gt;</string>" becomes "<DPIFTXN>X</DPIFTXN>". If either
        // marker is absent, IndexOf gives -1 and Substring throws.
        int nIndex = strFormattedResponse.IndexOf("<DPIFTXN>");
        strFormattedResponse = strFormattedResponse.Substring(nIndex);
        nIndex = strFormattedResponse.IndexOf("</string>");
        strFormattedResponse = strFormattedResponse.Substring(0, nIndex);
        LogWriter.WriteLog("DPHoldingView.aspx", "btnViewHoldings_Click", "Response after formatting : \\n" + strFormattedResponse, "DP");

        NameValueCollection nvcResponse = new NameValueCollection();
        nvcResponse.Add("ResponseParameter", strFormattedResponse);

        // The response collection carries no MessageType entry, so the check takes its generic or
        // HDFC/BOB route, never the SHCIL holdings-count route.
        if (CheckHoldingViewResponse(nvcResponse, "BOM"))
        {
            AllDPResponse objRes = new AllDPResponse();
            objRes.ProcessDPResponse("BOM", nvcResponse, null);
        }
    }

    /// <summary>
    /// Calls the ING SOAP service at strTargetURL. It uses Basic credentials read from
    /// GetDPBankAuthDetails("ING") and an optional configured proxy. The web method depends on the
    /// message type: AERQ for balance, HARQ to add a hold, HRRQ to release one. The reply is
    /// unescaped and validated, then processed with the request's BatchId attached.
    /// </summary>
    private void ProcessINGRequest(string strTargetURL, clsDPSendRequest objDPRequest)
    {
        INGDPService.OSTDEBOSWSIService ingdpServices = new OSTDEBOSWSIService();
        ingdpServices.Url = strTargetURL;

        // When no auth row exists, the credential stays empty and no proxy is set, but the service
        // call still goes ahead.
        DataTable dtAuthDetail = GetDPBankAuthDetails("ING");
        NetworkCredential networkCredential = new NetworkCredential();
        if (dtAuthDetail.Rows.Count > 0)
        {
            networkCredential.UserName = Convert.ToString(dtAuthDetail.Rows[0]["sUserName"]);
            // The stored password is decrypted before use; only the user name comes straight from
            // the row.
            networkCredential.Password = FT.iNetNet.CommonMethods.Decrypting(Convert.ToString(dtAuthDetail.Rows[0]["sPassword"]));

            //Supporting ING request / response through proxy
            if (FT.GenericBL.PGConfigManager.PG_PROXY_IP.Trim() != String.Empty)
            {
                // The proxy is used only when PG_PROXY_IP is non-blank after trimming.
                // PG_PROXY_PORT must parse as an integer or Convert.ToInt32 throws.
                WebProxy myWebProxy = new WebProxy(PGConfigManager.PG_PROXY_IP.Trim(), Convert.ToInt32(FT.GenericBL.PGConfigManager.PG_PROXY_PORT));
                NetworkCredential myNetworkCredential = new NetworkCredential(PGConfigManager.PG_PROXY_USERNAME, PGConfigManager.PG_PROXY_PWD);
                LogWriter.WriteLog("DPHoldingView.cs", "ProcessINGRequest", "Proxy IP:" + PGConfigManager.PG_PROXY_IP + "Proxy UserName:" + PGConfigManager.PG_PROXY_USERNAME);
                myWebProxy.Credentials = myNetworkCredential;

                ingdpServices.Proxy = myWebProxy;
            }
        }
        System.Uri INGUri = new Uri(ingdpServices.Url);
        // Wraps the credential so that it is offered for this service URI under the Basic scheme.
        ICredentials credential = networkCredential.GetCredential(INGUri, "Basic");
        ingdpServices.Credentials = credential;

        // ServicePointManager is process-wide, so this callback applies to every later HTTPS
        // connection in the application, not just this service.
        System.Net.ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(customCertificateValidation);

        string finalString = string.Empty;

        // Each branch builds the request text with FormQueryString group "4". For any other
        // message type finalString stays empty, and the later LoadXml of "" throws inside the
        // check, which then returns false.
        if (objDPRequest.MessageType.Trim() == "AERQ")
        {
            string strRequestParm = objDPRequest.FormQueryString("4", String.Empty);

            // BALANCE QUERY REQUEST
            InquireAccountBalance requestObj = new InquireAccountBalance();
            requestObj.acctBalReq = strRequestParm;
            LogWriter.WriteLog("DPHoldingView.aspx", "ProcessINGRequest", "Account Bal Request Sent : \\n" + requestObj.acctBalReq, "DP");

            try
            {
                InquireAccountBalanceResponse responseObj = ingdpServices.InquireAccountBalance(requestObj);
                finalString = responseObj.@return;
                LogWriter.WriteLog("DPHoldingView.aspx", "ProcessINGRequest", "Account Bal Reponse Received : \\n" + responseObj.@return, "DP");
            }
            catch (Exception ex)
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "ProcessINGRequest", (ex.InnerException ?? ex).ToString(), "DP");
            }
        }
        else if (objDPRequest.MessageType.Trim() == "HARQ")
        {
            string strRequestParm = objDPRequest.FormQueryString("4", String.Empty);

            // HOLD QUERY REQUEST
            AddHold requestObj = new AddHold();
            requestObj.addHoldReq = strRequestParm;
            LogWriter.WriteLog("DPHoldingView.aspx", "ProcessINGRequest", "Hold Request Sent : \\n" + requestObj.addHoldReq, "DP");

            // Unlike the AERQ branch, the hold and release calls have no try/catch here, so
            // service faults propagate to the caller.
            AddHoldResponse responseObj = ingdpServices.AddHold(requestObj);
            finalString = responseObj.@return;
            LogWriter.WriteLog("DPHoldingView.aspx", "ProcessINGRequest", "Hold Reponse Received : \\n" + responseObj.@return, "DP");
        }
        else if (objDPRequest.MessageType.Trim() == "HRRQ")
        {
            string strRequestParm = objDPRequest.FormQueryString("4", String.Empty);

            // RELEASE QUERY REQUEST
            ReleaseHold requestObj = new ReleaseHold();
            requestObj.releaseHoldReq = strRequestParm;
            LogWriter.WriteLog("DPHoldingView.aspx", "ProcessINGRequest", "Release Request Sent : \\n" + requestObj.releaseHoldReq, "DP");

            ReleaseHoldResponse responseObj = ingdpServices.ReleaseHold(requestObj);
            finalString = responseObj.@return;
            LogWriter.WriteLog("DPHoldingView.aspx", "ProcessINGRequest", "Release Response Received : \\n" + responseObj.@return, "DP");
        }

        // Format INg Response
        string strFormattedResponse = finalString.Replace("&lt;", "<").Replace("&gt;", ">");
        // The unescaped text is logged and later processed, while the check below is given the raw
        // finalString.
        LogWriter.WriteLog("DPHoldingView.aspx", "ProcessINGRequest", "Response after formatting : \\n" + strFormattedResponse, "DP");

        // ReqBatchId is set before ProcessINGResponse so the processor can tie the reply to the
        // batch that sent it.
        if (CheckINGHoldingViewResponse(finalString, objDPRequest.MessageType))
        {
            AllDPResponse objRes = new AllDPResponse();
            objRes.ReqBatchId = objDPRequest.BatchId;
            objRes.ProcessINGResponse(strFormattedResponse);
        }
    }

    /// <summary>
    /// Accepts a server certificate only when the SSL policy check reported no errors.
    /// </summary>
    private static bool customCertificateValidation(object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors error)
    {
        return error == SslPolicyErrors.None;
    }

    /// <summary>
    /// Parses the reply XML and pulls a response code and message from the element layout used by
    /// the given bank id. On success it shows one of the two holdings grids; otherwise it hides
    /// both and puts the message in lblDPErrMsg. It returns false on a failed code or any parse
    /// exception. When several matching elements exist, each loop keeps the values of the last one.
    /// </summary>
    private bool CheckHoldingViewResponse(NameValueCollection nvcResponse, string strDPBankId)
    {
        bool isSuccess = false;

        try
        {
            // The reply must be well-formed XML; LoadXml throws otherwise and the catch returns
            // false.
            string strResp = nvcResponse["ResponseParameter"];
            string strErrorCode = string.Empty;
            string strErrorMessage = string.Empty;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strResp);

            // For these two ids, MSGTP from the last TXNHDR picks the detail element. HDRP and
            // AERP read TXNDTL1, except under BOB, which reads TXNDTL; HARP and HRRP read TXNDTL.
            // Any other MSGTP leaves xmlNodeList null, so the foreach throws and the catch returns
            // false.
            if (strDPBankId == "HDFC" || strDPBankId == "BOB")
            {
                string strMsgtp = string.Empty;
                XmlNodeList xmlNodeTxnHdr = xmlDoc.GetElementsByTagName("TXNHDR");

                foreach (XmlNode x in xmlNodeTxnHdr)
                {
                    XmlElement ele = (XmlElement)x;
                    if (ele.GetElementsByTagName("MSGTP")[0] != null)
                    {
                        strMsgtp = ele.GetElementsByTagName("MSGTP")[0].InnerText;
                    }
                }

                XmlNodeList xmlNodeList = null;
                if (strMsgtp == "HDRP" || strMsgtp == "AERP")
                {
                    if (strDPBankId == "BOB")
                    {
                        xmlNodeList = xmlDoc.GetElementsByTagName("TXNDTL");
                    }
                    else
                    {
                        xmlNodeList = xmlDoc.GetElementsByTagName("TXNDTL1");
                    }
                }
                else if (strMsgtp == "HARP" || strMsgtp == "HRRP")
                {
                    xmlNodeList = xmlDoc.GetElementsByTagName("TXNDTL");
                }

                foreach (XmlNode x in xmlNodeList)
                {
                    XmlElement ele = (XmlElement)x;
                    if (ele.GetElementsByTagName("RESPCD")[0] != null)
                    {
                        strErrorCode = ele.GetElementsByTagName("RESPCD")[0].InnerText;
                    }
                    if (ele.GetElementsByTagName("RESPDESC")[0] != null)
                    {
                        strErrorMessage = ele.GetElementsByTagName("RESPDESC")[0].InnerText;
                    }
                }
            }
            else if (strDPBankId == "SHCIL")
            {
                // MessageType is present only when ProcessBankRequest built the collection;
                // otherwise it is "" and the holdings-count override below never runs.
                string strMsgtp = nvcResponse["MessageType"] ?? "";
                XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("TXNDTL");

                foreach (XmlNode x in xmlNodeList)
                {
                    XmlElement ele = (XmlElement)x;
                    if (ele.GetElementsByTagName("RESPCD")[0] != null)
                    {
                        strErrorCode = ele.GetElementsByTagName("RESPCD")[0].InnerText;
                    }
                    if (ele.GetElementsByTagName("RESPDESC")[0] != null)
                    {
                        strErrorMessage = ele.GetElementsByTagName("RESPDESC")[0].InnerText;
                    }
                    //Response for Holding View
                    if (strMsgtp == "HDRQ")
                    {
                        // For a holdings request, RECCNT decides success rather than RESPCD. For
                        // example, RECCNT "3" gives code "00000" and no message, while a blank or
                        // absent RECCNT gives "" and "No Records available". A non-numeric RECCNT
                        // makes Convert.ToInt32 throw, so the method returns false.
                        int nRecordCount = 0;
                        if (ele.GetElementsByTagName("RECCNT")[0] != null && ele.GetElementsByTagName("RECCNT")[0].InnerText != "")
                        {
                            nRecordCount = Convert.ToInt32(ele.GetElementsByTagName("RECCNT")[0].InnerText);
                        }
                        strErrorCode = (nRecordCount > 0) ? "00000" : "";
                        strErrorMessage = (nRecordCount > 0) ? "" : "No Records available";
                    }
                }
            }
            else if (strDPBankId == "SIB")
            {
                XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("TXNHDR");
                foreach (XmlNode x in xmlNodeList)
                {
                    XmlElement ele = (XmlElement)x;
                    int nRecordCount = 0;
                    if (ele.GetElementsByTagName("RECCNT")[0] != null && ele.GetElementsByTagName("RECCNT")[0].InnerText != "")
                    {
                        nRecordCount = Convert.ToInt32(ele.GetElementsByTagName("RECCNT")[0].InnerText);
                    }
                    strErrorCode = (nRecordCount > 0) ? "00000" : "";
                    strErrorMessage = (nRecordCount > 0) ? "" : "No Records available";

                    strErrorCode = "0000";
                }
            }
            else
            {
                XmlNodeList xmlNodeList = xmlDoc.GetElementsByTagName("TXNDTL");

                foreach (XmlNode x in xmlNodeList)
                {
                    XmlElement ele = (XmlElement)x;
                    if (ele.GetElementsByTagName("RESPCD")[0] != null)
                    {
                        strErrorCode = ele.GetElementsByTagName("RESPCD")[0].InnerText;
                    }
                    if (ele.GetElementsByTagName("RESPDESC")[0] != null)
                    {
                        strErrorMessage = ele.GetElementsByTagName("RESPDESC")[0].InnerText;
                    }
                }
            }

            //"Success = 0000" & "SHCIL --> Success - 00000"
            if (strErrorCode == "0000" || (strDPBankId == "SHCIL" && strErrorCode == "00000"))
            {
                //Holdings View V/S SIB Holdings View -Authorised
                if (FT.GenericBL.PGConfigManager.DP_RALLETIX_SIBHOLD == "ON" && strDPBankId == "SIB")
                {
                    // With success, the SIB-specific grid is shown only when DP_RALLETIX_SIBHOLD
                    // is "ON" and the id is "SIB"; every other bank, or the switch off, shows
                    // gvHoldingView.
                    gvHoldingView.Visible = false;
                    gvSIBHoldingView.Visible = true;
                }
                else
                {
                    gvSIBHoldingView.Visible = false;
                    gvHoldingView.Visible = true;
                }
                isSuccess = true;
            }
            else
            {
                // Both grids are hidden so that stale rows from an earlier request are not left on
                // screen beside the error text.
                gvSIBHoldingView.Visible = false;
                gvHoldingView.Visible = false;
                lblDPErrMsg.Text = strErrorMessage;
                isSuccess = false;
            }
        }
        catch (Exception ex)
        {
            // The grids keep whatever visibility they had before the exception; only the return
            // value signals failure.
            isSuccess = false;
            LogWriter.WriteLog("DPHoldingView.aspx", "CheckBOMHoldingViewResponse", ex.ToString(), "DP");
        }
        return isSuccess;
    }

    /// <summary>
    /// Sends the request to the FED endpoint with the parameter in the query string and the method
    /// set to POST with no body, then reads the reply. There is no unescaping and no success check
    /// here. The raw reply and the message type go straight to ProcessDPResponse under the "FED"
    /// id.
    /// </summary>
    private void ProcessFedBankRequest(String strTargetUrl, clsDPSendRequest objDPRequest)
    {
        string strRequestParm = objDPRequest.FormQueryString("3", String.Empty);
        // FormQueryString group "3" builds the parameter, and it is appended without URL encoding.
        String strFinalRequest = strTargetUrl + "?sRequestParm=" + strRequestParm;
        LogWriter.WriteLog("DPHoldingView.aspx", "RequestType : " + objDPRequest.MessageType, "\\nRequest to FED : \\n" + strFinalRequest, "DP");

        Uri u = new Uri(strFinalRequest);
        var webRequest = (HttpWebRequest)WebRequest.Create(u);
        webRequest.Method = "POST";
        var webResponse = (HttpWebResponse)webRequest.GetResponse();
        BinaryReader reader = new BinaryReader(webResponse.GetResponseStream());

        string finalString = string.Empty;
        byte[] buffer;

        while (true)
        {
            buffer = reader.ReadBytes(4096);

            if (buffer.Length == 0)
                break;
            else
                finalString = finalString + Encoding.ASCII.GetString(buffer);
        }
        reader.Close();
        webResponse.Close();
        LogWriter.WriteLog("DPHoldingView.aspx", "btnViewHoldings_Click", "UnProcessed Response from FED: \\n" + finalString, "DP");

        // Resposne formatting is done in DLL
        NameValueCollection nvcResponse = new NameValueCollection();
        // RequestType is passed along so that the response processor can tell which kind of
        // request this reply answers.
        nvcResponse.Add("ResponseParameter", finalString);
        nvcResponse.Add("RequestType", objDPRequest.MessageType);

        AllDPResponse objRes = new AllDPResponse();
        objRes.ProcessDPResponse("FED", nvcResponse, null);
    }
    /// <summary>
    /// Generic bank path, used for most ids. The group code selects both the FormQueryString layout
    /// and the HTTP method, and the reply is cut to its DPIFTXN payload and validated. For hold and
    /// release messages, the RESPDESC texts are also collected into strBOBResponseMsgs. Every
    /// exception, including a failed check or a missing marker, is logged by the outer catch and
    /// not rethrown.
    /// </summary>
    private void ProcessBankRequest(String strTargetUrl, string strGroupCode, clsDPSendRequest objDPRequest)
    {
        try
        {
            //For SIB
            string strRequestParm = "sRequestParm=";
            // The target URL is passed to FormQueryString as well, so the built parameter may
            // depend on the endpoint.
            string strRequestParmValue = objDPRequest.FormQueryString(strGroupCode, strTargetUrl);

            //For SIB
            string strFinalRequest = strTargetUrl + "?" + strRequestParm + strRequestParmValue;

            // Group codes 12, 13, 14 and 15 switch to POST. Every other code sends a GET with the
            // parameter in the query string.
            String requestMethod = "GET";
            //Provision to Handle POST Method of TLS protocol
            if (strGroupCode == "13" || strGroupCode == "14" || strGroupCode == "15" || strGroupCode == "12")
            {
                requestMethod = "POST";                
            }
            LogWriter.WriteLog("DPHoldingView", "ProcessBankRequest", "RequestParamValue -" + strRequestParmValue, "DP");
            LogWriter.WriteLog("DPHoldingView.aspx", "RequestType : " + objDPRequest.MessageType, "\\nRequest to Bank : \\n" + strFinalRequest, "DP");
            //Provision to Handle POST Method of TLS protocol
            if (requestMethod == "POST")
            {
                LogWriter.WriteLog("DPHoldingView", "ProcessBankRequest", "RequestMethod TLS -" + requestMethod, "DP");
                // For POST, the query string is dropped; the same "sRequestParm=" + value text is
                // sent as the form body below.
                strFinalRequest = strTargetUrl;
                // These ServicePointManager settings are global. They change certificate checking,
                // the TLS version, Expect: 100-continue and the connection limit for all later
                // requests in the process, including the GET paths in this class.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(customCertificateValidation);
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 9999;
                LogWriter.WriteLog("DPHoldingView", "ProcessBankRequest", "ServerCertificateValidationCallback TLS success-" + requestMethod, "DP");
            }
            Uri u = new Uri(strFinalRequest);
            var webRequest = (HttpWebRequest)WebRequest.Create(u);
            webRequest.Method = requestMethod;
            //Provision to Handle POST Method of TLS protocol
            #region PostRequest
            if (requestMethod == "POST")
            {
                try
                {
                    webRequest.ContentType = "application/x-www-form-urlencoded";
                    webRequest.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; CK={CVxk71YSfgiE6+6P6ftT7lWzblrdvMbRqavYf/6OcMIH8wfE6iK7TNkcwFAsxeChX7qRAlQhvPWso3KI6Jthvnvls9scl+OnAEhsgv+tuvs=}; .NET CLR 1.1.4322; .NET CLR 2.0.50727)";
                    LogWriter.WriteLog("DPHoldingView", "ProcessBankRequest", "HttpWebRequest initiated", "DP");
                    // The body is UTF-8 encoded, and ContentLength must equal this byte count. For
                    // example, "sRequestParm=" plus a 20-character ASCII value gives 33 bytes.
                    byte[] postBytes = Encoding.UTF8.GetBytes(strRequestParm + strRequestParmValue);
                    LogWriter.WriteLog("DPHoldingView Step1 Post body", "ProcessBankRequest", "RequestParam" + strRequestParm + " RequestParamValue" + strRequestParmValue + "postBytes.Length " + postBytes.Length.ToString(), "DP");                    
                    //Set Content Length For Url String Length Encoding
                    webRequest.ContentLength = postBytes.Length;
                    webRequest.AllowAutoRedirect = true;
                    //Get & Write Request Stream
                    Stream requestStream = webRequest.GetRequestStream();
                    requestStream.Write(postBytes, 0, postBytes.Length);
                    requestStream.Close();
                }
                catch (Exception ex)
                {
                    // A failure while writing the body is only logged. The GetResponse call below
                    // then still runs and surfaces its own error to the outer catch.
                    LogWriter.WriteLog("DPHoldingView Step2", "ProcessBankRequest", "Exception" + ex.ToString(), "DP");
                }
            }
            #endregion
            var webResponse = (HttpWebResponse)webRequest.GetResponse();
            BinaryReader reader = new BinaryReader(webResponse.GetResponseStream());

            string finalString = string.Empty;
            byte[] buffer;

            while (true)
            {
                try
                {
                    // Logging inside the loop records each chunk size and the growing reply, so a
                    // large reply is logged many times.
                    buffer = reader.ReadBytes(4096);
                    LogWriter.WriteLog("DPHoldingView Step3", "ProcessBankRequest", "responseData Length" + buffer.Length, "DP");
                    if (buffer.Length == 0)
                        break;
                    else
                    {
                        finalString = finalString + Encoding.ASCII.GetString(buffer);
                        LogWriter.WriteLog("DPHoldingView Step4", "ProcessBankRequest", "Response from bank" + finalString, "DP");
                    }
                }
                catch (Exception ex)
                {
                    LogWriter.WriteLog("DPHoldingView Step5", "ProcessBankRequest", "Exception" + ex.ToString(), "DP");
                    // Rethrows so the outer catch logs the failure and the reply is not processed
                    // half-read.
                    throw;
                }
            }
            reader.Close();
            webResponse.Close();
            LogWriter.WriteLog("DPHoldingView.aspx", "btnViewHoldings_Click", "Unformatted Response from Bank: \\n" + finalString, "DP");

            // Format response from Bank
            string strFormattedResponse = finalString.Replace("&lt;", "<").Replace("&gt;", ">");
            // If <DPIFTXN> is absent, IndexOf gives -1 and Substring throws, which the outer catch
            // only logs.
            int nIndex = strFormattedResponse.IndexOf("<DPIFTXN>");
            strFormattedResponse = strFormattedResponse.Substring(nIndex);

            // Only these bank ids have their reply trimmed at </string>; for the others, the text
            // after DPIFTXN is kept whole, including any trailing wrapper.
            if (objDPRequest.DPBankId == "ANDHRA" || objDPRequest.DPBankId == "UBI" || objDPRequest.DPBankId == "SIB" || objDPRequest.DPBankId == "CBI" || objDPRequest.DPBankId == "AXISNSDL" || objDPRequest.DPBankId == "AXISCDSL" || objDPRequest.DPBankId == "SHCIL" || objDPRequest.DPBankId == "BOB")
            {
                if (strFormattedResponse.Contains("</string>"))
                    strFormattedResponse = strFormattedResponse.Substring(0, strFormattedResponse.IndexOf("</string>"));
            }

            //BOB - Response Parsing
            if (objDPRequest.MessageType == "HARQ" || objDPRequest.MessageType == "HRRQ")
            {
                // Messages are gathered only while strBOBResponseMsgs is empty. The request
                // Description goes first, then each RESPDESC under TXNDTL's detail element, so a
                // later call on the same list adds nothing.
                if (strBOBResponseMsgs.Count == 0)
                {
                    //BOB - Add Message only once at first iteration
                    strBOBResponseMsgs.Add(objDPRequest.Description);

                    // HARQ replies carry their details in HARPDTL and HRRQ replies in HRRPDTL. If
                    // TXNDTL or the detail element is missing, Element returns null and the next
                    // access throws.
                    string strDetailTag = objDPRequest.MessageType == "HARQ" ? "HARPDTL" : "HRRPDTL";

                    XElement xElement = XElement.Parse(strFormattedResponse);
                    var txnElement = xElement.Element("TXNDTL");
                    var hrpDetail = txnElement.Element(strDetailTag);
                    foreach (var element in hrpDetail.Elements())
                    {
                        if (element.Name == "RESPDESC")
                        {
                            strBOBResponseMsgs.Add(element.Value);
                        }
                    }
                }
            }

            LogWriter.WriteLog("DPHoldingView.aspx", "btnViewHoldings_Click", "Response after formatting : \\n" + strFormattedResponse, "DP");

            // MessageType is included so CheckHoldingViewResponse can apply the SHCIL
            // holdings-count rule when the message is HDRQ.
            NameValueCollection nvcResponse = new NameValueCollection();
            nvcResponse.Add("ResponseParameter", strFormattedResponse);
            nvcResponse.Add("MessageType", objDPRequest.MessageType);
            if (CheckHoldingViewResponse(nvcResponse, objDPRequest.DPBankId))
            {
                //Holding View
                AllDPResponse objRes = new AllDPResponse();
                //PoolAccHoldingOrRelease
                objRes.ProcessDPResponse(objDPRequest.DPBankId, nvcResponse, objDPRequest);
            }
        }
        catch (Exception ex)
        {
            // All failures end here, so callers get no signal other than the log and whatever the
            // check already set on the page.
            LogWriter.WriteLog("DPHoldingView.aspx", "ProcessBankRequest", ex.ToString(), "DP");
        }
    }

    /// <summary>
    /// For BOB QVH,PNH,PLH + HARQ
    /// </summary>
    private void ProcessBOBBankRequest(string strTargetUrl, string strGroupCode, clsDPSendRequest objDPRequest)
    {
        // Declared outside the try so the values survive into the try block across loop passes.
        var strFinalRequest = string.Empty;
        var strRequestParmValue = string.Empty;
        try
        {

            strRequestParmValue = objDPRequest.FormQueryString(strGroupCode, strTargetUrl);

            // The HTTP method comes from configuration rather than the group code, unlike
            // ProcessBankRequest.
            var requestMethod = FT.GenericBL.ConfigManager.DP_BOB_REQUEST_METHOD;


            // FormQueryString may return several requests joined by '^'; each piece is sent as its
            // own call. For example, "A^B" produces two requests, "?XMLDATA=A" then "?XMLDATA=B".
            // Any exception stops the remaining pieces, since the catch is outside the loop.
            var arrRequests = strRequestParmValue.Split('^');
            foreach (var itm in arrRequests)
            {
                strFinalRequest = strTargetUrl + "?XMLDATA=" + itm;

                LogWriter.WriteLog("DPHoldingView.aspx", "RequestType : " + objDPRequest.MessageType, "\\nRequest to Bank : \\n" + strFinalRequest, "DP");

                Uri u = new Uri(strFinalRequest);
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(u);
                httpWebRequest.Method = requestMethod;

                // The request Description is added as the first message only while the list is
                // empty, so it appears once even when several pieces are sent.
                if (strBOBResponseMsgs.Count == 0)
                {
                    strBOBResponseMsgs.Add(objDPRequest.Description);
                }

                var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                BinaryReader reader = new BinaryReader(httpWebResponse.GetResponseStream());

                var finalString = string.Empty;
                byte[] buffer;
                while (true)
                {
                    buffer = reader.ReadBytes(4096);

                    if (buffer.Length == 0)
                        break;
                    else
                        finalString = finalString + Encoding.ASCII.GetString(buffer);
                }

                reader.Close();
                httpWebResponse.Close();
                LogWriter.WriteLog("DPHoldingView.aspx", "btnViewHoldings_Click", "Unformatted Response from Bank: \\n" + finalString, "DP");

                // Format response from Bank
                string strFormattedResponse = finalString.Replace("&lt;", "<").Replace("&gt;", ">");
                int nIndex = strFormattedResponse.IndexOf("<DPIFTXN>");
                strFormattedResponse = strFormattedResponse.Substring(nIndex);
                if (strFormattedResponse.Contains("</string>"))
                    strFormattedResponse = strFormattedResponse.Substring(0, strFormattedResponse.IndexOf("</string>"));

                //BOB - VH Response does not contain number of sequences so reading responses(RESPDESC) in loop
                XElement xElement = XElement.Parse(strFormattedResponse);
                // Every RESPDESC directly under TXNDTL is appended, from every piece, so the list
                // grows with each reply. A reply without TXNDTL makes txnElement null and throws.
                var txnElement = xElement.Element("TXNDTL");
                foreach (var element in txnElement.Elements())
                {
                    if (element.Name == "RESPDESC")
                    {
                        strBOBResponseMsgs.Add(element.Value);
                    }
                }

                LogWriter.WriteLog("DPHoldingView.aspx", "btnViewHoldings_Click", "Response after formatting : \\n" + strFormattedResponse, "DP");

                NameValueCollection nvcResponse = new NameValueCollection();
                nvcResponse.Add("ResponseParameter", strFormattedResponse);
                // Each piece's reply is checked and processed on its own; no MessageType is
                // passed, so the check reads MSGTP from the reply header.
                if (CheckHoldingViewResponse(nvcResponse, objDPRequest.DPBankId))
                {
                    //Holding View
                    AllDPResponse objRes = new AllDPResponse();
                    objRes.ProcessDPResponse(objDPRequest.DPBankId, nvcResponse, null);
                }

            }
        }
        catch (Exception ex)
        {
            // The exception is logged and not rethrown, so a failed piece leaves no signal to the
            // caller besides any messages already gathered.
            LogWriter.WriteLog("DPHoldingView.aspx", "ProcessBOBBankRequest", ex.ToString(), "DP");
        }

    }


    /// <summary>
    /// Validates a reply from the ING service. Any ErrorData element means failure, and its
    /// Description text is shown in lblDPErrMsg. Otherwise, the last RESPCD and RESPDESC under the
    /// element chosen by message type decide the outcome, and only "0000" counts as success and
    /// shows gvHoldingView. Parse errors, an empty reply or an unknown message type all return
    /// false through the catch.
    /// </summary>
    private bool CheckINGHoldingViewResponse(string strResp, string strMsgType)
    {
        bool isSuccess = false;

        try
        {
            string strErrorCode = string.Empty;
            string strErrorMessage = string.Empty;

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(strResp);

            // The ErrorData check runs first, so an error block wins even if a success code also
            // appears. With several ErrorData blocks, the last Description is shown.
            XmlNodeList xmlNodeListError = xmlDoc.GetElementsByTagName("ErrorData");
            if (xmlNodeListError.Count > 0)
            {
                isSuccess = false;
                gvHoldingView.Visible = false;
                foreach (XmlNode x in xmlNodeListError)
                {
                    XmlElement ele = (XmlElement)x;
                    if (ele.GetElementsByTagName("Description")[0] != null)
                    {
                        lblDPErrMsg.Text = ele.GetElementsByTagName("Description")[0].InnerText;
                    }
                }
            }
            else
            {
                XmlNodeList xmlNodeList = null;
                // AERQ replies are read from TXNDTL1, and HARQ and HRRQ replies from TXNDTL. Any
                // other type leaves the list null, so the foreach throws and the method returns
                // false.
                if (strMsgType.Trim() == "AERQ")
                {
                    xmlNodeList = xmlDoc.GetElementsByTagName("TXNDTL1");
                }
                else if (strMsgType.Trim() == "HARQ" || strMsgType.Trim() == "HRRQ")
                {
                    xmlNodeList = xmlDoc.GetElementsByTagName("TXNDTL");
                }

                foreach (XmlNode x in xmlNodeList)
                {
                    XmlElement ele = (XmlElement)x;
                    if (ele.GetElementsByTagName("RESPCD")[0] != null)
                    {
                        strErrorCode = ele.GetElementsByTagName("RESPCD")[0].InnerText;
                    }
                    if (ele.GetElementsByTagName("RESPDESC")[0] != null)
                    {
                        strErrorMessage = ele.GetElementsByTagName("RESPDESC")[0].InnerText;
                    }
                }

                // When no RESPCD is found, the code stays empty and the reply is treated as a
                // failure with an empty message.
                if (strErrorCode == "0000")
                {
                    gvHoldingView.Visible = true;
                    isSuccess = true;
                }
                else
                {
                    gvHoldingView.Visible = false;
                    lblDPErrMsg.Text = strErrorMessage;
                    isSuccess = false;
                }
            }
        }
        catch (Exception ex)
        {
            isSuccess = false;
            LogWriter.WriteLog("DPHoldingView.aspx", "CheckINGHoldingViewResponse", ex.ToString(), "DP");
        }
        return isSuccess;
    }

    /// <summary>
    /// Builds the key that identifies a client's holdings from the DP id and the beneficiary id.
    /// Both are object values that may be null, because Convert.ToString turns null into "".
    /// </summary>
    private string GetClientKey(object OrigDPId, object OrigBeneficiaryId)
    {
        string strClientKey = string.Empty;
        // Only a beneficiary id of exactly 8 characters after trimming gets the DP id prefixed.
        // For example, "IN300000" with "12345678" gives "IN30000012345678", while a 16-character
        // id such as "1201090000123456" is returned unchanged.
        if (Convert.ToString(OrigBeneficiaryId).Trim().Length == 8)
        {
            // The untrimmed values are concatenated, so surrounding spaces in either id would be
            // kept in the key.
            strClientKey = Convert.ToString(OrigDPId) + Convert.ToString(OrigBeneficiaryId);
        }
        else
        {
            //Beneficiary Id exceeds 8 Digits | Client Id exceeds 16 digits but doesn't start with IN
            strClientKey = Convert.ToString(OrigBeneficiaryId);
        }
        return strClientKey;
    }
    #region FormFiller
    /// <summary>
    /// Returns a string of nSpaceCnt spaces, used to pad fixed-width fields. For example, 3 gives "
    /// ", while zero or a negative count gives "".
    /// </summary>
    private string FormFiller(int nSpaceCnt)
    {
        StringBuilder sbOrderSpaces = new StringBuilder();
        for (int m = 0; m < nSpaceCnt; m++)
        {
            sbOrderSpaces.Append(" ");
        }
        return Convert.ToString(sbOrderSpaces);
    }
    #endregion
}
