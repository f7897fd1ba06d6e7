using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VeltaLio.Diagnostics;

namespace VeltaLio.Net
{
    /// <summary>
    /// Static HTTP helper shared by the whole process. It holds one lazily built HttpClient, a
    /// process-wide bearer token and a custom header set. The GET helpers throw on a non-success
    /// status, while PostAsync returns the body whatever the status but a 407.
    /// </summary>
    public static class Http
    {
        private static readonly object _proxyLock;
        private static readonly object _authLock;
        private static readonly object _headerLock;
        private static string _bearerToken;
        private static Lazy<HttpClient> _httpClient;
        private static NameValueCollection _customHTTPHeaderCollection;
        /// <summary>
        /// Optional callback to re-read request headers (e.g. VeltaLioAuthentication) from the source at request time,
        /// so token refresh is reflected without explicitly setting custom headers again.
        /// </summary>
        public static Func<NameValueCollection> GetFreshHeadersCallback { get; set; }

        /// <summary>
        /// The lock objects must exist before InitializeProxy runs, because it takes _proxyLock.
        /// The client is built on first use, so a bearer token set before the first request is
        /// already in its defaults.
        /// </summary>
        static Http()
        {
            _proxyLock = new object();
            _authLock = new object();
            _headerLock = new object();

            // Initialize HttpClient
            _httpClient = new Lazy<HttpClient>(CreateHttpClient);
            
            // Inform proxy of web proxy configuration.
            InitializeProxy();
        }

        private static void InitializeProxy()
        {
            // Keeps Proxy and the default proxy in agreement. Credentials already on the default
            // proxy are copied into Proxy; otherwise Proxy's credentials, or the current user's
            // default credentials, are put on it.
            lock (_proxyLock)
			{
                if (WebRequest.DefaultWebProxy.Credentials == null)
				{
					WebRequest.DefaultWebProxy.Credentials = Proxy.GetCredentials();
				}
				else
				{
					Proxy.SetWebProxyCredentials(WebRequest.DefaultWebProxy.Credentials);
				}
			}
        }

        private static HttpClient CreateHttpClient()
        {
            var handler = new HttpClientHandler()
            {
                AutomaticDecompression = DecompressionMethods.Deflate | DecompressionMethods.GZip,
                UseCookies = false,
                UseProxy = true
            };

            // Configure proxy if available
            ConfigureProxy(handler);

            // Matches the per-attempt five-minute token in InvokeHttpMethodAsync, so whichever
            // fires first ends the attempt.
            var client = new HttpClient(handler)
            {
                Timeout = TimeSpan.FromMinutes(5)
            };

            // Set User-Agent header
            var userAgentVersion = GetUserAgentVersion();
            client.DefaultRequestHeaders.Add("User-Agent", $"Assist-Agent/{userAgentVersion}");

            // Set bearer token
            SetBearerTokenInClient(client);
            
            return client;
        }

        private static void SetBearerTokenInClient(HttpClient client)
        {
            lock (_authLock)
            {
                if (!string.IsNullOrEmpty(_bearerToken))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _bearerToken);
                }
            }
        }

        private static void ConfigureProxy(HttpClientHandler handler)
        {
            // Use the proxy values already fetched as part of proxy registration.
			if (WebRequest.DefaultWebProxy != null)
			{
				// The handler keeps this proxy object, so a later SetWebProxy is seen only after
				// RefreshHttpClient, as are credentials changed on it once a request was sent.
				handler.Proxy = WebRequest.DefaultWebProxy;
				handler.UseProxy = true;

				// Set credentials if provided
				if (handler.Proxy.Credentials == null)
				{
					// This writes to the shared default proxy, not just to this handler.
					handler.Proxy.Credentials = Proxy.GetCredentials();
				}
			}
        }

		/// <summary>
		/// The lock guards only the swap of the reference. The returned collection is the live one,
		/// and AddCustomHeaders writes callback values into it.
		/// </summary>
		public static NameValueCollection CustomHTTPHeaderCollection
        {
            get
            {
                lock (_headerLock)
                {
                    return _customHTTPHeaderCollection;
                }
            }
            set
            {
                lock (_headerLock)
                {
                    _customHTTPHeaderCollection = value;
                }
            }
        }

        // Add events for proxy authentication events raised in case the proxy credentials are not valid
		public static event ProxyAuthenticationRequiredEventHandler ProxyAuthenticationRequired;
		#region Public APIs

		public static class ContentTypes
		{
			public const string Xml = "text/xml";
			public const string Json = "application/json";
			public const string UrlEncoded = "application/x-www-form-urlencoded";
		}

		/// <summary>
		/// Blocking wrapper. GetAwaiter().GetResult() rethrows the original exception rather than
		/// an AggregateException.
		/// </summary>
		public static byte[] GetBytes(string url)
		{
			try
			{
				return Task.Run(() => GetBytesAsync(url)).GetAwaiter().GetResult();
			}
			catch (Exception ex)
			{
				Logger.Log($"Http.GetBytes: {url}, Exception: {ex}", "EXCEPTION");
				throw;
			}
		}

		public static async Task<string> GetStringAsync(string url, string acceptHeader = null)
		{
			return await GetStringAsync(url, acceptHeader, null);
		}

		public static async Task<string> GetStringAsync(string url, string acceptHeader, string bearerToken)
		{
			try
			{
				// The request is built inside the delegate because an HttpRequestMessage can be
				// sent only once, so each retry needs a new one. A missing or relative URL returns
				// null without sending.
				return await InvokeHttpMethodAsync(async (cancellationToken) =>
				{
					Logger.Log($"Http.GetStringAsync: {url}", "DEBUG");
					if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
					{
						return null;
					}

					using(var request = new HttpRequestMessage(HttpMethod.Get, uri))
					{
						// Add custom headers
                        if (!string.IsNullOrWhiteSpace(acceptHeader))
                        {
                            request.Headers.Accept.ParseAdd(acceptHeader);
                        }
                        
                        // Add bearer token if provided
                        if (!string.IsNullOrEmpty(bearerToken))
                        {
                            // A request-level Authorization header takes precedence over the
                            // client default, so this token replaces the SetBearerToken one for
                            // this call only.
                            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
                        }
                        
						AddCustomHeaders(request);

						using(var response = await _httpClient.Value.SendAsync(request, cancellationToken))
						{
							// Throws HttpRequestException, whose message carries the status code
							// that the 401/407 filters in InvokeHttpMethodAsync look for.
							response.EnsureSuccessStatusCode();
							return await response.Content.ReadAsStringAsync();
						}
					}
				})
					.ConfigureAwait(continueOnCapturedContext: false);

			}
			catch (Exception ex)
			{
				Logger.Log($"Http.GetStringAsync: {url}, Exception: {ex}", "EXCEPTION");
				throw;
			}
		}

		/// <summary>
		/// Set bearer token for HTTP requests
		/// </summary>
		public static void SetBearerToken(string token)
		{
			lock (_authLock)
			{
				// If the client isn't built yet, CreateHttpClient reads this field; if it is, its
				// defaults are updated here. A null or empty token removes the header.
				_bearerToken = token;
				
				// Update default HttpClient if it exists
				if (_httpClient.IsValueCreated)
				{
					if (!string.IsNullOrEmpty(token))
					{
						_httpClient.Value.DefaultRequestHeaders.Authorization = 
							new AuthenticationHeaderValue("Bearer", token);
					}
					else
					{
						_httpClient.Value.DefaultRequestHeaders.Authorization = null;
					}
				}
			}
		}

		/// <summary>
		/// Get current bearer token
		/// </summary>
		public static string GetBearerToken()
		{
			lock (_authLock)
			{
				return _bearerToken;
			}
		}

		/// <summary>
		/// Clear bearer token
		/// </summary>
		public static void ClearBearerToken()
		{
			SetBearerToken(null);
		}

		/// <summary>
		/// Refresh HTTP client (useful when proxy or authentication settings change)
		/// </summary>
		internal static void RefreshHttpClient()
		{
			lock (_proxyLock)
			{
				// The previous client is not disposed here, because requests on other threads may
				// still be using it; it is released once no longer referenced.
				// Building is deferred so the next request picks up the current proxy credentials and
				// bearer token.
				_httpClient = new Lazy<HttpClient>(CreateHttpClient, LazyThreadSafetyMode.ExecutionAndPublication);
			}
		}

		public static async Task<string> PostAsync(string url, string content, string contentType = ContentTypes.Xml, bool isEnableCompression = false)
		{
			// An empty Accept value means no Accept header is set.
			var (responseContent, _) = await PostAsync(url, content, string.Empty, contentType, isEnableCompression);
			return responseContent;
		}
		
        /// <summary>
        /// Post with access to response headers
        /// </summary>
        public static async Task<(string ResponseContent, Dictionary<string, string> ResponseHeaders)> PostAsync(string url, string content, string requestAcceptHeader, string contentType = ContentTypes.Xml, bool isEnableCompression = false)
		{
			return await PostAsync(url, content, requestAcceptHeader, contentType, isEnableCompression, null);
		}

        /// <summary>
        /// Post with access to response headers and optional request headers
        /// </summary>
        public static async Task<(string ResponseContent, Dictionary<string, string> ResponseHeaders)> PostAsync(string url, string content, string requestAcceptHeader, string contentType, bool isEnableCompression, Dictionary<string, string> requestHeaders)
		{
			try
			{
				return await InvokeHttpMethodAsync(async (cancellationToken) =>
				{
					Logger.Log($"Http.PostAsync: {url}", "DEBUG");
					if (string.IsNullOrWhiteSpace(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
					{
						return (null, null);
					}

					HttpContent httpContent = null;
					if (!string.IsNullOrWhiteSpace(content))
					{
						// Empty or whitespace content sends a POST with no body, and contentType
						// is then not sent.
						httpContent = new StringContent(content, Encoding.UTF8, contentType);
					}

					using(var request = new HttpRequestMessage(HttpMethod.Post, uri) {Content = httpContent})
					{
						if (!string.IsNullOrWhiteSpace(requestAcceptHeader))
						{
							request.Headers.Accept.Clear();
							request.Headers.Accept.ParseAdd(requestAcceptHeader);
						}

						// Add support for compression
						if (isEnableCompression)
						{
							request.Headers.AcceptEncoding.ParseAdd("gzip");
							request.Headers.AcceptEncoding.ParseAdd("deflate");
						}

						// Add request headers if provided
						if (requestHeaders != null)
						{
							foreach (var header in requestHeaders)
							{
								// Headers.Add validates, so a content header such as Content-Type
								// here throws and ends the call through the general catch, without
								// retry.
								request.Headers.Add(header.Key, header.Value);
							}
						}

						// Add custom headers
						AddCustomHeaders(request);

						// Only a 407 throws here, to reach the proxy branch of InvokeHttpMethodAsync;
						// other error responses come back as content and are not retried.
						using (var response = await _httpClient.Value.SendAsync(request, cancellationToken))
						{
							if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired)
								response.EnsureSuccessStatusCode();
							// Extract response headers
							var responseHeaders = ExtractHeaders(response);
							var responseContent = await response.Content.ReadAsStringAsync();
							
							// Logs the full request and response bodies at DEBUG. The exception
							// path below also logs the request content.
							Logger.Log(
								"Http.PostAsync : " + url + ", " + Environment.NewLine +  "REQUEST : " + (content != null ? content : "") + " " + Environment.NewLine +  "RESPONSE : " + (responseContent != null ? responseContent : ""),
								"DEBUG");
							
							return (responseContent, responseHeaders);
						}
					}
				})
					.ConfigureAwait(continueOnCapturedContext: false);
			}
			catch (Exception ex)
			{
				Logger.Log($"Http.PostAsync: {url}, CONTENT: {content}, Exception: {ex}", "EXCEPTION");
				throw;
			}
		}

		public static async Task<byte[]> GetBytesAsync(string url)
		{
			return await GetBytesAsync(url, null);
		}

		public static async Task<byte[]> GetBytesAsync(string url, string bearerToken)
		{
			try
			{
				return await InvokeHttpMethodAsync(async (cancellationToken) =>
				{
					Logger.Log($"Http.GetBytesAsync: {url}", "DEBUG");
					if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
					{
						return null;
					}

					using(var request = new HttpRequestMessage(HttpMethod.Get, uri))
					{
						// Add bearer token if provided
						if (!string.IsNullOrEmpty(bearerToken))
						{
							request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
						}

						// Add custom headers
						AddCustomHeaders(request);

						using (var response = await _httpClient.Value.SendAsync(request, cancellationToken))
						{
							response.EnsureSuccessStatusCode();
							return await response.Content.ReadAsByteArrayAsync();
						}
					}
				})
					.ConfigureAwait(continueOnCapturedContext: false);
			}
			catch (Exception ex)
			{
				Logger.Log($"Http.GetBytesAsync: {url}, Exception: {ex}", "EXCEPTION");
				throw;
			}
		}

		#endregion Public APIs

		#region Private Methods

        private static void AddCustomHeaders(HttpRequestMessage request)
        {
            NameValueCollection headersSnapshot;
            lock (_headerLock)
            {
                // Callback may provide a new NameValueCollection each time (e.g. from VeltaLioAuthentication static state after refresh).
                var fresh = GetFreshHeadersCallback?.Invoke();
                // Callback values are merged only into an existing collection, overwriting
                // matching keys and keeping the rest. With no collection set, the callback result
                // is dropped and no custom headers are added.
                if (fresh != null && _customHTTPHeaderCollection != null)
                {
                    foreach (string key in fresh.AllKeys)
                        _customHTTPHeaderCollection[key] = fresh[key];
                }
                if (_customHTTPHeaderCollection == null) return;
                // Snapshot under lock to avoid enumerating a collection that may be replaced/changed on another thread.
                headersSnapshot = new NameValueCollection(_customHTTPHeaderCollection);
            }

            foreach (string key in headersSnapshot.AllKeys)
            {
                string headerValue = headersSnapshot[key];
                // Null or empty values are skipped rather than sent as empty headers.
                if (!string.IsNullOrEmpty(headerValue))
                {
                    try
                    {
                        // Authorization header is skipped
                        if (string.Equals(key, "Authorization", StringComparison.OrdinalIgnoreCase))
                        {
                            // Authorization comes only from the bearer token paths, never from the
                            // custom set.
                            continue;
                        }
                        
                        Logger.Log($"Http.AddCustomHeaders: Adding request header {key}", "DEBUG");
                        // Remove newline characters to prevent HTTP response splitting attack
                        var sanitizedValue = headerValue.Replace("\r", string.Empty).Replace("\n", string.Empty);
                        // Content headers such as Content-Type are rejected here. They then go on
                        // the body if there is one, and are dropped for requests without content.
                        if (!request.Headers.TryAddWithoutValidation(key, sanitizedValue))
                        {
                            // If adding to request headers fails, try adding to content headers (for POST requests)
                            request.Content?.Headers.TryAddWithoutValidation(key, sanitizedValue);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A bad header is logged and skipped, and the request is still sent.
                        Logger.Log($"Http.AddCustomHeaders: Failed to add request header {key}: {ex.Message}", "DEBUG");
                    }
                }
            }
        }

        private static Dictionary<string, string> ExtractHeaders(HttpResponseMessage response)
        {
            var headers = new Dictionary<string, string>();
            
            // Add response headers
            foreach (var header in response.Headers)
            {
                // Multiple values are joined, e.g. two Set-Cookie values become "a=1, b=2".
                // Content headers below overwrite a response header with the same key.
                headers[header.Key] = string.Join(", ", header.Value);
            }
            
            // Add content headers
            if (response.Content != null)
            {
                foreach (var header in response.Content.Headers)
                {
                    headers[header.Key] = string.Join(", ", header.Value);
                }
            }
            
            return headers;
        }

		/// <summary>
		/// Makes up to three attempts with a one-second pause between them. Only 401, 407 and
		/// timeout failures are retried; anything else is logged and rethrown at once.
		/// </summary>
		private static async Task<T> InvokeHttpMethodAsync<T>(Func<CancellationToken, Task<T>> httpFunction)
		{
			var retryCount = 0;
			while (retryCount < 3)
			{
				// Each attempt gets its own five-minute token, so a retry is not cut short by
				// time spent on earlier attempts.
				using var cts = new CancellationTokenSource(TimeSpan.FromMinutes(5));
				try
				{
					return await httpFunction(cts.Token).ConfigureAwait(continueOnCapturedContext: false);
				}
				catch (HttpRequestException ex) when (ex.Message.Contains("401") || ex.Message.Contains("Unauthorized"))
				{
					// The filter matches on message text, so it depends on the status code
					// appearing in the HttpRequestException message.
					Logger.Log($"Http.InvokeHttpMethodAsync: Unauthorized access. Check bearer token. Retry {retryCount + 1}/{3}", "DEBUG");
					retryCount++;
					if (retryCount >= 3)
					{
						// After the third 401, the HttpRequestException is wrapped as
						// UnauthorizedAccessException.
						throw new UnauthorizedAccessException("HTTP request failed with 401 Unauthorized after multiple retries. Check bearer token.", ex);
					}
					await Task.Delay(1000);
				}
				catch (HttpRequestException ex) when (ex.Message.Contains("407") || ex.Message.Contains("Proxy Authentication Required"))
				{
					Logger.Log($"Http.InvokeHttpMethodAsync: Proxy authentication required. Retry {retryCount + 1}/{3}", "DEBUG");
					// If no credentials are supplied, the original 407 exception is rethrown with
					// its stack.
					var authenticated = await HandleProxyAuthenticationAsync();
					if (!authenticated)
					{
						throw;
					}
					retryCount++;
					if (retryCount >= 3)
					{
						throw;
					}
					await Task.Delay(1000);
				}
				catch (TaskCanceledException ex) when (ex.InnerException is TimeoutException || cts.IsCancellationRequested)
				{
					// Cancellations with a TimeoutException inner exception, or from this attempt's
					// own token, are treated as timeouts. Other cancellations fall to the general catch.
					Logger.Log($"Http.InvokeHttpMethodAsync: Timeout occurred. Retry {retryCount + 1}/{3}", "DEBUG");
					retryCount++;
					if (retryCount >= 3)
					{
						throw new TimeoutException("HTTP request timed out after multiple retries.", ex);
					}
					await Task.Delay(1000);
				}
				catch (Exception ex)
				{
					Logger.Log($"Http.InvokeHttpMethodAsync: {httpFunction.Method.Name}, Exception: {ex}", "EXCEPTION");
					throw;
				}
			}

			// Not reached in practice: every attempt returns or throws by the third one.
			return default;
		}

        private static Task<bool> HandleProxyAuthenticationAsync()
        {
            try
            {
                var args = new ProxyAuthenticationRequiredEventArgs();
                // Handlers fill UserName and Password on the shared args, and the event is raised
                // with a null sender. An empty UserName counts as no credentials.
                ProxyAuthenticationRequired?.Invoke(null, args);
                
                if (!string.IsNullOrEmpty(args.UserName))
                {
                    // Update proxy credentials in Proxy class
                    Proxy.SetWebProxyCredentials(args.UserName, args.Password);
                    
                    // Refresh HttpClient to use new credentials
                    RefreshHttpClient();
                    
                    Logger.Log("Http.HandleProxyAuthenticationAsync: Proxy credentials have been provided and HttpClient refreshed!", "DEBUG");
                    return Task.FromResult(true);
                }
                
                Logger.Log("Http.HandleProxyAuthenticationAsync: Proxy credentials have not been provided!", "EXCEPTION");
                return Task.FromResult(false);
            }
            catch (Exception ex)
            {
                Logger.Log($"Http.HandleProxyAuthenticationAsync: Exception handling proxy authentication: {ex}", "EXCEPTION");
                return Task.FromResult(false);
            }
        }
        
        private static string GetUserAgentVersion()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
            catch (Exception ex)
            {
                Logger.Log($"Http.GetUserAgentVersion: Unable to determine assembly version: {ex}", "EXCEPTION");
                return "1.0.0.0";
            }
        }

        /// <summary>
        /// Dispose HTTP resources
        /// </summary>
        public static void Dispose()
        {
            // Only disposes a client that was built, so this never creates one.
            if (_httpClient.IsValueCreated)
            {
                _httpClient.Value?.Dispose();
            }
        }

		#endregion Private Methods
	}
}
