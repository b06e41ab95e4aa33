using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using Xunit;

namespace ElreDor.Tests
{
    /// <summary>
    /// The client and entity pages through the running site (signed in through the mailed link), and the
    /// rules their procedures keep, checked on the running SQL Server stand-in against the seed rows of
    /// db/20-clients.sql.
    /// </summary>
    public class ClientsTests
    {
        private const string ConnectionString = "Data Source=127.0.0.1,1433;Initial Catalog=ElreDor;User ID=elredor;Password=elredor;Encrypt=False";

        private static DataSet Run(string procedure, params object[] nameValues)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(procedure, connection) { CommandType = CommandType.StoredProcedure })
            {
                for (int i = 0; i < nameValues.Length; i += 2)
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                var data = new DataSet();
                new SqlDataAdapter(command).Fill(data);
                return data;
            }
        }

        [Fact]
        public void ClientListShowsTheClients()
        {
            using (var site = new SiteClient())
            {
                site.SignIn();
                string html = site.Get("/Client.aspx");
                Assert.Contains("Bluebird Holdings LLC", html);
                Assert.Contains("Entity.aspx?clientid=", html);
            }
        }

        [Fact]
        public void EntityPageDrillsIntoSubEntities()
        {
            using (var site = new SiteClient())
            {
                site.SignIn();
                string html = site.Get("/Entity.aspx?clientid=2");
                Assert.Contains("Bluebird Properties LP", html);
                var select = Regex.Match(html, "__doPostBack\\(&#39;([^&]*lnkSelect)&#39;|__doPostBack\\('([^']*lnkSelect)'");
                Assert.True(select.Success, "no entity link");
                string target = select.Groups[1].Success && select.Groups[1].Value != "" ? select.Groups[1].Value : select.Groups[2].Value;
                html = site.PostBack(null, null, target);
                Assert.Contains("Bluebird Oakland Unit 4 LLC", html);
            }
        }

        [Fact]
        public void StateTaxFormListShowsTheForms()
        {
            using (var site = new SiteClient())
            {
                site.SignIn();
                string html = site.Get("/GlobalTaxForms.aspx");
                Assert.Contains("Form 100S", html);
                Assert.Contains("TaxForm.aspx?StateFormID=", html);
            }
        }

        [Fact]
        public void TaxNumberCheckAnswersOneRowEitherWay()
        {
            var known = Run("CheckTaxNumberExists", "@Number", "123-45-6789").Tables[0];
            var unknown = Run("CheckTaxNumberExists", "@Number", "000-00-0000").Tables[0];
            Assert.True(Convert.ToBoolean(known.Rows[0]["Exists"].ToString()));
            Assert.False(Convert.ToBoolean(unknown.Rows[0]["Exists"].ToString()));
        }

        [Fact]
        public void UnknownImportParentGivesClientZero()
        {
            var row = Run("GetParentClientInfo", "@ParentName", "No Such Parent Ltd").Tables[0].Rows[0];
            Assert.Equal(0, Convert.ToInt32(row["ClientID"]));
            Assert.Equal(0, Convert.ToInt32(row["ParentEntityID"]));
        }

        [Fact]
        public void StateFormDatesFollowTheTaxYearEnd()
        {
            var june = Run("GetStateWiseTaxForm", "@StateName", "California", "@TaxYearMonth", "6").Tables[0];
            var row = june.Select("FormName = 'Form 100'")[0];
            Assert.Equal("04/15/2025", row["DueDates"].ToString());
            Assert.Equal("10/15/2025", row["NewDueDates"].ToString());
        }

        [Fact]
        public void DuplicateStateFormIsReported()
        {
            var result = Run("CheckDuplicateTaxForm", "@StateName", "California", "@FormType", "Income Tax", "@FormName", "Form 100",
                "@DueDate", "2025-04-15", "@ExtendedDueDate", "2025-10-15", "@ExtendedMonth", 6).Tables[0];
            Assert.Equal(1, Convert.ToInt32(result.Rows[0]["IsDuplicate"]));
        }

        [Fact]
        public void NextWorkingDaySkipsTheWeekend()
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand("SELECT dbo.GetNextWorkingDay(@InputDate)", connection))
            {
                command.Parameters.AddWithValue("@InputDate", new DateTime(2025, 4, 12));
                connection.Open();
                Assert.Equal(new DateTime(2025, 4, 14), Convert.ToDateTime(command.ExecuteScalar()));
            }
        }
    }
}
