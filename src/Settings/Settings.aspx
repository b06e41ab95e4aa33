<%@ Page Title="Settings" Language="C#" AutoEventWireup="true" CodeBehind="Settings.aspx.cs" Inherits="ElreDor.Settings.Settings" MasterPageFile="~/SiteMaster.Master" %>
<%@ Register Src="~/Settings/UserPermission.ascx" TagPrefix="uc" TagName="UserPermission" %>
<%@ Register Src="~/Settings/RemovedUsers.ascx" TagPrefix="uc" TagName="RemovedUsers" %>
<%@ Register Src="~/Settings/UserToolkitPermission.ascx" TagPrefix="uc" TagName="UserToolkitPermission" %>
<%@ Register Src="~/Settings/TaskCategories.ascx" TagPrefix="uc" TagName="TaskCategories" %>
<%@ Register Src="~/Settings/MasterTasks.ascx" TagPrefix="uc" TagName="MasterTasks" %>
<%@ Register Src="~/Settings/DependencyClients.ascx" TagPrefix="uc" TagName="DependencyClients" %>
<%@ Register Src="~/Settings/LeaveBalance.ascx" TagPrefix="uc" TagName="LeaveBalance" %>
<%@ Register Src="~/Settings/ApprovalEmailPreferences.ascx" TagPrefix="uc" TagName="ApprovalEmailPreferences" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container-fluid py-3">
        <h4 class="mb-3">Settings</h4>
        <ul class="nav nav-tabs mb-3" id="settingsTabs" role="tablist">
            <li class="nav-item"><button type="button" class="nav-link" data-bs-toggle="tab" data-bs-target="#userperm">User Permissions</button></li>
            <li class="nav-item"><button type="button" class="nav-link" data-bs-toggle="tab" data-bs-target="#removedusers">Removed Users</button></li>
            <li class="nav-item"><button type="button" class="nav-link" data-bs-toggle="tab" data-bs-target="#toolkit">Toolkit Users</button></li>
            <li class="nav-item"><button type="button" class="nav-link" data-bs-toggle="tab" data-bs-target="#taskcategories">Task Categories</button></li>
            <li class="nav-item"><button type="button" class="nav-link" data-bs-toggle="tab" data-bs-target="#mastertasks">Master Tasks</button></li>
            <li class="nav-item"><button type="button" class="nav-link" data-bs-toggle="tab" data-bs-target="#dependencyclients">Dependency Clients</button></li>
            <li class="nav-item"><button type="button" class="nav-link" data-bs-toggle="tab" data-bs-target="#leavebalance">Leave Balances</button></li>
            <li class="nav-item"><button type="button" class="nav-link" data-bs-toggle="tab" data-bs-target="#approvalprefs">Approval Emails</button></li>
        </ul>
        <div class="tab-content">
            <div class="tab-pane fade" id="userperm"><uc:UserPermission ID="UserPermission1" runat="server" /></div>
            <div class="tab-pane fade" id="removedusers"><uc:RemovedUsers ID="RemovedUsers1" runat="server" /></div>
            <div class="tab-pane fade" id="toolkit"><uc:UserToolkitPermission ID="UserToolkitPermission1" runat="server" /></div>
            <div class="tab-pane fade" id="taskcategories"><uc:TaskCategories ID="TaskCategories1" runat="server" /></div>
            <div class="tab-pane fade" id="mastertasks"><uc:MasterTasks ID="MasterTasks1" runat="server" /></div>
            <div class="tab-pane fade" id="dependencyclients"><uc:DependencyClients ID="DependencyClients1" runat="server" /></div>
            <div class="tab-pane fade" id="leavebalance"><uc:LeaveBalance ID="LeaveBalances1" runat="server" /></div>
            <div class="tab-pane fade" id="approvalprefs"><uc:ApprovalEmailPreferences ID="ApprovalEmailPreferences1" runat="server" /></div>
        </div>
    </div>
    <asp:HiddenField ID="hfActiveTab" runat="server" />
    <asp:HiddenField ID="hfScrollPosition" runat="server" />

    <script type="text/javascript">
        function settingsCall(method, payload, done) {
            $.ajax({
                type: 'POST', url: '/Settings/Settings.aspx/' + method, contentType: 'application/json; charset=utf-8', dataType: 'json',
                data: JSON.stringify(payload || {}),
                success: function (r) { done(r.d); },
                error: function () { toastr.error('Something went wrong. Please try again.'); }
            });
        }
        $(function () {
            if (typeof hidePageLoader === 'function') { hidePageLoader(); }
            var hfTab = $('#<%= hfActiveTab.ClientID %>'), hfScroll = $('#<%= hfScrollPosition.ClientID %>');
            var tab = hfTab.val() || '#userperm';
            var btn = document.querySelector('#settingsTabs [data-bs-target="' + tab + '"]') || document.querySelector('#settingsTabs [data-bs-target="#userperm"]');
            bootstrap.Tab.getOrCreateInstance(btn).show();
            $('#settingsTabs button').on('shown.bs.tab', function (e) {
                var target = $(e.target).attr('data-bs-target');
                hfTab.val(target);
                if (target === '#toolkit' && typeof loadToolkitTab === 'function') { loadToolkitTab(); }
            });
            if (tab === '#toolkit' && typeof loadToolkitTab === 'function') { loadToolkitTab(); }
            if (hfScroll.val()) { window.scrollTo(0, parseInt(hfScroll.val(), 10) || 0); }
            $('form').on('submit', function () { hfScroll.val(window.scrollY); });
        });
    </script>
</asp:Content>
