-- The site's database: the users table and the two procedures UserRepository calls.
CREATE TABLE dbo.[User] (
    ID int IDENTITY(1,1) PRIMARY KEY,
    UserID nvarchar(50) NOT NULL,
    Password nvarchar(50) NOT NULL
)
GO
CREATE PROCEDURE dbo.WriteUser
    @UserID nvarchar(50),
    @Password nvarchar(50)
AS
    INSERT INTO dbo.[User] (UserID, Password) VALUES (@UserID, @Password)
GO
CREATE PROCEDURE dbo.UpdateUser
    @UserID nvarchar(50),
    @Password nvarchar(50),
    @ID int
AS
    UPDATE dbo.[User] SET UserID = @UserID, Password = @Password WHERE ID = @ID
GO
