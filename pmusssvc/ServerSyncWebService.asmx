<%@ WebService Language="C#" Class="pmusssvc.ServerSyncWebService" %>
