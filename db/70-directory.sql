-- Firm directory: firm users (ZALREVIA_User, ZALREVIA_UserManager of 10-shell), employee contacts
-- (ZALREVIA_Employee of 10-shell), removed users, company-wide leave (ZALREVIA_EmployeeLeaves and
-- Employee_LeaveBalance of 45-leave), menus and page access of the directory pages.

CREATE OR ALTER PROCEDURE dbo.GetFirmUsers
AS
BEGIN
    SET NOCOUNT ON;
    SELECT u.user_id AS User_Id, u.user_name AS User_Name, u.Preferred_name, u.Email_id AS Email_Id, u.JobTitle,
           u.BusinessContact, u.MobileContact, u.BusinessAddress, u.StateZip, u.Country, u.Role, u.MinHrs, u.UserType,
           u.HiringDate, u.lastPromotionDate, u.AccountLocked, u.Exception_Granted, u.IsEvaluator, u.Status, u.LastWorkingDay
    FROM dbo.ZALREVIA_User u
    WHERE ISNULL(u.Role, '') <> 'Removed'
    ORDER BY u.user_name;
END
GO

CREATE OR ALTER PROCEDURE dbo.GetFirmUsersById
    @User_Id INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT u.user_id AS User_Id, u.user_name AS User_Name, u.Preferred_name, u.Email_id AS Email_Id, u.JobTitle,
           u.BusinessContact, u.MobileContact, u.BusinessAddress, u.StateZip, u.Country, u.Role, u.MinHrs, u.UserType,
           u.HiringDate, u.lastPromotionDate, u.AccountLocked, u.Exception_Granted, u.IsEvaluator, u.Status, u.LastWorkingDay
    FROM dbo.ZALREVIA_User u
    WHERE u.user_id = @User_Id;
END
GO

CREATE OR ALTER PROCEDURE dbo.sp_User_GetExceptionGrantedMap
AS
BEGIN
    SET NOCOUNT ON;
    SELECT user_id, Exception_Granted FROM dbo.ZALREVIA_User;
END
GO

CREATE OR ALTER PROCEDURE dbo.sp_User_GetEvaluatorMap
AS
BEGIN
    SET NOCOUNT ON;
    SELECT user_id, IsEvaluator FROM dbo.ZALREVIA_User;
END
GO

CREATE OR ALTER PROCEDURE dbo.sp_User_InsertFirmUser
    @UserName NVARCHAR(200),
    @PreferredName NVARCHAR(200) = NULL,
    @EmailId NVARCHAR(256),
    @Role NVARCHAR(50) = NULL,
    @JobTitle NVARCHAR(200) = NULL,
    @BusinessContact NVARCHAR(50) = NULL,
    @MobileContact NVARCHAR(50) = NULL,
    @BusinessAddress NVARCHAR(200) = NULL,
    @StateZip NVARCHAR(100) = NULL,
    @Country NVARCHAR(100) = NULL,
    @HiringDate DATETIME = NULL,
    @LastPromotionDate DATETIME = NULL,
    @MinHrs INT = NULL,
    @UserType INT = NULL,
    @ExceptionGranted BIT = 0,
    @IsEvaluator BIT = 0
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.ZALREVIA_User (user_name, Preferred_name, Email_id, Role, JobTitle, BusinessContact, MobileContact,
        BusinessAddress, StateZip, Country, HiringDate, lastPromotionDate, MinHrs, UserType, Exception_Granted, IsEvaluator, Status, CreatedOn)
    VALUES (@UserName, @PreferredName, @EmailId, @Role, @JobTitle, @BusinessContact, @MobileContact,
        @BusinessAddress, @StateZip, @Country, @HiringDate, @LastPromotionDate, @MinHrs, @UserType, ISNULL(@ExceptionGranted, 0), ISNULL(@IsEvaluator, 0), 1, GETDATE());
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS User_Id;
END
GO

-- NULL parameters keep the stored value.
CREATE OR ALTER PROCEDURE dbo.UpdateZALREVIA_FirmUsers
    @User_Id INT,
    @JobTitle NVARCHAR(200) = NULL,
    @BusinessContact NVARCHAR(50) = NULL,
    @MobileContact NVARCHAR(50) = NULL,
    @BusinessAddress NVARCHAR(200) = NULL,
    @StateZip NVARCHAR(100) = NULL,
    @Country NVARCHAR(100) = NULL,
    @Manager NVARCHAR(200) = NULL,
    @user_name NVARCHAR(200) = NULL,
    @Email_Id NVARCHAR(256) = NULL,
    @ManagerId INT = NULL,
    @Preferred_name NVARCHAR(200) = NULL,
    @HiringDate NVARCHAR(30) = NULL,
    @lastPromotionDate NVARCHAR(30) = NULL,
    @MinHrs INT = NULL,
    @UserType INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_User
    SET JobTitle = ISNULL(@JobTitle, JobTitle),
        BusinessContact = ISNULL(@BusinessContact, BusinessContact),
        MobileContact = ISNULL(@MobileContact, MobileContact),
        BusinessAddress = ISNULL(@BusinessAddress, BusinessAddress),
        StateZip = ISNULL(@StateZip, StateZip),
        Country = ISNULL(@Country, Country),
        Manager = ISNULL(@Manager, Manager),
        user_name = ISNULL(NULLIF(@user_name, ''), user_name),
        Email_id = ISNULL(NULLIF(@Email_Id, ''), Email_id),
        ManagerId = ISNULL(@ManagerId, ManagerId),
        Preferred_name = ISNULL(@Preferred_name, Preferred_name),
        HiringDate = CASE WHEN @HiringDate IS NULL THEN HiringDate WHEN @HiringDate = '' THEN NULL ELSE TRY_CONVERT(DATETIME, @HiringDate, 101) END,
        lastPromotionDate = CASE WHEN @lastPromotionDate IS NULL THEN lastPromotionDate WHEN @lastPromotionDate = '' THEN NULL ELSE TRY_CONVERT(DATETIME, @lastPromotionDate, 101) END,
        MinHrs = ISNULL(@MinHrs, MinHrs),
        UserType = ISNULL(@UserType, UserType)
    WHERE user_id = @User_Id;
END
GO

CREATE OR ALTER PROCEDURE dbo.sp_User_UpdateExceptionGranted
    @ExceptionGranted BIT,
    @UserId INT
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_User SET Exception_Granted = @ExceptionGranted WHERE user_id = @UserId;
END
GO

CREATE OR ALTER PROCEDURE dbo.sp_User_UpdateEvaluatorFlag
    @Evaluator BIT,
    @UserId INT
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_User SET IsEvaluator = @Evaluator WHERE user_id = @UserId;
END
GO

-- Replaces the user's managers with the comma-separated ids (NULL = none).
CREATE OR ALTER PROCEDURE dbo.SaveUserManagers
    @UserId INT,
    @ManagerIds NVARCHAR(MAX) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.ZALREVIA_UserManager WHERE UserId = @UserId;
    IF @ManagerIds IS NOT NULL AND LTRIM(RTRIM(@ManagerIds)) <> ''
        INSERT INTO dbo.ZALREVIA_UserManager (UserId, ManagerId)
        SELECT DISTINCT @UserId, CAST(value AS INT) FROM STRING_SPLIT(@ManagerIds, ',') WHERE LTRIM(RTRIM(value)) <> '';
END
GO

CREATE OR ALTER PROCEDURE dbo.GetRemovedUsers
AS
BEGIN
    SET NOCOUNT ON;
    SELECT u.user_id AS User_Id, u.user_name AS User_Name, u.Email_id AS Email_Id, u.JobTitle, u.LastWorkingDay
    FROM dbo.ZALREVIA_User u
    WHERE u.Role = 'Removed'
    ORDER BY u.user_name;
END
GO

CREATE OR ALTER PROCEDURE dbo.ReactivateUser
    @UserId INT,
    @ActivatedByUserId BIGINT = NULL,
    @Reason NVARCHAR(500) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_User SET Role = 'User', Status = 1, LastWorkingDay = NULL WHERE user_id = @UserId AND Role = 'Removed';
    INSERT INTO dbo.AuditLog (TableName, RecordId, FieldName, OldValue, NewValue, ActionType, ActionBy, ActionTime)
    VALUES ('ZALREVIA_User', @UserId, 'Role', 'Removed', 'User', 'Reactivate', CAST(@ActivatedByUserId AS NVARCHAR(50)), GETDATE()),
           ('ZALREVIA_User', @UserId, 'Reason', NULL, @Reason, 'Reactivate', CAST(@ActivatedByUserId AS NVARCHAR(50)), GETDATE());
END
GO

CREATE OR ALTER PROCEDURE dbo.GetEmployeeDetails
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ID, Name, Title, ZoomNumber, Location, Email_id AS Email_Id, StartDate
    FROM dbo.ZALREVIA_Employee
    ORDER BY Name;
END
GO

CREATE OR ALTER PROCEDURE dbo.GetEmployeeDetailById
    @ID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ID, Name, Title, ZoomNumber, Location, Email_id AS Email_Id, StartDate
    FROM dbo.ZALREVIA_Employee
    WHERE ID = @ID;
END
GO

CREATE OR ALTER PROCEDURE dbo.InsertOrUpdateEmployee
    @ID INT = NULL,
    @Name NVARCHAR(200) = NULL,
    @Title NVARCHAR(200) = NULL,
    @ZoomNumber NVARCHAR(50) = NULL,
    @Location NVARCHAR(200) = NULL,
    @Email_id NVARCHAR(256) = NULL,
    @StartDate NVARCHAR(30) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF @ID IS NULL OR NOT EXISTS (SELECT 1 FROM dbo.ZALREVIA_Employee WHERE ID = @ID)
        INSERT INTO dbo.ZALREVIA_Employee (Name, Title, ZoomNumber, Location, Email_id, StartDate)
        VALUES (@Name, @Title, @ZoomNumber, @Location, @Email_id, TRY_CONVERT(DATETIME, @StartDate, 101));
    ELSE
        UPDATE dbo.ZALREVIA_Employee
        SET Name = @Name, Title = @Title, ZoomNumber = @ZoomNumber, Location = @Location, Email_id = @Email_id,
            StartDate = TRY_CONVERT(DATETIME, @StartDate, 101)
        WHERE ID = @ID;
END
GO

-- Company-wide leave: one 8-hour day for every active user who has no leave on that date yet.
-- Paid (vacation) where the vacation balance covers the day; returns the number of rows inserted.
CREATE OR ALTER PROCEDURE dbo.sp_InsertPanCompanyLeave
    @FromDate DATE,
    @Description NVARCHAR(MAX) = NULL,
    @ApprovedBy INT = NULL,
    @SubmittedBy INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Count INT;
    CREATE TABLE #paid (UserId INT, UserEmail NVARCHAR(256));

    INSERT INTO #paid (UserId, UserEmail)
    SELECT u.user_id, u.Email_id
    FROM dbo.ZALREVIA_User u
    INNER JOIN dbo.Employee_LeaveBalance lb ON lb.UserEmail = u.Email_id
    WHERE u.Status = 1 AND ISNULL(u.Role, '') <> 'Removed' AND ISNULL(lb.Vacation, 0) >= 8
      AND NOT EXISTS (SELECT 1 FROM dbo.ZALREVIA_EmployeeLeaves l
                      WHERE l.UserId = u.user_id AND CAST(l.FromTime AS DATE) = @FromDate
                        AND l.ApprovalStatus NOT IN ('Withdrawn', 'Rejected'));

    INSERT INTO dbo.ZALREVIA_EmployeeLeaves (UserId, FromTime, ToTime, CreatedAt, IsFullDay, IsDirect, ApprovalStatus, CategoryId, CategoryName,
        Subject, [Description], EmpAvailableBalance, EmpAppliedLeaves, EmpNewBalance, UserEmail, PTOType, SubmittedBy, ApprovedBy, ApprovedOn, IsPaid)
    SELECT p.UserId, DATEADD(HOUR, 9, CAST(@FromDate AS DATETIME)), DATEADD(HOUR, 17, CAST(@FromDate AS DATETIME)), GETDATE(), 1, 1, 'Approved', 1,
        (SELECT Name FROM dbo.ZALREVIA_LeaveCategory WHERE Id = 1), 'Company-wide leave', @Description,
        lb.Vacation, 8, lb.Vacation - 8, p.UserEmail, 'Paid', @SubmittedBy, CAST(@ApprovedBy AS NVARCHAR(200)), GETDATE(), 1
    FROM #paid p
    INNER JOIN dbo.Employee_LeaveBalance lb ON lb.UserEmail = p.UserEmail;
    SET @Count = @@ROWCOUNT;

    UPDATE dbo.Employee_LeaveBalance SET Vacation = Vacation - 8
    WHERE UserEmail IN (SELECT UserEmail FROM #paid);

    DROP TABLE #paid;
    SELECT @Count AS InsertedCount;
END
GO

-- Unpaid for every active user still without leave on that date.
CREATE OR ALTER PROCEDURE dbo.sp_InsertPanCompanyLeave_Unpaid
    @FromDate DATE,
    @Description NVARCHAR(MAX) = NULL,
    @ApprovedBy INT = NULL,
    @SubmittedBy INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Count INT;
    INSERT INTO dbo.ZALREVIA_EmployeeLeaves (UserId, FromTime, ToTime, CreatedAt, IsFullDay, IsDirect, ApprovalStatus, CategoryId, CategoryName,
        Subject, [Description], EmpAvailableBalance, EmpAppliedLeaves, EmpNewBalance, UserEmail, PTOType, SubmittedBy, ApprovedBy, ApprovedOn, IsPaid)
    SELECT u.user_id, DATEADD(HOUR, 9, CAST(@FromDate AS DATETIME)), DATEADD(HOUR, 17, CAST(@FromDate AS DATETIME)), GETDATE(), 1, 1, 'Approved', 8,
        (SELECT Name FROM dbo.ZALREVIA_LeaveCategory WHERE Id = 8), 'Company-wide leave', @Description,
        NULL, 8, NULL, u.Email_id, 'Unpaid', @SubmittedBy, CAST(@ApprovedBy AS NVARCHAR(200)), GETDATE(), 0
    FROM dbo.ZALREVIA_User u
    WHERE u.Status = 1 AND ISNULL(u.Role, '') <> 'Removed'
      AND NOT EXISTS (SELECT 1 FROM dbo.ZALREVIA_EmployeeLeaves l
                      WHERE l.UserId = u.user_id AND CAST(l.FromTime AS DATE) = @FromDate
                        AND l.ApprovalStatus NOT IN ('Withdrawn', 'Rejected'));
    SET @Count = @@ROWCOUNT;
    SELECT @Count AS InsertedCount;
END
GO

-- Menus and page access ----------------------------------------------------------------------------

INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuFirmDirectory', N'grpDirectory', N'Firm Users', N'/FirmDirectory/FirmDirectoryDetail.aspx', N'fa fa-users', NULL, 1, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuEmployeeContacts', N'grpDirectory', N'Employee Contacts', N'/FirmDirectory/UserEntryDetail.aspx', N'fa fa-address-card', NULL, 2, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuPanCompanyLeave', N'grpDirectory', N'Company-wide Leave', N'/FirmDirectory/PanCompanyLeaveEntry.aspx', N'fa fa-calendar-times-o', NULL, 3, 1, 0, 1);
GO
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuFirmDirectory', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuFirmDirectory', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuEmployeeContacts', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuEmployeeContacts', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuPanCompanyLeave', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuPanCompanyLeave', N'HR');
GO
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/FirmDirectory/FirmDirectory.aspx', N'Admin');
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/FirmDirectory/FirmDirectory.aspx', N'HR');
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/FirmDirectory/DeactivateAndReassign.aspx', N'Admin');
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/FirmDirectory/DeactivateAndReassign.aspx', N'HR');
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/FirmDirectory/UserEntry.aspx', N'Admin');
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/FirmDirectory/UserEntry.aspx', N'HR');
GO
