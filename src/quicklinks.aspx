<%@ Page Title="Quick links" Language="C#" MasterPageFile="~/SiteMaster.Master" AutoEventWireup="true" CodeBehind="quicklinks.aspx.cs" Inherits="ElreDor.quicklinks" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <h4 class="mb-3">Quick links</h4>
    <div class="row g-3">
        <asp:Repeater ID="rptQuickLinks" runat="server" OnItemDataBound="rptQuickLinks_ItemDataBound">
            <ItemTemplate>
                <div class="col-6 col-md-3">
                    <a id="lnkQuickLink" runat="server" class="card text-decoration-none h-100">
                        <div class="card-body text-center">
                            <div id="divLogo" runat="server" class="mb-2"><img id="imgIcon" runat="server" style="max-height: 64px;" /></div>
                            <div class="fw-semibold"><asp:Literal ID="litLinkName" runat="server"></asp:Literal></div>
                        </div>
                    </a>
                </div>
            </ItemTemplate>
        </asp:Repeater>
    </div>
</asp:Content>
