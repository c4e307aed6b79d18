#!/usr/bin/python3
# Stands in for a remote universal package feed's API (the upack feed API that UPackConnector, UpackFeedDownloadExecution and
# the extension feed client, ExtensionFeedClient, call): GET packages, versions, search and download/{group/}name/version,
# answered from the .upack files in the folder it is given (each file's upack.json), nothing canned.
# Usage: upack_feed.py PORT FOLDER   (the feed URL is then http://127.0.0.1:PORT/ or any path under it, e.g. /upack/Feed/)
import hashlib, json, os, re, sys, zipfile, datetime
from http.server import ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs, unquote
from fixed_host_proxy import ReplyHandler

FOLDER = sys.argv[2]


def version_key(v):
    m = re.match(r'^(\d+)\.(\d+)\.(\d+)(?:-([^+]*))?', v)
    if not m:
        return ((0, 0, 0), 0, [])
    pre = m.group(4)
    parts = [(0, int(p), '') if p.isdigit() else (1, 0, p) for p in pre.split('.')] if pre else []
    return ((int(m.group(1)), int(m.group(2)), int(m.group(3))), 0 if pre else 1, parts)


def read_packages():
    """Every .upack file of the folder: its upack.json plus what the feed knows of the file."""
    result = []
    for fn in sorted(os.listdir(FOLDER)):
        path = os.path.join(FOLDER, fn)
        if not fn.endswith('.upack') or not os.path.isfile(path):
            continue
        with zipfile.ZipFile(path) as z:
            manifest = json.loads(z.read('upack.json').decode('utf-8-sig'))
            files = [i for i in z.infolist() if i.filename.startswith('package/')]
        data = open(path, 'rb').read()
        mtime = datetime.datetime.fromtimestamp(os.path.getmtime(path), datetime.timezone.utc)
        manifest['group'] = (manifest.get('group') or '').strip('/')
        result.append({'manifest': manifest, 'path': path, 'sha1': hashlib.sha1(data).hexdigest(), 'size': len(data),
                       'published': mtime.strftime('%Y-%m-%dT%H:%M:%S.%fZ'), 'files': files})
    return result


def version_entry(p, file_list):
    e = dict(p['manifest'])
    if not e['group']:
        del e['group']
    e.update({'published': p['published'], 'sha1': p['sha1'], 'size': p['size']})
    if file_list:
        e['fileList'] = [{'name': f.filename[len('package/'):], 'size': None if f.is_dir() else f.file_size,
                          'date': datetime.datetime(*f.date_time).strftime('%Y-%m-%dT%H:%M:%S')} for f in p['files']]
    return e


def package_entries(pkgs):
    """One entry a package name: the latest version's data and every version."""
    by_name = {}
    for p in pkgs:
        m = p['manifest']
        by_name.setdefault((m['group'], m['name']), []).append(p)
    result = []
    for (group, name), versions in sorted(by_name.items()):
        versions.sort(key=lambda p: version_key(p['manifest']['version']), reverse=True)
        latest = versions[0]['manifest']
        e = {'name': name, 'latestVersion': latest['version'], 'versions': [p['manifest']['version'] for p in versions]}
        if group:
            e['group'] = group
        for k in ('title', 'description', 'shortDescription', 'icon'):
            if latest.get(k):
                e[k] = latest[k]
        result.append(e)
    return result


class Handler(ReplyHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        q = {k: v[0] for k, v in parse_qs(url.query, keep_blank_values=True).items()}
        # The feed's API may sit under any prefix (e.g. /upack/MyFeed/): the endpoint is the last segment, or download/...
        full = '/' + url.path.strip('/')
        i = full.find('/download/')
        path = full[i + 1:] if i >= 0 else full.rsplit('/', 1)[-1]
        pkgs = read_packages()

        def matches(p):
            m = p['manifest']
            return ((not q.get('group') or m['group'] == q['group'].strip('/'))
                    and (not q.get('name') or m['name'].lower() == q['name'].lower()))

        if path == 'packages':
            entries = package_entries([p for p in pkgs if matches(p)])
            if q.get('count'):
                entries = entries[:int(q['count'])]
            return self.reply(200, entries)
        if path == 'versions':
            selected = sorted((p for p in pkgs if matches(p)), key=lambda p: version_key(p['manifest']['version']), reverse=True)
            file_list = q.get('includeFileList') == 'true'
            if q.get('version'):
                one = [p for p in selected if p['manifest']['version'] == q['version']]
                return self.reply(200, version_entry(one[0], file_list)) if one else self.reply(404, b'Package version not found.', 'text/plain')
            return self.reply(200, [version_entry(p, file_list) for p in selected])
        if path == 'search':
            term = q.get('term', '').lower()
            hit = lambda e: any(term in (e.get(k) or '').lower() for k in ('group', 'name', 'title', 'description'))
            return self.reply(200, [e for e in package_entries(pkgs) if hit(e)])
        if path.startswith('download/'):
            parts = [unquote(s) for s in path[len('download/'):].split('/')]
            if len(parts) >= 2:
                group, name, version = '/'.join(parts[:-2]), parts[-2], parts[-1]
                for p in pkgs:
                    m = p['manifest']
                    if m['group'] == group and m['name'].lower() == name.lower() and m['version'] == version:
                        return self.send_file(p['path'], 'application/zip')
            return self.reply(404, b'Package not found.', 'text/plain')
        self.reply(404, b'Not found.', 'text/plain')


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
