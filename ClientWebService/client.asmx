<%@ WebService Language="C#" Class="ClientWebService.Client" %>
