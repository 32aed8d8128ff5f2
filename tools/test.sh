#!/usr/bin/env bash
# Builds the program and its tests, then runs every test under the 32-bit Mono (tools/mono32.sh).
set -euo pipefail
cd "$(dirname "$0")/.."
tools/mono32.sh install
dotnet build tests/Dsp.Tests.csproj -c Release -o build/tests -nologo -v quiet
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe)
tools/mono32.sh "$runner" build/tests/Dsp.Tests.dll -noshadow -parallel none "$@"
