<%@ Page Language="C#" AutoEventWireup="true" Inherits="aastra_AAstraSoftKeyStatus" %>
