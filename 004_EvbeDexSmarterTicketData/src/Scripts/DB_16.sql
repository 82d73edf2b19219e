UPDATE [dbo].[SmarterTicket_Constants] SET [VersionNumber] = 16 WHERE [PK] = 1
GO/*!!!*/
