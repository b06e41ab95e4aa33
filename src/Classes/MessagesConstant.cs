/*
 * Holds fixed user-facing message texts as compile-time constants, covering login, saving,
 * clients, tier and service selection, dates and support.
 */
using System.Web;

namespace ElreDor.Classes
{
    public static class MessagesConstant
    {


        public const string IncorrectUser = "The email you entered is incorrect.Please try again.";
        /// <summary>
        /// Const values are copied into calling assemblies when those compile, so changed text
        /// reaches callers only after they are rebuilt.
        /// </summary>
        public const string SomethingWrong = "Something went wrong. Please try again.";
        public const string SuccessfullyAdded = "Your changes have been saved successfully.";
        public const string ClientAdded = "The client has been added successfully.";

        public const string TierError = "Tier selection is required to proceed.";
        public const string ServiceDeadlineError = "Please provide a service deadline date for the selected service(s) before proceeding.";
        public const string SelectAtLeastOneService = "Please select at least one service to continue.";
        /// <summary>
        /// Message for a date range whose end precedes its start.
        /// </summary>
        public const string checkDate = "End Date cannot be earlier than Start Date.";
        public const string SupportMsg = "Your support ticket has been submitted successfully.";
    }
}
