// Time-off request form (UserTimeOutRequest control, TimeOutRequest page): works out the requested hours
// (8 per working day, weekends and holidays left out; from/to times when not full day), looks up the
// category balance through TimeOff.aspx/GetLeaveBalance and fills the hidden fields the server reads.
(function ($) {
    function parseUs(s) { var m = /^(\d{1,2})\/(\d{1,2})\/(\d{4})$/.exec($.trim(s || '')); return m ? new Date(+m[3], +m[1] - 1, +m[2]) : null; }
    function iso(d) { return d.getFullYear() + '-' + String(d.getMonth() + 1).padStart(2, '0') + '-' + String(d.getDate()).padStart(2, '0'); }
    function field(cls) { return $('.' + cls + ', .' + cls + ' input').filter('input,select,span'); }
    function hidden(idPart) { return $('input[type=hidden][id$="' + idPart + '"]'); }

    function hours() {
        var from = parseUs($('.tor-from').val()), to = parseUs($('.tor-to').val());
        if (!from || !to || to < from) return 0;
        var full = $('.tor-fullday input, input.tor-fullday').is(':checked');
        var hol = window.torHolidays || [];
        var days = 0;
        for (var d = new Date(from); d <= to; d.setDate(d.getDate() + 1)) {
            if (d.getDay() !== 0 && d.getDay() !== 6 && hol.indexOf(iso(d)) < 0) days++;
        }
        if (full) return days * 8;
        var st = $('.tor-stime').val(), et = $('.tor-etime').val();
        if (!st || !et) return 0;
        var a = st.split(':'), b = et.split(':');
        var perDay = Math.max(0, (+b[0] * 60 + +b[1] - (+a[0] * 60 + +a[1])) / 60);
        return Math.round(days * perDay * 100) / 100;
    }
    function refresh() {
        var h = hours();
        var avail = parseFloat(hidden('hdnAvailableBalance').val() || '0') || 0;
        hidden('hdnTotalHours').val(h); hidden('hdnNewBalance').val(avail - h);
        $('.tor-total').text(h); $('.tor-actual').text(avail); $('.tor-new').text(avail - h);
    }
    function loadBalance() {
        var cat = $('.tor-category').val();
        hidden('hdn_leavecategoryid').val(cat);
        var uid = $('select[id$="ddlEmployee"]').val();
        if (!cat || cat === '0') { hidden('hdnAvailableBalance').val(0); refresh(); return; }
        $.ajax({ type: 'POST', url: '/Timesheet/TimeOff.aspx/GetLeaveBalance', contentType: 'application/json; charset=utf-8', dataType: 'json',
            data: JSON.stringify({ userId: parseInt(uid, 10), leaveCategoryId: parseInt(cat, 10) }) })
            .done(function (r) {
                var d = r.d || {}; $('.tor-allotted').text(d.Default); $('.tor-balance').text(d.Employee);
                hidden('hdnAvailableBalance').val(parseFloat(d.Employee) || 0); refresh();
            });
    }
    window.torValidate = function () {
        refresh();
        if (!$('.tor-category').val() || $('.tor-category').val() === '0') { toastr.error('Please select a category.'); return false; }
        if (!parseUs($('.tor-from').val()) || !parseUs($('.tor-to').val())) { toastr.error('Please enter From and To as MM/dd/yyyy.'); return false; }
        if (parseUs($('.tor-to').val()) < parseUs($('.tor-from').val())) { toastr.error('End Date cannot be earlier than Start Date.'); return false; }
        if (!(parseFloat(hidden('hdnTotalHours').val()) > 0)) { toastr.error('The request covers no working hours.'); return false; }
        var st = $('select[id$="ddlShowTime"]'); if (st.length && (!st.val() || st.val() === '0')) { toastr.error('Please select how to show the time.'); return false; }
        return true;
    };
    $(document).on('change', '.tor-category', loadBalance);
    $(document).on('change keyup', '.tor-from, .tor-to, .tor-stime, .tor-etime', refresh);
    $(document).on('change', '.tor-fullday input, input.tor-fullday', function () { $('.tor-times').toggle(!this.checked); refresh(); });
    $(function () { $('.tor-stime, .tor-etime').attr('type', 'time'); /* Mono renders TextMode="Time" without its type */ loadBalance(); if (typeof hidePageLoader === 'function') hidePageLoader(); });
})(jQuery);
