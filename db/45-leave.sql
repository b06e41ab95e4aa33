-- Leave (time off), leave balances, holidays, availability history.
-- Users (ZALREVIA_User) and the availability table come from 10-shell; timesheet rows from 40-timesheet.

CREATE TABLE dbo.ZALREVIA_Holidays (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    [Date] DATE NOT NULL,
    Location NVARCHAR(50) NOT NULL,
    [Description] NVARCHAR(255) NULL
);
GO

CREATE TABLE dbo.ZALREVIA_LeaveCategory (
    Id INT PRIMARY KEY,
    Name NVARCHAR(100) NOT NULL,
    BalanceColumn NVARCHAR(50) NOT NULL
);
GO

CREATE TABLE dbo.ZALREVIA_LeaveShowTime (
    Id INT PRIMARY KEY,
    Name NVARCHAR(50) NOT NULL
);
GO

CREATE TABLE dbo.ZALREVIA_EmployeeLeaves (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    UserId BIGINT NOT NULL,
    FromTime DATETIME NOT NULL,
    ToTime DATETIME NOT NULL,
    CreatedAt DATETIME NOT NULL DEFAULT GETDATE(),
    IsFullDay BIT NOT NULL DEFAULT 1,
    IsDirect BIT NOT NULL DEFAULT 0,
    ApprovalStatus NVARCHAR(50) NOT NULL DEFAULT 'Pending',
    CategoryId INT NOT NULL,
    CategoryName NVARCHAR(100) NULL,
    ShowTimeAsId INT NULL,
    ShowTimeAsName NVARCHAR(50) NULL,
    Subject NVARCHAR(255) NULL,
    [Description] NVARCHAR(MAX) NULL,
    EmpAvailableBalance DECIMAL(10,2) NULL,
    EmpAppliedLeaves DECIMAL(10,2) NOT NULL DEFAULT 0,
    EmpNewBalance DECIMAL(10,2) NULL,
    UserEmail NVARCHAR(256) NULL,
    PTOType NVARCHAR(100) NULL,
    SubmittedBy BIGINT NULL,
    ApprovedBy NVARCHAR(200) NULL,
    ApprovedOn DATETIME NULL,
    IsPaid BIT NULL,
    RejectionReason NVARCHAR(MAX) NULL
);
GO

CREATE TABLE dbo.Employee_LeaveBalance (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    UserEmail NVARCHAR(256) NOT NULL,
    Vacation DECIMAL(10,2) NULL,
    Bereavement DECIMAL(10,2) NULL,
    [Jury Duty] DECIMAL(10,2) NULL,
    [Sick Time Off] DECIMAL(10,2) NULL,
    [Unpaid Time Off] DECIMAL(10,2) NULL,
    [Paid Timeoff by Management] DECIMAL(10,2) NULL,
    [NY Unpaid Sick Leave] DECIMAL(10,2) NULL
);
GO

CREATE TABLE dbo.Zalrevia_LeaveEntitlements (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    PositionTitle NVARCHAR(200) NOT NULL,
    Vacation DECIMAL(10,2) NULL,
    Bereavement DECIMAL(10,2) NULL,
    [Jury Duty] DECIMAL(10,2) NULL,
    [Sick Time Off] DECIMAL(10,2) NULL
);
GO

-- ===== Seed =====
INSERT INTO dbo.ZALREVIA_LeaveCategory (Id, Name, BalanceColumn) VALUES (1, N'Vacation (Paid Time Off)', N'Vacation');
INSERT INTO dbo.ZALREVIA_LeaveCategory (Id, Name, BalanceColumn) VALUES (2, N'Bereavement', N'Bereavement');
INSERT INTO dbo.ZALREVIA_LeaveCategory (Id, Name, BalanceColumn) VALUES (3, N'Jury Duty', N'Jury Duty');
INSERT INTO dbo.ZALREVIA_LeaveCategory (Id, Name, BalanceColumn) VALUES (4, N'Sick Time Off', N'Sick Time Off');
INSERT INTO dbo.ZALREVIA_LeaveCategory (Id, Name, BalanceColumn) VALUES (8, N'Unpaid Time Off', N'Unpaid Time Off');
INSERT INTO dbo.ZALREVIA_LeaveCategory (Id, Name, BalanceColumn) VALUES (10, N'Paid Timeoff by Management', N'Paid Timeoff by Management');
GO
INSERT INTO dbo.ZALREVIA_LeaveShowTime (Id, Name) VALUES (1, N'Out of Office');
INSERT INTO dbo.ZALREVIA_LeaveShowTime (Id, Name) VALUES (2, N'Busy');
INSERT INTO dbo.ZALREVIA_LeaveShowTime (Id, Name) VALUES (3, N'Tentative');
INSERT INTO dbo.ZALREVIA_LeaveShowTime (Id, Name) VALUES (4, N'Free');
GO
INSERT INTO dbo.Zalrevia_LeaveEntitlements (PositionTitle, Vacation, Bereavement, [Jury Duty], [Sick Time Off]) VALUES (N'Administrator', 120, 24, 40, 40);
INSERT INTO dbo.Zalrevia_LeaveEntitlements (PositionTitle, Vacation, Bereavement, [Jury Duty], [Sick Time Off]) VALUES (N'Tax Manager', 120, 24, 40, 40);
INSERT INTO dbo.Zalrevia_LeaveEntitlements (PositionTitle, Vacation, Bereavement, [Jury Duty], [Sick Time Off]) VALUES (N'Tax Associate', 80, 24, 40, 40);
INSERT INTO dbo.Zalrevia_LeaveEntitlements (PositionTitle, Vacation, Bereavement, [Jury Duty], [Sick Time Off]) VALUES (N'Staff', 80, 24, 40, 40);
GO
INSERT INTO dbo.ZALREVIA_Holidays ([Date], Location, [Description]) VALUES ('2025-12-25', N'USA', N'Christmas Day');
INSERT INTO dbo.ZALREVIA_Holidays ([Date], Location, [Description]) VALUES ('2026-01-01', N'USA', N'New Year''s Day');
INSERT INTO dbo.ZALREVIA_Holidays ([Date], Location, [Description]) VALUES ('2026-05-25', N'USA', N'Memorial Day');
INSERT INTO dbo.ZALREVIA_Holidays ([Date], Location, [Description]) VALUES ('2026-07-03', N'USA', N'Independence Day (observed)');
INSERT INTO dbo.ZALREVIA_Holidays ([Date], Location, [Description]) VALUES ('2026-09-07', N'USA', N'Labor Day');
INSERT INTO dbo.ZALREVIA_Holidays ([Date], Location, [Description]) VALUES ('2026-11-26', N'USA', N'Thanksgiving Day');
INSERT INTO dbo.ZALREVIA_Holidays ([Date], Location, [Description]) VALUES ('2026-12-25', N'USA', N'Christmas Day');
INSERT INTO dbo.ZALREVIA_Holidays ([Date], Location, [Description]) VALUES ('2026-02-05', N'Pakistan', N'Kashmir Day');
INSERT INTO dbo.ZALREVIA_Holidays ([Date], Location, [Description]) VALUES ('2026-08-14', N'Pakistan', N'Independence Day');
GO
-- One balance row per seeded user, from the entitlement of the user's position (80 h vacation otherwise).
INSERT INTO dbo.Employee_LeaveBalance (UserEmail, Vacation, Bereavement, [Jury Duty], [Sick Time Off], [Unpaid Time Off], [Paid Timeoff by Management])
SELECT u.Email_id, ISNULL(e.Vacation, 80), ISNULL(e.Bereavement, 24), ISNULL(e.[Jury Duty], 40), ISNULL(e.[Sick Time Off], 40), 0, 0
FROM dbo.ZALREVIA_User u
LEFT JOIN dbo.Zalrevia_LeaveEntitlements e ON e.PositionTitle = u.JobTitle
WHERE u.Email_id IS NOT NULL;
GO

-- Sidebar menus of this area and the roles that see them (pages not listed open for every signed-in role).
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuTimeOff', N'grpLeave', N'Time Off', N'/Timesheet/TimeOff.aspx', N'fa fa-plane', NULL, 1, 1, 0, 1);
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimeOff', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimeOff', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimeOff', N'User');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimeOff', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimeOff', N'Accountant');
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuTimeOutRequest', N'grpLeave', N'Time Off Request', N'/Timesheet/TimeOutRequest.aspx', N'fa fa-paper-plane', NULL, 2, 1, 0, 1);
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimeOutRequest', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimeOutRequest', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimeOutRequest', N'User');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimeOutRequest', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTimeOutRequest', N'Accountant');
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuManageTimeOff', N'grpLeave', N'Manage Time Off', N'/Timesheet/ManageTimeOutRequest.aspx', N'fa fa-check-square-o', NULL, 3, 1, 0, 1);
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuManageTimeOff', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuManageTimeOff', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuManageTimeOff', N'HR');
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuLeaveBalance', N'grpLeave', N'Leave Balances', N'/Timesheet/LeaveBalance.aspx', N'fa fa-balance-scale', NULL, 4, 1, 0, 1);
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuLeaveBalance', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuLeaveBalance', N'HR');
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuLeaveCalendar', N'grpLeave', N'Leave Calendar', N'/Timesheet/LeaveCalendar.aspx', N'fa fa-calendar', NULL, 5, 1, 0, 1);
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuLeaveCalendar', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuLeaveCalendar', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuLeaveCalendar', N'User');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuLeaveCalendar', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuLeaveCalendar', N'Accountant');
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuHolidayCalendar', N'grpLeave', N'Holiday Calendar', N'/Calendar/HolidayCalendar.aspx', N'fa fa-calendar-o', NULL, 6, 1, 0, 1);
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuHolidayCalendar', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuHolidayCalendar', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuHolidayCalendar', N'User');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuHolidayCalendar', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuHolidayCalendar', N'Accountant');
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuCalendar', N'grpLeave', N'Holidays and Leaves', N'/Calendar/Calendar.aspx', N'fa fa-calendar-check-o', NULL, 7, 1, 0, 1);
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuCalendar', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuCalendar', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuCalendar', N'User');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuCalendar', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuCalendar', N'Accountant');
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuUserStatus', N'grpLeave', N'Availability', N'/Timesheet/UserStatus.aspx', N'fa fa-user-circle', NULL, 8, 1, 0, 1);
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuUserStatus', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuUserStatus', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuUserStatus', N'User');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuUserStatus', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuUserStatus', N'Accountant');
GO

-- ===== Lookups =====
-- Names carry the year as a 5-character prefix ("2026 Vacation (Paid Time Off)"); callers cut it off.
CREATE PROCEDURE dbo.GetLeaveCategory
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CONVERT(VARCHAR(4), DATEPART(YEAR, GETDATE())) + ' ' + Name AS Name, Id
    FROM dbo.ZALREVIA_LeaveCategory ORDER BY Id;
END
GO

CREATE PROCEDURE dbo.GetLeaveCategoryByUserID
    @UserId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CONVERT(VARCHAR(4), DATEPART(YEAR, GETDATE())) + ' ' + Name AS Name, Id
    FROM dbo.ZALREVIA_LeaveCategory WHERE Id <> 10 ORDER BY Id;
END
GO

CREATE PROCEDURE dbo.GetLeaveShowTime
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Name, Id FROM dbo.ZALREVIA_LeaveShowTime ORDER BY Id;
END
GO

-- ===== Holidays (HolidayClass, calendars) =====
CREATE PROCEDURE dbo.GetHolidaysLeaves
AS
BEGIN
    SET NOCOUNT ON;
    SELECT h.ID AS Id, h.Location, CAST(h.[Date] AS DATETIME) AS [Date], h.[Description], 'Holiday' AS EventType,
           CAST(NULL AS INT) AS UserId, CAST(NULL AS NVARCHAR(200)) AS EmployeeName,
           CAST(NULL AS NVARCHAR(100)) AS CategoryName, CAST(NULL AS NVARCHAR(50)) AS ApprovalStatus
    FROM dbo.ZALREVIA_Holidays h
    UNION ALL
    SELECT l.Id, u.Country, l.FromTime, ISNULL(l.Subject, ''), 'Leave',
           CAST(l.UserId AS INT), u.user_name, l.CategoryName, l.ApprovalStatus
    FROM dbo.ZALREVIA_EmployeeLeaves l
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = l.UserId
    WHERE l.ApprovalStatus IN ('Approved', 'Pending')
    ORDER BY 3;
END
GO

CREATE PROCEDURE dbo.InsertHoliday
    @Date DATETIME, @Location NVARCHAR(50), @Description NVARCHAR(255) = NULL
AS
BEGIN
    INSERT INTO dbo.ZALREVIA_Holidays ([Date], Location, [Description]) VALUES (CAST(@Date AS DATE), @Location, @Description);
END
GO

CREATE PROCEDURE dbo.DeleteHolidayById
    @Id INT
AS
BEGIN
    DELETE FROM dbo.ZALREVIA_Holidays WHERE ID = @Id;
END
GO

CREATE PROCEDURE dbo.sp_Leave_GetHolidayDates
    @UserId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT h.[Date] AS HolidayDate
    FROM dbo.ZALREVIA_Holidays h
    INNER JOIN dbo.ZALREVIA_User u ON h.Location = u.Country
    WHERE u.user_id = @UserId;
END
GO

-- ===== Requests =====
CREATE PROCEDURE dbo.InsertEmployeeLeave
    @UserId BIGINT, @FromTime NVARCHAR(50), @ToTime NVARCHAR(50), @CreatedAt DATETIME = NULL,
    @IsFullDay BIT = 1, @IsDirect BIT = 0, @ApprovalStatus NVARCHAR(50) = 'Pending', @CategoryId INT,
    @CategoryName NVARCHAR(100) = NULL, @ShowTimeAsId INT = NULL, @ShowTimeAsName NVARCHAR(50) = NULL,
    @Subject NVARCHAR(255) = NULL, @Description NVARCHAR(MAX) = NULL,
    @EmpAvailableBalance DECIMAL(10,2) = NULL, @EmpAppliedLeaves DECIMAL(10,2) = 0, @EmpNewBalance DECIMAL(10,2) = NULL,
    @UserEmail NVARCHAR(256) = NULL, @PTOType NVARCHAR(100) = NULL, @SubmittedBy BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @from DATETIME = CONVERT(DATETIME, @FromTime, 101);
    DECLARE @to DATETIME = CONVERT(DATETIME, @ToTime, 101);
    IF @IsFullDay = 1 SET @to = DATEADD(SECOND, -1, DATEADD(DAY, 1, CAST(CAST(@to AS DATE) AS DATETIME)));
    INSERT INTO dbo.ZALREVIA_EmployeeLeaves (UserId, FromTime, ToTime, CreatedAt, IsFullDay, IsDirect, ApprovalStatus, CategoryId,
        CategoryName, ShowTimeAsId, ShowTimeAsName, Subject, [Description], EmpAvailableBalance, EmpAppliedLeaves, EmpNewBalance,
        UserEmail, PTOType, SubmittedBy)
    VALUES (@UserId, @from, @to, ISNULL(@CreatedAt, GETDATE()), @IsFullDay, @IsDirect, @ApprovalStatus, @CategoryId,
        @CategoryName, @ShowTimeAsId, @ShowTimeAsName, @Subject, @Description, @EmpAvailableBalance, @EmpAppliedLeaves, @EmpNewBalance,
        @UserEmail, @PTOType, @SubmittedBy);
    -- The requested hours leave the balance now; withdraw and reject give them back.
    IF @CategoryId = 1 UPDATE dbo.Employee_LeaveBalance SET Vacation = ISNULL(Vacation, 0) - @EmpAppliedLeaves WHERE UserEmail = @UserEmail;
    IF @CategoryId = 2 UPDATE dbo.Employee_LeaveBalance SET Bereavement = ISNULL(Bereavement, 0) - @EmpAppliedLeaves WHERE UserEmail = @UserEmail;
    IF @CategoryId = 3 UPDATE dbo.Employee_LeaveBalance SET [Jury Duty] = ISNULL([Jury Duty], 0) - @EmpAppliedLeaves WHERE UserEmail = @UserEmail;
    IF @CategoryId = 4 UPDATE dbo.Employee_LeaveBalance SET [Sick Time Off] = ISNULL([Sick Time Off], 0) - @EmpAppliedLeaves WHERE UserEmail = @UserEmail;
    IF @CategoryId = 8 UPDATE dbo.Employee_LeaveBalance SET [Unpaid Time Off] = ISNULL([Unpaid Time Off], 0) - @EmpAppliedLeaves WHERE UserEmail = @UserEmail;
    IF @CategoryId = 10 UPDATE dbo.Employee_LeaveBalance SET [Paid Timeoff by Management] = ISNULL([Paid Timeoff by Management], 0) - @EmpAppliedLeaves WHERE UserEmail = @UserEmail;
END
GO

CREATE PROCEDURE dbo.sp_LeaveBalance_Update
    @UserId INT, @LeaveCategoryId INT, @Hours DECIMAL(10,2)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @email NVARCHAR(256) = (SELECT TOP 1 Email_id FROM dbo.ZALREVIA_User WHERE user_id = @UserId);
    IF @LeaveCategoryId = 1 UPDATE dbo.Employee_LeaveBalance SET Vacation = ISNULL(Vacation, 0) + @Hours WHERE UserEmail = @email;
    IF @LeaveCategoryId = 2 UPDATE dbo.Employee_LeaveBalance SET Bereavement = ISNULL(Bereavement, 0) + @Hours WHERE UserEmail = @email;
    IF @LeaveCategoryId = 3 UPDATE dbo.Employee_LeaveBalance SET [Jury Duty] = ISNULL([Jury Duty], 0) + @Hours WHERE UserEmail = @email;
    IF @LeaveCategoryId = 4 UPDATE dbo.Employee_LeaveBalance SET [Sick Time Off] = ISNULL([Sick Time Off], 0) + @Hours WHERE UserEmail = @email;
    IF @LeaveCategoryId = 8 UPDATE dbo.Employee_LeaveBalance SET [Unpaid Time Off] = ISNULL([Unpaid Time Off], 0) + @Hours WHERE UserEmail = @email;
    IF @LeaveCategoryId = 10 UPDATE dbo.Employee_LeaveBalance SET [Paid Timeoff by Management] = ISNULL([Paid Timeoff by Management], 0) + @Hours WHERE UserEmail = @email;
END
GO

CREATE PROCEDURE dbo.sp_Leave_GetDetails
    @ApplicationId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, UserId, CategoryId AS CategoryID, EmpAppliedLeaves
    FROM dbo.ZALREVIA_EmployeeLeaves
    WHERE Id = @ApplicationId AND ApprovalStatus NOT IN ('Withdrawn', 'Rejected');
END
GO

CREATE PROCEDURE dbo.sp_Leave_Withdraw
    @ApplicationId INT
AS
BEGIN
    UPDATE dbo.ZALREVIA_EmployeeLeaves SET ApprovalStatus = 'Withdrawn' WHERE Id = @ApplicationId;
END
GO

CREATE PROCEDURE dbo.sp_User_GetEmailById
    @UserId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Email_id FROM dbo.ZALREVIA_User WHERE user_id = @UserId;
END
GO

CREATE PROCEDURE dbo.sp_Leave_GetConflictingDates
    @UserId INT, @CheckDate DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id FROM dbo.ZALREVIA_EmployeeLeaves
    WHERE UserId = @UserId
      AND CAST(@CheckDate AS DATE) >= CAST(FromTime AS DATE) AND CAST(@CheckDate AS DATE) <= CAST(ToTime AS DATE)
      AND ApprovalStatus NOT IN ('Withdrawn', 'Rejected');
END
GO

CREATE PROCEDURE dbo.sp_Leave_GetDetailsWithUser
    @Id BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT l.FromTime, l.ToTime, u.user_name, u.Email_id AS Email_ID, l.CategoryName
    FROM dbo.ZALREVIA_EmployeeLeaves l
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = l.UserId
    WHERE l.Id = @Id;
END
GO

-- Own requests (TimeOutRequest page, UserTimeOutRequest control).
CREATE PROCEDURE dbo.GetUserLeaveStatusByUserId
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT l.Id, l.FromTime AS FromDate, l.ToTime AS ToDate,
           CONVERT(VARCHAR(10), l.FromTime, 101) AS FromText, CONVERT(VARCHAR(10), l.ToTime, 101) AS ToText,
           l.ApprovalStatus, ISNULL(l.CategoryName, '') AS CategoryName, ISNULL(l.Subject, '') AS Subject,
           l.EmpAppliedLeaves, ISNULL(l.RejectionReason, '') AS RejectionReason
    FROM dbo.ZALREVIA_EmployeeLeaves l
    WHERE l.UserId = @UserId
    ORDER BY l.FromTime DESC;
END
GO

-- Requests to approve: all for Admin (@ManagerID NULL), else the manager's team.
CREATE PROCEDURE dbo.GetAllUserLeaves
    @ManagerID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT l.Id AS ID, l.UserId, u.Email_id AS email_id,
           CONVERT(VARCHAR(10), l.FromTime, 101) + CASE WHEN l.IsFullDay = 1 THEN '' ELSE ' ' + CONVERT(VARCHAR(5), l.FromTime, 108) END AS UserFromTime,
           CONVERT(VARCHAR(10), l.ToTime, 101) + CASE WHEN l.IsFullDay = 1 THEN '' ELSE ' ' + CONVERT(VARCHAR(5), l.ToTime, 108) END AS UserToTime,
           u.user_name AS UserName,
           CONVERT(VARCHAR(10), l.FromTime, 101) AS FromTime, CONVERT(VARCHAR(10), l.ToTime, 101) AS ToTime,
           CONVERT(VARCHAR(5), l.FromTime, 108) AS FromClock, CONVERT(VARCHAR(5), l.ToTime, 108) AS ToClock,
           ISNULL(l.CategoryName, '') AS CategoryName, ISNULL(l.PTOType, '') AS BaseCategoryName, l.CategoryId,
           l.ApprovalStatus, l.EmpAppliedLeaves, ISNULL(l.Subject, '') AS Subject, ISNULL(l.[Description], '') AS [Description],
           ISNULL(l.ApprovedBy, '') AS ApprovedBy
    FROM dbo.ZALREVIA_EmployeeLeaves l
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = l.UserId
    WHERE l.ApprovalStatus <> 'Withdrawn'
      AND (@ManagerID IS NULL OR u.ManagerId = @ManagerID)
    ORDER BY CASE WHEN l.ApprovalStatus = 'Pending' THEN 0 ELSE 1 END, l.FromTime DESC;
END
GO

CREATE PROCEDURE dbo.UpdateLeaveApprovalStatus
    @Id INT, @Status NVARCHAR(50), @ApprovedBy NVARCHAR(200) = NULL, @RejectionReason NVARCHAR(MAX) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @old NVARCHAR(50), @uid BIGINT, @cat INT, @hrs DECIMAL(10,2);
    SELECT @old = ApprovalStatus, @uid = UserId, @cat = CategoryId, @hrs = EmpAppliedLeaves FROM dbo.ZALREVIA_EmployeeLeaves WHERE Id = @Id;
    UPDATE dbo.ZALREVIA_EmployeeLeaves
    SET ApprovalStatus = @Status, ApprovedBy = @ApprovedBy, ApprovedOn = GETDATE(), RejectionReason = @RejectionReason
    WHERE Id = @Id;
    -- A rejected request gives its hours back once.
    IF @Status = 'Rejected' AND @old <> 'Rejected'
        EXEC dbo.sp_LeaveBalance_Update @UserId = @uid, @LeaveCategoryId = @cat, @Hours = @hrs;
END
GO

-- Approval side effect: one timesheet row per working day of the leave (client 'Time Off', task of the category).
CREATE PROCEDURE dbo.UpdateLeaveApprovalStatusx
    @Id INT, @Status NVARCHAR(50), @ApprovedBy NVARCHAR(200) = NULL, @RejectionReason NVARCHAR(MAX) = NULL
AS
BEGIN
    DECLARE @uid BIGINT, @from DATE, @to DATE, @hrs DECIMAL(10,2), @desc NVARCHAR(255), @full BIT;
    SELECT @uid = UserId, @from = CAST(FromTime AS DATE), @to = CAST(ToTime AS DATE), @hrs = EmpAppliedLeaves,
           @desc = ISNULL(CategoryName, 'Time Off'), @full = IsFullDay
    FROM dbo.ZALREVIA_EmployeeLeaves WHERE Id = @Id;
    IF @uid IS NULL OR @Status <> 'Approved' RETURN;
    DELETE FROM dbo.ZALREVIA_TimeSheet WHERE LeaveId = @Id;
    DECLARE @client INT = (SELECT TOP 1 ID FROM dbo.Zalrevia_ClientTimeSheet WHERE ClientTimesheet = 'Time Off');
    DECLARE @task INT = (SELECT TOP 1 TaskID FROM dbo.Zalrevia_Task WHERE TaskCategory LIKE '%NonChg%' OR TaskDescription LIKE 'NonChg%' ORDER BY TaskID);
    DECLARE @days INT = 0, @d DATE = @from;
    WHILE @d <= @to
    BEGIN
        IF DATEPART(WEEKDAY, @d) NOT IN (1, 7) SET @days = @days + 1;
        SET @d = DATEADD(DAY, 1, @d);
    END
    IF @days = 0 RETURN;
    SET @d = @from;
    WHILE @d <= @to
    BEGIN
        IF DATEPART(WEEKDAY, @d) NOT IN (1, 7)
            INSERT INTO dbo.ZALREVIA_TimeSheet (User_Id, Client, Project, Task, TimeSheetDate, No_Of_Hours, [Status], Chargeable, [Description], SubmittedBy, LeaveId)
            VALUES (@uid, @client, 'Project 2025', @task, @d, CAST(@hrs / @days AS DECIMAL(10,2)), 'In Progress', '0', @desc, @uid, @Id);
        SET @d = DATEADD(DAY, 1, @d);
    END
END
GO

CREATE PROCEDURE dbo.DeleteApprovedLeaveTimeSheet
    @Id INT
AS
BEGIN
    DELETE FROM dbo.ZALREVIA_TimeSheet WHERE LeaveId = @Id;
END
GO

-- Paid-by-management approval: row count must reach the caller.
CREATE PROCEDURE dbo.UpdatePaidLeaveApproval
    @Id INT, @Status NVARCHAR(50), @ApprovedBy NVARCHAR(200) = NULL
AS
BEGIN
    UPDATE dbo.ZALREVIA_EmployeeLeaves
    SET ApprovalStatus = @Status, ApprovedBy = @ApprovedBy, ApprovedOn = GETDATE(), IsPaid = 1
    WHERE Id = @Id;
END
GO

CREATE PROCEDURE dbo.UpdateEmployeeLeaveBalanceByUserID
    @UserID INT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @uid BIGINT, @cat INT, @hrs DECIMAL(10,2);
    SELECT @uid = UserId, @cat = CategoryId, @hrs = EmpAppliedLeaves FROM dbo.ZALREVIA_EmployeeLeaves WHERE Id = @UserID;
    IF @uid IS NOT NULL EXEC dbo.sp_LeaveBalance_Update @UserId = @uid, @LeaveCategoryId = @cat, @Hours = @hrs;
END
GO

-- Admin edit of dates and hours; the balance moves by the difference.
CREATE PROCEDURE dbo.UpdateLeaveBalanceByAdmin
    @LeaveId BIGINT, @NewFrom DATETIME, @NewTo DATETIME, @OldApplied DECIMAL(10,2), @NewApplied DECIMAL(10,2),
    @Description NVARCHAR(MAX) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @uid BIGINT, @cat INT;
    DECLARE @diff DECIMAL(10,2) = @OldApplied - @NewApplied;
    SELECT @uid = UserId, @cat = CategoryId FROM dbo.ZALREVIA_EmployeeLeaves WHERE Id = @LeaveId;
    UPDATE dbo.ZALREVIA_EmployeeLeaves
    SET FromTime = @NewFrom, ToTime = @NewTo, EmpAppliedLeaves = @NewApplied,
        [Description] = ISNULL(@Description, [Description])
    WHERE Id = @LeaveId;
    IF @uid IS NOT NULL AND @diff <> 0
        EXEC dbo.sp_LeaveBalance_Update @UserId = @uid, @LeaveCategoryId = @cat, @Hours = @diff;
END
GO

-- Entitlement (column 0) and current balance (column 1) of one category.
CREATE PROCEDURE dbo.GetEmployeeLeaveComparison
    @UserId BIGINT, @LeaveCategoryId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CASE @LeaveCategoryId WHEN 1 THEN ISNULL(e.Vacation, 80) WHEN 2 THEN ISNULL(e.Bereavement, 24)
                WHEN 3 THEN ISNULL(e.[Jury Duty], 40) WHEN 4 THEN ISNULL(e.[Sick Time Off], 40) ELSE 0 END AS DefaultBalance,
           CASE @LeaveCategoryId WHEN 1 THEN ISNULL(b.Vacation, ISNULL(e.Vacation, 80)) WHEN 2 THEN ISNULL(b.Bereavement, ISNULL(e.Bereavement, 24))
                WHEN 3 THEN ISNULL(b.[Jury Duty], ISNULL(e.[Jury Duty], 40)) WHEN 4 THEN ISNULL(b.[Sick Time Off], ISNULL(e.[Sick Time Off], 40))
                WHEN 8 THEN ISNULL(b.[Unpaid Time Off], 0) WHEN 10 THEN ISNULL(b.[Paid Timeoff by Management], 0) ELSE 0 END AS EmployeeBalance
    FROM dbo.ZALREVIA_User u
    LEFT JOIN dbo.Zalrevia_LeaveEntitlements e ON e.PositionTitle = u.JobTitle
    LEFT JOIN dbo.Employee_LeaveBalance b ON b.UserEmail = u.Email_id
    WHERE u.user_id = @UserId;
END
GO

CREATE PROCEDURE dbo.sp_GetLeaveEntitlements_Pivot
AS
BEGIN
    SET NOCOUNT ON;
    SELECT PositionTitle, Vacation, Bereavement, [Jury Duty], [Sick Time Off] FROM dbo.Zalrevia_LeaveEntitlements ORDER BY PositionTitle;
END
GO

-- Balance matrix of @Year: per category JSON {"A":allotted,"U":used,"B":balance}; used = approved hours of the year.
CREATE PROCEDURE dbo.sp_GetLeaveBalancePivot
    @Year INT, @UserId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT x.EmpName AS [Employee Name],
           '{"A":' + CONVERT(VARCHAR(20), x.AV) + ',"U":' + CONVERT(VARCHAR(20), x.UV) + ',"B":' + CONVERT(VARCHAR(20), x.AV - x.UV) + '}' AS Vacation,
           '{"A":' + CONVERT(VARCHAR(20), x.AB) + ',"U":' + CONVERT(VARCHAR(20), x.UB) + ',"B":' + CONVERT(VARCHAR(20), x.AB - x.UB) + '}' AS Bereavement,
           '{"A":' + CONVERT(VARCHAR(20), x.AJ) + ',"U":' + CONVERT(VARCHAR(20), x.UJ) + ',"B":' + CONVERT(VARCHAR(20), x.AJ - x.UJ) + '}' AS [Jury Duty],
           '{"A":' + CONVERT(VARCHAR(20), x.AS1) + ',"U":' + CONVERT(VARCHAR(20), x.US1) + ',"B":' + CONVERT(VARCHAR(20), x.AS1 - x.US1) + '}' AS [Sick Time Off],
           '{"A":0,"U":' + CONVERT(VARCHAR(20), x.UU) + ',"B":0}' AS [Unpaid Time Off]
    FROM (
        SELECT u.user_name AS EmpName,
               ISNULL(e.Vacation, 80) AS AV, ISNULL(e.Bereavement, 24) AS AB, ISNULL(e.[Jury Duty], 40) AS AJ, ISNULL(e.[Sick Time Off], 40) AS AS1,
               ISNULL((SELECT SUM(l.EmpAppliedLeaves) FROM dbo.ZALREVIA_EmployeeLeaves l WHERE l.UserId = u.user_id AND l.CategoryId = 1 AND l.ApprovalStatus = 'Approved' AND DATEPART(YEAR, l.FromTime) = @Year), 0) AS UV,
               ISNULL((SELECT SUM(l.EmpAppliedLeaves) FROM dbo.ZALREVIA_EmployeeLeaves l WHERE l.UserId = u.user_id AND l.CategoryId = 2 AND l.ApprovalStatus = 'Approved' AND DATEPART(YEAR, l.FromTime) = @Year), 0) AS UB,
               ISNULL((SELECT SUM(l.EmpAppliedLeaves) FROM dbo.ZALREVIA_EmployeeLeaves l WHERE l.UserId = u.user_id AND l.CategoryId = 3 AND l.ApprovalStatus = 'Approved' AND DATEPART(YEAR, l.FromTime) = @Year), 0) AS UJ,
               ISNULL((SELECT SUM(l.EmpAppliedLeaves) FROM dbo.ZALREVIA_EmployeeLeaves l WHERE l.UserId = u.user_id AND l.CategoryId = 4 AND l.ApprovalStatus = 'Approved' AND DATEPART(YEAR, l.FromTime) = @Year), 0) AS US1,
               ISNULL((SELECT SUM(l.EmpAppliedLeaves) FROM dbo.ZALREVIA_EmployeeLeaves l WHERE l.UserId = u.user_id AND l.CategoryId = 8 AND l.ApprovalStatus = 'Approved' AND DATEPART(YEAR, l.FromTime) = @Year), 0) AS UU
        FROM dbo.ZALREVIA_User u
        LEFT JOIN dbo.Zalrevia_LeaveEntitlements e ON e.PositionTitle = u.JobTitle
        WHERE ISNULL(u.Role, '') <> 'Removed' AND (@UserId IS NULL OR u.user_id = @UserId)
    ) x
    ORDER BY x.EmpName;
END
GO

-- ===== Availability history (UserCalendar, AvailabilityService) =====
CREATE PROCEDURE dbo.GetEmployeeAvailabilityRecords
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CAST(a.Id AS INT) AS Id, CAST(a.UserId AS BIGINT) AS UserId, a.AvailabilityStatus,
           CONVERT(VARCHAR(16), a.FromTime, 120) AS FromTime, CONVERT(VARCHAR(16), a.ToTime, 120) AS ToTime, a.CreatedAt
    FROM dbo.ZALREVIA_EmployeeAvailability a
    WHERE a.UserId = @UserId
    ORDER BY a.CreatedAt DESC;
END
GO
