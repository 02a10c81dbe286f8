<%@ Application Language="C#" Inherits="MagSite.Global" %>
