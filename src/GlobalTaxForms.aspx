<%@ Page Title="State Tax Forms" Language="C#" AutoEventWireup="true" CodeBehind="GlobalTaxForms.aspx.cs" Inherits="ElreDor.GlobalTaxForms" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">State Tax Forms</h4>
            <a href="TaxForm.aspx" class="btn btn-primary btn-sm"><i class="fa fa-plus"></i> Add Tax Form</a>
        </div>
        <div id="DivError" runat="server" visible="false" class="alert alert-danger"></div>
        <div class="table-responsive">
            <table class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light">
                    <tr><th>State</th><th>Entity Type</th><th>Form Type</th><th>Form</th><th>Description</th><th>Due Date</th><th>Extended Due Date</th><th>Extended Months</th><th></th></tr>
                </thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server">
                        <ItemTemplate>
                            <tr>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("StateName"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("EntityType"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("FormType"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("FormName"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Description"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("DueDate"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("ExtendedDueDate"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("ExtendedMonth"))) %></td>
                                <td><a href='TaxForm.aspx?StateFormID=<%# Eval("StateFormID") %>' class="btn btn-sm btn-outline-primary" title="Edit"><i class="fa fa-pencil"></i></a></td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>
</asp:Content>
