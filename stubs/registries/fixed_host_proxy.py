# Stand-in for HTTPS hosts that the code fixes and that serve plain files: OSV's archive storage
# (osv-vulnerabilities.storage.googleapis.com, <ecosystem>/all.zip, read by OsvDownloader in src/Vulnerabilities) and the licence
# catalogue host (cdn.example, pgdb/pgld.ah, read by LicenseImporter in src/Licenses). No setting names those hosts, so this runs
# as the HTTP proxy that the product's proxy setting (AlreFenConfig.Proxy: Enabled, Host 127.0.0.1, Port) names: it takes CONNECT
# for the hosts given on its command line only, never connects anywhere, and answers inside the tunnel itself with TLS, using a
# certificate for those hosts from a CA it makes at start (CERTDIR/ca.pem; CERTDIR/bundle.pem is the system bundle plus that CA,
# for the program's SSL_CERT_FILE). A GET of https://HOST/PATH answers the file ROOT/HOST/PATH as it is, or 404.
# Usage: /usr/bin/python3 fixed_host_proxy.py PORT ROOT CERTDIR HOST [HOST...]
# The other stand-ins here import from this file (it starts no server then): ReplyHandler (reply, send_file), deb_control
# (artifactory_api.py, sona_api.py), nuspec_metadata (alrefen_api.py, azure_api.py, nuget_feed.py), and for azure_api.py
# the CA (make_certificates) and the CONNECT tunnel (TunnelHandler).
import io, json, os, re, ssl, subprocess, sys, tarfile, urllib.parse, zipfile, xml.etree.ElementTree as ET
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler


def make_certificates(certdir, hosts, ca_name, common_name):
    """The CA (CERTDIR/ca.pem, CERTDIR/bundle.pem) and a TLS server context with a certificate for the hosts."""
    os.makedirs(certdir, exist_ok=True)
    run = lambda *a: subprocess.run(["openssl", *a], check=True, capture_output=True, cwd=certdir)
    run("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", "ca.key", "-out", "ca.pem", "-days", "2", "-subj", "/CN=" + ca_name,
        "-addext", "basicConstraints=critical,CA:TRUE", "-addext", "keyUsage=critical,keyCertSign,cRLSign")
    run("req", "-newkey", "rsa:2048", "-nodes", "-keyout", "server.key", "-out", "server.csr", "-subj", "/CN=" + common_name)
    with open(os.path.join(certdir, "server.ext"), "w") as f:
        f.write("subjectAltName=" + ",".join("DNS:" + h for h in hosts) + "\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n")
    run("x509", "-req", "-in", "server.csr", "-CA", "ca.pem", "-CAkey", "ca.key", "-CAcreateserial", "-out", "server.pem", "-days", "2", "-extfile", "server.ext")
    system = "/etc/ssl/certs/ca-certificates.crt"
    with open(os.path.join(certdir, "bundle.pem"), "w") as f:
        f.write((open(system).read() if os.path.exists(system) else "") + open(os.path.join(certdir, "ca.pem")).read())
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(os.path.join(certdir, "server.pem"), os.path.join(certdir, "server.key"))
    return ctx


def deb_control(path):
    """The fields of the control file in a .deb (an ar archive holding control.tar.*)."""
    data = open(path, "rb").read()
    pos = 8
    while pos + 60 <= len(data):
        name, size = data[pos:pos + 16].decode().strip().rstrip("/"), int(data[pos + 48:pos + 58])
        body = data[pos + 60:pos + 60 + size]
        if name.startswith("control.tar"):
            with tarfile.open(fileobj=io.BytesIO(body)) as t:
                member = next(m for m in t.getmembers() if m.name.lstrip("./") == "control")
                text = t.extractfile(member).read().decode()
            return dict(re.findall(r"^([A-Za-z-]+):\s*(.*)$", text, re.M))
        pos += 60 + size + (size & 1)
    return {}


def nuspec_metadata(path):
    """The metadata fields of the .nuspec in a .nupkg, by element name."""
    with zipfile.ZipFile(path) as z:
        spec = ET.fromstring(z.read(next(n for n in z.namelist() if n.endswith(".nuspec") and "/" not in n)))
    return {e.tag.split("}")[-1]: (e.text or "").strip() for e in next(e for e in spec if e.tag.endswith("metadata"))}


class ReplyHandler(BaseHTTPRequestHandler):
    def reply(self, code, body, ctype="application/json"):
        """Answers the body: bytes as they are, anything else as JSON."""
        data = body if isinstance(body, bytes) else json.dumps(body).encode()
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def send_file(self, path, ctype="application/octet-stream"):
        with open(path, "rb") as f:
            return self.reply(200, f.read(), ctype)


class TunnelHandler(ReplyHandler):
    """Takes CONNECT to one of `hosts` (port 443) and answers inside the tunnel itself with TLS from `context`; there,
    self.host is the tunnel's host (None outside a tunnel). `hosts_text` names the hosts in the refusal."""
    protocol_version = "HTTP/1.1"
    host = None
    hosts, hosts_text, context = (), "", None

    def do_CONNECT(self):
        host, _, p = self.path.partition(":")
        if host not in self.hosts or p != "443":
            self.send_error(403, "This stand-in answers for " + self.hosts_text + " only")
            return
        self.send_response(200, "Connection established")
        self.send_header("Content-Length", "0")
        self.end_headers()
        self.wfile.flush()
        tls = self.context.wrap_socket(self.connection, server_side=True)
        inner = type("TunnelHandler", (type(self),), {"host": host})
        inner(tls, self.client_address, self.server)
        self.close_connection = True

    def log_message(self, *args):
        pass


class Handler(TunnelHandler):
    def do_GET(self):
        if self.host is None:
            return self.reply(403, b"Only CONNECT to " + ", ".join(hosts).encode() + b" is served", "text/plain")
        base = os.path.join(root, self.host)
        path = os.path.realpath(os.path.join(base, urllib.parse.unquote(urllib.parse.urlsplit(self.path).path).lstrip("/")))
        if not path.startswith(base + os.sep) or not os.path.isfile(path):
            return self.reply(404, b"not found", "text/plain")
        self.send_file(path)


if __name__ == "__main__":
    port, root, certdir, hosts = int(sys.argv[1]), os.path.realpath(sys.argv[2]), sys.argv[3], sys.argv[4:]
    Handler.hosts, Handler.hosts_text = hosts, ", ".join(hosts)
    Handler.context = make_certificates(certdir, hosts, "Fixed hosts stand-in CA", hosts[0])
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
