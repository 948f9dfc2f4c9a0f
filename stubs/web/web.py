#!/usr/bin/env python3
"""Stand-ins for the web that ZWebClient, AgilityHelperForm and ZWebProxies reach (servers that
can't be had here), both on loopback:

- a web server with a test page: /page.html (a page with a declared charset and a few nodes),
  /cookie (sets the cookie sid), /login/check (sets the cookie user with no path, and sends on to
  the relative address welcome), /echo and /login/echo (answer the request's method, headers and
  body as text);
- an HTTP proxy (the addresses of the embedded proxy list, 127.0.0.1:3128): it answers the
  requests sent through it itself: http://ip-check.example/ip.php with the address the request
  came from, any other address with the file of the site folder stubs/web/site/<host>/<path>
  (index.html for a folder), else 404.
Prints "READY <web port> <proxy port>" when both listen.
"""
import argparse, os, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit

SITE = os.path.join(os.path.dirname(os.path.abspath(__file__)), 'site')
PAGE = ('<html><head><meta http-equiv="Content-Type" content="text/html; charset=windows-1250">'
        '<title>Ptáci</title></head><body><ul id="seznam">'
        '<li class="ptak">Sýkora</li><li class="ptak">Brhlík</li><li>Jiné</li></ul></body></html>')


class Handler(BaseHTTPRequestHandler):
    def answer(self, code, body, ctype='text/plain; charset=utf-8', headers=()):
        self.send_response(code)
        self.send_header('Content-Type', ctype)
        self.send_header('Content-Length', str(len(body)))
        for k, v in headers:
            self.send_header(k, v)
        self.end_headers()
        self.wfile.write(body)

    def proxied(self, url):
        u = urlsplit(url)
        if u.hostname == 'ip-check.example' and u.path == '/ip.php':
            return self.answer(200, self.client_address[0].encode())
        path = os.path.normpath(os.path.join(SITE, u.hostname, u.path.lstrip('/')))
        if os.path.isdir(path):
            path = os.path.join(path, 'index.html')
        if not path.startswith(SITE) or not os.path.isfile(path):
            return self.answer(404, b'not found')
        with open(path, 'rb') as f:
            self.answer(200, f.read(), 'text/html; charset=utf-8')

    def handle_any(self):
        length = int(self.headers.get('Content-Length') or 0)
        body = self.rfile.read(length) if length else b''
        if self.path.startswith('http://'):
            return self.proxied(self.path)
        if self.path == '/page.html':
            return self.answer(200, PAGE.encode('cp1250'), 'text/html')
        if self.path == '/cookie':
            return self.answer(200, b'cookie set', headers=[('Set-Cookie', 'sid=abc123; Path=/')])
        if self.path == '/login/check':
            return self.answer(302, b'moved', headers=[('Location', 'welcome'), ('Set-Cookie', 'user=ptak')])
        if self.path in ('/echo', '/login/echo'):
            text = self.command + '\n' + str(self.headers) + body.decode('utf-8', 'replace')
            return self.answer(200, text.encode())
        self.answer(404, b'not found')

    do_GET = do_POST = do_PUT = handle_any

    def log_message(self, *args):
        pass


def main():
    p = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    p.add_argument('--port', type=int, default=0, help='web server port (0: any free one)')
    p.add_argument('--proxy-port', type=int, default=3128)
    a = p.parse_args()
    web = ThreadingHTTPServer(('127.0.0.1', a.port), Handler)
    proxy = ThreadingHTTPServer(('127.0.0.1', a.proxy_port), Handler)
    threading.Thread(target=proxy.serve_forever, daemon=True).start()
    print('READY %d %d' % (web.server_address[1], proxy.server_address[1]), flush=True)
    web.serve_forever()


if __name__ == '__main__':
    main()
