#!/usr/bin/env python3
"""Stand-in for the Ptáci nest-box terminal (a device): speaks the Serkom protocol on a
pseudo-terminal linked as /dev/ttyUSB<n> and on a loopback TCP port (for the Bluetooth stand-in).

Frames: 0xC5, function, address, length, data, XOR checksum; a reply carries the function with
bit 7 set, an unknown function is answered with function 0. Only the terminal's own address is
answered. State (RAM, IRAM, EEPROM with the pass log, configuration, clock, VCNL registers) is
kept for the life of the process.

Standard input, one command a line:
  CHIP [TYPE]     a pass of chip CHIP (type 1 inner, 2 outer, 5, 6, 7, 13 Bluetooth on, 14 reset)
  badchk N        the next N replies carry a wrong checksum
  emutest B       sends an EmulatorTest request (0x30) with byte B, again each second until it
                  is answered (at most 10 times), and prints the answer
  send TEXT       writes TEXT as it is to the serial line
  received        prints "RECEIVED <text>" with the text that came outside frames since the last
                  time (CR and LF as \\r and \\n)
Prints "READY <tty> <tcp port>" when it listens, "OK" for a command done, and "EMUTEST <hex
bytes>" for the answer to emutest.
"""
import argparse, os, select, signal, socket, struct, sys, time

sys.path.insert(0, os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'serial'))
import ptyline

EE_SIZE = 0x20000
LOG_ADDR = 0x100


class Terminal:
    def __init__(self, a):
        self.addr = a.addr
        self.app = 2 if a.app == 'Ptaci2' else 1
        self.version = [a.bios_h, a.bios_l, a.hw, a.app_h, a.app_l, self.app, a.variant, a.state,
                        a.serial & 0xFF, a.serial >> 8]
        self.bufsize = a.bufsize
        self.ram = bytearray(0x10000)
        self.iram = bytearray(range(256))
        self.ee = bytearray(b'\xff' * EE_SIZE)
        # serial A001, base year, rate 2, current 19, interrupt 34, thresholds 0 and 5000
        # (big-endian), timeouts 1000 ms, inner sensor on, wake chip 0, reader EM4102, interval 5 s
        self.konf = bytearray(struct.pack('<HHBBB', 1, time.localtime().tm_year, 2, 19, 34) +
                              struct.pack('>HH', 0, 5000) +
                              struct.pack('<HHHBIBH', 1000, 1000, 1000, 1, 0, 0, 5))
        self.log_addr = LOG_ADDR
        self.log_end = LOG_ADDR
        self.clock = 0.0            # offset of the terminal's clock from this machine's
        self.vcnl = {}
        self.badchk = 0

    def now(self):
        return time.localtime(time.time() + self.clock)

    def add_pass(self, chip, typ=1):
        """One 8-byte record in the layout that Pruchod.Parse reads, stamped with the clock."""
        if self.log_end + 8 > EE_SIZE:
            return
        t = self.now()
        sec, mi, hour, day, mon = t.tm_sec % 60, t.tm_min, t.tm_hour, t.tm_mday, t.tm_mon
        b = bytearray(8)
        b[0] = (typ & 0x0F) << 4 | 0x08 | (sec & 0x07)
        b[1] = (sec >> 3) & 0x07 | (mi & 0x1F) << 3
        b[2] = (mi >> 5) & 0x01 | (hour & 0x1F) << 1 | (day & 0x03) << 6
        b[3] = (day >> 2) & 0x07 | (mon & 0x0F) << 3 | (t.tm_year & 1) << 7
        b[4:8] = (chip & 0xFFFFFFFF).to_bytes(4, 'little')
        self.ee[self.log_end:self.log_end + 8] = b
        self.log_end += 8

    def answer(self, fce, d):
        """The reply data to one request, or None for an unknown function."""
        le = lambda i, n: int.from_bytes(d[i:i + n], 'little')
        if fce == 0x11:
            return bytes(self.version)
        if fce == 0x02:
            a, n = le(0, 2), min(d[2], self.bufsize)
            return bytes(self.ram[a:a + n])
        if fce == 0x01:
            a = le(0, 2)
            self.ram[a:a + len(d) - 2] = d[2:]
            return b''
        if fce == 0x0C:
            a = d[0]
            return bytes(self.iram[a:a + min(self.bufsize, 256 - a)])
        if fce == 0x1C:
            a, n = le(0, 3), min(d[3], self.bufsize)
            return bytes(self.ee[a:a + n])
        if fce == 0x1B:
            a = le(0, 3)
            self.ee[a:a + len(d) - 3] = d[3:]
            return b''
        if fce == 0x0E:
            t = self.now()
            return bytes([t.tm_sec % 60, t.tm_min, t.tm_hour, (t.tm_wday + 1) % 7, t.tm_mday, t.tm_mon,
                          t.tm_year - 2000])
        if fce == 0x07:
            s, mi, h, _, day, mon, y = d[:7]
            self.clock = time.mktime((2000 + y, mon, day, h, mi, s, 0, 0, -1)) - time.time()
            return b''
        if fce in (0x14, 0x0A):
            return b''
        if fce == 0x40:
            self.log_end = self.log_addr
            return b''
        if fce == 0x41:
            return bytes(self.konf) + bytes(23) + self.log_addr.to_bytes(3, 'little') + \
                self.log_end.to_bytes(3, 'little')
        if fce == 0x42:
            self.konf[:len(d)] = d[:25]
            return b''
        if fce == 0x43:
            regs = self.vcnl.setdefault(le(0, 2), bytearray(128))
            a = le(2, 2) & 0x7F
            return bytes(regs[a:a + d[4]])
        if fce == 0x44:
            regs = self.vcnl.setdefault(le(0, 2), bytearray(128))
            a = le(2, 2) & 0x7F
            regs[a:a + len(d) - 4] = d[4:]
            return b''
        return None


def frame(fce, addr, data, bad=False):
    raw = bytes([0xC5, fce, addr, len(data)]) + data
    chk = 0
    for b in raw:
        chk ^= b
    return raw + bytes([chk ^ (0xFF if bad else 0)])


class Link:
    """One byte stream to the PC: the pty or a TCP connection."""
    def __init__(self, term, fd, write):
        self.term, self.fd, self.write, self.buf = term, fd, write, bytearray()
        self.emutest = False
        self.text = bytearray()

    def feed(self, data):
        self.buf += data
        while True:
            start = self.buf.find(0xC5)
            if start < 0:
                self.text += self.buf
                self.buf.clear()
                return
            self.text += self.buf[:start]
            del self.buf[:start]
            if len(self.buf) < 5 or len(self.buf) < self.buf[3] + 5:
                return
            n = self.buf[3] + 5
            raw, self.buf = bytes(self.buf[:n]), self.buf[n:]
            chk = 0
            for b in raw[:-1]:
                chk ^= b
            if chk != raw[-1]:
                continue
            fce, addr, d = raw[1], raw[2], raw[4:-1]
            if fce & 0x80:
                if self.emutest:
                    self.emutest = False
                    print('EMUTEST ' + ' '.join('%02X' % b for b in d), flush=True)
                continue
            if addr != self.term.addr:
                continue
            res = self.term.answer(fce, d)
            bad = self.term.badchk > 0
            if bad:
                self.term.badchk -= 1
            self.write(frame(0 if res is None else fce | 0x80, addr, res or b'', bad))


def main():
    p = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    p.add_argument('--tty', help='link for the serial line (default: the first free /dev/ttyUSB<n>)')
    p.add_argument('--tcp', type=int, default=0, help='loopback TCP port (0: any free one)')
    p.add_argument('--addr', type=int, default=240)
    p.add_argument('--app', choices=['Ptaci', 'Ptaci2'], default='Ptaci')
    p.add_argument('--bios-h', type=int, default=1)
    p.add_argument('--bios-l', type=int, default=5)
    p.add_argument('--hw', type=int, default=2)
    p.add_argument('--app-h', type=int, default=1)
    p.add_argument('--app-l', type=int, default=50)
    p.add_argument('--variant', type=int, default=0)
    p.add_argument('--state', type=int, default=0)
    p.add_argument('--serial', type=int, default=1234)
    p.add_argument('--bufsize', type=int, default=128)
    p.add_argument('--pass', dest='passes', action='append', default=[], metavar='CHIP[:TYPE]')
    a = p.parse_args()

    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    term = Terminal(a)
    for ps in a.passes:
        chip, _, typ = ps.partition(':')
        term.add_pass(int(chip), int(typ or 1))

    master, tty = ptyline.open_line(a.tty)

    srv = socket.socket()
    srv.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    srv.bind(('127.0.0.1', a.tcp))
    srv.listen(4)

    def write_pty(b):
        ptyline.write_all(master, b)

    pty = Link(term, master, write_pty)
    links = {master: pty}
    inputs = [srv, sys.stdin]
    print('READY %s %d' % (tty, srv.getsockname()[1]), flush=True)
    try:
        while True:
            r, _, _ = select.select(inputs + list(links), [], [], 0.2)
            if pty.emutest and time.time() - pty.emutest_sent > 1 and pty.emutest_tries < 10:
                pty.emutest_sent, pty.emutest_tries = time.time(), pty.emutest_tries + 1
                write_pty(pty.emutest_frame)
            for f in r:
                if f is srv:
                    c, _ = srv.accept()
                    links[c.fileno()] = Link(term, c, c.sendall)
                    links[c.fileno()].sock = c
                elif f is sys.stdin:
                    line = sys.stdin.readline()
                    if not line:
                        inputs.remove(sys.stdin)
                        continue
                    w = line.split()
                    if not w:
                        continue
                    if w[0] == 'badchk':
                        term.badchk = int(w[1])
                    elif w[0] == 'send':
                        write_pty(line[5:].rstrip('\n').encode())
                    elif w[0] == 'received':
                        text = pty.text.decode('latin-1').replace('\r', '\\r').replace('\n', '\\n')
                        pty.text.clear()
                        print('RECEIVED ' + text, flush=True)
                        continue
                    elif w[0] == 'emutest':
                        pty.emutest, pty.emutest_sent, pty.emutest_tries = True, time.time(), 1
                        pty.emutest_frame = frame(0x30, term.addr, bytes([int(w[1])]))
                        write_pty(pty.emutest_frame)
                        continue
                    else:
                        term.add_pass(int(w[0]), int(w[1]) if len(w) > 1 else 1)
                    print('OK', flush=True)
                else:
                    link = links[f]
                    try:
                        data = os.read(f, 4096) if f == master else link.sock.recv(4096)
                    except (BlockingIOError, OSError):
                        data = None
                    if data:
                        link.feed(data)
                    elif f != master:
                        link.sock.close()
                        del links[f]
    finally:
        os.unlink(tty)


if __name__ == '__main__':
    main()
