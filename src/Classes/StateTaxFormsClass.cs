/*
 * Four stored-procedure calls over the state tax form list: two reads that return a DataSet and
 * two calls that return a DataTable. All of them go through one shared Connection, whose DSet or
 * Data property is read right after it runs the command. Each method logs any exception with
 * InsertErrorlog and rethrows it unchanged.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ElreDor.Classes
{
    /// <summary>
    /// The master list of state tax forms (state, entity type, form, due dates).
    /// </summary>
    public class StateTaxFormsClass : ErrorLog
    {
        /// <summary>
        /// Shared by every method of the instance; each result is taken from its DSet or Data
        /// property after the call, not from a return value.
        /// </summary>
        Connection conn = new Connection();

        public DataSet GetTaxForms()
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetTaxForms"))
                {
                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                // A bare throw keeps the original stack trace after the error is logged.
                throw;
            }
        }

        public DataSet GetStateTaxFormsById(int id)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("GetStateTaxFormsById"))
                {
                    // The id is sent as @StateFormID, the same parameter that
                    // InsertOrUpdateTaxForm uses for its row id.
                    cmd.Parameters.AddWithValue("@StateFormID", id);
                    conn.GetDataSet(cmd);
                    return conn.DSet;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        public DataTable InsertOrUpdateTaxForm(long? id, string formName, string stateName, string entityType, string formType,
            string description, string dueDate, string extendedDueDate, string newDueDate, int? extendedMonth)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("InsertOrUpdateTaxForm"))
                {
                    // Each optional argument goes through (object)value ?? DBNull.Value, so a null
                    // is sent as SQL NULL rather than left unset; a null id thus reaches the
                    // procedure as NULL.
                    cmd.Parameters.AddWithValue("@StateFormID", (object)id ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@FormName", (object)formName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@StateName", (object)stateName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@EntityType", (object)entityType ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@FormType", (object)formType ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@Description", (object)description ?? DBNull.Value);
                    // Due dates are strings and are passed unchanged; no date parsing happens
                    // here.
                    cmd.Parameters.AddWithValue("@DueDate", (object)dueDate ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@ExtendedDueDate", (object)extendedDueDate ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@NewDueDate", (object)newDueDate ?? DBNull.Value);
                    // Casting a null int? to object yields null, so the ?? picks DBNull.Value; an
                    // extendedMonth of 3 boxes to the int 3 and is sent as is.
                    cmd.Parameters.AddWithValue("@ExtendedMonth", (object)extendedMonth ?? DBNull.Value);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }

        public DataTable CheckDuplicateTaxForm(string stateName, string formType, string formName, string dueDate,
            string extendedDueDate, int? extendedMonth)
        {
            try
            {
                using (SqlCommand cmd = new SqlCommand("CheckDuplicateTaxForm"))
                {
                    // Only these six values reach the procedure; entity type, description and new
                    // due date, which InsertOrUpdateTaxForm sends, are not given to it.
                    cmd.Parameters.AddWithValue("@StateName", (object)stateName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@FormType", (object)formType ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@FormName", (object)formName ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@DueDate", (object)dueDate ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@ExtendedDueDate", (object)extendedDueDate ?? DBNull.Value);
                    cmd.Parameters.AddWithValue("@ExtendedMonth", (object)extendedMonth ?? DBNull.Value);
                    conn.GetDataTable(cmd);
                    return conn.Data;
                }
            }
            catch (Exception ex)
            {
                InsertErrorlog(ex);
                throw;
            }
        }
    }
}
