-- Database schema of the EM2S platform, for PostgreSQL. Idempotent: it can be applied again to an
-- existing database. The version inserted below must equal Em2sSqlDatabase.PlatformDatabaseVersion.

CREATE TABLE IF NOT EXISTS component_database_version (
    component_name text PRIMARY KEY,
    version integer NOT NULL
);

INSERT INTO component_database_version (component_name, version) VALUES ('Em2s', 1)
ON CONFLICT (component_name) DO NOTHING;
