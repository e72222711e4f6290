<%@ Page Language="C#" AutoEventWireup="true" Inherits="Login" %>
<html>
<head><title>X-VOIP - Login</title></head>
<body>
    <form id="form1" runat="server">
        Utente <asp:TextBox ID="TextBox1" runat="server" /><br />
        Password <asp:TextBox ID="TextBox2" runat="server" TextMode="Password" /><br />
        <asp:Button ID="Button1" runat="server" Text="Accedi" OnClick="Button1_Click" />
    </form>
</body>
</html>
