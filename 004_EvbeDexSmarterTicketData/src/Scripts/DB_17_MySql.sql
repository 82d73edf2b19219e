UPDATE SmarterTicket_Constants SET VersionNumber = 17 WHERE PK = 1
GO/*!!!*/
