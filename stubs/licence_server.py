# Stands in for the licence servers: sign-in, session check and logout at /api/doorcad/auth
# (LicensingService) and the Design Logic unlock at /api/doorcad/verify-credentials and
# /api/doorcad/lock-logic (TestRunner). It refuses every sign-in, session and unlock and never
# gives a token; only a logout (DELETE) is accepted.
# Start: python3 stubs/licence_server.py [PORT]   (no PORT or 0: a free port; it prints the port)
import json, sys
from http.server import BaseHTTPRequestHandler, HTTPServer

REFUSAL = json.dumps({"success": False, "active": False, "isActive": False, "unlocked": False,
                      "error": "NO_SUBSCRIPTION", "message": "No active subscription for this account."}).encode()


class Handler(BaseHTTPRequestHandler):
    def answer(self, status, body):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        self.answer(401, REFUSAL)

    do_GET = do_POST

    def do_DELETE(self):
        self.answer(200, b'{"success":true}')


server = HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 0), Handler)
print(server.server_port, flush=True)
server.serve_forever()
