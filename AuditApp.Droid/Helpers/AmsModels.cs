/*
 * Plain data classes for server exchanges and local storage, nested inside one holder class so
 * other code can import them all with a using static directive, as the signup repository does.
 * Audit, AuditGroup and AuditGroupQuestion form a three-level tree of lists, and DataForCaching
 * bundles several reference lists and settings objects together. UploadSubContractorModel carries
 * sqlite-net attributes and is also what the repository serializes to JSON. Several flags are
 * typed as strings while others are bool or int, so each must be read as the type it has.
 */
using System;
using System.Collections.Generic;
using SQLite;

namespace AuditApp.Droid.Helpers
{
    /// <summary>
    /// A container only; it has no members of its own besides the nested types.
    /// </summary>
    public class AmsModels
    {
        /// <summary>
        /// Held in LoginResponse.UserData alongside the country settings.
        /// </summary>
        public class UserLoginResponseData
        {
            public int UserLoginResponseDataId { get; set; }
            public string AuditUserID { get; set; }
            public string AuditUserName { get; set; }
            public string AuditUserType { get; set; }
            public string AuditUserStatus { get; set; }
            public string AuditUserOpCode { get; set; }
            public int TimeDifference { get; set; }
        }

        /// <summary>
        /// IsDataDuplicate is a string, not a bool, so callers compare its text rather than testing
        /// it directly.
        /// </summary>
        public class CheckSubbyNameResponse
        {
            public string IsDataDuplicate { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Held in LoginResponse.CodeData; the colours are strings, and LogoBytes is a byte array
        /// separate from the string logo field, so the two can be filled independently.
        /// </summary>
        public class CountryCodeResponseData
        {
            public int CountryCodeResponseDataId { get; set; }
            public string Country { get; set; }
            public string WebSite { get; set; }
            public string logo { get; set; }
            public string buttonBackgroundColor { get; set; }
            public string buttonFontColor { get; set; }
            public string headerBackgroundColor { get; set; }
            public string headerFontColor { get; set; }
            public int OperatorType { get; set; }
            public byte[] LogoBytes { get; set; }
        }

        /// <summary>
        /// Flattened outcome of an HTTP call: isOK is the pass/fail test, and StatusCode is kept as
        /// text rather than a numeric code or enum.
        /// </summary>
        public class HttpClientResponse
        {
            public bool isOK { get; set; }
            public string Content { get; set; }
            public string StatusCode { get; set; }
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Repeats the status fields of HttpClientResponse instead of inheriting them, and adds the
        /// country and user payloads as nested objects.
        /// </summary>
        public class LoginResponse
        {
            public bool isOK { get; set; }
            public string StatusCode { get; set; }
            public string ErrorMessage { get; set; }
            public CountryCodeResponseData CodeData { get; set; }
            public UserLoginResponseData UserData { get; set; }
        }

        /// <summary>
        /// The names access_token, token_type and expires_in match the OAuth 2 token response
        /// fields, so Json.NET binds them by name with no attributes; userdata and tokenExpires are
        /// plain strings, so any structure in them needs a separate parse.
        /// </summary>
        public class TokenResponse
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public int expires_in { get; set; }
            public string userdata { get; set; }
            public string tokenExpires { get; set; }
        }

        /// <summary>
        /// Its InsuranceExcessBands list has the shape that DbSignups.Add_InsuranceExcessBands
        /// stores in its own SQLite table; SubbyContractDetails and SubbyVars are single objects,
        /// not lists.
        /// </summary>
        public class DataForCaching
        {
            public List<Audit> Audits { get; set; }
            public List<Department> Departments { get; set; }
            public List<Operator> Operators { get; set; }
            public List<InsuranceExcessBand> InsuranceExcessBands { get; set; }
            public List<Country> Countries { get; set; }
            public SubbyContractDetails SubbyContractDetails { get; set; }
            public SubbyVars SubbyVars { get; set; }
            public List<DocumentationType> DocumentationTypes { get; set; }
        }

        /// <summary>
        /// Leaf of the audit tree, sharing the AGROUP field with AuditGroup. Answered is tracked
        /// apart from Answer, so an empty answer and an unanswered state stay distinct;
        /// CommentRequired is an int while ActionRequiredOnFail is a bool.
        /// </summary>
        public class AuditGroupQuestion
        {
            public string AITEM { get; set; }
            public string AGROUP { get; set; }
            public string Question { get; set; }
            public string Guidance { get; set; }
            public int Order { get; set; }
            public string Answer { get; set; }
            public string Notes { get; set; }
            public string ImageUrl { get; set; }
            public bool Answered { get; set; }
            public int CommentRequired { get; set; }
            public bool ActionRequiredOnFail { get; set; }
        }

        /// <summary>
        /// Middle level of the tree, holding its questions in AuditGroupQuestions; Completed is a
        /// stored bool, and nothing here derives it from the questions.
        /// </summary>
        public class AuditGroup
        {
            public string AGROUP { get; set; }
            public string AVID { get; set; }
            public string Heading { get; set; }
            public string AnswerType { get; set; }
            public string Mandatory { get; set; }
            public string DefaultResponse { get; set; }
            public string DefaultQuestion { get; set; }
            public string AlertTrigger { get; set; }
            public string AlertTriggerOperand { get; set; }
            public bool Completed { get; set; }
            public List<AuditGroupQuestion> AuditGroupQuestions { get; set; }
        }

        /// <summary>
        /// Root of the audit tree, holding AuditGroups plus signature fields, where SignatureAdded
        /// is a bool separate from the SignatureUrl and SignatureName strings; requirement flags
        /// such as RegRequired are strings, and CreatedAt is a DateTime, unlike the text dates on
        /// the signup model.
        /// </summary>
        public class Audit
        {
            public string AuditID { get; set; }
            public string AuditVersionID { get; set; }
            public string AuditName { get; set; }
            public string ShowAllDepartments { get; set; }
            public string RegRequired { get; set; }
            public string OpRequired { get; set; }
            public string Notes { get; set; }
            public string SignatureRequired { get; set; }
            public string OperatorNumber { get; set; }
            public string AccountNumber { get; set; }
            public string Identyfier { get; set; }
            public string BaseUrl { get; set; }
            public string AuditUserID { get; set; }
            public bool SignatureAdded { get; set; }
            public string SignatureUrl { get; set; }
            public string SignatureName { get; set; }
            public int ResponseHeaderID { get; set; }
            public int SignupId { get; set; }
            public string Extras { get; set; }
            public DateTime CreatedAt { get; set; }
            public List<AuditGroup> AuditGroups { get; set; }
        }

        /// <summary>
        /// AlwaysShow is text, like Audit.ShowAllDepartments.
        /// </summary>
        public class Department
        {
            public string CustomerCode { get; set; }
            public string Name { get; set; }
            public string AlwaysShow { get; set; }
        }

        public class Operator
        {
            public string OperatorCode { get; set; }
            public string OperatorName { get; set; }
        }

        /// <summary>
        /// Also used directly as a sqlite-net table class by DbSignups; it has no [PrimaryKey], and
        /// the repository replaces the table wholesale rather than updating rows. Percent and
        /// amount are doubles, while MinimumAge is a string.
        /// </summary>
        public class InsuranceExcessBand
        {
            public int BandID { get; set; }
            public string BandName { get; set; }
            public double BandDeductionPercent { get; set; }
            public double BandExcessAmount { get; set; }
            public string BandInUse { get; set; }
            public string BandDetails { get; set; }
            public string MinimumAge { get; set; }
        }

        /// <summary>
        /// DisplayOrder is an int position for listing.
        /// </summary>
        public class Country
        {
            public string CountryCode { get; set; }
            public string CountryName { get; set; }
            public int DisplayOrder { get; set; }
        }

        public class SubbyContractDetails
        {
            public string ContractVersionName { get; set; }
            public string ContractVersionDescription { get; set; }
            public string ContractVersionFileName { get; set; }
            public string ContractVersionAuditVersionID { get; set; }
        }

        /// <summary>
        /// Both settings are strings, not bools.
        /// </summary>
        public class SubbyVars
        {
            public string PrintAmount { get; set; }
            public string ShowIntlBankDetails { get; set; }
        }

        /// <summary>
        /// IsMandatory is a string while IsSynced is a bool, so the two flags are tested
        /// differently.
        /// </summary>
        public class DocumentationType
        {
            public string DocumentationID { get; set; }
            public string DocumentationName { get; set; }
            public string DocumentationDetails { get; set; }
            public string IsMandatory { get; set; }
            public string ImagePath { get; set; }
            public bool IsSynced { get; set; }
        }

        /// <summary>
        /// The signup record, which DbSignups serializes with Json.NET into SignupHelper.SignupObj.
        /// All dates, including DOB and the expiry dates, are strings, so no date parsing or
        /// validation happens here.
        /// </summary>
        public class UploadSubContractorModel
        {
            /// <summary>
            /// Marked [PrimaryKey] without AutoIncrement, so sqlite-net will not assign it; a table
            /// built from this class needs distinct ids set by the caller.
            /// </summary>
            [PrimaryKey]
            public int UploadSubContractorModelId { get; set; }
            public string UserID { get; set; }
            public string OperatorName { get; set; }
            public string Street { get; set; }
            public string Town { get; set; }
            public string County { get; set; }
            public string PostCode { get; set; }
            public string VatNumber { get; set; }
            public string PaymentType { get; set; }
            public string PreferredCommunication { get; set; }
            public string BankName { get; set; }
            public string BankAccountNumber { get; set; }
            public string BankRollNumber { get; set; }
            public string BankSortCode { get; set; }
            public string Telephone { get; set; }
            public string NINumber { get; set; }
            public string PassportNumber { get; set; }
            public string DrivingLicenceNumber { get; set; }
            public string DrivingLicenceExpiry { get; set; }
            public string VatReturnsDueDate { get; set; }
            public string VisaExpiryDate { get; set; }
            public string CountryOfOrigin { get; set; }
            public string IsdnNo { get; set; }
            public string IbanNo { get; set; }
            public string SwiftNo { get; set; }
            public string CompanyRegNo { get; set; }
            public string Email { get; set; }
            public string SuppliesAdditional { get; set; }
            public string SuppliedBy { get; set; }
            public string DOB { get; set; }
            public string IsBiker { get; set; }
            public string CBTExpDate { get; set; }
            public string CBTNumber { get; set; }
            public string InsuranceExcessBand { get; set; }
            public string NextOfKinName { get; set; }
            public string NextOfKinAddress { get; set; }
            public string NextOfKinContactNumber { get; set; }
            public string UniqueTaxPayerRef { get; set; }
            public string DisclosureBarring { get; set; }
            public string DisclosureBarringDetails { get; set; }
            public string CriminalOffences { get; set; }
            public string CriminalOffencesDetails { get; set; }
            public string CriminalConvictions { get; set; }
            public string CriminalConvictionsDetails { get; set; }
            public string ContractVersion { get; set; }
            public string DrivingLicenseHeldFrom { get; set; }
            public string DrivingLicenseCountryOfIssue { get; set; }
            public string BankAccountName { get; set; }
            public string SignaturePath { get; set; }
            public string SignatureMPath { get; set; }
            public string SubbyCode { get; set; }
            public string BaseUrl { get; set; }
            public string Extras { get; set; }
            /// <summary>
            /// [Ignore] keeps this list out of any sqlite-net table, but Json.NET does not read
            /// that attribute, so the documents still travel inside the serialized SignupObj.
            /// </summary>
            [Ignore]
            public List<DocumentationType> Documents { get; set; }
        }

        /// <summary>
        /// Result of submitting a signup; the status, the message and the new code are all strings.
        /// </summary>
        public class SignupResponse
        {
            public string NewSubbyStatus { get; set; }
            public string NewSubbyMessage { get; set; }
            public string NewSubbyCode { get; set; }
        }

        /// <summary>
        /// Holds operator and manager names and images side by side, with IsManager as a bool
        /// beside them.
        /// </summary>
        public class SignatureHelper
        {
            public string OperatorName { get; set; }
            public string ManagerName { get; set; }
            public string OperatorImg { get; set; }
            public string ManagerImg { get; set; }
            public bool IsManager { get; set; }
            public string Id { get; set; }
            public string SubbyCode { get; set; }
            public string BaseUrl { get; set; }
        }

        /// <summary>
        /// Carries SubbyCode and BaseUrl like SignatureHelper; DateFrom and DateTo are strings.
        /// </summary>
        public class EmploymentHelper
        {
            public string SubbyCode { get; set; }
            public string EmployerName { get; set; }
            public string EmployerAddress { get; set; }
            public string DateFrom { get; set; }
            public string DateTo { get; set; }
            public string ReasonForLeaving { get; set; }
            public string RelationshipToReferee { get; set; }
            public string BaseUrl { get; set; }
        }
    }
}
