#!/usr/bin/env python3
"""Stand-in for the rating switch server that DrFoneOnlineRating asks for its star mapping.

Answers the POST "name=<product>" to /new-updating/get with the star mapping from a JSON file: a list of
{"name", "old_value", "new_value", "percent"} for every product, or an object keyed by product name.
The program reaches it as its HTTP proxy: http_proxy=http://127.0.0.1:<port> (the URL in the code stays).

Usage: python3 rating_server.py <port, 0 for any free one> <mapping.json> [pid to exit with]
Prints the port it listens on, then one line per request: "POST <url> name=<product>".
"""
import json
import os
import sys
import threading
import time
import urllib.parse
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode("utf-8")
        name = urllib.parse.parse_qs(body).get("name", [""])[0]
        print("POST %s name=%s" % (self.path, name), flush=True)
        if urllib.parse.urlsplit(self.path).path != "/new-updating/get":
            self.send_error(404)
            return
        with open(sys.argv[2], encoding="utf-8") as f:
            mapping = json.load(f)
        if isinstance(mapping, dict):
            mapping = mapping.get(name, [])
        data = json.dumps(mapping).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler)
    print(server.server_address[1], flush=True)
    if len(sys.argv) > 3:
        def watch(pid):
            while True:
                time.sleep(1)
                try:
                    os.kill(pid, 0)
                except OSError:
                    server.shutdown()
                    return
        threading.Thread(target=watch, args=(int(sys.argv[3]),), daemon=True).start()
    server.serve_forever()
