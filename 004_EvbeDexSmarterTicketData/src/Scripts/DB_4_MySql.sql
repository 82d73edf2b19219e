UPDATE SmarterTicket_Constants SET VersionNumber = 4 WHERE PK = 1
GO/*!!!*/
