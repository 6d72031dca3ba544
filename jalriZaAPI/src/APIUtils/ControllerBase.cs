/*
 * Base for API clients that build HttpWebRequests against a shared base URL and exchange JSON with
 * it. A subclass sets _BaseUrl, creates a request with GenerateWebRequest or its XML variant, and
 * passes it to a SendAndReceive overload. That overload writes the serialized body through
 * SendRequest and reads the reply through GetResponse or GetResponseWithHeaders. The overloads
 * without a body set ContentLength to 0 first. A status outside 200–299 becomes a
 * WebRequestException, and the response is closed in the finally block.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace jalriZa.API.APIUtils
{
    public abstract class ControllerBase
    {
        /// <summary>
        /// Static, so one value is shared by every subclass in the process; setting it for one
        /// client changes the URLs of all the others.
        /// </summary>
        protected static string _BaseUrl { get; set; }

        protected static string BuildUrl(string urlExtension)
        {
            return _BaseUrl + urlExtension;
        }

        protected static HttpWebRequest GenerateWebRequest(string urlExtension, string method = "POST")
        {
            var request = HttpWebRequest.Create(BuildUrl(urlExtension)) as HttpWebRequest;
            request.Accept = "application/json";
            request.ContentType = "application/json";
            request.Method = method;
            // The timeout is in milliseconds, so 900000 is 15 minutes.
            request.Timeout = 900000;

            return request;
        }

        /// <summary>
        /// Same as GenerateWebRequest, but asks for XML back and declares a form-urlencoded body.
        /// </summary>
        protected static HttpWebRequest GenerateWebRequestXML(string urlExtension, string method = "POST")
        {
            var request = HttpWebRequest.Create(BuildUrl(urlExtension)) as HttpWebRequest;
            request.Accept = "text/xml";
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = method;
            request.Timeout = 900000;

            return request;
        }

        #region SendAndReceive

        protected static T SendAndReceive<T>(HttpWebRequest request, object toBeJSON)
        {
            return GetResponse<T>(SendRequest(request, toBeJSON));
        }

        /// <summary>
        /// A zero content length is set before delegating with a null body, so SendRequest writes
        /// nothing and the request goes out empty.
        /// </summary>
        protected static T SendAndReceive<T>(HttpWebRequest request)
        {
            request.ContentLength = 0;
            return SendAndReceive<T>(request, null);
        }

        /// <summary>
        /// The body is read but discarded; only a failing status surfaces, as an exception.
        /// </summary>
        protected static void SendAndReceive(HttpWebRequest request, object toBeJSON)
        {
            GetResponse(SendRequest(request, toBeJSON));
        }

        protected static void SendAndReceive(HttpWebRequest request)
        {
            request.ContentLength = 0;
            SendAndReceive(request, null);
        }

        /// <summary>
        /// Item1 is the deserialized body and Item2 is the response header collection.
        /// </summary>
        protected static Tuple<T, WebHeaderCollection> SendAndReceiveWithHeaders<T>(HttpWebRequest request, object toBeJSON) where T : class, new()
        {
            return GetResponseWithHeaders<T>(SendRequest(request, toBeJSON));
        }

        protected static Tuple<T, WebHeaderCollection> SendAndReceiveWithHeaders<T>(HttpWebRequest request) where T : class, new()
        {
            request.ContentLength = 0;
            return SendAndReceiveWithHeaders<T>(request, null);
        }

        /// <summary>
        /// Discards the body and returns only the headers.
        /// </summary>
        protected static WebHeaderCollection SendAndReceiveWithHeaders(HttpWebRequest request, object toBeJSON)
        {
            return GetResponseWithHeaders(SendRequest(request, toBeJSON)).Item2;
        }

        protected static WebHeaderCollection SendAndReceiveWithHeaders(HttpWebRequest request)
        {
            request.ContentLength = 0;
            return SendAndReceiveWithHeaders(request, null);
        }

        /// <summary>
        /// Has no status check and closes nothing; the caller owns the returned stream and must
        /// dispose it to release the response.
        /// </summary>
        protected static Stream SendAndReceiveStream(HttpWebRequest request)
        {
            request.ContentLength = 0;
            return request.GetResponse().GetResponseStream();
        }

        /// <summary>
        /// Sends the bytes through a WebClient to the request's URI with its method and header
        /// collection; the HttpWebRequest itself is never sent, so its Timeout does not apply.
        /// </summary>
        protected static void SendData(HttpWebRequest request, Byte[] data)
        {
            try
            {
                using (var client = new WebClient())
                {
                    // Copied, not assigned: Mono's WebClient removes Accept from its own collection, which a request's collection refuses.
                    client.Headers.Add(request.Headers);
                    client.UploadData(request.RequestUri, request.Method, data);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Copies the whole stream into memory from its current position before sending, so memory
        /// use grows with the stream length.
        /// </summary>
        protected static void SendData(HttpWebRequest request, Stream stream)
        {
            var memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            SendData(request, memoryStream.ToArray());
        }

        #endregion

        #region Send/Receive

        /// <summary>
        /// Opening the request stream starts the send, so headers and ContentLength must already be
        /// set; with a null body the request is returned untouched.
        /// </summary>
        protected static HttpWebRequest SendRequest(HttpWebRequest request, object toBeJSON)
        {
            // If the content is not null, serialize the content.
            if (toBeJSON != null)
            {
                // false leaves out the byte-order mark, so the body starts directly with the JSON
                // text.
                var encoding = new UTF8Encoding(false);
                var postText = JsonConvert.SerializeObject(toBeJSON);
                using (var stream = request.GetRequestStream())
                {
                    using (StreamWriter swriter = new StreamWriter(stream, encoding))
                    {
                        swriter.Write(postText);
                        swriter.Close();
                    }
                    stream.Close();
                }
                toBeJSON = null;
            }

            return request;
        }

        protected static T GetResponse<T>(HttpWebRequest request)
        {
            return JsonConvert.DeserializeObject<T>(GetResponse(request));
        }

        /// <summary>
        /// HttpWebRequest.GetResponse already throws a WebException for error statuses, so the else
        /// branch only sees the other statuses GetResponse returns, such as a redirect it did not
        /// follow.
        /// </summary>
        protected static string GetResponse(HttpWebRequest request)
        {
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
                using (var stream = response.GetResponseStream())
                {
                    if ((int)response.StatusCode >= 200 && (int)response.StatusCode < 300)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                    else
                    {
                        throw new WebRequestException(response.StatusCode.ToString(), response);
                    }
                }
            }
            catch (Exception ex)
            {
               throw ex;
            }
            finally
            {
                // Closing here releases the connection both after the body is read and after an
                // exception.
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        protected static Tuple<T, WebHeaderCollection> GetResponseWithHeaders<T>(HttpWebRequest request)
        {
            var responseCollection = GetResponseWithHeaders(request);
            return new Tuple<T, WebHeaderCollection>(JsonConvert.DeserializeObject<T>(responseCollection.Item1), responseCollection.Item2);
        }

        protected static Tuple<string, WebHeaderCollection> GetResponseWithHeaders(HttpWebRequest request)
        {
            HttpWebResponse response = null;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
                using (var stream = response.GetResponseStream())
                {
                    if ((int)response.StatusCode >= 200 && (int)response.StatusCode < 300)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            return new Tuple<string, WebHeaderCollection>(reader.ReadToEnd(), response.Headers);
                        }
                    }
                    else
                    {
                        throw new WebRequestException(response.StatusCode.ToString(), response);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (response != null)
                {
                    response.Close();
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// The message is the status name, such as "NotFound". The response it carries has already been
    /// closed by the finally block before callers catch it.
    /// </summary>
    internal class WebRequestException : WebException
    {
        public WebRequestException(string message, HttpWebResponse response)
            : base(message, null, WebExceptionStatus.UnknownError, response)
        {
            
        }
    }
}
