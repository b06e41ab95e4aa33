-- Documents and marketing files: official documents (Zalrevia_AdminDocuments) and marketing files
-- (Zalrevia_MarketingDocuments), read by the category tree pages and written by the admin pages
-- through AdminDocumentClass.

CREATE TABLE dbo.Zalrevia_AdminDocuments (
    DocumentID INT IDENTITY(1,1) PRIMARY KEY,
    FileName NVARCHAR(260) NOT NULL,
    FilePath NVARCHAR(1000) NOT NULL,
    UploadedBy_Id INT NULL,
    UploadedDate DATETIME NOT NULL DEFAULT GETDATE(),
    IsOfficialDocument BIT NOT NULL DEFAULT 0,
    IsTrainingMaterial BIT NOT NULL DEFAULT 0,
    IsCompliance BIT NOT NULL DEFAULT 0,
    IsEmployment BIT NOT NULL DEFAULT 0,
    IsMailing_Labels BIT NOT NULL DEFAULT 0,
    IsNotice_Templates BIT NOT NULL DEFAULT 0,
    IsOffice_Training BIT NOT NULL DEFAULT 0
);
GO

CREATE TABLE dbo.Zalrevia_MarketingDocuments (
    DocumentID INT IDENTITY(1,1) PRIMARY KEY,
    FileName NVARCHAR(260) NOT NULL,
    FilePath NVARCHAR(1000) NOT NULL,
    ImageResolution NVARCHAR(20) NULL,
    UploadedBy_Id INT NULL,
    UploadedDate DATETIME NOT NULL DEFAULT GETDATE(),
    isLogos BIT NOT NULL DEFAULT 0,
    isPhotos BIT NOT NULL DEFAULT 0,
    isAssets BIT NOT NULL DEFAULT 0,
    isBrandGuide BIT NOT NULL DEFAULT 0,
    isContent BIT NOT NULL DEFAULT 0,
    isLogoPackage BIT NOT NULL DEFAULT 0,
    isPhotography BIT NOT NULL DEFAULT 0,
    isPresentations BIT NOT NULL DEFAULT 0,
    isSocialMediaAssets BIT NOT NULL DEFAULT 0
);
GO

-- Documents.aspx: all official documents, or those of one folder of "Official Documents".
CREATE PROCEDURE dbo.GetOfficialDocuments
    @FolderName NVARCHAR(260) = NULL
AS
BEGIN
    SET NOCOUNT ON;
    SELECT d.DocumentID, d.FileName, d.FilePath, u.user_name AS UploadedBy, d.UploadedDate
    FROM dbo.Zalrevia_AdminDocuments d
    LEFT JOIN dbo.ZALREVIA_User u ON d.UploadedBy_Id = u.user_id
    WHERE @FolderName IS NULL
       OR LEFT(d.FilePath, LEN(N'OfficialDocument/Official Documents/' + @FolderName) + 1) = N'OfficialDocument/Official Documents/' + @FolderName + N'/'
    ORDER BY d.UploadedDate DESC, d.DocumentID DESC;
END
GO

-- Seed: one hand-kept folder of "Official Documents" with its document (the file: db/documents/, copied by scripts/start.sh).
INSERT INTO dbo.Zalrevia_AdminDocuments (FileName, FilePath, UploadedBy_Id, UploadedDate, IsOfficialDocument)
VALUES (N'Office Policies.pdf', N'OfficialDocument/Official Documents/Policies/Office Policies.pdf', 1, '2026-01-05', 1);
GO

CREATE PROCEDURE dbo.GetAdminDocuments
AS
BEGIN
    SET NOCOUNT ON;
    SELECT d.DocumentID, d.FileName, d.FilePath, d.UploadedBy_Id, u.user_name AS UploadedBy, d.UploadedDate,
           d.IsCompliance, d.IsEmployment, d.IsMailing_Labels, d.IsNotice_Templates, d.IsOffice_Training
    FROM dbo.Zalrevia_AdminDocuments d
    LEFT JOIN dbo.ZALREVIA_User u ON d.UploadedBy_Id = u.user_id
    ORDER BY d.UploadedDate DESC, d.DocumentID DESC;
END
GO

CREATE PROCEDURE dbo.InsertAdminDocument
    @FileName NVARCHAR(260),
    @FilePath NVARCHAR(1000),
    @UploadedBy NVARCHAR(256) = NULL,
    @IsCompliance BIT = 0,
    @IsEmployment BIT = 0,
    @IsMailingLabels BIT = 0,
    @IsNoticeTemplates BIT = 0,
    @IsOfficeTraining BIT = 0
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UserId INT;
    SELECT TOP 1 @UserId = user_id FROM dbo.ZALREVIA_User WHERE user_name = @UploadedBy OR Email_id = @UploadedBy;

    INSERT INTO dbo.Zalrevia_AdminDocuments (FileName, FilePath, UploadedBy_Id, UploadedDate,
        IsCompliance, IsEmployment, IsMailing_Labels, IsNotice_Templates, IsOffice_Training)
    VALUES (@FileName, @FilePath, @UserId, GETDATE(),
        @IsCompliance, @IsEmployment, @IsMailingLabels, @IsNoticeTemplates, @IsOfficeTraining);
END
GO

CREATE PROCEDURE dbo.GetAdminDocumentsByIds
    @DocumentIds NVARCHAR(MAX)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT d.DocumentID, d.FileName, d.FilePath, d.UploadedBy_Id, u.user_name AS UploadedBy, d.UploadedDate
    FROM dbo.Zalrevia_AdminDocuments d
    LEFT JOIN dbo.ZALREVIA_User u ON d.UploadedBy_Id = u.user_id
    WHERE d.DocumentID IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@DocumentIds, ','));
END
GO

CREATE PROCEDURE dbo.DeleteAdminDocument
    @DocumentID INT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.Zalrevia_AdminDocuments WHERE DocumentID = @DocumentID;
END
GO

CREATE PROCEDURE dbo.UpdateAdminDocumentLocation
    @DocumentID INT,
    @FileName NVARCHAR(260),
    @FilePath NVARCHAR(1000)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.Zalrevia_AdminDocuments SET FileName = @FileName, FilePath = @FilePath WHERE DocumentID = @DocumentID;
END
GO

CREATE PROCEDURE dbo.InsertAdminDocumentCopyFromExisting
    @SourceDocumentID INT,
    @FileName NVARCHAR(260),
    @FilePath NVARCHAR(1000)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.Zalrevia_AdminDocuments (FileName, FilePath, UploadedBy_Id, UploadedDate, IsOfficialDocument, IsTrainingMaterial,
        IsCompliance, IsEmployment, IsMailing_Labels, IsNotice_Templates, IsOffice_Training)
    SELECT @FileName, @FilePath, UploadedBy_Id, GETDATE(), IsOfficialDocument, IsTrainingMaterial,
        IsCompliance, IsEmployment, IsMailing_Labels, IsNotice_Templates, IsOffice_Training
    FROM dbo.Zalrevia_AdminDocuments WHERE DocumentID = @SourceDocumentID;
END
GO

CREATE PROCEDURE dbo.RenameOfficialDocumentFolderPaths
    @OldPrefix NVARCHAR(1000),
    @NewPrefix NVARCHAR(1000)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Updated INT;
    UPDATE dbo.Zalrevia_AdminDocuments
    SET FilePath = @NewPrefix + SUBSTRING(FilePath, LEN(@OldPrefix) + 1, 1000)
    WHERE FilePath = @OldPrefix OR LEFT(FilePath, LEN(@OldPrefix) + 1) = @OldPrefix + N'/';
    SET @Updated = @@ROWCOUNT;
    SELECT @Updated AS UpdatedCount;
END
GO

CREATE PROCEDURE dbo.GetMarketingDocuments
AS
BEGIN
    SET NOCOUNT ON;
    SELECT d.DocumentID, d.FileName, d.FilePath, d.ImageResolution, d.UploadedBy_Id, u.user_name AS UploadedBy, d.UploadedDate,
           d.isBrandGuide, d.isContent, d.isLogoPackage, d.isPhotography, d.isPresentations, d.isSocialMediaAssets
    FROM dbo.Zalrevia_MarketingDocuments d
    LEFT JOIN dbo.ZALREVIA_User u ON d.UploadedBy_Id = u.user_id
    ORDER BY d.UploadedDate DESC, d.DocumentID DESC;
END
GO

CREATE PROCEDURE dbo.InsertMarketingDocument
    @FileName NVARCHAR(260),
    @FilePath NVARCHAR(1000),
    @ImageResolution NVARCHAR(20) = NULL,
    @UploadedBy NVARCHAR(256) = NULL,
    @IsLogos BIT = 0,
    @IsPhotos BIT = 0,
    @IsAssets BIT = 0,
    @IsBrandGuide BIT = 0,
    @IsContent BIT = 0,
    @IsLogoPackage BIT = 0,
    @IsPhotography BIT = 0,
    @IsPresentations BIT = 0,
    @IsSocialMediaAssets BIT = 0
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @UserId INT;
    SELECT TOP 1 @UserId = user_id FROM dbo.ZALREVIA_User WHERE user_name = @UploadedBy OR Email_id = @UploadedBy;

    INSERT INTO dbo.Zalrevia_MarketingDocuments (FileName, FilePath, ImageResolution, UploadedBy_Id, UploadedDate,
        isLogos, isPhotos, isAssets, isBrandGuide, isContent, isLogoPackage, isPhotography, isPresentations, isSocialMediaAssets)
    VALUES (@FileName, @FilePath, @ImageResolution, @UserId, GETDATE(),
        @IsLogos, @IsPhotos, @IsAssets, @IsBrandGuide, @IsContent, @IsLogoPackage, @IsPhotography, @IsPresentations, @IsSocialMediaAssets);
END
GO

CREATE PROCEDURE dbo.DeleteMarketingDocument
    @DocumentID INT
AS
BEGIN
    SET NOCOUNT ON;
    DELETE FROM dbo.Zalrevia_MarketingDocuments WHERE DocumentID = @DocumentID;
END
GO

CREATE PROCEDURE dbo.GetMarketingDocumentsByIds
    @DocumentIds NVARCHAR(MAX)
AS
BEGIN
    SET NOCOUNT ON;
    SELECT d.DocumentID, d.FileName, d.FilePath, d.ImageResolution, d.UploadedBy_Id, u.user_name AS UploadedBy, d.UploadedDate
    FROM dbo.Zalrevia_MarketingDocuments d
    LEFT JOIN dbo.ZALREVIA_User u ON d.UploadedBy_Id = u.user_id
    WHERE d.DocumentID IN (SELECT CAST(value AS INT) FROM STRING_SPLIT(@DocumentIds, ','));
END
GO

CREATE PROCEDURE dbo.UpdateMarketingDocumentLocation
    @DocumentID INT,
    @FileName NVARCHAR(260),
    @FilePath NVARCHAR(1000)
AS
BEGIN
    SET NOCOUNT ON;
    UPDATE dbo.Zalrevia_MarketingDocuments SET FileName = @FileName, FilePath = @FilePath WHERE DocumentID = @DocumentID;
END
GO

CREATE PROCEDURE dbo.InsertMarketingDocumentCopyFromExisting
    @SourceDocumentID INT,
    @FileName NVARCHAR(260),
    @FilePath NVARCHAR(1000)
AS
BEGIN
    SET NOCOUNT ON;
    INSERT INTO dbo.Zalrevia_MarketingDocuments (FileName, FilePath, ImageResolution, UploadedBy_Id, UploadedDate,
        isLogos, isPhotos, isAssets, isBrandGuide, isContent, isLogoPackage, isPhotography, isPresentations, isSocialMediaAssets)
    SELECT @FileName, @FilePath, ImageResolution, UploadedBy_Id, GETDATE(),
        isLogos, isPhotos, isAssets, isBrandGuide, isContent, isLogoPackage, isPhotography, isPresentations, isSocialMediaAssets
    FROM dbo.Zalrevia_MarketingDocuments WHERE DocumentID = @SourceDocumentID;
END
GO

CREATE PROCEDURE dbo.RenameMarketingDocumentFolderPaths
    @OldPrefix NVARCHAR(1000),
    @NewPrefix NVARCHAR(1000)
AS
BEGIN
    SET NOCOUNT ON;
    DECLARE @Updated INT;
    UPDATE dbo.Zalrevia_MarketingDocuments
    SET FilePath = @NewPrefix + SUBSTRING(FilePath, LEN(@OldPrefix) + 1, 1000)
    WHERE FilePath = @OldPrefix OR LEFT(FilePath, LEN(@OldPrefix) + 1) = @OldPrefix + N'/';
    SET @Updated = @@ROWCOUNT;
    SELECT @Updated AS UpdatedCount;
END
GO

-- Menus ----------------------------------------------------------------------------------------------

INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuDocuments', N'grpDocuments', N'Official Documents', N'/Document/Documents.aspx', N'fa fa-file-text-o', NULL, 1, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuDocCompliance', N'grpDocuments', N'Compliance', N'/Document/Compliance.aspx', N'fa fa-folder', NULL, 2, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuDocEmployment', N'grpDocuments', N'Employment', N'/Document/Employment.aspx', N'fa fa-folder', NULL, 3, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuDocMailingLabels', N'grpDocuments', N'Mailing Labels', N'/Document/MailingLabels.aspx', N'fa fa-folder', NULL, 4, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuDocNoticeTemplates', N'grpDocuments', N'Notice Templates', N'/Document/NoticeTemplates.aspx', N'fa fa-folder', NULL, 5, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuDocOfficeTraining', N'grpDocuments', N'Office Training', N'/Document/OfficeTraining.aspx', N'fa fa-folder', NULL, 6, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuDocAdmin', N'grpDocuments', N'Manage Documents', N'/Document/OfficialDocuments.aspx', N'fa fa-upload', NULL, 7, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuMktBrandGuide', N'grpDocuments', N'Brand Guide', N'/Marketing/BrandGuide.aspx', N'fa fa-paint-brush', NULL, 10, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuMktContent', N'grpDocuments', N'Marketing Content', N'/Marketing/Content.aspx', N'fa fa-file-text', NULL, 11, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuMktLogoPackage', N'grpDocuments', N'Logo Package', N'/Marketing/LogoPackage.aspx', N'fa fa-star', NULL, 12, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuMktPhotography', N'grpDocuments', N'Photography', N'/Marketing/Photography.aspx', N'fa fa-camera', NULL, 13, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuMktPresentations', N'grpDocuments', N'Presentations', N'/Marketing/Presentations.aspx', N'fa fa-television', NULL, 14, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuMktSocialMedia', N'grpDocuments', N'Social Media Assets', N'/Marketing/SocialMediaAssets.aspx', N'fa fa-share-alt', NULL, 15, 1, 0, 1);
INSERT INTO dbo.SidebarMenu (MenuId, ParentMenuId, MenuTitle, MenuUrl, IconClass, CssClass, SortOrder, IsActive, OpenInNewTab, RequiresPermission) VALUES (N'mnuMktAdmin', N'grpDocuments', N'Manage Marketing Files', N'/Marketing/Marketingstuff.aspx', N'fa fa-upload', NULL, 16, 1, 0, 1);
GO

-- Every role sees the browse pages; only Admin the two admin pages.
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName)
SELECT m.MenuId, r.RoleName
FROM dbo.SidebarMenu m CROSS JOIN dbo.Role r
WHERE m.ParentMenuId = N'grpDocuments' AND m.MenuId NOT IN (N'mnuDocAdmin', N'mnuMktAdmin')
  AND m.MenuId IN (N'mnuDocuments', N'mnuDocCompliance', N'mnuDocEmployment', N'mnuDocMailingLabels', N'mnuDocNoticeTemplates', N'mnuDocOfficeTraining',
                   N'mnuMktBrandGuide', N'mnuMktContent', N'mnuMktLogoPackage', N'mnuMktPhotography', N'mnuMktPresentations', N'mnuMktSocialMedia');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuDocAdmin', N'Admin');
INSERT INTO dbo.SidebarMenuRoleAccess (MenuId, RoleName) VALUES (N'mnuMktAdmin', N'Admin');
GO
