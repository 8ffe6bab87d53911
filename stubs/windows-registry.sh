#!/usr/bin/env bash
# Stand-in for the .NET Framework keys that a Windows machine has and that option 4
# opens without creating them. Creates those four keys, and nothing else, in Mono's
# registry under ${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine (Mono keeps
# key names in lower case).
set -euo pipefail

root="${MONO_REGISTRY_PATH:-/etc/mono/registry}/LocalMachine"
mkdir -p "$root/software/wow6432node/microsoft/.netframework/v4.0.30319" \
         "$root/software/microsoft/.netframework/v4.0.30319" \
         "$root/software/wow6432node/microsoft/.netframework/v2.0.50727" \
         "$root/software/microsoft/.netframework/v2.0.50727"
