-- Tasks: task assignments, reassignment history, state forms, comments, subtasks, feedback,
-- task reports and the admin task views. Uses ZALREVIA_User (10-shell) and
-- the project tables of 30-projects.sql.

-- Master task list; its name and TaskID/TaskCategory/TaskDescription are fixed by given SQL
-- (TimeSheetClass). Created here only when no earlier file made it.
IF OBJECT_ID('dbo.Zalrevia_Task') IS NULL
    CREATE TABLE dbo.Zalrevia_Task (
        TaskID INT NOT NULL PRIMARY KEY,
        TaskCategory NVARCHAR(100) NULL,
        TaskDescription NVARCHAR(500) NULL,
        CategoryCode NVARCHAR(10) NULL,
        DependencyID INT NULL,
        Is_Active BIT NOT NULL DEFAULT 1
    )
GO

IF NOT EXISTS (SELECT 1 FROM dbo.Zalrevia_Task)
BEGIN
    INSERT INTO dbo.Zalrevia_Task (TaskID, TaskCategory, TaskDescription, CategoryCode, Is_Active) VALUES (1001, 'Tax Compliance', 'Prepare federal income tax return', '1', 1);
    INSERT INTO dbo.Zalrevia_Task (TaskID, TaskCategory, TaskDescription, CategoryCode, Is_Active) VALUES (1002, 'Tax Compliance', 'Prepare state income tax returns', '1', 1);
    INSERT INTO dbo.Zalrevia_Task (TaskID, TaskCategory, TaskDescription, CategoryCode, Is_Active) VALUES (1003, 'Tax Compliance', 'Review and sign-off', '1', 1);
    INSERT INTO dbo.Zalrevia_Task (TaskID, TaskCategory, TaskDescription, CategoryCode, Is_Active) VALUES (2001, 'Advisory Services', 'Tax planning meeting', '2', 1);
    INSERT INTO dbo.Zalrevia_Task (TaskID, TaskCategory, TaskDescription, CategoryCode, Is_Active) VALUES (2002, 'Advisory Services', 'Advisory memo', '2', 1);
    INSERT INTO dbo.Zalrevia_Task (TaskID, TaskCategory, TaskDescription, CategoryCode, Is_Active) VALUES (3001, 'Bookkeeping', 'Monthly bank reconciliation', '3', 1);
    INSERT INTO dbo.Zalrevia_Task (TaskID, TaskCategory, TaskDescription, CategoryCode, Is_Active) VALUES (3002, 'Bookkeeping', 'Payroll filings', '3', 1);
    INSERT INTO dbo.Zalrevia_Task (TaskID, TaskCategory, TaskDescription, CategoryCode, Is_Active) VALUES (4001, 'Administrative Tasks (NonChg)', 'Engagement letter', '4', 1);
    INSERT INTO dbo.Zalrevia_Task (TaskID, TaskCategory, TaskDescription, CategoryCode, Is_Active) VALUES (4002, 'Administrative Tasks (NonChg)', 'Client onboarding', '4', 1);
END
GO

-- Internal (work) and external (client-facing) task statuses.
CREATE TABLE dbo.Zalrevia_TaskStatus (
    Id INT NOT NULL PRIMARY KEY,
    Name NVARCHAR(50) NOT NULL
)
GO
INSERT INTO dbo.Zalrevia_TaskStatus (Id, Name) VALUES (1, 'Open');
INSERT INTO dbo.Zalrevia_TaskStatus (Id, Name) VALUES (2, 'In Progress');
INSERT INTO dbo.Zalrevia_TaskStatus (Id, Name) VALUES (3, 'Pending');
INSERT INTO dbo.Zalrevia_TaskStatus (Id, Name) VALUES (4, 'On Hold');
INSERT INTO dbo.Zalrevia_TaskStatus (Id, Name) VALUES (5, 'Completed');
GO

CREATE TABLE dbo.Zalrevia_ExternalStatus (
    Id INT NOT NULL PRIMARY KEY,
    Name NVARCHAR(50) NOT NULL
)
GO
INSERT INTO dbo.Zalrevia_ExternalStatus (Id, Name) VALUES (1, 'Not Started');
INSERT INTO dbo.Zalrevia_ExternalStatus (Id, Name) VALUES (2, 'Waiting on Client');
INSERT INTO dbo.Zalrevia_ExternalStatus (Id, Name) VALUES (3, 'Information Received');
INSERT INTO dbo.Zalrevia_ExternalStatus (Id, Name) VALUES (4, 'Filed');
INSERT INTO dbo.Zalrevia_ExternalStatus (Id, Name) VALUES (5, 'Completed');
GO

-- One row per task given to a user on a project service. A recurring row (IsRecurring = 1)
-- holds the recurrence; its occurrences are rows with ParentAssignmentID set.
CREATE TABLE dbo.Zalrevia_TaskAssignment (
    ID BIGINT IDENTITY(1,1) PRIMARY KEY,
    ProjectID INT NOT NULL,
    ServiceId INT NULL,
    TaskID BIGINT NULL,
    TaskDescription NVARCHAR(500) NULL,
    TaskCategory NVARCHAR(100) NULL,
    UserID BIGINT NULL,
    PreviousUserID BIGINT NULL,
    TierLevel NVARCHAR(20) NULL,
    Deadline DATETIME NULL,
    AssignedDate DATETIME NULL,
    CreatedBy NVARCHAR(200) NULL,
    CreatedBy_Id BIGINT NULL,
    ClientID BIGINT NULL,
    EntityID BIGINT NULL,
    LocationID BIGINT NULL,
    ExternalStatusID INT NOT NULL DEFAULT 1,
    ExternalStatus NVARCHAR(50) NOT NULL DEFAULT 'Not Started',
    ExternalStatusNote NVARCHAR(MAX) NULL,
    InternalStatusID INT NOT NULL DEFAULT 1,
    InternalStatus NVARCHAR(50) NOT NULL DEFAULT 'Open',
    InternalStatusNote NVARCHAR(MAX) NULL,
    IsRecurring BIT NOT NULL DEFAULT 0,
    RecurrenceType NVARCHAR(50) NULL,
    DayOfPeriod INT NULL,
    StartDate DATETIME NULL,
    EndDate DATETIME NULL,
    ParentAssignmentID BIGINT NULL,
    CreatedDate DATETIME NOT NULL DEFAULT GETDATE(),
    UpdatedDate DATETIME NULL
)
GO

CREATE TABLE dbo.Zalrevia_TaskReassignHistory (
    ID BIGINT IDENTITY(1,1) PRIMARY KEY,
    TaskAssignmentID BIGINT NOT NULL,
    FromUserID BIGINT NULL,
    ToUserID BIGINT NULL,
    ChangeById BIGINT NULL,
    ChangeByUserName NVARCHAR(200) NULL,
    ChangeDate DATETIME NOT NULL DEFAULT GETDATE()
)
GO

CREATE TABLE dbo.Zalrevia_TaskStateForm (
    ID BIGINT IDENTITY(1,1) PRIMARY KEY,
    TaskID BIGINT NOT NULL,
    State NVARCHAR(100) NULL,
    FormType_Name NVARCHAR(300) NULL,
    FormName NVARCHAR(200) NULL,
    FormType NVARCHAR(100) NULL,
    Status NVARCHAR(50) NULL
)
GO

CREATE TABLE dbo.Zalrevia_TaskComment (
    CommentID BIGINT IDENTITY(1,1) PRIMARY KEY,
    TaskID BIGINT NOT NULL,
    CreatedByUserId BIGINT NOT NULL,
    CreatedByName NVARCHAR(200) NULL,
    TaskComment NVARCHAR(MAX) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT GETDATE(),
    UpdatedDate DATETIME NULL
)
GO

CREATE TABLE dbo.Zalrevia_SubTask (
    SubTaskID BIGINT IDENTITY(1,1) PRIMARY KEY,
    TaskID BIGINT NOT NULL,
    SubTaskDescription NVARCHAR(1000) NULL,
    InternalStatusID INT NOT NULL DEFAULT 1,
    InternalStatus NVARCHAR(50) NOT NULL DEFAULT 'Open',
    InternalStatusNote NVARCHAR(MAX) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT GETDATE(),
    UpdatedDate DATETIME NULL
)
GO

CREATE TABLE dbo.Zalrevia_SubTaskComment (
    ID BIGINT IDENTITY(1,1) PRIMARY KEY,
    SubTaskID BIGINT NOT NULL,
    CommentedBy BIGINT NOT NULL,
    CommentedByName NVARCHAR(200) NULL,
    TaskNote NVARCHAR(MAX) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT GETDATE()
)
GO

CREATE TABLE dbo.Zalrevia_TaskFeedback (
    ID BIGINT IDENTITY(1,1) PRIMARY KEY,
    TaskID BIGINT NOT NULL,
    Q1_Rating INT NOT NULL,
    Q2_Rating INT NOT NULL,
    Q3_Rating INT NOT NULL,
    Note NVARCHAR(MAX) NULL,
    CreatedBy BIGINT NULL,
    CreatedDate DATETIME NOT NULL DEFAULT GETDATE()
)
GO

CREATE TABLE dbo.Zalrevia_ProjectFeedbackQuestion (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Category NVARCHAR(100) NOT NULL,
    Question NVARCHAR(500) NOT NULL,
    SortOrder INT NOT NULL DEFAULT 0
)
GO
INSERT INTO dbo.Zalrevia_ProjectFeedbackQuestion (Category, Question, SortOrder) VALUES ('Quality of Work', 'Accuracy and completeness of the work delivered', 1);
INSERT INTO dbo.Zalrevia_ProjectFeedbackQuestion (Category, Question, SortOrder) VALUES ('Quality of Work', 'Adherence to firm procedures and checklists', 2);
INSERT INTO dbo.Zalrevia_ProjectFeedbackQuestion (Category, Question, SortOrder) VALUES ('Timeliness', 'Met the internal deadlines', 3);
INSERT INTO dbo.Zalrevia_ProjectFeedbackQuestion (Category, Question, SortOrder) VALUES ('Communication', 'Kept the lead informed of progress and issues', 4);
GO

CREATE TABLE dbo.Zalrevia_ProjectFeedback (
    ID BIGINT IDENTITY(1,1) PRIMARY KEY,
    ProjectId BIGINT NOT NULL,
    Service NVARCHAR(300) NULL,
    Question NVARCHAR(500) NULL,
    Rating NVARCHAR(20) NULL,
    RatingText NVARCHAR(100) NULL,
    UserID BIGINT NULL,
    UserName NVARCHAR(200) NULL,
    Category NVARCHAR(100) NULL,
    CreatedBy BIGINT NULL,
    CreatedDate DATETIME NOT NULL DEFAULT GETDATE()
)
GO

-- ---------------------------------------------------------------- task assignments (TierClass)

-- Creates the occurrences of a recurring assignment from its StartDate to its EndDate (a year
-- when open-ended), one per period, due on DayOfPeriod of the period's first month.
CREATE PROCEDURE dbo.GenerateTaskOccurrences
    @ParentID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @type NVARCHAR(50), @day INT, @start DATETIME, @end DATETIME, @step INT, @i INT, @p DATETIME, @due DATETIME;
    SELECT @type = RecurrenceType, @day = DayOfPeriod, @start = ISNULL(StartDate, ISNULL(Deadline, GETDATE())), @end = EndDate
    FROM dbo.Zalrevia_TaskAssignment WHERE ID = @ParentID;
    IF @end IS NULL SET @end = DATEADD(YEAR, 1, @start);
    IF ISNULL(@day, 0) <= 0 SET @day = DATEPART(DAY, @start);
    SET @step = CASE @type WHEN 'Monthly' THEN 1 WHEN 'Quarterly' THEN 3 WHEN 'Half-Yearly' THEN 6 ELSE 12 END;
    SET @i = 0;
    WHILE @i < 120 AND DATEADD(MONTH, @step * @i, @start) <= @end
    BEGIN
        SET @p = DATEADD(MONTH, @step * @i, @start);
        SET @due = DATEADD(DAY, @day - DATEPART(DAY, @p), @p);
        IF @due >= @start AND @due <= @end
           AND NOT EXISTS (SELECT 1 FROM dbo.Zalrevia_TaskAssignment WHERE ParentAssignmentID = @ParentID AND Deadline = @due)
            INSERT INTO dbo.Zalrevia_TaskAssignment (ProjectID, ServiceId, TaskID, TaskDescription, TaskCategory, UserID, TierLevel,
                Deadline, AssignedDate, CreatedBy, CreatedBy_Id, ClientID, EntityID, LocationID, ParentAssignmentID)
            SELECT ProjectID, ServiceId, TaskID, TaskDescription, TaskCategory, UserID, TierLevel,
                @due, GETDATE(), CreatedBy, CreatedBy_Id, ClientID, EntityID, LocationID, ID
            FROM dbo.Zalrevia_TaskAssignment WHERE ID = @ParentID;
        SET @i = @i + 1;
    END
END
GO

CREATE PROCEDURE dbo.InsertTaskAssignment
    @ProjectID INT,
    @UserID INT,
    @TaskID INT,
    @TaskDescription NVARCHAR(500) = NULL,
    @TaskCategory NVARCHAR(100) = NULL,
    @Deadline DATETIME = NULL,
    @CreatedBy NVARCHAR(200) = NULL,
    @CreatedBy_Id INT = NULL,
    @IsRecurring BIT = 0,
    @RecurrenceType NVARCHAR(50) = NULL,
    @DayOfPeriod INT = NULL,
    @StartDate DATETIME = NULL,
    @EndDate DATETIME = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @NewID BIGINT;
    INSERT INTO dbo.Zalrevia_TaskAssignment (ProjectID, ServiceId, TaskID, TaskDescription, TaskCategory, UserID, Deadline,
        AssignedDate, CreatedBy, CreatedBy_Id, ClientID, EntityID, LocationID, IsRecurring, RecurrenceType, DayOfPeriod, StartDate, EndDate)
    SELECT @ProjectID,
           (SELECT TOP 1 ps.Id FROM dbo.Zalrevia_ProjectService ps WHERE ps.ProjectID = @ProjectID AND ps.TaskCategory = @TaskCategory),
           @TaskID, ISNULL(@TaskDescription, (SELECT TOP 1 t.TaskDescription FROM dbo.Zalrevia_Task t WHERE t.TaskID = @TaskID)),
           @TaskCategory, @UserID, @Deadline, GETDATE(), @CreatedBy, @CreatedBy_Id,
           pm.ClientID, pm.EntityID, pm.LocationID, ISNULL(@IsRecurring, 0), @RecurrenceType, @DayOfPeriod, @StartDate, @EndDate
    FROM dbo.Zalrevia_ProjectMaster pm WHERE pm.Project_id = @ProjectID;
    SET @NewID = SCOPE_IDENTITY();
    IF ISNULL(@IsRecurring, 0) = 1 AND @NewID IS NOT NULL
        EXEC dbo.GenerateTaskOccurrences @ParentID = @NewID;
END
GO

CREATE PROCEDURE dbo.UpdateTaskRecurring
    @TaskAssignmentID BIGINT,
    @RecurrenceType NVARCHAR(50),
    @DayOfPeriod INT,
    @StartDate DATETIME = NULL,
    @EndDate DATETIME = NULL,
    @CreatedBy BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.Zalrevia_TaskAssignment
    SET IsRecurring = 1, RecurrenceType = @RecurrenceType, DayOfPeriod = @DayOfPeriod,
        StartDate = @StartDate, EndDate = @EndDate, UpdatedDate = GETDATE()
    WHERE ID = @TaskAssignmentID;
    -- Occurrences not yet started are replaced by those of the new recurrence.
    DELETE FROM dbo.Zalrevia_TaskAssignment
    WHERE ParentAssignmentID = @TaskAssignmentID AND Deadline > GETDATE() AND InternalStatus = 'Open';
    EXEC dbo.GenerateTaskOccurrences @ParentID = @TaskAssignmentID;
END
GO

-- 0: recurrence removed with its occurrences; 2: some occurrences had started, those are kept
-- and the recurrence is stopped.
CREATE PROCEDURE dbo.DeleteTaskRecurring
    @TaskAssignmentID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @started INT;
    SELECT @started = COUNT(*) FROM dbo.Zalrevia_TaskAssignment
    WHERE ParentAssignmentID = @TaskAssignmentID AND (Deadline <= GETDATE() OR InternalStatus <> 'Open');
    DELETE FROM dbo.Zalrevia_TaskAssignment
    WHERE ParentAssignmentID = @TaskAssignmentID AND Deadline > GETDATE() AND InternalStatus = 'Open';
    UPDATE dbo.Zalrevia_TaskAssignment
    SET IsRecurring = 0, EndDate = CASE WHEN @started > 0 THEN GETDATE() ELSE NULL END,
        RecurrenceType = CASE WHEN @started > 0 THEN RecurrenceType ELSE NULL END,
        DayOfPeriod = CASE WHEN @started > 0 THEN DayOfPeriod ELSE NULL END,
        StartDate = CASE WHEN @started > 0 THEN StartDate ELSE NULL END,
        UpdatedDate = GETDATE()
    WHERE ID = @TaskAssignmentID;
    SELECT CASE WHEN @started > 0 THEN 2 ELSE 0 END AS Result;
END
GO

CREATE PROCEDURE dbo.GetTaskAssignmentsByProjectAndTaskId
    @ProjectId INT,
    @TaskCategory NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ta.ID, ta.UserID AS USERID, u.user_name AS UserName, ta.TaskID, ta.TaskDescription, ta.TaskCategory,
           ta.TierLevel, ta.Deadline, ta.InternalStatus, ta.ExternalStatus,
           ta.IsRecurring, ta.RecurrenceType, ta.DayOfPeriod, ta.StartDate, ta.EndDate,
           (SELECT COUNT(*) FROM dbo.Zalrevia_TaskAssignment c WHERE c.ParentAssignmentID = ta.ID) AS OccurrenceCount
    FROM dbo.Zalrevia_TaskAssignment ta
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = ta.UserID
    WHERE ta.ProjectID = @ProjectId AND ta.TaskCategory = @TaskCategory AND ta.ParentAssignmentID IS NULL
    ORDER BY ta.ID;
END
GO

-- 0: deleted; 1: refused, occurrences of its recurrence have started.
CREATE PROCEDURE dbo.DeleteTaskAssignment
    @TaskID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.Zalrevia_TaskAssignment
               WHERE ParentAssignmentID = @TaskID AND (Deadline <= GETDATE() OR InternalStatus <> 'Open'))
    BEGIN
        SELECT 1 AS Result;
        RETURN;
    END
    DELETE FROM dbo.Zalrevia_TaskAssignment WHERE ParentAssignmentID = @TaskID;
    DELETE FROM dbo.Zalrevia_TaskStateForm WHERE TaskID = @TaskID;
    DELETE FROM dbo.Zalrevia_TaskAssignment WHERE ID = @TaskID;
    SELECT 0 AS Result;
END
GO

CREATE PROCEDURE dbo.UpdateTaskAssignment
    @ID BIGINT,
    @UserId BIGINT,
    @Deadline DATETIME
AS
BEGIN
    UPDATE dbo.Zalrevia_TaskAssignment
    SET PreviousUserID = CASE WHEN UserID <> @UserId THEN UserID ELSE PreviousUserID END,
        UserID = @UserId, Deadline = @Deadline, UpdatedDate = GETDATE()
    WHERE ID = @ID;
END
GO

CREATE PROCEDURE dbo.GetTaskDescription
    @TaskCategory NVARCHAR(100),
    @Projectid INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TaskDescription, TaskID AS TaskId
    FROM dbo.Zalrevia_Task
    WHERE TaskCategory = @TaskCategory AND ISNULL(Is_Active, 1) = 1
    ORDER BY TaskID;
END
GO

CREATE PROCEDURE dbo.InsertOrUpdateTaskAssignment
    @ID BIGINT = NULL,
    @TaskID BIGINT,
    @UserId BIGINT,
    @TierLevel NVARCHAR(20) = NULL,
    @Deadline DATETIME = NULL,
    @ProjectId INT,
    @CreatedBy NVARCHAR(200) = NULL,
    @AssignedDate DATETIME = NULL,
    @EntityID INT = NULL,
    @ClientID INT = NULL,
    @LocationID INT = NULL,
    @ServiceId INT = NULL,
    @InsertedID BIGINT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    IF @ID IS NOT NULL AND EXISTS (SELECT 1 FROM dbo.Zalrevia_TaskAssignment WHERE ID = @ID)
    BEGIN
        UPDATE dbo.Zalrevia_TaskAssignment
        SET TaskID = @TaskID, UserID = @UserId, TierLevel = @TierLevel, Deadline = @Deadline, UpdatedDate = GETDATE()
        WHERE ID = @ID;
        SET @InsertedID = @ID;
        RETURN;
    END
    INSERT INTO dbo.Zalrevia_TaskAssignment (ProjectID, ServiceId, TaskID, TaskDescription, TaskCategory, UserID, TierLevel,
        Deadline, AssignedDate, CreatedBy, ClientID, EntityID, LocationID)
    SELECT @ProjectId, @ServiceId, @TaskID, t.TaskDescription,
           ISNULL((SELECT TOP 1 ps.TaskCategory FROM dbo.Zalrevia_ProjectService ps WHERE ps.Id = @ServiceId), t.TaskCategory),
           @UserId, @TierLevel, @Deadline, ISNULL(@AssignedDate, GETDATE()), @CreatedBy, @ClientID, @EntityID, @LocationID
    FROM dbo.Zalrevia_Task t WHERE t.TaskID = @TaskID;
    SET @InsertedID = SCOPE_IDENTITY();
END
GO

CREATE PROCEDURE dbo.InsertTaskStateForm
    @TaskID BIGINT,
    @State NVARCHAR(100) = NULL,
    @FormType_Name NVARCHAR(300) = NULL,
    @FormName NVARCHAR(200) = NULL,
    @FormType NVARCHAR(100) = NULL,
    @Status NVARCHAR(50) = NULL
AS
BEGIN
    INSERT INTO dbo.Zalrevia_TaskStateForm (TaskID, State, FormType_Name, FormName, FormType, Status)
    VALUES (@TaskID, @State, @FormType_Name, @FormName, @FormType, @Status);
END
GO

-- ---------------------------------------------------------------- reassignment (ProjectClass)

CREATE PROCEDURE dbo.sp_BulkUpdateTaskAssignee
    @taskIds NVARCHAR(MAX),
    @NewUserId BIGINT = NULL,
    @NewUserName NVARCHAR(200) = NULL,
    @NewDeadline DATETIME = NULL,
    @ChangeById BIGINT = NULL,
    @ChangeByUserName NVARCHAR(200) = NULL
AS
BEGIN
    CREATE TABLE #ids (ID BIGINT);
    INSERT INTO #ids (ID)
    SELECT DISTINCT CAST(LTRIM(RTRIM(value)) AS BIGINT) FROM STRING_SPLIT(@taskIds, ',') WHERE LTRIM(RTRIM(value)) <> '';

    IF @NewUserId IS NOT NULL AND @NewUserId > 0
    BEGIN
        INSERT INTO dbo.Zalrevia_TaskReassignHistory (TaskAssignmentID, FromUserID, ToUserID, ChangeById, ChangeByUserName)
        SELECT ta.ID, ta.UserID, @NewUserId, @ChangeById, @ChangeByUserName
        FROM dbo.Zalrevia_TaskAssignment ta INNER JOIN #ids i ON i.ID = ta.ID
        WHERE ISNULL(ta.UserID, 0) <> @NewUserId;

        UPDATE ta SET PreviousUserID = ta.UserID, UserID = @NewUserId, UpdatedDate = GETDATE()
        FROM dbo.Zalrevia_TaskAssignment ta INNER JOIN #ids i ON i.ID = ta.ID
        WHERE ISNULL(ta.UserID, 0) <> @NewUserId;
    END

    IF @NewDeadline IS NOT NULL
        UPDATE ta SET Deadline = @NewDeadline, UpdatedDate = GETDATE()
        FROM dbo.Zalrevia_TaskAssignment ta INNER JOIN #ids i ON i.ID = ta.ID;

    DROP TABLE #ids;
END
GO

CREATE PROCEDURE dbo.RevertTaskUser
    @TaskIds NVARCHAR(MAX)
AS
BEGIN
    CREATE TABLE #ids (ID BIGINT);
    INSERT INTO #ids (ID)
    SELECT DISTINCT CAST(LTRIM(RTRIM(value)) AS BIGINT) FROM STRING_SPLIT(@TaskIds, ',') WHERE LTRIM(RTRIM(value)) <> '';

    INSERT INTO dbo.Zalrevia_TaskReassignHistory (TaskAssignmentID, FromUserID, ToUserID, ChangeByUserName)
    SELECT ta.ID, ta.UserID, ta.PreviousUserID, 'Revert'
    FROM dbo.Zalrevia_TaskAssignment ta INNER JOIN #ids i ON i.ID = ta.ID
    WHERE ta.PreviousUserID IS NOT NULL;

    UPDATE ta SET UserID = ta.PreviousUserID, PreviousUserID = ta.UserID, UpdatedDate = GETDATE()
    FROM dbo.Zalrevia_TaskAssignment ta INNER JOIN #ids i ON i.ID = ta.ID
    WHERE ta.PreviousUserID IS NOT NULL;

    DROP TABLE #ids;
END
GO

-- Called before RevertTaskUser: FromUserID is the user each task goes back to.
CREATE PROCEDURE dbo.GetRevertTaskEmailData
    @TaskIds NVARCHAR(MAX)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ta.ID, CAST(ta.PreviousUserID AS INT) AS FromUserID, pm.Client, pm.Entity, ta.TaskCategory AS Service,
           ta.TaskDescription, ta.Deadline
    FROM dbo.Zalrevia_TaskAssignment ta
    INNER JOIN dbo.Zalrevia_ProjectMaster pm ON pm.Project_id = ta.ProjectID
    WHERE ta.ID IN (SELECT CAST(LTRIM(RTRIM(value)) AS BIGINT) FROM STRING_SPLIT(@TaskIds, ',') WHERE LTRIM(RTRIM(value)) <> '');
END
GO

-- ---------------------------------------------------------------- task lists (TaskClass)

CREATE PROCEDURE dbo.GetTaskByTaskID
    @TaskID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ta.ID, ta.TaskID AS MasterTaskID, ta.ProjectID, ta.ServiceId, ta.TaskDescription,
           ta.ExternalStatusNote, ta.InternalStatusNote, pm.Client, ISNULL(pm.Entity, '') AS Entity,
           u.user_name AS AssignUser, ta.UserID AS AssignUserID, ISNULL(ta.Deadline, GETDATE()) AS deadline,
           ta.ExternalStatusID, ta.ExternalStatus, ta.InternalStatusID, ta.InternalStatus,
           ta.TaskCategory AS Service, pm.ProjectName AS projectname, pm.ProjectOwner, pm.ProjectLead, pm.ProjectCoLead,
           pm.ProjectLeadID, pm.ProjectCoLeadID, pm.Location,
           CONVERT(NVARCHAR(10), pm.ExternalDeadline, 101) AS ExternalDeadline,
           CONVERT(NVARCHAR(10), pm.InternalDeadline, 101) AS InternalDeadline,
           ISNULL(pm.ClientID, 0) AS clientid, ta.TierLevel
    FROM dbo.Zalrevia_TaskAssignment ta
    INNER JOIN dbo.Zalrevia_ProjectMaster pm ON pm.Project_id = ta.ProjectID
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = ta.UserID
    WHERE ta.ID = @TaskID;
END
GO

CREATE PROCEDURE dbo.GetTaskByUserID
    @UserID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ta.ID, ta.ProjectID, ta.ServiceId, pm.ProjectName, pm.Client, ISNULL(pm.Entity, '') AS Entity,
           ta.TaskCategory, ta.TaskCategory AS Service, ta.TaskDescription, ta.TierLevel,
           u.user_name AS AssignUser, ta.UserID AS AssignUserID, ta.Deadline,
           ta.InternalStatus, ta.InternalStatus AS Status, ta.ExternalStatus, pm.ProjectLead, pm.ProjectCoLead
    FROM dbo.Zalrevia_TaskAssignment ta
    INNER JOIN dbo.Zalrevia_ProjectMaster pm ON pm.Project_id = ta.ProjectID
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = ta.UserID
    WHERE ta.UserID = @UserID AND ta.IsRecurring = 0
    ORDER BY ta.Deadline, ta.ID;
END
GO

CREATE PROCEDURE dbo.GetTaskByLeadCoLeadID
    @ProjectLeadID BIGINT,
    @ProjectCoLeadID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ta.ID, ta.ProjectID, ta.ServiceId, pm.ProjectName, pm.Client, ISNULL(pm.Entity, '') AS Entity,
           ta.TaskCategory, ta.TaskCategory AS Service, ta.TaskDescription, ta.TierLevel,
           u.user_name AS AssignUser, ta.UserID AS AssignUserID, ta.Deadline,
           ta.InternalStatus, ta.InternalStatus AS Status, ta.ExternalStatus, pm.ProjectLead, pm.ProjectCoLead,
           ta.PreviousUserID
    FROM dbo.Zalrevia_TaskAssignment ta
    INNER JOIN dbo.Zalrevia_ProjectMaster pm ON pm.Project_id = ta.ProjectID
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = ta.UserID
    WHERE (pm.ProjectLeadID = @ProjectLeadID OR pm.ProjectCoLeadID = @ProjectCoLeadID) AND ta.IsRecurring = 0
    ORDER BY ta.Deadline, ta.ID;
END
GO

CREATE PROCEDURE dbo.GetTaskDeadlinedeatils
    @Id INT,
    @ProjectId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COALESCE(ps.DeadlineDate, pm.DueDate, pm.CreatedDate) AS deadline, pm.Client, ISNULL(pm.Entity, '') AS Entity,
           ps.TaskCategory AS Service, pm.ProjectName, ps.Status, pm.ProjectLeadID, pm.ProjectCoLeadID
    FROM dbo.Zalrevia_ProjectService ps
    INNER JOIN dbo.Zalrevia_ProjectMaster pm ON pm.Project_id = ps.ProjectID
    WHERE ps.Id = @Id AND ps.ProjectID = @ProjectId;
END
GO

CREATE PROCEDURE dbo.UpdateTaskAction
    @TaskID BIGINT,
    @ExternalStatusID BIGINT,
    @InternalStatusID BIGINT,
    @InternalStatus NVARCHAR(50) = NULL,
    @ExternalStatus NVARCHAR(50) = NULL,
    @ExternalStatusNote NVARCHAR(MAX) = NULL,
    @InternalStatusNote NVARCHAR(MAX) = NULL
AS
BEGIN
    UPDATE dbo.Zalrevia_TaskAssignment
    SET ExternalStatusID = @ExternalStatusID, InternalStatusID = @InternalStatusID,
        InternalStatus = ISNULL(@InternalStatus, InternalStatus), ExternalStatus = ISNULL(@ExternalStatus, ExternalStatus),
        ExternalStatusNote = @ExternalStatusNote, InternalStatusNote = @InternalStatusNote, UpdatedDate = GETDATE()
    WHERE ID = @TaskID;
END
GO

-- ---------------------------------------------------------------- comments and subtasks

CREATE PROCEDURE dbo.GetTaskComments
    @TaskID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CommentID, TaskID, CreatedByUserId, CreatedByName, TaskComment, CreatedDate, UpdatedDate
    FROM dbo.Zalrevia_TaskComment WHERE TaskID = @TaskID ORDER BY CreatedDate DESC, CommentID DESC;
END
GO

CREATE PROCEDURE dbo.SaveTaskComment
    @TaskID BIGINT,
    @CreatedByUserId BIGINT,
    @CreatedByName NVARCHAR(200) = NULL,
    @TaskComment NVARCHAR(MAX)
AS
BEGIN
    INSERT INTO dbo.Zalrevia_TaskComment (TaskID, CreatedByUserId, CreatedByName, TaskComment)
    VALUES (@TaskID, @CreatedByUserId, @CreatedByName, @TaskComment);
END
GO

-- Only the author's own comment; returns the number of rows changed.
CREATE PROCEDURE dbo.UpdateTaskComment
    @CommentID BIGINT,
    @TaskComment NVARCHAR(MAX),
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @n INT;
    UPDATE dbo.Zalrevia_TaskComment SET TaskComment = @TaskComment, UpdatedDate = GETDATE()
    WHERE CommentID = @CommentID AND CreatedByUserId = @UserId;
    SET @n = @@ROWCOUNT;
    SELECT @n AS RowsAffected;
END
GO

CREATE PROCEDURE dbo.DeleteTaskComment
    @CommentID BIGINT,
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @n INT;
    DELETE FROM dbo.Zalrevia_TaskComment WHERE CommentID = @CommentID AND CreatedByUserId = @UserId;
    SET @n = @@ROWCOUNT;
    SELECT @n AS RowsAffected;
END
GO

CREATE PROCEDURE dbo.UpsertSubTask
    @SubTaskID BIGINT = NULL,
    @TaskID BIGINT,
    @SubTaskDescription NVARCHAR(1000) = NULL,
    @CreatedDate DATETIME = NULL,
    @Action NVARCHAR(10)
AS
BEGIN
    IF @Action = 'INSERT'
        INSERT INTO dbo.Zalrevia_SubTask (TaskID, SubTaskDescription, CreatedDate)
        VALUES (@TaskID, @SubTaskDescription, ISNULL(@CreatedDate, GETDATE()));
    ELSE
        UPDATE dbo.Zalrevia_SubTask SET SubTaskDescription = @SubTaskDescription, UpdatedDate = GETDATE()
        WHERE SubTaskID = @SubTaskID AND TaskID = @TaskID;
END
GO

CREATE PROCEDURE dbo.GetSubTasksByTaskID
    @TaskID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT SubTaskID, TaskID, SubTaskDescription, InternalStatusID, InternalStatus, InternalStatusNote, CreatedDate
    FROM dbo.Zalrevia_SubTask WHERE TaskID = @TaskID ORDER BY SubTaskID;
END
GO

CREATE PROCEDURE dbo.GetSubTasksBySubTaskID
    @SubTaskID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT SubTaskID, TaskID, SubTaskDescription, InternalStatusID, InternalStatus, InternalStatusNote, CreatedDate
    FROM dbo.Zalrevia_SubTask WHERE SubTaskID = @SubTaskID;
END
GO

CREATE PROCEDURE dbo.DeleteSubTask
    @SubTaskID BIGINT
AS
BEGIN
    DELETE FROM dbo.Zalrevia_SubTaskComment WHERE SubTaskID = @SubTaskID;
    DELETE FROM dbo.Zalrevia_SubTask WHERE SubTaskID = @SubTaskID;
END
GO

CREATE PROCEDURE dbo.UpdateSubTaskAction
    @SubTaskID BIGINT,
    @InternalStatusID BIGINT,
    @InternalStatus NVARCHAR(50) = NULL,
    @InternalStatusNote NVARCHAR(MAX) = NULL
AS
BEGIN
    UPDATE dbo.Zalrevia_SubTask
    SET InternalStatusID = @InternalStatusID, InternalStatus = ISNULL(@InternalStatus, InternalStatus),
        InternalStatusNote = @InternalStatusNote, UpdatedDate = GETDATE()
    WHERE SubTaskID = @SubTaskID;
END
GO

CREATE PROCEDURE dbo.GetSubTaskComments
    @SubTaskID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ID, SubTaskID, CommentedBy AS CreatedByUserId, CommentedByName AS CreatedByName, TaskNote AS TaskComment, CreatedDate
    FROM dbo.Zalrevia_SubTaskComment WHERE SubTaskID = @SubTaskID ORDER BY CreatedDate DESC, ID DESC;
END
GO

CREATE PROCEDURE dbo.SaveSubTaskComment
    @SubTaskID BIGINT,
    @CommentedBy BIGINT,
    @CommentedByName NVARCHAR(200) = NULL,
    @TaskNote NVARCHAR(MAX)
AS
BEGIN
    INSERT INTO dbo.Zalrevia_SubTaskComment (SubTaskID, CommentedBy, CommentedByName, TaskNote)
    VALUES (@SubTaskID, @CommentedBy, @CommentedByName, @TaskNote);
END
GO

-- ---------------------------------------------------------------- task report and dashboards

CREATE PROCEDURE dbo.GetInProgressTaskDeadlines
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ta.ID AS Id, ta.ID AS TaskID, pm.Client, ISNULL(pm.Entity, '') AS Entity, ta.TaskDescription, ta.TaskCategory,
           u.user_name AS UserName, ta.InternalStatus, ta.Deadline
    FROM dbo.Zalrevia_TaskAssignment ta
    INNER JOIN dbo.Zalrevia_ProjectMaster pm ON pm.Project_id = ta.ProjectID
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = ta.UserID
    WHERE ta.IsRecurring = 0 AND ta.InternalStatus <> 'Completed'
    ORDER BY ta.Deadline;
END
GO

CREATE PROCEDURE dbo.GetTaskReportAssignees
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT u.user_id AS Value, u.user_name AS Text
    FROM dbo.Zalrevia_TaskAssignment ta INNER JOIN dbo.ZALREVIA_User u ON u.user_id = ta.UserID
    ORDER BY u.user_name;
END
GO

CREATE PROCEDURE dbo.GetTaskReportClients
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT pm.ClientID AS Value, pm.Client AS Text
    FROM dbo.Zalrevia_ProjectMaster pm
    WHERE pm.ClientID IS NOT NULL AND ISNULL(pm.Client, '') <> ''
    ORDER BY pm.Client;
END
GO

CREATE PROCEDURE dbo.GetTaskReportInternalStatuses
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Name AS Value, Name AS Text FROM dbo.Zalrevia_TaskStatus ORDER BY Id;
END
GO

-- Detail rows of the task report. Empty lists mean no filter; @Statuses is '|'-separated.
-- Non-admins see their own tasks and those of projects they lead or co-lead.
CREATE PROCEDURE dbo.GetTaskReportData
    @AssigneeIds NVARCHAR(MAX) = NULL,
    @ClientIds NVARCHAR(MAX) = NULL,
    @TaskIds NVARCHAR(MAX) = NULL,
    @Statuses NVARCHAR(MAX) = NULL,
    @FromDate DATETIME = NULL,
    @ToDate DATETIME = NULL,
    @UserId BIGINT = NULL,
    @IsAdmin BIT = 0
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ta.ID AS [Task Id], pm.Client, ISNULL(pm.Entity, '') AS Entity, pm.ProjectName AS Project,
           ta.TaskCategory AS Service, ta.TaskDescription AS Task, u.user_name AS Assignee,
           ta.Deadline, ta.InternalStatus, ta.ExternalStatus
    FROM dbo.Zalrevia_TaskAssignment ta
    INNER JOIN dbo.Zalrevia_ProjectMaster pm ON pm.Project_id = ta.ProjectID
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = ta.UserID
    WHERE ta.IsRecurring = 0
      AND (@AssigneeIds IS NULL OR ta.UserID IN (SELECT CAST(value AS BIGINT) FROM STRING_SPLIT(@AssigneeIds, ',')))
      AND (@ClientIds IS NULL OR pm.ClientID IN (SELECT CAST(value AS BIGINT) FROM STRING_SPLIT(@ClientIds, ',')))
      AND (@TaskIds IS NULL OR ta.TaskID IN (SELECT CAST(value AS BIGINT) FROM STRING_SPLIT(@TaskIds, ',')))
      AND (@Statuses IS NULL OR ta.InternalStatus IN (SELECT value FROM STRING_SPLIT(@Statuses, '|')))
      AND (@FromDate IS NULL OR ta.Deadline >= @FromDate)
      AND (@ToDate IS NULL OR ta.Deadline < DATEADD(DAY, 1, @ToDate))
      AND (@IsAdmin = 1 OR ta.UserID = @UserId OR pm.ProjectLeadID = @UserId OR pm.ProjectCoLeadID = @UserId)
    ORDER BY ta.Deadline, ta.ID;
END
GO

-- Task rows of all projects; NULL or 'Select' project name / client means no filter.
CREATE PROCEDURE dbo.GetAdminDashboard
    @ProjectName NVARCHAR(200) = NULL,
    @Client NVARCHAR(300) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ta.ID, pm.Project_id, pm.ProjectName, pm.Client, ISNULL(pm.Entity, '') AS Entity, pm.ProjectLead, pm.ProjectCoLead,
           ta.TaskCategory AS Service, ta.TaskDescription, u.user_name AS AssignUser, ta.TierLevel, ta.Deadline,
           ta.InternalStatus, ta.ExternalStatus
    FROM dbo.Zalrevia_TaskAssignment ta
    INNER JOIN dbo.Zalrevia_ProjectMaster pm ON pm.Project_id = ta.ProjectID
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = ta.UserID
    WHERE ta.IsRecurring = 0
      AND (@ProjectName IS NULL OR @ProjectName = 'Select' OR pm.ProjectName = @ProjectName)
      AND (@Client IS NULL OR @Client = 'Select' OR pm.Client = @Client)
    ORDER BY ta.Deadline, ta.ID;
END
GO

CREATE PROCEDURE dbo.GetTaskViewForAdmin
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ta.ID, pm.Project_id, pm.ProjectName, pm.Client, ISNULL(pm.Entity, '') AS Entity, pm.ProjectLead, pm.ProjectCoLead,
           ta.TaskCategory AS Service, ta.TaskDescription, u.user_name AS AssignUser, ta.TierLevel, ta.Deadline,
           ta.InternalStatus, ta.ExternalStatus, ta.AssignedDate
    FROM dbo.Zalrevia_TaskAssignment ta
    INNER JOIN dbo.Zalrevia_ProjectMaster pm ON pm.Project_id = ta.ProjectID
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = ta.UserID
    WHERE ta.IsRecurring = 0
    ORDER BY ta.Deadline, ta.ID;
END
GO

-- Three result sets: clients, entities (with projects), this month's tasks by status.
CREATE PROCEDURE dbo.GetAdminDashboardCountReport
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @today DATETIME = CONVERT(DATE, GETDATE());
    DECLARE @monthStart DATETIME = DATEADD(DAY, 1 - DATEPART(DAY, @today), @today);
    SELECT COUNT(DISTINCT ClientID) AS TotalClients,
           COUNT(DISTINCT CASE WHEN CreatedDate >= DATEADD(MONTH, -1, @today) THEN ClientID END) AS ClientsLastMonth,
           COUNT(DISTINCT CASE WHEN CreatedDate >= @today THEN ClientID END) AS ClientsToday
    FROM dbo.Zalrevia_ProjectMaster WHERE ClientID IS NOT NULL;

    SELECT COUNT(DISTINCT EntityID) AS TotalEntities,
           COUNT(DISTINCT CASE WHEN CreatedDate >= DATEADD(MONTH, -1, @today) THEN EntityID END) AS EntitiesLastMonth,
           COUNT(DISTINCT CASE WHEN CreatedDate >= @today THEN EntityID END) AS EntitiesToday
    FROM dbo.Zalrevia_ProjectMaster WHERE EntityID > 1;

    SELECT ISNULL(SUM(CASE WHEN InternalStatus = 'Open' THEN 1 ELSE 0 END), 0) AS [Open],
           ISNULL(SUM(CASE WHEN InternalStatus = 'Pending' THEN 1 ELSE 0 END), 0) AS [Pending],
           ISNULL(SUM(CASE WHEN InternalStatus = 'In Progress' THEN 1 ELSE 0 END), 0) AS [In Progress],
           ISNULL(SUM(CASE WHEN InternalStatus = 'On Hold' THEN 1 ELSE 0 END), 0) AS [On Hold],
           ISNULL(SUM(CASE WHEN InternalStatus = 'Completed' THEN 1 ELSE 0 END), 0) AS [Closed]
    FROM dbo.Zalrevia_TaskAssignment
    WHERE IsRecurring = 0 AND ISNULL(Deadline, CreatedDate) >= @monthStart AND ISNULL(Deadline, CreatedDate) < DATEADD(MONTH, 1, @monthStart);
END
GO

-- Clients with a first project in each year.
CREATE PROCEDURE dbo.GetClientDataByYear
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CAST(y.FirstYear AS NVARCHAR(4)) AS Year, COUNT(*) AS Count
    FROM (SELECT ClientID, MIN(DATEPART(YEAR, CreatedDate)) AS FirstYear
          FROM dbo.Zalrevia_ProjectMaster WHERE ClientID IS NOT NULL GROUP BY ClientID) y
    GROUP BY y.FirstYear
    ORDER BY y.FirstYear;
END
GO

-- ---------------------------------------------------------------- feedback (Feedback class)

CREATE PROCEDURE dbo.GetFeedbackByTaskID
    @TaskID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 Q1_Rating, Q2_Rating, Q3_Rating, Note, CreatedDate
    FROM dbo.Zalrevia_TaskFeedback WHERE TaskID = @TaskID ORDER BY ID;
END
GO

-- 1 saved; 0 the task already has feedback.
CREATE PROCEDURE dbo.InsertTaskFeedback
    @TaskID BIGINT,
    @Q1_Rating INT,
    @Q2_Rating INT,
    @Q3_Rating INT,
    @Note NVARCHAR(MAX) = NULL,
    @CreatedBy BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.Zalrevia_TaskFeedback WHERE TaskID = @TaskID)
    BEGIN
        SELECT 0 AS Result;
        RETURN;
    END
    INSERT INTO dbo.Zalrevia_TaskFeedback (TaskID, Q1_Rating, Q2_Rating, Q3_Rating, Note, CreatedBy)
    VALUES (@TaskID, @Q1_Rating, @Q2_Rating, @Q3_Rating, @Note, @CreatedBy);
    SELECT 1 AS Result;
END
GO

CREATE PROCEDURE dbo.GetFeedBackQuestionsByCategory
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Category FROM dbo.Zalrevia_ProjectFeedbackQuestion GROUP BY Category ORDER BY MIN(SortOrder);
END
GO

CREATE PROCEDURE dbo.GetProjectFeedbackQuestionsByCategory
    @Category NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, Category, Question FROM dbo.Zalrevia_ProjectFeedbackQuestion WHERE Category = @Category ORDER BY SortOrder, Id;
END
GO

-- Users with a task on the project service.
CREATE PROCEDURE dbo.GetProjectAssignUser
    @TaskCategory NVARCHAR(100),
    @ProjectId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT u.user_id AS UserID, u.user_name AS UserName
    FROM dbo.ZALREVIA_User u
    WHERE u.user_id IN (SELECT ta.UserID FROM dbo.Zalrevia_TaskAssignment ta
                        WHERE ta.ProjectID = @ProjectId AND ta.TaskCategory = @TaskCategory)
    ORDER BY u.user_name;
END
GO

CREATE PROCEDURE dbo.InsertProjectFeedback
    @ProjectId BIGINT,
    @Service NVARCHAR(300) = NULL,
    @Question NVARCHAR(500) = NULL,
    @Rating NVARCHAR(20) = NULL,
    @RatingText NVARCHAR(100) = NULL,
    @UserID BIGINT = NULL,
    @UserName NVARCHAR(200) = NULL,
    @Category NVARCHAR(100) = NULL,
    @CreatedBy BIGINT = NULL
AS
BEGIN
    INSERT INTO dbo.Zalrevia_ProjectFeedback (ProjectId, Service, Question, Rating, RatingText, UserID, UserName, Category, CreatedBy)
    VALUES (@ProjectId, @Service, @Question, @Rating, @RatingText, @UserID, @UserName, @Category, @CreatedBy);
END
GO

CREATE PROCEDURE dbo.GetProjectFeedback
    @TaskCategory NVARCHAR(100),
    @ProjectId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT UserName AS [Employee], Category, Question, RatingText AS Rating, CONVERT(NVARCHAR(10), CreatedDate, 101) AS [Date]
    FROM dbo.Zalrevia_ProjectFeedback
    WHERE ProjectId = @ProjectId AND Service = @TaskCategory
    ORDER BY UserName, ID;
END
GO
