-- The site's database: the users table and the two procedures UserRepository calls.
-- Password holds "salt:hash" (UserRepository hashes it); UpdateUser keeps it when @Password is NULL.
CREATE TABLE dbo.[User] (
    ID int IDENTITY(1,1) PRIMARY KEY,
    UserID nvarchar(50) NOT NULL,
    Password nvarchar(100) NOT NULL
)
GO
CREATE PROCEDURE dbo.WriteUser
    @UserID nvarchar(50),
    @Password nvarchar(100)
AS
    INSERT INTO dbo.[User] (UserID, Password) VALUES (@UserID, @Password)
GO
CREATE PROCEDURE dbo.UpdateUser
    @UserID nvarchar(50),
    @Password nvarchar(100),
    @ID int
AS
    UPDATE dbo.[User] SET UserID = @UserID, Password = COALESCE(@Password, Password) WHERE ID = @ID
GO
