<%@ Application Inherits="Lansara.Security.WebServices.Global" %>
