#!/usr/bin/env bash
# Builds the app and starts it on this machine: Azurite and the audit service stand-in in the
# background with the settings that point the app at them, then the app in the text host.
#   ./run.sh [host options]   the app; commands on standard input (see README.md)
#   ./run.sh test             the tests
set -euo pipefail
cd "$(dirname "$0")"
state=$PWD/.device
mkdir -p "$state"

export AUDIT_API_URL=http://127.0.0.1:5080/json/jsondata.asmx/
export AUDIT_CONTRACTS_URL=http://127.0.0.1:5080/contracts/
export AUDIT_REACHABILITY_HOST=127.0.0.1
export AUDIT_STORAGE="DefaultEndpointsProtocol=http;AccountName=devstoreaccount1;AccountKey=Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==;BlobEndpoint=http://127.0.0.1:10000/devstoreaccount1;"
# The service's HTTPS certificate, the only one the app then trusts (TestApi calls the audit's BaseUrl over HTTPS).
[ -f "$state/cert.pem" ] || openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=127.0.0.1 \
    -addext subjectAltName=IP:127.0.0.1 -keyout "$state/key.pem" -out "$state/cert.pem" 2>/dev/null
export AUDIT_CERT=$state/cert.pem AUDIT_CERT_KEY=$state/key.pem SSL_CERT_FILE=$state/cert.pem

dotnet build -nologo -v q stubs/AuditService/AuditService.csproj >&2
[ -d stubs/node_modules/azurite ] || (cd stubs && npm ci --silent >&2)

pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
rm -rf "$state/azurite"
stubs/node_modules/.bin/azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --location "$state/azurite" --silent --disableTelemetry >/dev/null 2>&1 &
pids+=($!)
dotnet stubs/AuditService/bin/Debug/net10.0/AuditService.dll --urls "http://127.0.0.1:5080;https://127.0.0.1:5443" >"$state/service.log" 2>&1 &
pids+=($!)
for i in $(seq 100); do curl -sf http://127.0.0.1:5080/log >/dev/null && break; sleep 0.2; done

if [ "${1:-}" = test ]; then
    set +e
    dotnet test -nologo tests/AuditApp.Tests/AuditApp.Tests.csproj | tee "$state/test.log"
    code=${PIPESTATUS[0]}
    sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\).*/tests: \2 passed, \1 failed/p' "$state/test.log"
    exit "$code"
else
    dotnet build -nologo -v q stubs/Host/Host.csproj >&2
    dotnet stubs/Host/bin/Debug/net10.0/Host.dll --data "$state/app" "$@"
fi
