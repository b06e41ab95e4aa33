<%@ Page Title="About" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="About.aspx.cs" Inherits="ElreDor.About" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="card"><div class="card-body">
        <h3>About ElreDor</h3><p>ElreDor is the firm portal for clients and entities, projects and tasks, timesheets, leave, expenses, evaluations, documents and the firm directory.</p>
    </div></div>
</asp:Content>
