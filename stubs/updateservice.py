#!/usr/bin/env python3
"""Stand-in for the update web service (ks.http and ks.https repositories); not the real server.

Serves application versions and their files from a folder laid out as ROOT/APP/VERSION/..., on
127.0.0.1, with the calls that the clients in src/App/Settings2 make:
  - JSON: BASE/updateservice.ashx/METHOD (Login, GetVersionNames, GetFiles, UpdateBegin, UpdateEnd,
    GetFileInfo, DownloadFile), with the session cookie that Login sets;
  - SOAP 1.1: BASE/updateservice.svc (or any other path), actions Connect, ServiceInfo,
    GetAvailableUpdateVersions, GetVersionHistory, GetUpdateItems, UpdateDownloadingBegin,
    UpdateDownloadingEnd and GetUpdateFile.
A version that is being downloaded (between UpdateBegin and UpdateEnd) is only counted.
Python standard library only.

usage: updateservice.py PORT ROOT [--user NAME:PASSWORD]
With --user, Login accepts only that user; without it, any.
"""
import base64
import datetime
import gzip
import hashlib
import json
import os
import secrets
import sys
import urllib.parse
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import escape

NS = 'http://allabex.ru'
SOAP = 'http://schemas.xmlsoap.org/soap/envelope/'
ARRAYS = 'http://schemas.microsoft.com/2003/10/Serialization/Arrays'
COMMON = 'http://schemas.datacontract.org/2004/07/Allabex.WCF.UpdateService.Common'
SYSTEM = 'http://schemas.datacontract.org/2004/07/System'
XSI = 'http://www.w3.org/2001/XMLSchema-instance'
HISTORY_FILE = '~history.txt'


class NotFound(Exception):
    pass


class Store:
    """The applications, versions and files of the folder."""

    def __init__(self, root):
        self.root = os.path.abspath(root)
        self.downloading = {}

    def app_dir(self, app):
        path = os.path.join(self.root, app or '')
        if not app or '/' in app or app.startswith('.') or not os.path.isdir(path):
            raise NotFound('Unknown application: %s' % app)
        return path

    def versions(self, app):
        return sorted(d for d in os.listdir(self.app_dir(app)) if os.path.isdir(os.path.join(self.app_dir(app), d)))

    def version_dir(self, app, version):
        for name in self.versions(app):
            if same_version(name, version):
                return os.path.join(self.app_dir(app), name)
        raise NotFound('Unknown version %s of %s' % (version, app))

    def items(self, app, version, checksum=True):
        """Every folder and file of the version, as dictionaries."""
        base = self.version_dir(app, version)
        result = []
        for folder, dirs, files in os.walk(base):
            dirs.sort()
            for name in dirs + sorted(files):
                result.append(self.item(base, os.path.relpath(os.path.join(folder, name), base), checksum))
        return result

    def item(self, base, relative, checksum=True):
        path = os.path.join(base, relative)
        if os.path.commonpath([base, os.path.abspath(path)]) != base or not os.path.exists(path):
            raise NotFound('Unknown file: %s' % relative)
        is_dir = os.path.isdir(path)
        attributes = ['Directory'] if is_dir else ['Archive']
        if not os.access(path, os.W_OK):
            attributes.insert(0, 'ReadOnly')
        digest = None
        if checksum and not is_dir:
            with open(path, 'rb') as f:
                digest = hashlib.md5(f.read()).hexdigest()
        return {
            'name': relative.replace(os.sep, '/'),
            'path': path,
            'dir': is_dir,
            'size': 0 if is_dir else os.path.getsize(path),
            'mtime': datetime.datetime.fromtimestamp(int(os.path.getmtime(path)), datetime.timezone.utc),
            'attributes': attributes,
            'checksum': digest,
        }

    def file(self, app, version, name, checksum=True):
        item = self.item(self.version_dir(app, version), name.replace('\\', '/'), checksum)
        if item['dir']:
            raise NotFound('Not a file: %s' % name)
        return item


def same_version(a, b):
    """Versions compare by their numbers, so "1.0" and "1.0.0.0" differ as System.Version does."""
    try:
        return [int(p) for p in a.split('.')] == [int(p) for p in b.split('.')]
    except ValueError:
        return a == b


def read(item, zipped):
    with open(item['path'], 'rb') as f:
        data = f.read()
    return gzip.compress(data) if zipped else data


# JSON (updateservice.ashx)

def json_date(moment):
    return '\\/Date(%d)\\/' % int(moment.timestamp() * 1000)


def cache_entry(item):
    return {'FileName': item['name'], 'Version': None, 'Checksum': item['checksum'],
            'Attributes': ', '.join(item['attributes']), 'Size': item['size'], 'CachedAt': '@DATE@'}


def to_json(value, item=None):
    text = json.dumps(value)
    return text.replace('"@DATE@"', '"%s"' % json_date(item['mtime'])) if item else text


# SOAP (updateservice.svc)

def version_from_soap(element):
    """System.Version as the client's SerializedVersion sends it: the element Major holds the
    build number, Minor the major, Build the minor."""
    get = lambda n: int(element.find('{%s}%s' % (SYSTEM, n)).text)
    major, minor, build, revision = get('Minor'), get('Build'), get('Major'), get('Revision')
    parts = [major, minor] + ([build] if build >= 0 else []) + ([revision] if build >= 0 and revision >= 0 else [])
    return '.'.join(str(p) for p in parts)


def field(name, value):
    """A member of the service's data types, as the client's XmlSerializer reads it."""
    tag = '_x003C_%s_x003E_k__BackingField' % name
    if value is None:
        return '<%s xmlns="%s" xsi:nil="true"/>' % (tag, COMMON)
    return '<%s xmlns="%s">%s</%s>' % (tag, COMMON, value, tag)


def file_descriptor(item, tag='FileDescriptor'):
    return ('<%s xmlns="%s">' % (tag, COMMON) +
            field('Attributes', ' '.join(item['attributes'])) +
            field('Checksum', item['checksum'] and escape(item['checksum'])) +
            field('Exists', 'true') +
            field('IsDirectory', 'true' if item['dir'] else 'false') +
            field('IsExternal', 'true') +
            field('IsFile', 'false' if item['dir'] else 'true') +
            field('LastWriteTime', item['mtime'].strftime('%Y-%m-%dT%H:%M:%SZ')) +
            field('RelativeName', escape(item['name'])) +
            field('Size', item['size']) +
            field('Version', None) +
            '</%s>' % tag)


def envelope(body):
    return ('<?xml version="1.0" encoding="utf-8"?><soap:Envelope xmlns:soap="%s" xmlns:xsi="%s"><soap:Body>%s</soap:Body></soap:Envelope>'
            % (SOAP, XSI, body)).encode('utf-8')


def fault(message):
    return envelope('<soap:Fault><faultcode>soap:Server</faultcode><faultstring>%s</faultstring></soap:Fault>' % escape(message))


class Handler(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def log_message(self, fmt, *args):
        sys.stderr.write('%s %s %s\n' % (self.command, self.path, self.headers.get('SOAPAction', '')))

    def send(self, status, data, content_type, headers=()):
        self.send_response(status)
        self.send_header('Content-Type', content_type)
        self.send_header('Content-Length', str(len(data)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        return self.rfile.read(int(self.headers.get('Content-Length') or 0))

    def do_GET(self):
        self.dispatch()

    def do_POST(self):
        self.dispatch()

    def dispatch(self):
        url = urllib.parse.urlsplit(self.path)
        segments = [s for s in url.path.split('/') if s]
        body = self.body() if self.command == 'POST' else b''
        if len(segments) >= 2 and segments[-2].lower() == 'updateservice.ashx':
            params = dict(urllib.parse.parse_qsl(url.query))
            if self.headers.get('Content-Type', '').startswith('application/x-www-form-urlencoded'):
                params.update(urllib.parse.parse_qsl(body.decode('utf-8')))
            self.json_call(segments[-1], params)
        elif self.command == 'POST' and self.headers.get('SOAPAction'):
            self.soap_call(self.headers['SOAPAction'].strip('"').rsplit('/', 1)[-1], body)
        else:
            self.send(404, b'Not found', 'text/plain')

    def json_call(self, method, p):
        store = self.server.store
        try:
            if method == 'Login':
                user = self.server.user
                if user and user != (p.get('userName'), p.get('password')):
                    return self.send(403, b'Wrong user name or password', 'text/plain')
                session = secrets.token_hex(16)
                self.server.sessions.add(session)
                return self.send(200, b'', 'text/plain', [('Set-Cookie', 'session=%s; Path=/' % session)])
            cookies = dict(c.strip().split('=', 1) for c in self.headers.get('Cookie', '').split(';') if '=' in c)
            if cookies.get('session') not in self.server.sessions:
                return self.send(401, b'Login first', 'text/plain')
            checksum = p.get('calcChecksum', 'True').lower() == 'true'
            if method == 'GetVersionNames':
                return self.send(200, json.dumps(store.versions(p['appName'])).encode(), 'application/json')
            if method == 'GetFiles':
                items = [i for i in store.items(p['appName'], p['version'], checksum) if not i['dir']]
                text = '[%s]' % ','.join(to_json(cache_entry(i), i) for i in items)
                return self.send(200, text.encode(), 'application/json')
            if method in ('UpdateBegin', 'UpdateEnd'):
                key = (p['appName'], store.version_dir(p['appName'], p['version']))
                store.downloading[key] = store.downloading.get(key, 0) + (1 if method == 'UpdateBegin' else -1)
                return self.send(200, b'', 'text/plain')
            if method == 'GetFileInfo':
                try:
                    item = store.file(p['appName'], p['version'], p['fileName'], checksum)
                except NotFound:
                    return self.send(200, b'null', 'application/json')
                return self.send(200, to_json(cache_entry(item), item).encode(), 'application/json')
            if method == 'DownloadFile':
                item = store.file(p['appName'], p['version'], p['fileName'])
                zipped = p.get('zip') == 'true' and 'gzip' in self.headers.get('Accept-Encoding', '')
                headers = [('Content-Encoding', 'gzip')] if zipped else []
                return self.send(200, read(item, zipped), 'application/octet-stream', headers)
            return self.send(404, ('Unknown method: %s' % method).encode(), 'text/plain')
        except (NotFound, KeyError) as e:
            return self.send(404, str(e).encode(), 'text/plain')

    def soap_call(self, action, body):
        store = self.server.store
        try:
            request = ET.fromstring(body).find('{%s}Body' % SOAP)[0]
            arg = lambda name: request.find('{%s}%s' % (NS, name))
            text = lambda name: arg(name).text or ''
            if action == 'Connect':
                result = ''
            elif action == 'ServiceInfo':
                result = '<ServiceInfoResult>' + field('ServiceName', 'UpdateService') + field('ServiceVersion', '1.0') + '</ServiceInfoResult>'
            elif action == 'GetAvailableUpdateVersions':
                result = '<GetAvailableUpdateVersionsResult>%s</GetAvailableUpdateVersionsResult>' % ''.join(
                    '<string xmlns="%s">%s</string>' % (ARRAYS, escape(v)) for v in store.versions(text('AppName')))
            elif action == 'GetVersionHistory':
                app, version = text('AppName'), version_from_soap(arg('Version'))
                try:
                    item = store.file(app, version, HISTORY_FILE, False)
                    result = ('<GetVersionHistoryResult>' + field('FileContent', base64.b64encode(read(item, False)).decode()) +
                              field('FileName', HISTORY_FILE) + field('Text', escape(version)) + '</GetVersionHistoryResult>')
                except NotFound:
                    result = '<GetVersionHistoryResult xsi:nil="true"/>'
            elif action == 'GetUpdateItems':
                items = store.items(text('AppName'), version_from_soap(arg('Version')))
                result = '<GetUpdateItemsResult>%s</GetUpdateItemsResult>' % ''.join(file_descriptor(i) for i in items)
            elif action in ('UpdateDownloadingBegin', 'UpdateDownloadingEnd'):
                key = (text('AppName'), store.version_dir(text('AppName'), version_from_soap(arg('Version'))))
                store.downloading[key] = store.downloading.get(key, 0) + (1 if action == 'UpdateDownloadingBegin' else -1)
                result = ''
            elif action == 'GetUpdateFile':
                zipped = text('Zip') == 'true'
                item = store.file(text('AppName'), version_from_soap(arg('Version')), text('File'))
                result = ('<GetUpdateFileResult>' + field('Content', base64.b64encode(read(item, zipped)).decode()) +
                          file_descriptor(item, '_x003C_Info_x003E_k__BackingField') +
                          field('Zipped', 'true' if zipped else 'false') + '</GetUpdateFileResult>')
            else:
                return self.send(500, fault('Unknown action: %s' % action), 'text/xml; charset=utf-8')
            response = '<%sResponse xmlns="%s">%s</%sResponse>' % (action, NS, result, action)
            return self.send(200, envelope(response), 'text/xml; charset=utf-8')
        except (NotFound, TypeError, AttributeError, ET.ParseError) as e:
            return self.send(500, fault(str(e)), 'text/xml; charset=utf-8')


def main(argv):
    if len(argv) < 3:
        sys.exit(__doc__)
    server = ThreadingHTTPServer(('127.0.0.1', int(argv[1])), Handler)
    server.store = Store(argv[2])
    server.sessions = set()
    server.user = tuple(argv[argv.index('--user') + 1].split(':', 1)) if '--user' in argv else None
    print('update service on http://127.0.0.1:%d/ serving %s' % (server.server_address[1], server.store.root), flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main(sys.argv)
