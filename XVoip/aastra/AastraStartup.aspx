<%@ Page Language="C#" AutoEventWireup="true" Inherits="AastraStartup" %>
