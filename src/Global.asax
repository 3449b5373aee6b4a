<%@ Application Codebehind="Global.asax.cs" Inherits="NFLcito_WEBAPI.WebApiApplication" Language="C#" %>
