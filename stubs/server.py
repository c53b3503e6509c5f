#!/usr/bin/env python3
"""Stand-in for the firmware web server and its sign-in.

Serves the folder stubs/server/ on 127.0.0.1 (port 8008, or the first argument). A request for X.vexos
is answered with the folder X/ zipped on the fly. Paths under private/ need HTTP Basic credentials
listed in stubs/server/users.txt (user:password a line). utility/V.exe, for the version V that
utility/catalog.txt names, answers with the built program, standing in for the new version.
"""
import base64, http.server, io, os, sys, zipfile

HERE = os.path.dirname(os.path.abspath(__file__))
ROOT = os.path.join(HERE, "server")
PROGRAM = os.path.join(HERE, "..", "src", "bin", "Debug", "net48", "winVEXOSUtil.exe")


def read(path):
    with open(path, "rb") as f:
        return f.read()


class Handler(http.server.SimpleHTTPRequestHandler):
    def __init__(self, *args, **kwargs):
        super().__init__(*args, directory=ROOT, **kwargs)

    def do_GET(self):
        path = self.path.split("?")[0].lstrip("/")
        if path.startswith("private/"):
            users = read(os.path.join(ROOT, "users.txt")).decode().split()
            auth = self.headers.get("Authorization", "")
            if not auth.startswith("Basic ") or base64.b64decode(auth[6:]).decode() not in users:
                self.send_response(401)
                self.send_header("WWW-Authenticate", 'Basic realm="private beta"')
                self.send_header("Content-Length", "0")
                self.end_headers()
                return
        if path.endswith(".vexos") and os.path.isdir(os.path.join(ROOT, path[:-6])):
            folder, data = os.path.join(ROOT, path[:-6]), io.BytesIO()
            with zipfile.ZipFile(data, "w") as z:
                for name in sorted(os.listdir(folder)):
                    z.write(os.path.join(folder, name), name)
            return self.answer(data.getvalue())
        if path.startswith("utility/") and path.endswith(".exe"):
            version = read(os.path.join(ROOT, "utility", "catalog.txt")).decode().strip()
            if path == "utility/%s.exe" % version and os.path.exists(PROGRAM):
                return self.answer(read(PROGRAM))
            return self.send_error(404)
        super().do_GET()

    def answer(self, body):
        self.send_response(200)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8008
    http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
