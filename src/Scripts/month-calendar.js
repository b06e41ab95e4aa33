// Month grid for the holiday, leave and availability calendars. items: [{date: Date, text, cls, id, deletable}].
function MonthCalendar(containerId, getItems, onDelete) {
    var box = $('#' + containerId), month = new Date();
    month = new Date(month.getFullYear(), month.getMonth(), 1);
    function same(a, b) { return a.getFullYear() === b.getFullYear() && a.getMonth() === b.getMonth() && a.getDate() === b.getDate(); }
    function render() {
        var items = getItems() || [];
        var start = new Date(month); start.setDate(1 - start.getDay());
        var h = '<div class="d-flex align-items-center gap-2 mb-2"><button type="button" class="btn btn-sm btn-outline-secondary mc-prev">&laquo;</button><b>' +
            month.toLocaleString('en-US', { month: 'long', year: 'numeric' }) + '</b><button type="button" class="btn btn-sm btn-outline-secondary mc-next">&raquo;</button></div>';
        h += '<table class="table table-bordered table-sm small" style="table-layout:fixed"><thead><tr>';
        ['Sun', 'Mon', 'Tue', 'Wed', 'Thu', 'Fri', 'Sat'].forEach(function (d) { h += '<th>' + d + '</th>'; });
        h += '</tr></thead><tbody>';
        for (var w = 0; w < 6; w++) {
            h += '<tr>';
            for (var i = 0; i < 7; i++) {
                var d = new Date(start); d.setDate(start.getDate() + w * 7 + i);
                h += '<td style="height:80px;vertical-align:top" class="' + (d.getMonth() === month.getMonth() ? '' : 'text-muted bg-light') + '"><div>' + d.getDate() + '</div>';
                items.forEach(function (it) {
                    if (same(it.date, d)) {
                        h += '<div class="badge ' + (it.cls || 'bg-primary') + ' d-block text-wrap text-start mb-1">' + $('<div>').text(it.text).html() +
                            (it.deletable ? ' <a href="#" class="text-white mc-del" data-id="' + it.id + '">&times;</a>' : '') + '</div>';
                    }
                });
                h += '</td>';
            }
            h += '</tr>';
        }
        h += '</tbody></table>';
        box.html(h);
        box.find('.mc-prev').on('click', function () { month = new Date(month.getFullYear(), month.getMonth() - 1, 1); render(); });
        box.find('.mc-next').on('click', function () { month = new Date(month.getFullYear(), month.getMonth() + 1, 1); render(); });
        box.find('.mc-del').on('click', function (e) { e.preventDefault(); if (onDelete) onDelete($(this).data('id')); });
    }
    return { render: render };
}
// "\/Date(ms)\/" from JavaScriptSerializer
function msDate(s) { var m = /Date\((-?\d+)\)/.exec(s || ''); return m ? new Date(parseInt(m[1], 10)) : new Date(s); }
