-- Database schema of the EM2S platform, for PostgreSQL. Idempotent: it can be applied again to an
-- existing database. The version inserted below must equal Em2sSqlDatabase.PlatformDatabaseVersion.

CREATE TABLE IF NOT EXISTS component_database_version (
    component_name text PRIMARY KEY,
    version integer NOT NULL
);

INSERT INTO component_database_version (component_name, version) VALUES ('Em2s', 1)
ON CONFLICT (component_name) DO NOTHING;

-- Configuration: versions (at most one open, i.e. without end date), the entities of each version
-- as JSON with their type's assembly-qualified name, and the default simulation.
CREATE TABLE IF NOT EXISTS configuration_version (
    id serial PRIMARY KEY,
    name text NOT NULL,
    description text,
    start_date timestamp with time zone,
    end_date timestamp with time zone,
    last_validation_time timestamp with time zone
);

CREATE UNIQUE INDEX IF NOT EXISTS configuration_version_single_open ON configuration_version ((end_date IS NULL)) WHERE end_date IS NULL;

CREATE TABLE IF NOT EXISTS configuration_entity (
    version_id integer NOT NULL REFERENCES configuration_version (id) ON DELETE CASCADE,
    id uuid NOT NULL,
    type_name text NOT NULL,
    data json NOT NULL,
    PRIMARY KEY (version_id, id)
);

CREATE TABLE IF NOT EXISTS simulation (
    id serial PRIMARY KEY,
    name text NOT NULL,
    version_id integer NOT NULL REFERENCES configuration_version (id),
    is_default boolean NOT NULL
);

CREATE UNIQUE INDEX IF NOT EXISTS simulation_single_default ON simulation (is_default) WHERE is_default;

-- Audit log (Lordetro.Em2s.Application.Audit): one row per entry; parameters is a JSON array of
-- {"Type": the parameter type's full name, "Value": the value}.
CREATE TABLE IF NOT EXISTS audit_log (
    id bigint GENERATED ALWAYS AS IDENTITY PRIMARY KEY,
    log_time timestamp with time zone NOT NULL,
    user_name text NOT NULL,
    category_key text NOT NULL,
    action_key text NOT NULL,
    parameters jsonb NOT NULL
);

CREATE INDEX IF NOT EXISTS audit_log_log_time ON audit_log (log_time);

-- Time series: data samples (one per series and time), the properties saved per series, and
-- forecasts (one sample per series, forecast time and time), each per data container. Values are
-- JSON; times are UTC.
CREATE TABLE IF NOT EXISTS time_series_data_sample (
    data_container text NOT NULL,
    time_series_id uuid NOT NULL,
    sample_time timestamp with time zone NOT NULL,
    value jsonb NOT NULL,
    PRIMARY KEY (data_container, time_series_id, sample_time)
);

CREATE TABLE IF NOT EXISTS time_series_properties (
    data_container text NOT NULL,
    time_series_id uuid NOT NULL,
    properties_type text NOT NULL,
    properties jsonb NOT NULL,
    PRIMARY KEY (data_container, time_series_id)
);

CREATE TABLE IF NOT EXISTS time_series_forecast_data_sample (
    data_container text NOT NULL,
    time_series_id uuid NOT NULL,
    forecast_time timestamp with time zone NOT NULL,
    sample_time timestamp with time zone NOT NULL,
    value jsonb NOT NULL,
    PRIMARY KEY (data_container, time_series_id, forecast_time, sample_time)
);

-- Message area (Lordetro.Em2s.Application.Foundation.MessageArea) and user settings
-- (Lordetro.Em2s.Application.Settings). System notices keep their definition key and parameters
-- (a JSON array of {"Type": assembly-qualified name, "Value": the value}); user notices keep their
-- final text; user settings are one JSON document per user and category. Times are UTC.
CREATE TABLE IF NOT EXISTS message_area_system_notification (
    id uuid PRIMARY KEY,
    definition_key text NOT NULL,
    severity integer NOT NULL,
    end_date timestamp with time zone NOT NULL,
    parameters jsonb NOT NULL,
    hierarchy_node_id uuid NULL,
    attributes jsonb NOT NULL
);

CREATE TABLE IF NOT EXISTS message_area_user_notification (
    id uuid PRIMARY KEY,
    message text NOT NULL,
    severity integer NOT NULL,
    start_date timestamp with time zone NOT NULL,
    end_date timestamp with time zone NOT NULL
);

CREATE TABLE IF NOT EXISTS user_settings (
    user_id text NOT NULL,
    category_id text NOT NULL,
    settings jsonb NOT NULL,
    PRIMARY KEY (user_id, category_id)
);

-- Authorization (Lordetro.Em2s.Application.Foundation.Authorization): the custom profiles (their
-- permissions by name), and per user name the roles and the profiles held on hierarchy nodes (a
-- profile is a catalogue profile's name or a custom profile's id).
CREATE TABLE IF NOT EXISTS user_defined_profile (
    id text PRIMARY KEY,
    display_name text NOT NULL,
    permissions text[] NOT NULL
);

CREATE TABLE IF NOT EXISTS user_role (
    user_name text NOT NULL,
    role text NOT NULL,
    PRIMARY KEY (user_name, role)
);

CREATE TABLE IF NOT EXISTS user_node_profile (
    user_name text NOT NULL,
    node_id uuid NOT NULL,
    profile text NOT NULL,
    PRIMARY KEY (user_name, node_id, profile)
);

-- Entity comments (Lordetro.Em2s.Application.EntityComment): one row per comment on an entity
-- (hierarchy node) id, with the user names of its creator and last author. Times are UTC.
CREATE TABLE IF NOT EXISTS entity_comment (
    id uuid PRIMARY KEY,
    category text NOT NULL,
    title text NOT NULL,
    content text NOT NULL,
    entity_id uuid NOT NULL,
    start_time timestamp with time zone NULL,
    end_time timestamp with time zone NULL,
    created_by text NOT NULL,
    created_date timestamp with time zone NOT NULL,
    last_author text NOT NULL,
    modified_at timestamp with time zone NULL
);

CREATE INDEX IF NOT EXISTS entity_comment_entity_id ON entity_comment (entity_id);
