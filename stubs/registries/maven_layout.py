# Stands in for a Maven repository's generated files (what a repository manager such as Nexus writes beside the
# artifacts): lays out, from the artifacts already in a folder (group/path/artifact/version/artifact-version[-classifier].ext),
# each artifact's maven-metadata.xml, .md5/.sha1 files of every artifact file, and the repository index
# .index/nexus-maven-repository-index.gz. The folder is then served as it is by a static file server:
#     /usr/bin/python3 stubs/registries/maven_layout.py REPO && /usr/bin/python3 -m http.server PORT --bind 127.0.0.1 --directory REPO
import gzip
import hashlib
import os
import re
import struct
import sys
import time
import xml.etree.ElementTree as ET


def version_key(v):
    return [(0, int(p), '') if p.isdigit() else (1, 0, p) for p in re.split(r'[.-]', v)]


def pom_field(pom_path, name):
    root = ET.parse(pom_path).getroot()
    for el in root:
        if el.tag.split('}')[-1] == name and el.text:
            return el.text.strip()
    return None


def field(name, value):
    n, v = name.encode('utf-8'), value.encode('utf-8')
    return b'\x01' + struct.pack('>H', len(n)) + n + struct.pack('>i', len(v)) + v


def record(fields):
    return struct.pack('>i', len(fields)) + b''.join(field(k, v) for k, v in fields.items())


def main(root):
    artifacts = {}  # (group, artifact) -> {version: folder}
    for folder, _, files in os.walk(root):
        rel = os.path.relpath(folder, root).replace(os.sep, '/').split('/')
        if len(rel) < 3 or rel[0] == '.index':
            continue
        group, artifact, version = '.'.join(rel[:-2]), rel[-2], rel[-1]
        if f'{artifact}-{version}.pom' in files:
            artifacts.setdefault((group, artifact), {})[version] = folder

    records = []  # one a file, with the fields the downloaders read (u, i, n, d, 1)
    for (group, artifact), versions in sorted(artifacts.items()):
        ordered = sorted(versions, key=version_key)
        releases = [v for v in ordered if not v.endswith('-SNAPSHOT')]
        meta = ET.Element('metadata')
        ET.SubElement(meta, 'groupId').text = group
        ET.SubElement(meta, 'artifactId').text = artifact
        versioning = ET.SubElement(meta, 'versioning')
        ET.SubElement(versioning, 'latest').text = ordered[-1]
        if releases:
            ET.SubElement(versioning, 'release').text = releases[-1]
        vs = ET.SubElement(versioning, 'versions')
        for v in ordered:
            ET.SubElement(vs, 'version').text = v
        ET.SubElement(versioning, 'lastUpdated').text = time.strftime('%Y%m%d%H%M%S', time.gmtime())
        ET.ElementTree(meta).write(os.path.join(os.path.dirname(versions[ordered[0]]), 'maven-metadata.xml'), encoding='utf-8', xml_declaration=True)

        for v in ordered:
            folder = versions[v]
            prefix = f'{artifact}-{v}'
            pom = os.path.join(folder, prefix + '.pom')
            name, description = pom_field(pom, 'name'), pom_field(pom, 'description')
            packaging = pom_field(pom, 'packaging') or 'jar'
            files = sorted(f for f in os.listdir(folder) if f.startswith(prefix) and not f.endswith(('.md5', '.sha1')))
            for f in files:
                path = os.path.join(folder, f)
                data = open(path, 'rb').read()
                for alg in ('md5', 'sha1'):
                    with open(path + '.' + alg, 'w') as h:
                        h.write(hashlib.new(alg, data).hexdigest())
                rest = f[len(prefix):]
                if rest.startswith('-'):
                    classifier, ext = rest[1:].split('.', 1)
                else:
                    classifier, ext = 'NA', rest[1:]
                if ext == 'pom' and packaging != 'pom':
                    continue  # the main artifact's record stands for its pom
                fields = {
                    'u': f'{group}|{artifact}|{v}|{classifier}|{ext}',
                    'i': f'{packaging if classifier == "NA" else ext}|{int(os.path.getmtime(path) * 1000)}|{len(data)}|0|0|0|{ext}',
                }
                if name:
                    fields['n'] = name
                if description:
                    fields['d'] = description
                fields['1'] = hashlib.sha1(data).hexdigest()
                records.append(record(fields))

    os.makedirs(os.path.join(root, '.index'), exist_ok=True)
    with gzip.open(os.path.join(root, '.index', 'nexus-maven-repository-index.gz'), 'wb') as out:
        out.write(b'\x01' + struct.pack('>q', int(time.time() * 1000)) + b''.join(records))


if __name__ == '__main__':
    main(sys.argv[1])
