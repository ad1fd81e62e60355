#!/usr/bin/env bash
# Starts and stops the stand-ins that the tests and the example run against, all on loopback:
# the gateway (HTTPS on [::1]), the Selmeria CS and ThingWorx (standins.py), and moto_server for
# AWS IoT, where it creates the IoT policy AWS_POLICY_NAME. It also lays out the working directory
# IIOT_WORKDIR: a Setting.ini pointing at the stand-ins, and the AWS CLI and the Azure helper under
# their Windows names.
#   standins.sh start | stop
#   standins.sh run COMMAND...   starts them, runs COMMAND, stops them
#   standins.sh example CLOUD    the same around the example program (selmeria, thingworx, aws, azure)
# Ports, tokens and the like come from the environment where set, else from the defaults below.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
state=$root/obj/standins
export MONO_IOMAP=all
export GATEWAY_PORT=${GATEWAY_PORT:-443} GATEWAY_TOKEN=${GATEWAY_TOKEN:-gateway-token}
# The address as the tool passes it: a bare IPv6 literal on the gateway's own port 443.
export GATEWAY_ADDRESS=$([ "$GATEWAY_PORT" = 443 ] && echo ::1 || echo "[::1]:$GATEWAY_PORT")
export GATEWAY_CERT=$state/gateway.crt GATEWAY_KEY=$state/gateway.key
export CS_PORT=${CS_PORT:-18081} CS_TOKEN=${CS_TOKEN:-cs-token}
export TWX_PORT=${TWX_PORT:-18082} TWX_USER=${TWX_USER:-Administrator} TWX_PASSWORD=${TWX_PASSWORD:-twx-password}
export MOTO_PORT=${MOTO_PORT:-15000} AWS_POLICY_NAME=${AWS_POLICY_NAME:-iiot-gateway-policy}
export AWS_ENDPOINT_URL=http://127.0.0.1:$MOTO_PORT
export AWS_ACCESS_KEY_ID=${AWS_ACCESS_KEY_ID:-testing} AWS_SECRET_ACCESS_KEY=${AWS_SECRET_ACCESS_KEY:-testing}
export AWS_DEFAULT_REGION=${AWS_DEFAULT_REGION:-us-east-1}
export AZURE_CONNECTION_STRING=${AZURE_CONNECTION_STRING:-HostName=iiot-hub.azure-devices.net;SharedAccessKeyName=iothubowner;SharedAccessKey=c3RhbmQtaW4ga2V5}
export IIOT_WORKDIR=$state/work

wait_port() {
    for _ in $(seq 100); do
        (exec 3<>"/dev/tcp/$1/$2") 2>/dev/null && return 0
        sleep 0.1
    done
    echo "standins.sh: nothing answers on $1 port $2; see $state/*.log" >&2
    return 1
}

start() {
    stop
    mkdir -p "$state"
    openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost \
        -keyout "$GATEWAY_KEY" -out "$GATEWAY_CERT" 2>/dev/null
    python3 "$root/stubs/standins.py" >"$state/standins.log" 2>&1 &
    echo $! >"$state/pids"
    if command -v moto_server >/dev/null; then
        moto_server -H 127.0.0.1 -p "$MOTO_PORT" >"$state/moto.log" 2>&1 &
    else
        /usr/bin/python3 -m moto.server -H 127.0.0.1 -p "$MOTO_PORT" >"$state/moto.log" 2>&1 &
    fi
    echo $! >>"$state/pids"
    wait_port ::1 "$GATEWAY_PORT" && wait_port 127.0.0.1 "$CS_PORT" && wait_port 127.0.0.1 "$TWX_PORT"
    wait_port 127.0.0.1 "$MOTO_PORT"
    "$root/stubs/aws-cli.sh" iot create-policy --policy-name "$AWS_POLICY_NAME" \
        --policy-document '{"Version":"2012-10-17","Statement":[{"Effect":"Allow","Action":"iot:*","Resource":"*"}]}' >/dev/null
    local awsHost
    awsHost=$("$root/stubs/aws-cli.sh" iot describe-endpoint --endpoint-type iot:Data-ATS --output text)

    rm -rf "$IIOT_WORKDIR"
    mkdir -p "$IIOT_WORKDIR/C:/Program Files/Amazon/AWSCLI"
    cp "$root/stubs/aws-cli.sh" "$IIOT_WORKDIR/C:/Program Files/Amazon/AWSCLI/AWS.exe"
    cp "$root/stubs/aws-cli.sh" "$IIOT_WORKDIR/C:\\Program Files\\Amazon\\AWSCLI\\AWS.exe"
    cp "$root/stubs/RegisterDeviceToAzure.py" "$IIOT_WORKDIR/RegisterDeviceToAzure.exe"
    sed -e "s|^csHost=.*|csHost=127.0.0.1:$CS_PORT|" -e "s|^apiToken=.*|apiToken=$CS_TOKEN|" \
        -e "s|^csBrokerHost=.*|csBrokerHost=localhost|" -e "s|^awsHost=.*|awsHost=$awsHost|" \
        -e "s|^azureConnectionString=.*|azureConnectionString=$AZURE_CONNECTION_STRING|" \
        -e "s|^awsRootKeyPath=.*|awsRootKeyPath=$GATEWAY_CERT|" \
        -e "s|^ignoreSSLCertificateError=.*|ignoreSSLCertificateError=1|" \
        "$root/src/Setting.ini" >"$IIOT_WORKDIR/Setting.ini"
    echo "stand-ins: gateway $GATEWAY_ADDRESS, https://[::1]:$GATEWAY_PORT (token $GATEWAY_TOKEN)," \
        "Selmeria CS http://127.0.0.1:$CS_PORT (token $CS_TOKEN)," \
        "ThingWorx http://127.0.0.1:$TWX_PORT ($TWX_USER / $TWX_PASSWORD), moto $AWS_ENDPOINT_URL;" \
        "working directory $IIOT_WORKDIR"
}

stop() {
    if [ -f "$state/pids" ]; then
        kill $(cat "$state/pids") 2>/dev/null || true
        rm -f "$state/pids"
    fi
}

case "${1:-}" in
start) start ;;
stop) stop ;;
run)
    shift
    start
    trap stop EXIT
    "$@"
    ;;
example)
    cloud=${2:-}
    dotnet build "$root/examples/Example.csproj" -v q -nologo
    start
    trap stop EXIT
    gateway=("$GATEWAY_ADDRESS" "$GATEWAY_TOKEN" "$(cat /proc/sys/kernel/random/uuid)" "00:11:22:33:44:55")
    extra=()
    case "$cloud" in
    selmeria) resource=api/v1/system/remotecontrol ;;
    thingworx)
        extra=("http://127.0.0.1:$TWX_PORT" "$TWX_USER" "$TWX_PASSWORD")
        resource=api/v1/cloud/thingworx
        ;;
    aws)
        extra=("$AWS_POLICY_NAME")
        resource="api/v1/helper/upload?resource=/modbusawsiot"
        ;;
    azure) resource=api/v1/cloud/azure ;;
    *) resource= ;;
    esac
    cd "$IIOT_WORKDIR"
    status=0
    mono "$root/examples/bin/Debug/net48/Example.exe" "$cloud" "${gateway[@]}" "${extra[@]}" || status=$?
    if [ -n "$resource" ]; then
        echo "The gateway now holds at $resource:"
        curl -skg -H "Authorization: Bearer $GATEWAY_TOKEN" "https://[::1]:$GATEWAY_PORT/$resource"
        echo
    fi
    exit $status
    ;;
*)
    echo "usage: standins.sh start | stop | run COMMAND... | example CLOUD" >&2
    exit 2
    ;;
esac
