/*
 * Drives the vendor-linked bank VDP through the page with one Browser that keeps its session
 * across postbacks. OpenVdp loads the page with an identity and selects VDP, and each button press
 * goes through Click, which checks that the browser landed back on the page with one encrypted
 * query parameter. Grid then reads the holdings table into Holding records keyed by ISIN. The hold
 * and release tests undo their own change afterwards, so the seeded quantities stay the same for
 * the other tests.
 */
using System.Net;
using Xunit;

namespace DPHoldingView.Tests;

/// <summary>
/// View, hold and release for the vendor-linked demo bank VDP (vendor DPV01, account IN300116#10000016) through the DP
/// vendor stand-in, and the encrypted DPHoldingView.aspx link the page sends the browser back through.
/// </summary>
public class VendorBankTests
{
    /// <summary>
    /// ISINs of the seeded scrips, used as keys into the dictionary that Grid builds.
    /// </summary>
    const string Reliance = "INE002A01018", Infosys = "INE009A01021", Tcs = "INE467B01029";

    /// <summary>
    /// HoldBox, ReleaseBox and QtyBox hold the form names of the row's inputs, so HoldOrRelease can
    /// post them without rebuilding the grid's naming scheme.
    /// </summary>
    record Holding(string Name, int Avail, int Blocked, int Free, string HoldBox, string ReleaseBox, string QtyBox);

    static Browser OpenVdp()
    {
        var b = new Browser().Get(Site.PageWithIdentity());
        var name = b.Name("ddlDPBank");
        // Posting the dropdown's own name as the event target performs the dropdown's
        // AutoPostBack; the next line checks that the selection survived it.
        b.Postback(eventTarget: name, fields: new Dictionary<string, string> { [name] = "VDP" });
        Assert.Equal("VDP", b.Value("ddlDPBank"));
        return b;
    }

    /// <summary>Clicks a button and checks the browser came back through the encrypted link (one parameter, no plain key).</summary>
    static void Click(Browser b, string button, Dictionary<string, string> fields = null)
    {
        b.Postback(button, fields: fields);
        Assert.Equal(HttpStatusCode.OK, b.Status);
        Assert.EndsWith("/" + Site.Page, b.Url.AbsolutePath);
        // The whole query must be one eq parameter made only of letters, digits, underscore and
        // hyphen, so a plain key such as UserId in the query fails the match.
        Assert.Matches("^\\?eq=[A-Za-z0-9_-]+$", b.Url.Query);
    }

    /// <summary>The grid's rows by ISIN: scrip name, available, blocked and free quantities, and the row's input names.</summary>
    static Dictionary<string, Holding> Grid(Browser b) =>
        (b.Find("gvHoldingView")?.QuerySelectorAll("tr") ?? Enumerable.Empty<AngleSharp.Dom.IElement>())
        .Where(tr => tr.QuerySelector("input[name$='chkHold']") != null)
        .Select(tr => (Cells: tr.Children.Select(c => c.TextContent.Trim()).ToList(), Row: tr))
        .ToDictionary(r => r.Cells[2], r => new Holding(r.Cells[1], int.Parse(r.Cells[3]), int.Parse(r.Cells[4]), int.Parse(r.Cells[5]),
            r.Row.QuerySelector("input[name$='chkHold']").GetAttribute("name"),
            r.Row.QuerySelector("input[name$='chkRelease']").GetAttribute("name"),
            r.Row.QuerySelector("input[name$='txtQuantity']").GetAttribute("name")));

    static Dictionary<string, Holding> View(Browser b)
    {
        Click(b, "btnViewHoldings");
        return Grid(b);
    }

    static Dictionary<string, Holding> HoldOrRelease(Browser b, Holding row, bool hold, int qty)
    {
        // Ticks the row's hold or release box with "on" and posts the quantity in the same row's
        // text box.
        Click(b, hold ? "btnHoldRequest" : "btnReleaseRequest",
            new Dictionary<string, string> { [hold ? row.HoldBox : row.ReleaseBox] = "on", [row.QtyBox] = qty.ToString() });
        return Grid(b);
    }

    [Fact]
    public void View_ShowsTheVendorsHoldings()
    {
        using var b = OpenVdp();
        Assert.Equal("true", b.Value("hidIsDPVendorMapped"));
        var grid = View(b);
        // The keys are sorted because the dictionary keeps the grid's row order.
        Assert.Equal(new[] { Reliance, Infosys, Tcs }, grid.Keys.OrderBy(k => k));
        Assert.Equal("INFOSYS LTD", grid[Infosys].Name);
        Assert.Equal("VDP", b.Value("ddlDPBank"));
    }

    [Fact]
    public void Hold_BlocksFreeShares()
    {
        using var b = OpenVdp();
        var before = View(b)[Tcs];
        var after = HoldOrRelease(b, before, true, 4)[Tcs];
        // Holding 4 leaves Avail unchanged and moves 4 from free to blocked, e.g. blocked 2 and
        // free 10 become 6 and 6.
        Assert.Equal((before.Avail, before.Blocked + 4, before.Free - 4), (after.Avail, after.Blocked, after.Free));
        // Releases the same 4 shares so the seeded TCS row is as it was.
        HoldOrRelease(b, after, false, 4);
    }

    [Fact]
    public void Release_FreesBlockedShares()
    {
        using var b = OpenVdp();
        var before = View(b)[Infosys];
        // Releasing 3 needs at least 3 blocked shares, so the test fails with this message before
        // it acts on too small a row.
        Assert.True(before.Blocked >= 3, "the seeded Infosys row holds blocked shares");
        var after = HoldOrRelease(b, before, false, 3)[Infosys];
        Assert.Equal((before.Avail, before.Blocked - 3, before.Free + 3), (after.Avail, after.Blocked, after.Free));
        HoldOrRelease(b, after, true, 3);
    }

    [Fact]
    public void FailedStatus_HoldBeyondFree_KeepsTheGrid()
    {
        using var b = OpenVdp();
        var before = View(b);
        var mark = SiteLog.Mark();
        // Asks to hold one share more than is free, e.g. 11 when 10 are free.
        var after = HoldOrRelease(b, before[Reliance], true, before[Reliance].Free + 1);
        Assert.NotNull(mark.WaitForLine("DPGateway Response:FAILURE", Reliance));
        // Names and blocked quantities, taken in row order, must match the grid shown before the
        // failed hold.
        Assert.Equal(before.Values.Select(h => (h.Name, h.Blocked)), after.Values.Select(h => (h.Name, h.Blocked)));
    }

    [Fact]
    public void VendorIdNotAllowed_BankIsNotVendorMapped()
    {
        // Runs only this block with DP_ALLOWEDBANKS set to "SIB,VDP".
        using (Settings.Set("DP_ALLOWEDBANKS", "SIB,VDP"))
        {
            using var b = OpenVdp();
            Assert.Equal("false", b.Value("hidIsDPVendorMapped"));
            b.Postback("btnViewHoldings");
            Assert.Equal("DP Bank URL not set", b.Text("lblDPErrMsg"));
        }
    }

    [Fact]
    public void EncryptedLink_ReachesThePageAsPlainKeys_AndAnAlteredOneDoesNot()
    {
        string link;
        using (var b = OpenVdp())
        {
            View(b);
            // Keeps the encrypted link the page redirected to after View Holdings.
            link = b.Url.PathAndQuery;
        }
        // A new session has nothing but the link: every value below comes from its decrypted query string.
        using (var fresh = new Browser().Get(link))
        {
            Assert.Equal(("DEMO01", "HO", "VDP", "NET.NET HT"),
                (fresh.Value("hidUserId"), fresh.Value("hidGroupId"), fresh.Value("hidBankId"), fresh.Value("hidProduct")));
        }
        var mark = SiteLog.Mark();
        // Cutting the last 4 characters corrupts the encrypted value. The page logs that the query
        // string was not decrypted and reports a missing parameter.
        using (var altered = new Browser().Get(link.Substring(0, link.Length - 4)))
        {
            Assert.NotNull(mark.WaitForLine("Query string not decrypted"));
            Assert.EndsWith("is not passed in QueryString", altered.Text("lblErrMsg"));
        }
    }
}
