#!/usr/bin/env bash
# Starts the example on the stand-in's cards (stubs/devices.txt) with a registry that says what an
# installed system would: AppPath the folder of stubs/OEMDev.res and stubs/UnActDev.res, AppData
# a folder of example/installed/. Its arguments go to the example: "redetect" probes the cards again.
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
installed=$root/example/installed
machine="$installed/registry/LocalMachine/software/wow6432node/talvivel multimedia/tivme"
user="$installed/home/.mono/registry/CurrentUser/software/microsoft/windows/currentversion/explorer/shell folders"
mkdir -p "$machine" "$user" "$installed/AppData"
echo "<values><value name=\"AppPath\" type=\"string\">$root/stubs</value><value name=\"DevVersion\" type=\"string\">1</value></values>" > "$machine/values.xml"
echo "<values><value name=\"AppData\" type=\"string\">$installed/AppData</value></values>" > "$user/values.xml"
MONO_IOMAP=all DSHOW_DEVICES="$root/stubs/devices.txt" MONO_REGISTRY_PATH="$installed/registry" HOME="$installed/home" \
    mono "$root/example/bin/Debug/net48/Example.exe" "$@"
