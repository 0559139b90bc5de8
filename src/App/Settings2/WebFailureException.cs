/*
 * Exception for failed web requests whose message is assembled from a WebException. The message
 * starts with a status line and a fixed description. When an HTTP response came back, it adds the
 * request URI, numeric status and reason, and any response body. It ends with the full text of the
 * original exception. The other constructors follow the standard exception set, including the
 * serialization constructor.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using System.IO;

namespace App.Settings2
{
    [Serializable]
    internal class WebFailureException : Exception
    {
        /// <summary>
        /// The plain constructors pass the message and inner exception straight to Exception.
        /// </summary>
        public WebFailureException()
            : base()
        {
        }

        public WebFailureException(string message)
            : base(message)
        {
        }

        public WebFailureException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Only the built text is kept; the WebException is not stored as InnerException, so its
        /// details survive only within the message.
        /// </summary>
        public WebFailureException(WebException webException)
            : base(BuildMessage(webException))
        {
        }

        /// <summary>
        /// Used when the exception is deserialized; it adds no fields of its own.
        /// </summary>
        protected WebFailureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Runs during construction, so a null argument throws ArgumentNullException from the
        /// constructor instead of creating the exception.
        /// </summary>
        private static string BuildMessage(WebException error)
        {
            string message;
            HttpWebResponse response;
            string body;

            if (error == null)
            {
                throw new ArgumentNullException("error");
            }

            // The first line pairs the enum name with its description, e.g. "Timeout - No response
            // was received during the time-out period for a request."
            message = string.Format("{0} - {1}.", error.Status, GetStatusDescription(error.Status)) + Environment.NewLine;

            // The response is null when no reply arrived, such as on a name resolution or connect
            // failure, and then the URI, status and body lines are skipped.
            response = ((HttpWebResponse)error.Response);

            if (response != null)
            {
                // Reading to the end consumes the response stream, and disposing the reader closes
                // it, so the body cannot be read again elsewhere.
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    body = reader.ReadToEnd();
                }

                // Adds the requested URI, then a line such as "(404) Not Found." built from the
                // numeric code and the server's reason text.
                message += string.Format("Request: \"{0}\".", response.ResponseUri) + Environment.NewLine;
                message += string.Format("({0}) {1}.", (int)response.StatusCode, response.StatusDescription) + Environment.NewLine;

                // An empty or missing body adds no line.
                if (!string.IsNullOrEmpty(body))
                {
                    message += body + Environment.NewLine;
                }

                // Both branches end with the WebException's full text, including its stack trace
                // and any inner exceptions.
                message += error.ToString();
            }
            else
            {
                message += error.ToString();
            }

            return (message);
        }

        /// <summary>
        /// Maps each listed WebExceptionStatus to a fixed English sentence used in the message's
        /// first line.
        /// </summary>
        private static string GetStatusDescription(WebExceptionStatus status)
        {
            string description;

            switch (status)
            {
                case WebExceptionStatus.CacheEntryNotFound:
                    {
                        description = ("The specified cache entry was not found");
                        break;
                    }

                case WebExceptionStatus.ConnectFailure:
                    {
                        description = ("The remote service point could not be contacted at the transport level");
                        break;
                    }

                case WebExceptionStatus.ConnectionClosed:
                    {
                        description = ("The connection was prematurely closed");
                        break;
                    }

                case WebExceptionStatus.KeepAliveFailure:
                    {
                        description = ("The connection for a request that specifies the Keep-alive header was closed unexpectedly");
                        break;
                    }

                case WebExceptionStatus.MessageLengthLimitExceeded:
                    {
                        description = ("A message was received that exceeded the specified limit when sending a request or receiving a response from the server");
                        break;
                    }

                case WebExceptionStatus.NameResolutionFailure:
                    {
                        description = ("The name resolver service could not resolve the host name");
                        break;
                    }

                case WebExceptionStatus.Pending:
                    {
                        description = ("An internal asynchronous request is pending");
                        break;
                    }

                case WebExceptionStatus.PipelineFailure:
                    {
                        description = ("The request was a piplined request and the connection was closed before the response was received");
                        break;
                    }

                // ProtocolError is the status that normally comes with an HTTP response, so the
                // URI, code and body lines follow it.
                case WebExceptionStatus.ProtocolError:
                    {
                        description = ("The response received from the server was complete but indicated a protocol-level error");
                        break;
                    }

                case WebExceptionStatus.ProxyNameResolutionFailure:
                    {
                        description = ("The name resolver service could not resolve the proxy host name");
                        break;
                    }

                case WebExceptionStatus.ReceiveFailure:
                    {
                        description = ("A complete response was not received from the remote server");
                        break;
                    }

                case WebExceptionStatus.RequestCanceled:
                    {
                        description = ("The request was canceled, Abort method was called, or an unclassifiable error occurred");
                        break;
                    }

                case WebExceptionStatus.RequestProhibitedByCachePolicy:
                    {
                        description = ("The request was not permitted by the cache policy");
                        break;
                    }

                case WebExceptionStatus.RequestProhibitedByProxy:
                    {
                        description = ("This request was not permitted by the proxy");
                        break;
                    }

                case WebExceptionStatus.SecureChannelFailure:
                    {
                        description = ("An error occurred while establishing a connection using SSL");
                        break;
                    }

                case WebExceptionStatus.SendFailure:
                    {
                        description = ("A complete request could not be sent to the remote server");
                        break;
                    }

                case WebExceptionStatus.ServerProtocolViolation:
                    {
                        description = ("The server response was not a valid HTTP response");
                        break;
                    }

                // Success still gets a description, so a WebException carrying that status
                // produces a normal first line.
                case WebExceptionStatus.Success:
                    {
                        description = ("No error was encountered");
                        break;
                    }

                case WebExceptionStatus.Timeout:
                    {
                        description = ("No response was received during the time-out period for a request");
                        break;
                    }

                case WebExceptionStatus.TrustFailure:
                    {
                        description = ("A server certificate could not be validated");
                        break;
                    }

                // UnknownError and the default share one text, so any status not listed here reads
                // the same as an unknown error.
                case WebExceptionStatus.UnknownError:
                    {
                        description = ("An exception of unknown type has occurred");
                        break;
                    }

                default:
                    {
                        description = ("An exception of unknown type has occurred");
                        break;
                    }
            }

            return (description);
        }
    }
}
