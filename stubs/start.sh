#!/usr/bin/env bash
# Starts the program as a user does, against the stand-ins on this machine: builds it, starts the
# FTP server and the portal stand-in (services.sh), points the program's settings (ServerUrl,
# PingHost) at this machine, puts stubs/ on PATH (explorer.exe) and runs it under the current
# display, or under xvfb-run when there is none.
set -euo pipefail
root=$(cd "$(dirname "$0")/.." && pwd)
out="$root/src/bin/Debug/net48"
dotnet build "$root/src/SybeFen.csproj" -v q -nologo > /dev/null
"$root/stubs/services.sh"
sed -i -e 's#key="ServerUrl" value="[^"]*"#key="ServerUrl" value="http://127.0.0.1:5080/"#' \
       -e 's#key="PingHost" value="[^"]*"#key="PingHost" value="127.0.0.1"#' "$out/SybeFen.exe.config"
export PATH="$root/stubs:$PATH"
cd "$out"
if [ -n "${DISPLAY:-}" ]; then exec mono SybeFen.exe; else exec xvfb-run -a -s "-screen 0 1440x900x24" mono SybeFen.exe; fi
