#!/usr/bin/env python3
"""Stand-in for the data logger and its GSM modem (not the real device): serves a content file on
both links at once.

The protocol:
- Commands: RdVersion 0x10, RdParam 0x11, GetPointNum 0x14, Send_GetResult 0x15, RdDataFlash 0x16,
  RdBatteryLevel 0x17, RdScreenshot 0x18, SendKey 0x19. A request is the code, its complement and
  the arguments (little-endian); over GSM it ends in 2 CRC bytes, and every reply too, its CRC
  running over the request without its CRC, then over the reply. A request with a bad CRC or an
  unknown code gets no reply.
- Flash: 512-byte pages, page 0 unused; a process is its header page (the 256-byte header, then 8
  sensor types a slot), then one record a point, RecordSize floats (0xFFFFFFFF for null).
- USB: a TCP port on 127.0.0.1; host to device a transfer comes as its 4-byte length, then its
  bytes; the replies go back as they are.
- GSM: a pseudo-terminal linked at the given path (./COM1 by default), the modem's AT dialogue,
  ATD to the content's phone number gives CONNECT 9600, then the binary protocol until +++
  after a second of silence; ATH drops the call.
- Screen: 320x240, 1 bit a pixel, 40 bytes a row; an ink frame, a 16x16 ink block that U, D, L, R
  move by 16 pixels (start 16,16), and the last key's code as 8 squares of 8x8 at x = 16 * (i + 1),
  y = 224, high bit first, filled for a 1.
- A process with "shown" records (only its first "shown" rows, PointNum 0xFFFFFFFF, StopDT 0xFF)
  until the second RdParam part 0 request; from then on it holds all its rows and has ended.

Usage: logger.py CONTENT.json [--usb-port N] [--com PATH]; prints "ready usb=PORT com=PATH".
"""
import argparse
import datetime
import json
import os
import pty
import select
import socket
import struct
import threading
import time
import tty

RD_VERSION, RD_PARAM, GET_POINT_NUM, SEND_GET_RESULT = 0x10, 0x11, 0x14, 0x15
RD_DATA_FLASH, RD_BATTERY_LEVEL, RD_SCREENSHOT, SEND_KEY = 0x16, 0x17, 0x18, 0x19
# request lengths without CRC; RdParam is "c ~c" for part 0 and "c ~c k:4" for part k
REQUEST_LENGTHS = {RD_VERSION: [2], RD_PARAM: [2, 6], GET_POINT_NUM: [4], SEND_GET_RESULT: [4],
                   RD_DATA_FLASH: [6], RD_BATTERY_LEVEL: [2], RD_SCREENSHOT: [2], SEND_KEY: [3]}
PAGE = 512
PROCS_IN_PARAMS = 41
PERIOD_UNITS = [1, 60, 3600, 86400]
WIDTH, HEIGHT = 320, 240


def crc(data, reg=0x5AA5):
    """The checksum of GSMModem.addCRC, carried on from reg."""
    for byte in data:
        val = byte
        for _ in range(8):
            temp = val
            val >>= 1
            for tap in (0x8000, 0x0800, 0x0100, 0x0040):
                if reg & tap:
                    temp += 1
            reg = ((temp & 1) + (reg << 1)) & 0xFFFF
    return reg


def with_crc(request, reply):
    return reply + struct.pack('<H', crc(request + reply))


def tdt(dt):
    return bytes([dt.second, dt.minute, dt.hour, dt.day, dt.month, dt.year - 2000])


class Process:
    def __init__(self, number, content):
        self.number = number
        self.start = datetime.datetime.strptime(content['start'], '%Y-%m-%d %H:%M:%S')
        unit, count = content['period']
        self.period = unit << 8 | count
        self.step = datetime.timedelta(seconds=PERIOD_UNITS[unit] * count)
        self.adapters = content['adapters']
        self.rows = content['rows']
        self.shown = content.get('shown')
        self.record_size = len(self.rows[0]) if self.rows else 0
        self.header_page = 0

    def recording(self):
        return self.shown is not None

    def points(self):
        return self.shown if self.recording() else len(self.rows)

    def size(self):
        return PAGE + self.points() * self.record_size * 4

    def pages(self):
        return (PAGE + len(self.rows) * self.record_size * 4 + PAGE - 1) // PAGE

    def point_num(self):
        return 0xFFFFFFFF if self.recording() else len(self.rows)

    def image(self):
        if self.recording():
            stop = b'\xff' * 6
        else:
            stop = tdt(self.start + self.step * (len(self.rows) - 1))
        ad_num = bytes(a['number'] for a in self.adapters).ljust(32, b'\xff')
        ad_dis = bytes(a.get('disabled', 0) for a in self.adapters).ljust(32, b'\0')
        header = struct.pack('<III', self.number, self.header_page, self.point_num()) + tdt(self.start) + stop
        header += struct.pack('<HHB', self.record_size, self.period, len(self.adapters)) + ad_num + ad_dis
        types = b''.join(bytes(a['gauges']) for a in self.adapters).ljust(256, bytes([127]))
        data = b''.join(b'\xff\xff\xff\xff' if v is None else struct.pack('<f', v)
                        for row in self.rows[:self.points()] for v in row)
        return header.ljust(256, b'\0') + types + data


class Device:
    def __init__(self, content):
        self.content = content
        self.lock = threading.Lock()
        self.processes = [Process(i + 1, p) for i, p in enumerate(content['processes'])]
        page = 1
        for proc in self.processes:
            proc.header_page = page
            page += proc.pages()
        self.param_requests = 0
        self.block = [16, 16]
        self.last_key = 0

    def flash_page(self, page):
        for proc in self.processes:
            if proc.header_page <= page < proc.header_page + proc.pages():
                offset = (page - proc.header_page) * PAGE
                return proc.image()[offset:offset + PAGE].ljust(PAGE, b'\xff')
        return b'\xff' * PAGE

    def process_at(self, page):
        return next((p for p in self.processes if p.header_page == page), None)

    def entries(self):
        return [struct.pack('<H', p.header_page) + tdt(p.start) + struct.pack('<I', p.size())
                for p in self.processes]

    def screen(self):
        buf = bytearray(WIDTH * HEIGHT // 8)

        def ink(x, y):
            buf[y * WIDTH // 8 + x // 8] |= 0x80 >> (x % 8)

        for x in range(WIDTH):
            ink(x, 0)
            ink(x, HEIGHT - 1)
        for y in range(HEIGHT):
            ink(0, y)
            ink(WIDTH - 1, y)
        for x in range(16):
            for y in range(16):
                ink(self.block[0] + x, self.block[1] + y)
        for i in range(8):
            if self.last_key & (0x80 >> i):
                for x in range(8):
                    for y in range(8):
                        ink(16 * (i + 1) + x, 224 + y)
        return bytes(buf)

    def press(self, key):
        self.last_key = key
        moves = {ord('U'): (0, -16), ord('D'): (0, 16), ord('L'): (-16, 0), ord('R'): (16, 0)}
        dx, dy = moves.get(key, (0, 0))
        self.block[0] = min(max(self.block[0] + dx, 0), WIDTH - 16)
        self.block[1] = min(max(self.block[1] + dy, 0), HEIGHT - 16)

    def answer(self, request, gsm):
        """The reply to one request (without CRC), or None when it gets none."""
        code = request[0]
        with self.lock:
            if code == RD_VERSION:
                text = self.content['version'].encode('latin-1')
                return struct.pack('<I', len(text) + (2 if gsm else 0)) + text
            if code == RD_PARAM:
                if len(request) == 2:
                    self.param_requests += 1
                    if self.param_requests == 2:
                        for proc in self.processes:
                            proc.shown = None
                    body = struct.pack('<III', self.content['card_size'], len(self.processes),
                                       sum(p.points() for p in self.processes))
                    part = 0
                else:
                    body = b''
                    part = struct.unpack_from('<I', request, 2)[0]
                body += b''.join(self.entries()[part * PROCS_IN_PARAMS:(part + 1) * PROCS_IN_PARAMS])
                return struct.pack('<I', len(body) + (2 if gsm else 0)) + body
            if code == GET_POINT_NUM:
                proc = self.process_at(struct.unpack_from('<H', request, 2)[0])
                return struct.pack('<II', proc.size(), proc.point_num()) if proc else struct.pack('<II', 0, 0)
            if code == SEND_GET_RESULT:
                page = struct.unpack_from('<H', request, 2)[0]
                proc = self.process_at(page)
                return struct.pack('<I', proc.size() if proc else 0) + self.flash_page(page)
            if code == RD_DATA_FLASH:
                return self.flash_page(struct.unpack_from('<I', request, 2)[0])
            if code == RD_BATTERY_LEVEL:
                return bytes(self.content.get('battery', [])).ljust(32, b'\0')
            if code == RD_SCREENSHOT:
                return struct.pack('<I', WIDTH * HEIGHT // 8) + self.screen()
            if code == SEND_KEY:
                self.press(request[2])
            return None


def valid_start(buf):
    return buf[0] in REQUEST_LENGTHS and buf[1] == (~buf[0] & 0xFF)


def serve_usb(device, server):
    while True:
        conn, _ = server.accept()
        conn.setsockopt(socket.IPPROTO_TCP, socket.TCP_NODELAY, 1)
        threading.Thread(target=usb_connection, args=(device, conn), daemon=True).start()


def recv_exact(conn, count):
    data = b''
    while len(data) < count:
        chunk = conn.recv(count - len(data))
        if not chunk:
            return None
        data += chunk
    return data


def usb_connection(device, conn):
    with conn:
        while True:
            head = recv_exact(conn, 4)
            request = head and recv_exact(conn, struct.unpack('<I', head)[0])
            if request is None:
                return
            if len(request) >= 2 and valid_start(request):
                reply = device.answer(request, False)
                if reply is not None:
                    conn.sendall(reply)


class Modem:
    def __init__(self, device, link):
        self.device = device
        self.modem = device.content['modem']
        self.master, self.slave = pty.openpty()
        tty.setraw(self.slave)
        if os.path.lexists(link):
            os.remove(link)
        os.symlink(os.ttyname(self.slave), link)
        self.echo = True
        self.pin_ok = not self.modem.get('pin')
        self.data_mode = False
        self.buffer = b''
        self.last_rx = time.time()

    def send(self, text):
        os.write(self.master, text if isinstance(text, bytes) else text.encode('latin-1'))

    def run(self):
        while True:
            select.select([self.master], [], [])
            chunk = os.read(self.master, 4096)
            silence = time.time() - self.last_rx
            self.last_rx = time.time()
            if self.data_mode:
                if chunk.startswith(b'+++') and silence >= 0.9:
                    self.data_mode = False
                    self.buffer = b''
                    self.send('\r\nOK\r\n')
                    chunk = chunk[3:]
                else:
                    self.buffer += chunk
                    self.binary()
                    continue
            self.buffer += chunk
            while b'\r' in self.buffer and not self.data_mode:
                line, self.buffer = self.buffer.split(b'\r', 1)
                self.buffer = self.buffer.lstrip(b'\n')
                if self.echo:
                    self.send(line + b'\r')
                self.command(line.decode('latin-1').strip())

    def binary(self):
        while len(self.buffer) >= 2:
            if not valid_start(self.buffer):
                self.buffer = self.buffer[1:]
                continue
            lengths = REQUEST_LENGTHS[self.buffer[0]]
            for length in lengths:
                if len(self.buffer) < length + 2:
                    return
                request = self.buffer[:length]
                if struct.unpack_from('<H', self.buffer, length)[0] == crc(request):
                    self.buffer = self.buffer[length + 2:]
                    reply = self.device.answer(request, True)
                    if reply is not None:
                        self.send(with_crc(request, reply))
                    break
            else:
                self.buffer = self.buffer[lengths[-1] + 2:]

    def command(self, line):
        cmd = line.upper()
        ok = '\r\nOK\r\n'
        if cmd in ('ATZ', 'ATE0', 'ATE1'):
            self.echo = cmd != 'ATE0'
            self.send(ok)
        elif cmd in ('AT', 'ATH') or cmd.startswith('AT+IFC') or cmd.startswith('AT\\Q'):
            self.send(ok)
        elif cmd == 'AT+CGMM':
            self.send('\r\n%s\r\n%s' % (self.modem['model'], ok))
        elif cmd == 'AT+CPIN?':
            self.send('\r\n+CPIN: %s\r\n%s' % ('READY' if self.pin_ok else 'SIM PIN', ok))
        elif cmd.startswith('AT+CPIN='):
            self.pin_ok = line[8:].strip('"') == self.modem['pin']
            self.send('\r\n+CPIN: READY\r\n' + ok if self.pin_ok else '\r\n+CME ERROR: 16\r\n')
        elif cmd == 'AT+CREG?':
            self.send('\r\n+CREG: 0,%d\r\n%s' % (self.modem['creg'], ok))
        elif cmd == 'AT+CSQ':
            self.send('\r\n+CSQ: %d,0\r\n%s' % (self.modem['csq'], ok))
        elif cmd.startswith('AT+CUSD='):
            self.send(ok)
            text = self.modem['balance'].encode('utf-16-be').hex().upper()
            threading.Timer(1.5, self.send, ['\r\n+CUSD: 0,"%s",72\r\n' % text]).start()
        elif cmd.startswith('ATD'):
            if cmd[3:].rstrip(';') == self.modem['phone']:
                self.data_mode = True
                self.send('\r\nCONNECT 9600\r\n')
            else:
                self.send('\r\nNO CARRIER\r\n')
        else:
            self.send('\r\nERROR\r\n')


def main():
    parser = argparse.ArgumentParser(description='Stand-in for the data logger and its GSM modem.')
    parser.add_argument('content')
    parser.add_argument('--usb-port', type=int, default=0)
    parser.add_argument('--com', default='COM1')
    args = parser.parse_args()
    with open(args.content, encoding='utf-8') as f:
        device = Device(json.load(f))
    server = socket.socket()
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(('127.0.0.1', args.usb_port))
    server.listen()
    modem = Modem(device, args.com)
    threading.Thread(target=serve_usb, args=(device, server), daemon=True).start()
    print('ready usb=%d com=%s' % (server.getsockname()[1], os.path.abspath(args.com)), flush=True)
    modem.run()


if __name__ == '__main__':
    main()
