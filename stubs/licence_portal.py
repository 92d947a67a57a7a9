#!/usr/bin/env python3
"""Stand-in for the Privovik licence portal, so the retail till's activation screen can be tried here.

It is not the portal: it creates no invoices and signs no licences. Every request, whatever its
action, is refused with a message that says so. It listens on 127.0.0.1 only.

    python3 stubs/licence_portal.py [port]      (default 8765, the till's LicencePortal setting)
"""
import json
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer

REFUSAL = ("The licence portal stand-in on this computer refused the '{}' request: "
           "it creates no invoices and issues no licences.")


class Portal(BaseHTTPRequestHandler):
    def do_POST(self):
        try:
            action = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0)))).get("action", "")
        except (ValueError, AttributeError):
            action = ""
        body = json.dumps({"error": REFUSAL.format(action)}).encode()
        self.send_response(403)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8765), Portal).serve_forever()
