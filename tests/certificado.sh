#!/usr/bin/env bash
# Makes the test certificate (CN=NF-e Teste) and installs it with its private key into
# CurrentUser\My of Mono, where the program finds it by serial number (1A2B3C4D).
set -e
certmgr -list -c My 2>/dev/null | grep -q "NF-e Teste" && exit 0
pasta=$(mktemp -d)
cd "$pasta"
openssl req -x509 -newkey rsa:2048 -nodes -keyout chave.pem -out cert.pem -days 3650 -subj "/CN=NF-e Teste" -set_serial 0x1A2B3C4D
openssl x509 -in cert.pem -outform DER -out cert.cer
openssl pkcs12 -export -in cert.pem -inkey chave.pem -out cert.pfx -passout pass:teste -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
certmgr -add -c My cert.cer >/dev/null
certmgr -importKey -c -p teste My cert.pfx >/dev/null
rm -rf "$pasta"
