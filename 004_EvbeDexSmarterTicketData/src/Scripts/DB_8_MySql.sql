UPDATE SmarterTicket_Constants SET VersionNumber = 8 WHERE PK = 1
GO/*!!!*/
