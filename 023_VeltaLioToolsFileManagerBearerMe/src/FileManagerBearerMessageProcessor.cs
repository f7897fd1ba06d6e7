using System;

namespace VeltaLio.Tools.FileManager.BearerMessages
{
    public class FileManagerBearerMessageProcessor : VeltaLio.Tools.Messages.IBearerMessageProcessor
    {
        #region IMessageProcessor Members
        /// <summary>
        /// Parses data into FileManagerMessage
        /// </summary>
        /// <param name="data">Packet Data</param>
        /// <returns></returns>
        public VeltaLio.Tools.Messages.BearerMessage ProcessMessage(byte[] data)
        {
            // Any failure while decoding, including a too-short buffer, an unknown message type or
            // a body that will not parse, is logged and turns into a null result instead of an
            // exception.
            try
            {
                // Byte 2 holds the bearer message kind and byte 3 the file-manager class ID, so
                // the data needs at least four bytes before either can be read.
                VeltaLio.Tools.Messages.BearerMsgType msgTypeInt = (VeltaLio.Tools.Messages.BearerMsgType)
                    Enum.Parse(typeof(VeltaLio.Tools.Messages.BearerMsgType), data[2].ToString(), true);
                // Enum.Parse on the decimal text accepts any byte value even when it names no
                // member, so an unlisted ID such as 30 reaches the default branch instead of
                // throwing.
                FileManagerClassID msgType = (FileManagerClassID)
                    Enum.Parse(typeof(FileManagerClassID), data[3].ToString(), true);

                Diagnostics.Logger.LogInformation("FileManager", "ProcessMessage", string.Format("msgType: {0}", msgType));
                // Each case builds a request or a response from the same class ID, picking by
                // message kind; a kind that matches neither branch breaks out and yields null.
                switch (msgType)
                {
                    case FileManagerClassID.GET_SYSTEM_DRIVE:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                GetSystemDrivesRequest req = new GetSystemDrivesRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                // A response decoded from the wire has no originating request
                                // here, so null is passed to the constructor.
                                GetSystemDrivesResponse res = new GetSystemDrivesResponse(null);
                                res.Parse(data);
                                return res;
                            }

                            break;
                        }
                    case FileManagerClassID.GET_HOME_PATH:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                GetHomePathRequest req = new GetHomePathRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                GetHomePathResponse res = new GetHomePathResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.LIST:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                ListRequest req = new ListRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                ListResponse res = new ListResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.LIST_EX:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                ListExRequest req = new ListExRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                ListExResponse res = new ListExResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.CREATE:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                CreateRequest req = new CreateRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                CreateResponse res = new CreateResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.DELETE:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                DeleteRequest req = new DeleteRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                DeleteResponse res = new DeleteResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.RENAME:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                RenameRequest req = new RenameRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                RenameResponse res = new RenameResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.COPY_LOCAL:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                FileCopyLocalRequest req = new FileCopyLocalRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                FileCopyLocalResponse res = new FileCopyLocalResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    // Copy status only travels as a Post; a Request or Response with this ID is
                    // dropped.
                    case FileManagerClassID.FILE_COPY_STATUS:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Post)
                            {
                                FileCopyStatusPost req = new FileCopyStatusPost();
                                req.Parse(data);
                                return req;
                            }

                            break;
                        }
                    case FileManagerClassID.FILE_COPY_ABORT:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                FileCopyAbortRequest req = new FileCopyAbortRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                FileCopyAbortResponse res = new FileCopyAbortResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.FILE_COPY_COMMIT:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                FileCopyCommitRequest req = new FileCopyCommitRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                FileCopyCommitResponse res = new FileCopyCommitResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.FILE_COPY_RESUME:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                FileCopyResumeRequest req = new FileCopyResumeRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                FileCopyResumeResponse res = new FileCopyResumeResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.FILE_SEGMENT:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                FileSegmentRequest req = new FileSegmentRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                FileSegmentResponse res = new FileSegmentResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.GET_FILE:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                GetFileRequest req = new GetFileRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                GetFileResponse res = new GetFileResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.PUT_FILE:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                PutFileRequest req = new PutFileRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                PutFileResponse res = new PutFileResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.COMPRESSION:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                CompressionRequest req = new CompressionRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                CompressionResponse res = new CompressionResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.COMPRESSION_ABORT:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                CompressionAbortRequest req = new CompressionAbortRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                CompressionAbortResponse res = new CompressionAbortResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.COMPRESSION_EX:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                CompressionExRequest req = new CompressionExRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                CompressionExResponse res = new CompressionExResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.COMPRESSION_RESUME:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                CompressionResumeRequest req = new CompressionResumeRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                CompressionResumeResponse res = new CompressionResumeResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    // Disconnect is a Post message even though its class is named as a request.
                    case FileManagerClassID.DISCONNECT_REQUEST:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Post)
                            {
                                DisconnectRequest req = new DisconnectRequest();
                                req.Parse(data);
                                return req;
                            }

                            break;
                        }
                    case FileManagerClassID.AUTHENTICATION:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                AuthenticateRequest req = new AuthenticateRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                AuthenticateResponse res = new AuthenticateResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.AUTHENTICATION1_1:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                Authenticate1_1Request req = new Authenticate1_1Request();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                Authenticate1_1Response res = new Authenticate1_1Response(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    case FileManagerClassID.FEATURE_CAPABILITY:
                        {
                            if (msgTypeInt == Messages.BearerMsgType.Request)
                            {
                                FeatureCapabilityRequest req = new FeatureCapabilityRequest();
                                req.Parse(data);
                                return req;
                            }
                            else if (msgTypeInt == Messages.BearerMsgType.Response)
                            {
                                FeatureCapabilityResponse res = new FeatureCapabilityResponse(null);
                                res.Parse(data);
                                return res;
                            }
                            break;
                        }
                    default:
                        {
                            // This branch is reached only for IDs with no case above, which
                            // includes INVALID.
                            Diagnostics.Logger.LogError("FileManager", "ProcessMessage", "FileManagerBearerMessageProcessor.ProcessMessage: Not Implemented: " + msgType.ToString());
                            return null;
                        }
                }

            }
            catch (Exception ex)
            {
                Diagnostics.Logger.LogError("FileManager", "ProcessMessage", ex);
            }
            // Reached when a case breaks out because the message kind did not match, or after an
            // exception has been logged.
            return null;
        }
        #endregion       
    }
}
