#!/usr/bin/env bash
# Stand-in for the authority that signs the maker's downloader, which can't be had here.
# Usage: stubs/sign.sh DIR [ISSUER]. Makes a throwaway root CA "ISSUER Test Root" (ISSUER defaults to
# DigiCert) and a code-signing certificate from it, signs the built stand-in downloader into
# DIR/DisplayWidgetCenterDownloader.exe, and has Mono trust that CA (under $XDG_CONFIG_HOME/.mono).
set -eu
exe=DisplayWidgetCenterDownloader.exe
in=$(cd "$(dirname "$0")" && pwd)/Installer/bin/Debug/net48/$exe
mkdir -p "$1"
out=$(cd "$1" && pwd)/$exe
cd "$(mktemp -d)"
echo extendedKeyUsage=codeSigning > ext
openssl req -x509 -newkey rsa:2048 -nodes -days 2 -subj "/CN=${2:-DigiCert} Test Root" -keyout ca.key -out ca.pem 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=DisplayWidget Center" -keyout signer.key -out signer.csr 2>/dev/null
openssl x509 -req -in signer.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 2 -extfile ext -out signer.pem 2>/dev/null
osslsigncode sign -certs signer.pem -key signer.key -in "$in" -out "$out" >/dev/null
cert-sync --user ca.pem >/dev/null
