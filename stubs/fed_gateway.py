# Stand-in for Federal Bank's (FED) DP gateway: POST /FED?sRequestParm=<fixed-width message> takes a holdings
# request (BITB106A) or a hold of one ISIN (BITB203A) and answers FED's fixed-width reply (BITB206A holdings,
# BITB204A hold result). Its state, the free and blocked quantity per account (DP id + client id) and ISIN,
# comes from data/fed_holdings.json; a hold moves free shares to blocked. An unknown account or a hold beyond
# the free balance gets FED's error code and text. GET /FED/State?ClientKey=... shows an account as JSON (tests).
import json
import os
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PORT = 8092 + int(os.environ.get("DP_PORT_OFFSET", "0"))
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "data", "fed_holdings.json")) as f:
    DATA = json.load(f)
ACCOUNTS = DATA["accounts"]
LOCK = threading.Lock()

# Request layout: the common part, then the holdings or the hold fields (widths in characters).
COMMON = [("type", 8), ("smid", 16), ("time", 14), ("broker", 10), ("user", 16), ("dpid", 8), ("client", 16), ("name", 40)]
BODY = {"BITB106A": [("baltype", 2)],
        "BITB203A": [("isin", 12), ("qty", 15), ("action", 20), ("actiontype", 1), ("date", 8), ("process", 9)]}
REPLY_TYPE = {"BITB106A": "BITB206A", "BITB203A": "BITB204A"}


def fields(message, layout, at=0):
    values = {}
    for name, width in layout:
        values[name] = message[at:at + width].strip()
        at += width
    return values, at


def fixed(value, width):
    return str(value)[:width].ljust(width)


def number(value, width):
    return str(value).rjust(width, "0")


def answer(request, error, records, isin=None):
    """The reply: type, message id, code, text, DP id, client id, [ISIN of a hold], record count, records."""
    code, text = error or ("0000", "SUCCESS")
    reply = (fixed(REPLY_TYPE[request["type"]], 8) + fixed(request["smid"], 16) + fixed(code, 4) + fixed(text, 60)
             + fixed(request["dpid"], 8) + fixed(request["client"], 16))
    if isin is not None:
        reply += fixed(isin, 12)
    reply += number(len(records), 4)
    for isin_, h in records:
        reply += fixed(isin_, 12) + fixed(h["name"], 40) + number(h["free"], 15) + number(h["blocked"], 15)
    return reply


def handle(message):
    request, at = fields(message, COMMON)
    if request["type"] not in BODY:
        return None
    body, _ = fields(message, BODY[request["type"]], at)
    request.update(body)
    account = ACCOUNTS.get(request["dpid"] + request["client"])
    if request["type"] == "BITB106A":
        if account is None:
            return answer(request, DATA["error"], [])
        return answer(request, None, sorted(account.items()))
    isin, qty = request["isin"], int(request["qty"] or "0")
    if account is None:
        return answer(request, DATA["error"], [], isin)
    holding = account.get(isin)
    if holding is None or qty <= 0 or qty > holding["free"]:
        return answer(request, DATA["short"], [], isin)
    holding["free"] -= qty
    holding["blocked"] += qty
    return answer(request, None, [(isin, holding)], isin)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        self.dispatch()

    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length", "0") or "0"))
        self.dispatch()

    def dispatch(self):
        url = urlsplit(self.path)
        params = parse_qs(url.query, keep_blank_values=True)
        with LOCK:
            if url.path == "/FED/State":
                account = ACCOUNTS.get(params.get("ClientKey", [""])[0])
                return self.send(200 if account is not None else 404, "application/json", json.dumps(account))
            if url.path != "/FED" or "sRequestParm" not in params:
                return self.send(404, "text/plain", "unknown request")
            reply = handle(params["sRequestParm"][0])
        if reply is None:
            return self.send(400, "text/plain", "unknown message type")
        self.send(200, "text/plain", reply)

    def send(self, status, content_type, text):
        data = text.encode("ascii", "replace")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    print("FED gateway stand-in listening on 127.0.0.1:%d" % PORT, flush=True)
    server.serve_forever()
