<%@ Page Title="Timesheet" Language="C#" AutoEventWireup="true" CodeBehind="Timesheet.aspx.cs" Inherits="ElreDor.Timesheet.Timesheet" MasterPageFile="~/SiteMaster.Master" EnableEventValidation="false" ClientIDMode="Static" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <link href="/lib/select2/dist/css/select2.min.css" rel="stylesheet" />
    <style>
        .hidden { display: none; }
        .transparent-holyday { background: #fff8e1; }
        .holiday-cell { background: #f1f1f1; }
        .hours-input { width: 55px; }
        .readonly { background: #eee; }
        .btn-fav { padding: 0 4px; color: #f0ad4e; }
        .btn-close-icon { display: inline-block; font-style: normal; color: #dc3545; cursor: pointer; }
        .btn-close-icon::before { content: "\2715"; }
        .favorite-select { display: flex; align-items: center; gap: 2px; }
        #TimesheetTable td, #TimesheetTable th { padding: 2px 4px; font-size: 12px; }
        #TimesheetTable .select2-container { min-width: 180px; }
    </style>
    <asp:ScriptManagerProxy ID="ScriptManagerProxy1" runat="server"></asp:ScriptManagerProxy>
    <div class="container-fluid py-3">
        <div class="d-flex align-items-center gap-3 mb-2">
            <h4 class="mb-0">Timesheet</h4>
            <asp:UpdatePanel ID="updPanel" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <span class="badge bg-info">Status: <asp:Label ID="lblStatus" runat="server"></asp:Label></span>
                    <asp:DropDownList ID="ddlEmployee" runat="server" CssClass="form-select form-select-sm d-inline-block w-auto" AutoPostBack="true" OnSelectedIndexChanged="ddlEmployee_SelectedIndexChanged"></asp:DropDownList>
                </ContentTemplate>
                <Triggers><asp:PostBackTrigger ControlID="ddlEmployee" /></Triggers>
            </asp:UpdatePanel>
        </div>

        <div id="form1" runat="server">
            <asp:HiddenField ID="hfDeleteIds" runat="server" />
            <asp:HiddenField ID="hfUserId" runat="server" />
            <asp:HiddenField ID="hfFromDate" runat="server" />
            <asp:HiddenField ID="hfToDate" runat="server" />

            <!-- Stopwatch -->
            <asp:UpdatePanel ID="upStopwatch" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <div class="card mb-2"><div class="card-body py-2 d-flex flex-wrap align-items-center gap-2">
                        <strong>Stopwatch</strong>
                        <asp:DropDownList ID="ddlClient1" runat="server" CssClass="form-select form-select-sm w-auto" AutoPostBack="true" OnSelectedIndexChanged="ddlClient1_SelectedIndexChanged"></asp:DropDownList>
                        <asp:DropDownList ID="ddlTask1" runat="server" CssClass="form-select form-select-sm w-auto"></asp:DropDownList>
                        <span id="stopwatchDisplay" runat="server" class="fw-bold font-monospace">00:00:00.0</span>
                        <asp:HiddenField ID="hfStopwatchValue" runat="server" />
                        <asp:Button ID="btnStartStopwatch" runat="server" Text="Start" CssClass="btn btn-success btn-sm" OnClick="btnStartStopwatch_Click" />
                        <asp:Button ID="SaveRecord" runat="server" Text="Save" CssClass="btn btn-primary btn-sm" OnClientClick="stopwatchStop();" OnClick="SaveRecord_Click" />
                        <asp:Label ID="lbServerTime" runat="server" CssClass="text-muted small"></asp:Label>
                    </div></div>
                </ContentTemplate>
            </asp:UpdatePanel>

            <div style="display:none">
                <asp:TextBox ID="StartDate" runat="server"></asp:TextBox>
                <asp:TextBox ID="EndDate" runat="server"></asp:TextBox>
                <asp:TextBox ID="Client" runat="server"></asp:TextBox>
                <asp:TextBox ID="Task" runat="server"></asp:TextBox>
                <asp:TextBox ID="EntryDate" runat="server"></asp:TextBox>
                <asp:TextBox ID="EntryValue" runat="server"></asp:TextBox>
                <asp:TextBox ID="EntryDescription" runat="server"></asp:TextBox>
            </div>

            <asp:ScriptManagerProxy ID="ScriptManagerProxy2" runat="server"></asp:ScriptManagerProxy>
            <asp:UpdatePanel ID="upTimeSheet" runat="server" UpdateMode="Conditional">
                <ContentTemplate>
                    <div class="d-flex flex-wrap align-items-center gap-2 mb-2">
                        <asp:CheckBox ID="WorkingDays" runat="server" CssClass="d-none" />
                        <asp:Button ID="WorkDays" runat="server" Text="Working days" CssClass="btn btn-outline-secondary btn-sm" OnClick="WorkDays_Click" />
                        <asp:CheckBox ID="chkTodayEntry" runat="server" CssClass="d-none" />
                        <asp:Button ID="TodayEntry" runat="server" Text="Today" CssClass="btn btn-outline-secondary btn-sm" OnClick="TodayEntry_Click" />
                        <asp:Button ID="btnCurrentPeriod" runat="server" Text="All days" CssClass="btn btn-outline-secondary btn-sm" OnClick="btnCurrentPeriod_Click" />
                        <asp:Button ID="btnPrevious" runat="server" Text="&laquo; Previous" CssClass="btn btn-outline-primary btn-sm" OnClick="btnPrevious_Click" />
                        <asp:Label ID="lblDateRange" runat="server" CssClass="fw-bold"></asp:Label>
                        <asp:Label ID="lblDateRangeActual" runat="server" CssClass="d-none"></asp:Label>
                        <asp:Button ID="btnNext" runat="server" Text="Next &raquo;" CssClass="btn btn-outline-primary btn-sm" OnClick="btnNext_Click" />
                        <asp:LinkButton ID="lnkExportXls" runat="server" CssClass="btn btn-outline-success btn-sm skip-loader" OnClick="lnkExportXls_Click">Export .xls</asp:LinkButton>
                        <asp:LinkButton ID="lnkExportXlsx" runat="server" CssClass="btn btn-outline-success btn-sm skip-loader" OnClick="lnkExportXlsx_Click">Export .xlsx</asp:LinkButton>
                    </div>
                    <asp:Panel ID="pnlExport" runat="server" Visible="false">
                        <asp:GridView ID="gvExport" runat="server" AutoGenerateColumns="true"></asp:GridView>
                    </asp:Panel>

                    <div class="table-responsive" id="timesheetWrapper">
                        <asp:PlaceHolder ID="phTimesheet" runat="server"></asp:PlaceHolder>
                    </div>

                    <div class="d-flex flex-wrap gap-2 mt-2">
                        <asp:Button ID="btnAddRow" runat="server" Text="Add row" CssClass="btn btn-secondary btn-sm" OnClick="btnAddRow_Click" />
                        <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="d-none" OnClick="btnSave_Click" />
                        <asp:Button ID="btnDelete" runat="server" Text="Delete selected" CssClass="d-none" OnClick="btnDelete_Click" />
                        <asp:Button ID="btnConfirmDelete" runat="server" Text="Delete selected" CssClass="btn btn-outline-danger btn-sm" OnClientClick="return confirmDeleteSelected();" OnClick="btnDelete_Click" />
                        <asp:Button ID="btnDeleteAll" runat="server" Text="Delete all" CssClass="btn btn-danger btn-sm" OnClientClick="return confirm('Delete all entries of this period?');" OnClick="btnDeleteAll_Click" />
                        <asp:Button ID="btnCopyTimeSheet" runat="server" Text="Copy timesheet to current period" CssClass="btn btn-outline-primary btn-sm" OnClick="btnCopyTimeSheet_Click" />
                        <asp:Button ID="btnSubmit" runat="server" Text="Submit" CssClass="btn btn-primary btn-sm" OnClick="btnSubmit_Click" />
                        <asp:Button ID="btnWithdraw" runat="server" Text="Withdraw" CssClass="btn btn-warning btn-sm" OnClick="btnWithdraw_Click" />
                        <asp:Button ID="btnSaveDesc" runat="server" Text="Save description" CssClass="d-none" OnClick="btnSaveDesc_Click" />
                        <asp:Button ID="Button1" runat="server" Text="" CssClass="d-none" />
                    </div>
                    <div class="small text-muted mt-2">
                        Employee: <asp:Label ID="EmployeeID" runat="server"></asp:Label>
                        <asp:Label ID="MinHrs" runat="server" CssClass="d-none"></asp:Label>
                        <asp:Label ID="CalculatedDate" runat="server" CssClass="d-none"></asp:Label>
                        <asp:Label ID="lblErrorMessage" runat="server" CssClass="text-danger"></asp:Label>
                    </div>
                </ContentTemplate>
                <Triggers>
                    <asp:PostBackTrigger ControlID="lnkExportXls" />
                    <asp:PostBackTrigger ControlID="lnkExportXlsx" />
                </Triggers>
            </asp:UpdatePanel>
        </div>
    </div>

    <!-- Description / time modal -->
    <div class="modal fade" id="descModal" tabindex="-1">
        <div class="modal-dialog"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Entry details</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body">
                <label class="form-label">Description</label>
                <textarea id="modalDesc" class="form-control" rows="3"></textarea>
                <div class="row mt-2">
                    <div class="col"><label class="form-label">From</label><input type="time" id="modalFrom" class="form-control" /></div>
                    <div class="col"><label class="form-label">To</label><input type="time" id="modalTo" class="form-control" /></div>
                </div>
            </div>
            <div class="modal-footer"><button type="button" class="btn btn-primary" id="modalDescSave">Save</button></div>
        </div></div>
    </div>

    <script src="/lib/select2/dist/js/select2.min.js"></script>
    <script>
        function tsPageMethod(name, data) {
            return $.ajax({ type: 'POST', url: window.location.pathname.replace(/\/$/, '') .replace(/(\.aspx)?$/, '.aspx') + '/' + name,
                data: JSON.stringify(data), contentType: 'application/json; charset=utf-8', dataType: 'json' });
        }
        function tsEmployeeId() { return $('#ddlEmployee').val() || $('#hfUserId').val(); }
        function tsEmployeeName() { return $('#ddlEmployee option:selected').text() || $('#EmployeeID').text(); }
        function tsDateOf(input) {
            // ids: txtDay_{row}_{MMdd}; the year comes from the period start (periods never cross a year)
            var parts = input.id.split('_'); var mmdd = parts[2];
            var year = ($('#hfFromDate').val() || '').substring(0, 4) || new Date().getFullYear();
            return year + '-' + mmdd.substring(0, 2) + '-' + mmdd.substring(2, 4);
        }
        function tsRowOf(input) { return input.id.split('_')[1]; }

        function triggerSave(input) {
            var row = tsRowOf(input);
            var client = $('#ddlClient_' + row).val(), task = $('#ddlTask_' + row).val();
            if (!client || !task) { toastr.error('Please select client and task first.'); input.value = ''; return; }
            var hours = parseFloat(input.value || '0');
            if (isNaN(hours) || hours < 0 || hours > 24) { toastr.error('Hours must be between 0 and 24.'); return; }
            var desc = $('#' + input.id.replace('txtDay_', 'txtDesc_')).val() || '';
            tsPageMethod('SaveHoursAjax', { employeeId: tsEmployeeId(), employeeName: tsEmployeeName(), client: client, task: task,
                date: tsDateOf(input), hours: hours, description: desc })
                .done(function () { recalcTotals(); toastr.success('Saved'); })
                .fail(function () { toastr.error('Could not save.'); });
        }
        function recalcTotals() {
            $('#TimesheetTable tr').each(function () {
                var inputs = $(this).find('input.hours-input, input[id^=txtDay_]');
                if (!inputs.length) return;
                var sum = 0; inputs.each(function () { sum += parseFloat(this.value || '0') || 0; });
                var row = inputs[0].id.split('_')[1];
                $('#rowTotal_' + row).text(sum.toFixed(2));
            });
        }
        var currentDesc = null;
        function toggleDescription(descId, fromId, toId, hourId) {
            currentDesc = { desc: descId, from: fromId, to: toId, hour: hourId };
            $('#modalDesc').val($('#' + descId).val()); $('#modalFrom').val($('#' + fromId).val()); $('#modalTo').val($('#' + toId).val());
            bootstrap.Modal.getOrCreateInstance(document.getElementById('descModal')).show();
            return false;
        }
        $(document).on('click', '#modalDescSave', function () {
            if (!currentDesc) return;
            var hourInput = document.getElementById(currentDesc.hour);
            var row = tsRowOf(hourInput);
            var client = $('#ddlClient_' + row).val(), task = $('#ddlTask_' + row).val();
            if (!client || !task) { toastr.error('Please select client and task first.'); return; }
            $('#' + currentDesc.desc).val($('#modalDesc').val()); $('#' + currentDesc.from).val($('#modalFrom').val()); $('#' + currentDesc.to).val($('#modalTo').val());
            tsPageMethod('SaveDescAjax', { userId: tsEmployeeId(), userName: tsEmployeeName(), client: client, task: task, date: tsDateOf(hourInput),
                description: $('#modalDesc').val(), fromTime: $('#modalFrom').val(), toTime: $('#modalTo').val(), duration: hourInput.value || '0' })
                .done(function () { toastr.success('Description saved'); bootstrap.Modal.getInstance(document.getElementById('descModal')).hide(); })
                .fail(function () { toastr.error('Could not save the description.'); });
        });

        function deleteRow(el) {
            var tr = $(el).closest('tr'); var ids = [];
            tr.find('input[type=hidden][id^=hfTS_]').each(function () { if (this.value) ids.push(this.value); });
            if (!ids.length) { tr.remove(); recalcTotals(); return false; }
            if (!confirm('Delete the entries of this row?')) return false;
            $('#hfDeleteIds').val(ids.join(','));
            $('#btnDelete').click();
            return false;
        }
        function confirmDeleteSelected() {
            var ids = $('#hfDeleteIds').val();
            if (!ids) { toastr.error('Select a row to delete with its bin button.'); return false; }
            return confirm('Delete selected entries?');
        }
        function onClientTaskChanged(select) {
            var row = select.id.split('_')[1];
            var c = $('#ddlClient_' + row), t = $('#ddlTask_' + row);
            var oldC = c.attr('data-old'), oldT = t.attr('data-old');
            if (oldC && oldT && c.val() && t.val()) {
                tsPageMethod('UpdateClientTaskForRange', { OldClient: oldC, OldTask: oldT, NewClient: c.val(), NewTask: t.val(),
                    FromDate: $('#hfFromDate').val(), ToDate: $('#hfToDate').val() })
                    .done(function (r) { toastr.info(r.d); c.attr('data-old', c.val()); t.attr('data-old', t.val()); });
            } else { c.attr('data-old', c.val()); t.attr('data-old', t.val()); }
        }
        function toggleFavoriteRow(ddlId, btnId, type) {
            var ddl = $('#' + ddlId), id = ddl.val();
            if (!id) { toastr.error('Select an item first.'); return false; }
            var opt = ddl.find('option:selected'); var isFav = opt.attr('data-fav') === '1';
            tsPageMethod('ToggleFavorite', { type: type, id: id, isFav: isFav ? '0' : '1' }).done(function () {
                opt.attr('data-fav', isFav ? '0' : '1');
                $('#' + btnId).find('i').toggleClass('fa-star', !isFav).toggleClass('fa-star-o', isFav);
                refreshDropdowns(type);
                toastr.success(isFav ? 'Removed from favourites' : 'Added to favourites');
            });
            return false;
        }
        function refreshDropdowns(type) {
            var method = type === 'client' ? 'GetClientsForDropdown' : 'GetTasksForDropdown';
            tsPageMethod(method, {}).done(function (r) {
                $('select[id^=' + (type === 'client' ? 'ddlClient_' : 'ddlTask_') + ']').each(function () {
                    var sel = $(this), val = sel.val();
                    $.each(r.d, function (_, it) { sel.find('option[value="' + it.Id + '"]').attr('data-fav', (it.IsFav === 'True' || it.IsFav === '1') ? '1' : '0'); });
                    sel.val(val);
                });
            });
        }
        function initializeSelect2InTable() {
            if ($.fn.select2) {
                $('#TimesheetTable select.select2').each(function () {
                    if (!$(this).hasClass('select2-hidden-accessible')) $(this).select2({ width: 'style' });
                });
                $('#TimesheetTable select.select2').off('select2:select.ts').on('select2:select.ts', function () { onClientTaskChanged(this); });
            }
        }
        function makeTimesheetTableResponsive() { $('#TimesheetTable').addClass('table table-bordered table-sm'); }
        function disableTimesheetActions() {
            $('#TimesheetTable input, #TimesheetTable select').prop('disabled', true);
            $('#btnAddRow, #btnConfirmDelete, #btnDeleteAll, #btnSubmit').prop('disabled', true);
        }
        function enableTimesheetActions() {
            $('#btnAddRow, #btnConfirmDelete, #btnDeleteAll, #btnSubmit').prop('disabled', false);
        }

        // Stopwatch: counts from the server's elapsed time while a record is active.
        var swTimer = null, swStart = null;
        function swRender() {
            var ms = Date.now() - swStart; var s = Math.floor(ms / 1000);
            var txt = String(Math.floor(s / 3600)).padStart(2, '0') + ':' + String(Math.floor(s / 60) % 60).padStart(2, '0') + ':' + String(s % 60).padStart(2, '0');
            $('#stopwatchDisplay').text(txt); $('#hfStopwatchValue').val(txt);
        }
        function stopwatchStop() { if (swTimer) { swRender(); clearInterval(swTimer); swTimer = null; } }
        function stopwatchInit() {
            if (typeof window.elapsedMillisecondsFromServer === 'number' && !swTimer) {
                swStart = Date.now() - window.elapsedMillisecondsFromServer; swTimer = setInterval(swRender, 1000);
            }
        }
        // Mono indents the (empty) text of the hidden description textareas: drop that whitespace.
        function trimDescriptions() { $('textarea[id^=txtDesc_]').each(function () { this.value = $.trim(this.value); }); }
        $(function () {
            trimDescriptions(); initializeSelect2InTable(); makeTimesheetTableResponsive(); stopwatchInit();
            if (window.Sys && Sys.WebForms) {
                Sys.WebForms.PageRequestManager.getInstance().add_endRequest(function () { trimDescriptions(); initializeSelect2InTable(); makeTimesheetTableResponsive(); if (typeof hidePageLoader === 'function') hidePageLoader(); });
            }
        });
    </script>
</asp:Content>
