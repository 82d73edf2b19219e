UPDATE SmarterTicket_Constants SET VersionNumber = 2 WHERE PK = 1
GO/*!!!*/
