#!/bin/sh
# Distribution point install script of the stand-in server's scenario: port, secret, id, API address.
set -e
mkdir -p /tmp/selratia-dp
tar -xzf /opt/selratia/dp/dp.tar.gz -C /tmp/selratia-dp
printf 'port=%s\nid=%s\napi=%s\n' "$1" "$3" "$4" > /tmp/selratia-dp/dp.conf
echo "distribution point $3 installed on port $1"
