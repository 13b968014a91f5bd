#!/bin/bash
# Builds Dock and its Shell32 stand-in (stubs/), then runs the tests (dock.sh test) or starts
# the dock (dock.sh start), under Xvfb when there is no display.
set -eu
cd "$(dirname "$0")"
gcc -shared -fPIC -o stubs/libShell32.so stubs/Shell32.c -l:libgdiplus.so.0
export LD_LIBRARY_PATH=$PWD/stubs${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
if [ -z "${DISPLAY:-}" ]; then
    Xvfb :95 -screen 0 1280x800x24 -noreset &
    trap "kill $!" EXIT
    export DISPLAY=:95
    sleep 1
fi
case "${1:-start}" in
    test)
        dotnet build tests/Dock.Tests.csproj
        runner=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
        # A private HOME (and Mono's registry in it), so that nobody's own dock is touched.
        export HOME=$(mktemp -d)
        export MONO_REGISTRY_PATH=$HOME/.mono/registry
        unset XDG_CONFIG_HOME
        mono "$runner/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Dock.Tests.dll -parallel none -noshadow
        ;;
    start)
        dotnet build src/Dock.csproj
        exec mono src/bin/Debug/net48/Dock.exe
        ;;
esac
