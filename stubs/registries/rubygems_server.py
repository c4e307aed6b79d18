# Stands in for a RubyGems registry (rubygems.org) on 127.0.0.1: serves the static tree that `gem generate_index` lays out
# from the .gem files in its folder (specs.4.8.gz, latest_specs.4.8.gz, prerelease_specs.4.8.gz, quick/Marshal.4.8/*.gemspec.rz,
# gems/*.gem) and answers the JSON API calls RubyGemsConnector sends, computed from those .gem files:
# api/v1/versions/<name>.json, api/v1/search.json?query=, api/v1/activity/just_updated.json.
# Usage: python3 rubygems_server.py <port> <folder>
import gzip, hashlib, os, re, sys, tarfile, urllib.parse
from datetime import datetime, timezone
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer
from fixed_host_proxy import ReplyHandler

ROOT = os.path.abspath(sys.argv[2])


def unquote(v):
    v = v.strip()
    if len(v) >= 2 and v[0] == v[-1] and v[0] in "'\"":
        v = v[1:-1]
    return v


def read_spec(path):
    """The fields the API reports, read from the gem's metadata.gz (the YAML gemspec)."""
    with tarfile.open(path) as tar:
        text = gzip.decompress(tar.extractfile("metadata.gz").read()).decode("utf-8")
    spec, key = {}, None
    for line in text.splitlines():
        m = re.match(r"^([a-z_]+):\s*(.*)$", line)
        if m:
            key, value = m.group(1), m.group(2)
            spec[key] = [] if value == "" or value.startswith("!ruby/object") else unquote(value)
        elif key == "version" and line.strip().startswith("version:"):
            spec["version"] = unquote(line.split(":", 1)[1])
        elif key and line.startswith("- ") and isinstance(spec.get(key), list):
            spec[key].append(unquote(line[2:]))
    with open(path, "rb") as f:
        sha = hashlib.sha256(f.read()).hexdigest()
    built = datetime.fromtimestamp(os.path.getmtime(path), timezone.utc).strftime("%Y-%m-%dT%H:%M:%S.000Z")
    platform = spec.get("platform") or "ruby"
    return {
        "name": spec.get("name"), "version": spec.get("version"), "platform": platform,
        "authors": ", ".join(spec.get("authors") or []), "licenses": spec.get("licenses") or [], "sha": sha,
        "created_at": built, "built_at": built, "_mtime": os.path.getmtime(path),
    }


def all_gems():
    folder = os.path.join(ROOT, "gems")
    names = sorted(os.listdir(folder)) if os.path.isdir(folder) else []
    return [read_spec(os.path.join(folder, n)) for n in names if n.endswith(".gem")]


def version_key(v):
    return [(0, int(p), "") if p.isdigit() else (-1, 0, p) for p in re.split(r"[.-]", v)]


def latest_per_name(gems):
    best = {}
    for g in gems:
        if g["name"] not in best or version_key(g["version"]) > version_key(best[g["name"]]["version"]):
            best[g["name"]] = g
    return list(best.values())


def public(g):
    return {k: v for k, v in g.items() if not k.startswith("_")}


class Handler(ReplyHandler, SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=ROOT, **kwargs)

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        query = urllib.parse.parse_qs(url.query)
        m = re.match(r"^/api/v1/versions/([^/]+)\.json$", url.path)
        if m:
            name = urllib.parse.unquote(m.group(1))
            found = [public(g) for g in all_gems() if g["name"] == name]
            found.sort(key=lambda g: version_key(g["version"]), reverse=True)
            return self.reply(200, found) if found else self.send_error(404, "This rubygem could not be found.")
        if url.path == "/api/v1/search.json":
            q = (query.get("query") or [""])[0].lower()
            return self.reply(200, [public(g) for g in latest_per_name(all_gems()) if q in g["name"].lower()])
        if url.path == "/api/v1/activity/just_updated.json":
            gems = sorted(latest_per_name(all_gems()), key=lambda g: g["_mtime"], reverse=True)
            return self.reply(200, [public(g) for g in gems[:50]])
        return super().do_GET()


ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
