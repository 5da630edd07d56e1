#!/bin/sh
# Inventory script of the stand-in server's scenario: prints this computer's facts as JSON.
. /etc/os-release
printf '{"hostname":"%s","os":"%s","kernel":"%s","packages":%s}\n' \
    "$(hostname)" "$PRETTY_NAME" "$(uname -r)" "$(dpkg-query -W -f='.' 2>/dev/null | wc -c)"
