<%@ Page Title="Company-wide Leave" Language="C#" AutoEventWireup="true" CodeBehind="PanCompanyLeaveEntry.aspx.cs" Inherits="ElreDor.FirmDirectory.PanCompanyLeaveEntry" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4 class="mb-3">Company-wide Leave</h4>
        <div class="card" style="max-width:640px">
            <div class="card-body">
                <p class="text-muted small">Applies one leave day to every active employee: paid where the employee has leave left, unpaid otherwise.</p>
                <div class="mb-3">
                    <label class="form-label">Date</label>
                    <asp:TextBox ID="txtDisconnectDate" runat="server" CssClass="form-control" TextMode="Date"></asp:TextBox>
                </div>
                <asp:TextBox ID="txtToDate" runat="server" Visible="false"></asp:TextBox>
                <div class="mb-3">
                    <label class="form-label">Description</label>
                    <asp:TextBox ID="txtDescription" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="3" MaxLength="500"></asp:TextBox>
                </div>
                <asp:Button ID="btnProceed" runat="server" Text="Proceed" CssClass="btn btn-primary" OnClick="btnProceed_Click" OnClientClick="return confirm('Apply this leave day to all employees?');" />
            </div>
        </div>
    </div>
    <script type="text/javascript">
        $(function () { if (typeof hidePageLoader === 'function') { hidePageLoader(); } });
    </script>
</asp:Content>
