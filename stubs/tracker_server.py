#!/usr/bin/env python3
"""Stand-in for the tracker web server that receives the problem reports.

It receives what TrackerData's clsReportsMgr sends: the report parameters posted as a form
(clsReportsMgr.Post, to the URL of a connection) and the report's files uploaded as multipart
form data (clsReportsMgr.Upload, to its URLUpload). It stores them in the folder it is given,
the parameters as report_<time>.txt and each file under its own name, and answers "OK".

Usage: python3 stubs/tracker_server.py <port> <folder>    (listens on 127.0.0.1)
"""
import os
import sys
import time
from email.parser import BytesParser
from email.policy import default
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer


class TrackerHandler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        content_type = self.headers.get("Content-Type", "")
        if content_type.startswith("multipart/"):
            form = BytesParser(policy=default).parsebytes(
                b"Content-Type: " + content_type.encode() + b"\r\n\r\n" + body)
            for part in form.iter_parts():
                name = os.path.basename(part.get_filename() or "upload.bin")
                with open(os.path.join(FOLDER, name), "wb") as received:
                    received.write(part.get_payload(decode=True))
        else:
            with open(os.path.join(FOLDER, "report_%d.txt" % time.time_ns()), "wb") as received:
                received.write(body)
        answer = b"OK"
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(answer)))
        self.end_headers()
        self.wfile.write(answer)


if __name__ == "__main__":
    if len(sys.argv) != 3:
        sys.exit(__doc__)
    FOLDER = sys.argv[2]
    os.makedirs(FOLDER, exist_ok=True)
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), TrackerHandler).serve_forever()
