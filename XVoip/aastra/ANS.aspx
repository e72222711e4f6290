<%@ Page Language="C#" AutoEventWireup="true" Inherits="AastraEventPage" %>
