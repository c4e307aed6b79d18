# Stands in for a Docker registry's token service (the "Bearer realm" of docker-registry's token auth, as Docker Hub runs one):
# answers GET /token?service=...&scope=repository:<name>:<actions> for the user and password it is given (HTTP basic auth)
# with a JWT signed by a key of its own (<dir>/token.key, made with openssl as fixed_host_proxy.py makes its CA), whose
# certificate it writes to <dir>/token.crt for the registry's rootcertbundle.
# Usage: docker_token.py <port> <dir> <user:password> <service/issuer name>
import base64, hashlib, http.server, json, os, subprocess, sys, time, urllib.parse
from fixed_host_proxy import ReplyHandler

port, folder, credentials, service = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
openssl = lambda *a, **kw: subprocess.run(["openssl", *a], check=True, capture_output=True, cwd=folder, **kw).stdout
openssl("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-keyout", "token.key", "-out", "token.crt", "-days", "2", "-subj", "/CN=" + service)

# the key id as docker-registry's libtrust computes it: base32 of the first 30 bytes of SHA-256 over the DER public key, in groups of 4
der = base64.b64decode(b"".join(openssl("x509", "-in", "token.crt", "-pubkey", "-noout").splitlines()[1:-1]))
b32 = base64.b32encode(hashlib.sha256(der).digest()[:30]).decode().rstrip('=')
kid = ':'.join(b32[i:i + 4] for i in range(0, len(b32), 4))

def b64(data):
    return base64.urlsafe_b64encode(data).rstrip(b'=').decode()

class Handler(ReplyHandler):
    def do_GET(self):
        url = urllib.parse.urlparse(self.path)
        query = urllib.parse.parse_qs(url.query)
        if url.path != '/token':
            return self.send_error(404)
        if self.headers.get('Authorization') != 'Basic ' + base64.b64encode(credentials.encode()).decode():
            self.send_response(401)
            self.send_header('WWW-Authenticate', 'Basic realm="token"')
            self.end_headers()
            return
        access = []
        for scope in query.get('scope', []):
            kind, _, rest = scope.partition(':')
            repo, _, actions = rest.rpartition(':')
            access.append({'type': kind, 'name': repo, 'actions': [a for a in actions.split(',') if a in ('pull', '*')]})
        issued = int(time.time())
        claims = {'iss': service, 'sub': credentials.split(':')[0], 'aud': query.get('service', [''])[0], 'iat': issued, 'nbf': issued - 60,
                  'exp': issued + 300, 'jti': os.urandom(8).hex(), 'access': access}
        signing_input = b64(json.dumps({'typ': 'JWT', 'alg': 'RS256', 'kid': kid}).encode()) + '.' + b64(json.dumps(claims).encode())
        token = signing_input + '.' + b64(openssl('dgst', '-sha256', '-sign', 'token.key', input=signing_input.encode()))
        self.reply(200, {'token': token, 'expires_in': 300})

    def log_message(self, *args):
        pass

http.server.HTTPServer(('127.0.0.1', port), Handler).serve_forever()
