<%@ Page Title="ComingSoon" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="ComingSoon.aspx.cs" Inherits="ElreDor.ComingSoon" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="card"><div class="card-body">
        <h3>Coming soon</h3><p>This part of the portal is not available yet.</p>
    </div></div>
</asp:Content>
