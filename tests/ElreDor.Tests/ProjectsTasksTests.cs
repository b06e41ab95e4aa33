using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

namespace ElreDor.Tests
{
    /// <summary>
    /// Rules the project and task pages rest on, checked through the procedures they call on the
    /// running SQL Server stand-in, plus the pages' sign-in guard.
    /// </summary>
    public class ProjectsTasksTests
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

        private static int NonQuery(string procedure, params object[] nameValues)
        {
            using (var connection = new SqlConnection(ConnectionString))
            using (var command = new SqlCommand(procedure, connection) { CommandType = CommandType.StoredProcedure })
            {
                for (int i = 0; i < nameValues.Length; i += 2)
                    command.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1] ?? DBNull.Value);
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>A project with one Tax Compliance service and one task for user 3; returns (project, service, task).</summary>
        private static Tuple<int, int, long> NewProjectWithTask(bool recurring = false)
        {
            var project = Run("InsertOrUpdateProject", "@Project_id", null, "@ProjectName", "Test " + Guid.NewGuid().ToString("N").Substring(0, 8),
                "@ClientID", 1L, "@Client", "Test Client", "@EntityID", 0L, "@Entity", "Self", "@ProjectLeadID", 1L, "@ProjectLead", "Admin",
                "@ProjectCoLeadID", 2L, "@ProjectCoLead", "Mary", "@ProjectOwnerID", 1L, "@ProjectOwner", "Admin");
            int projectId = Convert.ToInt32(project.Tables[0].Rows[0]["Project_id"]);
            int serviceId = Convert.ToInt32(Run("InsertOrUpdateProjectService", "@ProjectID", projectId, "@TaskCategory", "Tax Compliance",
                "@DeadlineDate", DateTime.Today.AddDays(30)).Tables[0].Rows[0]["Id"]);
            NonQuery("InsertTaskAssignment", "@ProjectID", projectId, "@UserID", 3, "@TaskID", 1001, "@TaskDescription", "Prepare federal income tax return",
                "@TaskCategory", "Tax Compliance", "@Deadline", DateTime.Today.AddDays(5), "@CreatedBy", "Admin", "@CreatedBy_Id", 1,
                "@IsRecurring", recurring, "@RecurrenceType", recurring ? "Monthly" : null, "@DayOfPeriod", recurring ? (object)1 : null,
                "@StartDate", recurring ? (object)DateTime.Today.AddMonths(-2) : null, "@EndDate", recurring ? (object)DateTime.Today.AddMonths(3) : null);
            var tasks = Run("GetTaskAssignmentsByProjectAndTaskId", "@ProjectId", projectId, "@TaskCategory", "Tax Compliance");
            return Tuple.Create(projectId, serviceId, Convert.ToInt64(tasks.Tables[0].Rows[0]["ID"]));
        }

        [Fact]
        public void ProjectPagesSendAnonymousVisitorsToSignIn()
        {
            using (var site = new SiteClient())
            {
                site.Get("/Project/UserProjects.aspx");
                Assert.Contains("Login", site.Url);
            }
        }

        [Fact]
        public void EditingAProjectAlwaysGetsThreeResultSets()
        {
            var created = NewProjectWithTask();
            var data = Run("GetProjectsById", "@Project_id", created.Item1);
            Assert.Equal(3, data.Tables.Count);
            Assert.Equal("Tax Compliance", data.Tables[1].Rows[0]["TaskCategory"]);
        }

        [Fact]
        public void ServiceStatusChangeReportsTheChangedRow()
        {
            var created = NewProjectWithTask();
            int rows = NonQuery("UpdateProjectServiceStatus", "@TaskCategory", "Tax Compliance", "@Status", "Paused", "@UpdateBy", "Admin", "@Id", created.Item2);
            Assert.True(rows > 0);
            Assert.Equal(0, NonQuery("UpdateProjectServiceStatus", "@TaskCategory", "Tax Compliance", "@Status", "Paused", "@UpdateBy", "Admin", "@Id", -1));
        }

        [Fact]
        public void OnlyTheAuthorCanEditOrDeleteAComment()
        {
            long taskId = NewProjectWithTask().Item3;
            NonQuery("SaveTaskComment", "@TaskID", taskId, "@CreatedByUserId", 1L, "@CreatedByName", "Admin", "@TaskComment", "first");
            long commentId = Convert.ToInt64(Run("GetTaskComments", "@TaskID", taskId).Tables[0].Rows[0]["CommentID"]);
            Assert.Equal(0, Convert.ToInt32(Run("UpdateTaskComment", "@CommentID", commentId, "@TaskComment", "x", "@UserId", 2).Tables[0].Rows[0][0]));
            Assert.Equal(1, Convert.ToInt32(Run("UpdateTaskComment", "@CommentID", commentId, "@TaskComment", "x", "@UserId", 1).Tables[0].Rows[0][0]));
            Assert.Equal(0, Convert.ToInt32(Run("DeleteTaskComment", "@CommentID", commentId, "@UserId", 2).Tables[0].Rows[0][0]));
            Assert.Equal(1, Convert.ToInt32(Run("DeleteTaskComment", "@CommentID", commentId, "@UserId", 1).Tables[0].Rows[0][0]));
        }

        [Fact]
        public void TaskFeedbackIsTakenOnce()
        {
            long taskId = NewProjectWithTask().Item3;
            Assert.Equal(1, Convert.ToInt32(Run("InsertTaskFeedback", "@TaskID", taskId, "@Q1_Rating", 3, "@Q2_Rating", 4, "@Q3_Rating", 5, "@Note", "ok").Tables[0].Rows[0][0]));
            Assert.Equal(0, Convert.ToInt32(Run("InsertTaskFeedback", "@TaskID", taskId, "@Q1_Rating", 1, "@Q2_Rating", 1, "@Q3_Rating", 1, "@Note", "again").Tables[0].Rows[0][0]));
            Assert.Equal(3, Convert.ToInt32(Run("GetFeedbackByTaskID", "@TaskID", taskId).Tables[0].Rows[0]["Q1_Rating"]));
        }

        [Fact]
        public void StartedRecurringTaskCannotBeDeletedButCanBeStopped()
        {
            long parentId = NewProjectWithTask(recurring: true).Item3;
            Assert.Equal(1, Convert.ToInt32(Run("DeleteTaskAssignment", "@TaskID", parentId).Tables[0].Rows[0][0]));
            Assert.Equal(2, Convert.ToInt32(Run("DeleteTaskRecurring", "@TaskAssignmentID", parentId).Tables[0].Rows[0][0]));
        }

        [Fact]
        public void RevertGivesTheTaskBackToThePreviousAssignee()
        {
            long taskId = NewProjectWithTask().Item3;
            NonQuery("sp_BulkUpdateTaskAssignee", "@taskIds", taskId.ToString(), "@NewUserId", 2L, "@NewUserName", "Mary", "@ChangeById", 1L, "@ChangeByUserName", "Admin");
            Assert.Equal(3, Convert.ToInt32(Run("GetRevertTaskEmailData", "@TaskIds", taskId.ToString()).Tables[0].Rows[0]["FromUserID"]));
            NonQuery("RevertTaskUser", "@TaskIds", taskId.ToString());
            Assert.Equal(3L, Convert.ToInt64(Run("GetTaskByTaskID", "@TaskID", taskId).Tables[0].Rows[0]["AssignUserID"]));
        }
    }
}
