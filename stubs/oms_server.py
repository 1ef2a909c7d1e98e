# Stand-in for the order-management server (the user's OMIP): keeps per client (user id) and ISIN the
# quantity allocated as DP collateral, adds to it on an allocation (positive quantity) and takes from it on
# a deallocation (negative quantity), answering -227 when a deallocation exceeds what is allocated; records
# the collateral value released per client and segment. Starting state: stubs/data/oms_allocations.json,
# where "INE*" is the starting allocation of any other ISIN beginning with INE.
#   POST /DPAllocDealloc     form: UserId, ISIN, Quantity, TransactionRef, ...  -> "0" or "-227"
#   POST /DPReleaseResponse  form: UserId, SegmentId, CollateralValue, TransactionRef, ...  -> "0"
#   GET  /State?UserId=U     -> JSON {"allocations": {isin: qty}, "releasedCollateral": {segment: value}}
import json, os, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

PORT = 8096 + int(os.environ.get("DP_PORT_OFFSET", "0"))
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "data", "oms_allocations.json")) as f:
    SEED = json.load(f)
allocations = {user: {k: v for k, v in isins.items() if not k.endswith("*")} for user, isins in SEED.items()}
released = {}
lock = threading.Lock()


def allocated(user, isin):
    mine = allocations.setdefault(user, {})
    if isin not in mine:
        prefixes = [k for k in SEED.get(user, {}) if k.endswith("*") and isin.startswith(k[:-1])]
        mine[isin] = SEED[user][prefixes[0]] if prefixes else 0
    return mine[isin]


class Handler(BaseHTTPRequestHandler):
    def answer(self, text, ctype="text/plain"):
        body = text.encode()
        self.send_response(200)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        length = int(self.headers.get("Content-Length", "0"))
        form = {k: v[0] for k, v in parse_qs(self.rfile.read(length).decode(), keep_blank_values=True).items()}
        user = form.get("UserId", "")
        path = urlparse(self.path).path
        with lock:
            if path == "/DPAllocDealloc":
                isin, qty = form.get("ISIN", ""), int(form.get("Quantity", "0"))
                current = allocated(user, isin)
                if current + qty < 0:
                    return self.answer("-227")
                allocations[user][isin] = current + qty
                return self.answer("0")
            if path == "/DPReleaseResponse":
                segments = released.setdefault(user, {})
                segment = form.get("SegmentId", "0")
                segments[segment] = round(segments.get(segment, 0) + float(form.get("CollateralValue", "0")), 2)
                return self.answer("0")
        self.send_error(404)

    def do_GET(self):
        url = urlparse(self.path)
        if url.path != "/State":
            return self.send_error(404)
        user = parse_qs(url.query).get("UserId", [""])[0]
        with lock:
            state = {"allocations": allocations.get(user, {}), "releasedCollateral": released.get(user, {})}
            self.answer(json.dumps(state), "application/json")

    def log_message(self, fmt, *args):
        print("%s %s" % (self.address_string(), fmt % args), flush=True)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    print("order-management stand-in listening on 127.0.0.1:%d" % PORT, flush=True)
    server.serve_forever()
