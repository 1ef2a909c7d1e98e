/*
 * Builds the demat holdings grid for the signed-in user. GetHoldingView either hands the request
 * to ProcessDPHoldingViewResponse or runs stp_GetHoldingView and then shapes the result by bank
 * id. For bank id "BOB", and for "SIB" when DP_RALLETIX_SIBHOLD is "ON", GetDPStockValue refreshes
 * nLTP, sScripOEInfo, nStockValue and nBlockedSellQty from an LTP lookup and a stock-view report.
 * On the SIB path it also leaves a filtered report table in Session["DPStockValue"], which
 * GetHoldingView then merges with the holdings by ISIN into a twenty-column table for
 * gvSIBHoldingView, with footer totals. Failures are logged and redirect to Error.aspx.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI.WebControls;
using System.Web.SessionState; 
using FT;
using FT.TradingBL;
using FT.GenericBL;
using GenericDBManipulation;
public partial class DPGateway_DPHoldingView : FT.DP.BasePage, IRequiresSessionState{
    #region Events
    /// <summary>
    /// Description: To fetch the Holding View details from DB.
    /// </summary>
    /// <param name="cFlag">
    /// Description: Contains the value of selected drop down.
    /// R or r = Refresh, 
    /// E or e = Excel, 
    /// P or p = PDF
    /// </param>
    private void GetHoldingView(char cFlag)
    {
        // The flag values this method actually tests are 'N', 'E' and 'Z'. Any exception reaching
        // the outer catch is logged and redirects to Error.aspx with endResponse false, so the
        // rest of the page lifecycle still runs.
        try
        {
            // The comparison is exact and case-sensitive, so only the lowercase string "true"
            // takes the vendor path; "True" or an empty value falls through to the database path.
            if (hidIsDPVendorMapped.Value == "true")
            {
                ProcessDPHoldingViewResponse(cFlag);
            }
            else
            {
                // The database path always starts with an empty batch id; the vendor path leaves
                // hidBatchId untouched.
                hidBatchId.Value = "";

                // Each value is trimmed and its single quotes doubled so it sits inside a T-SQL
                // string literal, e.g. O'Neil becomes 'O''Neil'. The arguments are passed in the
                // order user, group, bank.
                string strProc = "Exec stp_GetHoldingView '" + hidUserId.Value.Trim().Replace("'", "''") + "', '" + hidGroupId.Value.Trim().Replace("'", "''") + "', '" + hidBankId.Value.Trim().Replace("'", "''") + "'";
                // ExecuteTable fills resCode and resMessage by reference; 0 is treated as success
                // at the check below.
                int resCode = 0;
                string resMessage = "";
                // The dataFetcher field is replaced on every call, and its connection is closed
                // right after this single query.
                dataFetcher = new DataFetcher(GenericConfigManager.DPGATEWAY_CONN_STRING);
                DataTable dtHoldingView = dataFetcher.ExecuteTable(strProc, ref resCode, ref resMessage, 0);
                dataFetcher.CloseConnection();
                // Only whether the connection string is configured is logged, never its value.
                LogWriter.WriteLog("DPHoldingView.aspx", "GetHoldingView DPGATEWAY_CONN_STRING:::", string.IsNullOrEmpty(GenericConfigManager.DPGATEWAY_CONN_STRING) ? "not set" : "set", "DP");

                // This table is created for every bank, but columns and rows are added only on the
                // SIB path. The footer sums further down run only on that path.
                DataTable dtSIBHoldingView = new DataTable();
                LogWriter.WriteLog("DPHoldingView.aspx", "GetHoldingView stp_GetHoldingView:::", resCode.ToString().Trim() + "bank id " + hidBankId.Value.Trim(), "DP");

                // A non-zero code skips all grid work and goes to the else branch, which logs
                // resMessage and redirects.
                if (resCode == 0)
                {
                    // When the procedure returns no table, nothing is bound and no redirect
                    // happens, so the page keeps whatever it showed before.
                    if (dtHoldingView != null)
                    {
                        if (hidBankId.Value.Trim() == "BOB")
                        {
                            LogWriter.WriteLog("DPHoldingView.aspx", "GetHoldingView stp_GetHoldingView:::", "if bank id " + hidBankId.Value.Trim(), "DP");
                            // The column must exist before GetDPStockValue runs, because that
                            // method writes row["sScripOEInfo"] for each matched ISIN.
                            dtHoldingView.Columns.Add("sScripOEInfo", typeof(System.String)); // market segment id and token for BOB scrip's
                            // GetDPStockValue returns the same table instance it was given, even
                            // if its own processing failed part way.
                            dtHoldingView = GetDPStockValue(dtHoldingView);// to get ltp for the scrip
                            // An empty display value makes the total row visible.
                            trTotalValue.Style.Add("display", "");
                            lblTotalValueTxt.Text = ConfigManager.DP_HOLDINGVIEW_TOTALVALUE_TEXT;
                            if (dtHoldingView != null & dtHoldingView.Rows.Count > 0)
                            {
                                // nStockValue was set per row by GetDPStockValue as
                                // nFreeDPBalanceQty times nLTP. For example, rows worth 25050.00
                                // and 1200.50 sum to 26250.50, which is shown with two decimals.
                                lblTotalValue.Text = Convert.ToDecimal(dtHoldingView.Compute("Sum(nStockValue)", "")).ToString("0.00");
                            }
                            else {
                                // An empty table still shows a total of 0.00.
                                lblTotalValue.Text = Convert.ToDecimal(0).ToString("0.00");
                            }
                        }
                        else 
                        {
                            LogWriter.WriteLog("DPHoldingView.aspx", "GetHoldingView stp_GetHoldingView:::", "else bank id " + hidBankId.Value.Trim(), "DP");
                            // Every bank's table carries sScripOEInfo. Here it stays null unless
                            // the SIB path below calls GetDPStockValue and fills it.
                            dtHoldingView.Columns.Add("sScripOEInfo", typeof(System.String));

                            // Banks other than "BOB" hide the total row and reset its value.
                            trTotalValue.Style.Add("display", "none");
                            lblTotalValue.Text = "0.00";
                        }
                        LogWriter.WriteLog("DPHoldingView.aspx", "GetHoldingView stp_GetHoldingView:::", " DP_RALLETIX_SIBHOLD " + PGConfigManager.DP_RALLETIX_SIBHOLD, "DP");
                        #region DP - Sync - RALLETIX - Holding View
                        // The merged view is built only when the config flag is exactly "ON" and
                        // the trimmed bank id is exactly "SIB".
                        if (PGConfigManager.DP_RALLETIX_SIBHOLD == "ON" && hidBankId.Value.Trim() == "SIB")
                        {
                            // Both branches above already add this column, so the check keeps a
                            // second Add from throwing a DuplicateNameException.
                            if (!dtHoldingView.Columns.Contains("sScripOEInfo"))
                            {
                                dtHoldingView.Columns.Add("sScripOEInfo", typeof(System.String)); // market segment id and token
                            }
                            // Besides refreshing nLTP, this call stores the COMBINED stock-view
                            // rows in Session["DPStockValue"]. That is why it must run before the
                            // session read below.
                            dtHoldingView = GetDPStockValue(dtHoldingView);// to get ltp for the scrip
                            // Rows are later filled by position 0 to 19, so the order of these
                            // twenty columns must match those index assignments. Inserting or
                            // moving a column shifts every value.
                            dtSIBHoldingView.Columns.Add("sScripName", typeof(string));
                            dtSIBHoldingView.Columns.Add("sTotalFree", typeof(int));
                            dtSIBHoldingView.Columns.Add("sLTP", typeof(double));
                            dtSIBHoldingView.Columns.Add("sBuyAvgPrice", typeof(double));
                            dtSIBHoldingView.Columns.Add("sTotalValue", typeof(double));
                            dtSIBHoldingView.Columns.Add("sGainLoss", typeof(double));
                            dtSIBHoldingView.Columns.Add("sPLPerc", typeof(double));
                            dtSIBHoldingView.Columns.Add("sMarketValue", typeof(double));
                            dtSIBHoldingView.Columns.Add("sDPAvail", typeof(int));
                            dtSIBHoldingView.Columns.Add("sDPBlock", typeof(int));
                            dtSIBHoldingView.Columns.Add("sDPFree", typeof(int));
                            dtSIBHoldingView.Columns.Add("sAvailPool", typeof(int));
                            dtSIBHoldingView.Columns.Add("sBlockedPOOL", typeof(int));
                            dtSIBHoldingView.Columns.Add("sFreePOOL", typeof(int));
                            dtSIBHoldingView.Columns.Add("sRecvAvail", typeof(int));
                            dtSIBHoldingView.Columns.Add("sRecvBlock", typeof(int));
                            dtSIBHoldingView.Columns.Add("sRecvFree", typeof(int));
                            dtSIBHoldingView.Columns.Add("sTodayAvail", typeof(int));
                            dtSIBHoldingView.Columns.Add("sTodayBlock", typeof(int));
                            dtSIBHoldingView.Columns.Add("sTodayFree", typeof(int));
                            // If anything in the merge throws, it is logged and a redirect is
                            // queued. Execution still continues to bind whatever rows
                            // dtSIBHoldingView holds so far.
                            try
                            {
                                // pl_percentage is shared by all three passes and is recomputed
                                // for every row before it is stored.
                                double pl_percentage = 0;
                                DataTable dtDPStockView = new DataTable();
                                if (Session["DPStockValue"] != null)
                                {
                                    // A copy is taken so that adding IsDPMatch and setting match
                                    // flags never alters the table kept in session.
                                    dtDPStockView = ((DataTable)Session["DPStockValue"]).Copy();
                                }
                                else {
                                    // With no session table, dtDPStockView stays an empty table
                                    // without columns, so only holdings-only rows are produced.
                                    LogWriter.WriteLog("DPHoldingView.aspx", "GetHoldingView", "dtDPStockView is Null", "DP");
                                }
                                // IsDPMatch is added only when there are rows. With zero rows, the
                                // pass over dtDPStockView below runs no iterations and never reads
                                // the column.
                                if (dtDPStockView != null && dtDPStockView.Rows.Count > 0)
                                {
                                    // Adding a column with a DefaultValue gives every existing row
                                    // "0", which means "not yet paired".
                                    DataColumn IsDPMatch_stock = new DataColumn("IsDPMatch", typeof(System.String));
                                    IsDPMatch_stock.DefaultValue = "0";
                                    dtDPStockView.Columns.Add(IsDPMatch_stock);                                   
                                }
                                DataRow summaryrow = null;
                                if (dtHoldingView != null && dtHoldingView.Rows.Count > 0)
                                {
                                    // Same marker for the holdings, added only when rows exist;
                                    // the holdings-only pass below reads it only for existing
                                    // rows.
                                    DataColumn IsDPMatch = new DataColumn("IsDPMatch", typeof(System.String));
                                    IsDPMatch.DefaultValue = "0";
                                    dtHoldingView.Columns.Add(IsDPMatch);

                                    
                                    if (dtDPStockView != null && dtDPStockView.Rows.Count > 0)
                                     {                                         
                                        #region For Matching ISIN's
                                        // Each holdings row is compared with every report row, so
                                        // the cost grows with the product of the two row counts.
                                        // Once a pair is flagged "1", neither row can pair again,
                                        // so duplicate ISINs pair off in order. For example,
                                        // holdings rows 0 and 3 and report rows 1 and 5 with the
                                        // same ISIN pair as 0 with 1 and 3 with 5.
                                        for (int iRow = 0; iRow < dtHoldingView.Rows.Count; iRow++)
                                        {
                                            for (int iRow1 = 0; iRow1 < dtDPStockView.Rows.Count; iRow1++)
                                            {
                                                // Convert.ToString turns DBNull into an empty
                                                // string, so the comparison never throws on null
                                                // cells. The report's column 5002 is compared with
                                                // sISINNo.
                                                if ((Convert.ToString(dtHoldingView.Rows[iRow]["sISINNo"]) == Convert.ToString(dtDPStockView.Rows[iRow1]["5002"]) &&
                                                    Convert.ToString(dtHoldingView.Rows[iRow]["IsDPMatch"]) == "0" &&
                                                    Convert.ToString(dtDPStockView.Rows[iRow1]["IsDPMatch"]) == "0"))
                                                {
                                                    // Quantities pass through Convert.ToInt32 before
                                                    // becoming doubles. A fractional numeric value is
                                                    // rounded, with .5 going to the even neighbour, and
                                                    // a value that cannot be converted throws into the
                                                    // catch below.
                                                    double dp_balance = Convert.ToInt32(dtHoldingView.Rows[iRow]["nFreeDPBalanceQty"]);
                                                    double nBlockedQty = Convert.ToInt32(dtHoldingView.Rows[iRow]["nBlockedQty"]);
                                                    double nAvailDPBalanceQty = Convert.ToInt32(dtHoldingView.Rows[iRow]["nAvailDPBalanceQty"]);

                                                        double Demat = Convert.ToInt32(dtDPStockView.Rows[iRow1]["5030"]);//Ralletix Net available shares
                                                    double TPoolB = Convert.ToInt32(dtDPStockView.Rows[iRow1]["5031"]);
                                                    double TPoolA = Convert.ToInt32(dtDPStockView.Rows[iRow1]["5032"]);
                                                    double RecvDematSBID = Convert.ToInt32(dtDPStockView.Rows[iRow1]["5007"]);//Net Blocked Shares                                      
                                                    double ReceivablesB = Convert.ToInt32(dtDPStockView.Rows[iRow1]["5008"]);
                                                    double ReceivablesA = Convert.ToInt32(dtDPStockView.Rows[iRow1]["5009"]);
                                                    double TodayDematSBID = Convert.ToInt32(dtDPStockView.Rows[iRow1]["5011"]);
                                                    double TodayB = Convert.ToInt32(dtDPStockView.Rows[iRow1]["5012"]);
                                                    double TodayA = Convert.ToInt32(dtDPStockView.Rows[iRow1]["5013"]);

                                                        // For example, 100 available plus 20 from column
                                                        // 5032, 5 from column 5009 and 0 from column 5013
                                                        // gives a total of 125.
                                                        double Total_Qty = (nAvailDPBalanceQty + TPoolA + ReceivablesA + TodayA); //Available+PoolA+ReceivablesA+TodayA
                                                    // nLTP here is the value GetDPStockValue wrote for
                                                    // this ISIN, or the procedure's own value when no
                                                    // LTP row matched.
                                                    double LTP = Convert.ToDouble(dtHoldingView.Rows[iRow]["nLTP"]);
                                                    // The report marks an unknown buy average with the
                                                    // text "NA", which counts as 0 here.
                                                    double Buy_Av = ((Convert.ToString(dtDPStockView.Rows[iRow1]["5043"]) != "NA") ? Convert.ToDouble(dtDPStockView.Rows[iRow1]["5043"]) : 0);//BuyAvg
                                                    // When the report says "NA", the procedure's
                                                    // nHoldPrice is used instead unless its text is
                                                    // exactly "0.00".
                                                    if ((Convert.ToString(dtDPStockView.Rows[iRow1]["5043"]) == "NA" && dtHoldingView.Rows[iRow]["nHoldPrice"].ToString() != "0.00"))
                                                    {
                                                        Buy_Av = Convert.ToDouble(dtHoldingView.Rows[iRow]["nHoldPrice"]);
                                                    }
                                                    #region Reconcile
                                                    double Total_BuyAverage;
                                                    double Total_MktValue;
                                                    double GainPrice;
                                                   
                                                    // For example, a total of 125 at a buy average of 80
                                                    // and an LTP of 100 gives a cost of 10000, a market
                                                    // value of 12500 and a gain of 2500.
                                                    if (Buy_Av > 0)
                                                    {
                                                        Total_BuyAverage = (Total_Qty * Buy_Av);
                                                        Total_MktValue = (Total_Qty * LTP);
                                                        GainPrice = Total_MktValue - Total_BuyAverage;
                                                    }
                                                    else
                                                    {
                                                        // Without a buy average, the holding is still valued
                                                        // at LTP, but cost and gain are reported as 0.
                                                        Total_BuyAverage = 0;
                                                        Total_MktValue = (Total_Qty * LTP);
                                                        GainPrice = 0;
                                                    }


                                                    if (Total_BuyAverage > 0)
                                                    {
                                                        // Continuing the example, (12500 - 10000) / 10000 *
                                                        // 100 gives 25. The check above keeps the division
                                                        // away from zero cost.
                                                        pl_percentage = (((Total_MktValue - Total_BuyAverage) / Total_BuyAverage) * 100);
                                                    }
                                                    else
                                                    {
                                                        pl_percentage = 0;
                                                    }

                                                    #region Matching ISIN's - Value Update
                                                    // Values go in by column index in the order declared
                                                    // above. The cost at index 4 is stored unrounded,
                                                    // while prices, gain, percentage and market value
                                                    // are rounded to 2 places.
                                                    summaryrow = dtSIBHoldingView.NewRow();
                                                    summaryrow[0] = dtHoldingView.Rows[iRow]["sScripName"].ToString();
                                                    summaryrow[1] = Convert.ToInt32(Total_Qty);
                                                    summaryrow[2] = Math.Round(LTP, 2);
                                                    summaryrow[3] = Math.Round(Buy_Av, 2);
                                                    summaryrow[4] = Total_BuyAverage;
                                                    summaryrow[5] = Math.Round(GainPrice, 2);
                                                    summaryrow[6] = Math.Round(pl_percentage, 2);
                                                    summaryrow[7] = Math.Round(Total_MktValue, 2);
                                                    summaryrow[8] = Convert.ToInt32(dp_balance);
                                                    summaryrow[9] = Convert.ToInt32(nBlockedQty);
                                                    summaryrow[10] = Convert.ToInt32(nAvailDPBalanceQty);
                                                    summaryrow[11] = Convert.ToInt32(Demat);
                                                    summaryrow[12] = Convert.ToInt32(TPoolB);
                                                    summaryrow[13] = Convert.ToInt32(TPoolA);
                                                    summaryrow[14] = Convert.ToInt32(RecvDematSBID);
                                                    summaryrow[15] = Convert.ToInt32(ReceivablesB);
                                                    summaryrow[16] = Convert.ToInt32(ReceivablesA);
                                                    summaryrow[17] = Convert.ToInt32(TodayDematSBID);
                                                    summaryrow[18] = Convert.ToInt32(TodayB);
                                                    summaryrow[19] = Convert.ToInt32(TodayA);
                                                    dtSIBHoldingView.Rows.Add(summaryrow);
                                                    summaryrow = null;
                                                    // Both rows are flagged so neither pairs again, and
                                                    // neither reappears in the two unmatched passes that
                                                    // follow.
                                                    dtDPStockView.Rows[iRow1]["IsDPMatch"] = "1";
                                                    dtHoldingView.Rows[iRow]["IsDPMatch"] = "1";                                                    
                                                    #endregion
                                                    #endregion
                                                }
                                            }
                                        }
                                        #endregion                                          
                                    }
                                }                           
                                
                                #region BO Non Matching ISIN's (or) Not in Ralletix sync data
                                // Holdings with no report row get every report quantity set to 0,
                                // so their total equals nAvailDPBalanceQty.
                                for (int iRow = 0; iRow < dtHoldingView.Rows.Count; iRow++)
                                {
                                    if (Convert.ToString(dtHoldingView.Rows[iRow]["IsDPMatch"]) == "0")
                                    {
                                        // As in the matched pass, the procedure's quantities go
                                        // through Convert.ToInt32, so fractions are rounded before
                                        // they are used.
                                        double dp_balance = Convert.ToInt32(dtHoldingView.Rows[iRow]["nFreeDPBalanceQty"]);
                                        double nBlockedQty = Convert.ToInt32(dtHoldingView.Rows[iRow]["nBlockedQty"]);
                                        double nAvailDPBalanceQty = Convert.ToInt32(dtHoldingView.Rows[iRow]["nAvailDPBalanceQty"]);

                                        double Demat = 0;//Ralletix Net available shares
                                        double TPoolB = 0;
                                        double TPoolA = 0;
                                        double RecvDematSBID =0;//Net Blocked Shares                                      
                                        double ReceivablesB = 0;
                                        double ReceivablesA = 0;
                                        double TodayDematSBID = 0;
                                        double TodayB = 0;
                                        double TodayA = 0;

                                        // With the report quantities at 0, an available balance of
                                        // 40 gives a total of exactly 40.
                                        double Total_Qty = (nAvailDPBalanceQty + TPoolA + ReceivablesA + TodayA); //Available+PoolA+ReceivablesA+TodayA
                                        double LTP = Convert.ToDouble(dtHoldingView.Rows[iRow]["nLTP"]);
                                        // The buy average comes straight from nHoldPrice. A price
                                        // of 0 leads to zero cost, zero gain and a 0 percentage
                                        // below.
                                        double Buy_Av = Convert.ToDouble(dtHoldingView.Rows[iRow]["nHoldPrice"]);//BuyAvg
                                        
                                        #region Reconcile
                                        double Total_BuyAverage;
                                        double Total_MktValue;
                                        double GainPrice;
                                        // The valuation rules are the same as in the matched pass,
                                        // so one row's numbers are comparable across all three
                                        // passes.
                                        if (Buy_Av > 0)
                                        {
                                            Total_BuyAverage = (Total_Qty * Buy_Av);
                                            Total_MktValue = (Total_Qty * LTP);
                                            GainPrice = Total_MktValue - Total_BuyAverage;
                                        }
                                        else
                                        {
                                            Total_BuyAverage = 0;
                                            Total_MktValue = (Total_Qty * LTP);
                                            GainPrice = 0;
                                        }


                                        if (Total_BuyAverage > 0)
                                        {
                                            // For example, a total of 40 bought at 50 with an LTP
                                            // of 45 gives (1800 - 2000) / 2000 * 100, which is
                                            // -10.
                                            pl_percentage = (((Total_MktValue - Total_BuyAverage) / Total_BuyAverage) * 100);
                                        }
                                        else
                                        {
                                            pl_percentage = 0;
                                        }

                                        #region Non Matching ISIN's - Value Update
                                        // The row layout is identical to the matched pass, with
                                        // report-only indexes 11 to 19 set to 0.
                                        summaryrow = dtSIBHoldingView.NewRow();
                                        summaryrow[0] = dtHoldingView.Rows[iRow]["sScripName"].ToString();
                                        summaryrow[1] = Convert.ToInt32(Total_Qty);
                                        summaryrow[2] = Math.Round(LTP, 2);
                                        summaryrow[3] = Math.Round(Buy_Av, 2);
                                        summaryrow[4] = Total_BuyAverage;
                                        summaryrow[5] = Math.Round(GainPrice, 2);
                                        summaryrow[6] = Math.Round(pl_percentage, 2);
                                        summaryrow[7] = Math.Round(Total_MktValue, 2);
                                        summaryrow[8] = Convert.ToInt32(dp_balance);
                                        summaryrow[9] = Convert.ToInt32(nBlockedQty);
                                        summaryrow[10] = Convert.ToInt32(nAvailDPBalanceQty);
                                        summaryrow[11] = Convert.ToInt32(Demat);
                                        summaryrow[12] = Convert.ToInt32(TPoolB);
                                        summaryrow[13] = Convert.ToInt32(TPoolA);
                                        summaryrow[14] = Convert.ToInt32(RecvDematSBID);
                                        summaryrow[15] = Convert.ToInt32(ReceivablesB);
                                        summaryrow[16] = Convert.ToInt32(ReceivablesA);
                                        summaryrow[17] = Convert.ToInt32(TodayDematSBID);
                                        summaryrow[18] = Convert.ToInt32(TodayB);
                                        summaryrow[19] = Convert.ToInt32(TodayA);
                                        dtSIBHoldingView.Rows.Add(summaryrow);
                                        summaryrow = null;
                                        #endregion
                                        #endregion
                                    }
                                }
                                #endregion
                                #region Ralletix Non Matching ISIN's (or) Not in BO sync data
                                // Report rows that paired with no holding are shown with the
                                // depository quantities at 0, so their total is columns 5032, 5009
                                // and 5013 added together.
                                for (int iRow = 0; iRow < dtDPStockView.Rows.Count; iRow++)
                                {
                                    if (Convert.ToString(dtDPStockView.Rows[iRow]["IsDPMatch"]) == "0")
                                    {
                                        double dp_balance = 0;
                                        double nBlockedQty = 0;
                                        double nAvailDPBalanceQty = 0;

                                        // Report quantities are rounded through Convert.ToInt32
                                        // just as in the matched pass.
                                        double Demat = Convert.ToInt32(dtDPStockView.Rows[iRow]["5030"]);//Ralletix Net available shares
                                        double TPoolB = Convert.ToInt32(dtDPStockView.Rows[iRow]["5031"]);
                                        double TPoolA = Convert.ToInt32(dtDPStockView.Rows[iRow]["5032"]);
                                        double RecvDematSBID = Convert.ToInt32(dtDPStockView.Rows[iRow]["5007"]);//Net Blocked Shares                                      
                                        double ReceivablesB = Convert.ToInt32(dtDPStockView.Rows[iRow]["5008"]);
                                        double ReceivablesA = Convert.ToInt32(dtDPStockView.Rows[iRow]["5009"]);
                                        double TodayDematSBID = Convert.ToInt32(dtDPStockView.Rows[iRow]["5011"]);
                                        double TodayB = Convert.ToInt32(dtDPStockView.Rows[iRow]["5012"]);
                                        double TodayA = Convert.ToInt32(dtDPStockView.Rows[iRow]["5013"]);

                                        double Total_Qty = (nAvailDPBalanceQty + TPoolA + ReceivablesA + TodayA); //Available+PoolA+ReceivablesA+TodayA
                                        // These rows have no holdings row, so the price comes from
                                        // report column "8" and not from nLTP.
                                        double LTP = Convert.ToDouble(dtDPStockView.Rows[iRow]["8"]);
                                        // As in the matched pass, the text "NA" in column 5043
                                        // yields a buy average of 0.
                                        double Buy_Av = ((Convert.ToString(dtDPStockView.Rows[iRow]["5043"]) != "NA") ? Convert.ToDouble(dtDPStockView.Rows[iRow]["5043"]) : 0);//BuyAvg
                                        if ((dtDPStockView.Rows[iRow]["5043"] == (object)"NA" && dtHoldingView.Rows[iRow]["nHoldPrice"].ToString() != "0.00"))
                                        {
                                            Buy_Av = Convert.ToDouble(dtHoldingView.Rows[iRow]["nHoldPrice"]);
                                        }

                                        #region Reconcile
                                        double Total_BuyAverage;
                                        double Total_MktValue;
                                        double GainPrice;
                                        // The valuation rules are the same as in the other two
                                        // passes.
                                        if (Buy_Av > 0)
                                        {
                                            Total_BuyAverage = (Total_Qty * Buy_Av);
                                            Total_MktValue = (Total_Qty * LTP);
                                            GainPrice = Total_MktValue - Total_BuyAverage;
                                        }
                                        else
                                        {
                                            Total_BuyAverage = 0;
                                            Total_MktValue = (Total_Qty * LTP);
                                            GainPrice = 0;
                                        }


                                        if (Total_BuyAverage > 0)
                                        {
                                            pl_percentage = (((Total_MktValue - Total_BuyAverage) / Total_BuyAverage) * 100);
                                        }
                                        else
                                        {
                                            pl_percentage = 0;
                                        }

                                        #region Non Matching ISIN's - Value Update
                                        summaryrow = dtSIBHoldingView.NewRow();
                                        // The scrip name comes from report column "31", because
                                        // there is no sScripName for these rows.
                                        summaryrow[0] = dtDPStockView.Rows[iRow]["31"].ToString();
                                        summaryrow[1] = Convert.ToInt32(Total_Qty);
                                        summaryrow[2] = Math.Round(LTP, 2);
                                        summaryrow[3] = Math.Round(Buy_Av, 2);
                                        summaryrow[4] = Total_BuyAverage;
                                        summaryrow[5] = Math.Round(GainPrice, 2);
                                        summaryrow[6] = Math.Round(pl_percentage, 2);
                                        summaryrow[7] = Math.Round(Total_MktValue, 2);
                                        summaryrow[8] = Convert.ToInt32(dp_balance);
                                        summaryrow[9] = Convert.ToInt32(nBlockedQty);
                                        summaryrow[10] = Convert.ToInt32(nAvailDPBalanceQty);
                                        summaryrow[11] = Convert.ToInt32(Demat);
                                        summaryrow[12] = Convert.ToInt32(TPoolB);
                                        summaryrow[13] = Convert.ToInt32(TPoolA);
                                        summaryrow[14] = Convert.ToInt32(RecvDematSBID);
                                        summaryrow[15] = Convert.ToInt32(ReceivablesB);
                                        summaryrow[16] = Convert.ToInt32(ReceivablesA);
                                        summaryrow[17] = Convert.ToInt32(TodayDematSBID);
                                        summaryrow[18] = Convert.ToInt32(TodayB);
                                        summaryrow[19] = Convert.ToInt32(TodayA);
                                        dtSIBHoldingView.Rows.Add(summaryrow);
                                        summaryrow = null;
                                        #endregion
                                        #endregion   
                                    }
                                }
                                #endregion

                            }
                            catch (Exception ex)
                            {
                                // The redirect does not end the response, so the binding and
                                // footer code below still runs on the partial table.
                                LogWriter.WriteLog("DPHoldingView.aspx", "GetHoldingView", ex.ToString(), "DP");
                                Response.Redirect("Error.aspx", false);
                            }
                            
                            // The data source is only assigned here; binding happens further down,
                            // once the paging settings are decided.
                            gvSIBHoldingView.DataSource = dtSIBHoldingView;
                            gvHoldingView.Visible = false;
                            gvSIBHoldingView.Visible = true;
                            // The page size is parsed from config, and a non-numeric value throws
                            // into the outer catch.
                            gvSIBHoldingView.PageSize = Convert.ToInt32(ConfigManager.DP_HOLDINGVIEW_PAGESIZE);
                            
                        }
                        else
                        {
                            // All other banks show the procedure's table directly in
                            // gvHoldingView.
                            gvSIBHoldingView.Visible = false;
                            gvHoldingView.Visible = true;
                            LogWriter.WriteLog("DPHoldingView.aspx", "GetHoldingView Data table assignment started:::", " DP_HOLDINGVIEW_PAGESIZE" + ConfigManager.DP_HOLDINGVIEW_PAGESIZE, "DP");
                            gvHoldingView.PageSize = Convert.ToInt32(ConfigManager.DP_HOLDINGVIEW_PAGESIZE);
                            gvHoldingView.DataSource = dtHoldingView;
                        }
                        #endregion
                        // For banks other than "BOB", flag 'N' sends the grid back to its first
                        // page.
                        if (hidBankId.Value.Trim() != "BOB" && cFlag == 'N')
                        {
                            gvHoldingView.PageIndex = 0;
                        }
                        // Because && binds tighter than ||, paging is turned off for every "ING"
                        // request but for "BOB" only when the flag is 'E'.
                        if (hidBankId.Value.Trim() == "ING" || hidBankId.Value.Trim() == "BOB" && cFlag == 'E')
                        {
                            gvHoldingView.AllowPaging = false;
                        }
                        else {
                            gvHoldingView.AllowPaging = true;
                        }
                        // Flag 'Z' turns paging off for every bank and overrides the choice made
                        // just above.
                        if (cFlag == 'Z') {
                            gvHoldingView.AllowPaging = false;
                        }
                        // This comparison uses the untrimmed bank id, unlike the checks above.
                        if (hidBankId.Value == "AXISNSDL" || hidBankId.Value == "AXISCDSL")
                        {
                            // objUser is refreshed from the session only when a user is found;
                            // otherwise FillSegments receives whatever the field already holds.
                            if (SessionManager.GetLoggedinUser != null)
                            {
                                objUser = SessionManager.GetLoggedinUser;
                            }
                            FillSegments(objUser);
                        }
                        // Uses the same condition as the merge above, so the footer is filled only
                        // when dtSIBHoldingView was given its columns.
                        if (PGConfigManager.DP_RALLETIX_SIBHOLD == "ON" && hidBankId.Value.Trim() == "SIB") {
                            gvSIBHoldingView.DataBind();                           
                            // Footer totals are written only when the bound grid actually has a
                            // footer row.
                            if (gvSIBHoldingView.FooterRow != null)
                            {
                                gvSIBHoldingView.FooterRow.Cells[0].Text = "ALL";
                                // Cell i shows the sum of column i of dtSIBHoldingView. The price
                                // and percentage cells (2, 3 and 6) are left blank. On an empty
                                // table Compute returns DBNull, which Convert.ToString turns into
                                // an empty cell.
                                gvSIBHoldingView.FooterRow.Cells[1].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sTotalFree)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[2].Text = "";
                                gvSIBHoldingView.FooterRow.Cells[3].Text = "";
                                gvSIBHoldingView.FooterRow.Cells[4].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sTotalValue)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[5].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sGainLoss)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[6].Text = "";
                                gvSIBHoldingView.FooterRow.Cells[7].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sMarketValue)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[8].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sDPAvail)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[9].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sDPBlock)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[10].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sDPFree)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[11].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sAvailPool)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[12].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sBlockedPOOL)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[13].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sFreePOOL)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[14].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sRecvAvail)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[15].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sRecvBlock)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[16].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sRecvFree)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[17].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sTodayAvail)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[18].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sTodayBlock)", string.Empty));
                                gvSIBHoldingView.FooterRow.Cells[19].Text = Convert.ToString(dtSIBHoldingView.Compute("Sum(sTodayFree)", string.Empty));
                            }

                        }
                        else
                        {
                            // Non-SIB banks bind gvHoldingView only after PageIndex and
                            // AllowPaging are final.
                            gvHoldingView.DataBind();
                        }
                                                
                        // Controls are enabled based on the procedure's row count, even when the
                        // merged SIB table is what is shown.
                        if (dtHoldingView != null & dtHoldingView.Rows.Count > 0)
                        {
                            EnableDisableControls(true);
                        }
                        else
                        {
                            EnableDisableControls(false);
                            // With no holdings, gvHoldingView is made visible so that the empty
                            // grid is rendered.
                            gvHoldingView.Visible = true;
                        }
                        
                        // Only the bank id held in this constant gets a fixed 500-pixel grid
                        // width.
                        if (hidBankId.Value.Trim() == FT.Constant.Constants.C_S_BANK_ID_UCOHOLDSYNC)
                        {
                            gvHoldingView.Width = Unit.Pixel(500);
                        }
                        // Mobile-style products always show divHoldReleaseM. "WMS" shows it only
                        // when Utility.DetectMobileDevice reports a mobile device.
                        if (hidProduct.Value.ToUpper() == "IWIN" || hidProduct.Value.ToUpper() == "NET.NET HT MOBILE" || hidProduct.Value.ToUpper() == "APIMOBILE" || (hidProduct.Value.ToUpper() == "WMS" && Utility.DetectMobileDevice(true)))
                        {
                            divHoldReleaseM.Style.Add("display", "");
                        }
                    }
                }
                else
                {
                    // A non-zero procedure code logs the procedure's message, not an exception,
                    // before redirecting.
                    LogWriter.WriteLog("DPHoldingView.aspx", "GetHoldingView", resMessage, "DP");
                    Response.Redirect("Error.aspx", false);
                }
            }

        }
        catch (Exception ex)
        {
            // The redirect passes false, so the request continues after this catch and the
            // remaining page events still run.
            LogWriter.WriteLog("DPHoldingView.aspx", "GetHoldingView", ex.ToString(), "DP");
            Response.Redirect("Error.aspx", false);

        }
    }
    /// <summary>
    /// Updates the given holdings table in place and returns that same instance. It never throws,
    /// because every failure is only logged. It first writes nLTP, sScripOEInfo and nStockValue
    /// from GetLTPFromScripISIN. It then asks for a stock-view report, copies column 5004 into
    /// nBlockedSellQty by ISIN and, on the SIB path, stores the report rows in session.
    /// </summary>
    private DataTable GetDPStockValue(DataTable dtHoldings) {
        try
        {
            // The user is taken from the session only when the field is empty. If no user is
            // found, the holdings come back unchanged.
            if (objUser == null)
            {
                objUser = SessionManager.GetLoggedinUser;
            }
            DataTable dtStockView = new DataTable();
            if (objUser != null)
            {
                DataTable dtTemplate = new DataTable();
                // Pipe-separated report column ids. Each token becomes a string column of the
                // template in this exact order.
                string Template = "5001|5002|76|8|5003|5004|5005|5006|5030|5031|5032|5033|5007|5008|5009|5010|5011|5012|5013|5014|5015|5016|5017|5018|5020|5019|5021|5022|5034|5036|5035|5024|5037|5025|5026|5038|5023|5039|5043|5044|5045|5046|5082|5083|5084|5085|1|7|32|31|5041|5042";
              
                // Splitting on '|' gives one column name per token, for example "5001" and "5002"
                // for the first two.
                string[] cols = Template.Split("|".ToCharArray());
                // Add the columns in a loop
                for (int iIndex = 0; iIndex < cols.Length; iIndex++)
                {
                    dtTemplate.Columns.Add(cols[iIndex]);
                }
                // Four more string columns are added after the template ids, so the template
                // passed to GetStockView has those ids plus these four.
                dtTemplate.Columns.Add("nSellOfToday", typeof(System.String));
                dtTemplate.Columns.Add("nSellOfReceivables", typeof(System.String));
                dtTemplate.Columns.Add("nSellOfDemat", typeof(System.String));
                dtTemplate.Columns.Add("nSellOfPOOL", typeof(System.String));
                LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step0 - dtTemplate - " + dtTemplate.Columns.Count, "DP");
               
                // Passes the whole holdings table and the user's OF connection string; the lookup
                // result is matched back to the holdings by ISIN below.
                DataSet dsLTP = GetLTPFromScripISIN(dtHoldings, objUser.UserInfo.OFConString);//If process throws any error, then ltp column in the input dataset will not be updated
                LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step6 - dsLTP - LTP fetching done", "DP");

                if (dsLTP != null && dsLTP.Tables.Count > 0)
                {
                    LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step7 - dsLTP - if LTP found then update the table - " + dsLTP.Tables[0].Rows.Count, "DP");
                    LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step8 - dtHoldings - Row count - " + dtHoldings.Rows.Count , "DP");
                    foreach (DataRow row in dtHoldings.Rows)
                    {                        
                        // One DefaultView is reused and its RowFilter is replaced for every
                        // holding, so only the current ISIN's rows are visible at a time.
                        DataView dv = dsLTP.Tables[0].DefaultView;
                        // The ISIN is placed inside single quotes in the filter expression, which
                        // is matched against sISINCode.
                        dv.RowFilter = "[sISINCode] = '" + row["sISINNo"] + "'";
                        try
                        {
                            // ToTable builds a new table from the filtered view each time it is
                            // called. Only the first matching row is used.
                            if (dv != null && dv.ToTable().Rows.Count > 0)
                            {
                                // The price is stored as text with two decimals, for example 250.5
                                // becomes "250.50". A conversion failure leaves the previous nLTP
                                // and is logged as Step8a.
                                try { row["nLTP"] = Convert.ToDecimal(dv.ToTable().Rows[0]["nLastTradedPrice"]).ToString("0.00"); }
                                catch (Exception ex) { LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step8a", ex.ToString()); }
                                // The "IWIN" product skips the segment and token pair.
                                if (hidProduct.Value.ToUpper() != "IWIN")
                                { // market segment and token
                                    // Stored as segment id, a pipe and token, for example segment
                                    // 1 and token 2885 give "1|2885".
                                    try { row["sScripOEInfo"] = dv.ToTable().Rows[0]["nMarketSegmentId"] + "|" + dv.ToTable().Rows[0]["nToken"]; }
                                    catch (Exception ex) { LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step8b", ex.ToString()); }
                                }
                            }
                        }
                        catch (Exception ex) { LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step8c", ex.ToString()); }

                        // Runs for every holding, matched or not, so an unmatched row is valued at
                        // its existing nLTP. For example, 100 free shares at 250.50 give
                        // "25050.00". Each small try keeps one bad row from stopping the others.
                        try { row["nStockValue"] = (Convert.ToDecimal(row["nFreeDPBalanceQty"]) * Convert.ToDecimal(row["nLTP"])).ToString("0.00"); }
                        catch (Exception ex) { LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step8d", ex.ToString()); }

                    }
                    // AcceptChanges marks the edited rows as unchanged.
                    dtHoldings.AcceptChanges();
                    LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step9 - dsLTP - LTP & Stock Value updated", "DP");
                }
                // Fixed arguments for GetStockView: sub-client 1 and vendor 0.
                int nSubClientID = 1;
                int nVendorID = 0;//Ralletix-DP-Sync
                DataTable dtDPStockViewData = new DataTable();

                // The report is read only when the request call returns "Y". Otherwise
                // nBlockedSellQty is not updated and Session["DPStockValue"] keeps whatever an
                // earlier request stored.
                if (FT.TradingBL.Reports.GenerateRMSQSRequest(objUser.UserInfo.OMConString, objUser.UserId, objUser.GroupId, objUser.UserCode, objUser.GroupCode, (int)Constants.RMSQSRequestTypes.Stockview, objUser.UserInfo.RMSMsmqpath, objUser.ManagerVersion, "") == "Y")
                {
                    LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step10 - GenerateRMSQSRequest", "DP");
                    dtDPStockViewData = FT.TradingBL.Reports.GetStockView(objUser.UserInfo.OMConString, objUser.UserId, objUser.GroupId, nVendorID, "", "", dtTemplate, objUser.ManagerVersion, objUser.UserInfo.OFConString, nSubClientID, "", "");
                    LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step11 - dtDPStockViewData", "DP");
                    if (dtDPStockViewData != null && dtDPStockViewData.Rows.Count > 0) {
                        LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step12 - dtDPStockViewData - Row count - " + dtDPStockViewData.Rows.Count, "DP");
                        // Only rows whose column "1" is "COMBINED" are kept.
                        var combinedRows = from r in dtDPStockViewData.AsEnumerable() where r.Field<string>("1") == "COMBINED" select r; // consider only combined segment
                        // With no COMBINED rows, an empty clone with the same columns is used, so
                        // the filters below and the session copy still have the expected schema.
                        dtStockView = combinedRows.Any() ? combinedRows.CopyToDataTable() : dtDPStockViewData.Clone();
                        if (PGConfigManager.DP_RALLETIX_SIBHOLD == "ON" && hidBankId.Value.Trim() == "SIB")
                        {
                            if (Session["DPStockValue"] != null)
                            {
                               Session["DPStockValue"] = null;
                            }
                            // Replaces any earlier table. GetHoldingView copies it before adding
                            // its IsDPMatch marker, so the stored table stays unchanged.
                            Session["DPStockValue"] = dtStockView;
                        }
                        DataView dvDPStockValue = dtStockView.DefaultView;
                        LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step13 - dvDPStockValue", "DP");
                        foreach (DataRow row in dtHoldings.Rows)
                        {
                            // Report column 5002 is filtered against the holding's ISIN. The first
                            // match's column 5004 becomes nBlockedSellQty, and holdings without a
                            // match keep their previous value.
                            dvDPStockValue.RowFilter = "[5002] = '" + row["sISINNo"] + "'";
                            if (dvDPStockValue.ToTable().Rows.Count > 0)
                            {
                                row["nBlockedSellQty"] = Convert.ToDecimal(dvDPStockValue.ToTable().Rows[0]["5004"]);
                            }
                        }
                        // This second AcceptChanges marks the nBlockedSellQty edits as unchanged.
                        dtHoldings.AcceptChanges();
                        LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue", "Step14 - dvDPStockValue - BlockedSellQty updated", "DP");
                    }                   
                }
                
            }                       
        }
        catch (Exception ex)
        {
            // Any failure here is only logged, so the caller gets the table with whatever updates
            // were made before the error.
            LogWriter.WriteLog("DPHoldingView.aspx", "GetDPStockValue1", ex.ToString(), "DP");
        }
        // The same table object passed in is always returned, so callers may reassign it or keep
        // their own reference.
        return dtHoldings;
    }
    #endregion
}
