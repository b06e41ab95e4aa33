<%@ Page Title="Documents" Language="C#" AutoEventWireup="true" CodeBehind="Documents.aspx.cs" Inherits="ElreDor.Document.Documents" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4 class="mb-3">Official Documents</h4>
        <asp:UpdatePanel ID="UpdatePanelDocs" runat="server">
            <ContentTemplate>
                <ul class="nav nav-pills mb-3">
                    <li class="nav-item">
                        <a href="Documents.aspx" class="<%= GetFolderCssClass(null) %>">All</a>
                    </li>
                    <asp:Repeater ID="Repeater1" runat="server" OnItemCommand="Repeater1_ItemCommand">
                        <ItemTemplate>
                            <li class="nav-item">
                                <asp:LinkButton ID="lnkFolder" runat="server" CommandName="SelectFolder" CommandArgument='<%# Container.DataItem %>' CssClass='<%# GetFolderCssClass(Container.DataItem) %>'><i class="fa fa-folder me-1"></i><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Container.DataItem)) %></asp:LinkButton>
                            </li>
                        </ItemTemplate>
                    </asp:Repeater>
                </ul>
                <div id="clientDetailBox" runat="server" class="row g-3">
                    <asp:Repeater ID="rptDocumentCards" runat="server" OnItemDataBound="rptDocumentCards_ItemDataBound">
                        <ItemTemplate>
                            <div class="col-sm-6 col-md-4 col-lg-3">
                                <div class="card h-100">
                                    <div class="card-body text-center">
                                        <img id="imgPreview" runat="server" class="img-fluid mb-2" style="max-height:140px" alt="" />
                                        <i id="iconType" runat="server" class="fa fa-file-o fa-4x mb-2 d-block"></i>
                                        <div class="small text-break"><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("FileName"))) %></div>
                                    </div>
                                    <div class="card-footer d-flex justify-content-center gap-2">
                                        <%# GetQuickViewIcon(Eval("FilePath")) %>
                                        <a class="btn btn-sm btn-outline-secondary" title="Open" target="_blank" href='/Document/Download.ashx?path=<%# HttpUtility.UrlEncode(Eval("FilePath").ToString()) %>&amp;mode=view'><i class="fa fa-external-link"></i></a>
                                        <a class="btn btn-sm btn-outline-secondary" title="Download" href='/Document/Download.ashx?path=<%# HttpUtility.UrlEncode(Eval("FilePath").ToString()) %>'><i class="fa fa-download"></i></a>
                                    </div>
                                </div>
                            </div>
                        </ItemTemplate>
                    </asp:Repeater>
                </div>
            </ContentTemplate>
        </asp:UpdatePanel>
    </div>

    <div class="modal fade" id="quickViewModal" tabindex="-1">
        <div class="modal-dialog modal-lg modal-dialog-centered"><div class="modal-content">
            <div class="modal-header"><h5 class="modal-title">Quick view</h5><button type="button" class="btn-close" data-bs-dismiss="modal"></button></div>
            <div class="modal-body text-center"><img id="quickViewImage" class="img-fluid" alt="" /></div>
        </div></div>
    </div>
    <style>.Pre-icon-btn{cursor:pointer;display:inline-block;padding:.25rem .5rem;border:1px solid #6c757d;border-radius:.2rem;color:#6c757d}.active-folder{background:#0d6efd;color:#fff!important}</style>
    <script type="text/javascript">
        function showQuickView(url) {
            document.getElementById('quickViewImage').src = url;
            bootstrap.Modal.getOrCreateInstance(document.getElementById('quickViewModal')).show();
        }
        $(function () { if (typeof hidePageLoader === 'function') { hidePageLoader(); } });
    </script>
</asp:Content>
