<%@ Page Title="Checklist" Language="C#" AutoEventWireup="true" CodeBehind="CheckList.aspx.cs" Inherits="ElreDor.Services.CheckList" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container py-3" style="max-width:760px">
        <h4 class="mb-3">Checklist</h4>
        <div class="card"><div class="card-body row g-3">
            <div class="col-md-6"><label class="form-label">Service</label><asp:DropDownList ID="ddlServices" runat="server" CssClass="form-select"><asp:ListItem>Tax Compliance</asp:ListItem><asp:ListItem>Advisory Services</asp:ListItem><asp:ListItem>Bookkeeping</asp:ListItem><asp:ListItem>Administrative Tasks (NonChg)</asp:ListItem></asp:DropDownList></div>
            <div class="col-md-6"><label class="form-label">Sub-service</label><asp:DropDownList ID="ddlsubServices" runat="server" CssClass="form-select"><asp:ListItem>General</asp:ListItem></asp:DropDownList></div>
            <div class="col-md-6"><label class="form-label">Item</label><asp:TextBox ID="txtContactName" runat="server" CssClass="form-control" /></div>
            <div class="col-md-6"><label class="form-label">Priority</label><asp:DropDownList ID="ddlPrioritylevel" runat="server" CssClass="form-select"><asp:ListItem>Low</asp:ListItem><asp:ListItem>Medium</asp:ListItem><asp:ListItem>High</asp:ListItem></asp:DropDownList></div>
            <div class="col-12"><asp:Button ID="btnAddContact" runat="server" Text="Add" CssClass="btn btn-primary" OnClick="btnAddContact_Click" /></div>
        </div></div>
    </div>
</asp:Content>
