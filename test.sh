#!/usr/bin/env bash
# Installs what is missing, builds everything and runs all tests (under Mono, on an Xvfb display).
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v Xvfb >/dev/null || ! command -v gcc >/dev/null; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel xvfb gcc libsqlite3-0 openssl python3 >/dev/null
fi
dotnet build Ptaci.sln -nologo -v q
gcc -shared -fPIC -o stubs/serial/ptymodem.so stubs/serial/ptymodem.c -ldl
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :97 -screen 0 1280x1024x24 >/dev/null 2>&1 &
  trap 'kill $! 2>/dev/null' EXIT
  export DISPLAY=:97
  sleep 1
fi
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
set +e
LD_PRELOAD="$PWD/stubs/serial/ptymodem.so" MONO_IOMAP=all mono "$runner" tests/BrivaNor.Tests/bin/Debug/net48/BrivaNor.Tests.dll -noshadow -xml tests/results.xml
rc=$?
set -e
python3 - <<'PY'
import xml.etree.ElementTree as ET
a = ET.parse('tests/results.xml').getroot().find('assembly')
print('xunit: %s passed, %s failed, %s skipped' % (a.get('passed'), int(a.get('failed')) + int(a.get('errors')), a.get('skipped')))
PY
rm -f tests/results.xml
exit $rc
