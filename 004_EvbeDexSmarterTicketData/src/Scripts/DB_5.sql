UPDATE [dbo].[SmarterTicket_Constants] SET [VersionNumber] = 5 WHERE [PK] = 1
GO/*!!!*/
