<%@ WebService Language="c#" Class="Lansara.Security.WebServices.AccountManager" %>
