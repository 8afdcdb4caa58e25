#!/usr/bin/env bash
# Installs the Debian packages that the build, the tests and the program need, when any is missing.
set -eu
packages="mono-complete xvfb xauth libsdl1.2debian libsdl-image1.2 libsdl-mixer1.2 ruby-dev gcc pkgconf fonts-ipafont-gothic"
missing=""
for p in $packages; do
  dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"
done
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $missing
fi
