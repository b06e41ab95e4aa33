<%@ Page Title="Contact" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="Contact.aspx.cs" Inherits="ElreDor.Contact" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="card"><div class="card-body">
        <h3>Contact</h3><p>Office: 212-555-0100</p><p>E-mail: <a href="mailto:office@elredor.example">office@elredor.example</a></p><p>For problems with the portal, raise a ticket on the <a href="/Support.aspx">Support</a> page.</p>
    </div></div>
</asp:Content>
