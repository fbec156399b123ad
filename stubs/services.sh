#!/usr/bin/env bash
# Starts, on this machine, the two stand-ins the program talks to (unless already running):
# the FTP server (Debian's pyftpdlib on 127.0.0.1:21) and the portal stand-in (stubs/portal on
# 127.0.0.1:5080). Their files live under $SYBEFEN_STUBS (default /tmp/sybefen-stubs).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
data=${SYBEFEN_STUBS:-/tmp/sybefen-stubs}
mkdir -p "$data/ftp" "$data/downloads"
# The servers run from their data folder, so a checkout removed later does not take their working
# directory with it (pyftpdlib fails every CWD once its own is gone).
cd "$data" && data=$PWD
up() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }
wait_up() { for _ in $(seq 1 120); do up "$1" && return 0; sleep 0.5; done; echo "port $1 did not open" >&2; exit 1; }

if ! up 21; then
  nohup /usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p 21 -u backup -P backup -d "$data/ftp" -w \
    > "$data/ftp.log" 2>&1 &
fi
if ! up 5080; then
  dotnet build "$here/portal" -c Release -v q -nologo > "$data/portal-build.log"
  nohup dotnet "$here/portal/bin/Release/net10.0/PortalStub.dll" --port 5080 \
    --data "$data/portal-data.json" --download-dir "$data/downloads" > "$data/portal.log" 2>&1 &
fi
wait_up 21
wait_up 5080
echo "Portal stand-in: http://127.0.0.1:5080/ (account: demo / demo123)"
echo "FTP server: ftp://127.0.0.1:21 (backup / backup), folder: $data/ftp"
