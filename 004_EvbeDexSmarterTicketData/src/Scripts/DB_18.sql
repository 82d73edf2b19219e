UPDATE [dbo].[SmarterTicket_Constants] SET [VersionNumber] = 18 WHERE [PK] = 1
GO/*!!!*/
