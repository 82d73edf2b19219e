UPDATE SmarterTicket_Constants SET VersionNumber = 13 WHERE PK = 1
GO/*!!!*/
