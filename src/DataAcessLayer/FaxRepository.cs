/*
 * Calls two HTTP APIs for fax work through two static HttpClient instances shared by every
 * FaxRepository: one bound to the message API for listing, creating, uploading and tagging faxes,
 * and one bound to the account API for subscriptions. Each public operation reads the bearer token
 * from SettingsService.Instance at call time and tags its log entries with a new GUID operation
 * id. Failures become return values: Errors on the model for GetFaxesAsync, false for
 * GetSubscriptionsAsync and a Failure result for SendFaxAsync. SendFaxAsync runs its requests in
 * order, ending with SetSendTagAsync, which is the one public method that rethrows.
 */
using velneTo.Model;
using velneTo.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Web;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Linq;
using System.Text.RegularExpressions;

namespace velneTo.DataAcessLayer
{
    /// <summary>
    /// The static clients read their base URLs once, when the type is first used, so later changes
    /// to the settings do not reach them. A setting that is not an absolute URI makes type
    /// initialization fail. Request paths such as v1/messages are relative and follow Uri
    /// resolution: with a base ending in a slash they are appended, and without one they replace
    /// the base's last segment.
    /// </summary>
    public class FaxRepository : IFaxRepository
    {
        // Configure HttpClient for optimal performance
        private static readonly HttpClient _httpClient = new HttpClient
        {
            BaseAddress = new Uri(SettingsService.Instance.MessageApiBaseUrl),
            Timeout = TimeSpan.FromSeconds(180) // 3 minutes timeout for file uploads
        };

        // Separate HttpClient for account API calls to avoid BaseAddress conflicts
        private static readonly HttpClient _accountHttpClient = new HttpClient
        {
            BaseAddress = new Uri(SettingsService.Instance.AccountApiBaseUrl),
            Timeout = TimeSpan.FromSeconds(180) // 3 minutes timeout for API calls
        };

        /// <summary>
        /// Per-instance result of the last subscriptions load. It is set on success and reset to
        /// null on any failure of GetSubscriptionsAsync, so null means nothing was loaded or the
        /// last attempt failed.
        /// </summary>
        private SubscriptionsResponse? _subscriptions;
        public SubscriptionsResponse? Subscriptions { get { return _subscriptions; } }

        // Static cache for subscriptions that can be accessed from anywhere
        public static SubscriptionsResponse? CachedSubscriptions { get; private set; }

        /// <summary>
        /// This is the only way the static cache returns to null. GetSubscriptionsAsync sets the
        /// cache on success but leaves it untouched on failure, so it can hold an older result
        /// while the instance field is null.
        /// </summary>
        public static void ClearCachedSubscriptions()
        {
            CachedSubscriptions = null;
        }

        /// <summary>
        /// Lists one page of outbox messages sorted by creation time. Exceptions raised while
        /// sending or reading the request do not escape: each one, including a timeout, comes back
        /// as a model whose Errors holds one ApiError. API-reported errors come back the same way,
        /// so callers must check Errors before reading Messages.
        /// </summary>
        public async Task<GetFaxesResponseModel> GetFaxesAsync(int pageNumber, int pageSize, string status, string search, string sortOrder)
        {
            string operationId = Guid.NewGuid().ToString();
            LoggingService.Info(nameof(FaxRepository), operationId, "Starting GetFaxesAsync operation");

            var settings = SettingsService.Instance;

            // Check if token is expired before making the request
            if (settings.IsTokenExpired())
            {
                // This is only a warning: the request is still sent with the expired token, and
                // any rejection shows up as an HTTP error handled below.
                LoggingService.Warning(nameof(FaxRepository), operationId, "Token has expired at: {0}", settings.TokenExpiry);
               
            }

            DateTime fromDate = DateTime.Now;
            fromDate = fromDate.AddDays(-30);

            string formattedDate = fromDate.ToString("yyyy-MM-dd");

            // Sort order mapping (maps to API enum values ASC/DESC)
            var normalizedSortOrder = sortOrder?.Trim() switch
            {
                "Oldest First" => "ASC",
                "Newest First" => "DESC",
                _ => "DESC"
            };

            // Query parameters for enhanced API
            var queryParams = HttpUtility.ParseQueryString(string.Empty);
            queryParams.Add("tagName", "outbox");
            queryParams.Add("size", Convert.ToString(pageSize));
            // The API counts pages from zero while callers count from one: pageNumber 1 sends
            // page=0 and pageNumber 3 sends page=2. No lower bound is checked, so pageNumber 0
            // sends page=-1.
            queryParams.Add("page", Convert.ToString(pageNumber - 1));
            queryParams.Add("sortBy", "createdAt");
            // The sort text is trimmed, then matched exactly and case-sensitively. "Oldest First"
            // sends ASC and "Newest First" sends DESC; anything else, including null or "oldest
            // first", falls back to DESC.
            queryParams.Add("sortDirection", normalizedSortOrder);

            try
            {
                LoggingService.Debug(nameof(FaxRepository), operationId,
                    "Building HTTP request with fromDate: {0}{1}",
                    formattedDate, queryParams != null ? $", query parameters: {queryParams}" : string.Empty);

                // ToString on the collection URL-encodes and joins the pairs. For example,
                // pageNumber 2, pageSize 20 and "Oldest First" give
                // v1/messages?tagName=outbox&size=20&page=1&sortBy=createdAt&sortDirection=ASC,
                // resolved against the message API base.
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, $"v1/messages?" + queryParams?.ToString());
                requestMessage.Headers.Accept.Clear();
                requestMessage.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.Token);

                LoggingService.Debug(nameof(FaxRepository), operationId,
                    "Sending HTTP request{0}",
                    requestMessage.RequestUri != null ? $" to: {requestMessage.RequestUri}" : string.Empty);

                // ResponseHeadersRead returns once the headers arrive and leaves the body to be
                // streamed. Disposing the response at the end of the try also releases the
                // connection.
                using var response = await _httpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead)
                    .ConfigureAwait(false);

                LoggingService.Debug(nameof(FaxRepository), operationId,
                    "Received HTTP response with status code: {0}", response.StatusCode);

                // Throw on HTTP error codes
                response.EnsureSuccessStatusCode();

                // This line is only reached for a 2xx status; any other status has already thrown
                // an HttpRequestException carrying StatusCode, which the first catch handles.
                var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                try
                {
                    // Case-insensitive matching lets lowercase or camelCase JSON names bind to the
                    // model's properties.
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };

                    GetFaxesResponseModel? result = await JsonSerializer.DeserializeAsync<GetFaxesResponseModel>(stream, options)
                        .ConfigureAwait(false);

                    // A body of literal null deserializes to null; replacing it with an empty
                    // model keeps the member access below from hitting null and gives callers a
                    // non-null result.
                    result ??= new GetFaxesResponseModel();

                    // Check if the response indicates an error
                    if (result.Errors?.Count > 0)
                    {
                        // Each error becomes "Code: Message", joined with "; ", so two errors give
                        // "A1: first; B2: second".
                        var errorDetails = string.Join("; ", result.Errors.Select(e => $"{e.Code}: {e.Message}"));
                        LoggingService.Error(nameof(FaxRepository), operationId,
                            "API returned errors: {0}", errorDetails);

                        // Returns a new model holding only the errors, so any other data
                        // deserialized from the same response is dropped.
                        return new GetFaxesResponseModel
                        {
                            Errors = result.Errors
                        };
                    }

                    LoggingService.Debug(nameof(FaxRepository), operationId,
                        "Deserialized response, total messages: {0}",
                        result.Messages?.Count ?? 0);

                    return result;
                }
                finally
                {
                    // Runs on every return and on exceptions thrown while deserializing, before
                    // control passes to the catch blocks.
                    if (stream != null)
                        await stream.DisposeAsync();
                }
            }
            catch (HttpRequestException httpEx)
            {
                // StatusCode is set when the exception came from EnsureSuccessStatusCode, so a 404
                // gives "404". Connection failures carry no status and give "unknown".
                var statusCode = httpEx.StatusCode.HasValue ? ((int)httpEx.StatusCode.Value).ToString() : "unknown";
                // Only the message returned to the caller is sanitized; the log receives the full
                // exception.
                var sanitizedMessage = SanitizeErrorMessage(httpEx.Message);
                LoggingService.Error(nameof(FaxRepository), operationId, httpEx,
                    "HTTP request failed while getting faxes. Status: {0}", statusCode);

                return new GetFaxesResponseModel
                {
                    Errors = new List<ApiError>
                    {
                        new ApiError
                        {
                            Code = statusCode,
                            Message = sanitizedMessage
                        }
                    }
                };
            }
            catch (JsonException jsonEx)
            {
                // An empty or malformed 2xx body ends up here, and the fixed code
                // DESERIALIZATION_ERROR lets callers tell a bad body apart from an HTTP failure.
                var sanitizedMessage = SanitizeErrorMessage(jsonEx.Message);
                LoggingService.Error(nameof(FaxRepository), operationId, jsonEx,
                    "Failed to deserialize fax response: {0}", jsonEx.Message);

                return new GetFaxesResponseModel
                {
                    Errors = new List<ApiError>
                    {
                        new ApiError
                        {
                            Code = "DESERIALIZATION_ERROR",
                            Message = sanitizedMessage
                        }
                    }
                };
            }
            catch (Exception ex)
            {
                // Catches everything else, including the TaskCanceledException raised when the
                // 180-second client timeout expires.
                var sanitizedMessage = SanitizeErrorMessage(ex.Message);
                LoggingService.Error(nameof(FaxRepository), operationId, ex,
                    "Unexpected error occurred while getting faxes: {0}", ex.Message);

                return new GetFaxesResponseModel
                {
                    Errors = new List<ApiError>
                    {
                        new ApiError
                        {
                            Code = "UNEXPECTED_ERROR",
                            Message = sanitizedMessage
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Replaces a parenthesized span containing "barbican" with generic text. Matching is
        /// case-sensitive and lazy from the leftmost "(". In "x (a barbican b) y" only that group
        /// is replaced, but in "(a) then (b barbican)" the match starting at the first "(" runs on
        /// to the later group, so the whole span is replaced. Null or empty input is returned as
        /// is.
        /// </summary>
        private static string SanitizeErrorMessage(string message)
        {
            if (string.IsNullOrEmpty(message))
                return message;

            // Replace technical hostnames with user-friendly messages
            return Regex.Replace(message, @"\(.*?barbican.*?\)", "(Failed to connect to server)");
        }



        /// <summary>
        /// Loads subscriptions from my/subscriptions on the account API. The bool only reports
        /// success; the data itself is read afterwards through Subscriptions or
        /// CachedSubscriptions. Every exception raised inside the try is logged and returned as
        /// false.
        /// </summary>
        public async Task<bool> GetSubscriptionsAsync()
        {
            string operationId = Guid.NewGuid().ToString();
            LoggingService.Info(nameof(FaxRepository), operationId, "Starting GetSubscriptionsAsync operation");

            var settings = SettingsService.Instance;

            // Check if token is expired before making the request
            if (settings.IsTokenExpired())
            {
                // As in GetFaxesAsync, an expired token is only logged and the request still goes
                // out.
                LoggingService.Warning(nameof(FaxRepository), operationId, "Token has expired at: {0}", settings.TokenExpiry);
               
            }

            try
            {
                // Build the request with proper headers
                var requestMessage = new HttpRequestMessage(HttpMethod.Get, "my/subscriptions");
                requestMessage.Headers.Accept.Clear();
                requestMessage.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.Token);

                LoggingService.Debug(nameof(FaxRepository), operationId, "Sending HTTP request to: {0}", requestMessage.RequestUri);

                // Sent through the account client, so the relative path resolves against
                // AccountApiBaseUrl instead of the message API.
                using var response = await _accountHttpClient.SendAsync(requestMessage, HttpCompletionOption.ResponseHeadersRead)
                    .ConfigureAwait(false);

                LoggingService.Debug(nameof(FaxRepository), operationId, "Received HTTP response with status code: {0}", response.StatusCode);

                // Throw on HTTP error codes
                response.EnsureSuccessStatusCode();

                var stream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                try
                {
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true
                    };

                    SubscriptionsResponse? result = await JsonSerializer.DeserializeAsync<SubscriptionsResponse>(stream, options)
                        .ConfigureAwait(false);

                    // A null JSON body yields an empty response object, which still counts as
                    // success and is cached.
                    result ??= new SubscriptionsResponse();

                    _subscriptions = result;
                    // On success both caches are replaced together; on failure the catches below
                    // clear only the instance field.
                    CachedSubscriptions = result; // Also cache statically for easy access
                    LoggingService.Info(nameof(FaxRepository), operationId,
                        "Successfully retrieved {0} subscriptions", result.Count);

                    return true;
                }
                finally
                {
                    if (stream != null)
                        await stream.DisposeAsync();
                }
            }
            catch (HttpRequestException httpEx)
            {
                LoggingService.Error(nameof(FaxRepository), operationId, httpEx,
                    "HTTP request failed while getting subscriptions{0}",
                    httpEx.StatusCode.HasValue ? $". Status: {httpEx.StatusCode}" : string.Empty);

                // The static cache keeps its previous value here, so after a failed refresh older
                // data stays readable through CachedSubscriptions.
                _subscriptions = null;
                return false;
            }
            catch (JsonException jsonEx)
            {
                LoggingService.Error(nameof(FaxRepository), operationId, jsonEx,
                    "Failed to deserialize subscriptions response");

                _subscriptions = null;
                return false;
            }
            catch (Exception ex)
            {
                LoggingService.Error(nameof(FaxRepository), operationId, ex,
                    "Unexpected error occurred while getting subscriptions");

                _subscriptions = null;
                return false;
            }
        }

        /*
         * Send a new fax:
         * 1) POST v1/messages with sendRequest to create the fax and get the presigned upload URL and message ID
         * 2) PUT the local file (LocalApplicationData\zenbeRex Print Driver\Print\InProcess.tif) to the presigned URL
         * 3) POST the send tag to v1/messages/{id}/tags to mark the fax ready (needs to be the last step)
         */
        public async Task<SendFaxResult> SendFaxAsync(SendFaxRequestModel sendRequest)
        {
            string operationId = Guid.NewGuid().ToString();
            LoggingService.Info(nameof(FaxRepository), operationId, "Starting SendFaxAsync operation");

            // Holds the API's own error text from the create response. It is filled before the
            // status check, so when EnsureSuccessStatusCode throws, the catch blocks report text
            // such as "E1: bad number" as ErrorDetail instead of the bare HTTP message.
            string? apiErrorDetail = null;

            try
            {
                // Settings are read inside the try, so a failure here also becomes a Failure
                // result.
                var settings = SettingsService.Instance;
                if (settings.IsTokenExpired())
                {
                    LoggingService.Warning(nameof(FaxRepository), operationId, "Token has expired at: {0}", settings.TokenExpiry);
                }

                // prepare file to send

                string pathTofile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            @"zenbeRex Print Driver\Print\InProcess.tif");

                // The file is checked before the message is created, so a missing file leaves no
                // message on the server without content.
                if (!File.Exists(pathTofile))
                    throw new FileNotFoundException("File to upload not found.", pathTofile);

                // Null properties of the request are left out of the body. No naming policy is
                // set, so JSON names follow the model's property names or its attributes.
                var postOptions = new JsonSerializerOptions
                {
                    DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
                    WriteIndented = false,
                    
                };
                var jsonBody = JsonSerializer.Serialize(sendRequest, postOptions);



                LoggingService.Debug(nameof(FaxRepository), operationId, "Sending POST request to v1/messages");

                using var request = new HttpRequestMessage(HttpMethod.Post, "v1/messages");
                request.Headers.Accept.Clear();
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.Token);
                request.Content = new System.Net.Http.StringContent(jsonBody, Encoding.UTF8, "application/json");


                 

                // Unlike GetFaxesAsync, this method reads the body before checking the status, so
                // the JSON of an error response can still be parsed.
                using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);

                LoggingService.Debug(nameof(FaxRepository), operationId,
                    "POST v1/messages response status: {0}", response.StatusCode);

                // If a non-2xx response has an empty or non-JSON body, deserialization throws
                // JsonException before the status check. The send is then reported as a
                // deserialization failure with no API detail.
                var responseStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                try
                {
                    var responseOptions = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true,
                        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,

                    };

                    SendFaxResponse? responseModel = await JsonSerializer.DeserializeAsync<SendFaxResponse>(responseStream, responseOptions)
                        .ConfigureAwait(false);
                    // A null JSON body leaves MessageId and Artifacts unset, so both the upload
                    // and the tagging steps are skipped.
                    var sendFaxResponse = responseModel ?? new SendFaxResponse();

                    // Capture any API error detail so we can include it in the result if the request fails
                    if (sendFaxResponse.Errors?.Count > 0)
                        apiErrorDetail = string.Join("; ", sendFaxResponse.Errors.Select(e => $"{e.Code}: {e.Message}"));

                    // Ensure success response
                    response.EnsureSuccessStatusCode();

                    LoggingService.Info(nameof(FaxRepository), operationId,
                        "Fax message created. MessageId: {0}, Artifacts: {1}",
                        sendFaxResponse.MessageId, sendFaxResponse.Artifacts?.Count ?? 0);

                    // If artifacts include a presigned upload URL, PUT the local file to it (OUTBOUND attachments)
                    var artifact = sendFaxResponse.Artifacts?.FirstOrDefault();
                    // Only the first artifact is used. With no artifacts or no presigned URL, the
                    // upload is skipped and the flow moves straight on to tagging.
                    if (artifact != null && !string.IsNullOrWhiteSpace(artifact.PresignedUrl))
                    {
                        // The whole TIFF is read into memory and sent as one body.
                        var fileBytes = await File.ReadAllBytesAsync(pathTofile).ConfigureAwait(false);

                        // The presigned URL is absolute, so BaseAddress does not apply and no
                        // bearer token is attached to this request.
                        using var uploadRequest = new HttpRequestMessage(HttpMethod.Put, artifact.PresignedUrl);
                        uploadRequest.Content = new System.Net.Http.ByteArrayContent(fileBytes);
                        
                        // Use the artifact MIME type if available; default to application/octet-stream
                        var contentType = !string.IsNullOrWhiteSpace(artifact.ArtifactMimeType) ? artifact.ArtifactMimeType : "application/octet-stream";
                        // An ArtifactMimeType that is not a valid media type makes this
                        // constructor throw, which ends in the generic catch.
                        uploadRequest.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType);
                        
                        // Request server-side encryption for the uploaded file
                        uploadRequest.Headers.Add("x-amz-server-side-encryption", "AES256");

                        // A failed upload throws here, so tagging never runs, while the message
                        // created by the POST remains on the server.
                        using var uploadResponse = await _httpClient.SendAsync(uploadRequest, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
                        uploadResponse.EnsureSuccessStatusCode();
                    }

                    // Finally set the send tag to mark the fax as ready (only if we have a MessageId)
                    if (!string.IsNullOrWhiteSpace(sendFaxResponse.MessageId))
                    {
                        // A failure here is logged and rethrown, so the send is reported as failed
                        // when the fax was never marked ready.
                        try
                        {
                            LoggingService.Debug(nameof(FaxRepository), operationId,
                                "Setting send tag for MessageId: {0}", sendFaxResponse.MessageId);

                            // Call helper to set the tag (this expects a message id, not a payload)
                            await SetSendTagAsync(sendFaxResponse.MessageId).ConfigureAwait(false);

                            LoggingService.Info(nameof(FaxRepository), operationId,
                                "Send tag set successfully for MessageId: {0}", sendFaxResponse.MessageId);
                        }
                        catch (Exception tagEx)
                        {
                            LoggingService.Warning(nameof(FaxRepository), operationId,
                                "Failed to set send tag for MessageId: {0}. Error: {1}",
                                sendFaxResponse.MessageId, tagEx.Message);
                            // Rethrowing sends an HttpRequestException to the first outer catch,
                            // and anything else, such as an ArgumentException, to the generic one.
                            throw;
                        }
                    }

                    LoggingService.Info(nameof(FaxRepository), operationId,
                        "SendFaxAsync completed. MessageId: {0}", sendFaxResponse.MessageId);

                    // Also reached when MessageId was blank, in which case no tag was posted.
                    return SendFaxResult.Success();
                }
                finally
                {
                    // Disposes the create-response stream before any outer catch runs.
                    if (responseStream != null)
                        await responseStream.DisposeAsync();
                }
            }
            catch (HttpRequestException httpEx)
            {
                LoggingService.Error(nameof(FaxRepository), operationId, httpEx,
                    "HTTP request failed during SendFaxAsync{0}",
                    httpEx.StatusCode.HasValue ? $". Status: {httpEx.StatusCode}" : string.Empty);

                // StatusMessage always carries the exception text. ErrorDetail prefers the API
                // detail captured from the create response and falls back to that same exception
                // text.
                return SendFaxResult.Failure(new SendFaxErrorResponse
                {
                    StatusMessage = "Failed - " + httpEx.Message,
                    ErrorDetail = apiErrorDetail ?? httpEx.Message
                });
            }
            catch (JsonException jsonEx)
            {
                LoggingService.Error(nameof(FaxRepository), operationId, jsonEx,
                    "Failed to deserialize send fax response");

                return SendFaxResult.Failure(new SendFaxErrorResponse
                {
                    StatusMessage = "Failed - " + jsonEx.Message,
                    ErrorDetail = apiErrorDetail ?? jsonEx.Message
                });
            }
            catch (Exception ex)
            {
                LoggingService.Error(nameof(FaxRepository), operationId, ex,
                    "Unexpected error during SendFaxAsync");

                return SendFaxResult.Failure(new SendFaxErrorResponse
                {
                    StatusMessage = "Failed - " + ex.Message,
                    ErrorDetail = apiErrorDetail ?? ex.Message
                });
            }
        }

        /// <summary>
        /// Uploads a file as multipart form data to the message API's artifact upload endpoint,
        /// taking the token from the request object rather than from settings. A missing file
        /// returns false before any request is made. HTTP and other exceptions inside the try are
        /// logged and return false.
        /// </summary>
        private async Task<bool> UploadArtifactSend(UploadArtifactSendRequest uploadRequest)
        {
            string operationId = Guid.NewGuid().ToString();
            LoggingService.Info(nameof(FaxRepository), operationId,
                "Starting UploadArtifactSend. MessageId: {0}, ArtifactId: {1}",
                uploadRequest.MessageId, uploadRequest.ArtifactId);

            if (!File.Exists(uploadRequest.FilePath))
            {
                LoggingService.Error(nameof(FaxRepository), operationId, (Exception?)null,
                    "File not found for upload: {0}", uploadRequest.FilePath);
                return false;
            }

            try
            {
                // Build endpoint URL relative to the message API base address
                var url = $"v1/messages/{Uri.EscapeDataString(uploadRequest.MessageId)}/artifacts/{Uri.EscapeDataString(uploadRequest.ArtifactId)}/upload/content";
                // Both IDs are escaped, so a value such as "a/b" becomes "a%2Fb" and cannot add
                // path segments.
                LoggingService.Debug(nameof(FaxRepository), operationId,
                    "Upload URL: {0}", url);

                using var fileStream = File.OpenRead(uploadRequest.FilePath);

                using var form = new MultipartFormDataContent();

                var fileContent = new StreamContent(fileStream);
                // A null or malformed MimeType makes this line throw, and the generic catch turns
                // that into false.
                fileContent.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(uploadRequest.MimeType);
                // Adds a single part named "file", carrying the file name without its directory.
                form.Add(fileContent, "file", Path.GetFileName(uploadRequest.FilePath));

                LoggingService.Debug(nameof(FaxRepository), operationId,
                    "Uploading file: {0}, MimeType: {1}",
                    Path.GetFileName(uploadRequest.FilePath), uploadRequest.MimeType);

                using var request = new HttpRequestMessage(HttpMethod.Put, url);
                request.Content = form;
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", uploadRequest.Token);

                using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);

                LoggingService.Debug(nameof(FaxRepository), operationId,
                    "Upload response status: {0}", response.StatusCode);

                response.EnsureSuccessStatusCode();

                LoggingService.Info(nameof(FaxRepository), operationId,
                    "UploadArtifactSend completed successfully. ArtifactId: {0}", uploadRequest.ArtifactId);

                return true;
            }
            catch (HttpRequestException httpEx)
            {
                LoggingService.Error(nameof(FaxRepository), operationId, httpEx,
                    "HTTP request failed during UploadArtifactSend. ArtifactId: {0}{1}",
                    uploadRequest.ArtifactId,
                    httpEx.StatusCode.HasValue ? $", Status: {httpEx.StatusCode}" : string.Empty);
                return false;
            }
            catch (Exception ex)
            {
                LoggingService.Error(nameof(FaxRepository), operationId, ex,
                    "Unexpected error during UploadArtifactSend. ArtifactId: {0}",
                    uploadRequest.ArtifactId);
                return false;
            }
        }

        /// <summary>
        /// Posts a fixed workflow tag to a message and returns the response body as text. Unlike
        /// the other public methods, it throws on failure after logging. SendFaxAsync logs the
        /// error again and turns it into a Failure result.
        /// </summary>
        public async Task<string> SetSendTagAsync(string messageId)
        {
            string operationId = Guid.NewGuid().ToString();
            LoggingService.Info(nameof(FaxRepository), operationId, "Starting SetSendTagAsync. MessageId: {0}", messageId);

            // This check runs before the try, so the ArgumentException is logged only as this
            // warning and not by the catch blocks below.
            if (string.IsNullOrWhiteSpace(messageId))
            {
                LoggingService.Warning(nameof(FaxRepository), operationId, "SetSendTagAsync called with empty messageId, aborting");
                throw new ArgumentException("messageId is required.", nameof(messageId));
            }

            try
            {
                var settings = SettingsService.Instance;

                // Prepare the send tag payload
                var payload = new
                {
                    tagName = "document-ready-for-rast",
                    createdByActorId = "WORKFLOW_ENGINE",
                    type = "WORKFLOW"
                };

                // Anonymous-type property names are serialized as written, giving
                // {"tagName":"document-ready-for-rast","createdByActorId":"WORKFLOW_ENGINE","type":"WORKFLOW"}.
                var body = JsonSerializer.Serialize(payload);

                LoggingService.Debug(nameof(FaxRepository), operationId,
                    "Posting tag to: v1/messages/{0}/tags", messageId);

                // Path is relative to the message API base address
                using var request = new HttpRequestMessage(HttpMethod.Post, $"v1/messages/{Uri.EscapeDataString(messageId)}/tags");
                request.Headers.Accept.Clear();
                request.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", settings.Token);

               
                request.Content = new System.Net.Http.StringContent(body, Encoding.UTF8, "application/json");

                using var response = await _httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);

                LoggingService.Debug(nameof(FaxRepository), operationId,
                    "SetSendTagAsync response status: {0}", response.StatusCode);

                // A non-2xx status throws here; the first catch logs it and rethrows.
                response.EnsureSuccessStatusCode();

                // Read response content as string for caller to decide
                var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

                LoggingService.Info(nameof(FaxRepository), operationId,
                    "SetSendTagAsync completed successfully. MessageId: {0}", messageId);

                return content ?? string.Empty;
            }
            catch (HttpRequestException httpEx)
            {
                LoggingService.Error(nameof(FaxRepository), operationId, httpEx,
                    "HTTP request failed in SetSendTagAsync. MessageId: {0}{1}",
                    messageId,
                    httpEx.StatusCode.HasValue ? $", Status: {httpEx.StatusCode}" : string.Empty);
                throw;
            }
            catch (Exception ex)
            {
                LoggingService.Error(nameof(FaxRepository), operationId, ex,
                    "Unexpected error in SetSendTagAsync. MessageId: {0}", messageId);
                throw;
            }
        }



    }
}
