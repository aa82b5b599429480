#!/usr/bin/env bash
# Installs (Debian packages, as root) and starts AlbeRo's hosts on this machine: the MQTT broker
# (mosquitto on 127.0.0.1:1883), the label printer (cupsd with the PDF printer "Label" as the
# default destination) and the AGV dispatch stand-in (stubs/AgvDispatch on 127.0.0.1:5080).
set -e
cd "$(dirname "$0")"
apt-get update -q
DEBIAN_FRONTEND=noninteractive apt-get install -y -q mosquitto mosquitto-clients cups \
    printer-driver-cups-pdf libgdiplus fonts-wqy-microhei poppler-utils sqlite3
pgrep -x mosquitto > /dev/null || mosquitto -d
pgrep -x cupsd > /dev/null || cupsd
for i in $(seq 30); do lpstat -r > /dev/null 2>&1 && break; sleep 1; done
lpadmin -p Label -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -E
lpoptions -d Label
if ! (echo > /dev/tcp/127.0.0.1/5080) 2> /dev/null; then
    dotnet build stubs/AgvDispatch -v q
    setsid dotnet run --no-build --project stubs/AgvDispatch < /dev/null > AgvDispatch.log 2>&1 &
    for i in $(seq 60); do (echo > /dev/tcp/127.0.0.1/5080) 2> /dev/null && break; sleep 1; done
fi
