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
# Mono names another process after its runtime binary, not after the program, so the program is run
# through a copy of the runtime named SybeFen: a later start then finds and closes this one by name.
launcher="${SYBEFEN_STUBS:-/tmp/sybefen-stubs}/SybeFen"
[ -x "$launcher" ] || cp "$(readlink -f "$(command -v mono)")" "$launcher"
cd "$out"
if [ -n "${DISPLAY:-}" ]; then exec "$launcher" SybeFen.exe; else exec xvfb-run -a -s "-screen 0 1440x900x24" "$launcher" SybeFen.exe; fi
