UPDATE [dbo].[SmarterTicket_Constants] SET [VersionNumber] = 15 WHERE [PK] = 1
GO/*!!!*/
