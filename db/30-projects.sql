-- Projects, project services and tiers. Uses ZALREVIA_User (10-shell) and
-- Zalrevia_Entity (20-clients); task assignments live in 35-tasks.sql.

CREATE TABLE dbo.Zalrevia_ProjectMaster (
    Project_id INT IDENTITY(1,1) PRIMARY KEY,
    ProjectName NVARCHAR(200) NULL,
    ClientID BIGINT NULL,
    Client NVARCHAR(300) NULL,
    EntityID BIGINT NULL,
    Entity NVARCHAR(300) NULL,
    LocationID BIGINT NULL,
    Location NVARCHAR(200) NULL,
    ProjectLeadID BIGINT NULL,
    ProjectLead NVARCHAR(200) NULL,
    LeadDeadline DATETIME NULL,
    ProjectCoLeadID BIGINT NULL,
    ProjectCoLead NVARCHAR(200) NULL,
    CoLeadDeadline DATETIME NULL,
    FederalTaxReturn NVARCHAR(100) NULL,
    Extension BIT NULL,
    DueDate DATETIME NULL,
    ExternalDeadline DATETIME NULL,
    InternalDeadline DATETIME NULL,
    ProjectOwnerID BIGINT NULL,
    ProjectOwner NVARCHAR(200) NULL,
    CreatedDate DATETIME NOT NULL DEFAULT GETDATE(),
    UpdatedDate DATETIME NULL
)
GO

CREATE TABLE dbo.Zalrevia_ProjectService (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ProjectID INT NOT NULL,
    TaskCategory NVARCHAR(100) NOT NULL,
    DeadlineDate DATETIME NULL,
    Status NVARCHAR(50) NOT NULL DEFAULT 'Active',
    UpdateBy NVARCHAR(200) NULL,
    UpdatedDate DATETIME NULL,
    ReceivingDate DATETIME NULL,
    InvoiceNumber NVARCHAR(100) NULL,
    InvoiceDate DATETIME NULL,
    CreatedDate DATETIME NOT NULL DEFAULT GETDATE()
)
GO

CREATE TABLE dbo.Zalrevia_ProjectTier (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    ProjectID INT NOT NULL,
    TierLevel NVARCHAR(20) NOT NULL,
    UserId BIGINT NULL,
    Deadline DATETIME NULL
)
GO

-- ---------------------------------------------------------------- projects

CREATE PROCEDURE dbo.InsertOrUpdateProject
    @Project_id INT = NULL,
    @ProjectName NVARCHAR(200) = NULL,
    @ClientID BIGINT = NULL,
    @Client NVARCHAR(300) = NULL,
    @EntityID BIGINT = NULL,
    @Entity NVARCHAR(300) = NULL,
    @LocationID BIGINT = NULL,
    @Location NVARCHAR(200) = NULL,
    @ProjectLeadID BIGINT = NULL,
    @ProjectLead NVARCHAR(200) = NULL,
    @LeadDeadline DATETIME = NULL,
    @ProjectCoLeadID BIGINT = NULL,
    @ProjectCoLead NVARCHAR(200) = NULL,
    @CoLeadDeadline DATETIME = NULL,
    @FederalTaxReturn NVARCHAR(100) = NULL,
    @Extension BIT = NULL,
    @DueDate DATETIME = NULL,
    @ExternalDeadline DATETIME = NULL,
    @InternalDeadline DATETIME = NULL,
    @ProjectOwnerID BIGINT = NULL,
    @ProjectOwner NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF @Project_id IS NULL OR NOT EXISTS (SELECT 1 FROM dbo.Zalrevia_ProjectMaster WHERE Project_id = @Project_id)
    BEGIN
        INSERT INTO dbo.Zalrevia_ProjectMaster (ProjectName, ClientID, Client, EntityID, Entity, LocationID, Location,
            ProjectLeadID, ProjectLead, LeadDeadline, ProjectCoLeadID, ProjectCoLead, CoLeadDeadline,
            FederalTaxReturn, Extension, DueDate, ExternalDeadline, InternalDeadline, ProjectOwnerID, ProjectOwner)
        VALUES (@ProjectName, @ClientID, @Client, @EntityID, @Entity, @LocationID, @Location,
            @ProjectLeadID, @ProjectLead, @LeadDeadline, @ProjectCoLeadID, @ProjectCoLead, @CoLeadDeadline,
            @FederalTaxReturn, @Extension, @DueDate, @ExternalDeadline, @InternalDeadline, @ProjectOwnerID, @ProjectOwner);
        SET @Project_id = SCOPE_IDENTITY();
    END
    ELSE
    BEGIN
        UPDATE dbo.Zalrevia_ProjectMaster
        SET ProjectName = @ProjectName, ClientID = @ClientID, Client = @Client, EntityID = @EntityID, Entity = @Entity,
            LocationID = @LocationID, Location = @Location, ProjectLeadID = @ProjectLeadID, ProjectLead = @ProjectLead,
            LeadDeadline = @LeadDeadline, ProjectCoLeadID = @ProjectCoLeadID, ProjectCoLead = @ProjectCoLead,
            CoLeadDeadline = @CoLeadDeadline, FederalTaxReturn = @FederalTaxReturn, Extension = @Extension,
            DueDate = @DueDate, ExternalDeadline = @ExternalDeadline, InternalDeadline = @InternalDeadline,
            UpdatedDate = GETDATE()
        WHERE Project_id = @Project_id;
    END
    SELECT CAST(1 AS BIT) AS RetParam, @Project_id AS Project_id;
END
GO

CREATE PROCEDURE dbo.GetProjectsById
    @Project_id INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Project_id, ProjectName, ClientID, Client, EntityID AS Entityid, Entity, LocationID, Location,
           ProjectLeadID, ProjectLead, LeadDeadline, ProjectCoLeadID, ProjectCoLead, CoLeadDeadline,
           FederalTaxReturn, Extension, DueDate, ExternalDeadline, InternalDeadline
    FROM dbo.Zalrevia_ProjectMaster WHERE Project_id = @Project_id;

    SELECT Id, ProjectID, TaskCategory, DeadlineDate, Status
    FROM dbo.Zalrevia_ProjectService WHERE ProjectID = @Project_id ORDER BY Id;

    SELECT CAST(UserId AS NVARCHAR(20)) AS UserId, TierLevel, Deadline
    FROM dbo.Zalrevia_ProjectTier WHERE ProjectID = @Project_id ORDER BY TierLevel;
END
GO

CREATE PROCEDURE dbo.GetProjects
AS
BEGIN
    SET NOCOUNT ON;
    SELECT pm.Project_id, pm.ProjectName, pm.Client, pm.Entity, pm.Location,
           pm.ProjectLead, pm.LeadDeadline, pm.ProjectCoLead, pm.CoLeadDeadline,
           pm.DueDate, pm.ExternalDeadline, pm.InternalDeadline, pm.FederalTaxReturn, pm.Extension,
           (SELECT STRING_AGG(ps.TaskCategory, ', ') FROM dbo.Zalrevia_ProjectService ps WHERE ps.ProjectID = pm.Project_id) AS Services
    FROM dbo.Zalrevia_ProjectMaster pm
    ORDER BY pm.Project_id DESC;
END
GO

-- Service names offered on CreateProject: the categories of the master task list.
CREATE PROCEDURE dbo.GetTaskCategory
AS
BEGIN
    SET NOCOUNT ON;
    SELECT DISTINCT TaskCategory FROM dbo.Zalrevia_Task
    WHERE ISNULL(TaskCategory, '') <> ''
    ORDER BY TaskCategory;
END
GO

CREATE PROCEDURE dbo.GetProjectStatus
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ps.Id, ps.ProjectID AS Project_id, pm.ProjectName, pm.Client, pm.Entity, pm.ProjectLead, pm.ProjectCoLead,
           ps.TaskCategory, ps.TaskCategory AS Service, ps.DeadlineDate, ps.Status, ps.UpdateBy, ps.UpdatedDate,
           ps.ReceivingDate, ps.InvoiceNumber, ps.InvoiceDate
    FROM dbo.Zalrevia_ProjectService ps
    INNER JOIN dbo.Zalrevia_ProjectMaster pm ON pm.Project_id = ps.ProjectID
    ORDER BY ps.UpdatedDate DESC, ps.Id DESC;
END
GO

-- One row per project service. All three ids NULL: every project (admins); otherwise the
-- projects the user leads, co-leads, is a tier user of or has a task on.
CREATE PROCEDURE dbo.GetLeadColeadProjects_Test
    @ProjectLeadID BIGINT = NULL,
    @ProjectCoLeadID BIGINT = NULL,
    @UserID BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT pm.Project_id, ps.Id, CAST(pm.Project_id AS NVARCHAR(20)) AS SNumber,
           pm.ProjectName, pm.ClientID, pm.Client, pm.Entity, pm.Location,
           pm.ProjectLeadID, pm.ProjectLead, pm.ProjectLead AS Lead, pm.LeadDeadline, ps.Status AS LeadStatus,
           pm.ProjectCoLeadID, pm.ProjectCoLead, pm.ProjectCoLead AS CoLead, pm.CoLeadDeadline, ps.Status AS CoLeadStatus,
           (SELECT TOP 1 u.user_name FROM dbo.Zalrevia_ProjectTier t INNER JOIN dbo.ZALREVIA_User u ON u.user_id = t.UserId WHERE t.ProjectID = pm.Project_id AND t.TierLevel = 'Tier 1') AS Tier1,
           (SELECT TOP 1 t.Deadline FROM dbo.Zalrevia_ProjectTier t WHERE t.ProjectID = pm.Project_id AND t.TierLevel = 'Tier 1') AS Tier1Deadline,
           (SELECT CASE WHEN COUNT(*) = 0 THEN '' WHEN SUM(CASE WHEN ta.InternalStatus = 'Completed' THEN 1 ELSE 0 END) = COUNT(*) THEN 'Completed' ELSE 'In Progress' END
              FROM dbo.Zalrevia_TaskAssignment ta WHERE ta.ServiceId = ps.Id AND ta.TierLevel = 'Tier 1') AS Tier1Status,
           (SELECT TOP 1 u.user_name FROM dbo.Zalrevia_ProjectTier t INNER JOIN dbo.ZALREVIA_User u ON u.user_id = t.UserId WHERE t.ProjectID = pm.Project_id AND t.TierLevel = 'Tier 2') AS Tier2,
           (SELECT TOP 1 t.Deadline FROM dbo.Zalrevia_ProjectTier t WHERE t.ProjectID = pm.Project_id AND t.TierLevel = 'Tier 2') AS Tier2Deadline,
           (SELECT CASE WHEN COUNT(*) = 0 THEN '' WHEN SUM(CASE WHEN ta.InternalStatus = 'Completed' THEN 1 ELSE 0 END) = COUNT(*) THEN 'Completed' ELSE 'In Progress' END
              FROM dbo.Zalrevia_TaskAssignment ta WHERE ta.ServiceId = ps.Id AND ta.TierLevel = 'Tier 2') AS Tier2Status,
           (SELECT TOP 1 u.user_name FROM dbo.Zalrevia_ProjectTier t INNER JOIN dbo.ZALREVIA_User u ON u.user_id = t.UserId WHERE t.ProjectID = pm.Project_id AND t.TierLevel = 'Tier 3') AS Tier3,
           (SELECT TOP 1 t.Deadline FROM dbo.Zalrevia_ProjectTier t WHERE t.ProjectID = pm.Project_id AND t.TierLevel = 'Tier 3') AS Tier3Deadline,
           (SELECT CASE WHEN COUNT(*) = 0 THEN '' WHEN SUM(CASE WHEN ta.InternalStatus = 'Completed' THEN 1 ELSE 0 END) = COUNT(*) THEN 'Completed' ELSE 'In Progress' END
              FROM dbo.Zalrevia_TaskAssignment ta WHERE ta.ServiceId = ps.Id AND ta.TierLevel = 'Tier 3') AS Tier3Status,
           ps.DeadlineDate, ps.TaskCategory, ps.TaskCategory AS Service, ps.Status,
           (SELECT COUNT(*) FROM dbo.Zalrevia_ProjectFeedback f WHERE f.ProjectId = pm.Project_id AND f.Service = ps.TaskCategory) AS FeedbackCount,
           CASE WHEN pm.ProjectLeadID = @UserID THEN 'Lead'
                WHEN pm.ProjectCoLeadID = @UserID THEN 'Co-Lead'
                WHEN @UserID IS NULL THEN 'Admin'
                ELSE 'Member' END AS Role
    FROM dbo.Zalrevia_ProjectService ps
    INNER JOIN dbo.Zalrevia_ProjectMaster pm ON pm.Project_id = ps.ProjectID
    WHERE (@ProjectLeadID IS NULL AND @ProjectCoLeadID IS NULL AND @UserID IS NULL)
       OR pm.ProjectLeadID = @ProjectLeadID
       OR pm.ProjectCoLeadID = @ProjectCoLeadID
       OR EXISTS (SELECT 1 FROM dbo.Zalrevia_ProjectTier t WHERE t.ProjectID = pm.Project_id AND t.UserId = @UserID)
       OR EXISTS (SELECT 1 FROM dbo.Zalrevia_TaskAssignment ta WHERE ta.ServiceId = ps.Id AND ta.UserID = @UserID)
    ORDER BY pm.Project_id DESC, ps.Id;
END
GO

-- ---------------------------------------------------------------- services

CREATE PROCEDURE dbo.InsertOrUpdateProjectService
    @ProjectID INT,
    @TaskCategory NVARCHAR(100),
    @DeadlineDate DATETIME = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.Zalrevia_ProjectService WHERE ProjectID = @ProjectID AND TaskCategory = @TaskCategory)
        UPDATE dbo.Zalrevia_ProjectService SET DeadlineDate = @DeadlineDate, UpdatedDate = GETDATE()
        WHERE ProjectID = @ProjectID AND TaskCategory = @TaskCategory;
    ELSE
        INSERT INTO dbo.Zalrevia_ProjectService (ProjectID, TaskCategory, DeadlineDate, Status)
        VALUES (@ProjectID, @TaskCategory, @DeadlineDate, 'Active');
    SELECT Id, ProjectID, TaskCategory, DeadlineDate FROM dbo.Zalrevia_ProjectService
    WHERE ProjectID = @ProjectID AND TaskCategory = @TaskCategory;
END
GO

CREATE PROCEDURE dbo.DeleteProjectService
    @ProjectID INT,
    @TaskCategory NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.Zalrevia_TaskAssignment
    WHERE ServiceId IN (SELECT Id FROM dbo.Zalrevia_ProjectService WHERE ProjectID = @ProjectID AND TaskCategory = @TaskCategory);
    DELETE FROM dbo.Zalrevia_ProjectService WHERE ProjectID = @ProjectID AND TaskCategory = @TaskCategory;
END
GO

CREATE PROCEDURE dbo.GetProjectServiceByProjectIDAndTaskCategory
    @ProjectID INT,
    @TaskCategory NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, ProjectID, TaskCategory, DeadlineDate, Status FROM dbo.Zalrevia_ProjectService
    WHERE ProjectID = @ProjectID AND TaskCategory = @TaskCategory;
END
GO

-- Copies the project (with its services and tiers) to every entity of its client, or to the
-- entities listed in @EntityIDs (CSV), skipping entities that already have a project of that name.
CREATE PROCEDURE dbo.InsertProjectForAll
    @Project_id INT,
    @EntityIDs NVARCHAR(MAX) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ClientID BIGINT, @ProjectName NVARCHAR(200), @EntityID INT, @NewId INT;
    SELECT @ClientID = ClientID, @ProjectName = ProjectName FROM dbo.Zalrevia_ProjectMaster WHERE Project_id = @Project_id;

    CREATE TABLE #targets (EntityID INT, EntityName NVARCHAR(300));
    IF @EntityIDs IS NULL
        INSERT INTO #targets (EntityID, EntityName)
        SELECT EntityID, LTRIM(RTRIM(ISNULL(FirstName, '') + N' ' + ISNULL(LastName, '') + N' ')) + ISNULL(BusinessName, N'')
        FROM dbo.Zalrevia_Entity WHERE ClientID = @ClientID;
    ELSE
        INSERT INTO #targets (EntityID, EntityName)
        SELECT e.EntityID, LTRIM(RTRIM(ISNULL(e.FirstName, '') + N' ' + ISNULL(e.LastName, '') + N' ')) + ISNULL(e.BusinessName, N'')
        FROM dbo.Zalrevia_Entity e
        WHERE e.EntityID IN (SELECT CAST(LTRIM(RTRIM(value)) AS INT) FROM STRING_SPLIT(@EntityIDs, ',') WHERE LTRIM(RTRIM(value)) <> '');

    DELETE FROM #targets WHERE EntityID IN (
        SELECT EntityID FROM dbo.Zalrevia_ProjectMaster WHERE ClientID = @ClientID AND ProjectName = @ProjectName AND EntityID IS NOT NULL);

    WHILE EXISTS (SELECT 1 FROM #targets)
    BEGIN
        SELECT TOP 1 @EntityID = EntityID FROM #targets ORDER BY EntityID;
        INSERT INTO dbo.Zalrevia_ProjectMaster (ProjectName, ClientID, Client, EntityID, Entity, LocationID, Location,
            ProjectLeadID, ProjectLead, LeadDeadline, ProjectCoLeadID, ProjectCoLead, CoLeadDeadline,
            FederalTaxReturn, Extension, DueDate, ExternalDeadline, InternalDeadline, ProjectOwnerID, ProjectOwner)
        SELECT pm.ProjectName, pm.ClientID, pm.Client, t.EntityID, t.EntityName, pm.LocationID, pm.Location,
            pm.ProjectLeadID, pm.ProjectLead, pm.LeadDeadline, pm.ProjectCoLeadID, pm.ProjectCoLead, pm.CoLeadDeadline,
            pm.FederalTaxReturn, pm.Extension, pm.DueDate, pm.ExternalDeadline, pm.InternalDeadline, pm.ProjectOwnerID, pm.ProjectOwner
        FROM dbo.Zalrevia_ProjectMaster pm CROSS JOIN #targets t
        WHERE pm.Project_id = @Project_id AND t.EntityID = @EntityID;
        SET @NewId = SCOPE_IDENTITY();
        INSERT INTO dbo.Zalrevia_ProjectService (ProjectID, TaskCategory, DeadlineDate, Status)
        SELECT @NewId, TaskCategory, DeadlineDate, 'Active' FROM dbo.Zalrevia_ProjectService WHERE ProjectID = @Project_id;
        INSERT INTO dbo.Zalrevia_ProjectTier (ProjectID, TierLevel, UserId, Deadline)
        SELECT @NewId, TierLevel, UserId, Deadline FROM dbo.Zalrevia_ProjectTier WHERE ProjectID = @Project_id;
        DELETE FROM #targets WHERE EntityID = @EntityID;
    END
    DROP TABLE #targets;
END
GO

CREATE PROCEDURE dbo.GetChildEntityIDs
    @EntityID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT STRING_AGG(CAST(EntityID AS NVARCHAR(20)), ',') AS entityids
    FROM dbo.Zalrevia_Entity WHERE ParentEntityID = @EntityID;
END
GO

-- No SET NOCOUNT ON: the caller reads the UPDATE's row count.
CREATE PROCEDURE dbo.UpdateProjectServiceStatus
    @TaskCategory NVARCHAR(100) = NULL,
    @Status NVARCHAR(50),
    @UpdateBy NVARCHAR(200) = NULL,
    @Id INT,
    @ReceivingDate DATETIME = NULL,
    @InvoiceNumber NVARCHAR(100) = NULL,
    @InvoiceDate DATETIME = NULL
AS
BEGIN
    UPDATE dbo.Zalrevia_ProjectService
    SET Status = @Status, UpdateBy = @UpdateBy, UpdatedDate = GETDATE(),
        ReceivingDate = ISNULL(@ReceivingDate, ReceivingDate),
        InvoiceNumber = ISNULL(@InvoiceNumber, InvoiceNumber),
        InvoiceDate = ISNULL(@InvoiceDate, InvoiceDate)
    WHERE Id = @Id;
END
GO

-- ---------------------------------------------------------------- tiers

CREATE PROCEDURE dbo.InsertTaskTier
    @ProjectID INT,
    @UserId INT = 0,
    @TierLevel NVARCHAR(20)
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM dbo.Zalrevia_ProjectTier WHERE ProjectID = @ProjectID AND TierLevel = @TierLevel)
        UPDATE dbo.Zalrevia_ProjectTier SET UserId = NULLIF(@UserId, 0) WHERE ProjectID = @ProjectID AND TierLevel = @TierLevel;
    ELSE
        INSERT INTO dbo.Zalrevia_ProjectTier (ProjectID, TierLevel, UserId) VALUES (@ProjectID, @TierLevel, NULLIF(@UserId, 0));
    SELECT Id, ProjectID, TierLevel, UserId FROM dbo.Zalrevia_ProjectTier WHERE ProjectID = @ProjectID AND TierLevel = @TierLevel;
END
GO

CREATE PROCEDURE dbo.DeleteTaskAssignmentTier
    @ProjectID INT,
    @TierLevel NVARCHAR(20),
    @UserID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.Zalrevia_ProjectTier WHERE ProjectID = @ProjectID AND TierLevel = @TierLevel;
END
GO

-- NULL user/deadline leaves that part of the tier unchanged.
CREATE PROCEDURE dbo.SP_BulkUpsertProjectTier
    @ProjectIds NVARCHAR(MAX),
    @Tier1UserId BIGINT = NULL,
    @Tier1Deadline DATETIME = NULL,
    @Tier2UserId BIGINT = NULL,
    @Tier2Deadline DATETIME = NULL,
    @Tier3UserId BIGINT = NULL,
    @Tier3Deadline DATETIME = NULL
AS
BEGIN
    CREATE TABLE #p (ProjectID INT);
    INSERT INTO #p (ProjectID)
    SELECT DISTINCT CAST(LTRIM(RTRIM(value)) AS INT) FROM STRING_SPLIT(@ProjectIds, ',') WHERE LTRIM(RTRIM(value)) <> '';

    CREATE TABLE #t (TierLevel NVARCHAR(20), UserId BIGINT, Deadline DATETIME);
    INSERT INTO #t VALUES ('Tier 1', @Tier1UserId, @Tier1Deadline);
    INSERT INTO #t VALUES ('Tier 2', @Tier2UserId, @Tier2Deadline);
    INSERT INTO #t VALUES ('Tier 3', @Tier3UserId, @Tier3Deadline);
    DELETE FROM #t WHERE UserId IS NULL AND Deadline IS NULL;

    UPDATE pt SET UserId = ISNULL(t.UserId, pt.UserId), Deadline = ISNULL(t.Deadline, pt.Deadline)
    FROM dbo.Zalrevia_ProjectTier pt
    INNER JOIN #p p ON p.ProjectID = pt.ProjectID
    INNER JOIN #t t ON t.TierLevel = pt.TierLevel;

    INSERT INTO dbo.Zalrevia_ProjectTier (ProjectID, TierLevel, UserId, Deadline)
    SELECT p.ProjectID, t.TierLevel, t.UserId, t.Deadline
    FROM #p p CROSS JOIN #t t
    WHERE NOT EXISTS (SELECT 1 FROM dbo.Zalrevia_ProjectTier pt WHERE pt.ProjectID = p.ProjectID AND pt.TierLevel = t.TierLevel);

    DROP TABLE #p;
    DROP TABLE #t;
END
GO

CREATE PROCEDURE dbo.GetProjectDetails
    @Project_id INT,
    @ServiceId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT pm.ProjectName, pm.Client, pm.Entity, ps.DeadlineDate, ps.Status AS ServiceStatus, ps.TaskCategory
    FROM dbo.Zalrevia_ProjectMaster pm
    LEFT JOIN dbo.Zalrevia_ProjectService ps ON ps.ProjectID = pm.Project_id AND ps.Id = @ServiceId
    WHERE pm.Project_id = @Project_id;
END
GO

CREATE PROCEDURE dbo.GetProjectDetailForTier
    @project_id INT,
    @TaskCategory NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT pm.Client, ISNULL(pm.Entity, '') AS Entity, @TaskCategory AS TaskCategory, pm.ProjectName,
           ISNULL(pm.ClientID, 0) AS ClientID, ISNULL(pm.EntityID, 0) AS EntityID, ISNULL(pm.LocationID, 0) AS LocationID
    FROM dbo.Zalrevia_ProjectMaster pm
    WHERE pm.Project_id = @project_id;
END
GO

-- ---------------------------------------------------------------- admin dashboard

CREATE PROCEDURE dbo.GetProjectsByService
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TaskCategory AS Service, COUNT(*) AS Count
    FROM dbo.Zalrevia_ProjectService
    GROUP BY TaskCategory
    ORDER BY TaskCategory;
END
GO

CREATE PROCEDURE dbo.GetFedralTaskViewForAdmin
AS
BEGIN
    SET NOCOUNT ON;
    SELECT pm.Project_id, ps.Id, pm.ProjectName, pm.Client, pm.Entity, pm.ProjectLead, pm.ProjectCoLead,
           pm.FederalTaxReturn, pm.Extension, pm.DueDate, pm.ExternalDeadline, pm.InternalDeadline,
           ps.TaskCategory AS Service, ps.DeadlineDate, ps.Status
    FROM dbo.Zalrevia_ProjectMaster pm
    INNER JOIN dbo.Zalrevia_ProjectService ps ON ps.ProjectID = pm.Project_id
    WHERE ISNULL(pm.FederalTaxReturn, '') <> '' AND pm.FederalTaxReturn <> 'Select'
    ORDER BY pm.DueDate, pm.Project_id;
END
GO

-- ---------------------------------------------------------------- lookups for project pages (Common.cs)

CREATE TABLE dbo.Zalrevia_ProjectName (
    Id INT IDENTITY(1,1) PRIMARY KEY,
    Name NVARCHAR(200) NOT NULL
)
GO
INSERT INTO dbo.Zalrevia_ProjectName (Name) VALUES ('2024 Tax');
INSERT INTO dbo.Zalrevia_ProjectName (Name) VALUES ('2025 Tax');
INSERT INTO dbo.Zalrevia_ProjectName (Name) VALUES ('2025 Bookkeeping');
INSERT INTO dbo.Zalrevia_ProjectName (Name) VALUES ('2025 Advisory');
GO

CREATE PROCEDURE dbo.GetProjectName
AS
BEGIN
    SET NOCOUNT ON;
    SELECT Id, Name FROM dbo.Zalrevia_ProjectName ORDER BY Name;
END
GO

CREATE PROCEDURE dbo.GetClientsDDL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ClientID AS Id, LTRIM(RTRIM(ISNULL(FirstName, '') + N' ' + ISNULL(LastName, '') + N' ')) + ISNULL(BusinessName, N'') AS Name
    FROM dbo.Zalrevia_Client
    WHERE IsDeleted = 0
    ORDER BY Name;
END
GO

-- Users for a project's task rows; IsAdminTeam (INT) marks the project's lead, co-lead and tier users.
CREATE PROCEDURE dbo.GetUsersDDLTier
    @ProjectId INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT u.user_id AS Id, u.user_name AS Name,
           CASE WHEN u.user_id IN (SELECT pm.ProjectLeadID FROM dbo.Zalrevia_ProjectMaster pm WHERE pm.Project_id = @ProjectId)
                  OR u.user_id IN (SELECT pm.ProjectCoLeadID FROM dbo.Zalrevia_ProjectMaster pm WHERE pm.Project_id = @ProjectId)
                  OR u.user_id IN (SELECT t.UserId FROM dbo.Zalrevia_ProjectTier t WHERE t.ProjectID = @ProjectId)
                THEN 1 ELSE 0 END AS IsAdminTeam
    FROM dbo.ZALREVIA_User u
    WHERE u.Status = 1 AND ISNULL(u.Role, '') NOT IN ('', 'Removed')
    ORDER BY u.user_name;
END
GO

-- Users on the given projects (lead, co-lead, tiers); every active user when none is set.
CREATE PROCEDURE dbo.GetProjectusersddltier
    @ProjectIds NVARCHAR(MAX) = NULL,
    @ProjectId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    CREATE TABLE #p (ProjectID INT);
    INSERT INTO #p (ProjectID)
    SELECT CAST(LTRIM(RTRIM(value)) AS INT) FROM STRING_SPLIT(ISNULL(@ProjectIds, CAST(@ProjectId AS NVARCHAR(20))), ',') WHERE LTRIM(RTRIM(value)) <> '';
    CREATE TABLE #u (UserId BIGINT);
    INSERT INTO #u SELECT pm.ProjectLeadID FROM dbo.Zalrevia_ProjectMaster pm INNER JOIN #p p ON p.ProjectID = pm.Project_id;
    INSERT INTO #u SELECT pm.ProjectCoLeadID FROM dbo.Zalrevia_ProjectMaster pm INNER JOIN #p p ON p.ProjectID = pm.Project_id;
    INSERT INTO #u SELECT t.UserId FROM dbo.Zalrevia_ProjectTier t INNER JOIN #p p ON p.ProjectID = t.ProjectID;
    IF NOT EXISTS (SELECT 1 FROM #u WHERE UserId IS NOT NULL)
        SELECT u.user_id AS Id, u.user_name AS Name FROM dbo.ZALREVIA_User u
        WHERE u.Status = 1 AND ISNULL(u.Role, '') NOT IN ('', 'Removed') ORDER BY u.user_name;
    ELSE
        SELECT u.user_id AS Id, u.user_name AS Name FROM dbo.ZALREVIA_User u
        WHERE u.user_id IN (SELECT UserId FROM #u) ORDER BY u.user_name;
    DROP TABLE #u;
    DROP TABLE #p;
END
GO

CREATE PROCEDURE dbo.GetTaskByCategory
    @TaskCategory NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TaskID AS Id, TaskDescription AS Name FROM dbo.Zalrevia_Task
    WHERE TaskCategory = @TaskCategory AND ISNULL(Is_Active, 1) = 1
    ORDER BY TaskID;
END
GO

-- States with tax forms for the client (or the entity when one is set).
CREATE PROCEDURE dbo.GetStateTaxDetails
    @ClientID INT,
    @EntityID INT
AS
BEGIN
    SET NOCOUNT ON;
    SELECT MIN(ID) AS Id, State AS Name
    FROM dbo.Zalrevia_StateTaxDetail
    WHERE ISNULL(State, '') <> ''
      AND ((@EntityID > 1 AND EntityID = @EntityID) OR (@EntityID <= 1 AND ClientID = @ClientID AND EntityID = 0))
    GROUP BY State
    ORDER BY State;
END
GO

-- Forms of one state, named "FormName - FormType" (TierClass splits on '-').
CREATE PROCEDURE dbo.GetFormDetails
    @ClientID INT,
    @EntityID INT,
    @State NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT ID AS Id, ISNULL(FormName, '') + ' - ' + ISNULL(FormType, '') AS Name
    FROM dbo.Zalrevia_StateTaxDetail
    WHERE State = @State
      AND ((@EntityID > 1 AND EntityID = @EntityID) OR (@EntityID <= 1 AND ClientID = @ClientID AND EntityID = 0))
    ORDER BY FormName;
END
GO

-- ---------------------------------------------------------------- menus and page access

INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuProjects', N'grpProjects', N'All Projects', N'/Project/Projects.aspx', N'fa fa-briefcase', NULL, 1, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuCreateProject', N'grpProjects', N'Create Project', N'/Project/CreateProject.aspx', N'fa fa-plus', NULL, 2, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuUserProjects', N'grpProjects', N'My Projects', N'/Project/UserProjects.aspx', N'fa fa-folder-open', NULL, 3, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuAssignedTasks', N'grpProjects', N'My Tasks', N'/Task/AssignedTasks.aspx', N'fa fa-check-square-o', NULL, 4, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuTeamTasks', N'grpProjects', N'Team Tasks', N'/Task/TeamTasks.aspx', N'fa fa-users', NULL, 5, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuTaskMonitor', N'grpProjects', N'Task Monitor', N'/Task/TaskMonitor.aspx', N'fa fa-eye', NULL, 6, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuTaskDetail', N'grpProjects', N'Tasks by Project', N'/TaskDetail.aspx', N'fa fa-list', NULL, 7, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuTaskReports', N'grpProjects', N'Task Reports', N'/Task/TaskReports.aspx', N'fa fa-bar-chart', NULL, 8, 1, 0, 1);
GO
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuProjects', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuProjects', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuCreateProject', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuCreateProject', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuUserProjects', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuUserProjects', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuUserProjects', N'User');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuUserProjects', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuUserProjects', N'Accountant');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuAssignedTasks', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuAssignedTasks', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuAssignedTasks', N'User');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuAssignedTasks', N'HR');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuAssignedTasks', N'Accountant');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTeamTasks', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTeamTasks', N'Manager');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTeamTasks', N'User');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTaskMonitor', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTaskDetail', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTaskReports', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuTaskReports', N'Manager');
GO
-- Pages reached from the lists (not menus): every role that works on projects.
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/Project/ManageTier.aspx', N'Admin');
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/Project/ManageTier.aspx', N'Manager');
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/Project/ManageTier.aspx', N'User');
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/Project/Tier.aspx', N'Admin');
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/Project/Tier.aspx', N'Manager');
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES (N'/Project/Tier.aspx', N'User');
GO
