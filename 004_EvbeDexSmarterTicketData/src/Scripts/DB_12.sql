UPDATE [dbo].[SmarterTicket_Constants] SET [VersionNumber] = 12 WHERE [PK] = 1
GO/*!!!*/
