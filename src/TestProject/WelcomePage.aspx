<%@ Page Language="C#" AutoEventWireup="true" Inherits="TestProject.WelcomePage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Welcome</title></head>
<body>
  <form id="form" runat="server">
    <p>Welcome, <asp:Label ID="nameLabel" runat="server" /></p>
    <a href="MainPage.aspx">Main page</a> | <a href="UserPage.aspx">My account</a> | <a href="LogoutPage.aspx">Log out</a>
  </form>
</body>
</html>
