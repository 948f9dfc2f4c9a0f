"""Stand-in serial line: a pseudo-terminal in raw mode whose slave is linked as a serial port
(/dev/ttyUSB<n>, which Mono's SerialPort.GetPortNames lists). Programs opening it under Mono need
ptymodem.so (beside this file) in LD_PRELOAD."""
import os, time, tty as ttymod


def open_line(link=None):
    """Returns the master end (non-blocking) and the link; the slave stays open here."""
    master, slave = os.openpty()
    ttymod.setraw(slave)
    os.set_blocking(master, False)
    if link is None:
        n = 0
        while os.path.lexists('/dev/ttyUSB%d' % n):
            n += 1
        link = '/dev/ttyUSB%d' % n
    if os.path.lexists(link):
        os.unlink(link)
    os.symlink(os.ttyname(slave), link)
    return master, link


def write_all(master, b):
    """Writes all of b to the non-blocking master end."""
    while b:
        try:
            b = b[os.write(master, b):]
        except BlockingIOError:
            time.sleep(0.001)
