UPDATE SmarterTicket_Constants SET VersionNumber = 6 WHERE PK = 1
GO/*!!!*/
