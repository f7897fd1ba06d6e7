/*
 * Fetches registration info from a local hub process over a named pipe, retrying with growing
 * delays. Each attempt opens the pipe through ConnectAsync, writes one line built by BuildRequest
 * and reads one line back through DecodeResponse. Both messages carry JSON wrapped in base64, then
 * machine-scoped DPAPI, then base64 again. An attempt succeeds only when the reply is neither
 * failed nor cancelled and carries a non-null RegistrationInfo; any other outcome, including an
 * exception, moves on to the next attempt, and after the last one the result is (false, null).
 * WinIpcRequest and WinIpcResponse fix the JSON shape exchanged with the hub.
 */
using VeltaLio.Application.Communication.Models;
using VeltaLio.Diagnostics;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Pipes;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace VeltaLio.Application.Agent.Services.RegistrationSync
{
    /// <summary>
    /// The WinHubRegistrationInfoProvider gets the registration info from the WinHub
    /// by sending an IpcRequest over a named pipe and waiting for a reply:
    /// <code>IpcResponse { IsFailed, IsCancelled, Response: RegistrationInfo }</code>
    /// </summary>
    public class WinHubRegistrationInfoProvider : HubRegistrationInfoProvider
    {
        /// <summary>
        /// Sent as IpcTypes in every request and quoted in DecodeResponse's warning.
        /// </summary>
        private const int RequestCode = 54;

        /// <summary>
        /// Base step for back-off: the wait after zero-based attempt n is (n + 1) times this, so
        /// 5000 ms, then 10000 ms, and so on.
        /// </summary>
        private const int DelayBetweenRetriesMs = 5000;

        private readonly string hubPipeName;
        /// <summary>
        /// Total number of attempts, not extra retries: the default 1 means one try with no
        /// waiting, and 0 or less skips the loop and returns (false, null) at once.
        /// </summary>
        private readonly int registrationSyncHubRetry;

        public WinHubRegistrationInfoProvider(string hubPipeName, int registrationSyncHubRetry = 1)
        {
            this.hubPipeName = hubPipeName;
            this.registrationSyncHubRetry = registrationSyncHubRetry;
        }

        public override async Task<(bool Success, RegistrationInfo Info)> TryGetRegistrationInfo(int timeoutMs = 3000)
        {
            Logger.LogEnter(nameof(WinHubRegistrationInfoProvider), nameof(TryGetRegistrationInfo));

            for (int retry = 0; retry < registrationSyncHubRetry; retry++)
            {
                Logger.LogInformation(
                    nameof(WinHubRegistrationInfoProvider),
                    nameof(TryGetRegistrationInfo),
                    $"Hub TryGetRegistrationInfo({retry})");

                try
                {
                    // timeoutMs applies only to connecting; reading the reply is not bounded by
                    // it.
                    using (Stream stream = await ConnectAsync(timeoutMs).SuppressContextFlow())
                    {
                        // Disposing the writer at the end of this block also disposes the pipe
                        // stream, before the outer using does.
                        using (StreamWriter request = new StreamWriter(stream))
                        {
                            // AutoFlush pushes the request line onto the pipe at once; without it
                            // the line could stay buffered while the read below waits for a reply.
                            request.AutoFlush = true;
                            await request.WriteLineAsync(BuildRequest());

                            StreamReader response = new StreamReader(stream);
                            string raw;
                            // The protocol is one line each way, and base64 output has no
                            // newlines, so a whole encoded message fits on one line. A null here
                            // means the pipe closed without a reply, and the loop goes straight to
                            // the next attempt without the back-off delay.
                            if ((raw = await response.ReadLineAsync()) != null)
                            {
                                WinIpcResponse reply = DecodeResponse(raw);
                                // Failed, cancelled and empty replies each wait through
                                // DelayBeforeRetry and then continue; continue still disposes the
                                // stream on the way out of the using blocks.
                                if (reply.IsFailed)
                                {
                                    Logger.LogError(
                                        nameof(WinHubRegistrationInfoProvider),
                                        nameof(TryGetRegistrationInfo),
                                        $"Hub sent IpcResponse.IsFailed = true.");

                                    await DelayBeforeRetry(retry);
                                    continue;
                                }

                                if (reply.IsCancelled)
                                {
                                    Logger.LogError(
                                        nameof(WinHubRegistrationInfoProvider),
                                        nameof(TryGetRegistrationInfo),
                                        $"Hub sent IpcResponse.IsCancelled = true.");

                                    await DelayBeforeRetry(retry);
                                    continue;
                                }

                                if (reply.Response == null)
                                {
                                    Logger.LogError(
                                        nameof(WinHubRegistrationInfoProvider),
                                        nameof(TryGetRegistrationInfo),
                                        $"Hub sent IpcResponse.Response = null even though no error reported.");

                                    await DelayBeforeRetry(retry);
                                    continue;
                                }

                                return (true, reply.Response);
                            }
                        }
                    }
                }
                catch (Exception x)
                {
                    // Connect timeouts, pipe errors, bad base64, DPAPI failures and JSON errors
                    // all land here and are handled like a failed reply.
                    Logger.LogError(nameof(WinHubRegistrationInfoProvider), nameof(TryGetRegistrationInfo), x);
                    
                    await DelayBeforeRetry(retry);
                }
                finally
                {
                    // Runs at the end of every attempt, including attempts left by continue or
                    // return.
                    Logger.LogExit(nameof(WinHubRegistrationInfoProvider), nameof(TryGetRegistrationInfo));
                }
            }

            return (false, null);
        }

        /// <summary>
        /// Waits (retry + 1) × 5000 ms unless the attempt that just finished was the last. With
        /// registrationSyncHubRetry = 3: after retry 0 it waits 5000 ms, after retry 1 it waits
        /// 10000 ms, and after retry 2 it returns at once because 3 &gt;= 3, so no wait comes
        /// before the final (false, null).
        /// </summary>
        private async Task DelayBeforeRetry(int retry)
        {
            int totalDelayMs = (retry + 1) * WinHubRegistrationInfoProvider.DelayBetweenRetriesMs;

            if (retry + 1 >= registrationSyncHubRetry)
            {
                return;
            }

            Logger.LogWarning(
                nameof(WinHubRegistrationInfoProvider),
                nameof(TryGetRegistrationInfo),
                $"Hub TryGetRegistrationInfo failed. Waiting for {totalDelayMs} ms...");

            await Task.Delay(totalDelayMs);
        }

        /// <summary>
        /// Opens a duplex client to hubPipeName on the local machine ("."). If the connect fails,
        /// the client is disposed before the exception is rethrown; on success the caller owns the
        /// returned stream and disposes it.
        /// </summary>
        private async Task<Stream> ConnectAsync(int timeoutMs)
        {
            var client = new NamedPipeClientStream(
                ".",
                hubPipeName,
                PipeDirection.InOut
                );

            try
            {
                await client.ConnectAsync(timeoutMs);
            }
            catch
            {
                client.Dispose();
                throw;
            }

            return client;
        }

        /// <summary>
        /// Serializes a request with IpcTypes = 54 and no payload, then applies Encode twice: first
        /// plain base64 of the UTF-8 JSON, then DPAPI protection of that base64 text, base64 again
        /// so it travels as one text line. DecodeResponse peels the same layers in reverse order,
        /// so the hub must use the same scheme.
        /// </summary>
        private string BuildRequest()
        {
            string jsonRaw = JsonConvert.SerializeObject(new WinIpcRequest
                {
                    IpcTypes = RequestCode,
                    RequestObject = null,
                    RunAsAdmin = false
                });

            string jsonRawEncoded = Encode(jsonRaw);
            string json = Encode(jsonRawEncoded, protect: true);
            return json;
        }


        private WinIpcResponse DecodeResponse(string raw)
        {
            // Removes the outer base64 and DPAPI layer first, then the inner base64, leaving the
            // JSON text.
            string jsonRawDecoded = Decode(raw, unprotect: true);
            string jsonRaw = Decode(jsonRawDecoded, unprotect: false);

            // If the Response field is the plain string "Success" (any case), the reply becomes
            // IsFailed = true, which the caller treats as a failed attempt. When the dictionary
            // parse or the key lookup throws, for example because Response is an object or is
            // missing, the catch logs a warning and control falls through to the typed parse
            // below.
            try
            {
                if (0 == String.Compare(
                    JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonRaw)["Response"],
                    "Success",
                    ignoreCase: true))
                {
                    return new WinIpcResponse
                    {
                        IsFailed = true
                    };
                }
            }
            catch
            {
                Logger.LogWarning(
                    nameof(WinHubRegistrationInfoProvider),
                    nameof(DecodeResponse),
                    $"Old version of Hub returns Success instead of Failure for IpcTypes = {WinHubRegistrationInfoProvider.RequestCode}");
            }

            return JsonConvert.DeserializeObject<WinIpcResponse>(jsonRaw);
        }

        /// <summary>
        /// Turns the text into UTF-8 bytes, optionally DPAPI-protects them with LocalMachine scope
        /// and no extra entropy, and returns base64. LocalMachine scope lets a different process on
        /// the same machine unprotect the data.
        /// </summary>
        private static string Encode(string text, bool protect = false)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            return Convert.ToBase64String(
                protect ? ProtectedData.Protect(data, null, DataProtectionScope.LocalMachine) : data);
        }

        /// <summary>
        /// Inverse of Encode: base64 to bytes, optionally DPAPI-unprotected with the same scope,
        /// then read as UTF-8. Bad base64 throws FormatException and a failed unprotect throws
        /// CryptographicException; both reach the caller's catch.
        /// </summary>
        private static string Decode(string base64Encoded, bool unprotect = false)
        {
            byte[] data = Convert.FromBase64String(base64Encoded);
            return Encoding.UTF8.GetString(unprotect ? ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine) : data);
        }
    }

#pragma warning disable CA1034 // Nested types should not be visible
    // Doing this so the WinHub's IpcRequest serializes the same as ours.

    [ExcludeFromCodeCoverage]
    public class WinIpcRequest
    {
        public int IpcTypes { get; set; }
        public object RequestObject { get; set; }
        public bool RunAsAdmin { get; set; }
    }

    /// <summary>
    /// Filled from the decoded reply by property name; DecodeResponse also builds one directly with
    /// only IsFailed set.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class WinIpcResponse
    {
        public bool IsFailed { get; set; }
        public bool IsCancelled { get; set; }
        public RegistrationInfo Response { get; set; }
    }
#pragma warning restore CA1034 // Nested types should not be visible

}
