<%@ Page Title="Individual Client" Language="C#" AutoEventWireup="true" CodeBehind="AddClientIndividual.aspx.cs" Inherits="ElreDor.AddClientIndividual" MasterPageFile="~/SiteMaster.Master" %>
<%@ Register TagPrefix="stub" Namespace="ElreDor.Stubs" Assembly="ElreDor" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container py-3">
        <div class="d-flex justify-content-between align-items-center mb-3">
            <h4 class="mb-0">Individual Client</h4>
            <a href="Client.aspx" class="btn btn-outline-secondary btn-sm">Back to clients</a>
        </div>
        <ul class="nav nav-pills mb-3" id="wizardSteps">
            <li class="nav-item"><span class="nav-link" data-step="0">1. Documents</span></li>
            <li class="nav-item"><span class="nav-link" data-step="1">2. Client details</span></li>
            <li class="nav-item"><span class="nav-link" data-step="2">3. Addresses</span></li>
        </ul>
        <div id="DivError" runat="server" visible="false" class="alert alert-danger"></div>

        <asp:MultiView ID="MultiView1" runat="server" ActiveViewIndex="1">
            <asp:View ID="View1" runat="server">
                <div class="card mb-3">
                    <div class="card-header">Client documents</div>
                    <div class="card-body">
                        <div class="input-group mb-3">
                            <stub:MultiFileUpload ID="FileUpload1" runat="server" AllowMultiple="true" CssClass="form-control" />
                            <asp:Button ID="btnFileUpload" runat="server" Text="Upload" CssClass="btn btn-outline-primary" OnClick="btnFileUpload_Click" CausesValidation="false" />
                        </div>
                        <asp:UpdatePanel ID="upFiles" runat="server"><ContentTemplate>
                        <ul class="list-group">
                            <asp:Repeater ID="Rpt_Files" runat="server" OnItemDataBound="Rpt_Files_ItemDataBound">
                                <ItemTemplate>
                                    <li class="list-group-item d-flex justify-content-between align-items-center">
                                        <a href='<%# GetFileUrl(Eval("FileName")) %>' target="_blank"><%# Server.HtmlEncode(Convert.ToString(Eval("FileName"))) %></a>
                                        <asp:Button ID="btnDelete" runat="server" Text="Delete" CssClass="btn btn-sm btn-outline-danger" OnClick="btnDelete_Click" CommandArgument='<%# Eval("FileName") %>' CausesValidation="false" />
                                    </li>
                                </ItemTemplate>
                            </asp:Repeater>
                        </ul>
                        </ContentTemplate></asp:UpdatePanel>
                    </div>
                </div>
                <div class="text-end">
                    <asp:Button ID="btnNext0" runat="server" Text="Next" CssClass="btn btn-primary" OnClick="NextView" CommandArgument="1" CausesValidation="false" />
                </div>
            </asp:View>

            <asp:View ID="View2" runat="server">
                <div class="card mb-3">
                    <div class="card-header">Client details</div>
                    <div class="card-body row g-3">
                        <div class="col-md-4">
                            <label class="form-label">First Name *</label>
                            <asp:TextBox ID="txtFirstName" runat="server" CssClass="form-control" MaxLength="100"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="rfvFirstName" runat="server" ControlToValidate="txtFirstName" ErrorMessage="First name is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="Details" />
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">Last Name *</label>
                            <asp:TextBox ID="txtLastName" runat="server" CssClass="form-control" MaxLength="100"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="rfvLastName" runat="server" ControlToValidate="txtLastName" ErrorMessage="Last name is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="Details" />
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">SSN / ITIN *</label>
                            <asp:TextBox ID="txtTaxNumber" runat="server" CssClass="form-control" MaxLength="50"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="rfvTaxNumber" runat="server" ControlToValidate="txtTaxNumber" ErrorMessage="SSN / ITIN is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="Details" />
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">Country of Citizenship</label>
                            <asp:DropDownList ID="ddlCountry" runat="server" CssClass="form-select"></asp:DropDownList>
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">State</label>
                            <asp:DropDownList ID="ddlStateHQ" runat="server" CssClass="form-select"></asp:DropDownList>
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">Lifecycle Stage</label>
                            <asp:DropDownList ID="ddlLifecycleStage" runat="server" CssClass="form-select"></asp:DropDownList>
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">Signed Date</label>
                            <asp:TextBox ID="txtSignedDate" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy"></asp:TextBox>
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">Date of Birth</label>
                            <asp:TextBox ID="txtDOB" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy"></asp:TextBox>
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">Difficulty</label>
                            <asp:DropDownList ID="ddLevel" runat="server" CssClass="form-select">
                                <asp:ListItem Value="0" Text="Select"></asp:ListItem>
                                <asp:ListItem Value="Low" Text="Low"></asp:ListItem>
                                <asp:ListItem Value="Medium" Text="Medium"></asp:ListItem>
                                <asp:ListItem Value="High" Text="High"></asp:ListItem>
                            </asp:DropDownList>
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">Phone</label>
                            <div class="input-group">
                                <asp:DropDownList ID="ddlCode" runat="server" CssClass="form-select" Style="max-width: 45%;" ClientIDMode="Static"></asp:DropDownList>
                                <asp:TextBox ID="txtPhone" runat="server" CssClass="form-control phone-input" ClientIDMode="Static" placeholder="+1 2125550101"></asp:TextBox>
                            </div>
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">Email</label>
                            <asp:TextBox ID="txtEmail" runat="server" CssClass="form-control"></asp:TextBox>
                            <asp:RegularExpressionValidator ID="revEmail" runat="server" ControlToValidate="txtEmail" ValidationExpression="^[^@\s]+@[^@\s]+\.[^@\s]+$" ErrorMessage="Enter a valid email." Display="Dynamic" CssClass="text-danger small" ValidationGroup="Details" />
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">Tag</label>
                            <asp:TextBox ID="txtTag" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">Client Name (Timesheet)</label>
                            <asp:TextBox ID="txtClientNameTimesheet" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">Account Number</label>
                            <asp:TextBox ID="txtAccountNumber" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-4">
                            <label class="form-label">Locator</label>
                            <asp:TextBox ID="txtLocator" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-12">
                            <label class="form-label">Notes</label>
                            <asp:TextBox ID="txtNotes" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2"></asp:TextBox>
                        </div>
                    </div>
                </div>

                <div class="card mb-3">
                    <div class="card-header d-flex justify-content-between align-items-center">
                        Contacts
                        <asp:Button ID="btnAddContact" runat="server" Text="Add Contact" CssClass="btn btn-sm btn-outline-primary" OnClick="AddContact_Click" CausesValidation="false" />
                    </div>
                    <div class="card-body">
                        <asp:Repeater ID="rptContacts" runat="server" OnItemDataBound="rptContacts_ItemDataBound">
                            <ItemTemplate>
                                <div class="row g-2 align-items-end border rounded p-2 mb-2">
                                    <div class="col-md-3">
                                        <label class="form-label small">Name</label>
                                        <asp:TextBox ID="txtContactName" runat="server" CssClass="form-control form-control-sm" Text='<%# Eval("Name") %>'></asp:TextBox>
                                    </div>
                                    <div class="col-md-2">
                                        <label class="form-label small">Code</label>
                                        <asp:DropDownList ID="ddlCode" runat="server" CssClass="form-select form-select-sm"></asp:DropDownList>
                                    </div>
                                    <div class="col-md-2">
                                        <label class="form-label small">Phone</label>
                                        <asp:TextBox ID="txtContactPhone" runat="server" CssClass="form-control form-control-sm" Text='<%# Eval("PhoneNumber") %>'></asp:TextBox>
                                    </div>
                                    <div class="col-md-2">
                                        <label class="form-label small">Email</label>
                                        <asp:TextBox ID="txtContactEmail" runat="server" CssClass="form-control form-control-sm" Text='<%# Eval("Email") %>'></asp:TextBox>
                                    </div>
                                    <div class="col-md-2">
                                        <label class="form-label small">Notes</label>
                                        <asp:TextBox ID="txtContactNotes" runat="server" CssClass="form-control form-control-sm" Text='<%# Eval("Notes") %>'></asp:TextBox>
                                    </div>
                                    <div class="col-md-1">
                                        <asp:CheckBox ID="chkPrimary" runat="server" Text=" Primary" AutoPostBack="true" OnCheckedChanged="chkPrimary_CheckedChanged" Checked='<%# Convert.ToBoolean(Eval("IsPrimary")) %>' />
                                        <asp:Button ID="btnRemoveContact" runat="server" Text="Remove" CssClass="btn btn-sm btn-outline-danger" OnClick="RemoveContact_Click" CommandArgument='<%# Container.ItemIndex %>' CausesValidation="false" />
                                    </div>
                                </div>
                            </ItemTemplate>
                        </asp:Repeater>
                    </div>
                </div>

                <div class="card mb-3">
                    <div class="card-header d-flex justify-content-between align-items-center">
                        Portal logins
                        <button type="button" class="btn btn-sm btn-outline-primary" onclick="openPortalModal(-1);">Add Portal</button>
                    </div>
                    <div class="card-body">
                        <table class="table table-sm table-bordered mb-0">
                            <thead class="table-light"><tr><th>Portal</th><th>User name</th><th>Password</th><th>Link</th><th>Active</th><th></th></tr></thead>
                            <tbody>
                                <asp:Repeater ID="rptPortalDetails" runat="server" OnItemDataBound="rptPortalDetails_ItemDataBound" OnItemCommand="rptPortalDetails_ItemCommand">
                                    <ItemTemplate>
                                        <tr>
                                            <td><%# Server.HtmlEncode(Convert.ToString(Eval("PortalName"))) %></td>
                                            <td><%# Server.HtmlEncode(Convert.ToString(Eval("UserName"))) %></td>
                                            <td><span class="secret" data-index='<%# Container.ItemIndex %>'>••••••</span>
                                                <button type="button" class="btn btn-link btn-sm p-0 ms-1 reveal-secret" data-index='<%# Container.ItemIndex %>' title="Show"><i class="fa fa-eye"></i></button></td>
                                            <td><a href='<%# Server.HtmlEncode(Convert.ToString(Eval("PortalLink"))) %>' target="_blank" rel="noopener"><%# Server.HtmlEncode(Convert.ToString(Eval("PortalLink"))) %></a></td>
                                            <td><asp:LinkButton ID="lnkToggleActive" runat="server" CommandName="ToggleActive" CommandArgument='<%# Container.ItemIndex %>' CausesValidation="false"
                                                    CssClass='<%# Convert.ToBoolean(Eval("IsActive")) ? "badge bg-success" : "badge bg-secondary" %>'
                                                    Text='<%# Convert.ToBoolean(Eval("IsActive")) ? "Active" : "Inactive" %>'></asp:LinkButton></td>
                                            <td><button type="button" class="btn btn-sm btn-outline-primary" onclick='openPortalModal(<%# Container.ItemIndex %>);'><i class="fa fa-pencil"></i></button></td>
                                        </tr>
                                    </ItemTemplate>
                                </asp:Repeater>
                            </tbody>
                        </table>
                    </div>
                </div>
                <div class="d-flex justify-content-between">
                    <asp:Button ID="btnPrevious1" runat="server" Text="Previous" CssClass="btn btn-outline-secondary" OnClick="PreviousView" CommandArgument="0" CausesValidation="false" />
                    <asp:Button ID="btnNext1" runat="server" Text="Next" CssClass="btn btn-primary" OnClick="NextView" CommandArgument="2" ValidationGroup="Details" />
                </div>
            </asp:View>

            <asp:View ID="View3" runat="server">
                <div class="card mb-3">
                    <div class="card-header">Mailing address</div>
                    <div class="card-body row g-3">
                        <div class="col-md-4">
                            <label class="form-label">Country</label>
                            <asp:DropDownList ID="ddlMailingCountry" runat="server" CssClass="form-select" ClientIDMode="Static" onchange="SetCounrtyCondition(this.options[this.selectedIndex].text);"></asp:DropDownList>
                        </div>
                        <div class="col-md-8">
                            <label class="form-label">Address 1</label>
                            <asp:TextBox ID="txtMailingAddress1" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-6">
                            <label class="form-label">Address 2</label>
                            <asp:TextBox ID="txtMailingAddress2" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-6">
                            <label class="form-label">City</label>
                            <asp:TextBox ID="txtMailingCity" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-4 us-only">
                            <label class="form-label">State</label>
                            <asp:DropDownList ID="ddlMailingState" runat="server" CssClass="form-select"></asp:DropDownList>
                        </div>
                        <div class="col-md-4 us-only">
                            <label class="form-label">Zip Code</label>
                            <asp:TextBox ID="txtMailingZip" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-4 non-us">
                            <label class="form-label">Province</label>
                            <asp:TextBox ID="txtMailingProvince" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-4 non-us">
                            <label class="form-label">Postal Code</label>
                            <asp:TextBox ID="txtMailingPostalCode" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                    </div>
                </div>
                <div class="form-check mb-2">
                    <asp:CheckBox ID="cbSameAsMailing" runat="server" Text=" Permanent address is the same as the mailing address" ClientIDMode="Static" />
                </div>
                <div class="card mb-3" id="permanentCard">
                    <div class="card-header">Permanent address</div>
                    <div class="card-body row g-3">
                        <div class="col-md-4">
                            <label class="form-label">Country</label>
                            <asp:DropDownList ID="ddlPermanentCountry" runat="server" CssClass="form-select"></asp:DropDownList>
                        </div>
                        <div class="col-md-8">
                            <label class="form-label">Address 1</label>
                            <asp:TextBox ID="txtPermanentAddress1" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-6">
                            <label class="form-label">Address 2</label>
                            <asp:TextBox ID="txtPermanentAddress2" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-6">
                            <label class="form-label">City</label>
                            <asp:TextBox ID="txtPermanentCity" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-3">
                            <label class="form-label">State</label>
                            <asp:DropDownList ID="ddlPermanentState" runat="server" CssClass="form-select"></asp:DropDownList>
                        </div>
                        <div class="col-md-3">
                            <label class="form-label">Zip Code</label>
                            <asp:TextBox ID="txtPermanentZip" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-3">
                            <label class="form-label">Province</label>
                            <asp:TextBox ID="txtPermanentProvince" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-3">
                            <label class="form-label">Postal Code</label>
                            <asp:TextBox ID="txtPermanentPostalCode" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                    </div>
                </div>
                <div class="d-flex justify-content-between">
                    <asp:Button ID="btnPrevious2" runat="server" Text="Previous" CssClass="btn btn-outline-secondary" OnClick="PreviousView" CommandArgument="1" CausesValidation="false" />
                    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-success" OnClick="btnSave_Click" OnClientClick="showPageLoader();" />
                </div>
            </asp:View>
        </asp:MultiView>
    </div>

    <asp:HiddenField ID="hdnPortalDetailsJson" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnEditPortalIndex" runat="server" ClientIDMode="Static" Value="-1" />
    <asp:HiddenField ID="hdnMdlPortalID" runat="server" ClientIDMode="Static" Value="0" />
    <asp:HiddenField ID="hdnMdlPortalName" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlPortalUserName" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlPortalPassword" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlPortalLink" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlPortalIsActive" runat="server" ClientIDMode="Static" Value="1" />

    <div class="modal fade" id="portalDetailModal" tabindex="-1">
        <div class="modal-dialog">
            <div class="modal-content">
                <div class="modal-header">
                    <h5 class="modal-title">Portal login</h5>
                    <button type="button" class="btn-close" data-bs-dismiss="modal"></button>
                </div>
                <div class="modal-body">
                    <div class="mb-2">
                        <label class="form-label">Portal</label>
                        <input type="text" id="mdlPortalName" class="form-control" list="portalNameList" autocomplete="off" />
                        <datalist id="portalNameList"></datalist>
                    </div>
                    <div class="mb-2"><label class="form-label">User name</label><input type="text" id="mdlPortalUserName" class="form-control" autocomplete="off" /></div>
                    <div class="mb-2"><label class="form-label">Password</label><input type="password" id="mdlPortalPassword" class="form-control" autocomplete="new-password" /></div>
                    <div class="mb-2"><label class="form-label">Link</label><input type="text" id="mdlPortalLink" class="form-control" /></div>
                    <div class="form-check"><input type="checkbox" id="mdlPortalIsActive" class="form-check-input" checked="checked" /><label class="form-check-label" for="mdlPortalIsActive">Active</label></div>
                </div>
                <div class="modal-footer">
                    <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                    <asp:Button ID="btnSavePortalDetail" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSavePortalDetail_Click" OnClientClick="return copyPortalModal();" CausesValidation="false" />
                </div>
            </div>
        </div>
    </div>

    <script type="text/javascript">
        var pageName = 'AddClientIndividual.aspx';
        var portalSites = [];
        function postPageMethod(name, data) {
            return $.ajax({ type: 'POST', url: pageName + '/' + name, data: JSON.stringify(data || {}),
                contentType: 'application/json; charset=utf-8', dataType: 'json' });
        }
        function updateWizardSteps(index) {
            $('#wizardSteps .nav-link').each(function () {
                $(this).toggleClass('active', parseInt($(this).data('step'), 10) === index);
            });
        }
        function SetCounrtyCondition(countryName) {
            var us = !countryName || countryName === 'Select' || /united states|usa/i.test(countryName);
            $('.us-only').toggle(us);
            $('.non-us').toggle(!us);
        }
        function portalList() {
            try { return JSON.parse($('#hdnPortalDetailsJson').val() || '[]'); } catch (e) { return []; }
        }
        function openPortalModal(index) {
            var p = index >= 0 ? portalList()[index] : null;
            $('#hdnEditPortalIndex').val(index);
            $('#hdnMdlPortalID').val(p ? p.ID : 0);
            $('#mdlPortalName').val(p ? p.PortalName : '');
            $('#mdlPortalUserName').val(p ? p.UserName : '');
            $('#mdlPortalPassword').val(p ? p.Password : '');
            $('#mdlPortalLink').val(p ? p.PortalLink : '');
            $('#mdlPortalIsActive').prop('checked', p ? p.IsActive : true);
            bootstrap.Modal.getOrCreateInstance(document.getElementById('portalDetailModal')).show();
        }
        function copyPortalModal() {
            if (!$.trim($('#mdlPortalName').val())) { toastr.error('Portal name is required.'); return false; }
            $('#hdnMdlPortalName').val($('#mdlPortalName').val());
            $('#hdnMdlPortalUserName').val($('#mdlPortalUserName').val());
            $('#hdnMdlPortalPassword').val($('#mdlPortalPassword').val());
            $('#hdnMdlPortalLink').val($('#mdlPortalLink').val());
            $('#hdnMdlPortalIsActive').val($('#mdlPortalIsActive').is(':checked') ? '1' : '0');
            return true;
        }
        $(function () {
            SetCounrtyCondition($('#ddlMailingCountry option:selected').text());
            $('#cbSameAsMailing').on('change', function () { $('#permanentCard').toggle(!this.checked); }).trigger('change');
            postPageMethod('GetPortalNames').done(function (r) {
                portalSites = r.d || [];
                $('#portalNameList').html($.map(portalSites, function (s) { return $('<option>').attr('value', s.Name)[0].outerHTML; }).join(''));
            });
            $('#mdlPortalName').on('change', function () {
                var v = $(this).val();
                $.each(portalSites, function (i, s) { if (s.Name === v && !$('#mdlPortalLink').val()) $('#mdlPortalLink').val(s.SiteURL); });
            });
            $(document).on('click', '.reveal-secret', function () {
                var idx = $(this).data('index'), span = $('.secret[data-index=' + idx + ']');
                var pwd = window.prompt('Enter your password to show this secret');
                if (!pwd) return;
                postPageMethod('VerifyUserPassword', { password: pwd }).done(function (r) {
                    if (r.d) { span.text((portalList()[idx] || {}).Password || ''); }
                    else { toastr.error('Incorrect password.'); }
                });
            });
            $('#txtPhone').on('blur', function () {
                var m = /^\+(\d{1,4})\s*/.exec($(this).val());
                if (!m) return;
                var box = $(this);
                postPageMethod('GetCountryCode', { callingCode: m[1] }).done(function (r) {
                    if ($('#ddlCode option[value="' + r.d + '"]').length) {
                        $('#ddlCode').val(r.d);
                        box.val(box.val().substring(m[0].length));
                    }
                });
            });
            if (typeof hidePageLoader === 'function') hidePageLoader();
        });
    </script>
</asp:Content>
