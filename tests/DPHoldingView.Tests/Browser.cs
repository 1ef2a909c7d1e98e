using System.Net;
using System.Text;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;

namespace DPHoldingView.Tests;

/// <summary>Addresses of the site under test (env DP_SITE_URL) and the seeded demo identity.</summary>
public static class Site
{
    public static readonly Uri Root = new Uri(WithSlash(Environment.GetEnvironmentVariable("DP_SITE_URL") is { Length: > 0 } s ? s : "http://127.0.0.1:8080/"));
    public const string Identity = "UserId=DEMO01&GroupId=HO&Product=NET.NET%20HT&ManagerId=1";
    public const string Page = "DPGateway/DPHoldingView.aspx";
    public const string MobilePage = "DPGateway/DPHoldingViewAM.aspx";
    public const string ErrorPage = "DPGateway/Error.aspx";
    /// <summary>The desktop page opened with the demo identity, plus any extra query text ("&amp;a=b").</summary>
    public static string PageWithIdentity(string extra = "") => Page + "?" + Identity + extra;
    static string WithSlash(string u) => u.EndsWith('/') ? u : u + "/";

    /// <summary>The order-management server's allocation of the ISIN to the demo client (an untouched "INE*" ISIN has the seed's 1000).</summary>
    public static int OmsAllocation(string isin) =>
        System.Text.Json.JsonDocument.Parse(new HttpClient().GetStringAsync($"http://127.0.0.1:{8096 + Root.Port - 8080}/State?UserId=DEMO01").Result)
            .RootElement.GetProperty("allocations").TryGetProperty(isin, out var q) ? q.GetInt32() : 1000;
}

/// <summary>
/// Drives the site as a browser does: one cookie jar (a fresh Browser is a fresh ASP.NET session),
/// redirects followed, the last page kept as HTML and as a parsed document, postbacks built from the
/// current form the way a browser submits it.
/// </summary>
public sealed class Browser : IDisposable
{
    readonly CookieContainer cookies = new CookieContainer();
    readonly HttpClient follow, noFollow;

    public Uri Url { get; private set; }
    public HttpStatusCode Status { get; private set; }
    public string ContentType { get; private set; }
    public byte[] Bytes { get; private set; } = Array.Empty<byte>();
    public string Html { get; private set; } = "";
    public IHtmlDocument Doc { get; private set; } = new HtmlParser().ParseDocument("");

    public Browser()
    {
        follow = NewClient(true);
        noFollow = NewClient(false);
    }

    HttpClient NewClient(bool redirects)
    {
        var client = new HttpClient(new HttpClientHandler { CookieContainer = cookies, UseCookies = true, AllowAutoRedirect = redirects })
        { Timeout = TimeSpan.FromSeconds(120) };
        client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (X11; Linux x86_64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/120.0 Safari/537.36");
        client.DefaultRequestHeaders.Accept.ParseAdd("text/html,application/xhtml+xml,*/*");
        return client;
    }

    /// <summary>Relative URLs given to Get are taken from the site root (e.g. "DPGateway/DPHoldingView.aspx?…").</summary>
    static Uri FromRoot(string url) => new Uri(Site.Root, url);

    /// <summary>GET a URL (absolute, or relative to the site root), following redirects.</summary>
    public Browser Get(string url)
    {
        Send(follow, new HttpRequestMessage(HttpMethod.Get, FromRoot(url)));
        return this;
    }

    /// <summary>GET without following a redirect; returns the Location header (null when none). The response body is still kept.</summary>
    public string GetNoRedirect(string url)
    {
        var response = Send(noFollow, new HttpRequestMessage(HttpMethod.Get, FromRoot(url)));
        return response.Headers.Location?.OriginalString;
    }

    /// <summary>
    /// Submits the current page's form as a browser would. buttonName: the clicked submit or image button
    /// (its name, or its id); eventTarget/eventArgument: a __doPostBack (AutoPostBack, link buttons);
    /// fields: overrides by control name; a null value removes the field (an unticked box).
    /// </summary>
    public Browser Postback(string buttonName = null, string eventTarget = null, IDictionary<string, string> fields = null, string eventArgument = "")
    {
        var form = Doc.Forms.FirstOrDefault(f => f.QuerySelector("input[name='__VIEWSTATE']") != null) ?? Doc.Forms.FirstOrDefault()
                   ?? throw new InvalidOperationException("No form on " + Url);
        var data = FormFields(form);
        void Put(string name, string value)
        {
            data.RemoveAll(kv => kv.Key == name);
            if (value != null) data.Add(new(name, value));
        }
        foreach (var kv in fields ?? new Dictionary<string, string>()) Put(kv.Key, kv.Value);
        if (eventTarget != null)
        {
            Put("__EVENTTARGET", eventTarget);
            Put("__EVENTARGUMENT", eventArgument ?? "");
        }
        if (buttonName != null)
        {
            var button = form.QuerySelectorAll("input, button").FirstOrDefault(e => e.GetAttribute("name") == buttonName)
                         ?? Find(buttonName) ?? throw new ArgumentException($"No button '{buttonName}' on {Url}");
            var name = button.GetAttribute("name");
            if (string.Equals(button.GetAttribute("type"), "image", StringComparison.OrdinalIgnoreCase))
            {
                data.Add(new(name + ".x", "1"));
                data.Add(new(name + ".y", "1"));
            }
            else data.Add(new(name, button.GetAttribute("value") ?? ""));
        }
        var action = form.GetAttribute("action");
        var request = new HttpRequestMessage(HttpMethod.Post, string.IsNullOrEmpty(action) ? Url : new Uri(Url, WebUtility.HtmlDecode(action)))
        { Content = new FormUrlEncodedContent(data) };
        request.Headers.Referrer = Url; // as a browser does: the page posted from, kept across redirects
        Send(follow, request);
        return this;
    }

    static List<KeyValuePair<string, string>> FormFields(IHtmlFormElement form)
    {
        var data = new List<KeyValuePair<string, string>>();
        foreach (var e in form.QuerySelectorAll("input, select, textarea"))
        {
            var name = e.GetAttribute("name");
            if (string.IsNullOrEmpty(name) || e.HasAttribute("disabled")) continue;
            switch (e)
            {
                case IHtmlInputElement input:
                    var type = (input.GetAttribute("type") ?? "text").ToLowerInvariant();
                    if (type is "submit" or "button" or "image" or "reset" or "file") continue;
                    if (type is "checkbox" or "radio")
                    {
                        if (input.HasAttribute("checked")) data.Add(new(name, input.GetAttribute("value") ?? "on"));
                        continue;
                    }
                    data.Add(new(name, input.GetAttribute("value") ?? ""));
                    break;
                case IHtmlSelectElement select:
                    foreach (var o in SelectedOptions(select)) data.Add(new(name, o.Value));
                    break;
                case IHtmlTextAreaElement area:
                    data.Add(new(name, area.TextContent));
                    break;
            }
        }
        return data;
    }

    static IEnumerable<(string Value, string Text, bool Selected)> SelectedOptions(IElement select) =>
        OptionsOf(select).Where(o => o.Selected);

    /// <summary>Options as a browser shows them: a single select with none marked shows its first option.</summary>
    static List<(string Value, string Text, bool Selected)> OptionsOf(IElement select)
    {
        var options = select.QuerySelectorAll("option")
            .Select(o => (Value: o.GetAttribute("value") ?? o.TextContent.Trim(), Text: o.TextContent.Trim(), Selected: o.HasAttribute("selected")))
            .ToList();
        if (options.Count > 0 && !select.HasAttribute("multiple") && !options.Any(o => o.Selected))
            options[0] = (options[0].Value, options[0].Text, true);
        return options;
    }

    HttpResponseMessage Send(HttpClient client, HttpRequestMessage request)
    {
        var response = client.Send(request);
        Url = response.RequestMessage?.RequestUri ?? request.RequestUri;
        Status = response.StatusCode;
        ContentType = response.Content.Headers.ContentType?.MediaType;
        using (var ms = new MemoryStream())
        {
            response.Content.ReadAsStream().CopyTo(ms);
            Bytes = ms.ToArray();
        }
        var charset = response.Content.Headers.ContentType?.CharSet;
        Encoding encoding;
        try { encoding = string.IsNullOrEmpty(charset) ? Encoding.UTF8 : Encoding.GetEncoding(charset.Trim('"')); }
        catch (ArgumentException) { encoding = Encoding.UTF8; }
        Html = encoding.GetString(Bytes);
        Doc = new HtmlParser().ParseDocument(Html);
        return response;
    }

    /// <summary>The element with this id (or, failing that, whose id ends with "_" + id), or null.</summary>
    public IElement Find(string id) =>
        Doc.GetElementById(id) ?? Doc.QuerySelectorAll("[id]").FirstOrDefault(e => e.Id.EndsWith("_" + id, StringComparison.Ordinal));

    public bool Exists(string id) => Find(id) != null;

    /// <summary>The name attribute of the element with this id (e.g. gvHoldingView$ctl02$chkHold).</summary>
    public string Name(string id) =>
        (Find(id) ?? throw new ArgumentException($"No element '{id}' on {Url}")).GetAttribute("name")
        ?? throw new ArgumentException($"Element '{id}' has no name on {Url}");

    /// <summary>The trimmed text of the element with this id ("" when absent).</summary>
    public string Text(string id) => Find(id)?.TextContent.Trim() ?? "";

    /// <summary>An input's value, or a select's selected value (null when absent).</summary>
    public string Value(string id) => Find(id) switch
    {
        IHtmlSelectElement s => SelectedOptions(s).Select(o => o.Value).FirstOrDefault(),
        IElement e => e.GetAttribute("value"),
        null => null,
    };

    /// <summary>The options of a select: (value, text, selected as a browser shows it).</summary>
    public IReadOnlyList<(string Value, string Text, bool Selected)> Options(string selectId) =>
        Find(selectId) is IElement select ? OptionsOf(select) : new List<(string, string, bool)>();

    public void Dispose()
    {
        follow.Dispose();
        noFollow.Dispose();
    }
}
