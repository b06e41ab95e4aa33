-- Expense claims: claims, their PDF receipts (file names; the files sit in the web root folder
-- "Expense Upload Files"), single-claim and per-period approval, exports, report lists, menu rows.
-- Users (ZALREVIA_User, ZALREVIA_UserManager) come from 10-shell. Periods are the half months of
-- GetDateRangeTimeSheet (40-timesheet): text 'MM/dd/yyyy-MM/dd/yyyy', the same for Name and Id, and the
-- summary below returns its DateRange in that form so the approver's row and the period list agree.
-- Statuses: 'In Progress' (not yet submitted with the timesheet), 'Pending', 'Approved' ('Completed' counts
-- as approved), 'Rejected' (single claim rejected on the claim list).

CREATE TABLE dbo.ZALREVIA_Expense_Claim (
    Id BIGINT IDENTITY(1,1) PRIMARY KEY,
    User_Id BIGINT NOT NULL,
    UserName NVARCHAR(255) NULL,
    [Description] NVARCHAR(255) NULL,
    Project NVARCHAR(255) NULL,
    Project_id NVARCHAR(50) NULL,
    [Date] DATETIME NULL,
    Remarks NVARCHAR(MAX) NULL,
    TotalExpenseAmount NVARCHAR(50) NULL,
    [Status] NVARCHAR(50) NOT NULL DEFAULT 'In Progress',
    Currency NVARCHAR(10) NULL,
    Mile DECIMAL(18,2) NULL,
    IsExpenseByOffice BIT NULL,
    SubmittedBy BIGINT NULL,
    RejectReason NVARCHAR(MAX) NULL,
    ApproverId BIGINT NULL,
    ApprovedDate DATETIME NULL,
    CreatedDate DATETIME NOT NULL DEFAULT GETDATE(),
    ModifiedDate DATETIME NULL
);
GO

CREATE TABLE dbo.ZALREVIA_Expense_Files (
    Id BIGINT IDENTITY(1,1) PRIMARY KEY,
    ExpenseId BIGINT NOT NULL,
    ExpenseFiles NVARCHAR(500) NOT NULL,
    CreatedDate DATETIME NOT NULL DEFAULT GETDATE()
);
GO

-- ===== Claim form and claim list =====

-- @Id NULL or 0 (or unknown) adds a claim; otherwise updates it. The output is the claim's id.
CREATE PROCEDURE dbo.InsertOrUpdateExpenseClaim
    @Id BIGINT = NULL,
    @UserName NVARCHAR(255) = NULL,
    @Description NVARCHAR(255) = NULL,
    @Project NVARCHAR(255) = NULL,
    @Date DATETIME = NULL,
    @Remarks NVARCHAR(MAX) = NULL,
    @TotalExpenseAmount NVARCHAR(50) = NULL,
    @Status NVARCHAR(50) = NULL,
    @Currency NVARCHAR(10) = NULL,
    @Mile DECIMAL(18,2) = NULL,
    @IsExpenseByOffice BIT = NULL,
    @User_Id BIGINT,
    @Project_id NVARCHAR(50) = NULL,
    @SubmittedBy BIGINT = NULL,
    @NewExpenseClaimID BIGINT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    IF @UserName IS NULL
        SELECT @UserName = user_name FROM dbo.ZALREVIA_User WHERE user_id = @User_Id;

    IF @Id IS NOT NULL AND @Id > 0 AND EXISTS (SELECT 1 FROM dbo.ZALREVIA_Expense_Claim WHERE Id = @Id)
    BEGIN
        UPDATE dbo.ZALREVIA_Expense_Claim
        SET User_Id = @User_Id, UserName = @UserName, [Description] = @Description, Project = @Project,
            Project_id = @Project_id, [Date] = @Date, Remarks = @Remarks, TotalExpenseAmount = @TotalExpenseAmount,
            [Status] = ISNULL(@Status, [Status]), Currency = @Currency, Mile = @Mile,
            IsExpenseByOffice = @IsExpenseByOffice, SubmittedBy = @SubmittedBy, ModifiedDate = GETDATE()
        WHERE Id = @Id;
        SET @NewExpenseClaimID = @Id;
    END
    ELSE
    BEGIN
        INSERT INTO dbo.ZALREVIA_Expense_Claim (User_Id, UserName, [Description], Project, Project_id, [Date], Remarks,
            TotalExpenseAmount, [Status], Currency, Mile, IsExpenseByOffice, SubmittedBy)
        VALUES (@User_Id, @UserName, @Description, @Project, @Project_id, @Date, @Remarks,
            @TotalExpenseAmount, ISNULL(@Status, 'In Progress'), @Currency, @Mile, @IsExpenseByOffice, @SubmittedBy);
        SET @NewExpenseClaimID = SCOPE_IDENTITY();
    END
END
GO

-- @Id NULL or 0 adds a receipt row; otherwise renames that row. The output is the row's id.
CREATE PROCEDURE dbo.InsertOrUpdateExpenseFile
    @Id BIGINT = NULL,
    @ExpenseId BIGINT,
    @ExpenseFiles NVARCHAR(500),
    @NewId BIGINT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    IF @Id IS NOT NULL AND @Id > 0 AND EXISTS (SELECT 1 FROM dbo.ZALREVIA_Expense_Files WHERE Id = @Id)
    BEGIN
        UPDATE dbo.ZALREVIA_Expense_Files SET ExpenseId = @ExpenseId, ExpenseFiles = @ExpenseFiles WHERE Id = @Id;
        SET @NewId = @Id;
    END
    ELSE
    BEGIN
        INSERT INTO dbo.ZALREVIA_Expense_Files (ExpenseId, ExpenseFiles) VALUES (@ExpenseId, @ExpenseFiles);
        SET @NewId = SCOPE_IDENTITY();
    END
END
GO

-- One employee's claims (all claims when @User_Id is NULL), newest first; ReceiptLink = comma list of files.
CREATE PROCEDURE dbo.GetExpenseClaim
    @User_Id BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ec.Id, ec.User_Id, ISNULL(u.user_name, ec.UserName) AS UserName, u.Email_id,
           ec.Project, ec.[Description], ec.[Date], ec.TotalExpenseAmount, ec.Currency, ec.Mile,
           ec.IsExpenseByOffice, ec.Remarks, ec.[Status], ec.RejectReason,
           (SELECT STRING_AGG(f.ExpenseFiles, ',') WITHIN GROUP (ORDER BY f.Id)
            FROM dbo.ZALREVIA_Expense_Files f WHERE f.ExpenseId = ec.Id) AS ReceiptLink
    FROM dbo.ZALREVIA_Expense_Claim ec
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = ec.User_Id
    WHERE @User_Id IS NULL OR ec.User_Id = @User_Id
    ORDER BY ec.[Date] DESC, ec.Id DESC;
END
GO

-- One claim (first result set) and its receipt rows (second result set).
CREATE PROCEDURE dbo.GetExpenseClaimById
    @Id BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ec.Id, ec.User_Id, ISNULL(u.user_name, ec.UserName) AS username, u.Email_id,
           ec.Project AS project, ec.Project_id, ec.[Description] AS [description], ec.[Date] AS [date],
           ec.TotalExpenseAmount AS totalExpenseAmount, ec.Currency, ec.Mile, ec.IsExpenseByOffice,
           ec.Remarks, ec.[Status], ec.RejectReason,
           (SELECT STRING_AGG(f.ExpenseFiles, ',') WITHIN GROUP (ORDER BY f.Id)
            FROM dbo.ZALREVIA_Expense_Files f WHERE f.ExpenseId = ec.Id) AS receiptlink
    FROM dbo.ZALREVIA_Expense_Claim ec
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = ec.User_Id
    WHERE ec.Id = @Id;

    SELECT Id, ExpenseFiles FROM dbo.ZALREVIA_Expense_Files WHERE ExpenseId = @Id ORDER BY Id;
END
GO

CREATE PROCEDURE dbo.DeleteExpenseFile
    @Id BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.ZALREVIA_Expense_Files WHERE Id = @Id;
END
GO

CREATE PROCEDURE dbo.DeleteExpenseClaim
    @Id BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.ZALREVIA_Expense_Files WHERE ExpenseId = @Id;
    DELETE FROM dbo.ZALREVIA_Expense_Claim WHERE Id = @Id;
END
GO

CREATE PROCEDURE dbo.ApproveExpenseClaim
    @Id BIGINT,
    @ApproverId BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_Expense_Claim
    SET [Status] = 'Approved', ApproverId = @ApproverId, ApprovedDate = GETDATE(), RejectReason = NULL, ModifiedDate = GETDATE()
    WHERE Id = @Id;
END
GO

CREATE PROCEDURE dbo.RejectExpenseClaim
    @Id BIGINT,
    @RejectReason NVARCHAR(MAX) = NULL,
    @ApproverId BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_Expense_Claim
    SET [Status] = 'Rejected', RejectReason = @RejectReason, ApproverId = @ApproverId, ApprovedDate = NULL, ModifiedDate = GETDATE()
    WHERE Id = @Id;
END
GO

-- Projects of the claim form: every client and entity (Name shown and stored as the claim's Project,
-- Id stored as Project_id). Only the expense claim form calls it.
CREATE PROCEDURE dbo.sp_GetAllClientsWithEntities
AS
BEGIN
    SET NOCOUNT ON;
    SELECT x.Id, x.Name
    FROM (
        SELECT CAST(c.ClientID AS NVARCHAR(20)) AS Id,
               LTRIM(RTRIM(ISNULL(NULLIF(c.BusinessName, ''), ISNULL(c.FirstName, '') + ' ' + ISNULL(c.LastName, '')))) AS Name
        FROM dbo.Zalrevia_Client c
        WHERE c.IsDeleted = 0
        UNION ALL
        SELECT CAST(e.ClientID AS NVARCHAR(20)) + '-' + CAST(e.EntityID AS NVARCHAR(20)) AS Id,
               LTRIM(RTRIM(ISNULL(NULLIF(e.BusinessName, ''), ISNULL(e.FirstName, '') + ' ' + ISNULL(e.LastName, '')))) AS Name
        FROM dbo.Zalrevia_Entity e
        INNER JOIN dbo.Zalrevia_Client c ON c.ClientID = e.ClientID AND c.IsDeleted = 0
        WHERE e.IsDeleted = 0
    ) x
    WHERE x.Name <> ''
    ORDER BY x.Name;
END
GO

-- ===== Approver views =====

-- One row per employee, half-month period and currency of the claims with @Status ('Approved' takes
-- 'Completed' too). @dateRange = a period 'MM/dd/yyyy-MM/dd/yyyy' (NULL: every period). @ManagerID set:
-- only that manager's reports.
CREATE PROCEDURE dbo.GetExpenseSummaryByCurrentHalf
    @Status NVARCHAR(50) = NULL,
    @dateRange NVARCHAR(50) = NULL,
    @ManagerID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT x.User_Id, CAST(x.User_Id AS NVARCHAR(20)) AS EmployeeID, u.user_name AS UserName, u.Email_id AS email_id,
           x.DateRange, x.Currency, x.[Status], SUM(x.Amount) AS TotalExpenseClaim, COUNT(*) AS ClaimCount,
           MIN(x.PStart) AS StartDate, MIN(x.PEnd) AS EndDate
    FROM (
        SELECT p.User_Id, p.Currency, p.[Status], p.Amount, p.PStart, p.PEnd,
               CONVERT(VARCHAR(10), p.PStart, 101) + '-' + CONVERT(VARCHAR(10), p.PEnd, 101) AS DateRange
        FROM (
            SELECT ec.User_Id, ISNULL(ec.Currency, '') AS Currency, ec.[Status],
                   ISNULL(TRY_CONVERT(DECIMAL(18,2), ec.TotalExpenseAmount), 0) AS Amount,
                   CASE WHEN DAY(ec.[Date]) <= 15 THEN DATEFROMPARTS(YEAR(ec.[Date]), MONTH(ec.[Date]), 1)
                        ELSE DATEFROMPARTS(YEAR(ec.[Date]), MONTH(ec.[Date]), 16) END AS PStart,
                   CASE WHEN DAY(ec.[Date]) <= 15 THEN DATEFROMPARTS(YEAR(ec.[Date]), MONTH(ec.[Date]), 15)
                        ELSE EOMONTH(ec.[Date]) END AS PEnd
            FROM dbo.ZALREVIA_Expense_Claim ec
            WHERE ec.[Date] IS NOT NULL
              AND (@Status IS NULL OR ec.[Status] = @Status OR (@Status = 'Approved' AND ec.[Status] = 'Completed'))
        ) p
    ) x
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = x.User_Id
    WHERE (@dateRange IS NULL OR x.DateRange = LTRIM(RTRIM(@dateRange)))
      AND (@ManagerID IS NULL OR u.ManagerId = @ManagerID
           OR EXISTS (SELECT 1 FROM dbo.ZALREVIA_UserManager um WHERE um.UserId = u.user_id AND um.ManagerId = @ManagerID))
    GROUP BY x.User_Id, u.user_name, u.Email_id, x.DateRange, x.Currency, x.[Status]
    ORDER BY MIN(x.PStart) DESC, u.user_name, x.Currency;
END
GO

-- The claims of one employee's period (UserExpenseDetail). @DateRange 'start-end' (NULL: all dates).
CREATE PROCEDURE dbo.GetExpenseClaimDetailsByFilters
    @EmployeeID NVARCHAR(50) = NULL,
    @Status NVARCHAR(50) = NULL,
    @Currency NVARCHAR(10) = NULL,
    @DateRange NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @from DATE = NULL, @to DATE = NULL, @dash INT = CHARINDEX('-', ISNULL(@DateRange, ''));
    IF @dash > 0
    BEGIN
        SET @from = TRY_CONVERT(DATE, LTRIM(RTRIM(LEFT(@DateRange, @dash - 1))), 101);
        SET @to = TRY_CONVERT(DATE, LTRIM(RTRIM(SUBSTRING(@DateRange, @dash + 1, 100))), 101);
    END
    SELECT ec.Id, ec.User_Id, ISNULL(u.user_name, ec.UserName) AS UserName, u.Email_id,
           ec.[Date], ec.Project, ec.[Description], ec.TotalExpenseAmount, ec.Currency, ec.Mile,
           ec.IsExpenseByOffice, ec.Remarks, ec.[Status], ec.RejectReason,
           (SELECT STRING_AGG(f.ExpenseFiles, ',') WITHIN GROUP (ORDER BY f.Id)
            FROM dbo.ZALREVIA_Expense_Files f WHERE f.ExpenseId = ec.Id) AS ExpenseFiles
    FROM dbo.ZALREVIA_Expense_Claim ec
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = ec.User_Id
    WHERE ec.[Date] IS NOT NULL
      AND (@EmployeeID IS NULL OR CAST(ec.User_Id AS NVARCHAR(20)) = LTRIM(RTRIM(@EmployeeID)))
      AND (@Status IS NULL OR ec.[Status] = @Status
           OR (@Status IN ('Approved', 'Completed') AND ec.[Status] IN ('Approved', 'Completed')))
      AND (@Currency IS NULL OR ISNULL(ec.Currency, '') = @Currency)
      AND (@from IS NULL OR CAST(ec.[Date] AS DATE) >= @from)
      AND (@to IS NULL OR CAST(ec.[Date] AS DATE) <= @to)
    ORDER BY ec.[Date], ec.Id;
END
GO

-- Sets the status of one employee's claims in a period 'start-end' (claims rejected one by one stay so).
-- A range that does not read as two dates changes nothing. 'Approved' records the approver; 'In Progress' (sent back) keeps the reason.
CREATE PROCEDURE dbo.UpdateExpenseClaimStatus
    @EmployeeID NVARCHAR(50) = NULL,
    @DateRange NVARCHAR(100) = NULL,
    @Status NVARCHAR(50) = NULL,
    @RejectionReason NVARCHAR(MAX) = NULL,
    @ApproverId BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @from DATE = NULL, @to DATE = NULL, @dash INT = CHARINDEX('-', ISNULL(@DateRange, ''));
    IF @dash > 0
    BEGIN
        SET @from = TRY_CONVERT(DATE, LTRIM(RTRIM(LEFT(@DateRange, @dash - 1))), 101);
        SET @to = TRY_CONVERT(DATE, LTRIM(RTRIM(SUBSTRING(@DateRange, @dash + 1, 100))), 101);
    END
    IF @EmployeeID IS NULL OR @Status IS NULL OR @from IS NULL OR @to IS NULL
        RETURN;

    UPDATE dbo.ZALREVIA_Expense_Claim
    SET [Status] = @Status,
        RejectReason = CASE WHEN @Status = 'In Progress' THEN @RejectionReason ELSE RejectReason END,
        ApproverId = CASE WHEN @Status = 'Approved' THEN @ApproverId ELSE ApproverId END,
        ApprovedDate = CASE WHEN @Status = 'Approved' THEN GETDATE() ELSE NULL END,
        ModifiedDate = GETDATE()
    WHERE CAST(User_Id AS NVARCHAR(20)) = LTRIM(RTRIM(@EmployeeID))
      AND CAST([Date] AS DATE) >= @from AND CAST([Date] AS DATE) <= @to
      AND [Status] <> 'Rejected';
END
GO

-- ===== Exports (all columns go to the Excel sheet as headers) =====

CREATE PROCEDURE dbo.sp_ExpenseClaim_ExportWithFilesByDateRangeWithStatus
    @Date1 DATETIME = NULL,
    @Date2 DATETIME = NULL,
    @Status NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ec.Id, ec.User_Id, u.user_name, ec.[Date], ec.Project, ec.[Description], ec.TotalExpenseAmount,
           ec.Currency, ec.Mile, CASE WHEN ec.IsExpenseByOffice = 1 THEN 'Corporate Card' ELSE 'Personal Card' END AS [Expense By],
           ec.[Status], ec.Remarks,
           (SELECT STRING_AGG(f.ExpenseFiles, ',') WITHIN GROUP (ORDER BY f.Id)
            FROM dbo.ZALREVIA_Expense_Files f WHERE f.ExpenseId = ec.Id) AS ExpenseFiles
    FROM dbo.ZALREVIA_Expense_Claim ec
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = ec.User_Id
    WHERE (@Date1 IS NULL OR CAST(ec.[Date] AS DATE) >= CAST(@Date1 AS DATE))
      AND (@Date2 IS NULL OR CAST(ec.[Date] AS DATE) <= CAST(@Date2 AS DATE))
      AND (@Status IS NULL OR ec.[Status] = @Status OR (@Status = 'Approved' AND ec.[Status] = 'Completed'))
    ORDER BY u.user_name, ec.[Date], ec.Id;
END
GO

CREATE PROCEDURE dbo.sp_ExpenseClaim_ExportWithFilesByDateRange
    @Date1 DATETIME,
    @Date2 DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.sp_ExpenseClaim_ExportWithFilesByDateRangeWithStatus @Date1 = @Date1, @Date2 = @Date2, @Status = NULL;
END
GO

CREATE PROCEDURE dbo.sp_ExpenseClaim_ExportByDateRangeWithStatus
    @Date1 DATETIME = NULL,
    @Date2 DATETIME = NULL,
    @Status NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ec.Id, ec.User_Id, u.user_name, ec.[Date], ec.Project, ec.[Description], ec.TotalExpenseAmount,
           ec.Currency, ec.Mile, CASE WHEN ec.IsExpenseByOffice = 1 THEN 'Corporate Card' ELSE 'Personal Card' END AS [Expense By],
           ec.[Status], ec.Remarks
    FROM dbo.ZALREVIA_Expense_Claim ec
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = ec.User_Id
    WHERE (@Date1 IS NULL OR CAST(ec.[Date] AS DATE) >= CAST(@Date1 AS DATE))
      AND (@Date2 IS NULL OR CAST(ec.[Date] AS DATE) <= CAST(@Date2 AS DATE))
      AND (@Status IS NULL OR ec.[Status] = @Status OR (@Status = 'Approved' AND ec.[Status] = 'Completed'))
    ORDER BY u.user_name, ec.[Date], ec.Id;
END
GO

CREATE PROCEDURE dbo.sp_ExpenseClaim_ExportByDateRange
    @Date1 DATETIME,
    @Date2 DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.sp_ExpenseClaim_ExportByDateRangeWithStatus @Date1 = @Date1, @Date2 = @Date2, @Status = NULL;
END
GO

CREATE PROCEDURE dbo.sp_ExpenseClaim_ExportUserWithFilesWithStatus
    @Date1 DATETIME = NULL,
    @Date2 DATETIME = NULL,
    @UserId BIGINT = NULL,
    @Status NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ec.Id, ec.User_Id, u.user_name, ec.[Date], ec.Project, ec.[Description], ec.TotalExpenseAmount,
           ec.Currency, ec.Mile, CASE WHEN ec.IsExpenseByOffice = 1 THEN 'Corporate Card' ELSE 'Personal Card' END AS [Expense By],
           ec.[Status], ec.Remarks,
           (SELECT STRING_AGG(f.ExpenseFiles, ',') WITHIN GROUP (ORDER BY f.Id)
            FROM dbo.ZALREVIA_Expense_Files f WHERE f.ExpenseId = ec.Id) AS ExpenseFiles
    FROM dbo.ZALREVIA_Expense_Claim ec
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = ec.User_Id
    WHERE (@UserId IS NULL OR ec.User_Id = @UserId)
      AND (@Date1 IS NULL OR CAST(ec.[Date] AS DATE) >= CAST(@Date1 AS DATE))
      AND (@Date2 IS NULL OR CAST(ec.[Date] AS DATE) <= CAST(@Date2 AS DATE))
      AND (@Status IS NULL OR ec.[Status] = @Status OR (@Status = 'Approved' AND ec.[Status] = 'Completed'))
    ORDER BY ec.[Date], ec.Id;
END
GO

CREATE PROCEDURE dbo.sp_ExpenseClaim_ExportUserWithFiles
    @Date1 DATETIME,
    @Date2 DATETIME,
    @UserId BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    EXEC dbo.sp_ExpenseClaim_ExportUserWithFilesWithStatus @Date1 = @Date1, @Date2 = @Date2, @UserId = @UserId, @Status = NULL;
END
GO

-- ===== Report filter lists (Text shown, Value filtered on as the report query labels it) =====

CREATE PROCEDURE dbo.sp_ExpenseClaim_GetReportEmployees
AS
BEGIN
    SET NOCOUNT ON;
    SELECT u.user_name AS [Text], CAST(u.user_id AS NVARCHAR(20)) AS [Value]
    FROM dbo.ZALREVIA_User u
    WHERE EXISTS (SELECT 1 FROM dbo.ZALREVIA_Expense_Claim ec WHERE ec.User_Id = u.user_id)
    ORDER BY u.user_name;
END
GO

CREATE PROCEDURE dbo.sp_ExpenseClaim_GetReportProjects
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT ISNULL(NULLIF(Project, ''), 'Unspecified') AS [Text], ISNULL(NULLIF(Project, ''), 'Unspecified') AS [Value]
    FROM dbo.ZALREVIA_Expense_Claim
    ORDER BY [Text];
END
GO

CREATE PROCEDURE dbo.sp_ExpenseClaim_GetReportCategories
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT ISNULL(NULLIF([Description], ''), 'Uncategorized') AS [Text], ISNULL(NULLIF([Description], ''), 'Uncategorized') AS [Value]
    FROM dbo.ZALREVIA_Expense_Claim
    ORDER BY [Text];
END
GO

CREATE PROCEDURE dbo.sp_ExpenseClaim_GetReportCurrencies
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT ISNULL(NULLIF(Currency, ''), 'Unknown') AS [Text], ISNULL(NULLIF(Currency, ''), 'Unknown') AS [Value]
    FROM dbo.ZALREVIA_Expense_Claim
    ORDER BY [Text];
END
GO

-- ===== Menu rows and page access (shell's tables) =====

INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES
(N'mnuExpenseClaims', N'grpTimesheet', N'Expense Claims', N'/Timesheet/ExpenseClaimDetail.aspx', N'fa fa-money', NULL, 20, 1, 0, 1),
(N'mnuExpenseApprovals', N'grpTimesheet', N'Expense Approvals', N'/Timesheet/ExpenseDetails.aspx', N'fa fa-check-square-o', NULL, 21, 1, 0, 1),
(N'mnuExpenseReports', N'grpTimesheet', N'Expense Reports', N'/Timesheet/ExpenseReports.aspx', N'fa fa-bar-chart', NULL, 22, 1, 0, 1);
GO

INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES
(N'mnuExpenseClaims', N'Admin'), (N'mnuExpenseClaims', N'Manager'), (N'mnuExpenseClaims', N'User'), (N'mnuExpenseClaims', N'HR'), (N'mnuExpenseClaims', N'Accountant'),
(N'mnuExpenseApprovals', N'Admin'), (N'mnuExpenseApprovals', N'Manager'),
(N'mnuExpenseReports', N'Admin'), (N'mnuExpenseReports', N'Accountant');
GO

INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES
(N'/Timesheet/UserExpenseDetail.aspx', N'Admin'), (N'/Timesheet/UserExpenseDetail.aspx', N'Manager'),
(N'/Timesheet/ExpenseApprovals.aspx', N'Admin');
GO

-- An employee of the Islamabad office (the claim form's office rules apply to Location 'Islamabad').
IF NOT EXISTS (SELECT 1 FROM dbo.ZALREVIA_User WHERE Email_id = N'iqbal.isb@contoso-staff.example')
    INSERT INTO dbo.ZALREVIA_User (user_name, Email_id, Role, Preferred_name, JobTitle, BusinessAddress, Country, Manager, ManagerId, MinHrs, UserType, HiringDate, lastPromotionDate, Exception_Granted, IsEvaluator, Status)
    VALUES (N'Iqbal Islamabad', N'iqbal.isb@contoso-staff.example', N'User', N'Iqbal', N'Tax Associate', N'Islamabad', N'Pakistan', N'Mary Manager', 2, 8, 1, '2022-04-04', '2022-04-04', 0, 0, 1);
GO

-- The firm's own company in Islamabad: the only project the claim form offers Islamabad employees.
IF NOT EXISTS (SELECT 1 FROM dbo.Zalrevia_Client WHERE BusinessName = N'BelsaFen Technologies Private Limited')
    INSERT INTO dbo.Zalrevia_Client (Type, BusinessName, CompanyNickName, CCountry, ClientNameTimesheet)
    VALUES (N'Entity', N'BelsaFen Technologies Private Limited', N'BelsaFen', N'Pakistan', N'BelsaFen Technologies');
GO
