-- Userdat9.new: the empty user list (SQLite), copied to Userdat9.udb. FixData/make.sh makes it.
-- One row per user profile: its database (Pfad) and options file (INIDatei), relative to the
-- program's folder where they lie below it. Benutzertyp 1 = restricted user; PwdReset 1 = the
-- password may be reset; Aktiv 1 = the profile chosen last.
CREATE TABLE UserDaten (
    UserId      INTEGER PRIMARY KEY,
    Name        TEXT DEFAULT '',
    Pfad        TEXT DEFAULT '',
    INIDatei    TEXT DEFAULT '',
    Aktiv       INTEGER DEFAULT 0,
    Benutzertyp INTEGER DEFAULT 0,
    PwdReset    INTEGER DEFAULT 0
);
