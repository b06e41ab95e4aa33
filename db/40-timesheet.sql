-- Timesheets: entries, stopwatch, favourites, approvals, out-of-scope invoicing, reminders queue.
-- Users (ZALREVIA_User) come from 10-shell; tasks (Zalrevia_Task) from 35-tasks; expense claims
-- (ZALREVIA_Expense_Claim) from 50-expenses; holidays (ZALREVIA_Holidays) from 45-leave.

IF OBJECT_ID('dbo.Zalrevia_ClientTimeSheet') IS NULL
CREATE TABLE dbo.Zalrevia_ClientTimeSheet (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    ClientTimesheet NVARCHAR(255) NOT NULL,
    IsActive BIT NOT NULL DEFAULT 1
);
GO

CREATE TABLE dbo.ZALREVIA_TimeSheet (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    User_Id BIGINT NOT NULL,
    EmployeeID NVARCHAR(200) NULL,
    Client INT NULL,
    Project NVARCHAR(100) NULL,
    Task INT NULL,
    TimeSheetDate DATE NOT NULL,
    No_Of_Hours DECIMAL(10,2) NOT NULL DEFAULT 0,
    [Status] NVARCHAR(50) NOT NULL DEFAULT 'In Progress',
    Chargeable NVARCHAR(10) NULL,
    [Description] NVARCHAR(MAX) NULL,
    FromTime TIME NULL,
    ToTime TIME NULL,
    SubmittedBy BIGINT NULL,
    SubmittedOn DATETIME NULL,
    RejectionReason NVARCHAR(MAX) NULL,
    ApproverId BIGINT NULL,
    ApprovedOn DATETIME NULL,
    Invoice_Hours DECIMAL(10,2) NULL,
    Invoice_Description NVARCHAR(MAX) NULL,
    Invoice_Status NVARCHAR(50) NULL,
    LeaveId INT NULL,
    CreatedOn DATETIME NOT NULL DEFAULT GETDATE()
);
GO

CREATE TABLE dbo.ZALREVIA_Stopwatch (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    UserId BIGINT NOT NULL,
    ClientName NVARCHAR(50) NULL,
    TaskName NVARCHAR(50) NULL,
    StartDateTime DATETIME NOT NULL,
    StopDateTime DATETIME NULL,
    IsActive BIT NOT NULL DEFAULT 1
);
GO

CREATE TABLE dbo.ZALREVIA_TimesheetFavorite (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    UserID BIGINT NOT NULL,
    ItemId NVARCHAR(50) NOT NULL,
    [Type] NVARCHAR(20) NOT NULL
);
GO

CREATE TABLE dbo.ZalreVia_EmailQueue (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Subject NVARCHAR(255) NULL,
    UserName NVARCHAR(200) NULL,
    Email NVARCHAR(256) NOT NULL,
    Status NVARCHAR(20) NOT NULL DEFAULT 'Pending',
    CreatedOn DATETIME NOT NULL DEFAULT GETDATE(),
    SentOn DATETIME NULL,
    ErrorMessage NVARCHAR(MAX) NULL
);
GO

CREATE TABLE dbo.ZALREVIA_InvoiceStatus (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(50) NOT NULL
);
GO

-- Seed: timesheet clients, invoice statuses, reminder queue rows (nothing in the program fills the queue).
INSERT INTO dbo.Zalrevia_ClientTimeSheet (ClientTimesheet) VALUES (N'Evolved Internal');
INSERT INTO dbo.Zalrevia_ClientTimeSheet (ClientTimesheet) VALUES (N'Acme Holdings LLC');
INSERT INTO dbo.Zalrevia_ClientTimeSheet (ClientTimesheet) VALUES (N'Blue River Partners');
INSERT INTO dbo.Zalrevia_ClientTimeSheet (ClientTimesheet) VALUES (N'Time Off');
GO
INSERT INTO dbo.ZALREVIA_InvoiceStatus (Name) VALUES (N'Not Invoiced');
INSERT INTO dbo.ZALREVIA_InvoiceStatus (Name) VALUES (N'Invoiced');
INSERT INTO dbo.ZALREVIA_InvoiceStatus (Name) VALUES (N'Out of Scope');
INSERT INTO dbo.ZALREVIA_InvoiceStatus (Name) VALUES (N'Written Off');
GO
INSERT INTO dbo.ZalreVia_EmailQueue (Subject, UserName, Email, Status) VALUES (N'Timesheet Submission Reminder', N'Admin', N'admin@elredor.example', N'Pending');
INSERT INTO dbo.ZalreVia_EmailQueue (Subject, UserName, Email, Status) VALUES (N'Timesheet Submission Reminder', N'Uma User', N'uma.user@contoso-staff.example', N'Pending');
INSERT INTO dbo.ZalreVia_EmailQueue (Subject, UserName, Email, Status) VALUES (N'Expense Reimbursement Reminder', N'Admin', N'admin@elredor.example', N'Pending');
INSERT INTO dbo.ZalreVia_EmailQueue (Subject, UserName, Email, Status) VALUES (N'Expense Reimbursement Reminder', N'Uma User', N'uma.user@contoso-staff.example', N'Pending');
GO

-- Sidebar menus of this area and the roles that see them (pages not listed open for every signed-in role).
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuTimesheet', N'grpTimesheet', N'Timesheet', N'/Timesheet/Timesheet.aspx', N'fa fa-clock-o', NULL, 1, 1, 0, 1);
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheet', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheet', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheet', N'User');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheet', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheet', N'Accountant');
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuTimesheetApprovals', N'grpTimesheet', N'Timesheet Approvals', N'/Timesheet/TimeSheetApprovals.aspx', N'fa fa-check', NULL, 2, 1, 0, 1);
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheetApprovals', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheetApprovals', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheetApprovals', N'HR');
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuOutofScopeTime', N'grpTimesheet', N'Out of Scope Time', N'/Timesheet/OutofScopeTime.aspx', N'fa fa-calculator', NULL, 3, 1, 0, 1);
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuOutofScopeTime', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuOutofScopeTime', N'Accountant');
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuTimesheetReports', N'grpTimesheet', N'Timesheet Reports', N'/Timesheet/TimesheetReports.aspx', N'fa fa-bar-chart', NULL, 4, 1, 0, 1);
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheetReports', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheetReports', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheetReports', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheetReports', N'Accountant');
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuTimesheetReminder', N'grpTimesheet', N'Timesheet Reminders', N'/Timesheet/TimeSheetEmailReminder.aspx', N'fa fa-envelope', NULL, 5, 1, 0, 1);
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheetReminder', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimesheetReminder', N'HR');
GO
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/Timesheet/AccountantTimesheetDetail.aspx', N'Accountant');
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/Timesheet/TimeSheetDetail.aspx', N'Manager');
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/Timesheet/TimeSheetDetail.aspx', N'HR');
GO

-- Half-month periods (Name = Id = 'MM/dd/yyyy-MM/dd/yyyy'), twelve months back and one ahead.
CREATE PROCEDURE dbo.GetDateRangeTimeSheet
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @p TABLE (StartDate DATE, EndDate DATE);
    DECLARE @m DATE = DATEADD(MONTH, -12, DATEADD(DAY, 1 - DATEPART(DAY, GETDATE()), CAST(GETDATE() AS DATE)));
    DECLARE @last DATE = DATEADD(MONTH, 13, @m);
    WHILE @m <= @last
    BEGIN
        INSERT INTO @p (StartDate, EndDate) VALUES (@m, DATEADD(DAY, 14, @m));
        INSERT INTO @p (StartDate, EndDate) VALUES (DATEADD(DAY, 15, @m), DATEADD(DAY, -1, DATEADD(MONTH, 1, @m)));
        SET @m = DATEADD(MONTH, 1, @m);
    END
    SELECT CONVERT(VARCHAR(10), StartDate, 101) + '-' + CONVERT(VARCHAR(10), EndDate, 101) AS Name,
           CONVERT(VARCHAR(10), StartDate, 101) + '-' + CONVERT(VARCHAR(10), EndDate, 101) AS Id
    FROM @p
    ORDER BY StartDate DESC;
END
GO

CREATE PROCEDURE dbo.GetInvoiceStatusDDL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Name, Id FROM dbo.ZALREVIA_InvoiceStatus ORDER BY Id;
END
GO

-- ===== Timesheet page =====
CREATE PROCEDURE dbo.sp_Timesheet_GetUserByEmail
    @Email NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 user_name FROM dbo.ZALREVIA_User WHERE Email_id = @Email;
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_FetchStatus
    @User_ID BIGINT, @Start DATETIME, @End DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 [Status] FROM dbo.ZALREVIA_TimeSheet
    WHERE User_Id = @User_ID AND TimeSheetDate >= CAST(@Start AS DATE) AND TimeSheetDate <= CAST(@End AS DATE)
    ORDER BY CASE [Status] WHEN 'Completed' THEN 1 WHEN 'Pending' THEN 2 ELSE 3 END;
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_FetchData
    @User_ID BIGINT, @Start DATETIME, @End DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ID, CONVERT(NVARCHAR(50), Client) AS Client, CONVERT(NVARCHAR(50), Task) AS Task, TimeSheetDate,
           No_Of_Hours, ISNULL([Description], '') AS [Description], FromTime, ToTime, [Status]
    FROM dbo.ZALREVIA_TimeSheet
    WHERE User_Id = @User_ID AND TimeSheetDate >= CAST(@Start AS DATE) AND TimeSheetDate <= CAST(@End AS DATE)
    ORDER BY ID;
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_CheckExists
    @User_ID BIGINT, @Client NVARCHAR(50), @Project NVARCHAR(100) = NULL, @Task NVARCHAR(50), @Date DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COUNT(*) FROM dbo.ZALREVIA_TimeSheet
    WHERE User_Id = @User_ID AND Client = CAST(@Client AS INT) AND Task = CAST(@Task AS INT)
      AND TimeSheetDate = CAST(@Date AS DATE);
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_SaveEntry
    @EmployeeID NVARCHAR(200) = NULL, @User_ID BIGINT, @Client NVARCHAR(50), @Project NVARCHAR(100) = NULL,
    @Task NVARCHAR(50), @Date DATETIME, @Hours DECIMAL(10,2), @Description NVARCHAR(MAX) = NULL,
    @Chargeable INT = 1, @SubmittedBy BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.ZALREVIA_TimeSheet WHERE User_Id = @User_ID AND Client = CAST(@Client AS INT)
               AND Task = CAST(@Task AS INT) AND TimeSheetDate = CAST(@Date AS DATE))
        UPDATE dbo.ZALREVIA_TimeSheet
        SET No_Of_Hours = @Hours,
            [Description] = CASE WHEN ISNULL(@Description, '') = '' THEN [Description] ELSE @Description END,
            SubmittedBy = @SubmittedBy
        WHERE User_Id = @User_ID AND Client = CAST(@Client AS INT) AND Task = CAST(@Task AS INT)
          AND TimeSheetDate = CAST(@Date AS DATE);
    ELSE
        INSERT INTO dbo.ZALREVIA_TimeSheet (User_Id, EmployeeID, Client, Project, Task, TimeSheetDate, No_Of_Hours, [Status], Chargeable, [Description], SubmittedBy)
        VALUES (@User_ID, @EmployeeID, CAST(@Client AS INT), @Project, CAST(@Task AS INT), CAST(@Date AS DATE), @Hours, 'In Progress',
                CAST(@Chargeable AS NVARCHAR(10)), @Description, @SubmittedBy);
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_InsertEntry
    @EmployeeID NVARCHAR(200) = NULL, @User_ID BIGINT, @Client NVARCHAR(50), @Project NVARCHAR(100) = NULL,
    @Task NVARCHAR(50), @Date DATETIME, @Hours DECIMAL(10,2), @Description NVARCHAR(MAX) = NULL,
    @Chargeable INT = 1, @SubmittedBy BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.ZALREVIA_TimeSheet (User_Id, EmployeeID, Client, Project, Task, TimeSheetDate, No_Of_Hours, [Status], Chargeable, [Description], SubmittedBy)
    VALUES (@User_ID, @EmployeeID, CAST(@Client AS INT), @Project, CAST(@Task AS INT), CAST(@Date AS DATE), @Hours, 'In Progress',
            CAST(@Chargeable AS NVARCHAR(10)), @Description, @SubmittedBy);
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_SaveEntryWithTimestamps
    @EmployeeID NVARCHAR(200) = NULL, @User_ID BIGINT, @Client NVARCHAR(50), @Project NVARCHAR(100) = NULL,
    @Task NVARCHAR(50), @Date DATETIME, @Description NVARCHAR(MAX) = NULL, @Hours DECIMAL(10,2) = 0,
    @Chargeable INT = 1, @SubmittedBy BIGINT = NULL, @FromTime TIME = NULL, @ToTime TIME = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.ZALREVIA_TimeSheet WHERE User_Id = @User_ID AND Client = CAST(@Client AS INT)
               AND Task = CAST(@Task AS INT) AND TimeSheetDate = CAST(@Date AS DATE))
        UPDATE dbo.ZALREVIA_TimeSheet
        SET [Description] = @Description,
            FromTime = ISNULL(@FromTime, FromTime),
            ToTime = ISNULL(@ToTime, ToTime),
            No_Of_Hours = CASE WHEN @Hours > 0 THEN @Hours ELSE No_Of_Hours END
        WHERE User_Id = @User_ID AND Client = CAST(@Client AS INT) AND Task = CAST(@Task AS INT)
          AND TimeSheetDate = CAST(@Date AS DATE);
    ELSE
        INSERT INTO dbo.ZALREVIA_TimeSheet (User_Id, EmployeeID, Client, Project, Task, TimeSheetDate, No_Of_Hours, [Status], Chargeable, [Description], FromTime, ToTime, SubmittedBy)
        VALUES (@User_ID, @EmployeeID, CAST(@Client AS INT), @Project, CAST(@Task AS INT), CAST(@Date AS DATE), @Hours, 'In Progress',
                CAST(@Chargeable AS NVARCHAR(10)), @Description, @FromTime, @ToTime, @SubmittedBy);
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_DeleteEntry
    @User_ID BIGINT, @Client NVARCHAR(50), @Project NVARCHAR(100) = NULL, @Task NVARCHAR(50), @Date DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.ZALREVIA_TimeSheet
    WHERE User_Id = @User_ID AND Client = CAST(@Client AS INT) AND Task = CAST(@Task AS INT)
      AND TimeSheetDate = CAST(@Date AS DATE);
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_DeleteByIds
    @Ids NVARCHAR(MAX), @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.ZALREVIA_TimeSheet
    WHERE ID IN (SELECT TRY_CONVERT(INT, value) FROM STRING_SPLIT(@Ids, ',')) AND User_Id = @UserId;
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_DeleteAll
    @UserId BIGINT, @FromDate DATETIME, @ToDate DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.ZALREVIA_TimeSheet
    WHERE User_Id = @UserId AND TimeSheetDate >= CAST(@FromDate AS DATE) AND TimeSheetDate <= CAST(@ToDate AS DATE)
      AND [Status] NOT IN ('Pending', 'Completed');
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_DeleteByClientTask
    @StartDate DATETIME, @EndDate DATETIME, @Client NVARCHAR(50), @Task NVARCHAR(50), @Project NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.ZALREVIA_TimeSheet
    WHERE Client = CAST(@Client AS INT) AND Task = CAST(@Task AS INT)
      AND TimeSheetDate >= CAST(@StartDate AS DATE) AND TimeSheetDate <= CAST(@EndDate AS DATE);
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_Submit
    @UserName BIGINT, @StartDate DATETIME, @EndDate DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_TimeSheet
    SET [Status] = 'Pending', SubmittedOn = GETDATE(), RejectionReason = NULL
    WHERE User_Id = @UserName AND TimeSheetDate >= CAST(@StartDate AS DATE) AND TimeSheetDate <= CAST(@EndDate AS DATE);
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_Withdraw
    @UserName BIGINT, @StartDate DATETIME, @EndDate DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_TimeSheet
    SET [Status] = 'In Progress', SubmittedOn = NULL
    WHERE User_Id = @UserName AND TimeSheetDate >= CAST(@StartDate AS DATE) AND TimeSheetDate <= CAST(@EndDate AS DATE)
      AND [Status] = 'Pending';
END
GO

-- Row count reaches the caller (no NOCOUNT).
CREATE PROCEDURE dbo.sp_Timesheet_UpdateClientTask
    @UserId BIGINT, @OldClient NVARCHAR(50), @OldTask NVARCHAR(50), @NewClient NVARCHAR(50), @NewTask NVARCHAR(50),
    @FromDate DATETIME, @ToDate DATETIME
AS
BEGIN
    UPDATE dbo.ZALREVIA_TimeSheet
    SET Client = TRY_CONVERT(INT, @NewClient), Task = TRY_CONVERT(INT, @NewTask)
    WHERE User_Id = @UserId AND Client = TRY_CONVERT(INT, @OldClient) AND Task = TRY_CONVERT(INT, @OldTask)
      AND TimeSheetDate >= CAST(@FromDate AS DATE) AND TimeSheetDate <= CAST(@ToDate AS DATE);
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_GetTasks
    @IsAdministrative BIT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TaskID, TaskDescription AS TaskName
    FROM dbo.Zalrevia_Task
    WHERE @IsAdministrative IS NULL
       OR (@IsAdministrative = 1 AND (TaskDescription LIKE 'NonChg%' OR TaskCategory LIKE '%NonChg%'))
       OR (@IsAdministrative = 0 AND NOT (TaskDescription LIKE 'NonChg%' OR TaskCategory LIKE '%NonChg%'))
    ORDER BY TaskDescription;
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_GetTasksWithFavorites
    @UserID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT t.TaskID, t.TaskDescription,
           CAST(CASE WHEN f.Id IS NULL THEN 0 ELSE 1 END AS BIT) AS IsFavorite
    FROM dbo.Zalrevia_Task t
    LEFT JOIN dbo.ZALREVIA_TimesheetFavorite f
           ON f.UserID = @UserID AND f.[Type] = 'task' AND f.ItemId = CONVERT(NVARCHAR(50), t.TaskID)
    ORDER BY CASE WHEN f.Id IS NULL THEN 1 ELSE 0 END, t.TaskDescription;
END
GO

CREATE PROCEDURE dbo.sp_GetClientEntitiesWithFavorites
    @UserID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT c.ID, c.ClientTimesheet AS Name,
           CAST(CASE WHEN f.Id IS NULL THEN 0 ELSE 1 END AS BIT) AS IsFavorite
    FROM dbo.Zalrevia_ClientTimeSheet c
    LEFT JOIN dbo.ZALREVIA_TimesheetFavorite f
           ON f.UserID = @UserID AND f.[Type] = 'client' AND f.ItemId = CONVERT(NVARCHAR(50), c.ID)
    WHERE c.IsActive = 1
    ORDER BY CASE WHEN f.Id IS NULL THEN 1 ELSE 0 END, c.ClientTimesheet;
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_GetAllActiveClientsWithFavorites
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ID, ClientTimesheet AS Name FROM dbo.Zalrevia_ClientTimeSheet WHERE IsActive = 1 ORDER BY ClientTimesheet;
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_GetActiveClients
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ID, ClientTimesheet AS Name FROM dbo.Zalrevia_ClientTimeSheet WHERE IsActive = 1 ORDER BY ClientTimesheet;
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_ToggleFavorite
    @UserID BIGINT, @ID NVARCHAR(50), @Type NVARCHAR(20)
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.ZALREVIA_TimesheetFavorite WHERE UserID = @UserID AND ItemId = @ID AND [Type] = @Type)
        DELETE FROM dbo.ZALREVIA_TimesheetFavorite WHERE UserID = @UserID AND ItemId = @ID AND [Type] = @Type;
    ELSE
        INSERT INTO dbo.ZALREVIA_TimesheetFavorite (UserID, ItemId, [Type]) VALUES (@UserID, @ID, @Type);
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_GetHolidayDates
    @UserId BIGINT, @StartDate DATETIME, @EndDate DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    SELECT h.[Date] AS [Date], h.[Description] AS [Description]
    FROM dbo.ZALREVIA_Holidays h
    WHERE h.[Date] >= CAST(@StartDate AS DATE) AND h.[Date] <= CAST(@EndDate AS DATE)
      AND h.Location = (SELECT TOP 1 CASE WHEN LOWER(ISNULL(u.BusinessAddress, '')) LIKE '%islamabad%' THEN 'Pakistan' ELSE 'USA' END
                        FROM dbo.ZALREVIA_User u WHERE u.user_id = @UserId);
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_GetExportData
    @UserID BIGINT, @FromDate DATETIME, @ToDate DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ts.TimeSheetDate AS [Date], c.ClientTimesheet AS Client, t.TaskDescription AS Task,
           ts.No_Of_Hours AS Hours, ts.[Description] AS [Description], ts.[Status] AS [Status]
    FROM dbo.ZALREVIA_TimeSheet ts
    LEFT JOIN dbo.Zalrevia_ClientTimeSheet c ON c.ID = ts.Client
    LEFT JOIN dbo.Zalrevia_Task t ON t.TaskID = ts.Task
    WHERE ts.User_Id = @UserID AND ts.TimeSheetDate >= CAST(@FromDate AS DATE) AND ts.TimeSheetDate <= CAST(@ToDate AS DATE)
    ORDER BY ts.TimeSheetDate, c.ClientTimesheet;
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_SaveTimesheetEntry
    @Client NVARCHAR(50), @Task NVARCHAR(50), @TimeSheetDate DATETIME, @No_Of_Hours DECIMAL(10,2), @SubmittedBy BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.ZALREVIA_TimeSheet (User_Id, Client, Task, TimeSheetDate, No_Of_Hours, [Status], SubmittedBy)
    VALUES (@SubmittedBy, CAST(@Client AS INT), CAST(@Task AS INT), CAST(@TimeSheetDate AS DATE), @No_Of_Hours, 'In Progress', @SubmittedBy);
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_GetMinHours
    @User_id BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT MinHrs FROM dbo.ZALREVIA_User WHERE user_id = @User_id;
END
GO

-- ===== Stopwatch =====
CREATE PROCEDURE dbo.sp_Stopwatch_GetActive
    @UserName BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 StartDateTime, ClientName, TaskName
    FROM dbo.ZALREVIA_Stopwatch WHERE UserId = @UserName AND IsActive = 1
    ORDER BY Id DESC;
END
GO

CREATE PROCEDURE dbo.sp_Stopwatch_Start
    @UserName BIGINT, @ClientName NVARCHAR(50), @TaskName NVARCHAR(50), @StartDateTime DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.ZALREVIA_Stopwatch (UserId, ClientName, TaskName, StartDateTime, IsActive)
    VALUES (@UserName, @ClientName, @TaskName, @StartDateTime, 1);
END
GO

CREATE PROCEDURE dbo.sp_Stopwatch_Stop
    @UserName BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_Stopwatch SET IsActive = 0, StopDateTime = GETDATE()
    WHERE UserId = @UserName AND IsActive = 1;
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_GetHours
    @User_ID BIGINT, @Client NVARCHAR(50), @Project NVARCHAR(100) = NULL, @Task NVARCHAR(50), @Date DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 No_Of_Hours FROM dbo.ZALREVIA_TimeSheet
    WHERE User_Id = @User_ID AND Client = TRY_CONVERT(INT, @Client) AND Task = TRY_CONVERT(INT, @Task)
      AND TimeSheetDate = CAST(@Date AS DATE);
END
GO

CREATE PROCEDURE dbo.sp_Timesheet_UpdateHours
    @User_ID BIGINT, @Client NVARCHAR(50), @Project NVARCHAR(100) = NULL, @Task NVARCHAR(50), @Date DATETIME,
    @NewHours DECIMAL(10,2), @SubmittedBy BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_TimeSheet SET No_Of_Hours = @NewHours, SubmittedBy = @SubmittedBy
    WHERE User_Id = @User_ID AND Client = TRY_CONVERT(INT, @Client) AND Task = TRY_CONVERT(INT, @Task)
      AND TimeSheetDate = CAST(@Date AS DATE);
END
GO

CREATE PROCEDURE dbo.sp_SaveStopwatchRecord
    @EmployeeID NVARCHAR(200) = NULL, @UserID NVARCHAR(50), @Client NVARCHAR(50), @Project NVARCHAR(100) = NULL,
    @Task NVARCHAR(50), @Date DATETIME, @Hours FLOAT, @Description NVARCHAR(MAX) = NULL,
    @FromTime TIME = NULL, @ToTime TIME = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @uid BIGINT = CAST(@UserID AS BIGINT);
    DECLARE @h DECIMAL(10,2) = CAST(@Hours AS DECIMAL(10,2));
    IF EXISTS (SELECT 1 FROM dbo.ZALREVIA_TimeSheet WHERE User_Id = @uid AND Client = CAST(@Client AS INT)
               AND Task = CAST(@Task AS INT) AND TimeSheetDate = CAST(@Date AS DATE))
        UPDATE dbo.ZALREVIA_TimeSheet SET No_Of_Hours = No_Of_Hours + @h
        WHERE User_Id = @uid AND Client = CAST(@Client AS INT) AND Task = CAST(@Task AS INT)
          AND TimeSheetDate = CAST(@Date AS DATE);
    ELSE
        INSERT INTO dbo.ZALREVIA_TimeSheet (User_Id, EmployeeID, Client, Project, Task, TimeSheetDate, No_Of_Hours, [Status], Chargeable, [Description], FromTime, ToTime, SubmittedBy)
        VALUES (@uid, @EmployeeID, CAST(@Client AS INT), @Project, CAST(@Task AS INT), CAST(@Date AS DATE), @h, 'In Progress', '1',
                @Description, @FromTime, @ToTime, @uid);
    UPDATE dbo.ZALREVIA_Stopwatch SET IsActive = 0, StopDateTime = GETDATE() WHERE UserId = @uid AND IsActive = 1;
    SELECT 1;
END
GO

-- Copies the entries of the period @DateRange ('MM/dd/yyyy-MM/dd/yyyy') into the current half-month,
-- day by day from the period start, where the current period has no entry for that client/task/day.
CREATE PROCEDURE dbo.CopyTimesheetFromPeriod
    @UserID BIGINT, @DateRange NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @srcFrom DATE = CONVERT(DATE, LTRIM(RTRIM(LEFT(@DateRange, CHARINDEX('-', @DateRange) - 1))), 101);
    DECLARE @srcTo DATE = CONVERT(DATE, LTRIM(RTRIM(SUBSTRING(@DateRange, CHARINDEX('-', @DateRange) + 1, 50))), 101);
    DECLARE @today DATE = CAST(GETDATE() AS DATE);
    DECLARE @monthStart DATE = DATEADD(DAY, 1 - DATEPART(DAY, @today), @today);
    DECLARE @dstFrom DATE = CASE WHEN DATEPART(DAY, @today) <= 15 THEN @monthStart ELSE DATEADD(DAY, 15, @monthStart) END;
    DECLARE @dstTo DATE = CASE WHEN DATEPART(DAY, @today) <= 15 THEN DATEADD(DAY, 14, @monthStart) ELSE DATEADD(DAY, -1, DATEADD(MONTH, 1, @monthStart)) END;

    INSERT INTO dbo.ZALREVIA_TimeSheet (User_Id, EmployeeID, Client, Project, Task, TimeSheetDate, No_Of_Hours, [Status], Chargeable, [Description], SubmittedBy)
    SELECT s.User_Id, s.EmployeeID, s.Client, s.Project, s.Task,
           DATEADD(DAY, DATEDIFF(DAY, @srcFrom, s.TimeSheetDate), @dstFrom),
           s.No_Of_Hours, 'In Progress', s.Chargeable, s.[Description], @UserID
    FROM dbo.ZALREVIA_TimeSheet s
    WHERE s.User_Id = @UserID AND s.TimeSheetDate >= @srcFrom AND s.TimeSheetDate <= @srcTo AND s.LeaveId IS NULL
      AND DATEADD(DAY, DATEDIFF(DAY, @srcFrom, s.TimeSheetDate), @dstFrom) <= @dstTo
      AND NOT EXISTS (SELECT 1 FROM dbo.ZALREVIA_TimeSheet d
                      WHERE d.User_Id = s.User_Id AND d.Client = s.Client AND d.Task = s.Task
                        AND d.TimeSheetDate = DATEADD(DAY, DATEDIFF(DAY, @srcFrom, s.TimeSheetDate), @dstFrom));
    SELECT 1;
END
GO

-- ===== Expense claims touched by timesheet submit / withdraw =====
CREATE PROCEDURE dbo.sp_ExpenseClaim_GetInProgressCount
    @UserName BIGINT, @EndDate DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COUNT(*) FROM dbo.ZALREVIA_Expense_Claim
    WHERE User_Id = @UserName AND [Status] = 'In Progress' AND CAST([Date] AS DATE) <= CAST(@EndDate AS DATE);
END
GO

CREATE PROCEDURE dbo.sp_ExpenseClaim_UpdateStatusPending
    @UserName BIGINT, @EndDate DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_Expense_Claim SET [Status] = 'Pending'
    WHERE User_Id = @UserName AND [Status] = 'In Progress' AND CAST([Date] AS DATE) <= CAST(@EndDate AS DATE);
END
GO

CREATE PROCEDURE dbo.sp_ExpenseClaim_Withdraw
    @UserName BIGINT, @StartDate DATETIME, @EndDate DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_Expense_Claim SET [Status] = 'In Progress'
    WHERE User_Id = @UserName AND [Status] = 'Pending'
      AND CAST([Date] AS DATE) >= CAST(@StartDate AS DATE) AND CAST([Date] AS DATE) <= CAST(@EndDate AS DATE);
END
GO

-- ===== Approvals =====
-- Summary of one period per employee. @TimeSheetDate 'MM/dd/yyyy-MM/dd/yyyy' (spaces allowed around '-').
-- @Status NULL lists every active employee, with 'Not Entered' where the period has no entry.
CREATE PROCEDURE dbo.GetTimeSheetSummaryByMonthParts
    @TimeSheetDate NVARCHAR(50) = NULL, @Status NVARCHAR(50) = NULL, @ManagerID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @from DATE = NULL, @to DATE = NULL;
    IF @TimeSheetDate IS NOT NULL AND CHARINDEX('-', @TimeSheetDate) > 0
    BEGIN
        SET @from = CONVERT(DATE, LTRIM(RTRIM(LEFT(@TimeSheetDate, CHARINDEX('-', @TimeSheetDate) - 1))), 101);
        SET @to = CONVERT(DATE, LTRIM(RTRIM(SUBSTRING(@TimeSheetDate, CHARINDEX('-', @TimeSheetDate) + 1, 50))), 101);
    END
    IF @from IS NULL
    BEGIN
        SET @to = CAST(GETDATE() AS DATE);
        SET @from = DATEADD(DAY, 1 - DATEPART(DAY, @to), @to);
        IF DATEPART(DAY, @to) > 15 SET @from = DATEADD(DAY, 15, @from);
        SET @to = CASE WHEN DATEPART(DAY, @to) <= 15 THEN DATEADD(DAY, 14, @from) ELSE DATEADD(DAY, -1, DATEADD(MONTH, 1, DATEADD(DAY, -15, @from))) END;
    END
    DECLARE @timings NVARCHAR(50) = CONVERT(VARCHAR(10), @from, 101) + '-' + CONVERT(VARCHAR(10), @to, 101);

    SELECT x.Status, x.User_Id, x.EmployeeID, x.email_id, x.TeamManager, x.Timings, x.SubmittedBy,
           x.TotalWorkingHours, x.TotalNonWorkingHours, x.TotalExpenseClaim
    FROM (
        SELECT CASE WHEN a.Cnt IS NULL THEN 'Not Entered'
                    WHEN a.PendingCnt > 0 THEN 'Pending'
                    WHEN a.ProgressCnt > 0 THEN 'In Progress'
                    ELSE 'Completed' END AS Status,
               u.user_id AS User_Id, u.user_name AS EmployeeID, u.Email_id AS email_id,
               ISNULL(u.Manager, '') AS TeamManager, @timings AS Timings,
               ISNULL(sb.user_name, '') AS SubmittedBy,
               ISNULL(a.WorkHours, CAST(0 AS DECIMAL(10,2))) AS TotalWorkingHours, ISNULL(a.NonWorkHours, CAST(0 AS DECIMAL(10,2))) AS TotalNonWorkingHours,
               ISNULL((SELECT SUM(ISNULL(TRY_CONVERT(DECIMAL(18,2), e.TotalExpenseAmount), 0)) FROM dbo.ZALREVIA_Expense_Claim e
                       WHERE e.User_Id = u.user_id AND CAST(e.[Date] AS DATE) >= @from AND CAST(e.[Date] AS DATE) <= @to), 0) AS TotalExpenseClaim
        FROM dbo.ZALREVIA_User u
        LEFT JOIN (
            SELECT ts.User_Id, COUNT(*) AS Cnt,
                   SUM(CASE WHEN ts.[Status] = 'Pending' THEN 1 ELSE 0 END) AS PendingCnt,
                   SUM(CASE WHEN ts.[Status] = 'In Progress' THEN 1 ELSE 0 END) AS ProgressCnt,
                   SUM(CASE WHEN (t.TaskDescription LIKE 'NonChg%' OR t.TaskCategory LIKE '%NonChg%') OR ts.LeaveId IS NOT NULL THEN CAST(0 AS DECIMAL(10,2)) ELSE ts.No_Of_Hours END) AS WorkHours,
                   SUM(CASE WHEN (t.TaskDescription LIKE 'NonChg%' OR t.TaskCategory LIKE '%NonChg%') OR ts.LeaveId IS NOT NULL THEN ts.No_Of_Hours ELSE CAST(0 AS DECIMAL(10,2)) END) AS NonWorkHours,
                   MAX(ts.SubmittedBy) AS SubmittedById
            FROM dbo.ZALREVIA_TimeSheet ts
            LEFT JOIN dbo.Zalrevia_Task t ON t.TaskID = ts.Task
            WHERE ts.TimeSheetDate >= @from AND ts.TimeSheetDate <= @to
            GROUP BY ts.User_Id
        ) a ON a.User_Id = u.user_id
        LEFT JOIN dbo.ZALREVIA_User sb ON sb.user_id = a.SubmittedById
        WHERE ISNULL(u.Role, '') <> 'Removed'
          AND (@ManagerID IS NULL OR u.ManagerId = @ManagerID)
    ) x
    WHERE (@Status IS NULL OR x.Status = @Status)
    ORDER BY x.EmployeeID;
END
GO

CREATE PROCEDURE dbo.GetTimeSheetSummaryByMonthParts_Unsubmitted
    @TimeSheetDate NVARCHAR(50) = NULL, @Status NVARCHAR(50) = NULL, @ManagerID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @from DATE = NULL, @to DATE = NULL;
    IF @TimeSheetDate IS NOT NULL AND CHARINDEX('-', @TimeSheetDate) > 0
    BEGIN
        SET @from = CONVERT(DATE, LTRIM(RTRIM(LEFT(@TimeSheetDate, CHARINDEX('-', @TimeSheetDate) - 1))), 101);
        SET @to = CONVERT(DATE, LTRIM(RTRIM(SUBSTRING(@TimeSheetDate, CHARINDEX('-', @TimeSheetDate) + 1, 50))), 101);
    END
    IF @from IS NULL
    BEGIN
        SET @to = CAST(GETDATE() AS DATE);
        SET @from = DATEADD(DAY, 1 - DATEPART(DAY, @to), @to);
        IF DATEPART(DAY, @to) > 15 SET @from = DATEADD(DAY, 15, @from);
        SET @to = CASE WHEN DATEPART(DAY, @to) <= 15 THEN DATEADD(DAY, 14, @from) ELSE DATEADD(DAY, -1, DATEADD(MONTH, 1, DATEADD(DAY, -15, @from))) END;
    END
    DECLARE @timings NVARCHAR(50) = CONVERT(VARCHAR(10), @from, 101) + '-' + CONVERT(VARCHAR(10), @to, 101);

    -- Employees whose period is still open: entries In Progress, or no entries at all.
    SELECT x.Status, x.User_Id, x.EmployeeID, x.email_id, x.TeamManager, x.Timings, x.SubmittedBy,
           x.TotalWorkingHours, x.TotalNonWorkingHours, x.TotalExpenseClaim
    FROM (
        SELECT CASE WHEN a.Cnt IS NULL THEN 'Not Entered'
                    WHEN a.PendingCnt > 0 THEN 'Pending'
                    WHEN a.ProgressCnt > 0 THEN 'In Progress'
                    ELSE 'Completed' END AS Status,
               u.user_id AS User_Id, u.user_name AS EmployeeID, u.Email_id AS email_id,
               ISNULL(u.Manager, '') AS TeamManager, @timings AS Timings, '' AS SubmittedBy,
               ISNULL(a.Hrs, CAST(0 AS DECIMAL(10,2))) AS TotalWorkingHours, CAST(0 AS DECIMAL(10,2)) AS TotalNonWorkingHours,
               CAST(0 AS DECIMAL(18,2)) AS TotalExpenseClaim
        FROM dbo.ZALREVIA_User u
        LEFT JOIN (
            SELECT ts.User_Id, COUNT(*) AS Cnt, SUM(ts.No_Of_Hours) AS Hrs,
                   SUM(CASE WHEN ts.[Status] = 'Pending' THEN 1 ELSE 0 END) AS PendingCnt,
                   SUM(CASE WHEN ts.[Status] = 'In Progress' THEN 1 ELSE 0 END) AS ProgressCnt
            FROM dbo.ZALREVIA_TimeSheet ts
            WHERE ts.TimeSheetDate >= @from AND ts.TimeSheetDate <= @to
            GROUP BY ts.User_Id
        ) a ON a.User_Id = u.user_id
        WHERE ISNULL(u.Role, '') <> 'Removed'
          AND (@ManagerID IS NULL OR u.ManagerId = @ManagerID)
    ) x
    WHERE x.Status IN ('In Progress', 'Not Entered')
    ORDER BY x.EmployeeID;
END
GO

-- Every half-month period with entries in @Status, one row per employee and period.
CREATE PROCEDURE dbo.GetTimeSheetSummaryByCurrentHalf
    @Status NVARCHAR(50) = NULL, @ManagerID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT @Status AS Status, p.User_Id, u.user_name AS EmployeeID, u.Email_id AS email_id,
           ISNULL(u.Manager, '') AS TeamManager,
           CONVERT(VARCHAR(10), p.PStart, 101) + '-' + CONVERT(VARCHAR(10), p.PEnd, 101) AS Timings,
           ISNULL(sb.user_name, '') AS SubmittedBy,
           p.WorkHours AS TotalWorkingHours, p.NonWorkHours AS TotalNonWorkingHours,
           ISNULL((SELECT SUM(ISNULL(TRY_CONVERT(DECIMAL(18,2), e.TotalExpenseAmount), 0)) FROM dbo.ZALREVIA_Expense_Claim e
                   WHERE e.User_Id = p.User_Id AND CAST(e.[Date] AS DATE) >= p.PStart AND CAST(e.[Date] AS DATE) <= p.PEnd), 0) AS TotalExpenseClaim
    FROM (
        SELECT q.User_Id, q.PStart, q.PEnd, SUM(q.WorkH) AS WorkHours, SUM(q.NonWorkH) AS NonWorkHours, MAX(q.SubmittedBy) AS SubmittedById
        FROM (
            SELECT ts.User_Id, ts.SubmittedBy,
                   CASE WHEN DATEPART(DAY, ts.TimeSheetDate) <= 15 THEN DATEADD(DAY, 1 - DATEPART(DAY, ts.TimeSheetDate), ts.TimeSheetDate)
                        ELSE DATEADD(DAY, 16 - DATEPART(DAY, ts.TimeSheetDate), ts.TimeSheetDate) END AS PStart,
                   CASE WHEN DATEPART(DAY, ts.TimeSheetDate) <= 15 THEN DATEADD(DAY, 15 - DATEPART(DAY, ts.TimeSheetDate), ts.TimeSheetDate)
                        ELSE DATEADD(DAY, -1, DATEADD(MONTH, 1, DATEADD(DAY, 1 - DATEPART(DAY, ts.TimeSheetDate), ts.TimeSheetDate))) END AS PEnd,
                   CASE WHEN (t.TaskDescription LIKE 'NonChg%' OR t.TaskCategory LIKE '%NonChg%') OR ts.LeaveId IS NOT NULL THEN CAST(0 AS DECIMAL(10,2)) ELSE ts.No_Of_Hours END AS WorkH,
                   CASE WHEN (t.TaskDescription LIKE 'NonChg%' OR t.TaskCategory LIKE '%NonChg%') OR ts.LeaveId IS NOT NULL THEN ts.No_Of_Hours ELSE CAST(0 AS DECIMAL(10,2)) END AS NonWorkH
            FROM dbo.ZALREVIA_TimeSheet ts
            LEFT JOIN dbo.Zalrevia_Task t ON t.TaskID = ts.Task
            WHERE (@Status IS NULL OR ts.[Status] = @Status)
        ) q
        GROUP BY q.User_Id, q.PStart, q.PEnd
    ) p
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = p.User_Id
    LEFT JOIN dbo.ZALREVIA_User sb ON sb.user_id = p.SubmittedById
    WHERE (@ManagerID IS NULL OR u.ManagerId = @ManagerID)
    ORDER BY p.PStart DESC, u.user_name;
END
GO

CREATE PROCEDURE dbo.UpdateTimesheetStatus
    @EmployeeID NVARCHAR(50) = NULL, @DateRange NVARCHAR(50) = NULL, @Status NVARCHAR(50) = NULL,
    @RejectionReason NVARCHAR(MAX) = NULL, @ApproverId BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @from DATE = CONVERT(DATE, LTRIM(RTRIM(LEFT(@DateRange, CHARINDEX('-', @DateRange) - 1))), 101);
    DECLARE @to DATE = CONVERT(DATE, LTRIM(RTRIM(SUBSTRING(@DateRange, CHARINDEX('-', @DateRange) + 1, 50))), 101);
    UPDATE dbo.ZALREVIA_TimeSheet
    SET [Status] = @Status, RejectionReason = @RejectionReason, ApproverId = @ApproverId, ApprovedOn = GETDATE()
    WHERE User_Id = CAST(@EmployeeID AS BIGINT) AND TimeSheetDate >= @from AND TimeSheetDate <= @to;
END
GO

CREATE PROCEDURE dbo.GetTimeSheetDataByFilters
    @EmployeeID NVARCHAR(50) = NULL, @Status NVARCHAR(50) = NULL, @DateRange NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @from DATE = NULL, @to DATE = NULL;
    IF @DateRange IS NOT NULL AND CHARINDEX('-', @DateRange) > 0
    BEGIN
        SET @from = CONVERT(DATE, LTRIM(RTRIM(LEFT(@DateRange, CHARINDEX('-', @DateRange) - 1))), 101);
        SET @to = CONVERT(DATE, LTRIM(RTRIM(SUBSTRING(@DateRange, CHARINDEX('-', @DateRange) + 1, 50))), 101);
    END
    SELECT ts.ID, u.Email_id, ts.TimeSheetDate, ts.No_Of_Hours, ISNULL(c.ClientTimesheet, '') AS ClientName,
           ISNULL(t.TaskDescription, '') AS TaskName, ISNULL(ts.[Description], '') AS [Description], ts.[Status],
           ISNULL(LEFT(CAST(ts.FromTime AS VARCHAR(8)), 5), '') AS FromTime, ISNULL(LEFT(CAST(ts.ToTime AS VARCHAR(8)), 5), '') AS ToTime
    FROM dbo.ZALREVIA_TimeSheet ts
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = ts.User_Id
    LEFT JOIN dbo.Zalrevia_ClientTimeSheet c ON c.ID = ts.Client
    LEFT JOIN dbo.Zalrevia_Task t ON t.TaskID = ts.Task
    WHERE (@EmployeeID IS NULL OR ts.User_Id = CAST(@EmployeeID AS BIGINT))
      AND (@from IS NULL OR (ts.TimeSheetDate >= @from AND ts.TimeSheetDate <= @to))
    ORDER BY ts.TimeSheetDate, c.ClientTimesheet;
END
GO

CREATE PROCEDURE dbo.GetTimeSheetDataByoutofscope
    @EmployeeID NVARCHAR(50) = NULL, @Status NVARCHAR(50) = NULL, @DateRange NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @from DATE = NULL, @to DATE = NULL;
    IF @DateRange IS NOT NULL AND CHARINDEX('-', @DateRange) > 0
    BEGIN
        SET @from = CONVERT(DATE, LTRIM(RTRIM(LEFT(@DateRange, CHARINDEX('-', @DateRange) - 1))), 101);
        SET @to = CONVERT(DATE, LTRIM(RTRIM(SUBSTRING(@DateRange, CHARINDEX('-', @DateRange) + 1, 50))), 101);
    END
    SELECT ts.ID, u.Email_id, ts.TimeSheetDate, ts.No_Of_Hours, ISNULL(c.ClientTimesheet, '') AS ClientName,
           ISNULL(t.TaskDescription, '') AS TaskName, ISNULL(ts.[Description], '') AS [Description], ts.[Status],
           ISNULL(ts.Invoice_Status, '') AS Invoice_Status, ISNULL(ts.Invoice_Hours, ts.No_Of_Hours) AS Invoice_Hours,
           ISNULL(ts.Invoice_Description, '') AS Invoice_Description
    FROM dbo.ZALREVIA_TimeSheet ts
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = ts.User_Id
    LEFT JOIN dbo.Zalrevia_ClientTimeSheet c ON c.ID = ts.Client
    LEFT JOIN dbo.Zalrevia_Task t ON t.TaskID = ts.Task
    WHERE (@EmployeeID IS NULL OR ts.User_Id = CAST(@EmployeeID AS BIGINT))
      AND (@from IS NULL OR (ts.TimeSheetDate >= @from AND ts.TimeSheetDate <= @to))
    ORDER BY ts.TimeSheetDate, c.ClientTimesheet;
END
GO

CREATE PROCEDURE dbo.UpdateInvoiceTimesheetData
    @ID INT, @Invoice_Hours DECIMAL(10,2) = NULL, @Invoice_Description NVARCHAR(MAX) = NULL, @Invoice_Status NVARCHAR(50) = NULL
AS
BEGIN
    UPDATE dbo.ZALREVIA_TimeSheet
    SET Invoice_Hours = @Invoice_Hours, Invoice_Description = @Invoice_Description, Invoice_Status = @Invoice_Status
    WHERE ID = @ID;
END
GO

CREATE PROCEDURE dbo.ExportOutOfScopeTasks
    @EmployeeID NVARCHAR(50) = NULL, @Status NVARCHAR(50) = NULL, @DateRange NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @from DATE = NULL, @to DATE = NULL;
    IF @DateRange IS NOT NULL AND CHARINDEX('-', @DateRange) > 0
    BEGIN
        SET @from = CONVERT(DATE, LTRIM(RTRIM(LEFT(@DateRange, CHARINDEX('-', @DateRange) - 1))), 101);
        SET @to = CONVERT(DATE, LTRIM(RTRIM(SUBSTRING(@DateRange, CHARINDEX('-', @DateRange) + 1, 50))), 101);
    END
    SELECT u.user_name AS Employee, CONVERT(VARCHAR(10), ts.TimeSheetDate, 101) AS [Date], c.ClientTimesheet AS Client,
           t.TaskDescription AS Task, ts.No_Of_Hours AS Hours, ts.Invoice_Hours AS [Invoice Hours],
           ts.Invoice_Description AS [Invoice Description], ts.Invoice_Status AS [Invoice Status]
    FROM dbo.ZALREVIA_TimeSheet ts
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = ts.User_Id
    LEFT JOIN dbo.Zalrevia_ClientTimeSheet c ON c.ID = ts.Client
    LEFT JOIN dbo.Zalrevia_Task t ON t.TaskID = ts.Task
    WHERE ts.[Status] IN ('Pending', 'Completed') AND (@Status IS NULL OR ts.[Status] = @Status)
      AND (@EmployeeID IS NULL OR ts.User_Id = CAST(@EmployeeID AS BIGINT))
      AND (@from IS NULL OR (ts.TimeSheetDate >= @from AND ts.TimeSheetDate <= @to))
    ORDER BY u.user_name, ts.TimeSheetDate;
END
GO

CREATE PROCEDURE dbo.ExportOutOfScopeTasks_ByUser
    @User_Id NVARCHAR(50), @StartDate DATETIME, @EndDate DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    SELECT u.user_name AS Employee, CONVERT(VARCHAR(10), ts.TimeSheetDate, 101) AS [Date], c.ClientTimesheet AS Client,
           t.TaskDescription AS Task, ts.No_Of_Hours AS Hours, ts.Invoice_Hours AS [Invoice Hours],
           ts.Invoice_Description AS [Invoice Description], ts.Invoice_Status AS [Invoice Status]
    FROM dbo.ZALREVIA_TimeSheet ts
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = ts.User_Id
    LEFT JOIN dbo.Zalrevia_ClientTimeSheet c ON c.ID = ts.Client
    LEFT JOIN dbo.Zalrevia_Task t ON t.TaskID = ts.Task
    WHERE ts.User_Id = CAST(@User_Id AS BIGINT)
      AND ts.TimeSheetDate >= CAST(@StartDate AS DATE) AND ts.TimeSheetDate <= CAST(@EndDate AS DATE)
    ORDER BY ts.TimeSheetDate;
END
GO
