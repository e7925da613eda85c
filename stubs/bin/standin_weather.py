# Shared by the Radiance and EnergyPlus stand-ins (radiance_standin.py, energyplus): reads an EPW
# weather file and gives the sun's direction for an hour (Spencer's declination and equation of
# time). Not a stand-in itself.
import math

DAYS = [31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31]


def read_epw(path):
    """(location dict, list of hourly rows as lists of strings) of an EPW file."""
    with open(path, encoding="utf-8", errors="replace") as f:
        lines = f.read().splitlines()
    loc = lines[0].split(",")
    site = {"place": "_".join(s.strip().replace(" ", "_") for s in loc[1:4] if s.strip()) or "site",
            "lat": float(loc[6]), "lon": float(loc[7]), "tz": float(loc[8]), "elev": float(loc[9])}
    rows = [l.split(",") for l in lines[8:] if l.strip()]
    return site, rows[:8760]


def day_of_year(month, day):
    return sum(DAYS[:month - 1]) + day


def sun_vector(lat, lon, tz, doy, hour):
    """Unit vector (east, north, up) toward the sun at local standard time `hour` (decimal) of day
    `doy`; lon and tz are east-positive."""
    b = 2 * math.pi * (doy - 1) / 365
    decl = (0.006918 - 0.399912 * math.cos(b) + 0.070257 * math.sin(b) - 0.006758 * math.cos(2 * b)
            + 0.000907 * math.sin(2 * b) - 0.002697 * math.cos(3 * b) + 0.00148 * math.sin(3 * b))
    eot = 229.18 * (0.000075 + 0.001868 * math.cos(b) - 0.032077 * math.sin(b)
                    - 0.014615 * math.cos(2 * b) - 0.040849 * math.sin(2 * b))
    solar_time = hour + (4 * (lon - 15 * tz) + eot) / 60
    w = math.radians(15 * (solar_time - 12))
    phi = math.radians(lat)
    # Components in a frame of east, north, up from the hour angle and the declination.
    east = -math.cos(decl) * math.sin(w)
    north = math.sin(decl) * math.cos(phi) - math.cos(decl) * math.sin(phi) * math.cos(w)
    up = math.sin(decl) * math.sin(phi) + math.cos(decl) * math.cos(phi) * math.cos(w)
    return east, north, up
