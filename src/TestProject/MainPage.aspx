<%@ Page Language="C#" AutoEventWireup="true" Inherits="TestProject.MainPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Main page</title></head>
<body>
  <form id="form" runat="server">
    <asp:LoginView ID="loginView" runat="server">
      <AnonymousTemplate>
        <a href="LoginPage.aspx">Log in</a> | <a href="RegisterPage.aspx">Register</a>
      </AnonymousTemplate>
      <LoggedInTemplate>
        <asp:LoginName runat="server" /> | <a href="UserPage.aspx">My account</a> | <a href="LogoutPage.aspx">Log out</a>
      </LoggedInTemplate>
    </asp:LoginView>
    <p><a href="Management/MainPage.aspx">Management</a></p>
  </form>
</body>
</html>
