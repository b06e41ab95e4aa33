<%@ Page Title="Tiers" Language="C#" AutoEventWireup="true" CodeBehind="Tier.aspx.cs" Inherits="ElreDor.Project.Tier" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">Tiers: <asp:Label ID="lblProjectName" runat="server" /></h4>
            <a href="UserProjects.aspx" class="btn btn-outline-secondary btn-sm">Back</a>
        </div>
        <div id="DivError" runat="server" visible="false" class="alert alert-danger"></div>
        <div class="card mb-3"><div class="card-body row g-2">
            <div class="col-md-4"><asp:Label ID="Client" runat="server" Text="Client: " CssClass="fw-semibold" /><asp:Label ID="lblClientName" runat="server" /></div>
            <div class="col-md-4"><asp:Label ID="Label1" runat="server" Text="Entity: " CssClass="fw-semibold" /><asp:Label ID="lblEntityName" runat="server" /></div>
            <div class="col-md-4"><asp:Label ID="Label3" runat="server" Text="Service: " CssClass="fw-semibold" /><asp:Label ID="lbltaskCategory" runat="server" /></div>
        </div></div>
        <asp:HiddenField ID="hdnClientID" runat="server" />
        <asp:HiddenField ID="hdnEntityID" runat="server" />
        <asp:HiddenField ID="hdnLocationID" runat="server" />

        <asp:UpdatePanel ID="UpdatePanel1" runat="server">
            <ContentTemplate>
                <asp:Button ID="btnAddTier" runat="server" Text="Add Tier" CssClass="btn btn-outline-primary btn-sm mb-2" OnClick="btnAddTier_Click" CausesValidation="false" />
                <asp:Repeater ID="TierRepeater" runat="server" OnItemDataBound="TierRepeater_ItemDataBound">
                    <ItemTemplate>
                        <div class="card mb-2 tier-card"><div class="card-body">
                            <div class="d-flex justify-content-between mb-2">
                                <asp:Label ID="lblTier" runat="server" CssClass="fw-bold" />
                                <asp:Button ID="btnRemoveTier" runat="server" Text="Remove Tier" CssClass="btn btn-outline-danger btn-sm" OnClick="btnRemoveTier_Click" CommandArgument='<%# Container.ItemIndex %>' CausesValidation="false" />
                            </div>
                            <div class="row g-2">
                                <div class="col-md-4"><label class="form-label">Tasks</label><asp:ListBox ID="lstTask" runat="server" SelectionMode="Multiple" CssClass="form-select" Rows="6" /></div>
                                <div class="col-md-3"><label class="form-label">User</label><asp:DropDownList ID="ddlUser" runat="server" CssClass="form-select" /></div>
                                <div class="col-md-2"><label class="form-label">Deadline</label><asp:TextBox ID="txtDeadline" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy" autocomplete="off" /></div>
                                <div class="col-md-3">
                                    <label class="form-label">State forms</label>
                                    <asp:DropDownList ID="ddlState" runat="server" CssClass="form-select form-select-sm mb-1" AutoPostBack="true" OnSelectedIndexChanged="ddlState_SelectedIndexChanged" />
                                    <asp:DropDownList ID="ddlFormTypes" runat="server" CssClass="form-select form-select-sm mb-1" />
                                    <asp:Button ID="btnAddStateForm" runat="server" Text="Add Form" CssClass="btn btn-outline-secondary btn-sm" OnCommand="btnAddStateForm_Click" CommandArgument='<%# Container.ItemIndex %>' CausesValidation="false" />
                                    <asp:Repeater ID="StateFormRepeater" runat="server" OnItemCommand="StateFormRepeater_ItemCommand">
                                        <HeaderTemplate><ul class="list-unstyled small mt-2"></HeaderTemplate>
                                        <ItemTemplate>
                                            <li><asp:Label ID="lblState" runat="server" Text='<%# Eval("StateName") %>' /> - <asp:Label ID="lblForm" runat="server" Text='<%# Eval("FormType_Name") %>' />
                                                <asp:LinkButton ID="btnRemoveForm" runat="server" CommandName="Remove" CommandArgument='<%# Container.ItemIndex %>' CssClass="text-danger ms-1" CausesValidation="false">&times;</asp:LinkButton></li>
                                        </ItemTemplate>
                                        <FooterTemplate></ul></FooterTemplate>
                                    </asp:Repeater>
                                </div>
                            </div>
                        </div></div>
                    </ItemTemplate>
                </asp:Repeater>
            </ContentTemplate>
        </asp:UpdatePanel>
        <div class="d-flex gap-2 mt-2">
            <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSave_Click" OnClientClick="showPageLoader();" />
            <asp:Button ID="Button1" runat="server" Text="Back" CssClass="btn btn-outline-secondary" PostBackUrl="UserProjects.aspx" CausesValidation="false" />
        </div>
    </div>
</asp:Content>
