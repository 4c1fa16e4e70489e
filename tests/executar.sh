#!/usr/bin/env bash
# Builds the program and runs every test: installs the test certificate, starts CUPS with the
# PDF printer, a virtual display and the SMTP receiver (stopped with the display at the end),
# then runs the xunit project under Mono.
set -e
cd "$(dirname "$0")/.."
bash tests/certificado.sh
pgrep -x cupsd >/dev/null || cupsd
for i in $(seq 30); do lpstat -r >/dev/null 2>&1 && break; sleep 0.5; done
lpstat -p PDF >/dev/null 2>&1 || lpadmin -p PDF -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd -E
lpadmin -d PDF
tela=77
while [ -e /tmp/.X$tela-lock ]; do tela=$((tela + 1)); done
Xvfb :$tela -screen 0 1280x1024x24 -nolisten tcp >/dev/null 2>&1 &
tela_pid=$!
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:2525 -c aiosmtpd.handlers.Mailbox /tmp/NF-e-correio &
trap "kill $tela_pid $! 2>/dev/null" EXIT
for i in $(seq 50); do (echo >/dev/tcp/127.0.0.1/2525) 2>/dev/null && break; sleep 0.2; done
for i in $(seq 50); do [ -e /tmp/.X11-unix/X$tela ] && break; sleep 0.2; done
DISPLAY=:$tela DOTNET_CLI_UI_LANGUAGE=en LANG=pt_BR.UTF-8 MONO_IOMAP=all dotnet test tests/NF-e.Tests.csproj "$@"
