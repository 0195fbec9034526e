-- The central database (userDatabaseConnectionString): one table a base entity of App_Data/EssenceCore.xml,
-- columns named as its properties, SQL Server type names so that the OleDb stand-in reads values back typed.

CREATE TABLE [SilverSolution] (
    [SolutionID] uniqueidentifier NOT NULL PRIMARY KEY,
    [SolutionHID] int,
    [SolutionName] nvarchar(255),
    [Description] nvarchar(255),
    [IPAddress] nvarchar(255),
    [Domain] nvarchar(255),
    [SubDomain] nvarchar(255),
    [SecureConnection] int,
    [BaseURL] nvarchar(255),
    [StartDate] datetime,
    [EndDate] datetime,
    [Realm] nvarchar(255),
    [OwnerID] uniqueidentifier,
    [CountryID] uniqueidentifier,
    [PartnerID] uniqueidentifier,
    [PublisherID] uniqueidentifier,
    [UserForEditor] nvarchar(255),
    [TemplateID] uniqueidentifier,
    [ConfigHash] nvarchar(255),
    [LastEditorAction] datetime,
    [LastEditor] nvarchar(255),
    [InEditMode] int,
    [MismatchDate] datetime,
    [ActivationDate] datetime,
    [Active] int,
    [Deleted] int,
    [SourceTemplateID] uniqueidentifier,
    [MaxExternalUsers] int,
    [TrialContactperson] nvarchar(255),
    [TrialEmail] nvarchar(255),
    [TrialPhone] nvarchar(255),
    [MinPasswordLength] int
);

CREATE TABLE [SilverAccessController] (
    [AccessControllerID] uniqueidentifier NOT NULL PRIMARY KEY,
    [AccessControllerType] nvarchar(255),
    [Solution] nvarchar(255),
    [BusinessController] nvarchar(255),
    [BusinessControllerLookupName] nvarchar(255),
    [PropertyNameName] nvarchar(255),
    [PropertyNameEmail] nvarchar(255),
    [Active] int,
    [UseAsDefault] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverAccessControllerCheck] (
    [CheckID] uniqueidentifier NOT NULL PRIMARY KEY,
    [AccessControllerID] uniqueidentifier,
    [CheckProperty] nvarchar(255),
    [System] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

-- The stored fields of a user; the view SilverUser adds Expired and Active as they are when read.
CREATE TABLE [SilverUserRecord] (
    [SilverUserID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Solution] nvarchar(255),
    [AccessControllerID] uniqueidentifier,
    [UserName] nvarchar(255) COLLATE NOCASE,
    [Password] nvarchar(255),
    [Email] nvarchar(255) COLLATE NOCASE,
    [Mobile] nvarchar(255),
    [Blocked] int,
    [ChangePassword] int,
    [PasswordReset] uniqueidentifier,
    [PasswordResetDate] datetime,
    [ExpirationDate] datetime,
    [UserControllerID] nvarchar(255),
    [RefreshToken] uniqueidentifier,
    [RefreshTokenExpirationDate] datetime,
    [PartnerID] uniqueidentifier,
    [ProfileID] uniqueidentifier,
    [UserTypeID] uniqueidentifier,
    [UserGroupID] uniqueidentifier,
    [UserLevelID] uniqueidentifier,
    [InAppNotifications] int,
    [LanguageCode] nvarchar(255),
    [UserKey] nvarchar(255),
    [UseTwoStepVerification] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier,
    [AccessControllerType] nvarchar(255),
    [BusinessController] nvarchar(255),
    [BaseURL] nvarchar(255),
    [IsPartner] int,
    [BusinessSystemID] uniqueidentifier,
    [LineOfBusinessID] uniqueidentifier,
    [HasEditorLicense] int,
    [TwoStepVerificationMethod] nvarchar(255),
    [UserHID] int
);

CREATE TABLE [SilverUserType] (
    [SilverUserTypeID] uniqueidentifier NOT NULL PRIMARY KEY,
    [TemplateID] uniqueidentifier,
    [Code] nvarchar(255),
    [Description] nvarchar(255),
    [AccessControllerType] nvarchar(255),
    [UserGroupID] uniqueidentifier,
    [UserLevelID] uniqueidentifier,
    [ShortText] nvarchar(255),
    [LongText] nvarchar(4000),
    [StartDate] datetime,
    [EndDate] datetime,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier,
    [Active] int,
    [IsDefault] int,
    [HasActiveTemplatePrice] int,
    [ActiveUsers] int,
    [Users] int
);

CREATE TABLE [SilverUserGroup] (
    [SilverUserGroupID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Code] nvarchar(255),
    [Description] nvarchar(255),
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverUserLevel] (
    [SilverUserLevelID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Code] nvarchar(255),
    [Description] nvarchar(255),
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverPreference] (
    [PreferenceID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Solution] nvarchar(255),
    [Code] nvarchar(255),
    [Description] nvarchar(255)
);

CREATE TABLE [SilverUserPreference] (
    [UserPreferenceID] uniqueidentifier NOT NULL PRIMARY KEY,
    [BooleanValue] int,
    [StringValue] nvarchar(255),
    [SilverUserID] uniqueidentifier,
    [PreferenceID] uniqueidentifier,
    [Code] nvarchar(255),
    [Description] nvarchar(255)
);

CREATE TABLE [SilverRoleLink] (
    [LinkID] uniqueidentifier NOT NULL PRIMARY KEY,
    [RoleTypeID] uniqueidentifier,
    [SilverUserID] uniqueidentifier,
    [StartDate] datetime,
    [EndDate] datetime,
    [Active] int,
    [System] int,
    [Code] nvarchar(255)
);

CREATE TABLE [SilverUserAccessToken] (
    [UserAccessTokenID] uniqueidentifier NOT NULL PRIMARY KEY,
    [UserID] uniqueidentifier,
    [Identifier] nvarchar(255),
    [HostURL] nvarchar(255),
    [TokenName] nvarchar(255),
    [TokenValue] nvarchar(4000),
    [PreviousValue] nvarchar(4000),
    [ShareInternalUsers] int,
    [ShareExternalUsers] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier,
    [Solution] nvarchar(255)
);

CREATE TABLE [SilverUserLogin] (
    [LogID] uniqueidentifier NOT NULL PRIMARY KEY,
    [LogDate] datetime,
    [UserID] uniqueidentifier,
    [UserTypeID] uniqueidentifier,
    [ImpersonateID] uniqueidentifier,
    [ClientAddress] nvarchar(255),
    [ServerAddress] nvarchar(255),
    [InstanceID] uniqueidentifier,
    [FrameworkVersion] nvarchar(255),
    [PortalVersion] nvarchar(255),
    [DispatcherUsed] int
);

CREATE TABLE [SilverLogEntry] (
    [LogID] uniqueidentifier NOT NULL PRIMARY KEY,
    [LogDate] datetime,
    [InstanceID] uniqueidentifier,
    [UserID] uniqueidentifier,
    [UserTypeID] uniqueidentifier,
    [ImpersonateID] uniqueidentifier,
    [RawURL] nvarchar(4000),
    [PageRequest] nvarchar(4000),
    [BusinessController] nvarchar(255),
    [BusinessControllerID] nvarchar(255),
    [ClientAddress] nvarchar(255),
    [ServerAddress] nvarchar(255)
);

CREATE TABLE [SilverWebserviceLog] (
    [LogID] uniqueidentifier NOT NULL PRIMARY KEY,
    [LogDate] datetime,
    [InstanceID] uniqueidentifier,
    [ConsumerKeyID] uniqueidentifier,
    [Solution] nvarchar(255),
    [ConsumerUserID] uniqueidentifier,
    [ImpersonateID] uniqueidentifier,
    [BusinessController] nvarchar(255),
    [BusinessControllerID] nvarchar(255),
    [ClientAddress] nvarchar(255),
    [ServerAddress] nvarchar(255),
    [Operation] nvarchar(255),
    [RequestSize] int,
    [ResponseSize] int,
    [ErrorCount] int
);

CREATE TABLE [SilverBusinessEntityAction] (
    [ActionID] uniqueidentifier NOT NULL PRIMARY KEY DEFAULT (lower(hex(randomblob(4)) || '-' || hex(randomblob(2)) || '-4' || substr(hex(randomblob(2)), 2) || '-' || substr('89ab', 1 + (abs(random()) % 4), 1) || substr(hex(randomblob(2)), 2) || '-' || hex(randomblob(6)))),
    [ActionHID] int,
    [ActionDate] datetime,
    [SolutionID] uniqueidentifier,
    [UserID] uniqueidentifier,
    [BusinessController] nvarchar(255),
    [BusinessEntity] nvarchar(255),
    [ID] nvarchar(255),
    [Message] nvarchar(4000),
    [CrudAction] nvarchar(255)
);

CREATE TABLE [SilverTemplate] (
    [TemplateID] uniqueidentifier NOT NULL PRIMARY KEY,
    [TemplateName] nvarchar(255),
    [TemplateHID] int,
    [Description] nvarchar(255),
    [PartnerID] uniqueidentifier,
    [AutoTransfer] int,
    [PublisherID] uniqueidentifier,
    [BusinessSystemID] uniqueidentifier,
    [BusinessSystemVariantID] uniqueidentifier,
    [LineOfBusinessID] uniqueidentifier,
    [ConfigHash] nvarchar(255),
    [DefaultUserTypeID] uniqueidentifier,
    [DefaultLanguageID] uniqueidentifier,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier,
    [PartnerEmail] nvarchar(255),
    [PartnerProfileID] uniqueidentifier,
    [Solutions] int,
    [ActiveUsers] int,
    [InStores] int,
    [RelatedItems] int
);

CREATE TABLE [SilverTemplateBackup] (
    [TemplateBackupID] uniqueidentifier NOT NULL PRIMARY KEY,
    [TemplateID] uniqueidentifier,
    [PackageName] nvarchar(255),
    [PackageData] varbinary,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverTemplateDetail] (
    [TemplateDetailID] uniqueidentifier NOT NULL PRIMARY KEY,
    [TemplateDetailHID] int,
    [TemplateID] uniqueidentifier,
    [LanguageID] uniqueidentifier,
    [Condensed] int,
    [Position] int,
    [Title] nvarchar(255),
    [Header] nvarchar(255),
    [DetailText] nvarchar(4000),
    [ButtonText] nvarchar(255)
);

CREATE TABLE [SilverTemplateLanguage] (
    [TemplateLanguageID] uniqueidentifier NOT NULL PRIMARY KEY,
    [TemplateLanguageHID] int,
    [TemplateID] uniqueidentifier,
    [LanguageID] uniqueidentifier,
    [Active] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier,
    [Code] nvarchar(255),
    [Description] nvarchar(255)
);

CREATE TABLE [SilverTemplatePrice] (
    [TemplatePriceID] uniqueidentifier NOT NULL PRIMARY KEY,
    [TemplateID] uniqueidentifier,
    [CountryID] uniqueidentifier,
    [CurrencyID] uniqueidentifier,
    [UserTypeID] uniqueidentifier,
    [SalesPrice] float,
    [LoginPrice] float,
    [StartUpPrice] float,
    [PricePerMonth] float,
    [TerminationPrice] float,
    [ContractPeriod] int,
    [ProlongationPeriod] int,
    [DisplayPrice] float,
    [PricingText] nvarchar(4000),
    [StartDate] datetime,
    [EndDate] datetime,
    [Active] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverTemplatePublisherItem] (
    [TemplatePublisherItemID] uniqueidentifier NOT NULL PRIMARY KEY,
    [TemplatePublisherItemHID] int,
    [TemplateID] uniqueidentifier,
    [PublisherItemID] uniqueidentifier,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier,
    [Description] nvarchar(255),
    [Active] int
);

CREATE TABLE [SilverSolutionBackup] (
    [SilverSolutionBackupID] uniqueidentifier NOT NULL PRIMARY KEY,
    [SolutionID] uniqueidentifier,
    [PartnerID] uniqueidentifier,
    [BackupDate] datetime DEFAULT (datetime('now', 'localtime')),
    [SolutionFileName] nvarchar(255),
    [SolutionFile] varbinary,
    [BuildingFileName] nvarchar(255),
    [BuildingFile] varbinary,
    [CirclesFileName] nvarchar(255),
    [CirclesFile] varbinary
);

CREATE TABLE [SilverSolutionPartner] (
    [SilverSolutionPartnerID] uniqueidentifier NOT NULL PRIMARY KEY,
    [SolutionID] uniqueidentifier,
    [PartnerID] uniqueidentifier,
    [StartDate] datetime,
    [EndDate] datetime,
    [IsPortalEditor] int,
    [IsSolutionEditor] int,
    [IsDatabaseEditor] int,
    [UserID] uniqueidentifier,
    [UserName] nvarchar(255),
    [Active] int,
    [Blocked] int,
    [SolutionName] nvarchar(255),
    [BaseURL] nvarchar(255)
);

CREATE TABLE [SilverSolutionTransfer] (
    [SolutionTransferID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Solution] nvarchar(255),
    [OldPartnerID] uniqueidentifier,
    [NewPartnerID] uniqueidentifier,
    [TransferDate] datetime,
    [ProcessedDate] datetime,
    [Approved] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverSolutionEliminator] (
    [SolutionEliminatorID] uniqueidentifier NOT NULL PRIMARY KEY,
    [SolutionEliminatorHID] int,
    [Reason] nvarchar(4000),
    [SolutionID] uniqueidentifier,
    [SolutionName] nvarchar(255),
    [PublisherID] uniqueidentifier,
    [PartnerID] uniqueidentifier,
    [OwnerID] uniqueidentifier,
    [Warning] int,
    [WarningDate] datetime,
    [Approved] int,
    [ApprovedDate] datetime,
    [ApprovedBy] uniqueidentifier,
    [Processed] int,
    [ProcessedDate] datetime,
    [FirstUserName] nvarchar(255),
    [FirstUserEmail] nvarchar(255),
    [Users] int,
    [Logins] int,
    [LastLogin] datetime,
    [UsageFee] float,
    [IsTemplate] int,
    [Solutions] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverSolutionDomain] (
    [SolutionDomainID] uniqueidentifier NOT NULL PRIMARY KEY,
    [SolutionID] uniqueidentifier,
    [Domain] nvarchar(255),
    [Identifier] nvarchar(255),
    [InstanceID] uniqueidentifier,
    [ServerAddress] nvarchar(255),
    [StartDate] datetime,
    [EndDate] datetime,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier,
    [SolutionName] nvarchar(255)
);

CREATE TABLE [SilverRecoder] (
    [RecodeID] uniqueidentifier NOT NULL PRIMARY KEY,
    [SolutionID] uniqueidentifier,
    [OldName] nvarchar(255),
    [NewName] nvarchar(255),
    [PartnerID] uniqueidentifier,
    [RecodeDate] datetime,
    [Processed] int,
    [ProcessDate] datetime,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverUserRemark] (
    [UserRemarkID] uniqueidentifier NOT NULL PRIMARY KEY,
    [UserRemarkHID] int,
    [SolutionID] uniqueidentifier,
    [UserID] uniqueidentifier,
    [Remarks] nvarchar(4000),
    [Response] nvarchar(4000)
);

CREATE TABLE [SilverMessageType] (
    [MessageTypeID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Code] nvarchar(255),
    [Description] nvarchar(255),
    [AllowOptOut] int,
    [AllowIgnoreOptOut] int,
    [PartnerCanCreate] int,
    [UserCanCreate] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverMessage] (
    [MessageID] uniqueidentifier NOT NULL PRIMARY KEY,
    [MessageHID] int,
    [PublisherID] uniqueidentifier,
    [MessageTypeID] uniqueidentifier,
    [SenderID] uniqueidentifier,
    [Subject] nvarchar(255),
    [MessageText] nvarchar(4000),
    [MoreInfoURL] nvarchar(255),
    [SocialURL] nvarchar(255),
    [VideoURL] nvarchar(255),
    [IgnoreOptOut] int,
    [AllowReplies] int,
    [AllowShare] int,
    [PublishDate] datetime,
    [ExpirationDate] datetime,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier,
    [ProcessStatus] nvarchar(255),
    [Deletable] int
);

CREATE TABLE [SilverMessageRecipient] (
    [MessageRecipientID] uniqueidentifier NOT NULL PRIMARY KEY,
    [MessageRecipientHID] int,
    [MessageTypeID] uniqueidentifier,
    [MessageID] uniqueidentifier,
    [PublisherID] uniqueidentifier,
    [TemplateID] uniqueidentifier,
    [SolutionID] uniqueidentifier,
    [InternalUsers] int,
    [ExternalUsers] int,
    [UserTypeID] uniqueidentifier,
    [UserGroupID] uniqueidentifier,
    [UserLevelID] uniqueidentifier,
    [UserID] uniqueidentifier,
    [Approved] int,
    [ApprovedDate] datetime,
    [ApprovedBy] uniqueidentifier,
    [Revoked] int,
    [RevokedDate] datetime,
    [RevokedBy] uniqueidentifier,
    [Generated] int,
    [GeneratedDate] datetime,
    [Processed] int,
    [ProcessedDate] datetime
);

CREATE TABLE [SilverMessageNotification] (
    [NotificationID] uniqueidentifier NOT NULL PRIMARY KEY,
    [NotificationHID] int,
    [MessageRecipientID] uniqueidentifier,
    [MessageID] uniqueidentifier,
    [RecipientID] uniqueidentifier,
    [ManualShare] int,
    [MarkedAsRead] int,
    [MarkedAsReadDate] datetime,
    [PublisherID] uniqueidentifier,
    [MessageTypeID] uniqueidentifier,
    [SenderID] uniqueidentifier,
    [Subject] nvarchar(255),
    [MessageText] nvarchar(4000),
    [MoreInfoURL] nvarchar(255),
    [SocialURL] nvarchar(255),
    [VideoURL] nvarchar(255),
    [IgnoreOptOut] int,
    [AllowReplies] int,
    [AllowShare] int,
    [PublishDate] datetime,
    [ExpirationDate] datetime,
    [ProfileName] nvarchar(255),
    [Introduction] nvarchar(4000),
    [Email] nvarchar(255)
);

CREATE TABLE [SilverMessageReply] (
    [MessageReplyID] uniqueidentifier NOT NULL PRIMARY KEY,
    [MessageReplyHID] int,
    [MessageID] uniqueidentifier,
    [ReplyText] nvarchar(4000),
    [ReplyBy] uniqueidentifier,
    [Private] int,
    [Suspended] int,
    [ProfileName] nvarchar(255),
    [Introduction] nvarchar(4000),
    [Email] nvarchar(255)
);

CREATE TABLE [SilverProfile] (
    [ProfileID] uniqueidentifier NOT NULL PRIMARY KEY,
    [ProfileHID] int,
    [ProfileName] nvarchar(255),
    [Password] nvarchar(255),
    [Email] nvarchar(255) COLLATE NOCASE,
    [Introduction] nvarchar(4000),
    [AboutMe] nvarchar(4000),
    [ProfileURL] nvarchar(255),
    [BusinessSystemID] uniqueidentifier,
    [LineOfBusinessID] uniqueidentifier,
    [Active] int,
    [PasswordReset] uniqueidentifier,
    [PasswordResetDate] datetime,
    [RefreshToken] uniqueidentifier,
    [RefreshTokenExpirationDate] datetime,
    [IsPartner] int,
    [IsProfileComplete] int
);

CREATE TABLE [SilverStore] (
    [SilverStoreID] uniqueidentifier NOT NULL PRIMARY KEY,
    [SilverStoreHID] int,
    [Name] nvarchar(255),
    [ExternalURL] nvarchar(255),
    [PublisherID] uniqueidentifier,
    [StartDate] datetime,
    [EndDate] datetime,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier,
    [Active] int,
    [Templates] int,
    [Items] int
);

CREATE TABLE [SilverStoreTemplate] (
    [SilverStoreTemplateID] uniqueidentifier NOT NULL PRIMARY KEY,
    [SilverStoreTemplateHID] int,
    [SilverStoreID] uniqueidentifier,
    [SilverTemplateID] uniqueidentifier,
    [DeployURL] nvarchar(255),
    [Title] nvarchar(255),
    [Introduction] nvarchar(4000),
    [USPHeader] nvarchar(255),
    [USPText] nvarchar(4000),
    [USP01] nvarchar(255),
    [USP02] nvarchar(255),
    [USP03] nvarchar(255),
    [USP04] nvarchar(255),
    [USP05] nvarchar(255),
    [DetailsHeader] nvarchar(255),
    [FunctionalitiesHeader] nvarchar(255),
    [StorePublisherApproved] int,
    [StorePublisherApprovedDate] datetime,
    [TemplatePublisherApproved] int,
    [TemplatePublisherApprovedDate] datetime,
    [AvailableFrom] datetime,
    [AvailableTo] datetime,
    [HighLighted] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier,
    [BusinessSystemID] uniqueidentifier,
    [BusinessSystemVariantID] uniqueidentifier,
    [LineOfBusinessID] uniqueidentifier,
    [PublisherID] uniqueidentifier
);

CREATE TABLE [SilverStoreLog] (
    [LogID] uniqueidentifier NOT NULL PRIMARY KEY,
    [LogDate] datetime,
    [InstanceID] uniqueidentifier,
    [ProfileID] uniqueidentifier,
    [UserID] uniqueidentifier,
    [StoreID] uniqueidentifier,
    [TemplateID] uniqueidentifier,
    [ItemID] uniqueidentifier,
    [BusinessSystemID] uniqueidentifier,
    [BusinessSystemVariantID] uniqueidentifier,
    [LineOfBusinessID] uniqueidentifier,
    [CategoryID] uniqueidentifier,
    [OptionID] uniqueidentifier,
    [RawURL] nvarchar(4000),
    [PageRequest] nvarchar(4000),
    [ClientAddress] nvarchar(255),
    [ServerAddress] nvarchar(255)
);

CREATE TABLE [SilverBusinessSystem] (
    [BusinessSystemID] uniqueidentifier NOT NULL PRIMARY KEY,
    [BusinessSystemTypeID] uniqueidentifier,
    [Code] nvarchar(255),
    [Description] nvarchar(255),
    [Active] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverBusinessSystemTool] (
    [BusinessSystemToolID] uniqueidentifier NOT NULL PRIMARY KEY,
    [ToolCategoryID] uniqueidentifier,
    [Code] nvarchar(255),
    [Description] nvarchar(255),
    [OrganizationID] uniqueidentifier,
    [UseForReporting] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverBusinessSystemType] (
    [BusinessSystemTypeID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Code] nvarchar(255),
    [Description] nvarchar(255),
    [Active] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverBusinessSystemVariant] (
    [BusinessSystemVariantID] uniqueidentifier NOT NULL PRIMARY KEY,
    [BusinessSystemID] uniqueidentifier,
    [Code] nvarchar(255),
    [Description] nvarchar(255),
    [CountryID] uniqueidentifier,
    [Active] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverLineOfBusiness] (
    [LineOfBusinessID] uniqueidentifier NOT NULL PRIMARY KEY,
    [Code] nvarchar(255),
    [Description] nvarchar(255),
    [Active] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverInstance] (
    [InstanceID] uniqueidentifier NOT NULL PRIMARY KEY,
    [InstanceNumber] nvarchar(255),
    [InstanceTypeID] uniqueidentifier,
    [InstanceKey] nvarchar(255),
    [IssueDate] datetime,
    [GeneratedBy] uniqueidentifier,
    [Description] nvarchar(255),
    [ServerName] nvarchar(255),
    [VirtualDirectory] nvarchar(255),
    [BaseURL] nvarchar(255),
    [MemoText] nvarchar(4000),
    [ReceiverURL] nvarchar(255),
    [PublisherID] uniqueidentifier,
    [PartnerID] uniqueidentifier,
    [Active] int,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverConsumerKey] (
    [ConsumerKeyID] uniqueidentifier NOT NULL PRIMARY KEY,
    [ConsumerKeyHID] int,
    [SolutionID] uniqueidentifier,
    [ConsumerUserID] uniqueidentifier,
    [ImpersonateUserID] uniqueidentifier,
    [Description] nvarchar(255),
    [StartDate] datetime,
    [EndDate] datetime,
    [BusinessController] nvarchar(255),
    [AllowRead] int,
    [AllowWrite] int,
    [ConsumerKey] uniqueidentifier,
    [Notes] nvarchar(4000),
    [Created] datetime,
    [CreaetedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier,
    [Active] int,
    [SolutionName] nvarchar(255),
    [ConsumerUserName] nvarchar(255),
    [ImpersonateUserName] nvarchar(255)
);

CREATE TABLE [PartnerIndicator] (
    [PartnerID] uniqueidentifier NOT NULL PRIMARY KEY,
    [UserID] uniqueidentifier,
    [ProfileID] uniqueidentifier,
    [UserName] nvarchar(255),
    [PortalTemplates] int,
    [PortalsDirect] int,
    [PortalsIndirect] int,
    [InternalUsersActive] int,
    [ExternalUsersActive] int,
    [ConsumerUsersActive] int,
    [TotalLoginsLastMonthInternal] int,
    [TotalLoginsLastMonthExternal] int,
    [TotalLoginsThisMonthInternal] int,
    [TotalLoginsThisMonthExternal] int,
    [WebserviceDataLastMonth] int,
    [WebserviceDataThisMonth] int,
    [BusinessCases] int,
    [OpportunityFollowUp] int,
    [PortalsInTrialPeriod] int,
    [PortalsNoActivity] int,
    [ScheduledMessages] int,
    [InboxMessages] int,
    [ActiveThreads] int,
    [InstanceNumber] nvarchar(255)
);

CREATE TABLE [SilverPublisher] (
    [SilverPublisherID] uniqueidentifier NOT NULL PRIMARY KEY,
    [SilverPublisherHID] int,
    [OrganizationID] uniqueidentifier,
    [PublisherName] nvarchar(255),
    [CountryID] uniqueidentifier,
    [StartDate] datetime,
    [EndDate] datetime,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverPublisherItem] (
    [SilverPublisherItemID] uniqueidentifier NOT NULL PRIMARY KEY,
    [SilverPublisherItemHID] int,
    [SilverPublisherID] uniqueidentifier,
    [ItemTypeID] uniqueidentifier,
    [ItemCode] nvarchar(255),
    [ItemTitle] nvarchar(255),
    [Description] nvarchar(255),
    [PricingText] nvarchar(4000),
    [SalesPrice] float,
    [StartUpPrice] float,
    [PricePerMonth] float,
    [AvailableFrom] datetime,
    [AvailableTo] datetime,
    [ItemUrl] nvarchar(255),
    [MemoField] nvarchar(4000),
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier
);

CREATE TABLE [SilverPublisherLink] (
    [SilverPublisherLinkID] uniqueidentifier NOT NULL PRIMARY KEY,
    [SilverPublisherLinkHID] int,
    [PublisherID] uniqueidentifier,
    [IsMainPublisher] int,
    [UserID] uniqueidentifier,
    [StartDate] datetime,
    [EndDate] datetime,
    [Created] datetime,
    [CreatedBy] uniqueidentifier,
    [Modified] datetime,
    [ModifiedBy] uniqueidentifier,
    [Active] int,
    [MainActive] int,
    [PartnerID] uniqueidentifier
);

-- One row a solution: its default access controllers (the first active one of each type, the
-- default one first) and the group and level of its template's default user type.
CREATE VIEW [vwSolutionDefault] AS
SELECT s.[SolutionID], s.[SolutionName], s.[Realm], s.[MinPasswordLength],
    (SELECT a.[AccessControllerID] FROM [SilverAccessController] a WHERE a.[Solution] = s.[SolutionName] AND a.[AccessControllerType] = 'I' AND a.[Active] = 1 ORDER BY a.[UseAsDefault] DESC LIMIT 1) AS [InternalAccessControllerID],
    (SELECT a.[AccessControllerID] FROM [SilverAccessController] a WHERE a.[Solution] = s.[SolutionName] AND a.[AccessControllerType] = 'E' AND a.[Active] = 1 ORDER BY a.[UseAsDefault] DESC LIMIT 1) AS [ExternalAccessControllerID],
    (SELECT a.[AccessControllerID] FROM [SilverAccessController] a WHERE a.[Solution] = s.[SolutionName] AND a.[AccessControllerType] = 'C' AND a.[Active] = 1 ORDER BY a.[UseAsDefault] DESC LIMIT 1) AS [ConsumerAccessControllerID],
    (SELECT t.[SilverUserTypeID] FROM [SilverUserType] t WHERE t.[TemplateID] = s.[TemplateID] AND t.[IsDefault] = 1 LIMIT 1) AS [DefaultUserTypeID],
    (SELECT t.[UserGroupID] FROM [SilverUserType] t WHERE t.[TemplateID] = s.[TemplateID] AND t.[IsDefault] = 1 LIMIT 1) AS [DefaultUserGroupID],
    (SELECT t.[UserLevelID] FROM [SilverUserType] t WHERE t.[TemplateID] = s.[TemplateID] AND t.[IsDefault] = 1 LIMIT 1) AS [DefaultUserLevelID]
FROM [SilverSolution] s;

-- A user as the code reads it: Expired when its ExpirationDate has passed, Active when neither blocked
-- nor expired, both worked out when the row is read; writes go to SilverUserRecord.
-- The store numbers users and solutions (UserHID, SolutionHID), and a new user takes the type and
-- business controller of its access controller when it names none itself.
-- A new solution is neither deleted nor locked for editing.
CREATE VIEW [SilverUser] AS
SELECT
    [SilverUserID], [Solution], [AccessControllerID], [UserName], [Password], [Email], [Mobile], [Blocked],
    [ChangePassword], [PasswordReset], [PasswordResetDate], [ExpirationDate], [UserControllerID],
    [RefreshToken], [RefreshTokenExpirationDate], [PartnerID], [ProfileID], [UserTypeID], [UserGroupID],
    [UserLevelID], [InAppNotifications], [LanguageCode], [UserKey], [UseTwoStepVerification], [Created],
    [CreatedBy], [Modified], [ModifiedBy], [AccessControllerType], [BusinessController],
    COALESCE([Blocked], 0) = 0 AND NOT COALESCE([ExpirationDate] <= datetime('now', 'localtime'), 0) AS [Active],
    COALESCE([ExpirationDate] <= datetime('now', 'localtime'), 0) AS [Expired], [BaseURL], [IsPartner],
    [BusinessSystemID], [LineOfBusinessID], [HasEditorLicense], [TwoStepVerificationMethod], [UserHID]
FROM [SilverUserRecord];

CREATE TRIGGER [SilverUser_Insert] INSTEAD OF INSERT ON [SilverUser]
BEGIN
    INSERT INTO [SilverUserRecord] (
        [SilverUserID], [Solution], [AccessControllerID], [UserName], [Password], [Email], [Mobile], [Blocked],
        [ChangePassword], [PasswordReset], [PasswordResetDate], [ExpirationDate], [UserControllerID],
        [RefreshToken], [RefreshTokenExpirationDate], [PartnerID], [ProfileID], [UserTypeID], [UserGroupID],
        [UserLevelID], [InAppNotifications], [LanguageCode], [UserKey], [UseTwoStepVerification], [Created],
        [CreatedBy], [Modified], [ModifiedBy], [AccessControllerType], [BusinessController], [BaseURL],
        [IsPartner], [BusinessSystemID], [LineOfBusinessID], [HasEditorLicense], [TwoStepVerificationMethod],
        [UserHID])
    VALUES (
        NEW.[SilverUserID], NEW.[Solution], NEW.[AccessControllerID], NEW.[UserName], NEW.[Password],
        NEW.[Email], NEW.[Mobile], NEW.[Blocked], NEW.[ChangePassword], NEW.[PasswordReset],
        NEW.[PasswordResetDate], NEW.[ExpirationDate], NEW.[UserControllerID], NEW.[RefreshToken],
        NEW.[RefreshTokenExpirationDate], NEW.[PartnerID], NEW.[ProfileID], NEW.[UserTypeID],
        NEW.[UserGroupID], NEW.[UserLevelID], NEW.[InAppNotifications], NEW.[LanguageCode], NEW.[UserKey],
        NEW.[UseTwoStepVerification], NEW.[Created], NEW.[CreatedBy], NEW.[Modified], NEW.[ModifiedBy],
        COALESCE(NEW.[AccessControllerType], (SELECT [AccessControllerType] FROM [SilverAccessController] WHERE [AccessControllerID] = NEW.[AccessControllerID])),
        COALESCE(NEW.[BusinessController], (SELECT [BusinessController] FROM [SilverAccessController] WHERE [AccessControllerID] = NEW.[AccessControllerID])),
        NEW.[BaseURL], NEW.[IsPartner], NEW.[BusinessSystemID], NEW.[LineOfBusinessID], NEW.[HasEditorLicense],
        NEW.[TwoStepVerificationMethod], 
        COALESCE(NEW.[UserHID], (SELECT COALESCE(MAX([UserHID]), 0) + 1 FROM [SilverUserRecord])));
END;

CREATE TRIGGER [SilverUser_Update] INSTEAD OF UPDATE ON [SilverUser]
BEGIN
    UPDATE [SilverUserRecord] SET
        [SilverUserID] = NEW.[SilverUserID], [Solution] = NEW.[Solution],
        [AccessControllerID] = NEW.[AccessControllerID], [UserName] = NEW.[UserName],
        [Password] = NEW.[Password], [Email] = NEW.[Email], [Mobile] = NEW.[Mobile], [Blocked] = NEW.[Blocked],
        [ChangePassword] = NEW.[ChangePassword], [PasswordReset] = NEW.[PasswordReset],
        [PasswordResetDate] = NEW.[PasswordResetDate], [ExpirationDate] = NEW.[ExpirationDate],
        [UserControllerID] = NEW.[UserControllerID], [RefreshToken] = NEW.[RefreshToken],
        [RefreshTokenExpirationDate] = NEW.[RefreshTokenExpirationDate], [PartnerID] = NEW.[PartnerID],
        [ProfileID] = NEW.[ProfileID], [UserTypeID] = NEW.[UserTypeID], [UserGroupID] = NEW.[UserGroupID],
        [UserLevelID] = NEW.[UserLevelID], [InAppNotifications] = NEW.[InAppNotifications],
        [LanguageCode] = NEW.[LanguageCode], [UserKey] = NEW.[UserKey],
        [UseTwoStepVerification] = NEW.[UseTwoStepVerification], [Created] = NEW.[Created],
        [CreatedBy] = NEW.[CreatedBy], [Modified] = NEW.[Modified], [ModifiedBy] = NEW.[ModifiedBy],
        [AccessControllerType] = NEW.[AccessControllerType], [BusinessController] = NEW.[BusinessController],
        [BaseURL] = NEW.[BaseURL], [IsPartner] = NEW.[IsPartner], [BusinessSystemID] = NEW.[BusinessSystemID],
        [LineOfBusinessID] = NEW.[LineOfBusinessID], [HasEditorLicense] = NEW.[HasEditorLicense],
        [TwoStepVerificationMethod] = NEW.[TwoStepVerificationMethod], [UserHID] = NEW.[UserHID]
    WHERE [SilverUserID] = OLD.[SilverUserID];
END;

CREATE TRIGGER [SilverUser_Delete] INSTEAD OF DELETE ON [SilverUser]
BEGIN
    DELETE FROM [SilverUserRecord] WHERE [SilverUserID] = OLD.[SilverUserID];
END;

CREATE TRIGGER [SilverSolution_Insert] AFTER INSERT ON [SilverSolution]
BEGIN
    UPDATE [SilverSolution] SET [SolutionHID] = COALESCE(NEW.[SolutionHID], NEW.rowid), [Deleted] = COALESCE(NEW.[Deleted], 0),
        [InEditMode] = COALESCE(NEW.[InEditMode], 0) WHERE rowid = NEW.rowid;
END;

-- A solution's domain is found by the solution's name, which the store takes from its solution.
CREATE TRIGGER [SilverSolutionDomain_Insert] AFTER INSERT ON [SilverSolutionDomain] WHEN NEW.[SolutionName] IS NULL
BEGIN
    UPDATE [SilverSolutionDomain] SET [SolutionName] = (SELECT [SolutionName] FROM [SilverSolution] WHERE [SolutionID] = NEW.[SolutionID]) WHERE rowid = NEW.rowid;
END;

-- The store hands a message to its recipients: a recipient row (the internal and/or external users of a
-- solution, or the users of one type in the solutions of a template) gives each such user a notification
-- that holds the message.
CREATE TRIGGER [SilverMessageRecipient_Insert] AFTER INSERT ON [SilverMessageRecipient]
BEGIN
    INSERT INTO [SilverMessageNotification] ([NotificationID], [MessageRecipientID], [MessageID], [RecipientID], [MarkedAsRead],
        [PublisherID], [MessageTypeID], [SenderID], [Subject], [MessageText], [MoreInfoURL], [SocialURL], [VideoURL],
        [IgnoreOptOut], [AllowReplies], [AllowShare], [PublishDate], [ExpirationDate])
    SELECT lower(hex(randomblob(4)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(2)) || '-' || hex(randomblob(6))),
        NEW.[MessageRecipientID], m.[MessageID], u.[SilverUserID], 0,
        m.[PublisherID], m.[MessageTypeID], m.[SenderID], m.[Subject], m.[MessageText], m.[MoreInfoURL], m.[SocialURL], m.[VideoURL],
        m.[IgnoreOptOut], m.[AllowReplies], m.[AllowShare], m.[PublishDate], m.[ExpirationDate]
    FROM [SilverMessage] m, [SilverUser] u
    WHERE m.[MessageID] = NEW.[MessageID]
        AND ((u.[Solution] = (SELECT [SolutionName] FROM [SilverSolution] WHERE [SolutionID] = NEW.[SolutionID])
                AND ((NEW.[InternalUsers] = 1 AND u.[AccessControllerType] = 'I') OR (NEW.[ExternalUsers] = 1 AND u.[AccessControllerType] = 'E')))
            OR (u.[UserTypeID] = NEW.[UserTypeID] AND u.[Solution] IN (SELECT [SolutionName] FROM [SilverSolution] WHERE [TemplateID] = NEW.[TemplateID])));
END;

-- A user's preference carries the code and description of its preference.
CREATE TRIGGER [SilverUserPreference_Insert] AFTER INSERT ON [SilverUserPreference] WHEN NEW.[Code] IS NULL
BEGIN
    UPDATE [SilverUserPreference] SET [Code] = (SELECT [Code] FROM [SilverPreference] WHERE [PreferenceID] = NEW.[PreferenceID]),
        [Description] = (SELECT [Description] FROM [SilverPreference] WHERE [PreferenceID] = NEW.[PreferenceID]) WHERE rowid = NEW.rowid;
END;

-- Seed: the sample solution, its template, its access controller for internal users (the Employee
-- controller of xml/Sample.xml) and a default user type with its group and level.
INSERT INTO [SilverTemplate] ([TemplateID], [TemplateName], [Description]) VALUES
    ('cb6a5f93-74f2-4785-a03c-c0ff34c6b46a', 'Sample', 'Template of the sample solution');
INSERT INTO [SilverSolution] ([SolutionID], [SolutionName], [Description], [TemplateID], [Active], [Deleted], [InEditMode], [MinPasswordLength]) VALUES
    ('de7fc6a3-e71d-4c73-9588-998d67bf38a2', 'Sample', 'Sample solution', 'cb6a5f93-74f2-4785-a03c-c0ff34c6b46a', 1, 0, 0, 8);
INSERT INTO [SilverAccessController] ([AccessControllerID], [AccessControllerType], [Solution], [BusinessController], [BusinessControllerLookupName], [Active], [UseAsDefault]) VALUES
    ('d67f005e-e282-4778-b3c0-8d203aed2ec0', 'I', 'Sample', 'Employee', 'Employees', 1, 1);
INSERT INTO [SilverUserGroup] ([SilverUserGroupID], [Code], [Description]) VALUES
    ('5e442509-0b96-4dca-93a6-3b160d705898', 'STAFF', 'Staff');
INSERT INTO [SilverUserLevel] ([SilverUserLevelID], [Code], [Description]) VALUES
    ('e1b7260a-122c-4b0c-94ca-9cf37dc494b7', 'BASIC', 'Basic');
INSERT INTO [SilverUserType] ([SilverUserTypeID], [TemplateID], [Code], [Description], [AccessControllerType], [UserGroupID], [UserLevelID], [Active], [IsDefault]) VALUES
    ('f3a8c9d9-b744-4022-998e-3d1971eb53c0', 'cb6a5f93-74f2-4785-a03c-c0ff34c6b46a', 'EMPLOYEE', 'Employee', 'I', '5e442509-0b96-4dca-93a6-3b160d705898', 'e1b7260a-122c-4b0c-94ca-9cf37dc494b7', 1, 1);
