# Stands in for the npm registry's search API (registry.npmjs.org's /-/v1/search) in front of Verdaccio 6.8.0, which serves
# everything else (packuments, tarballs): Verdaccio's own search matches every word of "text" as a literal substring, so it
# finds nothing for npm's "not:unstable" qualifier that NpmConnector always sends, and its result objects carry no
# package.version. This front answers the search from Verdaccio's search over the remaining words: it drops the packages that
# Verdaccio flags unstable (no version >= 1.0.0) when "not:unstable" is asked, sets package.version from the "latest" tag,
# and applies from/size; every other GET is passed on to Verdaccio unchanged.
# Usage: python3 npm_search_front.py <port> <Verdaccio URL>
import json, sys, urllib.error, urllib.parse, urllib.request
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

UPSTREAM = sys.argv[2].rstrip("/")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        if url.path == "/-/v1/search":
            return self.search(urllib.parse.parse_qs(url.query))
        try:
            with urllib.request.urlopen(UPSTREAM + self.path) as r:
                self.reply(r.status, r.headers.get("Content-Type"), r.read())
        except urllib.error.HTTPError as e:
            self.reply(e.code, e.headers.get("Content-Type"), e.read())

    def search(self, query):
        words = (query.get("text") or [""])[0].split()
        stable_only = "not:unstable" in words
        text = " ".join(w for w in words if w != "not:unstable")
        with urllib.request.urlopen(UPSTREAM + "/-/v1/search?" + urllib.parse.urlencode({"text": text, "size": 250})) as r:
            found = json.load(r)
        objects = [o for o in found["objects"] if not (stable_only and (o.get("flags") or {}).get("unstable"))]
        for o in objects:
            o["package"]["version"] = o["package"].get("dist-tags", {}).get("latest")
        start = int((query.get("from") or ["0"])[0])
        size = int((query.get("size") or ["20"])[0])
        page = objects[start:start + size]
        self.reply(200, "application/json", json.dumps({"objects": page, "total": len(objects), "time": found.get("time")}).encode())

    def reply(self, status, content_type, body):
        self.send_response(status)
        self.send_header("Content-Type", content_type or "application/octet-stream")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
