<%@ Page Title="Federal Tax Returns" Language="C#" AutoEventWireup="true" CodeBehind="FedralTaxRetruns.aspx.cs" Inherits="ElreDor.FedralTaxRetruns" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4 class="mb-3">Federal Tax Returns</h4>
        <div id="DivError" runat="server" visible="false" class="alert alert-danger"></div>
        <div class="table-responsive">
            <table class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light">
                    <tr><th>Project</th><th>Client</th><th>Entity</th><th>Federal Return</th><th>Extension</th><th>Service</th><th>Lead</th><th>Co-Lead</th><th>Due Date</th><th>External Deadline</th><th>Internal Deadline</th><th>Status</th></tr>
                </thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server">
                        <ItemTemplate>
                            <tr>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("ProjectName"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Client"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Entity"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("FederalTaxReturn"))) %></td>
                                <td><%# Eval("Extension") is bool && (bool)Eval("Extension") ? "Yes" : "No" %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Service"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("ProjectLead"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("ProjectCoLead"))) %></td>
                                <td><%# Eval("DueDate", "{0:MM/dd/yyyy}") %></td>
                                <td><%# Eval("ExternalDeadline", "{0:MM/dd/yyyy}") %></td>
                                <td><%# Eval("InternalDeadline", "{0:MM/dd/yyyy}") %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Status"))) %></td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>
</asp:Content>
