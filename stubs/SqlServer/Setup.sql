-- Stands for what every SQL Server database brings along: the dbo schema, the sys catalog views the
-- project queries, SQL Server's implicit int-to-bit conversion, string "+", rowversion and a few functions.
-- Runs in every database the stand-in opens whose sys schema does not carry this script's hash; it can run again.
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS sys;
DROP VIEW IF EXISTS sys.database_files, sys.filegroups, sys.objects, sys.tables, sys.schemas, sys.columns, sys.indexes, sys.default_constraints, sys.databases,
  public.sysobjects, sys.is_tables, sys.is_columns CASCADE;
CREATE COLLATION IF NOT EXISTS sys.ci (provider = icu, locale = 'und-u-ks-level2', deterministic = false);

-- SQL Server converts 0/1 to bit wherever a bit is expected.
UPDATE pg_catalog.pg_cast SET castcontext = 'i' WHERE castsource = 'int4'::regtype AND casttarget = 'bool'::regtype;

-- '+' joins strings.
DROP OPERATOR IF EXISTS public.+ (text, text);
CREATE OPERATOR public.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = pg_catalog.textcat);

-- rowversion: a database-wide counter, stored big-endian in 8 bytes, set on every insert and update.
CREATE SEQUENCE IF NOT EXISTS public.rowversion_seq;
DROP FUNCTION IF EXISTS sys.fileproperty(text, text), sys.col_name(int, int), sys.fts_query(text), sys.object_id(text, text), sys.pgname(text), sys.db_id(text), sys.datediff(text, timestamptz, timestamptz) CASCADE;
CREATE OR REPLACE FUNCTION sys.rowversion() RETURNS trigger LANGUAGE plpgsql AS $$
BEGIN
  NEW := jsonb_populate_record(NEW, jsonb_build_object(TG_ARGV[0], '\x' || encode(int8send(nextval('public.rowversion_seq')), 'hex')));
  RETURN NEW;
END $$;

-- The stand-in's own spelling of a SQL Server name: lower case, a hash tail past 63 characters.
CREATE OR REPLACE FUNCTION sys.pgname(n text) RETURNS text LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE WHEN lower(n) IN ('xmin','xmax','cmin','cmax','ctid','tableoid','oid') THEN lower(n) || '_'
              WHEN octet_length(lower(n)) > 63 THEN left(lower(n), 50) || '_' || left(md5(lower(n)), 12)
              ELSE lower(n) END $$;

CREATE VIEW sys.objects AS
  SELECT c.oid::int AS object_id, c.relname::text COLLATE sys.ci AS name,
         CASE c.relkind WHEN 'v' THEN 'V' ELSE 'U' END::text AS type, c.relnamespace::int AS schema_id, 0 AS parent_object_id
  FROM pg_class c JOIN pg_namespace s ON s.oid = c.relnamespace WHERE c.relkind IN ('r', 'p', 'v') AND s.nspname = 'dbo'
  UNION ALL
  SELECT p.oid::int, p.proname::text COLLATE sys.ci, CASE WHEN p.proretset THEN 'TF' ELSE 'FN' END, p.pronamespace::int, 0
  FROM pg_proc p JOIN pg_namespace s ON s.oid = p.pronamespace WHERE s.nspname = 'dbo'
  UNION ALL
  SELECT k.oid::int, k.conname::text COLLATE sys.ci, CASE k.contype WHEN 'p' THEN 'PK' WHEN 'f' THEN 'F' WHEN 'u' THEN 'UQ' ELSE 'C' END, k.connamespace::int, k.conrelid::int
  FROM pg_constraint k JOIN pg_namespace s ON s.oid = k.connamespace WHERE s.nspname = 'dbo';

CREATE OR REPLACE FUNCTION sys.object_id(p_name text, p_kind text DEFAULT NULL) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT o.object_id FROM sys.objects o
  WHERE o.name = sys.pgname(CASE WHEN p_name ~ '^\[.*\]$' AND p_name NOT LIKE '%].[%' THEN substr(p_name, 2, length(p_name) - 2)
                                 WHEN p_name LIKE '%].[%' THEN replace(regexp_replace(p_name, '^.*\]\.\[', ''), ']', '')
                                 ELSE regexp_replace(p_name, '^.*\.', '') END)
    AND (p_kind IS NULL OR o.type = upper(trim(p_kind)))
  ORDER BY o.type = 'U' DESC LIMIT 1 $$;

CREATE VIEW sys.tables AS SELECT object_id, name, schema_id, type FROM sys.objects WHERE type = 'U';
CREATE VIEW sys.schemas AS SELECT oid::int AS schema_id, nspname::text COLLATE sys.ci AS name FROM pg_namespace;
CREATE VIEW sys.columns AS
  SELECT a.attrelid::int AS object_id, a.attname::text COLLATE sys.ci AS name, a.attnum::int AS column_id, NOT a.attnotnull AS is_nullable
  FROM pg_attribute a WHERE a.attnum > 0 AND NOT a.attisdropped;
CREATE VIEW sys.indexes AS
  SELECT i.indrelid::int AS object_id, coalesce(obj_description(i.indexrelid, 'pg_class'), c.relname)::text COLLATE sys.ci AS name,
         i.indexrelid::int AS index_id, i.indisunique AS is_unique, i.indisprimary AS is_primary_key
  FROM pg_index i JOIN pg_class c ON c.oid = i.indexrelid;
CREATE VIEW sys.default_constraints AS
  SELECT NULL::text AS name, 0 AS object_id, 0 AS parent_object_id, 0 AS parent_column_id WHERE false;
CREATE VIEW sys.databases AS SELECT datname::text COLLATE sys.ci AS name, oid::int AS database_id FROM pg_database;
CREATE VIEW public.sysobjects AS SELECT object_id AS id, name, type AS xtype FROM sys.objects;
CREATE VIEW sys.is_tables AS
  SELECT current_database()::text AS table_catalog, table_schema::text COLLATE sys.ci AS table_schema, table_name::text COLLATE sys.ci AS table_name,
         table_type::text AS table_type
  FROM information_schema.tables WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'sys');
CREATE VIEW sys.is_columns AS
  SELECT table_schema::text COLLATE sys.ci AS table_schema, table_name::text COLLATE sys.ci AS table_name,
         column_name::text COLLATE sys.ci AS column_name, ordinal_position::int AS ordinal_position
  FROM information_schema.columns WHERE table_schema NOT IN ('pg_catalog', 'information_schema', 'sys');

CREATE OR REPLACE FUNCTION sys.col_name(t int, c int) RETURNS text LANGUAGE sql STABLE AS $$
  SELECT attname::text FROM pg_attribute WHERE attrelid = t::oid AND attnum = c $$;

CREATE OR REPLACE FUNCTION sys.db_id(p_name text) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT oid::int FROM pg_database WHERE datname = lower(p_name) $$;

-- SUM keeps its argument's type, as in SQL Server.
DROP AGGREGATE IF EXISTS sys.tsum(integer), sys.tsum(bigint), sys.tsum(smallint), sys.tsum(numeric), sys.tsum(double precision), sys.tsum(real);
CREATE AGGREGATE sys.tsum(integer) (sfunc = int4pl, stype = integer);
CREATE AGGREGATE sys.tsum(bigint) (sfunc = int8pl, stype = bigint);
CREATE AGGREGATE sys.tsum(numeric) (sfunc = numeric_add, stype = numeric);
CREATE AGGREGATE sys.tsum(double precision) (sfunc = float8pl, stype = double precision);
CREATE AGGREGATE sys.tsum(real) (sfunc = float4pl, stype = real);

CREATE OR REPLACE FUNCTION sys.datediff(part text, a timestamptz, b timestamptz) RETURNS int LANGUAGE sql IMMUTABLE AS $$
  SELECT CASE part
    WHEN 'year' THEN (date_part('year', b) - date_part('year', a))::int
    WHEN 'month' THEN ((date_part('year', b) - date_part('year', a)) * 12 + date_part('month', b) - date_part('month', a))::int
    WHEN 'day' THEN (b::date - a::date)
    WHEN 'hour' THEN floor(extract(epoch FROM b - a) / 3600)::int
    WHEN 'minute' THEN floor(extract(epoch FROM b - a) / 60)::int
    WHEN 'second' THEN floor(extract(epoch FROM b - a))::int
    ELSE floor(extract(epoch FROM b - a) * 1000)::int END $$;

-- A CONTAINS search condition ("word*", "a b", AND/OR/NEAR) as a tsquery: every word must occur, a trailing * matches a prefix.
CREATE OR REPLACE FUNCTION sys.fts_query(q text) RETURNS tsquery LANGUAGE sql IMMUTABLE AS $$
  SELECT to_tsquery('simple', coalesce(array_to_string(array(
    SELECT regexp_replace(w, '[^[:alnum:]_]', '', 'g') || CASE WHEN w LIKE '%*' THEN ':*' ELSE '' END
    FROM regexp_split_to_table(lower(regexp_replace(coalesce(q, ''), '["()]|\m(and|or|near|not)\M', ' ', 'gi')), '\s+') w
    WHERE regexp_replace(w, '[^[:alnum:]_]', '', 'g') <> ''), ' & '), '')) $$;

-- The database's files as SQL Server lists them: one data file and one log, sizes in 8 KB pages.
CREATE VIEW sys.database_files AS
  SELECT 1 AS file_id, (current_database() || '_Data')::text COLLATE sys.ci AS name, 'ROWS'::text COLLATE sys.ci AS type_desc, 1 AS data_space_id,
         (pg_database_size(current_database()) / 8192)::int AS size
  UNION ALL
  SELECT 2, (current_database() || '_Log')::text COLLATE sys.ci, 'LOG'::text COLLATE sys.ci, 0, 0;
CREATE VIEW sys.filegroups AS SELECT 'PRIMARY'::text COLLATE sys.ci AS name, 1 AS data_space_id;
CREATE OR REPLACE FUNCTION sys.fileproperty(f text, p text) RETURNS int LANGUAGE sql STABLE AS $$
  SELECT CASE WHEN lower(p) = 'spaceused' THEN (SELECT size FROM sys.database_files WHERE name = f) END $$;
