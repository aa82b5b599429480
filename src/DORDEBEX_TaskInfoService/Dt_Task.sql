-- The AGV tasks. TaskType: 1 inbound, 2 outbound. TaskStatus: 0 pending, 1 in execution.
CREATE TABLE IF NOT EXISTS Dt_Task (
    TaskNum INTEGER PRIMARY KEY,
    TaskType INTEGER NOT NULL,
    TaskStatus INTEGER NOT NULL DEFAULT 0,
    SourceAddress TEXT,
    TargetAddress TEXT,
    Materialtype TEXT,
    CreateDate TEXT NOT NULL DEFAULT (datetime('now', 'localtime')),
    Dispatchertime TEXT
);
