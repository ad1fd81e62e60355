#!/usr/bin/env python3
"""Stand-ins, on loopback only, for three servers that the library talks to and that can't be had
here: the gateway (CG) with its HTTPS REST API on [::1], the Selmeria CS and a ThingWorx server,
both HTTP on 127.0.0.1. Each keeps what it is sent and answers from that.

Settings come from the environment: GATEWAY_PORT, GATEWAY_TOKEN, GATEWAY_CERT and GATEWAY_KEY
(PEM files), CS_PORT, CS_TOKEN, TWX_PORT, TWX_USER, TWX_PASSWORD. standins.sh starts it.
"""
import base64
import email
import email.policy
import json
import os
import secrets
import socket
import ssl
import threading
import uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

UPLOAD = "/api/v1/helper/upload?resource=/modbusawsiot"
UPLOAD_FILES = ("rootcafilename", "certificatefilename", "privatekeyfilename")


class Handler(BaseHTTPRequestHandler):
    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def answer(self, status, value=None):
        data = json.dumps(value).encode() if value is not None else b""
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(data)

    def dispatch(self):
        if self.allowed():
            self.route()
        else:
            self.answer(401, {"error": "unauthorized"})

    do_GET = do_HEAD = do_POST = do_PUT = do_DELETE = dispatch


class Gateway(Handler):
    """The CG: PUT keeps a setting, GET on the same path answers it. Bearer token required."""
    state = {"/api/v1/cloud/thingworx": {"enable": False, "server_addr": "", "app_key": "",
                                         "update_type": "interval", "update_interval": 60}}
    writable = ("/api/v1/system/remotecontrol", "/api/v1/cloud/thingworx", "/api/v1/cloud/azure", UPLOAD)

    def allowed(self):
        return self.headers.get("Authorization") == "Bearer " + os.environ["GATEWAY_TOKEN"]

    def route(self):
        if self.command == "GET" and self.path in self.state:
            return self.answer(200, self.state[self.path])
        if self.command != "PUT" or self.path not in self.writable:
            return self.answer(404, {"error": "not found"})
        try:
            value = self.multipart() if self.path == UPLOAD else json.loads(self.body())
        except ValueError as error:
            return self.answer(400, {"error": str(error)})
        self.state[self.path] = value
        self.answer(200, value)

    def multipart(self):
        head = "Content-Type: %s\r\n\r\n" % self.headers.get("Content-Type", "")
        message = email.message_from_bytes(head.encode() + self.body(), policy=email.policy.HTTP)
        parts = {part.get_param("name", header="content-disposition"): part
                 for part in message.iter_parts()} if message.is_multipart() else {}
        missing = [name for name in UPLOAD_FILES + ("jsonData",) if name not in parts]
        if missing:
            raise ValueError("missing " + ", ".join(missing))
        files = {name: parts[name].get_payload(decode=True).decode() for name in UPLOAD_FILES}
        return {"files": files, "jsonData": json.loads(parts["jsonData"].get_payload(decode=True))}


class SelmeriaCS(Handler):
    """The CS: devices registered by mac, each given a new uuid and psk. Header mx-api-token."""
    devices = {}

    def allowed(self):
        return self.headers.get("mx-api-token") == os.environ["CS_TOKEN"]

    def route(self):
        path = self.path.rstrip("/")
        if path == "/api/v1/devices" and self.command in ("HEAD", "GET"):
            return self.answer(200, list(self.devices.values()))
        if path == "/api/v1/devices" and self.command == "POST":
            try:
                device = json.loads(self.body())
            except ValueError:
                device = None
            if not isinstance(device, dict) or not device.get("mac"):
                return self.answer(400, {"error": "a device needs its mac"})
            device.update(uuid=str(uuid.uuid4()), psk=secrets.token_hex(16))
            self.devices[device["mac"]] = device
            return self.answer(200, device)
        if path.startswith("/api/v1/devices/") and self.command == "DELETE":
            for mac, device in list(self.devices.items()):
                if device["uuid"] == path.rsplit("/", 1)[1]:
                    del self.devices[mac]
                    return self.answer(200, device)
        self.answer(404, {"error": "not found"})


class ThingWorx(Handler):
    """ThingWorx: application keys by name, each with a new id. Basic authentication."""
    keys = {}

    def allowed(self):
        login = "%s:%s" % (os.environ["TWX_USER"], os.environ["TWX_PASSWORD"])
        return self.headers.get("Authorization") == "Basic " + base64.b64encode(login.encode()).decode()

    def route(self):
        url = urlsplit(self.path)
        parts = url.path.strip("/").split("/")
        if self.command == "POST" and url.path == "/Thingworx/Resources/EntityServices/Services/CreateApplicationKey":
            query = {name: values[0] for name, values in parse_qs(url.query, keep_blank_values=True).items()}
            name = query.get("name")
            if not name:
                return self.answer(400, {"error": "a key needs its name"})
            if name in self.keys:
                return self.answer(409, {"error": "the key exists"})
            self.keys[name] = dict(query, KeyID=str(uuid.uuid4()))
            return self.answer(200, self.keys[name])
        if self.command == "POST" and len(parts) == 5 and parts[:2] == ["Thingworx", "ApplicationKeys"] \
                and parts[3:] == ["Services", "GetKeyID"] and parts[2] in self.keys:
            shape = {"name": "KeyID", "description": "", "baseType": "STRING", "ordinal": 0, "aspects": {}}
            return self.answer(200, {"dataShape": {"fieldDefinitions": {"KeyID": shape}},
                                     "rows": [{"KeyID": self.keys[parts[2]]["KeyID"]}]})
        self.answer(404, {"error": "not found"})


class IPv6Server(ThreadingHTTPServer):
    address_family = socket.AF_INET6


def serve(server):
    threading.Thread(target=server.serve_forever, daemon=True).start()
    return server


def main():
    gateway = IPv6Server(("::1", int(os.environ["GATEWAY_PORT"])), Gateway)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(os.environ["GATEWAY_CERT"], os.environ["GATEWAY_KEY"])
    gateway.socket = context.wrap_socket(gateway.socket, server_side=True)
    serve(gateway)
    serve(ThreadingHTTPServer(("127.0.0.1", int(os.environ["CS_PORT"])), SelmeriaCS))
    serve(ThreadingHTTPServer(("127.0.0.1", int(os.environ["TWX_PORT"])), ThingWorx)).serve_forever()


if __name__ == "__main__":
    main()
