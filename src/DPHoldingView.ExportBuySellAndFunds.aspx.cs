/*
 * Serves a DP holdings page. It exports the holdings grids as HTML-formatted .xls downloads and
 * sends the browser to a BUY or SELL command string built from a row's "segment|token" scrip info.
 * It also stores the user's allowed market segments in session and fills LCP, haircut and
 * collateral values for scrip rows from a stored procedure fed with XML. Balances are computed by
 * taking the smallest balance among the product's mapped periodicities and then deducting a
 * configured reserve. The methods share objUser, which is loaded from SessionManager when null,
 * and the session keys UserId, GroupId and Product.
 */
using System;
using System.Data;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;
using FT;
using FT.GenericBL;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Xml;
using System.Collections.Generic;
using System.Linq;


public partial class DPGateway_DPHoldingView : FT.DP.BasePage
{
    public string passwordCaption
    {
        get { return _passwordCaption; }
        set { _passwordCaption = value; }
    }
    private string _passwordCaption = string.Empty;



    #region page_events

    public string strCNTURL = string.Empty;
    public string strCNTDealerId = string.Empty;

    private List<string> strBOBResponseMsgs = new List<string>();

    private string strKey = string.Empty;
    private string strBankID = string.Empty;
    private string strProduct = string.Empty;
    private string strGroupID = string.Empty;
    private string strDealerID = string.Empty;
    private string strGroupCode = string.Empty;
    private string strManagerId = string.Empty;
    private string strDietKey = string.Empty;
    private string strNetNetKey = string.Empty;
    private string strDealerCode = string.Empty;
    private string strCallingFrom = string.Empty;

    /// <summary>
    /// Downloads gvHoldingView as an HTML table that Excel opens as a sheet. Paging is turned off
    /// and GetHoldingView('Z') rebinds before rendering so every row is written, not just the
    /// current page. Columns 0, 6 to 12 and 17 are hidden, and 13 to 16 are also hidden unless the
    /// bank dropdown value is "BOB". The finally block turns paging back on even when rendering
    /// fails or Response.End stops the request.
    /// </summary>
    protected void imgbtnExcel_Click(object sender, System.Web.UI.ImageClickEventArgs e)
    {
        StringWriter stringwriter = new StringWriter();
        try
        {
            gvHoldingView.AllowPaging = false;
            GetHoldingView('Z');
            gvHoldingView.Columns[0].Visible = false;
            gvHoldingView.Columns[6].Visible = false;
            gvHoldingView.Columns[7].Visible = false;
            gvHoldingView.Columns[8].Visible = false;
            gvHoldingView.Columns[9].Visible = false;
            gvHoldingView.Columns[10].Visible = false;
            gvHoldingView.Columns[11].Visible = false;
            gvHoldingView.Columns[12].Visible = false;
           
            gvHoldingView.Columns[17].Visible = false;
            // The column choice reads ddlDPBank, while the total line below reads hidBankId, so
            // the two checks can disagree if those controls hold different values.
            if (ddlDPBank.SelectedItem.Value != "BOB")
            {
                gvHoldingView.Columns[13].Visible = false;
                gvHoldingView.Columns[14].Visible = false;
                gvHoldingView.Columns[15].Visible = false;
                gvHoldingView.Columns[16].Visible = false;
            }
            if (objUser == null)
                objUser = SessionManager.GetLoggedinUser;
            // The writer first gets the header lines (user id and timestamp, plus the total for
            // "BOB"), then the grid HTML, so all of them land in one response body.
            stringwriter.WriteLine("<b>DP Holding report for " + objUser.UserId + " as on " + System.DateTime.Now.ToString("ddMMMyyyy HH:mm:ss") + "</b><br style=\"mso-data-placement:same-cell;\">");
            if (hidBankId.Value.Trim() == "BOB")
            {
                stringwriter.WriteLine("<b>" + lblTotalValueTxt.Text + " " + lblTotalValue.Text + "</b><br style=\"mso-data-placement:same-cell;\">");
            }
            stringwriter.WriteLine("<br/>");
            // The file name has the form UserId_ddMMMyyyyHHmmss.xls, which makes it unique per
            // user per second.
            string strFileName = objUser.UserId + "_" + System.DateTime.Now.ToString("ddMMMyyyyHHmmss") + ".xls";
            string styles = @"<style> .text { mso-number-format:\@;}</style>";
            //style to format numbers to string
            Response.ClearContent();
            Response.ClearHeaders();
            Response.AddHeader("Cache-Control", "no-store, no-cache");
            Response.AddHeader("content-disposition", "attachment; filename=" + strFileName);
            Response.ContentType = "application/excel";
            HtmlTextWriter htw = new HtmlTextWriter(stringwriter);
            // Rendering the grid outside a server form only works because
            // VerifyRenderingInServerForm is overridden with an empty body.
            gvHoldingView.RenderControl(htw);
            // Every occurrence of the hex colour #5D875B in the header and grid markup is swapped
            // for black before it is written.
            string strGridHtml = stringwriter.ToString().Replace("#5D875B", "#000000");
            Response.Write(styles + strGridHtml);
            // Columns 6 to 16 are made visible again after rendering, so the page's later use of
            // the grid sees them.
            gvHoldingView.Columns[6].Visible = true;
            gvHoldingView.Columns[7].Visible = true;
            gvHoldingView.Columns[8].Visible = true;
            gvHoldingView.Columns[9].Visible = true;
            gvHoldingView.Columns[10].Visible = true;
            gvHoldingView.Columns[11].Visible = true;
            gvHoldingView.Columns[12].Visible = true;
            gvHoldingView.Columns[13].Visible = true;
            gvHoldingView.Columns[14].Visible = true;
            gvHoldingView.Columns[15].Visible = true;
            gvHoldingView.Columns[16].Visible = true;
            htw.Close();
            htw.Dispose();

            Response.End();
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "imgbtnExcel_Click", ex.ToString());
        }
        finally {
            stringwriter.Close();
            stringwriter.Dispose();
            gvHoldingView.AllowPaging = true;
        } 
    }

    /// <summary>
    /// Downloads gvSIBHoldingView the same way as imgbtnExcel_Click, but no columns are hidden and
    /// the total line is always written. It also sends no style block and no cache header. Paging
    /// is restored in finally.
    /// </summary>
    protected void btnSIBExcel_Click(object sender, System.Web.UI.ImageClickEventArgs e)
    {
        StringWriter swr = new StringWriter();
        try
        {
            gvSIBHoldingView.AllowPaging = false;
            GetHoldingView('Z');
            if (objUser == null)
                objUser = SessionManager.GetLoggedinUser;
            swr.WriteLine("<b>DP Holding report for " + objUser.UserId + " as on " + DateTime.Now.ToString("ddMMMyyyy HH:mm:ss") + "</b><br style=\"mso-data-placement:same-cell;\">");
            swr.WriteLine("<b>" + lblTotalValueTxt.Text + " " + lblTotalValue.Text + "</b><br style=\"mso-data-placement:same-cell;\">");
            swr.WriteLine("<br/>");
            string strFileName = objUser.UserId + "_" + DateTime.Now.ToString("ddMMMyyyyHHmmss") + ".xls";
            Response.ClearContent();
            Response.ClearHeaders();
            Response.AddHeader("content-disposition", "attachment; filename=" + strFileName);
            Response.ContentType = "application/vnd.xls";
            HtmlTextWriter htw = new HtmlTextWriter(swr);
            gvSIBHoldingView.RenderControl(htw);
            string strGridHtml = swr.ToString().Replace("#5D875B", "#000000");
            Response.Write(strGridHtml);
            htw.Close();
            htw.Dispose();
            Response.End();
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "btnSIBExcel_Click", ex.ToString());
        }
        finally
        {
            swr.Close();
            swr.Dispose();
            gvSIBHoldingView.AllowPaging = true;
        }
    }
    #endregion

    #region GridView events

    /// <summary>
    /// The base Page implementation throws when a control is rendered outside a server form tag.
    /// The empty body lets the export handlers render grids straight into a StringWriter.
    /// </summary>
    public override void VerifyRenderingInServerForm(Control control)
    {
    }

    #endregion

    #region Custom Methods

    /// <summary>
    /// Field initialiser, so the "OTP1" message lookup runs each time the page object is
    /// constructed.
    /// </summary>
    protected string strOtpMsg = MsgManager.GetMsgCodeValue("OTP1");

    /// <summary>
    /// Reads the clicked button's grid row and splits cell 17, which is expected to hold
    /// "segment|token". With fewer than two parts, both values stay empty. Quantity and price stay
    /// empty for a buy. For example, a cell of "16|500" gives
    /// odincommand=BUY&amp;mktsegid=16&amp;token=500&amp;qty=&amp;price=&amp;sessionid=..., and the
    /// registered script then moves the browser to that string.
    /// </summary>
    protected void btnScriptBuy_Click(object sender, EventArgs e)
    {
        try
        {

            string strODINCommand = "";
            string strMktSegmentId = "";
            string strOToken = "";
            string strOQty = "";
            string strOPrice = "";
            string strSessionId = "";
            ImageButton btnScript = (ImageButton)sender;
            GridViewRow gRow = (GridViewRow)btnScript.NamingContainer;
            string scriptInfo = gRow.Cells[17].Text;

            if (scriptInfo.Split('|').Length < 2)
            {
                strMktSegmentId = "";
                strOToken = "";
            }
            else
            {
                strMktSegmentId = scriptInfo.Split('|')[0];
                strOToken = scriptInfo.Split('|')[1];
            }

            // Product 0 is passed here. If UserId or GroupId is missing from session, ToString
            // throws and the catch only logs it, so no script is registered.
            strSessionId = FT.iNetNet.CommonMethods.GetSessionId(Session["UserId"].ToString(), Session["GroupId"].ToString(), 0);

            strODINCommand = "odincommand=BUY&mktsegid=" + strMktSegmentId + "&token=" + strOToken + "&qty=" + strOQty + "&price=" + strOPrice + "&sessionid=" + strSessionId;

            ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "Page_Load", "<script>window.location.href='" + strODINCommand + "';</script>");
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "btnScriptBuy_Click", ex.ToString(), "DP");
        }
    }

    /// <summary>
    /// Same row parsing as the buy handler, but quantity is cell 4 minus cell 14 and price is the
    /// text of cell 15. Cells 4 and 14 of "100" and "30" give qty=70. Non-integer text in either
    /// cell makes Convert.ToInt32 throw, which is logged, and no redirect is registered.
    /// </summary>
    protected void btnScriptSell_Click(object sender, EventArgs e)
    {
        try
        {

            string strODINCommand = "";
            string strMktSegmentId = "";
            string strOToken = "";
            string strOQty = "";
            string strOPrice = "";
            string strSessionId = "";
            ImageButton btnScript = (ImageButton)sender;
            GridViewRow gRow = (GridViewRow)btnScript.NamingContainer;
            string scriptInfo = gRow.Cells[17].Text;

            if (scriptInfo.Split('|').Length < 2)
            {
                strMktSegmentId = "";
                strOToken = "";
            }
            else
            {
                strMktSegmentId = scriptInfo.Split('|')[0];
                strOToken = scriptInfo.Split('|')[1];
            }

            strSessionId = FT.iNetNet.CommonMethods.GetSessionId(Session["UserId"].ToString(), Session["GroupId"].ToString(), 0);

            strOQty = Convert.ToString(Convert.ToInt32(gRow.Cells[4].Text) - Convert.ToInt32(gRow.Cells[14].Text));
            strOPrice = gRow.Cells[15].Text;

            strODINCommand = "odincommand=SELL&mktsegid=" + strMktSegmentId + "&token=" + strOToken + "&qty=" + strOQty + "&price=" + strOPrice + "&sessionid=" + strSessionId;

            // Both handlers use the key "Page_Load" with the page type, and ASP.NET ignores a
            // second block registered with the same type and key in one request.
            ClientScript.RegisterClientScriptBlock(typeof(DPGateway_DPHoldingView), "Page_Load", "<script>window.location.href='" + strODINCommand + "';</script>");
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "btnScriptSell_Click", ex.ToString(), "DP");
        }
    }

    /// <summary>
    /// Builds the same command string from a data table instead of grid cells. The row used is
    /// objDataRow.Table.Rows[index], so index picks the row and objDataRow only supplies the table.
    /// Quantity is nBlockedQty minus nBlockedSellQty and price is nLTP. If the table has no rows,
    /// only the verb is filled and the other values are empty. On an exception the method returns
    /// an empty string, because the link is assigned only after every value is read.
    /// </summary>
    private string getBuySellHrefString(string sBuyorSell, DataRow objDataRow, int index)
    {
        string strOEHyperLink = "";
        string strMktSegmentId = "";
        string strSecurityId = "";
        string strOQty = "";
        string strOPrice = "";
        string strOEBuyOrSell = "";
        string strSessionId = "";
        string strCurrProduct = "";
        int oProduct = 0;


        try
        {
            // Any value other than "buy", in any letter case, produces SELL. A null argument
            // throws at ToLower and ends in the catch.
            if (sBuyorSell.ToLower() == "buy")
            {
                strOEBuyOrSell = "BUY";
            }
            else
            {
                strOEBuyOrSell = "SELL";
            }

            if (objDataRow.Table.Rows.Count > 0)
            {
                if (objDataRow.Table.Rows[index]["sScripOEInfo"].ToString().Split('|').Length < 2)
                {
                    strMktSegmentId = "";
                    strSecurityId = "";
                }
                else
                {
                    strMktSegmentId = objDataRow.Table.Rows[index]["sScripOEInfo"].ToString().Split('|')[0];
                    strSecurityId = objDataRow.Table.Rows[index]["sScripOEInfo"].ToString().Split('|')[1];
                }

                if (Session["Product"] != null)
                {

                    strCurrProduct = Convert.ToString(Session["Product"]).ToUpper();

                    // DIET maps to product 23 and CNT to 26. Any other product, or a missing
                    // session value, keeps 0 for the session id lookup.
                    if (strCurrProduct == "DIET")
                    {
                        oProduct = 23;
                    }
                    else if (strCurrProduct == "CNT")
                    {
                        oProduct = 26;
                    }

                }

                strSessionId = FT.iNetNet.CommonMethods.GetSessionId(Session["UserId"].ToString(), Session["GroupId"].ToString(), oProduct);

                strOQty = Convert.ToString(Convert.ToInt32(objDataRow.Table.Rows[index]["nBlockedQty"].ToString()) - Convert.ToInt32(objDataRow.Table.Rows[index]["nBlockedSellQty"].ToString()));
                strOPrice = Convert.ToString(objDataRow.Table.Rows[index]["nLTP"]);
            }



            strOEHyperLink = "odincommand=" + strOEBuyOrSell + "&mktsegid=" + strMktSegmentId + "&token=" + strSecurityId + "&qty=" + strOQty + "&price=" + strOPrice + "&sessionid=" + strSessionId;

            // The log cuts the link at its last "&sessionid=" and appends asterisks, so the
            // session id is never written to the log. The marker is always present because the
            // link is built with it just above.
            LogWriter.WriteLog("DPHoldingView.aspx", "getBuySellHrefString", "Product : " + Convert.ToString(Session["Product"]) + " ** OE Request: " + strOEHyperLink.Substring(0, strOEHyperLink.LastIndexOf("&sessionid=")) + "&sessionid=****", "DP");

        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "getBuySellHrefString", ex.ToString(), "DP");
        }

        return strOEHyperLink;
    }

    /// <summary>
    /// Calls stp_PGGetProducts with the user's ManagerVersion and stores the resulting segment
    /// table in Session["DPAXISSegment"], with a "--Select--" row at the top. The session key is
    /// set to an empty string first, so after an exception it holds that string rather than a
    /// table.
    /// </summary>
    private void FillSegments(User objUser)
    {
        DataTable objDtSegments = new DataTable();
        Session["DPAXISSegment"] = "";
        try
        {
            Database objDatabase = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);

            object[] objMktSegmentParameters = { objUser.ManagerVersion };

            DataSet dsSegments = objDatabase.ExecuteDataSet("stp_PGGetProducts", objMktSegmentParameters);

            if (dsSegments != null)
            {
                if (dsSegments.Tables.Count > 0)
                {
                    DataView objView = dsSegments.Tables[0].DefaultView;
                    string marketSegments = string.Empty;
                    //filtering user mapped segments
                    if (objUser.MktSegmentsAllowed != null && objUser.MktSegmentsAllowed.Keys.Count > 0)
                    {
                        foreach (string objSegment in objUser.MktSegmentsAllowed.Keys)
                        {
                            marketSegments += objSegment + ",";
                        }
                    }
                    // The filter is applied only when the user has allowed segments and the view
                    // has rows. Otherwise every returned row is kept unfiltered.
                    if (marketSegments.Trim() != string.Empty && objView.Count > 0)
                    {
                        // Strips the trailing comma, for example "16,64," becomes "16,64".
                        if (marketSegments.EndsWith(",")) marketSegments = marketSegments.Remove(marketSegments.LastIndexOf(","), 1);
                        // Keeps only segments that are both allowed for the user and equal to 16
                        // or 64, in ascending order.
                        objView.RowFilter = "nOMMktSegId IN (" + marketSegments + ") AND nOMMktSegId IN (16,64) ";
                        objView.Sort = "nOMMktSegId asc";
                    }
                    objDtSegments = objView.ToTable().Copy();
                }
            }

            // The placeholder values go into the row by position, so they must match the table's
            // column count and types. If no table was returned, the table has no columns, the
            // assignment throws, and the empty catch leaves the table without the placeholder.
            object[] objSegmentValues ={ "0", "--Select--", "1", "10.0.0.5", "", 0, 1, true, 0 };
            DataRow drNewSegmentRow;
            try
            {
                drNewSegmentRow = objDtSegments.NewRow();
                drNewSegmentRow.ItemArray = objSegmentValues;
                objDtSegments.Rows.InsertAt(drNewSegmentRow, 0);
            }
            catch { }

            Session["DPAXISSegment"] = objDtSegments;
        }
        catch (Exception Ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "FillSegments", Ex.ToString(), "DP");
        }
    }

    /// <summary>
    /// Sends every scrip's ISIN and Quantity as one XML document to
    /// stp_ODINGetLCPHairCutPerUsingISIN on the database named by strODINConn. Each row's nLCP,
    /// nHairCutPer and nCollateralValue is then written from the result, so dtScrips needs those
    /// three columns. The table is changed in place and the same reference is returned. After an
    /// exception it can come back partly updated.
    /// </summary>
    private DataTable GetLCPAndHairCutPerFromScripISINForAXIS(DataTable dtScrips, string strODINConn)
    {
        XmlDocument xmlDoc = new XmlDocument();
        try
        {

            LogWriter.WriteLog("DPHoldingView.aspx", "GetLCPAndHairCutPerFromScripISINForAXIS", "Step1 - Connect", "DP");

            XmlNode decNode = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            xmlDoc.AppendChild(decNode);
            XmlNode rootNode = xmlDoc.CreateNode(XmlNodeType.Element, "ScripDetails", string.Empty);


            LogWriter.WriteLog("DPHoldingView.aspx", "GetLCPAndHairCutPerFromScripISINForAXIS", "Step2 - XmlRoot", "DP");
            if (dtScrips != null && dtScrips.Rows.Count > 0)
            {

                LogWriter.WriteLog("DPHoldingView.aspx", "GetLCPAndHairCutPerFromScripISINForAXIS", "Step3 - dtScrips Row Count - " + (Convert.ToString(dtScrips.Rows.Count)), "DP");

                foreach (DataRow dr in dtScrips.Rows)
                {
                    // Each scrip row becomes <Sequence ISINCode="..." Qty="..."/> under the
                    // ScripDetails root.
                    XmlElement xelKey = xmlDoc.CreateElement("Sequence");
                    xelKey.Attributes.Append(FT.TradingBL.CommonMethods.CreateXmlAttribute(xmlDoc, "ISINCode", Convert.ToString(dr["ISIN"])));
                    xelKey.Attributes.Append(FT.TradingBL.CommonMethods.CreateXmlAttribute(xmlDoc, "Qty", Convert.ToString(dr["Quantity"])));

                    rootNode.AppendChild(xelKey);
                }
            }

            // The root is attached only after the loop. With no scrip rows, an empty ScripDetails
            // element is still sent to the procedure.
            xmlDoc.AppendChild(rootNode);

            LogWriter.WriteLog("DPHoldingView.aspx", "GetLCPAndHairCutPerFromScripISINForAXIS", "Step4 - xmlDoc.InnerXml - " + xmlDoc.InnerXml, "DP");

            //get Connection string of ODIN Database and create DB.
            Database objODINDB = DatabaseFactory.CreateDatabase(strODINConn, true);

            DataSet dsHairCut = objODINDB.ExecuteDataSet("stp_ODINGetLCPHairCutPerUsingISIN", xmlDoc.InnerXml);

            LogWriter.WriteLog("DPHoldingView.aspx", "GetLCPAndHairCutPerFromScripISINForAXIS", "Step5a - exec stp_ODINGetLCPHairCutPerUsingISIN " + xmlDoc.InnerXml, "DP");

            if (dsHairCut != null & dsHairCut.Tables.Count > 0)
            {

                LogWriter.WriteLog("DPHoldingView.aspx", "GetLCPAndHairCutPerFromScripISINForAXIS", "Step5b - dsHairCut - Row Count - " + (Convert.ToString(dsHairCut.Tables[0].Rows.Count)), "DP");

            }
            else
            {

                LogWriter.WriteLog("DPHoldingView.aspx", "GetLCPAndHairCutPerFromScripISINForAXIS", "Step5c - dsHairCut - null", "DP");
            }

            if (dtScrips != null && dtScrips.Rows.Count > 0)
            {
                double dblLCP = 0;
                double dblHCPer = 0;
                double dblCollateralValue = 0;

                foreach (DataRow dr in dtScrips.Rows)
                {
                    dblLCP = 0;
                    dblHCPer = 0;
                    dblCollateralValue = 0;

                    if (dsHairCut != null && dsHairCut.Tables.Count > 0)
                    {
                        // Matches on trimmed ISIN text. When the result has duplicates, only the
                        // first matching row is used, and a scrip with no match keeps the zeros
                        // set above.
                        var drResult = dsHairCut.Tables[0].AsEnumerable().Where(r => r.Field<string>("sISINCode").Trim() == Convert.ToString(dr["ISIN"]).Trim()).FirstOrDefault();
                        if (drResult != null)
                        {
                            dblLCP = Convert.ToDouble(drResult["nLCP"]);
                            dblHCPer = Convert.ToDouble(drResult["nHairCutPer"]);
                            dblCollateralValue = Convert.ToDouble(drResult["nCollateralValue"]);
                        }
                    }

                    dr["nLCP"] = dblLCP;
                    dr["nHairCutPer"] = dblHCPer;
                    dr["nCollateralValue"] = dblCollateralValue;
                }
            }
        }
        catch (Exception ex)
        {
            xmlDoc.RemoveAll();
            LogWriter.WriteLog("DPHoldingView.aspx", "GetLCPAndHairCutPerFromScripISINForAXIS", ex.ToString(), "DP");
        }

        return dtScrips;
    }

    /// <summary>
    /// Gets the periodicity IDs mapped to the product and manager version and selects the dsBalance
    /// rows with those periodicities. The balance is the smallest value in column 1 of those rows.
    /// For example, column-1 values 5000 and 3000 give 3000, and no matching rows give 0. Products
    /// other than 7 and 8 then have the reserve deducted.
    /// </summary>
    private double GetBalanceAmount(int intProductId, DataSet dsBalance)
    {
        double balance = 0;
        String strPeriodicity = String.Empty;
        try
        {
            if (objUser == null)
                objUser = SessionManager.GetLoggedinUser;
            Database db = null;
            db = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING, true);

            DataSet objDataSet = db.ExecuteDataSet("stp_GetMappedPeriodicity", intProductId, objUser.ManagerVersion);
            if (objDataSet != null)
            {
                // Assumes the first table exists whenever the data set is not null.
                for (int i = 0; i < objDataSet.Tables[0].Rows.Count; i++)
                {
                    strPeriodicity += objDataSet.Tables[0].Rows[i]["nPGPeriodicityId"] + ",";
                }
            }
            // Drops the trailing comma, so "1,2," becomes "1,2". An empty list becomes "0", which
            // keeps the Select expression valid.
            strPeriodicity = !string.IsNullOrEmpty(strPeriodicity) && strPeriodicity.Length > 0 ? strPeriodicity.Remove(strPeriodicity.Length - 1) : "0";
            if (dsBalance != null && dsBalance.Tables[0].Rows.Count > 0)
            {

                DataRow[] dr = dsBalance.Tables[0].Select("nPeriodicity in (" + strPeriodicity + ")");

                if (dr.Length > 0)
                {
                    balance = Convert.ToDouble(dr[0][1]);
                }

                for (int i = 0; i < dr.Length; i++)
                {
                    if (balance > Convert.ToDouble(dr[i][1]))
                        balance = Convert.ToDouble(dr[i][1]);
                }

            }
            else
            {
                balance = 0;
            }

            // Disposes the data set the caller passed in. A null dsBalance reaches this call and
            // throws, so the catch logs it and the balance stays 0.
            dsBalance.Dispose();
        }
        catch (Exception ex)
        {
            balance = 0;
            LogWriter.WriteLog("DPHoldingView.aspx", "GetBalanceAmount", ex.ToString(), "DP");

        }

        if (intProductId != 7 && intProductId != 8)
        {
            // The reserve step runs outside the try, so a bad reserve setting throws out of this
            // method. The result is parsed back from a "0.00" string, so it is rounded to two
            // decimals.
            balance = Convert.ToDouble(TradingReserveBlockBalance(balance).ResponseObject);
        }
        return balance;
    }

    /// <summary>
    /// Deducts the larger of two reserves: a percentage of the fund, and an absolute amount, both
    /// read from config strings. An empty string counts as 0. For example, fund 10000, percent "10"
    /// and amount "500" give a reserve of 1000 and a result of "9000.00". With amount "2000" the
    /// reserve is 2000 and the result is "8000.00".
    /// </summary>
    private GenericResponse TradingReserveBlockBalance(Double TradingAvailableFund)
    {
        GenericResponse objGenRes = new GenericResponse();

        String objTradingABS_percentage = ConfigManager.RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_PERCENTAGE;
        String objTradingABS_amount = ConfigManager.RESERVE_BLOCK_FROM_ALLOCATION_FUND_SETTINGS_ABSOLUTE;
        Double objTradingABS_percentage_amount = 0;
        Int32 objTradingABS_amount_value = 0;

        Double objTradingRBFBalance = 0;
        Double objTempTradingRBFBalance = TradingAvailableFund;
        Double objBuyAfterDeductionFund = 0;


        if (objTradingABS_percentage.Length > 0)
        {
            objTradingABS_percentage_amount = Convert.ToDouble(objTradingABS_percentage);
            objTradingRBFBalance = objTradingABS_percentage_amount * objTempTradingRBFBalance / 100;
        }

        if (objTradingABS_amount.Length > 0)
        {
            // The absolute amount has to be integer text, because Convert.ToInt32 throws
            // FormatException on "500.5".
            objTradingABS_amount_value = Convert.ToInt32(objTradingABS_amount);
        }


        // When the two reserves are equal the else branch runs, which gives the same result.
        if (objTradingRBFBalance > objTradingABS_amount_value)
        {
            objBuyAfterDeductionFund = objTempTradingRBFBalance - objTradingRBFBalance;
        }
        else
        {
            objBuyAfterDeductionFund = objTempTradingRBFBalance - objTradingABS_amount_value;
        }
        // A reserve bigger than the fund is clamped, so a fund of 300 with an amount of 500 gives
        // "0.00" instead of a negative value.
        if (objBuyAfterDeductionFund < 0)
            objBuyAfterDeductionFund = 0;
       
        objGenRes.ResponseObject = objBuyAfterDeductionFund.ToString("0.00");
        return objGenRes;
    }

    #endregion
}
