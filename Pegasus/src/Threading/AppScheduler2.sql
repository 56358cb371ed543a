-- Schema of SQLAppScheduler2 (AppScheduler2.cs) for SQL Server: the lock table and its five
-- procedures. A row per scheduled task; MachineName is the machine holding its lock, or NULL.

CREATE TABLE AppSchedulerLocks
(
    TaskName nvarchar(256) NOT NULL PRIMARY KEY,
    MachineName nvarchar(256) NULL
)
GO

CREATE PROCEDURE SchedulerAddTaskLock
    @TaskName nvarchar(256)
AS
    IF NOT EXISTS (SELECT TaskName FROM AppSchedulerLocks WHERE TaskName = @TaskName)
        INSERT INTO AppSchedulerLocks (TaskName, MachineName) VALUES (@TaskName, NULL)
GO

-- Returns 1 when the lock was free and is now held by @MachineName, 0 when it is held.
CREATE PROCEDURE SchedulerAcquireTaskLock
    @TaskName nvarchar(256),
    @MachineName nvarchar(256)
AS
    UPDATE AppSchedulerLocks SET MachineName = @MachineName
        WHERE TaskName = @TaskName AND MachineName IS NULL
    IF @@ROWCOUNT = 1
        RETURN 1
    RETURN 0
GO

CREATE PROCEDURE SchedulerReleaseTaskLock
    @TaskName nvarchar(256),
    @MachineName nvarchar(256)
AS
    UPDATE AppSchedulerLocks SET MachineName = NULL
        WHERE TaskName = @TaskName AND MachineName = @MachineName
GO

CREATE PROCEDURE SchedulerDeleteTaskLock
    @TaskName nvarchar(256),
    @MachineName nvarchar(256)
AS
    DELETE FROM AppSchedulerLocks WHERE TaskName = @TaskName AND MachineName = @MachineName
GO

CREATE PROCEDURE SchedulerReleaseAllLocks
    @MachineName nvarchar(256)
AS
    UPDATE AppSchedulerLocks SET MachineName = NULL WHERE MachineName = @MachineName
GO
