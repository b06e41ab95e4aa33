<%@ Page Title="Availability" Language="C#" AutoEventWireup="true" CodeBehind="UserStatus.aspx.cs" Inherits="ElreDor.Timesheet.UserStatus" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4>Everyone's availability</h4>
        <table class="table table-sm table-bordered">
            <thead class="table-light"><tr><th>Employee</th><th>Status</th></tr></thead>
            <tbody>
            <asp:Repeater ID="Repeater1" runat="server">
                <ItemTemplate>
                    <tr><td><a href='/Calendar/UserCalendar.aspx?Userid=<%# Eval("UserId") %>'><%# System.Web.HttpUtility.HtmlEncode(Convert.ToString(Eval("UserName"))) %></a></td>
                        <td><%# FormatAvailabilityStatus(Eval("AvailabilityStatus"), Eval("FromTime") as string, Eval("ToTime") as string) %></td></tr>
                </ItemTemplate>
            </asp:Repeater>
            </tbody>
        </table>
    </div>
    <script>$(function () { if (typeof hidePageLoader === 'function') hidePageLoader(); });</script>
</asp:Content>
