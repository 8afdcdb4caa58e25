#!/usr/bin/env bash
# Installs what is missing, builds the solution and runs the tests under Mono, on a virtual display
# (Xvfb) and with SDL's dummy audio driver. -noreset keeps the display open between the tests' windows;
# without it the server resets as the last client leaves, and the next window may fail to connect.
set -eu
cd "$(dirname "$0")/.."
bash scripts/install.sh
dotnet build StarEngine.sln
status=0
SDL_AUDIODRIVER=dummy xvfb-run -a -s "-screen 0 640x480x24 -noreset" mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe tests/bin/Debug/net48/StarEngine.Tests.dll -noshadow -xml tests/bin/results.xml || status=$?
passed=$(grep -o ' passed="[0-9]*"' tests/bin/results.xml | head -1 | tr -dc 0-9)
failed=$(grep -o ' failed="[0-9]*"' tests/bin/results.xml | head -1 | tr -dc 0-9)
echo "$passed passed, $failed failed"
exit $status
