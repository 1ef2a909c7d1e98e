using System.Text.Json;
using System.Web;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using Xunit;
using static DPHoldingView.Tests.Db;

namespace DPHoldingView.Tests;

/// <summary>
/// Hold, release, the bank's result after the page comes back and the return URL at the DPIF banks
/// and BOM, through the running site, the DPIF gateway stand-in (/BANK/State) and the order-management stand-in (/State).
/// </summary>
public class HoldReleaseTests
{
    static readonly int Offset = Site.Root.Port - 8080;
    static readonly HttpClient Http = new HttpClient();
    static readonly Dictionary<string, string> Keys = new() { ["SIB"] = "IN30010110000001", ["BOB"] = "IN30010710000007", ["BOM"] = "IN30011110000011", ["AXISNSDL"] = "IN30010810000008", ["HDFC"] = "IN30010410000004" };

    static (int Free, int Blocked) BankState(string bank, string isin)
    {
        var h = JsonDocument.Parse(Http.GetStringAsync($"http://127.0.0.1:{8091 + Offset}/{bank}/State?ClientKey={Keys[bank]}").Result).RootElement.GetProperty(isin);
        return (h.GetProperty("free").GetInt32(), h.GetProperty("blocked").GetInt32());
    }

    static JsonElement Oms() => JsonDocument.Parse(Http.GetStringAsync($"http://127.0.0.1:{8096 + Offset}/State?UserId=DEMO01").Result).RootElement;

    static List<string> Column(string sql) => Query(sql).Select(r => Convert.ToString(r[0])).ToList();


    /// <summary>
    /// Single fails the test when the message code is missing or stored twice.
    /// </summary>
    static string Msg(string code) => Column($"SELECT sMsgValue FROM tblMessages WHERE sMsgCode='{code}'").Single();

    /// <summary>
    /// The exact script text the page emits for a message box, so tests can search the raw HTML for
    /// it.
    /// </summary>
    static string Alert(string text) => "alert('" + text + "')";

    /// <summary>Opens the page, picks the bank and views the first account's holdings.</summary>
    static Browser View(string bank)
    {
        var b = new Browser().Get(Site.PageWithIdentity());
        // A fresh page already has SIB selected, so the AutoPostBack of the drop-down is imitated
        // only when another bank is wanted.
        if (b.Value("ddlDPBank") != bank)
            b.Postback(eventTarget: b.Name("ddlDPBank"), fields: new Dictionary<string, string> { [b.Name("ddlDPBank")] = bank });
        b.Postback("btnViewHoldings");
        // msg=HDRP in the URL the page lands on marks that holdings came back; every later Submit
        // starts from this page.
        Assert.Contains("msg=HDRP", b.Url.Query);
        return b;
    }

    /// <summary>
    /// Keeps rows with more than eight cells whose first cell is td, which leaves out the header
    /// row.
    /// </summary>
    static List<IHtmlTableRowElement> Rows(Browser b) =>
        ((IHtmlTableElement)b.Find("gvHoldingView")).Rows.Where(r => r.Cells.Length > 8 && r.Cells[0].LocalName == "td").ToList();

    /// <summary>
    /// Cell 2 holds the ISIN; Single fails when the ISIN is absent from the grid or listed twice.
    /// </summary>
    static IHtmlTableRowElement Row(Browser b, string isin) => Rows(b).Single(r => r.Cells[2].TextContent.Trim() == isin);

    /// <summary>The grid's free (cell 5) and blocked (cell 4) quantity of the ISIN.</summary>
    static (int Free, int Blocked) Grid(Browser b, string isin)
    {
        var r = Row(b, isin);
        // int.Parse throws on a blank or formatted cell, so the grid must show plain integers.
        return (int.Parse(r.Cells[5].TextContent), int.Parse(r.Cells[4].TextContent));
    }

    /// <summary>Ticks the box (none when null) of each ISIN's row, types its quantity (null: none) and clicks the button.</summary>
    static Browser Submit(Browser b, string button, string box, params (string Isin, string Qty)[] scrips)
    {
        // Field names are read from the rendered inputs so they carry the grid's naming prefixes;
        // boxes left unticked are not posted, as in a browser.
        var fields = new Dictionary<string, string>();
        foreach (var (isin, qty) in scrips)
        {
            var row = Row(b, isin);
            // "on" is what a browser posts for a ticked checkbox with no value; [id$=...] matches
            // the control by the end of its id inside this row only.
            if (box != null) fields[row.QuerySelector($"[id$='{box}']").GetAttribute("name")] = "on";
            if (qty != null) fields[row.QuerySelector("[id$='txtQuantity']").GetAttribute("name")] = qty;
        }
        return b.Postback(button, fields: fields);
    }

    /// <summary>The status and text of each scrip of the batch the page came back with.</summary>
    static List<string> BatchScrips(Browser b) =>
        Column($"SELECT CONCAT(sISIN, ' ', sStatus, ' ', IFNULL(sRespDesc, '')) FROM tblDPRequestScrips WHERE sBatchId='{HttpUtility.ParseQueryString(b.Url.Query)["BatchId"]}'");

    /// <summary>
    /// Hold 10 then release 4 leaves a net 6 moved. With 100 free and 0 blocked, grid and bank read
    /// (90, 10) after the hold and (94, 6) after the release. The allocation goes up 10 and then
    /// down 4, and only BOB shows the PG32 and PG33 alerts.
    /// </summary>
    [Theory]
    // A GET bank, a POST bank (with the bank's result message) and BOM.
    [InlineData("SIB", "INE397D01024")]
    [InlineData("BOB", "INE154A01025")]
    [InlineData("BOM", "INE733E01010")]
    public void HoldTen_ThenReleaseFour_MovesSharesAndTellsTheManager(string bank, string isin)
    {
        using var b = View(bank);
        var (free, blocked) = Grid(b, isin);
        // The allocation before anything moves; the hold adds to it and the release takes from it.
        var allocated = Site.OmsAllocation(isin);

        Submit(b, "btnHoldRequest", "chkHold", (isin, "10"));
        Assert.Contains("msg=HARP", b.Url.Query);
        Assert.Equal((free - 10, blocked + 10), Grid(b, isin));
        Assert.Equal((free - 10, blocked + 10), BankState(bank, isin));
        // The batch the page returned with has exactly one scrip, with status SUCCESS and text
        // Success.
        Assert.Equal(new[] { isin + " SUCCESS Success" }, BatchScrips(b));
        Assert.Equal(allocated + 10, Site.OmsAllocation(isin));
        // For SIB and BOM the alert must be absent, so this checks both presence and absence.
        Assert.Equal(bank == "BOB", b.Html.Contains(Alert(Msg("PG32"))));

        Submit(b, "btnReleaseRequest", "chkRelease", (isin, "4"));
        Assert.Contains("msg=HRRP", b.Url.Query);
        Assert.Equal((free - 6, blocked + 6), Grid(b, isin));
        Assert.Equal((free - 6, blocked + 6), BankState(bank, isin));
        Assert.Equal(new[] { isin + " SUCCESS Success" }, BatchScrips(b));
        Assert.Equal(allocated + 6, Site.OmsAllocation(isin));
        Assert.Equal(bank == "BOB", b.Html.Contains(Alert(Msg("PG33"))));
    }

    [Fact]
    public void OnTheMobilePage_TheBanksReplyReturnsThere_AndTheHoldBlocks()
    {
        // FedIngTests opens HDFC's holdings on the mobile page and requests a hold of 5 from
        // there.
        using var b = FedIngTests.ViewHoldings("HDFC", mobile: true);
        const string isin = "INE040A01034";
        var (free, blocked) = BankState("HDFC", isin);
        FedIngTests.MobileRequest(b, isin, 5);
        // The bank's reply lands on the mobile page, not the desktop one, still with msg=HARP.
        Assert.EndsWith("/" + Site.MobilePage, b.Url.AbsolutePath);
        Assert.Contains("msg=HARP", b.Url.Query);
        Assert.Equal((free - 5, blocked + 5), BankState("HDFC", isin));
    }

    [Fact]
    public void BOB_HoldAll_BlocksEveryFreeShare_ReleaseAll_FreesEveryBlockedOne()
    {
        using var b = View("BOB");
        // Cell 3 per ISIN before anything changes. The later assertions expect it to equal free
        // plus blocked: after Hold all each row reads (0, total), and after Release all it reads
        // (total, 0).
        var before = Rows(b).ToDictionary(r => r.Cells[2].TextContent.Trim(), r => int.Parse(r.Cells[3].TextContent));
        // Only rows with free shares are ticked, and no quantity is typed (null); the assertions
        // show the whole free balance is blocked regardless.
        var withFree = before.Keys.Where(isin => Grid(b, isin).Free > 0).Select(isin => (isin, (string)null)).ToArray();
        Assert.NotEmpty(withFree);

        Submit(b, "btnHoldAllRequest", "chkHold", withFree);
        Assert.Contains("msg=HARP", b.Url.Query);
        Assert.Contains(Alert(Msg("PG32")), b.Html);
        foreach (var (isin, total) in before)
        {
            Assert.Equal((0, total), Grid(b, isin));
            Assert.Equal((0, total), BankState("BOB", isin));
        }

        // Release all ticks every row, including rows that had nothing free before.
        Submit(b, "btnReleaseAllRequest", "chkRelease", before.Keys.Select(isin => (isin, (string)null)).ToArray());
        Assert.Contains("msg=HRRP", b.Url.Query);
        Assert.Contains(Alert(Msg("PG33")), b.Html);
        foreach (var (isin, total) in before)
            Assert.Equal((total, 0), BankState("BOB", isin));
    }

    [Fact]
    public void BOB_RefusesAQuantityNoLongerFree_ShowsPG34_AndKeepsTheShares()
    {
        const string isin = "INE062A01020";
        // Two separate page loads of the same holdings, so one page can hold shares while the
        // other still shows the old free balance.
        using var stale = View("BOB");
        using var other = View("BOB");
        var free = Grid(stale, isin).Free;
        Assert.True(free > 0);
        // The other page blocks every free share of the ISIN first.
        Submit(other, "btnHoldRequest", "chkHold", (isin, free.ToString()));
        var afterOther = BankState("BOB", isin);
        var allocated = Site.OmsAllocation(isin);

        // The stale page still offers the free shares; the bank refuses the scrip.
        Submit(stale, "btnHoldRequest", "chkHold", (isin, free.ToString()));
        Assert.Contains("msg=HARP", stale.Url.Query);
        Assert.Contains(Alert(Msg("PG34")), stale.Html);
        Assert.Equal(new[] { isin + " FAILURE Quantity to hold exceeds the free balance" }, BatchScrips(stale));
        // The refusal changes nothing: the bank and the stale page's refreshed grid match what the
        // other page left, and the allocation is unchanged.
        Assert.Equal(afterOther, BankState("BOB", isin));
        Assert.Equal(afterOther, Grid(stale, isin));
        Assert.Equal(allocated, Site.OmsAllocation(isin));

        // Releasing what the other page held brings the bank's free balance back to where it
        // began.
        Submit(other, "btnReleaseRequest", "chkRelease", (isin, free.ToString()));
        Assert.Equal(free, BankState("BOB", isin).Free);
    }

    /// <summary>
    /// Each case is rejected by the page before anything is sent: the label shows the message, the
    /// URL keeps msg=HDRP and the bank's state is unchanged. A null box posts the quantity with
    /// nothing ticked, and 100000 exceeds both of the scrip's balances.
    /// </summary>
    [Theory]
    // A scrip ticked with a bad quantity, nothing ticked, or the other action's box ticked.
    [InlineData("btnHoldRequest", null, "5", "Please select Hold for Hold Request")]
    [InlineData("btnHoldRequest", "chkRelease", "5", "Please select Hold for Hold Request")]
    [InlineData("btnHoldRequest", "chkHold", "", "Please enter Quantity")]
    [InlineData("btnHoldRequest", "chkHold", "ab", "Please enter valid Quantity")]
    [InlineData("btnHoldRequest", "chkHold", "0", "Please enter Quantity greater than 0")]
    [InlineData("btnHoldRequest", "chkHold", "100000", "Quantity to Hold should not be greater than Available DP Balance Quantity")]
    [InlineData("btnReleaseRequest", null, "5", "Please select Release for Release Request")]
    [InlineData("btnReleaseRequest", "chkHold", "5", "Please select Release for Release Request")]
    [InlineData("btnReleaseRequest", "chkRelease", "", "Please enter Quantity")]
    [InlineData("btnReleaseRequest", "chkRelease", "1.5", "Please enter valid Quantity")]
    [InlineData("btnReleaseRequest", "chkRelease", "-3", "Please enter Quantity greater than 0")]
    [InlineData("btnReleaseRequest", "chkRelease", "100000", "Quantity to Release should not be greater than Blocked Quantity")]
    public void InvalidSelection_ShowsTheMessage_AndSendsNothing(string button, string box, string qty, string message)
    {
        const string isin = "INE002A01018"; // at SIB, with free and blocked shares
        using var b = View("SIB");
        var state = BankState("SIB", isin);
        Submit(b, button, box, (isin, qty));
        Assert.Equal(message, b.Text("lblDPErrMsg"));
        Assert.Contains("msg=HDRP", b.Url.Query);
        Assert.Equal(state, BankState("SIB", isin));
    }

    [Fact]
    public void ReleaseTheManagerRefuses_ShowsNotEnoughQuantity_AndSendsNothing()
    {
        const string isin = "INE237A01028"; // 15 blocked at SIB, 5 allocated at the order-management server
        using var b = View("SIB");
        var state = BankState("SIB", isin);
        var allocated = Site.OmsAllocation(isin);
        // Checks the seeded precondition: at least 10 blocked at the bank but less than 10
        // allocated, so only the manager's check can refuse the release of 10.
        Assert.True(allocated < 10 && state.Blocked >= 10);
        // The mark is taken before the submit so WaitForLine only considers log lines written
        // after it.
        var mark = SiteLog.Mark();
        Submit(b, "btnReleaseRequest", "chkRelease", (isin, "10"));
        Assert.Contains("Message : Not enough Quantity available for Release", b.Html);
        // The manager's refusal must reach the site log after the mark.
        Assert.NotNull(mark.WaitForLine("Release Response from Manager - Y|-227"));
        Assert.Equal(state, BankState("SIB", isin));
        Assert.Equal(allocated, Site.OmsAllocation(isin));
    }

    [Fact]
    public void ReleaseTheManagersAnswerCannotBeRead_ShowsConfirmationNotReceived_AndSendsNothing()
    {
        const string isin = "INE002A01018"; // at SIB, with free and blocked shares
        using var b = View("SIB");
        var state = BankState("SIB", isin);
        // WithoutProcedure removes the stored procedure only while the submit runs, so the page
        // cannot read the manager's answer.
        WithoutProcedure("stp_GetDPOMSResponse", () => Submit(b, "btnReleaseRequest", "chkRelease", (isin, "1")));
        Assert.Contains("Message : Confirmation not received from OMS", b.Html);
        Assert.Equal(state, BankState("SIB", isin));
    }

    [Theory]
    // The description of stp_PGBOBGetErrorCodeDetails('-2'): message mode 1 in the label, others as an alert.
    [InlineData(1)]
    [InlineData(0)]
    public void ManagerDown_BOBHold_ShowsTheManagersErrorDescription(int mode)
    {
        const string isin = "INE154A01025";
        // The stored description of error -2 is the text the page is expected to show.
        var description = Column("SELECT sErrorDesc FROM tblPGErrorCodes WHERE sErrorCode='-2'").Single();
        using var b = View("BOB");
        var state = BankState("BOB", isin);
        // Marks manager 1 down and sets the message mode for this case; the finally block writes
        // status '0' and mode 1 back.
        Sql($"UPDATE tblManagerStatus SET sStatus='1' WHERE sManagerId='1'; UPDATE tblPGErrorCodes SET nMessageMode={mode} WHERE sErrorCode='-2'");
        try
        {
            Submit(b, "btnHoldRequest", "chkHold", (isin, "1"));
            // Mode 1 puts the description into lblErrMsg; mode 0 emits it as an alert instead.
            if (mode == 1) Assert.Equal(description, b.Text("lblErrMsg"));
            else Assert.Contains(Alert(description), b.Html);
            Assert.Equal(state, BankState("BOB", isin));
        }
        finally
        {
            Sql("UPDATE tblManagerStatus SET sStatus='0' WHERE sManagerId='1'; UPDATE tblPGErrorCodes SET nMessageMode=1 WHERE sErrorCode='-2'");
        }
    }

    [Fact]
    public void AXIS_ReleaseBeyondTheFunds_RefusedForCollateral_ThenAReleaseWithinThemIsSent()
    {
        const string isin = "INE238A01034"; // LCP 1050 less a 25 % haircut: 787.50 a share
        using var b = View("AXISNSDL");
        var (free, blocked) = BankState("AXISNSDL", isin);
        // The hold of 10 at AXIS must succeed before the release cases, giving 10 blocked shares
        // worth 7875 of collateral.
        Submit(b, "btnHoldRequest", "chkHold", (isin, "10"));
        Assert.Contains(Alert(Msg("PG32")), b.Html);
        Assert.Equal((free - 10, blocked + 10), BankState("AXISNSDL", isin));
        var allocated = Site.OmsAllocation(isin);

        // Funds cut to a hundredth (the lowest of product 1's periodicities, 1800, less the 500 reserve) cannot
        // cover the 7875 of collateral that 10 shares carry.
        Sql("UPDATE tblRMSFunds SET nAvailableBalance = nAvailableBalance / 100 WHERE sUserId='DEMO01'");
        try
        {
            // With the funds cut, a release of 10 is refused for collateral and the bank keeps all
            // 10 blocked; finally multiplies the balance back by 100.
            Submit(b, "btnReleaseRequest", "chkRelease", (isin, "10"));
            Assert.Contains("Message : Not enough Collateral available for Release", b.Html);
            Assert.Equal((free - 10, blocked + 10), BankState("AXISNSDL", isin));
        }
        finally
        {
            Sql("UPDATE tblRMSFunds SET nAvailableBalance = nAvailableBalance * 100 WHERE sUserId='DEMO01'");
        }

        var released = Oms().GetProperty("releasedCollateral").TryGetProperty("1", out var r) ? r.GetDouble() : 0;
        Submit(b, "btnReleaseRequest", "chkRelease", (isin, "4"));
        Assert.Contains(Alert(Msg("PG33")), b.Html);
        Assert.Equal((free - 6, blocked + 6), BankState("AXISNSDL", isin));
        // 4 shares at 787.50 each release 3150 of collateral for product 1.
        Assert.Equal(released + 3150, Oms().GetProperty("releasedCollateral").GetProperty("1").GetDouble());
        // The allocation was read after the hold, so the release of 4 takes exactly 4 off it.
        Assert.Equal(allocated - 4, Site.OmsAllocation(isin));
    }

    [Fact]
    public void AXIS_AScripWithoutAMarginAfterOneWithIt_CarriesNoCollateral()
    {
        // AXIS BANK LTD (LCP 1050 less a 25 % haircut) comes before INFOSYS LTD in the grid; Infosys's margin is taken away.
        const string axis = "INE238A01034", infosys = "INE009A01021";
        // The margin row is kept as invariant-culture strings so the restoring INSERT writes
        // decimals with a dot on any machine culture.
        var margin = Query($"SELECT nLCP, nHairCutPer FROM tblScripMargin WHERE sISINCode='{infosys}'").Single()
            .Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
        Sql($"DELETE FROM tblScripMargin WHERE sISINCode='{infosys}'");
        try
        {
            using var b = View("AXISNSDL");
            // Both scrips go into one batch; Infosys follows a scrip that has a margin and must
            // not pick up AXIS's collateral.
            Submit(b, "btnHoldRequest", "chkHold", (axis, "1"), (infosys, "1"));
            Assert.Contains("msg=HARP", b.Url.Query);
            // ORDER BY sISIN puts INE009 (Infosys) before INE238 (AXIS); one AXIS share carries
            // 1050 × 0.75 = 787.50, and Infosys carries 0.00.
            Assert.Equal(new[] { infosys + " 0.00", axis + " 787.50" },
                Column($"SELECT CONCAT(sISIN, ' ', nCollateralValue) FROM tblDPRequestScrips WHERE sBatchId='{HttpUtility.ParseQueryString(b.Url.Query)["BatchId"]}' ORDER BY sISIN"));
        }
        finally
        {
            Sql($"INSERT INTO tblScripMargin VALUES ('{infosys}', {string.Join(", ", margin)})");
        }
    }

    [Fact]
    public void AXIS_HaircutsCannotBeRead_TheHoldIsStillSent()
    {
        const string isin = "INE238A01034";
        using var b = View("AXISNSDL");
        var (free, blocked) = BankState("AXISNSDL", isin);
        // With the haircut procedure gone, the hold is still sent: the PG32 alert shows and 2
        // shares move at the bank.
        WithoutProcedure("stp_ODINGetLCPHairCutPerUsingISIN", () => Submit(b, "btnHoldRequest", "chkHold", (isin, "2")));
        Assert.Contains(Alert(Msg("PG32")), b.Html);
        Assert.Equal((free - 2, blocked + 2), BankState("AXISNSDL", isin));
    }

    /// <summary>
    /// A relative URL resolves under the site, so Error.aspx lands on /DPGateway/Error.aspx.
    /// Another host or a javascript: URL keeps the browser on the page and logs that the return URL
    /// is not on this site.
    /// </summary>
    [Theory]
    [InlineData("Error.aspx", "/DPGateway/Error.aspx")]
    [InlineData("http://elsewhere.example/", null)]
    [InlineData("javascript:alert(1)", null)]
    public void ReleaseSubmit_FollowsOnlyAReturnUrlOnThisHost(string url, string expectedPath)
    {
        using var b = new Browser().Get(Site.PageWithIdentity());
        var mark = SiteLog.Mark();
        // hidReturnURL is replaced in the posted form, as any client could do.
        b.Postback("btnReleaseSubmit", fields: new Dictionary<string, string> { [b.Name("hidReturnURL")] = url });
        if (expectedPath != null)
        {
            Assert.Equal(expectedPath, b.Url.AbsolutePath);
        }
        else
        {
            Assert.EndsWith("/" + Site.Page, b.Url.AbsolutePath);
            Assert.NotNull(mark.WaitForLine("btnReleaseSubmit_Click", "Return URL is not on this site"));
        }
    }
}
