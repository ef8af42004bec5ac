// Stand-in for the outside library Autodesk.Http.Fluent.Implementation: the fluent REST client, sending through its pipeline over HttpClient.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Extensions;
using Autodesk.Http.Pipeline;
using Newtonsoft.Json;

namespace Autodesk.Http.Fluent.Implementation
{
    public class FluentRestClientFactory : IFluentRestClientFactory
    {
        private readonly IServiceProvider _serviceProvider;

        public FluentRestClientFactory(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public IFluentRestClient Create(IRestClientPipelineBuilder builder, RestClientOptions options)
        {
            Check.IsNotNull(builder, nameof(builder));
            Check.IsNotNull(options, nameof(options));
            return new FluentRestClient(builder, options, _serviceProvider);
        }
    }

    public sealed class FluentRestClient : IFluentRestClient
    {
        private readonly HttpClient _httpClient = new HttpClient();
        private readonly RestClientPipeline _pipeline;

        public FluentRestClient(IRestClientPipelineBuilder builder, RestClientOptions options, IServiceProvider serviceProvider)
        {
            _pipeline = builder.Build(options, _httpClient, serviceProvider);
        }

        public ISelectMethod BuildRequest(string name) => new FluentRequest(_pipeline, new RestRequest(name));

        public void Dispose() => _httpClient.Dispose();
    }

    internal sealed class FluentRequest : ISelectMethod, IBuildRequest, IInvoke
    {
        private readonly RestClientPipeline _pipeline;
        private readonly RestRequest _request;
        private Func<HttpResponseMessage, Task<FluentRestException>> _onFailure;

        public FluentRequest(RestClientPipeline pipeline, RestRequest request)
        {
            _pipeline = pipeline;
            _request = request;
        }

        public IBuildRequest GET => WithMethod(HttpMethod.Get);

        public IBuildRequest POST => WithMethod(HttpMethod.Post);

        public IBuildRequest PUT => WithMethod(HttpMethod.Put);

        public IBuildRequest DELETE => WithMethod(HttpMethod.Delete);

        public IInvoke SendingNoBody => this;

        public IBuildRequest AddPathFragment(string fragment)
        {
            _request.PathFragments.Add(fragment);
            return this;
        }

        public IBuildRequest QueryItem(string name, object value)
        {
            if (value != null)
            {
                var text = value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
                _request.QueryItems.Add(new KeyValuePair<string, string>(name, text));
            }

            return this;
        }

        public IBuildRequest QueryItem(bool include, string name, string value) => include ? QueryItem(name, value) : this;

        public IInvoke SendingJsonBody(object body)
        {
            var json = JsonConvert.SerializeObject(body);
            _request.Body = () => new StringContent(json, Encoding.UTF8, "application/json");
            return this;
        }

        public IInvoke SendingBody(Func<HttpContent> body)
        {
            _request.Body = body;
            return this;
        }

        public IInvoke WithProperties(IDictionary<string, object> properties)
        {
            if (properties != null)
            {
                foreach (var property in properties)
                {
                    _request.Properties[property.Key] = property.Value;
                }
            }

            return this;
        }

        public IInvoke WithHeader(string name, string value)
        {
            if (value != null)
            {
                _request.Headers.Add(new KeyValuePair<string, string>(name, value));
            }

            return this;
        }

        public IInvoke WithExceptionOnFailure(Func<HttpResponseMessage, Task<FluentRestException>> onFailure)
        {
            _onFailure = onFailure;
            return this;
        }

        public Task<JsonResponse<T>> GetResponseAsync<T>(CancellationToken ct = default)
        {
            return SendCoreAsync(() => new JsonResponse<T>(), async (response, http, token) =>
            {
                var text = await http.Content.ReadAsStringAsync(token).ConfigureAwait(false);
                response.Body = string.IsNullOrWhiteSpace(text) ? default : JsonConvert.DeserializeObject<T>(text);
            }, false, ct);
        }

        public Task<EmptyResponse> SendAsync(CancellationToken ct = default)
        {
            return SendCoreAsync(() => new EmptyResponse(), (response, http, token) => Task.CompletedTask, false, ct);
        }

        public Task<T> SendAsync<T>(ErrorResponseMarshaller<T> marshaller, CancellationToken ct) where T : FluentResponse, new()
        {
            Check.IsNotNull(marshaller, nameof(marshaller));
            return SendCoreAsync(() => new T(), marshaller.MarshalResponseAsync, true, ct);
        }

        private FluentRequest WithMethod(HttpMethod method)
        {
            _request.Method = method;
            return this;
        }

        /// <param name="keepOpen">Whether a successful reply's body stays open for the caller to read.</param>
        private async Task<T> SendCoreAsync<T>(Func<T> create, Func<T, HttpResponseMessage, CancellationToken, Task> marshal, bool keepOpen, CancellationToken ct)
            where T : FluentResponse
        {
            _request.CreateResponse = create;
            var context = new RestClientContext(_request) { Pipeline = _pipeline };
            await _pipeline.InvokeAsync(context, ct).ConfigureAwait(false);

            var response = (T)context.ResponseContext.Response;
            if (!context.ResponseContext.Sent)
            {
                // A handler answered without sending.
                return response;
            }

            var http = context.ResponseContext.HttpResponse;
            var keep = false;
            try
            {
                if (!http.IsSuccessStatusCode)
                {
                    var error = _onFailure == null
                        ? new FluentRestException(http, $"{_request.Name} failed with status {(int)http.StatusCode}")
                        : await _onFailure(http).ConfigureAwait(false);
                    if (error != null)
                    {
                        throw error;
                    }

                    return response;
                }

                await marshal(response, http, ct).ConfigureAwait(false);
                keep = keepOpen;
                return response;
            }
            finally
            {
                if (!keep)
                {
                    http.Dispose();
                }
            }
        }
    }
}
