# Stands in for an Otter server's Package/Container Usage API (GET /api/package-container-usage with header X-ApiKey),
# called by src/Extensions/PackageContainerScanners/OtterScanner.cs. The answer is computed from the data files in the
# folder given: one <server>.json per server that Otter inventories ({"packages": [{"type", "name", "version"}],
# "containers": [{"name", "imageId", "state", "created"}]}), grouped per server into "packages-<type>" arrays and
# "containers"; the file "api-key" there holds the key that the request must carry.
# Usage: /usr/bin/python3 otter_server.py <port> <folder>
import json
import os
import sys
from http.server import ThreadingHTTPServer
from fixed_host_proxy import ReplyHandler

folder = sys.argv[2]


class Handler(ReplyHandler):
    def do_GET(self):
        if self.path.split("?")[0] != "/api/package-container-usage":
            return self.reply(404, b"Not found.", "text/plain")
        with open(os.path.join(folder, "api-key"), encoding="utf-8") as f:
            if self.headers.get("X-ApiKey") != f.read().strip():
                return self.reply(403, b"The API key is not valid for the Package/Container Usage API.", "text/plain")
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
        self.reply(200, usage)


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
