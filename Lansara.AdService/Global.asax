<%@ Application Inherits="Lansara.AdService.Global" %>
