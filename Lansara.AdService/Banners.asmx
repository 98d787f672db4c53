<%@ WebService Language="c#" Class="Lansara.AdService.Banners" %>
