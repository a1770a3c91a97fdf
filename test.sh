#!/usr/bin/env bash
# Installs what is missing (as root), builds the solution, starts the stand-ins and runs the tests
# under Mono, then stops the stand-ins it started.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi
bash stubs/kerberos-setup.sh
dotnet build Backend.sln -v q -nologo
started=()
trap 'kill "${started[@]}" 2>/dev/null || true' EXIT
mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe & started+=($!)
sleep infinity | mono stubs/Cuentas/bin/Debug/net48/Cuentas.exe & started+=($! "$(jobs -p %%)")
sleep infinity | mono Host/bin/Debug/net48/Host.exe & started+=($! "$(jobs -p %%)")
for port in 1433 8090 8080 8088; do
  timeout 60 bash -c "until (echo > /dev/tcp/127.0.0.1/$port) 2>/dev/null; do sleep 1; done"
done
timeout 900 mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe \
  tests/bin/Debug/net48/Backend.Tests.dll -noshadow -xml tests/bin/results.xml
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse("tests/bin/results.xml").getroot().find("assembly")
print(f"{a.get('passed')} passed, {a.get('failed')} failed, {a.get('skipped')} skipped")
PY
