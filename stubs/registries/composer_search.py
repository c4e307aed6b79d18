# Stands in for a Composer repository's search endpoint (Packagist's search.json, named by packages.json "search"):
# GET /search.json?q=<text> answers {"results": [{"name", "description", "downloads"}]} (what ComposerConnector reads).
# Every answer is computed from the package zips (each holding a composer.json) found under the folder given on the
# command line; downloads counts nothing here and is 0. Usage: /usr/bin/python3 composer_search.py <port> <folder>
import json, os, sys, zipfile
from http.server import HTTPServer
from urllib.parse import urlsplit, parse_qs
from fixed_host_proxy import ReplyHandler

PORT, ROOT = int(sys.argv[1]), sys.argv[2]


def manifests():
    for dirpath, _, files in os.walk(ROOT):
        for f in files:
            if f.endswith('.zip'):
                with zipfile.ZipFile(os.path.join(dirpath, f)) as z:
                    entry = next(n for n in z.namelist() if n.split('/')[-1] == 'composer.json')
                    yield json.loads(z.read(entry))


class Handler(ReplyHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != '/search.json':
            return self.reply(404, b'', 'text/plain')
        text = parse_qs(url.query).get('q', [''])[0].lower()
        found = {}
        for m in manifests():
            if text in ('', '*') or text in m['name'].lower() or text in m.get('description', '').lower():
                found[m['name']] = {'name': m['name'], 'description': m.get('description', ''), 'downloads': 0}
        self.reply(200, {'results': [found[n] for n in sorted(found)]})


HTTPServer(('127.0.0.1', PORT), Handler).serve_forever()
