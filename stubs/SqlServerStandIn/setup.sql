-- SQL Server 替身: PostgreSQL 端的准备。dbo 模式 (替身把它放在 search_path 的首位),
-- 以及 DbFactory.CheckTableLock 读取的 sys.dm_tran_locks、sys.partitions、sys.indexes 和 OBJECT_NAME。
CREATE SCHEMA dbo;
CREATE SCHEMA sys;
CREATE VIEW sys.dm_tran_locks AS
    SELECT pid AS request_session_id, relation::bigint AS resource_associated_entity_id
    FROM pg_locks WHERE locktype = 'relation' AND granted;
CREATE VIEW sys.partitions AS
    SELECT oid::bigint AS hobt_id, oid::bigint AS object_id, 0 AS index_id FROM pg_class WHERE relkind IN ('r', 'p');
CREATE VIEW sys.indexes AS
    SELECT oid::bigint AS object_id, 0 AS index_id FROM pg_class WHERE relkind IN ('r', 'p');
CREATE FUNCTION dbo.object_name(bigint) RETURNS text LANGUAGE sql STABLE AS
    'SELECT relname::text FROM pg_class WHERE oid = $1::oid';
