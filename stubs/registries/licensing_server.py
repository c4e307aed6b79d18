# Stands in for the licence-activation and key-request service (AlreFenConfig.ServiceUrls.LicenseActivation and
# LicenseRequest, called by src/Licensing/LicensingInformation.cs). It ALWAYS refuses: every activation and every key
# request gets 403 with the reason, so no activation code or key is ever issued.
# Usage: /usr/bin/python3 licensing_server.py <port>
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        form = parse_qs(self.rfile.read(length).decode("utf-8"), keep_blank_values=True)
        if self.path.rstrip("/").endswith("/activate"):
            reason = "Activation refused: the licence key %r is not known to this service" % form.get("licenseKey", [""])[0]
        elif self.path.rstrip("/").endswith("/request-keys"):
            reason = "Key request refused for %s (%s edition)" % (form.get("email", [""])[0], form.get("edition", [""])[0])
        else:
            return self.send_error(404)
        self.send_error(403, reason)


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
