<%@ Application Codebehind="src/Global.asax.cs" Inherits="ObnoLix.WebApiApplication" Language="C#" %>
