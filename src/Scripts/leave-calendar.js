// Team leave timeline: one row per employee, one column per day of the month; cells show approved and
// pending leave and holidays. Data from LeaveCalendar.aspx page methods GetEmployees and GetLeaveEvents.
function LeaveTimeline(containerId, opts) {
    var box = $('#' + containerId), month = new Date(), employees = [];
    opts = opts || {};
    function pm(name, data) {
        return $.ajax({ type: 'POST', url: '/Timesheet/LeaveCalendar.aspx/' + name, contentType: 'application/json; charset=utf-8',
            dataType: 'json', data: JSON.stringify(data || {}) });
    }
    function iso(d) { return d.getFullYear() + '-' + String(d.getMonth() + 1).padStart(2, '0') + '-' + String(d.getDate()).padStart(2, '0'); }
    function render(events) {
        var first = new Date(month.getFullYear(), month.getMonth(), 1), days = new Date(month.getFullYear(), month.getMonth() + 1, 0).getDate();
        var ids = opts.employeeIds ? opts.employeeIds() : [];
        var rows = employees.filter(function (e) { return !ids.length || ids.indexOf(e.key) >= 0; });
        var h = '<div class="d-flex align-items-center gap-2 mb-2"><button type="button" class="btn btn-sm btn-outline-secondary lt-prev">&laquo;</button><b>' +
            first.toLocaleString('en-US', { month: 'long', year: 'numeric' }) + '</b><button type="button" class="btn btn-sm btn-outline-secondary lt-next">&raquo;</button>' +
            '<span class="badge bg-success">Approved</span><span class="badge bg-warning text-dark">Pending</span><span class="badge bg-info text-dark">Holiday</span></div>';
        h += '<div class="table-responsive"><table class="table table-bordered table-sm small lt-table"><thead><tr><th>Employee</th>';
        for (var d = 1; d <= days; d++) h += '<th class="text-center">' + d + '</th>';
        h += '</tr></thead><tbody>';
        rows.forEach(function (e) {
            h += '<tr><td class="text-nowrap">' + $('<div>').text(e.name).html() + '</td>';
            for (var d = 1; d <= days; d++) {
                var day = iso(new Date(month.getFullYear(), month.getMonth(), d)), cls = '', title = '';
                events.forEach(function (ev) {
                    if (ev.resource_id === e.key && ev.start_date.substring(0, 10) <= day && ev.end_date.substring(0, 10) >= day) {
                        cls = ev.status === 'Approved' ? 'bg-success' : ev.status === 'Pending' ? 'bg-warning' : 'bg-info'; title = ev.category + ' (' + ev.status + ')';
                    }
                });
                h += '<td class="' + cls + '" title="' + $('<div>').text(title).html() + '"></td>';
            }
            h += '</tr>';
        });
        h += '</tbody></table></div>';
        box.html(h);
        box.find('.lt-prev').on('click', function () { month = new Date(month.getFullYear(), month.getMonth() - 1, 1); load(); });
        box.find('.lt-next').on('click', function () { month = new Date(month.getFullYear(), month.getMonth() + 1, 1); load(); });
    }
    function load() {
        var from = new Date(month.getFullYear(), month.getMonth(), 1), to = new Date(month.getFullYear(), month.getMonth() + 1, 1);
        pm('GetLeaveEvents', { fromDate: iso(from), toDate: iso(to), employeeIds: opts.employeeIds ? opts.employeeIds() : [],
            locationNames: opts.locationNames ? opts.locationNames() : [] }).done(function (r) { render(r.d || []); });
    }
    pm('GetEmployees').done(function (r) { employees = r.d || []; load(); });
    return { reload: load };
}
