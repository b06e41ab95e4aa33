-- Toolkit database (Initial Catalog=Toolkit, connection string ToolkitConnectionString): the few tables of the
-- firm's Toolkit program that the Settings page reads and writes (ToolkitUserClass).

CREATE TABLE dbo.Master_Status (
    StatusID INT PRIMARY KEY,
    StatusName NVARCHAR(100) NOT NULL
);
GO

CREATE TABLE dbo.Master_Roles (
    ID INT PRIMARY KEY,
    Role NVARCHAR(100) NOT NULL
);
GO

CREATE TABLE dbo.Master_User (
    UserID INT IDENTITY(1,1) PRIMARY KEY,
    NameofIndividual1 NVARCHAR(200) NULL,
    NameofIndividual2 NVARCHAR(200) NULL,
    UserName NVARCHAR(200) NULL,
    Email_ID NVARCHAR(256) NULL,
    Country NVARCHAR(100) NULL,
    PhoneNumber NVARCHAR(50) NULL,
    RequestDate DATETIME NULL,
    ExpiryDate DATETIME NULL,
    Role NVARCHAR(100) NULL,
    StatusID INT NOT NULL,
    TypeID INT NOT NULL
);
GO

-- Changes a Toolkit user's role; returns one row (OldRole, NewRole), or none when the user is unknown.
CREATE PROCEDURE dbo.UpdateToolkitUserRole
    @UserID INT,
    @Role NVARCHAR(100)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @OldRole NVARCHAR(100);
    IF NOT EXISTS (SELECT 1 FROM dbo.Master_User WHERE UserID = @UserID)
        RETURN;
    SELECT @OldRole = Role FROM dbo.Master_User WHERE UserID = @UserID;
    UPDATE dbo.Master_User SET Role = @Role WHERE UserID = @UserID;
    SELECT @OldRole AS OldRole, @Role AS NewRole;
END
GO

INSERT INTO dbo.Master_Status (StatusID, StatusName) VALUES (1, N'Active');
INSERT INTO dbo.Master_Status (StatusID, StatusName) VALUES (2, N'Inactive');
INSERT INTO dbo.Master_Status (StatusID, StatusName) VALUES (3, N'Pending');
GO

INSERT INTO dbo.Master_Roles (ID, Role) VALUES (1, N'SuperAdmin');
INSERT INTO dbo.Master_Roles (ID, Role) VALUES (2, N'Admin');
INSERT INTO dbo.Master_Roles (ID, Role) VALUES (3, N'Editor');
INSERT INTO dbo.Master_Roles (ID, Role) VALUES (4, N'System');
INSERT INTO dbo.Master_Roles (ID, Role) VALUES (5, N'Viewer');
GO

INSERT INTO dbo.Master_User (NameofIndividual1, NameofIndividual2, UserName, Email_ID, Country, PhoneNumber, RequestDate, ExpiryDate, Role, StatusID, TypeID)
VALUES (N'Dana', N'Okafor', N'dokafor', N'dana.okafor@elredor.example', N'United States', N'555-0101', '2024-01-15', '2026-01-15', N'Viewer', 1, 102);
INSERT INTO dbo.Master_User (NameofIndividual1, NameofIndividual2, UserName, Email_ID, Country, PhoneNumber, RequestDate, ExpiryDate, Role, StatusID, TypeID)
VALUES (N'Luis', N'Ferreira', N'lferreira', N'luis.ferreira@elredor.example', N'Canada', N'555-0102', '2024-03-02', '2026-03-02', N'Editor', 1, 102);
INSERT INTO dbo.Master_User (NameofIndividual1, NameofIndividual2, UserName, Email_ID, Country, PhoneNumber, RequestDate, ExpiryDate, Role, StatusID, TypeID)
VALUES (N'Mei', N'Tanaka', N'mtanaka', N'mei.tanaka@elredor.example', N'United States', N'555-0103', '2024-05-20', NULL, N'Admin', 3, 102);
INSERT INTO dbo.Master_User (NameofIndividual1, NameofIndividual2, UserName, Email_ID, Country, PhoneNumber, RequestDate, ExpiryDate, Role, StatusID, TypeID)
VALUES (N'Other', N'Program', N'other', N'other@elredor.example', NULL, NULL, NULL, NULL, N'Viewer', 1, 101);
GO
