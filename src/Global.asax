<%@ Application Codebehind="Global.asax.cs" Inherits="IoT_Web.MvcApplication" Language="C#" %>
