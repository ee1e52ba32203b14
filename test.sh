#!/bin/bash
# Builds everything and runs the tests under Mono (README: "Build and test").
set -e
cd "$(dirname "$0")"
bash stubs/VirtualDynamixel/build.sh
dotnet build tests/Tests.csproj -nologo -v q
dotnet build Player/Player.csproj -nologo -v q
export LD_PRELOAD="$PWD/stubs/VirtualDynamixel/bin/ptyline.so"
set +e
xvfb-run -a mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe \
	tests/bin/Debug/net48/Tests.dll -noshadow "$@" | tee /tmp/xunit.out
status=${PIPESTATUS[0]}
grep -aoE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+' /tmp/xunit.out | tail -1 |
	awk -F'[ ,]+' '{ printf "%d passed, %d failed\n", $2 - $4 - $6, $4 + $6 }'
exit $status
