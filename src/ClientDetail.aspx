<%@ Page Title="Client Detail" Language="C#" AutoEventWireup="true" CodeBehind="ClientDetail.aspx.cs" Inherits="ElreDor.ClientDetail" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <link rel="stylesheet" href="/lib/jstree/dist/themes/default/style.min.css" />
    <div class="container-fluid py-3">
        <h4>Client Detail</h4>
        <div class="row">
            <div class="col-12 col-lg-4">
                <div class="form-check form-switch mb-2">
                    <input class="form-check-input" type="checkbox" id="chkAssignedOnly" />
                    <label class="form-check-label" for="chkAssignedOnly">Only clients assigned to me</label>
                </div>
                <input type="text" id="treeSearch" class="form-control form-control-sm mb-2" placeholder="Search" />
                <div id="clientTree" class="border rounded p-2" style="max-height: 75vh; overflow: auto;"></div>
            </div>
            <div class="col-12 col-lg-8">
                <div id="NoClientData" runat="server" ClientIDMode="Static" class="alert alert-secondary">Select a client or an entity in the tree.</div>
                <div id="clientDetailBox" runat="server" ClientIDMode="Static" style="display: none;">
                    <div class="card mb-3">
                        <div class="card-body">
                            <h5 class="card-title"><span id="clientNameLabel" runat="server" ClientIDMode="Static"></span>
                                <small class="text-muted">#<span id="clientIdLabel" runat="server" ClientIDMode="Static"></span></small></h5>
                            <div class="row small">
                                <div class="col-6 col-md-3">Status: <span id="Span1" runat="server" ClientIDMode="Static"></span></div>
                                <div class="col-6 col-md-3">Type: <span id="typeField" runat="server" ClientIDMode="Static"></span></div>
                                <div class="col-6 col-md-3">Difficulty: <span id="difficultyField" runat="server" ClientIDMode="Static"></span></div>
                                <div class="col-6 col-md-3">SSN/EIN: <span id="ssnField" runat="server" ClientIDMode="Static"></span></div>
                                <div class="col-6 col-md-3">Tax year end: <span id="taxYearEndField" runat="server" ClientIDMode="Static"></span></div>
                                <div class="col-6 col-md-3">Contact: <span id="contactField"></span></div>
                                <div class="col-6 col-md-3">Phone: <span id="phoneField"></span></div>
                                <div class="col-6 col-md-3">Email: <span id="emailField"></span></div>
                            </div>
                        </div>
                    </div>
                    <div id="contactsHtml" class="mb-3"></div>
                    <div id="projectHtml"></div>
                </div>
            </div>
        </div>
    </div>

    <script src="/lib/jstree/dist/jstree.min.js"></script>
    <script type="text/javascript">
        function postPageMethod(name, data) {
            return $.ajax({
                type: 'POST', url: 'ClientDetail.aspx/' + name, data: JSON.stringify(data),
                contentType: 'application/json; charset=utf-8', dataType: 'json'
            });
        }
        function loadTree() {
            var assigned = $('#chkAssignedOnly').is(':checked');
            if ($('#clientTree').jstree(true)) $('#clientTree').jstree('destroy');
            $('#clientTree').jstree({
                core: {
                    data: function (node, cb) {
                        postPageMethod('GetClientEntityTreeJson', { parentNodeKey: node.id === '#' ? null : node.id, showAssignedOnly: assigned })
                            .done(function (r) { cb(JSON.parse(r.d)); })
                            .fail(function () { toastr.error('Could not load the client tree.'); cb([]); });
                    }
                },
                plugins: ['search'],
                search: { show_only_matches: true }
            }).on('select_node.jstree', function (e, sel) { showNode(sel.node); });
        }
        function showNode(node) {
            var d = node.data || {};
            $('#NoClientData').hide();
            $('#clientDetailBox').show();
            $('#clientNameLabel').text(d.name || node.text);
            $('#clientIdLabel').text(d.clientid || '');
            $('#Span1').text(d.status || '');
            $('#typeField').text(d.type || '');
            $('#difficultyField').text(d.difficulty || '');
            $('#ssnField').text(d.ssn || '');
            $('#taxYearEndField').text(d.taxyearend || '');
            $('#contactField').text(d.contact || '');
            $('#phoneField').text(d.phone || '');
            $('#emailField').text(d.email || '');
            $('#contactsHtml').html('');
            $('#projectHtml').html('<div class="text-muted">Loading…</div>');
            var id = parseInt(String(node.id).substring(2), 10);
            postPageMethod('GetProjectAccordionHtml', { id: id })
                .done(function (r) { $('#contactsHtml').html(r.d.ContactsHtml); $('#projectHtml').html(r.d.ProjectHtml); })
                .fail(function () { $('#projectHtml').html(''); toastr.error('Could not load the details.'); });
        }
        $(function () {
            loadTree();
            $('#chkAssignedOnly').on('change', loadTree);
            var t = null;
            $('#treeSearch').on('keyup', function () {
                clearTimeout(t);
                var v = $(this).val();
                t = setTimeout(function () { $('#clientTree').jstree(true).search(v); }, 300);
            });
            if (typeof hidePageLoader === 'function') hidePageLoader();
        });
    </script>
</asp:Content>
