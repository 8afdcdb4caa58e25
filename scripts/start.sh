#!/usr/bin/env bash
# Installs what is missing, builds if needed and starts the launcher from its folder, on the display in
# DISPLAY (or a virtual one when there is none), with SDL's dummy audio driver.
set -eu
cd "$(dirname "$0")/.."
bash scripts/install.sh
dotnet build -nologo -v q StarEngine.Launcher/StarEngineLauncher.csproj
cd StarEngine.Launcher/bin/Debug/net48
# The launcher's single-instance check counts processes by name: under plain mono every program is
# mono-sgen, so the launcher runs under a copy of the runtime that bears its own name.
cp -u /usr/bin/mono-sgen StarEngineLauncher
export SDL_AUDIODRIVER=dummy
if [ -n "${DISPLAY:-}" ]; then
  exec ./StarEngineLauncher StarEngineLauncher.exe
else
  exec xvfb-run -a -s "-screen 0 640x480x24" ./StarEngineLauncher StarEngineLauncher.exe
fi
