#!/usr/bin/env python3
# Stand-in for the download servers (downloads.example, packages.example), reached through http_proxy:
# serves files from WWW/{host}/{path} over https only: it answers CONNECT by speaking TLS on the connection with CERT
# and KEY, and refuses plain http requests.
# Usage: server.py PORT WWW CERT KEY
import http.server, os, shutil, ssl, sys
from urllib.parse import urlsplit

port, www, cert, key = sys.argv[1:5]
tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
tls.load_cert_chain(cert, key)


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.0"

    def do_GET(self):
        if "://" in self.path:
            self.send_error(403, "https only")
            return
        url = urlsplit("//" + self.headers["Host"] + self.path)
        path = os.path.join(www, url.hostname, url.path.lstrip("/"))
        if not os.path.isfile(path):
            self.send_error(404)
            return
        self.send_response(200)
        self.send_header("Content-Length", str(os.path.getsize(path)))
        self.end_headers()
        with open(path, "rb") as f:
            shutil.copyfileobj(f, self.wfile)

    def do_CONNECT(self):
        self.send_response(200)
        self.end_headers()
        self.wfile.flush()
        Handler(tls.wrap_socket(self.connection, server_side=True), self.client_address, self.server)
        self.close_connection = True


http.server.ThreadingHTTPServer(("127.0.0.1", int(port)), Handler).serve_forever()
