<%@ Application Language="C#" Inherits="TestProject.Global" %>
