#!/usr/bin/env bash
# Builds the solution once, starts the stand-ins for the outside services (stubs/) in the
# background, then runs the server in the foreground. Ctrl+C ends all of them.
set -u
cd "$(dirname "$0")"
ROOT="$PWD"

dotnet build Esir.sln || exit 1

PIDS=()
stop_all() {
    for pid in "${PIDS[@]}"; do
        kill -TERM -- "-$pid" 2>/dev/null
    done
    wait 2>/dev/null
}
trap stop_all EXIT
trap 'exit 130' INT
trap 'exit 143' TERM

# Starts one stand-in in its own process group, so that it can be ended with all its children.
start_stub() {
    local name="$1"
    shift
    setsid "$@" &
    PIDS+=("$!")
    echo "start.sh: $name started (pid $!)"
}

# --- Signing device (SDC) stand-in: http://localhost:7500
start_stub SdcService dotnet run --no-build --project stubs/SdcService

# --- Printing service stand-in: http://localhost:7560
# (its developer adds here: start_stub PrintingService dotnet run --no-build --project stubs/PrintingService)

# --- Licence server stand-in: https://localhost:7570
# (its developer adds here: start_stub LicenceServer dotnet run --no-build --project stubs/LicenceServer)

# --- The server, in the foreground: device stand-ins in stubs/bin first on PATH, licence server address.
export PATH="$ROOT/stubs/bin:$PATH"
export ESIR_LICENCING_URL=https://localhost:7570
dotnet run --no-build --project 005_EsirServerControllers/Esir.Server.csproj
