# Stands in for the crates.io web API (https://crates.io/api/v1) that CargoConnector calls beside the sparse index:
# GET /api/v1/crates?q=<text>[&per_page=<n>][&sort=...] (search) and GET /api/v1/crates/<name>/versions (a crate's versions).
# Every answer is computed from the .crate files (gzipped tars holding <name>-<version>/Cargo.toml) found under the folder
# given on the command line. Usage: /usr/bin/python3 cargo_api.py <port> <folder>
import os, sys, tarfile, tomllib, datetime
from http.server import HTTPServer
from urllib.parse import urlsplit, parse_qs
from fixed_host_proxy import ReplyHandler

PORT, ROOT = int(sys.argv[1]), sys.argv[2]


def crates():
    for dirpath, _, files in os.walk(ROOT):
        for f in files:
            if f.endswith('.crate'):
                path = os.path.join(dirpath, f)
                with tarfile.open(path, 'r:gz') as t:
                    member = next(m for m in t.getmembers() if m.name.count('/') == 1 and m.name.endswith('/Cargo.toml'))
                    package = tomllib.loads(t.extractfile(member).read().decode())['package']
                yield package, path


def vkey(v):
    core, _, pre = v.partition('-')
    return tuple(int(x) for x in core.split('.')), pre == '', pre


class Handler(ReplyHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        parts = [p for p in url.path.split('/') if p]
        if parts == ['api', 'v1', 'crates']:
            query = parse_qs(url.query)
            text = query.get('q', [''])[0].lower()
            latest = {}
            for package, _ in crates():
                if text in package['name'].lower():
                    best = latest.get(package['name'])
                    if best is None or vkey(package['version']) > vkey(best['version']):
                        latest[package['name']] = package
            found = [{'name': p['name'], 'max_version': p['version'], 'description': p.get('description')}
                     for p in sorted(latest.values(), key=lambda p: p['name'])]
            per_page = int(query.get('per_page', ['10'])[0])
            return self.reply(200, {'crates': found[:per_page]})
        if len(parts) == 5 and parts[:3] == ['api', 'v1', 'crates'] and parts[4] == 'versions':
            versions = [{'num': p['version'], 'license': p.get('license'), 'crate_size': os.path.getsize(path),
                         'updated_at': datetime.datetime.fromtimestamp(os.path.getmtime(path), datetime.timezone.utc).strftime('%Y-%m-%dT%H:%M:%SZ')}
                        for p, path in crates() if p['name'] == parts[3]]
            if versions:
                return self.reply(200, {'versions': sorted(versions, key=lambda v: vkey(v['num']), reverse=True)})
        self.reply(404, {'errors': [{'detail': 'Not Found'}]})


HTTPServer(('127.0.0.1', PORT), Handler).serve_forever()
