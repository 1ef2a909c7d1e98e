# Stand-in for ING Vysya's DP web service (OSTDEBOSWSIService), a SOAP 1.1 endpoint at POST /ING behind Basic
# authentication: InquireAccountBalance (acctBalReq, a DPIF AERQ), AddHold (addHoldReq, HARQ) and ReleaseHold
# (releaseHoldReq, HRRQ), each answering its DPIF reply (AERP, HARP, HRRP) as the text of <return>. Its state, the
# free and blocked quantity per account (client key) and ISIN, comes from data/ing_holdings.json; a hold moves free
# shares to blocked and a release moves them back. An unknown account gets ErrorData/Description, an account with
# no balances, a hold beyond the free or a release beyond the blocked quantity ING's code and text.
# GET /ING/State?ClientKey=... shows an account as JSON (tests).
import base64
import json
import os
import threading
import xml.etree.ElementTree as ET
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import escape

PORT = 8093 + int(os.environ.get("DP_PORT_OFFSET", "0"))
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "data", "ing_holdings.json")) as f:
    DATA = json.load(f)
ACCOUNTS = DATA["accounts"]
LOGIN = "Basic " + base64.b64encode(":".join(DATA["login"]).encode()).decode()
LOCK = threading.Lock()
SOAP = "http://schemas.xmlsoap.org/soap/envelope/"
NS = "http://ostdebos.ws.ing.com/"
OPERATIONS = {"InquireAccountBalance": "acctBalReq", "AddHold": "addHoldReq", "ReleaseHold": "releaseHoldReq"}


def add(parent, tag, text=None):
    element = ET.SubElement(parent, tag)
    if text is not None:
        element.text = str(text)
    return element


def error_data(code, text):
    root = ET.Element("ErrorData")
    add(root, "ErrorCode", code)
    add(root, "Description", text)
    return root


def reply(request, msg_type, detail_tag, error=None):
    """A DPIF reply echoing the request's version and reference, with RESPCD/RESPDESC in detail_tag."""
    root = ET.Element("DPIFTXN")
    header = add(root, "TXNHDR")
    add(header, "MSGVER", request.findtext("TXNHDR/MSGVER", ""))
    add(header, "MSGTP", msg_type)
    add(header, "TXNREFNO", request.findtext("TXNHDR/TXNREFNO", ""))
    add(header, "DTTM", datetime.now().strftime("%Y%m%d%H:%M:%S"))
    detail = add(root, detail_tag)
    code, text = error or ("0000", "SUCCESS")
    add(detail, "RESPCD", code)
    add(detail, "RESPDESC", text)
    add(detail, "CLNTKEY", request.findtext("TXNDTL/CLNTKEY", ""))
    return root, detail


def balances(request, account):
    """AERQ -> AERP: TXNDTL1 with the code and record count, one TXNDTL2 per ISIN held."""
    if not account:
        return reply(request, "AERP", "TXNDTL1", DATA["empty"])[0]
    root, detail = reply(request, "AERP", "TXNDTL1")
    add(detail, "RECCNT", len(account))
    for isin, h in sorted(account.items()):
        record = add(root, "TXNDTL2")
        for tag, value in (("ISIN", isin), ("SCRIPNM", h["name"]), ("FREEQTY", h["free"]),
                           ("BLKQTY", h["blocked"]), ("AVLQTY", h["free"] + h["blocked"])):
            add(record, tag, value)
    return root


def move(request, account, msg_type, source, target, error):
    """HARQ/HRRQ -> HARP/HRRP: moves QTY of the ISIN from source to target when there are enough shares."""
    isin, qty = request.findtext("TXNDTL/ISIN", ""), int(request.findtext("TXNDTL/QTY", "0") or "0")
    holding = account.get(isin)
    if holding is None or qty <= 0 or qty > holding[source]:
        root, detail = reply(request, msg_type, "TXNDTL", error)
    else:
        holding[source] -= qty
        holding[target] += qty
        root, detail = reply(request, msg_type, "TXNDTL")
    add(detail, "ISIN", isin)
    add(detail, "QTY", qty)
    return root


def answer(operation, text):
    request = ET.fromstring(text)
    account = ACCOUNTS.get(request.findtext("TXNDTL/CLNTKEY", ""))
    if account is None:
        return error_data(*DATA["unknown"])
    if operation == "InquireAccountBalance":
        return balances(request, account)
    if operation == "AddHold":
        return move(request, account, "HARP", "free", "blocked", DATA["short"])
    return move(request, account, "HRRP", "blocked", "free", DATA["overRelease"])


def envelope(body):
    return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s"><soap:Body>%s</soap:Body>'
            '</soap:Envelope>' % (SOAP, body))


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != "/ING/State":
            return self.send(404, "text/plain", "unknown request")
        with LOCK:
            account = ACCOUNTS.get(parse_qs(url.query).get("ClientKey", [""])[0])
            body = json.dumps(account)
        self.send(200 if account is not None else 404, "application/json", body)

    def do_POST(self):
        data = self.rfile.read(int(self.headers.get("Content-Length", "0") or "0"))
        if urlsplit(self.path).path != "/ING":
            return self.send(404, "text/plain", "unknown request")
        if self.headers.get("Authorization") != LOGIN:
            return self.send(401, "text/plain", "login required", {"WWW-Authenticate": 'Basic realm="OSTDEBOS"'})
        try:
            call = ET.fromstring(data).find("{%s}Body" % SOAP)[0]
            operation = call.tag.split("}")[-1]
            with LOCK:
                result = answer(operation, call.find(OPERATIONS[operation]).text)
        except (ET.ParseError, KeyError, IndexError, TypeError, AttributeError, ValueError) as e:
            fault = "<soap:Fault><faultcode>soap:Client</faultcode><faultstring>%s</faultstring></soap:Fault>" % escape(str(e))
            return self.send(500, "text/xml; charset=utf-8", envelope(fault))
        text = escape(ET.tostring(result, encoding="unicode"))
        self.send(200, "text/xml; charset=utf-8",
                  envelope('<ns:%sResponse xmlns:ns="%s"><return>%s</return></ns:%sResponse>' % (operation, NS, text, operation)))

    def send(self, status, content_type, text, headers=None):
        data = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        for name, value in (headers or {}).items():
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", PORT), Handler)
    print("ING DP service stand-in listening on 127.0.0.1:%d" % PORT, flush=True)
    server.serve_forever()
