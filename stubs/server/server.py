#!/usr/bin/env python3
"""Stand-in for the SolneTro server (a sign-in service): answers the calls of CredentialForms on 127.0.0.1
from a data file. Usage: server.py PORT [DATAFILE]; DATAFILE defaults to data.json beside this script."""
import json
import os
import sys
import uuid
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, unquote

data = json.load(open(sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(__file__), 'data.json')))


def user(domain, username):
    return data['users'].get(domain + '\\' + username)


class Handler(BaseHTTPRequestHandler):
    def answer(self, body):
        payload = json.dumps(body).encode()
        self.send_response(200)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(payload)))
        self.end_headers()
        self.wfile.write(payload)

    def log_message(self, format, *args):
        print(self.requestline, flush=True)

    def do_GET(self):
        parts = [unquote(p) for p in self.path.split('?')[0].strip('/').split('/')]
        if parts[:4] != ['app', 'api', 'winlogin', 'v4'] or len(parts) < 5:
            self.send_error(404)
        elif parts[4:] == ['state']:
            self.answer({'success': True, 'resource': data['resource']})
        elif parts[4] == 'state' and len(parts) == 7:
            found = user(parts[5], parts[6])
            self.answer({'success': True, 'resource': data['resource']} if found else
                        {'success': False, 'message': 'No user %s\\%s' % (parts[5], parts[6])})
        elif parts[4] == 'mfa' and len(parts) == 8:
            found = user(parts[5], parts[6])
            required = bool(found and found['mfa'])
            self.answer({'success': required, 'message': '%s\\%s %s MFA for %s' % (
                parts[5], parts[6], 'needs' if required else 'does not need', parts[7])})
        else:
            self.send_error(404)

    def do_POST(self):
        parts = self.path.strip('/').split('/')
        if parts[:3] != ['app', 'api', 'logon'] or len(parts) != 4:
            return self.send_error(404)
        form = parse_qs(self.rfile.read(int(self.headers.get('Content-Length', 0))).decode())
        field = lambda name: form.get(name, [''])[0]
        found = user(field('domain'), field('username'))
        if not field('username'):
            error = 'A username is required'
        elif not found or found['password'] != field('password'):
            error = 'Invalid username or password'
        elif found['mfa'] and not found['approved']:
            error = 'Second factor not approved'
        else:
            return self.answer({'success': True, 'principal': {'id': 1, 'name': field('username'), 'system': False},
                                'session': {'id': str(uuid.uuid4()), 'csrfToken': uuid.uuid4().hex}})
        self.answer({'success': False, 'errorMsg': error})


HTTPServer(('127.0.0.1', int(sys.argv[1])), Handler).serve_forever()
