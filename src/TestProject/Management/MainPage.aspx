<%@ Page Language="C#" AutoEventWireup="true" Inherits="TestProject.Management.MainPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Management</title></head>
<body>
  <form id="form" runat="server">
    <p>Management: <asp:LoginName ID="LoginName1" runat="server" /></p>
    <a href="../MainPage.aspx">Main page</a>
  </form>
</body>
</html>
