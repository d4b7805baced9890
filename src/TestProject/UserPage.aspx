<%@ Page Language="C#" AutoEventWireup="true" Inherits="TestProject.UserPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>My account</title></head>
<body>
  <form id="form" runat="server">
    <p>No. <asp:Label ID="idLabel" runat="server" /></p>
    <p>User ID <asp:TextBox ID="userIDTextBox" runat="server" /></p>
    <p>Password <asp:TextBox ID="passwordTextBox" runat="server" TextMode="Password" /></p>
    <asp:Button ID="updateButton" runat="server" Text="Update" OnClick="updateButton_Click" />
    <a href="MainPage.aspx">Main page</a>
  </form>
</body>
</html>
