# Stand-in for a Sonatype Nexus Repository server's REST API as SonaImportService (src/FeedImporters/Sona) calls it:
# GET service/rest/v1/repositories, GET service/rest/v1/components?repository=R[&continuationToken=T] (pages of PAGE_SIZE
# components), GET service/rest/v1/repositories/apt/hosted/R and the assets' download URLs (repository/R/path).
# Every answer is computed from the files under ROOT: each subfolder is a hosted repository, its format read from its files'
# extensions; each file's component (group, name, version) is read from it: a Maven path group/artifact/version/file, a
# wheel's or sdist's or gem's or crate's file name, a .deb's control file (group = architecture). An apt repository's
# distribution is the folder name under its dists/. Requests without the given user and password (Basic) get 401.
# Usage: /usr/bin/python3 sona_api.py PORT ROOT --user NAME --password PASSWORD [--page-size N]
import base64, os, re, sys, urllib.parse
from http.server import ThreadingHTTPServer
from fixed_host_proxy import ReplyHandler, deb_control

port, root = int(sys.argv[1]), sys.argv[2]
opts = dict(zip(sys.argv[3::2], sys.argv[4::2]))
page_size = int(opts.get("--page-size", "2"))
formats = [(".deb", "apt"), (".pom", "maven2"), (".jar", "maven2"), (".whl", "pypi"), (".gem", "rubygems"), (".crate", "cargo"), (".nupkg", "nuget")]


def repos():
    return sorted(r for r in os.listdir(root) if os.path.isdir(os.path.join(root, r)))


def files_of(repo):
    base = os.path.join(root, repo)
    for d, _, fs in os.walk(base):
        for f in sorted(fs):
            rel = os.path.relpath(os.path.join(d, f), base).replace(os.sep, "/")
            if not rel.startswith("dists/"):
                yield rel, os.path.join(d, f)


def repo_format(repo):
    names = [p for p, _ in files_of(repo)]
    return next((t for ext, t in formats if any(n.endswith(ext) for n in names)), "raw")


def identity(fmt, path, full):
    """(group, name, version) of the component a file belongs to, or None."""
    name = path.rsplit("/", 1)[-1]
    if fmt == "maven2":
        parts = path.split("/")
        return (".".join(parts[:-3]), parts[-3], parts[-2]) if len(parts) >= 4 else None
    if fmt == "apt" and name.endswith(".deb"):
        c = deb_control(full)
        return c.get("Architecture"), c.get("Package"), c.get("Version")
    m = re.match(r"^(.+?)-(\d[^-]*?)(-.*)?\.(whl|tar\.gz|zip|gem|crate)$", name)
    return (None, m.group(1), m.group(2)) if m else None


def components(repo):
    fmt, found = repo_format(repo), {}
    for path, full in files_of(repo):
        ident = identity(fmt, path, full)
        if ident:
            found.setdefault(ident, []).append(path)
    result = []
    for (group, name, version), paths in sorted(found.items(), key=lambda kv: tuple(x or "" for x in kv[0])):
        cid = base64.b64encode(f"{repo}:{group}:{name}:{version}".encode()).decode()
        assets = [{"downloadUrl": f"http://127.0.0.1:{port}/repository/{repo}/{urllib.parse.quote(p)}", "path": p,
                   "id": base64.b64encode(f"{repo}:{p}".encode()).decode(), "repository": repo, "format": fmt} for p in paths]
        result.append({"id": cid, "repository": repo, "format": fmt, "group": group, "name": name, "version": version, "assets": assets})
    return result


class Handler(ReplyHandler):
    def do_GET(self):
        expected = "basic " + base64.b64encode(f"{opts['--user']}:{opts['--password']}".encode()).decode().lower()
        if self.headers.get("Authorization", "").lower() != expected:
            return self.reply(401, b"", "text/plain")
        url = urllib.parse.urlsplit(self.path)
        path = [p for p in url.path.split("/") if p]
        query = urllib.parse.parse_qs(url.query)
        if path == ["service", "rest", "v1", "repositories"]:
            return self.reply(200, [{"name": r, "format": repo_format(r), "type": "hosted", "url": f"http://127.0.0.1:{port}/repository/{r}"}
                                    for r in repos()])
        if path == ["service", "rest", "v1", "components"] and query.get("repository", [""])[0] in repos():
            everything = components(query["repository"][0])
            start = int(query.get("continuationToken", ["0"])[0], 16)
            page = everything[start:start + page_size]
            more = start + page_size < len(everything)
            return self.reply(200, {"items": page, "continuationToken": format(start + page_size, "x") if more else None})
        if path[:5] == ["service", "rest", "v1", "repositories", "apt"] and len(path) == 7 and path[6] in repos():
            return self.reply(200, {"name": path[6], "apt": {"distribution": sorted(os.listdir(os.path.join(root, path[6], "dists")))[0]}})
        if len(path) >= 3 and path[0] == "repository" and path[1] in repos():
            full = os.path.join(root, path[1], *[urllib.parse.unquote(p) for p in path[2:]])
            if os.path.isfile(full):
                return self.send_file(full)
        return self.reply(404, b"", "text/plain")

    def log_message(self, *args):
        pass


ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
