UPDATE [dbo].[SmarterTicket_Constants] SET [VersionNumber] = 9 WHERE [PK] = 1
GO/*!!!*/
