-- ElreDor database, area "clients": clients, entities and sub-entities, their contacts, portal logins,
-- bank accounts and state tax details, the state tax form master, the Excel import staging table, the
-- portal-name list, and the procedures of the client and entity pages.
-- Client ids and entity ids come from separate ranges (entities start at 1000000), so a page that passes
-- "a client or an entity id" (ClientDetail, GetContactsById) names one row only; entity ids 0 and 1 stay free
-- for the project pages' "Self"/"All" choices.

CREATE TABLE Zalrevia_Client (
    ClientID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Type NVARCHAR(20) NULL,
    FirstName NVARCHAR(100) NULL,
    LastName NVARCHAR(100) NULL,
    BusinessName NVARCHAR(200) NULL,
    CompanyNickName NVARCHAR(200) NULL,
    Industry NVARCHAR(100) NULL,
    CCountry NVARCHAR(100) NULL,
    State NVARCHAR(100) NULL,
    LifecycleStage NVARCHAR(100) NULL,
    EntityOrigin NVARCHAR(100) NULL,
    EngagementLetterStatus NVARCHAR(100) NULL,
    TypeofTaxNumber NVARCHAR(5) NULL,
    Number NVARCHAR(50) NULL,
    TypeOfEntity NVARCHAR(100) NULL,
    K1Deadline DATETIME NULL,
    EstimatedK1Deadline DATETIME NULL,
    SignedDate DATETIME NULL,
    DOB DATETIME NULL,
    CountryCode NVARCHAR(20) NULL,
    Phone NVARCHAR(50) NULL,
    BusinessPhoneNumber NVARCHAR(50) NULL,
    Email NVARCHAR(256) NULL,
    Notes NVARCHAR(MAX) NULL,
    AccountNumber NVARCHAR(100) NULL,
    Locator NVARCHAR(100) NULL,
    TaxYearEnd NVARCHAR(10) NULL,
    MailingCountry NVARCHAR(100) NULL,
    MailingAddress1 NVARCHAR(200) NULL,
    MailingAddress2 NVARCHAR(200) NULL,
    MailingCity NVARCHAR(100) NULL,
    MailingState NVARCHAR(100) NULL,
    MailingProvince NVARCHAR(100) NULL,
    MailingZip NVARCHAR(20) NULL,
    MailingPostalcode NVARCHAR(20) NULL,
    PermanentCountry NVARCHAR(100) NULL,
    PermanentAddress1 NVARCHAR(200) NULL,
    PermanentAddress2 NVARCHAR(200) NULL,
    PermanentCity NVARCHAR(100) NULL,
    PermanentState NVARCHAR(100) NULL,
    PermanentProvince NVARCHAR(100) NULL,
    PermanentZip NVARCHAR(20) NULL,
    PermanentPostalcode NVARCHAR(20) NULL,
    DifficultyType NVARCHAR(50) NULL,
    Tag NVARCHAR(200) NULL,
    ClientNameTimesheet NVARCHAR(200) NULL,
    IsDeleted BIT NOT NULL DEFAULT 0,
    DeletedBy NVARCHAR(100) NULL,
    DeletedOn DATETIME NULL,
    CreatedOn DATETIME NOT NULL DEFAULT GETDATE()
);
GO

CREATE TABLE Zalrevia_Entity (
    EntityID INT IDENTITY(1000000,1) NOT NULL PRIMARY KEY,
    ParentEntityID INT NULL,
    ClientID INT NOT NULL,
    Type NVARCHAR(20) NULL,
    FirstName NVARCHAR(100) NULL,
    LastName NVARCHAR(100) NULL,
    BusinessName NVARCHAR(200) NULL,
    CompanyNickName NVARCHAR(200) NULL,
    Industry NVARCHAR(100) NULL,
    CCountry NVARCHAR(100) NULL,
    State NVARCHAR(100) NULL,
    LifecycleStage NVARCHAR(100) NULL,
    EntityOrigin NVARCHAR(100) NULL,
    EngagementLetterStatus NVARCHAR(100) NULL,
    TypeofTaxNumber NVARCHAR(5) NULL,
    Number NVARCHAR(50) NULL,
    TypeOfEntity NVARCHAR(100) NULL,
    K1Deadline DATETIME NULL,
    EstimatedK1Deadline DATETIME NULL,
    SignedDate DATETIME NULL,
    DOB DATETIME NULL,
    CountryCode NVARCHAR(20) NULL,
    Phone NVARCHAR(50) NULL,
    BusinessPhoneNumber NVARCHAR(50) NULL,
    Email NVARCHAR(256) NULL,
    Notes NVARCHAR(MAX) NULL,
    AccountNumber NVARCHAR(100) NULL,
    Locator NVARCHAR(100) NULL,
    TaxYearEnd NVARCHAR(10) NULL,
    MailingCountry NVARCHAR(100) NULL,
    MailingAddress1 NVARCHAR(200) NULL,
    MailingAddress2 NVARCHAR(200) NULL,
    MailingCity NVARCHAR(100) NULL,
    MailingState NVARCHAR(100) NULL,
    MailingProvince NVARCHAR(100) NULL,
    MailingZip NVARCHAR(20) NULL,
    MailingPostalcode NVARCHAR(20) NULL,
    PermanentCountry NVARCHAR(100) NULL,
    PermanentAddress1 NVARCHAR(200) NULL,
    PermanentAddress2 NVARCHAR(200) NULL,
    PermanentCity NVARCHAR(100) NULL,
    PermanentState NVARCHAR(100) NULL,
    PermanentProvince NVARCHAR(100) NULL,
    PermanentZip NVARCHAR(20) NULL,
    PermanentPostalcode NVARCHAR(20) NULL,
    DifficultyType NVARCHAR(50) NULL,
    Tag NVARCHAR(200) NULL,
    ClientNameTimesheet NVARCHAR(200) NULL,
    IsDeleted BIT NOT NULL DEFAULT 0,
    DeletedBy NVARCHAR(100) NULL,
    DeletedOn DATETIME NULL,
    CreatedOn DATETIME NOT NULL DEFAULT GETDATE()
);
GO

CREATE TABLE Zalrevia_ClientContact (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ClientID INT NOT NULL DEFAULT 0,
    EntityID INT NOT NULL DEFAULT 0,
    Name NVARCHAR(200) NULL,
    CountryCode NVARCHAR(20) NULL,
    PhoneNumber NVARCHAR(50) NULL,
    Email NVARCHAR(256) NULL,
    Notes NVARCHAR(MAX) NULL,
    IsPrimary BIT NOT NULL DEFAULT 0
);
GO

CREATE TABLE Zalrevia_PortalDetails (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ClientID INT NOT NULL DEFAULT 0,
    EntityID INT NOT NULL DEFAULT 0,
    PortalName NVARCHAR(200) NULL,
    UserName NVARCHAR(200) NULL,
    Password NVARCHAR(200) NULL,
    PortalLink NVARCHAR(500) NULL,
    IsActive BIT NOT NULL DEFAULT 1
);
GO

CREATE TABLE Zalrevia_BankDetails (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ClientID INT NOT NULL DEFAULT 0,
    EntityID INT NOT NULL DEFAULT 0,
    BankName NVARCHAR(200) NULL,
    AccountHolderName NVARCHAR(200) NULL,
    AccountNumber NVARCHAR(100) NULL,
    CreditDebitCardNumber NVARCHAR(100) NULL,
    SWIFTCode NVARCHAR(50) NULL,
    OtherTransferCode NVARCHAR(100) NULL,
    WireRoutingNumber NVARCHAR(50) NULL,
    CVV NVARCHAR(10) NULL,
    Other NVARCHAR(500) NULL,
    ExpirationDate NVARCHAR(20) NULL,
    Country NVARCHAR(100) NULL,
    BankUserName NVARCHAR(200) NULL,
    BankPassword NVARCHAR(200) NULL,
    AccountType NVARCHAR(100) NULL,
    ACHRoutingNumber NVARCHAR(50) NULL,
    IsActive BIT NOT NULL DEFAULT 1
);
GO

-- State tax forms chosen for a client or entity (dates kept as text, as the pages send them).
CREATE TABLE Zalrevia_StateTaxDetail (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    ClientID INT NOT NULL DEFAULT 0,
    EntityID INT NOT NULL DEFAULT 0,
    State NVARCHAR(100) NULL,
    FormType NVARCHAR(100) NULL,
    FormName NVARCHAR(200) NULL,
    DueDate NVARCHAR(20) NULL,
    ExtendedMonth NVARCHAR(10) NULL,
    ExtensionDueDate NVARCHAR(20) NULL
);
GO

-- Master list of state tax forms. DueDate / ExtendedDueDate are the dates for a calendar-year filer
-- (yyyy-MM-dd text); GetStateWiseTaxForm moves them by the filer's tax-year-end month.
CREATE TABLE Zalrevia_StateTaxForm (
    StateFormID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    StateName NVARCHAR(100) NULL,
    EntityType NVARCHAR(100) NULL,
    FormType NVARCHAR(100) NULL,
    FormName NVARCHAR(200) NULL,
    Description NVARCHAR(MAX) NULL,
    DueDate NVARCHAR(20) NULL,
    ExtendedDueDate NVARCHAR(20) NULL,
    NewDueDate NVARCHAR(20) NULL,
    ExtendedMonth INT NULL
);
GO

CREATE TABLE Zalrevia_IRSSite (
    ID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    Name NVARCHAR(200) NOT NULL,
    SiteURL NVARCHAR(500) NULL,
    State NVARCHAR(100) NULL
);
GO

-- Staging table of the Excel import (Client.aspx); RowID keeps the sheet order.
CREATE TABLE ClientInformation (
    RowID INT IDENTITY(1,1) NOT NULL PRIMARY KEY,
    SrNo NVARCHAR(MAX) NULL,
    RecordType NVARCHAR(MAX) NULL,
    Client NVARCHAR(MAX) NULL,
    ClientTAG NVARCHAR(MAX) NULL,
    ParentName NVARCHAR(MAX) NULL,
    BusinessName NVARCHAR(MAX) NULL,
    IndividualName NVARCHAR(MAX) NULL,
    PrimaryContactName NVARCHAR(MAX) NULL,
    PrimaryContactPhone NVARCHAR(MAX) NULL,
    PrimaryContactEmail NVARCHAR(MAX) NULL,
    SecondaryContactName NVARCHAR(MAX) NULL,
    SecondaryContactPhone NVARCHAR(MAX) NULL,
    SecondaryContactEmail NVARCHAR(MAX) NULL,
    CompanyNickName NVARCHAR(MAX) NULL,
    Industry NVARCHAR(MAX) NULL,
    CountryOfCitizenship NVARCHAR(MAX) NULL,
    StateOfHeadquarter NVARCHAR(MAX) NULL,
    LifecycleStage NVARCHAR(MAX) NULL,
    SignedDate NVARCHAR(MAX) NULL,
    TypeOfTaxNumber NVARCHAR(MAX) NULL,
    TaxNumber NVARCHAR(MAX) NULL,
    TypeOfEntity NVARCHAR(MAX) NULL,
    TaxYearEnd NVARCHAR(MAX) NULL,
    BusinessPhoneNumber NVARCHAR(MAX) NULL,
    Phone NVARCHAR(MAX) NULL,
    DateOfBirth NVARCHAR(MAX) NULL,
    Email NVARCHAR(MAX) NULL,
    Notes NVARCHAR(MAX) NULL,
    MailingCountry NVARCHAR(MAX) NULL,
    MailingAddress1 NVARCHAR(MAX) NULL,
    MailingAddress2 NVARCHAR(MAX) NULL,
    MailingCity NVARCHAR(MAX) NULL,
    MailingState NVARCHAR(MAX) NULL,
    MailingProvince NVARCHAR(MAX) NULL,
    MailingZipCode NVARCHAR(MAX) NULL,
    MailingPostalCode NVARCHAR(MAX) NULL,
    PermanentAddressIsTheSame NVARCHAR(MAX) NULL,
    PermanentCountry NVARCHAR(MAX) NULL,
    PermanentAddress1 NVARCHAR(MAX) NULL,
    PermanentAddress2 NVARCHAR(MAX) NULL,
    PermanentCity NVARCHAR(MAX) NULL,
    PermanentState NVARCHAR(MAX) NULL,
    PermanentProvince NVARCHAR(MAX) NULL,
    PermanentZipCode NVARCHAR(MAX) NULL,
    PermanentPostalCode NVARCHAR(MAX) NULL,
    Location NVARCHAR(MAX) NULL,
    Lead NVARCHAR(MAX) NULL,
    Deadline NVARCHAR(MAX) NULL,
    CoLead NVARCHAR(MAX) NULL,
    CoLeadDeadline NVARCHAR(MAX) NULL,
    Tier1 NVARCHAR(MAX) NULL,
    Tier2 NVARCHAR(MAX) NULL,
    Tier3 NVARCHAR(MAX) NULL,
    FederalTax NVARCHAR(MAX) NULL,
    TaxCompliance NVARCHAR(MAX) NULL,
    AdvisoryServices NVARCHAR(MAX) NULL,
    Bookkeeping NVARCHAR(MAX) NULL,
    AdministrativeTasksNonChg NVARCHAR(MAX) NULL,
    ClientNameTimesheet NVARCHAR(MAX) NULL
);
GO

-- Table-valued parameter of InsertClientInformationBulk: the 59 columns in the order Client.aspx.cs fills them.
CREATE TYPE dbo.ClientInformationType AS TABLE (
    SrNo NVARCHAR(MAX) NULL,
    RecordType NVARCHAR(MAX) NULL,
    Client NVARCHAR(MAX) NULL,
    ClientTAG NVARCHAR(MAX) NULL,
    ParentName NVARCHAR(MAX) NULL,
    BusinessName NVARCHAR(MAX) NULL,
    IndividualName NVARCHAR(MAX) NULL,
    PrimaryContactName NVARCHAR(MAX) NULL,
    PrimaryContactPhone NVARCHAR(MAX) NULL,
    PrimaryContactEmail NVARCHAR(MAX) NULL,
    SecondaryContactName NVARCHAR(MAX) NULL,
    SecondaryContactPhone NVARCHAR(MAX) NULL,
    SecondaryContactEmail NVARCHAR(MAX) NULL,
    CompanyNickName NVARCHAR(MAX) NULL,
    Industry NVARCHAR(MAX) NULL,
    CountryOfCitizenship NVARCHAR(MAX) NULL,
    StateOfHeadquarter NVARCHAR(MAX) NULL,
    LifecycleStage NVARCHAR(MAX) NULL,
    SignedDate NVARCHAR(MAX) NULL,
    TypeOfTaxNumber NVARCHAR(MAX) NULL,
    TaxNumber NVARCHAR(MAX) NULL,
    TypeOfEntity NVARCHAR(MAX) NULL,
    TaxYearEnd NVARCHAR(MAX) NULL,
    BusinessPhoneNumber NVARCHAR(MAX) NULL,
    Phone NVARCHAR(MAX) NULL,
    DateOfBirth NVARCHAR(MAX) NULL,
    Email NVARCHAR(MAX) NULL,
    Notes NVARCHAR(MAX) NULL,
    MailingCountry NVARCHAR(MAX) NULL,
    MailingAddress1 NVARCHAR(MAX) NULL,
    MailingAddress2 NVARCHAR(MAX) NULL,
    MailingCity NVARCHAR(MAX) NULL,
    MailingState NVARCHAR(MAX) NULL,
    MailingProvince NVARCHAR(MAX) NULL,
    MailingZipCode NVARCHAR(MAX) NULL,
    MailingPostalCode NVARCHAR(MAX) NULL,
    PermanentAddressIsTheSame NVARCHAR(MAX) NULL,
    PermanentCountry NVARCHAR(MAX) NULL,
    PermanentAddress1 NVARCHAR(MAX) NULL,
    PermanentAddress2 NVARCHAR(MAX) NULL,
    PermanentCity NVARCHAR(MAX) NULL,
    PermanentState NVARCHAR(MAX) NULL,
    PermanentProvince NVARCHAR(MAX) NULL,
    PermanentZipCode NVARCHAR(MAX) NULL,
    PermanentPostalCode NVARCHAR(MAX) NULL,
    Location NVARCHAR(MAX) NULL,
    Lead NVARCHAR(MAX) NULL,
    Deadline NVARCHAR(MAX) NULL,
    CoLead NVARCHAR(MAX) NULL,
    CoLeadDeadline NVARCHAR(MAX) NULL,
    Tier1 NVARCHAR(MAX) NULL,
    Tier2 NVARCHAR(MAX) NULL,
    Tier3 NVARCHAR(MAX) NULL,
    FederalTax NVARCHAR(MAX) NULL,
    TaxCompliance NVARCHAR(MAX) NULL,
    AdvisoryServices NVARCHAR(MAX) NULL,
    Bookkeeping NVARCHAR(MAX) NULL,
    AdministrativeTasksNonChg NVARCHAR(MAX) NULL,
    ClientNameTimesheet NVARCHAR(MAX) NULL
);
GO

-- The given date, or the next day after it that is neither a weekend day nor a holiday.
CREATE FUNCTION dbo.GetNextWorkingDay (@InputDate DATETIME)
RETURNS DATE
AS
BEGIN
    DECLARE @d DATE = CAST(@InputDate AS DATE);
    WHILE DATEPART(WEEKDAY, @d) IN (1, 7)
        OR EXISTS (SELECT 1 FROM ZALREVIA_Holidays WHERE CAST([Date] AS DATE) = @d)
        SET @d = DATEADD(DAY, 1, @d);
    RETURN @d;
END
GO

-- ---------------------------------------------------------------- client lists

CREATE PROCEDURE GetClients
AS
BEGIN
    SET NOCOUNT ON;
    SELECT c.ClientID,
        CASE WHEN c.Type = N'Entity' THEN ISNULL(c.BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(c.FirstName, N'') + N' ' + ISNULL(c.LastName, N''))) END AS Client,
        c.Type, c.Number, c.TaxYearEnd, c.LifecycleStage, c.DifficultyType, c.Tag,
        (SELECT TOP 1 cc.Name FROM Zalrevia_ClientContact cc WHERE cc.ClientID = c.ClientID AND cc.EntityID = 0 ORDER BY cc.IsPrimary DESC, cc.ID) AS ContactPerson,
        ISNULL(c.Phone, c.BusinessPhoneNumber) AS Phone, c.Email,
        (SELECT COUNT(*) FROM Zalrevia_Entity e WHERE e.ClientID = c.ClientID AND e.IsDeleted = 0) AS EntityCount
    FROM Zalrevia_Client c
    WHERE c.IsDeleted = 0
    ORDER BY c.ClientID DESC;
END
GO

CREATE PROCEDURE ExportClient
AS
BEGIN
    SET NOCOUNT ON;
    SELECT N'Client' AS RecordLevel, c.ClientID, NULL AS EntityID, NULL AS ParentEntityID,
        CASE WHEN c.Type = N'Entity' THEN ISNULL(c.BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(c.FirstName, N'') + N' ' + ISNULL(c.LastName, N''))) END AS Name, c.Type, c.TypeofTaxNumber, c.Number, c.TypeOfEntity, c.Industry, c.CCountry AS Country, c.State,
        c.LifecycleStage, c.TaxYearEnd, c.CountryCode, c.Phone, c.BusinessPhoneNumber, c.Email, c.Tag, c.DifficultyType,
        c.MailingAddress1, c.MailingAddress2, c.MailingCity, c.MailingState, c.MailingZip, c.MailingCountry, c.Notes
    FROM Zalrevia_Client c
    WHERE c.IsDeleted = 0
    UNION ALL
    SELECT N'Entity', e.ClientID, e.EntityID, e.ParentEntityID,
        CASE WHEN e.Type = N'Entity' THEN ISNULL(e.BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(e.FirstName, N'') + N' ' + ISNULL(e.LastName, N''))) END, e.Type, e.TypeofTaxNumber, e.Number, e.TypeOfEntity, e.Industry, e.CCountry, e.State,
        e.LifecycleStage, e.TaxYearEnd, e.CountryCode, e.Phone, e.BusinessPhoneNumber, e.Email, e.Tag, e.DifficultyType,
        e.MailingAddress1, e.MailingAddress2, e.MailingCity, e.MailingState, e.MailingZip, e.MailingCountry, e.Notes
    FROM Zalrevia_Entity e
    WHERE e.IsDeleted = 0
    ORDER BY ClientID, RecordLevel, EntityID;
END
GO

CREATE PROCEDURE GetAllClients
    @UserId BIGINT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT c.ClientID, CASE WHEN c.Type = N'Entity' THEN ISNULL(c.BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(c.FirstName, N'') + N' ' + ISNULL(c.LastName, N''))) END AS Client
    FROM Zalrevia_Client c
    WHERE c.IsDeleted = 0;
END
GO

CREATE PROCEDURE SoftDeleteClientAndChildren
    @ClientID INT = NULL,
    @DeleteBy NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE Zalrevia_Client SET IsDeleted = 1, DeletedBy = @DeleteBy, DeletedOn = GETDATE() WHERE ClientID = @ClientID;
    UPDATE Zalrevia_Entity SET IsDeleted = 1, DeletedBy = @DeleteBy, DeletedOn = GETDATE() WHERE ClientID = @ClientID AND IsDeleted = 0;
END
GO

-- ---------------------------------------------------------------- checks used by the pages and the import

CREATE PROCEDURE CheckTaxNumberExists
    @Number NVARCHAR(50) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Exists BIT = 0;
    IF LTRIM(RTRIM(ISNULL(@Number, N''))) <> N''
       AND (EXISTS (SELECT 1 FROM Zalrevia_Client WHERE Number = LTRIM(RTRIM(@Number)) AND IsDeleted = 0)
            OR EXISTS (SELECT 1 FROM Zalrevia_Entity WHERE Number = LTRIM(RTRIM(@Number)) AND IsDeleted = 0))
        SET @Exists = 1;
    SELECT @Exists AS [Exists];
END
GO

-- The client a parent name belongs to: a client of that name, or the client of an entity of that name.
CREATE PROCEDURE CheckParentClientExists
    @ParentName NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ClientID INT = 0;
    DECLARE @Name NVARCHAR(200) = LTRIM(RTRIM(ISNULL(@ParentName, N'')));
    SELECT TOP 1 @ClientID = ClientID FROM Zalrevia_Client
        WHERE IsDeleted = 0 AND CASE WHEN Type = N'Entity' THEN ISNULL(BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(FirstName, N'') + N' ' + ISNULL(LastName, N''))) END = @Name ORDER BY ClientID;
    IF @ClientID = 0
        SELECT TOP 1 @ClientID = ClientID FROM Zalrevia_Entity
            WHERE IsDeleted = 0 AND CASE WHEN Type = N'Entity' THEN ISNULL(BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(FirstName, N'') + N' ' + ISNULL(LastName, N''))) END = @Name ORDER BY EntityID;
    DECLARE @Exists BIT = 0;
    IF @ClientID <> 0 SET @Exists = 1;
    SELECT @Exists AS [Exists], @ClientID AS ClientID,
        ISNULL((SELECT CASE WHEN Type = N'Entity' THEN ISNULL(BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(FirstName, N'') + N' ' + ISNULL(LastName, N''))) END FROM Zalrevia_Client WHERE ClientID = @ClientID), N'') AS ParentDisplayName;
END
GO

-- ClientID 0 = no such parent; ParentEntityID 0 = the parent is the client itself.
CREATE PROCEDURE GetParentClientInfo
    @ParentName NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @ClientID INT = 0;
    DECLARE @ParentEntityID INT = 0;
    DECLARE @Name NVARCHAR(200) = LTRIM(RTRIM(ISNULL(@ParentName, N'')));
    SELECT TOP 1 @ClientID = ClientID FROM Zalrevia_Client
        WHERE IsDeleted = 0 AND CASE WHEN Type = N'Entity' THEN ISNULL(BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(FirstName, N'') + N' ' + ISNULL(LastName, N''))) END = @Name ORDER BY ClientID;
    IF @ClientID = 0
        SELECT TOP 1 @ClientID = ClientID, @ParentEntityID = EntityID FROM Zalrevia_Entity
            WHERE IsDeleted = 0 AND CASE WHEN Type = N'Entity' THEN ISNULL(BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(FirstName, N'') + N' ' + ISNULL(LastName, N''))) END = @Name ORDER BY EntityID;
    SELECT @ClientID AS ClientID, @ParentEntityID AS ParentEntityID;
END
GO

CREATE PROCEDURE GetUserIdByName
    @UserName NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 user_id FROM ZALREVIA_User WHERE user_name = LTRIM(RTRIM(@UserName)) ORDER BY user_id;
END
GO

CREATE PROCEDURE GetLocationIdByName
    @LocationName NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT TOP 1 Id AS LocationID FROM ZALREVIA_Location WHERE Name = LTRIM(RTRIM(@LocationName)) ORDER BY Id;
END
GO

-- ---------------------------------------------------------------- clients

CREATE PROCEDURE InsertOrUpdateClient
    @ClientID INT = NULL,
    @Type NVARCHAR(20) = NULL,
    @FirstName NVARCHAR(100) = NULL,
    @LastName NVARCHAR(100) = NULL,
    @BusinessName NVARCHAR(200) = NULL,
    @CompanyNickName NVARCHAR(200) = NULL,
    @Industry NVARCHAR(100) = NULL,
    @CCountry NVARCHAR(100) = NULL,
    @State NVARCHAR(100) = NULL,
    @LifecycleStage NVARCHAR(100) = NULL,
    @EntityOrigin NVARCHAR(100) = NULL,
    @EngagementLetterStatus NVARCHAR(100) = NULL,
    @TypeofTaxNumber NVARCHAR(5) = NULL,
    @Number NVARCHAR(50) = NULL,
    @TypeOfEntity NVARCHAR(100) = NULL,
    @K1Deadline DATETIME = NULL,
    @EstimatedK1Deadline DATETIME = NULL,
    @SignedDate DATETIME = NULL,
    @DOB DATETIME = NULL,
    @CountryCode NVARCHAR(20) = NULL,
    @Phone NVARCHAR(50) = NULL,
    @BusinessPhoneNumber NVARCHAR(50) = NULL,
    @Email NVARCHAR(256) = NULL,
    @Notes NVARCHAR(MAX) = NULL,
    @AccountNumber NVARCHAR(100) = NULL,
    @Locator NVARCHAR(100) = NULL,
    @TaxYearEnd NVARCHAR(10) = NULL,
    @MailingCountry NVARCHAR(100) = NULL,
    @MailingAddress1 NVARCHAR(200) = NULL,
    @MailingAddress2 NVARCHAR(200) = NULL,
    @MailingCity NVARCHAR(100) = NULL,
    @MailingState NVARCHAR(100) = NULL,
    @MailingProvince NVARCHAR(100) = NULL,
    @MailingZip NVARCHAR(20) = NULL,
    @MailingPostalcode NVARCHAR(20) = NULL,
    @PermanentCountry NVARCHAR(100) = NULL,
    @PermanentAddress1 NVARCHAR(200) = NULL,
    @PermanentAddress2 NVARCHAR(200) = NULL,
    @PermanentCity NVARCHAR(100) = NULL,
    @PermanentState NVARCHAR(100) = NULL,
    @PermanentProvince NVARCHAR(100) = NULL,
    @PermanentZip NVARCHAR(20) = NULL,
    @PermanentPostalcode NVARCHAR(20) = NULL,
    @DifficultyType NVARCHAR(50) = NULL,
    @Tag NVARCHAR(200) = NULL,
    @ClientNameTimesheet NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF @ClientID IS NULL OR NOT EXISTS (SELECT 1 FROM Zalrevia_Client WHERE ClientID = @ClientID)
    BEGIN
        INSERT INTO Zalrevia_Client (Type, FirstName, LastName, BusinessName, CompanyNickName, Industry, CCountry, State, LifecycleStage, EntityOrigin, EngagementLetterStatus, TypeofTaxNumber, Number, TypeOfEntity, K1Deadline, EstimatedK1Deadline, SignedDate, DOB, CountryCode, Phone, BusinessPhoneNumber, Email, Notes, AccountNumber, Locator, TaxYearEnd, MailingCountry, MailingAddress1, MailingAddress2, MailingCity, MailingState, MailingProvince, MailingZip, MailingPostalcode, PermanentCountry, PermanentAddress1, PermanentAddress2, PermanentCity, PermanentState, PermanentProvince, PermanentZip, PermanentPostalcode, DifficultyType, Tag, ClientNameTimesheet)
        VALUES (@Type, @FirstName, @LastName, @BusinessName, @CompanyNickName, @Industry, @CCountry, @State, @LifecycleStage, @EntityOrigin, @EngagementLetterStatus, @TypeofTaxNumber, @Number, @TypeOfEntity, @K1Deadline, @EstimatedK1Deadline, @SignedDate, @DOB, @CountryCode, @Phone, @BusinessPhoneNumber, @Email, @Notes, @AccountNumber, @Locator, @TaxYearEnd, @MailingCountry, @MailingAddress1, @MailingAddress2, @MailingCity, @MailingState, @MailingProvince, @MailingZip, @MailingPostalcode, @PermanentCountry, @PermanentAddress1, @PermanentAddress2, @PermanentCity, @PermanentState, @PermanentProvince, @PermanentZip, @PermanentPostalcode, @DifficultyType, @Tag, @ClientNameTimesheet);
        SET @ClientID = SCOPE_IDENTITY();
    END
    ELSE
    BEGIN
        UPDATE Zalrevia_Client SET
            Type = @Type,
            FirstName = @FirstName,
            LastName = @LastName,
            BusinessName = @BusinessName,
            CompanyNickName = @CompanyNickName,
            Industry = @Industry,
            CCountry = @CCountry,
            State = @State,
            LifecycleStage = @LifecycleStage,
            EntityOrigin = @EntityOrigin,
            EngagementLetterStatus = @EngagementLetterStatus,
            TypeofTaxNumber = @TypeofTaxNumber,
            Number = @Number,
            TypeOfEntity = @TypeOfEntity,
            K1Deadline = @K1Deadline,
            EstimatedK1Deadline = @EstimatedK1Deadline,
            SignedDate = @SignedDate,
            DOB = @DOB,
            CountryCode = @CountryCode,
            Phone = @Phone,
            BusinessPhoneNumber = @BusinessPhoneNumber,
            Email = @Email,
            Notes = @Notes,
            AccountNumber = @AccountNumber,
            Locator = @Locator,
            TaxYearEnd = @TaxYearEnd,
            MailingCountry = @MailingCountry,
            MailingAddress1 = @MailingAddress1,
            MailingAddress2 = @MailingAddress2,
            MailingCity = @MailingCity,
            MailingState = @MailingState,
            MailingProvince = @MailingProvince,
            MailingZip = @MailingZip,
            MailingPostalcode = @MailingPostalcode,
            PermanentCountry = @PermanentCountry,
            PermanentAddress1 = @PermanentAddress1,
            PermanentAddress2 = @PermanentAddress2,
            PermanentCity = @PermanentCity,
            PermanentState = @PermanentState,
            PermanentProvince = @PermanentProvince,
            PermanentZip = @PermanentZip,
            PermanentPostalcode = @PermanentPostalcode,
            DifficultyType = @DifficultyType,
            Tag = @Tag,
            ClientNameTimesheet = @ClientNameTimesheet
        WHERE ClientID = @ClientID;
    END
    SELECT @ClientID AS ClientID, CAST(1 AS BIT) AS RetParam;
END
GO

CREATE PROCEDURE GetClientsByID
    @ClientID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT * FROM Zalrevia_Client WHERE ClientID = @ClientID;
    SELECT ID, Name, PhoneNumber, CountryCode, Email, Notes, IsPrimary
        FROM Zalrevia_ClientContact WHERE ClientID = @ClientID AND EntityID = 0 ORDER BY ID;
    SELECT ID, BankName, AccountHolderName, AccountNumber, CreditDebitCardNumber, SWIFTCode, OtherTransferCode,
        WireRoutingNumber, CVV, Other, ExpirationDate, Country, BankUserName, BankPassword, AccountType, ACHRoutingNumber, IsActive
        FROM Zalrevia_BankDetails WHERE ClientID = @ClientID AND EntityID = 0 ORDER BY ID;
    SELECT ID, PortalName, UserName, Password, PortalLink, IsActive
        FROM Zalrevia_PortalDetails WHERE ClientID = @ClientID AND EntityID = 0 ORDER BY ID;
END
GO

CREATE PROCEDURE InsertClientContact
    @ClientID INT = NULL,
    @EntityID INT = 0,
    @CountryCode NVARCHAR(20) = NULL,
    @Name NVARCHAR(200) = NULL,
    @PhoneNumber NVARCHAR(50) = NULL,
    @Email NVARCHAR(256) = NULL,
    @Notes NVARCHAR(MAX) = NULL,
    @IsPrimary BIT = 0
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO Zalrevia_ClientContact (ClientID, EntityID, Name, CountryCode, PhoneNumber, Email, Notes, IsPrimary)
    VALUES (ISNULL(@ClientID, 0), ISNULL(@EntityID, 0), @Name, @CountryCode, @PhoneNumber, @Email, @Notes, ISNULL(@IsPrimary, 0));
END
GO

CREATE PROCEDURE DeleteClientContact
    @ClientID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM Zalrevia_ClientContact WHERE ClientID = @ClientID AND EntityID = 0;
END
GO

-- @ID 0 = a new portal; a new one equal to a stored one (same name and user) updates that one instead.
CREATE PROCEDURE UpsertClientPortalDetails
    @ID INT = 0,
    @ClientID INT = 0,
    @EntityID INT = 0,
    @PortalName NVARCHAR(200) = NULL,
    @UserName NVARCHAR(200) = NULL,
    @Password NVARCHAR(200) = NULL,
    @PortalLink NVARCHAR(500) = NULL,
    @IsActive BIT = 1
AS
BEGIN
    SET NOCOUNT ON;
    IF ISNULL(@ID, 0) = 0
        SELECT TOP 1 @ID = ID FROM Zalrevia_PortalDetails
            WHERE ClientID = ISNULL(@ClientID, 0) AND EntityID = ISNULL(@EntityID, 0)
              AND ISNULL(PortalName, N'') = ISNULL(@PortalName, N'') AND ISNULL(UserName, N'') = ISNULL(@UserName, N'');
    IF ISNULL(@ID, 0) = 0
        INSERT INTO Zalrevia_PortalDetails (ClientID, EntityID, PortalName, UserName, Password, PortalLink, IsActive)
        VALUES (ISNULL(@ClientID, 0), ISNULL(@EntityID, 0), @PortalName, @UserName, @Password, @PortalLink, ISNULL(@IsActive, 1));
    ELSE
        UPDATE Zalrevia_PortalDetails SET PortalName = @PortalName, UserName = @UserName, Password = @Password,
            PortalLink = @PortalLink, IsActive = ISNULL(@IsActive, 1)
        WHERE ID = @ID;
END
GO

CREATE PROCEDURE UpsertEntityPortalDetails
    @ID INT = 0,
    @ClientID INT = 0,
    @EntityID INT = 0,
    @PortalName NVARCHAR(200) = NULL,
    @UserName NVARCHAR(200) = NULL,
    @Password NVARCHAR(200) = NULL,
    @PortalLink NVARCHAR(500) = NULL,
    @IsActive BIT = 1
AS
BEGIN
    SET NOCOUNT ON;
    EXEC UpsertClientPortalDetails @ID = @ID, @ClientID = 0, @EntityID = @EntityID, @PortalName = @PortalName,
        @UserName = @UserName, @Password = @Password, @PortalLink = @PortalLink, @IsActive = @IsActive;
END
GO

-- ---------------------------------------------------------------- client detail page

CREATE PROCEDURE Zalrevia_GetClientEntityNodes
    @ParentNodeKey NVARCHAR(50) = NULL,
    @IncludeDeleted INT = 0,
    @ShowAssignedOnly BIT = 0,
    @UserId INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Kind NVARCHAR(1) = LEFT(ISNULL(@ParentNodeKey, N''), 1);
    DECLARE @Key INT = 0;
    IF LEN(ISNULL(@ParentNodeKey, N'')) > 2 SET @Key = CAST(SUBSTRING(@ParentNodeKey, 3, 20) AS INT);

    IF @ParentNodeKey IS NULL OR @ParentNodeKey = N''
        SELECT N'C:' + CAST(c.ClientID AS NVARCHAR(20)) AS id,
            CASE WHEN c.Type = N'Entity' THEN ISNULL(c.BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(c.FirstName, N'') + N' ' + ISNULL(c.LastName, N''))) END AS text,
            N'Client' AS NodeType,
            CASE WHEN EXISTS (SELECT 1 FROM Zalrevia_Entity e WHERE e.ClientID = c.ClientID AND e.ParentEntityID IS NULL
                AND (e.IsDeleted = 0 OR @IncludeDeleted = 1)) THEN 1 ELSE 0 END AS HasChildren,
            CAST(c.ClientID AS NVARCHAR(20)) AS SNumber,
            CASE WHEN c.Type = N'Entity' THEN ISNULL(c.BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(c.FirstName, N'') + N' ' + ISNULL(c.LastName, N''))) END AS Client,
            c.Type, c.Number AS SSN_ITIN_EIN, c.TaxYearEnd, c.LifecycleStage AS Status,
            (SELECT TOP 1 cc.Name FROM Zalrevia_ClientContact cc WHERE cc.ClientID = c.ClientID AND cc.EntityID = 0 ORDER BY cc.IsPrimary DESC, cc.ID) AS ContactPerson,
            ISNULL(c.Phone, c.BusinessPhoneNumber) AS Phone, c.Email, c.DifficultyType
        FROM Zalrevia_Client c
        WHERE (c.IsDeleted = 0 OR @IncludeDeleted = 1)
          AND (ISNULL(@ShowAssignedOnly, 0) = 0 OR EXISTS (SELECT 1 FROM Zalrevia_ProjectMaster p
                WHERE p.ClientID = c.ClientID AND (p.ProjectLeadID = @UserId OR p.ProjectCoLeadID = @UserId)))
        ORDER BY 2;
    ELSE
        SELECT N'E:' + CAST(e.EntityID AS NVARCHAR(20)) AS id,
            CASE WHEN e.Type = N'Entity' THEN ISNULL(e.BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(e.FirstName, N'') + N' ' + ISNULL(e.LastName, N''))) END AS text,
            N'Entity' AS NodeType,
            CASE WHEN EXISTS (SELECT 1 FROM Zalrevia_Entity x WHERE x.ParentEntityID = e.EntityID
                AND (x.IsDeleted = 0 OR @IncludeDeleted = 1)) THEN 1 ELSE 0 END AS HasChildren,
            CAST(e.EntityID AS NVARCHAR(20)) AS SNumber,
            CASE WHEN e.Type = N'Entity' THEN ISNULL(e.BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(e.FirstName, N'') + N' ' + ISNULL(e.LastName, N''))) END AS Client,
            e.Type, e.Number AS SSN_ITIN_EIN, e.TaxYearEnd, e.LifecycleStage AS Status,
            (SELECT TOP 1 cc.Name FROM Zalrevia_ClientContact cc WHERE cc.EntityID = e.EntityID ORDER BY cc.IsPrimary DESC, cc.ID) AS ContactPerson,
            ISNULL(e.Phone, e.BusinessPhoneNumber) AS Phone, e.Email, e.DifficultyType
        FROM Zalrevia_Entity e
        WHERE (e.IsDeleted = 0 OR @IncludeDeleted = 1)
          AND ((@Kind = N'C' AND e.ClientID = @Key AND e.ParentEntityID IS NULL)
            OR (@Kind = N'E' AND e.ParentEntityID = @Key))
        ORDER BY 2;
END
GO

-- @Id is a client id or an entity id (the ranges do not overlap).
CREATE PROCEDURE GetContactsById
    @Id INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT IsPrimary, Name, CountryCode, PhoneNumber, Email, Notes
    FROM Zalrevia_ClientContact
    WHERE (EntityID = @Id) OR (ClientID = @Id AND EntityID = 0)
    ORDER BY IsPrimary DESC, ID;
END
GO

CREATE PROCEDURE GetProjectDetailsForClientOrEntity
    @Id INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT p.Project_id, p.ProjectName, p.ProjectLead, p.LeadDeadline, p.ProjectCoLead, p.Location
    FROM Zalrevia_ProjectMaster p
    WHERE p.EntityID = @Id OR (p.ClientID = @Id AND p.EntityID IN (0, 1))
    ORDER BY p.Project_id;
    SELECT s.ProjectID, s.TaskCategory
    FROM Zalrevia_ProjectService s
    JOIN Zalrevia_ProjectMaster p ON p.Project_id = s.ProjectID
    WHERE p.EntityID = @Id OR (p.ClientID = @Id AND p.EntityID IN (0, 1))
    ORDER BY s.Id;
    SELECT t.ProjectID, t.TierLevel, u.user_name AS TierUserName
    FROM Zalrevia_ProjectTier t
    JOIN Zalrevia_ProjectMaster p ON p.Project_id = t.ProjectID
    LEFT JOIN ZALREVIA_User u ON u.user_id = t.UserId
    WHERE p.EntityID = @Id OR (p.ClientID = @Id AND p.EntityID IN (0, 1))
    ORDER BY t.TierLevel;
END
GO

CREATE PROCEDURE GetClientOrEntityById
    @Id INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT BusinessName, FirstName, LastName, LifecycleStage AS Status, Type, DifficultyType, TaxYearEnd,
        MailingAddress1, MailingAddress2, MailingCity, MailingState, MailingZip
    FROM Zalrevia_Entity WHERE EntityID = @Id
    UNION ALL
    SELECT BusinessName, FirstName, LastName, LifecycleStage, Type, DifficultyType, TaxYearEnd,
        MailingAddress1, MailingAddress2, MailingCity, MailingState, MailingZip
    FROM Zalrevia_Client WHERE ClientID = @Id;
END
GO

-- ---------------------------------------------------------------- entities

CREATE PROCEDURE InsertOrUpdateEntity
    @EntityID INT = NULL,
    @ParentEntityID INT = NULL,
    @ClientID INT = NULL,
    @Type NVARCHAR(20) = NULL,
    @FirstName NVARCHAR(100) = NULL,
    @LastName NVARCHAR(100) = NULL,
    @BusinessName NVARCHAR(200) = NULL,
    @CompanyNickName NVARCHAR(200) = NULL,
    @Industry NVARCHAR(100) = NULL,
    @CCountry NVARCHAR(100) = NULL,
    @State NVARCHAR(100) = NULL,
    @LifecycleStage NVARCHAR(100) = NULL,
    @EntityOrigin NVARCHAR(100) = NULL,
    @EngagementLetterStatus NVARCHAR(100) = NULL,
    @TypeofTaxNumber NVARCHAR(5) = NULL,
    @Number NVARCHAR(50) = NULL,
    @TypeOfEntity NVARCHAR(100) = NULL,
    @K1Deadline DATETIME = NULL,
    @EstimatedK1Deadline DATETIME = NULL,
    @SignedDate DATETIME = NULL,
    @DOB DATETIME = NULL,
    @CountryCode NVARCHAR(20) = NULL,
    @Phone NVARCHAR(50) = NULL,
    @BusinessPhoneNumber NVARCHAR(50) = NULL,
    @Email NVARCHAR(256) = NULL,
    @Notes NVARCHAR(MAX) = NULL,
    @AccountNumber NVARCHAR(100) = NULL,
    @Locator NVARCHAR(100) = NULL,
    @TaxYearEnd NVARCHAR(10) = NULL,
    @MailingCountry NVARCHAR(100) = NULL,
    @MailingAddress1 NVARCHAR(200) = NULL,
    @MailingAddress2 NVARCHAR(200) = NULL,
    @MailingCity NVARCHAR(100) = NULL,
    @MailingState NVARCHAR(100) = NULL,
    @MailingProvince NVARCHAR(100) = NULL,
    @MailingZip NVARCHAR(20) = NULL,
    @MailingPostalcode NVARCHAR(20) = NULL,
    @PermanentCountry NVARCHAR(100) = NULL,
    @PermanentAddress1 NVARCHAR(200) = NULL,
    @PermanentAddress2 NVARCHAR(200) = NULL,
    @PermanentCity NVARCHAR(100) = NULL,
    @PermanentState NVARCHAR(100) = NULL,
    @PermanentProvince NVARCHAR(100) = NULL,
    @PermanentZip NVARCHAR(20) = NULL,
    @PermanentPostalcode NVARCHAR(20) = NULL,
    @DifficultyType NVARCHAR(50) = NULL,
    @Tag NVARCHAR(200) = NULL,
    @ClientNameTimesheet NVARCHAR(200) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF @ParentEntityID = 0 SET @ParentEntityID = NULL;
    IF @EntityID IS NULL OR NOT EXISTS (SELECT 1 FROM Zalrevia_Entity WHERE EntityID = @EntityID)
    BEGIN
        INSERT INTO Zalrevia_Entity (ParentEntityID, ClientID, Type, FirstName, LastName, BusinessName, CompanyNickName, Industry, CCountry, State, LifecycleStage, EntityOrigin, EngagementLetterStatus, TypeofTaxNumber, Number, TypeOfEntity, K1Deadline, EstimatedK1Deadline, SignedDate, DOB, CountryCode, Phone, BusinessPhoneNumber, Email, Notes, AccountNumber, Locator, TaxYearEnd, MailingCountry, MailingAddress1, MailingAddress2, MailingCity, MailingState, MailingProvince, MailingZip, MailingPostalcode, PermanentCountry, PermanentAddress1, PermanentAddress2, PermanentCity, PermanentState, PermanentProvince, PermanentZip, PermanentPostalcode, DifficultyType, Tag, ClientNameTimesheet)
        VALUES (@ParentEntityID, @ClientID, @Type, @FirstName, @LastName, @BusinessName, @CompanyNickName, @Industry, @CCountry, @State, @LifecycleStage, @EntityOrigin, @EngagementLetterStatus, @TypeofTaxNumber, @Number, @TypeOfEntity, @K1Deadline, @EstimatedK1Deadline, @SignedDate, @DOB, @CountryCode, @Phone, @BusinessPhoneNumber, @Email, @Notes, @AccountNumber, @Locator, @TaxYearEnd, @MailingCountry, @MailingAddress1, @MailingAddress2, @MailingCity, @MailingState, @MailingProvince, @MailingZip, @MailingPostalcode, @PermanentCountry, @PermanentAddress1, @PermanentAddress2, @PermanentCity, @PermanentState, @PermanentProvince, @PermanentZip, @PermanentPostalcode, @DifficultyType, @Tag, @ClientNameTimesheet);
        SET @EntityID = SCOPE_IDENTITY();
    END
    ELSE
    BEGIN
        UPDATE Zalrevia_Entity SET
            Type = @Type,
            FirstName = @FirstName,
            LastName = @LastName,
            BusinessName = @BusinessName,
            CompanyNickName = @CompanyNickName,
            Industry = @Industry,
            CCountry = @CCountry,
            State = @State,
            LifecycleStage = @LifecycleStage,
            EntityOrigin = @EntityOrigin,
            EngagementLetterStatus = @EngagementLetterStatus,
            TypeofTaxNumber = @TypeofTaxNumber,
            Number = @Number,
            TypeOfEntity = @TypeOfEntity,
            K1Deadline = @K1Deadline,
            EstimatedK1Deadline = @EstimatedK1Deadline,
            SignedDate = @SignedDate,
            DOB = @DOB,
            CountryCode = @CountryCode,
            Phone = @Phone,
            BusinessPhoneNumber = @BusinessPhoneNumber,
            Email = @Email,
            Notes = @Notes,
            AccountNumber = @AccountNumber,
            Locator = @Locator,
            TaxYearEnd = @TaxYearEnd,
            MailingCountry = @MailingCountry,
            MailingAddress1 = @MailingAddress1,
            MailingAddress2 = @MailingAddress2,
            MailingCity = @MailingCity,
            MailingState = @MailingState,
            MailingProvince = @MailingProvince,
            MailingZip = @MailingZip,
            MailingPostalcode = @MailingPostalcode,
            PermanentCountry = @PermanentCountry,
            PermanentAddress1 = @PermanentAddress1,
            PermanentAddress2 = @PermanentAddress2,
            PermanentCity = @PermanentCity,
            PermanentState = @PermanentState,
            PermanentProvince = @PermanentProvince,
            PermanentZip = @PermanentZip,
            PermanentPostalcode = @PermanentPostalcode,
            DifficultyType = @DifficultyType,
            Tag = @Tag,
            ClientNameTimesheet = @ClientNameTimesheet
        WHERE EntityID = @EntityID;
    END
    SELECT @EntityID AS EntityID, CAST(1 AS BIT) AS RetParam;
END
GO

CREATE PROCEDURE GetEntities
    @ClientID INT = NULL,
    @ParentEntityID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT e.EntityID, e.ClientID, e.ParentEntityID,
        CASE WHEN e.Type = N'Entity' THEN ISNULL(e.BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(e.FirstName, N'') + N' ' + ISNULL(e.LastName, N''))) END AS EntityName,
        e.Type, e.Number, e.TypeOfEntity, e.TaxYearEnd, e.LifecycleStage, e.DifficultyType,
        (SELECT COUNT(*) FROM Zalrevia_Entity x WHERE x.ParentEntityID = e.EntityID AND x.IsDeleted = 0) AS ChildCount
    FROM Zalrevia_Entity e
    WHERE e.IsDeleted = 0 AND e.ClientID = @ClientID
      AND ((@ParentEntityID IS NULL AND e.ParentEntityID IS NULL) OR e.ParentEntityID = @ParentEntityID)
    ORDER BY e.EntityID;
END
GO

CREATE PROCEDURE GetEntityNameByID
    @EntityID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CASE WHEN Type = N'Entity' THEN ISNULL(BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(FirstName, N'') + N' ' + ISNULL(LastName, N''))) END AS EntityName FROM Zalrevia_Entity WHERE EntityID = @EntityID;
END
GO

CREATE PROCEDURE GetClientNameByID
    @ClientID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT CASE WHEN Type = N'Entity' THEN ISNULL(BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(FirstName, N'') + N' ' + ISNULL(LastName, N''))) END AS EntityName FROM Zalrevia_Client WHERE ClientID = @ClientID;
END
GO

CREATE PROCEDURE GetEntityByID
    @EntityID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT * FROM Zalrevia_Entity WHERE EntityID = @EntityID;
    SELECT ID, Name, PhoneNumber, Email, Notes, IsPrimary, CountryCode
        FROM Zalrevia_ClientContact WHERE EntityID = @EntityID ORDER BY ID;
    SELECT ID, BankName, AccountHolderName, AccountNumber, CreditDebitCardNumber, SWIFTCode, OtherTransferCode,
        WireRoutingNumber, CVV, Other, ExpirationDate, Country, ACHRoutingNumber, AccountType, BankUserName, BankPassword, IsActive
        FROM Zalrevia_BankDetails WHERE EntityID = @EntityID ORDER BY ID;
    SELECT ID, PortalName, UserName, Password, PortalLink, IsActive
        FROM Zalrevia_PortalDetails WHERE EntityID = @EntityID ORDER BY ID;
    SELECT State, FormType, FormName, DueDate, ExtendedMonth, ExtensionDueDate
        FROM Zalrevia_StateTaxDetail WHERE EntityID = @EntityID ORDER BY ID;
END
GO

CREATE PROCEDURE GetAddressEntityByID
    @EntityID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT MailingAddress1, MailingAddress2, MailingCity, MailingZip, MailingPostalcode, MailingProvince, MailingCountry, MailingState FROM Zalrevia_Entity WHERE EntityID = @EntityID;
END
GO

CREATE PROCEDURE GetAddressClientByID
    @ClientID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT MailingAddress1, MailingAddress2, MailingCity, MailingZip, MailingPostalcode, MailingProvince, MailingCountry, MailingState FROM Zalrevia_Client WHERE ClientID = @ClientID;
END
GO

CREATE PROCEDURE SoftDeleteEntityAndChildren
    @EntityID INT = NULL,
    @DeleteBy NVARCHAR(100) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @n INT = 1;
    UPDATE Zalrevia_Entity SET IsDeleted = 1, DeletedBy = @DeleteBy, DeletedOn = GETDATE() WHERE EntityID = @EntityID;
    WHILE @n > 0
    BEGIN
        UPDATE Zalrevia_Entity SET IsDeleted = 1, DeletedBy = @DeleteBy, DeletedOn = GETDATE()
        WHERE IsDeleted = 0 AND ParentEntityID IN (SELECT EntityID FROM Zalrevia_Entity WHERE IsDeleted = 1);
        SET @n = @@ROWCOUNT;
    END
END
GO

CREATE PROCEDURE InsertEntityContact
    @ClientID INT = 0,
    @EntityID INT = NULL,
    @Name NVARCHAR(200) = NULL,
    @CountryCode NVARCHAR(20) = NULL,
    @PhoneNumber NVARCHAR(50) = NULL,
    @Email NVARCHAR(256) = NULL,
    @Notes NVARCHAR(MAX) = NULL,
    @IsPrimary BIT = 0
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO Zalrevia_ClientContact (ClientID, EntityID, Name, CountryCode, PhoneNumber, Email, Notes, IsPrimary)
    VALUES (0, @EntityID, @Name, @CountryCode, @PhoneNumber, @Email, @Notes, ISNULL(@IsPrimary, 0));
END
GO

CREATE PROCEDURE DeleteEntityContact
    @EntityID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM Zalrevia_ClientContact WHERE EntityID = @EntityID;
END
GO

-- @ID 0 = a new account; a new one equal to a stored one (same bank, account and card) updates that one instead.
CREATE PROCEDURE UpsertEntityBankDetails
    @ID INT = 0,
    @ClientID INT = 0,
    @EntityID INT = NULL,
    @BankName NVARCHAR(200) = NULL,
    @AccountHolderName NVARCHAR(200) = NULL,
    @AccountNumber NVARCHAR(100) = NULL,
    @CreditDebitCardNumber NVARCHAR(100) = NULL,
    @SWIFTCode NVARCHAR(50) = NULL,
    @OtherTransferCode NVARCHAR(100) = NULL,
    @CVV NVARCHAR(10) = NULL,
    @Other NVARCHAR(500) = NULL,
    @ExpirationDate NVARCHAR(20) = NULL,
    @Country NVARCHAR(100) = NULL,
    @BankUserName NVARCHAR(200) = NULL,
    @BankPassword NVARCHAR(200) = NULL,
    @AccountType NVARCHAR(100) = NULL,
    @ACHRoutingNumber NVARCHAR(50) = NULL,
    @WireRoutingNumber NVARCHAR(50) = NULL,
    @IsActive BIT = 1
AS
BEGIN
    SET NOCOUNT ON;
    IF ISNULL(@ID, 0) = 0
        SELECT TOP 1 @ID = ID FROM Zalrevia_BankDetails
            WHERE EntityID = @EntityID AND ISNULL(BankName, N'') = ISNULL(@BankName, N'')
              AND ISNULL(AccountNumber, N'') = ISNULL(@AccountNumber, N'')
              AND ISNULL(CreditDebitCardNumber, N'') = ISNULL(@CreditDebitCardNumber, N'');
    IF ISNULL(@ID, 0) = 0
        INSERT INTO Zalrevia_BankDetails (ClientID, EntityID, BankName, AccountHolderName, AccountNumber, CreditDebitCardNumber,
            SWIFTCode, OtherTransferCode, WireRoutingNumber, CVV, Other, ExpirationDate, Country, BankUserName, BankPassword,
            AccountType, ACHRoutingNumber, IsActive)
        VALUES (0, @EntityID, @BankName, @AccountHolderName, @AccountNumber, @CreditDebitCardNumber,
            @SWIFTCode, @OtherTransferCode, @WireRoutingNumber, @CVV, @Other, @ExpirationDate, @Country, @BankUserName, @BankPassword,
            @AccountType, @ACHRoutingNumber, ISNULL(@IsActive, 1));
    ELSE
        UPDATE Zalrevia_BankDetails SET BankName = @BankName, AccountHolderName = @AccountHolderName, AccountNumber = @AccountNumber,
            CreditDebitCardNumber = @CreditDebitCardNumber, SWIFTCode = @SWIFTCode, OtherTransferCode = @OtherTransferCode,
            WireRoutingNumber = @WireRoutingNumber, CVV = @CVV, Other = @Other, ExpirationDate = @ExpirationDate, Country = @Country,
            BankUserName = @BankUserName, BankPassword = @BankPassword, AccountType = @AccountType,
            ACHRoutingNumber = @ACHRoutingNumber, IsActive = ISNULL(@IsActive, 1)
        WHERE ID = @ID;
END
GO

CREATE PROCEDURE DeleteEntityStateTaxDetail
    @EntityID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM Zalrevia_StateTaxDetail WHERE EntityID = @EntityID;
END
GO

CREATE PROCEDURE InsertStateTaxDetail
    @ClientID INT = 0,
    @EntityID INT = 0,
    @State NVARCHAR(100) = NULL,
    @FormType NVARCHAR(100) = NULL,
    @FormName NVARCHAR(200) = NULL,
    @DueDate NVARCHAR(20) = NULL,
    @ExtendedMonth NVARCHAR(10) = NULL,
    @ExtensionDueDate NVARCHAR(20) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO Zalrevia_StateTaxDetail (ClientID, EntityID, State, FormType, FormName, DueDate, ExtendedMonth, ExtensionDueDate)
    VALUES (ISNULL(@ClientID, 0), ISNULL(@EntityID, 0), @State, @FormType, @FormName, @DueDate, @ExtendedMonth, @ExtensionDueDate);
END
GO

-- Forms of a state, with the due dates moved from a December year end to the filer's year-end month
-- (@TaxYearMonth "1".."12"; anything else counts as December): a June year end files six months later.
CREATE PROCEDURE GetStateWiseTaxForm
    @StateName NVARCHAR(100) = NULL,
    @TaxYearMonth NVARCHAR(10) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @m INT = 0;
    IF @TaxYearMonth IN (N'1', N'2', N'3', N'4', N'5', N'6', N'7', N'8', N'9', N'10', N'11', N'12',
                         N'01', N'02', N'03', N'04', N'05', N'06', N'07', N'08', N'09')
        SET @m = CAST(@TaxYearMonth AS INT) % 12;
    SELECT FormType, FormName,
        CONVERT(NVARCHAR(10), CAST(NULLIF(DueDate, N'') AS DATE), 101) AS DueDates,
        CONVERT(NVARCHAR(10), DATEADD(MONTH, @m, CAST(NULLIF(DueDate, N'') AS DATE)), 101) AS NewDueDates,
        CONVERT(NVARCHAR(10), CAST(NULLIF(ExtendedDueDate, N'') AS DATE), 101) AS ExtendedDueDates,
        CAST(ExtendedMonth AS NVARCHAR(10)) AS ExtendedMonth,
        CONVERT(NVARCHAR(10), DATEADD(MONTH, @m, CAST(NULLIF(ExtendedDueDate, N'') AS DATE)), 101) AS ExtensionDueDate
    FROM Zalrevia_StateTaxForm
    WHERE StateName = @StateName
    ORDER BY FormType, FormName, StateFormID;
END
GO

-- ---------------------------------------------------------------- state tax form master

CREATE PROCEDURE GetTaxForms
AS
BEGIN
    SET NOCOUNT ON;
    SELECT StateFormID, StateName, EntityType, FormType, FormName, Description, DueDate, ExtendedDueDate, ExtendedMonth
    FROM Zalrevia_StateTaxForm
    ORDER BY StateName, FormType, FormName, StateFormID;
END
GO

CREATE PROCEDURE GetStateTaxFormsById
    @StateFormID INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT StateFormID, FormName, Description, DueDate AS dueDate, ExtendedDueDate AS extendedDueDate,
        ExtendedMonth AS extendedMonth, StateName, EntityType, FormType
    FROM Zalrevia_StateTaxForm
    WHERE StateFormID = @StateFormID;
END
GO

CREATE PROCEDURE InsertOrUpdateTaxForm
    @StateFormID BIGINT = NULL,
    @FormName NVARCHAR(200) = NULL,
    @StateName NVARCHAR(100) = NULL,
    @EntityType NVARCHAR(100) = NULL,
    @FormType NVARCHAR(100) = NULL,
    @Description NVARCHAR(MAX) = NULL,
    @DueDate NVARCHAR(20) = NULL,
    @ExtendedDueDate NVARCHAR(20) = NULL,
    @NewDueDate NVARCHAR(20) = NULL,
    @ExtendedMonth INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF @StateFormID IS NULL
    BEGIN
        INSERT INTO Zalrevia_StateTaxForm (StateName, EntityType, FormType, FormName, Description, DueDate, ExtendedDueDate, NewDueDate, ExtendedMonth)
        VALUES (@StateName, @EntityType, @FormType, @FormName, @Description, @DueDate, @ExtendedDueDate, @NewDueDate, @ExtendedMonth);
        SET @StateFormID = SCOPE_IDENTITY();
    END
    ELSE
        UPDATE Zalrevia_StateTaxForm SET StateName = @StateName, EntityType = @EntityType, FormType = @FormType,
            FormName = @FormName, Description = @Description, DueDate = @DueDate, ExtendedDueDate = @ExtendedDueDate,
            NewDueDate = @NewDueDate, ExtendedMonth = @ExtendedMonth
        WHERE StateFormID = @StateFormID;
    SELECT @StateFormID AS StateFormID;
END
GO

CREATE PROCEDURE CheckDuplicateTaxForm
    @StateName NVARCHAR(100) = NULL,
    @FormType NVARCHAR(100) = NULL,
    @FormName NVARCHAR(200) = NULL,
    @DueDate NVARCHAR(20) = NULL,
    @ExtendedDueDate NVARCHAR(20) = NULL,
    @ExtendedMonth INT = NULL
AS
BEGIN
    SET NOCOUNT ON;
    IF EXISTS (SELECT 1 FROM Zalrevia_StateTaxForm
               WHERE ISNULL(StateName, N'') = ISNULL(@StateName, N'') AND ISNULL(FormType, N'') = ISNULL(@FormType, N'')
                 AND ISNULL(FormName, N'') = ISNULL(@FormName, N'') AND ISNULL(DueDate, N'') = ISNULL(@DueDate, N''))
        SELECT 1 AS IsDuplicate,
            N'Form ' + ISNULL(@FormName, N'') + N' (' + ISNULL(@FormType, N'') + N') for ' + ISNULL(@StateName, N'')
            + N' with due date ' + ISNULL(@DueDate, N'') + N' already exists.' AS Message;
    ELSE
        SELECT 0 AS IsDuplicate, N'' AS Message;
END
GO

-- ---------------------------------------------------------------- Excel import (Client.aspx)

-- Replaces the staging rows with the sheet's rows.
CREATE PROCEDURE InsertClientInformationBulk
    @ClientList dbo.ClientInformationType READONLY
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM ClientInformation;
    INSERT INTO ClientInformation (SrNo, RecordType, Client, ClientTAG, ParentName, BusinessName, IndividualName, PrimaryContactName, PrimaryContactPhone, PrimaryContactEmail, SecondaryContactName, SecondaryContactPhone, SecondaryContactEmail, CompanyNickName, Industry, CountryOfCitizenship, StateOfHeadquarter, LifecycleStage, SignedDate, TypeOfTaxNumber, TaxNumber, TypeOfEntity, TaxYearEnd, BusinessPhoneNumber, Phone, DateOfBirth, Email, Notes, MailingCountry, MailingAddress1, MailingAddress2, MailingCity, MailingState, MailingProvince, MailingZipCode, MailingPostalCode, PermanentAddressIsTheSame, PermanentCountry, PermanentAddress1, PermanentAddress2, PermanentCity, PermanentState, PermanentProvince, PermanentZipCode, PermanentPostalCode, Location, Lead, Deadline, CoLead, CoLeadDeadline, Tier1, Tier2, Tier3, FederalTax, TaxCompliance, AdvisoryServices, Bookkeeping, AdministrativeTasksNonChg, ClientNameTimesheet)
    SELECT SrNo, RecordType, Client, ClientTAG, ParentName, BusinessName, IndividualName, PrimaryContactName, PrimaryContactPhone, PrimaryContactEmail, SecondaryContactName, SecondaryContactPhone, SecondaryContactEmail, CompanyNickName, Industry, CountryOfCitizenship, StateOfHeadquarter, LifecycleStage, SignedDate, TypeOfTaxNumber, TaxNumber, TypeOfEntity, TaxYearEnd, BusinessPhoneNumber, Phone, DateOfBirth, Email, Notes, MailingCountry, MailingAddress1, MailingAddress2, MailingCity, MailingState, MailingProvince, MailingZipCode, MailingPostalCode, PermanentAddressIsTheSame, PermanentCountry, PermanentAddress1, PermanentAddress2, PermanentCity, PermanentState, PermanentProvince, PermanentZipCode, PermanentPostalCode, Location, Lead, Deadline, CoLead, CoLeadDeadline, Tier1, Tier2, Tier3, FederalTax, TaxCompliance, AdvisoryServices, Bookkeeping, AdministrativeTasksNonChg, ClientNameTimesheet FROM @ClientList;
END
GO

CREATE PROCEDURE GetClientBackupData
AS
BEGIN
    SET NOCOUNT ON;
    SELECT RecordType,
        ClientTAG,
        ParentName,
        BusinessName,
        IndividualName,
        PrimaryContactName,
        PrimaryContactPhone,
        PrimaryContactEmail,
        SecondaryContactName,
        SecondaryContactPhone,
        SecondaryContactEmail,
        CompanyNickName,
        Industry,
        CountryOfCitizenship,
        StateOfHeadquarter,
        LifecycleStage,
        SignedDate,
        TypeOfTaxNumber,
        TaxNumber,
        TypeOfEntity,
        TaxYearEnd,
        BusinessPhoneNumber,
        Phone,
        DateOfBirth,
        Email,
        Notes,
        MailingCountry,
        MailingAddress1,
        MailingAddress2,
        MailingCity,
        MailingState,
        MailingProvince,
        MailingZipCode,
        MailingPostalCode,
        CASE WHEN PermanentAddressIsTheSame = N'1' THEN N'Yes' WHEN PermanentAddressIsTheSame = N'0' THEN N'No' ELSE N'' END AS PermanentAddressIsTheSame,
        PermanentCountry,
        PermanentAddress1,
        PermanentAddress2,
        PermanentCity,
        PermanentState,
        PermanentProvince,
        PermanentZipCode,
        PermanentPostalCode,
        Location,
        Lead,
        Deadline,
        CoLead,
        CoLeadDeadline,
        CASE WHEN FederalTax = N'1' THEN N'Yes' WHEN FederalTax = N'0' THEN N'No' ELSE N'' END AS FederalTax,
        CASE WHEN TaxCompliance = N'1' THEN N'Yes' WHEN TaxCompliance = N'0' THEN N'No' ELSE N'' END AS TaxCompliance,
        CASE WHEN AdvisoryServices = N'1' THEN N'Yes' WHEN AdvisoryServices = N'0' THEN N'No' ELSE N'' END AS AdvisoryServices,
        CASE WHEN Bookkeeping = N'1' THEN N'Yes' WHEN Bookkeeping = N'0' THEN N'No' ELSE N'' END AS Bookkeeping,
        CASE WHEN AdministrativeTasksNonChg = N'1' THEN N'Yes' WHEN AdministrativeTasksNonChg = N'0' THEN N'No' ELSE N'' END AS AdministrativeTasksNonChg,
        ClientNameTimesheet
    FROM ClientInformation
    ORDER BY RowID;
END
GO

CREATE PROCEDURE Truncate_ClientInformation
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM ClientInformation;
END
GO

-- Tier 1-3 users of the imported rows onto the newest project of each imported client or entity, then clears
-- the staging rows.
CREATE PROCEDURE sp_Insert_Project_Tiers
AS
BEGIN
    SET NOCOUNT ON;
    CREATE TABLE #rows (RowID INT, Tier1 NVARCHAR(MAX), Tier2 NVARCHAR(MAX), Tier3 NVARCHAR(MAX), ProjectID INT);
    INSERT INTO #rows (RowID, Tier1, Tier2, Tier3, ProjectID)
    SELECT ci.RowID, ci.Tier1, ci.Tier2, ci.Tier3,
        (SELECT MAX(p.Project_id) FROM Zalrevia_ProjectMaster p
          WHERE (ISNULL(ci.ParentName, N'') = N'' AND p.EntityID IN (0, 1) AND p.ClientID IN
                    (SELECT c.ClientID FROM Zalrevia_Client c WHERE c.IsDeleted = 0 AND
                        CASE WHEN c.Type = N'Entity' THEN ISNULL(c.BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(c.FirstName, N'') + N' ' + ISNULL(c.LastName, N''))) END
                        = LTRIM(RTRIM(CASE WHEN ci.RecordType = N'Entity' THEN ci.BusinessName ELSE ci.IndividualName END))))
             OR (ISNULL(ci.ParentName, N'') <> N'' AND p.EntityID IN
                    (SELECT e.EntityID FROM Zalrevia_Entity e WHERE e.IsDeleted = 0 AND
                        CASE WHEN e.Type = N'Entity' THEN ISNULL(e.BusinessName, N'') ELSE LTRIM(RTRIM(ISNULL(e.FirstName, N'') + N' ' + ISNULL(e.LastName, N''))) END
                        = LTRIM(RTRIM(CASE WHEN ci.RecordType = N'Entity' THEN ci.BusinessName ELSE ci.IndividualName END))))) AS ProjectID
    FROM ClientInformation ci
    WHERE ISNULL(ci.Tier1, N'') <> N'' OR ISNULL(ci.Tier2, N'') <> N'' OR ISNULL(ci.Tier3, N'') <> N'';

    INSERT INTO Zalrevia_ProjectTier (ProjectID, UserId, TierLevel)
    SELECT r.ProjectID, u.user_id, N'Tier 1' FROM #rows r JOIN ZALREVIA_User u ON u.user_name = LTRIM(RTRIM(r.Tier1)) WHERE r.ProjectID IS NOT NULL
    UNION ALL
    SELECT r.ProjectID, u.user_id, N'Tier 2' FROM #rows r JOIN ZALREVIA_User u ON u.user_name = LTRIM(RTRIM(r.Tier2)) WHERE r.ProjectID IS NOT NULL
    UNION ALL
    SELECT r.ProjectID, u.user_id, N'Tier 3' FROM #rows r JOIN ZALREVIA_User u ON u.user_name = LTRIM(RTRIM(r.Tier3)) WHERE r.ProjectID IS NOT NULL;

    DELETE FROM ClientInformation;
END
GO

-- ---------------------------------------------------------------- seed rows

INSERT INTO Zalrevia_IRSSite (Name, SiteURL, State) VALUES
    (N'IRS e-Services', N'https://la.www4.irs.gov/e-services/', N'Federal'),
    (N'IRS Online Account', N'https://www.irs.gov/payments/your-online-account', N'Federal'),
    (N'EFTPS', N'https://www.eftps.gov/', N'Federal'),
    (N'California FTB MyFTB', N'https://www.ftb.ca.gov/myftb/', N'CA'),
    (N'New York Online Services', N'https://www.tax.ny.gov/online/', N'NY'),
    (N'Texas Comptroller eSystems', N'https://comptroller.texas.gov/taxes/', N'TX');
GO

INSERT INTO Zalrevia_StateTaxForm (StateName, EntityType, FormType, FormName, Description, DueDate, ExtendedDueDate, ExtendedMonth) VALUES
    (N'California', N'C Corporation', N'Income Tax', N'Form 100', N'California Corporation Franchise or Income Tax Return', N'2025-04-15', N'2025-10-15', 6),
    (N'California', N'S Corporation', N'Income Tax', N'Form 100S', N'California S Corporation Franchise or Income Tax Return', N'2025-03-15', N'2025-09-15', 6),
    (N'California', N'Partnership', N'Income Tax', N'Form 565', N'Partnership Return of Income', N'2025-03-15', N'2025-09-15', 6),
    (N'New York', N'C Corporation', N'Income Tax', N'CT-3', N'General Business Corporation Franchise Tax Return', N'2025-04-15', N'2025-10-15', 6),
    (N'New York', N'Partnership', N'Income Tax', N'IT-204', N'Partnership Return', N'2025-03-15', N'2025-09-15', 6),
    (N'Texas', N'C Corporation', N'Franchise Tax', N'Form 05-158', N'Texas Franchise Tax Report', N'2025-05-15', N'2025-11-15', 6);
GO

-- Two clients and their entities, so the client and project pages have rows to show.
INSERT INTO Zalrevia_Client (Type, FirstName, LastName, CCountry, State, LifecycleStage, TypeofTaxNumber, Number, CountryCode, Phone, Email,
    TaxYearEnd, MailingCountry, MailingAddress1, MailingCity, MailingState, MailingZip, DifficultyType, Tag, ClientNameTimesheet)
VALUES (N'Individual', N'John', N'Carter', N'USA', N'NY', N'Client', N'S', N'123-45-6789', N'1', N'2125550101', N'john.carter@example.com',
    N'12/31', N'USA', N'12 Park Avenue', N'New York', N'NY', N'10016', N'Medium', N'VIP', N'John Carter');
INSERT INTO Zalrevia_Client (Type, BusinessName, CompanyNickName, Industry, CCountry, State, LifecycleStage, TypeofTaxNumber, Number, TypeOfEntity,
    CountryCode, BusinessPhoneNumber, Email, TaxYearEnd, MailingCountry, MailingAddress1, MailingCity, MailingState, MailingZip, DifficultyType, Tag, ClientNameTimesheet)
VALUES (N'Entity', N'Bluebird Holdings LLC', N'Bluebird', N'Real Estate', N'USA', N'CA', N'Client', N'E', N'98-7654321', N'Partnership',
    N'1', N'4155550199', N'office@bluebird.example', N'12/31', N'USA', N'500 Market Street', N'San Francisco', N'CA', N'94105', N'High', N'', N'Bluebird Holdings');
GO

INSERT INTO Zalrevia_Entity (ParentEntityID, ClientID, Type, BusinessName, CompanyNickName, Industry, CCountry, State, LifecycleStage, TypeofTaxNumber, Number,
    TypeOfEntity, TaxYearEnd, MailingCountry, MailingAddress1, MailingCity, MailingState, MailingZip, DifficultyType)
VALUES (NULL, 1, N'Entity', N'Carter Consulting LLC', N'Carter Consulting', N'Technology', N'USA', N'NY', N'Client', N'E', N'11-2233445',
    N'S Corporation', N'12/31', N'USA', N'12 Park Avenue', N'New York', N'NY', N'10016', N'Low');
INSERT INTO Zalrevia_Entity (ParentEntityID, ClientID, Type, BusinessName, CompanyNickName, Industry, CCountry, State, LifecycleStage, TypeofTaxNumber, Number,
    TypeOfEntity, TaxYearEnd, MailingCountry, MailingAddress1, MailingCity, MailingState, MailingZip, DifficultyType)
VALUES (NULL, 2, N'Entity', N'Bluebird Properties LP', N'Bluebird Properties', N'Real Estate', N'USA', N'CA', N'Client', N'E', N'55-6677889',
    N'Partnership', N'12/31', N'USA', N'500 Market Street', N'San Francisco', N'CA', N'94105', N'Medium');
INSERT INTO Zalrevia_Entity (ParentEntityID, ClientID, Type, BusinessName, CompanyNickName, Industry, CCountry, State, LifecycleStage, TypeofTaxNumber, Number,
    TypeOfEntity, TaxYearEnd, MailingCountry, MailingAddress1, MailingCity, MailingState, MailingZip, DifficultyType)
VALUES (1000001, 2, N'Entity', N'Bluebird Oakland Unit 4 LLC', N'Oakland 4', N'Real Estate', N'USA', N'CA', N'Client', N'E', N'55-1112223',
    N'C Corporation', N'12/31', N'USA', N'77 Broadway', N'Oakland', N'CA', N'94607', N'Low');
GO

INSERT INTO Zalrevia_ClientContact (ClientID, EntityID, Name, CountryCode, PhoneNumber, Email, Notes, IsPrimary) VALUES
    (1, 0, N'John Carter', N'1', N'2125550101', N'john.carter@example.com', N'', 1),
    (2, 0, N'Mia Lopez', N'1', N'4155550123', N'mia.lopez@bluebird.example', N'Controller', 1),
    (0, 1000001, N'Sam Reed', N'1', N'4155550144', N'sam.reed@bluebird.example', N'', 1);
GO

-- Menus of the client pages (under the shell's 'grpClients' group) and who may open them.
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES
    (N'mnuClients', N'grpClients', N'Clients', N'/Client.aspx', N'fa fa-users', NULL, 1, 1, 0, 1),
    (N'mnuClientDetail', N'grpClients', N'Client Detail', N'/ClientDetail.aspx', N'fa fa-sitemap', NULL, 2, 1, 0, 1),
    (N'mnuAddClient', N'grpClients', N'Add Client', N'/AddClient.aspx', N'fa fa-user-plus', NULL, 3, 1, 0, 1),
    (N'mnuClientsLegacy', N'grpClients', N'Client Import (older)', N'/Clients.aspx', N'fa fa-upload', NULL, 4, 1, 0, 1),
    (N'mnuGlobalTaxForms', N'grpClients', N'State Tax Forms', N'/GlobalTaxForms.aspx', N'fa fa-file-text-o', NULL, 5, 1, 0, 1),
    (N'mnuFedralTaxRetruns', N'grpClients', N'Federal Tax Returns', N'/FedralTaxRetruns.aspx', N'fa fa-university', NULL, 6, 1, 0, 1),
    (N'mnuReadyforEfile', N'grpClients', N'Ready for e-file', N'/Project/ReadyforEfile.aspx', N'fa fa-paper-plane', NULL, 7, 1, 0, 1);
GO

INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES
    (N'mnuClients', N'Admin'), (N'mnuClients', N'Manager'), (N'mnuClients', N'Accountant'),
    (N'mnuClientDetail', N'Admin'), (N'mnuClientDetail', N'Manager'), (N'mnuClientDetail', N'User'), (N'mnuClientDetail', N'Accountant'),
    (N'mnuAddClient', N'Admin'), (N'mnuAddClient', N'Manager'),
    (N'mnuClientsLegacy', N'Admin'),
    (N'mnuGlobalTaxForms', N'Admin'), (N'mnuGlobalTaxForms', N'Manager'),
    (N'mnuFedralTaxRetruns', N'Admin'), (N'mnuFedralTaxRetruns', N'Manager'),
    (N'mnuReadyforEfile', N'Admin'), (N'mnuReadyforEfile', N'Manager'), (N'mnuReadyforEfile', N'Accountant');
GO

-- Pages reached from the menu pages (edit forms), open to the roles of the page they come from.
INSERT INTO dbo.PageAccess (PageUrl, RoleName) VALUES
    (N'/AddClientIndividual.aspx', N'Admin'), (N'/AddClientIndividual.aspx', N'Manager'),
    (N'/Entity.aspx', N'Admin'), (N'/Entity.aspx', N'Manager'), (N'/Entity.aspx', N'Accountant'),
    (N'/EntitySubEntity.aspx', N'Admin'), (N'/EntitySubEntity.aspx', N'Manager'),
    (N'/TaxForm.aspx', N'Admin'), (N'/TaxForm.aspx', N'Manager');
GO
