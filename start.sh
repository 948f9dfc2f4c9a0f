#!/usr/bin/env bash
# Builds everything and starts Ptáci together with the terminal stand-in (stubs/terminal), which
# offers two passes, a serial line /dev/ttyUSB<n> and a Bluetooth device "Ptaci".
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Ptaci.sln -nologo -v q
gcc -shared -fPIC -o stubs/serial/ptymodem.so stubs/serial/ptymodem.c -ldl
coproc STANDIN { exec python3 stubs/terminal/ptaci_terminal.py --pass 123456:1 --pass 654321:2 "$@"; }
trap 'kill $STANDIN_PID 2>/dev/null' EXIT
read -r _ tty port <&"${STANDIN[0]}"
echo "terminal stand-in on $tty and 127.0.0.1:$port"
export PTACI_BT_DEVICES="Ptaci=127.0.0.1:$port"
cd Ralvato.Ptaci/bin/Debug/net48
LD_PRELOAD="$OLDPWD/stubs/serial/ptymodem.so" MONO_IOMAP=all mono Ptaci.exe
