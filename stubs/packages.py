#!/usr/bin/env python3
# Builds what the download server stand-in serves (WWW/{host}/{path}): the Beldelix Lokal Servis and Beldelix
# Server packages, the update and database packages and their versions, and the database of an installed,
# older Beldelix Server (OLD_DB, for MariaDB). Usage: packages.py WIN_PROGRAM WWW OLD_DB
import os, sys, zipfile

win_program, www, old_db = sys.argv[1:4]
CODE, DB = (3, 1, 3), (5, 1, 3)  # major, the server package's minor, the download server's minor
lokalservis = os.path.join(www, "packages.example/downloads/lokalservis")


def package(path, files):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with zipfile.ZipFile(path, "w") as z:
        for name, data in files.items():
            z.writestr(name, data)


def write(path, text):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "w") as f:
        f.write(text)


def web_app(version):
    return {"htdocs/index.php": "<?php echo 'Beldelix %s';\n" % version}


exe = open(win_program, "rb").read()
package(os.path.join(www, "downloads.example/lokalservis/BeldelixLokalServis.zip"),
        {"Beldelix Lokal Servis.exe": exe, "AnyDesk.exe": exe, "AA_v3.exe": exe})
server = {"version.txt": "%d.%d" % CODE[:2], "dbversion.txt": "%d.%d" % DB[:2], "Apache24/bin/httpd.exe": exe,
          "MySQL/bin/mysqld.exe": exe, "MySQL/bin/mysql.exe": exe, "MySQL/data/winlocal_100100/db.opt": "", **web_app("%d.%d" % CODE[:2])}
package(os.path.join(www, "downloads.example/lokalservis/BeldelixServer.zip"), server)
package(os.path.join(lokalservis, "BeldelixServer.zip"), server)
write(os.path.join(lokalservis, "version.txt"), "%d.%d" % (CODE[0], CODE[2]))
write(os.path.join(lokalservis, "db/version.txt"), "%d.%d" % (DB[0], DB[2]))
for minor in range(CODE[1] + 1, CODE[2] + 1):
    package(os.path.join(lokalservis, "update/%d.%d.zip" % (CODE[0], minor)), web_app("%d.%d" % (CODE[0], minor)))

# the plain tables are the same in both databases; the rest has a newer structure in the downloaded one
plain = "".join("CREATE TABLE tbtablo%03d (id int NOT NULL, ad varchar(50), PRIMARY KEY (id));\n" % i for i in range(1, 416))
old = """CREATE TABLE tbdonem (dnm_donem int NOT NULL, PRIMARY KEY (dnm_donem));
INSERT INTO tbdonem VALUES (2024), (2025), (2026);
CREATE TABLE tbguncelleme (gnc_surum varchar(10));
CREATE TABLE tbcari (car_id int NOT NULL AUTO_INCREMENT, car_unvan varchar(100), PRIMARY KEY (car_id));
CREATE TABLE tburun (urn_id int NOT NULL AUTO_INCREMENT, urn_ad varchar(100), PRIMARY KEY (urn_id));
CREATE TABLE tbfis2024 (fis_id int NOT NULL AUTO_INCREMENT, fis_no varchar(20), PRIMARY KEY (fis_id));
CREATE TABLE tbfis2025 (fis_id int NOT NULL AUTO_INCREMENT, fis_no varchar(20), PRIMARY KEY (fis_id));
"""
new = """CREATE TABLE tbdonem (dnm_donem int NOT NULL, PRIMARY KEY (dnm_donem));
INSERT INTO tbdonem VALUES (2025);
CREATE TABLE tbguncelleme (gnc_surum varchar(10));
CREATE TABLE tbcari (car_id int NOT NULL AUTO_INCREMENT, car_unvan varchar(100), car_vergino varchar(20), PRIMARY KEY (car_id), KEY idx_car_unvan (car_unvan));
CREATE TABLE tburun (urn_id int NOT NULL AUTO_INCREMENT, urn_ad varchar(100), urn_barkod varchar(30), PRIMARY KEY (urn_id), KEY idx_urn_ad (urn_ad));
CREATE TABLE tbfis2025 (fis_id int NOT NULL AUTO_INCREMENT, fis_no varchar(20), fis_tutar decimal(12,2), PRIMARY KEY (fis_id));
"""
write(old_db, old + plain)
for minor in range(DB[1] + 1, DB[2] + 1):
    version = "%d.%d" % (DB[0], minor)
    package(os.path.join(lokalservis, "db/db_%s.zip" % version), {"kbeldelix_200300.sql": new + plain, "update.sql":
            "INSERT INTO tbguncelleme (gnc_surum) VALUES ('%s');\nINSERT INTO tbfis@@ (fis_no, fis_tutar) VALUES ('%s', 1);\n" % (version, version)})
