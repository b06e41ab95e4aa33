<%@ Page Title="Goal Ratings" Language="C#" AutoEventWireup="true" CodeBehind="UserGoals.aspx.cs" Inherits="ElreDor.Evaluation.UserGoals" MasterPageFile="~/SiteMaster.Master" %>
<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
<div class="container-fluid py-3">
    <h4 class="mb-3">Goal ratings by year</h4>
    <asp:Repeater ID="rptYears" runat="server" OnItemDataBound="rptYears_ItemDataBound">
        <ItemTemplate>
            <div class="card mb-3">
                <div class="card-header fw-bold"><%# Eval("GoalYear") %></div>
                <div class="card-body">
                    <asp:Repeater ID="rptManagers" runat="server" OnItemDataBound="rptManagers_ItemDataBound">
                        <ItemTemplate>
                            <h6 class="mt-2">Evaluator: <%# Eval("ManagerName") %></h6>
                            <table class="table table-sm table-bordered">
                                <thead class="table-light"><tr><th>Goal</th><th>SMART goal</th><th>Mid Year rating</th><th>Year End rating</th><th>Status</th></tr></thead>
                                <tbody>
                                <asp:Repeater ID="rptGoals" runat="server">
                                    <ItemTemplate>
                                        <tr><td><%# Eval("GoalNumber") %></td><td><%# Eval("SmartGoalDescription") %></td><td><%# Eval("MidYearRating") %></td><td><%# Eval("YearEndRating") %></td><td><%# Eval("ApprovalStatus") %></td></tr>
                                    </ItemTemplate>
                                </asp:Repeater>
                                </tbody>
                            </table>
                        </ItemTemplate>
                    </asp:Repeater>
                </div>
            </div>
        </ItemTemplate>
    </asp:Repeater>
</div>
</asp:Content>
