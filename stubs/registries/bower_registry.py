# Stands in for a Bower registry (registry.bower.io) as BowerConnector calls it: GET /packages (all packages),
# GET /packages/search/<text> (names containing the text) and GET /packages/<name> (one package), each package as
# {"name", "url"}. The packages are the source archives (.zip or .tar.gz holding a bower.json with a "name") found in the
# folder given on the command line; a package's url is http://127.0.0.1:<port>/<file name> (the code only passes it on to
# the Bower client; it fetches nothing from it). Usage: /usr/bin/python3 bower_registry.py <port> <folder>
import json, os, sys, tarfile, zipfile
from http.server import HTTPServer
from urllib.parse import unquote
from fixed_host_proxy import ReplyHandler

PORT, ROOT = int(sys.argv[1]), sys.argv[2]


def bower_json(path):
    if path.endswith('.zip'):
        with zipfile.ZipFile(path) as z:
            return json.loads(z.read(next(n for n in z.namelist() if n.split('/')[-1] == 'bower.json')))
    with tarfile.open(path, 'r:gz') as t:
        return json.loads(t.extractfile(next(m for m in t.getmembers() if m.name.split('/')[-1] == 'bower.json')).read())


def packages():
    for f in sorted(os.listdir(ROOT)):
        if f.endswith('.zip') or f.endswith('.tar.gz'):
            yield {'name': bower_json(os.path.join(ROOT, f))['name'], 'url': f'http://127.0.0.1:{PORT}/{f}'}


class Handler(ReplyHandler):
    def do_GET(self):
        parts = [unquote(p) for p in self.path.split('?')[0].split('/') if p]
        if parts == ['packages']:
            return self.reply(200, list(packages()))
        if len(parts) == 3 and parts[:2] == ['packages', 'search']:
            found = [p for p in packages() if parts[2].lower() in p['name'].lower()]
            return self.reply(200, found)
        if len(parts) == 2 and parts[0] == 'packages':
            found = [p for p in packages() if p['name'] == parts[1]]
            if found:
                return self.reply(200, found[0])
        self.reply(404, b'Not Found', 'text/plain')


HTTPServer(('127.0.0.1', PORT), Handler).serve_forever()
