# Stand-in for the risk (RMS) server: GET /StockView?UserId=..&GroupId=.. answers the client's stock view
# as JSON rows in the numbered stock-view columns ("1" segment, "5002" ISIN, "31" scrip, "8" LTP, "5004"
# blocked sell quantity, "5030".."5013" demat/pool/receivable/today quantities, "5043" buy average): one
# row per segment and ISIN of the client's positions in data/risk_stockview.json, then a "COMBINED" row
# per ISIN summing the quantities (prices from its first segment). An unknown client gets 404.
import json
import os
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PORT = 8097 + int(os.environ.get("DP_PORT_OFFSET", "0"))
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "data", "risk_stockview.json")) as f:
    POSITIONS = json.load(f)  # "user|group" -> {isin -> {name, segments: {segment -> {column -> value}}}}
PRICES = ("8", "5043")


def stock_view(positions):
    rows = []
    for isin, p in positions.items():
        combined = {"1": "COMBINED", "5002": isin, "31": p["name"]}
        for segment, values in p["segments"].items():
            rows.append(dict({"1": segment, "5002": isin, "31": p["name"]}, **{k: str(v) for k, v in values.items()}))
            for column, value in values.items():
                if column in PRICES:
                    combined.setdefault(column, str(value))
                else:
                    combined[column] = str(int(combined.get(column, 0)) + value)
        rows.append(combined)
    return rows


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        query = parse_qs(url.query)
        client = query.get("UserId", [""])[0] + "|" + query.get("GroupId", [""])[0]
        if url.path.rstrip("/") != "/StockView":
            self.send(404, {"error": "unknown report " + url.path})
        elif client not in POSITIONS:
            self.send(404, {"error": "unknown client " + client})
        else:
            self.send(200, stock_view(POSITIONS[client]))

    def send(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    print("risk server stand-in listening on 127.0.0.1:%d" % PORT, flush=True)
    server.serve_forever()
