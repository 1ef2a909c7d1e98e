using System.Net;
using System.Text.Json;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Xunit;
using static DPHoldingView.Tests.Db;

namespace DPHoldingView.Tests;

/// <summary>
/// View and hold at FED (fixed-width messages) and view, hold and release at ING (SOAP service), through the running site,
/// the FED and ING stand-ins (their state read at /FED/State and /ING/State) and the order-management server.
/// </summary>
public class FedIngTests
{
    static readonly int Offset = Site.Root.Port - 8080;
    static readonly HttpClient Http = new HttpClient();
    const string FedKey = "IN30011210000012", IngKey = "IN30011310000013";
    internal const string MobileIdentity = "UserId=DEMO01&GroupId=HO&Product=IWIN&ManagerId=1";

    /// <summary>An account's holdings at the FED or ING stand-in: ISIN -> (scrip, free, blocked).</summary>
    static Dictionary<string, (string Name, int Free, int Blocked)> BankState(string bank, string clientKey)
    {
        var port = (bank == "FED" ? 8092 : 8093) + Offset;
        var json = Http.GetStringAsync($"http://127.0.0.1:{port}/{bank}/State?ClientKey={clientKey}").Result;
        return JsonDocument.Parse(json).RootElement.EnumerateObject().ToDictionary(p => p.Name,
            p => (p.Value.GetProperty("name").GetString(), p.Value.GetProperty("free").GetInt32(), p.Value.GetProperty("blocked").GetInt32()));
    }



    /// <summary>Opens the page (desktop, or the mobile layout of IWIN), picks the bank and clicks View Holdings for the account (default: the first).</summary>
    internal static Browser ViewHoldings(string bank, string account = null, Browser b = null, bool mobile = false)
    {
        b ??= new Browser().Get(mobile ? Site.MobilePage + "?" + MobileIdentity : Site.PageWithIdentity());
        var name = b.Name("ddlDPBank");
        b.Postback(eventTarget: name, fields: new Dictionary<string, string> { [name] = bank });
        var fields = new Dictionary<string, string>();
        if (account != null) fields[b.Name("ddlClientBeneficiaryId")] = account;
        b.Postback("btnViewHoldings", fields: fields);
        Assert.Equal(HttpStatusCode.OK, b.Status);
        Assert.EndsWith("/" + (mobile ? Site.MobilePage : Site.Page), b.Url.AbsolutePath);
        return b;
    }

    /// <summary>The desktop grid's rows as cell texts.</summary>
    static List<string[]> Rows(Browser b) =>
        b.Find("gvHoldingView") is IHtmlTableElement table
            ? table.Rows.Where(r => r.Cells.Length > 1 && r.Cells.All(c => c.LocalName == "td"))
                .Select(r => r.Cells.Select(c => c.TextContent.Trim()).ToArray()).ToList()
            : new List<string[]>();

    static void AssertGridShows(Browser b, Dictionary<string, (string Name, int Free, int Blocked)> holdings)
    {
        var rows = Rows(b);
        Assert.Equal(holdings.Keys.OrderBy(k => k), rows.Select(r => r[2]).OrderBy(k => k));
        foreach (var r in rows)
        {
            var (name, free, blocked) = holdings[r[2]];
            Assert.Equal(new[] { name, r[2], (free + blocked).ToString(), blocked.ToString(), free.ToString() }, r[1..6]);
        }
    }

    /// <summary>Ticks the box (chkHold or chkRelease) of the desktop row of the ISIN, enters the quantity and clicks the button.</summary>
    static void Request(Browser b, string isin, string box, int qty, string button)
    {
        var row = ((IHtmlTableElement)b.Find("gvHoldingView")).Rows.First(r => r.Cells.Length > 2 && r.Cells[2].TextContent.Trim() == isin);
        b.Postback(button, fields: new Dictionary<string, string>
        {
            [row.QuerySelector($"input[id$='{box}']").GetAttribute("name")] = "on",
            [row.QuerySelector("input[id$='txtQuantity']").GetAttribute("name")] = qty.ToString(),
        });
    }

    /// <summary>On the mobile layout: chooses the action (Hold or Release), enters the quantity in the ISIN's row and clicks its button.</summary>
    internal static void MobileRequest(Browser b, string isin, int qty, string action = "Hold")
    {
        var prefix = b.Doc.QuerySelectorAll("span[id$='lblISIN']").First(s => s.TextContent.Trim() == isin).Id[..^"lblISIN".Length];
        b.Postback($"btn{action}Request", fields: new Dictionary<string, string>
        {
            [b.Name($"rb{action}Request")] = b.Value($"rb{action}Request"),
            [b.Name(prefix + "txtQuantity")] = qty.ToString(),
        });
    }

    /// <summary>The batch the browser was sent on with to DPRespSummary.aspx (BankId=ING).</summary>
    static string SummaryBatch(Browser b)
    {
        Assert.EndsWith("/DPGateway/DPRespSummary.aspx", b.Url.AbsolutePath);
        var query = System.Web.HttpUtility.ParseQueryString(b.Url.Query);
        Assert.Equal("ING", query["BankId"]);
        return Assert.IsType<string>(query["BatchId"]);
    }

    /// <summary>The summary's rows: scrip name, ISIN, quantity, status and ING's description.</summary>
    static List<string[]> Summary(Browser b) =>
        ((IHtmlTableElement)b.Find("gvRespSummary")).Rows.Skip(1).Select(r => r.Cells.Select(c => c.TextContent.Trim()).ToArray()).ToList();

    [Theory]
    [InlineData("FED", FedKey, "BITB206A")]
    [InlineData("ING", IngKey, "AERP")]
    public void ViewHoldings_ShowsTheBanksHoldingsOfTheAccount(string bank, string clientKey, string msg)
    {
        using var b = ViewHoldings(bank);
        Assert.Contains("msg=" + msg, b.Url.Query);
        Assert.Equal("", b.Text("lblDPErrMsg"));
        AssertGridShows(b, BankState(bank, clientKey));
        var keys = Query($"SELECT DISTINCT sClientKey FROM tblHoldingView WHERE sUserId='DEMO01' AND sDPBankId='{bank}'");
        Assert.Equal(clientKey, Assert.Single(keys)[0]);
    }

    [Fact]
    public void FED_Hold_BlocksTheQuantity_AndShowsTheUpdatedHoldings()
    {
        using var b = ViewHoldings("FED");
        var before = BankState("FED", FedKey);
        var isin = before.First(h => h.Value.Free >= 2).Key;
        Request(b, isin, "chkHold", 2, "btnHoldRequest");
        Assert.Contains("msg=BITB206A", b.Url.Query);
        var after = BankState("FED", FedKey);
        Assert.Equal((before[isin].Free - 2, before[isin].Blocked + 2), (after[isin].Free, after[isin].Blocked));
        AssertGridShows(b, after);
        // FED's hold is stored under its message id (the page gives it no batch id).
        var scrip = Query("SELECT r.sMessageType, s.sISIN, s.nQuantity, s.sStatus FROM tblDPRequestScrips s JOIN tblDPBankRequests r ON r.sTransactionRefNo = s.sTransactionRefNo " +
                          "WHERE r.sDPBankId = 'FED' ORDER BY r.dtRequest DESC, r.sTransactionRefNo DESC LIMIT 1").Single();
        Assert.Equal(new object[] { "BITB203A", isin, 2, "SUCCESS" }, scrip);
    }

    [Fact]
    public void ING_Hold_BlocksAtTheBank_StoresTheResultUnderTheBatch_AndGoesToTheSummary()
    {
        using var b = ViewHoldings("ING");
        var before = BankState("ING", IngKey);
        var isin = before.First(h => h.Value.Free >= 3).Key;
        Request(b, isin, "chkHold", 3, "btnHoldRequest");
        SummaryBatch(b);
        var after = BankState("ING", IngKey);
        Assert.Equal((before[isin].Free - 3, before[isin].Blocked + 3), (after[isin].Free, after[isin].Blocked));
        Assert.Equal(new[] { new[] { before[isin].Name, isin, "3", "SUCCESS", "SUCCESS" } }, Summary(b));
    }

    [Fact]
    public void ING_Release_DeallocatesAtTheManager_FreesAtTheBank_AndStoresTheResultUnderTheBatch()
    {
        using var b = ViewHoldings("ING");
        var before = BankState("ING", IngKey);
        var isin = before.First(h => h.Value.Blocked >= 2).Key;
        var allocated = Site.OmsAllocation(isin);
        Request(b, isin, "chkRelease", 2, "btnReleaseRequest");
        SummaryBatch(b);
        var after = BankState("ING", IngKey);
        Assert.Equal((before[isin].Free + 2, before[isin].Blocked - 2), (after[isin].Free, after[isin].Blocked));
        Assert.Equal(allocated - 2, Site.OmsAllocation(isin));
        Assert.Equal(new[] { new[] { before[isin].Name, isin, "2", "SUCCESS", "SUCCESS" } }, Summary(b));
    }

    [Theory]
    // ING: an account it does not know answers ErrorData (its Description is shown); one without balances answers
    // a code other than 0000 in TXNDTL1 (its RESPDESC is shown). FED: its fixed-width code and text.
    [InlineData("ING", "IN300113", "19999999", "Beneficiary account is not registered with ING Vysya DP")]
    [InlineData("ING", "IN300113", "29999999", "No balances found for the account")]
    [InlineData("FED", "IN300112", "19999999", "Beneficiary account not found with Federal Bank DP")]
    public void AccountTheBankCannotList_ShowsTheBanksText_AndHidesTheGrid(string bank, string dpId, string account, string text)
    {
        Sql($"INSERT INTO tblClientDPAccounts VALUES ('DEMO01', 'HO', '{dpId}', '{account}')");
        try
        {
            using var b = ViewHoldings(bank, dpId + "#" + account);
            Assert.EndsWith("/" + Site.Page, b.Url.AbsolutePath);
            Assert.Equal(text, b.Text("lblDPErrMsg"));
            Assert.False(b.Exists("gvHoldingView"));
        }
        finally
        {
            Sql($"DELETE FROM tblClientDPAccounts WHERE sDPId='{dpId}' AND nBeneficiaryAccountNumber='{account}'");
        }
    }

    [Fact]
    public void ING_HoldBeyondTheBanksFreeBalance_ShowsINGsText_AndLeavesTheScripUnanswered()
    {
        // Two sessions see the same free balance; the first hold leaves less than the second asks for.
        using var first = ViewHoldings("ING", mobile: true);
        using var second = ViewHoldings("ING", mobile: true);
        var before = BankState("ING", IngKey);
        var (isin, free) = before.Where(h => h.Value.Free >= 2).Select(h => (h.Key, h.Value.Free)).First();
        MobileRequest(first, isin, 1);
        SummaryBatch(first);
        // The summary leads back to the mobile page the hold came from.
        first.Get(new Uri(first.Url, first.Doc.QuerySelector("a").GetAttribute("href")).ToString());
        Assert.EndsWith("/" + Site.MobilePage, first.Url.AbsolutePath);
        MobileRequest(second, isin, free);
        Assert.EndsWith("/" + Site.MobilePage, second.Url.AbsolutePath);
        Assert.Equal("Hold quantity exceeds the free balance", second.Text("lblDPErrMsg"));
        Assert.Equal((free - 1, before[isin].Blocked + 1), (BankState("ING", IngKey)[isin].Free, BankState("ING", IngKey)[isin].Blocked));
    }
}
