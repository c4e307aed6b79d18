# Stands in for a Composer repository's search endpoint (Packagist's search.json, named by packages.json "search"):
# GET /search.json?q=<text> answers {"results": [{"name", "description", "url", "repository", "downloads", "favers"}], "total"}.
# Every answer is computed from the package zips (each holding a composer.json) found under the folder given on the
# command line; downloads counts nothing here and is 0. Usage: /usr/bin/python3 composer_search.py <port> <folder>
import json, os, sys, zipfile
from http.server import HTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs

PORT, ROOT = int(sys.argv[1]), sys.argv[2]


def manifests():
    for dirpath, _, files in os.walk(ROOT):
        for f in files:
            if f.endswith('.zip'):
                with zipfile.ZipFile(os.path.join(dirpath, f)) as z:
                    entry = next(n for n in z.namelist() if n.split('/')[-1] == 'composer.json')
                    yield json.loads(z.read(entry))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if url.path != '/search.json':
            self.send_response(404)
            self.end_headers()
            return
        text = parse_qs(url.query).get('q', [''])[0].lower()
        found = {}
        for m in manifests():
            if text in ('', '*') or text in m['name'].lower() or text in m.get('description', '').lower():
                found[m['name']] = {'name': m['name'], 'description': m.get('description', ''), 'url': '', 'repository': '', 'downloads': 0, 'favers': 0}
        body = json.dumps({'results': [found[n] for n in sorted(found)], 'total': len(found)}).encode()
        self.send_response(200)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)


HTTPServer(('127.0.0.1', PORT), Handler).serve_forever()
