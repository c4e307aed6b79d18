# Stand-in for Azure DevOps Artifacts (feeds.dev.azure.com and pkgs.dev.azure.com) as AzureImportService
# (src/FeedImporters/Azure) calls them. The code fixes those hosts, so
# this runs as the HTTP proxy that the product's proxy setting (AlreFenConfig.Proxy: Enabled, Host 127.0.0.1, Port) names:
# it takes CONNECT for the two hosts only, never connects anywhere, and answers inside the tunnel itself with TLS, using a
# certificate for the two hosts from a CA it makes at start (CERTDIR/ca.pem; CERTDIR/bundle.pem is the system bundle plus
# that CA, for the program's SSL_CERT_FILE). API: feeds list, a feed's packages (protocolType, includeAllVersions), a
# version's files, and the NuGet/npm/PyPI/Maven/Cargo downloads. Every answer is computed from the files under ROOT: each
# subfolder is an organization-scoped feed of the organization ORG, each package file's name and version read from it
# (.nupkg nuspec, npm package/package.json, wheel/sdist/crate file name, Maven path group/artifact/version/file); files
# under a feed's _upstream/ folder are versions cached from an upstream source. Basic auth whose password is not PAT gets 401.
# Usage: /usr/bin/python3 azure_api.py PORT ROOT CERTDIR ORG PAT
import base64, json, os, re, sys, tarfile, uuid, urllib.parse
from http.server import ThreadingHTTPServer
from fixed_host_proxy import TunnelHandler, make_certificates, nuspec_metadata

port, root, certdir, org, pat = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4], sys.argv[5]
hosts = ("feeds.dev.azure.com", "pkgs.dev.azure.com")


def gid(*parts):
    return str(uuid.uuid5(uuid.NAMESPACE_URL, "/".join(parts)))


def read_package(rel, full):
    """(protocol, name, version, file name) of a package file, or None."""
    name = rel.rsplit("/", 1)[-1]
    if name.endswith(".nupkg"):
        meta = nuspec_metadata(full)
        return "nuget", meta["id"], meta["version"], name
    if name.endswith(".tgz"):
        with tarfile.open(full) as t:
            m = json.load(t.extractfile("package/package.json"))
        return "npm", m["name"], m["version"], name
    if name.endswith((".pom", ".jar")):
        parts = rel.split("/")
        return "maven", ".".join(parts[:-3]) + ":" + parts[-3], parts[-2], name
    m = re.match(r"^(.+?)-(\d[^-]*?)(-.*)?\.(whl|tar\.gz|crate)$", name)
    if m:
        return ("cargo" if name.endswith(".crate") else "pypi"), m.group(1), m.group(2), name
    return None


def feeds():
    return sorted(f for f in os.listdir(root) if os.path.isdir(os.path.join(root, f)))


def find_feed(key):
    return next((f for f in feeds() if key in (f, gid(org, f))), None)


def packages(feed, protocol):
    """{name: {version: (upstream, [(file name, path)])}} of the feed's files of the protocol."""
    found = {}
    base = os.path.join(root, feed)
    for d, _, fs in os.walk(base):
        for f in sorted(fs):
            full = os.path.join(d, f)
            rel = os.path.relpath(full, base).replace(os.sep, "/")
            upstream = rel.startswith("_upstream/")
            p = read_package(rel[len("_upstream/"):] if upstream else rel, full)
            if p and p[0] == protocol:
                entry = found.setdefault(p[1], {}).setdefault(p[2], [upstream, []])
                entry[1].append((p[3], full))
    return found


class Handler(TunnelHandler):
    def do_GET(self):
        if self.host is None:
            return self.reply(403, {"message": "Only CONNECT to " + self.hosts_text + " is served"})
        auth = self.headers.get("Authorization", "")
        secret = base64.b64decode(auth[6:]).decode().partition(":")[2] if auth.lower().startswith("basic ") else None
        if secret != pat:
            return self.reply(401, {"message": "TF400813: The user is not authorized to access this resource."})
        url = urllib.parse.urlsplit(self.path)
        path = [urllib.parse.unquote(p) for p in url.path.split("/") if p]
        query = urllib.parse.parse_qs(url.query)
        if not path or path[0] != org:
            return self.reply(404, {"message": "organization not found"})
        path = path[1:]
        if self.host == "feeds.dev.azure.com":
            if path == ["_apis", "packaging", "feeds"]:
                value = [{"id": gid(org, f), "name": f} for f in feeds()]
                return self.reply(200, {"value": value})
            if len(path) >= 5 and path[:3] == ["_apis", "packaging", "feeds"] and path[4] == "packages" and find_feed(path[3]):
                feed = find_feed(path[3])
                if len(path) == 5:
                    protocol = query.get("protocolType", [""])[0]
                    found = packages(feed, protocol)
                    value = [{"id": gid(feed, protocol, n), "name": n,
                              "versions": [{"id": gid(feed, protocol, n, v), "version": v, "directUpstreamSourceId": gid(feed, "upstream") if up else None}
                                           for v, (up, _) in sorted(vs.items())]} for n, vs in sorted(found.items())]
                    return self.reply(200, {"value": value})
                # The version-details call carries no protocolType: the ids are looked up in every protocol.
                if len(path) == 8 and path[6] == "versions":
                    for protocol in ("pypi", "maven", "nuget", "npm", "cargo"):
                        for n, vs in packages(feed, protocol).items():
                            for v, (up, files) in vs.items():
                                if gid(feed, protocol, n) == path[5] and gid(feed, protocol, n, v) == path[7]:
                                    return self.reply(200, {"id": path[7], "version": v, "files": [{"name": f} for f, _ in files]})
        else:
            download = None
            if len(path) >= 6 and path[:3] == ["_apis", "packaging", "feeds"] and find_feed(path[3]) and path[-1] == "content":
                feed, protocol, rest = find_feed(path[3]), path[4], path[5:-1]
                if protocol in ("nuget", "npm", "pypi") and rest[0] == "packages":
                    # packages/{name}/versions/{version}[/{file}]; an npm scope makes the name two segments
                    i = rest.index("versions")
                    name, version, file = "/".join(rest[1:i]), rest[i + 1], (rest[i + 2] if len(rest) > i + 2 else None)
                    download = (feed, protocol, name, version, file)
                elif protocol == "maven" and len(rest) >= 4:
                    download = (feed, "maven", ".".join(rest[:-3]) + ":" + rest[-3], rest[-2], rest[-1])
            elif len(path) == 9 and path[0] == "_packaging" and path[2:6] == ["cargo", "api", "v1", "crates"] and find_feed(path[1]) and path[8] == "download":
                download = (find_feed(path[1]), "cargo", path[6], path[7], None)
            if download:
                feed, protocol, name, version, file = download
                for n, vs in packages(feed, protocol).items():
                    if n.lower() == name.lower() and version in vs:
                        for f, full in vs[version][1]:
                            if file is None or f == file:
                                return self.send_file(full)
        return self.reply(404, {"message": "not found"})


Handler.hosts, Handler.hosts_text = hosts, " and ".join(hosts)
Handler.context = make_certificates(certdir, hosts, "Azure Artifacts stand-in CA", "dev.azure.com")
ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
