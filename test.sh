#!/usr/bin/env bash
# Installs what is missing, builds everything and runs all tests (under Mono, on an Xvfb display).
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null || ! command -v Xvfb >/dev/null || ! command -v gcc >/dev/null || ! command -v xdotool >/dev/null \
  || [ ! -d /usr/share/fonts/truetype/liberation ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel xvfb gcc xdotool fonts-liberation libsqlite3-0 openssl python3 >/dev/null
fi
dotnet build Ptaci.sln -nologo -v q
gcc -shared -fPIC -o stubs/serial/ptymodem.so stubs/serial/ptymodem.c -ldl
# The tests get a home of their own for Mono's registry and the mail stand-in's certificate, so
# that the settings the program keeps in the user's home stay as they were (the display's X cookie
# is still the user's).
home=$(mktemp -d)
trap 'rm -rf "$home"' EXIT
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :97 -screen 0 1280x1024x24 >/dev/null 2>&1 &
  xvfb=$!
  trap 'kill $xvfb 2>/dev/null; rm -rf "$home"' EXIT
  export DISPLAY=:97
  sleep 1
fi
runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
# Mono's Windows Forms may hang at the exit of the runner once every test has finished, so the
# runner gets a minute to end after "Finished" (and 20 minutes in all), and the results are
# counted from its per-test lines.
log=$(mktemp)
XAUTHORITY="${XAUTHORITY:-$HOME/.Xauthority}" HOME="$home" LD_PRELOAD="$PWD/stubs/serial/ptymodem.so" MONO_IOMAP=all mono "$runner" tests/BrivaNor.Tests/bin/Debug/net48/BrivaNor.Tests.dll -noshadow -verbose > "$log" 2>&1 &
pid=$!
tail -f "$log" --pid=$pid | grep -v '\[STARTING\]\|\[FINISHED\]' &
for i in $(seq 1200); do
  kill -0 $pid 2>/dev/null || break
  if grep -q '^  Finished:' "$log"; then
    for j in $(seq 60); do kill -0 $pid 2>/dev/null || break; sleep 1; done
    break
  fi
  sleep 1
done
kill -9 $pid 2>/dev/null || true
wait $pid 2>/dev/null || true
sleep 1
finished=$(grep -c '\[FINISHED\]' "$log" || true)
failed=$(grep -c '\[FAIL\]' "$log" || true)
echo "xunit: $((finished - failed)) passed, $failed failed"
grep -q '^  Finished:' "$log" && [ "$failed" = 0 ] && [ "$finished" -gt 0 ]
