<%@ Page Language="C#" Inherits="HarePoint.KnowledgeBase.Layouts.HarePointKnowledgeBase.Licensing" %>
<%@ Assembly Name="stsadm" %>
<html>
<body>
<form runat="server">
<asp:Label ID="lblVersion" runat="server" /><br />
<asp:Label ID="lblTrialStatus" runat="server" />
<asp:Label ID="lblLicenseStatus" runat="server" /><br />
<asp:TextBox ID="txtLicenseKeys" runat="server" TextMode="MultiLine" /><br />
<asp:Label ID="lblChangesOfLicenses" runat="server" /><br />
<asp:Button ID="cmdSave" runat="server" Text="Save" OnClick="cmdSave_Click" />
</form>
</body>
</html>
