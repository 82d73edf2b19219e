UPDATE SmarterTicket_Constants SET VersionNumber = 3 WHERE PK = 1
GO/*!!!*/
