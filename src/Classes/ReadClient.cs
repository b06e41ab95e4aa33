/*
 * A plain data holder with one auto-property per imported column and no logic: every value,
 * including dates, deadlines and yes/no answers, is kept as the raw text of the cell, so any
 * trimming, parsing or validation falls to the code that fills or reads it.
 */
namespace ElreDor.Classes
{
    /// <summary>
    /// One client or entity row read from an import sheet.
    /// </summary>
    public class ReadClient
    {
        public string RecordType { get; set; }
        public string ParentName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string BusinessName { get; set; }
        public string CompanyNickName { get; set; }
        public string Industry { get; set; }
        public string CountryOfCitizenship { get; set; }
        public string StateofHeadquarter { get; set; }
        public string LifecycleStage { get; set; }
        /// <summary>
        /// Held as text rather than DateTime, so an empty or malformed cell reaches the consumer
        /// unchanged and must be parsed there.
        /// </summary>
        public string SignedDate { get; set; }
        public string TypeOfTaxNumber { get; set; }
        public string Number { get; set; }
        public string TypeOfEntity { get; set; }
        public string TaxYearEnd { get; set; }
        public string BusinessPhoneNumber { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Unparsed text, as with SignedDate.
        /// </summary>
        public string DateOfBirth { get; set; }
        public string Email { get; set; }
        public string Notes { get; set; }
        public string MailingCountry { get; set; }
        public string MailingAddress1 { get; set; }
        public string MailingAddress2 { get; set; }
        public string MailingCity { get; set; }
        /// <summary>
        /// State and Province, and below them ZipCode and PostalCode, sit side by side; nothing
        /// here requires that only one of each pair is filled.
        /// </summary>
        public string MailingState { get; set; }
        public string MailingProvince { get; set; }
        public string MailingZipCode { get; set; }
        public string MailingPostalCode { get; set; }
        /// <summary>
        /// A string rather than a bool, so the cell's wording is carried unchanged and its
        /// interpretation is left to whoever reads this object.
        /// </summary>
        public string PermanentAddressSame { get; set; }
        public string PermanentCountry { get; set; }
        public string PermanentAddress1 { get; set; }
        public string PermanentAddress2 { get; set; }
        public string PermanentCity { get; set; }
        public string PermanentState { get; set; }
        public string PermanentProvince { get; set; }
        public string PermanentZipCode { get; set; }
        public string PermanentPostalCode { get; set; }
        public string Location { get; set; }
        public string Lead { get; set; }
        /// <summary>
        /// Both deadlines stay text, like the other dates.
        /// </summary>
        public string LeadDeadline { get; set; }
        public string CoLead { get; set; }
        public string CoLeadDeadline { get; set; }
        public string Tier1 { get; set; }
        public string Tier2 { get; set; }
        public string Tier3 { get; set; }
        /// <summary>
        /// These service columns are strings too, whatever the sheet marks in them.
        /// </summary>
        public string FederalTax { get; set; }
        public string TaxCompliance { get; set; }
        public string AdvisoryServices { get; set; }
        public string Bookkeeping { get; set; }
        public string AdministrativeTasksNonChg { get; set; }
        public string Tags { get; set; }
        public string ClientNameTimesheet { get; set; }
        public string IndividualName_PrimaryContact { get; set; }
        public string PrimaryContactPhone { get; set; }
        public string PrimaryContactEmail { get; set; }
        public string SecondaryContact { get; set; }
        public string SecondaryContactPhone { get; set; }
        public string SecondaryContactEmail { get; set; }
    }
}
