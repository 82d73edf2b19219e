UPDATE [dbo].[SmarterTicket_Constants] SET [VersionNumber] = 11 WHERE [PK] = 1
GO/*!!!*/
