<%@ Page Title="Presentations" Language="C#" AutoEventWireup="true" CodeBehind="Presentations.aspx.cs" Inherits="ElreDor.Marketing.Presentations" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <link rel="stylesheet" href="/lib/jstree/dist/themes/default/style.min.css" />
    <div class="container-fluid py-3">
        <h4 class="mb-3">Presentations</h4>
        <div class="row">
            <div class="col-md-3">
                <div class="card mb-3">
                    <div class="card-header">Folders</div>
                    <div class="card-body"><div id="folderTree"></div></div>
                </div>
            </div>
            <div class="col-md-9">
                <div id="clientDetailBox" runat="server" class="card">
                    <div class="card-header" id="currentFolderLabel">Presentations</div>
                    <div class="card-body p-0">
                        <table class="table table-sm table-hover align-middle mb-0" id="fileTable">
                            <thead class="table-light">
                                <tr><th>Name</th><th>Type</th><th>Modified</th><th>Size</th><th>Last updated by</th><th></th></tr>
                            </thead>
                            <tbody></tbody>
                        </table>
                    </div>
                </div>
            </div>
        </div>
    </div>

    <script src="/lib/jstree/dist/jstree.min.js"></script>
    <script type="text/javascript">
        var downloadUrl = '/Marketing/Download.ashx';
        function callPage(method, payload, done) {
            $.ajax({
                type: 'POST', url: 'Presentations.aspx/' + method, contentType: 'application/json; charset=utf-8', dataType: 'json',
                data: JSON.stringify(payload || {}),
                success: function (r) { done(r.d); },
                error: function () { toastr.error('Something went wrong. Please try again.'); }
            });
        }
        function loadFiles(folderPath, label) {
            $('#currentFolderLabel').text(label || 'Presentations');
            callPage('GetFilesInFolder', { folderPath: folderPath }, function (files) {
                var body = $('#fileTable tbody').empty();
                if (!files || files.length === 0) {
                    body.append('<tr><td colspan="6" class="text-muted text-center">No files in this folder.</td></tr>');
                    return;
                }
                $.each(files, function (i, f) {
                    var tr = $('<tr>');
                    var name = $('<td>').append($('<i>').addClass(f.FileIcon || 'fa fa-file-o').addClass('me-2'));
                    if (f.IsFolder) {
                        name.append($('<a href="#" class="open-folder">').attr('data-path', f.FilePath).text(f.FileName));
                    } else if (f.FilePath && f.FilePath !== '#') {
                        name.append($('<a target="_blank">').attr('href', downloadUrl + '?path=' + encodeURIComponent(f.FilePath) + '&mode=view').text(f.FileName));
                    } else {
                        name.append($('<span>').text(f.FileName));
                    }
                    tr.append(name);
                    tr.append($('<td>').text(f.IsFolder ? 'Folder' : (f.Extension || '')));
                    tr.append($('<td>').text(f.Modified || ''));
                    tr.append($('<td>').text(f.Size || ''));
                    tr.append($('<td>').text(f.LastUpdatedBy || ''));
                    var act = $('<td class="text-end">');
                    if (!f.IsFolder && f.FilePath && f.FilePath !== '#') {
                        act.append($('<a class="btn btn-sm btn-outline-secondary" title="Download"><i class="fa fa-download"></i></a>').attr('href', downloadUrl + '?path=' + encodeURIComponent(f.FilePath)));
                    }
                    tr.append(act);
                    body.append(tr);
                });
            });
        }
        $(function () {
            if (typeof hidePageLoader === 'function') { hidePageLoader(); }
            callPage('GetFolderTreeJson', {}, function (json) {
                $('#folderTree').jstree({ core: { data: JSON.parse(json), multiple: false } })
                    .on('loaded.jstree', function () { $('#folderTree').jstree('open_all'); })
                    .on('select_node.jstree', function (e, data) { loadFiles(data.node.id === '__root__' ? '' : data.node.id, data.node.text); });
            });
            loadFiles('', 'Presentations');
            $('#fileTable').on('click', '.open-folder', function (e) {
                e.preventDefault();
                var p = $(this).data('path');
                var tree = $('#folderTree').jstree(true);
                if (tree && tree.get_node(p)) { tree.deselect_all(); tree.select_node(p); } else { loadFiles(p, p); }
            });
        });
    </script>
</asp:Content>
