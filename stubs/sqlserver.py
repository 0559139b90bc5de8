#!/usr/bin/env python3
"""Stand-in for SQL Server (ks.mssql repositories); not the real server.

A small TDS 7.4 server on 127.0.0.1 that runs the statements of UpdateDbService and of
SqlConnection.GetSchema ("Databases") against an SQLite database file: SQL Server logins, no
encryption, SQL batches and parameterized RPC calls (sp_executesql), results in the column types
that the program reads (nvarchar, int, datetime, bit, varbinary). Names are taken without "dbo."
and brackets, and "@" parameters are bound. The database is named after the file (updates.db
is "updates"); "master..sysdatabases" lists it with master. Python standard library only.

usage:
  sqlserver.py PORT DBFILE [--login NAME:PASSWORD]...   serve DBFILE; without --login any login
  sqlserver.py fill DBFILE ROOT                         fill DBFILE from ROOT/APP/VERSION/...
"""
import datetime
import hashlib
import os
import re
import socket
import socketserver
import sqlite3
import struct
import sys
import threading

SCHEMA = '''
CREATE TABLE IF NOT EXISTS appupdate_APP (ID INTEGER PRIMARY KEY, NAME NVARCHAR(255) NOT NULL, VERSION NVARCHAR(50) NOT NULL, IS_UPDATING BIT NULL);
CREATE TABLE IF NOT EXISTS appupdate_APPFILES (APP INT NOT NULL, NAME NVARCHAR(500) NOT NULL, SIZE INT, DATETIME DATETIME, ATTRIBUTES INT,
    FILE_VERSION NVARCHAR(50), CHECKSUM NVARCHAR(64), IS_DIRECTORY BIT, CONTENTS VARBINARY);
'''

# File attributes as System.IO.FileAttributes numbers them.
READ_ONLY, DIRECTORY, ARCHIVE = 0x1, 0x10, 0x20


def fill(dbfile, root):
    """Adds every ROOT/APP/VERSION folder, with its folders and files, replacing what is there."""
    db = sqlite3.connect(dbfile)
    db.executescript(SCHEMA)
    for app in sorted(os.listdir(root)):
        for version in sorted(os.listdir(os.path.join(root, app))):
            base = os.path.join(root, app, version)
            if not os.path.isdir(base):
                continue
            for (old,) in db.execute('SELECT ID FROM appupdate_APP WHERE NAME=? AND VERSION=?', (app, version)).fetchall():
                db.execute('DELETE FROM appupdate_APPFILES WHERE APP=?', (old,))
                db.execute('DELETE FROM appupdate_APP WHERE ID=?', (old,))
            app_id = db.execute('INSERT INTO appupdate_APP (NAME, VERSION) VALUES (?, ?)', (app, version)).lastrowid
            for folder, dirs, files in os.walk(base):
                dirs.sort()
                for name in dirs + sorted(files):
                    path = os.path.join(folder, name)
                    is_dir = os.path.isdir(path)
                    data = None if is_dir else open(path, 'rb').read()
                    attributes = (DIRECTORY if is_dir else ARCHIVE) | (0 if os.access(path, os.W_OK) else READ_ONLY)
                    moment = datetime.datetime.fromtimestamp(int(os.path.getmtime(path))).strftime('%Y-%m-%d %H:%M:%S')
                    db.execute('INSERT INTO appupdate_APPFILES VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?)', (
                        app_id, os.path.relpath(path, base), 0 if is_dir else len(data), moment, attributes, None,
                        None if is_dir else hashlib.md5(data).hexdigest(), 1 if is_dir else 0, data))
    db.commit()
    db.close()


# TDS encoding

def ucs2(text):
    return text.encode('utf-16-le')


def b_varchar(text):
    return bytes([len(text)]) + ucs2(text)


def us_varchar(text):
    return struct.pack('<H', len(text)) + ucs2(text)


COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
NVARCHAR, INTN, BITN, DATETIMN, BIGVARBIN, FLTN = 0xE7, 0x26, 0x68, 0x6F, 0xA5, 0x6D


def column_type(decl, value):
    """The TDS type of a result column, from its declared SQLite type, else from a value."""
    decl = (decl or '').upper()
    if 'INT' in decl:
        return INTN
    if 'BIT' in decl:
        return BITN
    if 'DATE' in decl:
        return DATETIMN
    if 'BIN' in decl or 'BLOB' in decl:
        return BIGVARBIN
    if 'CHAR' in decl or 'TEXT' in decl:
        return NVARCHAR
    if isinstance(value, bool) or isinstance(value, int):
        return INTN
    if isinstance(value, float):
        return FLTN
    if isinstance(value, bytes):
        return BIGVARBIN
    return NVARCHAR


def type_info(kind):
    if kind == NVARCHAR:
        return bytes([kind]) + struct.pack('<H', 8000) + COLLATION
    if kind == BIGVARBIN:
        return bytes([kind]) + struct.pack('<H', 0xFFFF)
    return bytes([kind, {INTN: 4, BITN: 1, DATETIMN: 8, FLTN: 8}[kind]])


def encode_value(kind, value):
    if kind == NVARCHAR:
        if value is None:
            return b'\xff\xff'
        data = ucs2(str(value))[:8000]
        return struct.pack('<H', len(data)) + data
    if kind == BIGVARBIN:
        if value is None:
            return b'\xff' * 8
        data = bytes(value)
        # PLP: total length, one chunk, terminator.
        return struct.pack('<QI', len(data), len(data)) + data + b'\x00' * 4 if data else struct.pack('<QI', 0, 0)
    if value is None:
        return b'\x00'
    if kind == INTN:
        return b'\x04' + struct.pack('<i', int(value))
    if kind == BITN:
        return b'\x01' + bytes([1 if value else 0])
    if kind == FLTN:
        return b'\x08' + struct.pack('<d', float(value))
    if kind == DATETIMN:
        moment = datetime.datetime.fromisoformat(str(value))
        days = (moment.date() - datetime.date(1900, 1, 1)).days
        ticks = round((moment - datetime.datetime.combine(moment.date(), datetime.time())).total_seconds() * 300)
        return b'\x08' + struct.pack('<iI', days, ticks)
    raise ValueError(kind)


def done(token, status, count=0):
    return struct.pack('<BHHQ', token, status, 0xC1, count)


def error(number, message, klass=16):
    body = struct.pack('<iBB', number, 1, klass) + us_varchar(message) + b_varchar('sqlserver.py') + b_varchar('') + struct.pack('<i', 1)
    return struct.pack('<BH', 0xAA, len(body)) + body


def env_change(kind, new, old):
    body = bytes([kind]) + new + old
    return struct.pack('<BH', 0xE3, len(body)) + body


# TDS decoding of RPC parameters

class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, fmt):
        return struct.unpack('<' + fmt, self.take(struct.calcsize('<' + fmt)))[0]

    def plp(self):
        total = self.unpack('Q')
        if total == 0xFFFFFFFFFFFFFFFF:
            return None
        data = b''
        while True:
            size = self.unpack('I')
            if size == 0:
                return data
            data += self.take(size)

    def value(self):
        """One TYPE_INFO and its value, as a Python value."""
        kind = self.unpack('B')
        if kind in (0xE7, 0xEF, 0xA7, 0xAF, 0xA5, 0xAD):
            maxlen = self.unpack('H')
            if kind in (0xE7, 0xEF, 0xA7, 0xAF):
                self.take(5)
            if maxlen == 0xFFFF:
                data = self.plp()
            else:
                size = self.unpack('H')
                data = None if size == 0xFFFF else self.take(size)
            if data is None or kind in (0xA5, 0xAD):
                return data
            return data.decode('utf-16-le' if kind in (0xE7, 0xEF) else 'latin-1')
        if kind in (0x26, 0x68, 0x6D, 0x6E, 0x6F, 0x24, 0x6A, 0x6C, 0x28, 0x29, 0x2A, 0x2B):
            if kind in (0x26, 0x68, 0x6D, 0x6E, 0x6F, 0x24):
                self.take(1)
            elif kind in (0x6A, 0x6C):
                self.take(3)
            elif kind != 0x28:
                self.take(1)
            size = self.unpack('B')
            data = self.take(size)
            if size == 0:
                return None
            if kind == 0x26:
                return int.from_bytes(data, 'little', signed=True)
            if kind == 0x68:
                return data[0] != 0
            if kind == 0x6D:
                return struct.unpack('<d' if size == 8 else '<f', data)[0]
            return data.hex()
        fixed = {0x30: ('B', 1), 0x34: ('h', 2), 0x38: ('i', 4), 0x7F: ('q', 8), 0x32: ('B', 1)}
        if kind in fixed:
            return self.unpack(fixed[kind][0])
        raise ValueError('Unsupported parameter type 0x%02X' % kind)


def skip_all_headers(data):
    return struct.unpack('<I', data[:4])[0]


def parse_rpc(data):
    """The statement and the named parameters of an sp_executesql call."""
    r = Reader(data, skip_all_headers(data))
    name_length = r.unpack('H')
    if name_length == 0xFFFF:
        proc = r.unpack('H')
    else:
        proc = r.take(name_length * 2).decode('utf-16-le')
    r.take(2)
    params = []
    while r.pos < len(data) and data[r.pos] not in (0x80, 0xFF, 0xFE):
        name = r.take(r.unpack('B') * 2).decode('utf-16-le')
        r.take(1)
        params.append((name, r.value()))
    if proc != 10 and proc != 'sp_executesql':
        raise ValueError('Unsupported procedure: %s' % proc)
    statement = params[0][1]
    return statement, {n.lstrip('@'): v for n, v in params[2:]}


class Database:
    """The SQLite file and what the statements are translated into."""

    def __init__(self, path):
        self.path = path
        self.name = os.path.splitext(os.path.basename(path))[0]
        self.lock = threading.Lock()
        db = sqlite3.connect(path)
        db.executescript(SCHEMA)
        db.close()

    def run(self, statement, params):
        """Runs a statement and returns (columns, rows, count); columns are (name, TDS type)."""
        # "IF OBJECT_ID('x') IS NULL EXEC ... ELSE EXEC ...": the objects asked for exist.
        branch = re.match(r"(?is)\s*IF\s+OBJECT_ID\('[^']*'\)\s+IS\s+NULL\s+EXEC\s.*?\sELSE\s+(EXEC\s.*)$", statement)
        if branch:
            statement = branch.group(1)
        # "EXEC sp_executesql N'statement', N'declarations', @inner=@outer...".
        call = re.match(r"(?is)\s*EXEC\s+sp_executesql\s+N'((?:[^']|'')*)'(?:\s*,\s*N'(?:[^']|'')*')?(.*)$", statement)
        if call:
            statement = call.group(1).replace("''", "'")
            params = {inner: params.get(outer) for inner, outer in re.findall(r'@(\w+)\s*=\s*@(\w+)', call.group(2))}
        sql = re.sub(r'\[?dbo\]?\.', '', statement)
        sql = re.sub(r'\[([^\]]*)\]', r'\1', sql).replace('master..sysdatabases', 'temp.sysdatabases')
        if re.match(r'\s*(SET|BEGIN TRAN|COMMIT|ROLLBACK|USE)\b', sql, re.I):
            return [], [], 0
        with self.lock:
            db = sqlite3.connect(self.path)
            try:
                db.execute('CREATE TEMP TABLE sysdatabases (name NVARCHAR(128), dbid INT, crdate DATETIME)')
                db.executemany('INSERT INTO temp.sysdatabases VALUES (?, ?, ?)', [('master', 1, '2000-01-01 00:00:00'), (self.name, 5, '2000-01-01 00:00:00')])
                cursor = db.execute(sql, params)
                if cursor.description is None:
                    db.commit()
                    return [], [], cursor.rowcount
                rows = cursor.fetchall()
                declared = {}
                for table in ('appupdate_APP', 'appupdate_APPFILES', 'sysdatabases'):
                    for column in db.execute('PRAGMA table_info(%s)' % table):
                        declared[column[1].lower()] = column[2]
                columns = []
                for i, d in enumerate(cursor.description):
                    source = re.search(r'(\w+)\s+as\s+%s\b' % re.escape(d[0]), sql, re.I)
                    decl = declared.get((source.group(1) if source else d[0]).lower())
                    columns.append((d[0], column_type(decl, next((r[i] for r in rows if r[i] is not None), None))))
                return columns, rows, len(rows)
            finally:
                db.close()


class Handler(socketserver.BaseRequestHandler):
    packet_size = 4096

    def read_message(self):
        kind, data = None, b''
        while True:
            header = self.receive(8)
            if not header:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack('>H', header[2:4])[0]
            data += self.receive(length - 8)
            if status & 0x01:
                return kind, data

    def receive(self, n):
        data = b''
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return b''
            data += chunk
        return data

    def send(self, payload, kind=0x04):
        size = self.packet_size - 8
        chunks = [payload[i:i + size] for i in range(0, len(payload), size)] or [b'']
        for n, chunk in enumerate(chunks):
            status = 0x01 if n == len(chunks) - 1 else 0x00
            self.request.sendall(struct.pack('>BBHHBB', kind, status, len(chunk) + 8, 0, (n + 1) % 256, 0) + chunk)

    def handle(self):
        db = self.server.database
        while True:
            kind, data = self.read_message()
            if kind is None:
                return
            if kind == 0x12:
                self.send(self.prelogin())
            elif kind == 0x10:
                reply, ok = self.login(data)
                self.send(reply)
                if not ok:
                    return
            elif kind in (0x01, 0x03):
                try:
                    if kind == 0x01:
                        statement, params = data[skip_all_headers(data):].decode('utf-16-le'), {}
                    else:
                        statement, params = parse_rpc(data)
                    sys.stderr.write('%s %r\n' % (statement, params))
                    columns, rows, count = db.run(statement, params)
                    self.send(self.results(columns, rows, count, kind == 0x03))
                except Exception as e:
                    self.send(error(50000, str(e)) + done(0xFD, 0x02))
            elif kind == 0x06:
                self.send(done(0xFD, 0x20))
            else:
                self.send(error(50000, 'Unsupported request') + done(0xFD, 0x02))

    def prelogin(self):
        options = [(0x00, bytes([15, 0, 0x07, 0xD0, 0, 0])), (0x01, b'\x02'), (0x02, b'\x00'), (0x03, b''), (0x04, b'\x00')]
        offset = len(options) * 5 + 1
        head, body = b'', b''
        for token, value in options:
            head += struct.pack('>BHH', token, offset + len(body), len(value))
            body += value
        return head + b'\xff' + body

    def login(self, data):
        def field(pos):
            offset, length = struct.unpack('<HH', data[pos:pos + 4])
            return data[offset:offset + length * 2]
        user = field(40).decode('utf-16-le')
        password = bytes(((b ^ 0xA5) << 4 & 0xF0) | ((b ^ 0xA5) >> 4) for b in field(44)).decode('utf-16-le')
        database = field(68).decode('utf-16-le')
        self.packet_size = max(512, min(32767, struct.unpack('<I', data[8:12])[0] or 4096))
        logins = self.server.logins
        if not user or (logins and logins.get(user) != password):
            return error(18456, "Login failed for user '%s'." % user, 14) + done(0xFD, 0x02), False
        if database and database.lower() not in (self.server.database.name.lower(), 'master'):
            return error(4060, 'Cannot open database "%s" requested by the login. The login failed.' % database, 11) + done(0xFD, 0x02), False
        name = database or 'master'
        ack = b'\x01' + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar('Microsoft SQL Server') + bytes([15, 0, 0x07, 0xD0])
        return (env_change(1, b_varchar(name), b_varchar('master')) +
                env_change(7, bytes([5]) + COLLATION, b'\x00') +
                struct.pack('<BH', 0xAD, len(ack)) + ack +
                env_change(4, b_varchar(str(self.packet_size)), b_varchar('4096')) +
                done(0xFD, 0x00)), True

    def results(self, columns, rows, count, rpc):
        out = b''
        if columns:
            out += struct.pack('<BH', 0x81, len(columns))
            for name, kind in columns:
                out += struct.pack('<IH', 0, 0x01) + type_info(kind) + b_varchar(name)
            for row in rows:
                out += b'\xd1' + b''.join(encode_value(kind, value) for (_, kind), value in zip(columns, row))
        if rpc:
            return out + done(0xFF, 0x10, count) + b'\x79' + struct.pack('<i', 0) + done(0xFE, 0x00)
        return out + done(0xFD, 0x10, count)


def main(argv):
    if len(argv) >= 4 and argv[1] == 'fill':
        return fill(argv[2], argv[3])
    if len(argv) < 3:
        sys.exit(__doc__)
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(('127.0.0.1', int(argv[1])), Handler)
    server.daemon_threads = True
    server.database = Database(argv[2])
    server.logins = dict(argv[i + 1].split(':', 1) for i, a in enumerate(argv) if a == '--login')
    print('sql server on 127.0.0.1,%d with database %s' % (server.server_address[1], server.database.name), flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main(sys.argv)
