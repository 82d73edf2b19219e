UPDATE [dbo].[SmarterTicket_Constants] SET [VersionNumber] = 14 WHERE [PK] = 1
GO/*!!!*/
