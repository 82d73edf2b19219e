UPDATE [dbo].[SmarterTicket_Constants] SET [VersionNumber] = 7 WHERE [PK] = 1
GO/*!!!*/
