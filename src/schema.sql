-- Cloud.Public 自己读写的表 (SQL Server)
-- plat_api: ApiHelper.GetApi 按 api_code 查找启用 (states=1) 的接口
CREATE TABLE plat_api (
    id int IDENTITY(1,1) PRIMARY KEY,
    api_code nvarchar(100) NOT NULL,
    api_dllname nvarchar(200),
    api_classname nvarchar(200),
    api_methodname nvarchar(100),
    no_log int,
    states int
);
-- sys_queuetask: QueueHelper.Insert 写入的任务队列
CREATE TABLE sys_queuetask (
    id int IDENTITY(1,1) PRIMARY KEY,
    jsondata nvarchar(max),
    states int,
    cr_name nvarchar(50),
    cr_date datetime
);
-- type_data_keylist: DbFactory.AddParameterKeyList 的表值参数类型
CREATE TYPE type_data_keylist AS TABLE (
    id nvarchar(100)
);
