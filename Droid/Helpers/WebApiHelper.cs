/*
 * Wraps calls to a JSON web service whose base address comes from the AUDIT_API_URL environment
 * variable, falling back to a fixed address. Each request method builds its own HttpClient on that
 * base address, asks for JSON, and appends the API key and a callback parameter to the query
 * string. Results come back as HttpClientResponse holding the body and a success flag. The caching
 * methods strip fixed numbers of wrapping characters, deserialise the body with Json.NET and pass
 * the result to DatabaseService, folding any storage failure into isOK. Login chains the
 * logon-data call, the credential check and GetAllDataForCaching.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Droid.Models;
using static AuditApp.Droid.Helpers.AmsModels;
using Droid.Repositories;
using Newtonsoft.Json;
using RestSharp;

namespace Droid.Helpers
{
    public class WebApiHelper
    {
        /// <summary>
        /// Read once, when the type is first used; changing the environment variable later has no
        /// effect on this process.
        /// </summary>
        private static readonly string url = Environment.GetEnvironmentVariable("AUDIT_API_URL") ?? "https://service.example/json/jsondata.asmx/";
        private const string apiKey = "YOUR_API_KEY";

        private RestClient client = new RestClient(url);

        /// <summary>
        /// Gives callers a RestClient on the same base address, separate from the HttpClient
        /// instances the request methods create.
        /// </summary>
        public static RestClient GetClient()
        {
            return new RestClient(url);
        }

        /// <summary>
        /// Null becomes an empty parameter value; anything else is converted with ToString and
        /// percent-escaped, e.g. "A&amp;B" becomes "A%26B", so a value cannot split the query.
        /// </summary>
        private static string EncodeQueryValue(object value)
        {
            return value == null ? string.Empty : Uri.EscapeDataString(value.ToString());
        }

        /// <summary>
        /// method is a relative path plus query that must already contain "?", since
        /// "&amp;ApiKey=..." is appended directly to it, as in the duplicate check from the bank
        /// details page. It sends GET as well as POST, depending on httpmethod.
        /// </summary>
        public async Task<HttpClientResponse> Post(string method, object data, HttpMethod httpmethod)
        {
            var response = new HttpResponseMessage();
            var responseClient = new HttpClientResponse();

            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(url);

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                switch (httpmethod)
                {
                    case HttpMethod.Get:
                        response = await client.GetAsync(method + "&ApiKey=" + apiKey + "&callback=/");
                        break;
                    case HttpMethod.Post:                        
                        // With data, the object is serialised to a JSON body; with null, the POST
                        // has no body.
                        if (data != null)
                            response = await client.PostAsync(method + "&ApiKey=" + apiKey + "&callback=/", new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json"));
                        else                        
                            response = await client.PostAsync(method + "&ApiKey=" + apiKey + "&callback=/", null);                        
                        break;
                    // Put and Delete send no request; response then stays the empty
                    // HttpResponseMessage created above.
                    default:
                        break;
                }                   

                // The body is read through Result after the awaited request, while the client is
                // still inside the using block.
                var result = response.Content.ReadAsStringAsync();

                responseClient.Content = result.Result;
                // True for any 2xx status. StatusCode holds the enum name, e.g. "NotFound" for
                // 404.
                responseClient.isOK = response.IsSuccessStatusCode;
                responseClient.StatusCode = response.StatusCode.ToString();
            }

            return responseClient;
        }

        /// <summary>
        /// Selects the verb in Post; only Get and Post lead to a request.
        /// </summary>
        public enum HttpMethod
        {
            Get,
            Post,
            Put,
            Delete
        }

        /// <summary>
        /// Logs in with three chained steps, each run only if the previous one succeeded:
        /// GetLogonData for companyCode, AuditUserLogin with the credentials, then storing the
        /// results and caching user data. The returned Content, isOK and StatusCode come from the
        /// last call made, so a failed first call is reported without any login attempt.
        /// </summary>
        public async Task<HttpClientResponse> Login (string username, string password, string companyCode)
        {
            var response = new HttpResponseMessage();
            HttpClientResponse responseClient = new HttpClientResponse();

            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(url);

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                // GetlogonData
                response = await client.GetAsync("GetLogonData?loginNumber=" + EncodeQueryValue(companyCode) + "&ApiKey=" + apiKey + "&callback=/");
                var result = response.Content.ReadAsStringAsync();

                responseClient.Content = result.Result;
                responseClient.isOK = response.IsSuccessStatusCode;
                responseClient.StatusCode = response.StatusCode.ToString();

                if (responseClient.isOK)
                {
                    CountryCodeResponseData ccData = new CountryCodeResponseData();

                    // Drops three leading characters here and, below, two trailing ones, a
                    // different trim from the other responses; e.g. a 40-character body becomes
                    // 35.
                    responseClient.Content = responseClient.Content.Remove(0, 1);
                    responseClient.Content = responseClient.Content.Remove(0, 1);
                    responseClient.Content = responseClient.Content.Remove(0, 1);
                    responseClient.Content = responseClient.Content.Remove(responseClient.Content.Length - 2);

                    // Kept in ccData until the login call succeeds, then stored together with the
                    // login data.
                    ccData = JsonConvert.DeserializeObject<CountryCodeResponseData>(responseClient.Content);

                    // AuditUserLogin
                    response = null;
                    // The credentials go in the POST body, so they stay out of the URL and its logs.
                    response = await client.PostAsync("AuditUserLogin?ApiKey=" + apiKey + "&callback=/", new FormUrlEncodedContent(new Dictionary<string, string> { { "UserEmail", username }, { "UserPassword", password } }));

                    result = response.Content.ReadAsStringAsync();

                    UserLoginResponseData userlogin = new UserLoginResponseData();

                    responseClient.Content = result.Result;
                    responseClient.isOK = response.IsSuccessStatusCode;
                    responseClient.StatusCode = response.StatusCode.ToString();

                    if (responseClient.isOK)
                    {
                        // Two leading characters and one trailing character are removed, the same
                        // trim as the other endpoints.
                        responseClient.Content = responseClient.Content.Remove(0, 1);
                        responseClient.Content = responseClient.Content.Remove(0, 1);

                        responseClient.Content = responseClient.Content.Remove(responseClient.Content.Length - 1);
                        userlogin = JsonConvert.DeserializeObject<UserLoginResponseData>(responseClient.Content);

                        try
                        {
                            DatabaseService db = new DatabaseService();
                            // A login that is not stored, or whose data is not cached, is no login.
                            responseClient.isOK = db.Add_LoginData(ccData, userlogin).Status;
                            // Reads the stored user back so the caching call uses its
                            // AuditUserType and AuditUserID.
                            UserLoginResponseData userData = db.Get_UserData();
                            // ANDs the caching result into isOK, so login succeeds only if both
                            // storing and caching succeeded. Exceptions here set isOK to false,
                            // while a Json.NET failure above is outside the try and propagates to
                            // the caller.
                            responseClient.isOK &= (await GetAllDataForCaching(userData.AuditUserType, userData.AuditUserID)).isOK;
                        }
                        catch (System.Exception)
                        {
                            responseClient.isOK = false;
                        }                        
                    }                    
                }     
            }

            return responseClient;
        }

        /// <summary>
        /// Downloads one DataForCaching object for the given user type and ID and stores it with
        /// db.Add_CachData. isOK ends true only if the HTTP call succeeded and the store reported
        /// success.
        /// </summary>
        public async Task<HttpClientResponse> GetAllDataForCaching(string UserType, string UserID)
        {
            var response = new HttpResponseMessage();
            var responseClient = new HttpClientResponse();

            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(url);

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                response = await client.GetAsync("GetAllDataForCaching?UserType=" + EncodeQueryValue(UserType) + "&UserID=" + EncodeQueryValue(UserID) + "&ApiKey=" + apiKey + "&callback=/");
                var result = response.Content.ReadAsStringAsync();

                responseClient.Content = result.Result;
                responseClient.isOK = response.IsSuccessStatusCode;
                responseClient.StatusCode = response.StatusCode.ToString();

                if(responseClient.isOK)
                {
                    DataForCaching data = new DataForCaching();

                    // Same two-leading, one-trailing trim as the login response before
                    // deserialising.
                    responseClient.Content = responseClient.Content.Remove(0, 1);
                    responseClient.Content = responseClient.Content.Remove(0, 1);
                    responseClient.Content = responseClient.Content.Remove(responseClient.Content.Length - 1);
                    data = JsonConvert.DeserializeObject<DataForCaching>(responseClient.Content);

                    DatabaseService db = new DatabaseService();

                    try
                    {
                        // A storage exception becomes isOK false instead of being thrown.
                        responseClient.isOK = db.Add_CachData(data).Status;
                    }
                    catch (System.Exception)
                    {
                        responseClient.isOK = false;
                    }                    
                }                                    
            }

            return responseClient;
        }

        /// <summary>
        /// Downloads the list of insurance excess bands and stores it with
        /// db.Add_InsuranceExcessBands, following the same trim, deserialise and store steps as
        /// GetAllDataForCaching.
        /// </summary>
        public async Task<HttpClientResponse> GetInsuranceExcessBands()
        {
            var response = new HttpResponseMessage();
            var responseClient = new HttpClientResponse();

            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(url);

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                response = await client.GetAsync("GetInsuranceExcessBands?&ApiKey=" + apiKey + "&callback=/");
                var result = response.Content.ReadAsStringAsync();

                responseClient.Content = result.Result;
                responseClient.isOK = response.IsSuccessStatusCode;
                responseClient.StatusCode = response.StatusCode.ToString();

                if (responseClient.isOK)
                {
                    List<InsuranceExcessBand> data = new List<InsuranceExcessBand>();

                    responseClient.Content = responseClient.Content.Remove(0, 1);
                    responseClient.Content = responseClient.Content.Remove(0, 1);
                    responseClient.Content = responseClient.Content.Remove(responseClient.Content.Length - 1);
                    data = JsonConvert.DeserializeObject<List<InsuranceExcessBand>>(responseClient.Content);

                    DatabaseService db = new DatabaseService();

                    try
                    {
                        responseClient.isOK = db.Add_InsuranceExcessBands(data).Status;
                    }
                    catch (System.Exception)
                    {
                        responseClient.isOK = false;
                    }                    
                }
            }

            return responseClient;
        }

        /// <summary>
        /// Sends the whole sub-contractor record as query parameters of one GET request and returns
        /// the raw body and status; the body is neither trimmed nor deserialised here.
        /// </summary>
        public async Task<HttpClientResponse> UploadSubcontractor(UploadSubContractorModel data)
        {
            var response = new HttpResponseMessage();
            var responseClient = new HttpClientResponse();            

            using (var client = new HttpClient())
            {
                client.BaseAddress = new Uri(url);

                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(
                    new MediaTypeWithQualityHeaderValue("application/json"));

                #region PreferedCommunication Hack
                // Maps the display text to the code the service takes: "Email/Portal" to "0" and
                // "Post" to "1"; other values pass unchanged. This changes the caller's object, so
                // calling again with the same object sends the code as it is.
                switch (data.PreferredCommunication)
                {
                    case "Email/Portal":
                        data.PreferredCommunication = "0";
                        break;
                    case "Post":
                        data.PreferredCommunication = "1";
                        break;
                    default:
                        break;
                }
                
                #endregion

                // Only the text before the first " - " is sent, e.g. "250 - Standard" sends "250";
                // a value without the separator is sent whole.
                var bandParts = data.InsuranceExcessBand.Split(" - ");
                
                // Every value goes through EncodeQueryValue, so nulls become empty parameters and
                // reserved characters are escaped.
                var API = "UploadSubContractor?UserID=" + EncodeQueryValue(data.UserID) + "&OperatorName=" + EncodeQueryValue(data.OperatorName) + "&Street=" + EncodeQueryValue(data.Street) + "&Town=" + EncodeQueryValue(data.Town) + "&County=" +  
                          EncodeQueryValue(data.County) + "&PostCode=" + EncodeQueryValue(data.PostCode) + "&VatNumber=" + EncodeQueryValue(data.VatNumber) + "&PaymentType=" + EncodeQueryValue(data.PaymentType) + "&PreferredCommunication=" + 
                          EncodeQueryValue(data.PreferredCommunication) + "&BankName=" + EncodeQueryValue(data.BankName) + "&BankAccountNumber=" + EncodeQueryValue(data.BankAccountNumber) + "&BankRollNumber=" + EncodeQueryValue(data.BankRollNumber) + 
                          "&BankSortCode=" +  EncodeQueryValue(data.BankSortCode) + "&Telephone=" + EncodeQueryValue(data.Telephone) + "&NINumber=" + EncodeQueryValue(data.NINumber) + "&PassportNumber=" + EncodeQueryValue(data.PassportNumber) + 
                          "&DrivingLicenceNumber=" + EncodeQueryValue(data.DrivingLicenceNumber) + "&DrivingLicenceExpiry=" + EncodeQueryValue(data.DrivingLicenceExpiry) + "&VatReturnsDueDate=" +  
                          EncodeQueryValue(data.VatReturnsDueDate) + "&VisaExpiryDate=" + EncodeQueryValue(data.VisaExpiryDate) + "&CountryOfOrigin=" + EncodeQueryValue(data.CountryOfOrigin) + "&IsdnNo=" + EncodeQueryValue(data.IsdnNo) + 
                          "&IbanNo=" + EncodeQueryValue(data.IbanNo) + "&SwiftNo=" + EncodeQueryValue(data.SwiftNo) + "&CompanyRegNo=" + EncodeQueryValue(data.CompanyRegNo) + "&Email=" + EncodeQueryValue(data.Email) + "&SuppliesAdditional=" + 
                          EncodeQueryValue(data.SuppliesAdditional) + "&SuppliedBy=" + EncodeQueryValue(data.SuppliedBy) + "&DOB=" + EncodeQueryValue(data.DOB) +  "&IsBiker=" + EncodeQueryValue(data.IsBiker) + "&CBTExpDate=" + EncodeQueryValue(data.CBTExpDate) +
                          "&CBTNumber=" + EncodeQueryValue(data.CBTNumber) + "&InsuranceExcessBand=" + EncodeQueryValue(bandParts[0]) + "&NextOfKinName=" + EncodeQueryValue(data.NextOfKinName) + "&NextOfKinAddress=" + EncodeQueryValue(data.NextOfKinAddress) +
                          "&NextOfKinContactNumber=" + EncodeQueryValue(data.NextOfKinContactNumber) + "&UniqueTaxPayerRef=" + EncodeQueryValue(data.UniqueTaxPayerRef) + "&DisclosureBarring=" + EncodeQueryValue(data.DisclosureBarring) +
                          "&DisclosureBarringDetails=" + EncodeQueryValue(data.DisclosureBarringDetails) + "&CriminalOffences=" + EncodeQueryValue(data.CriminalOffences) + "&CriminalOffencesDetails=" + EncodeQueryValue(data.CriminalOffencesDetails) +
                          "&CriminalConvictions=" + EncodeQueryValue(data.CriminalConvictions) + "&CriminalConvictionsDetails=" + EncodeQueryValue(data.CriminalConvictionsDetails) + "&ContractVersion=" + EncodeQueryValue(data.ContractVersion) +
                          "&DrivingLicenseHeldFrom=" + EncodeQueryValue(data.DrivingLicenseHeldFrom) + "&DrivingLicenseCountryOfIssue=" + EncodeQueryValue(data.DrivingLicenseCountryOfIssue) + "&BankAccountName=" + EncodeQueryValue(data.BankAccountName);

                // A single GET carries every field, so the URL grows with the length of the data.
                response = await client.GetAsync(API + "&ApiKey=" + apiKey + "&callback=/");
                var result = response.Content.ReadAsStringAsync();

                responseClient.Content = result.Result;
                responseClient.isOK = response.IsSuccessStatusCode;
                responseClient.StatusCode = response.StatusCode.ToString();
            }

            return responseClient;
        }    

        /// <summary>
        /// Result of each request method: isOK comes from the HTTP status, possibly turned false by
        /// a storage failure. Content is the body as received or after the wrapping characters are
        /// trimmed, and StatusCode is the enum name.
        /// </summary>
        public class HttpClientResponse
        {
            public bool isOK { get; set; }
            public string Content { get; set; }
            public string StatusCode { get; set; }
        }
    }   
}
