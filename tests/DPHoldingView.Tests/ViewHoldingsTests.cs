/*
 * Checks the holdings page against the service it reads. The expected rows come from the bank
 * service's /State endpoint, the risk server's StockView and the database, which the tests read
 * through Query and write through Sql. ViewHoldings drives the page and can reuse a Browser, so a
 * test can keep one session across several views. Rows and Footer read the grids as cell texts.
 * Every test that changes a setting, a database row or the client's risk server address restores
 * it in a using or finally block. The service ports are set relative to the site's port.
 */
using System.Globalization;
using System.Net;
using System.Text.Json;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Xunit;
using static DPHoldingView.Tests.Db;

namespace DPHoldingView.Tests;

/// <summary>
/// Viewing holdings at the DPIF banks and BOM, and the grid's Excel export, buy/sell links and paging,
/// through the running site, the DPIF gateway stand-in (its state read at /BANK/State) and the risk server.
/// </summary>
public class ViewHoldingsTests
{
    /// <summary>
    /// If the site runs on port 8081, Offset is 1, so the bank service is called on 8092 and the
    /// risk server on 8098.
    /// </summary>
    static readonly int Offset = Site.Root.Port - 8080;
    /// <summary>
    /// A single shared client serves every HTTP call the tests make.
    /// </summary>
    static readonly HttpClient Http = new HttpClient();

    /// <summary>An account's holdings at the DPIF stand-in: ISIN -> (scrip, free, blocked).</summary>
    static Dictionary<string, (string Name, int Free, int Blocked)> BankState(string bank, string clientKey)
    {
        // The call blocks on .Result. The reply is a JSON object keyed by ISIN, and each value
        // carries name, free and blocked.
        var json = Http.GetStringAsync($"http://127.0.0.1:{8091 + Offset}/{bank}/State?ClientKey={clientKey}").Result;
        return JsonDocument.Parse(json).RootElement.EnumerateObject().ToDictionary(p => p.Name,
            p => (p.Value.GetProperty("name").GetString(), p.Value.GetProperty("free").GetInt32(), p.Value.GetProperty("blocked").GetInt32()));
    }

    /// <summary>The demo client's COMBINED stock-view rows at the risk server, by ISIN.</summary>
    static Dictionary<string, JsonElement> StockView()
    {
        // Risk server rows have numbered string columns. Only the rows whose column "1" is
        // COMBINED are kept, keyed by column "5002", and a repeated key makes ToDictionary throw.
        var json = Http.GetStringAsync($"http://127.0.0.1:{8097 + Offset}/StockView?UserId=DEMO01&GroupId=HO").Result;
        return JsonDocument.Parse(json).RootElement.EnumerateArray().Where(r => r.GetProperty("1").GetString() == "COMBINED")
            .ToDictionary(r => r.GetProperty("5002").GetString(), r => r);
    }

    /// <summary>
    /// The columns hold numbers as strings, so int.Parse throws on an empty or non-numeric cell.
    /// </summary>
    static int Int(JsonElement row, string column) => int.Parse(row.GetProperty(column).GetString());



    /// <summary>Opens the page, picks the bank (AutoPostBack) and clicks View Holdings for the account (default: the first).</summary>
    static Browser ViewHoldings(string bank, string account = null, Browser b = null)
    {
        // Builds a new browser only when the caller passes none, which lets a test view again in
        // the same session.
        b ??= new Browser().Get(Site.PageWithIdentity());
        // Posts the dropdown only when the bank differs, because its AutoPostBack fires only on a
        // change of selection.
        if (b.Value("ddlDPBank") != bank)
        {
            b.Postback(eventTarget: b.Name("ddlDPBank"), fields: new Dictionary<string, string> { [b.Name("ddlDPBank")] = bank });
        }
        var fields = new Dictionary<string, string>();
        // With no account given, the dropdown's current selection is posted.
        if (account != null) fields[b.Name("ddlClientBeneficiaryId")] = account;
        b.Postback("btnViewHoldings", fields: fields);
        Assert.Equal(HttpStatusCode.OK, b.Status);
        return b;
    }

    /// <summary>The data rows of a grid as cell texts (header, pager and the SIB footer "ALL" left out).</summary>
    static List<string[]> Rows(Browser b, string grid) =>
        b.Find(grid) is IHtmlTableElement table
            ? table.Rows.Where(r => r.Cells.Length > 1 && r.Cells.All(c => c.LocalName == "td"))
                .Select(r => r.Cells.Select(c => c.TextContent.Trim()).ToArray()).Where(c => c[0] != "ALL").ToList()
            : new List<string[]>();

    /// <summary>
    /// The last row with more than one cell is the reconciled grid's "ALL" footer. The cast throws
    /// if the grid is absent.
    /// </summary>
    static string[] Footer(Browser b) => ((IHtmlTableElement)b.Find("gvSIBHoldingView")).Rows.Last(r => r.Cells.Length > 1)
        .Cells.Select(c => c.TextContent.Trim()).ToArray();

    [Theory]
    // GET banks, POST banks and BOM; the client key is the DP id and an 8-digit account, or a longer account alone.
    [InlineData("SIB", "IN30010110000001")]
    [InlineData("CBI", "IN30010210000002")]
    [InlineData("OBC", "IN30010310000003")]
    [InlineData("HDFC", "IN30010410000004")]
    [InlineData("BOB", "IN30010710000007")]
    [InlineData("AXISNSDL", "IN30010810000008")]
    [InlineData("AXISCDSL", "1201090000000009")]
    [InlineData("SHCIL", "IN30011010000010")]
    [InlineData("BOM", "IN30011110000011")]
    public void ViewHoldings_ShowsTheBanksHoldingsOfTheAccount(string bank, string clientKey)
    {
        // A page size of 50 puts every holding on one page, so the whole grid can be compared with
        // the bank state.
        using var pageSize = Settings.Set("DP_HOLDINGVIEW_PAGESIZE", "50");
        using var b = ViewHoldings(bank);
        // The page redirects after the view, and the new URL carries msg=HDRP and the selected
        // BankId.
        Assert.Contains("msg=HDRP", b.Url.Query);
        Assert.Contains("BankId=" + bank, b.Url.Query);
        Assert.Equal("", b.Text("lblDPErrMsg"));
        var expected = BankState(bank, clientKey);
        var rows = Rows(b, "gvHoldingView");
        Assert.Equal(expected.Keys.OrderBy(k => k), rows.Select(r => r[2]).OrderBy(k => k));
        foreach (var r in rows)
        {
            var (name, free, blocked) = expected[r[2]];
            // Cells 1 to 5 are name, ISIN, total, blocked and free, where total is free plus
            // blocked, e.g. free 7 and blocked 3 give "10", "3", "7".
            Assert.Equal(new[] { name, r[2], (free + blocked).ToString(), blocked.ToString(), free.ToString() }, r[1..6]);
        }
        // Exactly one distinct client key may be saved for this user and bank, and it must match
        // the key the theory expects.
        var keys = Query($"SELECT DISTINCT sClientKey FROM tblHoldingView WHERE sUserId='DEMO01' AND sDPBankId='{bank}'");
        Assert.Equal(clientKey, Assert.Single(keys)[0]);
        if (bank.StartsWith("AXIS"))
        {
            // Each row offers the products of stp_PGGetProducts in the segments 16 and 64 the client may trade.
            var segments = b.Doc.QuerySelector("select[id$='ddlSegment']").QuerySelectorAll("option").Select(o => o.TextContent.Trim());
            Assert.Equal(new[] { "--Select--", "NSE Cash", "BSE Cash" }, segments);
        }
    }

    [Theory]
    // SIB passes the page's check (a TXNHDR is enough) and its error is shown by the reply's processing;
    // HDFC keeps RESPDESC in TXNDTL1, BOB and CBI in TXNDTL; SHCIL's RECCNT of 0 gives its own text.
    [InlineData("SIB", "IN300101#10000001", "Client is not registered with South Indian Bank DP")]
    [InlineData("HDFC", "IN300104#10000004", "Beneficiary account does not exist with HDFC Bank DP")]
    [InlineData("BOB", "IN300107#10000007", "Bank of Baroda: account not found")]
    [InlineData("CBI", "IN300102#10000002", "Demat account not found at Central Bank of India")]
    [InlineData("SHCIL", "IN300110#10000010", "No Records available")]
    public void AccountUnknownToTheBank_ShowsTheBanksText_AndHidesTheGrids(string bank, string known, string text)
    {
        // "IN300104#10000004" gives the DP id "IN300104".
        var dpId = known.Split('#')[0];
        // SIB's unknown account is seeded; the others are added for the test.
        if (bank != "SIB") Sql($"INSERT INTO tblClientDPAccounts VALUES ('DEMO01', 'HO', '{dpId}', '19999999')");
        try
        {
            using var b = ViewHoldings(bank, known);
            // The known account is viewed first so the grid is shown, which makes its absence
            // after the unknown account meaningful.
            Assert.NotEmpty(Rows(b, "gvHoldingView"));
            ViewHoldings(bank, dpId + "#19999999", b);
            Assert.Equal(text, b.Text("lblDPErrMsg"));
            Assert.False(b.Exists("gvHoldingView"));
            Assert.False(b.Exists("gvSIBHoldingView"));
        }
        finally
        {
            // Removes the account row that the test added for this bank.
            if (bank != "SIB") Sql($"DELETE FROM tblClientDPAccounts WHERE sDPId='{dpId}' AND nBeneficiaryAccountNumber='19999999'");
        }
    }

    [Theory]
    // The price is the feed's for the first segment the client may trade (NSE 1, BSE 3; MCX 5 is off).
    [InlineData("ON", "1, 3")]
    [InlineData("OFF", "3")]
    public void BOB_ShowsFeedPrices_StockValues_BlockedSellQuantities_AndTheirTotal(string nseAllowed, string segments)
    {
        // Turns NSE login on or off for the demo client. With OFF, only segment 3 is searched for
        // prices.
        Sql($"UPDATE tblUserSegments SET sLoginAllowed='{nseAllowed}' WHERE sUserId='DEMO01' AND nMktSegId=1");
        try
        {
            using var b = ViewHoldings("BOB");
            // Rows come in descending segment order, so g.Last() picks each ISIN's lowest segment.
            // An ISIN priced in segments 1 and 3 yields the segment 1 row.
            var feed = Query($"SELECT sISINCode, nLastTradedPrice, nMarketSegmentId, nToken FROM tblFeedLTP WHERE nMarketSegmentId IN ({segments}) ORDER BY nMarketSegmentId DESC")
                .GroupBy(r => (string)r[0]).ToDictionary(g => g.Key, g => g.Last());
            var stock = StockView();
            var rows = Rows(b, "gvHoldingView");
            Assert.NotEmpty(rows);
            decimal total = 0;
            foreach (var r in rows)
            {
                // A scrip without a feed price is valued at 0.
                var price = feed.TryGetValue(r[2], out var f) ? (decimal)f[1] : 0m;
                // The value is the free quantity times the price, e.g. 10 free at 12.50 gives
                // 125.00, and the values add up to the page's total.
                var value = int.Parse(r[5]) * price;
                total += value;
                // Column 14 must show the risk server's column 5004 for the ISIN, or "0" when the
                // risk server has no row for it.
                Assert.Equal(stock.TryGetValue(r[2], out var s) ? Int(s, "5004").ToString() : "0", r[14]);
                Assert.Equal(price.ToString("0.00", CultureInfo.InvariantCulture), r[15]);
                Assert.Equal(value.ToString("0.00", CultureInfo.InvariantCulture), r[16]);
                // f is null when TryGetValue found no price. Otherwise column 17 holds
                // "segment|token".
                Assert.Equal(f == null ? "" : $"{f[2]}|{f[3]}", r[17]);
            }
            Assert.Equal("Total Value", b.Text("lblTotalValueTxt"));
            Assert.Equal(total.ToString("0.00", CultureInfo.InvariantCulture), b.Text("lblTotalValue"));
        }
        finally
        {
            Sql("UPDATE tblUserSegments SET sLoginAllowed='ON' WHERE sUserId='DEMO01' AND nMktSegId=1");
        }
    }

    [Fact]
    public void BOB_FeedPricesCannotBeRead_BlockedSellQuantitiesStillShow()
    {
        Browser b = null;
        // The view runs while the price procedure is unavailable. b is assigned inside the lambda
        // so the using block after it can dispose it.
        WithoutProcedure("stp_GetLTPUsingISIN", () => b = ViewHoldings("BOB"));
        using (b)
        {
            var stock = StockView();
            var rows = Rows(b, "gvHoldingView");
            // At least one nonzero quantity must appear, so the check below does not pass only on
            // zeros.
            Assert.Contains(rows, r => r[14] != "0");
            foreach (var r in rows)
                Assert.Equal(stock.TryGetValue(r[2], out var s) ? Int(s, "5004").ToString() : "0", r[14]);
        }
    }

    [Fact]
    public void SIB_Reconciled_CombinesDPAndStockView_WithFooterTotals()
    {
        using (Settings.Set("DP_RALLETIX_SIBHOLD", "ON"))
        {
            using var b = ViewHoldings("SIB");
            Assert.False(b.Exists("gvHoldingView"));
            Assert.True(b.Exists("btnSIBExcel"));
            var dp = BankState("SIB", "IN30010110000001");
            var stock = StockView();
            var rows = Rows(b, "gvSIBHoldingView");
            Assert.Equal(10, rows.Count); // first page; the footer sums every row
            // The footer quantity adds every holding's free and blocked shares to the sum of
            // columns 5032, 5009 and 5013 over all stock-view rows.
            var totalFree = dp.Sum(h => h.Value.Free + h.Value.Blocked) + stock.Values.Sum(s => Int(s, "5032") + Int(s, "5009") + Int(s, "5013"));
            var footer = Footer(b);
            Assert.Equal("ALL", footer[0]);
            Assert.Equal(totalFree.ToString(), footer[1]);

            var reliance = rows.Single(r => r[0] == dp["INE002A01018"].Name);
            var s = stock["INE002A01018"];
            // The row quantity follows the same rule for one ISIN, and its value is quantity times
            // buy average, e.g. 20 at 100.50 gives 2010.00.
            var qty = dp["INE002A01018"].Free + dp["INE002A01018"].Blocked + Int(s, "5032") + Int(s, "5009") + Int(s, "5013");
            var buyAvg = decimal.Parse(s.GetProperty("5043").GetString(), CultureInfo.InvariantCulture);
            Assert.Equal(qty.ToString(), reliance[1]);
            Assert.Equal(buyAvg.ToString("0.00", CultureInfo.InvariantCulture), reliance[3]);
            Assert.Equal((qty * buyAvg).ToString("0.00", CultureInfo.InvariantCulture), reliance[4]);
            // No buy average at the risk server and none from the DP: the values built on it read NA.
            var infosys = rows.Single(r => r[0] == dp["INE009A01021"].Name);
            // Columns 3 to 6 are the ones built on the buy average.
            Assert.Equal(new[] { "NA", "NA", "NA", "NA" }, infosys[3..7]);
        }
    }

    /// <summary>Runs the action with the demo client's risk server at an address where nothing answers.</summary>
    static void RiskServerDown(Action action)
    {
        // Saves the client's risk server address so the finally block can put it back.
        var path = Convert.ToString(Query("SELECT sRMSMsmqpath FROM tblUsers WHERE sUserId='DEMO01'").Single()[0]);
        Sql("UPDATE tblUsers SET sRMSMsmqpath='http://127.0.0.1:9/' WHERE sUserId='DEMO01'");
        // The address is restored even when the action throws.
        try { action(); }
        finally { Sql($"UPDATE tblUsers SET sRMSMsmqpath='{path}' WHERE sUserId='DEMO01'"); }
    }

    [Fact]
    public void SIB_Reconciled_ViewedAgainWhileTheRiskServerIsDown_ReconcilesWithTheLastStockView()
    {
        using (Settings.Set("DP_RALLETIX_SIBHOLD", "ON"))
        {
            // A product of SSO_PRODUCT_LIST: opening the page again reads the client's servers afresh.
            var open = Site.Page + "?UserId=DEMO01&GroupId=HO&Product=DIET&ManagerId=1";
            using var b = ViewHoldings("SIB", b: new Browser().Get(open));
            var first = Rows(b, "gvSIBHoldingView");
            // The second view, in the same session, runs while the risk server is unreachable.
            RiskServerDown(() => ViewHoldings("SIB", b: b.Get(open)));
            Assert.Contains("msg=HDRP", b.Url.Query);
            // The reconciled rows must equal those of the first view.
            Assert.Equal(first, Rows(b, "gvSIBHoldingView"));
        }
    }

    [Fact]
    public void SIB_Reconciled_NoHoldingsAndNoStockView_ShowsAnEmptyPage()
    {
        using (Settings.Set("DP_RALLETIX_SIBHOLD", "ON"))
        {
            // Removes the stored SIB holdings, so the page has neither saved holdings nor a stock
            // view to show.
            Sql("DELETE FROM tblHoldingView WHERE sUserId='DEMO01' AND sDPBankId='SIB'");
            Browser b = null;
            // Opens the page directly with the query that the page's own redirect carries after a
            // view.
            RiskServerDown(() => b = new Browser().Get(Site.PageWithIdentity("&msg=HDRP&BankId=SIB&ProductId=NET.NET%20HT")));
            using (b)
            {
                Assert.EndsWith("/" + Site.Page, b.Url.AbsolutePath);
                Assert.Empty(Rows(b, "gvSIBHoldingView"));
            }
        }
    }

    [Theory]
    [InlineData("OFF", "gvHoldingView")]
    [InlineData("ON", "gvSIBHoldingView")]
    public void PageTwo_ShowsTheRowsAfterThePageSize(string reconciled, string grid)
    {
        using (Settings.Set("DP_RALLETIX_SIBHOLD", reconciled))
        {
            using var b = ViewHoldings("SIB");
            // The scrip name is in column 1 of the standard grid and column 0 of the reconciled
            // one.
            var name = grid == "gvHoldingView" ? 1 : 0;
            var first = Rows(b, grid).Select(r => r[name]).ToList();
            Assert.Equal(10, first.Count);
            // "Page$2" is the pager's postback argument for the second page.
            b.Postback(eventTarget: grid, eventArgument: "Page$2");
            var second = Rows(b, grid).Select(r => r[name]).ToList();
            Assert.NotEmpty(second);
            // The second page shares no names with the first.
            Assert.Empty(second.Intersect(first));
            // The standard grid lists the bank's holdings by scrip name; page 2 holds the names after the 10th.
            if (grid == "gvHoldingView")
                Assert.Equal(BankState("SIB", "IN30010110000001").Values.Select(v => v.Name).OrderBy(n => n, StringComparer.Ordinal).Skip(10), second);
        }
    }

    [Theory]
    [InlineData("SIB", "OFF", "imgbtnExcel", "IN30010110000001")]
    [InlineData("BOB", "OFF", "imgbtnExcel", "IN30010710000007")]
    [InlineData("SIB", "ON", "btnSIBExcel", "IN30010110000001")]
    public void Excel_DownloadsAnXlsWithEveryRow(string bank, string reconciled, string button, string clientKey)
    {
        using (Settings.Set("DP_RALLETIX_SIBHOLD", reconciled))
        {
            using var b = ViewHoldings(bank);
            var total = b.Text("lblTotalValue");
            b.Postback(button);
            Assert.Equal(HttpStatusCode.OK, b.Status);
            // The reconciled export and the standard export are sent with different content types.
            Assert.Equal(button == "btnSIBExcel" ? "application/vnd.xls" : "application/excel", b.ContentType);
            Assert.Contains("<b>DP Holding report for DEMO01 as on ", b.Html);
            foreach (var h in BankState(bank, clientKey).Values)
                Assert.Contains(">" + h.Name + "<", b.Html);
            if (bank == "BOB")
                Assert.Contains("<b>Total Value " + total + "</b>", b.Html);
        }
    }

    [Fact]
    public void TheImageButtonsImagesLoad()
    {
        using var b = ViewHoldings("BOB");
        // Resolves each image button's src against the page URL, and loads each distinct image
        // once.
        var images = b.Doc.QuerySelectorAll("input[type='image']").Select(i => new Uri(b.Url, i.GetAttribute("src"))).Distinct().ToList();
        Assert.Equal(new[] { "buy.gif", "excel.gif", "sell.gif" }, images.Select(u => u.Segments.Last()).OrderBy(n => n));
        Assert.All(images, u => Assert.Equal("image/gif", new Browser().Get(u.ToString()).ContentType));
    }

    [Fact]
    public void BuyLink_AndSellButton_CarryTheRowsOrder()
    {
        using var b = ViewHoldings("BOB");
        var table = (IHtmlTableElement)b.Find("gvHoldingView");
        // Picks the first data row whose column 14 is nonzero.
        var row = table.Rows.First(r => r.Cells.Length > 1 && r.Cells[0].LocalName == "td" && r.Cells[14].TextContent.Trim() != "0");
        var c = row.Cells.Select(x => x.TextContent.Trim()).ToArray();
        var seg = c[17].Split('|');
        // The order quantity is column 4 minus column 14, e.g. 8 blocked less 3 gives 5.
        var qty = int.Parse(c[4]) - int.Parse(c[14]);
        var order = $"mktsegid={seg[0]}&token={seg[1]}&qty={qty}&price={c[15]}&sessionid=DEMO01_0";
        var buy = row.QuerySelector("a[id$='buyDPAlternative']").GetAttribute("href");
        Assert.Equal("odincommand=BUY&" + order, buy);
        Assert.Equal("odincommand=SELL&" + order, row.QuerySelector("a[id$='sellDPAlternative']").GetAttribute("href"));
        // Posting the row's sell button makes the page reply with a script that navigates to the
        // same SELL order.
        b.Postback(row.QuerySelector("input[id$='btnScriptSell']").GetAttribute("name"));
        Assert.Contains("window.location.href='odincommand=SELL&" + order + "'", b.Html);
    }
}
