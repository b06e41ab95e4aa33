<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="UserTimeOutRequest.ascx.cs" Inherits="ElreDor.Timesheet.UserTimeOutRequest" %>
<div class="row g-3">
    <div class="col-lg-5">
        <div class="card"><div class="card-body">
            <h5 class="card-title">Request time off</h5>
            <asp:UpdatePanel ID="upModal" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <div class="mb-2"><label class="form-label small mb-0">Employee</label>
                        <asp:DropDownList ID="ddlEmployee" runat="server" CssClass="form-select form-select-sm" AutoPostBack="true" OnSelectedIndexChanged="ddlEmployee_SelectedIndexChanged"></asp:DropDownList></div>
                    <asp:HiddenField ID="hdnUserId" runat="server" />
                    <asp:HiddenField ID="hdn_leavecategoryid" runat="server" />
                    <asp:HiddenField ID="hdnTotalHours" runat="server" Value="0" />
                    <asp:HiddenField ID="hdnAvailableBalance" runat="server" Value="0" />
                    <asp:HiddenField ID="hdnNewBalance" runat="server" Value="0" />
                    <div class="mb-2"><label class="form-label small mb-0">Notify</label>
                        <asp:ListBox ID="lstTo" runat="server" SelectionMode="Multiple" CssClass="form-select form-select-sm" Rows="3"></asp:ListBox></div>
                    <div class="mb-2"><label class="form-label small mb-0">Subject</label><asp:TextBox ID="txtSubject" runat="server" CssClass="form-control form-control-sm"></asp:TextBox></div>
                    <div class="row g-2 mb-2">
                        <div class="col"><label class="form-label small mb-0">Category</label><asp:DropDownList ID="ddlCategory" runat="server" CssClass="form-select form-select-sm tor-category"></asp:DropDownList></div>
                        <div class="col"><label class="form-label small mb-0">Show time as</label><asp:DropDownList ID="ddlShowTime" runat="server" CssClass="form-select form-select-sm"></asp:DropDownList></div>
                    </div>
                    <div class="small mb-2">Allotted: <asp:Label ID="lblAllotted" runat="server" CssClass="tor-allotted">0</asp:Label> h &middot; Balance: <asp:Label ID="lblBalance" runat="server" CssClass="tor-balance">0</asp:Label> h</div>
                    <div class="d-none">
                        <asp:Label ID="lblVacationLeaveEntitlement" runat="server"></asp:Label><asp:Label ID="lblEmployeeVacationLeaveBalance" runat="server"></asp:Label>
                        <asp:Label ID="lblBereavementLeaveEntitlement" runat="server"></asp:Label><asp:Label ID="lblEmployeeBereavementLeaveBalance" runat="server"></asp:Label>
                        <asp:Label ID="lbljurydutyLeaveEntitlement" runat="server"></asp:Label><asp:Label ID="lblEmployeejurydutyLeaveBalance" runat="server"></asp:Label>
                        <asp:Label ID="lblsickoffLeaveEntitlement" runat="server"></asp:Label><asp:Label ID="lblEmployeesickoffLeaveBalance" runat="server"></asp:Label>
                        <asp:Label ID="Label1" runat="server"></asp:Label><asp:Label ID="lblEmployeeUnpaidLeaveBalance" runat="server"></asp:Label>
                    </div>
                    <div class="form-check mb-2"><asp:CheckBox ID="chk_IsFullDay" runat="server" Checked="true" CssClass="tor-fullday" Text=" Full day" /></div>
                    <div class="row g-2 mb-2">
                        <div class="col"><label class="form-label small mb-0">From (MM/dd/yyyy)</label><asp:TextBox ID="txtStartDate" runat="server" CssClass="form-control form-control-sm tor-from" placeholder="MM/dd/yyyy"></asp:TextBox></div>
                        <div class="col"><label class="form-label small mb-0">To (MM/dd/yyyy)</label><asp:TextBox ID="txtEnd" runat="server" CssClass="form-control form-control-sm tor-to" placeholder="MM/dd/yyyy" OnTextChanged="txtEnd_TextChanged"></asp:TextBox></div>
                    </div>
                    <div class="row g-2 mb-2 tor-times" style="display:none">
                        <div class="col"><label class="form-label small mb-0">Start time</label><asp:TextBox ID="txtStartTime" runat="server" TextMode="Time" CssClass="form-control form-control-sm tor-stime"></asp:TextBox></div>
                        <div class="col"><label class="form-label small mb-0">End time</label><asp:TextBox ID="txtEndTime" runat="server" TextMode="Time" CssClass="form-control form-control-sm tor-etime"></asp:TextBox></div>
                    </div>
                    <div class="small mb-2">Hours: <asp:Label ID="lblTotalHours" runat="server" CssClass="tor-total">0</asp:Label> &middot; Available: <asp:Label ID="ActualLeaveBalance" runat="server" CssClass="tor-actual">0</asp:Label> &middot; After: <asp:Label ID="NewLeaveBalance" runat="server" CssClass="tor-new">0</asp:Label></div>
                    <div class="mb-2"><label class="form-label small mb-0">Note</label><asp:TextBox ID="txtdescription" runat="server" TextMode="MultiLine" Rows="2" CssClass="form-control form-control-sm"></asp:TextBox></div>
                    <asp:Button ID="btnSend" runat="server" Text="Send request" CssClass="btn btn-primary btn-sm tor-send" OnClientClick="return torValidate(this);" OnClick="btnSend_Click" />
                </ContentTemplate>
                <Triggers><asp:PostBackTrigger ControlID="btnSend" /><asp:PostBackTrigger ControlID="ddlEmployee" /></Triggers>
            </asp:UpdatePanel>
        </div></div>
    </div>
    <div class="col-lg-7">
        <h5>My requests</h5>
        <table class="table table-sm table-bordered align-middle">
            <thead class="table-light"><tr><th>Category</th><th>From</th><th>To</th><th>Hours</th><th>Status</th><th></th></tr></thead>
            <tbody>
            <asp:Repeater ID="Repeater1" runat="server" OnItemDataBound="Repeater1_ItemDataBound" OnItemCommand="Repeater1_ItemCommand">
                <ItemTemplate>
                    <tr><td><%# Eval("CategoryName") %></td>
                        <asp:TableCell ID="tdFromDate" runat="server"></asp:TableCell>
                        <asp:TableCell ID="tdToDate" runat="server"></asp:TableCell>
                        <td><%# Eval("EmpAppliedLeaves") %></td>
                        <td><span class='badge <%# ElreDor.Classes.Utility.GetLeaveStatusClass(Eval("ApprovalStatus").ToString()) %>'><%# Eval("ApprovalStatus") %></span></td>
                        <td><asp:HiddenField ID="hfLeaveData" runat="server" Value='<%# Eval("FromText") + "|" + Eval("ToText") + "|" + Eval("ApprovalStatus") %>' />
                            <asp:LinkButton ID="lnkWithdraw" runat="server" CommandName="Withdraw" CommandArgument='<%# Eval("Id") %>' CssClass="btn btn-outline-warning btn-sm"
                                Visible='<%# Eval("ApprovalStatus").ToString() == "Pending" || Eval("ApprovalStatus").ToString() == "Approved" %>' OnClientClick="return confirm('Withdraw this request?');">Withdraw</asp:LinkButton></td></tr>
                </ItemTemplate>
            </asp:Repeater>
            </tbody>
        </table>
    </div>
</div>
<script>
    window.torHolidays = <%= HolidayDatesJson %>;
</script>
<script src="/Scripts/timeoff-request.js"></script>
