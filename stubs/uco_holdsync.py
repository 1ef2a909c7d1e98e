# Stand-in for UCO Bank's DP hold-sync page (port 8099, GET /UCO/HoldSync), where RequestUCOHoldSync.aspx sends
# the browser with dpid, clientid, brokerid, userid, txnrefno, accountno and returnurl. It checks the client id
# and the broker, shows the account's holdings (free and blocked per ISIN, from data/uco_holdings.json) or UCO's
# error text, and links back to returnurl.
import html
import json
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PORT = 8099 + int(os.environ.get("DP_PORT_OFFSET", "0"))
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "data", "uco_holdings.json")) as f:
    DATA = json.load(f)


def hold_sync(q):
    account = DATA["accounts"].get(q.get("clientid", [""])[0])
    if account is None:
        return "<p id='error'>%s</p>" % DATA["errors"]["account"]
    if q.get("brokerid", [""])[0] not in DATA["brokers"]:
        return "<p id='error'>%s</p>" % DATA["errors"]["broker"]
    rows = "".join("<tr><td>%s</td><td>%s</td><td>%d</td><td>%d</td></tr>" % (isin, html.escape(h["name"]), h["free"], h["blocked"])
                   for isin, h in account.items())
    return ("<h2>Holdings of client %s</h2><table id='holdings' border='1'><tr><th>ISIN</th><th>Scrip</th><th>Free</th>"
            "<th>Blocked</th></tr>%s</table>" % (html.escape(q["clientid"][0]), rows))


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != "/UCO/HoldSync":
            return self.send(404, "not found")
        q = parse_qs(url.query, keep_blank_values=True)
        back = q.get("returnurl", [""])[0]
        link = "<p><a id='back' href='%s'>Back to the trading site</a></p>" % html.escape(back) if back else ""
        self.send(200, "<html><head><title>UCO Bank DP Hold Sync</title></head><body><h1>UCO Bank DP Hold Sync</h1>%s%s</body></html>"
                  % (hold_sync(q), link))

    def send(self, status, text):
        data = text.encode()
        self.send_response(status)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    print("UCO hold-sync stand-in listening on 127.0.0.1:%d" % PORT, flush=True)
    server.serve_forever()
