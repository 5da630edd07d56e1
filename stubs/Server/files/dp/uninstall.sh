#!/bin/sh
# Distribution point uninstall script of the stand-in server's scenario.
rm -rf /tmp/selratia-dp
echo "distribution point removed"
