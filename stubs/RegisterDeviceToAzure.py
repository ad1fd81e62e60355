#!/usr/bin/env python3
"""Stand-in for RegisterDeviceToAzure.exe, the separate helper program that AzureRegistration runs
as <cwd>\\RegisterDeviceToAzure.exe "<serverUrl>" "<device token>" "<device address>": makes a
device id and key on the IoT Hub that the connection string serverUrl names, and puts the device's
connection string on the gateway. Exits 0 when the gateway takes it, non-zero otherwise."""
import base64
import json
import os
import ssl
import sys
import urllib.error
import urllib.request
import uuid


def main(server_url, token, address):
    fields = dict(part.split("=", 1) for part in server_url.split(";") if "=" in part)
    if not fields.get("HostName"):
        print("RegisterDeviceToAzure: no HostName in the connection string", file=sys.stderr)
        return 2
    device_id = str(uuid.uuid4())
    key = base64.b64encode(os.urandom(32)).decode()
    info = {"enable": True,
            "connection_string": "HostName=%s;DeviceId=%s;SharedAccessKey=%s" % (fields["HostName"], device_id, key),
            "transport_protocol": "mqtt", "update_type": "interval", "update_interval": 60}
    if ":" in address and not address.startswith("["):
        address = "[%s]" % address  # a bare IPv6 literal
    request = urllib.request.Request("https://%s/api/v1/cloud/azure" % address, data=json.dumps(info).encode(),
                                     method="PUT", headers={"Content-Type": "application/json",
                                                            "Authorization": "Bearer " + token})
    # The gateway's certificate is self-signed.
    try:
        with urllib.request.urlopen(request, context=ssl._create_unverified_context()) as response:
            return 0 if response.status == 200 else 1
    except urllib.error.HTTPError as error:
        print("RegisterDeviceToAzure: the gateway answered %d" % error.code, file=sys.stderr)
        return 1


if __name__ == "__main__":
    if len(sys.argv) != 4:
        sys.exit("usage: RegisterDeviceToAzure.exe <serverUrl> <device token> <device address>")
    sys.exit(main(*sys.argv[1:]))
