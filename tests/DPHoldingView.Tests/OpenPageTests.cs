/*
 * Opens the holdings page through the running site and checks what it renders: the bank list, the
 * accounts for the chosen bank and the messages for a missing identity. It also checks that the
 * dpreq redirect is followed only for a local path, and compares the mobile page's bank list. Open
 * and ChooseBank wrap the Browser and assert a 200 answer on the expected page before a test reads
 * any control.
 */
using System.Net;
using Xunit;

namespace DPHoldingView.Tests;

/// <summary>Opening the page, changing the DP bank, the dpreq hand-off and the mobile page, through the running site.</summary>
public class OpenPageTests
{
    /// <summary>
    /// Banks the seeded data provides; the page may list more, since tests only require each of
    /// these to be present.
    /// </summary>
    static readonly string[] SeededBanks =
    {
        "SIB", "CBI", "OBC", "HDFC", "ANDHRA", "UBI", "BOB", "AXISNSDL", "AXISCDSL",
        "SHCIL", "BOM", "FED", "ING", "PNB", "UCOHOLDSYNC", "VDP",
    };

    static List<string> Values(Browser b, string selectId) => b.Options(selectId).Select(o => o.Value).ToList();
    static List<string> Texts(Browser b, string selectId) => b.Options(selectId).Select(o => o.Text).ToList();

    static Browser Open(string path = null)
    {
        var b = new Browser().Get(path ?? Site.PageWithIdentity());
        Assert.Equal(HttpStatusCode.OK, b.Status);
        // The query string is cut off before the path is compared, and the comparison ignores
        // case.
        Assert.EndsWith("/" + (path ?? Site.Page).Split('?')[0], b.Url.AbsolutePath, StringComparison.OrdinalIgnoreCase);
        return b;
    }

    /// <summary>Selects a bank the way the AutoPostBack drop-down does.</summary>
    static void ChooseBank(Browser b, string bank)
    {
        var name = b.Name("ddlDPBank");
        // Posting with the drop-down's name as the event target is what its AutoPostBack script
        // sends.
        b.Postback(eventTarget: name, fields: new Dictionary<string, string> { [name] = bank });
        Assert.Equal(HttpStatusCode.OK, b.Status);
    }

    [Fact]
    public void DemoIdentity_ListsBanks_SIBAccounts_AndDisclaimer()
    {
        using var b = Open();
        var banks = Values(b, "ddlDPBank");
        Assert.All(SeededBanks, bank => Assert.Contains(bank, banks));
        Assert.Equal("SIB", b.Value("ddlDPBank"));
        // DISPLAY_MAPPED_DP_BANK=ON narrows the accounts to the selected bank.
        Assert.Equal(new[] { "IN30010110000001", "IN30010119999999" }, Texts(b, "ddlClientBeneficiaryId"));
        // Option values join the DP id and client id with '#', while the option texts show them
        // run together.
        Assert.Equal(new[] { "IN300101#10000001", "IN300101#19999999" }, Values(b, "ddlClientBeneficiaryId"));
        Assert.Contains("Disclaimer", b.Text("CustArea10"));
        Assert.Equal("", b.Text("lblErrMsg"));
    }

    [Theory]
    // Each missing item overwrites lblErrMsg in the order UserId, GroupId, Product, ManagerId.
    [InlineData("", "Manager Id is not passed in QueryString")]
    [InlineData("?GroupId=HO&Product=NET.NET%20HT&ManagerId=1", "User Id is not passed in QueryString")]
    public void MissingIdentity_ShowsMessage_AndNoBanks(string query, string message)
    {
        // With an empty query all four items are missing; since each overwrites the label,
        // ManagerId's message, written last, is what remains.
        using var b = Open(Site.Page + query);
        Assert.Equal(message, b.Text("lblErrMsg"));
        Assert.True(b.Exists("ddlDPBank"));
        Assert.Empty(b.Options("ddlDPBank"));
    }

    [Fact]
    public void ChooseHDFC_NarrowsAccountsToHDFC()
    {
        using var b = Open();
        ChooseBank(b, "HDFC");
        Assert.Equal("HDFC", b.Value("ddlDPBank"));
        Assert.Equal(new[] { "IN30010410000004" }, Texts(b, "ddlClientBeneficiaryId"));
        Assert.Equal(new[] { "IN300104#10000004" }, Values(b, "ddlClientBeneficiaryId"));
    }

    [Fact]
    public void MappedBankOff_KeepsAllAccounts()
    {
        using (Settings.Set("DISPLAY_MAPPED_DP_BANK", "OFF"))
        {
            using var b = Open();
            // With the setting off, all 17 seeded accounts are listed, and choosing HDFC leaves
            // all 17 in place.
            Assert.Equal(17, b.Options("ddlClientBeneficiaryId").Count);
            ChooseBank(b, "HDFC");
            Assert.Equal("HDFC", b.Value("ddlDPBank"));
            var accounts = Texts(b, "ddlClientBeneficiaryId");
            Assert.Equal(17, accounts.Count);
            Assert.Contains("IN30010110000001", accounts);
            Assert.Contains("IN30010410000004", accounts);
            Assert.Contains("1201090000000009", accounts); // 16-character CDSL account: shown alone
        }
    }

    [Fact]
    public void LocalDpreq_Redirects()
    {
        var url = Site.PageWithIdentity("&dpreq=" + Uri.EscapeDataString("/DPGateway/Error.aspx"));
        using var b = new Browser();
        // GetNoRedirect returns the Location header without following it, so the redirect itself
        // can be inspected.
        var location = b.GetNoRedirect(url);
        Assert.InRange((int)b.Status, 300, 399);
        Assert.NotNull(location);
        Assert.EndsWith("/DPGateway/Error.aspx", location);
    }

    [Theory]
    [InlineData("http://elsewhere.example/")]
    [InlineData("//elsewhere.example/x")]
    public void ForeignDpreq_NotFollowed_AndLogged(string target)
    {
        var mark = SiteLog.Mark();
        using var b = new Browser();
        var location = b.GetNoRedirect(Site.PageWithIdentity("&dpreq=" + Uri.EscapeDataString(target)));
        Assert.Null(location);
        Assert.Equal(HttpStatusCode.OK, b.Status);
        // The log line must contain both the phrase and the target; the failure message names the
        // log directory to look in.
        Assert.True(mark.WaitForLine("dpreq not a local path", target) != null,
            $"no log line with 'dpreq not a local path' and '{target}' in {SiteLog.Dir}");
    }

    [Fact]
    public void Mobile_OpensWithSameBanks()
    {
        using var desktop = Open();
        using var mobile = Open(Site.MobilePage + "?" + Site.Identity);
        var banks = Values(mobile, "ddlDPBank");
        Assert.Contains("SIB", banks);
        // Both lists are sorted so only the set of banks has to match, not the order.
        Assert.Equal(Values(desktop, "ddlDPBank").OrderBy(x => x), banks.OrderBy(x => x));
    }
}
