<%@ Application Inherits="SoldeNor.WebApiApplication" Language="C#" %>
