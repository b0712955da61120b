#!/usr/bin/env bash
# Installs what the back end, its stand-ins and its tests need on a Debian machine with the .NET SDK,
# and lays out the folders and files that a Windows install of the program provides.
set -euo pipefail
cd "$(dirname "$0")"

export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq gcc libgdiplus fontconfig fonts-dejavu-core openssl ca-certificates >/dev/null
command -v node >/dev/null || apt-get install -y -qq nodejs npm >/dev/null

# Folders a Windows install provides: the user's documents, roaming and local application data,
# and the common-data database folder. GetFolderPath answers "" for a folder that does not exist.
mkdir -p "$HOME/Documents" "$HOME/.config" "$HOME/.local/share" /usr/share/SATO/AIOTv2DB

# The user's font folder (SpecialFolder.Fonts is ~/.fonts on Linux) holds a TrueType font.
mkdir -p "$HOME/.fonts"
cp -n /usr/share/fonts/truetype/dejavu/DejaVuSans.ttf "$HOME/.fonts/"
fc-cache -f >/dev/null

# The Config database that a Windows installer ships (see README).
cp -n src/Data/AIOTV2Config.db /usr/share/SATO/AIOTv2DB/

# The TLS certificate of the sign-in and ticket stand-ins (stubs/OnlineServices), trusted by this
# machine, and the ticket service's host name (ZendeskSubdomain "local") on loopback.
certs=/usr/local/share/backend-standins
if [ ! -f "$certs/cert.pem" ]; then
  mkdir -p "$certs"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -keyout "$certs/key.pem" -out "$certs/cert.pem" \
    -subj "/CN=Back end stand-ins" \
    -addext "subjectAltName=IP:127.0.0.1,DNS:localhost,DNS:local.zendesk.com" \
    -addext "basicConstraints=critical,CA:TRUE" \
    -addext "keyUsage=critical,digitalSignature,keyEncipherment,keyCertSign" \
    -addext "extendedKeyUsage=serverAuth" 2>/dev/null
  cp "$certs/cert.pem" /usr/local/share/ca-certificates/backend-standins.crt
  update-ca-certificates >/dev/null
fi
grep -q "local.zendesk.com" /etc/hosts || echo "127.0.0.1 local.zendesk.com" >> /etc/hosts

# The stand-in Electron shell's packages.
(cd stubs/ElectronShell && npm ci --no-audit --no-fund >/dev/null)

dotnet restore tests/BackEnd.Tests
