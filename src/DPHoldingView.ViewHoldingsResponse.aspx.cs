/*
 * Shows a user's depository holdings in a paged grid, using a table cached in session, and reveals
 * a mobile release panel for certain products. It also works out whether the selected bank is
 * vendor-linked and in the configured allowed list. It checks a manager service status in the
 * database and fetches a display message when the service is unavailable. Session entries keyed by
 * user id and bank details, plus hidden fields, carry state between these steps and the page.
 */
using System;
using System.Data;

using FT.GenericBL;

using Microsoft.Practices.EnterpriseLibrary.Data;

using FT;

public partial class DPGateway_DPHoldingView : FT.DP.BasePage
{
    #region "Variables"
    public void ProcessDPHoldingViewResponse(char cFlag)
    {
        try
        {
            // Holdings are read from session under a key suffixed with the trimmed hidden user id,
            // so another user's cached data is not picked up; when the entry is absent only a log
            // entry is written and the grid is left untouched.
            if (SessionManager.GetSessionObject("HoldingViewData_" + hidUserId.Value.Trim()) != null)
            {
                gvHoldingView.Visible = true;

                LogWriter.WriteLog("DPHoldingView.aspx",
                    "ProcessDPHoldingViewResponse :: Data table assignment started ::", 
                    " DP_HOLDINGVIEW_PAGESIZE" + ConfigManager.DP_HOLDINGVIEW_PAGESIZE, "DP");

                // A non-numeric page size from config throws here and sends the user to the error
                // page through the catch.
                gvHoldingView.PageSize = Convert.ToInt32(ConfigManager.DP_HOLDINGVIEW_PAGESIZE);
                gvHoldingView.DataSource = SessionManager.GetSessionObject("HoldingViewData_" + hidUserId.Value.Trim());
                gvHoldingView.AllowPaging = true;
                gvHoldingView.DataBind();

                // Flag 'Z' turns off paging after the first bind, and the rebind below then
                // renders every row on one page.
                if (cFlag == 'Z')
                {
                    gvHoldingView.AllowPaging = false;
                }

                gvHoldingView.DataBind();

                if (gvHoldingView.DataSource != null)
                    EnableDisableControls(true);
                else
                {
                    EnableDisableControls(false);
                    gvHoldingView.Visible = true;
                }

                // Product names are compared in upper case, and WMS qualifies only when a mobile
                // device is detected.
                if ((hidProduct.Value.ToUpper() == "IWIN" || hidProduct.Value.ToUpper() == "NET.NET HT MOBILE" || hidProduct.Value.ToUpper() == "APIMOBILE" ||
                    (hidProduct.Value.ToUpper() == "WMS" && Utility.DetectMobileDevice(true))))
                {
                    divHoldReleaseM.Style.Add("display", "");
                }
            }
            else
            {
                LogWriter.WriteLog("DPHoldingView.aspx", "ProcessDPHoldingViewResponse", "Holding data not found", "DP");
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "ProcessDPHoldingViewResponse", ex.ToString(), "DP");
            // Passing false keeps the redirect from aborting the current request.
            Response.Redirect("Error.aspx", false);
        }
    }

    public void CheckIfBankIsVendorMapped()
    {
        try
        {
            // The default is "false", so any early exit or missing column leaves the bank treated
            // as unmapped.
            hidIsDPVendorMapped.Value = "false";
            if (SessionManager.GetSessionObject("DPBankDetails") != null && ConfigManager.DP_ALLOWEDBANKS.Length > 0)
            {
                string sVendorId = "";
                DataRow objRow;
                DataTable dtBank = (DataTable)SessionManager.GetSessionObject("DPBankDetails");

                if (dtBank.Columns.Contains("IsDPVendorLinkedBank") && dtBank.Columns.Contains("sDPVendorId"))
                {
                    // Relies on the bank table rows being in the same order as the dropdown items;
                    // an out-of-range index throws and the catch resets the flag to "false".
                    objRow = dtBank.Rows[ddlDPBank.SelectedIndex];
                    hidIsDPVendorMapped.Value = (Convert.ToString(objRow["IsDPVendorLinkedBank"]).ToLower() == "true" ? "true" : "false");

                    // A linked bank is confirmed only when its vendor id is also contained in the
                    // allowed-banks config; for example, linked "true" with an unlisted vendor
                    // gives "false".
                    if (hidIsDPVendorMapped.Value == "true")
                    {
                        sVendorId = Convert.ToString(objRow["sDPVendorId"]);
                        hidIsDPVendorMapped.Value = (ConfigManager.DP_ALLOWEDBANKS.Contains(sVendorId) ? "true" : "false");
                    }
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "CheckIfBankIsVendorMapped", ex.ToString(), "DP");
            hidIsDPVendorMapped.Value = "false";
        }
    }
    #endregion

    #region "Controls Events"
    protected void btnViewHoldings_Click(Object sender, EventArgs e)
    {
        LoadViewHoldings();
    }
    #endregion

    #region "Service"
    /// <summary>
    /// Returns [available flag "true"/"false", message, message mode]. The defaults set at the start
    /// stand unless a later step overwrites them, so a failed lookup still yields "false" with the
    /// generic message and mode "1".
    /// </summary>
    private string[] CheckNetNetServiceConnection()
    {
        string[] strResult = new string[3] { "", "", "" };
        try
        {
            strResult[0] = "false";
            strResult[1] = "Error occurred, kindly try after some time";
            strResult[2] = "1";

            DataSet dsServiceStatus = new DataSet();
            Database objDatabase = DatabaseFactory.CreateDatabase(GenericConfigManager.WEBADMIN_CONN_STRING);
            dsServiceStatus = objDatabase.ExecuteDataSet("stp_GetManagerStatus", Convert.ToString(Session["ManagerId"]));

            // Status "0" means available; a first table with no rows throws on Rows[0], and the
            // catch below leaves "false" and the default message.
            if (dsServiceStatus != null && dsServiceStatus.Tables.Count > 0
                && !String.IsNullOrEmpty(Convert.ToString(dsServiceStatus.Tables[0].Rows[0]["sStatus"]))
                && Convert.ToString(dsServiceStatus.Tables[0].Rows[0]["sStatus"]) == "0"
                )
            {
                strResult[0] = "true";
            }

            // The message is looked up only when the service is unavailable; if that lookup
            // returns no tables, the generic defaults stay.
            if (strResult[0] == "false")
            {
                dsServiceStatus = new DataSet();
                Database objPGDatabase = DatabaseFactory.CreateDatabase(GenericConfigManager.PG_CONN_STRING);
                dsServiceStatus = objPGDatabase.ExecuteDataSet("stp_PGBOBGetErrorCodeDetails", "-2");
                if (dsServiceStatus != null && dsServiceStatus.Tables.Count > 0)
                {
                    strResult[1] = Convert.ToString(dsServiceStatus.Tables[0].Rows[0]["sErrorDesc"]);
                    strResult[2] = Convert.ToString(dsServiceStatus.Tables[0].Rows[0]["nMessageMode"]);
                }
            }
        }
        catch (Exception ex)
        {
            LogWriter.WriteLog("DPHoldingView.aspx", "CheckNetNetServiceConnection", ex.ToString(), "PG");
            // The message and mode keep whatever values were set before the failure.
            strResult[0] = "false";
        }

        return strResult;
    }
    #endregion
}
