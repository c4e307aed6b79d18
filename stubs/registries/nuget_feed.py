#!/usr/bin/python3
# Stands in for the parts of a remote NuGet registry that are not static files: the V3 search service (GET .../query, which
# the service index of a static V3 tree names as its SearchQueryService) and the V2 OData API that NuGet connectors to a V2
# URL (as Chocolatey and PowerShell galleries are) call: Search(), FindPackagesById(), Packages(Id=,Version=), Packages()
# and the package download .../package/{id}/{version}. Every answer is computed from the .nupkg files in the folder it is
# given (each file's .nuspec), nothing canned.
# Usage: nuget_feed.py PORT FOLDER   (V3 search: http://127.0.0.1:PORT/query; V2 feed URL: http://127.0.0.1:PORT/api/v2)
import base64, datetime, hashlib, os, re, sys
from http.server import ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs, unquote, quote
from xml.sax.saxutils import escape
from fixed_host_proxy import ReplyHandler, nuspec_metadata

FOLDER = sys.argv[2]


def version_key(v):
    m = re.match(r'^(\d+)(?:\.(\d+))?(?:\.(\d+))?(?:\.(\d+))?(?:-([^+]*))?', v)
    if not m:
        return ((0, 0, 0, 0), 0, [])
    pre = m.group(5)
    parts = [(0, int(p), '') if p.isdigit() else (1, 0, p.lower()) for p in pre.split('.')] if pre else []
    return (tuple(int(g or 0) for g in m.groups()[:4]), 0 if pre else 1, parts)


def read_packages():
    """Every .nupkg of the folder with the metadata of its .nuspec."""
    result = []
    for fn in sorted(os.listdir(FOLDER)):
        path = os.path.join(FOLDER, fn)
        if not fn.endswith('.nupkg') or not os.path.isfile(path):
            continue
        meta = nuspec_metadata(path)
        data = open(path, 'rb').read()
        meta.update({'path': path, 'size': len(data), 'hash': base64.b64encode(hashlib.sha512(data).digest()).decode(),
                     'published': datetime.datetime.fromtimestamp(os.path.getmtime(path), datetime.timezone.utc)})
        result.append(meta)
    result.sort(key=lambda p: (p['id'].lower(), version_key(p['version'])))
    return result


def latest(pkgs, prerelease):
    by_id = {}
    for p in pkgs:
        if prerelease or '-' not in p['version']:
            by_id[p['id'].lower()] = p
    return list(by_id.values())


def is_hit(p, term):
    term = term.lower()
    return not term or any(term in p.get(k, '').lower() for k in ('id', 'title', 'description', 'tags'))


def literal(value):
    """The value of an OData string literal: 'it''s' -> it's."""
    value = value or "''"
    return value[1:-1].replace("''", "'") if value.startswith("'") and value.endswith("'") else value


class Handler(ReplyHandler):
    def base(self):
        return 'http://' + self.headers['Host']

    def entry_xml(self, p, pkgs, root=False):
        versions = [x for x in pkgs if x['id'].lower() == p['id'].lower()]
        stable = [x for x in versions if '-' not in x['version']]
        download = f"{self.base()}/api/v2/package/{quote(p['id'])}/{quote(p['version'])}"
        props = [('Id', p['id'], None), ('Version', p['version'], None), ('NormalizedVersion', p['version'], None),
                 ('Title', p.get('title', ''), None), ('Description', p.get('description', ''), None),
                 ('Summary', p.get('summary', ''), None), ('Authors', p.get('authors', ''), None), ('Tags', p.get('tags', ''), None),
                 ('ReleaseNotes', p.get('releaseNotes', ''), None), ('ProjectUrl', p.get('projectUrl', ''), None),
                 ('IsPrerelease', str('-' in p['version']).lower(), 'Edm.Boolean'),
                 ('IsLatestVersion', str(bool(stable) and p is stable[-1]).lower(), 'Edm.Boolean'),
                 ('IsAbsoluteLatestVersion', str(p is versions[-1]).lower(), 'Edm.Boolean'),
                 ('Listed', 'true', 'Edm.Boolean'), ('Published', p['published'].strftime('%Y-%m-%dT%H:%M:%S'), 'Edm.DateTime'),
                 ('DownloadCount', '0', 'Edm.Int32'), ('PackageSize', str(p['size']), 'Edm.Int64'),
                 ('PackageHash', p['hash'], None), ('PackageHashAlgorithm', 'SHA512', None)]
        body = ''.join('<d:%s%s>%s</d:%s>' % (n, '' if t is None else ' m:type="%s"' % t, escape(v), n) for n, v, t in props)
        xmlns = ' xmlns="http://www.w3.org/2005/Atom" xmlns:d="http://schemas.microsoft.com/ado/2007/08/dataservices" xmlns:m="http://schemas.microsoft.com/ado/2007/08/dataservices/metadata"' if root else ''
        return (f"<entry{xmlns}><id>{self.base()}/api/v2/Packages(Id='{escape(p['id'])}',Version='{escape(p['version'])}')</id>"
                f"<title type=\"text\">{escape(p['id'])}</title><author><name>{escape(p.get('authors', ''))}</name></author>"
                f"<content type=\"application/zip\" src=\"{escape(download)}\" /><m:properties>{body}</m:properties></entry>")

    def atom(self, selected, pkgs, q, count_all):
        skip, top = int(q.get('$skip', 0)), q.get('$top')
        page = selected[skip:] if top is None else selected[skip:skip + int(top)]
        count = f'<m:count>{len(selected)}</m:count>' if count_all else ''
        body = (f'<?xml version="1.0" encoding="utf-8"?><feed xmlns="http://www.w3.org/2005/Atom" '
                f'xmlns:d="http://schemas.microsoft.com/ado/2007/08/dataservices" xmlns:m="http://schemas.microsoft.com/ado/2007/08/dataservices/metadata">'
                f'<title type="text">Packages</title><id>{self.base()}/api/v2/Packages</id>{count}'
                + ''.join(self.entry_xml(p, pkgs) for p in page) + '</feed>')
        self.reply(200, body.encode(), 'application/atom+xml;charset=utf-8')

    def do_GET(self):
        url = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        path = unquote(url.path)
        pkgs = read_packages()

        if path.endswith('/query'):
            prerelease = q.get('prerelease') == 'true'
            hits = [p for p in latest(pkgs, prerelease) if is_hit(p, q.get('q', ''))]
            skip = int(q.get('skip', 0))
            page = hits[skip:skip + int(q['take'])] if 'take' in q else hits[skip:]
            data = []
            for p in page:
                versions = [x['version'] for x in pkgs if x['id'].lower() == p['id'].lower() and (prerelease or '-' not in x['version'])]
                data.append({'id': p['id'], 'version': p['version'], 'title': p.get('title', ''), 'description': p.get('description', ''),
                             'summary': p.get('summary', ''), 'authors': [a.strip() for a in p.get('authors', '').split(',') if a.strip()],
                             'tags': p.get('tags', '').split(), 'versions': [{'version': v} for v in versions]})
            return self.reply(200, {'totalHits': len(hits), 'data': data})

        if '/api/v2/' not in path:
            return self.reply(404, b'Not found.', 'text/plain')
        resource = path[path.index('/api/v2/') + len('/api/v2/'):]
        if resource.startswith('package/'):
            parts = resource.split('/')
            for p in pkgs:
                if len(parts) == 3 and p['id'].lower() == parts[1].lower() and version_key(p['version']) == version_key(parts[2]):
                    return self.send_file(p['path'], 'application/zip')
            return self.reply(404, b'Package not found.', 'text/plain')
        if resource == 'Search()':
            # Without a $filter (IsLatestVersion), a V2 Search() answers every version that matches, newest first per id.
            prerelease = q.get('includePrerelease') == 'true'
            hits = [p for p in pkgs if (prerelease or '-' not in p['version']) and is_hit(p, literal(q.get('searchTerm')))]
            hits.sort(key=lambda p: version_key(p['version']), reverse=True)
            hits.sort(key=lambda p: p['id'].lower())
            return self.atom(hits, pkgs, q, True)
        if resource == 'FindPackagesById()':
            pid = literal(q.get('id')).lower()
            return self.atom([p for p in pkgs if p['id'].lower() == pid], pkgs, q, False)
        m = re.fullmatch(r"Packages\((?:Id='((?:[^']|'')*)',Version='((?:[^']|'')*)')?\)", resource)
        if m and m.group(1) is not None:
            pid, version = m.group(1).replace("''", "'").lower(), m.group(2).replace("''", "'")
            one = [p for p in pkgs if p['id'].lower() == pid and version_key(p['version']) == version_key(version)]
            if not one:
                return self.reply(404, b'Package not found.', 'text/plain')
            return self.reply(200, ('<?xml version="1.0" encoding="utf-8"?>' + self.entry_xml(one[0], pkgs, True)).encode(), 'application/atom+xml;charset=utf-8')
        if m:
            return self.atom(pkgs, pkgs, q, False)
        self.reply(404, b'Not found.', 'text/plain')


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
