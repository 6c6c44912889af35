# Sourced by run.sh and test.sh from the checkout's root. Installs the Debian packages the project needs when they are
# missing, then readies the stand-ins under $STATUSMONITOR_RUN (default /tmp/statusmonitor): a copy of the registry
# stand-in (MONO_REGISTRY_PATH, unless already set), the printer stand-ins' folder (QL800_DEVICE_DIR) seeded with a
# QL-800 printer file, and the private CUPS spooler with its QL-800 queue (CUPS_SERVER).
aPackages="mono-devel libmono-system-windows-forms4.0-cil libgdiplus xvfb xauth cups-daemon cups-client fonts-dejavu-core fonts-wqy-microhei"
if ! dpkg -s $aPackages >/dev/null 2>&1; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $aPackages
fi
export STATUSMONITOR_RUN="${STATUSMONITOR_RUN:-/tmp/statusmonitor}"
if [ -z "$MONO_REGISTRY_PATH" ]; then
    rm -rf "$STATUSMONITOR_RUN/registry"
    mkdir -p "$STATUSMONITOR_RUN"
    cp -r stubs/registry "$STATUSMONITOR_RUN/registry"
    export MONO_REGISTRY_PATH="$STATUSMONITOR_RUN/registry"
fi
export QL800_DEVICE_DIR="${QL800_DEVICE_DIR:-$STATUSMONITOR_RUN/printers}"
mkdir -p "$QL800_DEVICE_DIR"
[ -f "$QL800_DEVICE_DIR/QL-800.txt" ] || cp stubs/QL_800SDK/QL-800.txt "$QL800_DEVICE_DIR/"
source stubs/cups/start.sh
