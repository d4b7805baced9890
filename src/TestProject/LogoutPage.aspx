<%@ Page Language="C#" AutoEventWireup="true" Inherits="TestProject.LogoutPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Log out</title></head>
<body>
  <form id="form" runat="server"></form>
</body>
</html>
