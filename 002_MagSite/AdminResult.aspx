<%@ Page Language="C#" AutoEventWireup="false" Inherits="MagSite.AdminResult" %>
