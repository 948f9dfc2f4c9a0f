#!/usr/bin/env bash
# Starts the SMTP stand-in (smtp_server.py) for smtp.reports.example: a certificate for that name
# (made once, in ~/.cache/ptaci-smtp), the name pointed at this machine in /etc/hosts, the
# certificate trusted by Mono (cert-sync --user), then the server on loopback port 5873, saving
# the messages in the folder given (default: ./mail).
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
folder=${1:-mail}
dir=~/.cache/ptaci-smtp
mkdir -p "$dir"
if [ ! -f "$dir/cert.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=smtp.reports.example" \
    -addext "subjectAltName=DNS:smtp.reports.example" -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
  cert-sync --quiet --user "$dir/cert.pem" >/dev/null
fi
grep -q "smtp.reports.example" /etc/hosts || echo "127.0.0.1 smtp.reports.example" >> /etc/hosts
exec python3 "$here/smtp_server.py" "$folder" --cert "$dir/cert.pem" --key "$dir/key.pem"
