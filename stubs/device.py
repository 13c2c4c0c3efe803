#!/usr/bin/env python3
"""Stand-in for the Bluetooth LE board at the far end of the serial cable; it is not the chip.

It talks over one end of a pty pair (socat makes the pair, the tool opens the other end):
  python3 stubs/device.py /tmp/guart-device

Every byte that is not a DFU frame is echoed back, so text, hex and log frames sent from the
tool come back to it. A DFU frame (44 47, type, length, payload, 16-bit sum; layouts in
src/BleDfu.cs) is answered from a model of the board's memory: RAM, inner and external flash,
eFuse, OTP, NVDS, registers, system config and boot info, so a read gives what an earlier write,
program or erase left. Status bytes: 01 done, 00 done but failed (checksum mismatch, NVDS tag
missing), 02 refused (unknown type, bad payload, address out of range).
"""
import os
import select
import struct
import sys
import time

ISP_CHECK = 0x00
DUT_START = 0x4444          # frame the chip sends when it runs again after reset_chip
RESET_CTRL_REG = 0xA000C558 # bit 24 set again releases the chip from reset
CHIP_ID_REG = 0x00045004
IMG_INFO_LEN = 40
DEV_TYPE_GU = 0x03
DEV_TYPE_DUT = 0x04


class Mem:
    """A memory range; bytes never written read as fill."""

    def __init__(self, base, size, fill):
        self.base, self.size, self.fill, self.data = base, size, fill, {}

    def check(self, addr, n):
        if addr < self.base or addr + n > self.base + self.size:
            raise ValueError('address out of range')

    def read(self, addr, n):
        self.check(addr, n)
        return bytes(self.data.get(a, self.fill) for a in range(addr, addr + n))

    def write(self, addr, data):
        self.check(addr, len(data))
        for i, b in enumerate(data):
            self.data[addr + i] = b

    def erase(self, addr, n):
        self.check(addr, n)
        for a in range(addr, addr + n):
            self.data.pop(a, None)


class Board:
    def __init__(self, send):
        self.send = send
        self.ram = Mem(0x20000000, 0x40000, 0x00)
        self.flash = [Mem(0x01000000, 0x100000, 0xFF), Mem(0x00000000, 0x800000, 0xFF)]
        self.flash_id = [0x001460C8, 0x001740EF]
        self.efuse = Mem(0, 512, 0x00)
        self.otp = Mem(0, 0x400, 0xFF)
        self.nvds = {}
        self.regs = {CHIP_ID_REG: 0xB88}
        self.sys_config = Mem(0, 10 * IMG_INFO_LEN, 0xFF)
        self.boot_info = Mem(0, IMG_INFO_LEN, 0xFF)
        self.version = b'GR551x stand-in\x00'
        self.program = None
        self.restarting = False

    @staticmethod
    def frame(ftype, payload, length=None):
        body = struct.pack('<HH', ftype, len(payload) if length is None else length) + payload
        return b'DG' + body + struct.pack('<H', sum(body) & 0xFFFF)

    def feed(self, buf):
        """Handles what it can of buf and returns the rest (a frame not yet complete)."""
        while buf:
            i = buf.find(b'DG')
            if i < 0:
                keep = 1 if buf.endswith(b'D') else 0
                self.echo(buf[:len(buf) - keep])
                return buf[len(buf) - keep:]
            self.echo(buf[:i])
            buf = buf[i:]
            if len(buf) < 8:
                return buf
            ftype, n = struct.unpack_from('<HH', buf, 2)
            if n > 1500:
                self.echo(buf[:2])
                buf = buf[2:]
                continue
            if len(buf) < 8 + n:
                return buf
            if sum(buf[2:6 + n]) & 0xFFFF != struct.unpack_from('<H', buf, 6 + n)[0]:
                self.echo(buf[:2])
                buf = buf[2:]
                continue
            self.answer(ftype, buf[6:6 + n])
            buf = buf[8 + n:]
        return buf

    def echo(self, data):
        if data:
            self.send(data)

    def answer(self, ftype, p):
        if ftype == ISP_CHECK:
            # The chip's handshake answer: 01 and the request, under the request's length.
            self.send(self.frame(ftype, b'\x01' + p, len(p)))
            return
        handler = getattr(self, 'cmd_%x' % ftype, None)
        try:
            reply = handler(p)
        except (TypeError, ValueError, IndexError, struct.error):
            reply = b'\x02'
        self.send(self.frame(ftype, reply))
        if self.restarting:
            self.restarting = False
            time.sleep(0.1)
            self.send(self.frame(DUT_START, bytes([DEV_TYPE_DUT])))

    def cmd_1(self, p):  # get info
        return b'\x01' + self.version

    def cmd_2(self, p):  # reset
        return b'\x01'

    def cmd_11(self, p):  # write RAM
        addr, n = struct.unpack_from('<IH', p)
        self.ram.write(addr, p[6:6 + n])
        return b'\x01'

    def cmd_12(self, p):  # read RAM
        addr, n = struct.unpack_from('<IH', p)
        return b'\x01' + p[:6] + self.ram.read(addr, n)

    def cmd_21(self, p):  # dump flash
        ftype, addr, n = struct.unpack_from('<BIH', p)
        return b'\x01' + p[1:7] + self.flash[ftype & 1].read(addr, n)

    def cmd_22(self, p):  # erase flash: a 4 KiB page, or all with the 0x10 bit
        etype, addr = struct.unpack_from('<BI', p)
        flash = self.flash[etype & 1]
        if etype & 0x10:
            flash.data.clear()
        else:
            flash.erase(addr & ~0xFFF, 0x1000)
        return b'\x01'

    def cmd_23(self, p):  # program start: image info, or data type; both begin address, size
        addr, size = struct.unpack_from('<II', p, 1)
        info = p[1:1 + IMG_INFO_LEN] if p[0] == 0x02 else None
        self.program = (1 if p[0] == 0x00 else 0, addr, size, info)
        self.flash[self.program[0]].check(addr, size)
        return b'\x01'

    def cmd_24(self, p):  # program flash: 0x11 is the external flash
        mode, addr, n = struct.unpack_from('<BIH', p)
        self.flash[1 if mode == 0x11 else 0].write(addr, p[7:7 + n])
        return b'\x01'

    def cmd_25(self, p):  # program end: the sum of what was written must match
        _, checksum = struct.unpack_from('<BI', p)
        ext, addr, size, info = self.program
        if sum(self.flash[ext].read(addr, size)) & 0xFFFFFFFF != checksum:
            return b'\x00'
        if info is not None:
            self.boot_info.write(0, info)
        return b'\x01'

    def cmd_26(self, p):  # update flash: targets 1 and 2 are external
        target, addr, n = struct.unpack_from('<BIH', p)
        self.flash[1 if target in (1, 2) else 0].write(addr, p[7:7 + n])
        return b'\x01'

    def cmd_27(self, p):  # system config (area 0x00) or boot info (area 0x10); bit 0 writes
        cfg, addr, n = struct.unpack_from('<BIH', p)
        area = self.boot_info if cfg & 0x10 else self.sys_config
        if cfg & 0x01:
            area.write(addr, p[7:7 + n])
            return b'\x01' + p[:7]
        if n == 0:
            n = area.size - addr
        return b'\x01' + struct.pack('<BIH', cfg, addr, n) + area.read(addr, n)

    def cmd_28(self, p):  # NVDS: 0 write, 1 read, 2 delete, 3 place the area
        op = p[0]
        if op == 3:
            self.nvds_area = struct.unpack_from('<II', p, 1)
            return bytes([1, op]) + struct.pack('<HH', 0, 0)
        tag, n = struct.unpack_from('<HH', p, 1)
        if op == 0:
            self.nvds[tag] = bytes(p[5:5 + n])
        elif op == 1:
            data = self.nvds.get(tag)
            if data is None:
                return bytes([0, op]) + struct.pack('<HH', tag, 0)
            return bytes([1, op]) + struct.pack('<HH', tag, len(data)) + data
        elif op == 2:
            return bytes([1 if self.nvds.pop(tag, None) is not None else 0, op]) + struct.pack('<HH', tag, 0)
        else:
            raise ValueError('NVDS operation')
        return bytes([1, op]) + struct.pack('<HH', tag, n)

    def cmd_29(self, p):  # eFuse: a write can only set bits
        op, off, n = struct.unpack_from('<BHH', p)
        if op == 0:
            old = self.efuse.read(off, n)
            self.efuse.write(off, bytes(a | b for a, b in zip(old, p[5:5 + n])))
            return b'\x01' + p[:5]
        return b'\x01' + p[:5] + self.efuse.read(off, n)

    def cmd_2a(self, p):  # external flash config
        self.flash_cfg = bytes(p[:2])
        return b'\x01' + self.flash_cfg

    def cmd_2b(self, p):  # flash id and size
        ext = p[0] & 1
        return b'\x01' + struct.pack('<II', self.flash_id[ext], self.flash[ext].size)

    def cmd_2c(self, p):  # registers: 0 write, 1 read
        op, addr = struct.unpack_from('<BI', p)
        old = self.regs.get(addr, 0)
        if op == 0:
            value, = struct.unpack_from('<I', p, 5)
            self.regs[addr] = value
            if addr == RESET_CTRL_REG and not old & (1 << 24) and value & (1 << 24):
                self.restarting = True
        return b'\x01' + struct.pack('<I', self.regs.get(addr, 0))

    def cmd_2d(self, p):  # copy in the inner flash
        dest, src, n = struct.unpack_from('<III', p)
        self.flash[0].write(dest, self.flash[0].read(src, n))
        return b'\x01'

    def cmd_2e(self, p):  # device recovery
        return b'\x01'

    def cmd_2f(self, p):  # jump
        self.jump_addr, = struct.unpack_from('<I', p)
        return b'\x01'

    def cmd_31(self, p):  # OTP: 0 write, 1 read, 2 delete
        op, addr, n = struct.unpack_from('<BIH', p)
        if op == 0:
            self.otp.write(addr, p[7:7 + n])
        elif op == 2:
            self.otp.erase(addr, n)
        elif op == 1:
            return b'\x01' + p[:7] + self.otp.read(addr, n)
        else:
            raise ValueError('OTP operation')
        return b'\x01' + p[:7]

    def cmd_201(self, p):  # production tests: the tester's type, status, the parameters
        return bytes([DEV_TYPE_GU, 1]) + p

    cmd_202 = cmd_201
    cmd_203 = cmd_201

    def cmd_204(self, p):  # SRAM test: write and read back a pattern
        pattern = bytes(range(256))
        self.ram.write(self.ram.base, pattern)
        return b'\x01' if self.ram.read(self.ram.base, 256) == pattern else b'\x00'


def main():
    fd = os.open(sys.argv[1], os.O_RDWR | os.O_NOCTTY)
    board = Board(lambda data: os.write(fd, data))
    buf = b''
    while True:
        ready, _, _ = select.select([fd], [], [], 0.2)
        if ready:
            buf = board.feed(buf + os.read(fd, 4096))
        elif buf:
            board.echo(buf)  # a frame start that never completed was only text
            buf = b''


if __name__ == '__main__':
    main()
