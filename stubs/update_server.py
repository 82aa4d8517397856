# Stands in for the update server: GET /api/doorcad/version?current_version=X&platform=win
# (UpdateService) compares X with the latest version it was started with and answers
# update_available, latest_version, download_url and force_update (true only with "force" and an
# update). It serves no installer: the download_url it names answers 404.
# Start: python3 stubs/update_server.py PORT LATEST_VERSION [force]   (PORT 0: a free port; it prints the port)
import json, sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import urlparse, parse_qs

LATEST, FORCE = sys.argv[2], "force" in sys.argv[3:]


def version(text):
    parts = [int(p) for p in text.strip().split(".")]
    return parts + [0] * (4 - len(parts))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        if url.path != "/api/doorcad/version":
            return self.send_error(404)
        newer = version(LATEST) > version(parse_qs(url.query).get("current_version", ["0"])[0])
        body = json.dumps({"update_available": newer, "latest_version": LATEST, "force_update": FORCE and newer,
                           "download_url": "http://127.0.0.1:%d/DoorCad-Setup-%s.exe" % (self.server.server_port, LATEST)}).encode()
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


server = HTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
print(server.server_port, flush=True)
server.serve_forever()
