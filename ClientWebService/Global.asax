<%@ Application Inherits="ClientWebService.Global" Language="C#" %>
