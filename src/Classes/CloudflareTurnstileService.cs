using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Net;
using System.Text;
using System.Web;

namespace ElreDor.Classes
{
    /// <summary>
    /// Verify does not check the returned hostname itself. Callers pass ApiResponse.Hostname to
    /// ValidateHostname separately.
    /// </summary>
    public class CloudflareTurnstileService
    {
        private const string SiteVerifyUrl = "https://challenges.cloudflare.com/turnstile/v0/siteverify";
        private const int TimeoutSeconds = 10;

        public TurnstileVerificationResult Verify(string captchaResponse, string remoteIp = null)
        {
            var result = new TurnstileVerificationResult();

            // Get the secret key from AppSettings
            string secretKey = ConfigurationManager.AppSettings["CloudflareTurnstileSecretKey"];
            
            // The literal sample value is treated the same as a missing key.
            if (string.IsNullOrWhiteSpace(secretKey) || secretKey == "YOUR_CLOUDFLARE_TURNSTILE_SECRET_KEY")
            {
                result.IsValid = false;
                result.IsConfigurationValid = false;
                result.ErrorMessage = "Cloudflare Turnstile secret key is not configured.";
                return result;
            }

            // Set before the token check so callers can tell an unsolved challenge apart from
            // missing configuration.
            result.IsConfigurationValid = true;

            // Validate that we have a response token
            if (string.IsNullOrWhiteSpace(captchaResponse))
            {
                result.IsValid = false;
                result.ErrorMessage = "Please complete the human verification.";
                return result;
            }

            try
            {
                // Prepare the POST data
                StringBuilder postData = new StringBuilder();
                // Encoding keeps '&', '=' or '+' in the secret or token from breaking the form
                // fields apart.
                postData.Append($"secret={HttpUtility.UrlEncode(secretKey)}");
                postData.Append($"&response={HttpUtility.UrlEncode(captchaResponse)}");
                
                // The remoteip field is sent only when an address is supplied.
                if (!string.IsNullOrWhiteSpace(remoteIp))
                {
                    postData.Append($"&remoteip={HttpUtility.UrlEncode(remoteIp)}");
                }

                byte[] data = Encoding.UTF8.GetBytes(postData.ToString());

                // Create the web request
                var request = (HttpWebRequest)WebRequest.Create(SiteVerifyUrl);
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                // ContentLength must equal the UTF-8 byte count actually written, not the string
                // length, and must be set before GetRequestStream is called.
                request.ContentLength = data.Length;
                // Timeout is in milliseconds, so 10 * 1000 = 10000 ms. Exceeding it raises a
                // WebException, handled below.
                request.Timeout = TimeoutSeconds * 1000;

                // Write POST data
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }

                // Get the response
                string jsonResponse;
                // GetResponse throws WebException for a non-success HTTP status, so an error
                // status from the endpoint is reported as a network error rather than parsed.
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var responseStream = response.GetResponseStream())
                using (var reader = new StreamReader(responseStream))
                {
                    jsonResponse = reader.ReadToEnd();
                }

                // Deserialize the JSON response
                var turnstileResponse = JsonConvert.DeserializeObject<TurnstileResponse>(jsonResponse);
                
                result.ApiResponse = turnstileResponse;
                // A body that deserializes to null counts as a failed verification, not an
                // exception.
                result.IsValid = turnstileResponse != null && turnstileResponse.Success;
                
                if (!result.IsValid)
                {
                    if (turnstileResponse?.ErrorCodes != null && turnstileResponse.ErrorCodes.Count > 0)
                    {
                        // Codes are joined in the order returned; two codes give "...failed: a,
                        // b".
                        result.ErrorMessage = $"Cloudflare Turnstile verification failed: {string.Join(", ", turnstileResponse.ErrorCodes)}";
                    }
                    else
                    {
                        result.ErrorMessage = "Cloudflare Turnstile verification failed. Please try again.";
                    }
                }

                return result;
            }
            catch (WebException)
            {
                // Handle timeout or connectivity issues
                result.IsValid = false;
                result.ErrorMessage = "Cloudflare Turnstile verification failed due to a network error. Please try again.";
                return result;
            }
            catch (JsonException)
            {
                // Handle JSON deserialization errors
                result.IsValid = false;
                result.ErrorMessage = "Cloudflare Turnstile verification failed due to an invalid response. Please try again.";
                return result;
            }
            catch (Exception)
            {
                // Handle any other exceptions
                result.IsValid = false;
                // Every exception path returns a result with IsValid false, so Verify does not
                // throw to its caller.
                result.ErrorMessage = "Cloudflare Turnstile verification failed. Please try again.";
                return result;
            }
        }

        /// <summary>
        /// Validates that the hostname returned by Turnstile matches one of the allowed hostnames
        /// </summary>
        /// <param name="returnedHostname">The hostname returned by Turnstile</param>
        /// <param name="allowedHostnamesConfig">Comma-separated list of allowed hostnames</param>
        /// <returns>True if the hostname is allowed, false otherwise</returns>
        public bool ValidateHostname(string returnedHostname, string allowedHostnamesConfig)
        {
            // A blank allowed list rejects every hostname rather than allowing all.
            if (string.IsNullOrWhiteSpace(allowedHostnamesConfig) || string.IsNullOrWhiteSpace(returnedHostname))
            {
                return false;
            }

            // Split the allowed hostnames by comma and trim whitespace
            var allowedHostnames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Empty segments, such as those from "a,,b" or a trailing comma, are skipped.
            foreach (var hostname in allowedHostnamesConfig.Split(','))
            {
                var trimmed = hostname.Trim();
                if (!string.IsNullOrWhiteSpace(trimmed))
                {
                    allowedHostnames.Add(trimmed);
                }
            }

            return allowedHostnames.Contains(returnedHostname);
        }
    }

    /// <summary>
    /// Represents the JSON response from Cloudflare Turnstile siteverify endpoint
    /// </summary>
    public class TurnstileResponse
    {
        /// <summary>
        /// Indicates whether the token is valid
        /// </summary>
        [JsonProperty("success")]
        public bool Success { get; set; }

        /// <summary>
        /// Timestamp indicating when the challenge was solved
        /// </summary>
        [JsonProperty("challenge_ts")]
        public DateTime? ChallengeTimestamp { get; set; }

        /// <summary>
        /// The hostname of the site where the challenge was solved
        /// </summary>
        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        /// <summary>
        /// List of error codes if the verification failed
        /// </summary>
        [JsonProperty("error-codes")]
        public List<string> ErrorCodes { get; set; }

        /// <summary>
        /// The customer widget identifier (optional)
        /// </summary>
        [JsonProperty("action")]
        public string Action { get; set; }

        /// <summary>
        /// Custom data passed to the challenge (optional)
        /// </summary>
        [JsonProperty("cdata")]
        public string CData { get; set; }
    }

    /// <summary>
    /// Represents the result of a Turnstile verification
    /// </summary>
    public class TurnstileVerificationResult
    {
        /// <summary>
        /// Indicates whether the verification was successful
        /// </summary>
        public bool IsValid { get; set; }

        /// <summary>
        /// Indicates whether the configuration is valid (secret key is set)
        /// </summary>
        public bool IsConfigurationValid { get; set; }

        /// <summary>
        /// Error message if verification failed
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// The raw response from Cloudflare Turnstile API
        /// </summary>
        public TurnstileResponse ApiResponse { get; set; }
    }
}
