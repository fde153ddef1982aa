#!/usr/bin/env python3
"""Sensor stand-in (not the real device, not part of the program).

A plain replacement for the laser sensor that OpticalWindowAdjuster talks to over its USB virtual
serial port, for machines that have no such device. It makes a pseudo-terminal, links it where
the program searches for ports (/dev/ttyACM0 by default) and answers the text commands (#IN, #CR,
#CW, #PD, #PE, #GT) and safety frames (SR07, AR01, CR10, CW10, CC, FS, FE) the program sends, with
its own CRC-16 (CCITT-FALSE) and its own state. Mono's SerialPort needs stubs/libptyshim.so
preloaded into the program to open a pseudo-terminal.

A channel's contamination reading follows the DA value last written to reserved_5: it falls from
474 to 0 as the DA value rises, at a point that differs a little per channel.

    python3 stubs/sensor_standin.py [--link /dev/ttyACM0] [--password PASSWORD] [--serial 1234567]
                                    [--master-slave] [--locked-out]
"""
import argparse
import os
import signal
import sys
import tty

STX, ETX = b"\x02", b"\x03"
CHANNELS = 8
TABLE_LENGTH = 4096


def crc16(text):
    """CRC-16/CCITT-FALSE of an ASCII string, as four uppercase hex digits."""
    crc = 0xFFFF
    for byte in text.encode("ascii"):
        crc ^= byte << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021) if crc & 0x8000 else (crc << 1)
            crc &= 0xFFFF
    return "%04X" % crc


class Sensor:
    def __init__(self, options):
        self.options = options
        self.params = {
            "serial_number": options.serial,
            "user_password": options.password,
            "diagnostic_mode": "000",
            "developer_mode": "000",
            "s_reserved_02": "00000",
        }
        for n in range(1, 6):
            self.params["reserved_%d" % n] = "00000"
        table = ["0"] * TABLE_LENGTH
        for ch in range(CHANNELS):
            table[ch * 4:ch * 4 + 4] = "%04X" % 100
            table[(ch + 8) * 4:(ch + 8) * 4 + 4] = "%04X" % 1500
        self.table = "".join(table)

    # ---- text commands -------------------------------------------------------------------------
    def text_reply(self, cmd, data=None, status="00"):
        body = cmd + status + ("" if data is None else " " + data)
        return (body + crc16(body) + "\n").encode("ascii")

    def reading(self, channel):
        da = int(self.params.get("reserved_5", "0") or "0", 16)
        return max(0, min(474, 3 * (790 + 10 * channel - da)))

    def answer_text(self, request):
        cmd, rest = request[:3], request[3:-4]  # strip the fixed "FFFF"
        if cmd == "#IN":
            return self.text_reply(cmd, "firmware_version,0=1.00.00:fpga_version,0=211A:serial_number,0="
                                   + self.params["serial_number"])
        if cmd == "#CR":
            if rest not in self.params:
                return self.text_reply(cmd, status="01")
            return self.text_reply(cmd, rest + "=" + self.params[rest])
        if cmd == "#CW":
            name, _, value = rest.partition("=")
            self.params[name] = value
            return self.text_reply(cmd)
        if cmd in ("#PD", "#PE"):
            return self.text_reply(cmd)
        if cmd == "#GT":
            steps = "".join("%04X%04X" % (self.reading(ch), 0x100) for ch in range(CHANNELS))
            return self.text_reply(cmd, "000000000000 010000 " + steps)
        return self.text_reply(cmd, status="01")

    # ---- safety frames -------------------------------------------------------------------------
    def frame_reply(self, cmd, arg, data="", status="00", echo=None):
        body_tail = (echo + status) if echo is not None else (status + data)
        length = 1 + 4 + 2 + 2 + len(body_tail) + 4 + 1
        text = "%04X" % length + cmd + arg + body_tail
        return STX + (text + crc16(text)).encode("ascii") + ETX

    def answer_frame(self, frame):
        text = frame[1:-1]
        cmd, arg, data = text[4:6], text[6:8], text[8:-4]
        if int(text[0:4], 16) != len(frame) or crc16(text[:-4]) != text[-4:]:
            return self.frame_reply(cmd, arg, status="02")
        if cmd == "SR" and arg == "07":
            return self.frame_reply(cmd, arg, ("01" if self.options.master_slave else "00") + "000000")
        if cmd == "AR" and arg == "01":
            lockout = "1" if self.options.locked_out else "0"
            return self.frame_reply(cmd, arg, "000" + "0" + "00" + lockout + "0" * (8687 - 7))
        if cmd == "CR" and arg == "10":
            return self.frame_reply(cmd, arg, self.table)
        if cmd == "CW" and arg == "10" and len(data) == TABLE_LENGTH:
            self.table = data
            low = [int(data[ch * 4:ch * 4 + 4], 16) for ch in range(CHANNELS)]
            high = [int(data[(ch + 8) * 4:(ch + 8) * 4 + 4], 16) for ch in range(CHANNELS)]
            log("table written: Low=%s High=%s" % (low, high))
            return self.frame_reply(cmd, arg, echo=data)
        if cmd in ("CC", "FS", "FE"):
            if cmd == "FE" and arg == "01":
                log("restarting")
            return self.frame_reply(cmd, arg)
        return self.frame_reply(cmd, arg, status="01")


def log(message):
    print(message, flush=True)


def main():
    parser = argparse.ArgumentParser(description="Sensor stand-in on a pseudo-terminal.")
    parser.add_argument("--link", default="/dev/ttyACM0")
    parser.add_argument("--password", default="PASSWORD")
    parser.add_argument("--serial", default="1234567")
    parser.add_argument("--master-slave", action="store_true")
    parser.add_argument("--locked-out", action="store_true")
    options = parser.parse_args()

    sensor = Sensor(options)
    master, slave = os.openpty()
    tty.setraw(slave)  # own handle on the line, so the program can close and reopen it
    if os.path.islink(options.link):
        os.unlink(options.link)
    os.symlink(os.ttyname(slave), options.link)
    log("sensor stand-in on %s" % options.link)

    buffer = b""
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    try:
        while True:
            buffer += os.read(master, 65536)
            while True:
                start = min((i for i in (buffer.find(b"#"), buffer.find(STX)) if i >= 0), default=-1)
                if start < 0:
                    buffer = b""
                    break
                buffer = buffer[start:]
                end = buffer.find(b"\n" if buffer[:1] == b"#" else ETX)
                if end < 0:
                    break
                request, buffer = buffer[:end + 1].decode("ascii"), buffer[end + 1:]
                if request[0] == "#":
                    log("<- " + request.strip())
                    reply = sensor.answer_text(request.strip())
                else:
                    log("<- " + request[1:9])
                    reply = sensor.answer_frame(request)
                os.write(master, reply)
    except KeyboardInterrupt:
        pass
    finally:
        if os.path.islink(options.link):
            os.unlink(options.link)


if __name__ == "__main__":
    main()
