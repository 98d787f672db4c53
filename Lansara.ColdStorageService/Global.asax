<%@ Application Inherits="Lansara.ColdStorageService.Global" %>
