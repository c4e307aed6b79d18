# Stands in for a Terraform module registry (registry.terraform.io's module API, the requests TerraformConnector sends):
# service discovery, module listing and search, a module's versions, one version's details and its download location
# (X-Terraform-Get), and the module's source archive. Every answer is computed from the module archives in the folder:
#     ROOT/<namespace>/<name>/<provider>/<version>.zip   (a README.md in the archive gives the readme and, by its first line,
#                                                          the description)
# Usage: /usr/bin/python3 terraform_registry.py PORT ROOT
import os
import re
import sys
import zipfile
from datetime import datetime, timezone
from http.server import ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse
from fixed_host_proxy import ReplyHandler

ROOT = sys.argv[2]


def version_key(v):
    return [int(p) if p.isdigit() else -1 for p in re.split(r'[.+-]', v)]


def modules():
    """Every module version in ROOT as (namespace, name, provider, version, path)."""
    found = []
    for dirpath, _, files in os.walk(ROOT):
        rel = os.path.relpath(dirpath, ROOT).split(os.sep)
        if len(rel) == 3:
            found += [(*rel, f[:-4], os.path.join(dirpath, f)) for f in files if f.endswith('.zip')]
    return found


def readme(path):
    with zipfile.ZipFile(path) as z:
        for n in z.namelist():
            if n.split('/')[-1].lower() == 'readme.md':
                return z.read(n).decode('utf-8')
    return ''


def module_json(ns, name, provider, version, path):
    """What TerraformConnector reads of a module version."""
    text = readme(path)
    return {
        'namespace': ns, 'name': name, 'version': version, 'provider': provider,
        'description': text.splitlines()[0].lstrip('# ').strip() if text else '',
        'published_at': datetime.fromtimestamp(os.path.getmtime(path), timezone.utc).isoformat(), 'root': {'readme': text},
    }


def latest(items):
    by_module = {}
    for m in items:
        if m[:3] not in by_module or version_key(m[3]) > version_key(by_module[m[:3]][3]):
            by_module[m[:3]] = m
    return [by_module[k] for k in sorted(by_module)]


class Handler(ReplyHandler):
    def do_GET(self):
        url = urlparse(self.path)
        query = parse_qs(url.query)
        base = f'http://{self.headers["Host"]}'
        parts = [p for p in url.path.split('/') if p]
        if url.path == '/.well-known/terraform.json':
            return self.reply(200, {'modules.v1': '/v1/modules/'})
        if parts[:1] == ['archive'] and len(parts) == 5:
            path = os.path.join(ROOT, *parts[1:4], parts[4])
            if os.path.isfile(path):
                return self.send_file(path, 'application/zip')
        if parts[:2] == ['v1', 'modules']:
            rest = parts[2:]
            items = modules()
            if rest in ([], ['search']):
                q = query.get('q', [''])[0].lower()
                if rest == ['search']:
                    items = [m for m in items if q in '/'.join(m[:3]).lower() or q in readme(m[4]).lower()]
                items = latest(items)
                limit, offset = int(query.get('limit', ['15'])[0]), int(query.get('offset', ['0'])[0])
                meta = {}
                if offset + limit < len(items):
                    meta['next_url'] = f'{url.path}?{"q=" + q + "&" if rest else ""}limit={limit}&offset={offset + limit}'
                return self.reply(200, {'meta': meta, 'modules': [module_json(*m) for m in items[offset:offset + limit]]})
            if len(rest) == 4 and rest[3] == 'versions':
                versions = sorted((m for m in items if list(m[:3]) == rest[:3]), key=lambda m: version_key(m[3]))
                if versions:
                    return self.reply(200, {'modules': [{'versions': [{'version': m[3]} for m in versions]}]})
            if len(rest) in (4, 5) and (len(rest) == 4 or rest[4] == 'download'):
                match = [m for m in items if list(m[:4]) == rest[:4]]
                if match and len(rest) == 4:
                    return self.reply(200, module_json(*match[0]))
                if match:
                    self.send_response(204)
                    self.send_header('X-Terraform-Get', f'{base}/archive/{"/".join(rest[:4])}.zip')
                    return self.end_headers()
        self.reply(404, {'errors': ['Not Found']})


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
