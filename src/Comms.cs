using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Soccer_World_Cup
{
    /// <summary>
    /// Sends its parameters form-encoded to a web service; the reply is raised through ResponseComplete on
    /// the UI thread. A failed request raises nothing.
    /// </summary>
    public class Comms
    {
        private static readonly HttpClient _client = new HttpClient();
        private Uri _uri;
        private string _method;
        private bool _allowCache;
        private KeyValuePair<string, string>[] _parameters;

        public event HttpResponseCompleteEventHandler ResponseComplete;

        public Comms(Uri uri, string method, bool allowCache, params KeyValuePair<string, string>[] parameters)
        {
            _uri = uri;
            _method = method;
            _allowCache = allowCache;
            _parameters = parameters;
        }

        public async void Execute(object tag)
        {
            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(_method), _uri);
            request.Content = new FormUrlEncodedContent(_parameters);
            request.Headers.CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue() { NoCache = !_allowCache };
            string text;
            try
            {
                HttpResponseMessage response = await _client.SendAsync(request);
                if (!response.IsSuccessStatusCode) return;
                text = await response.Content.ReadAsStringAsync();
            }
            catch (Exception)
            {
                // refused, broken off or timed out
                return;
            }
            if (ResponseComplete != null) ResponseComplete(new HttpResponseCompleteEventArgs() { Response = text, Tag = tag });
        }
    }
}
