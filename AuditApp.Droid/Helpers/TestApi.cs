/*
 * Uploads a filled-in audit to a JSON web service in three stages: a GET creates a response
 * header, one POST is sent for each question, and a final POST completes the header. The header ID
 * returned by the first call links the item posts and the completion to that header. Only
 * AuditResponseHeader among the nested classes is deserialized here. Completion is attempted only
 * when no item post has failed, and Test's result is whether that completion request succeeded.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;

namespace AuditApp.Droid.Helpers
{
    public class TestApi
    {
        /// <summary>
        /// Sent as the ApiKey value on the header query, on every item post and on the completion
        /// post.
        /// </summary>
        private const string apiKey = "YOUR_API_KEY";


        public class CheckSubbyNameResponse
        {
            public string IsDataDuplicate { get; set; }
            public string Message { get; set; }
        }

        /// <summary>
        /// Deserialized from the CreateAuditResponseHeader reply; the question uploads run only
        /// when AuditResponseHeaderStatus is the string "1".
        /// </summary>
        public class AuditResponseHeader
        {
            public string AuditResponseHeaderID { get; set; }
            public string AuditResponseHeaderStatus { get; set; }
            public string AuditResponseHeaderMessage { get; set; }
        }

        public class AuditResponseQuestions
        {
            public string AuditResponseHeaderID { get; set; }
            public string AITEM { get; set; }
            public string Response { get; set; }
            public string Notes { get; set; }
            public string ActionDueDate { get; set; }
            public string ActionText { get; set; }
        }

        public class Responses
        {
            public string AuditResponseHeaderID { get; set; }
            public string AITEM { get; set; }
            public string Response { get; set; }
            public string Notes { get; set; }
            public string ActionDueDate { get; set; }
            public string ActionText { get; set; }

        }

        /// <summary>
        /// Returns true only when every question is posted and CompleteAuditResponse succeeds; a
        /// failed question leaves the audit uncompleted.
        /// </summary>
        public async Task<bool> Test(AmsModels.Audit model)
        {
            string outStr = "";

            var baseUrl = "https://" + model.BaseUrl + "/json/jsondata.asmx/";

            bool completed = false;
            var client = new RestClient(baseUrl);
            var AuditHeaderID = "";
            try
            {
                // Counts the item posts that succeeded; the total goes only into the summary text
                // added to outStr.
                int count = 0;
                using (HttpClient http = new HttpClient())
                {
                    http.BaseAddress = new Uri(baseUrl);
                    http.DefaultRequestHeaders.Accept.Clear();
                    http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // This 8-second timeout applies only to the HttpClient header request, not to
                    // the RestClient posts below.
                    http.Timeout = TimeSpan.FromMilliseconds(8000);
                    // The audit version, user, customer code, vehicle registration and operator
                    // code are passed as query-string values on a GET.
                    var query = "CreateAuditResponseHeader?AuditVersionID=" + model.AuditVersionID + "&" +
    "AuditUserID=" + model.AuditUserID + "&" +
    "CustomerCode=" + model.AccountNumber + "&" +
    "VehicleReg=" + model.Identyfier + "&" +
    "OperatorCode=" + model.OperatorNumber + "&" +
    "ApiKey=" + apiKey + "&" +
    "callback=/";

                    var response = await http.GetAsync(query);

                    string body = await response.Content.ReadAsStringAsync();

                    var responseHeader = new TestApi.AuditResponseHeader();

                    if (response.IsSuccessStatusCode)
                    {
                        // Drops the first two characters and the last one so that the rest parses
                        // as the JSON object; a 10-character body leaves 7.
                        body = body.Remove(0, 1);
                        body = body.Remove(0, 1);
                        body = body.Remove(body.Length - 1);

                        responseHeader = JsonConvert.DeserializeObject<TestApi.AuditResponseHeader>(body);
                        if (responseHeader.AuditResponseHeaderStatus == "1")
                        {
                            AuditHeaderID = responseHeader.AuditResponseHeaderID;


                            // Each question in each group gets its own request, and the posts run
                            // one after another because client.Execute blocks.
                            foreach (var group in model.AuditGroups)
                            {
                                foreach (var question in group.AuditGroupQuestions)

                                {
                                    var request = new RestRequest("CreateAuditReponseItem", Method.POST);
                                    // When a question has an image URL, the image is downloaded
                                    // synchronously and sent as a multipart JPEG file.
                                    if (!string.IsNullOrEmpty(question.ImageUrl))
                                    {
                                        byte[] bytes;
                                        using (WebClient webClient = new WebClient())
                                        using (MemoryStream stream = new MemoryStream(webClient.DownloadData(question.ImageUrl)))
                                        {
                                            bytes = stream.ToArray();
                                        }

                                        request.AddHeader("Content-Type", "multipart/form-data");
                                        request.AddFile("file", bytes, "image/jpeg");
                                        // A new GUID gives each uploaded image its own name.
                                        request.AddParameter("ImageName", Guid.NewGuid().ToString() + ".jpg", ParameterType.GetOrPost);
                                    }
                                    else
                                    {
                                        request.AddHeader("content-type", "application/x-www-form-urlencoded");
                                    }
                                    
                                    var answer = question.Answer;
                                    // For checkbox groups the answer is matched without regard to
                                    // case: N/A becomes "-1", No "0" and Yes "1"; any other text
                                    // is sent unchanged.
                                    if (group.AnswerType == "CHECKBOX")
                                    {
                                        switch (question.Answer.ToLower())
                                        {
                                            case "n/a":
                                                answer = "-1";
                                                break;
                                            case "no":
                                                answer = "0";
                                                break;
                                            case "yes":
                                                answer = "1";
                                                break;
                                        }
                                    }

                                    request.AddParameter("ApiKey", apiKey, ParameterType.GetOrPost);
                                    // This is the same ID that was stored in AuditHeaderID, so
                                    // every item is attached to the header just created.
                                    request.AddParameter("HeaderID", responseHeader.AuditResponseHeaderID, ParameterType.GetOrPost);
                                    request.AddParameter("ItemID", question.AITEM, ParameterType.GetOrPost);
                                    request.AddParameter("QuestionResponse", answer, ParameterType.GetOrPost);
                                    request.AddParameter("Notes", question.Notes, ParameterType.GetOrPost);

                                    var resp = client.Execute(request);

                                    // Success is judged by the HTTP status alone; the response
                                    // body is not read.
                                    if (resp.IsSuccessful)
                                    {
                                        count++;
                                    }
                                    else
                                    {
                                        // Collects failures with the question order and server
                                        // body; any failure skips the completion below.
                                        outStr += "Q: " + question.Order.ToString() + "ERROR: " + resp.Content + ", ";
                                    }
                                }
                            }
                        }
                    }
                }
            

                // A single failed item post stops the upload here and returns false before
                // completion is attempted.
                if (outStr != "")
                {
                    return false;
                }

                // Any exception from the completion post is caught, so completed stays false and
                // no exception reaches the caller.
                try
                {
                    // Marks the header identified by AuditHeaderID as complete.
                    var request = new RestRequest("CompleteAuditResponse", Method.POST);
                    request.AddParameter("ApiKey", apiKey, ParameterType.GetOrPost);
                    request.AddParameter("AuditResponseHeaderID", AuditHeaderID, ParameterType.GetOrPost);
                    var response = client.Execute(request);
                    if (response.IsSuccessful)
                    {
                        completed = true;
                    }
                }
                catch (Exception)
                {
                   
                }

                // Adds the uploaded count to outStr, but the method returns only the completed
                // flag.
                outStr += " UPLOADED: " + count.ToString() + " questions";
            }
            catch (Exception)
            {
                // Exceptions from the header call, image downloads or item posts are rethrown to
                // the caller unchanged.
                throw;
            }
            return completed;
        }



    }
}
