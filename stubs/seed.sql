-- Sample data for runs and tests (loaded by start-web.sh after 006_WebManagement/schema.sql):
-- two devices on the board stand-ins and one week program each. The slots lie on the reference
-- week 2014-12-01 (Monday) to 2014-12-07 and cover it whole, each one ending a second before the next.
INSERT INTO "Device" ("Name", "IP", "T1Name", "T2Name", "TermType", "ProgramId", "ManualOverload", "Timestamp") VALUES
    ('Obývák', '127.0.0.1:8081', 'Místnost', 'Venku', 'IPSmartboard', 1, 0, '2014-12-01 00:00:00'),
    ('Dílna', '127.0.0.1:8082', 'Místnost', 'Podlaha', 'IPSmartboard', 2, 0, '2014-12-01 00:00:00');

INSERT INTO "DeviceProgram" ("DeviceId", "Name") VALUES
    (1, 'Pracovní týden'),
    (2, 'Útlum přes noc');

INSERT INTO "DeviceProgramData" ("From", "To", "ModeId", "ProgramId")
SELECT day + slot.f, day + slot.t, slot.mode, slot.program
FROM generate_series(timestamp '2014-12-01', timestamp '2014-12-07', interval '1 day') AS day,
     (VALUES (1, interval '00:00:00', interval '05:59:59', 3),
             (1, interval '06:00:00', interval '21:59:59', 2),
             (1, interval '22:00:00', interval '23:59:59', 3),
             (2, interval '00:00:00', interval '06:59:59', 4),
             (2, interval '07:00:00', interval '19:59:59', 2),
             (2, interval '20:00:00', interval '23:59:59', 4)) AS slot(program, f, t, mode)
ORDER BY slot.program, day, slot.f;
