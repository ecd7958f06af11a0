#!/bin/bash
# Builds and tests the project: installs Mono and MariaDB from Debian when missing, starts
# MariaDB, creates the backend database and its local user, loads the schema, runs the tests.
set -e
cd "$(dirname "$0")"

if ! dpkg -s mono-devel mariadb-server >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y mono-devel mariadb-server
fi
mysqladmin ping >/dev/null 2>&1 || service mariadb start
mysql -e "CREATE DATABASE IF NOT EXISTS backend;
    CREATE USER IF NOT EXISTS 'backend'@'localhost' IDENTIFIED BY 'backend';
    GRANT ALL ON backend.* TO 'backend'@'localhost';"
mysql backend < Solution.DataAccess.DataModel/Schema.sql

dotnet build example/Example.csproj
dotnet test tests/Tests.csproj
