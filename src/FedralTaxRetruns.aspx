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
                                <td><%#: Eval("ProjectName") %></td>
                                <td><%#: Eval("Client") %></td>
                                <td><%#: Eval("Entity") %></td>
                                <td><%#: Eval("FederalTaxReturn") %></td>
                                <td><%# Eval("Extension") is bool && (bool)Eval("Extension") ? "Yes" : "No" %></td>
                                <td><%#: Eval("Service") %></td>
                                <td><%#: Eval("ProjectLead") %></td>
                                <td><%#: Eval("ProjectCoLead") %></td>
                                <td><%# Eval("DueDate", "{0:MM/dd/yyyy}") %></td>
                                <td><%# Eval("ExternalDeadline", "{0:MM/dd/yyyy}") %></td>
                                <td><%# Eval("InternalDeadline", "{0:MM/dd/yyyy}") %></td>
                                <td><%#: Eval("Status") %></td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>
</asp:Content>
