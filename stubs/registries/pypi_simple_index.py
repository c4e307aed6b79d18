# Stands in for a PyPI index (pypi.org's PEP 503 simple API) on 127.0.0.1: lays out simple/index.html and
# simple/<normalized project>/index.html over the wheels and sdists in a folder (each link with #sha256= and
# data-requires-python read from the file's METADATA/PKG-INFO), then serves the folder as static files.
# Usage: python3 pypi_simple_index.py <port> <folder with .whl/.tar.gz/.zip files>
import hashlib, html, os, re, sys, tarfile, zipfile
from functools import partial
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer

root = os.path.abspath(sys.argv[2])


def metadata(path):
    if path.endswith(".whl") or path.endswith(".zip"):
        with zipfile.ZipFile(path) as z:
            name = next(n for n in z.namelist() if n.endswith(".dist-info/METADATA") or n.endswith("/PKG-INFO"))
            return z.read(name).decode("utf-8")
    with tarfile.open(path) as t:
        member = next(m for m in t.getmembers() if m.name.count("/") == 1 and m.name.endswith("/PKG-INFO"))
        return t.extractfile(member).read().decode("utf-8")


def header(text, key):
    m = re.search(r"^" + key + r":\s*(.*)$", text.split("\n\n", 1)[0], re.MULTILINE | re.IGNORECASE)
    return m.group(1).strip() if m else None


projects = {}
for file in sorted(os.listdir(root)):
    path = os.path.join(root, file)
    if not os.path.isfile(path) or not re.search(r"\.(whl|tar\.gz|zip)$", file):
        continue
    meta = metadata(path)
    project = re.sub(r"[-_.]+", "-", header(meta, "Name")).lower()
    with open(path, "rb") as f:
        sha = hashlib.sha256(f.read()).hexdigest()
    requires = header(meta, "Requires-Python")
    attr = f' data-requires-python="{html.escape(requires)}"' if requires else ""
    projects.setdefault(project, []).append(f'<a href="../../{file}#sha256={sha}"{attr}>{file}</a>')

os.makedirs(os.path.join(root, "simple"), exist_ok=True)
with open(os.path.join(root, "simple", "index.html"), "w") as f:
    f.write("<!DOCTYPE html><html><body>\n" + "".join(f'<a href="{p}/">{p}</a>\n' for p in sorted(projects)) + "</body></html>\n")
for project, links in projects.items():
    os.makedirs(os.path.join(root, "simple", project), exist_ok=True)
    with open(os.path.join(root, "simple", project, "index.html"), "w") as f:
        f.write("<!DOCTYPE html><html><body>\n" + "\n".join(links) + "\n</body></html>\n")

ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), partial(SimpleHTTPRequestHandler, directory=root)).serve_forever()
