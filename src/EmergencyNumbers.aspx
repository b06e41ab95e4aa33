<%@ Page Title="EmergencyNumbers" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="EmergencyNumbers.aspx.cs" Inherits="ElreDor.EmergencyNumbers" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="card"><div class="card-body">
        <h3>Emergency numbers</h3><table class="table table-sm w-auto"><tbody><tr><th>Emergency services</th><td>911</td></tr><tr><th>Office front desk</th><td>212-555-0100</td></tr><tr><th>IT help desk</th><td>212-555-0199</td></tr><tr><th>Building security</th><td>212-555-0111</td></tr></tbody></table>
    </div></div>
</asp:Content>
