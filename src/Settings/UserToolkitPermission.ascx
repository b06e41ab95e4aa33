<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="UserToolkitPermission.ascx.cs" Inherits="ElreDor.Settings.UserToolkitPermission" %>
<div id="toolkitMessage" class="alert alert-warning d-none"></div>
<div class="table-responsive">
    <table class="table table-striped table-bordered table-sm align-middle" id="toolkitTable">
        <thead class="table-light"><tr><th>Name</th><th>User name</th><th>Email</th><th>Phone</th><th>Requested</th><th>Expires</th><th>Status</th><th style="width:200px">Role</th></tr></thead>
        <tbody><tr><td colspan="8" class="text-muted text-center">Loading…</td></tr></tbody>
    </table>
</div>
<script type="text/javascript">
    var toolkitLoaded = false;
    function toolkitDate(v) {
        if (!v) { return ''; }
        var m = /\/Date\((-?\d+)\)\//.exec(v);
        if (!m) { return v; }
        var d = new Date(parseInt(m[1], 10));
        return ('0' + (d.getMonth() + 1)).slice(-2) + '/' + ('0' + d.getDate()).slice(-2) + '/' + d.getFullYear();
    }
    function loadToolkitTab() {
        if (toolkitLoaded) { return; }
        toolkitLoaded = true;
        settingsCall('GetToolkitTabData', {}, function (res) {
            var body = $('#toolkitTable tbody').empty();
            if (!res || !res.Success) { $('#toolkitMessage').removeClass('d-none').text(res ? res.Message : 'Toolkit data could not be loaded.'); return; }
            if (!res.Users || res.Users.length === 0) { body.append('<tr><td colspan="8" class="text-muted text-center">No Toolkit users.</td></tr>'); return; }
            $.each(res.Users, function (i, u) {
                var sel = $('<select class="form-select form-select-sm toolkit-role">').attr('data-id', u.UserId).attr('data-name', u.UserName);
                if (!res.Roles.some(function (r) { return r.Role === u.Role; })) { sel.append($('<option>').val('').text(u.Role || '-- none --')); }
                $.each(res.Roles, function (j, r) { sel.append($('<option>').val(r.Role).text(r.Role)); });
                sel.val(res.Roles.some(function (r) { return r.Role === u.Role; }) ? u.Role : '');
                sel.data('current', sel.val());
                body.append($('<tr>').append($('<td>').text(u.FullName), $('<td>').text(u.UserName), $('<td>').text(u.Email), $('<td>').text(u.PhoneNumber || ''),
                    $('<td>').text(toolkitDate(u.RequestDate)), $('<td>').text(toolkitDate(u.ExpiryDate)), $('<td>').text(u.StatusName || ''), $('<td>').append(sel)));
            });
        });
    }
    $(function () {
        $('#toolkitTable').on('change', '.toolkit-role', function () {
            var sel = $(this);
            if (!sel.val()) { return; }
            settingsCall('UpdateToolkitUserRole', { userId: parseInt(sel.attr('data-id'), 10), userName: sel.attr('data-name'), newRole: sel.val() }, function (res) {
                if (res && res.Success) {
                    toastr.success(res.Message);
                    if (res.Warning) { toastr.warning(res.Warning); }
                    sel.data('current', sel.val());
                } else {
                    toastr.error(res ? res.Message : 'Something went wrong. Please try again.');
                    sel.val(sel.data('current'));
                }
            });
        });
    });
</script>
