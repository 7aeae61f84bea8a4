#!/usr/bin/env python3
# Stand-in for the game's update server: serves the files under www/ over HTTP on 127.0.0.1:18080
# (python's http.server, query strings such as "?ft=<tick>" ignored). It adds what the plain
# module lacks and the resumable downloader (FDownloader) needs: a request with one byte range
# ("Range: bytes=N-" or "bytes=N-M") is answered 206 with only that part; a start past the end 416.
import functools
import http.server
import os
import re
import shutil
import sys

PORT = 18080


class Handler(http.server.SimpleHTTPRequestHandler):
    def send_head(self):
        self.range_left = None
        spec = self.headers.get("Range")
        path = self.translate_path(self.path)
        m = re.fullmatch(r"\s*bytes=(\d+)-(\d*)\s*", spec or "")
        if not m or not os.path.isfile(path):
            return super().send_head()
        size = os.path.getsize(path)
        start = int(m.group(1))
        end = min(int(m.group(2)), size - 1) if m.group(2) else size - 1
        if start >= size or start > end:
            self.send_response(416)
            self.send_header("Content-Range", "bytes */%d" % size)
            self.send_header("Content-Length", "0")
            self.end_headers()
            return None
        f = open(path, "rb")
        f.seek(start)
        self.range_left = end - start + 1
        self.send_response(206)
        self.send_header("Content-Type", self.guess_type(path))
        self.send_header("Content-Range", "bytes %d-%d/%d" % (start, end, size))
        self.send_header("Content-Length", str(self.range_left))
        self.send_header("Accept-Ranges", "bytes")
        self.end_headers()
        return f

    def copyfile(self, source, outputfile):
        if self.range_left is None:
            shutil.copyfileobj(source, outputfile)
            return
        while self.range_left > 0:
            buf = source.read(min(65536, self.range_left))
            if not buf:
                break
            outputfile.write(buf)
            self.range_left -= len(buf)


def main():
    root = os.path.join(os.path.dirname(os.path.abspath(__file__)), "www")
    handler = functools.partial(Handler, directory=root)
    with http.server.ThreadingHTTPServer(("127.0.0.1", PORT), handler) as httpd:
        sys.stderr.write("update server on http://127.0.0.1:%d/ serving %s\n" % (PORT, root))
        httpd.serve_forever()


if __name__ == "__main__":
    main()
