-- blz.ai9: the bank code list (SQLite). FixData/make.sh makes it.
-- BLZ: German bank code (8 digits); HbciUrl/HbciVersion: FinTS address for the HBCI key
-- procedures, PinTanUrl/PinTanVersion: the one for PIN/TAN (the columns of HbciData.ini).
CREATE TABLE BLZ (
    BLZ             TEXT PRIMARY KEY,
    Name            TEXT DEFAULT '',
    Ort             TEXT DEFAULT '',
    BIC             TEXT DEFAULT '',
    HbciUrl         TEXT DEFAULT '',
    HbciVersion     TEXT DEFAULT '',
    PinTanUrl       TEXT DEFAULT '',
    PinTanVersion   TEXT DEFAULT ''
);
INSERT INTO BLZ (BLZ, Name, Ort, BIC) VALUES ('10000000', 'Bundesbank', 'Berlin', 'MARKDEF1100');
INSERT INTO BLZ (BLZ, Name, Ort, BIC) VALUES ('12030000', 'Deutsche Kreditbank Berlin', 'Berlin', 'BYLADEM1001');
INSERT INTO BLZ (BLZ, Name, Ort, BIC) VALUES ('37040044', 'Commerzbank', 'Köln', 'COBADEFFXXX');
INSERT INTO BLZ (BLZ, Name, Ort, BIC) VALUES ('50010517', 'ING-DiBa', 'Frankfurt am Main', 'INGDDEFFXXX');
INSERT INTO BLZ (BLZ, Name, Ort, BIC) VALUES ('70020270', 'UniCredit Bank - HypoVereinsbank', 'München', 'HYVEDEMMXXX');
-- The stand-in bank (stubs/Bank) on this machine: a bank code no real bank has.
INSERT INTO BLZ (BLZ, Name, Ort, BIC, HbciUrl, HbciVersion, PinTanUrl, PinTanVersion)
    VALUES ('99012345', 'Testbank (Stand-in)', 'Lokal', 'STNDDE90XXX', '127.0.0.1', '300', 'http://127.0.0.1:3000/fints', '300');
