-- Settings: task categories, dependency clients, master tasks, leave balances, approval e-mail preferences,
-- e-mail notification types/settings/queue, error log viewer.
-- Users (ZALREVIA_User) and the error log (ZALREVIA_ErrorLog) come from 10-shell; leave balances
-- (Employee_LeaveBalance) from 45-leave.

CREATE TABLE dbo.ZALREVIA_TaskCategoryCode (
    category_id INT PRIMARY KEY,
    category_name NVARCHAR(100) NOT NULL
);
GO

CREATE TABLE dbo.ZALREVIA_TaskDependency (
    DependencyID INT IDENTITY(1,1) PRIMARY KEY,
    CompanyBucket NVARCHAR(200) NOT NULL
);
GO

CREATE TABLE dbo.ZALREVIA_ApprovalEmailPreference (
    UserId INT NOT NULL,
    ModuleName NVARCHAR(20) NOT NULL,
    DeliveryMode NVARCHAR(20) NOT NULL,
    UpdatedBy INT NULL,
    UpdatedOn DATETIME NOT NULL DEFAULT GETDATE(),
    PRIMARY KEY (UserId, ModuleName)
);
GO

CREATE TABLE dbo.ZALREVIA_EmailNotificationType (
    NotificationTypeId INT IDENTITY(1,1) PRIMARY KEY,
    NotificationKey NVARCHAR(100) NOT NULL UNIQUE,
    CategoryName NVARCHAR(100) NOT NULL,
    Description NVARCHAR(500) NULL,
    IsActive BIT NOT NULL DEFAULT 1,
    SortOrder INT NULL
);
GO

CREATE TABLE dbo.ZALREVIA_EmailNotificationRoleMapping (
    NotificationTypeId INT NOT NULL,
    RoleName NVARCHAR(50) NOT NULL,
    IsAllowed BIT NOT NULL DEFAULT 1,
    PRIMARY KEY (NotificationTypeId, RoleName)
);
GO

CREATE TABLE dbo.ZALREVIA_EmailNotificationSetting (
    UserId INT NOT NULL,
    NotificationTypeId INT NOT NULL,
    IsEnabled BIT NULL,
    DeliveryMode NVARCHAR(30) NULL,
    ScheduledTime TIME(0) NULL,
    DigestDayOfWeek INT NULL,
    CreatedOn DATETIME NOT NULL DEFAULT GETDATE(),
    UpdatedOn DATETIME NULL,
    PRIMARY KEY (UserId, NotificationTypeId)
);
GO

CREATE TABLE dbo.ZALREVIA_EmailNotificationQueue (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    UserId INT NULL,
    NotificationTypeId INT NULL,
    ToEmail NVARCHAR(500) NOT NULL,
    CCEmail NVARCHAR(500) NULL,
    BCCEmail NVARCHAR(500) NULL,
    EmailSubject NVARCHAR(500) NULL,
    EmailBody NVARCHAR(MAX) NULL,
    DeliveryMode NVARCHAR(30) NULL,
    ScheduledSendOn TIME(0) NULL,
    DigestDayOfWeek INT NULL,
    IsDigestItem BIT NOT NULL DEFAULT 0,
    DigestGroupKey NVARCHAR(100) NULL,
    Status NVARCHAR(20) NOT NULL DEFAULT 'Pending',
    CreatedOn DATETIME NOT NULL DEFAULT GETDATE(),
    CreatedBy INT NULL,
    SentOn DATETIME NULL,
    ErrorMessage NVARCHAR(MAX) NULL
);
GO

-- Task categories ------------------------------------------------------------------------------------

CREATE PROCEDURE dbo.sp_Common_GetTaskCategoryCodes
AS
BEGIN
    SET NOCOUNT ON;
    SELECT category_id, category_name FROM dbo.ZALREVIA_TaskCategoryCode ORDER BY category_id;
END
GO

CREATE PROCEDURE dbo.sp_Common_GetTaskCategoryById
    @CategoryID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT category_id, category_name FROM dbo.ZALREVIA_TaskCategoryCode WHERE category_id = @CategoryID;
END
GO

CREATE PROCEDURE dbo.sp_Common_SaveTaskCategory
    @OriginalCategoryID INT = NULL,
    @CategoryID INT,
    @CategoryName NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    IF @OriginalCategoryID IS NULL
        INSERT INTO dbo.ZALREVIA_TaskCategoryCode (category_id, category_name) VALUES (@CategoryID, @CategoryName);
    ELSE
        UPDATE dbo.ZALREVIA_TaskCategoryCode SET category_id = @CategoryID, category_name = @CategoryName
        WHERE category_id = @OriginalCategoryID;
END
GO

CREATE PROCEDURE dbo.sp_Common_DeleteTaskCategory
    @CategoryID INT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.ZALREVIA_TaskCategoryCode WHERE category_id = @CategoryID;
END
GO

-- Dependency clients ---------------------------------------------------------------------------------

CREATE PROCEDURE dbo.sp_Common_GetTaskDependencies
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DependencyID, CompanyBucket FROM dbo.ZALREVIA_TaskDependency ORDER BY CompanyBucket;
END
GO

CREATE PROCEDURE dbo.sp_Common_GetTaskDependencyById
    @DependencyID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DependencyID, CompanyBucket FROM dbo.ZALREVIA_TaskDependency WHERE DependencyID = @DependencyID;
END
GO

CREATE PROCEDURE dbo.sp_Common_SaveTaskDependency
    @DependencyID INT = NULL,
    @CompanyBucket NVARCHAR(200)
AS
BEGIN
    SET NOCOUNT ON;
    IF @DependencyID IS NULL
        INSERT INTO dbo.ZALREVIA_TaskDependency (CompanyBucket) VALUES (@CompanyBucket);
    ELSE
        UPDATE dbo.ZALREVIA_TaskDependency SET CompanyBucket = @CompanyBucket WHERE DependencyID = @DependencyID;
END
GO

CREATE PROCEDURE dbo.sp_Common_DeleteTaskDependency
    @DependencyID INT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.ZALREVIA_TaskDependency WHERE DependencyID = @DependencyID;
END
GO

-- Master tasks: the task list Zalrevia_Task of 35-tasks (timesheet and project pages read it too) -----

CREATE PROCEDURE dbo.sp_Common_GetMasterTasks
AS
BEGIN
    SET NOCOUNT ON;
    SELECT t.TaskID, t.CategoryCode, c.category_name AS CategoryName, t.TaskDescription,
           t.DependencyID, d.CompanyBucket, t.Is_Active
    FROM dbo.Zalrevia_Task t
    LEFT JOIN dbo.ZALREVIA_TaskCategoryCode c ON CAST(c.category_id AS NVARCHAR(10)) = t.CategoryCode
    LEFT JOIN dbo.ZALREVIA_TaskDependency d ON d.DependencyID = t.DependencyID
    ORDER BY t.TaskID;
END
GO

CREATE PROCEDURE dbo.sp_Common_GetMasterTaskById
    @TaskID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TaskID, CategoryCode, TaskDescription, DependencyID, Is_Active
    FROM dbo.Zalrevia_Task WHERE TaskID = @TaskID;
END
GO

CREATE PROCEDURE dbo.sp_Common_GetNextMasterTaskId
    @CategoryPrefix NVARCHAR(10)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT MAX(TaskID) AS MaxTaskID
    FROM dbo.Zalrevia_Task
    WHERE LEFT(CAST(TaskID AS NVARCHAR(20)), 1) = @CategoryPrefix;
END
GO

CREATE PROCEDURE dbo.sp_Common_SaveMasterTask
    @OriginalTaskID INT = NULL,
    @TaskID INT,
    @CategoryCode NVARCHAR(10),
    @TaskDescription NVARCHAR(500),
    @DependencyID INT = NULL,
    @Is_Active BIT = 1
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @TaskCategory NVARCHAR(100) = (SELECT category_name FROM dbo.ZALREVIA_TaskCategoryCode
                                           WHERE CAST(category_id AS NVARCHAR(10)) = @CategoryCode);
    IF @OriginalTaskID IS NULL
        INSERT INTO dbo.Zalrevia_Task (TaskID, TaskCategory, CategoryCode, TaskDescription, DependencyID, Is_Active)
        VALUES (@TaskID, @TaskCategory, @CategoryCode, @TaskDescription, @DependencyID, @Is_Active);
    ELSE
        UPDATE dbo.Zalrevia_Task
        SET TaskID = @TaskID, TaskCategory = @TaskCategory, CategoryCode = @CategoryCode, TaskDescription = @TaskDescription,
            DependencyID = @DependencyID, Is_Active = @Is_Active
        WHERE TaskID = @OriginalTaskID;
END
GO

-- Leave balances (Employee_LeaveBalance of 45-leave) ------------------------------------------------

CREATE PROCEDURE dbo.GetEmployeeLeaveBalances
AS
BEGIN
    SET NOCOUNT ON;
    SELECT lb.UserEmail AS Email, u.user_name AS EmployeeName,
           lb.Vacation, lb.Bereavement, lb.[Jury Duty] AS JuryDuty, lb.[Sick Time Off] AS SickTimeOff,
           lb.[Unpaid Time Off] AS UnpaidTimeOff, lb.[Paid Timeoff by Management] AS PaidTimeoffManagement,
           ISNULL(lb.[NY Unpaid Sick Leave], 0) AS NYUnpaidSickLeave
    FROM dbo.Employee_LeaveBalance lb
    LEFT JOIN dbo.ZALREVIA_User u ON u.Email_id = lb.UserEmail
    ORDER BY u.user_name, lb.UserEmail;
END
GO

CREATE PROCEDURE dbo.UpdateEmployeeLeaveBalance
    @EmailId NVARCHAR(256),
    @Vacation DECIMAL(9,2),
    @Bereavement DECIMAL(9,2),
    @JuryDuty DECIMAL(9,2),
    @SickTimeOff DECIMAL(9,2),
    @UnpaidTimeOff DECIMAL(9,2),
    @PaidTimeoffManagement DECIMAL(9,2),
    @NYUnpaidSickLeave DECIMAL(9,2)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.Employee_LeaveBalance
    SET Vacation = @Vacation, Bereavement = @Bereavement, [Jury Duty] = @JuryDuty, [Sick Time Off] = @SickTimeOff,
        [Unpaid Time Off] = @UnpaidTimeOff, [Paid Timeoff by Management] = @PaidTimeoffManagement,
        [NY Unpaid Sick Leave] = @NYUnpaidSickLeave
    WHERE UserEmail = @EmailId;
END
GO

-- Approval e-mail preferences ------------------------------------------------------------------------

CREATE PROCEDURE dbo.GetApprovalEmailPreferencesByUserId
    @UserId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ModuleName, DeliveryMode FROM dbo.ZALREVIA_ApprovalEmailPreference WHERE UserId = @UserId;
END
GO

CREATE PROCEDURE dbo.SaveApprovalEmailPreference
    @UserId INT,
    @ModuleName NVARCHAR(20),
    @DeliveryMode NVARCHAR(20),
    @UpdatedBy INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.ZALREVIA_ApprovalEmailPreference WHERE UserId = @UserId AND ModuleName = @ModuleName)
        UPDATE dbo.ZALREVIA_ApprovalEmailPreference
        SET DeliveryMode = @DeliveryMode, UpdatedBy = @UpdatedBy, UpdatedOn = GETDATE()
        WHERE UserId = @UserId AND ModuleName = @ModuleName;
    ELSE
        INSERT INTO dbo.ZALREVIA_ApprovalEmailPreference (UserId, ModuleName, DeliveryMode, UpdatedBy, UpdatedOn)
        VALUES (@UserId, @ModuleName, @DeliveryMode, @UpdatedBy, GETDATE());
END
GO

-- Error log viewer (ZALREVIA_ErrorLog of 10-shell) -----------------------------------------------------

CREATE PROCEDURE dbo.GetErrorLogUsers
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT UserName FROM dbo.ZALREVIA_ErrorLog
    WHERE UserName IS NOT NULL AND UserName <> ''
    ORDER BY UserName;
END
GO

CREATE PROCEDURE dbo.GetErrorLogs
    @StartDate DATETIME = NULL,
    @EndDate DATETIME = NULL,
    @UserNamesCsv NVARCHAR(MAX) = NULL,
    @SearchText NVARCHAR(400) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1000 Id, ErrorDate, UserName, ErrorMessage, StackTrace
    FROM dbo.ZALREVIA_ErrorLog
    WHERE (@StartDate IS NULL OR ErrorDate >= @StartDate)
      AND (@EndDate IS NULL OR ErrorDate < DATEADD(DAY, 1, @EndDate))
      AND (@UserNamesCsv IS NULL OR UserName IN (SELECT LTRIM(RTRIM(value)) FROM STRING_SPLIT(@UserNamesCsv, ',')))
      AND (@SearchText IS NULL OR ErrorMessage LIKE '%' + @SearchText + '%' OR StackTrace LIKE '%' + @SearchText + '%')
    ORDER BY ErrorDate DESC;
END
GO

-- Seed rows ------------------------------------------------------------------------------------------

INSERT INTO dbo.ZALREVIA_TaskCategoryCode (category_id, category_name) VALUES (1, N'Tax Compliance');
INSERT INTO dbo.ZALREVIA_TaskCategoryCode (category_id, category_name) VALUES (2, N'Advisory Services');
INSERT INTO dbo.ZALREVIA_TaskCategoryCode (category_id, category_name) VALUES (3, N'Bookkeeping');
INSERT INTO dbo.ZALREVIA_TaskCategoryCode (category_id, category_name) VALUES (4, N'Administrative Tasks (NonChg)');
GO

INSERT INTO dbo.ZALREVIA_TaskDependency (CompanyBucket) VALUES (N'Client documents');
INSERT INTO dbo.ZALREVIA_TaskDependency (CompanyBucket) VALUES (N'Internal review');
INSERT INTO dbo.ZALREVIA_TaskDependency (CompanyBucket) VALUES (N'Third party');
GO

-- Notification types: the keys SendMail's queued methods pass.
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'ExpenseApproved', N'Expenses', N'An expense claim of yours was approved', 1, 1);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'ExpenseRejected', N'Expenses', N'An expense claim of yours was not approved', 1, 2);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'ExpenseRequest', N'Expenses', N'An expense claim waits for your approval', 1, 3);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'TimesheetApproved', N'Timesheet', N'Your timesheet was approved', 1, 4);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'TimesheetRejected', N'Timesheet', N'Your timesheet was rejected', 1, 5);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'TimesheetSubmitted', N'Timesheet', N'A timesheet was submitted for approval', 1, 6);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'TimesheetWithdrawal', N'Timesheet', N'A timesheet was withdrawn', 1, 7);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'GoalSubmit', N'Goals', N'Goals were submitted', 1, 8);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'GoalApproved', N'Goals', N'Your goals were approved', 1, 9);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'GoalRejected', N'Goals', N'Your goals were rejected', 1, 10);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'Evaluation Submitted To Evaluator Notification', N'Evaluation', N'An evaluation was submitted to you', 1, 11);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'Evaluation Completed Notification', N'Evaluation', N'Your evaluation was completed', 1, 12);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'TaskAssigned', N'Tasks', N'A task was assigned to you', 1, 13);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'TaskStatusUpdated', N'Tasks', N'A task status changed', 1, 14);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'SubTaskCreated', N'Tasks', N'A sub-task was created', 1, 15);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'ProjectAssigned', N'Projects', N'A project was assigned to you', 1, 16);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'ProjectCompletionAdmin', N'Projects', N'A project was completed', 1, 17);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'WaitingForPaymentProjectNotification', N'Projects', N'A project waits for payment', 1, 18);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'ProjectEFilingNotification', N'Projects', N'A project is ready for e-filing', 1, 19);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'ProjectAccountantNotification', N'Projects', N'A project service needs the accountant', 1, 20);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'MailSendToSender', N'Messages', N'Copy of a message you sent', 1, 21);
INSERT INTO dbo.ZALREVIA_EmailNotificationType (NotificationKey, CategoryName, Description, IsActive, SortOrder) VALUES (N'MailSendToReceiver', N'Messages', N'A message was sent to you', 1, 22);
GO

-- Every role may receive every notification type.
INSERT INTO dbo.ZALREVIA_EmailNotificationRoleMapping (NotificationTypeId, RoleName, IsAllowed) SELECT NotificationTypeId, N'Admin', 1 FROM dbo.ZALREVIA_EmailNotificationType;
INSERT INTO dbo.ZALREVIA_EmailNotificationRoleMapping (NotificationTypeId, RoleName, IsAllowed) SELECT NotificationTypeId, N'Manager', 1 FROM dbo.ZALREVIA_EmailNotificationType;
INSERT INTO dbo.ZALREVIA_EmailNotificationRoleMapping (NotificationTypeId, RoleName, IsAllowed) SELECT NotificationTypeId, N'User', 1 FROM dbo.ZALREVIA_EmailNotificationType;
INSERT INTO dbo.ZALREVIA_EmailNotificationRoleMapping (NotificationTypeId, RoleName, IsAllowed) SELECT NotificationTypeId, N'Hr', 1 FROM dbo.ZALREVIA_EmailNotificationType;
INSERT INTO dbo.ZALREVIA_EmailNotificationRoleMapping (NotificationTypeId, RoleName, IsAllowed) SELECT NotificationTypeId, N'Accountant', 1 FROM dbo.ZALREVIA_EmailNotificationType;
GO

-- Menus and page access ----------------------------------------------------------------------------

INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuSettings', N'grpSettings', N'Settings', N'/Settings/Settings.aspx', N'fa fa-cog', NULL, 10, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuUserPermissions', N'grpSettings', N'User Permissions', N'/Settings/UserPermissions.aspx', N'fa fa-user-secret', NULL, 11, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuMenuRoleManager', N'grpSettings', N'Menus and Roles', N'/Settings/MenuRoleManager.aspx', N'fa fa-bars', NULL, 12, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuErrorLog', N'grpSettings', N'Error Log', N'/Settings/ErrorLogViewer.aspx', N'fa fa-bug', NULL, 13, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuAuditLog', N'grpSettings', N'Audit Log', N'/Settings/AuditLogViewer.aspx', N'fa fa-history', NULL, 14, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuEmailNotifications', N'grpSettings', N'Email Notifications', N'/ManageEmailNotifications.aspx', N'fa fa-envelope', NULL, 15, 1, 0, 1);
GO
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuSettings', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuSettings', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuUserPermissions', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuMenuRoleManager', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuErrorLog', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuAuditLog', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuEmailNotifications', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuEmailNotifications', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuEmailNotifications', N'User');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuEmailNotifications', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuEmailNotifications', N'Accountant');
GO
