# Stand-in for Punjab National Bank's DP and the proxy the broker reaches it through.
# Port 8094: the bank pages the browser is sent to with the broker's query string (msg, dpid, clientid,
# brokerid, txnrefno, date, then isin and qty per scrip): /PNB/View (msg 5) shows the account's holdings,
# /PNB/Hold (msg 1) blocks free shares, /PNB/Release (msg 2) frees blocked ones. /PNB/CNT is the service the
# site calls through the proxy: msg=1 checks a single-scrip hold and sends an OTP by SMS, msg=3 with otp
# confirms it; it answers "/PNB/CNT?approvalcode=000&..." (or the error code, 114-121 and 904).
# GET /PNB/SMS?account=<dpid+clientid> is the SMS gateway's view (the last SMS to the account's holder);
# GET /PNB/State?account=... gives the account's holdings as JSON.
# Port 8098: the proxy; absolute-URI requests with Basic Proxy-Authorization are forwarded (with a Via header,
# which the CNT service requires), others get 407.
# State (free and blocked quantity per account and ISIN) comes from data/pnb_holdings.json.
import base64
import html
import json
import os
import secrets
import threading
import urllib.error
import urllib.request
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlencode, urlsplit

OFFSET = int(os.environ.get("DP_PORT_OFFSET", "0"))
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "data", "pnb_holdings.json")) as f:
    DATA = json.load(f)
ACCOUNTS, SCRIPS, BROKERS = DATA["accounts"], DATA["scrips"], DATA["brokers"]
PROXY_AUTH = "Basic " + base64.b64encode(("%(user)s:%(password)s" % DATA["proxy"]).encode()).decode()
ERRORS = {"114": "Invalid Demat Account Number", "115": "Access not allowed", "116": "Insufficient Quantity",
          "117": "Invalid Broker ID", "118": "Invalid Broker Transaction Id", "120": "Invalid OTP",
          "121": "Invalid ISIN", "904": "Format Error"}
PENDING = {}   # txnrefno -> hold waiting for its OTP
USED = set()   # txnrefnos already acted on
SMS = {}       # account -> last SMS text
LOCK = threading.Lock()


def first(q, key):
    return q.get(key, [""])[0]


def check_request(q, msg):
    """(error code or None, account key) for the request's message value, account and broker."""
    if first(q, "msg") != msg:
        return "904", None
    key = first(q, "dpid") + first(q, "clientid")
    if key not in ACCOUNTS:
        return "114", key
    if first(q, "brokerid") not in BROKERS:
        return "117", key
    return None, key


def check_scrip(key, isin, qty, side):
    """Error code or None for moving qty shares of isin out of the account's side ("free" or "blocked")."""
    if isin not in SCRIPS:
        return "121"
    if not qty.isdigit() or int(qty) == 0:
        return "904"
    if ACCOUNTS[key].get(isin, {}).get(side, 0) < int(qty):
        return "116"
    return None


def move(key, isin, qty, hold):
    holding = ACCOUNTS[key].setdefault(isin, {"free": 0, "blocked": 0})
    sign = 1 if hold else -1
    holding["free"] -= sign * qty
    holding["blocked"] += sign * qty
    return holding


def error_text(code):
    return "Error Code - %s : %s" % (code, ERRORS[code])


def cnt(q, via_proxy):
    """The CNT service: msg=1 books a hold and sends its OTP, msg=3 with the OTP blocks the shares."""
    ref = first(q, "txnrefno")
    answer = lambda code, **extra: "/PNB/CNT?" + urlencode(dict(approvalcode=code, txnrefno=ref, **extra))
    if not via_proxy:
        return answer("115")
    if first(q, "msg") == "3":
        hold = PENDING.get(ref)
        if hold is None:
            return answer("118")
        if first(q, "otp") != hold["otp"]:
            return answer("120")
        code = check_scrip(hold["account"], hold["isin"], str(hold["qty"]), "free")
        if code:
            return answer(code)
        del PENDING[ref]
        holding = move(hold["account"], hold["isin"], hold["qty"], True)
        return answer("000", dpid=first(q, "dpid"), clientid=first(q, "clientid"), isin=hold["isin"], qty=hold["qty"],
                      freeqty=holding["free"], blkqty=holding["blocked"])
    code, key = check_request(q, "1")
    isin, qty = first(q, "isin"), first(q, "qty")
    code = code or ("118" if not ref or ref in USED else None) or check_scrip(key, isin, qty, "free")
    if code:
        return answer(code)
    USED.add(ref)
    otp = "%06d" % secrets.randbelow(10 ** 6)
    PENDING[ref] = {"account": key, "isin": isin, "qty": int(qty), "otp": otp}
    SMS[key] = "PNB: OTP %s to hold %s shares of %s (ref %s)" % (otp, qty, SCRIPS[isin], ref)
    print("SMS to %s: %s" % (key, SMS[key]), flush=True)
    return answer("000")


def view(q):
    code, key = check_request(q, "5")
    if code:
        return "<p>%s</p>" % error_text(code)
    rows = "".join("<tr><td>%s</td><td>%s</td><td>%d</td><td>%d</td></tr>" % (isin, html.escape(SCRIPS[isin]), h["free"], h["blocked"])
                   for isin, h in ACCOUNTS[key].items())
    return ("<h2>Holdings of account %s</h2><table id='holdings' border='1'><tr><th>ISIN</th><th>Scrip</th><th>Free</th>"
            "<th>Blocked</th></tr>%s</table>" % (key, rows))


def hold_or_release(q, hold):
    """Blocks (hold) or frees each isin/qty of the request; one result line per scrip."""
    code, key = check_request(q, "1" if hold else "2")
    ref = first(q, "txnrefno")
    pairs = list(zip(q.get("isin", []), q.get("qty", [])))
    code = code or ("118" if not ref or ref in USED else None) or (None if pairs else "904")
    if code:
        return "<p>%s</p>" % error_text(code)
    USED.add(ref)
    rows = ""
    for isin, qty in pairs:
        code = check_scrip(key, isin, qty, "free" if hold else "blocked")
        if code is None:
            move(key, isin, int(qty), hold)
        result = error_text(code) if code else ("Blocked" if hold else "Released")
        rows += "<tr><td>%s</td><td>%s</td><td>%s</td></tr>" % (html.escape(isin), html.escape(qty), result)
    return ("<h2>%s request %s of account %s</h2><table id='results' border='1'><tr><th>ISIN</th><th>Quantity</th>"
            "<th>Result</th></tr>%s</table>" % ("Hold" if hold else "Release", html.escape(ref), key, rows))


def send(handler, status, content_type, text, headers=()):
    data = text.encode() if isinstance(text, str) else text
    handler.send_response(status)
    handler.send_header("Content-Type", content_type)
    handler.send_header("Content-Length", str(len(data)))
    for name, value in headers:
        handler.send_header(name, value)
    handler.end_headers()
    handler.wfile.write(data)


class Bank(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        url = urlsplit(self.path)
        q = parse_qs(url.query, keep_blank_values=True)
        with LOCK:
            if url.path == "/PNB/CNT":
                return send(self, 200, "text/plain", cnt(q, "pnb-proxy" in self.headers.get("Via", "")))
            account = first(q, "account")
            if url.path == "/PNB/SMS":
                return send(self, 200 if account in SMS else 404, "text/plain", SMS.get(account, ""))
            if url.path == "/PNB/State":
                return send(self, 200 if account in ACCOUNTS else 404, "application/json", json.dumps(ACCOUNTS.get(account)))
            pages = {"/PNB/View": lambda: view(q), "/PNB/Hold": lambda: hold_or_release(q, True),
                     "/PNB/Release": lambda: hold_or_release(q, False)}
            if url.path not in pages:
                return send(self, 404, "text/plain", "not found")
            body = pages[url.path]()
        back = self.headers.get("Referer")
        link = "<p><a href='%s'>Back to the trading site</a></p>" % html.escape(back) if back else ""
        send(self, 200, "text/html; charset=utf-8",
             "<html><head><title>Punjab National Bank DP</title></head><body><h1>Punjab National Bank DP</h1>%s%s</body></html>" % (body, link))


OPENER = urllib.request.build_opener(urllib.request.ProxyHandler({}))


class Proxy(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        if self.headers.get("Proxy-Authorization") != PROXY_AUTH:
            return send(self, 407, "text/plain", "Proxy authentication required", [("Proxy-Authenticate", 'Basic realm="PNB proxy"')])
        if not self.path.startswith("http://"):
            return send(self, 400, "text/plain", "absolute URI expected")
        try:
            with OPENER.open(urllib.request.Request(self.path, headers={"Via": "1.1 pnb-proxy"}), timeout=30) as r:
                status, content_type, body = r.status, r.headers.get("Content-Type", "text/plain"), r.read()
        except urllib.error.HTTPError as e:
            status, content_type, body = e.code, e.headers.get("Content-Type", "text/plain"), e.read()
        except OSError as e:
            status, content_type, body = 502, "text/plain", str(e)
        send(self, status, content_type, body)


if __name__ == "__main__":
    servers = [ThreadingHTTPServer(("127.0.0.1", 8094 + OFFSET), Bank), ThreadingHTTPServer(("127.0.0.1", 8098 + OFFSET), Proxy)]
    for server in servers:
        threading.Thread(target=server.serve_forever, daemon=True).start()
    print("PNB stand-in listening on 127.0.0.1:%d, its proxy on 127.0.0.1:%d" % (8094 + OFFSET, 8098 + OFFSET), flush=True)
    threading.Event().wait()
