#!/bin/bash
# The agent's GPG step runs this from /opt/selratia/scripts: it makes the package manager trust the
# repository key that the agent wrote to /opt/selratia/gpg (selratia.key and its properties).
set -e
key=/opt/selratia/gpg/selratia.key
if command -v apt-get >/dev/null; then
    gpg --batch --yes --dearmor -o /etc/apt/trusted.gpg.d/selratia.gpg "$key"
elif command -v rpm >/dev/null; then
    rpm --import "$key"
fi
echo "GPG key $(grep fingerprint= /opt/selratia/gpg/properties | cut -d= -f2) installed"
