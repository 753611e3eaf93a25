<%@ Application Inherits="Belnenix.MvcApplication" Language="C#" %>
