-- Evaluations: questions, evaluation headers, evaluators, employee and evaluator responses,
-- engagements, the older per-question rating rows; their procedures and seed rows.

CREATE TABLE dbo.Evaluation_Question (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    Question NVARCHAR(1000) NOT NULL,
    CategoryID INT NOT NULL,
    Category NVARCHAR(200) NOT NULL,
    Position NVARCHAR(200) NULL,
    Audience NVARCHAR(20) NOT NULL DEFAULT 'EMPLOYEE'
);
GO

CREATE TABLE dbo.Evaluation_PositionUtilizationGoal (
    JobTitle NVARCHAR(200) NOT NULL PRIMARY KEY,
    UtilizationGoal NVARCHAR(100) NOT NULL
);
GO

CREATE TABLE dbo.Employee_Evaluation (
    EvaluationID INT IDENTITY(1,1) PRIMARY KEY,
    EmployeeName NVARCHAR(200) NULL,
    Employee_Id BIGINT NOT NULL,
    Position NVARCHAR(200) NULL,
    ReviewPeriod NVARCHAR(20) NULL,
    FullTimeHireDate DATETIME NOT NULL,
    LastPromotionDate DATETIME NOT NULL,
    DateOfReview DATETIME NOT NULL,
    HoursWorked DECIMAL(10,2) NULL,
    Engagements NVARCHAR(MAX) NULL,
    EngagementsConsidered NVARCHAR(MAX) NULL,
    ChargeabilityGoal NVARCHAR(200) NULL,
    ActualChargeability NVARCHAR(50) NULL,
    WorkflowState NVARCHAR(50) NULL,
    UniqueLinkID UNIQUEIDENTIFIER NOT NULL DEFAULT NEWID(),
    Evaluator INT NOT NULL DEFAULT 0,
    EvaluatorName NVARCHAR(200) NULL,
    CreatedOn DATETIME NOT NULL DEFAULT GETDATE()
);
GO

CREATE TABLE dbo.ZALREVIA_EvaluationEvaluators (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    EvaluationID INT NOT NULL,
    EvaluatorID BIGINT NOT NULL,
    EvaluatorName NVARCHAR(200) NOT NULL,
    EngagementConsidered NVARCHAR(MAX) NULL,
    InvolvementPercentage NVARCHAR(50) NULL,
    [Status] NVARCHAR(30) NOT NULL DEFAULT 'In Progress',
    HoursWorked DECIMAL(10,2) NULL,
    ActualChargeability NVARCHAR(50) NULL,
    IsActive BIT NOT NULL DEFAULT 1,
    CreatedOn DATETIME NOT NULL DEFAULT GETDATE()
);
GO

CREATE TABLE dbo.Evaluation_EmployeeResponse (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    EvaluationID INT NOT NULL,
    QuestionID INT NOT NULL,
    EmployeeID BIGINT NOT NULL,
    EvaluatorID BIGINT NULL,
    RatingValue INT NULL,
    RatingText NVARCHAR(100) NULL,
    Note NVARCHAR(MAX) NULL,
    CreatedOn DATETIME NOT NULL DEFAULT GETDATE(),
    UpdatedOn DATETIME NULL
);
GO

CREATE TABLE dbo.Evaluation_EvaluatorResponse (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    EvaluationID INT NOT NULL,
    QuestionID INT NOT NULL,
    EvaluatorID INT NOT NULL,
    RatingValue INT NULL,
    RatingText NVARCHAR(100) NULL,
    Note NVARCHAR(MAX) NULL,
    CreatedOn DATETIME NOT NULL DEFAULT GETDATE(),
    UpdatedOn DATETIME NULL
);
GO

CREATE TABLE dbo.Evaluation_Engagement (
    ID INT IDENTITY(1,1) PRIMARY KEY,
    EvaluationID INT NOT NULL,
    EvaluatorID BIGINT NOT NULL,
    TsClientID BIGINT NOT NULL
);
GO

CREATE TABLE dbo.Evaluation_Rating (
    RatingID BIGINT IDENTITY(1,1) PRIMARY KEY,
    EvaluationID INT NOT NULL,
    Position NVARCHAR(200) NULL,
    Category NVARCHAR(200) NULL,
    Question NVARCHAR(1000) NULL,
    EmployeeRatingText NVARCHAR(100) NULL,
    EmployeeRating NVARCHAR(20) NULL,
    EvaluatorID BIGINT NOT NULL,
    Evaluator NVARCHAR(200) NULL,
    ReviewPeriod NVARCHAR(20) NULL,
    Note NVARCHAR(MAX) NULL,
    CreatedOn DATETIME NOT NULL DEFAULT GETDATE(),
    -- The employee's own answer: the form files it under the chosen evaluator's id too.
    IsEmployee BIT NOT NULL DEFAULT 0
);
GO

-- ---------------------------------------------------------------- questions and positions

CREATE PROCEDURE dbo.GetQuestionsByCategory
    @Position NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT Category, CategoryID AS CategoryId
    FROM dbo.Evaluation_Question
    WHERE Audience = 'EMPLOYEE' AND (Position IS NULL OR Position = @Position)
    ORDER BY CategoryId;
END
GO

CREATE PROCEDURE dbo.GetQuestionsByCategoryAndPosition
    @Category NVARCHAR(200),
    @Position NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ID, ID AS QuestionID, Question, CategoryID, Category
    FROM dbo.Evaluation_Question
    WHERE Audience = 'EMPLOYEE' AND Category = @Category
      AND (Position IS NULL OR Position = @Position)
    ORDER BY ID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetUtilizationGoalPerPosition
    @JobTitle NVARCHAR(200)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 UtilizationGoal FROM dbo.Evaluation_PositionUtilizationGoal WHERE JobTitle = @JobTitle;
END
GO

-- ---------------------------------------------------------------- evaluation headers

CREATE PROCEDURE dbo.InsertEmployeeEvaluation
    @EmployeeName NVARCHAR(200),
    @Employee_Id BIGINT,
    @Position NVARCHAR(200) = NULL,
    @ReviewPeriod NVARCHAR(20) = NULL,
    @FullTimeHireDate DATETIME,
    @LastPromotionDate DATETIME,
    @HoursWorked DECIMAL(10,2) = NULL,
    @DateOfReview DATETIME,
    @Engagements NVARCHAR(MAX) = NULL,
    @ChargeabilityGoal NVARCHAR(200) = NULL,
    @ActualChargeability NVARCHAR(50) = NULL,
    @WorkflowState NVARCHAR(50) = NULL,
    @Evaluator INT = 0
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.Employee_Evaluation (EmployeeName, Employee_Id, Position, ReviewPeriod, FullTimeHireDate,
        LastPromotionDate, HoursWorked, DateOfReview, Engagements, ChargeabilityGoal, ActualChargeability,
        WorkflowState, Evaluator)
    VALUES (@EmployeeName, @Employee_Id, @Position, @ReviewPeriod, @FullTimeHireDate,
        @LastPromotionDate, @HoursWorked, @DateOfReview, @Engagements, @ChargeabilityGoal, @ActualChargeability,
        @WorkflowState, ISNULL(@Evaluator, 0));
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS EvaluationID;
END
GO

CREATE PROCEDURE dbo.GetEvaluationByID
    @EvaluationID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT EvaluationID, EmployeeName, Employee_Id, Position, ReviewPeriod, FullTimeHireDate, LastPromotionDate,
        DateOfReview, HoursWorked, Engagements, ChargeabilityGoal, ActualChargeability, WorkflowState,
        UniqueLinkID, Evaluator, ISNULL(EvaluatorName, '') AS EvaluatorName
    FROM dbo.Employee_Evaluation
    WHERE EvaluationID = @EvaluationID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_UpdateEmployeeEvaluationHeader
    @EvaluationID INT,
    @HoursWorked DECIMAL(10,2) = NULL,
    @DateOfReview DATETIME,
    @WorkflowState NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.Employee_Evaluation
    SET HoursWorked = @HoursWorked, DateOfReview = @DateOfReview, WorkflowState = @WorkflowState
    WHERE EvaluationID = @EvaluationID;
END
GO

CREATE PROCEDURE dbo.UpdateEvaluationWorkflowState
    @EvaluationID INT,
    @WorkflowState NVARCHAR(50)
AS
BEGIN
    UPDATE dbo.Employee_Evaluation SET WorkflowState = @WorkflowState WHERE EvaluationID = @EvaluationID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_UpdateWorkflowState
    @EvaluationID BIGINT,
    @WorkflowState NVARCHAR(50)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.Employee_Evaluation SET WorkflowState = @WorkflowState WHERE EvaluationID = @EvaluationID;
END
GO

CREATE PROCEDURE dbo.UpdateEvaluatorName
    @EvaluationID INT,
    @Evaluator_Id INT,
    @EvaluatorName NVARCHAR(200)
AS
BEGIN
    UPDATE dbo.Employee_Evaluation SET Evaluator = @Evaluator_Id, EvaluatorName = @EvaluatorName
    WHERE EvaluationID = @EvaluationID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_UpdateHoursAndDateOfReview
    @EvaluationID BIGINT,
    @HoursWorked DECIMAL(10,2) = NULL,
    @DateOfReview DATETIME
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.Employee_Evaluation SET HoursWorked = @HoursWorked, DateOfReview = @DateOfReview
    WHERE EvaluationID = @EvaluationID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_UpdateManagerMetaFields
    @EvaluationID BIGINT,
    @HoursWorked DECIMAL(10,2) = NULL,
    @DateOfReview DATETIME,
    @EngagementsConsidered NVARCHAR(MAX) = NULL,
    @ActualChargeability NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.Employee_Evaluation
    SET HoursWorked = @HoursWorked, DateOfReview = @DateOfReview,
        EngagementsConsidered = @EngagementsConsidered, ActualChargeability = @ActualChargeability
    WHERE EvaluationID = @EvaluationID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetExistingForPeriod
    @EmployeeId BIGINT,
    @ReviewPeriod NVARCHAR(20) = '',
    @Year INT,
    @ExcludeEvaluationId BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 EvaluationID, WorkflowState
    FROM dbo.Employee_Evaluation
    WHERE Employee_Id = @EmployeeId
      AND (ISNULL(@ReviewPeriod, '') = '' OR ReviewPeriod = @ReviewPeriod)
      AND YEAR(DateOfReview) = @Year
      AND (@ExcludeEvaluationId IS NULL OR EvaluationID <> @ExcludeEvaluationId)
    ORDER BY EvaluationID DESC;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetEvaluationIdForPeriod
    @EmployeeID BIGINT,
    @ReviewPeriod NVARCHAR(20),
    @Year INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 EvaluationID
    FROM dbo.Employee_Evaluation
    WHERE Employee_Id = @EmployeeID AND ReviewPeriod = @ReviewPeriod AND YEAR(DateOfReview) = @Year
    ORDER BY EvaluationID DESC;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_CheckDraftExists
    @EvaluationID BIGINT,
    @EmployeeId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COUNT(*) FROM dbo.Employee_Evaluation
    WHERE EvaluationID = @EvaluationID AND Employee_Id = @EmployeeId
      AND (WorkflowState IS NULL OR WorkflowState IN ('In Progress', 'Draft'));
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_DeleteDraft
    @EvaluationID BIGINT,
    @EmployeeId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    IF NOT EXISTS (SELECT 1 FROM dbo.Employee_Evaluation
                   WHERE EvaluationID = @EvaluationID AND Employee_Id = @EmployeeId
                     AND (WorkflowState IS NULL OR WorkflowState IN ('In Progress', 'Draft')))
        RETURN;
    DELETE FROM dbo.Evaluation_EmployeeResponse WHERE EvaluationID = @EvaluationID;
    DELETE FROM dbo.Evaluation_EvaluatorResponse WHERE EvaluationID = @EvaluationID;
    DELETE FROM dbo.Evaluation_Engagement WHERE EvaluationID = @EvaluationID;
    DELETE FROM dbo.ZALREVIA_EvaluationEvaluators WHERE EvaluationID = @EvaluationID;
    DELETE FROM dbo.Employee_Evaluation WHERE EvaluationID = @EvaluationID;
END
GO

-- ---------------------------------------------------------------- evaluators

CREATE PROCEDURE dbo.GetEvaluationEvaluators
    @EvaluationID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ID, EvaluatorID, EvaluatorName, EngagementConsidered, InvolvementPercentage, [Status]
    FROM dbo.ZALREVIA_EvaluationEvaluators
    WHERE EvaluationID = @EvaluationID AND IsActive = 1
    ORDER BY ID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetEvaluatorStatusFallback
    @EvaluationID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT EvaluatorID, [Status] FROM dbo.ZALREVIA_EvaluationEvaluators
    WHERE EvaluationID = @EvaluationID AND IsActive = 1;
END
GO

CREATE PROCEDURE dbo.InsertEvaluationEvaluators
    @EvaluationID BIGINT,
    @EvaluatorID BIGINT,
    @EvaluatorName NVARCHAR(200) = NULL,
    @EngagementConsidered NVARCHAR(MAX) = NULL,
    @InvolvementPercentage NVARCHAR(50) = NULL
AS
BEGIN
    IF EXISTS (SELECT 1 FROM dbo.ZALREVIA_EvaluationEvaluators WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID)
        UPDATE dbo.ZALREVIA_EvaluationEvaluators
        SET EvaluatorName = ISNULL(@EvaluatorName, EvaluatorName), EngagementConsidered = @EngagementConsidered,
            InvolvementPercentage = @InvolvementPercentage, IsActive = 1
        WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID;
    ELSE
        INSERT INTO dbo.ZALREVIA_EvaluationEvaluators (EvaluationID, EvaluatorID, EvaluatorName, EngagementConsidered, InvolvementPercentage, [Status])
        VALUES (@EvaluationID, @EvaluatorID, ISNULL(@EvaluatorName, ''), @EngagementConsidered, @InvolvementPercentage, 'In Progress');
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_DeleteEvaluators
    @EvaluationID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_EvaluationEvaluators SET IsActive = 0 WHERE EvaluationID = @EvaluationID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_UpsertEvaluator
    @EvaluationID BIGINT,
    @NewEvaluatorID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.ZALREVIA_EvaluationEvaluators WHERE EvaluationID = @EvaluationID AND EvaluatorID = @NewEvaluatorID)
        UPDATE dbo.ZALREVIA_EvaluationEvaluators SET IsActive = 1, [Status] = 'In Progress'
        WHERE EvaluationID = @EvaluationID AND EvaluatorID = @NewEvaluatorID;
    ELSE
        INSERT INTO dbo.ZALREVIA_EvaluationEvaluators (EvaluationID, EvaluatorID, EvaluatorName, [Status])
        SELECT @EvaluationID, @NewEvaluatorID,
               ISNULL((SELECT TOP 1 user_name FROM dbo.ZALREVIA_User WHERE user_id = @NewEvaluatorID), ''), 'In Progress';
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetEvaluatorCount
    @EvaluationID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COUNT(*) FROM dbo.ZALREVIA_EvaluationEvaluators WHERE EvaluationID = @EvaluationID AND IsActive = 1;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetIncompleteEvaluatorCount
    @EvaluationID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COUNT(*) FROM dbo.ZALREVIA_EvaluationEvaluators
    WHERE EvaluationID = @EvaluationID AND IsActive = 1 AND [Status] <> 'Completed';
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetIncompleteEvaluatorCountExcluding
    @EvaluationID BIGINT,
    @ExcludeEvaluatorID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT COUNT(*) FROM dbo.ZALREVIA_EvaluationEvaluators
    WHERE EvaluationID = @EvaluationID AND IsActive = 1 AND [Status] <> 'Completed' AND EvaluatorID <> @ExcludeEvaluatorID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_DeleteEvaluatorFromEvaluation
    @EvaluationID BIGINT,
    @EvaluatorID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_EvaluationEvaluators SET IsActive = 0
    WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_UpdateEvaluatorsStatus
    @EvaluationID BIGINT,
    @Status NVARCHAR(30)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_EvaluationEvaluators SET [Status] = @Status WHERE EvaluationID = @EvaluationID AND IsActive = 1;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_NormalizeEvaluatorsStatus
    @EvaluationID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_EvaluationEvaluators SET [Status] = 'In Progress'
    WHERE EvaluationID = @EvaluationID AND IsActive = 1 AND [Status] = 'Completed';
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_UpdateSingleEvaluatorStatus
    @EvaluationID BIGINT,
    @EvaluatorID BIGINT,
    @Status NVARCHAR(30)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_EvaluationEvaluators SET [Status] = @Status
    WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID AND IsActive = 1;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetSingleEvaluatorStatus
    @EvaluationID BIGINT,
    @EvaluatorID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ISNULL((SELECT TOP 1 [Status] FROM dbo.ZALREVIA_EvaluationEvaluators
                   WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID AND IsActive = 1), '') AS [Status];
END
GO

CREATE PROCEDURE dbo.UpdatevaluatorsStatus
    @EvaluatorID BIGINT,
    @EvaluationID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_EvaluationEvaluators SET [Status] = 'Completed'
    WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID AND IsActive = 1;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_UpdateEvaluatorMetaFields
    @EvaluationID BIGINT,
    @EvaluatorID BIGINT,
    @HoursWorked DECIMAL(10,2) = NULL,
    @ActualChargeability NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.ZALREVIA_EvaluationEvaluators SET HoursWorked = @HoursWorked, ActualChargeability = @ActualChargeability
    WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetEvaluatorMetaFields
    @EvaluationID BIGINT,
    @EvaluatorID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 HoursWorked, ActualChargeability FROM dbo.ZALREVIA_EvaluationEvaluators
    WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID;
END
GO

CREATE PROCEDURE dbo.GetProjectLeadsForUser
    @UserId BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    -- Project leads are not kept for evaluations here: none are proposed.
    SELECT CAST(0 AS BIGINT) AS user_id, CAST('' AS NVARCHAR(200)) AS CreatedBy, CAST('' AS NVARCHAR(50)) AS InvolvementPercentage
    WHERE 1 = 0;
END
GO

-- ---------------------------------------------------------------- responses

CREATE PROCEDURE dbo.UpsertEmployeeEvaluationResponse
    @EvaluationID BIGINT,
    @QuestionID INT,
    @EmployeeID BIGINT,
    @EvaluatorID BIGINT = NULL,
    @RatingValue INT = NULL,
    @RatingText NVARCHAR(100) = NULL,
    @Note NVARCHAR(MAX) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.Evaluation_EmployeeResponse
               WHERE EvaluationID = @EvaluationID AND QuestionID = @QuestionID AND EmployeeID = @EmployeeID
                 AND (EvaluatorID = @EvaluatorID OR (EvaluatorID IS NULL AND @EvaluatorID IS NULL)))
        UPDATE dbo.Evaluation_EmployeeResponse
        SET RatingValue = @RatingValue, RatingText = @RatingText, Note = @Note, UpdatedOn = GETDATE()
        WHERE EvaluationID = @EvaluationID AND QuestionID = @QuestionID AND EmployeeID = @EmployeeID
          AND (EvaluatorID = @EvaluatorID OR (EvaluatorID IS NULL AND @EvaluatorID IS NULL));
    ELSE
        INSERT INTO dbo.Evaluation_EmployeeResponse (EvaluationID, QuestionID, EmployeeID, EvaluatorID, RatingValue, RatingText, Note)
        VALUES (@EvaluationID, @QuestionID, @EmployeeID, @EvaluatorID, @RatingValue, @RatingText, @Note);
END
GO

CREATE PROCEDURE dbo.GetEmployeeEvaluationResponses
    @EvaluationID BIGINT,
    @EmployeeID BIGINT,
    @EvaluatorID BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT QuestionID, RatingText, Note, RatingValue, CreatedOn, UpdatedOn
    FROM dbo.Evaluation_EmployeeResponse
    WHERE EvaluationID = @EvaluationID AND EmployeeID = @EmployeeID
      AND (@EvaluatorID IS NULL OR EvaluatorID = @EvaluatorID)
    ORDER BY ID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetEmployeeResponseFallback
    @EvaluationID BIGINT,
    @EmployeeID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT QuestionID, RatingText, Note, RatingValue, CreatedOn, UpdatedOn
    FROM dbo.Evaluation_EmployeeResponse
    WHERE EvaluationID = @EvaluationID AND EmployeeID = @EmployeeID
    ORDER BY ID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetEmployeeResponseFirstCreatedOn
    @EvaluationID BIGINT,
    @EmployeeID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT MIN(CreatedOn) FROM dbo.Evaluation_EmployeeResponse
    WHERE EvaluationID = @EvaluationID AND EmployeeID = @EmployeeID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_FindEmployeeResponseTemplateEvaluator
    @EvaluationID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 EvaluatorID FROM dbo.Evaluation_EmployeeResponse
    WHERE EvaluationID = @EvaluationID AND EvaluatorID IS NOT NULL
    ORDER BY ID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_CloneEmployeeResponses
    @EvaluationID BIGINT,
    @TemplateEvaluatorID BIGINT,
    @NewEvaluatorID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.Evaluation_EmployeeResponse (EvaluationID, QuestionID, EmployeeID, EvaluatorID, RatingValue, RatingText, Note)
    SELECT s.EvaluationID, s.QuestionID, s.EmployeeID, @NewEvaluatorID, s.RatingValue, s.RatingText, s.Note
    FROM dbo.Evaluation_EmployeeResponse s
    WHERE s.EvaluationID = @EvaluationID
      AND ((@TemplateEvaluatorID > 0 AND s.EvaluatorID = @TemplateEvaluatorID)
           OR (ISNULL(@TemplateEvaluatorID, 0) = 0 AND s.EvaluatorID IS NULL))
      AND NOT EXISTS (SELECT 1 FROM dbo.Evaluation_EmployeeResponse t
                      WHERE t.EvaluationID = s.EvaluationID AND t.QuestionID = s.QuestionID
                        AND t.EmployeeID = s.EmployeeID AND t.EvaluatorID = @NewEvaluatorID);
END
GO

CREATE PROCEDURE dbo.UpsertEvaluatorEvaluationResponse
    @EvaluationID BIGINT,
    @QuestionID INT,
    @EvaluatorID INT,
    @RatingValue INT = NULL,
    @RatingText NVARCHAR(100) = NULL,
    @Note NVARCHAR(MAX) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.Evaluation_EvaluatorResponse
               WHERE EvaluationID = @EvaluationID AND QuestionID = @QuestionID AND EvaluatorID = @EvaluatorID)
        UPDATE dbo.Evaluation_EvaluatorResponse
        SET RatingValue = @RatingValue, RatingText = @RatingText, Note = @Note, UpdatedOn = GETDATE()
        WHERE EvaluationID = @EvaluationID AND QuestionID = @QuestionID AND EvaluatorID = @EvaluatorID;
    ELSE
        INSERT INTO dbo.Evaluation_EvaluatorResponse (EvaluationID, QuestionID, EvaluatorID, RatingValue, RatingText, Note)
        VALUES (@EvaluationID, @QuestionID, @EvaluatorID, @RatingValue, @RatingText, @Note);
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetEvaluatorResponses
    @EvaluationID BIGINT,
    @EvaluatorID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT QuestionID, RatingText, Note, EvaluatorID
    FROM dbo.Evaluation_EvaluatorResponse
    WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID
    ORDER BY QuestionID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetEvaluatorResponseFirstCreatedOn
    @EvaluationID BIGINT,
    @EvaluatorID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT MIN(CreatedOn) FROM dbo.Evaluation_EvaluatorResponse
    WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID;
END
GO

-- ---------------------------------------------------------------- engagements

CREATE PROCEDURE dbo.sp_Evaluation_DeleteEngagements
    @EvaluationID BIGINT,
    @EvaluatorID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.Evaluation_Engagement WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_InsertEngagement
    @EvaluationID BIGINT,
    @EvaluatorID BIGINT,
    @TsClientID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.Evaluation_Engagement (EvaluationID, EvaluatorID, TsClientID) VALUES (@EvaluationID, @EvaluatorID, @TsClientID);
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetEngagementClientIds
    @EvaluationID BIGINT,
    @EvaluatorID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TsClientID FROM dbo.Evaluation_Engagement
    WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID
    ORDER BY ID;
END
GO

CREATE PROCEDURE dbo.sp_Evaluation_GetClientTimesheetsByIds
    @ClientIdsCsv NVARCHAR(MAX)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT c.ID, c.ClientTimesheet
    FROM dbo.Zalrevia_ClientTimeSheet c
    WHERE c.ID IN (SELECT CAST(value AS BIGINT) FROM STRING_SPLIT(@ClientIdsCsv, ',') WHERE LTRIM(RTRIM(value)) <> '')
    ORDER BY c.ClientTimesheet;
END
GO

-- ---------------------------------------------------------------- older per-question ratings (EvaluationSelf)

CREATE PROCEDURE dbo.InsertEmployeeEvaluationRating
    @EvaluationID INT,
    @Position NVARCHAR(200) = NULL,
    @Category NVARCHAR(200) = NULL,
    @Question NVARCHAR(1000) = NULL,
    @EmployeeRatingText NVARCHAR(100) = NULL,
    @EmployeeRating NVARCHAR(20) = NULL,
    @EvaluatorID BIGINT,
    @Evaluator NVARCHAR(200) = NULL,
    @ReviewPeriod NVARCHAR(20) = NULL,
    @Note NVARCHAR(MAX) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    -- The first answer to a question of an evaluation is the employee's (the employee's submit
    -- creates the evaluation); later ones are the evaluator's.
    DECLARE @IsEmployee BIT = 1;
    IF EXISTS (SELECT 1 FROM dbo.Evaluation_Rating WHERE EvaluationID = @EvaluationID AND Question = @Question
               AND ReviewPeriod = @ReviewPeriod AND IsEmployee = 1)
        SET @IsEmployee = 0;
    INSERT INTO dbo.Evaluation_Rating (EvaluationID, Position, Category, Question, EmployeeRatingText, EmployeeRating,
        EvaluatorID, Evaluator, ReviewPeriod, Note, IsEmployee)
    VALUES (@EvaluationID, @Position, @Category, @Question, @EmployeeRatingText, @EmployeeRating,
        @EvaluatorID, @Evaluator, @ReviewPeriod, @Note, @IsEmployee);
    SELECT CAST(SCOPE_IDENTITY() AS INT) AS RatingID;
END
GO

CREATE PROCEDURE dbo.DeleteEmployeeEvaluationRating
    @EvaluationID INT,
    @EvaluatorID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.Evaluation_Rating WHERE EvaluationID = @EvaluationID AND EvaluatorID = @EvaluatorID AND IsEmployee = 0;
END
GO

CREATE PROCEDURE dbo.GetEmployeeEvaluationRating_New
    @EvaluationID BIGINT
AS
BEGIN
    SET NOCOUNT ON;
    -- Every employee question of the evaluation's position (a new form has no evaluation yet),
    -- with the ratings given so far.
    DECLARE @EmployeeId BIGINT, @Position NVARCHAR(200);
    SELECT @EmployeeId = Employee_Id, @Position = Position FROM dbo.Employee_Evaluation WHERE EvaluationID = @EvaluationID;
    SELECT q.Category, q.Question,
        MAX(CASE WHEN r.IsEmployee = 1 AND r.ReviewPeriod = 'Mid Year' THEN r.EmployeeRatingText END) AS EmployeeRatingText_MY,
        MAX(CASE WHEN r.IsEmployee = 1 AND r.ReviewPeriod = 'Mid Year' THEN r.Note END) AS ENote_MY,
        MAX(CASE WHEN r.IsEmployee = 1 AND r.ReviewPeriod = 'Year End' THEN r.EmployeeRatingText END) AS EmployeeRatingText_Y,
        MAX(CASE WHEN r.IsEmployee = 0 AND r.ReviewPeriod = 'Mid Year' THEN r.EmployeeRatingText END) AS EvaluatorRating_MY,
        MAX(CASE WHEN r.IsEmployee = 0 AND r.ReviewPeriod = 'Mid Year' THEN r.Note END) AS EvaluatorNote_MY,
        MAX(CASE WHEN r.IsEmployee = 0 AND r.ReviewPeriod = 'Year End' THEN r.EmployeeRatingText END) AS EvaluatorRating_Y
    FROM dbo.Evaluation_Question q
    LEFT JOIN dbo.Evaluation_Rating r ON r.EvaluationID = @EvaluationID AND r.Category = q.Category AND r.Question = q.Question
    WHERE q.Audience = 'EMPLOYEE' AND (q.Position IS NULL OR q.Position = @Position)
    GROUP BY q.CategoryID, q.ID, q.Category, q.Question
    ORDER BY q.CategoryID, q.ID;
END
GO

-- One row per question: the employee's rating under the employee's name and the evaluator's
-- rating under the evaluator's name (the older form looks the columns up by those names).
CREATE PROCEDURE dbo.GetEmployeeEvaluation
    @EvaluationID INT
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @EmployeeName NVARCHAR(200), @EvaluatorName NVARCHAR(200), @EmployeeId BIGINT, @sql NVARCHAR(MAX);
    SELECT @EmployeeName = ISNULL(EmployeeName, 'Employee'), @EvaluatorName = ISNULL(NULLIF(EvaluatorName, ''), 'Evaluator'),
           @EmployeeId = Employee_Id
    FROM dbo.Employee_Evaluation WHERE EvaluationID = @EvaluationID;
    IF @EvaluatorName = @EmployeeName SET @EvaluatorName = @EvaluatorName + ' (Evaluator)';
    SET @sql = N'SELECT r.Question, '
        + N'MAX(CASE WHEN r.IsEmployee = 1 THEN r.EmployeeRatingText END) AS ' + QUOTENAME(@EmployeeName) + N', '
        + N'MAX(CASE WHEN r.IsEmployee = 0 THEN r.EmployeeRatingText END) AS ' + QUOTENAME(@EvaluatorName)
        + N' FROM dbo.Evaluation_Rating r WHERE r.EvaluationID = @EvaluationID GROUP BY r.Question';
    EXEC sp_executesql @sql, N'@EvaluationID INT, @EmployeeId BIGINT', @EvaluationID = @EvaluationID, @EmployeeId = @EmployeeId;
END
GO

-- ---------------------------------------------------------------- lists

CREATE PROCEDURE dbo.GetEmployeeEvaluations
    @EmployeeName NVARCHAR(50) = NULL,
    @StartDate DATETIME = NULL,
    @EndDate DATETIME = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT e.EvaluationID, e.EmployeeName, e.Employee_Id, e.Position, e.ReviewPeriod, e.DateOfReview,
        YEAR(e.DateOfReview) AS ReviewYear, e.WorkflowState,
        (SELECT STRING_AGG(v.EvaluatorName + ' (' + v.[Status] + ')', ', ')
         FROM dbo.ZALREVIA_EvaluationEvaluators v WHERE v.EvaluationID = e.EvaluationID AND v.IsActive = 1) AS Evaluators
    FROM dbo.Employee_Evaluation e
    WHERE (@EmployeeName IS NULL OR CAST(e.Employee_Id AS NVARCHAR(50)) = @EmployeeName)
      AND (@StartDate IS NULL OR e.DateOfReview >= @StartDate)
      AND (@EndDate IS NULL OR e.DateOfReview <= @EndDate)
    ORDER BY e.DateOfReview DESC, e.EmployeeName;
END
GO

CREATE PROCEDURE dbo.GetEmployeeEvaluationsForAdmin
    @EmployeeName NVARCHAR(50) = NULL,
    @StartDate DATETIME = NULL,
    @EndDate DATETIME = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT k.Employee_Id, k.EmployeeName, k.ReviewYear, k.ReviewYear AS [Year],
        m.EvaluationID AS MidEvaluationID, y.EvaluationID AS YearEndEvaluationID,
        ISNULL(m.EvaluationID, y.EvaluationID) AS EvaluationID,
        CASE WHEN y.EvaluationID IS NOT NULL THEN 'Year End' ELSE 'Mid Year' END AS ReviewPeriod,
        CASE WHEN y.EvaluationID IS NOT NULL THEN 'Year End' ELSE 'Mid Year' END AS RP,
        ISNULL(m.DateOfReview, y.DateOfReview) AS DateOfReview,
        m.WorkflowState AS MidWorkflowState, m.WorkflowState AS MidEmployeeWorkflowState, m.WorkflowState AS MidEmployeeStatus,
        y.WorkflowState AS YearEndWorkflowState, y.WorkflowState AS YearEndEmployeeWorkflowState, y.WorkflowState AS YearEndEmployeeStatus,
        ISNULL(m.WorkflowState, y.WorkflowState) AS WorkflowState,
        (SELECT STRING_AGG(v.EvaluatorName + ' (' + v.[Status] + ')', ', ')
         FROM dbo.ZALREVIA_EvaluationEvaluators v WHERE v.EvaluationID = m.EvaluationID AND v.IsActive = 1) AS MidEvaluatorDetails,
        (SELECT STRING_AGG(v.EvaluatorName + ' (' + v.[Status] + ')', ', ')
         FROM dbo.ZALREVIA_EvaluationEvaluators v WHERE v.EvaluationID = y.EvaluationID AND v.IsActive = 1) AS YearEndEvaluatorDetails,
        (SELECT STRING_AGG(v.EvaluatorName + ' (' + v.[Status] + ')', ', ')
         FROM dbo.ZALREVIA_EvaluationEvaluators v WHERE v.EvaluationID = ISNULL(y.EvaluationID, m.EvaluationID) AND v.IsActive = 1) AS EvaluatorDetails,
        (SELECT STRING_AGG(v.EvaluatorName, ', ')
         FROM dbo.ZALREVIA_EvaluationEvaluators v WHERE v.EvaluationID = ISNULL(m.EvaluationID, y.EvaluationID) AND v.IsActive = 1) AS EvaluatorName
    FROM (SELECT Employee_Id, YEAR(DateOfReview) AS ReviewYear, MAX(EmployeeName) AS EmployeeName
          FROM dbo.Employee_Evaluation
          WHERE (@EmployeeName IS NULL OR CAST(Employee_Id AS NVARCHAR(50)) = @EmployeeName)
            AND (@StartDate IS NULL OR DateOfReview >= @StartDate)
            AND (@EndDate IS NULL OR DateOfReview <= @EndDate)
          GROUP BY Employee_Id, YEAR(DateOfReview)) k
    LEFT JOIN dbo.Employee_Evaluation m ON m.Employee_Id = k.Employee_Id AND YEAR(m.DateOfReview) = k.ReviewYear AND m.ReviewPeriod = 'Mid Year'
    LEFT JOIN dbo.Employee_Evaluation y ON y.Employee_Id = k.Employee_Id AND YEAR(y.DateOfReview) = k.ReviewYear AND y.ReviewPeriod = 'Year End'
    ORDER BY k.ReviewYear DESC, k.EmployeeName;
END
GO

CREATE PROCEDURE dbo.GetEmployeeEvaluationsForManager_V2
    @EvaluatorID BIGINT,
    @EmployeeName NVARCHAR(50) = NULL,
    @StartDate DATETIME = NULL,
    @EndDate DATETIME = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT k.Employee_Id, k.EmployeeName, k.ReviewYear, k.ReviewYear AS [Year], @EvaluatorID AS EvaluatorID,
        m.EvaluationID AS MidEvaluationID, y.EvaluationID AS YearEndEvaluationID,
        ISNULL(m.DateOfReview, y.DateOfReview) AS DateOfReview,
        (SELECT TOP 1 v.[Status] FROM dbo.ZALREVIA_EvaluationEvaluators v
         WHERE v.EvaluationID = m.EvaluationID AND v.EvaluatorID = @EvaluatorID AND v.IsActive = 1) AS MidEvaluatorStatus,
        (SELECT TOP 1 v.[Status] FROM dbo.ZALREVIA_EvaluationEvaluators v
         WHERE v.EvaluationID = y.EvaluationID AND v.EvaluatorID = @EvaluatorID AND v.IsActive = 1) AS YearEndEvaluatorStatus,
        (SELECT STRING_AGG(v.EvaluatorName + ' (' + v.[Status] + ')', ', ')
         FROM dbo.ZALREVIA_EvaluationEvaluators v WHERE v.EvaluationID = m.EvaluationID AND v.IsActive = 1) AS MidEvaluatorDetails,
        (SELECT STRING_AGG(v.EvaluatorName + ' (' + v.[Status] + ')', ', ')
         FROM dbo.ZALREVIA_EvaluationEvaluators v WHERE v.EvaluationID = y.EvaluationID AND v.IsActive = 1) AS YearEndEvaluatorDetails,
        m.WorkflowState AS MidWorkflowState, m.WorkflowState AS MidEmployeeWorkflowState, m.WorkflowState AS MidEmployeeStatus,
        y.WorkflowState AS YearEndWorkflowState, y.WorkflowState AS YearEndEmployeeWorkflowState, y.WorkflowState AS YearEndEmployeeStatus,
        ISNULL(m.WorkflowState, y.WorkflowState) AS WorkflowState
    FROM (SELECT e.Employee_Id, YEAR(e.DateOfReview) AS ReviewYear, MAX(e.EmployeeName) AS EmployeeName
          FROM dbo.Employee_Evaluation e
          WHERE EXISTS (SELECT 1 FROM dbo.ZALREVIA_EvaluationEvaluators v
                        WHERE v.EvaluationID = e.EvaluationID AND v.EvaluatorID = @EvaluatorID AND v.IsActive = 1)
            AND (@EmployeeName IS NULL OR CAST(e.Employee_Id AS NVARCHAR(50)) = @EmployeeName)
            AND (@StartDate IS NULL OR e.DateOfReview >= @StartDate)
            AND (@EndDate IS NULL OR e.DateOfReview <= @EndDate)
          GROUP BY e.Employee_Id, YEAR(e.DateOfReview)) k
    LEFT JOIN dbo.Employee_Evaluation m ON m.Employee_Id = k.Employee_Id AND YEAR(m.DateOfReview) = k.ReviewYear AND m.ReviewPeriod = 'Mid Year'
    LEFT JOIN dbo.Employee_Evaluation y ON y.Employee_Id = k.Employee_Id AND YEAR(y.DateOfReview) = k.ReviewYear AND y.ReviewPeriod = 'Year End'
    ORDER BY k.ReviewYear DESC, k.EmployeeName;
END
GO

CREATE PROCEDURE dbo.GetSelfEmployeeEvaluations
    @Employee_Id BIGINT,
    @StartDate DATETIME = NULL,
    @EndDate DATETIME = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT k.Employee_Id, k.EmployeeName, k.ReviewYear,
        m.EvaluationID AS MidEvaluationID, y.EvaluationID AS YearEndEvaluationID,
        m.WorkflowState AS MidWorkflowState, y.WorkflowState AS YearEndWorkflowState,
        ISNULL(y.WorkflowState, m.WorkflowState) AS WorkflowState
    FROM (SELECT Employee_Id, YEAR(DateOfReview) AS ReviewYear, MAX(EmployeeName) AS EmployeeName
          FROM dbo.Employee_Evaluation
          WHERE Employee_Id = @Employee_Id
            AND (@StartDate IS NULL OR DateOfReview >= @StartDate)
            AND (@EndDate IS NULL OR DateOfReview <= @EndDate)
          GROUP BY Employee_Id, YEAR(DateOfReview)) k
    LEFT JOIN dbo.Employee_Evaluation m ON m.Employee_Id = k.Employee_Id AND YEAR(m.DateOfReview) = k.ReviewYear AND m.ReviewPeriod = 'Mid Year'
    LEFT JOIN dbo.Employee_Evaluation y ON y.Employee_Id = k.Employee_Id AND YEAR(y.DateOfReview) = k.ReviewYear AND y.ReviewPeriod = 'Year End'
    ORDER BY k.ReviewYear DESC;
END
GO

-- ---------------------------------------------------------------- seed rows

INSERT INTO dbo.Evaluation_Question (Question, CategoryID, Category, Position, Audience) VALUES
(N'Demonstrates sound technical knowledge of tax and accounting rules relevant to assigned work.', 1, N'Technical Skills', NULL, 'EMPLOYEE'),
(N'Prepares accurate work papers and returns that need little rework.', 1, N'Technical Skills', NULL, 'EMPLOYEE'),
(N'Keeps up to date with changes in regulations and firm procedures.', 1, N'Technical Skills', NULL, 'EMPLOYEE'),
(N'Communicates clearly and promptly with clients and colleagues.', 2, N'Communication', NULL, 'EMPLOYEE'),
(N'Documents work and open questions so others can follow them.', 2, N'Communication', NULL, 'EMPLOYEE'),
(N'Plans work to meet deadlines and budgets.', 3, N'Productivity', NULL, 'EMPLOYEE'),
(N'Takes ownership of assigned engagements from start to finish.', 3, N'Productivity', NULL, 'EMPLOYEE'),
(N'Works well with the team and shares knowledge.', 4, N'Teamwork', NULL, 'EMPLOYEE'),
(N'Accepts feedback and acts on it.', 4, N'Teamwork', NULL, 'EMPLOYEE');
GO

INSERT INTO dbo.Evaluation_PositionUtilizationGoal (JobTitle, UtilizationGoal) VALUES
(N'Partner', N'50%'),
(N'Tax Manager', N'75%'),
(N'Tax Associate', N'85%'),
(N'Accountant', N'85%'),
(N'Consultant', N'80%'),
(N'HR Specialist', N'N/A'),
(N'Admin / Corp Other', N'N/A');
GO

-- The evaluation forms compare the rating texts (and use the position "Admin / Corp Other"):
-- the rating scale of GetRatingQuestion is this one.
DELETE FROM dbo.ZALREVIA_RatingQuestion;
INSERT INTO dbo.ZALREVIA_RatingQuestion (Name) VALUES
(N'Unsatisfactory'), (N'Needs Development'), (N'Fully Satisfactory'), (N'Highly Successful'), (N'Exceptional'), (N'Not Applicable');
GO

IF NOT EXISTS (SELECT 1 FROM dbo.ZALREVIA_Position WHERE Name = N'Admin / Corp Other')
    INSERT INTO dbo.ZALREVIA_Position (Name) VALUES (N'Admin / Corp Other');
GO

-- Saving an evaluation reads the user's hire and last promotion dates.
UPDATE dbo.ZALREVIA_User SET lastPromotionDate = HiringDate WHERE lastPromotionDate IS NULL AND HiringDate IS NOT NULL;
UPDATE dbo.ZALREVIA_User SET HiringDate = '2020-01-01', lastPromotionDate = '2020-01-01' WHERE HiringDate IS NULL;
GO

-- ---------------------------------------------------------------- menu rows (shell's menu tables)

INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES
(N'EVAL', NULL, N'Evaluations', NULL, N'fa fa-star', NULL, 60, 1, 0, 0),
(N'EVAL_MY', N'EVAL', N'My Evaluations', N'/Evaluation/EmployeeEvaluationDetail.aspx', N'fa fa-user', NULL, 1, 1, 0, 1),
(N'EVAL_TEAM', N'EVAL', N'Team Evaluations', N'/Evaluation/EvaluationForm.aspx', N'fa fa-users', NULL, 2, 1, 0, 1),
(N'EVAL_MANAGING', N'EVAL', N'Managing Team Evaluation', N'/Evaluation/ManagingTeamEvaluation.aspx', N'fa fa-sitemap', NULL, 3, 1, 0, 1),
(N'EVAL_HR', N'EVAL', N'All Evaluations', N'/Evaluation/TeamEvaluation.aspx', N'fa fa-list', NULL, 4, 1, 0, 1),
(N'EVAL_REPORT', N'EVAL', N'Evaluation Report', N'/Evaluation/EvaluationReport.aspx', N'fa fa-bar-chart', NULL, 5, 1, 0, 1),
(N'EVAL_OLD', N'EVAL', N'Evaluations (older list)', N'/Evalutions/EvalustionsDetail.aspx', N'fa fa-archive', NULL, 6, 1, 0, 1);
GO

INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES
(N'EVAL_MY', N'Admin'), (N'EVAL_MY', N'Manager'), (N'EVAL_MY', N'HR'), (N'EVAL_MY', N'User'), (N'EVAL_MY', N'Accountant'),
(N'EVAL_TEAM', N'Admin'), (N'EVAL_TEAM', N'Manager'), (N'EVAL_TEAM', N'HR'),
(N'EVAL_MANAGING', N'Admin'), (N'EVAL_MANAGING', N'Manager'),
(N'EVAL_HR', N'Admin'), (N'EVAL_HR', N'HR'),
(N'EVAL_REPORT', N'Admin'), (N'EVAL_REPORT', N'HR'),
(N'EVAL_OLD', N'Admin'), (N'EVAL_OLD', N'Manager'), (N'EVAL_OLD', N'HR');
GO
