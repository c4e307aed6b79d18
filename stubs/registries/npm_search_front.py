# Stands in for the npm registry's search API (registry.npmjs.org's /-/v1/search) in front of Verdaccio 6.8.0, which serves
# everything else (packuments, tarballs): Verdaccio's own search matches every word of "text" as a literal substring, so it
# finds nothing for npm's "not:unstable" qualifier that NpmConnector always sends, and its result objects carry no
# package.version. This front answers the search from Verdaccio's search over the remaining words: it drops the packages that
# Verdaccio flags unstable (no version >= 1.0.0), sets package.version from the "latest" tag, and applies from/size; every
# other GET is passed on to Verdaccio unchanged.
# Usage: python3 npm_search_front.py <port> <Verdaccio URL>
import json, sys, urllib.error, urllib.parse, urllib.request
from http.server import ThreadingHTTPServer
from fixed_host_proxy import ReplyHandler

UPSTREAM = sys.argv[2].rstrip("/")


class Handler(ReplyHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        if url.path == "/-/v1/search":
            return self.search(urllib.parse.parse_qs(url.query))
        try:
            with urllib.request.urlopen(UPSTREAM + self.path) as r:
                self.reply(r.status, r.read(), r.headers.get("Content-Type", "application/octet-stream"))
        except urllib.error.HTTPError as e:
            self.reply(e.code, e.read(), e.headers.get("Content-Type", "application/octet-stream"))

    def search(self, query):
        text = " ".join(w for w in (query.get("text") or [""])[0].split() if w != "not:unstable")
        with urllib.request.urlopen(UPSTREAM + "/-/v1/search?" + urllib.parse.urlencode({"text": text, "size": 250})) as r:
            found = json.load(r)
        objects = [o for o in found["objects"] if not (o.get("flags") or {}).get("unstable")]
        for o in objects:
            o["package"]["version"] = o["package"].get("dist-tags", {}).get("latest")
        start = int((query.get("from") or ["0"])[0])
        size = int((query.get("size") or ["20"])[0])
        page = objects[start:start + size]
        self.reply(200, {"objects": page})


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
