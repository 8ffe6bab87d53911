#!/usr/bin/env bash
# Stand-in for the three HTTPS endpoints that options 1 and 2 request
# (na, ca and alt.connect.service.example), served on this machine.
# Makes a self-signed certificate for the three names, trusts it for Mono in the
# user's store, points the names at 127.0.0.1 and serves HTTPS on port 443.
# Needs root (port 443, /etc/hosts). Stop it by its process id.
set -euo pipefail

hosts="na.connect.service.example ca.connect.service.example alt.connect.service.example"
dir=$(mktemp -d)

openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/O=${dir##*/}/CN=connect.service.example" \
    -addext "subjectAltName=DNS:${hosts// /,DNS:}" \
    -keyout "$dir/key.pem" -out "$dir/cert.pem" 2>/dev/null
cert-sync --user "$dir/cert.pem" >/dev/null

grep -q "^127.0.0.1 $hosts\$" /etc/hosts || echo "127.0.0.1 $hosts" >> /etc/hosts

exec openssl s_server -accept 443 -www -cert "$dir/cert.pem" -key "$dir/key.pem"
