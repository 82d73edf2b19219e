CREATE TABLE SmarterTicket_Constants (
	PK int NOT NULL,
	VersionNumber int NOT NULL,
	VersionDescription varchar(255) NOT NULL,
	PRIMARY KEY (PK)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_GlobalSettings (
	SettingName varchar(100) NOT NULL,
	SettingValue mediumtext NOT NULL,
	PRIMARY KEY (SettingName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_Agent (
	AgentID int NOT NULL AUTO_INCREMENT,
	IsAdministrator tinyint(1) NOT NULL,
	UserName varchar(255) NOT NULL,
	Password varchar(255) NOT NULL,
	RealName varchar(255) NOT NULL,
	Signature mediumtext NOT NULL,
	AlertAddress varchar(255) NOT NULL,
	ShowSidebarHelp tinyint(1) NOT NULL,
	RefreshRate_minutes int NOT NULL,
	WebActive tinyint(1) NOT NULL,
	IsPrimaryAdmin tinyint(1) NOT NULL,
	IsDeleted tinyint(1) NOT NULL,
	DeletionDate datetime(3) NULL,
	LastActive datetime(3) NULL,
	SignatureIsHtml tinyint(1) NOT NULL,
	MonitorEnabled tinyint(1) NOT NULL,
	MonitorEmailAddress varchar(255) NOT NULL,
	ForwardingAddress varchar(255) NULL,
	ForwardingEnabled tinyint(1) NOT NULL,
	IsLDAPAuthenticated tinyint(1) NOT NULL,
	LDAPDomain varchar(255) NULL,
	PRIMARY KEY (AgentID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_AgentSettings (
	AgentID int NOT NULL,
	SettingName varchar(100) NOT NULL,
	SettingValue mediumtext NOT NULL,
	PRIMARY KEY (AgentID, SettingName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_AgentLog (
	AgentLogID int NOT NULL AUTO_INCREMENT,
	AgentID int NOT NULL,
	InTime datetime(3) NOT NULL,
	OutTime datetime(3) NULL,
	IsWeb tinyint(1) NOT NULL,
	GroupID int NULL,
	PRIMARY KEY (AgentLogID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_Department (
	DepartmentID int NOT NULL AUTO_INCREMENT,
	DepartmentName varchar(255) NOT NULL,
	FrontLineGroupID int NULL,
	VisibleToCustomers tinyint(1) NOT NULL,
	EmailAddress varchar(255) NULL,
	EmailServer varchar(255) NULL,
	EmailUserName varchar(255) NULL,
	EmailPassword varchar(255) NULL,
	AutoRespMessage mediumtext NOT NULL,
	AutoRespTime_min int NOT NULL,
	IsDeleted tinyint(1) NOT NULL,
	DeletionDate datetime(3) NULL,
	UseSmtpAuth tinyint(1) NOT NULL,
	DontAutorespond tinyint(1) NOT NULL,
	ShowInSubmitTicket tinyint(1) NOT NULL,
	EmailSMTPServer varchar(255) NULL,
	EmailFriendlyName varchar(255) NULL,
	AllowNewPopTickets tinyint(1) NULL,
	PRIMARY KEY (DepartmentID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_AgentGroup (
	GroupID int NOT NULL AUTO_INCREMENT,
	GroupName varchar(255) NOT NULL,
	GroupDescription varchar(1000) NOT NULL,
	DepartmentID int NOT NULL,
	IsDeleted tinyint(1) NOT NULL,
	DeletionDate datetime(3) NULL,
	GroupAlertAddress varchar(255) NOT NULL,
	GroupAlertOption smallint NOT NULL,
	PRIMARY KEY (GroupID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_GroupAgentRelation (
	AgentID int NOT NULL,
	GroupID int NOT NULL,
	Weight int NOT NULL,
	IsActive tinyint(1) NOT NULL,
	IdleLogoffMinutes int NULL,
	IdleShouldHandoff tinyint(1) NOT NULL,
	IdleShouldAlertAdmin tinyint(1) NOT NULL,
	PRIMARY KEY (AgentID, GroupID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_IssueClass (
	IssueClassID int NOT NULL AUTO_INCREMENT,
	Description varchar(255) NOT NULL,
	GroupID int NULL,
	PriorityLevel int NULL,
	PRIMARY KEY (IssueClassID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_PredefinedResponse (
	PredefinedResponseID int NOT NULL AUTO_INCREMENT,
	AgentID int NULL,
	DepartmentID int NULL,
	Name varchar(255) NOT NULL,
	BodyText mediumtext NOT NULL,
	IsHtml tinyint(1) NOT NULL,
	CategoryName varchar(255) NULL,
	PRIMARY KEY (PredefinedResponseID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_Ticket (
	TicketID int NOT NULL AUTO_INCREMENT,
	TicketNumber varchar(50) NOT NULL,
	OpenDate datetime(3) NOT NULL,
	IsOpen tinyint(1) NOT NULL,
	GroupID int NULL,
	AgentID int NULL,
	OriginalGroupID int NULL,
	OriginalAgentID int NULL,
	ResponseTime_Sec int NOT NULL,
	Subject varchar(1000) NOT NULL,
	FromAddress varchar(1000) NOT NULL,
	WaitingOnCustomer tinyint(1) NOT NULL,
	InitialCloseTime datetime(3) NULL,
	IsPinned tinyint(1) NOT NULL,
	DeletedDate datetime(3) NULL,
	DeletedAgentID int NULL,
	PriorityLevel int NOT NULL,
	PRIMARY KEY (TicketNumber),
	UNIQUE KEY UX_SmarterTicket_Ticket_TicketID (TicketID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_Reply (
	ReplyID bigint NOT NULL AUTO_INCREMENT,
	TicketNumber varchar(50) NOT NULL,
	AgentID int NULL,
	ReceiveTime datetime(3) NOT NULL,
	Subject varchar(1000) NOT NULL,
	BodyText longtext NOT NULL,
	BodyHtml longtext NOT NULL,
	FromAddress varchar(1000) NOT NULL,
	ToCustomer tinyint(1) NOT NULL,
	FullMimeText longtext NOT NULL,
	ToAddress varchar(1024) NOT NULL,
	FromCustomer tinyint(1) NOT NULL,
	InitialFromCustomer tinyint(1) NOT NULL,
	FullMimeCompressionMethod int NOT NULL,
	FullMimeData longblob NULL,
	PRIMARY KEY (ReplyID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_Attachment (
	AttachmentID int NOT NULL AUTO_INCREMENT,
	ReplyID bigint NOT NULL,
	FileName varchar(255) NOT NULL,
	FileNamePrefix varchar(50) NULL,
	ContentID varchar(255) NULL,
	PRIMARY KEY (AttachmentID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_TicketNote (
	TicketNumber varchar(50) NOT NULL,
	NoteText mediumtext NULL,
	PRIMARY KEY (TicketNumber)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_TicketResolution (
	TicketNumber varchar(50) NOT NULL,
	ResolutionText mediumtext NULL,
	PRIMARY KEY (TicketNumber)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_TicketRead (
	TicketID int NOT NULL,
	AgentID int NOT NULL,
	PRIMARY KEY (TicketID, AgentID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_TicketLog (
	LogID bigint NOT NULL AUTO_INCREMENT,
	TicketNumber varchar(50) NOT NULL,
	DateTime datetime(3) NOT NULL,
	Category varchar(100) NOT NULL,
	Description mediumtext NOT NULL,
	Transfer_ToAgentID int NULL,
	Transfer_FromAgentID int NULL,
	Transfer_ToGroupID int NULL,
	Transfer_FromGroupID int NULL,
	Transfer_Note mediumtext NULL,
	IsHandOff tinyint(1) NOT NULL,
	PRIMARY KEY (LogID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_ActionLog (
	ActionLogID int NOT NULL AUTO_INCREMENT,
	TicketNumber varchar(50) NOT NULL,
	AgentID int NULL,
	GroupID int NULL,
	IsTransfer tinyint(1) NOT NULL,
	IsReply tinyint(1) NOT NULL,
	IsClose tinyint(1) NOT NULL,
	IsHandOff tinyint(1) NOT NULL,
	StartTime datetime(3) NOT NULL,
	EndTime datetime(3) NULL,
	PRIMARY KEY (ActionLogID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_MicroStats (
	TicketID int NULL,
	AgentID int NULL,
	GroupID int NULL,
	EventTime datetime(3) NOT NULL,
	EventCode smallint NOT NULL
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_KBCategory (
	CategoryID int NOT NULL AUTO_INCREMENT,
	ParentCategoryID int NULL,
	Title varchar(255) NOT NULL,
	DisplayOrder int NOT NULL,
	Private tinyint(1) NOT NULL,
	PRIMARY KEY (CategoryID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_KBArticle (
	ArticleID int NOT NULL AUTO_INCREMENT,
	CategoryID int NULL,
	DisplayOrder int NOT NULL,
	Subject varchar(1000) NOT NULL,
	Author varchar(255) NOT NULL,
	Body mediumtext NOT NULL,
	Views int NOT NULL,
	DateCreated datetime(3) NOT NULL,
	DateModified datetime(3) NOT NULL,
	Private tinyint(1) NOT NULL,
	OtherKeywords varchar(1000) NOT NULL,
	PRIMARY KEY (ArticleID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_KBSearch (
	KBSearchID int NOT NULL AUTO_INCREMENT,
	SearchDate datetime(3) NOT NULL,
	SearchString varchar(1000) NOT NULL,
	ResultCount int NOT NULL,
	ArticleIDClicked int NULL,
	PRIMARY KEY (KBSearchID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_EmailTemplates (
	TemplateName varchar(100) NOT NULL,
	TemplateSubject varchar(1000) NOT NULL,
	TemplateBody mediumtext NOT NULL,
	TemplateIsHTML tinyint(1) NOT NULL,
	PRIMARY KEY (TemplateName)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
CREATE TABLE SmarterTicket_EmailRestrictions (
	RestrictionID int NOT NULL AUTO_INCREMENT,
	RestrictionType int NULL,
	Email varchar(255) NOT NULL,
	PRIMARY KEY (RestrictionID)
) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4
GO/*!!!*/
INSERT INTO SmarterTicket_Constants (PK, VersionNumber, VersionDescription) VALUES (1, 1, 'SmarterTicket')
GO/*!!!*/
