#!/usr/bin/env python3
"""Stand-in for the build monitor's Arduino board: a pseudo-terminal in place of its serial port.

Prints the terminal's path on the first line, then each command character that it receives with
its meaning, and once a second writes one sensor reading ("T21.5,H40,"), going round the readings
given as TEMPERATURE:HUMIDITY arguments, as in: python3 stubs/arduino.py 21.5:40 22.5:44
"""
import os
import select
import sys
import time
import tty

MEANINGS = {
    '1': 'power on',
    '2': 'power off',
    '3': 'LED build in progress',
    '4': 'LED build succeeded',
    '5': 'LED build failed',
    '6': 'LED strobe mode',
    '7': 'LED strobe demo mode',
    '8': 'reset',
}


def main():
    readings = [reading.split(':') for reading in sys.argv[1:] or ['21.5:40']]
    # The board's own end stays open, and so does one handle on the port's end, so that the
    # program can close and reopen the port without hanging the terminal up.
    board, port = os.openpty()
    tty.setraw(port)
    os.set_blocking(board, False)
    print(os.ttyname(port), flush=True)
    sent, next_reading = 0, time.monotonic() + 1
    while True:
        ready, _, _ = select.select([board], [], [], max(0.0, next_reading - time.monotonic()))
        if ready:
            for command in os.read(board, 1024).decode('ascii', 'replace'):
                print(f'received {command}: {MEANINGS.get(command, "unknown")}', flush=True)
        if time.monotonic() >= next_reading:
            temperature, humidity = readings[sent % len(readings)]
            sent, next_reading = sent + 1, next_reading + 1
            try:
                os.write(board, f'T{temperature},H{humidity},'.encode('ascii'))
            except BlockingIOError:
                pass  # nobody has read the port for a long while: this reading is dropped


if __name__ == '__main__':
    try:
        main()
    except KeyboardInterrupt:
        pass
