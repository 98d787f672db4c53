<%@ WebService Language="c#" Class="Lansara.ColdStorageService.ColdStorageWebService" %>
