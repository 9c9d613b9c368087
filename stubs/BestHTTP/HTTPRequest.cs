// Stand-in for the BestHTTP client (namespace BestHTTP), which no registry serves: the members that the SDK
// calls, making real requests with System.Net.Http. A request is also a routine that a coroutine waits on,
// frame after frame, until the answer or the failure has come.
using System;
using System.Collections;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace BestHTTP
{
    public enum HTTPMethods
    {
        Post
    }

    public class HTTPRequest : IEnumerator
    {
        private static readonly HttpClient client = new HttpClient();
        private readonly Uri uri;
        private readonly HTTPMethods method;
        private Task<HTTPResponse> task;

        public byte[] RawData;

        public HTTPRequest(Uri uri, HTTPMethods method)
        {
            this.uri = uri;
            this.method = method;
        }

        public HTTPRequest Send()
        {
            task = SendAsync();
            return this;
        }

        private async Task<HTTPResponse> SendAsync()
        {
            using (HttpRequestMessage message = new HttpRequestMessage(new HttpMethod(method.ToString().ToUpperInvariant()), uri))
            {
                message.Content = new ByteArrayContent(RawData ?? new byte[0]);
                message.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                using (HttpResponseMessage answer = await client.SendAsync(message))
                {
                    return new HTTPResponse((int)answer.StatusCode, answer.ReasonPhrase, await answer.Content.ReadAsStringAsync());
                }
            }
        }

        /// <summary>
        /// Null until an answer has come, and when none came.
        /// </summary>
        public HTTPResponse Response
        {
            get { return task.IsCompletedSuccessfully ? task.Result : null; }
        }

        /// <summary>
        /// Why no answer came, once the request has failed.
        /// </summary>
        public Exception Exception
        {
            get { return task.Exception == null ? null : task.Exception.InnerException; }
        }

        public bool MoveNext()
        {
            return !task.IsCompleted;
        }

        public object Current
        {
            get { return null; }
        }

        public void Reset()
        {
        }
    }

    public class HTTPResponse
    {
        public HTTPResponse(int statusCode, string message, string dataAsText)
        {
            StatusCode = statusCode;
            Message = message;
            DataAsText = dataAsText;
        }

        public int StatusCode { get; private set; }
        public string Message { get; private set; }
        public string DataAsText { get; private set; }

        public bool IsSuccess
        {
            get { return StatusCode >= 200 && StatusCode < 300; }
        }
    }
}
