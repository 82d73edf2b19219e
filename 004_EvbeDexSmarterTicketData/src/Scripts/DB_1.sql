CREATE TABLE [dbo].[SmarterTicket_Constants] (
	[PK] [int] NOT NULL,
	[VersionNumber] [int] NOT NULL,
	[VersionDescription] [nvarchar] (255) NOT NULL,
	CONSTRAINT [PK_SmarterTicket_Constants] PRIMARY KEY ([PK])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_GlobalSettings] (
	[SettingName] [nvarchar] (100) NOT NULL,
	[SettingValue] [ntext] NOT NULL,
	CONSTRAINT [PK_SmarterTicket_GlobalSettings] PRIMARY KEY ([SettingName])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_Agent] (
	[AgentID] [int] IDENTITY (1, 1) NOT NULL,
	[IsAdministrator] [bit] NOT NULL,
	[UserName] [nvarchar] (255) NOT NULL,
	[Password] [nvarchar] (255) NOT NULL,
	[RealName] [nvarchar] (255) NOT NULL,
	[Signature] [ntext] NOT NULL,
	[AlertAddress] [nvarchar] (255) NOT NULL,
	[ShowSidebarHelp] [bit] NOT NULL,
	[RefreshRate_minutes] [int] NOT NULL,
	[WebActive] [bit] NOT NULL,
	[IsPrimaryAdmin] [bit] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	[DeletionDate] [datetime] NULL,
	[LastActive] [datetime] NULL,
	[SignatureIsHtml] [bit] NOT NULL,
	[MonitorEnabled] [bit] NOT NULL,
	[MonitorEmailAddress] [nvarchar] (255) NOT NULL,
	[ForwardingAddress] [nvarchar] (255) NULL,
	[ForwardingEnabled] [bit] NOT NULL,
	[IsLDAPAuthenticated] [bit] NOT NULL,
	[LDAPDomain] [nvarchar] (255) NULL,
	CONSTRAINT [PK_SmarterTicket_Agent] PRIMARY KEY ([AgentID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_AgentSettings] (
	[AgentID] [int] NOT NULL,
	[SettingName] [nvarchar] (100) NOT NULL,
	[SettingValue] [ntext] NOT NULL,
	CONSTRAINT [PK_SmarterTicket_AgentSettings] PRIMARY KEY ([AgentID], [SettingName])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_AgentLog] (
	[AgentLogID] [int] IDENTITY (1, 1) NOT NULL,
	[AgentID] [int] NOT NULL,
	[InTime] [datetime] NOT NULL,
	[OutTime] [datetime] NULL,
	[IsWeb] [bit] NOT NULL,
	[GroupID] [int] NULL,
	CONSTRAINT [PK_SmarterTicket_AgentLog] PRIMARY KEY ([AgentLogID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_Department] (
	[DepartmentID] [int] IDENTITY (1, 1) NOT NULL,
	[DepartmentName] [nvarchar] (255) NOT NULL,
	[FrontLineGroupID] [int] NULL,
	[VisibleToCustomers] [bit] NOT NULL,
	[EmailAddress] [nvarchar] (255) NULL,
	[EmailServer] [nvarchar] (255) NULL,
	[EmailUserName] [nvarchar] (255) NULL,
	[EmailPassword] [nvarchar] (255) NULL,
	[AutoRespMessage] [ntext] NOT NULL,
	[AutoRespTime_min] [int] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	[DeletionDate] [datetime] NULL,
	[UseSmtpAuth] [bit] NOT NULL,
	[DontAutorespond] [bit] NOT NULL,
	[ShowInSubmitTicket] [bit] NOT NULL,
	[EmailSMTPServer] [nvarchar] (255) NULL,
	[EmailFriendlyName] [nvarchar] (255) NULL,
	[AllowNewPopTickets] [bit] NULL,
	CONSTRAINT [PK_SmarterTicket_Department] PRIMARY KEY ([DepartmentID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_AgentGroup] (
	[GroupID] [int] IDENTITY (1, 1) NOT NULL,
	[GroupName] [nvarchar] (255) NOT NULL,
	[GroupDescription] [nvarchar] (1000) NOT NULL,
	[DepartmentID] [int] NOT NULL,
	[IsDeleted] [bit] NOT NULL,
	[DeletionDate] [datetime] NULL,
	[GroupAlertAddress] [nvarchar] (255) NOT NULL,
	[GroupAlertOption] [smallint] NOT NULL,
	CONSTRAINT [PK_SmarterTicket_AgentGroup] PRIMARY KEY ([GroupID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_GroupAgentRelation] (
	[AgentID] [int] NOT NULL,
	[GroupID] [int] NOT NULL,
	[Weight] [int] NOT NULL,
	[IsActive] [bit] NOT NULL,
	[IdleLogoffMinutes] [int] NULL,
	[IdleShouldHandoff] [bit] NOT NULL,
	[IdleShouldAlertAdmin] [bit] NOT NULL,
	CONSTRAINT [PK_SmarterTicket_GroupAgentRelation] PRIMARY KEY ([AgentID], [GroupID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_IssueClass] (
	[IssueClassID] [int] IDENTITY (1, 1) NOT NULL,
	[Description] [nvarchar] (255) NOT NULL,
	[GroupID] [int] NULL,
	[PriorityLevel] [int] NULL,
	CONSTRAINT [PK_SmarterTicket_IssueClass] PRIMARY KEY ([IssueClassID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_PredefinedResponse] (
	[PredefinedResponseID] [int] IDENTITY (1, 1) NOT NULL,
	[AgentID] [int] NULL,
	[DepartmentID] [int] NULL,
	[Name] [nvarchar] (255) NOT NULL,
	[BodyText] [ntext] NOT NULL,
	[IsHtml] [bit] NOT NULL,
	[CategoryName] [nvarchar] (255) NULL,
	CONSTRAINT [PK_SmarterTicket_PredefinedResponse] PRIMARY KEY ([PredefinedResponseID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_Ticket] (
	[TicketID] [int] IDENTITY (1, 1) NOT NULL,
	[TicketNumber] [nvarchar] (50) NOT NULL,
	[OpenDate] [datetime] NOT NULL,
	[IsOpen] [bit] NOT NULL,
	[GroupID] [int] NULL,
	[AgentID] [int] NULL,
	[OriginalGroupID] [int] NULL,
	[OriginalAgentID] [int] NULL,
	[ResponseTime_Sec] [int] NOT NULL,
	[Subject] [nvarchar] (1000) NOT NULL,
	[FromAddress] [nvarchar] (1000) NOT NULL,
	[WaitingOnCustomer] [bit] NOT NULL,
	[InitialCloseTime] [datetime] NULL,
	[IsPinned] [bit] NOT NULL,
	[DeletedDate] [datetime] NULL,
	[DeletedAgentID] [int] NULL,
	[PriorityLevel] [int] NOT NULL,
	CONSTRAINT [PK_SmarterTicket_Ticket] PRIMARY KEY ([TicketNumber]),
	CONSTRAINT [UX_SmarterTicket_Ticket_TicketID] UNIQUE ([TicketID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_Reply] (
	[ReplyID] [bigint] IDENTITY (1, 1) NOT NULL,
	[TicketNumber] [nvarchar] (50) NOT NULL,
	[AgentID] [int] NULL,
	[ReceiveTime] [datetime] NOT NULL,
	[Subject] [nvarchar] (1000) NOT NULL,
	[BodyText] [ntext] NOT NULL,
	[BodyHtml] [ntext] NOT NULL,
	[FromAddress] [nvarchar] (1000) NOT NULL,
	[ToCustomer] [bit] NOT NULL,
	[FullMimeText] [ntext] NOT NULL,
	[ToAddress] [nvarchar] (1024) NOT NULL,
	[FromCustomer] [bit] NOT NULL,
	[InitialFromCustomer] [bit] NOT NULL,
	[FullMimeCompressionMethod] [int] NOT NULL,
	[FullMimeData] [image] NULL,
	CONSTRAINT [PK_SmarterTicket_Reply] PRIMARY KEY ([ReplyID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_Attachment] (
	[AttachmentID] [int] IDENTITY (1, 1) NOT NULL,
	[ReplyID] [bigint] NOT NULL,
	[FileName] [nvarchar] (255) NOT NULL,
	[FileNamePrefix] [nvarchar] (50) NULL,
	[ContentID] [nvarchar] (255) NULL,
	CONSTRAINT [PK_SmarterTicket_Attachment] PRIMARY KEY ([AttachmentID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_TicketNote] (
	[TicketNumber] [nvarchar] (50) NOT NULL,
	[NoteText] [ntext] NULL,
	CONSTRAINT [PK_SmarterTicket_TicketNote] PRIMARY KEY ([TicketNumber])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_TicketResolution] (
	[TicketNumber] [nvarchar] (50) NOT NULL,
	[ResolutionText] [ntext] NULL,
	CONSTRAINT [PK_SmarterTicket_TicketResolution] PRIMARY KEY ([TicketNumber])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_TicketRead] (
	[TicketID] [int] NOT NULL,
	[AgentID] [int] NOT NULL,
	CONSTRAINT [PK_SmarterTicket_TicketRead] PRIMARY KEY ([TicketID], [AgentID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_TicketLog] (
	[LogID] [bigint] IDENTITY (1, 1) NOT NULL,
	[TicketNumber] [nvarchar] (50) NOT NULL,
	[DateTime] [datetime] NOT NULL,
	[Category] [nvarchar] (100) NOT NULL,
	[Description] [ntext] NOT NULL,
	[Transfer_ToAgentID] [int] NULL,
	[Transfer_FromAgentID] [int] NULL,
	[Transfer_ToGroupID] [int] NULL,
	[Transfer_FromGroupID] [int] NULL,
	[Transfer_Note] [ntext] NULL,
	[IsHandOff] [bit] NOT NULL,
	CONSTRAINT [PK_SmarterTicket_TicketLog] PRIMARY KEY ([LogID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_ActionLog] (
	[ActionLogID] [int] IDENTITY (1, 1) NOT NULL,
	[TicketNumber] [nvarchar] (50) NOT NULL,
	[AgentID] [int] NULL,
	[GroupID] [int] NULL,
	[IsTransfer] [bit] NOT NULL,
	[IsReply] [bit] NOT NULL,
	[IsClose] [bit] NOT NULL,
	[IsHandOff] [bit] NOT NULL,
	[StartTime] [datetime] NOT NULL,
	[EndTime] [datetime] NULL,
	CONSTRAINT [PK_SmarterTicket_ActionLog] PRIMARY KEY ([ActionLogID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_MicroStats] (
	[TicketID] [int] NULL,
	[AgentID] [int] NULL,
	[GroupID] [int] NULL,
	[EventTime] [datetime] NOT NULL,
	[EventCode] [smallint] NOT NULL
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_KBCategory] (
	[CategoryID] [int] IDENTITY (1, 1) NOT NULL,
	[ParentCategoryID] [int] NULL,
	[Title] [nvarchar] (255) NOT NULL,
	[DisplayOrder] [int] NOT NULL,
	[Private] [bit] NOT NULL,
	CONSTRAINT [PK_SmarterTicket_KBCategory] PRIMARY KEY ([CategoryID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_KBArticle] (
	[ArticleID] [int] IDENTITY (1, 1) NOT NULL,
	[CategoryID] [int] NULL,
	[DisplayOrder] [int] NOT NULL,
	[Subject] [nvarchar] (1000) NOT NULL,
	[Author] [nvarchar] (255) NOT NULL,
	[Body] [ntext] NOT NULL,
	[Views] [int] NOT NULL,
	[DateCreated] [datetime] NOT NULL,
	[DateModified] [datetime] NOT NULL,
	[Private] [bit] NOT NULL,
	[OtherKeywords] [nvarchar] (1000) NOT NULL,
	CONSTRAINT [PK_SmarterTicket_KBArticle] PRIMARY KEY ([ArticleID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_KBSearch] (
	[KBSearchID] [int] IDENTITY (1, 1) NOT NULL,
	[SearchDate] [datetime] NOT NULL,
	[SearchString] [nvarchar] (1000) NOT NULL,
	[ResultCount] [int] NOT NULL,
	[ArticleIDClicked] [int] NULL,
	CONSTRAINT [PK_SmarterTicket_KBSearch] PRIMARY KEY ([KBSearchID])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_EmailTemplates] (
	[TemplateName] [nvarchar] (100) NOT NULL,
	[TemplateSubject] [nvarchar] (1000) NOT NULL,
	[TemplateBody] [ntext] NOT NULL,
	[TemplateIsHTML] [bit] NOT NULL,
	CONSTRAINT [PK_SmarterTicket_EmailTemplates] PRIMARY KEY ([TemplateName])
)
GO/*!!!*/
CREATE TABLE [dbo].[SmarterTicket_EmailRestrictions] (
	[RestrictionID] [int] IDENTITY (1, 1) NOT NULL,
	[RestrictionType] [int] NULL,
	[Email] [nvarchar] (255) NOT NULL,
	CONSTRAINT [PK_SmarterTicket_EmailRestrictions] PRIMARY KEY ([RestrictionID])
)
GO/*!!!*/
CREATE PROCEDURE [dbo].[smarterticketSP_DeleteTicket]
	@ticketNumber [nvarchar] (50),
	@agentID [int],
	@purge [int],
	@dtnow [datetime],
	@deleteStats [int]
AS
	DECLARE @ticketID [int], @groupID [int], @ticketAgentID [int]
	SELECT @ticketID = [TicketID], @groupID = [GroupID], @ticketAgentID = [AgentID] FROM [dbo].[SmarterTicket_Ticket] WHERE [TicketNumber] = @ticketNumber
	DELETE FROM [dbo].[SmarterTicket_TicketRead] WHERE [TicketID] = @ticketID
	IF @deleteStats = 1
	BEGIN
		DELETE FROM [dbo].[SmarterTicket_MicroStats] WHERE [TicketID] = @ticketID
		DELETE FROM [dbo].[SmarterTicket_TicketLog] WHERE [TicketNumber] = @ticketNumber
		DELETE FROM [dbo].[SmarterTicket_ActionLog] WHERE [TicketNumber] = @ticketNumber
	END
	DELETE FROM [dbo].[SmarterTicket_TicketNote] WHERE [TicketNumber] = @ticketNumber
	DELETE FROM [dbo].[SmarterTicket_TicketResolution] WHERE [TicketNumber] = @ticketNumber
	DELETE FROM [dbo].[SmarterTicket_Attachment] WHERE [ReplyID] IN (SELECT [ReplyID] FROM [dbo].[SmarterTicket_Reply] WHERE [TicketNumber] = @ticketNumber)
	DELETE FROM [dbo].[SmarterTicket_Reply] WHERE [TicketNumber] = @ticketNumber
	IF @purge = 1
	BEGIN
		DELETE FROM [dbo].[SmarterTicket_Ticket] WHERE [TicketNumber] = @ticketNumber
		SET @ticketID = NULL
	END
	ELSE
		UPDATE [dbo].[SmarterTicket_Ticket] SET [DeletedDate] = @dtnow, [DeletedAgentID] = @agentID, [IsOpen] = 0, [IsPinned] = 0 WHERE [TicketNumber] = @ticketNumber
	INSERT INTO [dbo].[SmarterTicket_MicroStats] ([TicketID], [AgentID], [GroupID], [EventTime], [EventCode]) VALUES (@ticketID, @ticketAgentID, @groupID, GETDATE(), 9)
GO/*!!!*/
INSERT INTO [dbo].[SmarterTicket_Constants] ([PK], [VersionNumber], [VersionDescription]) VALUES (1, 1, 'SmarterTicket')
GO/*!!!*/
