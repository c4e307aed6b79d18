# Stand-in for another AlreFen server's API as AlreFenImportService (src/FeedImporters/AlreFen) calls it: GET health,
# api/management/feeds/list, api/packages/{feed}/latest, api/packages/{feed}/versions, api/packages/{feed}/download.
# Every answer is computed from the package files under ROOT: each subfolder is a feed, its type read from its files'
# extensions (.upack Universal, .nupkg NuGet, .tgz npm), each package's group, name and version read from the file itself
# (upack.json, the .nuspec, package/package.json). Requests without the X-ApiKey given here are refused with 401.
# Usage: /usr/bin/python3 alrefen_api.py PORT ROOT [--api-key KEY] [--release NUMBER]
import json, os, sys, tarfile, zipfile, urllib.parse
from http.server import ThreadingHTTPServer
from fixed_host_proxy import ReplyHandler, nuspec_metadata

port, root = int(sys.argv[1]), sys.argv[2]
opts = dict(zip(sys.argv[3::2], sys.argv[4::2]))
api_key, release = opts.get("--api-key"), opts.get("--release", "2024.1")
types = {".upack": "Universal", ".nupkg": "NuGet", ".tgz": "npm"}


def read_package(path):
    """(purl type, group, name, version) read from the package file."""
    ext = os.path.splitext(path)[1]
    if ext == ".upack":
        with zipfile.ZipFile(path) as z:
            m = json.loads(z.read("upack.json"))
        return "upack", m.get("group") or None, m["name"], m["version"]
    if ext == ".nupkg":
        meta = nuspec_metadata(path)
        return "nuget", None, meta["id"], meta["version"]
    with tarfile.open(path) as t:
        m = json.load(t.extractfile("package/package.json"))
    group, _, name = m["name"].rpartition("/")
    return "npm", group or None, name, m["version"]


def packages(feed):
    folder = os.path.join(root, feed)
    for f in sorted(os.listdir(folder)):
        if os.path.splitext(f)[1] in types:
            yield os.path.join(folder, f), read_package(os.path.join(folder, f))


def purl(t, group, name, version):
    q = urllib.parse.quote
    return f"pkg:{t}/" + (q(group) + "/" if group else "") + q(name) + "@" + q(version)


def parse_purl(s):
    """(type, group, name, version) of pkg:type[/group]/name@version[?qualifiers], lower-cased for comparing."""
    s = s.split("?")[0][len("pkg:"):]
    path, _, version = s.rpartition("@")
    parts = [urllib.parse.unquote(p) for p in path.split("/")]
    return tuple(x.lower() for x in (parts[0], "/".join(parts[1:-1]), parts[-1], urllib.parse.unquote(version)))


class Handler(ReplyHandler):
    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        path, query = url.path.strip("/").split("/"), urllib.parse.parse_qs(url.query, keep_blank_values=True)
        if path == ["health"]:
            return self.reply(200, {"releaseNumber": release})
        if api_key is not None and self.headers.get("X-ApiKey") != api_key:
            return self.reply(401, {"error": "An API key with permission to view feeds is required."})
        if path == ["api", "management", "feeds", "list"]:
            feeds = []
            for name in sorted(os.listdir(root)):
                exts = {os.path.splitext(f)[1] for f in os.listdir(os.path.join(root, name))} & types.keys()
                if exts:
                    feeds.append({"name": name, "feedType": types[exts.pop()]})
            return self.reply(200, feeds)
        if len(path) == 4 and path[:2] == ["api", "packages"] and os.path.isdir(os.path.join(root, path[2])):
            feed, call = path[2], path[3]
            if call == "latest":
                names = sorted({(g or "", n) for _, (t, g, n, v) in packages(feed)})
                return self.reply(200, [{"name": n, "group": g or None} for g, n in names])
            if call == "versions":
                group, name = query.get("group", [""])[0], query.get("name", [""])[0]
                return self.reply(200, [{"purl": purl(*p)} for _, p in packages(feed)
                                        if (p[1] or "") == group and p[2].lower() == name.lower()])
            if call == "download":
                wanted = parse_purl(query.get("purl", ["pkg:"])[0])
                for f, (t, g, n, v) in packages(feed):
                    if (t, (g or "").lower(), n.lower(), v.lower()) == wanted:
                        return self.send_file(f)
        return self.reply(404, {"error": "not found"})

    def log_message(self, *args):
        pass


ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
