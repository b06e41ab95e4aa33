<%@ Page Title="Service Checklist" Language="C#" AutoEventWireup="true" CodeBehind="ServiceCheckList.aspx.cs" Inherits="ElreDor.Services.ServiceCheckList" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container py-3">
        <h4 class="mb-3">Service Checklist</h4>
        <p class="text-muted">No checklist items have been defined for the services yet.</p>
    </div>
</asp:Content>
