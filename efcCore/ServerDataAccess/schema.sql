-- The server's database (SQLite), created on first use as efc.db in the data root.
-- Dates are text, 'yyyy-MM-dd HH:mm:ss'; flags are 0 or 1.

CREATE TABLE IF NOT EXISTS ServerSettings (
    Name TEXT PRIMARY KEY,
    Value TEXT NOT NULL
);

INSERT OR IGNORE INTO ServerSettings (Name, Value) VALUES
    ('FullTextIndexingEnabled', '1'),
    ('FullTextAlwaysOn', '1'),
    ('FullTextStartHour', '22'),
    ('FullTextEndHour', '6'),
    ('FullTextJobSize', '100'),
    ('FullTextReindexRequired', '0');

CREATE TABLE IF NOT EXISTS Cabinets (
    CabinetID INTEGER PRIMARY KEY,
    Name TEXT NOT NULL
);

-- DocType: 0 root, 1 folder, 2 file. DocPath: the file's path under its cabinet's folder.
CREATE TABLE IF NOT EXISTS Docs (
    DocID INTEGER PRIMARY KEY,
    CabinetID INTEGER NOT NULL,
    ParentID INTEGER NOT NULL DEFAULT 0,
    DocType INTEGER NOT NULL DEFAULT 2,
    DisplayName TEXT NOT NULL,
    DocPath TEXT,
    DateCreated TEXT NOT NULL DEFAULT CURRENT_TIMESTAMP,
    DateModified TEXT NOT NULL DEFAULT CURRENT_TIMESTAMP,
    CreatedByUserID INTEGER NOT NULL DEFAULT 0,
    ModifiedByUserID INTEGER NOT NULL DEFAULT 0,
    ProfileID INTEGER NOT NULL DEFAULT 0,
    HasOcrText INTEGER NOT NULL DEFAULT 0,
    IsDeleted INTEGER NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS DocProfileAttributes (
    DocID INTEGER NOT NULL,
    AttributeID INTEGER NOT NULL,
    Value TEXT,
    PRIMARY KEY (DocID, AttributeID)
);

-- Priority: 1 normal, higher first. FilePath: the stored file's full path, empty for none.
CREATE TABLE IF NOT EXISTS FtsQueue (
    DocID INTEGER PRIMARY KEY,
    FilePath TEXT NOT NULL DEFAULT '',
    Priority INTEGER NOT NULL DEFAULT 1,
    ErrorCount INTEGER NOT NULL DEFAULT 0,
    ErrorMessage TEXT
);
