<%@ Page Language="C#" AutoEventWireup="true" Inherits="aastra_Config" %>
<html>
<head><title>X-VOIP - Configurazione</title></head>
<body>
    <form id="form1" runat="server">
        SQL Server <asp:TextBox ID="TextBox1" runat="server" /><br />
        Utente SQL Server <asp:TextBox ID="TextBox2" runat="server" /><br />
        Password SQL Server <asp:TextBox ID="TextBox3" runat="server" TextMode="Password" /><br />
        Server VoiSpeed <asp:TextBox ID="TextBox4" runat="server" /><br />
        Utente VoiSpeed <asp:TextBox ID="TextBox5" runat="server" /><br />
        Password VoiSpeed <asp:TextBox ID="TextBox6" runat="server" TextMode="Password" /><br />
        <asp:Button ID="Button1" runat="server" Text="Salva" OnClick="Button1_Click" />
        <asp:Button ID="Button3" runat="server" Text="Pulisci" OnClick="Button3_Click" />
        <asp:Button ID="Button2" runat="server" Text="Crea DB" OnClick="Button2_Click" />
    </form>
</body>
</html>
