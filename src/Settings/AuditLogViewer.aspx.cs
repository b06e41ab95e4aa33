/*
 * Lists audit log entries in a repeater, filtered by four multi-select lists (table, field, action
 * type and actor) plus a free-text search. The filter lists are filled once, on first load, from
 * GetAuditLogFilterOptions. Every later bind reads their current selections and the search text
 * and asks AuditLogViewerClass for the matching rows. Errors are logged to ErrorLog and shown as
 * toastr messages through ShowToast.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using ElreDor.Classes;

namespace ElreDor.Settings
{
    public partial class AuditLogViewer : System.Web.UI.Page
    {
        private readonly AuditLogViewerClass _auditLogViewerClass = new AuditLogViewerClass();
        private readonly ErrorLog _errorLog = new ErrorLog();

        protected void Page_Load(object sender, EventArgs e)
        {
            // On postback the list items come back from view state, so refilling them here would
            // drop the user's selections.
            if (IsPostBack)
            {
                return;
            }

            try
            {
                BindFilterOptions();
                BindAuditLogs();
            }
            catch (Exception ex)
            {
                _errorLog.InsertErrorlog(ex);
                // Only a failure in BindFilterOptions reaches this point, because BindAuditLogs
                // catches its own errors.
                ShowToast("error", "Audit log page could not load completely. Please verify the AuditLog table and SQL script setup.");
            }
        }

        protected void btnApplyFilters_Click(object sender, EventArgs e)
        {
            BindAuditLogs();
        }

        protected void btnClearFilters_Click(object sender, EventArgs e)
        {
            txtSearch.Text = string.Empty;
            // Selections are cleared but the options remain, so the lists do not need refilling.
            ClearSelections(lstTableNames);
            ClearSelections(lstFieldNames);
            ClearSelections(lstActionTypes);
            ClearSelections(lstActionBy);

            BindAuditLogs();
        }

        private void BindFilterOptions()
        {
            DataSet optionSet = _auditLogViewerClass.GetAuditLogFilterOptions();

            // Options arrive as one table per list, in the order table name, field name, action
            // type and actor, and a missing table leaves that list empty rather than throwing.
            BindListBox(lstTableNames, optionSet.Tables.Count > 0 ? optionSet.Tables[0] : null, "TableName");
            BindListBox(lstFieldNames, optionSet.Tables.Count > 1 ? optionSet.Tables[1] : null, "FieldName");
            BindListBox(lstActionTypes, optionSet.Tables.Count > 2 ? optionSet.Tables[2] : null, "ActionType");
            BindListBox(lstActionBy, optionSet.Tables.Count > 3 ? optionSet.Tables[3] : null, "ActionBy");
        }

        private void BindAuditLogs()
        {
            try
            {
                DataTable auditLogData = _auditLogViewerClass.GetAuditLogs(
                    GetSelectedValues(lstTableNames),
                    GetSelectedValues(lstFieldNames),
                    GetSelectedValues(lstActionTypes),
                    GetSelectedValues(lstActionBy),
                    txtSearch.Text);

                rptAuditLogs.DataSource = auditLogData;
                rptAuditLogs.DataBind();
            }
            catch (Exception ex)
            {
                _errorLog.InsertErrorlog(ex);
                ShowToast("error", "Something went wrong. Please try again.");
            }
        }

        private static void BindListBox(ListBox listBox, DataTable table, string columnName)
        {
            listBox.Items.Clear();

            if (table == null)
            {
                return;
            }

            foreach (DataRow row in table.Rows)
            {
                // Blank values are skipped, and each item uses the same string as both its text
                // and its value.
                string value = Convert.ToString(row[columnName]);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    listBox.Items.Add(new ListItem(value, value));
                }
            }
        }

        private static List<string> GetSelectedValues(ListBox listBox)
        {
            // With nothing selected, this returns an empty list, not null.
            return listBox.Items.Cast<ListItem>()
                .Where(item => item.Selected)
                .Select(item => item.Value)
                .ToList();
        }

        private static void ClearSelections(ListBox listBox)
        {
            foreach (ListItem item in listBox.Items)
            {
                item.Selected = false;
            }
        }

        private void ShowToast(string type, string message)
        {
            // Single quotes are escaped so the message cannot end the JavaScript string early, and
            // a new Guid as the key keeps several toasts in one response from being dropped as
            // duplicates.
            string safeMessage = (message ?? string.Empty).Replace("'", "\\'");
            ScriptManager.RegisterStartupScript(this, GetType(), Guid.NewGuid().ToString(), $"toastr.{type}('{safeMessage}');", true);
        }
    }
}
