# Stands in for a Conan v2 remote (a conan_server / Conan Center's v2 REST API) for ConanConnector: the requests it sends
# (recipe and package revisions, latest revision, file listings and files, a recipe revision's package search, recipe
# search), answered from the recipe and package files in a folder laid out as
#   <root>/<user|_>/<channel|_>/<name>/<version>/<rrev>/<recipe files>
#   <root>/<user|_>/<channel|_>/<name>/<version>/<rrev>/<pid>/<prev>/<package files>
# A revision's time is its folder's modification time.
# Usage: python3 conan_server.py <port> <root>
import datetime
import email.utils
import fnmatch
import hashlib
import http.server
import os
import sys
import urllib.parse
from fixed_host_proxy import ReplyHandler

ROOT = os.path.abspath(sys.argv[2])


def revisions(folder):
    """The revisions (sub-folders) of a folder, newest first, as the v2 API lists them."""
    if not os.path.isdir(folder):
        return None
    revs = []
    for name in os.listdir(folder):
        path = os.path.join(folder, name)
        if os.path.isdir(path):
            mtime = os.stat(path).st_mtime
            revs.append((mtime, name))
    revs.sort(reverse=True)
    return [{"revision": r, "time": datetime.datetime.fromtimestamp(t, datetime.timezone.utc).strftime("%Y-%m-%dT%H:%M:%S.%f")[:-3] + "+0000"}
            for t, r in revs]


def files(folder):
    if not os.path.isdir(folder):
        return None
    return {"files": {f: {} for f in sorted(os.listdir(folder)) if os.path.isfile(os.path.join(folder, f))}}


def conaninfo(path):
    """settings, options and requires of a conaninfo.txt."""
    result = {"settings": {}, "options": {}, "requires": []}
    section = None
    with open(path, encoding="utf-8") as f:
        for line in f:
            line = line.strip()
            if line.startswith("[") and line.endswith("]"):
                section = line[1:-1]
            elif line and section in ("settings", "options") and "=" in line:
                key, value = line.split("=", 1)
                result[section][key.strip()] = value.strip()
            elif line and section == "requires":
                result["requires"].append(line)
    return result


def references():
    """Every recipe reference in the folder: (name, version, user, channel)."""
    for user in sorted(os.listdir(ROOT)):
        for channel in sorted(os.listdir(os.path.join(ROOT, user))):
            for name in sorted(os.listdir(os.path.join(ROOT, user, channel))):
                for version in sorted(os.listdir(os.path.join(ROOT, user, channel, name))):
                    yield name, version, user, channel


class Handler(ReplyHandler):
    def do_HEAD(self):
        # The code sends HEAD for a package file only (its size, date and checksums).
        self.answer(head=True)

    def do_GET(self):
        self.answer(head=False)

    def json(self, value):
        if value is None:
            return self.reply(404, {"errors": [{"status": 404, "message": "Not found"}]})
        self.reply(200, value)

    def answer(self, head):
        url = urllib.parse.urlsplit(self.path)
        parts = [urllib.parse.unquote(p) for p in url.path.strip("/").split("/")]
        if parts[:2] != ["v2", "conans"] or ".." in parts:
            return self.json(None)
        parts = parts[2:]

        if parts == ["search"]:
            q = urllib.parse.parse_qs(url.query).get("q", [""])[0] or "*"
            results = []
            for name, version, user, channel in references():
                ref = f"{name}/{version}" if (user, channel) == ("_", "_") else f"{name}/{version}@{user}/{channel}"
                if fnmatch.fnmatch(name, q) or fnmatch.fnmatch(ref, q):
                    results.append(ref)
            return self.json({"results": results})

        if len(parts) < 5:
            return self.json(None)
        name, version, user, channel = parts[:4]
        recipe = os.path.join(ROOT, user, channel, name, version)
        rest = parts[4:]

        if rest == ["revisions"]:
            revs = revisions(recipe)
            return self.json(None if revs is None else {"revisions": revs})
        if rest == ["latest"]:
            revs = revisions(recipe)
            return self.json(revs[0] if revs else None)
        if len(rest) < 3 or rest[0] != "revisions":
            return self.json(None)
        rrev_folder = os.path.join(recipe, rest[1])
        rest = rest[2:]

        if rest == ["files"]:
            return self.json(files(rrev_folder))
        if len(rest) == 2 and rest[0] == "files":
            return self.file(os.path.join(rrev_folder, rest[1]), head)
        if rest == ["search"]:
            if not os.path.isdir(rrev_folder):
                return self.json(None)
            result = {}
            for pid in sorted(os.listdir(rrev_folder)):
                prevs = revisions(os.path.join(rrev_folder, pid)) if os.path.isdir(os.path.join(rrev_folder, pid)) else None
                info = os.path.join(rrev_folder, pid, prevs[0]["revision"], "conaninfo.txt") if prevs else None
                if info and os.path.isfile(info):
                    result[pid] = conaninfo(info)
            return self.json(result)
        if len(rest) < 3 or rest[0] != "packages":
            return self.json(None)
        pid_folder = os.path.join(rrev_folder, rest[1])
        rest = rest[2:]

        if rest == ["revisions"]:
            revs = revisions(pid_folder)
            return self.json(None if revs is None else {"revisions": revs})
        if rest == ["latest"]:
            revs = revisions(pid_folder)
            return self.json(revs[0] if revs else None)
        if len(rest) >= 3 and rest[0] == "revisions":
            prev_folder = os.path.join(pid_folder, rest[1])
            if rest[2:] == ["files"]:
                return self.json(files(prev_folder))
            if len(rest) == 4 and rest[2] == "files":
                return self.file(os.path.join(prev_folder, rest[3]), head)
        return self.json(None)

    def file(self, path, head):
        if not os.path.isfile(path):
            return self.json(None)
        with open(path, "rb") as f:
            data = f.read()
        self.send_response(200)
        self.send_header("Content-Length", str(len(data)))
        self.send_header("Last-Modified", email.utils.formatdate(os.stat(path).st_mtime, usegmt=True))
        self.send_header("X-Checksum-Sha1", hashlib.sha1(data).hexdigest())
        self.send_header("X-Checksum-Sha256", hashlib.sha256(data).hexdigest())
        self.end_headers()
        if not head:
            self.wfile.write(data)


http.server.ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
