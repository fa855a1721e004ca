#!/bin/bash
# ./run.sh test   starts what the tests need, then builds and runs them.
# ./run.sh start  starts the same, then runs the service in the foreground under mono-service.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
out=bin/Debug/net48

db/start.sh
dotnet build -v q -nologo ws_ScheduleService.csproj
# the createzip.aspx stand-in, at the txtApplication address of the service's settings
if ! pgrep -f "createzip.exe $PWD/$out" >/dev/null; then
    mcs -nologo -out:bin/createzip.exe -r:System.IO.Compression -r:System.Xml stubs/createzip.cs
    nohup mono bin/createzip.exe "$PWD/$out/ws_ScheduleService.exe.config" >bin/createzip.log 2>&1 &
fi

case "$1" in
    test)
        dotnet test tests/ws_ScheduleService.Tests.csproj ;;
    start)
        cd $out && exec mono-service --no-daemon -l:ws_ScheduleService.lock ws_ScheduleService.exe ;;
    *)
        echo "usage: $0 test|start"; exit 2 ;;
esac
