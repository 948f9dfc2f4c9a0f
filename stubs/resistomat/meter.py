#!/usr/bin/env python3
"""Stand-in for the resistance meter that Resistomat2316 drives (a device), on a stand-in serial
line (stubs/serial). Framing as the driver writes it: a command <EOT>addr group "sr"<STX>cmd<LF><ETX>
is answered ACK, or NAK for a command it does not know (SYST:ERR? then tells why); a query is then
polled with <EOT>addr group "po"<ENQ> and answered <STX>data<LF><ETX>, and after our ACK, EOT.

It simulates one resistor of the value given (ohms). INIT starts a measurement that runs a short
while (operation condition bit 4), then is done (bit 8); FETC? gives the reading in the unit of the
range chosen with SENS:FRES:RANG:MAN (mOHM, OHM or KOHM).
Prints "READY <tty>" when it listens.
"""
import argparse, os, select, signal, sys, time
from decimal import Decimal

sys.path.insert(0, os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'serial'))
import ptyline

STX, ETX, EOT, ENQ, ACK, NAK, LF = 2, 3, 4, 5, 6, 0x15, 10
RANGES = {'2MOHM', '20MOHM', '200MOHM', '2OHM', '20OHM', '200OHM', '2KOHM', '20KOHM', '200KOHM'}


class Meter:
    def __init__(self, ohms, duration):
        self.ohms, self.duration = Decimal(ohms), duration
        self.reset()
        self.error = '0,"No error"'

    def reset(self):
        self.range, self.started = '2KOHM', None

    def condition(self):
        if self.started is None:
            return 0
        return 16 if time.time() - self.started < self.duration else 256

    def reading(self):
        text = lambda d: format(d.normalize(), 'f')
        if self.range.endswith('MOHM'):
            return text(self.ohms * 1000) + 'mOHM'
        if self.range.endswith('KOHM'):
            return text(self.ohms / 1000) + 'KOHM'
        return text(self.ohms) + 'OHM'

    def command(self, cmd):
        """The answer to a query, '' for a command done, None for one it does not know."""
        word = cmd.split(' ')[0].upper()
        if word == '*IDN?':
            return 'RESISTOMAT,2316,stand-in,1.0'
        if word in ('*RST',):
            self.reset()
            return ''
        if word in ('STAT:PRES', 'SENS:FRES:TIME:CONS'):
            return ''
        if word in ('ABORT', 'ABOR'):
            self.started = None
            return ''
        if word == 'SENS:FRES:RANG:MAN' and cmd.split(' ')[-1].upper() in RANGES:
            self.range = cmd.split(' ')[-1].upper()
            return ''
        if word == 'INIT':
            self.started = time.time()
            return ''
        if word in ('STAT:OPER:COND?', 'S:O:C?'):
            return str(self.condition())
        if word == 'FETC?':
            return self.reading()
        if word in ('STAT:OPER:ENAB?', 'STAT:QUES:ENAB?', 'STAT:OPER:EVEN?', 'STAT:QUES:EVEN?', 'STAT:QUES:COND?'):
            return '0'
        if word == 'SYST:ERR?':
            err, self.error = self.error, '0,"No error"'
            return err
        self.error = '-113,"Undefined header ' + word + '"'
        return None


def main():
    p = argparse.ArgumentParser(description=__doc__, formatter_class=argparse.RawDescriptionHelpFormatter)
    p.add_argument('--tty', help='link for the serial line (default: the first free /dev/ttyUSB<n>)')
    p.add_argument('--ohms', default='1500', help='the simulated resistor')
    p.add_argument('--duration', type=float, default=0.3, help='seconds a measurement takes')
    a = p.parse_args()
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    meter = Meter(a.ohms, a.duration)
    master, tty = ptyline.open_line(a.tty)
    print('READY %s' % tty, flush=True)
    frame, answer, polled = bytearray(), '', False

    def write(b):
        ptyline.write_all(master, b)
    try:
        while True:
            select.select([master], [], [])
            try:
                data = os.read(master, 4096)
            except BlockingIOError:
                continue
            for b in data:
                if b == EOT:
                    frame = bytearray()
                elif b == ACK and polled:
                    polled = False
                    write(bytes([EOT]))
                else:
                    frame.append(b)
                    if b == ETX and frame[4:6] == b'sr' and STX in frame:
                        cmd = frame[frame.index(STX) + 1:].rstrip(bytes([ETX, LF])).decode('ascii')
                        answer = meter.command(cmd)
                        write(bytes([NAK if answer is None else ACK]))
                    elif b == ENQ and frame[4:6] == b'po':
                        polled = True
                        write(bytes([STX]) + (answer or '').encode('ascii') + bytes([LF, ETX]))
    finally:
        os.unlink(tty)


if __name__ == '__main__':
    main()
