UPDATE SmarterTicket_Constants SET VersionNumber = 10 WHERE PK = 1
GO/*!!!*/
