#!/usr/bin/env python3
"""Stand-in for the launcher's storage servers, reached as an HTTP proxy on 127.0.0.1.
Answers every GET with the file of the same name from FOLDER. At its start it builds the
stand-in game (SkyKnights.cs, with mcs) into Game/SkyKnights.exe inside SkyKnights.zip and into the
app bundle SkyKnights.app/Contents/MacOS/SkyKnights inside SkyKnights_Mac.zip, both beside a Game/
folder (the launcher's version check looks for it), in FOLDER. With a COMMAND, it runs it with
http_proxy set and stops after it.
Usage: server.py PORT FOLDER [COMMAND...]"""
import http.server, os, subprocess, sys, tempfile, threading, zipfile

port, folder, command = int(sys.argv[1]), sys.argv[2], sys.argv[3:]
with tempfile.TemporaryDirectory() as build:
    exe = os.path.join(build, 'SkyKnights.exe')
    subprocess.run(['mcs', '-out:' + exe, os.path.join(os.path.dirname(os.path.abspath(__file__)), 'SkyKnights.cs')], check=True)
    for package, name in (('SkyKnights.zip', 'Game/SkyKnights.exe'), ('SkyKnights_Mac.zip', 'SkyKnights.app/Contents/MacOS/SkyKnights')):
        with zipfile.ZipFile(os.path.join(folder, package), 'w') as zip:
            zip.writestr('Game/', '')
            zip.write(exe, name)

class Storage(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        return os.path.join(os.path.abspath(folder), os.path.basename(path.split('?')[0]))

server = http.server.ThreadingHTTPServer(('127.0.0.1', port), Storage)
print('ready', flush=True)
if not command:
    server.serve_forever()
threading.Thread(target=server.serve_forever, daemon=True).start()
sys.exit(subprocess.run(command, env=dict(os.environ, http_proxy='http://127.0.0.1:%d' % port)).returncode)
