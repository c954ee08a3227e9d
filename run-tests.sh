#!/usr/bin/env bash
# Installs what is missing (as root), builds everything, points the CRM service's addresses at the
# replacement in stubs/CRMService on this machine and runs the tests.
set -euo pipefail
cd "$(dirname "$0")"
hosts="www.crmservice.example sandkasse.crmservice.example"

# The net48 tests run under Mono; ca-certificates-mono gives Mono the machine's trusted CAs.
if ! dpkg -s mono-complete ca-certificates-mono >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete ca-certificates-mono
fi

dotnet build Outlook2CRM.slnx

# A test CA of this checkout's own (a new name each time, so Mono's store never mixes two up),
# trusted by the machine and Mono, and a certificate for both host names.
if [ ! -f .certs/server.crt ]; then
    mkdir -p .certs
    openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj "/CN=Outlook2CRM test CA $(date +%s%N)" \
        -keyout .certs/ca.key -out .certs/ca.crt 2>/dev/null
    openssl req -newkey rsa:2048 -nodes -subj "/CN=www.crmservice.example" \
        -keyout .certs/server.key -out .certs/server.csr 2>/dev/null
    openssl x509 -req -in .certs/server.csr -CA .certs/ca.crt -CAkey .certs/ca.key -CAcreateserial -days 30 \
        -extfile <(printf 'subjectAltName=DNS:%s\n' ${hosts// /,DNS:}) -out .certs/server.crt 2>/dev/null
fi
cp .certs/ca.crt /usr/local/share/ca-certificates/outlook2crm-test-ca.crt
update-ca-certificates >/dev/null 2>&1
grep -q "crmservice.example" /etc/hosts || echo "127.0.0.1 $hosts" >> /etc/hosts

dotnet stubs/CRMService/bin/Debug/net10.0/CRMService.dll --cert .certs/server.crt --key .certs/server.key &
server=$!
trap 'kill $server 2>/dev/null' EXIT
for i in $(seq 60); do
    curl -s -o /dev/null "https://www.crmservice.example/integration/Outlook2CRM.asmx" && break
    sleep 1
done

dotnet test Outlook2CRM.slnx --no-build
