# Stand-in for the DPIF XML gateways of the DP banks SIB, CBI, OBC, HDFC, ANDHRA, UBI, BOB, AXISNSDL,
# AXISCDSL, SHCIL and BOM: /<BANKID>/<action> takes sRequestParm (query string or form body) holding a
# <DPIFTXN> request and answers in the reply shape the page reads for that bank. Its state, the holdings
# (free and blocked quantity per account and ISIN) of each bank, comes from data/dpif_holdings.json;
# AddHolding (HARQ) blocks free shares, ReleaseHolding (HRRQ) frees blocked ones.
# GET /<BANKID>/State?ClientKey=... shows an account's holdings as JSON (for tests).
import json
import os
import threading
import xml.etree.ElementTree as ET
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import escape

PORT = 8091 + int(os.environ.get("DP_PORT_OFFSET", "0"))
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "data", "dpif_holdings.json")) as f:
    BANKS = json.load(f)  # bank -> {"error": [code, text], "accounts": {client key -> {isin -> {name, free, blocked}}}}
LOCK = threading.Lock()

# Reply shapes (CheckHoldingViewResponse): HDFC keeps HDRP's RESPCD/RESPDESC in TXNDTL1, the others in TXNDTL;
# SIB counts its records in TXNHDR, SHCIL in TXNDTL and succeeds with "00000"; OBC and HDFC answer plain
# XML, the others wrap it in an escaped <string> element.
DETAIL = {"HDFC": "TXNDTL1"}
RECCNT_IN = {"SIB": "TXNHDR", "SHCIL": "DETAIL"}
UNWRAPPED = {"OBC", "HDFC"}


def add(parent, tag, text=None):
    element = ET.SubElement(parent, tag)
    if text is not None:
        element.text = str(text)
    return element


def reply(bank, request, msg_type, records, error=None):
    """A DPIFTXN reply echoing the request's reference and client key, with RESPCD/RESPDESC and records."""
    root = ET.Element("DPIFTXN")
    header = add(root, "TXNHDR")
    add(header, "MSGVER", request.findtext("TXNHDR/MSGVER", ""))
    add(header, "MSGTP", msg_type)
    add(header, "TXNREFNO", request.findtext("TXNHDR/TXNREFNO", ""))
    add(header, "DTTM", datetime.now().strftime("%Y%m%d%H:%M:%S"))
    detail = add(root, DETAIL.get(bank, "TXNDTL") if msg_type == "HDRP" else "TXNDTL")
    code, text = error or ("00000" if bank == "SHCIL" else "0000", "SUCCESS")
    add(detail, "RESPCD", code)
    add(detail, "RESPDESC", text)
    add(detail, "CLNTKEY", request.findtext("TXNDTL/CLNTKEY", ""))
    if bank in RECCNT_IN:
        add(header if RECCNT_IN[bank] == "TXNHDR" else detail, "RECCNT", len(records))
    for record in records:
        detail.append(record)
    return ET.tostring(root, encoding="unicode")


def holding_details(bank, request):
    """HDRQ -> HDRP: one HLDREC (ISIN, scrip, free, blocked, available) per holding of the account."""
    account = BANKS[bank]["accounts"].get(request.findtext("TXNDTL/CLNTKEY", ""))
    if request.findtext("TXNHDR/MSGTP") != "HDRQ" or account is None:
        return reply(bank, request, "HDRP", [], BANKS[bank]["error"])
    records = []
    for isin, h in account.items():
        record = ET.Element("HLDREC")
        for tag, value in (("ISIN", isin), ("SCRIPNM", h["name"]), ("FREEQTY", h["free"]),
                           ("BLKQTY", h["blocked"]), ("AVLQTY", h["free"] + h["blocked"])):
            add(record, tag, value)
        records.append(record)
    return reply(bank, request, "HDRP", records)


SCRIP_ERRORS = {"ISIN": ("HR04", "ISIN is not held in the demat account"),
                "HARQ": ("HR05", "Quantity to hold exceeds the free balance"),
                "HRRQ": ("HR06", "Quantity to release exceeds the blocked balance")}


def hold_release(bank, request):
    """HARQ -> HARP blocks free shares, HRRQ -> HRRP frees blocked ones, scrip by scrip (HARQDTL/HRRQDTL).
    Each scrip's result goes into the one HARPDTL/HRRPDTL as SRNO, ISIN, QTY, RESPCD and RESPDESC
    ("Success" or "Failure"), a failure followed by REASON, the bank's text; an unknown account gets the
    bank's error for the whole request."""
    msg_type = request.findtext("TXNHDR/MSGTP")
    hold = msg_type == "HARQ"
    answer = "HARP" if hold else "HRRP"
    results = ET.Element(answer + "DTL")
    account = BANKS[bank]["accounts"].get(request.findtext("TXNDTL/CLNTKEY", ""))
    if msg_type not in ("HARQ", "HRRQ") or account is None:
        return reply(bank, request, answer, [results], BANKS[bank]["error"])
    for scrip in request.iter(msg_type + "DTL"):
        isin, qty = scrip.findtext("ISIN", ""), int(scrip.findtext("QTY", "0"))
        h = account.get(isin)
        error = SCRIP_ERRORS["ISIN"] if h is None else None
        if h is not None and not 0 < qty <= h["free" if hold else "blocked"]:
            error = SCRIP_ERRORS[msg_type]
        if error is None:
            moved = qty if hold else -qty
            h["free"] -= moved
            h["blocked"] += moved
        for tag, value in (("SRNO", scrip.findtext("SRNO", "")), ("ISIN", isin), ("QTY", qty),
                           ("RESPCD", error[0] if error else "00000" if bank == "SHCIL" else "0000"),
                           ("RESPDESC", "Failure" if error else "Success")):
            add(results, tag, value)
        if error:
            add(results, "REASON", error[1])
    return reply(bank, request, answer, [results])


ACTIONS = {"HoldingDetails": holding_details, "AddHolding": hold_release, "ReleaseHolding": hold_release}


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        self.handle_request(parse_qs(urlsplit(self.path).query))

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", "0"))).decode("ascii")
        self.handle_request(parse_qs(body))

    def handle_request(self, params):
        parts = urlsplit(self.path).path.strip("/").split("/")
        bank, action = (parts + ["", ""])[:2]
        if bank not in BANKS:
            return self.send(404, "text/plain", "unknown bank " + bank)
        if action == "State":
            account = BANKS[bank]["accounts"].get(params.get("ClientKey", [""])[0])
            with LOCK:
                body = json.dumps(account)
            return self.send(200 if account is not None else 404, "application/json", body)
        if action not in ACTIONS:
            return self.send(404, "text/plain", "unknown action " + action)
        try:
            request = ET.fromstring(params["sRequestParm"][0])
        except (KeyError, ET.ParseError) as e:
            return self.send(400, "text/plain", "bad sRequestParm: %s" % e)
        with LOCK:
            xml = ACTIONS[action](bank, request)
        if bank not in UNWRAPPED:
            xml = '<?xml version="1.0" encoding="utf-8"?>\n<string xmlns="http://tempuri.org/">%s</string>' % escape(xml)
        self.send(200, "text/xml", xml)

    def send(self, status, content_type, text):
        data = text.encode("ascii", "replace")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    print("DPIF gateway stand-in listening on 127.0.0.1:%d" % PORT, flush=True)
    server.serve_forever()
