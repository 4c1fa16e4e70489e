#!/usr/bin/env bash
# Starts the program on this machine with what it needs: the build, the schema in DiretorioSchema,
# CUPS with the PDF printer, an SMTP receiver on 127.0.0.1:2525, the stand-in server on
# 127.0.0.1:8790, the pt-BR culture, MONO_IOMAP=all and a display.
set -e
cd "$(dirname "$0")"
dotnet build src/NF-e.csproj -o build/NF-e >/dev/null
dotnet build stubs/Servidor/Servidor.csproj -o build/Servidor >/dev/null
mkdir -p /tmp/NF-e/Schemas && cp src/Schemas/*.xsd /tmp/NF-e/Schemas/
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 30); do lpstat -r >/dev/null 2>&1 && break; sleep 0.5; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -E
lpadmin -d PDF
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox /tmp/NF-e-correio &
mono build/Servidor/Servidor.exe 8790 /tmp/NF-e-servidor &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
export LANG=pt_BR.UTF-8 MONO_IOMAP=all
if [ -n "$DISPLAY" ]; then mono build/NF-e/NF-e.exe; else xvfb-run -a mono build/NF-e/NF-e.exe; fi
