/*
 * Binds DataTables to Web Forms list controls: drop-down lists, repeaters, and single- or
 * multi-select list boxes. Each method sets the text and value field names, data-binds, and then
 * adds an optional leading item. Adding that item after DataBind keeps binding from clearing it.
 * The methods share no state.
 */
using System;
using System.Web;
using System.Data.SqlClient;
using System.Data;

using System.Web.UI.WebControls;
namespace ElreDor.Classes
{
    public class FillControls
    {
        /// <summary>
        /// Text and Value name the DataTable columns used for item text and value. SelectedVal is
        /// applied only when a header is added, so with an empty HeaderText the binding's default
        /// selection stays.
        /// </summary>
        public void FillDropDownList(DropDownList list, DataTable data, string Text, string Value, string HeaderText, string HeaderVal, string SelectedVal)
        {
            list.DataSource = data;
            list.DataTextField = Text;
            list.DataValueField = Value;
            list.DataBind();
            if (!String.IsNullOrEmpty(HeaderText))
            {
                list.Items.Insert(0, new ListItem(HeaderText, HeaderVal));
                // SelectedVal must equal the value of some item, which may be the header's
                // HeaderVal, to be selected.
                list.SelectedValue = SelectedVal;
            }
        }

        public void FillRepeater(Repeater Repeater, DataTable data)
        {
            Repeater.DataSource = data;
            Repeater.DataBind();
        }

        /// <summary>
        /// Unlike FillDropDownList, the selection applies with or without a leading item. A
        /// selectedValue that matches no item is silently ignored.
        /// </summary>
        public void FillListBox(ListBox listBox, DataTable data, string textField, string valueField, string initialText, string initialValue, string selectedValue)
        {
            // Clearing first stops items from an earlier fill from surviving the rebind.
            listBox.Items.Clear();
            listBox.DataSource = data;
            listBox.DataTextField = textField;
            listBox.DataValueField = valueField;
            listBox.DataBind();

            if (!string.IsNullOrEmpty(initialText))
            {
                listBox.Items.Insert(0, new ListItem(initialText, initialValue));
            }

            if (!string.IsNullOrEmpty(selectedValue))
            {
                ListItem selectedItem = listBox.Items.FindByValue(selectedValue);
                if (selectedItem != null)
                {
                    // Marks the item selected without clearing any other selection.
                    selectedItem.Selected = true;
                }
            }
        }

        public void FillListBoxMulti(ListBox listBox, DataTable data, string textField, string valueField, bool addPlaceholder = false)
        {
            // Clearing first stops items from an earlier fill from surviving the rebind.
            listBox.Items.Clear();

            listBox.SelectionMode = ListSelectionMode.Multiple;

            listBox.DataSource = data;
            listBox.DataTextField = textField;
            listBox.DataValueField = valueField;
            listBox.DataBind();

            if (addPlaceholder)
            {
                // The placeholder has an empty value and is disabled, so it is shown but cannot be
                // chosen or posted as a selection.
                ListItem placeholder = new ListItem("Select", "")
                {
                    Enabled = false
                };
                listBox.Items.Insert(0, placeholder);
            }
        }
    }
}
