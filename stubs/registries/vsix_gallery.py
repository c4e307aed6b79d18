#!/usr/bin/python3
# Stands in for a remote VSIX gallery (the Atom feed of Visual Studio extensions that VsixConnector and
# VsixFeedDownloadExecution read): GET of any path answers the Atom feed made from the .vsix files in the folder it is given
# (each file's extension.vsixmanifest), whose entries link to the files; GET /<file>.vsix answers the file. Nothing canned.
# Usage: vsix_gallery.py PORT FOLDER   (the connector URL is then http://127.0.0.1:PORT/atom.xml)
import datetime, os, sys, zipfile
import xml.etree.ElementTree as ET
from http.server import ThreadingHTTPServer
from urllib.parse import urlsplit, unquote, quote
from xml.sax.saxutils import escape
from fixed_host_proxy import ReplyHandler

FOLDER = sys.argv[2]
ATOM = 'http://www.w3.org/2005/Atom'
VSX = 'http://schemas.microsoft.com/developer/vsx-syndication-schema/2010'


def read_manifest(path):
    """(id, version, name, description, publisher) from a .vsix file's manifest, either format."""
    with zipfile.ZipFile(path) as z:
        root = ET.fromstring(z.read('extension.vsixmanifest'))
    ns = root.tag[:root.tag.index('}') + 1] if root.tag.startswith('{') else ''
    if root.tag == ns + 'PackageManifest':
        meta = root.find(ns + 'Metadata')
        ident = meta.find(ns + 'Identity')
        return (ident.get('Id'), ident.get('Version'), meta.findtext(ns + 'DisplayName'), meta.findtext(ns + 'Description'), ident.get('Publisher'))
    ident = root.find(ns + 'Identifier')
    return (ident.get('Id'), ident.findtext(ns + 'Version'), ident.findtext(ns + 'Name'), ident.findtext(ns + 'Description'), ident.findtext(ns + 'Author'))


def atom_feed():
    entries = []
    for fn in sorted(os.listdir(FOLDER)):
        path = os.path.join(FOLDER, fn)
        if not fn.endswith('.vsix') or not os.path.isfile(path):
            continue
        ext_id, version, name, description, publisher = read_manifest(path)
        published = datetime.datetime.fromtimestamp(os.path.getmtime(path), datetime.timezone.utc).strftime('%Y-%m-%dT%H:%M:%SZ')
        entries.append(
            f'<entry><id>{escape(ext_id)}</id><title type="text">{escape(name or ext_id)}</title>'
            f'<summary type="text">{escape(description or "")}</summary><published>{published}</published>'
            f'<author><name>{escape(publisher or "")}</name></author><content type="application/octet-stream" src="{escape(quote(fn))}" />'
            f'<Vsix xmlns="{VSX}"><Version>{escape(version)}</Version></Vsix></entry>')
    return f'<?xml version="1.0" encoding="utf-8"?><feed xmlns="{ATOM}">{"".join(entries)}</feed>'.encode()


class Handler(ReplyHandler):
    def do_GET(self):
        name = unquote(urlsplit(self.path).path.strip('/'))
        if name.endswith('.vsix'):
            path = os.path.join(FOLDER, os.path.basename(name))
            if os.path.isfile(path):
                return self.send_file(path)
            return self.reply(404, b'Not found.', 'text/plain')
        self.reply(200, atom_feed(), 'application/atom+xml')


ThreadingHTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
