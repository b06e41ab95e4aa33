-- Goals: goal sets (master rows and one copy per evaluator), evaluators chosen per year,
-- success factors and rating scale; their procedures and seed rows.

CREATE TABLE dbo.GoalSuccessFactor (
    SuccessFactorId INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(200) NOT NULL,
    IsActive BIT NOT NULL DEFAULT 1
);
GO

CREATE TABLE dbo.GoalRatingScale (
    RatingId INT IDENTITY(1,1) PRIMARY KEY,
    RatingText NVARCHAR(100) NOT NULL,
    IsActive BIT NOT NULL DEFAULT 1
);
GO

-- Masters: ManagerId and ParentEmployeeGoalId NULL. Evaluator copies: both set.
CREATE TABLE dbo.EmployeeGoals (
    EmployeeGoalId INT IDENTITY(1,1) PRIMARY KEY,
    UserId INT NOT NULL,
    GoalYear INT NOT NULL,
    GoalNo INT NULL,
    GoalNumber INT NOT NULL,
    SuccessFactorId INT NULL,
    MidYearRatingId INT NULL,
    YearEndRatingId INT NULL,
    SmartGoalDescription NVARCHAR(MAX) NULL,
    Importance NVARCHAR(MAX) NULL,
    Actions NVARCHAR(MAX) NULL,
    Timeline NVARCHAR(MAX) NULL,
    Measurement NVARCHAR(MAX) NULL,
    Resources NVARCHAR(MAX) NULL,
    MidYearReflection NVARCHAR(MAX) NULL,
    YearEndReflection NVARCHAR(MAX) NULL,
    CreatedBy INT NULL,
    CreatedOn DATETIME NULL DEFAULT GETDATE(),
    ApprovalStatus NVARCHAR(50) NULL,
    ActionBy INT NULL,
    ActionOn DATETIME NULL,
    ModifiedBy INT NULL,
    ModifiedOn DATETIME NULL,
    ManagerId INT NULL,
    EvaluatorId INT NULL,
    ParentEmployeeGoalId INT NULL,
    SelfMidYearRatingId INT NULL,
    SelfMidYearComment NVARCHAR(MAX) NULL,
    SelfYearEndRatingId INT NULL,
    SelfYearEndComment NVARCHAR(MAX) NULL,
    EvaluatorMidYearRatingId INT NULL,
    EvaluatorMidYearComment NVARCHAR(MAX) NULL,
    EvaluatorYearEndRatingId INT NULL,
    EvaluatorYearEndComment NVARCHAR(MAX) NULL,
    RejectionComment NVARCHAR(MAX) NULL,
    CONSTRAINT CK__EmployeeG__GoalN__3A4CA8FD CHECK (GoalNumber BETWEEN 1 AND 10)
);
GO

CREATE TABLE dbo.EmployeeGoalEvaluation (
    EmployeeGoalEvaluationId INT IDENTITY(1,1) PRIMARY KEY,
    EmployeeGoalId INT NOT NULL,
    ManagerId INT NOT NULL,
    MidYearRatingId INT NULL,
    YearEndRatingId INT NULL,
    MidYearDescription NVARCHAR(MAX) NULL,
    YearEndDescription NVARCHAR(MAX) NULL,
    ApprovalStatus NVARCHAR(50) NULL,
    ActionBy INT NULL,
    ActionOn DATETIME NULL,
    GoalNo INT NULL
);
GO

-- The evaluators an employee picked for a goal year.
CREATE TABLE dbo.EmployeeGoalEvaluator (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    UserId INT NOT NULL,
    ManagerId INT NOT NULL,
    GoalYear INT NULL
);
GO

-- ---------------------------------------------------------------- procedures

CREATE PROCEDURE dbo.sp_GetNextGoalNo
    @UserId INT,
    @GoalYear INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ISNULL(MAX(GoalNo), 0) + 1 AS NextGoalNo
    FROM dbo.EmployeeGoals
    WHERE UserId = @UserId AND GoalYear = @GoalYear AND ParentEmployeeGoalId IS NULL;
END
GO

CREATE PROCEDURE dbo.GetvaluatorManagerByUserId
    @UserId INT,
    @GoalYear INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT e.ManagerId, u.user_name AS ManagerName
    FROM dbo.EmployeeGoalEvaluator e
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = e.ManagerId
    WHERE e.UserId = @UserId AND (@GoalYear IS NULL OR e.GoalYear = @GoalYear)
    ORDER BY u.user_name;
END
GO

CREATE PROCEDURE dbo.SaveEvaluatorManagers
    @UserId INT,
    @GoalYear INT,
    @ManagerIds NVARCHAR(MAX) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.EmployeeGoalEvaluator WHERE UserId = @UserId AND GoalYear = @GoalYear;
    INSERT INTO dbo.EmployeeGoalEvaluator (UserId, ManagerId, GoalYear)
    SELECT DISTINCT @UserId, CAST(value AS INT), @GoalYear
    FROM STRING_SPLIT(ISNULL(@ManagerIds, ''), ',')
    WHERE LTRIM(RTRIM(value)) <> '';
END
GO

CREATE PROCEDURE dbo.sp_SaveEmployeeGoal
    @UserId INT,
    @GoalYear INT,
    @GoalNo INT = NULL,
    @GoalNumber INT,
    @SuccessFactorId INT = NULL,
    @SmartGoalDescription NVARCHAR(MAX) = NULL,
    @Importance NVARCHAR(MAX) = NULL,
    @Actions NVARCHAR(MAX) = NULL,
    @Timeline NVARCHAR(MAX) = NULL,
    @Measurement NVARCHAR(MAX) = NULL,
    @Resources NVARCHAR(MAX) = NULL,
    @MidYearReflection NVARCHAR(MAX) = NULL,
    @YearEndReflection NVARCHAR(MAX) = NULL,
    @CreatedBy INT = NULL,
    @EmployeeGoalId BIGINT = NULL OUTPUT,
    @ManagerId INT = NULL,
    @ParentEmployeeGoalId BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF @GoalNo IS NULL
        SELECT @GoalNo = ISNULL(MAX(GoalNo), 0) + 1 FROM dbo.EmployeeGoals
        WHERE UserId = @UserId AND GoalYear = @GoalYear AND ParentEmployeeGoalId IS NULL;

    SET @EmployeeGoalId = NULL;
    SELECT TOP 1 @EmployeeGoalId = EmployeeGoalId
    FROM dbo.EmployeeGoals
    WHERE UserId = @UserId AND GoalYear = @GoalYear AND GoalNo = @GoalNo AND GoalNumber = @GoalNumber
      AND ((@ManagerId IS NULL AND ManagerId IS NULL) OR ManagerId = @ManagerId)
      AND ((@ParentEmployeeGoalId IS NULL AND ParentEmployeeGoalId IS NULL) OR ParentEmployeeGoalId = @ParentEmployeeGoalId)
    ORDER BY EmployeeGoalId;

    IF @EmployeeGoalId IS NULL
    BEGIN
        INSERT INTO dbo.EmployeeGoals (UserId, GoalYear, GoalNo, GoalNumber, SuccessFactorId, SmartGoalDescription,
            Importance, Actions, Timeline, Measurement, Resources, MidYearReflection, YearEndReflection,
            CreatedBy, CreatedOn, ApprovalStatus, ManagerId, ParentEmployeeGoalId)
        VALUES (@UserId, @GoalYear, @GoalNo, @GoalNumber, @SuccessFactorId, @SmartGoalDescription,
            @Importance, @Actions, @Timeline, @Measurement, @Resources, @MidYearReflection, @YearEndReflection,
            @CreatedBy, GETDATE(), 'Save', @ManagerId, @ParentEmployeeGoalId);
        SET @EmployeeGoalId = SCOPE_IDENTITY();
    END
    ELSE
        UPDATE dbo.EmployeeGoals
        SET SuccessFactorId = @SuccessFactorId, SmartGoalDescription = @SmartGoalDescription, Importance = @Importance,
            Actions = @Actions, Timeline = @Timeline, Measurement = @Measurement, Resources = @Resources,
            MidYearReflection = @MidYearReflection, YearEndReflection = @YearEndReflection,
            ModifiedBy = @CreatedBy, ModifiedOn = GETDATE()
        WHERE EmployeeGoalId = @EmployeeGoalId;
END
GO

CREATE PROCEDURE dbo.sp_AddEmployeeGoal
    @UserId INT,
    @GoalYear INT,
    @GoalNumber INT,
    @CreatedBy INT = NULL,
    @GoalNo INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    -- A goal added after the blank goal that an unsaved set opens with (sp_GetEmployeeGoals) keeps that goal.
    IF @GoalNumber > 1 AND NOT EXISTS (SELECT 1 FROM dbo.EmployeeGoals WHERE UserId = @UserId AND GoalYear = @GoalYear AND GoalNo = @GoalNo
                                       AND ManagerId IS NULL AND ParentEmployeeGoalId IS NULL)
        INSERT INTO dbo.EmployeeGoals (UserId, GoalYear, GoalNo, GoalNumber, CreatedBy, CreatedOn, ApprovalStatus)
        VALUES (@UserId, @GoalYear, @GoalNo, 1, @CreatedBy, GETDATE(), 'Save');
    IF NOT EXISTS (SELECT 1 FROM dbo.EmployeeGoals
                   WHERE UserId = @UserId AND GoalYear = @GoalYear AND GoalNo = @GoalNo AND GoalNumber = @GoalNumber
                     AND ManagerId IS NULL AND ParentEmployeeGoalId IS NULL)
        INSERT INTO dbo.EmployeeGoals (UserId, GoalYear, GoalNo, GoalNumber, CreatedBy, CreatedOn, ApprovalStatus)
        VALUES (@UserId, @GoalYear, @GoalNo, @GoalNumber, @CreatedBy, GETDATE(), 'Save');
END
GO

CREATE PROCEDURE dbo.sp_DeleteEmployeeGoal
    @UserId INT,
    @GoalYear INT,
    @GoalNo INT,
    @GoalNumber INT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.EmployeeGoalEvaluation
    WHERE EmployeeGoalId IN (SELECT EmployeeGoalId FROM dbo.EmployeeGoals
                             WHERE UserId = @UserId AND GoalYear = @GoalYear AND GoalNo = @GoalNo AND GoalNumber = @GoalNumber);
    DELETE FROM dbo.EmployeeGoals
    WHERE UserId = @UserId AND GoalYear = @GoalYear AND GoalNo = @GoalNo AND GoalNumber = @GoalNumber;
END
GO

-- One EmployeeGoalEvaluation row and one evaluator copy of the goal per evaluator chosen for
-- the goal's year; existing copies take the new status.
CREATE PROCEDURE dbo.sp_CreateEmployeeGoalEvaluations
    @EmployeeGoalId BIGINT,
    @ApprovalStatus NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.EmployeeGoals SET ApprovalStatus = @ApprovalStatus, ActionOn = GETDATE()
    WHERE EmployeeGoalId = @EmployeeGoalId;

    INSERT INTO dbo.EmployeeGoalEvaluation (EmployeeGoalId, ManagerId, ApprovalStatus, ActionBy, ActionOn, GoalNo)
    SELECT g.EmployeeGoalId, e.ManagerId, @ApprovalStatus, g.UserId, GETDATE(), g.GoalNo
    FROM dbo.EmployeeGoals g
    JOIN dbo.EmployeeGoalEvaluator e ON e.UserId = g.UserId AND e.GoalYear = g.GoalYear
    WHERE g.EmployeeGoalId = @EmployeeGoalId
      AND NOT EXISTS (SELECT 1 FROM dbo.EmployeeGoalEvaluation x WHERE x.EmployeeGoalId = g.EmployeeGoalId AND x.ManagerId = e.ManagerId);

    UPDATE dbo.EmployeeGoals
    SET SuccessFactorId = m.SuccessFactorId, SmartGoalDescription = m.SmartGoalDescription, Importance = m.Importance,
        Actions = m.Actions, Timeline = m.Timeline, Measurement = m.Measurement, Resources = m.Resources,
        MidYearReflection = m.MidYearReflection, YearEndReflection = m.YearEndReflection,
        ApprovalStatus = @ApprovalStatus, ActionOn = GETDATE()
    FROM dbo.EmployeeGoals c
    JOIN dbo.EmployeeGoals m ON m.EmployeeGoalId = c.ParentEmployeeGoalId
    WHERE c.ParentEmployeeGoalId = @EmployeeGoalId;

    INSERT INTO dbo.EmployeeGoals (UserId, GoalYear, GoalNumber, SuccessFactorId, SmartGoalDescription, Importance,
        Actions, Timeline, Measurement, Resources, MidYearReflection, YearEndReflection, CreatedBy, CreatedOn,
        ApprovalStatus, ActionBy, ActionOn, GoalNo, ParentEmployeeGoalId, ManagerId)
    SELECT g.UserId, g.GoalYear, g.GoalNumber, g.SuccessFactorId, g.SmartGoalDescription, g.Importance,
        g.Actions, g.Timeline, g.Measurement, g.Resources, g.MidYearReflection, g.YearEndReflection, g.UserId, GETDATE(),
        @ApprovalStatus, g.UserId, GETDATE(), g.GoalNo, g.EmployeeGoalId, e.ManagerId
    FROM dbo.EmployeeGoals g
    JOIN dbo.EmployeeGoalEvaluator e ON e.UserId = g.UserId AND e.GoalYear = g.GoalYear
    WHERE g.EmployeeGoalId = @EmployeeGoalId
      AND NOT EXISTS (SELECT 1 FROM dbo.EmployeeGoals c WHERE c.ParentEmployeeGoalId = g.EmployeeGoalId AND c.ManagerId = e.ManagerId);
END
GO

CREATE PROCEDURE dbo.sp_GetEmployeeGoals
    @UserId INT,
    @GoalYear INT,
    @GoalNo INT = NULL,
    @ManagerId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    -- A goal set not saved yet opens with one blank goal (the older goals page adds goals after it).
    IF @GoalNo IS NOT NULL AND @ManagerId IS NULL
       AND NOT EXISTS (SELECT 1 FROM dbo.EmployeeGoals WHERE UserId = @UserId AND GoalYear = @GoalYear AND GoalNo = @GoalNo
                       AND ManagerId IS NULL AND ParentEmployeeGoalId IS NULL)
    BEGIN
        SELECT CAST(NULL AS INT) AS EmployeeGoalId, @UserId AS UserId, @GoalYear AS GoalYear, @GoalNo AS GoalNo, 1 AS GoalNumber,
            CAST(NULL AS NVARCHAR(30)) AS ApprovalStatus, CAST(NULL AS INT) AS SuccessFactorId,
            CAST(NULL AS INT) AS MidYearRatingId, CAST(NULL AS INT) AS YearEndRatingId, CAST(NULL AS NVARCHAR(MAX)) AS SmartGoalDescription,
            CAST(NULL AS NVARCHAR(MAX)) AS Importance, CAST(NULL AS NVARCHAR(MAX)) AS Actions, CAST(NULL AS NVARCHAR(MAX)) AS Timeline,
            CAST(NULL AS NVARCHAR(MAX)) AS Measurement, CAST(NULL AS NVARCHAR(MAX)) AS Resources,
            CAST(NULL AS NVARCHAR(MAX)) AS MidYearReflection, CAST(NULL AS NVARCHAR(MAX)) AS YearEndReflection,
            CAST(NULL AS INT) AS ManagerId, CAST(NULL AS INT) AS ParentEmployeeGoalId,
            CAST(NULL AS INT) AS SelfMidYearRatingId, CAST(NULL AS NVARCHAR(MAX)) AS SelfMidYearComment,
            CAST(NULL AS INT) AS SelfYearEndRatingId, CAST(NULL AS NVARCHAR(MAX)) AS SelfYearEndComment,
            CAST(NULL AS INT) AS EvaluatorMidYearRatingId, CAST(NULL AS NVARCHAR(MAX)) AS EvaluatorMidYearComment,
            CAST(NULL AS INT) AS EvaluatorYearEndRatingId, CAST(NULL AS NVARCHAR(MAX)) AS EvaluatorYearEndComment,
            CAST(NULL AS NVARCHAR(MAX)) AS RejectionComment;
        RETURN;
    END
    SELECT g.EmployeeGoalId, g.UserId, g.GoalYear, g.GoalNo, g.GoalNumber, g.ApprovalStatus, g.SuccessFactorId,
        g.MidYearRatingId, g.YearEndRatingId, g.SmartGoalDescription, g.Importance, g.Actions, g.Timeline,
        g.Measurement, g.Resources, g.MidYearReflection, g.YearEndReflection, g.ManagerId, g.ParentEmployeeGoalId,
        g.SelfMidYearRatingId, g.SelfMidYearComment, g.SelfYearEndRatingId, g.SelfYearEndComment,
        g.EvaluatorMidYearRatingId, g.EvaluatorMidYearComment, g.EvaluatorYearEndRatingId, g.EvaluatorYearEndComment,
        g.RejectionComment
    FROM dbo.EmployeeGoals g
    WHERE g.UserId = @UserId AND g.GoalYear = @GoalYear
      AND (@GoalNo IS NULL OR g.GoalNo = @GoalNo)
      AND ((@ManagerId IS NULL AND g.ManagerId IS NULL AND g.ParentEmployeeGoalId IS NULL) OR g.ManagerId = @ManagerId)
    ORDER BY g.GoalNo, g.GoalNumber;
END
GO

-- Evaluator copies with the evaluator's name and the rating texts.
CREATE PROCEDURE dbo.sp_GetEmployeeGoalRatingsForUser
    @UserId INT,
    @GoalYear INT = NULL,
    @GoalNo INT = NULL,
    @ManagerId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT g.EmployeeGoalId, g.UserId, g.GoalYear, g.GoalNo, g.GoalNumber, g.ManagerId,
        ISNULL(u.user_name, '') AS ManagerName, ISNULL(u.user_name, '') AS EvaluatorName,
        g.ApprovalStatus, g.SuccessFactorId, sf.Name AS SuccessFactor,
        g.SmartGoalDescription, g.Importance, g.Actions, g.Timeline, g.Measurement, g.Resources,
        g.MidYearReflection, g.YearEndReflection,
        g.MidYearRatingId, g.YearEndRatingId,
        g.EvaluatorMidYearRatingId, g.EvaluatorYearEndRatingId,
        ISNULL(mr.RatingText, '-') AS MidYearRating, ISNULL(yr.RatingText, '-') AS YearEndRating,
        g.EvaluatorMidYearComment, g.EvaluatorYearEndComment,
        g.EvaluatorMidYearComment AS MidYearDescription, g.EvaluatorYearEndComment AS YearEndDescription,
        g.SelfMidYearRatingId, g.SelfMidYearComment, g.SelfYearEndRatingId, g.SelfYearEndComment,
        g.RejectionComment
    FROM dbo.EmployeeGoals g
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = g.ManagerId
    LEFT JOIN dbo.GoalSuccessFactor sf ON sf.SuccessFactorId = g.SuccessFactorId
    LEFT JOIN dbo.GoalRatingScale mr ON mr.RatingId = ISNULL(g.EvaluatorMidYearRatingId, g.MidYearRatingId)
    LEFT JOIN dbo.GoalRatingScale yr ON yr.RatingId = ISNULL(g.EvaluatorYearEndRatingId, g.YearEndRatingId)
    WHERE g.UserId = @UserId AND g.ParentEmployeeGoalId IS NOT NULL AND g.ManagerId IS NOT NULL
      AND (@GoalYear IS NULL OR g.GoalYear = @GoalYear)
      AND (@GoalNo IS NULL OR g.GoalNo = @GoalNo)
      AND (@ManagerId IS NULL OR g.ManagerId = @ManagerId)
    ORDER BY g.GoalYear DESC, u.user_name, g.GoalNumber;
END
GO

-- The caller's own goal sets: one row per year and set.
CREATE PROCEDURE dbo.GetUsersSubmittedGoals
    @GoalYear INT = NULL,
    @UserId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ROW_NUMBER() OVER (ORDER BY s.GoalYear DESC, s.GoalNo DESC) AS SN,
        s.UserId AS user_id, u.user_name, s.GoalYear, s.GoalNo, s.GoalNumbers,
        -- A set an evaluator sent back counts as rejected (the employee updates and resubmits it).
        CASE WHEN EXISTS (SELECT 1 FROM dbo.EmployeeGoals r WHERE r.UserId = s.UserId AND r.GoalYear = s.GoalYear AND r.GoalNo = s.GoalNo
                          AND r.ParentEmployeeGoalId IS NOT NULL AND r.ApprovalStatus = 'Rejected')
             THEN 'Rejected' ELSE s.ApprovalStatus END AS ApprovalStatus,
        (SELECT STRING_AGG(m.user_name + ' (' + ISNULL(c.ApprovalStatus, '-') + ')', ', ')
         FROM (SELECT ManagerId, MAX(ApprovalStatus) AS ApprovalStatus FROM dbo.EmployeeGoals
               WHERE UserId = s.UserId AND GoalYear = s.GoalYear AND GoalNo = s.GoalNo AND ParentEmployeeGoalId IS NOT NULL
               GROUP BY ManagerId) c
         JOIN dbo.ZALREVIA_User m ON m.user_id = c.ManagerId) AS Evaluator,
        ISNULL((SELECT MIN(c.ManagerId) FROM dbo.EmployeeGoals c
                WHERE c.UserId = s.UserId AND c.GoalYear = s.GoalYear AND c.GoalNo = s.GoalNo AND c.ParentEmployeeGoalId IS NOT NULL
                  AND c.ApprovalStatus = 'Rejected'),
               (SELECT MIN(c.ManagerId) FROM dbo.EmployeeGoals c
                WHERE c.UserId = s.UserId AND c.GoalYear = s.GoalYear AND c.GoalNo = s.GoalNo AND c.ParentEmployeeGoalId IS NOT NULL)) AS ManagerId
    FROM (SELECT UserId, GoalYear, GoalNo,
                 STRING_AGG(CAST(GoalNumber AS NVARCHAR(10)), ', ') AS GoalNumbers,
                 MAX(ApprovalStatus) AS ApprovalStatus
          FROM dbo.EmployeeGoals
          WHERE UserId = @UserId AND ManagerId IS NULL AND ParentEmployeeGoalId IS NULL AND GoalNo IS NOT NULL
            AND (@GoalYear IS NULL OR GoalYear = @GoalYear)
          GROUP BY UserId, GoalYear, GoalNo) s
    LEFT JOIN dbo.ZALREVIA_User u ON u.user_id = s.UserId
    ORDER BY s.GoalYear DESC, s.GoalNo DESC;
END
GO

-- ---------------------------------------------------------------- seed rows

INSERT INTO dbo.GoalSuccessFactor (Name, IsActive) VALUES
(N'Client Service', 1),
(N'Technical Excellence', 1),
(N'Teamwork and Collaboration', 1),
(N'Business Development', 1),
(N'Personal Development', 1),
(N'Efficiency and Quality', 1);
GO

INSERT INTO dbo.GoalRatingScale (RatingText, IsActive) VALUES
(N'Not Met', 1),
(N'Partially Met', 1),
(N'Met', 1),
(N'Exceeded', 1),
(N'Significantly Exceeded', 1);
GO

-- ---------------------------------------------------------------- menu rows (shell's menu tables)

INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES
(N'GOAL', NULL, N'Goals', NULL, N'fa fa-bullseye', NULL, 65, 1, 0, 0),
(N'GOAL_MY', N'GOAL', N'My Goals', N'/Evaluation/IndividualGoallist.aspx', N'fa fa-flag', NULL, 1, 1, 0, 1),
(N'GOAL_MY_OLD', N'GOAL', N'My Goals (classic)', N'/Evaluation/IndividualGoal.aspx', N'fa fa-flag-o', NULL, 2, 1, 0, 1),
(N'GOAL_REVIEW', N'GOAL', N'Goals to Review', N'/Evaluation/EmployeeGoalsDetail.aspx', N'fa fa-check-square-o', NULL, 3, 1, 0, 1),
(N'GOAL_MANAGE', N'GOAL', N'Manage Team Goals', N'/Evaluation/ManageTeamGoal.aspx', N'fa fa-users', NULL, 4, 1, 0, 1),
(N'GOAL_RATINGS', N'GOAL', N'Goal Ratings', N'/Evaluation/UserGoals.aspx', N'fa fa-line-chart', NULL, 5, 1, 0, 1);
GO

INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES
(N'GOAL_MY', N'Admin'), (N'GOAL_MY', N'Manager'), (N'GOAL_MY', N'HR'), (N'GOAL_MY', N'User'), (N'GOAL_MY', N'Accountant'),
(N'GOAL_MY_OLD', N'Admin'), (N'GOAL_MY_OLD', N'Manager'), (N'GOAL_MY_OLD', N'HR'), (N'GOAL_MY_OLD', N'User'), (N'GOAL_MY_OLD', N'Accountant'),
(N'GOAL_REVIEW', N'Admin'), (N'GOAL_REVIEW', N'Manager'), (N'GOAL_REVIEW', N'HR'),
(N'GOAL_MANAGE', N'Admin'), (N'GOAL_MANAGE', N'HR'),
(N'GOAL_RATINGS', N'Admin'), (N'GOAL_RATINGS', N'Manager'), (N'GOAL_RATINGS', N'HR'), (N'GOAL_RATINGS', N'User'), (N'GOAL_RATINGS', N'Accountant');
GO
