#!/usr/bin/env bash
# Installs what is missing from Debian's packages, builds every project, starts the services
# (start-services.sh) and runs all tests.
set -euo pipefail
cd "$(dirname "$0")"
packages="gcc mono-complete mono-fastcgi-server4 nginx postgresql xvfb"
missing=""
for p in $packages; do
	dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing
fi
export MONO_IOMAP=all
if [ -z "${DISPLAY:-}" ]; then
	Xvfb :99 -screen 0 1024x768x24 >/dev/null 2>&1 &
	export DISPLAY=:99
fi
dotnet build Lansara.sln
bash start-services.sh
dotnet test Lansara.sln --no-build
