using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using AngleSharp.Html.Dom;
using Xunit;
using static DPHoldingView.Tests.Db;

namespace DPHoldingView.Tests;

/// <summary>
/// PNB: view, hold and release from the grid (and the return URL) through the bank pages of the PNB stand-in, the
/// single-scrip hold with its OTP through the CNT service and its proxy; UCOHOLDSYNC's view.
/// </summary>
public class PnbTests
{
    static readonly int Offset = Site.Root.Port - 8080;
    static readonly string Bank = $"http://127.0.0.1:{8094 + Offset}/PNB";
    const string Account = "IN30011410000014";
    const string Infosys = "INE009A01021";
    static readonly HttpClient Http = new HttpClient();

    /// <summary>The account's holdings at the PNB stand-in: ISIN -> (free, blocked).</summary>
    static Dictionary<string, (int Free, int Blocked)> BankState() =>
        JsonDocument.Parse(Http.GetStringAsync($"{Bank}/State?account={Account}").Result).RootElement.EnumerateObject()
            .ToDictionary(p => p.Name, p => (p.Value.GetProperty("free").GetInt32(), p.Value.GetProperty("blocked").GetInt32()));

    /// <summary>The OTP of the last SMS the stand-in sent to the account's holder.</summary>
    static string Otp() => Regex.Match(Http.GetStringAsync($"{Bank}/SMS?account={Account}").Result, @"OTP (\d{6})").Groups[1].Value;



    /// <summary>Opens the page with the bank chosen (AutoPostBack).</summary>
    static Browser WithBank(string bank)
    {
        var b = new Browser().Get(Site.PageWithIdentity());
        // Posts even when the requested bank is already selected, as the drop-down's AutoPostBack
        // would.
        b.Postback(eventTarget: b.Name("ddlDPBank"), fields: new Dictionary<string, string> { [b.Name("ddlDPBank")] = bank });
        return b;
    }

    /// <summary>Searches a scrip (flag "0" by name, "1" by ISIN) with the scrip search control.</summary>
    static Browser Search(Browser b, string scrip, string flag = "0")
    {
        var text = b.Name("txtScrip");
        // The radio list's name is the text box's name with txtScrip replaced, since both sit in
        // the same naming container; flag "0" searches by name, "1" by ISIN.
        return b.Postback("btnSearch", fields: new Dictionary<string, string> { [text] = scrip, [text.Replace("txtScrip", "rblSearchFlag")] = flag });
    }

    /// <summary>
    /// First step of the OTP hold: posts the quantity with btnPNBHold.
    /// </summary>
    static Browser AskHold(Browser b, string qty) => b.Postback("btnPNBHold", fields: new Dictionary<string, string> { [b.Name("txtQty")] = qty });

    /// <summary>
    /// Second step: posts the OTP in txtOPT with btnSubmit.
    /// </summary>
    static Browser SubmitOtp(Browser b, string otp) => b.Postback("btnSubmit", fields: new Dictionary<string, string> { [b.Name("txtOPT")] = otp });

    /// <summary>The holding view of PNB as the bank's holdings (stored for the client), the way the page shows a bank's reply.</summary>
    static Browser PnbGrid()
    {
        Sql("DELETE FROM tblHoldingView WHERE sUserId='DEMO01' AND sDPBankId='PNB'");
        // Each ISIN is joined to tblScripMaster for its name, so an ISIN missing from the master
        // inserts no row; nAvailDPBalanceQty is set to free plus blocked.
        foreach (var (isin, (free, blocked)) in BankState())
            Sql($"INSERT INTO tblHoldingView (sUserId, sGroupId, sDPBankId, sClientKey, sISINNo, sScripName, nFreeDPBalanceQty, nBlockedQty, nAvailDPBalanceQty) " +
                $"SELECT 'DEMO01', 'HO', 'PNB', '{Account}', sISINCode, sSecurityDesc, {free}, {blocked}, {free + blocked} FROM tblScripMaster WHERE sISINCode='{isin}'");
        var b = WithBank("PNB");
        // Loading with msg=HDRP and BankId=PNB makes the page show the stored holdings, as it does
        // on a bank's reply.
        return b.Get(Site.PageWithIdentity("&msg=HDRP&BankId=PNB&ProductId=NET.NET%20HT"));
    }

    /// <summary>Ticks the row's Hold or Release box and enters the quantity.</summary>
    static Dictionary<string, string> Tick(Browser b, string isin, string box, int qty)
    {
        // Rows with fewer than three cells cannot hold an ISIN in cell 2 and are skipped.
        var row = ((IHtmlTableElement)b.Find("gvHoldingView")).Rows.Single(r => r.Cells.Length > 2 && r.Cells[2].TextContent.Trim() == isin);
        return new Dictionary<string, string>
        {
            [row.QuerySelector($"input[id$='{box}']").GetAttribute("name")] = "on",
            [row.QuerySelector("input[id$='txtQuantity']").GetAttribute("name")] = qty.ToString(),
        };
    }

    [Fact]
    public void ViewAtPnb_LandsOnTheBanksPageOfTheAccount()
    {
        using var b = WithBank("PNB");
        b.Postback("btnViewHoldings");
        Assert.Equal($"{Bank}/View?msg=5&dpid=IN300114&clientid=10000014&brokerid=BRK014", b.Url.ToString());
    }

    [Fact]
    public void ViewAtUcoHoldSync_GoesThroughRequestUCOHoldSync_ToUCOsPage_AndBack()
    {
        using var b = WithBank("UCOHOLDSYNC");
        b.Postback("btnViewHoldings");
        var back = new Uri(Site.Root, Site.Page).ToString();
        // The request reaches UCO's page with a generated txnrefno (DEMO01 followed by digits),
        // the bank account number and the escaped URL of this page as returnurl.
        Assert.Equal($"http://127.0.0.1:{8099 + Offset}/UCO/HoldSync", b.Url.GetLeftPart(UriPartial.Path));
        Assert.Matches($"^\\?dpid=10000015&clientid=10000015&brokerid=BRK015&userid=DEMO01&txnrefno=DEMO01\\d+" +
                       $"&accountno=18520100004321&returnurl={Regex.Escape(Uri.EscapeDataString(back))}$", b.Url.Query);
        Assert.True(b.Exists("holdings"));
        // Following UCO's back link returns to this page, which still offers UCOHOLDSYNC.
        b.Get(b.Find("back").GetAttribute("href"));
        Assert.Equal(back, b.Url.ToString());
        Assert.Contains("UCOHOLDSYNC", b.Options("ddlDPBank").Select(o => o.Value));

        // With no bank account on record for UCO, the request carries account 0.
        Sql("DELETE FROM tblUserBankDetails WHERE sUserId='DEMO01' AND sBankId='UCOHOLDSYNC'");
        try
        {
            using var none = WithBank("UCOHOLDSYNC");
            none.Postback("btnViewHoldings");
            Assert.Contains("&accountno=0&", none.Url.Query);
        }
        finally
        {
            // Puts the deleted bank account row back for later tests.
            Sql("INSERT INTO tblUserBankDetails VALUES ('DEMO01', 'HO', 'UCOHOLDSYNC', '18520100004321')");
        }
    }

    /// <summary>
    /// Empty or unknown text gives a reason and no scrip. A match fills the label and box with
    /// "NAME - ISIN" and shows the quantity box and Hold button. "infosys" finding INFOSYS LTD
    /// shows the name search ignores case.
    /// </summary>
    [Theory]
    [InlineData("", "0", "Kindly select / enter a valid Scrip", "")]
    [InlineData("NO SUCH SCRIP", "0", "Not a valid Scrip; Kindly select the Scrip from the list", "")]
    [InlineData("infosys", "0", "", "INFOSYS LTD - INE009A01021")]
    [InlineData("INE062A01020", "1", "", "STATE BANK OF INDIA - INE062A01020")]
    public void Search_FindsTheScripByNameOrIsin_ElseSaysWhy(string scrip, string flag, string error, string found)
    {
        using var b = Search(WithBank("PNB"), scrip, flag);
        Assert.Equal(error, b.Text("lblDPErrMsg"));
        Assert.Equal(found, b.Text("lblScripName"));
        Assert.Equal(found != "", b.Exists("btnPNBHold") && b.Exists("txtQty"));
        if (found != "") Assert.Equal(found, b.Value("txtScrip"));
    }

    [Fact]
    public void HoldWithTheOtp_BlocksAtTheBank_AndStoresTheHold()
    {
        var before = BankState()[Infosys];
        using var b = AskHold(Search(WithBank("PNB"), "INFOSYS"), "7");
        // The first step answers with the DP01 message, shows the OTP box, disables Hold and
        // records the batch as OTPSENT, while nothing is blocked yet.
        Assert.Equal(Query("SELECT sMsgValue FROM tblMessages WHERE sMsgCode='DP01'")[0][0], b.Text("lblDPErrMsg"));
        Assert.True(b.Exists("txtOPT") && b.Exists("btnSubmit"));
        Assert.True(b.Find("btnPNBHold").HasAttribute("disabled"));
        var batch = b.Value("hidBatchId");
        Assert.Equal("OTPSENT", Query($"SELECT sStatus FROM tblDPBankRequests WHERE sBatchId='{batch}'").Single()[0]);
        Assert.Equal(before, BankState()[Infosys]);

        SubmitOtp(b, Otp());
        Assert.Equal("7 Quantity of Scrip INFOSYS LTD for client DEMO01 is blocked successfully", b.Text("lblDPErrMsg"));
        var after = BankState()[Infosys];
        Assert.Equal((before.Free - 7, before.Blocked + 7), after);
        // The bank's answer (…?approvalcode=000&…&freeqty=…&blkqty=…) is what the holding view now holds.
        Assert.Equal(new object[] { "SUCCESS", "SUCCESS", after.Free, after.Blocked, Account },
            Query("SELECT r.sStatus, s.sStatus, h.nFreeDPBalanceQty, h.nBlockedQty, h.sClientKey FROM tblDPBankRequests r " +
                  "JOIN tblDPRequestScrips s ON s.sBatchId = r.sBatchId JOIN tblHoldingView h ON h.sUserId = r.sUserId AND h.sDPBankId = 'PNB' " +
                  $"AND h.sISINNo = s.sISIN WHERE r.sBatchId = '{batch}' AND s.sISIN = '{Infosys}' AND s.nQuantity = 7").Single());
    }

    [Fact]
    public void EmptyOrWrongOtp_IsRefused_AndNothingIsBlocked()
    {
        var before = BankState()[Infosys];
        using var b = AskHold(Search(WithBank("PNB"), "INFOSYS"), "3");
        SubmitOtp(b, "");
        Assert.Equal("Kindly enter OTP", b.Text("lblDPErrMsg"));
        // The wrong OTP is chosen to differ from the real one: 111111 when the real one happens to
        // be 000000.
        var wrong = Otp() == "000000" ? "111111" : "000000";
        SubmitOtp(b, wrong);
        Assert.Equal("Error Code - 120 : Invalid OTP", b.Text("lblDPErrMsg"));
        // Neither the empty nor the wrong OTP reaches the bank's holdings.
        Assert.Equal(before, BankState()[Infosys]);
    }

    [Fact]
    public void BankRefusesTheHold_ShowsItsError_AndOffersHoldAgain()
    {
        // More than the free balance.
        using var b = AskHold(Search(WithBank("PNB"), "INFOSYS"), "100000");
        // The bank's refusal ends the OTP flow: no OTP box appears and Hold is enabled again.
        Assert.Equal("Error Code - 116 : Insufficient Quantity", b.Text("lblDPErrMsg"));
        Assert.False(b.Exists("txtOPT"));
        Assert.False(b.Find("btnPNBHold").HasAttribute("disabled"));
    }

    [Fact]
    public void HoldFromTheGrid_SendsTheBrowserToPnbsHoldPage_WhichBlocks()
    {
        var before = BankState()[Infosys];
        using var b = PnbGrid();
        b.Postback("btnHoldRequest", fields: Tick(b, Infosys, "chkHold", 4));
        // The Hold page gets msg=1, the account parts and a txnrefno starting with the user id,
        // with the ISIN and quantity last.
        Assert.StartsWith($"{Bank}/Hold?msg=1&dpid=IN300114&clientid=10000014&brokerid=BRK014&txnrefno=DEMO01", b.Url.ToString());
        Assert.EndsWith($"&isin={Infosys}&qty=4", b.Url.ToString());
        Assert.Contains("Blocked", b.Text("results"));
        Assert.Equal((before.Free - 4, before.Blocked + 4), BankState()[Infosys]);
        // The txnrefno in the URL is the key stored on the request's scrip row.
        var txn = Regex.Match(b.Url.Query, "txnrefno=([^&]+)").Groups[1].Value;
        Assert.Equal(new object[] { Infosys, 4 }, Query($"SELECT sISIN, nQuantity FROM tblDPRequestScrips WHERE sTransactionRefNo='{txn}'").Single());
    }

    [Fact]
    public void ReleaseFromTheGrid_DeallocatesAtTheOms_ThenContinuesToPnbsReleasePage()
    {
        var before = BankState()[Infosys];
        var allocated = Site.OmsAllocation(Infosys);
        using var b = PnbGrid();
        b.Postback("btnReleaseRequest", fields: Tick(b, Infosys, "chkRelease", 6));
        // The release goes to order management first. The bank's Release URL waits in
        // hidReturnURL, and the bank is untouched until btnReleaseSubmit follows it.
        Assert.Contains("Message : Release Success", b.Html);
        Assert.Equal(allocated - 6, Site.OmsAllocation(Infosys));
        Assert.StartsWith($"{Bank}/Release?msg=2&dpid=IN300114&", b.Value("hidReturnURL"));
        Assert.Equal(before, BankState()[Infosys]);

        b.Postback("btnReleaseSubmit");
        Assert.StartsWith($"{Bank}/Release?", b.Url.ToString());
        Assert.Contains("Released", b.Text("results"));
        Assert.Equal((before.Free + 6, before.Blocked - 6), BankState()[Infosys]);
    }

    [Fact]
    public void OnTheMobilePage_ReleaseOfAScripNamedWithAnApostrophe_AlertsTheNameAsText()
    {
        using var b = PnbGrid();
        // '' is SQL's escape for a quote, so the stored name is DR. REDDY'S LAB.
        Sql($"UPDATE tblHoldingView SET sScripName='DR. REDDY''S LAB' WHERE sUserId='DEMO01' AND sDPBankId='PNB' AND sISINNo='{Infosys}'");
        // Loads the mobile page with the bank-reply query so it shows the renamed row.
        b.Get(Site.MobilePage + "?" + FedIngTests.MobileIdentity + "&msg=HDRP&BankId=PNB&ProductId=IWIN");
        FedIngTests.MobileRequest(b, Infosys, 1, "Release");
        Assert.Contains(@"alert('Scrip Name : DR. REDDY\u0027S LAB", b.Html);
    }

    [Fact]
    public void ReleaseBeyondTheOmsAllocation_OnlyAlerts_AndGoesNowhere()
    {
        // The grid says more is blocked than the client has allocated at the order-management server.
        using var b = PnbGrid();
        // Blocked is forced to 100000 so the grid's own check passes and only the order-management
        // check refuses one more than the allocation.
        Sql($"UPDATE tblHoldingView SET nBlockedQty = 100000 WHERE sUserId='DEMO01' AND sDPBankId='PNB' AND sISINNo='{Infosys}'");
        b.Get(Site.PageWithIdentity("&msg=HDRP&BankId=PNB&ProductId=NET.NET%20HT"));
        b.Postback("btnReleaseRequest", fields: Tick(b, Infosys, "chkRelease", Site.OmsAllocation(Infosys) + 1));
        Assert.Contains("Message : Not enough Quantity available for Release", b.Html);
        // An empty hidReturnURL means no release page of the bank is queued for the browser.
        Assert.Equal("", b.Value("hidReturnURL"));
    }
}
