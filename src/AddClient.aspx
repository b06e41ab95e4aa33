<%@ Page Title="Add Client" Language="C#" AutoEventWireup="true" CodeBehind="AddClient.aspx.cs" Inherits="ElreDor.AddClient" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container py-4">
        <h4 class="mb-4">Add Client</h4>
        <div class="row g-3">
            <div class="col-md-6">
                <div class="card h-100">
                    <div class="card-body text-center">
                        <i class="fa fa-user fa-3x mb-3"></i>
                        <h5>Individual</h5>
                        <p class="text-muted">A person filing under an SSN or ITIN.</p>
                        <asp:Button ID="Button1" runat="server" Text="Add Individual" CssClass="btn btn-primary" UseSubmitBehavior="false" OnClientClick="window.location.href='AddClientIndividual.aspx'; return false;" />
                    </div>
                </div>
            </div>
            <div class="col-md-6">
                <div class="card h-100">
                    <div class="card-body text-center">
                        <i class="fa fa-building fa-3x mb-3"></i>
                        <h5>Entity</h5>
                        <p class="text-muted">Entities and sub-entities are added under a client from its entity list.</p>
                        <asp:LinkButton ID="Button2" runat="server" CssClass="btn btn-outline-primary" OnClientClick="window.location.href='Client.aspx'; return false;">Choose a client</asp:LinkButton>
                    </div>
                </div>
            </div>
        </div>
    </div>
</asp:Content>
