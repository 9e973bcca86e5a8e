#!/usr/bin/env python3
"""Stand-in for the game server, for runs and tests on this machine.

It listens on 127.0.0.1 at the given port and accepts the client. To each client it sends the
lines of the message file (if one is given; blank lines are skipped), then every line typed on
its standard input, each followed by the terminator. It prints every message the client sends,
one per line, on standard output (what it does itself goes to standard error). When the client
goes, it waits for the next one.

The client ends each message with string-table entry 72 and splits what it receives on the same
entry. The string table here answers the placeholder "s72", so that is the default terminator;
--terminator takes another, with backslash escapes (e.g. --terminator '\\n').

    python3 stubs/server/game_server.py 7000 messages.txt
"""
import argparse
import codecs
import socket
import sys
import threading


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the game server on 127.0.0.1.")
    parser.add_argument("port", type=int, help="port to listen on")
    parser.add_argument("file", nargs="?", help="file whose lines are sent to each client")
    parser.add_argument("--terminator", default="s72",
                        help="ends every message both ways (default: s72; backslash escapes work)")
    args = parser.parse_args()
    terminator = codecs.decode(args.terminator, "unicode_escape").encode("utf-8")

    lines = []
    if args.file:
        with open(args.file, encoding="utf-8") as f:
            lines = [line.rstrip("\r\n") for line in f if line.strip()]

    state = {"client": None}
    lock = threading.Lock()

    def send(text):
        with lock:
            client = state["client"]
            if client is None:
                print("no client: not sent: " + text, file=sys.stderr, flush=True)
                return
            try:
                client.sendall(text.encode("utf-8") + terminator)
            except OSError as e:
                print("send failed: %s" % e, file=sys.stderr, flush=True)

    def read_stdin():
        for line in sys.stdin:
            line = line.rstrip("\r\n")
            if line:
                send(line)

    threading.Thread(target=read_stdin, daemon=True).start()

    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(("127.0.0.1", args.port))
    server.listen(1)
    print("listening on 127.0.0.1:%d" % args.port, file=sys.stderr, flush=True)
    try:
        while True:
            client, address = server.accept()
            print("client connected from %s:%d" % address, file=sys.stderr, flush=True)
            with lock:
                state["client"] = client
            for line in lines:
                send(line)
            pending = b""
            while True:
                try:
                    data = client.recv(65536)
                except OSError:
                    data = b""
                if not data:
                    break
                pending += data
                while terminator in pending:
                    message, pending = pending.split(terminator, 1)
                    print(message.decode("utf-8", errors="replace"), flush=True)
            with lock:
                state["client"] = None
            client.close()
            print("client disconnected", file=sys.stderr, flush=True)
    except KeyboardInterrupt:
        pass
    finally:
        server.close()


if __name__ == "__main__":
    main()
