#!/usr/bin/env bash
# Starts a private CUPS spooler (the stand-in for the Windows print spooler) unless it already runs, with its
# config and state under $STATUSMONITOR_RUN/cups and its socket at $CUPS_SERVER, and adds the QL-800 queue
# ('FenmeNo QL-800' driver) when it is missing. Source it: it exports CUPS_SERVER.
sCupsDir="$STATUSMONITOR_RUN/cups"
export CUPS_SERVER="$sCupsDir/cups.sock"
if ! LC_ALL=C lpstat -r 2>/dev/null | grep -q "is running"; then
    mkdir -p "$sCupsDir/spool/tmp" "$sCupsDir/cache" "$sCupsDir/state" "$sCupsDir/log" "$sCupsDir/ppd"
    cat > "$sCupsDir/cupsd.conf" <<CONF
Listen $CUPS_SERVER
Browsing No
WebInterface No
LogLevel warn
DefaultAuthType None
<Policy default>
  <Limit All>
    Order deny,allow
  </Limit>
</Policy>
CONF
    cat > "$sCupsDir/cups-files.conf" <<CONF
ServerRoot $sCupsDir
RequestRoot $sCupsDir/spool
TempDir $sCupsDir/spool/tmp
CacheDir $sCupsDir/cache
StateDir $sCupsDir/state
ErrorLog $sCupsDir/log/error_log
AccessLog $sCupsDir/log/access_log
PageLog $sCupsDir/log/page_log
FileDevice Yes
CONF
    /usr/sbin/cupsd -c "$sCupsDir/cupsd.conf" -s "$sCupsDir/cups-files.conf"
    for i in $(seq 50); do LC_ALL=C lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.2; done
fi
if ! lpstat -p QL-800 >/dev/null 2>&1; then
    lpadmin -p QL-800 -E -v file:///dev/null -P "$(dirname "${BASH_SOURCE[0]}")/QL-800.ppd" 2>/dev/null
fi
