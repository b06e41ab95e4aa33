<%@ Page Title="Ready for e-file" Language="C#" AutoEventWireup="true" CodeBehind="../ReadyforEfile.aspx.cs" Inherits="ElreDor.ReadyforEfile" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">Ready for e-file <asp:Label ID="lblClient" runat="server" CssClass="text-muted small"></asp:Label></h4>
            <div class="d-flex align-items-center gap-2">
                <label class="form-label mb-0" for="<%= ddlProject.ClientID %>">Status</label>
                <asp:DropDownList ID="ddlProject" runat="server" CssClass="form-select form-select-sm" AutoPostBack="true" OnSelectedIndexChanged="ddlProject_SelectedIndexChanged"></asp:DropDownList>
            </div>
        </div>
        <div class="table-responsive">
            <table class="table table-striped table-bordered table-sm align-middle">
                <thead class="table-light">
                    <tr><th>Project</th><th>Client</th><th>Entity</th><th>Service</th><th>Lead</th><th>Co-Lead</th><th>Deadline</th><th>Status</th><th>Invoice</th><th>Invoice Date</th><th>Payment Received</th><th>Action</th></tr>
                </thead>
                <tbody>
                    <asp:Repeater ID="Repeater1" runat="server">
                        <ItemTemplate>
                            <tr>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("ProjectName"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Client"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("Entity"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("TaskCategory"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("ProjectLead"))) %></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("ProjectCoLead"))) %></td>
                                <td><%# Eval("DeadlineDate", "{0:MM/dd/yyyy}") %></td>
                                <td><span class="badge bg-info text-dark"><%# Server.HtmlEncode(Convert.ToString(Eval("Status"))) %></span></td>
                                <td><%# Server.HtmlEncode(Convert.ToString(Eval("InvoiceNumber"))) %></td>
                                <td><%# Eval("InvoiceDate", "{0:MM/dd/yyyy}") %></td>
                                <td><%# Eval("ReceivingDate", "{0:MM/dd/yyyy}") %></td>
                                <td class="text-nowrap">
                                    <button type="button" class="btn btn-sm btn-outline-primary row-action" data-action="payment"
                                        data-id='<%# Eval("Id") %>' data-project='<%# Eval("Project_id") %>' data-category='<%# Server.HtmlEncode(Convert.ToString(Eval("TaskCategory"))) %>'
                                        data-status='<%# Server.HtmlEncode(Convert.ToString(Eval("Status"))) %>' data-invoice='<%# Server.HtmlEncode(Convert.ToString(Eval("InvoiceNumber"))) %>' data-invoicedate='<%# Eval("InvoiceDate", "{0:MM/dd/yyyy}") %>'>Waiting for Payment</button>
                                    <button type="button" class="btn btn-sm btn-outline-secondary row-action" data-action="invoice"
                                        data-id='<%# Eval("Id") %>' data-project='<%# Eval("Project_id") %>' data-category='<%# Server.HtmlEncode(Convert.ToString(Eval("TaskCategory"))) %>'
                                        data-status='<%# Server.HtmlEncode(Convert.ToString(Eval("Status"))) %>' data-invoice='<%# Server.HtmlEncode(Convert.ToString(Eval("InvoiceNumber"))) %>' data-invoicedate='<%# Eval("InvoiceDate", "{0:MM/dd/yyyy}") %>'>Invoice Delivered</button>
                                    <button type="button" class="btn btn-sm btn-outline-success row-action" data-action="efile"
                                        data-id='<%# Eval("Id") %>' data-project='<%# Eval("Project_id") %>' data-category='<%# Server.HtmlEncode(Convert.ToString(Eval("TaskCategory"))) %>'
                                        data-status='<%# Server.HtmlEncode(Convert.ToString(Eval("Status"))) %>' data-invoice='<%# Server.HtmlEncode(Convert.ToString(Eval("InvoiceNumber"))) %>' data-invoicedate='<%# Eval("InvoiceDate", "{0:MM/dd/yyyy}") %>'>Ready to e-file</button>
                                </td>
                            </tr>
                        </ItemTemplate>
                    </asp:Repeater>
                </tbody>
            </table>
        </div>
    </div>

    <asp:HiddenField ID="hiddenCommandArgument" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnId" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnProjectId" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdninvoiceNumber" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnReceivingDate" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnInvoiceDeliverDate" runat="server" ClientIDMode="Static" />

    <div class="modal fade" id="paymentModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Mark as Waiting for Payment</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">The administrators are told by e-mail that this service waits for payment.</div>
            <div class="modal-footer">
                <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                <asp:Button ID="btn_approved" runat="server" Text="Confirm" CssClass="btn btn-primary" OnClick="btnComplete_Click" CausesValidation="false" OnClientClick="showPageLoader();" />
            </div>
        </div></div>
    </div>

    <div class="modal fade" id="invoiceModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Invoice delivered</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <div class="mb-2">
                    <asp:Label ID="lblInvoiceno" runat="server" AssociatedControlID="txtInvoiceno" CssClass="form-label">Invoice number</asp:Label>
                    <asp:TextBox ID="txtInvoiceno" runat="server" CssClass="form-control" ClientIDMode="Static"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator2" runat="server" ControlToValidate="txtInvoiceno" ErrorMessage="Invoice number is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="Invoice" />
                </div>
                <div class="mb-2">
                    <asp:Label ID="lblLastName" runat="server" AssociatedControlID="txtReceivingDate" CssClass="form-label">Invoice date</asp:Label>
                    <asp:TextBox ID="txtReceivingDate" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy" ClientIDMode="Static"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="rfvReceivingDate" runat="server" ControlToValidate="txtReceivingDate" ErrorMessage="Invoice date is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="Invoice" />
                </div>
            </div>
            <div class="modal-footer">
                <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                <asp:Button ID="btn_InvoiceDelivered" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btn_InvoiceDelivered_Click" ValidationGroup="Invoice" />
            </div>
        </div></div>
    </div>

    <div class="modal fade" id="efileModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Ready to e-file</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <div class="mb-2">
                    <asp:Label ID="lbl2Invoiceno" runat="server" AssociatedControlID="txtInvoiceno2" CssClass="form-label">Invoice number</asp:Label>
                    <asp:TextBox ID="txtInvoiceno2" runat="server" CssClass="form-control" ClientIDMode="Static"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator4" runat="server" ControlToValidate="txtInvoiceno2" ErrorMessage="Invoice number is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="Efile" />
                </div>
                <div class="mb-2">
                    <asp:Label ID="lblPaymentReceivingDate" runat="server" AssociatedControlID="txtInvoiceDeliverDate" CssClass="form-label">Invoice delivered on</asp:Label>
                    <asp:TextBox ID="txtInvoiceDeliverDate" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy" ClientIDMode="Static"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtInvoiceDeliverDate" ErrorMessage="Invoice date is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="Efile" />
                </div>
                <div class="mb-2">
                    <asp:Label ID="Label2" runat="server" AssociatedControlID="txtReceivingDate2" CssClass="form-label">Payment received on</asp:Label>
                    <asp:TextBox ID="txtReceivingDate2" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy" ClientIDMode="Static"></asp:TextBox>
                    <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="txtReceivingDate2" ErrorMessage="Payment date is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="Efile" />
                </div>
            </div>
            <div class="modal-footer">
                <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                <asp:Button ID="btnEfile" runat="server" Text="Save" CssClass="btn btn-success" OnClick="btnEfile_Click" ValidationGroup="Efile"
                    OnClientClick="$('#hdnInvoiceDeliverDate').val($('#txtInvoiceDeliverDate').val());" />
            </div>
        </div></div>
    </div>

    <script type="text/javascript">
        $(function () {
            $(document).on('click', '.row-action', function () {
                var b = $(this);
                $('#hiddenCommandArgument').val(b.data('category'));
                $('#hdnId').val(b.data('id'));
                $('#hdnProjectId').val(b.data('project'));
                $('#hdninvoiceNumber').val(b.data('invoice'));
                var modal = 'paymentModal';
                if (b.data('action') === 'invoice') {
                    modal = 'invoiceModal';
                    $('#txtInvoiceno').val(b.data('invoice'));
                } else if (b.data('action') === 'efile') {
                    modal = 'efileModal';
                    $('#txtInvoiceno2').val(b.data('invoice'));
                    $('#txtInvoiceDeliverDate').val(b.data('invoicedate'));
                    $('#hdnInvoiceDeliverDate').val(b.data('invoicedate'));
                }
                bootstrap.Modal.getOrCreateInstance(document.getElementById(modal)).show();
            });
            if (typeof hidePageLoader === 'function') hidePageLoader();
        });
    </script>
</asp:Content>
