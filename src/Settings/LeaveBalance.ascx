<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="LeaveBalance.ascx.cs" Inherits="ElreDor.Settings.LeaveBalance" %>
<div class="table-responsive">
<asp:GridView ID="gvLeaveBalance" runat="server" AutoGenerateColumns="false" DataKeyNames="Email" CssClass="table table-striped table-bordered table-sm align-middle"
    OnRowEditing="gvLeaveBalance_RowEditing" OnRowCancelingEdit="gvLeaveBalance_RowCancelingEdit" OnRowUpdating="gvLeaveBalance_RowUpdating" OnRowDataBound="gvLeaveBalance_RowDataBound"
    EmptyDataText="No leave balances.">
    <Columns>
        <asp:BoundField DataField="EmployeeName" HeaderText="Employee" ReadOnly="true" />
        <asp:BoundField DataField="Email" HeaderText="Email" ReadOnly="true" />
        <asp:BoundField DataField="Vacation" HeaderText="Vacation" ControlStyle-CssClass="form-control form-control-sm" />
        <asp:BoundField DataField="Bereavement" HeaderText="Bereavement" ControlStyle-CssClass="form-control form-control-sm" />
        <asp:BoundField DataField="JuryDuty" HeaderText="Jury Duty" ControlStyle-CssClass="form-control form-control-sm" />
        <asp:BoundField DataField="SickTimeOff" HeaderText="Sick Time Off" ControlStyle-CssClass="form-control form-control-sm" />
        <asp:BoundField DataField="UnpaidTimeOff" HeaderText="Unpaid Time Off" ControlStyle-CssClass="form-control form-control-sm" />
        <asp:BoundField DataField="PaidTimeoffManagement" HeaderText="Paid Timeoff by Management" ControlStyle-CssClass="form-control form-control-sm" />
        <asp:BoundField DataField="NYUnpaidSickLeave" HeaderText="NY Unpaid Sick Leave" ControlStyle-CssClass="form-control form-control-sm" />
        <asp:CommandField ButtonType="Link" ShowEditButton="true" />
    </Columns>
</asp:GridView>
</div>
