#!/usr/bin/env bash
# Starts what stubs/ holds: PostgreSQL with db/schema.sql and the sample content (sample.sql), and the Veturis stand-in
# in the background on http://127.0.0.1:8790/ with its output in stubs/stand-in.log; does nothing for what already runs.
set -euo pipefail
cd "$(dirname "$0")"
bash ../db/start.sh "$PWD/sample.sql"
if ! (exec 3<>/dev/tcp/127.0.0.1/8790) 2>/dev/null; then
    dotnet build -v q -nologo . >/dev/null
    nohup dotnet run --no-build --project . -- http://127.0.0.1:8790/ vetuser vetpass agency agencypass >stand-in.log 2>&1 &
    for _ in $(seq 60); do
        (exec 3<>/dev/tcp/127.0.0.1/8790) 2>/dev/null && exit 0
        sleep 1
    done
    echo "the Veturis stand-in did not start: see stubs/stand-in.log" >&2
    exit 1
fi
