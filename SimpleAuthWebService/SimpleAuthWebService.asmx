<%@ WebService Language="C#" Class="SimpleAuthWebService.SimpleAuth" %>
