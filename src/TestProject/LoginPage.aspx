<%@ Page Language="C#" AutoEventWireup="true" Inherits="TestProject.LoginPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Log in</title></head>
<body>
  <form id="form" runat="server">
    <p>User ID <asp:TextBox ID="userIDTextBox" runat="server" /></p>
    <p>Password <asp:TextBox ID="passwordTextBox" runat="server" TextMode="Password" /></p>
    <asp:Button ID="loginButton" runat="server" Text="Log in" OnClick="loginButton_Click" />
    <a href="RegisterPage.aspx">Register</a>
  </form>
</body>
</html>
