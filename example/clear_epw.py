#!/usr/bin/env python3
# Writes a made-up EPW year for trying the MRT components: 47.4 N 8.5 E (UTC+1), every day clear
# (beam 900 W/m² through a thin atmosphere, diffuse 100 W/m² at most), air warmest at 15:00 in July.
# Usage: python3 example/clear_epw.py <out.epw>
import math
import sys

DAYS = [31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31]
LAT, LON, TZ = 47.4, 8.5, 1.0
rows = ["LOCATION,Clear,-,CHE,Made up,066600,%s,%s,%s,556.0" % (LAT, LON, TZ), "DESIGN CONDITIONS,0",
        "TYPICAL/EXTREME PERIODS,0", "GROUND TEMPERATURES,0", "HOLIDAYS/DAYLIGHT SAVINGS,No,0,0,0",
        "COMMENTS 1,made up: clear every day", "COMMENTS 2,", "DATA PERIODS,1,1,Data,Sunday, 1/ 1,12/31"]
doy = 0
for month, n in enumerate(DAYS, 1):
    for day in range(1, n + 1):
        doy += 1
        decl = math.radians(23.45) * math.sin(2 * math.pi * (284 + doy) / 365)
        for h in range(24):
            solar = h + 0.5 + (4 * (LON - 15 * TZ)) / 60
            sin_el = (math.sin(math.radians(LAT)) * math.sin(decl)
                      + math.cos(math.radians(LAT)) * math.cos(decl) * math.cos(math.radians(15 * (solar - 12))))
            dni = 900 * math.exp(-0.15 / sin_el) if sin_el > 0.02 else 0
            dhi = 100 * math.sqrt(sin_el) if sin_el > 0.02 else 0
            dbt = 12 - 10 * math.cos(2 * math.pi * (doy - 20) / 365) + 5 * math.sin(2 * math.pi * (h - 9) / 24)
            rows.append("2001,%d,%d,%d,60,A7,%.1f,%.1f,50,96000,0,1367,330,%d,%d,%d,0,0,0,0,180,2.0,0,0,9.9,77777,9,999999999,0,0.1,0,88,0.2,0,1"
                        % (month, day, h + 1, dbt, dbt - 9, dni * sin_el + dhi, dni, dhi))
with open(sys.argv[1], "w") as f:
    f.write("\n".join(rows) + "\n")
