#!/bin/sh
# Distribution point mount script of the stand-in server's scenario.
echo "mount /tmp/selratia-dp"
