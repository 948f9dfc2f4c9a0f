#!/usr/bin/env python3
"""Stand-in for the error-report mail server smtp.reports.example (a server that can't be had here):
SMTP on a loopback port with STARTTLS, saving each message it accepts as a file <n>.eml in the
folder it is given. Started through start.sh, which points the name at this machine and makes Mono
trust the certificate. Prints "READY <port>" when it listens and "MAIL <file>" for each message.
"""
import argparse, os, socket, ssl, sys, threading, warnings


def serve(conn, ctx, folder, lock):
    f = conn.makefile('rb')
    send = lambda s: conn.sendall((s + '\r\n').encode())
    send('220 smtp.reports.example ESMTP stand-in')
    tls, mail = False, None
    while True:
        line = f.readline()
        if not line:
            return
        cmd = line.decode('ascii', 'replace').strip()
        verb = cmd.split(' ')[0].upper()
        if verb in ('EHLO', 'HELO'):
            send('250-smtp.reports.example' + ('' if tls else '\r\n250-STARTTLS') + '\r\n250 8BITMIME')
        elif verb == 'STARTTLS' and not tls:
            send('220 Ready to start TLS')
            conn = ctx.wrap_socket(conn, server_side=True)
            f, tls = conn.makefile('rb'), True
            send = lambda s: conn.sendall((s + '\r\n').encode())
        elif verb == 'MAIL':
            mail = []
            send('250 OK')
        elif verb == 'RCPT':
            send('250 OK')
        elif verb == 'DATA' and mail is not None:
            send('354 End data with <CR><LF>.<CR><LF>')
            while True:
                l = f.readline()
                if l in (b'.\r\n', b'.\n', b''):
                    break
                mail.append(l[1:] if l.startswith(b'..') else l)
            with lock:
                n = len([x for x in os.listdir(folder) if x.endswith('.eml')]) + 1
                path = os.path.join(folder, '%d.eml' % n)
                with open(path, 'wb') as out:
                    out.writelines(mail)
            print('MAIL ' + path, flush=True)
            mail = None
            send('250 OK queued')
        elif verb == 'QUIT':
            send('221 Bye')
            return
        elif verb in ('RSET', 'NOOP'):
            send('250 OK')
        else:
            send('502 Command not implemented')


def main():
    p = argparse.ArgumentParser(description=__doc__)
    p.add_argument('folder')
    p.add_argument('--port', type=int, default=5873)
    p.add_argument('--cert', required=True)
    p.add_argument('--key', required=True)
    a = p.parse_args()
    os.makedirs(a.folder, exist_ok=True)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(a.cert, a.key)
    # Mono's SmtpClient offers TLS 1.0 for STARTTLS.
    warnings.simplefilter('ignore', DeprecationWarning)
    ctx.minimum_version = ssl.TLSVersion.TLSv1
    ctx.set_ciphers('DEFAULT:@SECLEVEL=0')
    srv = socket.socket()
    srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    srv.bind(('127.0.0.1', a.port))
    srv.listen(5)
    print('READY %d' % a.port, flush=True)
    lock = threading.Lock()
    while True:
        conn, _ = srv.accept()
        threading.Thread(target=serve, args=(conn, ctx, a.folder, lock), daemon=True).start()


if __name__ == '__main__':
    main()
