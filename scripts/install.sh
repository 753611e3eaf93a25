#!/bin/bash
# Installs what Back end needs to build, run and test on Debian (run as root).
set -e
export DEBIAN_FRONTEND=noninteractive
apt-get update -q
apt-get install -y -q mono-complete mono-fastcgi-server4 nginx-light mariadb-server python3-aiosmtpd curl
