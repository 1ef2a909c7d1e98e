#!/usr/bin/env python3
# Stand-in for the DP vendor service (PGDP_NODE_SERVICE_URL) that serves the vendor-linked DP banks:
# POST /dpHoldingView, /dpHold, /dpRelease with a JSON body (UserId, GroupId, BankId, TenantId, DPId,
# BeneficiaryAccountNumber, TraceNo, and HoldRequest / ReleaseRequest = [{ISIN, Scripcode: scrip
# name, quantity}]). Answers {status, message, data}: data holds the account's holdings
# after the request. Holdings per account ("DPId#account") come from data/dpvendor.json.
import json, os, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

PORT = 8095 + int(os.environ.get("DP_PORT_OFFSET", "0"))
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "data", "dpvendor.json")) as f:
    HOLDINGS = json.load(f)
LOCK = threading.Lock()


def rows(account):
    """The account's holdings with the derived free quantity and stock value."""
    out = []
    for h in account:
        row = dict(h)
        row["nFreeDPBalanceQty"] = h["nAvailDPBalanceQty"] - h["nBlockedQty"]
        row["nStockValue"] = round(h["nAvailDPBalanceQty"] * h["nLTP"], 2)
        out.append(row)
    return out


def change(account, scrips, hold):
    """Blocks (hold) or frees the requested quantities, all or none; returns an error text or None."""
    if not scrips:
        return "No scrip in the request"
    moves = []
    for s in scrips:
        h = next((h for h in account if h["sISINNo"] == str(s.get("ISIN", ""))), None)
        if h is None:
            return "Scrip %s not held in this account" % s.get("ISIN")
        try:
            qty = int(str(s.get("quantity", "")).strip())
        except ValueError:
            return "Invalid quantity for %s" % h["sISINNo"]
        limit = h["nAvailDPBalanceQty"] - h["nBlockedQty"] if hold else h["nBlockedQty"]
        if qty <= 0 or qty > limit:
            return "Quantity %d for %s exceeds the %s quantity %d" % (qty, h["sISINNo"], "free" if hold else "blocked", limit)
        moves.append((h, qty if hold else -qty))
    for h, qty in moves:
        h["nBlockedQty"] += qty
    return None


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        route = self.path.split("?")[0].rstrip("/").rsplit("/", 1)[-1]
        if route not in ("dpHoldingView", "dpHold", "dpRelease"):
            self.send_error(404)
            return
        try:
            body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        except ValueError:
            return self.answer({"status": "FAILURE", "message": "Malformed JSON", "data": []})
        key = "%s#%s" % (body.get("DPId", ""), body.get("BeneficiaryAccountNumber", ""))
        with LOCK:
            account = HOLDINGS.get(key)
            if account is None:
                error = "Beneficiary account %s not linked to the vendor" % key
            elif route == "dpHoldingView":
                error = None
            else:
                hold = route == "dpHold"
                error = change(account, body.get("HoldRequest" if hold else "ReleaseRequest") or [], hold)
            if error:
                reply = {"status": "FAILURE", "message": error, "data": []}
            else:
                reply = {"status": "SUCCESS", "message": route + " done", "data": rows(account)}
        self.answer(reply)

    def answer(self, reply):
        data = json.dumps(reply).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, fmt, *args):
        print("dpvendor: " + fmt % args, flush=True)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    print("dpvendor listening on %d" % PORT, flush=True)
    server.serve_forever()
