/*
 * Sends and serves messages over local named pipes, one request and one reply per connection. On
 * the client side, a call opens an anonymous-impersonation client pipe, connects within a timeout
 * and wraps the pipe in a stream string from the factory. It then writes the request object, reads
 * one string reply and deserializes it with ObjectSerialization; every failure is logged and
 * yields default. The server loop gets a pipe from a caller-supplied callback, with retries. It
 * waits for a client, reads and deserializes one request, passes it to the processing callback,
 * writes the result back and disconnects the pipe before it loops. The factory is fixed at
 * construction and decides how each stream wraps the bytes.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using EvviNo.Hub.HubApi.Common.Logger;

namespace EvviNo.Hub.HubApi.Common
{
    public class IpcHelperLite : IIpcHelperLite
    {
        /// <summary>
        /// Every constructor sets this logger, and BeginScope and all log calls below go through
        /// it.
        /// </summary>
        private readonly ILogger<IpcHelperLite> logger;
        /// <summary>
        /// Wraps each pipe in a stream string; client and server code both use this factory, so
        /// both ends of one connection must be built over the same kind of protection wrapper.
        /// </summary>
        private readonly IStreamStringFactory streamStringFactory;

        /// <summary>
        /// Nothing in this class reads or writes this dictionary; both server callbacks receive
        /// this instance, so they can reach it.
        /// </summary>
        public Dictionary<string, object> Context { get; } = new Dictionary<string, object>();

        /// <summary>
        /// Builds the factory over the DPAPI-backed ProtectedDataWrapper and adapts the common
        /// logger with ToILogger, so scopes opened here only land in that adapter's list.
        /// </summary>
        public IpcHelperLite(ICommonLogger logger)
        {
            this.streamStringFactory = new StreamStringFactory(new ProtectedDataWrapper());
            this.logger = logger.ToILogger<IpcHelperLite>();
        }

        /// <summary>
        /// Lets the caller choose the protection, for example DebugProtectedDataWrapper to send
        /// bytes unchanged.
        /// </summary>
        public IpcHelperLite(IProtectedDataWrapper protectedDataWrapper, ILogger<IpcHelperLite> logger)
        {
            this.streamStringFactory = new StreamStringFactory(protectedDataWrapper);
            this.logger = logger;
        }

        public IpcHelperLite(ILogger<IpcHelperLite> logger, IStreamStringFactory streamStringFactory)
        {
            this.logger = logger;
            this.streamStringFactory = streamStringFactory;
        }

        #region Interface Method Implementation

        /// <summary>
        /// Returns true only if a local client connects within 500 ms. A timeout or any other
        /// exception is logged as a warning and gives false. The connection is closed at once, so
        /// the server sees a connection that ends without a request.
        /// </summary>
        public bool CheckConnection(string pipeName)
        {
            try
            {
                using (NamedPipeClientStream pipeclient = new NamedPipeClientStream(".",
                    pipeName,
                    PipeDirection.InOut,
                    PipeOptions.None,
                    TokenImpersonationLevel.Anonymous))
                {
                    pipeclient.Connect(500);
                    pipeclient.Close();
                }

                return true;
            }
            catch (Exception exc)
            {
                logger.LogWarning(exc, "Checking connection failed. {StackTrace}", exc.StackTrace);
            }

            return false;
        }

        public async Task<bool> CheckConnectionAsync(string pipeName)
        {
            // The scope is opened before the try, so the warning below is logged inside it.
            using (logger.BeginScope("pipeName", pipeName))
            {
                try
                {
                    using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Anonymous))
                    {
                        logger.LogDebug("Checking connection.");
                        await pipeClient.ConnectAsync(500).ConfigureAwait(false);
                        pipeClient.Close();
                    }

                    return true;
                }
                catch (Exception exc)
                {
                    logger.LogWarning(exc, "Checking connection failed.");
                }

                return false;
            }
        }


        /// <summary>
        /// Null pipe name, null request, a connect timeout, a null reply and any exception all
        /// yield default(T_ResponseType), for example null for a reference type or 0 for int. The
        /// caller therefore cannot tell a failure from a reply that deserializes to the default
        /// value.
        /// </summary>
        public T_ResponseType SendIpcMessage<T_ResponseType>(
            string pipeName,
            object request,
            int connectTimeout = 5000,
            bool logResponse = true)
        {
            // This check runs before the scope opens, so this error is logged without the
            // pipe-name scope.
            if (pipeName == null)
            {
                logger.LogError("Pipe name is null");
                return default(T_ResponseType);

            }

            using (logger.BeginScope("pipeName", pipeName))
            {
                if (request == null)
                {
                    logger.LogError("Request is null");
                    return default(T_ResponseType);
                }


                try
                {
                    using (NamedPipeClientStream pipe = CreateClientPipe(pipeName))
                    {
                        logger.LogTrace("{pipeName} | Connecting", pipeName);
                        // Throws TimeoutException after connectTimeout milliseconds (5000 by
                        // default); the catch below turns that into default.
                        pipe.Connect(connectTimeout);

                        // The wrapper is disposed before the pipe, because the using blocks are
                        // nested.
                        using (var stream = this.streamStringFactory.Create(pipe))
                        {
                            logger.LogDebug("Connected to pipe '{pipeName}'. Writing message.", pipeName);
                            // Write comes before Read, which matches the server loop: it reads the
                            // request first and then writes the reply.
                            stream.Write(request);
                            var response = stream.Read();
                            logger.LogDebug("{pipeName} | Received response", pipeName);
                            if (response != null)
                            {
                                // When logResponse is false, only the reply's length is logged,
                                // never its content.
                                return this.ExtractResponse<T_ResponseType>(response, logResponse);
                            }
                            else
                            {
                                logger.LogWarning("SendIpcMessage response is null. pipeName: {pipeName}, request type: {requestType}, request: {request}", pipeName, request.GetType().ToString(), request.ToString());
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // request is known to be non-null here, so GetType and ToString in the message
                    // cannot throw NullReferenceException.
                    logger.LogError(ex, "SendIpcMessage failure. pipeName: {pipeName}, request type: {requestType}, request: {request}", pipeName, request.GetType().ToString(), request.ToString());
                }

                return default(T_ResponseType);
            }
        }

        /// <summary>
        /// The token is given only to ConnectAsync; the write and the read below run without it.
        /// </summary>
        public async Task<T_ResponseType> SendIpcMessageAsync<T_ResponseType>(
            string pipeName,
            object request,
            CancellationToken cancellation,
            int connectTimeout = 5000,
            bool logResponse = true)
        {
            if (pipeName == null)
            {
                logger.LogError("Pipe name is null");
                return default(T_ResponseType);

            }

            using (logger.BeginScope("pipeName", pipeName))
            {

                if (request == null)
                {
                    logger.LogError("{pipeName} | Request is null", pipeName);
                    return default(T_ResponseType);
                }

                try
                {
                    using (NamedPipeClientStream pipeClient = CreateClientPipe(pipeName))
                    {
                        logger.LogTrace("{pipeName} | Connecting", pipeName);
                        // Cancellation or timeout throws here; the catch logs it as an error and
                        // the method returns default.
                        await pipeClient.ConnectAsync(connectTimeout, cancellation).ConfigureAwait(false);

                        using (var stream = this.streamStringFactory.Create(pipeClient))
                        {
                            logger.LogDebug("{pipeName} | Connected. Writing message", pipeName);
                            await stream.WriteAsync(request)
                                .ConfigureAwait(continueOnCapturedContext: false);
                            var response = await stream.ReadAsync()
                                .ConfigureAwait(continueOnCapturedContext: false);
                            logger.LogDebug("{pipeName} | Received response", pipeName);
                            if (response != null)
                            {

                                return this.ExtractResponse<T_ResponseType>(response, logResponse);
                            }
                            else
                            {
                                logger.LogWarning("SendIpcMessage response is null. pipeName: {pipeName}, request type: {requestType}, request: {request}", pipeName, request.GetType().ToString(), request.ToString());
                            }

                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "SendIpcMessage failure. pipeName: {pipeName}, request type: {requestType}, request: {request}", pipeName, request.GetType().ToString(), request.ToString());
                }


                return default(T_ResponseType);
            }

        }

        /// <summary>
        /// Checks both handlers when the call is made, so a null handler throws
        /// ArgumentNullException to the caller instead of failing inside the returned task.
        /// pipeName is not checked.
        /// </summary>
        public Task RunPipeServer<T_RequestType, T_ResponseType>(string pipeName,
            CreatePipeEvent onCreatePipe,
            ProcessRequestEvent<T_RequestType, T_ResponseType> onProcessRequest,
            bool singleMessage,
            CancellationToken cancellation)
        {

            if (onProcessRequest == null)
            {
                throw new ArgumentNullException(paramName: nameof(onProcessRequest),
                    message: "Invalid Setup. A required handler is not set.");
            }

            if (onCreatePipe == null)
            {
                throw new ArgumentNullException(paramName: nameof(onCreatePipe),
                    message: "Invalid Setup. A required handler is not set.");
            }

            return this.RunPipeServerAsync(pipeName, onCreatePipe, onProcessRequest, singleMessage, cancellation);
        }

        #endregion

        #region Helper methods

        /// <summary>
        /// Loops until cancellation, until CreateServerPipeAsync gives up with null, or after the
        /// first reply when singleMessage is set. An exception in one pass is logged and the next
        /// pass starts with a new pipe.
        /// </summary>
        private async Task RunPipeServerAsync<T_RequestType, T_ResponseType>(string pipeName,
            CreatePipeEvent onCreatePipe,
            ProcessRequestEvent<T_RequestType, T_ResponseType> onProcessRequest,
            bool singleMessage,
            CancellationToken cancellation)
        {
            using (logger.BeginScope("pipeName", pipeName))
            {
                logger.LogDebug("{pipeName} | Pipe server started.", pipeName);
                // Declared outside the try so that the finally block can hand it to
                // DisconnectAsync.
                IStreamString inputOutputStream = null;
                while (!cancellation.IsCancellationRequested)
                {
                    NamedPipeServerStream serverStream = null;

                    try
                    {
                        // Returns null when cancellation is requested or when all retries fail,
                        // and the loop then breaks.
                        serverStream = await this.CreateServerPipeAsync(pipeName, onCreatePipe, cancellation)
                            .ConfigureAwait(continueOnCapturedContext: false);

                        if (serverStream == null)
                        {
                            logger.LogDebug("{pipeName} | Failed to create server pipe. IsCanceled = {cancellation}", pipeName, cancellation.IsCancellationRequested);
                            break;
                        }

                        logger.LogDebug("{pipeName} | Listening", pipeName);


                        // The wrapper is created before a client connects, so DisconnectAsync can
                        // dispose it even when the wait below is cancelled.
                        inputOutputStream = streamStringFactory.Create(serverStream);

                        // Cancellation throws OperationCanceledException here. It is logged as an
                        // error, the finally block disconnects the pipe, and the while condition
                        // then ends the loop.
                        await serverStream.WaitForConnectionAsync(cancellation)
                            .ConfigureAwait(continueOnCapturedContext: false);

                        logger.LogDebug("{pipeName} | Connected", pipeName);

                        string requestString = await inputOutputStream.ReadAsync()
                            .ConfigureAwait(continueOnCapturedContext: false);
                        // continue still runs the finally disconnect. It also skips the
                        // singleMessage break, so a single-message server keeps accepting clients
                        // until one sends a non-null request.
                        if (requestString == null)
                        {
                            logger.LogDebug("{pipeName} | Request is Empty.", pipeName);
                            continue;
                        }

                        logger.LogDebug("{pipeName} | Request : {requestString}", pipeName, requestString);
                        // Malformed JSON throws here and is caught below, so no reply is written
                        // on this connection.
                        var request = ObjectSerialization.DeserializeObject<T_RequestType>(requestString);

                        // The handler receives the request and this helper, which gives it access
                        // to Context.
                        var response = await onProcessRequest.Invoke(request,this)
                            .ConfigureAwait(continueOnCapturedContext: false);

                        logger.LogDebug("{pipeName} | Processing request complete.", pipeName);

                        await inputOutputStream.WriteAsync(response)
                            .ConfigureAwait(continueOnCapturedContext: false);

                        logger.LogDebug("{pipeName} | Response sent back to client.", pipeName);
                        // A break still runs the finally block, so the pipe is disconnected before
                        // the method returns.
                        if (singleMessage)
                        {
                            break;
                        }

                    }
                    catch (Exception exc)
                    {
                        logger.LogError(exc, "{pipeName} | Exception", pipeName);
                    }
                    finally
                    {
                        // Every pipe that was created is torn down after each pass, whether the
                        // pass succeeded, continued or threw.
                        if (serverStream != null)
                        {
                            await this.DisconnectAsync(pipeName, serverStream, inputOutputStream).ConfigureAwait(false);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// "." means the local machine. The Anonymous impersonation level means the server cannot
        /// get or impersonate the caller's identity.
        /// </summary>
        private static NamedPipeClientStream CreateClientPipe(string pipeName)
        {
            return new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.None, TokenImpersonationLevel.Anonymous);
        }

        /// <summary>
        /// Logs the length every time and the content only when logResponse is true; otherwise it
        /// logs asterisks. Deserialization errors propagate to the callers' catch blocks.
        /// </summary>
        private T_ResponseType ExtractResponse<T_ResponseType>(string responseString, bool logResponse)
        {
            logger.LogDebug("Response received: length: {responseLength}, Content: {response}", responseString.Length, logResponse ? responseString : "*********");
            return ObjectSerialization.DeserializeObject<T_ResponseType>(responseString);
        }



        /// <summary>
        /// A wait that is still pending has to end before the pipe is closed. A throwaway client
        /// therefore tries a 100 ms connect to the same name, so a pending WaitForConnectionAsync
        /// completes; any failure of that connect is ignored. The pipe is then closed and disposed
        /// together with its wrapper. Exceptions are only logged, so the server loop continues.
        /// </summary>
        private async Task DisconnectAsync(string pipeName, NamedPipeServerStream serverStream, IStreamString inputOutputStream)
        {
            if (serverStream == null)
            {
                return;
            }

            try
            {
                using (NamedPipeClientStream namedPipeClientStream = new NamedPipeClientStream(".", pipeName))
                {
                    try
                    {
                        // Pig-back on the pipe to force it to exit a blocking WaitForConnectionAsync call.
                        await namedPipeClientStream.ConnectAsync(100).ConfigureAwait(false);
                    }
                    catch // Ignoring any exceptions. we force disconnecting. 
                    {
                        logger.LogDebug("Disconnecting pipe");

                    }

                }

                // The server pipe is closed first, then the stream wrapper is disposed, then the
                // pipe itself is disposed.
                serverStream?.Close();
                inputOutputStream?.Dispose();
                serverStream?.Dispose();
                logger.LogDebug("Pipe disconnected.");
            }
            catch (Exception exc)
            {
                logger.LogError(exc, "Exception");
            }
        }

        /// <summary>
        /// Calls the callback until it returns a pipe. A null result or an exception counts as a
        /// failed attempt. Trace: attempt counts up 1..10, and each of those failures is followed
        /// by a 250 ms delay. The 11th failure makes attempt 11, which is greater than 10, so the
        /// loop breaks. That makes 11 calls and about 2.5 s of delays.
        /// </summary>
        private async Task<NamedPipeServerStream> CreateServerPipeAsync(string pipeName, CreatePipeEvent createPipeEvent, CancellationToken cancellation)
        {
            int attempt = 0;
            const int MaxRetries = 10;
            NamedPipeServerStream serverStream = null;
            while (!cancellation.IsCancellationRequested)
            {
                try
                {
                    serverStream = await createPipeEvent(pipeName, this)
                        .ConfigureAwait(continueOnCapturedContext: false);
                    if (serverStream != null)
                    {
                        break;
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Exception:");
                }

                if (++attempt > MaxRetries)
                {
                    break;
                }

                logger.LogWarning("Failed attempt {attempt} of {MaxRetries}.", attempt, MaxRetries);
                // The delay is outside the try, so cancellation throws TaskCanceledException to
                // RunPipeServerAsync. There serverStream is still null, so no disconnect is
                // attempted.
                await Task.Delay(250, cancellation).ConfigureAwait(continueOnCapturedContext: false);
            }
            // This is null after cancellation or after all retries are used up.
            return serverStream;
        }

        #endregion
    }
}
