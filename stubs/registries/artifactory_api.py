# Stand-in for a JFrog Artifactory server's REST API as ArtifactoryImportService (src/FeedImporters/Artifactory) calls
# it: GET artifactory/api/repositories, GET
# artifactory/api/storage/{repo}?list&deep=1, POST artifactory/api/search/aql (items.find by repo, name, path) and
# GET artifactory/{repo}/{path}. Every answer is computed from the files under ROOT: each subfolder is a local repository,
# its package type read from its files' extensions; a .deb's properties deb.name/version/architecture come from its control
# file, deb.distribution and deb.component from its path (ROOT/repo/pool/<distribution>/<component>/<file>.deb).
# Requests without the given user and password (Basic) are refused with 401.
# Usage: /usr/bin/python3 artifactory_api.py PORT ROOT --user NAME --password PASSWORD
import base64, os, re, sys, time, urllib.parse
from http.server import ThreadingHTTPServer
from fixed_host_proxy import ReplyHandler, deb_control

port, root = int(sys.argv[1]), sys.argv[2]
opts = dict(zip(sys.argv[3::2], sys.argv[4::2]))
layouts = [(".deb", "debian"), (".pom", "maven"), (".jar", "maven"), (".nupkg", "nuget"), (".whl", "pypi"), (".gem", "gems"),
           (".crate", "cargo"), (".zip", "composer"), (".tgz", "npm")]


def files_of(repo):
    base = os.path.join(root, repo)
    for d, _, fs in os.walk(base):
        for f in sorted(fs):
            full = os.path.join(d, f)
            yield "/" + os.path.relpath(full, base).replace(os.sep, "/"), full


def package_type(repo):
    names = [u for u, _ in files_of(repo)]
    return next((t for ext, t in layouts if any(n.endswith(ext) for n in names)), "generic")


def properties(full, path):
    """The deb.* properties of a .deb (the code asks only for those) at pool/<distribution>/<component>/."""
    control, parts = deb_control(full), path.split("/")
    return [{"key": "deb.name", "value": control["Package"]}, {"key": "deb.version", "value": control["Version"]},
            {"key": "deb.architecture", "value": control["Architecture"]}, {"key": "deb.distribution", "value": parts[1]},
            {"key": "deb.component", "value": parts[2]}]


class Handler(ReplyHandler):
    def allowed(self):
        expected = "Basic " + base64.b64encode(f"{opts['--user']}:{opts['--password']}".encode()).decode()
        return self.headers.get("Authorization", "").lower() == expected.lower()

    def do_GET(self):
        if not self.allowed():
            return self.reply(401, {"errors": [{"status": 401, "message": "Bad credentials"}]})
        url = urllib.parse.urlsplit(self.path)
        path = [p for p in url.path.split("/") if p]
        query = urllib.parse.parse_qs(url.query, keep_blank_values=True)
        repos = sorted(r for r in os.listdir(root) if os.path.isdir(os.path.join(root, r)))
        if path == ["artifactory", "api", "repositories"]:
            # Every repository here is local, as the code asks (type=local).
            wanted = query.get("packageType", [None])[0]
            listed = [{"key": r, "type": "LOCAL", "url": f"http://127.0.0.1:{port}/artifactory/{r}", "packageType": package_type(r).capitalize()}
                      for r in repos if (wanted is None or package_type(r) == wanted.lower())]
            return self.reply(200, listed)
        if len(path) == 4 and path[:3] == ["artifactory", "api", "storage"] and path[3] in repos and "list" in query:
            created = time.strftime("%Y-%m-%dT%H:%M:%S.000Z", time.gmtime(os.path.getctime(os.path.join(root, path[3]))))
            return self.reply(200, {"uri": f"http://127.0.0.1:{port}/artifactory/api/storage/{path[3]}", "created": created,
                                    "files": [{"uri": u} for u, _ in files_of(path[3])]})
        if len(path) >= 3 and path[0] == "artifactory" and path[1] in repos:
            full = os.path.join(root, path[1], *[urllib.parse.unquote(p) for p in path[2:]])
            if os.path.isfile(full):
                return self.send_file(full)
        return self.reply(404, {"errors": [{"status": 404, "message": "Not Found"}]})

    def do_POST(self):
        if not self.allowed():
            return self.reply(401, {"errors": [{"status": 401, "message": "Bad credentials"}]})
        body = self.rfile.read(int(self.headers.get("Content-Length", 0))).decode()
        if urllib.parse.urlsplit(self.path).path.rstrip("/") != "/artifactory/api/search/aql":
            return self.reply(404, {"errors": [{"status": 404, "message": "Not Found"}]})
        # The code asks for one file: items.find({"repo": R, "name": N, "path": P}), P "." for the repository's root.
        item = dict(re.findall(r'"(repo|name|path)"\s*:\s*"([^"]*)"', body.split(".include(")[0]))
        full = os.path.join(root, item["repo"], *([] if item["path"] == "." else item["path"].split("/")), item["name"])
        results = [dict(item, properties=properties(full, item["path"]))] if os.path.isfile(full) else []
        return self.reply(200, {"results": results, "range": {"total": len(results)}})

    def log_message(self, *args):
        pass


ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
