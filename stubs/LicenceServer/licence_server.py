#!/usr/bin/env python3
# Stand-in for the vendor's activation service: it always refuses.
# The app (EvbeDex.Licensing) posts forms to <ActivationUrl>/<method>; this answers each on 127.0.0.1
# (port from argv[1], default 8089): Activate is refused, GetLicenseInformation finds no key,
# SendTicketData is not taken. Nothing is ever activated and no key is made.
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Refuse(BaseHTTPRequestHandler):
    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        method = self.path.rstrip("/").rsplit("/", 1)[-1]
        if method == "Activate":
            self.reply(200, "<ActivationResponse><Result>The licence key was not recognised by the activation service.</Result><ActivationString></ActivationString></ActivationResponse>")
        elif method == "GetLicenseInformation":
            self.reply(200, "<LicenseInformation><Exists>false</Exists></LicenseInformation>")
        else:
            self.reply(403, "<Response><Result>Refused.</Result></Response>")

    do_GET = do_POST

    def reply(self, code, xml):
        body = ('<?xml version="1.0" encoding="utf-8"?>' + xml).encode("utf-8")
        self.send_response(code)
        self.send_header("Content-Type", "text/xml; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, fmt, *args):
        sys.stderr.write("licence stand-in: %s %s\n" % (self.path, fmt % args))


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8089), Refuse).serve_forever()
