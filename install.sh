#!/usr/bin/env bash
# Installs what the back end, its stand-ins and its tests need on a Debian machine with the .NET SDK,
# and lays out the folders and files that a Windows install of the program provides.
set -euo pipefail
cd "$(dirname "$0")"

export DEBIAN_FRONTEND=noninteractive
apt-get update -qq
apt-get install -y -qq gcc libgdiplus fontconfig fonts-dejavu-core >/dev/null

# Folders a Windows install provides: the user's documents, roaming and local application data,
# and the common-data database folder. GetFolderPath answers "" for a folder that does not exist.
mkdir -p "$HOME/Documents" "$HOME/.config" "$HOME/.local/share" /usr/share/SATO/AIOTv2DB

# The user's font folder (SpecialFolder.Fonts is ~/.fonts on Linux) holds a TrueType font.
mkdir -p "$HOME/.fonts"
cp -n /usr/share/fonts/truetype/dejavu/DejaVuSans.ttf "$HOME/.fonts/"
fc-cache -f >/dev/null

# The Config database that a Windows installer ships (see README).
cp -n src/Data/AIOTV2Config.db /usr/share/SATO/AIOTv2DB/

dotnet restore tests/BackEnd.Tests
