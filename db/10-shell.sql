-- Shell: users, roles, sidebar menus, page access, secure tokens, security questions, error and audit
-- logs, availability, announcements, notifications, support tickets, quick links, common lookups and the
-- seeded logins.
--
-- For the other areas' db files:
--   * Menus: INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass,
--     SortOrder, IsActive, OpenInNewTab, RequiresPermission) and the roles that see it:
--     INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName). Parent groups of this file: 'grpClients',
--     'grpProjects', 'grpTimesheet', 'grpLeave', 'grpEvaluation', 'grpDirectory', 'grpDocuments',
--     'grpSettings'.
--   * Page access: a page whose URL is the MenuUrl of a menu with RequiresPermission = 1, or appears in
--     dbo.PageAccess (PageUrl, RoleName), opens only for the roles listed there (menu roles or PageAccess
--     rows); every other page opens for every signed-in role. '/X' and '/X.aspx' are one page; a query
--     string on a MenuUrl is ignored. Admin opens every page.
--   * Roles: Admin, Manager, User, HR, Accountant (dbo.Role).
--   * Seeded users (user_id): 1 admin@elredor.example (Admin, no password: the sign-in link is mailed),
--     2 mary.manager@contoso-staff.example (Manager, password Welcome#2024), 3 uma.user@contoso-staff.example
--     (User), 4 hana.hr@contoso-staff.example (HR), 5 alan.accountant@contoso-staff.example (Accountant).
--     Managers: users 3, 4, 5 report to user 2; user 2 to user 1.

-- ===== Tables =====

CREATE TABLE dbo.Role (
    RoleName NVARCHAR(50) NOT NULL PRIMARY KEY
);
GO

CREATE TABLE dbo.ZALREVIA_Location (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(200) NOT NULL,
    EndTime NVARCHAR(8) NOT NULL DEFAULT '17:00:00'
);
GO

CREATE TABLE dbo.ZALREVIA_User (
    user_id INT IDENTITY(1,1) PRIMARY KEY,
    user_name NVARCHAR(200) NOT NULL,
    Email_id NVARCHAR(256) NOT NULL,
    Role NVARCHAR(50) NULL,
    Password NVARCHAR(128) NULL,
    Salt NVARCHAR(64) NULL,
    Preferred_name NVARCHAR(200) NULL,
    JobTitle NVARCHAR(200) NULL,
    BusinessContact NVARCHAR(50) NULL,
    MobileContact NVARCHAR(50) NULL,
    BusinessAddress NVARCHAR(200) NULL,
    StateZip NVARCHAR(100) NULL,
    Country NVARCHAR(100) NULL,
    Manager NVARCHAR(200) NULL,
    ManagerId INT NULL,
    MinHrs INT NULL,
    UserType INT NULL,
    HiringDate DATETIME NULL,
    lastPromotionDate DATETIME NULL,
    AccountLocked BIT NOT NULL DEFAULT 0,
    LoginFailedCount INT NOT NULL DEFAULT 0,
    LoginFailedOnDate DATETIME NULL,
    Exception_Granted BIT NOT NULL DEFAULT 0,
    IsEvaluator BIT NOT NULL DEFAULT 0,
    Status BIT NOT NULL DEFAULT 1,
    LastWorkingDay DATETIME NULL,
    LastLoginDate DATETIME NULL,
    CreatedOn DATETIME NOT NULL DEFAULT GETDATE()
);
GO

CREATE TABLE dbo.ZALREVIA_UserManager (
    UserId INT NOT NULL,
    ManagerId INT NOT NULL
);
GO

-- Employee master: registration is open only to e-mails listed here.
CREATE TABLE dbo.ZALREVIA_Employee (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(200) NULL,
    Title NVARCHAR(200) NULL,
    ZoomNumber NVARCHAR(50) NULL,
    Location NVARCHAR(200) NULL,
    Email_id NVARCHAR(256) NULL,
    StartDate DATETIME NULL
);
GO

-- Login links, reset links (TokenType 'Login') and remember-me tokens (TokenType 'Remember').
-- ExpiryTime is UTC.
CREATE TABLE SecureTokens (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Token NVARCHAR(100) NOT NULL UNIQUE,
    Username NVARCHAR(256) NOT NULL,
    ExpiryTime DATETIME NOT NULL,
    IsUsed BIT NOT NULL DEFAULT 0,
    RememberMe BIT NOT NULL DEFAULT 0,
    TokenType NVARCHAR(20) NOT NULL DEFAULT 'Login',
    LoginUserQuery NVARCHAR(1000) NULL,
    CreatedOn DATETIME NOT NULL DEFAULT GETDATE()
);
GO

CREATE TABLE dbo.SecurityQuestion (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Question NVARCHAR(400) NOT NULL
);
GO

CREATE TABLE dbo.UserSecurityAnswer (
    UserId BIGINT NOT NULL,
    SecurityQuestionId INT NOT NULL,
    SecurityAnswer NVARCHAR(256) NOT NULL,
    UpdatedOn DATETIME NOT NULL DEFAULT GETDATE(),
    CONSTRAINT UQ_UserSecurityAnswer UNIQUE (UserId, SecurityQuestionId)
);
GO

CREATE TABLE dbo.SidebarMenu (
    MenuId NVARCHAR(100) NOT NULL PRIMARY KEY,
    ParentMenuId NVARCHAR(100) NULL,
    MenuTitle NVARCHAR(200) NOT NULL,
    MenuUrl NVARCHAR(400) NULL,
    IconClass NVARCHAR(200) NULL,
    CssClass NVARCHAR(200) NULL,
    SortOrder INT NULL,
    IsActive BIT NOT NULL DEFAULT 1,
    OpenInNewTab BIT NOT NULL DEFAULT 0,
    RequiresPermission BIT NOT NULL DEFAULT 1
);
GO

CREATE TABLE dbo.SidebarMenuRoleAccess (
    MenuId NVARCHAR(100) NOT NULL,
    RoleName NVARCHAR(50) NOT NULL
);
GO

CREATE TABLE dbo.PageAccess (
    PageUrl NVARCHAR(400) NOT NULL,
    RoleName NVARCHAR(50) NOT NULL
);
GO

CREATE TABLE dbo.UserFavoriteMenu (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    UserId INT NOT NULL,
    MenuId NVARCHAR(100) NOT NULL,
    MenuTitle NVARCHAR(200) NULL,
    MenuUrl NVARCHAR(400) NULL,
    SortOrder INT NOT NULL DEFAULT 0
);
GO

CREATE TABLE dbo.ZALREVIA_ErrorLog (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ErrorDate DATETIME NOT NULL DEFAULT GETDATE(),
    ErrorMessage NVARCHAR(MAX) NULL,
    StackTrace NVARCHAR(MAX) NULL,
    UserName NVARCHAR(256) NULL
);
GO

CREATE TABLE dbo.AuditLog (
    AuditId BIGINT IDENTITY(1,1) PRIMARY KEY,
    TableName NVARCHAR(200) NULL,
    RecordId BIGINT NULL,
    FieldName NVARCHAR(200) NULL,
    OldValue NVARCHAR(MAX) NULL,
    NewValue NVARCHAR(MAX) NULL,
    ActionType NVARCHAR(50) NULL,
    ActionBy NVARCHAR(50) NULL,
    ActionTime DATETIME NOT NULL DEFAULT GETDATE()
);
GO

CREATE TABLE dbo.ZALREVIA_EmployeeAvailability (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    UserId BIGINT NOT NULL,
    AvailabilityStatus NVARCHAR(50) NOT NULL,
    FromTime DATETIME NULL,
    ToTime DATETIME NULL,
    CreatedAt DATETIME NOT NULL DEFAULT GETDATE()
);
GO

CREATE TABLE dbo.Announcement (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Title NVARCHAR(400) NOT NULL,
    Message NVARCHAR(MAX) NULL,
    EndDate DATETIME NOT NULL,
    IsHighPriority BIT NOT NULL DEFAULT 0,
    CreatedDate DATETIME NOT NULL DEFAULT GETDATE(),
    CreatedBy BIGINT NULL
);
GO

CREATE TABLE dbo.AnnouncementRead (
    UserId INT NOT NULL,
    AnnouncementId INT NOT NULL,
    ReadOn DATETIME NOT NULL DEFAULT GETDATE()
);
GO

-- Notifications: other areas insert rows (UserId NULL = for everyone); NotificationType is the
-- site-relative link of the item.
CREATE TABLE dbo.Notification (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    UserId BIGINT NULL,
    Notification NVARCHAR(1000) NOT NULL,
    NotificationType NVARCHAR(500) NULL,
    CreatedAt DATETIME NOT NULL DEFAULT GETDATE()
);
GO

CREATE TABLE dbo.SupportCategory (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(200) NOT NULL
);
GO

CREATE TABLE dbo.SupportSubCategory (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    SupportCategoryID INT NOT NULL,
    Name NVARCHAR(200) NOT NULL
);
GO

CREATE TABLE dbo.SupportRequest (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    EmployeeID BIGINT NOT NULL,
    SupportCategory NVARCHAR(200) NULL,
    SupportSubCategory NVARCHAR(200) NULL,
    Description NVARCHAR(MAX) NULL,
    Status NVARCHAR(50) NOT NULL,
    FilePath NVARCHAR(500) NULL,
    ActionBy BIGINT NULL,
    ActionTime DATETIME NULL,
    CreatedAt DATETIME NOT NULL DEFAULT GETDATE()
);
GO

CREATE TABLE dbo.QuickLink (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    LinkName NVARCHAR(200) NOT NULL,
    LinkURL NVARCHAR(1000) NOT NULL,
    IconPath NVARCHAR(400) NULL,
    IconStyle NVARCHAR(50) NULL,
    OpenInNewTab BIT NOT NULL DEFAULT 1,
    SortOrder INT NOT NULL DEFAULT 0
);
GO

-- Lookups (Id, Name) of Common.cs
CREATE TABLE dbo.ZALREVIA_Country (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(200) NOT NULL, CountryCode NVARCHAR(10) NULL);
GO
CREATE TABLE dbo.ZALREVIA_State (Id INT IDENTITY(1,1) PRIMARY KEY, Code NVARCHAR(10) NOT NULL, Name NVARCHAR(200) NOT NULL, IRSSiteLink NVARCHAR(500) NULL);
GO
CREATE TABLE dbo.ZALREVIA_EntityType (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(200) NOT NULL);
GO
CREATE TABLE dbo.ZALREVIA_Industry (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(200) NOT NULL);
GO
CREATE TABLE dbo.ZALREVIA_LifeCycleStage (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(200) NOT NULL);
GO
CREATE TABLE dbo.ZALREVIA_Position (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(200) NOT NULL);
GO
CREATE TABLE dbo.ZALREVIA_EmploymentType (Id INT PRIMARY KEY, Name NVARCHAR(200) NOT NULL);
GO
CREATE TABLE dbo.ZALREVIA_ProjectStatus (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(200) NOT NULL);
GO
CREATE TABLE dbo.ZALREVIA_RatingQuestion (Id INT IDENTITY(1,1) PRIMARY KEY, Name NVARCHAR(400) NOT NULL);
GO
CREATE TABLE dbo.ZALREVIA_WebsiteURL (EnvironmentType NVARCHAR(20) NOT NULL, Project NVARCHAR(200) NULL, WebsiteURL NVARCHAR(400) NOT NULL);
GO

-- ===== Error and audit log =====

CREATE PROCEDURE dbo.Insert_Errorlog
    @ErrorMessage NVARCHAR(MAX),
    @StackTrace NVARCHAR(MAX) = NULL,
    @UserName NVARCHAR(256) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.ZALREVIA_ErrorLog (ErrorDate, ErrorMessage, StackTrace, UserName)
    VALUES (GETDATE(), @ErrorMessage, @StackTrace, @UserName);
END
GO

CREATE PROCEDURE dbo.InsertAuditLogEntry
    @TableName NVARCHAR(200),
    @RecordId BIGINT,
    @FieldName NVARCHAR(200) = NULL,
    @OldValue NVARCHAR(MAX) = NULL,
    @NewValue NVARCHAR(MAX) = NULL,
    @ActionType NVARCHAR(50),
    @ActionBy BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.AuditLog (TableName, RecordId, FieldName, OldValue, NewValue, ActionType, ActionBy, ActionTime)
    VALUES (@TableName, @RecordId, @FieldName, @OldValue, @NewValue, @ActionType, CAST(@ActionBy AS NVARCHAR(50)), GETDATE());
END
GO

-- ===== Sign-in =====

CREATE PROCEDURE dbo.UserEmailcheck
    @UserNameOrEmail NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.ZALREVIA_User WHERE Email_id = @UserNameOrEmail OR user_name = @UserNameOrEmail)
        SELECT 1 AS IsUser;
    ELSE
        SELECT 0 AS IsUser;
END
GO

CREATE PROCEDURE dbo.CheckUserLastLoginStatus
    @Email_id NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 CAST(CASE WHEN ISNULL(Password, '') <> '' THEN 1 ELSE 0 END AS BIT) AS PasswordRequired
    FROM dbo.ZALREVIA_User
    WHERE Email_id = @Email_id OR user_name = @Email_id
    ORDER BY user_id;
END
GO

-- An empty @Password identifies the user only (forgot password; users without a password).
CREATE PROCEDURE dbo.LoginUser
    @UserNameOrEmail NVARCHAR(256),
    @Password NVARCHAR(256) = ''
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UserId INT, @Hash NVARCHAR(128), @Salt NVARCHAR(64);
    SELECT TOP 1 @UserId = user_id, @Hash = Password, @Salt = Salt
    FROM dbo.ZALREVIA_User
    WHERE Email_id = @UserNameOrEmail OR user_name = @UserNameOrEmail
    ORDER BY user_id;

    IF @UserId IS NULL
    BEGIN
        SELECT CAST(0 AS BIT) AS RetParam, N'Invalid username or password' AS RetMessage, CAST(NULL AS NVARCHAR(50)) AS role,
               CAST(NULL AS NVARCHAR(200)) AS UserName, CAST(NULL AS NVARCHAR(256)) AS Email;
        RETURN;
    END

    IF ISNULL(@Password, '') <> '' AND ISNULL(@Hash, '') <> ''
       AND @Hash <> CONVERT(NVARCHAR(128), HASHBYTES('SHA2_512', CAST(@Password + ISNULL(@Salt, '') AS NVARCHAR(4000))), 2)
    BEGIN
        SELECT CAST(0 AS BIT) AS RetParam, N'Invalid username or password' AS RetMessage, Role AS role, user_name AS UserName, Email_id AS Email
        FROM dbo.ZALREVIA_User WHERE user_id = @UserId;
        RETURN;
    END

    SELECT CAST(1 AS BIT) AS RetParam, N'Success' AS RetMessage, ISNULL(Role, '') AS role, user_name AS UserName, Email_id AS Email
    FROM dbo.ZALREVIA_User WHERE user_id = @UserId;
END
GO

CREATE PROCEDURE dbo.GetUserLoginLockInfo
    @UserNameOrEmail NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 CAST(user_id AS BIGINT) AS user_id, AccountLocked, LoginFailedCount, LoginFailedOnDate
    FROM dbo.ZALREVIA_User
    WHERE Email_id = @UserNameOrEmail OR user_name = @UserNameOrEmail
    ORDER BY user_id;
END
GO

CREATE PROCEDURE dbo.FailedLoginAttempt
    @UserId BIGINT,
    @FailedCount INT,
    @ShouldLock BIT
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_User
    SET LoginFailedCount = @FailedCount,
        LoginFailedOnDate = CAST(GETDATE() AS DATE),
        AccountLocked = CASE WHEN @ShouldLock = 1 THEN 1 ELSE AccountLocked END
    WHERE user_id = @UserId;
END
GO

CREATE PROCEDURE dbo.ResetLoginFailureState
    @UserNameOrEmail NVARCHAR(256),
    @LockAccount BIT = 0
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_User
    SET LoginFailedCount = 0, LoginFailedOnDate = NULL, AccountLocked = @LockAccount
    WHERE Email_id = @UserNameOrEmail OR user_name = @UserNameOrEmail;
    SELECT CAST(@@ROWCOUNT AS INT) AS UpdatedRows;
END
GO

CREATE PROCEDURE dbo.ResetUserSecurityStateForSecureLogin
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    IF NOT EXISTS (SELECT 1 FROM dbo.ZALREVIA_User WHERE user_id = @UserId)
    BEGIN
        SELECT CAST(0 AS BIT) AS UserExists;
        RETURN;
    END
    UPDATE dbo.ZALREVIA_User SET LoginFailedCount = 0, LoginFailedOnDate = NULL, AccountLocked = 0 WHERE user_id = @UserId;
    UPDATE SecureTokens SET IsUsed = 1
    WHERE IsUsed = 0 AND Username IN (SELECT Email_id FROM dbo.ZALREVIA_User WHERE user_id = @UserId
                                      UNION SELECT user_name FROM dbo.ZALREVIA_User WHERE user_id = @UserId);
    SELECT CAST(1 AS BIT) AS UserExists;
END
GO

CREATE PROCEDURE dbo.LogSecureUser
    @UserNameOrEmail NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1
        CAST(1 AS BIT) AS RetParam,
        CAST(u.user_id AS BIGINT) AS UserId,
        u.user_name AS UserName,
        u.Email_id AS Email,
        ISNULL(u.Role, '') AS role,
        u.JobTitle,
        u.ManagerId,
        u.Manager,
        u.Preferred_name,
        u.HiringDate,
        u.lastPromotionDate,
        u.BusinessAddress AS Location,
        u.Exception_Granted AS Exception,
        CAST(CASE WHEN (SELECT COUNT(*) FROM dbo.UserSecurityAnswer a WHERE a.UserId = u.user_id) >= 3 THEN 1 ELSE 0 END AS BIT) AS HasSecurityAnswer,
        CAST(CASE WHEN ISNULL(u.Password, '') <> '' THEN 1 ELSE 0 END AS BIT) AS HasHasPassword,
        u.Password,
        u.Salt
    FROM dbo.ZALREVIA_User u
    WHERE u.Email_id = @UserNameOrEmail OR u.user_name = @UserNameOrEmail
    ORDER BY u.user_id;
END
GO

CREATE PROCEDURE dbo.InsertSecureToken
    @Username NVARCHAR(256),
    @ExpiryMinutes INT = 15,
    @LoginUserQuery NVARCHAR(1000) = NULL,
    @RememberMe BIT = 0
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Token NVARCHAR(100) = REPLACE(CAST(NEWID() AS NVARCHAR(36)), '-', '') + REPLACE(CAST(NEWID() AS NVARCHAR(36)), '-', '');
    INSERT INTO SecureTokens (Token, Username, ExpiryTime, IsUsed, RememberMe, TokenType, LoginUserQuery, CreatedOn)
    VALUES (@Token, @Username, DATEADD(MINUTE, @ExpiryMinutes, GETUTCDATE()), 0, @RememberMe, 'Login', @LoginUserQuery, GETDATE());
    SELECT @Token AS Token;
END
GO

CREATE PROCEDURE dbo.sp_Login_GetSecureTokenDetails
    @Token NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Username, ExpiryTime, IsUsed, RememberMe FROM SecureTokens WHERE Token = @Token AND TokenType = 'Login';
END
GO

CREATE PROCEDURE dbo.sp_Login_GetResetTokenDetails
    @Token NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Username, ExpiryTime, IsUsed FROM SecureTokens WHERE Token = @Token AND TokenType = 'Login';
END
GO

CREATE PROCEDURE dbo.sp_Login_MarkTokenUsed
    @Token NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE SecureTokens SET IsUsed = 1 WHERE Token = @Token;
END
GO

CREATE PROCEDURE dbo.CreateRememberMeToken
    @User NVARCHAR(256),
    @Token NVARCHAR(100) OUTPUT
AS
BEGIN
    SET NOCOUNT ON;
    SET @Token = REPLACE(CAST(NEWID() AS NVARCHAR(36)), '-', '') + REPLACE(CAST(NEWID() AS NVARCHAR(36)), '-', '');
    INSERT INTO SecureTokens (Token, Username, ExpiryTime, IsUsed, RememberMe, TokenType, CreatedOn)
    VALUES (@Token, @User, DATEADD(HOUR, 2, GETUTCDATE()), 0, 1, 'Remember', GETDATE());
END
GO

CREATE PROCEDURE dbo.sp_Login_GetRememberMeToken
    @Token NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ExpiryTime, Username FROM SecureTokens WHERE Token = @Token AND TokenType = 'Remember' AND IsUsed = 0;
END
GO

CREATE PROCEDURE dbo.GetWebsiteURL
    @EnvironmentType NVARCHAR(20),
    @Project NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 WebsiteURL FROM dbo.ZALREVIA_WebsiteURL
    WHERE EnvironmentType = @EnvironmentType AND (@Project IS NULL OR Project = @Project);
END
GO

-- ===== Passwords and registration =====
-- Hash: upper-case hex of SHA-512 over the UTF-16LE text of password + salt.

CREATE PROCEDURE dbo.UpdateUserPassword
    @User NVARCHAR(256),
    @Password NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Salt NVARCHAR(64) = REPLACE(CAST(NEWID() AS NVARCHAR(36)), '-', '');
    UPDATE dbo.ZALREVIA_User
    SET Salt = @Salt,
        Password = CONVERT(NVARCHAR(128), HASHBYTES('SHA2_512', CAST(@Password + @Salt AS NVARCHAR(4000))), 2),
        LoginFailedCount = 0, LoginFailedOnDate = NULL, AccountLocked = 0
    WHERE Email_id = @User OR user_name = @User;
END
GO

-- A new registration waits with an empty role until an admin assigns one.
CREATE PROCEDURE dbo.InsertUser
    @UserName NVARCHAR(200),
    @Email_id NVARCHAR(256),
    @Role NVARCHAR(50) = '',
    @Password NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Salt NVARCHAR(64) = REPLACE(CAST(NEWID() AS NVARCHAR(36)), '-', '');
    INSERT INTO dbo.ZALREVIA_User (user_name, Email_id, Role, Password, Salt, Preferred_name, Country, BusinessAddress, Status, CreatedOn)
    VALUES (@UserName, @Email_id, '', CONVERT(NVARCHAR(128), HASHBYTES('SHA2_512', CAST(@Password + @Salt AS NVARCHAR(4000))), 2), @Salt,
            @UserName, N'USA', N'New York', 1, GETDATE());
END
GO

CREATE PROCEDURE dbo.CheckEmailExists
    @Email_id NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CAST(COUNT(*) AS INT) FROM dbo.ZALREVIA_User WHERE Email_id = @Email_id;
END
GO

CREATE PROCEDURE dbo.CheckUsernameExists
    @UserName NVARCHAR(200)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CAST(COUNT(*) AS INT) FROM dbo.ZALREVIA_User WHERE user_name = @UserName;
END
GO

CREATE PROCEDURE dbo.CheckEmailEmployeeExists
    @Email_id NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CAST(COUNT(*) AS INT) FROM dbo.ZALREVIA_Employee WHERE Email_id = @Email_id;
END
GO

CREATE PROCEDURE dbo.VerifyUserPassword
    @UserId BIGINT,
    @Role NVARCHAR(50) = NULL,
    @Password NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CAST(CASE WHEN EXISTS (
        SELECT 1 FROM dbo.ZALREVIA_User
        WHERE user_id = @UserId AND ISNULL(Password, '') <> ''
          AND Password = CONVERT(NVARCHAR(128), HASHBYTES('SHA2_512', CAST(@Password + ISNULL(Salt, '') AS NVARCHAR(4000))), 2)
    ) THEN 1 ELSE 0 END AS BIT) AS IsValid;
END
GO

-- ===== Security questions =====

CREATE PROCEDURE dbo.GetSecurityQuestions
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, Question FROM dbo.SecurityQuestion ORDER BY Id;
END
GO

CREATE PROCEDURE dbo.UpsertUserSecurityQuestionAnswer
    @UserId BIGINT,
    @SecurityQuestionId INT,
    @SecurityAnswer NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.UserSecurityAnswer WHERE UserId = @UserId AND SecurityQuestionId = @SecurityQuestionId)
        UPDATE dbo.UserSecurityAnswer SET SecurityAnswer = @SecurityAnswer, UpdatedOn = GETDATE()
        WHERE UserId = @UserId AND SecurityQuestionId = @SecurityQuestionId;
    ELSE
        INSERT INTO dbo.UserSecurityAnswer (UserId, SecurityQuestionId, SecurityAnswer, UpdatedOn)
        VALUES (@UserId, @SecurityQuestionId, @SecurityAnswer, GETDATE());
END
GO

CREATE PROCEDURE dbo.sp_User_GetSecurityQuestionsByUserId
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.SecurityQuestionId, q.Question
    FROM dbo.UserSecurityAnswer a
    INNER JOIN dbo.SecurityQuestion q ON q.Id = a.SecurityQuestionId
    WHERE a.UserId = @UserId
    ORDER BY a.UpdatedOn, a.SecurityQuestionId;
END
GO

CREATE PROCEDURE dbo.GetUserSecurityQuestionsForReset
    @UserNameOrEmail NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.SecurityQuestionId, q.Question
    FROM dbo.UserSecurityAnswer a
    INNER JOIN dbo.SecurityQuestion q ON q.Id = a.SecurityQuestionId
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = a.UserId
    WHERE u.Email_id = @UserNameOrEmail OR u.user_name = @UserNameOrEmail
    ORDER BY a.SecurityQuestionId;
END
GO

CREATE PROCEDURE dbo.VerifyUserSecurityAnswersTwo
    @UserNameOrEmail NVARCHAR(256),
    @QuestionId1 INT,
    @Answer1 NVARCHAR(256),
    @QuestionId2 INT,
    @Answer2 NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UserId INT;
    SELECT TOP 1 @UserId = user_id FROM dbo.ZALREVIA_User WHERE Email_id = @UserNameOrEmail OR user_name = @UserNameOrEmail ORDER BY user_id;
    SELECT CAST(CASE WHEN
        EXISTS (SELECT 1 FROM dbo.UserSecurityAnswer WHERE UserId = @UserId AND SecurityQuestionId = @QuestionId1 AND LTRIM(RTRIM(SecurityAnswer)) = LTRIM(RTRIM(@Answer1)))
        AND EXISTS (SELECT 1 FROM dbo.UserSecurityAnswer WHERE UserId = @UserId AND SecurityQuestionId = @QuestionId2 AND LTRIM(RTRIM(SecurityAnswer)) = LTRIM(RTRIM(@Answer2)))
        THEN 1 ELSE 0 END AS BIT);
END
GO

CREATE PROCEDURE dbo.VerifyUserSecurityAnswers
    @UserNameOrEmail NVARCHAR(256),
    @QuestionId1 INT, @Answer1 NVARCHAR(256),
    @QuestionId2 INT, @Answer2 NVARCHAR(256),
    @QuestionId3 INT, @Answer3 NVARCHAR(256)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UserId INT;
    SELECT TOP 1 @UserId = user_id FROM dbo.ZALREVIA_User WHERE Email_id = @UserNameOrEmail OR user_name = @UserNameOrEmail ORDER BY user_id;
    SELECT CASE WHEN
        EXISTS (SELECT 1 FROM dbo.UserSecurityAnswer WHERE UserId = @UserId AND SecurityQuestionId = @QuestionId1 AND SecurityAnswer = @Answer1)
        AND EXISTS (SELECT 1 FROM dbo.UserSecurityAnswer WHERE UserId = @UserId AND SecurityQuestionId = @QuestionId2 AND SecurityAnswer = @Answer2)
        AND EXISTS (SELECT 1 FROM dbo.UserSecurityAnswer WHERE UserId = @UserId AND SecurityQuestionId = @QuestionId3 AND SecurityAnswer = @Answer3)
        THEN 1 ELSE 0 END AS IsValid;
END
GO

-- ===== Menus, page access, favourites =====

CREATE PROCEDURE dbo.sp_User_IsPageAccessible
    @PageUrl NVARCHAR(400),
    @Role NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Page NVARCHAR(400) = LTRIM(RTRIM(ISNULL(@PageUrl, '')));
    IF CHARINDEX('?', @Page) > 0 SET @Page = LEFT(@Page, CHARINDEX('?', @Page) - 1);
    IF RIGHT(@Page, 5) = '.aspx' SET @Page = LEFT(@Page, LEN(@Page) - 5);
    DECLARE @PageAspx NVARCHAR(400) = @Page + '.aspx';

    IF @Role = 'Admin'
    BEGIN
        SELECT 1;
        RETURN;
    END

    DECLARE @Governed INT = 0, @Allowed INT = 0;

    SELECT @Governed = COUNT(*)
    FROM (SELECT CASE WHEN CHARINDEX('?', MenuUrl) > 0 THEN LEFT(MenuUrl, CHARINDEX('?', MenuUrl) - 1) ELSE MenuUrl END AS Url
          FROM dbo.SidebarMenu WHERE IsActive = 1 AND RequiresPermission = 1 AND MenuUrl IS NOT NULL) m
    WHERE m.Url = @Page OR m.Url = @PageAspx;

    SELECT @Governed = @Governed + COUNT(*) FROM dbo.PageAccess WHERE PageUrl = @Page OR PageUrl = @PageAspx;

    IF @Governed = 0
    BEGIN
        SELECT 1;
        RETURN;
    END

    SELECT @Allowed = COUNT(*)
    FROM (SELECT MenuId, CASE WHEN CHARINDEX('?', MenuUrl) > 0 THEN LEFT(MenuUrl, CHARINDEX('?', MenuUrl) - 1) ELSE MenuUrl END AS Url
          FROM dbo.SidebarMenu WHERE IsActive = 1 AND RequiresPermission = 1 AND MenuUrl IS NOT NULL) m
    INNER JOIN dbo.SidebarMenuRoleAccess r ON r.MenuId = m.MenuId
    WHERE (m.Url = @Page OR m.Url = @PageAspx) AND r.RoleName = @Role;

    SELECT @Allowed = @Allowed + COUNT(*) FROM dbo.PageAccess WHERE (PageUrl = @Page OR PageUrl = @PageAspx) AND RoleName = @Role;

    SELECT @Allowed;
END
GO

CREATE PROCEDURE dbo.GetSidebarMenuDefinition
AS
BEGIN
    SET NOCOUNT ON;
    SELECT MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, OpenInNewTab, RequiresPermission
    FROM dbo.SidebarMenu
    WHERE IsActive = 1
    ORDER BY SortOrder, MenuTitle;
END
GO

CREATE PROCEDURE dbo.GetAllowedMenusByRole
    @Role NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT MenuId FROM dbo.SidebarMenuRoleAccess WHERE RoleName = @Role;
END
GO

CREATE PROCEDURE dbo.GetSidebarMenuAdminGrid
AS
BEGIN
    SET NOCOUNT ON;
    SELECT m.MenuId, m.ParentMenuId, m.MenuTitle, m.MenuUrl, m.IconClass, m.CssClass, m.SortOrder, m.IsActive, m.OpenInNewTab, m.RequiresPermission,
           STUFF((SELECT ',' + r.RoleName FROM dbo.SidebarMenuRoleAccess r WHERE r.MenuId = m.MenuId ORDER BY r.RoleName FOR XML PATH('')), 1, 1, '') AS Roles
    FROM dbo.SidebarMenu m
    ORDER BY m.SortOrder, m.MenuTitle;
END
GO

CREATE PROCEDURE dbo.GetSidebarMenuById
    @MenuId NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission
    FROM dbo.SidebarMenu WHERE MenuId = @MenuId;
END
GO

CREATE PROCEDURE dbo.GetAvailableRoles
AS
BEGIN
    SET NOCOUNT ON;
    SELECT RoleName FROM dbo.Role ORDER BY RoleName;
END
GO

CREATE PROCEDURE dbo.GetSidebarMenuRoleAccess
    @MenuId NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT RoleName FROM dbo.SidebarMenuRoleAccess WHERE MenuId = @MenuId ORDER BY RoleName;
END
GO

CREATE PROCEDURE dbo.SaveSidebarMenu
    @MenuId NVARCHAR(100),
    @ParentMenuId NVARCHAR(100) = NULL,
    @MenuTitle NVARCHAR(200),
    @MenuUrl NVARCHAR(400) = NULL,
    @IconClass NVARCHAR(200) = NULL,
    @CssClass NVARCHAR(200) = NULL,
    @SortOrder INT = 0,
    @IsActive BIT = 1,
    @OpenInNewTab BIT = 0,
    @RequiresPermission BIT = 1
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.SidebarMenu WHERE MenuId = @MenuId)
        UPDATE dbo.SidebarMenu
        SET ParentMenuId = @ParentMenuId, MenuTitle = @MenuTitle, MenuUrl = @MenuUrl, IconClass = @IconClass, CssClass = @CssClass,
            SortOrder = @SortOrder, IsActive = @IsActive, OpenInNewTab = @OpenInNewTab, RequiresPermission = @RequiresPermission
        WHERE MenuId = @MenuId;
    ELSE
        INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission)
        VALUES (@MenuId, @ParentMenuId, @MenuTitle, @MenuUrl, @IconClass, @CssClass, @SortOrder, @IsActive, @OpenInNewTab, @RequiresPermission);
END
GO

CREATE PROCEDURE dbo.SaveSidebarMenuRoleAccess
    @MenuId NVARCHAR(100),
    @RolesCsv NVARCHAR(MAX) = ''
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.SidebarMenuRoleAccess WHERE MenuId = @MenuId;
    INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName)
    SELECT DISTINCT @MenuId, LTRIM(RTRIM(value)) FROM STRING_SPLIT(ISNULL(@RolesCsv, ''), ',') WHERE LTRIM(RTRIM(value)) <> '';
END
GO

CREATE PROCEDURE dbo.sp_User_GetFavoriteMenus
    @UserId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, SortOrder, MenuId, MenuTitle, MenuUrl FROM dbo.UserFavoriteMenu WHERE UserId = @UserId ORDER BY SortOrder, Id;
END
GO

CREATE PROCEDURE dbo.sp_User_AddFavoriteMenu
    @UserId INT,
    @MenuId NVARCHAR(100),
    @MenuTitle NVARCHAR(200),
    @MenuUrl NVARCHAR(400)
AS
BEGIN
    SET NOCOUNT ON;
    IF NOT EXISTS (SELECT 1 FROM dbo.UserFavoriteMenu WHERE UserId = @UserId AND MenuId = @MenuId)
    BEGIN
        DECLARE @Next INT = (SELECT ISNULL(MAX(SortOrder), 0) + 1 FROM dbo.UserFavoriteMenu WHERE UserId = @UserId);
        INSERT INTO dbo.UserFavoriteMenu (UserId, MenuId, MenuTitle, MenuUrl, SortOrder) VALUES (@UserId, @MenuId, @MenuTitle, @MenuUrl, @Next);
    END
END
GO

CREATE PROCEDURE dbo.sp_User_UpdateFavoriteMenuOrder
    @SortOrder INT,
    @UserId INT,
    @MenuId NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.UserFavoriteMenu SET SortOrder = @SortOrder WHERE UserId = @UserId AND MenuId = @MenuId;
END
GO

CREATE PROCEDURE dbo.sp_User_RemoveFavoriteMenu
    @UserId INT,
    @MenuId NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.UserFavoriteMenu WHERE UserId = @UserId AND MenuId = @MenuId;
END
GO

-- ===== User lists and e-mail lists =====

CREATE PROCEDURE dbo.GetAdminEmails
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Email_id FROM dbo.ZALREVIA_User WHERE Role = 'Admin' AND Status = 1;
END
GO

CREATE PROCEDURE dbo.GetAccountantEmails
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Email_id FROM dbo.ZALREVIA_User WHERE Role = 'Accountant' AND Status = 1;
END
GO

CREATE PROCEDURE dbo.GetManagerEmailByUserId
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT m.Email_id
    FROM dbo.ZALREVIA_User m
    WHERE m.user_id IN (SELECT ManagerId FROM dbo.ZALREVIA_UserManager WHERE UserId = @UserId
                        UNION SELECT ManagerId FROM dbo.ZALREVIA_User WHERE user_id = @UserId AND ManagerId IS NOT NULL);
END
GO

CREATE PROCEDURE dbo.GetEvaluatorMangerEmailByUserId
    @UserId BIGINT,
    @GoalYear INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT m.Email_id
    FROM dbo.ZALREVIA_User m
    WHERE m.user_id IN (SELECT ManagerId FROM dbo.ZALREVIA_UserManager WHERE UserId = @UserId
                        UNION SELECT ManagerId FROM dbo.ZALREVIA_User WHERE user_id = @UserId AND ManagerId IS NOT NULL);
END
GO

CREATE PROCEDURE dbo.GetUserEmailsById
    @UserIds NVARCHAR(MAX)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Email_id FROM dbo.ZALREVIA_User
    WHERE CAST(user_id AS NVARCHAR(20)) IN (SELECT LTRIM(RTRIM(value)) FROM STRING_SPLIT(@UserIds, ','));
END
GO

CREATE PROCEDURE dbo.UpdateUserRole
    @User_Id INT,
    @Role NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_User SET Role = @Role WHERE user_id = @User_Id;
END
GO

-- ===== Availability =====

CREATE PROCEDURE dbo.SaveEmployeeAvailability
    @UserId BIGINT,
    @AvailabilityStatus NVARCHAR(50),
    @FromTime DATETIME = NULL,
    @ToTime DATETIME = NULL
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.ZALREVIA_EmployeeAvailability (UserId, AvailabilityStatus, FromTime, ToTime, CreatedAt)
    VALUES (@UserId, @AvailabilityStatus, @FromTime, @ToTime, GETDATE());
END
GO

CREATE PROCEDURE dbo.GetLocationEndTime
    @LocationName NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 EndTime FROM dbo.ZALREVIA_Location WHERE Name = @LocationName;
END
GO

CREATE PROCEDURE dbo.CheckIfAvailable
    @UserId BIGINT,
    @Date DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CAST(COUNT(*) AS INT) FROM dbo.ZALREVIA_EmployeeAvailability
    WHERE UserId = @UserId AND CreatedAt >= CAST(@Date AS DATE) AND CreatedAt < DATEADD(DAY, 1, CAST(@Date AS DATE));
END
GO

CREATE PROCEDURE dbo.DeleteEmployeeAvailability
    @Id INT = NULL,
    @UserId BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.ZALREVIA_EmployeeAvailability WHERE Id = @Id;
END
GO

-- Today's latest entry of the user; times as HH:mm.
CREATE PROCEDURE dbo.GetLatestAvailability
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 AvailabilityStatus, CONVERT(VARCHAR(5), FromTime, 108) AS FromTime, CONVERT(VARCHAR(5), ToTime, 108) AS ToTime
    FROM dbo.ZALREVIA_EmployeeAvailability
    WHERE UserId = @UserId AND CreatedAt >= CAST(GETDATE() AS DATE)
    ORDER BY CreatedAt DESC, Id DESC;
END
GO

-- Each active user's latest entry of today.
CREATE PROCEDURE dbo.GetAllUsersAvailability
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.UserId, u.user_name AS UserName, a.AvailabilityStatus, CONVERT(VARCHAR(5), a.FromTime, 108) AS FromTime, CONVERT(VARCHAR(5), a.ToTime, 108) AS ToTime
    FROM dbo.ZALREVIA_EmployeeAvailability a
    INNER JOIN dbo.ZALREVIA_User u ON u.user_id = a.UserId AND u.Status = 1
    WHERE a.Id = (SELECT MAX(b.Id) FROM dbo.ZALREVIA_EmployeeAvailability b WHERE b.UserId = a.UserId AND b.CreatedAt >= CAST(GETDATE() AS DATE))
    ORDER BY u.user_name;
END
GO

CREATE PROCEDURE dbo.GetUserNameById
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT user_name FROM dbo.ZALREVIA_User WHERE user_id = @UserId;
END
GO

-- ===== Announcements and notifications =====

CREATE PROCEDURE dbo.sp_Announcement_GetForUser
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.Id, a.Title, a.Message, a.EndDate, a.IsHighPriority, a.CreatedDate,
           CAST(CASE WHEN EXISTS (SELECT 1 FROM dbo.AnnouncementRead r WHERE r.AnnouncementId = a.Id AND r.UserId = @UserId) THEN 1 ELSE 0 END AS BIT) AS IsRead
    FROM dbo.Announcement a
    WHERE a.EndDate >= CAST(GETDATE() AS DATE)
    ORDER BY a.CreatedDate DESC;
END
GO

CREATE PROCEDURE dbo.sp_Announcement_GetHighPriorityForUser
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT a.Id, a.Title, a.Message, a.EndDate, a.IsHighPriority, a.CreatedDate,
           CAST(CASE WHEN EXISTS (SELECT 1 FROM dbo.AnnouncementRead r WHERE r.AnnouncementId = a.Id AND r.UserId = @UserId) THEN 1 ELSE 0 END AS BIT) AS IsRead
    FROM dbo.Announcement a
    WHERE a.EndDate >= CAST(GETDATE() AS DATE) AND a.IsHighPriority = 1
    ORDER BY a.CreatedDate DESC;
END
GO

CREATE PROCEDURE dbo.sp_Announcement_GetAll
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, Title, Message, EndDate, IsHighPriority, CreatedDate, CAST(0 AS BIT) AS IsRead
    FROM dbo.Announcement
    ORDER BY CreatedDate DESC, Id DESC;
END
GO

CREATE PROCEDURE dbo.sp_Announcement_GetById
    @Id INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, Title, Message, EndDate, IsHighPriority, CreatedDate, CAST(0 AS BIT) AS IsRead
    FROM dbo.Announcement WHERE Id = @Id;
END
GO

CREATE PROCEDURE dbo.sp_Announcement_Insert
    @Title NVARCHAR(400),
    @Message NVARCHAR(MAX),
    @EndDate DATETIME,
    @IsHighPriority BIT,
    @CreatedBy BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.Announcement (Title, Message, EndDate, IsHighPriority, CreatedDate, CreatedBy)
    VALUES (@Title, @Message, @EndDate, @IsHighPriority, GETDATE(), @CreatedBy);
END
GO

CREATE PROCEDURE dbo.sp_Announcement_Update
    @Id INT,
    @Title NVARCHAR(400),
    @Message NVARCHAR(MAX),
    @EndDate DATETIME,
    @IsHighPriority BIT
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.Announcement SET Title = @Title, Message = @Message, EndDate = @EndDate, IsHighPriority = @IsHighPriority WHERE Id = @Id;
END
GO

CREATE PROCEDURE dbo.sp_Announcement_MarkRead
    @UserId INT,
    @AnnouncementId INT
AS
BEGIN
    SET NOCOUNT ON;
    IF NOT EXISTS (SELECT 1 FROM dbo.AnnouncementRead WHERE UserId = @UserId AND AnnouncementId = @AnnouncementId)
        INSERT INTO dbo.AnnouncementRead (UserId, AnnouncementId, ReadOn) VALUES (@UserId, @AnnouncementId, GETDATE());
END
GO

CREATE PROCEDURE dbo.sp_Announcement_MarkAllRead
    @UserId INT
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.AnnouncementRead (UserId, AnnouncementId, ReadOn)
    SELECT @UserId, a.Id, GETDATE() FROM dbo.Announcement a
    WHERE NOT EXISTS (SELECT 1 FROM dbo.AnnouncementRead r WHERE r.UserId = @UserId AND r.AnnouncementId = a.Id);
END
GO

CREATE PROCEDURE dbo.sp_Notification_GetAll
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ID, Notification, NotificationType, CreatedAt FROM dbo.Notification ORDER BY CreatedAt DESC, ID DESC;
END
GO

CREATE PROCEDURE dbo.sp_Notification_GetByUser
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ID, Notification, NotificationType, CreatedAt FROM dbo.Notification
    WHERE UserId = @UserId OR UserId IS NULL
    ORDER BY CreatedAt DESC, ID DESC;
END
GO

-- ===== Support tickets and quick links =====

CREATE PROCEDURE dbo.GetSupportCategoryByName
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, Name FROM dbo.SupportCategory ORDER BY Name;
END
GO

CREATE PROCEDURE dbo.GetSupportSubCategory
    @SupportCategoryID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, Name FROM dbo.SupportSubCategory WHERE SupportCategoryID = @SupportCategoryID ORDER BY Name;
END
GO

CREATE PROCEDURE dbo.sp_InsertSupportRequest
    @EmployeeID BIGINT,
    @SupportCategory NVARCHAR(200),
    @SupportSubCategory NVARCHAR(200) = NULL,
    @Description NVARCHAR(MAX) = NULL,
    @Status NVARCHAR(50) = 'Requested',
    @FilePath NVARCHAR(500) = NULL,
    @ActionBy BIGINT = NULL,
    @ActionTime DATETIME = NULL
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.SupportRequest (EmployeeID, SupportCategory, SupportSubCategory, Description, Status, FilePath, ActionBy, ActionTime, CreatedAt)
    VALUES (@EmployeeID, @SupportCategory, @SupportSubCategory, @Description, @Status, @FilePath, @ActionBy, ISNULL(@ActionTime, GETDATE()), GETDATE());
END
GO

CREATE PROCEDURE dbo.sp_GetSupportRequestsIndividual
    @EmployeeID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT s.ID, s.EmployeeID, u.user_name AS EmployeeName, s.SupportCategory, s.SupportSubCategory, s.Description, s.Status, s.FilePath,
           s.ActionTime, s.CreatedAt
    FROM dbo.SupportRequest s
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = s.EmployeeID
    WHERE s.EmployeeID = @EmployeeID
    ORDER BY s.CreatedAt DESC, s.ID DESC;
END
GO

CREATE PROCEDURE dbo.sp_GetSupportRequests
    @Status NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT s.ID, s.EmployeeID, u.user_name AS EmployeeName, s.SupportCategory, s.SupportSubCategory, s.Description, s.Status, s.FilePath,
           s.ActionTime, s.CreatedAt, a.user_name AS ActionByName
    FROM dbo.SupportRequest s
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = s.EmployeeID
    LEFT JOIN dbo.ZALREVIA_User a ON a.user_id = s.ActionBy
    WHERE @Status IS NULL OR s.Status = @Status
    ORDER BY s.CreatedAt DESC, s.ID DESC;
END
GO

CREATE PROCEDURE dbo.sp_UpdateSupportRequest
    @ID INT,
    @ActionBy BIGINT,
    @Status NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.SupportRequest SET Status = @Status, ActionBy = @ActionBy, ActionTime = GETDATE() WHERE ID = @ID;
END
GO

CREATE PROCEDURE dbo.Zalrevia_GetQuickLinks
AS
BEGIN
    SET NOCOUNT ON;
    SELECT LinkName, LinkURL, IconPath, IconStyle, OpenInNewTab FROM dbo.QuickLink ORDER BY SortOrder, LinkName;
END
GO

-- ===== Common lookups (Id, Name) =====
-- Task statuses (Zalrevia_TaskStatus, Zalrevia_ExternalStatus) are tables of 35-tasks.

CREATE PROCEDURE dbo.GetLifeCycleStage AS BEGIN SET NOCOUNT ON; SELECT Id, Name FROM dbo.ZALREVIA_LifeCycleStage ORDER BY Id; END
GO
CREATE PROCEDURE dbo.GetCountry AS BEGIN SET NOCOUNT ON; SELECT Id, Name FROM dbo.ZALREVIA_Country ORDER BY Name; END
GO
CREATE PROCEDURE dbo.GetCountryCodeByName
    @Country NVARCHAR(200)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, CountryCode AS Name FROM dbo.ZALREVIA_Country WHERE Name = @Country;
END
GO
CREATE PROCEDURE dbo.GetCountryCode
    @Id INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, CountryCode AS Name, Name AS CountryName FROM dbo.ZALREVIA_Country WHERE @Id IS NULL OR REPLACE(CountryCode, '+', '') = CAST(@Id AS NVARCHAR(10)) ORDER BY Name;
END
GO
CREATE PROCEDURE dbo.GetIRSSitelink
    @State NVARCHAR(200)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, IRSSiteLink AS Name FROM dbo.ZALREVIA_State WHERE Code = @State OR Name = @State;
END
GO
CREATE PROCEDURE dbo.GetState AS BEGIN SET NOCOUNT ON; SELECT Id, Code AS Name FROM dbo.ZALREVIA_State ORDER BY Code; END
GO
CREATE PROCEDURE dbo.GetStateFull AS BEGIN SET NOCOUNT ON; SELECT Id, Name, Code FROM dbo.ZALREVIA_State ORDER BY Name; END
GO
CREATE PROCEDURE dbo.GetEntityType AS BEGIN SET NOCOUNT ON; SELECT Id, Name FROM dbo.ZALREVIA_EntityType ORDER BY Name; END
GO
CREATE PROCEDURE dbo.GetIndustry AS BEGIN SET NOCOUNT ON; SELECT Id, Name FROM dbo.ZALREVIA_Industry ORDER BY Name; END
GO
CREATE PROCEDURE dbo.GetProjectStatusDDL AS BEGIN SET NOCOUNT ON; SELECT Id, Name FROM (SELECT 0 AS Seq, N'0' AS Id, N'All' AS Name UNION SELECT DISTINCT 1, Status, Status FROM dbo.Zalrevia_ProjectService) s ORDER BY Seq, Name; END
GO
CREATE PROCEDURE dbo.GetTaskStatus AS BEGIN SET NOCOUNT ON; SELECT Id, Name FROM dbo.ZALREVIA_TaskStatus ORDER BY Id; END
GO
CREATE PROCEDURE dbo.GetExternalStatus AS BEGIN SET NOCOUNT ON; SELECT Id, Name FROM dbo.ZALREVIA_ExternalStatus ORDER BY Id; END
GO
CREATE PROCEDURE dbo.GetRatingQuestion AS BEGIN SET NOCOUNT ON; SELECT Id, Name FROM dbo.ZALREVIA_RatingQuestion ORDER BY Id; END
GO
CREATE PROCEDURE dbo.GetLocation AS BEGIN SET NOCOUNT ON; SELECT Id, Name FROM dbo.ZALREVIA_Location ORDER BY Name; END
GO
CREATE PROCEDURE dbo.GetPosition AS BEGIN SET NOCOUNT ON; SELECT Id, Name FROM dbo.ZALREVIA_Position ORDER BY Name; END
GO
CREATE PROCEDURE dbo.GetEmploymentType AS BEGIN SET NOCOUNT ON; SELECT Id, Name FROM dbo.ZALREVIA_EmploymentType ORDER BY Id; END
GO
CREATE PROCEDURE dbo.GetUsersDDL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT user_id AS Id, user_name AS Name FROM dbo.ZALREVIA_User WHERE Status = 1 AND ISNULL(Role, '') NOT IN ('', 'Removed') ORDER BY user_name;
END
GO
CREATE PROCEDURE dbo.GetAllUsersDDL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT user_id AS Id, user_name AS Name FROM dbo.ZALREVIA_User ORDER BY user_name;
END
GO
CREATE PROCEDURE dbo.GetManagerUsersDDL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT user_id AS Id, user_name AS Name FROM dbo.ZALREVIA_User WHERE Status = 1 AND Role IN ('Admin', 'Manager') ORDER BY user_name;
END
GO
CREATE PROCEDURE dbo.GetManagers
AS
BEGIN
    SET NOCOUNT ON;
    SELECT user_id AS Id, user_name AS Name FROM dbo.ZALREVIA_User WHERE Status = 1 AND Role IN ('Admin', 'Manager') ORDER BY user_name;
END
GO
CREATE PROCEDURE dbo.GetManagersByUserId
    @UserId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ManagerId FROM dbo.ZALREVIA_UserManager WHERE UserId = @UserId;
END
GO
CREATE PROCEDURE dbo.GetUserEmails
AS
BEGIN
    SET NOCOUNT ON;
    SELECT user_id AS Id, Email_id AS Name, Email_id FROM dbo.ZALREVIA_User WHERE Status = 1 AND ISNULL(Role, '') NOT IN ('', 'Removed') ORDER BY Email_id;
END
GO

-- ===== Seed rows =====

INSERT INTO dbo.Role (RoleName) VALUES (N'Admin');
INSERT INTO dbo.Role (RoleName) VALUES (N'Manager');
INSERT INTO dbo.Role (RoleName) VALUES (N'User');
INSERT INTO dbo.Role (RoleName) VALUES (N'HR');
INSERT INTO dbo.Role (RoleName) VALUES (N'Accountant');
GO

INSERT INTO dbo.ZALREVIA_Location (Name, EndTime) VALUES (N'New York', '17:00:00');
INSERT INTO dbo.ZALREVIA_Location (Name, EndTime) VALUES (N'Chicago', '17:00:00');
INSERT INTO dbo.ZALREVIA_Location (Name, EndTime) VALUES (N'Lahore', '18:00:00');
INSERT INTO dbo.ZALREVIA_Location (Name, EndTime) VALUES (N'Islamabad', '18:00:00');
GO

INSERT INTO dbo.ZALREVIA_User (user_name, Email_id, Role, Password, Salt, Preferred_name, JobTitle, BusinessContact, MobileContact, BusinessAddress, StateZip, Country, Manager, ManagerId, MinHrs, UserType, HiringDate, Exception_Granted, IsEvaluator, Status)
VALUES (N'Site Admin', N'admin@elredor.example', N'Admin', NULL, NULL, N'Admin', N'Partner', N'212-555-0100', N'917-555-0100', N'New York', N'NY 10001', N'USA', NULL, NULL, 8, 1, '2015-01-05', 1, 1, 1);
INSERT INTO dbo.ZALREVIA_User (user_name, Email_id, Role, Password, Salt, Preferred_name, JobTitle, BusinessContact, MobileContact, BusinessAddress, StateZip, Country, Manager, ManagerId, MinHrs, UserType, HiringDate, Exception_Granted, IsEvaluator, Status)
VALUES (N'Mary Manager', N'mary.manager@contoso-staff.example', N'Manager', NULL, N'5eedsa1t0000000000000000000000a1', N'Mary', N'Tax Manager', N'212-555-0101', N'917-555-0101', N'New York', N'NY 10001', N'USA', N'Site Admin', 1, 8, 1, '2018-03-12', 0, 1, 1);
INSERT INTO dbo.ZALREVIA_User (user_name, Email_id, Role, Password, Salt, Preferred_name, JobTitle, BusinessContact, MobileContact, BusinessAddress, StateZip, Country, Manager, ManagerId, MinHrs, UserType, HiringDate, Exception_Granted, IsEvaluator, Status)
VALUES (N'Uma User', N'uma.user@contoso-staff.example', N'User', NULL, NULL, N'Uma', N'Tax Associate', N'312-555-0102', N'773-555-0102', N'Chicago', N'IL 60601', N'USA', N'Mary Manager', 2, 8, 1, '2021-06-01', 0, 0, 1);
INSERT INTO dbo.ZALREVIA_User (user_name, Email_id, Role, Password, Salt, Preferred_name, JobTitle, BusinessContact, MobileContact, BusinessAddress, StateZip, Country, Manager, ManagerId, MinHrs, UserType, HiringDate, Exception_Granted, IsEvaluator, Status)
VALUES (N'Hana HR', N'hana.hr@contoso-staff.example', N'Hr', NULL, NULL, N'Hana', N'HR Specialist', N'212-555-0103', N'917-555-0103', N'New York', N'NY 10001', N'USA', N'Mary Manager', 2, 8, 1, '2019-09-16', 0, 0, 1);
INSERT INTO dbo.ZALREVIA_User (user_name, Email_id, Role, Password, Salt, Preferred_name, JobTitle, BusinessContact, MobileContact, BusinessAddress, StateZip, Country, Manager, ManagerId, MinHrs, UserType, HiringDate, Exception_Granted, IsEvaluator, Status)
VALUES (N'Alan Accountant', N'alan.accountant@contoso-staff.example', N'Accountant', NULL, NULL, N'Alan', N'Accountant', N'212-555-0104', N'917-555-0104', N'New York', N'NY 10001', N'USA', N'Mary Manager', 2, 8, 1, '2020-02-03', 0, 0, 1);
GO

-- Mary Manager's password Welcome#2024, hashed as the code hashes it.
DECLARE @MarySalt NVARCHAR(64) = N'5eedsa1t0000000000000000000000a1';
DECLARE @MaryPassword NVARCHAR(256) = N'Welcome#2024';
UPDATE dbo.ZALREVIA_User
SET Password = CONVERT(NVARCHAR(128), HASHBYTES('SHA2_512', CAST(@MaryPassword + @MarySalt AS NVARCHAR(4000))), 2)
WHERE Email_id = N'mary.manager@contoso-staff.example';
GO

INSERT INTO dbo.ZALREVIA_UserManager (UserId, ManagerId) VALUES (2, 1);
INSERT INTO dbo.ZALREVIA_UserManager (UserId, ManagerId) VALUES (3, 2);
INSERT INTO dbo.ZALREVIA_UserManager (UserId, ManagerId) VALUES (4, 2);
INSERT INTO dbo.ZALREVIA_UserManager (UserId, ManagerId) VALUES (5, 2);
GO

INSERT INTO dbo.ZALREVIA_Employee (Name, Title, ZoomNumber, Location, Email_id, StartDate) VALUES (N'Site Admin', N'Partner', N'100', N'New York', N'admin@elredor.example', '2015-01-05');
INSERT INTO dbo.ZALREVIA_Employee (Name, Title, ZoomNumber, Location, Email_id, StartDate) VALUES (N'Mary Manager', N'Tax Manager', N'101', N'New York', N'mary.manager@contoso-staff.example', '2018-03-12');
INSERT INTO dbo.ZALREVIA_Employee (Name, Title, ZoomNumber, Location, Email_id, StartDate) VALUES (N'Uma User', N'Tax Associate', N'102', N'Chicago', N'uma.user@contoso-staff.example', '2021-06-01');
INSERT INTO dbo.ZALREVIA_Employee (Name, Title, ZoomNumber, Location, Email_id, StartDate) VALUES (N'Hana HR', N'HR Specialist', N'103', N'New York', N'hana.hr@contoso-staff.example', '2019-09-16');
INSERT INTO dbo.ZALREVIA_Employee (Name, Title, ZoomNumber, Location, Email_id, StartDate) VALUES (N'Alan Accountant', N'Accountant', N'104', N'New York', N'alan.accountant@contoso-staff.example', '2020-02-03');
INSERT INTO dbo.ZALREVIA_Employee (Name, Title, ZoomNumber, Location, Email_id, StartDate) VALUES (N'Nina Newhire', N'Tax Associate', N'105', N'Chicago', N'nina.newhire@contoso-staff.example', '2026-01-12');
INSERT INTO dbo.ZALREVIA_Employee (Name, Title, ZoomNumber, Location, Email_id, StartDate) VALUES (N'Pete Partner', N'Consultant', N'106', N'Lahore', N'pete.partner@contoso-partners.example', '2025-11-03');
GO

INSERT INTO dbo.SecurityQuestion (Question) VALUES (N'What was the name of your first pet?');
INSERT INTO dbo.SecurityQuestion (Question) VALUES (N'In which city were you born?');
INSERT INTO dbo.SecurityQuestion (Question) VALUES (N'What was the name of your first school?');
INSERT INTO dbo.SecurityQuestion (Question) VALUES (N'What is your favourite book?');
INSERT INTO dbo.SecurityQuestion (Question) VALUES (N'What was the make of your first car?');
GO

-- Mary Manager's answers: rex, boston, lincoln (questions 1-3).
INSERT INTO dbo.UserSecurityAnswer (UserId, SecurityQuestionId, SecurityAnswer) VALUES (2, 1, N'rex');
INSERT INTO dbo.UserSecurityAnswer (UserId, SecurityQuestionId, SecurityAnswer) VALUES (2, 2, N'boston');
INSERT INTO dbo.UserSecurityAnswer (UserId, SecurityQuestionId, SecurityAnswer) VALUES (2, 3, N'lincoln');
GO

-- Sidebar: dashboards and the shell's pages, and the groups other areas hang their menus on (a group shows
-- when one of its menus is visible to the role).
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuAdminDashboard', NULL, N'Admin Dashboard', N'/Dashboard/Dashboard.aspx', N'fa fa-tachometer', NULL, 1, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuDashboard', NULL, N'Dashboard', N'/Dashboard/UserDashboard.aspx', N'fa fa-home', NULL, 2, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'grpClients', NULL, N'Clients', NULL, N'fa fa-users', NULL, 10, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'grpProjects', NULL, N'Projects & Tasks', NULL, N'fa fa-briefcase', NULL, 20, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'grpTimesheet', NULL, N'Timesheet & Expenses', NULL, N'fa fa-clock-o', NULL, 30, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'grpLeave', NULL, N'Leave & Calendar', NULL, N'fa fa-calendar', NULL, 40, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'grpEvaluation', NULL, N'Evaluation & Goals', NULL, N'fa fa-line-chart', NULL, 50, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'grpDirectory', NULL, N'Firm Directory', NULL, N'fa fa-address-book', NULL, 60, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'grpDocuments', NULL, N'Documents', NULL, N'fa fa-folder-open', NULL, 70, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'grpSettings', NULL, N'Settings', NULL, N'fa fa-cogs', NULL, 80, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'grpHelp', NULL, N'Help & Links', NULL, N'fa fa-life-ring', NULL, 90, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuAnnouncements', N'grpSettings', N'Announcements', N'/Announcement/Announcement.aspx', N'fa fa-bullhorn', NULL, 1, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuNotificationsAdmin', N'grpSettings', N'Notifications', N'/Notifications/Notifications.aspx', N'fa fa-bell', NULL, 2, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuSupportAdmin', N'grpSettings', N'Support Tickets', N'/SupportDetails.aspx', N'fa fa-ticket', NULL, 3, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuAllNotifications', N'grpHelp', N'All Notifications', N'/Notifications/ViewAllNotifications.aspx', N'fa fa-bell-o', NULL, 1, 1, 0, 0);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuAllAnnouncements', N'grpHelp', N'All Announcements', N'/Announcement/ViewAllAnnouncements.aspx', N'fa fa-bullhorn', NULL, 2, 1, 0, 0);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuSupport', N'grpHelp', N'Support', N'/Support.aspx', N'fa fa-question-circle', NULL, 3, 1, 0, 0);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuQuickLinks', N'grpHelp', N'Quick Links', N'/quicklinks.aspx', N'fa fa-link', NULL, 4, 1, 0, 0);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuEmergencyNumbers', N'grpHelp', N'Emergency Numbers', N'/EmergencyNumbers.aspx', N'fa fa-phone', NULL, 5, 1, 0, 0);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuContact', N'grpHelp', N'Contact', N'/Contact.aspx', N'fa fa-envelope', NULL, 6, 1, 0, 0);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuAbout', N'grpHelp', N'About', N'/About.aspx', N'fa fa-info-circle', NULL, 7, 1, 0, 0);
GO

INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuAdminDashboard', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuDashboard', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuDashboard', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuDashboard', N'User');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuDashboard', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuDashboard', N'Accountant');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuAnnouncements', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuAnnouncements', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuNotificationsAdmin', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuSupportAdmin', N'Admin');
-- The open menus of Help & Links are listed for every role too: favourites show only menus listed for the role.
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName)
SELECT m.MenuId, r.RoleName FROM dbo.SidebarMenu m CROSS JOIN dbo.Role r WHERE m.ParentMenuId = N'grpHelp';
GO

INSERT INTO dbo.SupportCategory (Name) VALUES (N'ElreDor Portal');
INSERT INTO dbo.SupportCategory (Name) VALUES (N'Email');
INSERT INTO dbo.SupportCategory (Name) VALUES (N'Hardware');
GO
INSERT INTO dbo.SupportSubCategory (SupportCategoryID, Name) VALUES (1, N'Login');
INSERT INTO dbo.SupportSubCategory (SupportCategoryID, Name) VALUES (1, N'Timesheet');
INSERT INTO dbo.SupportSubCategory (SupportCategoryID, Name) VALUES (1, N'Other');
INSERT INTO dbo.SupportSubCategory (SupportCategoryID, Name) VALUES (2, N'Mailbox');
INSERT INTO dbo.SupportSubCategory (SupportCategoryID, Name) VALUES (2, N'Calendar');
INSERT INTO dbo.SupportSubCategory (SupportCategoryID, Name) VALUES (3, N'Laptop');
INSERT INTO dbo.SupportSubCategory (SupportCategoryID, Name) VALUES (3, N'Printer');
GO

INSERT INTO dbo.QuickLink (LinkName, LinkURL, IconPath, IconStyle, OpenInNewTab, SortOrder) VALUES (N'IRS', N'https://www.irs.gov/', NULL, N'WhiteBackground', 1, 1);
INSERT INTO dbo.QuickLink (LinkName, LinkURL, IconPath, IconStyle, OpenInNewTab, SortOrder) VALUES (N'Webmail', N'https://mail.example.com/?login={UserEmail}', NULL, N'CenteredAutoHeight', 1, 2);
INSERT INTO dbo.QuickLink (LinkName, LinkURL, IconPath, IconStyle, OpenInNewTab, SortOrder) VALUES (N'Help Desk', N'https://helpdesk.example.com/', NULL, N'WhiteBackground', 0, 3);
GO

INSERT INTO dbo.Announcement (Title, Message, EndDate, IsHighPriority, CreatedDate, CreatedBy) VALUES (N'Welcome to ElreDor', N'The firm portal is live. Report problems through Support.', '2030-12-31', 0, GETDATE(), 1);
INSERT INTO dbo.Announcement (Title, Message, EndDate, IsHighPriority, CreatedDate, CreatedBy) VALUES (N'Tax season deadline', N'All returns of the current season are due by April 15.', '2030-12-31', 1, GETDATE(), 1);
GO

INSERT INTO dbo.Notification (UserId, Notification, NotificationType, CreatedAt) VALUES (NULL, N'Welcome to ElreDor', N'/Announcement/ViewAllAnnouncements.aspx', GETDATE());
GO

INSERT INTO dbo.ZALREVIA_Country (Name, CountryCode) VALUES (N'USA', N'+1');
INSERT INTO dbo.ZALREVIA_Country (Name, CountryCode) VALUES (N'Canada', N'+1');
INSERT INTO dbo.ZALREVIA_Country (Name, CountryCode) VALUES (N'Pakistan', N'+92');
INSERT INTO dbo.ZALREVIA_Country (Name, CountryCode) VALUES (N'United Kingdom', N'+44');
GO
INSERT INTO dbo.ZALREVIA_State (Code, Name, IRSSiteLink) VALUES (N'NY', N'New York', N'https://www.tax.ny.gov/');
INSERT INTO dbo.ZALREVIA_State (Code, Name, IRSSiteLink) VALUES (N'NJ', N'New Jersey', N'https://www.nj.gov/treasury/taxation/');
INSERT INTO dbo.ZALREVIA_State (Code, Name, IRSSiteLink) VALUES (N'IL', N'Illinois', N'https://tax.illinois.gov/');
INSERT INTO dbo.ZALREVIA_State (Code, Name, IRSSiteLink) VALUES (N'CA', N'California', N'https://www.ftb.ca.gov/');
INSERT INTO dbo.ZALREVIA_State (Code, Name, IRSSiteLink) VALUES (N'TX', N'Texas', N'https://comptroller.texas.gov/');
INSERT INTO dbo.ZALREVIA_State (Code, Name, IRSSiteLink) VALUES (N'FL', N'Florida', N'https://floridarevenue.com/');
GO
INSERT INTO dbo.ZALREVIA_EntityType (Name) VALUES (N'Individual');
INSERT INTO dbo.ZALREVIA_EntityType (Name) VALUES (N'C Corporation');
INSERT INTO dbo.ZALREVIA_EntityType (Name) VALUES (N'S Corporation');
INSERT INTO dbo.ZALREVIA_EntityType (Name) VALUES (N'Partnership');
INSERT INTO dbo.ZALREVIA_EntityType (Name) VALUES (N'LLC');
INSERT INTO dbo.ZALREVIA_EntityType (Name) VALUES (N'Trust');
GO
INSERT INTO dbo.ZALREVIA_Industry (Name) VALUES (N'Real Estate');
INSERT INTO dbo.ZALREVIA_Industry (Name) VALUES (N'Technology');
INSERT INTO dbo.ZALREVIA_Industry (Name) VALUES (N'Healthcare');
INSERT INTO dbo.ZALREVIA_Industry (Name) VALUES (N'Retail');
GO
INSERT INTO dbo.ZALREVIA_LifeCycleStage (Name) VALUES (N'Lead');
INSERT INTO dbo.ZALREVIA_LifeCycleStage (Name) VALUES (N'Prospect');
INSERT INTO dbo.ZALREVIA_LifeCycleStage (Name) VALUES (N'Client');
INSERT INTO dbo.ZALREVIA_LifeCycleStage (Name) VALUES (N'Former Client');
GO
INSERT INTO dbo.ZALREVIA_Position (Name) VALUES (N'Partner');
INSERT INTO dbo.ZALREVIA_Position (Name) VALUES (N'Tax Manager');
INSERT INTO dbo.ZALREVIA_Position (Name) VALUES (N'Tax Associate');
INSERT INTO dbo.ZALREVIA_Position (Name) VALUES (N'HR Specialist');
INSERT INTO dbo.ZALREVIA_Position (Name) VALUES (N'Accountant');
INSERT INTO dbo.ZALREVIA_Position (Name) VALUES (N'Consultant');
GO
INSERT INTO dbo.ZALREVIA_EmploymentType (Id, Name) VALUES (1, N'Full Time');
INSERT INTO dbo.ZALREVIA_EmploymentType (Id, Name) VALUES (2, N'Part Time');
INSERT INTO dbo.ZALREVIA_EmploymentType (Id, Name) VALUES (3, N'Contractor');
GO
INSERT INTO dbo.ZALREVIA_ProjectStatus (Name) VALUES (N'Open');
INSERT INTO dbo.ZALREVIA_ProjectStatus (Name) VALUES (N'In Progress');
INSERT INTO dbo.ZALREVIA_ProjectStatus (Name) VALUES (N'On Hold');
INSERT INTO dbo.ZALREVIA_ProjectStatus (Name) VALUES (N'Closed');
GO
GO
INSERT INTO dbo.ZALREVIA_RatingQuestion (Name) VALUES (N'Quality of work');
INSERT INTO dbo.ZALREVIA_RatingQuestion (Name) VALUES (N'Timeliness');
INSERT INTO dbo.ZALREVIA_RatingQuestion (Name) VALUES (N'Communication');
GO
INSERT INTO dbo.ZALREVIA_WebsiteURL (EnvironmentType, Project, WebsiteURL) VALUES (N'Local', NULL, N'http://127.0.0.1:8080/');
GO

-- ===== User dashboard (tasks of 35-tasks, projects of 30-projects, timesheets of 40-timesheet) =====

-- Working days of the last 7 days before today without any timesheet row of the user.
CREATE PROCEDURE dbo.sp_UserDashboard_GetUsersWithoutTimesheet
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT d.MissingDate
    FROM (SELECT CAST(DATEADD(DAY, -n.N, CAST(GETDATE() AS DATE)) AS DATE) AS MissingDate
          FROM (SELECT 1 AS N UNION ALL SELECT 2 UNION ALL SELECT 3 UNION ALL SELECT 4 UNION ALL SELECT 5 UNION ALL SELECT 6 UNION ALL SELECT 7) n) d
    WHERE DATENAME(WEEKDAY, d.MissingDate) NOT IN ('Saturday', 'Sunday')
      AND NOT EXISTS (SELECT 1 FROM dbo.ZALREVIA_TimeSheet t WHERE t.User_Id = @UserId AND t.TimeSheetDate = d.MissingDate)
    ORDER BY d.MissingDate;
END
GO

CREATE PROCEDURE dbo.sp_UserDashboard_GetCountReport
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COUNT(*) AS TotalCount,
           ISNULL(SUM(CASE WHEN InternalStatus = 'Open' THEN 1 ELSE 0 END), 0) AS [Open],
           ISNULL(SUM(CASE WHEN InternalStatus IN ('Completed', 'Closed') THEN 1 ELSE 0 END), 0) AS [Closed],
           ISNULL(SUM(CASE WHEN InternalStatus = 'Pending' THEN 1 ELSE 0 END), 0) AS [Pending],
           ISNULL(SUM(CASE WHEN InternalStatus = 'In Progress' THEN 1 ELSE 0 END), 0) AS [In Progress],
           ISNULL(SUM(CASE WHEN InternalStatus = 'On Hold' THEN 1 ELSE 0 END), 0) AS [On Hold]
    FROM dbo.Zalrevia_TaskAssignment
    WHERE UserID = @UserId;
END
GO

CREATE PROCEDURE dbo.sp_UserDashboard_GetTaskCategoryDonut
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ISNULL(TaskCategory, 'Other') AS Category, COUNT(*) AS [Count]
    FROM dbo.Zalrevia_TaskAssignment
    WHERE UserID = @UserId
    GROUP BY ISNULL(TaskCategory, 'Other')
    ORDER BY COUNT(*) DESC;
END
GO

CREATE PROCEDURE dbo.sp_UserDashboard_GetClientTaskBar
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ISNULL(pm.Client, 'Other') AS ClientName, COUNT(*) AS TaskCount
    FROM dbo.Zalrevia_TaskAssignment ta
    LEFT JOIN dbo.Zalrevia_ProjectMaster pm ON pm.Project_id = ta.ProjectID
    WHERE ta.UserID = @UserId
    GROUP BY ISNULL(pm.Client, 'Other')
    ORDER BY COUNT(*) DESC;
END
GO

-- Clients and their entities as one list (Id, Name) for the expense claim's client list.
CREATE PROCEDURE dbo.sp_GetAllClientsWithEntities
AS
BEGIN
    SET NOCOUNT ON;
    SELECT x.Id, x.Name
    FROM (SELECT c.ClientID AS Id, LTRIM(RTRIM(ISNULL(c.FirstName, '') + N' ' + ISNULL(c.LastName, '') + N' ')) + ISNULL(c.BusinessName, N'') AS Name
          FROM dbo.Zalrevia_Client c
          WHERE ISNULL(c.IsDeleted, 0) = 0
          UNION ALL
          SELECT e.EntityID AS Id, LTRIM(RTRIM(ISNULL(e.FirstName, '') + N' ' + ISNULL(e.LastName, '') + N' ')) + ISNULL(e.BusinessName, N'') AS Name
          FROM dbo.Zalrevia_Entity e
          WHERE ISNULL(e.IsDeleted, 0) = 0) x
    ORDER BY x.Name;
END
GO
