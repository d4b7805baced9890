<%@ Page Language="C#" AutoEventWireup="true" Inherits="TestProject.RegisterPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Register</title></head>
<body>
  <form id="form" runat="server">
    <p>User ID <asp:TextBox ID="userIDTextBox" runat="server" /></p>
    <p>Password <asp:TextBox ID="passwordTextBox" runat="server" TextMode="Password" /></p>
    <asp:Button ID="registerButton" runat="server" Text="Register" OnClick="registerButton_Click" />
  </form>
</body>
</html>
