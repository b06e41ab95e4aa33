<%@ Page Title="Project Feedback" Language="C#" AutoEventWireup="true" CodeBehind="../ProjectFeedback.aspx.cs" Inherits="ElreDor.ProjectFeedback" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4 class="mb-3">Project Feedback: <asp:Label ID="lblTaskDes" runat="server" /></h4>
        <div class="card mb-3"><div class="card-body row g-2 small">
            <div class="col-md-4"><span class="fw-semibold">Client: </span><asp:Label ID="lblClient" runat="server" /></div>
            <div class="col-md-4"><span class="fw-semibold">Entity: </span><asp:Label ID="lblEntity" runat="server" /></div>
            <div class="col-md-4"><span class="fw-semibold">Deadline: </span><asp:Label ID="lblDeadline" runat="server" /></div>
        </div></div>
        <div class="accordion mb-3" id="feedbackAccordion">
            <asp:Repeater ID="rptCategories" runat="server" OnItemDataBound="rptCategories_ItemDataBound">
                <ItemTemplate>
                    <div class="accordion-item">
                        <h2 class="accordion-header" id='heading<%# Container.ItemIndex %>'>
                            <button class="accordion-button" type="button" data-bs-toggle="collapse" data-bs-target='#collapse<%# Container.ItemIndex %>'><asp:Literal ID="LiteralCategory" runat="server" Text='<%# Eval("Category") %>' /></button>
                        </h2>
                        <div id='collapse<%# Container.ItemIndex %>' class="accordion-collapse collapse show" aria-labelledby='heading<%# Container.ItemIndex %>'>
                            <div class="accordion-body table-responsive">
                                <table class="table table-sm align-middle">
                                    <thead><tr><th>Question</th>
                                        <asp:Repeater ID="rptUserNames" runat="server"><ItemTemplate>
                                            <th><asp:Label ID="lblUserName" runat="server" Text='<%# Eval("UserName") %>' /><asp:Label ID="lblUserID" runat="server" Text='<%# Eval("UserID") %>' CssClass="d-none" /></th>
                                        </ItemTemplate></asp:Repeater>
                                    </tr></thead>
                                    <tbody>
                                        <asp:Repeater ID="rptQuestions" runat="server" OnItemDataBound="rptQuestions_ItemDataBound">
                                            <ItemTemplate>
                                                <tr>
                                                    <td><asp:Literal ID="LiteralQuestion" runat="server" Text='<%# Eval("Question") %>' /></td>
                                                    <asp:Repeater ID="rptUserDropdowns" runat="server" OnItemDataBound="rptUserDropdowns_ItemDataBound">
                                                        <ItemTemplate>
                                                            <td><asp:DropDownList ID="ddlEmployeeRating" runat="server" CssClass="form-select form-select-sm" /><asp:Label ID="lblUserName" runat="server" Text='<%# Eval("UserName") %>' CssClass="d-none" /></td>
                                                        </ItemTemplate>
                                                    </asp:Repeater>
                                                </tr>
                                            </ItemTemplate>
                                        </asp:Repeater>
                                    </tbody>
                                </table>
                            </div>
                        </div>
                    </div>
                </ItemTemplate>
            </asp:Repeater>
        </div>
        <asp:Button ID="btnSubmit" runat="server" Text="Submit Feedback" CssClass="btn btn-primary" OnClick="btnSubmit_Click" />
        <a href="UserProjects.aspx" class="btn btn-outline-secondary">Back</a>
    </div>
</asp:Content>
