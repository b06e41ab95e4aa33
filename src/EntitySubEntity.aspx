<%@ Page Title="Entity" Language="C#" AutoEventWireup="true" CodeBehind="EntitySubEntity.aspx.cs" Inherits="ElreDor.AddEntitySubEntity" MasterPageFile="~/SiteMaster.Master" %>

<asp:Content ID="Content1" ContentPlaceHolderID="MainContent" runat="server">
    <div class="container py-3">
        <nav aria-label="breadcrumb">
            <ol class="breadcrumb">
                <asp:Repeater ID="BreadcrumbRepeater" runat="server">
                    <ItemTemplate><li class="breadcrumb-item"><%# Server.HtmlEncode(Convert.ToString(Eval("EntityName"))) %></li></ItemTemplate>
                </asp:Repeater>
            </ol>
        </nav>
        <ul class="nav nav-pills mb-3" id="wizardSteps">
            <li class="nav-item"><span class="nav-link" data-step="0">1. Start</span></li>
            <li class="nav-item"><span class="nav-link" data-step="1">2. Entity details</span></li>
            <li class="nav-item"><span class="nav-link" data-step="2">3. State tax forms</span></li>
            <li class="nav-item"><span class="nav-link" data-step="3">4. Addresses</span></li>
        </ul>
        <div id="DivError" runat="server" visible="false" class="alert alert-danger"></div>

        <asp:MultiView ID="MultiView1" runat="server" ActiveViewIndex="1">
            <asp:View ID="View1" runat="server">
                <div class="card mb-3"><div class="card-body">
                    <p class="mb-0">The entity is added under the client and entity shown in the breadcrumb above.</p>
                </div></div>
                <div class="text-end">
                    <asp:Button ID="btnNext1" runat="server" Text="Next" CssClass="btn btn-primary" OnClick="NextView" CommandArgument="1" CausesValidation="false" />
                </div>
            </asp:View>

            <asp:View ID="View2" runat="server">
                <div class="card mb-3">
                    <div class="card-header">Entity details</div>
                    <div class="card-body row g-3">
                        <div class="col-md-4">
                            <asp:Label ID="lblBusinessName" runat="server" AssociatedControlID="txtBusinessName" CssClass="form-label">Business Name *</asp:Label>
                            <asp:TextBox ID="txtBusinessName" runat="server" CssClass="form-control"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="rfvBusinessName" runat="server" ControlToValidate="txtBusinessName" ErrorMessage="Business name is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2" />
                        </div>
                        <div class="col-md-4">
                            <asp:Label ID="lblCompanyNickName" runat="server" AssociatedControlID="txtCompanyName" CssClass="form-label">Company Nickname *</asp:Label>
                            <asp:TextBox ID="txtCompanyName" runat="server" CssClass="form-control"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="rfvCompanyNickName" runat="server" ControlToValidate="txtCompanyName" ErrorMessage="Company nickname is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2" />
                        </div>
                        <div class="col-md-4">
                            <asp:Label ID="Label7" runat="server" AssociatedControlID="txtTag" CssClass="form-label">Tag</asp:Label>
                            <asp:TextBox ID="txtTag" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-4">
                            <asp:Label ID="lblClientNameTimesheet" runat="server" AssociatedControlID="txtClientNameTimesheet" CssClass="form-label">Client Name (Timesheet)</asp:Label>
                            <asp:TextBox ID="txtClientNameTimesheet" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-4">
                            <asp:Label ID="lblIndustry" runat="server" AssociatedControlID="ddlIndustry" CssClass="form-label">Industry *</asp:Label>
                            <asp:DropDownList ID="ddlIndustry" runat="server" CssClass="form-select"></asp:DropDownList>
                            <asp:RequiredFieldValidator ID="rfvIndustry" runat="server" ControlToValidate="ddlIndustry" InitialValue="0" ErrorMessage="Industry is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2" />
                        </div>
                        <div class="col-md-4">
                            <asp:Label ID="lblCountry" runat="server" AssociatedControlID="ddlCountry" CssClass="form-label">Country</asp:Label>
                            <asp:DropDownList ID="ddlCountry" runat="server" CssClass="form-select"></asp:DropDownList>
                        </div>
                        <div class="col-md-4">
                            <asp:Label ID="lblStateHQ" runat="server" AssociatedControlID="ddlStateHQ" CssClass="form-label">State of Headquarter</asp:Label>
                            <asp:DropDownList ID="ddlStateHQ" runat="server" CssClass="form-select"></asp:DropDownList>
                        </div>
                        <div class="col-md-4">
                            <asp:Label ID="lblLifecycleStage" runat="server" AssociatedControlID="ddlLifecycleStage" CssClass="form-label">Lifecycle Stage *</asp:Label>
                            <asp:DropDownList ID="ddlLifecycleStage" runat="server" CssClass="form-select"></asp:DropDownList>
                            <asp:RequiredFieldValidator ID="rfvLifecycleStage" runat="server" ControlToValidate="ddlLifecycleStage" InitialValue="0" ErrorMessage="Lifecycle stage is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2" />
                        </div>
                        <div class="col-md-4">
                            <asp:Label ID="lblIRS" runat="server" AssociatedControlID="txtEINNumber" CssClass="form-label">EIN</asp:Label>
                            <asp:TextBox ID="txtEINNumber" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-4">
                            <asp:Label ID="Label6" runat="server" AssociatedControlID="ddLevel" CssClass="form-label">Difficulty *</asp:Label>
                            <asp:DropDownList ID="ddLevel" runat="server" CssClass="form-select">
                                <asp:ListItem Value="0" Text="Select"></asp:ListItem>
                                <asp:ListItem Value="Low" Text="Low"></asp:ListItem>
                                <asp:ListItem Value="Medium" Text="Medium"></asp:ListItem>
                                <asp:ListItem Value="High" Text="High"></asp:ListItem>
                            </asp:DropDownList>
                            <asp:RequiredFieldValidator ID="RequiredFieldValidator3" runat="server" ControlToValidate="ddLevel" InitialValue="0" ErrorMessage="Difficulty is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2" />
                        </div>
                        <div class="col-md-4">
                            <asp:Label ID="lblEntityType" runat="server" AssociatedControlID="ddlEntityType" CssClass="form-label">Entity Type *</asp:Label>
                            <asp:DropDownList ID="ddlEntityType" runat="server" CssClass="form-select"></asp:DropDownList>
                            <asp:RequiredFieldValidator ID="rfvEntityType" runat="server" ControlToValidate="ddlEntityType" InitialValue="0" ErrorMessage="Entity type is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2" />
                        </div>
                        <div class="col-md-4">
                            <asp:Label ID="lblSignedDate" runat="server" AssociatedControlID="txtSignedDate" CssClass="form-label">Signed Date</asp:Label>
                            <asp:TextBox ID="txtSignedDate" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="rfvSignedDate" runat="server" ControlToValidate="txtSignedDate" ErrorMessage="Signed date is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2Opt" />
                        </div>
                        <div class="col-md-4">
                            <asp:Label ID="Label1" runat="server" AssociatedControlID="txtYearEnd" CssClass="form-label">Tax Year End</asp:Label>
                            <asp:TextBox ID="txtYearEnd" runat="server" CssClass="form-control" placeholder="MM/DD, e.g. 12/31"></asp:TextBox>
                        </div>
                        <asp:Panel ID="pnlK1" runat="server" CssClass="col-12 row g-3 m-0 p-0">
                            <div class="col-md-4">
                                <asp:Label ID="lblK1Deadline" runat="server" AssociatedControlID="txtK1Deadline" CssClass="form-label">K-1 Deadline</asp:Label>
                                <asp:TextBox ID="txtK1Deadline" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy"></asp:TextBox>
                                <asp:RequiredFieldValidator ID="RequiredFieldValidatork1" runat="server" ControlToValidate="txtK1Deadline" ErrorMessage="K-1 deadline is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2Opt" />
                            </div>
                            <div class="col-md-4">
                                <asp:Label ID="lblESK1Deadline" runat="server" AssociatedControlID="txtESK1Deadline" CssClass="form-label">Estimated K-1 Deadline</asp:Label>
                                <div class="input-group">
                                    <span class="input-group-text"><asp:CheckBox ID="cbEstimatedK1" runat="server" ClientIDMode="Static" /></span>
                                    <asp:TextBox ID="txtESK1Deadline" runat="server" CssClass="form-control" placeholder="MM/dd/yyyy"></asp:TextBox>
                                </div>
                                <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="txtESK1Deadline" ErrorMessage="Estimated K-1 deadline is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2Opt" />
                            </div>
                        </asp:Panel>
                        <div class="col-md-4">
                            <asp:Label ID="lblBusinessPhone" runat="server" AssociatedControlID="txtBusinessPhone" CssClass="form-label">Business Phone</asp:Label>
                            <div class="input-group">
                                <asp:DropDownList ID="ddlCode" runat="server" CssClass="form-select" Style="max-width: 45%;" ClientIDMode="Static"></asp:DropDownList>
                                <asp:TextBox ID="txtBusinessPhone" runat="server" CssClass="form-control phone-input" ClientIDMode="Static"></asp:TextBox>
                            </div>
                            <asp:RequiredFieldValidator ID="rfvlblBusinessPhone" runat="server" ControlToValidate="txtBusinessPhone" ErrorMessage="Business phone is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="View2Opt" />
                        </div>
                    </div>
                </div>

                <asp:UpdatePanel ID="UpdatePanel1" runat="server">
                    <ContentTemplate>
                        <div class="card mb-3">
                            <div class="card-header d-flex justify-content-between align-items-center">
                                Contacts
                                <asp:Button ID="btnAddContact" runat="server" Text="Add Contact" CssClass="btn btn-sm btn-outline-primary" OnClick="AddContact_Click" CausesValidation="false" />
                            </div>
                            <div class="card-body">
                                <asp:Repeater ID="rptContacts" runat="server" OnItemDataBound="rptContacts_ItemDataBound">
                                    <ItemTemplate>
                                        <div class="row g-2 align-items-end border rounded p-2 mb-2">
                                            <div class="col-md-3"><label class="form-label small">Name</label>
                                                <asp:TextBox ID="txtContactName" runat="server" CssClass="form-control form-control-sm" Text='<%# Eval("Name") %>'></asp:TextBox></div>
                                            <div class="col-md-2"><label class="form-label small">Code</label>
                                                <asp:DropDownList ID="ddlCode" runat="server" CssClass="form-select form-select-sm"></asp:DropDownList></div>
                                            <div class="col-md-2"><label class="form-label small">Phone</label>
                                                <asp:TextBox ID="txtContactPhone" runat="server" CssClass="form-control form-control-sm phone-input" Text='<%# Eval("PhoneNumber") %>'></asp:TextBox></div>
                                            <div class="col-md-2"><label class="form-label small">Email</label>
                                                <asp:TextBox ID="txtContactEmail" runat="server" CssClass="form-control form-control-sm" Text='<%# Eval("Email") %>'></asp:TextBox></div>
                                            <div class="col-md-2"><label class="form-label small">Notes</label>
                                                <asp:TextBox ID="txtContactNotes" runat="server" CssClass="form-control form-control-sm" Text='<%# Eval("Notes") %>'></asp:TextBox></div>
                                            <div class="col-md-1">
                                                <asp:CheckBox ID="chkPrimary" runat="server" Text=" Primary" AutoPostBack="true" OnCheckedChanged="chkPrimary_CheckedChanged" Checked='<%# Convert.ToBoolean(Eval("IsPrimary")) %>' />
                                                <asp:Button ID="btnRemoveContact" runat="server" Text="Remove" CssClass="btn btn-sm btn-outline-danger" OnClick="RemoveContact_Click" CommandArgument='<%# Container.ItemIndex %>' CausesValidation="false" />
                                            </div>
                                        </div>
                                    </ItemTemplate>
                                </asp:Repeater>
                            </div>
                        </div>
                    </ContentTemplate>
                </asp:UpdatePanel>

                <asp:UpdatePanel ID="UpdatePanelPortalDetails" runat="server">
                    <ContentTemplate>
                        <asp:HiddenField ID="hdnPortalDetailsJson" runat="server" ClientIDMode="Static" />
                        <asp:HiddenField ID="hdnEditPortalIndex" runat="server" ClientIDMode="Static" Value="-1" />
                        <asp:HiddenField ID="hdnMdlPortalName" runat="server" ClientIDMode="Static" />
                        <asp:HiddenField ID="hdnMdlPortalUserName" runat="server" ClientIDMode="Static" />
                        <asp:HiddenField ID="hdnMdlPortalPassword" runat="server" ClientIDMode="Static" />
                        <asp:HiddenField ID="hdnMdlPortalLink" runat="server" ClientIDMode="Static" />
                        <asp:HiddenField ID="hdnMdlPortalIsActive" runat="server" ClientIDMode="Static" Value="1" />
                        <asp:HiddenField ID="hdnMdlPortalID" runat="server" ClientIDMode="Static" Value="0" />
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
                                                    <td><span class="secret" data-kind="portal" data-index='<%# Container.ItemIndex %>'>••••••</span>
                                                        <button type="button" class="btn btn-link btn-sm p-0 ms-1 reveal-secret" data-kind="portal" data-index='<%# Container.ItemIndex %>' title="Show"><i class="fa fa-eye"></i></button></td>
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
                    </ContentTemplate>
                    <Triggers>
                        <asp:AsyncPostBackTrigger ControlID="btnSavePortalDetail" EventName="Click" />
                    </Triggers>
                </asp:UpdatePanel>

                <asp:UpdatePanel ID="UpdatePanelBankDetails" runat="server">
                    <ContentTemplate>
                        <asp:HiddenField ID="hdnBankDetailsJson" runat="server" ClientIDMode="Static" />
                        <asp:HiddenField ID="hdnEditBankIndex" runat="server" ClientIDMode="Static" Value="-1" />
                        <asp:HiddenField ID="hdnMdlBankID" runat="server" ClientIDMode="Static" Value="0" />
                        <asp:HiddenField ID="hdnMdlBankIsActive" runat="server" ClientIDMode="Static" Value="1" />
    <asp:HiddenField ID="hdnMdlCountry" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlAccountType" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlBankName" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlAccountHolderName" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlAccountNumber" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlCardNumber" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlACHRoutingNumber" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlWireRoutingNumber" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlSWIFTCode" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlOtherTransferCode" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlCVV" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlOther" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlExpirationDate" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlBankUserName" runat="server" ClientIDMode="Static" />
    <asp:HiddenField ID="hdnMdlBankPassword" runat="server" ClientIDMode="Static" />
                        <div class="card mb-3">
                            <div class="card-header d-flex justify-content-between align-items-center">
                                Bank accounts and cards
                                <button type="button" class="btn btn-sm btn-outline-primary" onclick="openBankModal(-1);">Add Account</button>
                            </div>
                            <div class="card-body">
                                <table class="table table-sm table-bordered mb-0">
                                    <thead class="table-light"><tr><th>Bank</th><th>Type</th><th>Holder</th><th>Account</th><th>Card</th><th>Country</th><th>Active</th><th></th></tr></thead>
                                    <tbody>
                                        <asp:Repeater ID="rptBankDetails" runat="server" OnItemCommand="rptBankDetails_ItemCommand">
                                            <ItemTemplate>
                                                <tr>
                                                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("BankName"))) %></td>
                                                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("AccountType"))) %></td>
                                                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("AccountHolderName"))) %></td>
                                                    <td><span class="secret" data-kind="bank" data-index='<%# Container.ItemIndex %>'>••••••</span>
                                                        <button type="button" class="btn btn-link btn-sm p-0 ms-1 reveal-secret" data-kind="bank" data-index='<%# Container.ItemIndex %>' title="Show"><i class="fa fa-eye"></i></button></td>
                                                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("CreditDebitCardNumber"))) %></td>
                                                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("Country"))) %></td>
                                                    <td><asp:LinkButton ID="lnkToggleBank" runat="server" CommandName="ToggleActive" CommandArgument='<%# Container.ItemIndex %>' CausesValidation="false"
                                                            CssClass='<%# Convert.ToBoolean(Eval("IsActive")) ? "badge bg-success" : "badge bg-secondary" %>'
                                                            Text='<%# Convert.ToBoolean(Eval("IsActive")) ? "Active" : "Inactive" %>'></asp:LinkButton></td>
                                                    <td><button type="button" class="btn btn-sm btn-outline-primary" onclick='openBankModal(<%# Container.ItemIndex %>);'><i class="fa fa-pencil"></i></button></td>
                                                </tr>
                                            </ItemTemplate>
                                        </asp:Repeater>
                                    </tbody>
                                </table>
                            </div>
                        </div>
                    </ContentTemplate>
                    <Triggers>
                        <asp:AsyncPostBackTrigger ControlID="btnSaveBankDetail" EventName="Click" />
                    </Triggers>
                </asp:UpdatePanel>

                <div class="card mb-3">
                    <div class="card-body row g-3">
                        <div class="col-12">
                            <asp:Label ID="lblNotes" runat="server" AssociatedControlID="txtNotes" CssClass="form-label">Notes</asp:Label>
                            <asp:TextBox ID="txtNotes" runat="server" CssClass="form-control" TextMode="MultiLine" Rows="2"></asp:TextBox>
                        </div>
                        <div class="col-md-6">
                            <asp:Label ID="lblAccountNumber" runat="server" AssociatedControlID="txtAccountNumber" CssClass="form-label">Account Number</asp:Label>
                            <asp:TextBox ID="txtAccountNumber" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-6">
                            <asp:Label ID="lblLocator" runat="server" AssociatedControlID="txtLocator" CssClass="form-label">Locator</asp:Label>
                            <asp:TextBox ID="txtLocator" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                    </div>
                </div>
                <div class="d-flex justify-content-between">
                    <asp:Button ID="btnPrevious1" runat="server" Text="Previous" CssClass="btn btn-outline-secondary" OnClick="PreviousView" CommandArgument="0" CausesValidation="false" />
                    <asp:Button ID="btnNext2" runat="server" Text="Next" CssClass="btn btn-primary" OnClick="NextView" CommandArgument="2" ValidationGroup="View2" />
                </div>
            </asp:View>

            <asp:View ID="View3" runat="server">
                <asp:UpdatePanel ID="UpdatePanel2" runat="server">
                    <ContentTemplate>
                        <div class="d-flex justify-content-between align-items-center mb-2">
                            <h6 class="mb-0">State tax forms</h6>
                            <asp:Button ID="btnAddState" runat="server" Text="Add State" CssClass="btn btn-sm btn-outline-primary" OnClick="btnAddState_Click" CausesValidation="false" />
                        </div>
                        <asp:Repeater ID="rptState" runat="server" OnItemDataBound="rptState_ItemDataBound">
                            <ItemTemplate>
                                <div class="card mb-2" id='item_<%# Container.ItemIndex %>'>
                                    <div class="card-header d-flex gap-2 align-items-center">
                                        <asp:DropDownList ID="ddlStateForm" runat="server" CssClass="form-select form-select-sm" Style="max-width: 300px;" AutoPostBack="true" OnSelectedIndexChanged="ddlStateForm_SelectedIndexChanged"></asp:DropDownList>
                                        <asp:Button ID="btnRemoveState" runat="server" Text="Remove State" CssClass="btn btn-sm btn-outline-danger ms-auto" OnClick="btnRemoveState_Click" CommandArgument='<%# Container.ItemIndex %>' CausesValidation="false" />
                                    </div>
                                    <div class="card-body p-2">
                                        <asp:Repeater ID="rptStateDetails" runat="server" OnItemCommand="rptStateDetails_ItemCommand">
                                            <HeaderTemplate>
                                                <table class="table table-sm table-bordered mb-1">
                                                    <thead class="table-light"><tr><th>Form Type</th><th>Form</th><th>Due Date</th><th>Due (next working day)</th><th>Extended Due Date</th><th>Extended Months</th><th>Extension Due (next working day)</th><th></th></tr></thead>
                                                    <tbody>
                                            </HeaderTemplate>
                                            <ItemTemplate>
                                                <tr>
                                                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("FormType"))) %></td>
                                                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("FormName"))) %></td>
                                                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("DueDates"))) %></td>
                                                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("NewDueDates"))) %></td>
                                                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("ExtendedDueDates"))) %></td>
                                                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("ExtendedMonth"))) %></td>
                                                    <td><%# Server.HtmlEncode(Convert.ToString(Eval("ExtensionDueDate"))) %></td>
                                                    <td><asp:LinkButton ID="lnkRemoveDetail" runat="server" CommandName="RemoveDetail" CommandArgument='<%# Eval("FormName") %>' CausesValidation="false" CssClass="text-danger" ToolTip="Remove"><i class="fa fa-times"></i></asp:LinkButton></td>
                                                </tr>
                                            </ItemTemplate>
                                            <FooterTemplate>
                                                    </tbody>
                                                </table>
                                                <asp:LinkButton ID="lnkUndoDetail" runat="server" CommandName="UndoDetail" CausesValidation="false" CssClass="btn btn-sm btn-outline-secondary undo-btn" Style="display: none;"><i class="fa fa-undo"></i> Undo</asp:LinkButton>
                                            </FooterTemplate>
                                        </asp:Repeater>
                                    </div>
                                </div>
                            </ItemTemplate>
                        </asp:Repeater>
                    </ContentTemplate>
                </asp:UpdatePanel>
                <div class="d-flex justify-content-between mt-2">
                    <asp:Button ID="Button4" runat="server" Text="Previous" CssClass="btn btn-outline-secondary" OnClick="PreviousView" CommandArgument="1" CausesValidation="false" />
                    <asp:Button ID="Button5" runat="server" Text="Next" CssClass="btn btn-primary" OnClick="NextView" CommandArgument="3" CausesValidation="false" />
                </div>
            </asp:View>

            <asp:View ID="View4" runat="server">
                <div class="form-check mb-2">
                    <asp:CheckBox ID="Chk_sameParent" runat="server" Text=" Same address as the parent" AutoPostBack="true" OnCheckedChanged="Chk_sameParent_CheckedChanged" CausesValidation="false" />
                </div>
                <div class="card mb-3">
                    <div class="card-header">Mailing address</div>
                    <div class="card-body row g-3">
                        <div class="col-md-4">
                            <asp:Label ID="lblMailingCountry" runat="server" AssociatedControlID="ddlMailingCountry" CssClass="form-label">Country</asp:Label>
                            <asp:DropDownList ID="ddlMailingCountry" runat="server" CssClass="form-select" ClientIDMode="Static" onchange="SetCountryCondition('Mailing');"></asp:DropDownList>
                            <asp:RequiredFieldValidator ID="rfvMailingCountry" runat="server" ControlToValidate="ddlMailingCountry" InitialValue="0" ErrorMessage="Country is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="" />
                        </div>
                        <div class="col-md-8">
                            <asp:Label ID="lblMailingAddress1" runat="server" AssociatedControlID="txtMailingAddress1" CssClass="form-label">Address 1</asp:Label>
                            <asp:TextBox ID="txtMailingAddress1" runat="server" CssClass="form-control"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="rfvMailingAddress1" runat="server" ControlToValidate="txtMailingAddress1" ErrorMessage="Address is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="" />
                        </div>
                        <div class="col-md-6">
                            <asp:Label ID="lblMailingAddress2" runat="server" AssociatedControlID="txtMailingAddress2" CssClass="form-label">Address 2</asp:Label>
                            <asp:TextBox ID="txtMailingAddress2" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-6">
                            <asp:Label ID="lblMailingCity" runat="server" AssociatedControlID="txtMailingCity" CssClass="form-label">City</asp:Label>
                            <asp:TextBox ID="txtMailingCity" runat="server" CssClass="form-control"></asp:TextBox>
                            <asp:RequiredFieldValidator ID="rfvMailingCity" runat="server" ControlToValidate="txtMailingCity" ErrorMessage="City is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="" />
                        </div>
                        <div class="col-md-3 mailing-us">
                            <asp:Label ID="lblMailingState" runat="server" AssociatedControlID="ddlMailingState" CssClass="form-label">State</asp:Label>
                            <asp:DropDownList ID="ddlMailingState" runat="server" CssClass="form-select"></asp:DropDownList>
                            <asp:RequiredFieldValidator ID="rfvMailingState" runat="server" ControlToValidate="ddlMailingState" InitialValue="0" ErrorMessage="State is required." Display="Dynamic" CssClass="text-danger small" ValidationGroup="" />
                        </div>
                        <div class="col-md-3 mailing-us">
                            <asp:Label ID="lblMailingZip" runat="server" AssociatedControlID="txtMailingZip" CssClass="form-label">Zip Code</asp:Label>
                            <asp:TextBox ID="txtMailingZip" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-3 mailing-nonus">
                            <asp:Label ID="lblMailingProvince" runat="server" AssociatedControlID="txtMailingProvince" CssClass="form-label">Province</asp:Label>
                            <asp:TextBox ID="txtMailingProvince" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-3 mailing-nonus">
                            <asp:Label ID="lblMailingPostalCode" runat="server" AssociatedControlID="txtMailingPostalCode" CssClass="form-label">Postal Code</asp:Label>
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
                            <asp:Label ID="lblPermanentCountry" runat="server" AssociatedControlID="ddlPermanentCountry" CssClass="form-label">Country</asp:Label>
                            <asp:DropDownList ID="ddlPermanentCountry" runat="server" CssClass="form-select" ClientIDMode="Static" onchange="SetCountryCondition('Permanent');"></asp:DropDownList>
                        </div>
                        <div class="col-md-8">
                            <asp:Label ID="lblPermanentAddress1" runat="server" AssociatedControlID="txtPermanentAddress1" CssClass="form-label">Address 1</asp:Label>
                            <asp:TextBox ID="txtPermanentAddress1" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-6">
                            <asp:Label ID="lblPermanentAddress2" runat="server" AssociatedControlID="txtPermanentAddress2" CssClass="form-label">Address 2</asp:Label>
                            <asp:TextBox ID="txtPermanentAddress2" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-6">
                            <asp:Label ID="lblPermanentCity" runat="server" AssociatedControlID="txtPermanentCity" CssClass="form-label">City</asp:Label>
                            <asp:TextBox ID="txtPermanentCity" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-3 permanent-us">
                            <asp:Label ID="lblPermanentState" runat="server" AssociatedControlID="ddlPermanentState" CssClass="form-label">State</asp:Label>
                            <asp:DropDownList ID="ddlPermanentState" runat="server" CssClass="form-select"></asp:DropDownList>
                        </div>
                        <div class="col-md-3 permanent-us">
                            <asp:Label ID="lblPermanentZip" runat="server" AssociatedControlID="txtPermanentZip" CssClass="form-label">Zip Code</asp:Label>
                            <asp:TextBox ID="txtPermanentZip" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-3 permanent-nonus">
                            <asp:Label ID="lblPermanentProvince" runat="server" AssociatedControlID="txtPermanentProvince" CssClass="form-label">Province</asp:Label>
                            <asp:TextBox ID="txtPermanentProvince" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                        <div class="col-md-3 permanent-nonus">
                            <asp:Label ID="lblPermanentPostalCode" runat="server" AssociatedControlID="txtPermanentPostalCode" CssClass="form-label">Postal Code</asp:Label>
                            <asp:TextBox ID="txtPermanentPostalCode" runat="server" CssClass="form-control"></asp:TextBox>
                        </div>
                    </div>
                </div>
                <div class="d-flex justify-content-between">
                    <asp:Button ID="btnPrevious2" runat="server" Text="Previous" CssClass="btn btn-outline-secondary" OnClick="PreviousView" CommandArgument="2" CausesValidation="false" />
                    <asp:Button ID="btnSave" runat="server" Text="Save" CssClass="btn btn-success" OnClick="btnSave_Click" />
                </div>
            </asp:View>
        </asp:MultiView>
    </div>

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

    <div class="modal fade" id="bankDetailModal" tabindex="-1">
        <div class="modal-dialog modal-lg">
            <div class="modal-content">
                <div class="modal-header">
                    <h5 class="modal-title">Bank account or card</h5>
                    <button type="button" class="btn-close" data-bs-dismiss="modal"></button>
                </div>
                <div class="modal-body">
                    <div class="row g-2">
                        <div class="col-md-6"><label class="form-label">Country</label><select id="mdlCountry" class="form-select"></select></div>
                        <div class="col-md-6"><label class="form-label">AccountType</label><select id="mdlAccountType" class="form-select"><option>Checking</option><option>Savings</option><option>Credit Card</option><option>Debit Card</option><option>Other</option></select></div>
                        <div class="col-md-6"><label class="form-label">BankName</label><input type="text" id="mdlBankName" class="form-control" autocomplete="off" /></div>
                        <div class="col-md-6"><label class="form-label">AccountHolderName</label><input type="text" id="mdlAccountHolderName" class="form-control" autocomplete="off" /></div>
                        <div class="col-md-6"><label class="form-label">AccountNumber</label><input type="text" id="mdlAccountNumber" class="form-control" autocomplete="off" /></div>
                        <div class="col-md-6"><label class="form-label">CreditDebitCardNumber</label><input type="text" id="mdlCreditDebitCardNumber" class="form-control" autocomplete="off" /></div>
                        <div class="col-md-6"><label class="form-label">ACHRoutingNumber</label><input type="text" id="mdlACHRoutingNumber" class="form-control" autocomplete="off" /></div>
                        <div class="col-md-6"><label class="form-label">WireRoutingNumber</label><input type="text" id="mdlWireRoutingNumber" class="form-control" autocomplete="off" /></div>
                        <div class="col-md-6"><label class="form-label">SWIFTCode</label><input type="text" id="mdlSWIFTCode" class="form-control" autocomplete="off" /></div>
                        <div class="col-md-6"><label class="form-label">OtherTransferCode</label><input type="text" id="mdlOtherTransferCode" class="form-control" autocomplete="off" /></div>
                        <div class="col-md-6"><label class="form-label">CVV</label><input type="password" id="mdlCVV" class="form-control" autocomplete="off" /></div>
                        <div class="col-md-6"><label class="form-label">Other</label><input type="text" id="mdlOther" class="form-control" autocomplete="off" /></div>
                        <div class="col-md-6"><label class="form-label">ExpirationDate</label><input type="text" id="mdlExpirationDate" class="form-control" autocomplete="off" /></div>
                        <div class="col-md-6"><label class="form-label">BankUserName</label><input type="text" id="mdlBankUserName" class="form-control" autocomplete="off" /></div>
                        <div class="col-md-6"><label class="form-label">BankPassword</label><input type="password" id="mdlBankPassword" class="form-control" autocomplete="off" /></div>
                        <div class="col-12 form-check ms-2"><input type="checkbox" id="mdlBankIsActive" class="form-check-input" checked="checked" /><label class="form-check-label" for="mdlBankIsActive">Active</label></div>
                    </div>
                </div>
                <div class="modal-footer">
                    <button type="button" class="btn btn-secondary" data-bs-dismiss="modal">Cancel</button>
                    <asp:Button ID="btnSaveBankDetail" runat="server" Text="Save" CssClass="btn btn-primary" OnClick="btnSaveBankDetail_Click" OnClientClick="return copyBankModal();" CausesValidation="false" />
                </div>
            </div>
        </div>
    </div>

    <script type="text/javascript">
        var pageName = 'EntitySubEntity.aspx';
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
        function SetCountryCondition(prefix) {
            var name = $('#ddl' + prefix + 'Country option:selected').text();
            var us = !name || name === 'Select' || /united states|usa/i.test(name);
            $('.' + prefix.toLowerCase() + '-us').toggle(us);
            $('.' + prefix.toLowerCase() + '-nonus').toggle(!us);
        }
        function applyPhoneNumberValidation() {
            $('.phone-input').off('input.phone').on('input.phone', function () {
                this.value = this.value.replace(/[^0-9+()\-\s]/g, '');
            });
        }
        function scrollToNewBankDetail(id) {
            var el = document.getElementById(id);
            if (el) el.scrollIntoView({ behavior: 'smooth', block: 'center' });
        }
        function showUndoButton(id) { $('#' + id + ' .undo-btn').show(); }
        function hideUndoButton(id) { $('#' + id + ' .undo-btn').hide(); }
        function jsonList(id) {
            try { return JSON.parse($('#' + id).val() || '[]'); } catch (e) { return []; }
        }
        function openPortalModal(index) {
            var p = index >= 0 ? jsonList('hdnPortalDetailsJson')[index] : null;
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
        function openBankModal(index) {
            var b = index >= 0 ? jsonList('hdnBankDetailsJson')[index] : null;
            $('#hdnEditBankIndex').val(index);
            $('#hdnMdlBankID').val(b ? (b.ID || 0) : 0);
            $('#mdlCountry').val(b ? (b.Country || '') : '');
            $('#mdlAccountType').val(b ? (b.AccountType || '') : '');
            $('#mdlBankName').val(b ? (b.BankName || '') : '');
            $('#mdlAccountHolderName').val(b ? (b.AccountHolderName || '') : '');
            $('#mdlAccountNumber').val(b ? (b.AccountNumber || '') : '');
            $('#mdlCreditDebitCardNumber').val(b ? (b.CreditDebitCardNumber || '') : '');
            $('#mdlACHRoutingNumber').val(b ? (b.ACHRoutingNumber || '') : '');
            $('#mdlWireRoutingNumber').val(b ? (b.WireRoutingNumber || '') : '');
            $('#mdlSWIFTCode').val(b ? (b.SWIFTCode || '') : '');
            $('#mdlOtherTransferCode').val(b ? (b.OtherTransferCode || '') : '');
            $('#mdlCVV').val(b ? (b.CVV || '') : '');
            $('#mdlOther').val(b ? (b.Other || '') : '');
            $('#mdlExpirationDate').val(b ? (b.ExpirationDate || '') : '');
            $('#mdlBankUserName').val(b ? (b.BankUserName || '') : '');
            $('#mdlBankPassword').val(b ? (b.BankPassword || '') : '');
            $('#mdlBankIsActive').prop('checked', b ? b.IsActive : true);
            bootstrap.Modal.getOrCreateInstance(document.getElementById('bankDetailModal')).show();
        }
        function copyBankModal() {
            if (!$.trim($('#mdlBankName').val())) { toastr.error('Bank name is required.'); return false; }
            $('#hdnMdlCountry').val($('#mdlCountry').val() || '');
            $('#hdnMdlAccountType').val($('#mdlAccountType').val() || '');
            $('#hdnMdlBankName').val($('#mdlBankName').val() || '');
            $('#hdnMdlAccountHolderName').val($('#mdlAccountHolderName').val() || '');
            $('#hdnMdlAccountNumber').val($('#mdlAccountNumber').val() || '');
            $('#hdnMdlCardNumber').val($('#mdlCreditDebitCardNumber').val() || '');
            $('#hdnMdlACHRoutingNumber').val($('#mdlACHRoutingNumber').val() || '');
            $('#hdnMdlWireRoutingNumber').val($('#mdlWireRoutingNumber').val() || '');
            $('#hdnMdlSWIFTCode').val($('#mdlSWIFTCode').val() || '');
            $('#hdnMdlOtherTransferCode').val($('#mdlOtherTransferCode').val() || '');
            $('#hdnMdlCVV').val($('#mdlCVV').val() || '');
            $('#hdnMdlOther').val($('#mdlOther').val() || '');
            $('#hdnMdlExpirationDate').val($('#mdlExpirationDate').val() || '');
            $('#hdnMdlBankUserName').val($('#mdlBankUserName').val() || '');
            $('#hdnMdlBankPassword').val($('#mdlBankPassword').val() || '');
            $('#hdnMdlBankIsActive').val($('#mdlBankIsActive').is(':checked') ? '1' : '0');
            return true;
        }
        function hideModals() {
            $('.modal.show').each(function () { bootstrap.Modal.getOrCreateInstance(this).hide(); });
        }
        function pageInit() {
            SetCountryCondition('Mailing');
            SetCountryCondition('Permanent');
            applyPhoneNumberValidation();
            $('#cbSameAsMailing').off('change').on('change', function () { $('#permanentCard').toggle(!this.checked); }).trigger('change');
        }
        $(function () {
            pageInit();
            if (window.Sys && Sys.WebForms) Sys.WebForms.PageRequestManager.getInstance().add_endRequest(pageInit);
            postPageMethod('GetPortalNames').done(function (r) {
                portalSites = r.d || [];
                $('#portalNameList').html($.map(portalSites, function (s) { return $('<option>').attr('value', s.Name)[0].outerHTML; }).join(''));
            });
            postPageMethod('GetCountries').done(function (r) {
                $('#mdlCountry').html($.map(r.d || [], function (c) { return $('<option>').attr('value', c.Id).text(c.Name)[0].outerHTML; }).join(''));
            });
            $('#mdlPortalName').on('change', function () {
                var v = $(this).val();
                $.each(portalSites, function (i, s) { if (s.Name === v && !$('#mdlPortalLink').val()) $('#mdlPortalLink').val(s.SiteURL); });
            });
            $(document).on('click', '.reveal-secret', function () {
                var kind = $(this).data('kind'), idx = $(this).data('index');
                var span = $('.secret[data-kind=' + kind + '][data-index=' + idx + ']');
                var pwd = window.prompt('Enter your password to show this secret');
                if (!pwd) return;
                postPageMethod('VerifyUserPassword', { password: pwd }).done(function (r) {
                    if (!r.d) { toastr.error('Incorrect password.'); return; }
                    if (kind === 'portal') span.text((jsonList('hdnPortalDetailsJson')[idx] || {}).Password || '');
                    else span.text((jsonList('hdnBankDetailsJson')[idx] || {}).AccountNumber || '');
                });
            });
            $('#txtBusinessPhone').on('blur', function () {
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
