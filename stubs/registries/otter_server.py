# Stands in for an Otter server's Package/Container Usage API (GET /api/package-container-usage with header X-ApiKey),
# called by src/Extensions/PackageContainerScanners/OtterScanner.cs. The answer is computed from the data files in the
# folder given: one <server>.json per server that Otter inventories ({"packages": [{"type", "name", "version"}],
# "containers": [{"name", "imageId", "state", "created"}]}), grouped per server into "packages-<type>" arrays and
# "containers"; the file "api-key" there holds the key that the request must carry.
# Usage: /usr/bin/python3 otter_server.py <port> <folder>
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

folder = sys.argv[2]


class Handler(BaseHTTPRequestHandler):
    def send_text(self, status, text):
        body = text.encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        if self.path.split("?")[0] != "/api/package-container-usage":
            return self.send_text(404, "Not found.")
        with open(os.path.join(folder, "api-key"), encoding="utf-8") as f:
            if self.headers.get("X-ApiKey") != f.read().strip():
                return self.send_text(403, "The API key is not valid for the Package/Container Usage API.")
        usage = {}
        for name in sorted(os.listdir(folder)):
            if not name.endswith(".json"):
                continue
            with open(os.path.join(folder, name), encoding="utf-8") as f:
                inventory = json.load(f)
            server = usage.setdefault(name[:-len(".json")], {})
            for p in inventory.get("packages", []):
                server.setdefault("packages-" + p["type"], []).append({"name": p["name"], "version": p["version"]})
            if inventory.get("containers"):
                server["containers"] = inventory["containers"]
        body = json.dumps(usage).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
