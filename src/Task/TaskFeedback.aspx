<%@ Page Title="Task Feedback" Language="C#" AutoEventWireup="true" CodeBehind="TaskFeedback.aspx.cs" Inherits="ElreDor.Task.TaskFeedback" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container py-3" style="max-width:760px">
        <h4 class="mb-3">Task Feedback: <asp:Label ID="lblTaskDes" runat="server" /></h4>
        <div class="card mb-3"><div class="card-body row g-2 small">
            <div class="col-md-4"><span class="fw-semibold">Client: </span><asp:Label ID="lblClient" runat="server" /></div>
            <div class="col-md-4"><span class="fw-semibold">Entity: </span><asp:Label ID="lblEntity" runat="server" /></div>
            <div class="col-md-4"><span class="fw-semibold">Deadline: </span><asp:Label ID="lblDeadline" runat="server" /></div>
        </div></div>
        <div class="card"><div class="card-body">
            <div class="mb-3"><asp:Label ID="lblRating" runat="server" Text="Quality of the work" CssClass="form-label" />
                <asp:DropDownList ID="ddlRating1" runat="server" CssClass="form-select"><asp:ListItem Value="1">1 - Poor</asp:ListItem><asp:ListItem Value="2">2 - Fair</asp:ListItem><asp:ListItem Value="3" Selected="True">3 - Good</asp:ListItem><asp:ListItem Value="4">4 - Very good</asp:ListItem><asp:ListItem Value="5">5 - Excellent</asp:ListItem></asp:DropDownList></div>
            <div class="mb-3"><asp:Label ID="lblTeamEffort" runat="server" Text="Team effort" CssClass="form-label" />
                <asp:DropDownList ID="ddlRating2" runat="server" CssClass="form-select"><asp:ListItem Value="1">1 - Poor</asp:ListItem><asp:ListItem Value="2">2 - Fair</asp:ListItem><asp:ListItem Value="3" Selected="True">3 - Good</asp:ListItem><asp:ListItem Value="4">4 - Very good</asp:ListItem><asp:ListItem Value="5">5 - Excellent</asp:ListItem></asp:DropDownList></div>
            <div class="mb-3"><asp:Label ID="lblSupport" runat="server" Text="Support" CssClass="form-label" />
                <asp:DropDownList ID="ddlRating3" runat="server" CssClass="form-select"><asp:ListItem Value="1">1 - Poor</asp:ListItem><asp:ListItem Value="2">2 - Fair</asp:ListItem><asp:ListItem Value="3" Selected="True">3 - Good</asp:ListItem><asp:ListItem Value="4">4 - Very good</asp:ListItem><asp:ListItem Value="5">5 - Excellent</asp:ListItem></asp:DropDownList></div>
            <div class="mb-3"><asp:Label ID="lblNote" runat="server" Text="Note" CssClass="form-label" /><asp:TextBox ID="txtNote" runat="server" TextMode="MultiLine" Rows="3" CssClass="form-control" /></div>
            <asp:Button ID="btnSubmit" runat="server" Text="Submit" CssClass="btn btn-primary" OnClick="btnSubmit_Click" />
        </div></div>
    </div>
</asp:Content>
