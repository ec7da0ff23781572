#!/usr/bin/env bash
# ./run.sh test : installs the Debian packages that are missing, builds everything and runs all tests.
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all DOTNET_CLI_TELEMETRY_OPTOUT=1 DOTNET_NOLOGO=1
need=()
for p in mono-devel mono-fastcgi-server4 nginx-light; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update -qq && apt-get install -y -qq "${need[@]}"
fi
case "${1:-}" in
  test) dotnet test ZensaVel.PortalEngine.slnx ;;
  *) echo "usage: $0 test" >&2; exit 2 ;;
esac
