<%@ Page Language="C#" AutoEventWireup="false" Inherits="MagSite.Content" %>
